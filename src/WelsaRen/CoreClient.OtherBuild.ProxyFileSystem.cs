/*
 * Exposes a file system that merges a local mountable virtual file system with a remote one
 * reached over IPC, where remote work goes through CoreClient.callShared with the shared handler
 * and callbackDictionary under the "VFS" target. Mount touches only the local side, while UnMount
 * and MountedFileSystems consult both sides. DeleteDirectory picks a side by checking locally for
 * the parent directory. MoveDirectory, the name, native path, icon overrides and normalized paths
 * are answered remotely only. File operations and enumeration are handed to closure objects that
 * carry the same handler, dictionary, local system and arguments, while the generic type functions
 * at the end build a curried function over the same pair.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using FSharp.Control;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;

namespace WelsaRen
{
    public static partial class CoreClient
    {
        partial class ia : FSharpFunc<Unit, FSharp.Control.IAsyncEnumerable<Tuple<string, Shared.EntryMetadata>>>
        {
            /// <summary>
            /// Builds the entry sequence for path, using fields declared in the other part of this
            /// partial class. For the root, local entries come first, followed by a sequence that
            /// hy produces only once the local entries have been consumed. For any other path, the
            /// local existence check on the parent decides what hz yields.
            /// </summary>
            public override FSharp.Control.IAsyncEnumerable<Tuple<string, Shared.EntryMetadata>> Invoke(Unit unitVar)
            {
                if ((String.Equals(path, "/")) || (String.Equals(path, "")))
                {
                    return
                         AsyncSeqExtensions.asyncSeq.Combine(
                             localVFS.EnumerateEntries(path, pageSize, filter, sortby, isAsc, recursive),
                             AsyncSeqExtensions.asyncSeq.Delay<Tuple<string, Shared.EntryMetadata>>(
                             new hy(handler, callbackDictionary, path, pageSize, filter, sortby, isAsc, recursive, contextId)));
                }

                // The root is handled above because DirectoryInfo("/").Parent is null, and taking
                // FullName would then throw. FullName also resolves a relative path against the
                // process working directory, so "docs/a" gives an absolute parent ending in
                // "docs".
                string myParentPath = new DirectoryInfo(path).Parent.FullName;

                // Writes "Checking Dir Exists: " plus the parent path to standard output on every
                // non-root enumeration.
                PrintfModule.PrintFormatLineToTextWriter<FSharpFunc<String, Unit>>(Console.Out,
                                    new PrintfFormat<FSharpFunc<String, Unit>, TextWriter, Unit, Unit, String>("Checking Dir Exists: %s"))
                                    .Invoke(myParentPath);

                // The local DirectoryExists call runs only when the sequence is enumerated. Its
                // bool and myParentPath are handed to hz together with the shared contextId.
                return AsyncSeqExtensions.asyncSeq.Bind<bool, Tuple<string, Shared.EntryMetadata>>(localVFS.DirectoryExists(myParentPath),
                    new hz(handler, callbackDictionary, localVFS, path, pageSize, filter, sortby, isAsc, recursive, contextId, myParentPath));
            }
        }

        //Anaonymous Implementation of IMountableFileSystem
        [Serializable]
        class ih : Dependencies.IMountableFileSystem
        {
            /// <summary>
            /// Passed to every callShared call, together with callbackDictionary, which maps each
            /// request Guid to a success callback and a failure callback.
            /// </summary>
            public IPCHandler handler;
            public Dictionary<Guid, Tuple<FSharpFunc<Object, Unit>, FSharpFunc<System.Exception, Unit>>> callbackDictionary;
            /// <summary>
            /// The local side: Mount, UnMount, MountedFileSystems and DeleteDirectory query it
            /// directly, and the closures receive it too.
            /// </summary>
            public Dependencies.IMountableFileSystem localVFS;

            /// <summary>
            /// Mounting is purely local, so a remote mount never learns of fs.
            /// </summary>
            bool Dependencies.IMountableFileSystem.Mount(string mountTo, Dependencies.IFileSystem fs, FSharpOption<bool> hidden, FSharpOption<int> orderPriority, FSharpOption<Shared.EntryMetadata> metadata)
            {            
                return localVFS.Mount(mountTo, fs, hidden, orderPriority, metadata);
            }

            /// <summary>
            /// Both sides are always asked, and the remote call runs even if the local unmount
            /// succeeded. The calling thread blocks with no timeout or cancellation token. If the
            /// remote call throws, the exception escapes even after a successful local unmount.
            /// </summary>
            bool Dependencies.IMountableFileSystem.UnMount(string mount)
            {
                var localResult = localVFS.UnMount(mount);
                var remoteResult = FSharpAsync.RunSynchronously(CoreClient.callShared<string, bool>(handler, callbackDictionary, Guid.NewGuid(), "VFS", "UnMount", mount), FSharpOption<int>.None, FSharpOption<System.Threading.CancellationToken>.None);
                // Local success wins; otherwise the remote answer is returned. For example, local
                // false and remote true gives true.
                if (localResult == true)
                    return true;
                else
                    return remoteResult;

            }

            /// <summary>
            /// Delay defers building and running the fa work until the returned async is started.
            /// The same pattern holds for the file operations below.
            /// </summary>
            FSharpAsync<bool> Dependencies.IFileSystem.FileExists(string path) =>
               ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<bool>(
                    new fa(handler, callbackDictionary, localVFS, path));

            FSharpAsync<Shared.FileMetaData> Dependencies.IFileSystem.GetFileMetadata(string path) =>
              ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Shared.FileMetaData>(
                    new fd(handler, callbackDictionary, localVFS, path));

            /// <summary>
            /// CopyFile and MoveFile also pass this proxy itself, unlike the other file operations.
            /// </summary>
            FSharpAsync<Unit> Dependencies.IFileSystem.CopyFile(string pathFrom, string pathTo) =>
               ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>(
                    new ga(handler, callbackDictionary, localVFS, this, pathFrom, pathTo));

            FSharpAsync<Unit> Dependencies.IFileSystem.MoveFile(string pathFrom, string pathTo) =>
              ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>(
                    new gy(handler, callbackDictionary, localVFS, this, pathFrom, pathTo));

            FSharpAsync<Unit> Dependencies.IFileSystem.DeleteFile(string path) =>
              ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>(
                    new hb(handler, callbackDictionary, localVFS, path));

            FSharpAsync<Unit> Dependencies.IFileSystem.CreateFile(string path) =>
              ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>(
                    new he(handler, callbackDictionary, localVFS, path));

            FSharpAsync<Streams.IStream> Dependencies.IFileSystem.OpenFile(string path) =>
              ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Streams.IStream>(
                    new hh(handler, callbackDictionary, localVFS, path));

            FSharpAsync<bool> Dependencies.IFileSystem.DirectoryExists(string path) =>
                 ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<bool>(
                    new hq(handler, callbackDictionary, localVFS, path));

            FSharpAsync<Unit> Dependencies.IFileSystem.CreateDirectory(string path) =>
                ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>(
                    new ht(handler, callbackDictionary, localVFS, path));

            /// <summary>
            /// Each enumeration call gets its own contextId, shared by every step of that one
            /// sequence through ia and the closures it creates.
            /// </summary>
            FSharp.Control.IAsyncEnumerable<Tuple<string, Shared.EntryMetadata>> Dependencies.IFileSystem.EnumerateEntries(string path, FSharpOption<int> pageSize, FSharpOption<string> filter, FSharpOption<string> sortby, FSharpOption<bool> isAsc, FSharpOption<bool> recursive)
            {
                var contextId = Guid.NewGuid();

                return AsyncSeqExtensions.asyncSeq.Delay<Tuple<string, Shared.EntryMetadata>>(
                         new ia(handler, callbackDictionary, localVFS, path, pageSize, filter, sortby, isAsc, recursive, contextId));
            }

            FSharpAsync<Unit> Dependencies.IFileSystem.DeleteDirectory(string path) =>
             ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>(
                FSharpFunc<Unit, FSharpAsync<Unit>>.FromConverter(unitVar => {
                    /* check first that the parent exists locally */
                    var schmaybe = localVFS.DirectoryExists(new DirectoryInfo(path).Parent.FullName);
                    return ExtraTopLevelOperators.DefaultAsyncBuilder.Bind(schmaybe, FSharpFunc<bool, FSharpAsync<Unit>>.FromConverter(fExists =>
                        {
                            // An existing local parent means the directory is deleted only
                            // locally. Otherwise the path is sent to the remote side with a fresh
                            // request Guid.
                            if (fExists)
                                return localVFS.DeleteDirectory(path);
                            /* we havent got a local parent so we need to go to the server */
                            else
                                return CoreClient.callShared<string, Unit>(handler, callbackDictionary, Guid.NewGuid(), "VFS", "DeleteDirectory", path);
                        }));
                    }));

            /// <summary>
            /// Sent straight to the remote side with no local check, with both paths packed into
            /// one tuple argument.
            /// </summary>
            FSharpAsync<Unit> Dependencies.IFileSystem.MoveDirectory(string pathFrom, string pathTo)
            {
                var arg = Tuple.Create(pathFrom, pathTo);

                return CoreClient.callShared<Tuple<string, string>, Unit>(handler, callbackDictionary, Guid.NewGuid(), "VFS", "MoveDirectory", arg);
            }

            /// <summary>
            /// Intentionally empty: localVFS and handler are not disposed here.
            /// </summary>
            void IDisposable.Dispose()
            {

            }

            /// <summary>
            /// Blocks until the remote name arrives. null stands for the F# unit argument.
            /// </summary>
            string Dependencies.IFileSystem.Name() => 
                FSharpAsync.RunSynchronously(CoreClient.callShared<Unit, string>(handler, callbackDictionary, Guid.NewGuid(), "VFS", "Name", null), FSharpOption<int>.None, FSharpOption<System.Threading.CancellationToken>.None);

            Microsoft.FSharp.Collections.FSharpMap<string, Dependencies.MountedFileSystemInfo> Dependencies.IMountableFileSystem.MountedFileSystems()
            {
                // The remote map is fetched first, blocking, and serves as the fold's starting
                // value.
                var remoteMounts = FSharpAsync.RunSynchronously(CoreClient.callShared<Unit, FSharpMap<string, Dependencies.MountedFileSystemInfo>>(handler, callbackDictionary, Guid.NewGuid(), "VFS", "MountedFileSystems", null), FSharpOption<int>.None, FSharpOption<System.Threading.CancellationToken>.None);

                // Folding the local map into the remote one with Add makes local entries replace
                // remote ones with the same key. For example, if both sides have "/data", the
                // local MountedFileSystemInfo is kept, and keys found on only one side all
                // survive.
                return MapModule.Fold(FSharpFunc<FSharpMap<string, Dependencies.MountedFileSystemInfo>, FSharpFunc<string, FSharpFunc<Dependencies.MountedFileSystemInfo, FSharpMap<string, Dependencies.MountedFileSystemInfo>>>>.FromConverter(map => FSharpFunc<string, FSharpFunc<Dependencies.MountedFileSystemInfo, FSharpMap<string, Dependencies.MountedFileSystemInfo>>>.FromConverter(k => FSharpFunc<Dependencies.MountedFileSystemInfo, FSharpMap<string, Dependencies.MountedFileSystemInfo>>.FromConverter(v => map.Add(k, v)))), localVFS.MountedFileSystems(), remoteMounts);
            }

            /// <summary>
            /// Remote only: the local VFS never sees icon overrides set through this proxy. The
            /// unit result is discarded after blocking.
            /// </summary>
            void Dependencies.IMountableFileSystem.AddMountIconOverides(string path, Dependencies.IconOverrides icon)
            {
                var args = Tuple.Create(path, icon);

                _ = FSharpAsync.RunSynchronously(CoreClient.callShared<Tuple<string, Dependencies.IconOverrides>, Unit>(handler, callbackDictionary, Guid.NewGuid(), "VFS", "AddMountIconOverides", args), FSharpOption<int>.None, FSharpOption<System.Threading.CancellationToken>.None);
            }

            /// <summary>
            /// Looks up icon overrides on the remote side only, blocking until the reply arrives.
            /// </summary>
            Dependencies.IconOverrides Dependencies.IMountableFileSystem.GetMountIconOverides(string path) => FSharpAsync.RunSynchronously(CoreClient.callShared<string, Dependencies.IconOverrides>(handler, callbackDictionary, Guid.NewGuid(), "VFS", "GetMountIconOverides", path), FSharpOption<int>.None, FSharpOption<System.Threading.CancellationToken>.None);

            bool Dependencies.IMountableFileSystem.RemoveMountIconOverides(string path) => FSharpAsync.RunSynchronously(CoreClient.callShared<string, bool>(handler, callbackDictionary, Guid.NewGuid(), "VFS", "RemoveMountIconOverides", path), FSharpOption<int>.None, FSharpOption<System.Threading.CancellationToken>.None);

            /// <summary>
            /// Remote only, like the icon overrides. The replacement travels paired with path in
            /// one tuple.
            /// </summary>
            void Dependencies.IMountableFileSystem.AddMountNormalizedPath(string path, string replacement)
            {
                var args = Tuple.Create(path, replacement);

                _ = FSharpAsync.RunSynchronously(CoreClient.callShared<Tuple<string, string>, Unit>(handler, callbackDictionary, Guid.NewGuid(), "VFS", "AddMountNormalizedPath", args), FSharpOption<int>.None, FSharpOption<System.Threading.CancellationToken>.None);
            }
            /// <summary>
            /// This and the next two lookups are blocking remote calls, each with a fresh Guid.
            /// </summary>
            string Dependencies.IMountableFileSystem.GetMountNormalizedPath(string path) =>
                FSharpAsync.RunSynchronously(CoreClient.callShared<string, string>(handler, callbackDictionary, Guid.NewGuid(), "VFS", "GetMountNormalizedPath", path), FSharpOption<int>.None, FSharpOption<System.Threading.CancellationToken>.None);

            bool Dependencies.IMountableFileSystem.RemoveMountNormalizedPath(string path) =>
                FSharpAsync.RunSynchronously(CoreClient.callShared<string, bool>(handler, callbackDictionary, Guid.NewGuid(), "VFS", "RemoveMountNormalizedPath", path), FSharpOption<int>.None, FSharpOption<System.Threading.CancellationToken>.None);
            string Dependencies.IMountableFileSystem.GetMountPathFromNormalizedPath(string path) =>
                FSharpAsync.RunSynchronously(CoreClient.callShared<string, string>(handler, callbackDictionary, Guid.NewGuid(), "VFS", "GetMountPathFromNormalizedPath", path), FSharpOption<int>.None, FSharpOption<System.Threading.CancellationToken>.None);

            /// <summary>
            /// Reports the remote side's native path, not the local one.
            /// </summary>
            string Dependencies.IFileSystem.NativePath() =>
                FSharpAsync.RunSynchronously(CoreClient.callShared<Unit, string>(handler, callbackDictionary, Guid.NewGuid(), "VFS", "NativePath", null), FSharpOption<int>.None, FSharpOption<System.Threading.CancellationToken>.None);
          
        }

        /// <summary>
        /// A first-class generic value: Specialize&lt;a&gt; fixes the first type parameter and
        /// returns an ij&lt;a&gt; that carries the same handler and dictionary and points back to
        /// this object.
        /// </summary>
        [Serializable]
        class ii : FSharpTypeFunc 
        { 
            public IPCHandler handler; 
            public Dictionary<Guid, Tuple<FSharpFunc<Object, Unit>, FSharpFunc<System.Exception, Unit>>> callbackDictionary;

            /// <summary>
            /// Only stores the IPC state that ij and ik need later.
            /// </summary>
            [DebuggerNonUserCode]
            public ii(IPCHandler handler, Dictionary<Guid, Tuple<FSharpFunc<Object, Unit>, FSharpFunc<System.Exception, Unit>>> callbackDictionary)
            {
                this.handler = handler;
                this.callbackDictionary = callbackDictionary;
            }
            [DebuggerNonUserCode]
            public sealed override object Specialize<a>() { 
                // Each call allocates a new ij<a>, so specializations are not cached.
                return (object)(new ij<a>(handler, callbackDictionary, this)); 
            } 
        }

        [Serializable]
        class ij<a> : FSharpTypeFunc 
        { 
            /// <summary>
            /// Copied unchanged from ii so the final closure can reach the IPC channel.
            /// </summary>
            public IPCHandler handler;
            public Dictionary<Guid, Tuple<FSharpFunc<Object, Unit>, FSharpFunc<System.Exception, Unit>>> callbackDictionary;

            /// <summary>
            /// Back reference hidden from debugger views, kept so ik can reach the outermost type
            /// function.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)] 
            public ii outerTypeFunc; 

            [DebuggerNonUserCode]
            public ij(IPCHandler handler, Dictionary<Guid, Tuple<FSharpFunc<Object, Unit>, FSharpFunc<System.Exception, Unit>>> callbackDictionary, ii outer)
            {
                this.handler = handler;
                this.callbackDictionary = callbackDictionary;
                this.outerTypeFunc = outer;
            }
            /// <summary>
            /// Fixes the second type parameter, giving a curried function that takes a string and
            /// an a and returns b.
            /// </summary>
            [DebuggerNonUserCode]
            public sealed override object Specialize<b>() { 
                // A new ik is built on every call, linked to both enclosing type functions.
                return (object)(new ik<a, b>(handler, callbackDictionary, outerTypeFunc, this)); 
            } 
        }

        [Serializable]
        partial class ik<a, b> : OptimizedClosures.FSharpFunc<string, a, b> 
        { 
            /// <summary>
            /// Same IPC state as in ii and ij. The members of this partial class that use it are
            /// declared in its other part.
            /// </summary>
            public IPCHandler handler;
            public Dictionary<Guid, Tuple<FSharpFunc<Object, Unit>, FSharpFunc<System.Exception, Unit>>> callbackDictionary;

            /// <summary>
            /// Chain back to the type functions that produced this closure, hidden in the debugger
            /// like the one in ij.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)] 
            public ii outerTypeFunc; 

            [DebuggerBrowsable(DebuggerBrowsableState.Never)] 
            public ij<a> innerTypeFunc; 
        }
    }
}
