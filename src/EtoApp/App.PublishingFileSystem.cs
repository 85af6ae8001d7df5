/*
 * Presents a file system that combines a local mountable file system with a remote one reached
 * through a publisher, so callers see both as one. Each remote operation is sent with a fresh Guid
 * through InvokeRemoteAsync, along with a shared dictionary that maps a Guid to a pair of success
 * and error callbacks. PublishingFileSystem is the entry point. Its file and directory methods
 * return delayed async workflows built from the helper function types declared around it, while
 * its metadata and mount-setting methods block until the remote reply arrives. Some operations go
 * only to the local side, some only to the remote side, and some use both or choose between them
 * after a local existence check.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

using Cloudtoid.Interprocess;
using static WelsaRen.Dependencies;
using static WelsaRen.Streams;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Shared;

namespace EtoApp;

public static partial class App
{
    internal sealed partial class EntryEnumerationState : FSharpFunc<Unit, FSharp.Control.IAsyncEnumerable<Tuple<string, EntryMetadata>>>
    {
        /// <summary>
        /// Builds the entry sequence for one EnumerateEntries call, using the captured path,
        /// paging, filter, sort options and the context id.
        /// </summary>
        public override FSharp.Control.IAsyncEnumerable<Tuple<string, EntryMetadata>> Invoke(Unit unitVar)
        {
            // The root, given as "/" or "", has no parent to check, so this branch also avoids
            // calling DirectoryInfo.Parent, which would be null for a root.
            if (string.Equals(path, "/") || string.Equals(path, ""))
            {
                // For the root, every local entry comes first and the remote pages follow; the
                // remote part is delayed so that no request is sent until the local entries have
                // been consumed.
                return FSharp.Control.AsyncSeqExtensions.asyncSeq.Combine(localVFS.EnumerateEntries(path, pageSize, filter, sortby, isAsc, recursive), FSharp.Control.AsyncSeqExtensions.asyncSeq.Delay(new EnumerateFirstPage(pClient, callbackDictionary, path, pageSize, filter, sortby, isAsc, recursive, contextId)));
            }
            // DirectoryInfo resolves the path and takes its parent; for /docs/reports on a
            // Unix-style system this gives /docs.
            string directoryName = new System.IO.DirectoryInfo(path).Parent.FullName;
            PrintfFormat<FSharpFunc<string, Unit>, TextWriter, Unit, Unit> format = new PrintfFormat<FSharpFunc<string, Unit>, TextWriter, Unit, Unit, string>("Checking Dir Exists: %s");
            // Writes a diagnostic line naming the parent directory to the console before the check
            // runs.
            PrintfModule.PrintFormatLineToTextWriter(Console.Out, format).Invoke(directoryName);
            // The local DirectoryExists result for the parent is handed to
            // EnumerateEntriesWithParentCheck, which decides how to produce the entries.
            return FSharp.Control.AsyncSeqExtensions.asyncSeq.Bind(localVFS.DirectoryExists(directoryName), new EnumerateEntriesWithParentCheck(pClient, callbackDictionary, localVFS, path, pageSize, filter, sortby, isAsc, recursive, contextId, directoryName));
        }
    }

    /// <summary>
    /// Runs after the local check on the parent of the directory being deleted and chooses which
    /// side performs the delete.
    /// </summary>
    [Serializable]
    internal sealed class DirectoryExistsContinuation2 : FSharpFunc<bool, FSharpAsync<Unit>>
    {
        public IPublisher pClient;

        /// <summary>
        /// Holds the pending remote callbacks keyed by request Guid; the same instance is passed
        /// along to every helper so that replies can be matched.
        /// </summary>
        public Dictionary<Guid, Tuple<FSharpFunc<object, Unit>, FSharpFunc<Exception, Unit>>> callbackDictionary;

        public IMountableFileSystem localVFS;

        public string path;

        [DebuggerNonUserCode]
        internal DirectoryExistsContinuation2(IPublisher pClient, Dictionary<Guid, Tuple<FSharpFunc<object, Unit>, FSharpFunc<Exception, Unit>>> callbackDictionary, IMountableFileSystem localVFS, string path)
        {
            this.pClient = pClient;
            this.callbackDictionary = callbackDictionary;
            this.localVFS = localVFS;
            this.path = path;
        }

        /// <summary>
        /// fExists is the local DirectoryExists result for the parent of path, not for path itself.
        /// </summary>
        public override FSharpAsync<Unit> Invoke(bool fExists)
        {
            if (fExists)
            {
            }
            else
            {
                // When the parent is absent locally, the delete is sent remotely as
                // VFS.DeleteDirectory with a new request Guid.
                return InvokeRemoteAsync<string, Unit>(pClient, callbackDictionary, Guid.NewGuid(), "VFS", "DeleteDirectory", path);
            }
            // Reached only when the parent exists locally; the delete then runs on the local file
            // system.
            return localVFS.DeleteDirectory(path);
        }
    }

    /// <summary>
    /// Wraps an async bool computation and its continuation so that both can be passed to MakeAsync
    /// as a single step.
    /// </summary>
    [Serializable]
    internal sealed class DirectoryExistsBinder : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpAsync<bool> computation;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpFunc<bool, FSharpAsync<Unit>> binder;

        [DebuggerNonUserCode]
        internal DirectoryExistsBinder(FSharpAsync<bool> computation, FSharpFunc<bool, FSharpAsync<Unit>> binder)
        {
            this.computation = computation;
            this.binder = binder;
        }

        public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt)
        {
            // Runs computation and feeds its bool result to binder within the same async
            // activation, so cancellation and exceptions flow through ctxt.
            return AsyncPrimitives.Bind(ctxt, computation, binder);
        }
    }

    [Serializable]
    internal sealed class DeleteDirectoryAsync : FSharpFunc<Unit, FSharpAsync<Unit>>
    {
        public IPublisher pClient;

        public Dictionary<Guid, Tuple<FSharpFunc<object, Unit>, FSharpFunc<Exception, Unit>>> callbackDictionary;

        public IMountableFileSystem localVFS;

        public string path;

        [DebuggerNonUserCode]
        internal DeleteDirectoryAsync(IPublisher pClient, Dictionary<Guid, Tuple<FSharpFunc<object, Unit>, FSharpFunc<Exception, Unit>>> callbackDictionary, IMountableFileSystem localVFS, string path)
        {
            this.pClient = pClient;
            this.callbackDictionary = callbackDictionary;
            this.localVFS = localVFS;
            this.path = path;
        }

        /// <summary>
        /// Nothing runs until the returned workflow is started, because the caller wraps this in
        /// DefaultAsyncBuilder.Delay.
        /// </summary>
        public override FSharpAsync<Unit> Invoke(Unit unitVar)
        {
            // The existence check targets the parent directory; a root path has no parent, so
            // Parent would be null there.
            FSharpAsync<bool> computation = localVFS.DirectoryExists(new System.IO.DirectoryInfo(path).Parent.FullName);
            FSharpFunc<bool, FSharpAsync<Unit>> binder = new DirectoryExistsContinuation2(pClient, callbackDictionary, localVFS, path);
            return AsyncPrimitives.MakeAsync(new DirectoryExistsBinder(computation, binder));
        }
    }

    /// <summary>
    /// A three-argument folder function used to merge one mount map into another.
    /// </summary>
    [Serializable]
    internal sealed class MountedFileSystemAdder : OptimizedClosures.FSharpFunc<FSharpMap<string, MountedFileSystemInfo>, string, MountedFileSystemInfo, FSharpMap<string, MountedFileSystemInfo>>
    {
        [DebuggerNonUserCode]
        internal MountedFileSystemAdder()
        {
        }

        /// <summary>
        /// Map.Add replaces any existing value under k, so in a fold the map being folded in wins
        /// on duplicate keys.
        /// </summary>
        public override FSharpMap<string, MountedFileSystemInfo> Invoke(FSharpMap<string, MountedFileSystemInfo> map, string k, MountedFileSystemInfo v)
        {
            return MapModule.Add(k, v, map);
        }

        /// <summary>
        /// Shared instance, since the adder keeps no state.
        /// </summary>
        internal static readonly MountedFileSystemAdder Instance = new MountedFileSystemAdder();
    }

    [Serializable]
    [CompilationMapping(SourceConstructFlags.Closure)]
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    [SpecialName]
    internal sealed partial class PublishingFileSystem : IMountableFileSystem
    {
        public IPublisher pClient;

        public Dictionary<Guid, Tuple<FSharpFunc<object, Unit>, FSharpFunc<Exception, Unit>>> callbackDictionary;

        public IMountableFileSystem localVFS;

        /// <summary>
        /// Mounting happens only on the local side; the remote side is not told about the mount.
        /// </summary>
        bool IMountableFileSystem.Mount(string mountTo, IFileSystem fs, [OptionalArgument] FSharpOption<bool> hidden, [OptionalArgument] FSharpOption<int> orderPriority, [OptionalArgument] FSharpOption<EntryMetadata> metadata)
        {
            return localVFS.Mount(mountTo, fs, hidden, orderPriority, metadata);
        }

        /// <summary>
        /// Both sides are always asked to unmount; the remote call blocks until its reply arrives.
        /// </summary>
        bool IMountableFileSystem.UnMount(string mount)
        {
            bool flag = localVFS.UnMount(mount);
            bool flag2 = FSharpAsync.RunSynchronously(InvokeRemoteAsync<string, bool>(pClient, callbackDictionary, Guid.NewGuid(), "VFS", "UnMount", mount), null, null);

            // The result is true if either side removed the mount, so false means neither side had
            // it.
            if (flag)
            {
                return true;
            }
            return flag2;
        }

        /// <summary>
        /// Each file and directory operation returns a delayed workflow, so no local or remote work
        /// begins until the workflow is run, and running it again repeats the work.
        /// </summary>
        FSharpAsync<bool> IFileSystem.FileExists(string path)
        {
            return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(new LocalFileExistsCheck(pClient, callbackDictionary, localVFS, path));
        }

        FSharpAsync<FileMetaData> IFileSystem.GetFileMetadata(string path)
        {
            return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(new FileMetadataCheck(pClient, callbackDictionary, localVFS, path));
        }

        FSharpAsync<Unit> IFileSystem.CopyFile(string pathFrom, string pathTo)
        {
            return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(new CopyFileWorkflow(pClient, callbackDictionary, localVFS, this, pathFrom, pathTo));
        }

        FSharpAsync<Unit> IFileSystem.MoveFile(string pathFrom, string pathTo)
        {
            return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(new MoveFileWorkflow(pClient, callbackDictionary, localVFS, this, pathFrom, pathTo));
        }

        FSharpAsync<Unit> IFileSystem.DeleteFile(string path)
        {
            return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(new DeleteFileWorkflow(pClient, callbackDictionary, localVFS, path));
        }

        FSharpAsync<Unit> IFileSystem.CreateFile(string path)
        {
            return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(new CreateFileWorkflow(pClient, callbackDictionary, localVFS, path));
        }

        FSharpAsync<IStream> IFileSystem.OpenFile(string path)
        {
            return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(new OpenFileWorkflow(pClient, callbackDictionary, localVFS, path));
        }

        FSharpAsync<bool> IFileSystem.DirectoryExists(string path)
        {
            return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(new DirectoryExistsAsync(pClient, callbackDictionary, localVFS, path));
        }

        FSharpAsync<Unit> IFileSystem.CreateDirectory(string path)
        {
            return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(new EnsureParentDirectoryAsync(pClient, callbackDictionary, localVFS, path));
        }

        /// <summary>
        /// The optional paging and filter arguments are passed through unchanged to both the local
        /// and the remote enumeration.
        /// </summary>
        FSharp.Control.IAsyncEnumerable<Tuple<string, EntryMetadata>> IFileSystem.EnumerateEntries(string path, [OptionalArgument] FSharpOption<int> pageSize, [OptionalArgument] FSharpOption<string> filter, [OptionalArgument] FSharpOption<string> sortby, [OptionalArgument] FSharpOption<bool> isAsc, [OptionalArgument] FSharpOption<bool> recursive)
        {
            // A single Guid is created per enumeration and passed in as the context id, so every
            // page of this enumeration shares it.
            Guid guid = Guid.NewGuid();
            return FSharp.Control.AsyncSeqExtensions.asyncSeq.Delay(new EntryEnumerationState(pClient, callbackDictionary, localVFS, path, pageSize, filter, sortby, isAsc, recursive, guid));
        }

        FSharpAsync<Unit> IFileSystem.DeleteDirectory(string path)
        {
            return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(new DeleteDirectoryAsync(pClient, callbackDictionary, localVFS, path));
        }

        /// <summary>
        /// Directory moves go only to the remote side; unlike the other file operations, the remote
        /// call is built immediately rather than inside a delayed workflow.
        /// </summary>
        FSharpAsync<Unit> IFileSystem.MoveDirectory(string pathFrom, string pathTo)
        {
            Tuple<string, string> args = new Tuple<string, string>(pathFrom, pathTo);
            return InvokeRemoteAsync<Tuple<string, string>, Unit>(pClient, callbackDictionary, Guid.NewGuid(), "VFS", "MoveDirectory", args);
        }

        /// <summary>
        /// Disposing owns nothing here; localVFS and pClient are left open.
        /// </summary>
        void IDisposable.Dispose()
        {
        }

        /// <summary>
        /// The name comes from the remote side, and this call blocks the calling thread until the
        /// reply arrives.
        /// </summary>
        string IFileSystem.Name()
        {
            FSharpAsync<string> computation = InvokeRemoteAsync<Unit, string>(pClient, callbackDictionary, Guid.NewGuid(), "VFS", "Name", null);
            return FSharpAsync.RunSynchronously(computation, null, null);
        }

        /// <summary>
        /// Returns the combined mounts of both sides; this blocks on the remote request before
        /// merging.
        /// </summary>
        FSharpMap<string, MountedFileSystemInfo> IMountableFileSystem.MountedFileSystems()
        {
            FSharpAsync<FSharpMap<string, MountedFileSystemInfo>> computation = InvokeRemoteAsync<Unit, FSharpMap<string, MountedFileSystemInfo>>(pClient, callbackDictionary, Guid.NewGuid(), "VFS", "MountedFileSystems", null);
            FSharpMap<string, MountedFileSystemInfo> fSharpMap = FSharpAsync.RunSynchronously(computation, null, null);
            // Folds each remote entry into the local map; on a shared key the remote value
            // replaces the local one, so local {/a: L} and remote {/a: R, /b: S} give {/a: R, /b:
            // S}.
            return MapModule.Fold(MountedFileSystemAdder.Instance, localVFS.MountedFileSystems(), fSharpMap);
        }

        /// <summary>
        /// Icon overrides and normalized-path mappings are stored and read only on the remote side;
        /// each of these methods blocks until its reply arrives.
        /// </summary>
        void IMountableFileSystem.AddMountIconOverides(string path, IconOverrides icon)
        {
            Tuple<string, IconOverrides> arg = new Tuple<string, IconOverrides>(path, icon);
            FSharpAsync<Unit> computation = InvokeRemoteAsync<Tuple<string, IconOverrides>, Unit>(pClient, callbackDictionary, Guid.NewGuid(), "VFS", "AddMountIconOverides", arg);
            FSharpAsync.RunSynchronously(computation, null, null);
        }

        IconOverrides IMountableFileSystem.GetMountIconOverides(string path)
        {
            FSharpAsync<IconOverrides> computation = InvokeRemoteAsync<string, IconOverrides>(pClient, callbackDictionary, Guid.NewGuid(), "VFS", "GetMountIconOverides", path);
            return FSharpAsync.RunSynchronously(computation, null, null);
        }

        bool IMountableFileSystem.RemoveMountIconOverides(string path)
        {
            FSharpAsync<bool> computation = InvokeRemoteAsync<string, bool>(pClient, callbackDictionary, Guid.NewGuid(), "VFS", "RemoveMountIconOverides", path);
            return FSharpAsync.RunSynchronously(computation, null, null);
        }

        void IMountableFileSystem.AddMountNormalizedPath(string path, string replacement)
        {
            Tuple<string, string> arg = new Tuple<string, string>(path, replacement);
            FSharpAsync<Unit> computation = InvokeRemoteAsync<Tuple<string, string>, Unit>(pClient, callbackDictionary, Guid.NewGuid(), "VFS", "AddMountNormalizedPath", arg);
            FSharpAsync.RunSynchronously(computation, null, null);
        }

        string IMountableFileSystem.GetMountNormalizedPath(string path)
        {
            FSharpAsync<string> computation = InvokeRemoteAsync<string, string>(pClient, callbackDictionary, Guid.NewGuid(), "VFS", "GetMountNormalizedPath", path);
            return FSharpAsync.RunSynchronously(computation, null, null);
        }

        bool IMountableFileSystem.RemoveMountNormalizedPath(string path)
        {
            FSharpAsync<bool> computation = InvokeRemoteAsync<string, bool>(pClient, callbackDictionary, Guid.NewGuid(), "VFS", "RemoveMountNormalizedPath", path);
            return FSharpAsync.RunSynchronously(computation, null, null);
        }

        string IMountableFileSystem.GetMountPathFromNormalizedPath(string path)
        {
            FSharpAsync<string> computation = InvokeRemoteAsync<string, string>(pClient, callbackDictionary, Guid.NewGuid(), "VFS", "GetMountPathFromNormalizedPath", path);
            return FSharpAsync.RunSynchronously(computation, null, null);
        }

        string IFileSystem.NativePath()
        {
            FSharpAsync<string> computation = InvokeRemoteAsync<Unit, string>(pClient, callbackDictionary, Guid.NewGuid(), "VFS", "NativePath", null);
            return FSharpAsync.RunSynchronously(computation, null, null);
        }
    }

    /// <summary>
    /// A generic factory that holds the publisher and callback dictionary and fixes its first type
    /// argument when specialized.
    /// </summary>
    [Serializable]
    internal sealed class GetStringFunc : FSharpTypeFunc
    {
        public IPublisher pClient;

        public Dictionary<Guid, Tuple<FSharpFunc<object, Unit>, FSharpFunc<Exception, Unit>>> callbackDictionary;

        [DebuggerNonUserCode]
        internal GetStringFunc(IPublisher pClient, Dictionary<Guid, Tuple<FSharpFunc<object, Unit>, FSharpFunc<Exception, Unit>>> callbackDictionary)
        {
            this.pClient = pClient;
            this.callbackDictionary = callbackDictionary;
        }

        /// <summary>
        /// Fixing the first type argument returns a NestedSpecializer that still needs the second
        /// one.
        /// </summary>
        [DebuggerNonUserCode]
        public override object Specialize<T>()
        {
            return new NestedSpecializer<T>(pClient, callbackDictionary, this);
        }
    }

    /// <summary>
    /// Second stage of the two-step generic specialization; it keeps a reference to the outer
    /// factory that created it.
    /// </summary>
    [Serializable]
    internal sealed class NestedSpecializer<TOuter> : FSharpTypeFunc
    {
        public IPublisher pClient;

        public Dictionary<Guid, Tuple<FSharpFunc<object, Unit>, FSharpFunc<Exception, Unit>>> callbackDictionary;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public GetStringFunc OuterFactory;

        [DebuggerNonUserCode]
        internal NestedSpecializer(IPublisher pClient, Dictionary<Guid, Tuple<FSharpFunc<object, Unit>, FSharpFunc<Exception, Unit>>> callbackDictionary, GetStringFunc outerFactory)
        {
            this.pClient = pClient;
            this.callbackDictionary = callbackDictionary;
            OuterFactory = outerFactory;
        }

        [DebuggerNonUserCode]
        public override object Specialize<T>()
        {
            // Once both type arguments are fixed, this builds the RequestInvoker and hands it the
            // publisher, the callback dictionary and both factory stages.
            return new RequestInvoker<TOuter, T>(pClient, callbackDictionary, OuterFactory, this);
        }
    }
}
