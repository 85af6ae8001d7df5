/*
 * Runs directory operations (create, delete, move, list) against a virtual file system whose paths
 * are served by mounted file systems. Each operation is a chain of F# closures: the VFS's
 * pathResolver runs first, then a continuation uses getFS to find the owning file system and
 * delegates to it. Nothing runs when Invoke builds the async or sequence; the resolver and the
 * file system call only run once the caller starts or enumerates the result. Listing also merges
 * synthetic entries for mount points below the path, placed before or after the file system's own
 * entries by each mount's OrderPriority.
 */
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Control;
using Shared;
using FSharp.Control;
using System;
using EntryTuple = System.Tuple<string, Shared.EntryMetadata>;
using OrderedEntry = System.Tuple<System.Tuple<string, Shared.EntryMetadata>, int>;
using AsyncEntries = FSharp.Control.IAsyncEnumerable<System.Tuple<string, Shared.EntryMetadata>>;
using MountPair = System.Collections.Generic.KeyValuePair<string, System.Tuple<WelsaRen.Dependencies.IFileSystem, WelsaRen.Dependencies.MountedFileSystemInfo>>;

namespace WelsaRen;

public static partial class Dependencies
{
    /// <summary>
    /// Creates the directory on the file system that owns the path, once the path has been resolved.
    /// </summary>
    internal sealed partial class CreateDirectoryAfterResolve : FSharpFunc<Unit, FSharpAsync<Unit>>
    {
        /// <summary>
        /// Runs only after the resolver has completed. OptionModule.GetValue throws if getFS
        /// returns None, so creating under a path that no file system owns fails here rather than
        /// being ignored.
        /// </summary>
        public override FSharpAsync<Unit> Invoke(Unit unit)
        {
            return OptionModule.GetValue(@this.getFS(path)).CreateDirectory(path);
        }
    }

    /// <summary>
    /// Binds two asyncs inside one activation: computation (the path resolution) runs first and
    /// binder receives its unit result. It is the body handed to AsyncPrimitives.MakeAsync, so it
    /// runs only when the resulting async is started.
    /// </summary>
    internal sealed class CreateDirectoryBind : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
    {
        public FSharpAsync<Unit> computation;
        public FSharpFunc<Unit, FSharpAsync<Unit>> binder;

        internal CreateDirectoryBind(FSharpAsync<Unit> computation, FSharpFunc<Unit, FSharpAsync<Unit>> binder)
        {
            this.computation = computation;
            this.binder = binder;
        }

        public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt)
        {
            return AsyncPrimitives.Bind<Unit, Unit>(ctxt, computation, binder);
        }
    }

    /// <summary>
    /// Resolves the path, then creates the directory.
    /// </summary>
    internal sealed class CreateDirectoryAsync : FSharpFunc<Unit, FSharpAsync<Unit>>
    {
        public VFS @this;
        public string path;

        internal CreateDirectoryAsync(VFS @this, string path)
        {
            this.@this = @this;
            this.path = path;
        }

        /// <summary>
        /// Passes false as the resolver flag, as delete and both move steps do; only listing passes
        /// true.
        /// </summary>
        public override FSharpAsync<Unit> Invoke(Unit unit)
        {
            var resolve = FSharpFunc<VFS, string>.InvokeFast<bool, FSharpAsync<Unit>>(@this.pathResolver, @this, path, false);
            FSharpFunc<Unit, FSharpAsync<Unit>> create = new CreateDirectoryAfterResolve(@this, path);
            // Because the resolve step is bound rather than awaited here, getFS is consulted after
            // resolution, so any mounts the resolver sets up are visible when the owner is looked
            // up.
            return AsyncPrimitives.MakeAsync<Unit>(new CreateDirectoryBind(resolve, create));
        }
    }

    /// <summary>
    /// Sort key for mount entries paired with their OrderPriority; Item2 is the priority.
    /// </summary>
    internal sealed class OrderSelector : FSharpFunc<OrderedEntry, int>
    {
        internal OrderSelector()
        {
        }

        public override int Invoke(OrderedEntry entry)
        {
            return entry.Item2;
        }

        internal static readonly OrderSelector Instance = new OrderSelector();
    }

    /// <summary>
    /// Key for DistinctBy, so that several mounts reached through the same immediate child give one
    /// entry. Duplicates share a child path and so the same metadata, which makes the kept copy
    /// indifferent.
    /// </summary>
    internal sealed class NameSelector : FSharpFunc<EntryTuple, string>
    {
        internal NameSelector()
        {
        }

        public override string Invoke(EntryTuple entry)
        {
            return entry.Item1;
        }

        internal static readonly NameSelector Instance = new NameSelector();
    }

    /// <summary>
    /// Maps a mount point below the path to the immediate child of the path that leads to it.
    /// Hidden mounts are skipped.
    /// </summary>
    internal sealed class MountChildChooser : FSharpFunc<MountPair, FSharpOption<EntryTuple>>
    {
        public VFS @this;
        public string path;

        internal MountChildChooser(VFS @this, string path)
        {
            this.@this = @this;
            this.path = path;
        }

        /// <summary>
        /// Returning null is F#'s None, so Choose drops the mount.
        /// </summary>
        public override FSharpOption<EntryTuple> Invoke(MountPair mount)
        {
            // Accepts only mounts at or under path on a segment boundary. For path "/data",
            // "/database" is rejected because the character after the prefix is 'b', not '/'. When
            // path ends with "/", the prefix itself supplies the boundary.
            if (!mount.Key.StartsWith(path) || (mount.Key.Length > path.Length && !path.EndsWith("/") && mount.Key[path.Length] != '/'))
            {
                return null;
            }

            // For path "/data" and mount "/data/a/b" the remainder "/a/b" gives segments
            // ["a","b"]; empty pieces from leading or doubled slashes are removed.
            var segments = mount.Key.Substring(path.Length).Split('/', StringSplitOptions.RemoveEmptyEntries);
            // No segments means the mount is the path itself, which is not its own child. Hidden
            // is checked on the mount being examined, not on the child it leads to.
            if (segments.Length == 0 || mount.Value.Item2.Hidden)
            {
                return null;
            }

            // TrimEnd keeps the root from doubling the slash: path "/" and segment "a" give "/a",
            // not "//a".
            var childPath = string.Concat(path.TrimEnd('/'), "/", segments[0]);
            // If the child is itself a mount point, its own metadata is listed.
            if (@this.mountDictionary.TryGetValue(childPath, out var childMount))
            {
                return FSharpOption<EntryTuple>.Some(new EntryTuple(childPath, childMount.Item2.Metadata));
            }

            // Otherwise the child exists only as a step toward a deeper mount, so it is shown as a
            // plain folder.
            return FSharpOption<EntryTuple>.Some(new EntryTuple(childPath, EntryMetadata.Folder));
        }
    }

    /// <summary>
    /// Selects mounts listed before the file system's own entries.
    /// </summary>
    internal sealed class NegativeOrderFilter : FSharpFunc<OrderedEntry, bool>
    {
        internal NegativeOrderFilter()
        {
        }

        public override bool Invoke(OrderedEntry entry)
        {
            return entry.Item2 < 0;
        }

        internal static readonly NegativeOrderFilter Instance = new NegativeOrderFilter();
    }

    /// <summary>
    /// Selects mounts listed after the file system's entries, including priority 0, which every
    /// non-mount child gets.
    /// </summary>
    internal sealed class NonNegativeOrderFilter : FSharpFunc<OrderedEntry, bool>
    {
        internal NonNegativeOrderFilter()
        {
        }

        public override bool Invoke(OrderedEntry entry)
        {
            return entry.Item2 >= 0;
        }

        internal static readonly NonNegativeOrderFilter Instance = new NonNegativeOrderFilter();
    }

    /// <summary>
    /// Delayed tail of the listing: turns the trailing mount array into an async sequence only when
    /// it is reached.
    /// </summary>
    internal sealed class TrailingEntries : FSharpFunc<Unit, AsyncEntries>
    {
        public EntryTuple[] fsZeroOrAbove;

        internal TrailingEntries(EntryTuple[] fsZeroOrAbove)
        {
            this.fsZeroOrAbove = fsZeroOrAbove;
        }

        public override AsyncEntries Invoke(Unit unit)
        {
            return AsyncSeq.ofSeq<EntryTuple>(fsZeroOrAbove);
        }
    }

    /// <summary>
    /// Middle and tail of the listing: the file system's entries, then the non-negative mounts.
    /// </summary>
    internal sealed class CombinedEntries : FSharpFunc<Unit, AsyncEntries>
    {
        public EntryTuple[] fsZeroOrAbove;
        public AsyncEntries entriesSeq;

        internal CombinedEntries(EntryTuple[] fsZeroOrAbove, AsyncEntries entriesSeq)
        {
            this.fsZeroOrAbove = fsZeroOrAbove;
            this.entriesSeq = entriesSeq;
        }

        public override AsyncEntries Invoke(Unit unit)
        {
            // Delay defers building the trailing part until enumeration reaches the end of
            // entriesSeq.
            return AsyncSeqExtensions.asyncSeq.Combine<EntryTuple>(entriesSeq, AsyncSeqExtensions.asyncSeq.Delay<EntryTuple>(new TrailingEntries(fsZeroOrAbove)));
        }
    }

    /// <summary>
    /// Lists the entries of a path: mounts with a negative order first, then the entries of the owning file system,
    /// then the remaining mounts.
    /// </summary>
    internal sealed class EnumerateEntriesBody : FSharpFunc<Unit, AsyncEntries>
    {
        public VFS @this;
        public string path;
        public FSharpOption<int> pageSize;
        public FSharpOption<string> filter;
        public FSharpOption<string> sortby;
        public FSharpOption<bool> isAsc;
        public FSharpOption<bool> recursive;

        internal EnumerateEntriesBody(VFS @this, string path, FSharpOption<int> pageSize, FSharpOption<string> filter, FSharpOption<string> sortby, FSharpOption<bool> isAsc, FSharpOption<bool> recursive)
        {
            this.@this = @this;
            this.path = path;
            this.pageSize = pageSize;
            this.filter = filter;
            this.sortby = sortby;
            this.isAsc = isAsc;
            this.recursive = recursive;
        }

        /// <summary>
        /// Builds the listing once the path has been resolved. Mount entries come from a snapshot
        /// of mountDictionary taken at this point and are one level deep; the recursive flag is
        /// passed only to the owning file system.
        /// </summary>
        public override AsyncEntries Invoke(Unit unit)
        {
            // Missing options get defaults: page size 100, empty filter and sort key, ascending,
            // not recursive. All are then passed to the file system as Some, so it never sees
            // None.
            var pageSizeValue = Operators.DefaultArg(pageSize, 100);
            var filterValue = Operators.DefaultArg(filter, "");
            var sortValue = Operators.DefaultArg(sortby, "");
            var ascending = Operators.DefaultArg(isAsc, true);
            var recursiveValue = Operators.DefaultArg(recursive, false);

            // Maps every mount to the child of path that leads to it, drops non-matches, then
            // removes duplicate child paths.
            var mountEntries = ArrayModule.DistinctBy(NameSelector.Instance, ArrayModule.Choose(new MountChildChooser(@this, path), SeqModule.ToArray(@this.mountDictionary)));

            var withOrder = new OrderedEntry[mountEntries.Length];
            for (var index = 0; index < withOrder.Length; index++)
            {
                var entry = mountEntries[index];
                // Only children that are mounts themselves carry a priority; synthetic folders get
                // 0. Example: children with priorities 2, -1 and a synthetic folder sort as -1, 0,
                // 2.
                var order = @this.mountDictionary.TryGetValue(entry.Item1, out var mount) ? mount.Item2.OrderPriority : 0;
                withOrder[index] = new OrderedEntry(new EntryTuple(entry.Item1, entry.Item2), order);
            }

            // Order among mounts with equal priority is not defined here.
            var sorted = ArrayModule.SortBy(OrderSelector.Instance, withOrder);
            // With priorities -1, 0 and 2, only the -1 entry goes before the file system's
            // entries; the 0 and 2 entries follow them.
            var fsBelowZero = Array.ConvertAll(ArrayModule.Filter(NegativeOrderFilter.Instance, sorted), ordered => ordered.Item1);
            var fsZeroOrAbove = Array.ConvertAll(ArrayModule.Filter(NonNegativeOrderFilter.Instance, sorted), ordered => ordered.Item1);

            // getFS returns an F# option, where None is null in C#; that is what the next check
            // tests.
            var fileSystem = @this.getFS(path);
            // With no owning file system the listing still returns the mount entries and simply
            // has nothing in between, rather than failing as create and delete do.
            var entriesSeq = fileSystem == null
                ? AsyncSeq.empty<EntryTuple>()
                : fileSystem.Value.EnumerateEntries(path, FSharpOption<int>.Some(pageSizeValue), FSharpOption<string>.Some(filterValue), FSharpOption<string>.Some(sortValue), FSharpOption<bool>.Some(ascending), FSharpOption<bool>.Some(recursiveValue));

            // Final order: negative-priority mounts, then the file system's entries, then the
            // remaining mounts. Each later part is delayed, so the file system is not queried
            // until the first part is used up.
            return AsyncSeqExtensions.asyncSeq.Combine<EntryTuple>(AsyncSeq.ofSeq<EntryTuple>(fsBelowZero), AsyncSeqExtensions.asyncSeq.Delay<EntryTuple>(new CombinedEntries(fsZeroOrAbove, entriesSeq)));
        }
    }

    /// <summary>
    /// Resolves the path, then lists its entries.
    /// </summary>
    internal sealed class EnumerateEntriesSeq : FSharpFunc<Unit, AsyncEntries>
    {
        public VFS @this;
        public string path;
        public FSharpOption<int> pageSize;
        public FSharpOption<string> filter;
        public FSharpOption<string> sortby;
        public FSharpOption<bool> isAsc;
        public FSharpOption<bool> recursive;

        internal EnumerateEntriesSeq(VFS @this, string path, FSharpOption<int> pageSize, FSharpOption<string> filter, FSharpOption<string> sortby, FSharpOption<bool> isAsc, FSharpOption<bool> recursive)
        {
            this.@this = @this;
            this.path = path;
            this.pageSize = pageSize;
            this.filter = filter;
            this.sortby = sortby;
            this.isAsc = isAsc;
            this.recursive = recursive;
        }

        /// <summary>
        /// asyncSeq.Bind awaits the resolver, passing true, before running the body, so nothing is
        /// listed and no mount snapshot is taken until the caller starts enumerating.
        /// </summary>
        public override AsyncEntries Invoke(Unit unit)
        {
            return AsyncSeqExtensions.asyncSeq.Bind<Unit, EntryTuple>(FSharpFunc<VFS, string>.InvokeFast<bool, FSharpAsync<Unit>>(@this.pathResolver, @this, path, true), new EnumerateEntriesBody(@this, path, pageSize, filter, sortby, isAsc, recursive));
        }
    }

    /// <summary>
    /// Deletes the directory on the file system that owns the path, once the path has been resolved.
    /// </summary>
    internal sealed class DeleteDirectoryAfterResolve : FSharpFunc<Unit, FSharpAsync<Unit>>
    {
        public VFS @this;
        public string path;

        internal DeleteDirectoryAfterResolve(VFS @this, string path)
        {
            this.@this = @this;
            this.path = path;
        }

        /// <summary>
        /// Like creation, this throws through OptionModule.GetValue when no file system owns the
        /// path after resolution.
        /// </summary>
        public override FSharpAsync<Unit> Invoke(Unit unit)
        {
            return OptionModule.GetValue(@this.getFS(path)).DeleteDirectory(path);
        }
    }

    /// <summary>
    /// Same bind as for creation: resolution first, then the delete continuation, run when the
    /// async is started.
    /// </summary>
    internal sealed class DeleteDirectoryBind : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
    {
        public FSharpAsync<Unit> computation;
        public FSharpFunc<Unit, FSharpAsync<Unit>> binder;

        internal DeleteDirectoryBind(FSharpAsync<Unit> computation, FSharpFunc<Unit, FSharpAsync<Unit>> binder)
        {
            this.computation = computation;
            this.binder = binder;
        }

        public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt)
        {
            return AsyncPrimitives.Bind<Unit, Unit>(ctxt, computation, binder);
        }
    }

    /// <summary>
    /// Resolves the path, then deletes the directory.
    /// </summary>
    internal sealed class DeleteDirectoryAsync : FSharpFunc<Unit, FSharpAsync<Unit>>
    {
        public VFS @this;
        public string path;

        internal DeleteDirectoryAsync(VFS @this, string path)
        {
            this.@this = @this;
            this.path = path;
        }

        /// <summary>
        /// Resolution happens before getFS is consulted, for the same reason as in creation.
        /// </summary>
        public override FSharpAsync<Unit> Invoke(Unit unit)
        {
            var resolve = FSharpFunc<VFS, string>.InvokeFast<bool, FSharpAsync<Unit>>(@this.pathResolver, @this, path, false);
            FSharpFunc<Unit, FSharpAsync<Unit>> delete = new DeleteDirectoryAfterResolve(@this, path);
            return AsyncPrimitives.MakeAsync<Unit>(new DeleteDirectoryBind(resolve, delete));
        }
    }

    /// <summary>
    /// Moves the directory when both paths belong to the same file system.
    /// </summary>
    internal sealed class MoveDirectoryAfterResolve : FSharpFunc<Unit, FSharpAsync<Unit>>
    {
        public VFS @this;
        public string pathFrom;
        public string pathTo;

        internal MoveDirectoryAfterResolve(VFS @this, string pathFrom, string pathTo)
        {
            this.@this = @this;
            this.pathFrom = pathFrom;
            this.pathTo = pathTo;
        }

        /// <summary>
        /// Looks up both owners after both paths have been resolved.
        /// </summary>
        public override FSharpAsync<Unit> Invoke(Unit unit)
        {
            var fromFs = @this.getFS(pathFrom);
            var toFs = @this.getFS(pathTo);
            // Moves are only delegated when both owners exist and are equal under F# generic
            // equality; a move between two different file systems is not attempted.
            if (fromFs != null && toFs != null && LanguagePrimitives.HashCompare.GenericEqualityIntrinsic(fromFs.Value, toFs.Value))
            {
                return fromFs.Value.MoveDirectory(pathFrom, pathTo);
            }

            // A missing owner for either path and a move across two file systems both end here
            // with this message.
            throw new Exception("One or more FS do not exist");
        }
    }

    /// <summary>
    /// Binds target resolution to the actual move; it is the inner of the two stages.
    /// </summary>
    internal sealed class MoveDirectoryTargetBind : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
    {
        public FSharpAsync<Unit> computation;
        public FSharpFunc<Unit, FSharpAsync<Unit>> binder;

        internal MoveDirectoryTargetBind(FSharpAsync<Unit> computation, FSharpFunc<Unit, FSharpAsync<Unit>> binder)
        {
            this.computation = computation;
            this.binder = binder;
        }

        public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt)
        {
            return AsyncPrimitives.Bind<Unit, Unit>(ctxt, computation, binder);
        }
    }

    /// <summary>
    /// Resolves the destination path, then moves the directory.
    /// </summary>
    internal sealed class MoveDirectoryResolveTarget : FSharpFunc<Unit, FSharpAsync<Unit>>
    {
        public VFS @this;
        public string pathFrom;
        public string pathTo;

        internal MoveDirectoryResolveTarget(VFS @this, string pathFrom, string pathTo)
        {
            this.@this = @this;
            this.pathFrom = pathFrom;
            this.pathTo = pathTo;
        }

        /// <summary>
        /// Second stage: runs after the source path has been resolved, resolves the target, then
        /// hands off to the move.
        /// </summary>
        public override FSharpAsync<Unit> Invoke(Unit unit)
        {
            var resolve = FSharpFunc<VFS, string>.InvokeFast<bool, FSharpAsync<Unit>>(@this.pathResolver, @this, pathTo, false);
            FSharpFunc<Unit, FSharpAsync<Unit>> move = new MoveDirectoryAfterResolve(@this, pathFrom, pathTo);
            return AsyncPrimitives.MakeAsync<Unit>(new MoveDirectoryTargetBind(resolve, move));
        }
    }

    /// <summary>
    /// Binds source resolution to the second stage; it is the outer of the two stages.
    /// </summary>
    internal sealed class MoveDirectorySourceBind : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
    {
        public FSharpAsync<Unit> computation;
        public FSharpFunc<Unit, FSharpAsync<Unit>> binder;

        internal MoveDirectorySourceBind(FSharpAsync<Unit> computation, FSharpFunc<Unit, FSharpAsync<Unit>> binder)
        {
            this.computation = computation;
            this.binder = binder;
        }

        public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt)
        {
            return AsyncPrimitives.Bind<Unit, Unit>(ctxt, computation, binder);
        }
    }

    /// <summary>
    /// Moves a directory: resolves the source path, then MoveDirectoryResolveTarget resolves the target and
    /// moves it within the one file system that owns both.
    /// </summary>
    internal sealed class MoveDirectoryAsync : FSharpFunc<Unit, FSharpAsync<Unit>>
    {
        public VFS @this;
        public string pathFrom;
        public string pathTo;

        internal MoveDirectoryAsync(VFS @this, string pathFrom, string pathTo)
        {
            this.@this = @this;
            this.pathFrom = pathFrom;
            this.pathTo = pathTo;
        }

        /// <summary>
        /// Source is resolved before target, and the owners are compared only after both
        /// resolutions, so both paths' mounts are in place when the move is checked.
        /// </summary>
        public override FSharpAsync<Unit> Invoke(Unit unit)
        {
            var resolve = FSharpFunc<VFS, string>.InvokeFast<bool, FSharpAsync<Unit>>(@this.pathResolver, @this, pathFrom, false);
            FSharpFunc<Unit, FSharpAsync<Unit>> move = new MoveDirectoryResolveTarget(@this, pathFrom, pathTo);
            return AsyncPrimitives.MakeAsync<Unit>(new MoveDirectorySourceBind(resolve, move));
        }
    }
}
