/*
 * Directory operations here try a locally mounted file system first and fall back to a remote
 * "VFS" service reached through callShared with the shared handler and callback dictionary. The
 * existence check and directory creation bind on a local DirectoryExists result to choose between
 * the two. Enumeration pulls pages from the service one request at a time and chains them into a
 * single async sequence. Every method wraps its work in Delay, so nothing runs until the returned
 * async is started or the sequence is enumerated.
 */
using System;
using System.Collections.Generic;
using System.IO;
using FSharp.Control;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Shared;
using static FSharp.Control.AsyncSeqExtensions;
using static Microsoft.FSharp.Core.ExtraTopLevelOperators;
using Entry = System.Tuple<string, Shared.EntryMetadata>;
using EntrySeq = FSharp.Control.IAsyncEnumerable<System.Tuple<string, Shared.EntryMetadata>>;

namespace WelsaRen {
    public static partial class CoreClient {
        /// <summary>
        /// Yields true as soon as the local file system reports the directory; the service is only
        /// asked when the local answer is false, so the result is true if either side has it.
        /// </summary>
        public static FSharpAsync<bool> GetDirectoryExists(
            IPCHandler handler,
            Dictionary<Guid, Tuple<FSharpFunc<object, Unit>, FSharpFunc<Exception, Unit>>> callbackDictionary,
            Dependencies.IMountableFileSystem localVFS, string path) {
            return DefaultAsyncBuilder.Delay(FuncConvert.FromFunc<Unit, FSharpAsync<bool>>(_ =>
                DefaultAsyncBuilder.Bind(localVFS.DirectoryExists(path), FuncConvert.FromFunc<bool, FSharpAsync<bool>>(fExists => {
                    if(fExists)
                        return DefaultAsyncBuilder.Return(fExists);
                    // Each call gets a fresh Guid, unlike enumeration, which reuses the caller's
                    // contextId.
                    return callShared<string, bool>(handler, callbackDictionary, 
                        Guid.NewGuid(),
                        "VFS", "DirectoryExists", path);
                    }))));
        }

        public static FSharpAsync<Unit> CreateDirectory(
            IPCHandler handler,
            Dictionary<Guid, Tuple<FSharpFunc<object, Unit>, FSharpFunc<Exception, Unit>>> callbackDictionary,
            Dependencies.IMountableFileSystem localVFS, string path) {
            return DefaultAsyncBuilder.Delay(FuncConvert.FromFunc<Unit, FSharpAsync<Unit>>(_ => {
                // Only the parent is checked locally, not the path itself, to decide where the
                // directory is created.
                var parentpath = new DirectoryInfo(path).Parent;
                var computation = localVFS.DirectoryExists(parentpath.FullName);
                return DefaultAsyncBuilder.Bind(computation, FuncConvert.FromFunc<bool, FSharpAsync<Unit>>(fExists => {
                    // If the parent exists locally, the directory is made locally; otherwise
                    // creation is delegated to the service.
                    if(fExists)
                        return localVFS.CreateDirectory(path);
                    else
                        return callShared<string, Unit>(handler, callbackDictionary, Guid.NewGuid(), "VFS", "CreateDirectory", path);
                    }));
            }));
        }

        /// <summary>
        /// Fetches one page from the service and, if that page is full, recurses for the next one
        /// with currentPage + 1, passing the same contextId on every request.
        /// </summary>
        public static EntrySeq EnumerateEntries(
            IPCHandler handler,
            Dictionary<Guid, Tuple<FSharpFunc<object, Unit>, FSharpFunc<Exception, Unit>>> callbackDictionary,
            FSharpOption<string> sortby, 
            FSharpOption<bool> recursive, 
            string path, 
            FSharpOption<int> pageSize, 
            FSharpOption<bool> isAsc,
            FSharpOption<string> filter, 
            Guid contextId,
            int currentPage) {
            return asyncSeq.Delay(FuncConvert.FromFunc<Unit, EntrySeq>(_ => {
                // The request tuple is ordered path, pageSize, filter, sortby, isAsc, recursive,
                // which differs from this method's parameter order.
                var request = callShared<Tuple<string, FSharpOption<int>,FSharpOption<string>,FSharpOption<string>, FSharpOption<bool>, FSharpOption<bool>>, Entry[]>(
                    handler, 
                    callbackDictionary, 
                    contextId, 
                    "VFS",
                    "EnumerateEntries",
                    new Tuple<string, FSharpOption<int>, FSharpOption<string>, FSharpOption<string>, FSharpOption<bool>, FSharpOption<bool>>(path, pageSize, filter, sortby, isAsc, recursive)
                    );
                return asyncSeq.Bind(request, FuncConvert.FromFunc<Entry[], EntrySeq>(page => {
                    // An empty page ends the sequence immediately.
                    if(page.Length > 0)
                        return asyncSeq.Combine(
                            asyncSeq.For(page, FuncConvert.FromFunc<Entry, EntrySeq>(entry => AsyncSeq.singleton(entry))),
                            asyncSeq.Delay(FuncConvert.FromFunc<Unit, EntrySeq>(__ => {
                                // A full page means more entries may follow, and pageSize defaults
                                // to 100 when absent. With no pageSize, a page of 100 entries
                                // triggers another request, while a page of 37 stops. The Delay
                                // defers that request until the consumer reads past this page's
                                // last entry.
                                if(page.Length == OptionModule.DefaultValue(100, pageSize))
                                    return EnumerateEntries(handler, callbackDictionary, sortby, recursive, path, pageSize, isAsc, filter, contextId, currentPage+1);
                                else
                                    return AsyncSeq.empty<Entry>();
                                })));
                    return AsyncSeq.empty<Entry>();
                }));
            }));
        }

        public static EntrySeq EnumerateEntriesFromService(
            IPCHandler handler,
            Dictionary<Guid, Tuple<FSharpFunc<object, Unit>, FSharpFunc<Exception, Unit>>> callbackDictionary,
            string path, 
            FSharpOption<int> pageSize, 
            FSharpOption<string> filter, 
            FSharpOption<string> sortby, 
            FSharpOption<bool> isAsc, 
            FSharpOption<bool> recursive, 
            Guid contextId)
        {
            // Starts paging at page 0.
            return asyncSeq.Delay(FuncConvert.FromFunc<Unit, EntrySeq>(_ =>
                EnumerateEntries(handler, callbackDictionary, sortby, recursive, path, pageSize, isAsc, filter, contextId, 0)));
        }
        
        public static EntrySeq EnumerateEntriesLocal(
            IPCHandler handler,
            Dictionary<Guid, Tuple<FSharpFunc<object, Unit>, FSharpFunc<Exception, Unit>>> callbackDictionary,
            Dependencies.IMountableFileSystem localVFS,
            string path, 
            FSharpOption<int> pageSize, 
            FSharpOption<string> filter, 
            FSharpOption<string> sortby, 
            FSharpOption<bool> isAsc, 
            FSharpOption<bool> recursive, 
            Guid contextId)
        {
            return asyncSeq.Delay(FuncConvert.FromFunc<Unit, EntrySeq>(_ => {
                // Takes the directory that contains path, not path itself, as the local existence
                // test.
                var parentPath = new FileInfo(path).Directory.FullName;
                var computation = localVFS.DirectoryExists(parentPath);
                return asyncSeq.Bind(computation, FuncConvert.FromFunc<bool, EntrySeq>(fExists => {
                    // Logs the local check result to the console on every enumeration.
                    Console.WriteLine("Dir Exists: " + (fExists ? "true" : "false"));
                    // The service handles the listing when the containing directory is missing
                    // locally or is exactly "/".
                    if(!fExists || String.Equals(parentPath, "/")) {
                        Console.WriteLine("Yielding from service");
                        // A fresh service enumeration always starts from page 0.
                        return EnumerateEntries(handler, callbackDictionary, sortby, recursive, path, pageSize, isAsc, filter, contextId, 0);
                    }
                    else
                        return localVFS.EnumerateEntries(path, pageSize, filter, sortby, isAsc, recursive);
                }));
            }));
        }
    }
}
