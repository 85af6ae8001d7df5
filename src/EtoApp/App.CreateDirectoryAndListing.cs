/*
 * Creates directories and lists directory entries for the app's virtual file system, building each
 * operation from small F# function objects. Most of these objects carry the interprocess publisher
 * and the callback dictionary, so any step can fall back to the "VFS" service through
 * InvokeRemoteAsync. Directory creation first asks the local file system whether the parent
 * exists, then either creates the directory locally or sends "CreateDirectory" to the service.
 * Listing either enumerates locally or pulls pages from the service's "EnumerateEntries" and
 * flattens them into one async sequence. A further page is requested only when the consumer reads
 * past the end of a full page.
 */
using System;
using System.IO;
using Cloudtoid.Interprocess;
using static WelsaRen.Dependencies;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Control;
using CallbackDictionary = System.Collections.Generic.Dictionary<System.Guid, System.Tuple<Microsoft.FSharp.Core.FSharpFunc<object, Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Core.FSharpFunc<System.Exception, Microsoft.FSharp.Core.Unit>>>;
using Entry = System.Tuple<string, Shared.EntryMetadata>;
using EntrySeq = FSharp.Control.IAsyncEnumerable<System.Tuple<string, Shared.EntryMetadata>>;

namespace EtoApp
{
    public static partial class App
    {
        /// <summary>
        /// Async thunk that runs the local existence check for path and hands the result to
        /// DirectoryExistsBind, together with a DirectoryExistsContinuation that carries the
        /// remote-call inputs.
        /// </summary>
        [Serializable]
        internal sealed class DirectoryExistsAsync : FSharpFunc<Unit, FSharpAsync<bool>>
        {
            public IPublisher pClient;
            public CallbackDictionary callbackDictionary;
            public IMountableFileSystem localVFS;
            public string path;

            internal DirectoryExistsAsync (IPublisher pClient, CallbackDictionary callbackDictionary, IMountableFileSystem localVFS, string path)
            {
                this.pClient = pClient;
                this.callbackDictionary = callbackDictionary;
                this.localVFS = localVFS;
                this.path = path;
            }

            public override FSharpAsync<bool> Invoke (Unit unitVar)
            {
                // The check is obtained before the async is wrapped, so localVFS is called when
                // Invoke runs, not when the result is started.
                var fExists = localVFS.DirectoryExists(path);
                var continuation = new DirectoryExistsContinuation(pClient, callbackDictionary, path);
                // MakeAsync turns the bind object into an FSharpAsync<bool>, so callers can
                // compose it like any other async workflow.
                return AsyncPrimitives.MakeAsync<bool>(new DirectoryExistsBind(fExists, continuation));
            }
        }

        /// <summary>
        /// Bind target for the parent-existence flag produced in EnsureParentDirectoryAsync: the
        /// flag picks who creates path, not whether it is created.
        /// </summary>
        [Serializable]
        internal sealed class CreateDirectoryIfMissing : FSharpFunc<bool, FSharpAsync<Unit>>
        {
            public IPublisher pClient;
            public CallbackDictionary callbackDictionary;
            public IMountableFileSystem localVFS;
            public string path;

            internal CreateDirectoryIfMissing (IPublisher pClient, CallbackDictionary callbackDictionary, IMountableFileSystem localVFS, string path)
            {
                this.pClient = pClient;
                this.callbackDictionary = callbackDictionary;
                this.localVFS = localVFS;
                this.path = path;
            }

            public override FSharpAsync<Unit> Invoke (bool fExists)
            {
                // A false flag means the parent is not on the local file system, so the directory
                // has to be created by the service.
                if (fExists == false)
                {
                    // A fresh Guid is used for each CreateDirectory call, unlike listing, which
                    // reuses its contextId across page requests.
                    return InvokeRemoteAsync<string, Unit>
                    (
                        pClient, 
                        callbackDictionary, 
                        Guid.NewGuid(), 
                        "VFS", 
                        "CreateDirectory", 
                        path
                    );
                }
                else
                {
                    // With a local parent the directory is created directly, and no interprocess
                    // message is sent.
                    return localVFS.CreateDirectory(path);
                }
            }
        }

        /// <summary>
        /// Generic async bind for a bool step followed by a unit step; it holds no state beyond the
        /// two functions it joins.
        /// </summary>
        [Serializable]
        internal sealed class AsyncBindContinuation2 : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
        {
            public FSharpAsync<bool> computation;
            public FSharpFunc<bool, FSharpAsync<Unit>> binder;

            internal AsyncBindContinuation2 (FSharpAsync<bool> computation, FSharpFunc<bool, FSharpAsync<Unit>> binder)
            {
                this.computation = computation;
                this.binder = binder;
            }

            /// <summary>
            /// When the async is started, Bind runs computation in the caller's activation and
            /// passes its bool to binder, whose async then completes ctxt.
            /// </summary>
            public override AsyncReturn Invoke (AsyncActivation<Unit> ctxt)
            {
                return AsyncPrimitives.Bind<Unit, bool>(ctxt, computation, binder);
            }
        }

        /// <summary>
        /// Entry point for creating path: checks the parent locally, then lets
        /// CreateDirectoryIfMissing choose local or remote creation.
        /// </summary>
        [Serializable]
        internal sealed class EnsureParentDirectoryAsync : FSharpFunc<Unit, FSharpAsync<Unit>>
        {
            public IPublisher pClient;
            public CallbackDictionary callbackDictionary;
            public IMountableFileSystem localVFS;
            public string path;

            internal EnsureParentDirectoryAsync (IPublisher pClient, CallbackDictionary callbackDictionary, IMountableFileSystem localVFS, string path)
            {
                this.pClient = pClient;
                this.callbackDictionary = callbackDictionary;
                this.localVFS = localVFS;
                this.path = path;
            }

            public override FSharpAsync<Unit> Invoke (Unit unitVar)
            {
                //Create locally when the parent is on the local file system, otherwise through the service.
                var parentExists = localVFS.DirectoryExists(new DirectoryInfo(path).Parent.FullName);
                // The binder gets the full path and not the parent, because the parent is only
                // used to decide where the directory is created.
                var binder = new CreateDirectoryIfMissing(pClient, callbackDictionary, localVFS, path);
                // Wrapping in AsyncBindContinuation2 orders the steps, so creation cannot begin
                // before the parent check yields its flag.
                return AsyncPrimitives.MakeAsync<Unit>(new AsyncBindContinuation2(parentExists, binder));
            }
        }

        /// <summary>
        /// Stateless body for the asyncSeq For loop in PageEntriesSeq: each entry of a page becomes
        /// a one-element sequence, and For concatenates them in array order.
        /// </summary>
        [Serializable]
        internal sealed class SingleEntrySeq : FSharpFunc<Entry, EntrySeq>
        {
            internal SingleEntrySeq ()
            {
            }

            public override EntrySeq Invoke (Entry entry)
            {
                return FSharp.Control.AsyncSeq.singleton<Entry>(entry);
            }

            /// <summary>
            /// A single shared instance is enough because the object captures nothing.
            /// </summary>
            internal static readonly SingleEntrySeq Instance = new SingleEntrySeq();
        }

        /// <summary>
        /// Delayed tail of a page's sequence: it decides whether another page should be fetched
        /// after the entries of page have been yielded.
        /// </summary>
        [Serializable]
        internal sealed class NextPageEntries : FSharpFunc<Unit, EntrySeq>
        {
            public IPublisher pClient;
            public CallbackDictionary callbackDictionary;
            public FSharpOption<string> sortby;
            public FSharpOption<bool> recursive;
            public string path;
            public FSharpOption<int> pageSize;
            public FSharpOption<bool> isAsc;
            public FSharpOption<string> filter;
            public Guid contextId;
            public int currentPage;
            /// <summary>
            /// The page just yielded; only its length is read here, to judge whether more entries
            /// may follow.
            /// </summary>
            public Entry[] page;

            internal NextPageEntries (IPublisher pClient, CallbackDictionary callbackDictionary, 
                FSharpOption<string> sortby, 
                FSharpOption<bool> recursive, 
                string path, 
                FSharpOption<int> pageSize, 
                FSharpOption<bool> isAsc, 
                FSharpOption<string> filter, 
                Guid contextId, 
                int currentPage, 
                Entry[] page
            ) {
                this.pClient = pClient;
                this.callbackDictionary = callbackDictionary;
                this.sortby = sortby;
                this.recursive = recursive;
                this.path = path;
                this.pageSize = pageSize;
                this.isAsc = isAsc;
                this.filter = filter;
                this.contextId = contextId;
                this.currentPage = currentPage;
                this.page = page;
            }

            public override EntrySeq Invoke (Unit unitVar)
            {
                // A page that is exactly full implies there may be more. With pageSize None the
                // limit is 100, so 100 entries lead to a request for currentPage + 1, while 37
                // entries end the listing. If the total is an exact multiple of the size, one more
                // request returns an empty page, which PageEntriesSeq turns into an empty tail.
                if (page.Length == OptionModule.DefaultValue<int>(100, pageSize))
                    return ListEntriesAsync(pClient, callbackDictionary, sortby, recursive, path, pageSize, isAsc, filter, contextId, currentPage + 1);
                // A short page, or one longer than the page size, ends the sequence without
                // another call.
                return FSharp.Control.AsyncSeq.empty<Entry>();
            }
        }

        /// <summary>
        /// Turns one page array from the service into entries followed by the lazily fetched
        /// remainder of the listing.
        /// </summary>
        [Serializable]
        internal sealed class PageEntriesSeq : FSharpFunc<Entry[], EntrySeq>
        {
            public IPublisher pClient;
            public CallbackDictionary callbackDictionary;
            public FSharpOption<string> sortby;
            public FSharpOption<bool> recursive;
            public string path;
            public FSharpOption<int> pageSize;
            public FSharpOption<bool> isAsc;
            public FSharpOption<string> filter;
            public Guid contextId;
            public int currentPage;

            internal PageEntriesSeq (IPublisher pClient, CallbackDictionary callbackDictionary, 
                FSharpOption<string> sortby, 
                FSharpOption<bool> recursive, 
                string path, 
                FSharpOption<int> pageSize, 
                FSharpOption<bool> isAsc, 
                FSharpOption<string> filter, 
                Guid contextId, 
                int currentPage
            ) {
                this.pClient = pClient;
                this.callbackDictionary = callbackDictionary;
                this.sortby = sortby;
                this.recursive = recursive;
                this.path = path;
                this.pageSize = pageSize;
                this.isAsc = isAsc;
                this.filter = filter;
                this.contextId = contextId;
                this.currentPage = currentPage;
            }

            public override EntrySeq Invoke (Entry[] page)
            {
                // An empty page stops paging at once, so a directory with no entries costs a
                // single remote call.
                if (page.Length > 0)
                {
                    // Combine yields the whole page first. Delay holds back the creation of
                    // NextPageEntries until a consumer reads past the last entry, so later pages
                    // are never requested if enumeration stops early.
                    return FSharp.Control.AsyncSeqExtensions.asyncSeq.Combine<Entry>
                        (FSharp.Control.AsyncSeqExtensions.asyncSeq.For<Entry, Entry>(
                            page, SingleEntrySeq.Instance), 
                            FSharp.Control.AsyncSeqExtensions.asyncSeq.Delay<Entry>(
                                new NextPageEntries(pClient, callbackDictionary, sortby, recursive, path, pageSize, isAsc, filter, contextId, currentPage, page)
                            ));
                }
                return FSharp.Control.AsyncSeq.empty<Entry>();
            }
        }

        /// <summary>
        /// One page request to the service, bound to PageEntriesSeq so the reply array is expanded
        /// into entries and followed by any later pages.
        /// </summary>
        [Serializable]
        internal sealed class EnumerateEntriesAsync : FSharpFunc<Unit, EntrySeq>
        {
            public IPublisher pClient;
            public CallbackDictionary callbackDictionary;
            public FSharpOption<string> sortby;
            public FSharpOption<bool> recursive;
            public string path;
            public FSharpOption<int> pageSize;
            public FSharpOption<bool> isAsc;
            public FSharpOption<string> filter;
            public Guid contextId;
            public int currentPage;

            internal EnumerateEntriesAsync (IPublisher pClient, CallbackDictionary callbackDictionary, 
                FSharpOption<string> sortby, 
                FSharpOption<bool> recursive, 
                string path, 
                FSharpOption<int> pageSize, 
                FSharpOption<bool> isAsc, 
                FSharpOption<string> filter, 
                Guid contextId, 
                int currentPage
            ) {
                this.pClient = pClient;
                this.callbackDictionary = callbackDictionary;
                this.sortby = sortby;
                this.recursive = recursive;
                this.path = path;
                this.pageSize = pageSize;
                this.isAsc = isAsc;
                this.filter = filter;
                this.contextId = contextId;
                this.currentPage = currentPage;
            }

            public override EntrySeq Invoke (Unit unitVar)
            {
                // The tuple order (path, pageSize, filter, sortby, isAsc, recursive) differs from
                // the field order and has to match what the service's EnumerateEntries receives.
                // currentPage is not sent: only contextId, passed as the call id, links successive
                // page requests.
                var page = InvokeRemoteAsync<Tuple<string, FSharpOption<int>, FSharpOption<string>, FSharpOption<string>, FSharpOption<bool>, FSharpOption<bool>>, Entry[]>
                (
                    pClient, 
                    callbackDictionary, 
                    contextId, 
                    "VFS", 
                    "EnumerateEntries", 
                    new Tuple<string, FSharpOption<int>, FSharpOption<string>, FSharpOption<string>, FSharpOption<bool>, FSharpOption<bool>>(
                        path, 
                        pageSize, 
                        filter, 
                        sortby, 
                        isAsc, 
                        recursive
                    )
                );

                // asyncSeq.Bind waits for the remote reply before any entry is produced, so the
                // sequence yields nothing until the first page arrives.
                return FSharp.Control.AsyncSeqExtensions.asyncSeq.Bind<Entry[], Entry>(
                    page, 
                    new PageEntriesSeq(pClient, callbackDictionary, sortby, recursive, path, pageSize, isAsc, filter, contextId, currentPage));
            }
        }

        /// <summary>
        /// Starts a remote listing at page 0, keeping the options and contextId for every later
        /// page.
        /// </summary>
        [Serializable]
        internal sealed class EnumerateFirstPage : FSharpFunc<Unit, EntrySeq>
        {
            public IPublisher pClient;
            public CallbackDictionary callbackDictionary;
            public string path;
            public FSharpOption<int> pageSize;
            public FSharpOption<string> filter;
            public FSharpOption<string> sortby;
            public FSharpOption<bool> isAsc;
            public FSharpOption<bool> recursive;
            public Guid contextId;

            internal EnumerateFirstPage (IPublisher pClient, CallbackDictionary callbackDictionary, 
                string path, 
                FSharpOption<int> pageSize, 
                FSharpOption<string> filter, 
                FSharpOption<string> sortby, 
                FSharpOption<bool> isAsc, 
                FSharpOption<bool> recursive, 
                Guid contextId
            ) {
                this.pClient = pClient;
                this.callbackDictionary = callbackDictionary;
                this.path = path;
                this.pageSize = pageSize;
                this.filter = filter;
                this.sortby = sortby;
                this.isAsc = isAsc;
                this.recursive = recursive;
                this.contextId = contextId;
            }

            public override EntrySeq Invoke (Unit unitVar)
            {
                // ListEntriesAsync takes sortby, recursive, path, pageSize, isAsc, filter, while
                // this type stores them as path, pageSize, filter, sortby, isAsc, recursive.
                // sortby and filter are both string options, and recursive and isAsc both bool
                // options, so swapping them would still compile.
                return ListEntriesAsync(pClient, callbackDictionary, sortby, recursive, path, pageSize, isAsc, filter, contextId, 0);
            }
        }

        /// <summary>
        /// Chooses between the local file system and the service for a listing, based on a local
        /// existence flag for path and on parentPath.
        /// </summary>
        [Serializable]
        internal sealed class EnumerateEntriesWithParentCheck : FSharpFunc<bool, EntrySeq>
        {
            public IPublisher pClient;
            public CallbackDictionary callbackDictionary;
            public IMountableFileSystem localVFS;
            public string path;
            public FSharpOption<int> pageSize;
            public FSharpOption<string> filter;
            public FSharpOption<string> sortby;
            public FSharpOption<bool> isAsc;
            public FSharpOption<bool> recursive;
            public Guid contextId;
            /// <summary>
            /// Compared by exact ordinal equality with "/", so a null or differently written root
            /// never forces the remote branch.
            /// </summary>
            public string parentPath;

            internal EnumerateEntriesWithParentCheck (IPublisher pClient, CallbackDictionary callbackDictionary, 
                IMountableFileSystem localVFS, 
                string path, 
                FSharpOption<int> pageSize, 
                FSharpOption<string> filter, 
                FSharpOption<string> sortby, 
                FSharpOption<bool> isAsc, 
                FSharpOption<bool> recursive, 
                Guid contextId, 
                string parentPath
            ) {
                this.pClient = pClient;
                this.callbackDictionary = callbackDictionary;
                this.localVFS = localVFS;
                this.path = path;
                this.pageSize = pageSize;
                this.filter = filter;
                this.sortby = sortby;
                this.isAsc = isAsc;
                this.recursive = recursive;
                this.contextId = contextId;
                this.parentPath = parentPath;
            }

            public override EntrySeq Invoke (bool fExists)
            {
                // Diagnostic output on the console for each listing decision.
                Console.WriteLine($"Dir Exists: {(fExists ? "true" : "false")}");

                //If the requested path doesn't exist locally or its parent is the root, ask the service.
                if (
                    (fExists == false) ||
                    (String.Equals(parentPath, "/"))
                )
                {
                    Console.WriteLine("Yielding from service");
                    // Remote listings always start at page 0. For example, path "/home" with
                    // parentPath "/" is listed by the service even when it exists locally.
                    return ListEntriesAsync (pClient, callbackDictionary, sortby, recursive, path, pageSize, isAsc, filter, contextId, 0);
                }
                else
                    return localVFS.EnumerateEntries (path, pageSize, filter, sortby, isAsc, recursive);
            }
        }

        [Serializable]
        internal sealed partial class EntryEnumerationState : FSharpFunc<Unit, EntrySeq>
        {
            /// <summary>
            /// Holds every input for one listing: the local file system, the remote channel, the
            /// filter, sort and paging options, and the contextId that ties its remote page calls
            /// together.
            /// </summary>
            public IPublisher pClient;
            public CallbackDictionary callbackDictionary;
            public IMountableFileSystem localVFS;
            public string path;
            public FSharpOption<int> pageSize;
            public FSharpOption<string> filter;
            public FSharpOption<string> sortby;
            public FSharpOption<bool> isAsc;
            public FSharpOption<bool> recursive;
            public Guid contextId;

            internal EntryEnumerationState (IPublisher pClient, CallbackDictionary callbackDictionary, 
                IMountableFileSystem localVFS, 
                string path, 
                FSharpOption<int> pageSize, 
                FSharpOption<string> filter, 
                FSharpOption<string> sortby, 
                FSharpOption<bool> isAsc, 
                FSharpOption<bool> recursive, 
                Guid contextId
            ) {
                this.pClient = pClient;
                this.callbackDictionary = callbackDictionary;
                this.localVFS = localVFS;
                this.path = path;
                this.pageSize = pageSize;
                this.filter = filter;
                this.sortby = sortby;
                this.isAsc = isAsc;
                this.recursive = recursive;
                this.contextId = contextId;
            }
        }
    }
}
