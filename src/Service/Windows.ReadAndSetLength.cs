using System;
using DokanNet;
using static WelsaRen.Dependencies;
using static WelsaRen.Streams;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Service;

namespace Service
{
    internal static partial class Windows
    {
        /// <summary>
        /// One step of the read chain. When run, it awaits the byte count from the read and passes
        /// it to the binder. A failure in the read ends the chain without calling the binder.
        /// </summary>
        internal sealed class ReadBindContinuation : FSharpFunc<AsyncActivation<FSharpOption<int>>, AsyncReturn>
        {
            public FSharpAsync<int> computation;
            public FSharpFunc<int, FSharpAsync<FSharpOption<int>>> binder;

            internal ReadBindContinuation(FSharpAsync<int> computation, FSharpFunc<int, FSharpAsync<FSharpOption<int>>> binder)
            {
                this.computation = computation;
                this.binder = binder;
            }

            public override AsyncReturn Invoke(AsyncActivation<FSharpOption<int>> ctxt)
            {
                return AsyncPrimitives.Bind<FSharpOption<int>, int>(ctxt, computation, binder);
            }
        }

        /// <summary>
        /// Reads into the caller's buffer from a fixed offset on a stream opened just for this
        /// request. It reads at most buffer.Length bytes. For example, offset 4096 with a 1024-byte
        /// buffer asks for bytes 4096 to 5119.
        /// </summary>
        internal sealed class ReadFromOffset : FSharpFunc<IStream, FSharpAsync<FSharpOption<int>>>
        {
            public byte[] buffer;
            public long offset;

            internal ReadFromOffset(byte[] buffer, long offset)
            {
                this.buffer = buffer;
                this.offset = offset;
            }

            public override FSharpAsync<FSharpOption<int>> Invoke(IStream s)
            {
                // The position must be set before the read starts, because the read begins
                // wherever the stream currently is.
                s.Position = offset;
                FSharpAsync<int> bytesRead = s.ReadAsync(new Memory<byte>(buffer));
                // The byte count from the read goes to this continuation together with the stream,
                // so the result is produced only after the read completes.
                FSharpFunc<int, FSharpAsync<FSharpOption<int>>> continuation = new DisposeStreamContinuation(s);
                return AsyncPrimitives.MakeAsync<FSharpOption<int>>(new ReadBindContinuation(bytesRead, continuation));
            }
        }

        internal sealed class BindStreamContinuation2 : FSharpFunc<AsyncActivation<FSharpOption<int>>, AsyncReturn>
        {
            public FSharpAsync<IStream> computation;
            public FSharpFunc<IStream, FSharpAsync<FSharpOption<int>>> binder;

            internal BindStreamContinuation2(FSharpAsync<IStream> computation, FSharpFunc<IStream, FSharpAsync<FSharpOption<int>>> binder)
            {
                this.computation = computation;
                this.binder = binder;
            }

            public override AsyncReturn Invoke(AsyncActivation<FSharpOption<int>> ctxt)
            {
                return AsyncPrimitives.Bind<FSharpOption<int>, IStream>(ctxt, computation, binder);
            }
        }

        internal sealed partial class ReadFileOperation : FSharpFunc<Unit, FSharpAsync<FSharpOption<int>>>
        {
            public QuickFileService @this;
            public string fileName;
            public byte[] buffer;
            public long offset;
            public IDokanFileInfo info;
            public FSharpRef<FSharpOption<IStream>> rentedStream;

            /// <summary>
            /// If the handle has a context, the read uses that context's rented stream. Otherwise
            /// it opens the file from the store by its cleaned name.
            /// </summary>
            public override FSharpAsync<FSharpOption<int>> Invoke(Unit unitVar)
            {
                string cleanedName = ServiceHelper.fileNameCleaner(this.@this.coreClient.Model, fileName);
                // This is null when the handle carries no context or carries one of another type.
                // Either case takes the open-file branch.
                ServiceHelper.Context context = info.Context as ServiceHelper.Context;
                FSharpAsync<IStream> openStream;
                FSharpFunc<IStream, FSharpAsync<FSharpOption<int>>> continuation;
                if (context != null)
                {
                    openStream = context.RentStreamAsync();
                    continuation = new FlushAndReadAsync(buffer, offset, rentedStream, context);
                    // MakeAsync only wraps the step. The rent and the steps after it start when
                    // the returned async is run.
                    return AsyncPrimitives.MakeAsync<FSharpOption<int>>(new StreamBindAsync(openStream, continuation));
                }
                openStream = ((IFileSystem)this.@this.coreClient.Model.dds).OpenFile(cleanedName);
                continuation = new ReadFromOffset(buffer, offset);
                return AsyncPrimitives.MakeAsync<FSharpOption<int>>(new BindStreamContinuation2(openStream, continuation));
            }
        }

        internal sealed class RemoveCompleteReturn : FSharpFunc<AsyncActivation<NtStatus>, AsyncReturn>
        {
            internal RemoveCompleteReturn()
            {
            }

            public override AsyncReturn Invoke(AsyncActivation<NtStatus> ctxt)
            {
                return AsyncActivation<NtStatus>.Success(ctxt, NtStatus.Success);
            }

            /// <summary>
            /// The step holds no state, so one shared instance serves every call.
            /// </summary>
            internal static readonly RemoveCompleteReturn Instance = new RemoveCompleteReturn();
        }

        internal sealed partial class ReleaseStreamAndRemove : FSharpFunc<Unit, FSharpAsync<NtStatus>>
        {
            public QuickFileService @this;
            public FSharpRef<FSharpOption<IStream>> rentedStream;
            public string fileName;

            internal ReleaseStreamAndRemove(QuickFileService @this, FSharpRef<FSharpOption<IStream>> rentedStream, string fileName)
            {
                this.@this = @this;
                this.rentedStream = rentedStream;
                this.fileName = fileName;
            }

            /// <summary>
            /// The ref is cleared only after the stream has been handed back to the context. While
            /// the stream is rented, the ref names it.
            /// </summary>
            public override FSharpAsync<NtStatus> Invoke(Unit unitVar)
            {
                rentedStream.contents = FSharpOption<IStream>.None;
                // This runs only after the new length is set and the stream is returned.
                this.@this.removeAndParent(fileName);
                return AsyncPrimitives.MakeAsync<NtStatus>(RemoveCompleteReturn.Instance);
            }
        }

        internal sealed class ReturnStreamBinding : FSharpFunc<AsyncActivation<NtStatus>, AsyncReturn>
        {
            public FSharpAsync<Unit> computation;
            public FSharpFunc<Unit, FSharpAsync<NtStatus>> binder;

            internal ReturnStreamBinding(FSharpAsync<Unit> computation, FSharpFunc<Unit, FSharpAsync<NtStatus>> binder)
            {
                this.computation = computation;
                this.binder = binder;
            }

            public override AsyncReturn Invoke(AsyncActivation<NtStatus> ctxt)
            {
                return AsyncPrimitives.Bind<NtStatus, Unit>(ctxt, computation, binder);
            }
        }

        internal sealed partial class ReturnStreamOperation : FSharpFunc<Unit, FSharpAsync<NtStatus>>
        {
            public QuickFileService @this;
            public FSharpRef<FSharpOption<IStream>> rentedStream;
            public string fileName;
            public ServiceHelper.Context context;

            internal ReturnStreamOperation(QuickFileService @this, FSharpRef<FSharpOption<IStream>> rentedStream, string fileName, ServiceHelper.Context context)
            {
                this.@this = @this;
                this.rentedStream = rentedStream;
                this.fileName = fileName;
                this.context = context;
            }

            public override FSharpAsync<NtStatus> Invoke(Unit unitVar)
            {
                // Value requires the ref to be Some. FlushStreamOperation stores the stream before
                // this step can run, so this step must stay after it in the chain.
                FSharpAsync<Unit> returnStream = context.ReturnStreamAsync(rentedStream.contents.Value);
                FSharpFunc<Unit, FSharpAsync<NtStatus>> continuation = new ReleaseStreamAndRemove(this.@this, rentedStream, fileName);
                return AsyncPrimitives.MakeAsync<NtStatus>(new ReturnStreamBinding(returnStream, continuation));
            }
        }

        internal sealed class ExtendLengthBinding : FSharpFunc<AsyncActivation<NtStatus>, AsyncReturn>
        {
            public FSharpAsync<Unit> computation;
            public FSharpFunc<Unit, FSharpAsync<NtStatus>> binder;

            internal ExtendLengthBinding(FSharpAsync<Unit> computation, FSharpFunc<Unit, FSharpAsync<NtStatus>> binder)
            {
                this.computation = computation;
                this.binder = binder;
            }

            public override AsyncReturn Invoke(AsyncActivation<NtStatus> ctxt)
            {
                return AsyncPrimitives.Bind<NtStatus, Unit>(ctxt, computation, binder);
            }
        }

        internal sealed partial class SetLengthOperation : FSharpFunc<Unit, FSharpAsync<NtStatus>>
        {
            public QuickFileService @this;
            public long length;
            public FSharpRef<FSharpOption<IStream>> rentedStream;
            public string fileName;
            public ServiceHelper.Context context;
            public IStream rStream;

            internal SetLengthOperation(QuickFileService @this, long length, FSharpRef<FSharpOption<IStream>> rentedStream, string fileName, ServiceHelper.Context context, IStream rStream)
            {
                this.@this = @this;
                this.length = length;
                this.rentedStream = rentedStream;
                this.fileName = fileName;
                this.context = context;
                this.rStream = rStream;
            }

            /// <summary>
            /// The length is set on the rented stream only after the flush has finished. Then the
            /// stream is returned to the context.
            /// </summary>
            public override FSharpAsync<NtStatus> Invoke(Unit unitVar)
            {
                FSharpAsync<Unit> setLength = rStream.SetLengthAsync(length);
                FSharpFunc<Unit, FSharpAsync<NtStatus>> continuation = new ReturnStreamOperation(this.@this, rentedStream, fileName, context);
                return AsyncPrimitives.MakeAsync<NtStatus>(new ExtendLengthBinding(setLength, continuation));
            }
        }

        internal sealed class FlushBinding : FSharpFunc<AsyncActivation<NtStatus>, AsyncReturn>
        {
            public FSharpAsync<Unit> computation;
            public FSharpFunc<Unit, FSharpAsync<NtStatus>> binder;

            internal FlushBinding(FSharpAsync<Unit> computation, FSharpFunc<Unit, FSharpAsync<NtStatus>> binder)
            {
                this.computation = computation;
                this.binder = binder;
            }

            public override AsyncReturn Invoke(AsyncActivation<NtStatus> ctxt)
            {
                return AsyncPrimitives.Bind<NtStatus, Unit>(ctxt, computation, binder);
            }
        }

        internal sealed partial class FlushStreamOperation : FSharpFunc<IStream, FSharpAsync<NtStatus>>
        {
            public QuickFileService @this;
            public long length;
            public FSharpRef<FSharpOption<IStream>> rentedStream;
            public string fileName;
            public ServiceHelper.Context context;

            internal FlushStreamOperation(QuickFileService @this, long length, FSharpRef<FSharpOption<IStream>> rentedStream, string fileName, ServiceHelper.Context context)
            {
                this.@this = @this;
                this.length = length;
                this.rentedStream = rentedStream;
                this.fileName = fileName;
                this.context = context;
            }

            /// <summary>
            /// The rented stream goes into the shared ref before any I/O. If the flush or the
            /// length change fails, the later steps do not run, and the ref still names this
            /// stream.
            /// </summary>
            public override FSharpAsync<NtStatus> Invoke(IStream rStream)
            {
                rentedStream.contents = FSharpOption<IStream>.Some(rStream);
                // The flush comes before the length change, so pending writes reach the stream
                // before its end moves.
                FSharpAsync<Unit> flush = rentedStream.contents.Value.FlushAsync();
                FSharpFunc<Unit, FSharpAsync<NtStatus>> continuation = new SetLengthOperation(this.@this, length, rentedStream, fileName, context, rStream);
                return AsyncPrimitives.MakeAsync<NtStatus>(new FlushBinding(flush, continuation));
            }
        }

        internal sealed class RentStreamBinding : FSharpFunc<AsyncActivation<NtStatus>, AsyncReturn>
        {
            public FSharpAsync<IStream> computation;
            public FSharpFunc<IStream, FSharpAsync<NtStatus>> binder;

            internal RentStreamBinding(FSharpAsync<IStream> computation, FSharpFunc<IStream, FSharpAsync<NtStatus>> binder)
            {
                this.computation = computation;
                this.binder = binder;
            }

            public override AsyncReturn Invoke(AsyncActivation<NtStatus> ctxt)
            {
                return AsyncPrimitives.Bind<NtStatus, IStream>(ctxt, computation, binder);
            }
        }

        internal sealed class DisposeCompleteReturn : FSharpFunc<AsyncActivation<NtStatus>, AsyncReturn>
        {
            internal DisposeCompleteReturn()
            {
            }

            public override AsyncReturn Invoke(AsyncActivation<NtStatus> ctxt)
            {
                return AsyncActivation<NtStatus>.Success(ctxt, NtStatus.Success);
            }

            internal static readonly DisposeCompleteReturn Instance = new DisposeCompleteReturn();
        }

        internal sealed partial class CloseAndRemove : FSharpFunc<Unit, FSharpAsync<NtStatus>>
        {
            public QuickFileService @this;
            public string fileName;
            public IStream s;

            internal CloseAndRemove(QuickFileService @this, string fileName, IStream s)
            {
                this.@this = @this;
                this.fileName = fileName;
                this.s = s;
            }

            /// <summary>
            /// This stream was opened only for this request. It is disposed here, unlike a rented
            /// stream, which is returned to its context instead.
            /// </summary>
            public override FSharpAsync<NtStatus> Invoke(Unit unitVar)
            {
                ((IDisposable)s).Dispose();
                this.@this.removeAndParent(fileName);
                return AsyncPrimitives.MakeAsync<NtStatus>(DisposeCompleteReturn.Instance);
            }
        }

        internal sealed class TruncateBinding : FSharpFunc<AsyncActivation<NtStatus>, AsyncReturn>
        {
            public FSharpAsync<Unit> computation;
            public FSharpFunc<Unit, FSharpAsync<NtStatus>> binder;

            internal TruncateBinding(FSharpAsync<Unit> computation, FSharpFunc<Unit, FSharpAsync<NtStatus>> binder)
            {
                this.computation = computation;
                this.binder = binder;
            }

            public override AsyncReturn Invoke(AsyncActivation<NtStatus> ctxt)
            {
                return AsyncPrimitives.Bind<NtStatus, Unit>(ctxt, computation, binder);
            }
        }

        internal sealed partial class SetLengthOnStream : FSharpFunc<IStream, FSharpAsync<NtStatus>>
        {
            public QuickFileService @this;
            public long length;
            public string fileName;

            internal SetLengthOnStream(QuickFileService @this, long length, string fileName)
            {
                this.@this = @this;
                this.length = length;
                this.fileName = fileName;
            }

            /// <summary>
            /// This path is used when the handle has no context. The steps run as open, set length,
            /// dispose, clear entries, and report Success.
            /// </summary>
            public override FSharpAsync<NtStatus> Invoke(IStream s)
            {
                FSharpAsync<Unit> setLength = s.SetLengthAsync(length);
                FSharpFunc<Unit, FSharpAsync<NtStatus>> continuation = new CloseAndRemove(this.@this, fileName, s);
                return AsyncPrimitives.MakeAsync<NtStatus>(new TruncateBinding(setLength, continuation));
            }
        }

        internal sealed class OpenStreamBinding : FSharpFunc<AsyncActivation<NtStatus>, AsyncReturn>
        {
            public FSharpAsync<IStream> computation;
            public FSharpFunc<IStream, FSharpAsync<NtStatus>> binder;

            internal OpenStreamBinding(FSharpAsync<IStream> computation, FSharpFunc<IStream, FSharpAsync<NtStatus>> binder)
            {
                this.computation = computation;
                this.binder = binder;
            }

            public override AsyncReturn Invoke(AsyncActivation<NtStatus> ctxt)
            {
                return AsyncPrimitives.Bind<NtStatus, IStream>(ctxt, computation, binder);
            }
        }

        internal sealed partial class SetEndOfFileOperation : FSharpFunc<Unit, FSharpAsync<NtStatus>>
        {
            public QuickFileService @this;
            public string fileName;
            public long length;
            public IDokanFileInfo info;
            public FSharpRef<FSharpOption<IStream>> rentedStream;

            /// <summary>
            /// This sets the file's end through the handle's rented stream when one exists.
            /// Otherwise it opens the file from the store for this call only.
            /// </summary>
            public override FSharpAsync<NtStatus> Invoke(Unit unitVar)
            {
                string cleanedName = ServiceHelper.fileNameCleaner(this.@this.coreClient.Model, fileName);
                ServiceHelper.Context context = info.Context as ServiceHelper.Context;
                FSharpAsync<IStream> openStream;
                FSharpFunc<IStream, FSharpAsync<NtStatus>> continuation;
                if (context != null)
                {
                    openStream = context.RentStreamAsync();
                    // The cleaned name is passed on in both branches, so removeAndParent gets the
                    // same name the store used.
                    continuation = new FlushStreamOperation(this.@this, length, rentedStream, cleanedName, context);
                    return AsyncPrimitives.MakeAsync<NtStatus>(new RentStreamBinding(openStream, continuation));
                }
                openStream = ((IFileSystem)this.@this.coreClient.Model.dds).OpenFile(cleanedName);
                continuation = new SetLengthOnStream(this.@this, length, cleanedName);
                return AsyncPrimitives.MakeAsync<NtStatus>(new OpenStreamBinding(openStream, continuation));
            }
        }

        internal sealed class ReturnTrueSuccess : FSharpFunc<AsyncActivation<bool>, AsyncReturn>
        {
            internal ReturnTrueSuccess()
            {
            }

            public override AsyncReturn Invoke(AsyncActivation<bool> ctxt)
            {
                // The bool chain reports true once the release and removal below have run.
                return AsyncActivation<bool>.Success(ctxt, true);
            }

            internal static readonly ReturnTrueSuccess Instance = new ReturnTrueSuccess();
        }

        internal sealed partial class ReleaseAndRemoveFile : FSharpFunc<Unit, FSharpAsync<bool>>
        {
            public QuickFileService @this;
            public FSharpRef<FSharpOption<IStream>> rentedStream;
            public string fileName;

            internal ReleaseAndRemoveFile(QuickFileService @this, FSharpRef<FSharpOption<IStream>> rentedStream, string fileName)
            {
                this.@this = @this;
                this.rentedStream = rentedStream;
                this.fileName = fileName;
            }

            /// <summary>
            /// This is the same release-then-remove order as ReleaseStreamAndRemove, but it ends
            /// with true instead of an NtStatus.
            /// </summary>
            public override FSharpAsync<bool> Invoke(Unit unitVar)
            {
                rentedStream.contents = FSharpOption<IStream>.None;
                this.@this.removeAndParent(fileName);
                return AsyncPrimitives.MakeAsync<bool>(ReturnTrueSuccess.Instance);
            }
        }
    }
}
