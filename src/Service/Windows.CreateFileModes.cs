using System;
using System.Diagnostics;
using Microsoft.FSharp.Core;
using DokanNet;
using System.IO;
using static WelsaRen.Streams;
using static WelsaRen.Dependencies;
using System.Runtime.CompilerServices;
using Microsoft.FSharp.Control;
using System.Threading.Tasks;

namespace Service
{
    internal static partial class Windows
    {
        internal sealed partial class ErrorCaptureAsync : FSharpFunc<AsyncActivation<Tuple<bool,bool>>, AsyncReturn>
        {
            /// <summary>
            /// Routes any exception from the existence check to ErrorToResultMapper, which is given
            /// didError and the cache entry.
            /// </summary>
            public override AsyncReturn Invoke(AsyncActivation<Tuple<bool, bool>> ctxt)
            {
                return AsyncPrimitives.TryWith<Tuple<Boolean, Boolean>>(ctxt, this.computation, new ErrorToResultMapper(this.didError, this.entry));
            }
        }

        /// <summary>
        /// Builds the existence check for one path. Its result is a pair: Item1 says a directory
        /// exists and Item2 says a file exists. Failures go through ErrorCaptureAsync.
        /// </summary>
        [Serializable]
        internal sealed class CacheLookupComputation : FSharpFunc<Unit, FSharpAsync<Tuple<bool, bool>>>
        {
            
            public Service.QuickFileService @this;

            public string fileName;

            public FSharpRef<FSharpOption<Exception>> didError;

            public Microsoft.Extensions.Caching.Memory.ICacheEntry entry;

            internal CacheLookupComputation(Service.QuickFileService @this, string fileName, FSharpRef<FSharpOption<Exception>> didError, Microsoft.Extensions.Caching.Memory.ICacheEntry entry)
            {
                this.@this = @this;
                this.fileName = fileName;
                this.didError = didError;
                this.entry = entry;
            }

            public override FSharpAsync<Tuple<Boolean, Boolean>> Invoke(Unit unitVar)
            {
                var asyncBuilder = ExtraTopLevelOperators.DefaultAsyncBuilder;

                // Delay keeps PathExistenceChecker from running until the async is started inside
                // TryWith. Anything it throws while starting is then caught too.
                var asynchronousResult = asyncBuilder.Delay<Tuple<bool, bool>>(new Service.Windows.PathExistenceChecker(this.@this, 
                                                                                                    this.@fileName, 
                                                                                                    this.@entry));
                
                FSharpAsync<Tuple<bool, bool>> asyncComputing = asynchronousResult;

                var result = AsyncPrimitives.MakeAsync<Tuple<bool, bool>>(new ErrorCaptureAsync(this.didError, this.entry, asyncComputing));

                return result;
            }
        }

        /// <summary>
        /// Deferred opener kept in the context. The VFS file is opened only when this function is
        /// invoked, not when the context is built.
        /// </summary>
        [Serializable]
        internal sealed class OpenFileStream : FSharpFunc<Unit, FSharpAsync<IStream>>
        {
            
            public Service.QuickFileService @this;

            public string fileName;

            internal OpenFileStream(Service.QuickFileService @this, string fileName)
            {
                this.@this = @this;
                this.fileName = fileName;
            }

            public override FSharpAsync<IStream> Invoke(Unit unitVar0)
            {
                return ((IFileSystem)this.@this.coreClient.Model.dds).OpenFile(this.@fileName);
            }
        }

        /// <summary>
        /// SuccessOpenStatus, SuccessCreateStatus, SuccessCleanupStatus and SuccessNoOp all report
        /// Success. Each is a shared singleton used by a different path.
        /// </summary>
        [Serializable]
        internal sealed class SuccessOpenStatus : FSharpFunc<AsyncActivation<NtStatus>, AsyncReturn>
        {
            [DebuggerNonUserCode]
            internal SuccessOpenStatus()
            {
            }

            public override AsyncReturn Invoke(AsyncActivation<NtStatus> ctxt)
            {
                return AsyncActivation<NtStatus>.Success(ctxt, NtStatus.Success);
            }

            internal static readonly SuccessOpenStatus OpenSuccessInstance = new SuccessOpenStatus();
        }

        [Serializable]
        internal sealed class SuccessCreateStatus : FSharpFunc<AsyncActivation<NtStatus>, AsyncReturn>
        {
            [DebuggerNonUserCode]
            internal SuccessCreateStatus()
            {
            }

            public override AsyncReturn Invoke(AsyncActivation<NtStatus> ctxt)
            {
                return AsyncActivation<NtStatus>.Success(ctxt, NtStatus.Success);
            }

            internal static readonly SuccessCreateStatus CreateSuccessInstance = new SuccessCreateStatus();
        }

        [Serializable]
        internal sealed class SuccessCleanupStatus : FSharpFunc<AsyncActivation<NtStatus>, AsyncReturn>
        {
            [DebuggerNonUserCode]
            internal SuccessCleanupStatus()
            {
            }

            public override AsyncReturn Invoke(AsyncActivation<NtStatus> ctxt)
            {
                return AsyncActivation<NtStatus>.Success(ctxt, NtStatus.Success);
            }

            internal static readonly SuccessCleanupStatus CleanupSuccessInstance = new SuccessCleanupStatus();
        }

        /// <summary>
        /// Continuation after CreateDirectory. It is only reached once directory creation has
        /// completed without error.
        /// </summary>
        [Serializable]
        internal sealed class RemoveEntryStatus : FSharpFunc<Unit, FSharpAsync<NtStatus>>
        {
            
            public Service.QuickFileService @this;

            public string fileName;

            internal RemoveEntryStatus(Service.QuickFileService @this, string fileName)
            {
                this.@this = @this;
                this.fileName = fileName;
            }

            public override FSharpAsync<NtStatus> Invoke(Unit _arg7)
            {
                // Runs synchronously when the continuation is invoked, before the status async is
                // even built.
                this.@this.removeAndParent(this.@fileName);
                return AsyncPrimitives.MakeAsync<NtStatus>(SuccessCleanupStatus.CleanupSuccessInstance);
            }
        }

        /// <summary>
        /// Sequences a unit async with a status continuation. If the first computation fails, the
        /// binder never runs.
        /// </summary>
        [Serializable]
        internal sealed class BindUnitThenStatus : FSharpFunc<AsyncActivation<NtStatus>, AsyncReturn>
        {
            
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpAsync<Unit> computation;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<Unit, FSharpAsync<NtStatus>> binder;

            [DebuggerNonUserCode]
            internal BindUnitThenStatus(FSharpAsync<Unit> computation, FSharpFunc<Unit, FSharpAsync<NtStatus>> binder)
            {
                this.computation = computation;
                this.binder = binder;
            }

            public override AsyncReturn Invoke(AsyncActivation<NtStatus> ctxt)
            {
                return AsyncPrimitives.Bind<NtStatus, Unit>(ctxt, this.computation, this.binder);
            }
        }

        /// <summary>
        /// Same deferred opener as OpenFileStream, attached to files this service has just created.
        /// </summary>
        [Serializable]
        internal sealed class OpenFileStreamLater : FSharpFunc<Unit, FSharpAsync<IStream>>
        {
            
            public Service.QuickFileService @this;

            public string fileName;

            internal OpenFileStreamLater(Service.QuickFileService @this, string fileName)
            {
                this.@this = @this;
                this.fileName = fileName;
            }

            public override FSharpAsync<IStream> Invoke(Unit unitVar0)
            {
                return ((IFileSystem)this.@this.coreClient.Model.dds).OpenFile(this.@fileName);
            }
        }

        [Serializable]
        internal sealed class SuccessNoOp : FSharpFunc<AsyncActivation<NtStatus>, AsyncReturn>
        {
            [DebuggerNonUserCode]
            internal SuccessNoOp()
            {
            }

            public override AsyncReturn Invoke(AsyncActivation<NtStatus> ctxt)
            {
                return AsyncActivation<NtStatus>.Success(ctxt, NtStatus.Success);
            }

            internal static readonly SuccessNoOp NoOpSuccessInstance = new SuccessNoOp();
        }

        [Serializable]
        internal sealed class AttachContextStatus : FSharpFunc<Unit, FSharpAsync<NtStatus>>
        {
            
            public Service.QuickFileService @this;

            public IDokanFileInfo info;

            public string fileName;

            internal AttachContextStatus(Service.QuickFileService @this, IDokanFileInfo info, string fileName)
            {
                this.@this = @this;
                this.info = info;
                this.fileName = fileName;
            }

            public override FSharpAsync<NtStatus> Invoke(Unit unitVar)
            {
                // Overwrites info.Context. CloseContextAndRemove has already disposed any earlier
                // context before this runs.
                this.info.Context = new ServiceHelper.Context(this.@fileName, new OpenFileStreamLater(this.@this, this.@fileName));
                return AsyncPrimitives.MakeAsync<NtStatus>(SuccessNoOp.NoOpSuccessInstance);
            }
        }

        [Serializable]
        internal sealed class ReturnComputation : FSharpFunc<Unit, FSharpAsync<NtStatus>>
        {
            
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpAsync<NtStatus> computation2;

            [DebuggerNonUserCode]
            internal ReturnComputation(FSharpAsync<NtStatus> computation2)
            {
                this.computation2 = computation2;
            }

            public override FSharpAsync<NtStatus> Invoke(Unit unitVar0)
            {
                return this.computation2;
            }
        }

        [Serializable]
        internal sealed class BindSequence : FSharpFunc<AsyncActivation<NtStatus>, AsyncReturn>
        {
            
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpAsync<Unit> computation1;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<Unit, FSharpAsync<NtStatus>> part2;

            [DebuggerNonUserCode]
            internal BindSequence(FSharpAsync<Unit> computation1, FSharpFunc<Unit, FSharpAsync<NtStatus>> part2)
            {
                this.computation1 = computation1;
                this.part2 = part2;
            }

            public override AsyncReturn Invoke(AsyncActivation<NtStatus> ctxt)
            {
                return AsyncPrimitives.Bind<NtStatus, Unit>(ctxt, this.computation1, this.part2);
            }
        }

        /// <summary>
        /// Continuation after CreateFile. It runs only when file creation succeeded. It updates via
        /// removeAndParent, then swaps the file's context.
        /// </summary>
        [Serializable]
        internal sealed class CloseContextAndRemove : FSharpFunc<Unit, FSharpAsync<NtStatus>>
        {
            
            public Service.QuickFileService @this;

            public IDokanFileInfo info;

            public string fileName;

            internal CloseContextAndRemove(Service.QuickFileService @this, IDokanFileInfo info, string fileName)
            {
                this.@this = @this;
                this.info = info;
                this.fileName = fileName;
            }

            public override FSharpAsync<NtStatus> Invoke(Unit _arg8)
            {
                this.@this.removeAndParent(this.@fileName);

                FSharpAsync<Unit> computation1;
                // The existing context is disposed before AttachContextStatus replaces it, so the
                // old one is not dropped undisposed. When the context is anything else, nothing is
                // disposed.
                if (this.info.Context is ServiceHelper.Context context)
                {
                    ((IDisposable)context).Dispose();
                    computation1 = ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
                }
                else
                {
                    computation1 = ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
                }

                var asyncBuilder = ExtraTopLevelOperators.DefaultAsyncBuilder;

                var computation2 = asyncBuilder.Delay<NtStatus>(new Service.Windows.AttachContextStatus(this.@this, 
                                                                                        this.@info, 
                                                                                        this.@fileName));

                FSharpFunc<Unit, FSharpAsync<NtStatus>> part2 = new ReturnComputation(computation2);

                return AsyncPrimitives.MakeAsync<NtStatus>(new BindSequence(computation1, part2));
            }
        }

        [Serializable]
        internal sealed class BindCreateResult : FSharpFunc<AsyncActivation<NtStatus>, AsyncReturn>
        {
            
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpAsync<Unit> computation;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<Unit, FSharpAsync<NtStatus>> binder;

            [DebuggerNonUserCode]
            internal BindCreateResult(FSharpAsync<Unit> computation, FSharpFunc<Unit, FSharpAsync<NtStatus>> binder)
            {
                this.computation = computation;
                this.binder = binder;
            }

            public override AsyncReturn Invoke(AsyncActivation<NtStatus> ctxt)
            {
                return AsyncPrimitives.Bind<NtStatus, Unit>(ctxt, this.computation, this.binder);
            }
        }

        /// <summary>
        /// ObjectPathNotFound is returned when the path is absent and the mode does not permit
        /// creating it.
        /// </summary>
        [Serializable]
        internal sealed class FailureStatus : FSharpFunc<AsyncActivation<NtStatus>, AsyncReturn>
        {
            [DebuggerNonUserCode]
            internal FailureStatus()
            {
            }

            public override AsyncReturn Invoke(AsyncActivation<NtStatus> ctxt)
            {
                return AsyncActivation<NtStatus>.Success(ctxt, NtStatus.ObjectPathNotFound);
            }

            internal static readonly FailureStatus FailureInstance = new FailureStatus();
        }

        /// <summary>
        /// ObjectNameExists is returned when the mode needs the name to be free. It is also
        /// returned when Truncate or Append find a directory where a file is required.
        /// </summary>
        [Serializable]
        internal sealed class SecondaryStatus : FSharpFunc<AsyncActivation<NtStatus>, AsyncReturn>
        {
            [DebuggerNonUserCode]
            internal SecondaryStatus()
            {
            }

            public override AsyncReturn Invoke(AsyncActivation<NtStatus> ctxt)
            {
                return AsyncActivation<NtStatus>.Success(ctxt, NtStatus.ObjectNameExists);
            }

            internal static readonly SecondaryStatus SecondaryInstance = new SecondaryStatus();
        }

        /// <summary>
        /// Maps the requested FileMode and the two existence flags to create, open, or an error
        /// status.
        /// </summary>
        [Serializable]
        internal sealed class CreateModeDispatch : FSharpFunc<Unit, FSharpAsync<NtStatus>>
        {
            
            public Service.QuickFileService @this;

            public FileMode mode;

            public IDokanFileInfo info;

            public string fileName;

            public bool fExists;

            public bool dExists;

            internal CreateModeDispatch(Service.QuickFileService @this, FileMode mode, IDokanFileInfo info, string fileName, bool fExists, bool dExists)
            {
                this.@this = @this;
                this.mode = mode;
                this.info = info;
                this.fileName = fileName;
                this.fExists = fExists;
                this.dExists = dExists;
            }

            public override FSharpAsync<NtStatus> Invoke(Unit unitVar)
            {
                FSharpOption<bool> fSharpOption;
                // None means nothing exists. Some(true) means a file exists. Some(false) means
                // only a directory exists. When both flags are set the file wins: dExists=true
                // with fExists=true gives Some(true).
                if (!this.dExists && !this.fExists)
                {
                    fSharpOption = null;
                }
                else
                {
                    fSharpOption = FSharpOption<bool>.Some(this.fExists);
                }

                var option = fSharpOption;

                switch (this.mode)
                {
                    // CreateNew refuses an existing file or directory with ObjectNameExists.
                    case FileMode.CreateNew:
                        if (option == null)
                        {
                            return this.CreateEntry();
                        }
                        return AsyncPrimitives.MakeAsync<NtStatus>(SecondaryStatus.SecondaryInstance);

                    // Create opens an existing file and cuts it to length 0. A directory is refused.
                    case FileMode.Create:
                        if (option == null)
                        {
                            return this.CreateEntry();
                        }
                        return option.Value ? this.TruncateExistingFile() : AsyncPrimitives.MakeAsync<NtStatus>(SecondaryStatus.SecondaryInstance);

                    case FileMode.Open:
                        if (option == null)
                        {
                            return AsyncPrimitives.MakeAsync<NtStatus>(FailureStatus.FailureInstance);
                        }
                        // An existing directory is opened only by setting IsDirectory; no stream
                        // context is attached.
                        return option.Value ? this.OpenExistingFile() : this.OpenExistingDirectory();

                    case FileMode.OpenOrCreate:
                        if (option == null)
                        {
                            return this.CreateEntry();
                        }
                        return option.Value ? this.OpenExistingFile() : this.OpenExistingDirectory();

                    // An existing file is opened exactly as with Open. A directory is refused.
                    case FileMode.Truncate:
                        if (option == null)
                        {
                            return AsyncPrimitives.MakeAsync<NtStatus>(FailureStatus.FailureInstance);
                        }
                        return option.Value ? this.OpenExistingFile() : AsyncPrimitives.MakeAsync<NtStatus>(SecondaryStatus.SecondaryInstance);

                    // Append creates when absent, like OpenOrCreate, but refuses an existing
                    // directory.
                    case FileMode.Append:
                        if (option == null)
                        {
                            return this.CreateEntry();
                        }
                        return option.Value ? this.OpenExistingFile() : AsyncPrimitives.MakeAsync<NtStatus>(SecondaryStatus.SecondaryInstance);

                    // Any other mode never creates or opens. It only reports whether the name
                    // exists.
                    default:
                        if (option == null)
                        {
                            return AsyncPrimitives.MakeAsync<NtStatus>(FailureStatus.FailureInstance);
                        }
                        return AsyncPrimitives.MakeAsync<NtStatus>(SecondaryStatus.SecondaryInstance);
                }
            }

            /// <summary>
            /// Sets IsDirectory to false and attaches a context whose stream is opened lazily. The
            /// caller sees Success without the VFS file being touched yet.
            /// </summary>
            private FSharpAsync<NtStatus> OpenExistingFile()
            {
                info.IsDirectory = false;
                info.Context = new ServiceHelper.Context(this.@fileName, new OpenFileStream(this.@this, this.@fileName));
                return AsyncPrimitives.MakeAsync<NtStatus>(SuccessOpenStatus.OpenSuccessInstance);
            }

            /// <summary>
            /// Opens an existing file as OpenExistingFile does, then sets its end to 0 through the
            /// new context, as SetEndOfFile would.
            /// </summary>
            private FSharpAsync<NtStatus> TruncateExistingFile()
            {
                this.OpenExistingFile();
                return new SetEndOfFileOperation { @this = this.@this, fileName = this.@fileName, length = 0L, info = this.info, rentedStream = QuickFileService.noStream() }.Invoke(null);
            }

            private FSharpAsync<NtStatus> OpenExistingDirectory()
            {
                info.IsDirectory = true;
                return AsyncPrimitives.MakeAsync<NtStatus>(SuccessCreateStatus.CreateSuccessInstance);
            }

            /// <summary>
            /// The kind of entry created follows info.IsDirectory as it came with the request. The
            /// existence flags cannot decide this, because here nothing exists yet.
            /// </summary>
            private FSharpAsync<NtStatus> CreateEntry()
            {
                // we create either a directory...
                if (this.info.IsDirectory)
                {
                    // CreateDirectory's result is discarded. Only its completion matters before
                    // removeAndParent runs.
                    var anyComputingVoid = FSharpAsync.Ignore<Unit>(((IFileSystem)this.@this.coreClient.Model.dds).CreateDirectory(this.@fileName));

                    FSharpFunc<Unit, FSharpAsync<NtStatus>> part2Voidy = new RemoveEntryStatus(this.@this, this.@fileName);

                    return AsyncPrimitives.MakeAsync<NtStatus>(new BindUnitThenStatus(anyComputingVoid, part2Voidy));
                }
                else // ... or a file
                {
                    // If CreateFile fails, BindCreateResult never invokes CloseContextAndRemove.
                    // In that case removeAndParent does not run and no context is attached.
                    var asyncFile = ((IFileSystem)this.@this.coreClient.Model.dds).CreateFile(this.@fileName);

                    FSharpFunc<Unit, FSharpAsync<NtStatus>> part2 = new CloseContextAndRemove(this.@this, this.@info, this.@fileName);
                    
                    return AsyncPrimitives.MakeAsync(new BindCreateResult(asyncFile, part2));
                }
            }
        }

        [Serializable]
        internal sealed class ReturnStoredComputation : FSharpFunc<Unit, FSharpAsync<NtStatus>>
        {
            
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpAsync<NtStatus> computation2;

            [DebuggerNonUserCode]
            internal ReturnStoredComputation(FSharpAsync<NtStatus> computation2)
            {
                this.computation2 = computation2;
            }

            public override FSharpAsync<NtStatus> Invoke(Unit unitVar0)
            {
                return this.computation2;
            }
        }

        [Serializable]
        internal sealed class BindDirectoryCreate : FSharpFunc<AsyncActivation<NtStatus>, AsyncReturn>
        {
            
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpAsync<Unit> computation1;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<Unit, FSharpAsync<NtStatus>> part2;

            [DebuggerNonUserCode]
            internal BindDirectoryCreate(FSharpAsync<Unit> computation1, FSharpFunc<Unit, FSharpAsync<NtStatus>> part2)
            {
                this.computation1 = computation1;
                this.part2 = part2;
            }

            public override AsyncReturn Invoke(AsyncActivation<NtStatus> ctxt)
            {
                return AsyncPrimitives.Bind<NtStatus, Unit>(ctxt, this.computation1, this.part2);
            }
        }

        [SpecialName]
        [Serializable]
        internal sealed class CacheEntryRunner
        {
            
            public Service.QuickFileService @this;

            public string fileName;

            public FSharpRef<FSharpOption<Exception>> didError;

            internal CacheEntryRunner(Service.QuickFileService @this, string fileName, FSharpRef<FSharpOption<Exception>> didError)
            {
                this.@this = @this;
                this.fileName = fileName;
                this.didError = didError;
            }

            /// <summary>
            /// Runs the cached existence check for one cache entry. StartImmediateAsTask executes
            /// it on the calling thread up to its first asynchronous wait and returns it as a Task.
            /// </summary>
            internal Task<Tuple<bool, bool>> Invoke(Microsoft.Extensions.Caching.Memory.ICacheEntry entry)
            {                
                var asyncBuilder = ExtraTopLevelOperators.DefaultAsyncBuilder;

                var asynchronousResult = asyncBuilder.Delay<Tuple<bool, bool>>(new Service.Windows.CacheLookupComputation(this.@this, 
                                                                                                   this.@fileName, 
                                                                                                   this.@didError, 
                                                                                                   entry));
                
                FSharpAsync<Tuple<bool, bool>> computation1 = asynchronousResult;
                                
                // Passing null means no cancellation token is supplied, so the default token is
                // used.
                var result = FSharpAsync.StartImmediateAsTask<Tuple<bool, bool>>(computation1, cancellationToken: null);
                
                return result;
            }
        }

        /// <summary>
        /// Receives the cached (directory, file) pair, surfaces any captured error, then hands off
        /// to CreateModeDispatch.
        /// </summary>
        [Serializable]
        internal sealed class ExistenceResultHandler : FSharpFunc<Tuple<bool, bool>, FSharpAsync<NtStatus>>
        {
            
            public Service.QuickFileService @this;

            public FileMode mode;

            public IDokanFileInfo info;

            public string fileName;

            public FSharpRef<FSharpOption<Exception>> didError;

            internal ExistenceResultHandler(Service.QuickFileService @this, FileMode mode, IDokanFileInfo info, string fileName, FSharpRef<FSharpOption<Exception>> didError)
            {
                this.@this = @this;
                this.mode = mode;
                this.info = info;
                this.fileName = fileName;
                this.didError = didError;
            }

            public override FSharpAsync<NtStatus> Invoke(Tuple<bool, bool> _arg6)
            {
                // Item2 is the file flag and Item1 the directory flag. Swapping them would treat
                // directories as files in CreateModeDispatch.
                var fExists = _arg6.Item2;
                var dExists = _arg6.Item1;

                FSharpAsync<Unit> computation1;
                // An exception captured during the check is rethrown here, while the continuation
                // is being built. This fails the request's status computation before any create or
                // open is attempted.
                if (this.didError.contents != null)
                {
                    throw this.didError.contents.Value;
                }
                else
                {
                    computation1 = ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
                }

                var asyncBuilder = ExtraTopLevelOperators.DefaultAsyncBuilder;

                var computation2 = asyncBuilder.Delay<NtStatus>(new Service.Windows.CreateModeDispatch(this.@this, 
                                                                                       this.@mode, 
                                                                                       this.@info, 
                                                                                       this.@fileName, 
                                                                                       fExists, 
                                                                                       dExists));
                
                FSharpFunc<Unit, FSharpAsync<NtStatus>> part2 = new ReturnStoredComputation(computation2);

                return AsyncPrimitives.MakeAsync<NtStatus>(new BindDirectoryCreate(computation1, part2));
            }
        }

        [Serializable]
        internal sealed partial class ContinuationBinder : FSharpFunc<AsyncActivation<NtStatus>, AsyncReturn>
        {
            
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpAsync<Tuple<bool, bool>> computation;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<Tuple<bool, bool>, FSharpAsync<NtStatus>> binder;
        }
    }
}
