using System;
using Service;
using static ServiceHelper;
using DokanNet;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Control;
using static WelsaRen.Dependencies;
using static WelsaRen.Streams;

namespace Service
{
    static partial class Windows
    {
        internal sealed partial class RentedStreamContext : FSharpFunc<Unit, FSharpAsync<Unit>>
        {
            /// <summary>
            /// Shares the same ref cell as FlushStreamContinuation and RentStreamOperation, so
            /// every step sees the one rented stream.
            /// </summary>
            internal RentedStreamContext(FSharpRef<FSharpOption<IStream>> rentedStream, Context context)
            {
                this.rentedStream = rentedStream;
                this.context = context;
            }

            /// <summary>
            /// Runs only after the flush has completed, which keeps the order rent, flush, return,
            /// clear.
            /// </summary>
            public override FSharpAsync<Unit> Invoke(Unit unitVar)
            {
                // The ref must hold Some here; FlushStreamContinuation sets it before this runs.
                // The stream goes back to the context before the ref is cleared, so the clear step
                // runs only once the return has completed.
                var returnStream = context.ReturnStreamAsync(rentedStream.contents.Value);
                var clearStream = new ClearRentedStream(rentedStream);
                return AsyncPrimitives.MakeAsync<Unit>(new BindUnitAsync(returnStream, clearStream));
            }
        }

        internal sealed class BindContinuation : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
        {
            public FSharpAsync<Unit> computation;
            public FSharpFunc<Unit, FSharpAsync<Unit>> binder;

            internal BindContinuation(FSharpAsync<Unit> computation, FSharpFunc<Unit, FSharpAsync<Unit>> binder)
            {
                this.computation = computation;
                this.binder = binder;
            }

            /// <summary>
            /// Sequences the flush with the step that returns the stream; the binder runs only if
            /// the flush completes.
            /// </summary>
            public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt) =>
                AsyncPrimitives.Bind<Unit, Unit>(ctxt, computation, binder);
        }

        internal sealed class FlushStreamContinuation : FSharpFunc<IStream, FSharpAsync<Unit>>
        {
            public FSharpRef<FSharpOption<IStream>> rentedStream;
            public Context context;

            internal FlushStreamContinuation(FSharpRef<FSharpOption<IStream>> rentedStream, Context context)
            {
                this.rentedStream = rentedStream;
                this.context = context;
            }

            public override FSharpAsync<Unit> Invoke(IStream rStream)
            {
                // The rented stream is stored in the shared ref before flushing because
                // RentedStreamContext reads it back from the ref, not from this parameter, to hand
                // it back to the context.
                rentedStream.contents = FSharpOption<IStream>.Some(rStream);
                var flush = rentedStream.contents.Value.FlushAsync();
                var afterFlush = new RentedStreamContext(rentedStream, context);
                return AsyncPrimitives.MakeAsync<Unit>(new BindContinuation(flush, afterFlush));
            }
        }

        internal sealed class BindStreamContinuation : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
        {
            public FSharpAsync<IStream> computation;
            public FSharpFunc<IStream, FSharpAsync<Unit>> binder;

            internal BindStreamContinuation(FSharpAsync<IStream> computation, FSharpFunc<IStream, FSharpAsync<Unit>> binder)
            {
                this.computation = computation;
                this.binder = binder;
            }

            /// <summary>
            /// Sequences renting the stream with the flush continuation, which receives the rented
            /// stream.
            /// </summary>
            public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt) =>
                AsyncPrimitives.Bind<Unit, IStream>(ctxt, computation, binder);
        }

        internal sealed class SuccessStatusContinuation : FSharpFunc<AsyncActivation<NtStatus>, AsyncReturn>
        {
            internal SuccessStatusContinuation()
            {
            }

            /// <summary>
            /// Completes immediately with Success; it does no I/O.
            /// </summary>
            public override AsyncReturn Invoke(AsyncActivation<NtStatus> ctxt) =>
                AsyncActivation<NtStatus>.Success(ctxt, NtStatus.Success);

            /// <summary>
            /// Stateless, so one shared instance serves every call.
            /// </summary>
            internal static readonly SuccessStatusContinuation Instance = new SuccessStatusContinuation();
        }

        internal sealed class SuccessStatusOperation : FSharpFunc<Unit, FSharpAsync<NtStatus>>
        {
            internal SuccessStatusOperation()
            {
            }

            public override FSharpAsync<NtStatus> Invoke(Unit unitVar) =>
                AsyncPrimitives.MakeAsync<NtStatus>(SuccessStatusContinuation.Instance);

            /// <summary>
            /// Stateless singleton, reused for every Success result.
            /// </summary>
            internal static readonly SuccessStatusOperation Instance = new SuccessStatusOperation();
        }

        internal sealed class ReturnStatusContinuation : FSharpFunc<Unit, FSharpAsync<NtStatus>>
        {
            public FSharpAsync<NtStatus> computation2;

            internal ReturnStatusContinuation(FSharpAsync<NtStatus> computation2)
            {
                this.computation2 = computation2;
            }

            /// <summary>
            /// Ignores the unit result of the first step and runs the stored computation. Because
            /// that computation is delayed, each run produces its result again.
            /// </summary>
            public override FSharpAsync<NtStatus> Invoke(Unit unitVar) => computation2;
        }

        internal sealed class BindStatusContinuation : FSharpFunc<AsyncActivation<NtStatus>, AsyncReturn>
        {
            public FSharpAsync<Unit> computation1;
            public FSharpFunc<Unit, FSharpAsync<NtStatus>> part2;

            internal BindStatusContinuation(FSharpAsync<Unit> computation1, FSharpFunc<Unit, FSharpAsync<NtStatus>> part2)
            {
                this.computation1 = computation1;
                this.part2 = part2;
            }

            /// <summary>
            /// Runs computation1 to completion and then continues with part2; the unit result only
            /// marks that the step has finished.
            /// </summary>
            public override AsyncReturn Invoke(AsyncActivation<NtStatus> ctxt) =>
                AsyncPrimitives.Bind<NtStatus, Unit>(ctxt, computation1, part2);
        }

        internal sealed class RentStreamOperation : FSharpFunc<Unit, FSharpAsync<NtStatus>>
        {
            public IDokanFileInfo info;
            public FSharpRef<FSharpOption<IStream>> rentedStream;

            internal RentStreamOperation(IDokanFileInfo info, FSharpRef<FSharpOption<IStream>> rentedStream)
            {
                this.info = info;
                this.rentedStream = rentedStream;
            }

            /// <summary>
            /// Always yields NtStatus.Success. When info.Context is not a Context, nothing is
            /// rented or flushed and Success is still returned, so callers cannot tell the two
            /// cases apart.
            /// </summary>
            public override FSharpAsync<NtStatus> Invoke(Unit unitVar)
            {
                FSharpAsync<Unit> flushStream;
                if (info.Context is Context context)
                {
                    var rentStream = context.RentStreamAsync();
                    var onRented = new FlushStreamContinuation(rentedStream, context);
                    flushStream = AsyncPrimitives.MakeAsync<Unit>(new BindStreamContinuation(rentStream, onRented));
                }
                else
                {
                    flushStream = ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
                }

                // Delay defers building the Success result until the bind reaches it, after
                // flushStream has completed.
                var success = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<NtStatus>(SuccessStatusOperation.Instance);
                var returnSuccess = new ReturnStatusContinuation(success);
                // Success is reported only after the whole rent, flush and return chain has
                // finished; an exception or cancellation in that chain propagates and skips the
                // Success step.
                return AsyncPrimitives.MakeAsync<NtStatus>(new BindStatusContinuation(flushStream, returnSuccess));
            }
        }

        internal sealed class FalseResultContinuation : FSharpFunc<AsyncActivation<bool>, AsyncReturn>
        {
            internal FalseResultContinuation()
            {
            }

            /// <summary>
            /// Completes immediately with false for the skipped file check.
            /// </summary>
            public override AsyncReturn Invoke(AsyncActivation<bool> ctxt) =>
                AsyncActivation<bool>.Success(ctxt, false);

            /// <summary>
            /// Stateless, so one shared instance serves every call.
            /// </summary>
            internal static readonly FalseResultContinuation Instance = new FalseResultContinuation();
        }

        internal sealed class FalseResultOperation : FSharpFunc<Unit, FSharpAsync<bool>>
        {
            internal FalseResultOperation()
            {
            }

            public override FSharpAsync<bool> Invoke(Unit unitVar) =>
                AsyncPrimitives.MakeAsync<bool>(FalseResultContinuation.Instance);

            /// <summary>
            /// Stateless singleton, reused whenever the file check is skipped.
            /// </summary>
            internal static readonly FalseResultOperation Instance = new FalseResultOperation();
        }

        internal sealed class TupleResultContinuation : FSharpFunc<AsyncActivation<Tuple<bool, bool>>, AsyncReturn>
        {
            public Tuple<bool, bool> value;

            internal TupleResultContinuation(Tuple<bool, bool> value)
            {
                this.value = value;
            }

            public override AsyncReturn Invoke(AsyncActivation<Tuple<bool, bool>> ctxt) =>
                AsyncActivation<Tuple<bool, bool>>.Success(ctxt, value);
        }

        internal sealed class ExistsPairContinuation : FSharpFunc<bool, FSharpAsync<Tuple<bool, bool>>>
        {
            public bool dExists;

            internal ExistsPairContinuation(bool dExists)
            {
                this.dExists = dExists;
            }

            public override FSharpAsync<Tuple<bool, bool>> Invoke(bool fExists)
            {
                // The pair order is (directory exists, file exists), the same order
                // DirectoryPairContinuation uses, so callers can read both results the same way
                // whichever check ran first.
                var result = new Tuple<bool, bool>(dExists, fExists);
                return AsyncPrimitives.MakeAsync<Tuple<bool, bool>>(new TupleResultContinuation(result));
            }
        }

        internal sealed class ExistsBindContinuation : FSharpFunc<AsyncActivation<Tuple<bool, bool>>, AsyncReturn>
        {
            public FSharpAsync<bool> computation;
            public FSharpFunc<bool, FSharpAsync<Tuple<bool, bool>>> binder;

            internal ExistsBindContinuation(FSharpAsync<bool> computation, FSharpFunc<bool, FSharpAsync<Tuple<bool, bool>>> binder)
            {
                this.computation = computation;
                this.binder = binder;
            }

            /// <summary>
            /// Awaits the file check and then combines it with the directory result held by the
            /// binder.
            /// </summary>
            public override AsyncReturn Invoke(AsyncActivation<Tuple<bool, bool>> ctxt) =>
                AsyncPrimitives.Bind<Tuple<bool, bool>, bool>(ctxt, computation, binder);
        }

        internal sealed class CheckFileExistsOperation : FSharpFunc<bool, FSharpAsync<Tuple<bool, bool>>>
        {
            public QuickFileService @this;
            public string fileName;

            internal CheckFileExistsOperation(QuickFileService @this, string fileName)
            {
                this.@this = @this;
                this.fileName = fileName;
            }

            /// <summary>
            /// The fields have no constructor and must be assigned before Invoke; fileName is
            /// passed to the VFS as it stands.
            /// </summary>
            public override FSharpAsync<Tuple<bool, bool>> Invoke(bool dExists)
            {
                // A path already known to be a directory is reported as not a file without asking
                // the VFS, so the pair is never (true, true).
                var fileExists = dExists
                    ? ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<bool>(FalseResultOperation.Instance)
                    : ((IFileSystem)@this.coreClient.Model.dds).FileExists(fileName);
                var toPair = new ExistsPairContinuation(dExists);
                return AsyncPrimitives.MakeAsync<Tuple<bool, bool>>(new ExistsBindContinuation(fileExists, toPair));
            }
        }

        internal sealed class ExistsRebindContinuation : FSharpFunc<AsyncActivation<Tuple<bool, bool>>, AsyncReturn>
        {
            public FSharpAsync<bool> computation;
            public FSharpFunc<bool, FSharpAsync<Tuple<bool, bool>>> binder;

            internal ExistsRebindContinuation(FSharpAsync<bool> computation, FSharpFunc<bool, FSharpAsync<Tuple<bool, bool>>> binder)
            {
                this.computation = computation;
                this.binder = binder;
            }

            public override AsyncReturn Invoke(AsyncActivation<Tuple<bool, bool>> ctxt) =>
                AsyncPrimitives.Bind<Tuple<bool, bool>, bool>(ctxt, computation, binder);
        }

        internal sealed class FalseBoolContinuation2 : FSharpFunc<AsyncActivation<bool>, AsyncReturn>
        {
            internal FalseBoolContinuation2()
            {
            }

            /// <summary>
            /// Completes immediately with false for the skipped directory check.
            /// </summary>
            public override AsyncReturn Invoke(AsyncActivation<bool> ctxt) =>
                AsyncActivation<bool>.Success(ctxt, false);

            internal static readonly FalseBoolContinuation2 Instance = new FalseBoolContinuation2();
        }

        internal sealed class FalseBoolOperation : FSharpFunc<Unit, FSharpAsync<bool>>
        {
            internal FalseBoolOperation()
            {
            }

            public override FSharpAsync<bool> Invoke(Unit unitVar) =>
                AsyncPrimitives.MakeAsync<bool>(FalseBoolContinuation2.Instance);

            /// <summary>
            /// Stateless singleton, reused whenever the directory check is skipped.
            /// </summary>
            internal static readonly FalseBoolOperation Instance = new FalseBoolOperation();
        }

        internal sealed class TupleResultContinuationAlt : FSharpFunc<AsyncActivation<Tuple<bool, bool>>, AsyncReturn>
        {
            public Tuple<bool, bool> value;

            internal TupleResultContinuationAlt(Tuple<bool, bool> value)
            {
                this.value = value;
            }

            public override AsyncReturn Invoke(AsyncActivation<Tuple<bool, bool>> ctxt) =>
                AsyncActivation<Tuple<bool, bool>>.Success(ctxt, value);
        }

        internal sealed class DirectoryPairContinuation : FSharpFunc<bool, FSharpAsync<Tuple<bool, bool>>>
        {
            public bool fExists;

            internal DirectoryPairContinuation(bool fExists)
            {
                this.fExists = fExists;
            }

            public override FSharpAsync<Tuple<bool, bool>> Invoke(bool dExists)
            {
                // Keeps (directory, file) order even though the file result arrived first;
                // swapping these would invert the meaning for callers.
                var result = new Tuple<bool, bool>(dExists, fExists);
                return AsyncPrimitives.MakeAsync<Tuple<bool, bool>>(new TupleResultContinuationAlt(result));
            }
        }

        internal sealed class DirectoryBindContinuation : FSharpFunc<AsyncActivation<Tuple<bool, bool>>, AsyncReturn>
        {
            public FSharpAsync<bool> computation;
            public FSharpFunc<bool, FSharpAsync<Tuple<bool, bool>>> binder;

            internal DirectoryBindContinuation(FSharpAsync<bool> computation, FSharpFunc<bool, FSharpAsync<Tuple<bool, bool>>> binder)
            {
                this.computation = computation;
                this.binder = binder;
            }

            /// <summary>
            /// Awaits the directory check and then combines it with the file result held by the
            /// binder.
            /// </summary>
            public override AsyncReturn Invoke(AsyncActivation<Tuple<bool, bool>> ctxt) =>
                AsyncPrimitives.Bind<Tuple<bool, bool>, bool>(ctxt, computation, binder);
        }

        internal sealed class CheckDirectoryExistsOperation : FSharpFunc<bool, FSharpAsync<Tuple<bool, bool>>>
        {
            public QuickFileService @this;
            public string fileName;

            internal CheckDirectoryExistsOperation(QuickFileService @this, string fileName)
            {
                this.@this = @this;
                this.fileName = fileName;
            }

            /// <summary>
            /// The fields are assigned by the caller after construction, as in
            /// CheckFileExistsOperation.
            /// </summary>
            public override FSharpAsync<Tuple<bool, bool>> Invoke(bool fExists)
            {
                // Mirrors CheckFileExistsOperation: when the path is already a file, the directory
                // lookup is skipped and reported as false.
                var directoryExists = fExists
                    ? ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<bool>(FalseBoolOperation.Instance)
                    : ((IFileSystem)@this.coreClient.Model.dds).DirectoryExists(fileName);
                var toPair = new DirectoryPairContinuation(fExists);
                return AsyncPrimitives.MakeAsync<Tuple<bool, bool>>(new DirectoryBindContinuation(directoryExists, toPair));
            }
        }

        internal sealed partial class DirectoryRebindContinuation : FSharpFunc<AsyncActivation<Tuple<bool, bool>>, AsyncReturn>
        {
            public FSharpAsync<bool> computation;
            public FSharpFunc<bool, FSharpAsync<Tuple<bool, bool>>> binder;

            internal DirectoryRebindContinuation(FSharpAsync<bool> computation, FSharpFunc<bool, FSharpAsync<Tuple<bool, bool>>> binder)
            {
                this.computation = computation;
                this.binder = binder;
            }
        }
    }
}
