/*
 * Routes file operations for a virtual file system to the file systems mounted under path
 * prefixes. VFS keeps mounts, two-way path mappings and icon overrides in dictionaries. Each file
 * operation returns a deferred async that first awaits pathResolver for the path, then calls the
 * same operation on the file system found for that path. WrapperFileSystem does the opposite step
 * for one mount: it cuts the mount key's length off every incoming path before forwarding, and
 * adds the key back to enumerated entries. The small sealed classes are the function objects those
 * asyncs, folds and picks run; the stateless ones are kept as single shared instances.
 */
using Microsoft.FSharp.Control;
using Shared;
using System;
using System.Collections.Generic;
using static WelsaRen.Streams;

using FSharp.Control;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;

namespace WelsaRen
{
    public static partial class Dependencies
    {
        internal sealed partial class WrapperFileSystem : IFileSystem
        {
            FSharpAsync<Unit> IFileSystem.CopyFile(string pathFrom, string pathTo)
            {
                // Substring only counts characters and does not compare them, so both paths must
                // begin with this mount's key; a path shorter than the key makes Substring throw
                // ArgumentOutOfRangeException.
                return fs.CopyFile(pathFrom.Substring(key.Length), pathTo.Substring(key.Length));
            }

            FSharpAsync<Unit> IFileSystem.MoveFile(string pathFrom, string pathTo)
            {
                // Both paths are rebased on the same key and sent to the same wrapped system, so a
                // move through this wrapper stays inside one mount.
                return fs.MoveFile(pathFrom.Substring(key.Length), pathTo.Substring(key.Length));
            }

            FSharpAsync<Unit> IFileSystem.DeleteFile(string path)
            {
                return fs.DeleteFile(path.Substring(key.Length));
            }

            FSharpAsync<Unit> IFileSystem.CreateFile(string path)
            {
                return fs.CreateFile(path.Substring(key.Length));
            }

            FSharpAsync<IStream> IFileSystem.OpenFile(string path)
            {
                return fs.OpenFile(path.Substring(key.Length));
            }

            FSharpAsync<bool> IFileSystem.DirectoryExists(string path)
            {
                return fs.DirectoryExists(path.Substring(key.Length));
            }

            FSharpAsync<Unit> IFileSystem.CreateDirectory(string path)
            {
                return fs.CreateDirectory(path.Substring(key.Length));
            }

            FSharp.Control.IAsyncEnumerable<Tuple<string, EntryMetadata>> IFileSystem.EnumerateEntries(string path, [OptionalArgument] FSharpOption<int> pageSize, [OptionalArgument] FSharpOption<string> filter, [OptionalArgument] FSharpOption<string> sortby, [OptionalArgument] FSharpOption<bool> isAsc, [OptionalArgument] FSharpOption<bool> recursive)
            {
                FSharpOption<int> arg = pageSize;
                // Unset options get concrete defaults here (page size 100, empty filter and sort,
                // ascending, not recursive), and each is passed on as Some, so the wrapped system
                // never receives an unset option.
                int pageSize2 = Microsoft.FSharp.Core.Operators.DefaultArg<int>(arg, 100);
                FSharpOption<string> arg2 = filter;
                string filter2 = Microsoft.FSharp.Core.Operators.DefaultArg<string>(arg2, "");
                FSharpOption<string> arg3 = sortby;
                string sortby2 = Microsoft.FSharp.Core.Operators.DefaultArg<string>(arg3, "");
                FSharpOption<bool> arg4 = isAsc;
                bool isAsc2 = Microsoft.FSharp.Core.Operators.DefaultArg<bool>(arg4, true);
                FSharpOption<bool> arg5 = recursive;
                bool recursive2 = Microsoft.FSharp.Core.Operators.DefaultArg<bool>(arg5, false);
                // The wrapped system returns paths relative to the mount, and each entry then goes
                // through PrefixEntryPath built with the key. The cut-off prefix is removed on the way in.
                return FSharp.Control.AsyncSeq.map<Tuple<string, EntryMetadata>, Tuple<string, EntryMetadata>>(
                    new PrefixEntryPath(key),
                    fs.EnumerateEntries(path.Substring(key.Length), FSharpOption<int>.Some(pageSize2), FSharpOption<string>.Some(filter2), FSharpOption<string>.Some(sortby2), FSharpOption<bool>.Some(isAsc2), FSharpOption<bool>.Some(recursive2))
                );
            }

            FSharpAsync<Unit> IFileSystem.DeleteDirectory(string path)
            {
                return fs.DeleteDirectory(path.Substring(key.Length));
            }

            FSharpAsync<Unit> IFileSystem.MoveDirectory(string pathFrom, string pathTo)
            {
                return fs.MoveDirectory(pathFrom.Substring(key.Length), pathTo.Substring(key.Length));
            }

            FSharpAsync<Unit> IFileSystem.SetFileLength(string path, long length)
            {
                // Only the path is rebased; the length passes through unchanged.
                return fs.SetFileLength(path.Substring(key.Length), length);
            }

            void IDisposable.Dispose()
            {
                // Disposing the wrapper also disposes the wrapped file system, so that system must
                // not be used through another route afterwards.
                fs.Dispose();
            }

            string IFileSystem.Name()
            {
                // Name and NativePath come straight from the wrapped system; unlike paths, they
                // carry no mount key.
                return fs.Name();
            }

            string IFileSystem.NativePath()
            {
                return fs.NativePath();
            }
        }

        [Serializable]
        public partial class VFS : IMountableFileSystem
        {
            /// <summary>
            /// Curried: this VFS, the requested path, then a flag, and every call shown here passes
            /// false; its unit result is ignored, so only its effects matter.
            /// </summary>
            internal FSharpFunc<VFS, FSharpFunc<string, FSharpFunc<bool, FSharpAsync<Unit>>>> pathResolver;

            internal string name;

            /// <summary>
            /// Maps a mount path to its normalized form; AddMountNormalizedPath and
            /// RemoveMountNormalizedPath keep it paired with normalizedPathToPath.
            /// </summary>
            internal IDictionary<string, string> pathToNormailizedPath;

            /// <summary>
            /// Reverse of pathToNormailizedPath; GetMountPathFromNormalizedPath reads it to turn a
            /// normalized prefix back into a mount path.
            /// </summary>
            internal IDictionary<string, string> normalizedPathToPath;

            /// <summary>
            /// Keyed by the exact path string; lookups do no prefix matching, so a child path does
            /// not inherit its parent's override.
            /// </summary>
            internal IDictionary<string, IconOverrides> pathIcons;

            /// <summary>
            /// Mount key to the mounted file system and its info; Dispose disposes every file
            /// system in it and then empties it.
            /// </summary>
            internal IDictionary<string, Tuple<IFileSystem, MountedFileSystemInfo>> mountDictionary;

            /// <summary>
            /// Starts with no mounts, path mappings or icon overrides; pathResolver is awaited
            /// before each operation, so it can mount what a path needs first.
            /// </summary>
            public VFS(string name, FSharpFunc<VFS, FSharpFunc<string, FSharpFunc<bool, FSharpAsync<Unit>>>> pathResolver)
            {
                this.pathResolver = pathResolver;
                this.name = name;
                // These dictionaries use the default ordinal, case-sensitive string comparison, so
                // paths that differ only in case are separate keys.
                this.pathToNormailizedPath = new Dictionary<string, string>();
                this.normalizedPathToPath = new Dictionary<string, string>();
                this.pathIcons = new Dictionary<string, IconOverrides>();
                this.mountDictionary = new Dictionary<string, Tuple<IFileSystem, MountedFileSystemInfo>>();
            }

            /// <summary>The file system mounted at the longest key that starts the path.</summary>
            internal FSharpOption<IFileSystem> getFS(string path)
            {
                // Returns None (null) when no mount covers the path; FileExists turns that into
                // false, while metadata and SetFileLength throw.
                return VFSTryFindFileSystem(this, path, null);
            }

            FSharpMap<string, MountedFileSystemInfo> IMountableFileSystem.MountedFileSystems()
            {
                // Only mount keys and their info go into the map; the file systems themselves are
                // not exposed.
                return VFSToMap(this, null);
            }

            /// <summary>
            /// Unset options mount a visible folder of order 0.
            /// </summary>
            bool IMountableFileSystem.Mount(string mountTo, IFileSystem fs, FSharpOption<bool> hidden, FSharpOption<int> orderPriority, FSharpOption<EntryMetadata> metadata)
            {
                return VFSMount(this, mountTo, fs, Operators.DefaultArg<bool>(hidden, false), Operators.DefaultArg<int>(orderPriority, 0), Operators.DefaultArg<EntryMetadata>(metadata, EntryMetadata.Folder), null);
            }

            bool IMountableFileSystem.UnMount(string mount)
            {
                return VFSUnmount(this, mount, null);
            }

            string IMountableFileSystem.GetMountPathFromNormalizedPath(string path)
            {
                string arg = path;
                char[] separator = new char[1]
                {
                        '/'
                };
                StringSplitOptions options = StringSplitOptions.RemoveEmptyEntries;
                // The fold starts from a list holding the empty prefix, so a mapping for the root
                // can match and the fold step always has a head.
                FSharpList<string> state = FSharpList<string>.Cons("", FSharpList<string>.Empty);
                // Empty segments are dropped, so "//a/" and "/a" give the same segments.
                string[] key = arg.Split(separator, options);
                // Each step prepends a longer prefix, so the list runs longest first: "/a/b" gives
                // ["/a/b"; "/a"; ""].
                FSharpList<string> paths = ArrayModule.Fold<string, FSharpList<string>>(MountPathPrefixFolder.Instance, state, key);
                FSharpFunc<string, FSharpOption<string>> uncurriedArguments = new MountPathPicker(this, path);
                // TryPick stops at the first prefix found in normalizedPathToPath, so the deepest
                // mapping wins. For example, mapping "/a" to "/m/" turns "/a/b" into "/m/b".
                FSharpOption<string> fSharpOption = ListModule.TryPick(uncurriedArguments, paths);
                if (fSharpOption != null)
                {
                    return fSharpOption.Value;
                }
                // No prefix is mapped, not even the root, so the path comes back unchanged.
                return path;
            }

            void IMountableFileSystem.AddMountIconOverides(string path, IconOverrides icon)
            {
                // The indexer overwrites any earlier override for the same path.
                pathIcons[path] = icon;
            }

            IconOverrides IMountableFileSystem.GetMountIconOverides(string path)
            {
                IconOverrides iconOverrides = default;
                if (pathIcons.TryGetValue(path, out iconOverrides))
                {
                    return iconOverrides;
                }
                // With no override stored, both parts of the returned value are null rather than
                // the lookup failing.
                return new IconOverrides(null, null);
            }

            bool IMountableFileSystem.RemoveMountIconOverides(string path)
            {
                return pathIcons.Remove(path);
            }

            void IMountableFileSystem.AddMountNormalizedPath(string path, string replacement)
            {
                // Both directions are written together so each lookup can map back to the other; a
                // second replacement for the same path overwrites the forward entry.
                pathToNormailizedPath[path] = replacement;
                normalizedPathToPath[replacement] = path;
            }

            string IMountableFileSystem.GetMountNormalizedPath(string path)
            {
                string arg = path;
                char[] separator = new char[1]
                {
                    '/'
                };
                StringSplitOptions options = StringSplitOptions.RemoveEmptyEntries;
                FSharpList<string> state = FSharpList<string>.Cons("", FSharpList<string>.Empty);
                string[] key = arg.Split(separator, options);
                // Same prefix walk as GetMountPathFromNormalizedPath, but against
                // pathToNormailizedPath. For example, mapping "/m" to "/a" turns "/m/x" into
                // "/a/x".
                FSharpList<string> paths = ArrayModule.Fold<string, FSharpList<string>>(NormalizedPathPrefixFolder.Instance, state, key);
                FSharpFunc<string, FSharpOption<string>> uncurriedArguments = new NormalizedPathPicker(this, path);
                FSharpOption<string> fSharpOption = ListModule.TryPick(uncurriedArguments, paths);
                if (fSharpOption != null)
                {
                    return fSharpOption.Value;
                }
                return path;
            }

            bool IMountableFileSystem.RemoveMountNormalizedPath(string path)
            {
                // The forward entry is read first to learn which reverse key to drop; an unknown
                // path changes nothing and returns false.
                if (pathToNormailizedPath.TryGetValue(path, out var value))
                {
                    bool flag1 = pathToNormailizedPath.Remove(path);
                    // The returned result reports whether the reverse entry was removed.
                    return normalizedPathToPath.Remove(value);
                }
                return false;
            }

            FSharpAsync<bool> IFileSystem.FileExists(string path)
            {
                // Delay defers all the work, including the pathResolver call, until the async is
                // started, and repeats it on each start.
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<bool>(new FileExistsDelay(this, path));
            }

            FSharpAsync<FileMetaData> IFileSystem.GetFileMetadata(string path)
            {
                // Unlike FileExists, this fails rather than answering when no mount covers the
                // path after resolving.
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<FileMetaData>(new FileMetadataDelay(this, path));
            }

            FSharpAsync<Unit> IFileSystem.CopyFile(string pathFrom, string pathTo)
            {
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>(new CopyFileAsync(this, pathFrom, pathTo));
            }

            FSharpAsync<Unit> IFileSystem.MoveFile(string pathFrom, string pathTo)
            {
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>(new MoveFileAsync(this, pathFrom, pathTo));
            }

            FSharpAsync<Unit> IFileSystem.DeleteFile(string path)
            {
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>(new DeleteFileAsync(this, path));
            }

            FSharpAsync<Unit> IFileSystem.CreateFile(string path)
            {
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>(new CreateFileAsync(this, path));
            }

            FSharpAsync<IStream> IFileSystem.OpenFile(string path)
            {
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<IStream>(new OpenFileAsync(this, path));
            }

            FSharpAsync<bool> IFileSystem.DirectoryExists(string path)
            {
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<bool>(new DirectoryExistsAsync(this, path));
            }

            FSharpAsync<Unit> IFileSystem.CreateDirectory(string path)
            {
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>(new CreateDirectoryAsync(this, path));
            }

            FSharp.Control.IAsyncEnumerable<Tuple<string, EntryMetadata>> IFileSystem.EnumerateEntries(string path, FSharpOption<int> pageSize, FSharpOption<string> filter, FSharpOption<string> sortby, FSharpOption<bool> isAsc, FSharpOption<bool> recursive)
            {
                // asyncSeq.Delay rebuilds the sequence each time it is enumerated. The options are
                // handed on as received, whereas WrapperFileSystem fills in their defaults.
                return FSharp.Control.AsyncSeqExtensions.asyncSeq.Delay<Tuple<string, EntryMetadata>>(new EnumerateEntriesSeq(this, path, pageSize, filter, sortby, isAsc, recursive));
            }

            FSharpAsync<Unit> IFileSystem.DeleteDirectory(string path)
            {
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>(new DeleteDirectoryAsync(this, path));
            }

            FSharpAsync<Unit> IFileSystem.MoveDirectory(string pathFrom, string pathTo)
            {
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>(new MoveDirectoryAsync(this, pathFrom, pathTo));
            }

            void IDisposable.Dispose()
            {
                // Each mount's file system is disposed in turn; if one Dispose throws, the rest
                // are skipped and the dictionary is not cleared.
                SeqModule.Iterate<IFileSystem>(DisposeFileSystem.Instance, SeqModule.Map<Tuple<IFileSystem, MountedFileSystemInfo>, IFileSystem>(FileSystemOfMount.Instance, mountDictionary.Values));
                // Clearing means a second Dispose finds nothing to dispose again.
                mountDictionary.Clear();
            }

            string IFileSystem.Name()
            {
                return name;
            }

            string IFileSystem.NativePath()
            {
                // The virtual root has no native location of its own, so "/" is returned whatever
                // is mounted.
                return "/";
            }

            FSharpAsync<Unit> IFileSystem.SetFileLength(string path, long length)
            {
                // Resolved like the other operations, then set on the file system that owns the
                // path; GetValue throws when none does.
                return DelayAsync(() =>
                    BindAsync(FSharpFunc<VFS, string>.InvokeFast<bool, FSharpAsync<Unit>>(pathResolver, this, path, false), _ =>
                    OptionModule.GetValue<IFileSystem>(getFS(path)).SetFileLength(path, length)));
            }
        }

        /// <summary>
        /// Fold step that builds the prefix list for GetMountPathFromNormalizedPath; it holds no
        /// state and is shared through Instance.
        /// </summary>
        [Serializable]
        internal sealed class MountPathPrefixFolder : OptimizedClosures.FSharpFunc<FSharpList<string>, string, FSharpList<string>>
        {
            internal static readonly MountPathPrefixFolder Instance = new MountPathPrefixFolder();

            [System.Diagnostics.DebuggerNonUserCode]
            internal MountPathPrefixFolder()
            {
            }

            public override FSharpList<string> Invoke(FSharpList<string> paths, string segment)
            {
                // The latest prefix is the list head, or "" before the first segment; for example,
                // head "/a" and segment "b" put "/a/b" in front of the list.
                string arg = OptionModule.DefaultValue<string>("", ListModule.TryHead<string>(paths));
                return FSharpList<string>.Cons(arg + "/" + segment, paths);
            }
        }

        /// <summary>
        /// Picker for GetMountPathFromNormalizedPath; it captures the VFS and the full path so each
        /// candidate prefix can be checked against it.
        /// </summary>
        [Serializable]
        internal sealed class MountPathPicker : FSharpFunc<string, FSharpOption<string>>
        {
            public VFS @this;

            public string path;

            internal MountPathPicker(VFS @this, string path)
            {
                this.@this = @this;
                this.path = path;
            }

            public override FSharpOption<string> Invoke(string p)
            {
                if (this.@this.normalizedPathToPath.TryGetValue(p, out var value))
                {
                    // The remainder is cut at the prefix's length, which lines up with path when
                    // path is written as '/'-separated segments with one leading '/'. For example,
                    // "/a" mapped to "/m" turns "/a" into "/m/", and a root mapping "" to "/r"
                    // turns "/x" into "/r/x".
                    return FSharpOption<string>.Some(value.TrimEnd('/') + "/" + path.Substring(p.Length).TrimStart('/'));
                }
                return null;
            }
        }

        /// <summary>
        /// Same fold step as MountPathPrefixFolder, used by GetMountNormalizedPath.
        /// </summary>
        [Serializable]
        internal sealed class NormalizedPathPrefixFolder : OptimizedClosures.FSharpFunc<FSharpList<string>, string, FSharpList<string>>
        {
            internal static readonly NormalizedPathPrefixFolder Instance = new NormalizedPathPrefixFolder();

            [System.Diagnostics.DebuggerNonUserCode]
            internal NormalizedPathPrefixFolder()
            {
            }

            public override FSharpList<string> Invoke(FSharpList<string> paths, string segment)
            {
                string arg = OptionModule.DefaultValue<string>("", ListModule.TryHead<string>(paths));
                return FSharpList<string>.Cons(arg + "/" + segment, paths);
            }
        }

        [Serializable]
        internal sealed class NormalizedPathPicker : FSharpFunc<string, FSharpOption<string>>
        {
            public VFS @this;

            public string path;

            internal NormalizedPathPicker(VFS @this, string path)
            {
                this.@this = @this;
                this.path = path;
            }

            public override FSharpOption<string> Invoke(string p)
            {
                if (this.@this.pathToNormailizedPath.TryGetValue(p, out var value))
                {
                    // Joins like MountPathPicker, but maps a mount path prefix to its normalized
                    // form.
                    return FSharpOption<string>.Some(value.TrimEnd('/') + "/" + path.Substring(p.Length).TrimStart('/'));
                }
                return null;
            }
        }

        [Serializable]
        internal sealed class MountInfoSelector : FSharpFunc<KeyValuePair<string, Tuple<IFileSystem, MountedFileSystemInfo>>, Tuple<string, MountedFileSystemInfo>>
        {
            internal static readonly MountInfoSelector Instance = new MountInfoSelector();

            [System.Diagnostics.DebuggerNonUserCode]
            internal MountInfoSelector()
            {
            }

            /// <summary>
            /// Drops the file system and keeps the mount key with its info.
            /// </summary>
            public override Tuple<string, MountedFileSystemInfo> Invoke(KeyValuePair<string, Tuple<IFileSystem, MountedFileSystemInfo>> kv)
            {
                MountedFileSystemInfo item = kv.Value.Item2;
                return new Tuple<string, MountedFileSystemInfo>(kv.Key, item);
            }
        }

        [Serializable]
        internal sealed class ReturnFalse : FSharpFunc<AsyncActivation<bool>, AsyncReturn>
        {
            internal static readonly ReturnFalse Instance = new ReturnFalse();

            [System.Diagnostics.DebuggerNonUserCode]
            internal ReturnFalse()
            {
            }

            public override AsyncReturn Invoke(AsyncActivation<bool> ctxt)
            {
                // Completes at once with false; FileExistsBinder uses it when no mount covers the
                // path.
                return AsyncActivation<bool>.Success(ctxt, false);
            }
        }

        [Serializable]
        internal sealed class FileExistsBinder : FSharpFunc<Unit, FSharpAsync<bool>>
        {
            public VFS @this;

            public string path;

            internal FileExistsBinder(VFS @this, string path)
            {
                this.@this = @this;
                this.path = path;
            }

            public override FSharpAsync<bool> Invoke(Unit _arg1)
            {
                // This runs only after pathResolver has finished, so a mount that the resolver has
                // just added is found here.
                FSharpOption<IFileSystem> fSharpOption = this.@this.getFS(path);
                if (fSharpOption != null)
                {
                    FSharpOption<IFileSystem> fSharpOption2 = fSharpOption;
                    return fSharpOption2.Value.FileExists(path);
                }
                return AsyncPrimitives.MakeAsync<bool>(ReturnFalse.Instance);
            }
        }

        [Serializable]
        internal sealed class FileExistsBind : FSharpFunc<AsyncActivation<bool>, AsyncReturn>
        {
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            public FSharpAsync<Unit> computation;

            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            public FSharpFunc<Unit, FSharpAsync<bool>> binder;

            [System.Diagnostics.DebuggerNonUserCode]
            internal FileExistsBind(FSharpAsync<Unit> computation, FSharpFunc<Unit, FSharpAsync<bool>> binder)
            {
                this.computation = computation;
                this.binder = binder;
            }

            public override AsyncReturn Invoke(AsyncActivation<bool> ctxt)
            {
                // Runs computation first, then passes its unit result to binder and continues the
                // caller's context with the async that binder returns.
                return AsyncPrimitives.Bind<bool, Unit>(ctxt, computation, binder);
            }
        }

        [Serializable]
        internal sealed class FileExistsDelay : FSharpFunc<Unit, FSharpAsync<bool>>
        {
            public VFS @this;

            public string path;

            internal FileExistsDelay(VFS @this, string path)
            {
                this.@this = @this;
                this.path = path;
            }

            public override FSharpAsync<bool> Invoke(Unit unitVar)
            {
                // The resolver's async is only bound here, not started; it runs when the outer
                // async runs.
                FSharpAsync<Unit> computation = FSharpFunc<VFS, string>.InvokeFast<bool, FSharpAsync<Unit>>(this.@this.pathResolver, this.@this, path, false);
                FSharpFunc<Unit, FSharpAsync<bool>> binder = new FileExistsBinder(this.@this, path);
                return AsyncPrimitives.MakeAsync<bool>(new FileExistsBind(computation, binder));
            }
        }

        [Serializable]
        internal sealed class FileMetadataBinder : FSharpFunc<Unit, FSharpAsync<FileMetaData>>
        {
            public VFS @this;

            public string path;

            internal FileMetadataBinder(VFS @this, string path)
            {
                this.@this = @this;
                this.path = path;
            }

            public override FSharpAsync<FileMetaData> Invoke(Unit _arg2)
            {
                // GetValue throws when getFS finds no mount, so the metadata async fails instead
                // of returning a default.
                return OptionModule.GetValue<IFileSystem>(this.@this.getFS(path)).GetFileMetadata(path);
            }
        }

        [Serializable]
        internal sealed class FileMetadataBind : FSharpFunc<AsyncActivation<FileMetaData>, AsyncReturn>
        {
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            public FSharpAsync<Unit> computation;

            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            public FSharpFunc<Unit, FSharpAsync<FileMetaData>> binder;

            [System.Diagnostics.DebuggerNonUserCode]
            internal FileMetadataBind(FSharpAsync<Unit> computation, FSharpFunc<Unit, FSharpAsync<FileMetaData>> binder)
            {
                this.computation = computation;
                this.binder = binder;
            }

            public override AsyncReturn Invoke(AsyncActivation<FileMetaData> ctxt)
            {
                return AsyncPrimitives.Bind<FileMetaData, Unit>(ctxt, computation, binder);
            }
        }

        [Serializable]
        internal sealed class FileMetadataDelay : FSharpFunc<Unit, FSharpAsync<FileMetaData>>
        {
            public VFS @this;

            public string path;

            internal FileMetadataDelay(VFS @this, string path)
            {
                this.@this = @this;
                this.path = path;
            }

            public override FSharpAsync<FileMetaData> Invoke(Unit unitVar)
            {
                FSharpAsync<Unit> computation = FSharpFunc<VFS, string>.InvokeFast<bool, FSharpAsync<Unit>>(this.@this.pathResolver, this.@this, path, false);
                FSharpFunc<Unit, FSharpAsync<FileMetaData>> binder = new FileMetadataBinder(this.@this, path);
                return AsyncPrimitives.MakeAsync<FileMetaData>(new FileMetadataBind(computation, binder));
            }
        }

        [Serializable]
        internal sealed class ReturnUnit : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
        {
            internal static readonly ReturnUnit Instance = new ReturnUnit();

            [System.Diagnostics.DebuggerNonUserCode]
            internal ReturnUnit()
            {
            }

            public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt)
            {
                // F# represents unit as null, so this completes the async with no value.
                return AsyncActivation<Unit>.Success(ctxt, null);
            }
        }

        [Serializable]
        internal sealed partial class bvm : FSharpFunc<Unit, FSharpAsync<Unit>>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal bvm()
            {
            }

            /// <summary>Ends a chain with unit once the step before it has finished.</summary>
            public override FSharpAsync<Unit> Invoke(Unit unitVar) => AsyncPrimitives.MakeAsync<Unit>(ReturnUnit.Instance);

            /// <summary>
            /// Shared instance; the class holds no state.
            /// </summary>
            internal static readonly bvm Instance = new bvm();
        }

        [Serializable]
        internal sealed class DisposeFileSystem : FSharpFunc<IFileSystem, Unit>
        {
            internal static readonly DisposeFileSystem Instance = new DisposeFileSystem();

            [System.Diagnostics.DebuggerNonUserCode]
            internal DisposeFileSystem()
            {
            }

            public override Unit Invoke(IFileSystem fs)
            {
                fs.Dispose();
                // After disposing, null is returned as F#'s unit.
                return null;
            }
        }

        [Serializable]
        internal sealed class FileSystemOfMount : FSharpFunc<Tuple<IFileSystem, MountedFileSystemInfo>, IFileSystem>
        {
            internal static readonly FileSystemOfMount Instance = new FileSystemOfMount();

            [System.Diagnostics.DebuggerNonUserCode]
            internal FileSystemOfMount()
            {
            }

            public override IFileSystem Invoke(Tuple<IFileSystem, MountedFileSystemInfo> mount)
            {
                // Selects the file-system half of a mount entry so that Dispose can dispose it.
                return mount.Item1;
            }
        }

        /// <summary>
        /// The copy: both paths are resolved, then the storages copy it themselves or through
        /// their streams (copyFile).
        /// </summary>
        [Serializable]
        internal sealed class CopyFileAsync : FSharpFunc<Unit, FSharpAsync<Unit>>
        {
            public VFS @this;

            public string pathFrom;

            public string pathTo;

            /// <summary>
            /// The arguments are captured at call time and used when the deferred copy actually
            /// runs.
            /// </summary>
            internal CopyFileAsync(VFS @this, string pathFrom, string pathTo)
            {
                this.@this = @this;
                this.pathFrom = pathFrom;
                this.pathTo = pathTo;
            }

            public override FSharpAsync<Unit> Invoke(Unit unitVar)
            {
                return this.@this.copyFile(pathFrom, pathTo);
            }
        }
    }
}
