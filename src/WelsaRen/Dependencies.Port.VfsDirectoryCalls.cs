/*
 * Implements VFS directory operations as F# async workflows, each first awaiting pathResolver on
 * its target path and then dispatching to the file system that getFS returns for that path.
 * createDirectory and deleteDirectory forward directly, and moveFile requires both paths to map to
 * the same file system. enumerateEntries merges synthetic folder entries for mount points under
 * the path with the mapped file system's own listing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using FSharp.Control;
using Shared;
using Shared.Remoting;

namespace WelsaRen {
public static partial class Dependencies {
  public partial class VFS {

    /// <summary>
    /// The lookup runs only after the resolver completes, and OptionModule.GetValue throws when
    /// getFS returns None, so an unmounted path fails when the workflow runs.
    /// </summary>
    public FSharpAsync<Unit> createDirectory(string path) {
      var builder = ExtraTopLevelOperators.DefaultAsyncBuilder;
      return builder.Delay(FuncConvert.FromFunc(() =>
        builder.Bind(FSharpFunc<VFS, string>.InvokeFast(pathResolver, this, path, false),
          FuncConvert.FromFunc((Unit _) => OptionModule.GetValue(getFS(path)).CreateDirectory(path)))));
    }
    public FSharpAsync<Unit> deleteDirectory(string path) {
      var builder = ExtraTopLevelOperators.DefaultAsyncBuilder;
      return builder.Delay(FuncConvert.FromFunc(() =>
        builder.Bind(FSharpFunc<VFS, string>.InvokeFast(pathResolver, this, path, false),
          FuncConvert.FromFunc((Unit _) => OptionModule.GetValue(getFS(path)).DeleteDirectory(path)))));
    }
    /// <summary>
    /// Only pathTo goes through pathResolver; pathFrom is looked up as given.
    /// </summary>
    public FSharpAsync<Unit> moveFile(string pathFrom, string pathTo) {
      var builder = ExtraTopLevelOperators.DefaultAsyncBuilder;
      return builder.Delay(FuncConvert.FromFunc(() =>
        builder.Bind(FSharpFunc<VFS, string>.InvokeFast(pathResolver, this, pathTo, false),
          FuncConvert.FromFunc((Unit _) => {
            var u1 = getFS(pathFrom);
            var u2 = getFS(pathTo);
            // A None option is null here, so the null checks reject unmapped paths, and
            // object.Equals refuses moves between two different file systems instead of copying.
            if (u1 != null && u2 != null && object.Equals(u1.Value, u2.Value))
              return u1.Value.MoveFile(pathFrom, pathTo);
            else
              throw new Exception($"One or more FS do not exist");
          }))));
    }
    public FSharp.Control.IAsyncEnumerable<Tuple<string, EntryMetadata>> enumerateEntries(
      string path,
      FSharpOption<int> pageSize, FSharpOption<string> filter, FSharpOption<string> sortby,
      FSharpOption<bool> isAsc, FSharpOption<bool> recursive
    ) {
      var builder = AsyncSeqExtensions.asyncSeq;
      return builder.Delay(FuncConvert.FromFunc(() =>
        builder.Bind(FSharpFunc<VFS, string>.InvokeFast(pathResolver, this, path, true), FuncConvert.FromFunc((Unit _) => {
          // Defaults are a page size of 100, empty filter and sort, ascending order and
          // non-recursive listing.
          var _pageSize = FSharpOption<int>.get_IsSome(pageSize) ? pageSize.Value : 100;
          var _filter = FSharpOption<string>.get_IsSome(filter) ? filter.Value : "";
          var _sortby = FSharpOption<string>.get_IsSome(sortby) ? sortby.Value : "";
          var _isAsc = FSharpOption<bool>.get_IsSome(isAsc) ? isAsc.Value : true;
          var _recursive = FSharpOption<bool>.get_IsSome(recursive) ? recursive.Value : false;
          Tuple<Tuple<string, EntryMetadata>, int>[] folders = ArrayModule.SortBy(
            FuncConvert.FromFunc((Tuple<Tuple<string, EntryMetadata>, int> x) => x.Item2),
            this.mountDictionary
              .Select(kv => {
                // Keeps mount keys strictly below path; trimming the trailing slash lets "/" and
                // "/a/" work. For path "/a" and key "/a/x/y", parts are ["x","y"] and part becomes
                // "/a/x".
                if (!kv.Key.StartsWith(path.TrimEnd('/') + "/")) return null;
                var parts = kv.Key.Substring(path.Length).Split('/', StringSplitOptions.RemoveEmptyEntries);
                // The hidden flag checked is that of the mount being scanned, not of the child
                // folder it produces.
                if (parts.Length == 0 || kv.Value.Item2.IsHidden) return null;
                var part = path.TrimEnd('/') + $"/{parts[0]}";

                Tuple<IFileSystem, MountedFileSystemInfo> fs = null;
                // A child that is itself a mount reports its own metadata; a child that only leads
                // to deeper mounts is shown as a plain folder.
                if (this.mountDictionary.TryGetValue(part, out fs)) {
                  var folderInfo = fs.Item2;
                  return new Tuple<string, EntryMetadata>(part, folderInfo.Entry_info);
                }
                return new Tuple<string, EntryMetadata>(part, EntryMetadata.Folder);
              })
              .Where(x => x != null)
              .GroupBy(x => x.Item1)
              .Select(g => g.First())
              .Select(x => {
                // Non-mount children get order 0 and so are listed after the file system's
                // entries.
                if (this.mountDictionary.TryGetValue(x.Item1, out var _fs))
                  return new Tuple<Tuple<string, EntryMetadata>, int>(x, _fs.Item2.Order);
                return new Tuple<Tuple<string, EntryMetadata>, int>(x, 0);
              })
              .ToArray()
          );
          Tuple<string, EntryMetadata>[] fsBelowZero = folders
            .Where(x => x.Item2 < 0)
            .Select(x => x.Item1)
            .ToArray();
          Tuple<string, EntryMetadata>[] fsZeroOrAbove = folders
            .Where(x => x.Item2 >= 0)
            .Select(x => x.Item1)
            .ToArray();

          // Without a file system at path, only the mount-derived folders are returned.
          FSharp.Control.IAsyncEnumerable<Tuple<string, EntryMetadata>> entriesSeq = this.getFS(path) switch {
            FSharpOption<IFileSystem> fs => fs.Value.EnumerateEntries(path,
              FSharpOption<int>.Some(_pageSize), FSharpOption<string>.Some(_filter), FSharpOption<string>.Some(_sortby),
              FSharpOption<bool>.Some(_isAsc), FSharpOption<bool>.Some(_recursive)),
            _ => AsyncSeq.empty<Tuple<string, EntryMetadata>>()
          };
          // Output order: negative-order mounts, then the file system's entries, then the rest;
          // for example, order -1 on "/a/x" puts it first.
          return builder.Combine(AsyncSeq.ofSeq(fsBelowZero), builder.Delay(FuncConvert.FromFunc(() =>
            builder.Combine(entriesSeq, builder.Delay(FuncConvert.FromFunc(() =>
              AsyncSeq.ofSeq(fsZeroOrAbove)))))));
        }))));
    }
  }
}
}
