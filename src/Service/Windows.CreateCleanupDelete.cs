using System;
using System.IO;
using System.Threading.Tasks;
using DokanNet;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Shared;

namespace Service;

internal static partial class Windows
{
    internal sealed partial class ContinuationBinder : FSharpFunc<AsyncActivation<NtStatus>, AsyncReturn>
    {
        [global::System.Diagnostics.DebuggerNonUserCode]
        internal ContinuationBinder(FSharpAsync<Tuple<bool, bool>> computation, FSharpFunc<Tuple<bool, bool>, FSharpAsync<NtStatus>> binder)
        {
            this.computation = computation;
            this.binder = binder;
        }

        /// <summary>
        /// This runs computation, then hands its (bool, bool) result to binder, which produces the
        /// final status.
        /// </summary>
        public override AsyncReturn Invoke(AsyncActivation<NtStatus> ctxt)
        {
            return AsyncPrimitives.Bind(ctxt, computation, binder);
        }
    }

    internal sealed class CachedExistsCheck : FSharpFunc<Unit, FSharpAsync<NtStatus>>
    {
        public Service.QuickFileService @this;

        public FileMode mode;

        public IDokanFileInfo info;

        public string fileName;

        internal CachedExistsCheck(Service.QuickFileService @this, FileMode mode, IDokanFileInfo info, string fileName)
        {
            this.@this = @this;
            this.mode = mode;
            this.info = info;
            this.fileName = fileName;
        }

        public override FSharpAsync<NtStatus> Invoke(Unit unit)
        {
            // A null FSharpOption is None, so the cell starts out empty for every call.
            FSharpRef<FSharpOption<Exception>> exn = new FSharpRef<FSharpOption<Exception>>(null);
            // The same exn cell goes to both the cache factory and the result handler, so anything
            // the factory stores there is visible when the tuple is handled. On a cache hit for
            // fileName the factory does not run and the cell stays None.
            FSharpAsync<Tuple<bool, bool>> computation = global::Microsoft.FSharp.Control.FSharpAsync.AwaitTask(global::Microsoft.Extensions.Caching.Memory.CacheExtensions.GetOrCreateAsync(@this.cacheEntryExistsProvider, fileName, new Func<ICacheEntry, Task<Tuple<bool, bool>>>(new CacheEntryRunner(@this, fileName, exn).Invoke)));
            FSharpFunc<Tuple<bool, bool>, FSharpAsync<NtStatus>> binder = new ExistenceResultHandler(@this, mode, info, fileName, exn);
            // MakeAsync wraps the bind so nothing starts until the returned async is run.
            return AsyncPrimitives.MakeAsync(new ContinuationBinder(computation, binder));
        }
    }

    internal sealed class StringActionAdapter : FSharpFunc<string, Unit>
    {
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        public FSharpFunc<string, Unit> Inner;

        [global::System.Diagnostics.DebuggerNonUserCode]
        internal StringActionAdapter(FSharpFunc<string, Unit> inner)
        {
            this.Inner = inner;
        }

        public override Unit Invoke(string value)
        {
            return Inner.Invoke(value);
        }
    }

    internal sealed class CurriedStringAction : FSharpFunc<string, FSharpFunc<string, Unit>>
    {
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        public FSharpFunc<string, FSharpFunc<string, Unit>> Inner;

        [global::System.Diagnostics.DebuggerNonUserCode]
        internal CurriedStringAction(FSharpFunc<string, FSharpFunc<string, Unit>> inner)
        {
            this.Inner = inner;
        }

        public override FSharpFunc<string, Unit> Invoke(string value)
        {
            // Each partial application is rewrapped so that the caller always receives an
            // FSharpFunc of this closure family.
            FSharpFunc<string, Unit> next = Inner.Invoke(value);
            return new StringActionAdapter(next);
        }
    }

    internal sealed class ReturnUnsuccessful : FSharpFunc<AsyncActivation<NtStatus>, AsyncReturn>
    {
        internal static readonly ReturnUnsuccessful Instance = new ReturnUnsuccessful();

        [global::System.Diagnostics.DebuggerNonUserCode]
        internal ReturnUnsuccessful()
        {
        }

        public override AsyncReturn Invoke(AsyncActivation<NtStatus> ctxt)
        {
            // NtStatus.Error is reported with no exception attached.
            return AsyncActivation<NtStatus>.Success(ctxt, NtStatus.Error);
        }
    }

    internal sealed class ExceptionToAsyncOption : FSharpFunc<Exception, FSharpOption<FSharpAsync<NtStatus>>>
    {
        internal static readonly ExceptionToAsyncOption Instance = new ExceptionToAsyncOption();

        [global::System.Diagnostics.DebuggerNonUserCode]
        internal ExceptionToAsyncOption()
        {
        }

        public override FSharpOption<FSharpAsync<NtStatus>> Invoke(Exception exn)
        {
            // Returning Some marks the exception as handled; None would let it propagate.
            return FSharpOption<FSharpAsync<NtStatus>>.Some(HandleExceptionAsync(exn));
        }
    }

    internal sealed class TryWithAsync : FSharpFunc<AsyncActivation<NtStatus>, AsyncReturn>
    {
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        public FSharpAsync<NtStatus> computation;

        [global::System.Diagnostics.DebuggerNonUserCode]
        internal TryWithAsync(FSharpAsync<NtStatus> computation)
        {
            this.computation = computation;
        }

        public override AsyncReturn Invoke(AsyncActivation<NtStatus> ctxt)
        {
            // ExceptionToAsyncOption always returns Some, so every exception from the computation
            // is turned into a status by HandleExceptionAsync and none is rethrown.
            return AsyncPrimitives.TryWith(ctxt, computation, ExceptionToAsyncOption.Instance);
        }
    }

    internal sealed class OpenFileAsync : FSharpFunc<Unit, FSharpAsync<NtStatus>>
    {
        public Service.QuickFileService @this;

        public FileMode mode;

        public IDokanFileInfo info;

        public string fileName;

        internal OpenFileAsync(Service.QuickFileService @this, FileMode mode, IDokanFileInfo info, string fileName)
        {
            this.@this = @this;
            this.mode = mode;
            this.info = info;
            this.fileName = fileName;
        }

        public override FSharpAsync<NtStatus> Invoke(Unit unit)
        {
            object context = info.Context;
            // A handle whose context already belongs to this exact name (ordinal, case-sensitive)
            // returns success without consulting the cache or the store. This path is outside the
            // TryWith below.
            if (context is ServiceHelper.Context context2 && string.Equals(context2.FileName, fileName))
            {
                // Success is returned without any store call, so a repeated open of the same
                // handle costs nothing.
                return AsyncPrimitives.MakeAsync(NtStatusSuccessFunc.Instance);
            }

            // Delay defers building the cache lookup until the async runs, so exceptions thrown
            // while building it also land inside the TryWith.
            FSharpAsync<NtStatus> computation = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(new CachedExistsCheck(@this, mode, info, fileName));
            return AsyncPrimitives.MakeAsync(new TryWithAsync(computation));
        }
    }

    internal sealed class ReturnComputation2 : FSharpFunc<Unit, FSharpAsync<NtStatus>>
    {
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        public FSharpAsync<NtStatus> computation2;

        [global::System.Diagnostics.DebuggerNonUserCode]
        internal ReturnComputation2(FSharpAsync<NtStatus> computation2)
        {
            this.computation2 = computation2;
        }

        public override FSharpAsync<NtStatus> Invoke(Unit unit)
        {
            return computation2;
        }
    }

    internal sealed class SequenceThen : FSharpFunc<AsyncActivation<NtStatus>, AsyncReturn>
    {
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        public FSharpAsync<Unit> computation1;

        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        public FSharpFunc<Unit, FSharpAsync<NtStatus>> part2;

        [global::System.Diagnostics.DebuggerNonUserCode]
        internal SequenceThen(FSharpAsync<Unit> computation1, FSharpFunc<Unit, FSharpAsync<NtStatus>> part2)
        {
            this.computation1 = computation1;
            this.part2 = part2;
        }

        public override AsyncReturn Invoke(AsyncActivation<NtStatus> ctxt)
        {
            // part2 only runs after computation1 has completed, so the DeleteOnClose side effect
            // always happens before the open.
            return AsyncPrimitives.Bind(ctxt, computation1, part2);
        }
    }

    internal sealed class CreateFileAsync : FSharpFunc<Unit, FSharpAsync<NtStatus>>
    {
        public Service.QuickFileService @this;

        public string fileName;

        public FileMode mode;

        public FileOptions options;

        public IDokanFileInfo info;

        public override FSharpAsync<NtStatus> Invoke(Unit unit)
        {
            // The cleaned name, not the raw one, is what reaches OpenFileAsync, so the context
            // comparison and the cache key both use the cleaned form.
            string sanitized_file_name = ServiceHelper.fileNameCleaner(@this.coreClient.Model, fileName);
            // The tuple only runs the DeleteOnClose assignment before yielding Zero. The flag is
            // set when this closure runs, before the open is attempted, also when DeleteOnClose
            // comes with other FileOptions.
            FSharpAsync<Unit> part = ((options & FileOptions.DeleteOnClose) == FileOptions.DeleteOnClose) ? (info.DeletePending = true, ExtraTopLevelOperators.DefaultAsyncBuilder.Zero()).Item2 : ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
            FSharpAsync<NtStatus> computation2 = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(new OpenFileAsync(@this, mode, info, sanitized_file_name));
            FSharpFunc<Unit, FSharpAsync<NtStatus>> part2 = new ReturnComputation2(computation2);
            return AsyncPrimitives.MakeAsync(new SequenceThen(part, part2));
        }
    }

    internal sealed class SuccessResult : FSharpFunc<AsyncActivation<NtStatus>, AsyncReturn>
    {
        internal static readonly SuccessResult Instance = new SuccessResult();

        [global::System.Diagnostics.DebuggerNonUserCode]
        internal SuccessResult()
        {
        }

        public override AsyncReturn Invoke(AsyncActivation<NtStatus> ctxt)
        {
            return AsyncActivation<NtStatus>.Success(ctxt, NtStatus.Success);
        }
    }

    internal sealed class RemoveEntryAsync : FSharpFunc<Unit, FSharpAsync<NtStatus>>
    {
        public Service.QuickFileService @this;

        public string fileName;

        internal RemoveEntryAsync(Service.QuickFileService @this, string fileName)
        {
            this.@this = @this;
            this.fileName = fileName;
        }

        public override FSharpAsync<NtStatus> Invoke(Unit unit)
        {
            // This runs after DeleteDirectory has completed, so the cache never forgets a folder
            // that the store still has.
            this.@this.removeAndParent(fileName);
            return AsyncPrimitives.MakeAsync(SuccessResult.Instance);
        }
    }

    internal sealed class BindUnitComputation : FSharpFunc<AsyncActivation<NtStatus>, AsyncReturn>
    {
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        public FSharpAsync<Unit> computation;

        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        public FSharpFunc<Unit, FSharpAsync<NtStatus>> binder;

        [global::System.Diagnostics.DebuggerNonUserCode]
        internal BindUnitComputation(FSharpAsync<Unit> computation, FSharpFunc<Unit, FSharpAsync<NtStatus>> binder)
        {
            this.computation = computation;
            this.binder = binder;
        }

        public override AsyncReturn Invoke(AsyncActivation<NtStatus> ctxt)
        {
            // An exception from computation skips binder, so no success is reported.
            return AsyncPrimitives.Bind(ctxt, computation, binder);
        }
    }

    internal sealed class DeleteDirectoryAsync : FSharpFunc<Unit, FSharpAsync<NtStatus>>
    {
        public Service.QuickFileService @this;

        public string fileName;

        public override FSharpAsync<NtStatus> Invoke(Unit unit)
        {
            // Cleaning is needed here because the store and the cache are both keyed by cleaned
            // names.
            string fixed_file_name = ServiceHelper.fileNameCleaner(@this.coreClient.Model, fileName);
            // The cache entry is removed only after the store deletion completes. If
            // DeleteDirectory fails, Bind skips removeAndParent and the exception propagates.
            FSharpAsync<Unit> computation = ((WelsaRen.Dependencies.IFileSystem)@this.coreClient.Model.dds).DeleteDirectory(fixed_file_name);
            FSharpFunc<Unit, FSharpAsync<NtStatus>> part2 = new RemoveEntryAsync(@this, fixed_file_name);
            return AsyncPrimitives.MakeAsync(new BindUnitComputation(computation, part2));
        }
    }

    internal sealed class SuccessSingleton : FSharpFunc<AsyncActivation<NtStatus>, AsyncReturn>
    {
        internal static readonly SuccessSingleton Instance = new SuccessSingleton();

        [global::System.Diagnostics.DebuggerNonUserCode]
        internal SuccessSingleton()
        {
        }

        public override AsyncReturn Invoke(AsyncActivation<NtStatus> ctxt)
        {
            return AsyncActivation<NtStatus>.Success(ctxt, NtStatus.Success);
        }
    }

    internal sealed class RemoveFileEntry : FSharpFunc<Unit, FSharpAsync<NtStatus>>
    {
        public Service.QuickFileService @this;

        public string fileName;

        internal RemoveFileEntry(Service.QuickFileService @this, string fileName)
        {
            this.@this = @this;
            this.fileName = fileName;
        }

        public override FSharpAsync<NtStatus> Invoke(Unit unit)
        {
            // This runs only after DeleteFile succeeds, so a failed delete leaves the cached entry
            // in place.
            this.@this.removeAndParent(fileName);
            return AsyncPrimitives.MakeAsync(SuccessSingleton.Instance);
        }
    }

    internal sealed class ChainedUnitBind : FSharpFunc<AsyncActivation<NtStatus>, AsyncReturn>
    {
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        public FSharpAsync<Unit> computation;

        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        public FSharpFunc<Unit, FSharpAsync<NtStatus>> binder;

        [global::System.Diagnostics.DebuggerNonUserCode]
        internal ChainedUnitBind(FSharpAsync<Unit> computation, FSharpFunc<Unit, FSharpAsync<NtStatus>> binder)
        {
            this.computation = computation;
            this.binder = binder;
        }

        public override AsyncReturn Invoke(AsyncActivation<NtStatus> ctxt)
        {
            return AsyncPrimitives.Bind(ctxt, computation, binder);
        }
    }

    internal sealed class DeleteFileAsync : FSharpFunc<Unit, FSharpAsync<NtStatus>>
    {
        public Service.QuickFileService @this;

        public IDokanFileInfo info;

        public string fileName;

        internal DeleteFileAsync(Service.QuickFileService @this, IDokanFileInfo info, string fileName)
        {
            this.@this = @this;
            this.info = info;
            this.fileName = fileName;
        }

        public override FSharpAsync<NtStatus> Invoke(Unit unit)
        {
            // The context is cleared before the store call, so it is already gone even if
            // DeleteFile then fails.
            info.Context = null;
            // fileName here is already cleaned by CleanupFileAsync.
            FSharpAsync<Unit> computation = ((WelsaRen.Dependencies.IFileSystem)@this.coreClient.Model.dds).DeleteFile(fileName);
            FSharpFunc<Unit, FSharpAsync<NtStatus>> part2 = new RemoveFileEntry(@this, fileName);
            return AsyncPrimitives.MakeAsync(new ChainedUnitBind(computation, part2));
        }
    }

    internal sealed class ReturnPrecomputed : FSharpFunc<Unit, FSharpAsync<NtStatus>>
    {
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        public FSharpAsync<NtStatus> computation2;

        [global::System.Diagnostics.DebuggerNonUserCode]
        internal ReturnPrecomputed(FSharpAsync<NtStatus> computation2)
        {
            this.computation2 = computation2;
        }

        public override FSharpAsync<NtStatus> Invoke(Unit unit)
        {
            return computation2;
        }
    }

    internal sealed class SequenceUnitThen : FSharpFunc<AsyncActivation<NtStatus>, AsyncReturn>
    {
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        public FSharpAsync<Unit> computation1;

        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        public FSharpFunc<Unit, FSharpAsync<NtStatus>> part2;

        [global::System.Diagnostics.DebuggerNonUserCode]
        internal SequenceUnitThen(FSharpAsync<Unit> computation1, FSharpFunc<Unit, FSharpAsync<NtStatus>> part2)
        {
            this.computation1 = computation1;
            this.part2 = part2;
        }

        public override AsyncReturn Invoke(AsyncActivation<NtStatus> ctxt)
        {
            // Sequencing keeps the dispose step ahead of the delete.
            return AsyncPrimitives.Bind(ctxt, computation1, part2);
        }
    }

    internal sealed class CleanupFileAsync : FSharpFunc<Unit, FSharpAsync<NtStatus>>
    {
        public Service.QuickFileService @this;

        public string fileName;

        public IDokanFileInfo info;

        public override FSharpAsync<NtStatus> Invoke(Unit unit)
        {
            // This logs the raw name passed in, which may differ from the cleaned name that is
            // actually deleted.
            ExtraTopLevelOperators.PrintFormatLine(new PrintfFormat<FSharpFunc<string, Unit>, TextWriter, Unit, Unit>("Delete File %s")).Invoke(fileName);
            string fixed_file_name = ServiceHelper.fileNameCleaner(@this.coreClient.Model, fileName);
            FSharpAsync<Unit> computation;
            // The context is disposed before DeleteFileAsync nulls it, so the handle's resources
            // are released before the file is removed. Both branches yield Zero, so the sequence
            // is the same with or without a context.
            if (info.Context is ServiceHelper.Context context2)
            {
                ((IDisposable)context2).Dispose();
                computation = ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
            }
            else
            {
                computation = ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
            }
            // Delay keeps the context clearing and the store call from running until computation
            // has finished.
            FSharpAsync<NtStatus> computation2 = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(new DeleteFileAsync(@this, info, fixed_file_name));
            FSharpFunc<Unit, FSharpAsync<NtStatus>> part2 = new ReturnPrecomputed(computation2);
            return AsyncPrimitives.MakeAsync(new SequenceUnitThen(computation, part2));
        }
    }

    internal sealed partial class FileMetaDataHolder : FSharpFunc<AsyncActivation<FileMetaData>, AsyncReturn>
    {
        /// <summary>
        /// This holds the metadata that is handed to the async continuation when it is invoked.
        /// </summary>
        public FileMetaData fInfo;

        [global::System.Diagnostics.DebuggerNonUserCode]
        internal FileMetaDataHolder(FileMetaData fInfo)
        {
            this.fInfo = fInfo;
        }
    }
}
