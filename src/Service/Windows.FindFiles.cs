using DokanNet;
using DokanNet.Logging;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Core.CompilerServices;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using FSharp.Control;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Text.RegularExpressions;
using Service;
using Shared;

namespace Service
{
    static partial class Windows
    {
        /// <summary>
        /// Resumable step that awaits the listing task and then passes its result to the
        /// continuation.
        /// </summary>
        [Serializable]
        internal sealed class TaskAwaitContinuation
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public Task<Tuple<string, EntryMetadata>[]> task;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<Tuple<string, EntryMetadata>[], ResumableCode<TaskStateMachineData<Tuple<string, EntryMetadata>[]>, Tuple<string, EntryMetadata>[]>> continuation;

            public TaskAwaitContinuation(Task<Tuple<string, EntryMetadata>[]> task, FSharpFunc<Tuple<string, EntryMetadata>[], ResumableCode<TaskStateMachineData<Tuple<string, EntryMetadata>[]>, Tuple<string, EntryMetadata>[]>> continuation)
            {
                this.task = task;
                this.continuation = continuation;
            }

            internal bool Invoke(ref ResumableStateMachine<TaskStateMachineData<Tuple<string, EntryMetadata>[]>> sm)
            {
                // Suspends the state machine if the task has not finished yet, and resumes with
                // the continuation once it has.
                // The F# inline helper is the public FSharp.Core member below; its name holds dots,
                // so it is reached by reflection and the state machine copied back after the call.
                object[] args = { sm, task, continuation };
                bool done = (bool)typeof(Microsoft.FSharp.Control.TaskBuilderExtensions.HighPriority).GetMethod("TaskBuilderBase.BindDynamic.Static").MakeGenericMethod(typeof(Tuple<string, EntryMetadata>[]), typeof(Tuple<string, EntryMetadata>[]), typeof(Tuple<string, EntryMetadata>[])).Invoke(null, args);
                sm = (ResumableStateMachine<TaskStateMachineData<Tuple<string, EntryMetadata>[]>>)args[0];
                return done;
            }
        }

        [Serializable]
        internal sealed partial class EntryFetcher : FSharpFunc<Unit, ResumableCode<TaskStateMachineData<Tuple<string, EntryMetadata>[]>, Tuple<string, EntryMetadata>[]>>
        {
            public QuickFileService @this;

            public string fileName;

            public ICacheEntry entry;

            internal EntryFetcher(QuickFileService @this, string fileName, ICacheEntry entry)
            {
                this.@this = @this;
                this.fileName = fileName;
                this.entry = entry;
            }

            public override ResumableCode<TaskStateMachineData<Tuple<string, EntryMetadata>[]>, Tuple<string, EntryMetadata>[]> Invoke(Unit unitVar)
            {
                // This cleans the name it was handed before asking the file system for its
                // entries.
                string fileName = ServiceHelper.fileNameCleaner(this.@this.coreClient.Model, this.fileName);
                // Sliding expiry: each read of a cached listing extends its life by another 10
                // seconds, so a folder read at least every 10 seconds keeps its listing.
                entry.SlidingExpiration = new TimeSpan?(TimeSpan.FromSeconds(10.0));
                // StartImmediateAsTask runs the enumeration on the calling thread up to its first
                // asynchronous wait. No cancellation token is passed, so the fetch cannot be
                // cancelled from here.
                Task<Tuple<string, EntryMetadata>[]> value = FSharpAsync.StartImmediateAsTask<Tuple<string, EntryMetadata>[]>(FSharp.Control.AsyncSeq.toArrayAsync<Tuple<string, EntryMetadata>>(((WelsaRen.Dependencies.IFileSystem)this.@this.coreClient.Model.dds).EnumerateEntries(fileName, (FSharpOption<int>)null, (FSharpOption<string>)null, (FSharpOption<string>)null, (FSharpOption<bool>)null, (FSharpOption<bool>)null)), (FSharpOption<CancellationToken>)null);
                // The fetched array is handed on to FilesLoader once the task completes.
                FSharpFunc<Tuple<string, EntryMetadata>[], ResumableCode<TaskStateMachineData<Tuple<string, EntryMetadata>[]>, Tuple<string, EntryMetadata>[]>> continuation = new FilesLoader(this.@this);
                return new ResumableCode<TaskStateMachineData<Tuple<string, EntryMetadata>[]>, Tuple<string, EntryMetadata>[]>(new TaskAwaitContinuation(value, continuation).Invoke);
            }
        }

        /// <summary>
        /// Resumable step that calls the generator at run time and then runs the code it returns.
        /// </summary>
        [Serializable]
        internal sealed class GeneratorStep2
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<Unit, ResumableCode<TaskStateMachineData<Tuple<string, EntryMetadata>[]>, Tuple<string, EntryMetadata>[]>> generator;

            public GeneratorStep2(FSharpFunc<Unit, ResumableCode<TaskStateMachineData<Tuple<string, EntryMetadata>[]>, Tuple<string, EntryMetadata>[]>> generator)
            {
                this.generator = generator;
            }

            internal bool Invoke(ref ResumableStateMachine<TaskStateMachineData<Tuple<string, EntryMetadata>[]>> sm)
            {
                return ((ResumableCode<TaskStateMachineData<Tuple<string, EntryMetadata>[]>, Tuple<string, EntryMetadata>[]>)generator.Invoke((Unit)null)).Invoke(ref sm);
            }
        }

        /// <summary>
        /// Resumable step that completes the task with a fixed array.
        /// </summary>
        [Serializable]
        internal sealed class ResultSetter
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public Tuple<string, EntryMetadata>[] value;

            public ResultSetter(Tuple<string, EntryMetadata>[] value)
            {
                this.value = value;
            }

            internal bool Invoke(ref ResumableStateMachine<TaskStateMachineData<Tuple<string, EntryMetadata>[]>> sm)
            {
                // Writes the result into the state machine. Returning true marks the step as
                // finished with no suspension.
                sm.Data.Result = this.value;
                return true;
            }
        }

        /// <summary>
        /// Catch handler for the cached fetch. It shortens the cache entry's life, logs the message
        /// to standard output, and yields an empty array.
        /// </summary>
        [Serializable]
        internal sealed class ListingErrorHandler : FSharpFunc<Exception, ResumableCode<TaskStateMachineData<Tuple<string, EntryMetadata>[]>, Tuple<string, EntryMetadata>[]>>
        {
            public ICacheEntry entry;

            [DebuggerNonUserCode]
            internal ListingErrorHandler(ICacheEntry entry)
            {
                this.entry = entry;
            }

            public override ResumableCode<TaskStateMachineData<Tuple<string, EntryMetadata>[]>, Tuple<string, EntryMetadata>[]> Invoke(Exception e)
            {
                // A failed listing is still cached, as an empty array. A 1 ms expiry drops it
                // almost at once, so the next request tries the store again instead of seeing an
                // empty folder for 10 seconds.
                entry.SlidingExpiration = new TimeSpan?(TimeSpan.FromMilliseconds(1.0));
                PrintfFormat<FSharpFunc<string, Unit>, System.IO.TextWriter, Unit, Unit, string> format = new PrintfFormat<FSharpFunc<string, Unit>, System.IO.TextWriter, Unit, Unit, string>("Error Getting List: %s");
                PrintfModule.PrintFormatLineToTextWriter<FSharpFunc<string, Unit>>(System.Console.Out, format).Invoke(e.Message);
                // The caller receives an empty listing rather than the exception, so a failure
                // reaches the drive as an empty folder with success status.
                Tuple<string, EntryMetadata>[] value = new Tuple<string, EntryMetadata>[0];
                return new ResumableCode<TaskStateMachineData<Tuple<string, EntryMetadata>[]>, Tuple<string, EntryMetadata>[]>(new ResultSetter(value).Invoke);
            }
        }

        /// <summary>
        /// Resumable step that wraps the fetch body in a try/with.
        /// </summary>
        [Serializable]
        internal sealed class TryCatchStep
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public ResumableCode<TaskStateMachineData<Tuple<string, EntryMetadata>[]>, Tuple<string, EntryMetadata>[]> body;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<Exception, ResumableCode<TaskStateMachineData<Tuple<string, EntryMetadata>[]>, Tuple<string, EntryMetadata>[]>> @catch;

            public TryCatchStep(ResumableCode<TaskStateMachineData<Tuple<string, EntryMetadata>[]>, Tuple<string, EntryMetadata>[]> body, FSharpFunc<Exception, ResumableCode<TaskStateMachineData<Tuple<string, EntryMetadata>[]>, Tuple<string, EntryMetadata>[]>> @catch)
            {
                this.body = body;
                this.@catch = @catch;
            }

            internal bool Invoke(ref ResumableStateMachine<TaskStateMachineData<Tuple<string, EntryMetadata>[]>> sm)
            {
                // Any exception thrown by the body, even one raised after resuming from an await,
                // is routed to the catch handler.
                return ResumableCode.TryWithDynamic<TaskStateMachineData<Tuple<string, EntryMetadata>[]>, Tuple<string, EntryMetadata>[]>(ref sm, body, @catch);
            }
        }

        [Serializable]
        internal sealed partial class ListingBodyFactory : FSharpFunc<Unit, ResumableCode<TaskStateMachineData<Tuple<string, EntryMetadata>[]>, Tuple<string, EntryMetadata>[]>>
        {
            public QuickFileService @this;

            public string fileName;

            public ICacheEntry entry;

            internal ListingBodyFactory(QuickFileService @this, string fileName, ICacheEntry entry)
            {
                this.@this = @this;
                this.fileName = fileName;
                this.entry = entry;
            }

            public override ResumableCode<TaskStateMachineData<Tuple<string, EntryMetadata>[]>, Tuple<string, EntryMetadata>[]> Invoke(Unit unitVar)
            {
                ResumableCode<TaskStateMachineData<Tuple<string, EntryMetadata>[]>, Tuple<string, EntryMetadata>[]> body = new ResumableCode<TaskStateMachineData<Tuple<string, EntryMetadata>[]>, Tuple<string, EntryMetadata>[]>(new GeneratorStep2(new EntryFetcher(this.@this, fileName, entry)).Invoke);
                // The handler shares the same cache entry as the body, so it can change that
                // entry's expiry.
                FSharpFunc<Exception, ResumableCode<TaskStateMachineData<Tuple<string, EntryMetadata>[]>, Tuple<string, EntryMetadata>[]>> @catch = new ListingErrorHandler(entry);
                return new ResumableCode<TaskStateMachineData<Tuple<string, EntryMetadata>[]>, Tuple<string, EntryMetadata>[]>(new TryCatchStep(body, @catch).Invoke);
            }
        }

        /// <summary>
        /// Top-level resumable step that starts the listing body.
        /// </summary>
        [Serializable]
        internal sealed class GeneratorRunner
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<Unit, ResumableCode<TaskStateMachineData<Tuple<string, EntryMetadata>[]>, Tuple<string, EntryMetadata>[]>> generator;

            public GeneratorRunner(FSharpFunc<Unit, ResumableCode<TaskStateMachineData<Tuple<string, EntryMetadata>[]>, Tuple<string, EntryMetadata>[]>> generator)
            {
                this.generator = generator;
            }

            internal bool Invoke(ref ResumableStateMachine<TaskStateMachineData<Tuple<string, EntryMetadata>[]>> sm)
            {
                return ((ResumableCode<TaskStateMachineData<Tuple<string, EntryMetadata>[]>, Tuple<string, EntryMetadata>[]>)generator.Invoke((Unit)null)).Invoke(ref sm);
            }
        }

        [Serializable]
        internal sealed partial class CachedListing
        {
            public QuickFileService @this;

            public string fileName;

            internal CachedListing(QuickFileService @this, string fileName)
            {
                this.@this = @this;
                this.fileName = fileName;
            }

            /// <summary>
            /// Cache factory. It runs only when the key is missing or has expired, and it receives
            /// the entry so that the expiry can be set inside the fetch.
            /// </summary>
            internal Task<Tuple<string, EntryMetadata>[]> Invoke(ICacheEntry entry)
            {
                FSharpFunc<Unit, ResumableCode<TaskStateMachineData<Tuple<string, EntryMetadata>[]>, Tuple<string, EntryMetadata>[]>> generator = new ListingBodyFactory(this.@this, fileName, entry);
                ResumableCode<TaskStateMachineData<Tuple<string, EntryMetadata>[]>, Tuple<string, EntryMetadata>[]> code = new ResumableCode<TaskStateMachineData<Tuple<string, EntryMetadata>[]>, Tuple<string, EntryMetadata>[]>(new GeneratorRunner(generator).Invoke);
                // Runs the resumable code as a task, without compile-time state-machine
                // generation.
                return TaskBuilder.RunDynamic<Tuple<string, EntryMetadata>[]>(code);
            }
        }

        /// <summary>
        /// Shared async that completes at once with NtStatus.Success.
        /// </summary>
        [Serializable]
        internal sealed class SuccessCompletion : FSharpFunc<AsyncActivation<NtStatus>, AsyncReturn>
        {
            internal static readonly SuccessCompletion Instance = new SuccessCompletion();

            [DebuggerNonUserCode]
            internal SuccessCompletion()
            {
            }

            public override AsyncReturn Invoke(AsyncActivation<NtStatus> ctxt)
            {
                return AsyncActivation<NtStatus>.Success(ctxt, NtStatus.Success);
            }
        }

        [Serializable]
        internal sealed partial class FillFileInfos : FSharpFunc<Tuple<string, EntryMetadata>[], FSharpAsync<NtStatus>>
        {
            public QuickFileService @this;

            public List<FileInformation> fileInfos;

            internal FillFileInfos(QuickFileService @this, List<FileInformation> fileInfos)
            {
                this.@this = @this;
                this.fileInfos = fileInfos;
            }

            public override FSharpAsync<NtStatus> Invoke(Tuple<string, EntryMetadata>[] files)
            {
                // A null listing throws here instead of producing a status. A listing that failed
                // upstream arrives as an empty array, not as null.
                if (files == null)
                {
                    throw new ArgumentNullException("array");
                }
                for (int i = 0; i < files.Length; i++)
                {
                    Tuple<string, EntryMetadata> tuple = files[i];
                    FileInformation info;
                    // Any metadata that is not a File is listed as a directory. Its name comes
                    // from the mount-normalized path, and it gets no size and no times beyond the
                    // access time.
                    if (!(tuple.Item2 is EntryMetadata.File))
                    {
                        string path = tuple.Item1;
                        info = default(FileInformation);
                        // Only the last name segment is kept, because a listing entry holds a bare
                        // name, not a path.
                        info.FileName = WelsaRen.Config.nameFromPath(this.@this.coreClient.Model.dds.GetMountNormalizedPath(path));
                        info.Attributes = FileAttributes.Directory | FileAttributes.NotContentIndexed;
                        // The access time is the current local time on every listing, not a stored
                        // value.
                        info.LastAccessTime = new DateTime?(DateTime.Now);
                        fileInfos.Add(info);
                    }
                    else
                    {
                        EntryMetadata.File file = (EntryMetadata.File)(object)tuple.Item2;
                        FileMetaData metadata = file.Item;
                        info = default(FileInformation);
                        info.FileName = metadata.Name;
                        // Files are marked Archive rather than Directory. NotContentIndexed is set
                        // on both kinds of entry.
                        info.Attributes = FileAttributes.Archive | FileAttributes.NotContentIndexed;
                        info.LastAccessTime = new DateTime?(DateTime.Now);
                        info.Length = metadata.Size;
                        // The creation time and the write time both take LastModified, because the
                        // metadata carries no separate creation time.
                        info.CreationTime = new DateTime?(metadata.LastModified);
                        info.LastWriteTime = new DateTime?(metadata.LastModified);
                        fileInfos.Add(info);
                    }
                }
                // Always reports success once the entries are added, including when the listing
                // was empty.
                return AsyncPrimitives.MakeAsync<NtStatus>(SuccessCompletion.Instance);
            }
        }

        /// <summary>
        /// Async step that awaits the listing and then feeds it to the binder.
        /// </summary>
        [Serializable]
        internal sealed class BindListingAsync : FSharpFunc<AsyncActivation<NtStatus>, AsyncReturn>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpAsync<Tuple<string, EntryMetadata>[]> computation;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<Tuple<string, EntryMetadata>[], FSharpAsync<NtStatus>> binder;

            [DebuggerNonUserCode]
            internal BindListingAsync(FSharpAsync<Tuple<string, EntryMetadata>[]> computation, FSharpFunc<Tuple<string, EntryMetadata>[], FSharpAsync<NtStatus>> binder)
            {
                this.computation = computation;
                this.binder = binder;
            }

            public override AsyncReturn Invoke(AsyncActivation<NtStatus> ctxt)
            {
                return AsyncPrimitives.Bind<NtStatus, Tuple<string, EntryMetadata>[]>(ctxt, computation, binder);
            }
        }

        [Serializable]
        internal sealed partial class ListEntriesAsync : FSharpFunc<Unit, FSharpAsync<NtStatus>>
        {
            public QuickFileService @this;

            public string fileName;

            public List<FileInformation> fileInfos;

            public override FSharpAsync<NtStatus> Invoke(Unit unitVar)
            {
                string fileName = ServiceHelper.fileNameCleaner(this.@this.coreClient.Model, this.fileName);
                // The root ("" or "/") always skips the cache and is listed fresh on every call.
                // Any other folder goes through the listing cache, keyed by the cleaned name, so a
                // repeat request within the expiry window reuses the earlier array.
                Task<Tuple<string, EntryMetadata>[]> task = (object.Equals(fileName, "") || object.Equals(fileName, "/")) ? FSharpAsync.StartImmediateAsTask<Tuple<string, EntryMetadata>[]>(FSharp.Control.AsyncSeq.toArrayAsync<Tuple<string, EntryMetadata>>(((WelsaRen.Dependencies.IFileSystem)this.@this.coreClient.Model.dds).EnumerateEntries(fileName, (FSharpOption<int>)null, (FSharpOption<string>)null, (FSharpOption<string>)null, (FSharpOption<bool>)null, (FSharpOption<bool>)null)), (FSharpOption<CancellationToken>)null) : CacheExtensions.GetOrCreateAsync<Tuple<string, EntryMetadata>[]>((IMemoryCache)this.@this.cacheListProvider, (object)fileName, new Func<ICacheEntry, Task<Tuple<string, EntryMetadata>[]>>(new CachedListing(this.@this, fileName).Invoke));
                FSharpAsync<Tuple<string, EntryMetadata>[]> computation = FSharpAsync.AwaitTask<Tuple<string, EntryMetadata>[]>(task);
                // Entries are appended to the caller's list and not returned, so the list is
                // filled only after this async has run.
                FSharpFunc<Tuple<string, EntryMetadata>[], FSharpAsync<NtStatus>> binder = new FillFileInfos(this.@this, fileInfos);
                return AsyncPrimitives.MakeAsync<NtStatus>(new BindListingAsync(computation, binder));
            }
        }

        /// <summary>
        /// Wildcard filter over entry names, where '*' matches any run of characters and '?'
        /// matches exactly one.
        /// </summary>
        [Serializable]
        internal sealed class WildcardFilter : FSharpFunc<FileInformation, bool>
        {
            public string searchPattern;

            [DebuggerNonUserCode]
            internal WildcardFilter(string searchPattern)
            {
                this.searchPattern = searchPattern;
            }

            public override bool Invoke(FileInformation f)
            {
                // Builds an anchored regex from a wildcard pattern. Regex.Escape turns '*' into
                // "\*" and '?' into "\?", and those are swapped for ".*" and ".". For example,
                // "*.txt" becomes "^.*\.txt$", which matches "a.txt" but not "a.txt.bak".
                string input = "^" + Regex.Escape(searchPattern).Replace("\\*", ".*").Replace("\\?", ".") + "$";
                // The match is case-insensitive and covers the whole name. Singleline lets ".*"
                // also match newlines. A new Regex is built on every call, once per entry tested.
                return new Regex(input, RegexOptions.IgnoreCase | RegexOptions.Singleline).IsMatch(f.FileName);
            }
        }

        /// <summary>
        /// Async step that empties the rented-stream reference.
        /// </summary>
        [Serializable]
        internal sealed class ClearRentedStream : FSharpFunc<Unit, FSharpAsync<Unit>>
        {
            public FSharpRef<FSharpOption<WelsaRen.Streams.IStream>> rentedStream;

            [DebuggerNonUserCode]
            internal ClearRentedStream(FSharpRef<FSharpOption<WelsaRen.Streams.IStream>> rentedStream)
            {
                this.rentedStream = rentedStream;
            }

            public override FSharpAsync<Unit> Invoke(Unit unitVar)
            {
                // Assigning null sets the option to None.
                rentedStream.contents = null;
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
            }
        }

        /// <summary>
        /// Async step that awaits a unit computation and then runs the binder.
        /// </summary>
        [Serializable]
        internal sealed class BindUnitAsync : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpAsync<Unit> computation;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<Unit, FSharpAsync<Unit>> binder;

            [DebuggerNonUserCode]
            internal BindUnitAsync(FSharpAsync<Unit> computation, FSharpFunc<Unit, FSharpAsync<Unit>> binder)
            {
                this.computation = computation;
                this.binder = binder;
            }

            public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt)
            {
                return AsyncPrimitives.Bind<Unit, Unit>(ctxt, computation, binder);
            }
        }

        [Serializable]
        internal sealed partial class RentedStreamContext : FSharpFunc<Unit, FSharpAsync<Unit>>
        {
            public FSharpRef<FSharpOption<WelsaRen.Streams.IStream>> rentedStream;

            public ServiceHelper.Context context;
        }
    }
}
