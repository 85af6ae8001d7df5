/*
 * Presents a set of mounted file systems as one virtual tree and rewrites paths between a mount
 * form and a normalized form. VFS keeps two mirrored prefix dictionaries, an icon map and a mount
 * dictionary. Its two prefix lookups build every leading segment prefix of a path, longest first,
 * and use the first prefix found in the relevant dictionary. Its FileExists and GetFileMetadata
 * first await the shared pathResolver function and only then ask getFS for the file system that
 * owns the path. The bvk wrapper forwards each call to an inner file system after cutting a
 * fixed-length key off the front of each path, and the small sealed classes are the closures and
 * async steps these members pass around.
 */
using System;
using System.Collections.Generic;
using System.Runtime;
using System.Diagnostics;
using Unit = Microsoft.FSharp.Core.Unit;

namespace WelsaRen {
  public static partial class Dependencies {
    internal sealed partial class bvk : IFileSystem {

      /// <summary>
      /// Each bvk member drops exactly key.Length leading characters from every path before
      /// forwarding to fs, without checking what those characters are; for key "/usb" the path
      /// "/usb/a.txt" reaches fs as "/a.txt". A path shorter than the key makes Substring throw
      /// ArgumentOutOfRangeException. Two-path operations cut both paths the same way, so both must
      /// carry the prefix.
      /// </summary>
      public Microsoft.FSharp.Control.FSharpAsync<Unit> CopyFile(string pathFrom, string pathTo) {
        return this.fs.CopyFile(pathFrom.Substring(this.key.Length), pathTo.Substring(this.key.Length));
      }

      public Microsoft.FSharp.Control.FSharpAsync<Unit> MoveFile(string pathFrom, string pathTo) {
        return this.fs.MoveFile(pathFrom.Substring(this.key.Length), pathTo.Substring(this.key.Length));
      }

      public Microsoft.FSharp.Control.FSharpAsync<Unit> DeleteFile(string path) {
        return this.fs.DeleteFile(path.Substring(this.key.Length));
      }

      public Microsoft.FSharp.Control.FSharpAsync<Unit> CreateFile(string path) {
        return this.fs.CreateFile(path.Substring(this.key.Length));
      }

      public Microsoft.FSharp.Control.FSharpAsync<Streams.IStream> OpenFile(string path) {
        return this.fs.OpenFile(path.Substring(this.key.Length));
      }

      public Microsoft.FSharp.Control.FSharpAsync<bool> DirectoryExists(string path) {
        return this.fs.DirectoryExists(path.Substring(this.key.Length));
      }

      public Microsoft.FSharp.Control.FSharpAsync<Unit> CreateDirectory(string path) {
        return this.fs.CreateDirectory(path.Substring(this.key.Length));
      }

      public FSharp.Control.IAsyncEnumerable<Tuple<string, Shared.EntryMetadata>> EnumerateEntries(string path, [Microsoft.FSharp.Core.OptionalArgument] Microsoft.FSharp.Core.FSharpOption<int> pageSize, [Microsoft.FSharp.Core.OptionalArgument] Microsoft.FSharp.Core.FSharpOption<string> filter, [Microsoft.FSharp.Core.OptionalArgument] Microsoft.FSharp.Core.FSharpOption<string> sortby, [Microsoft.FSharp.Core.OptionalArgument] Microsoft.FSharp.Core.FSharpOption<bool> isAsc, [Microsoft.FSharp.Core.OptionalArgument] Microsoft.FSharp.Core.FSharpOption<bool> recursive) {
        // Absent options get defaults here (page size 100, empty filter and sort key, ascending,
        // not recursive), and all five are passed on as Some, so the inner file system never
        // receives None for them.
        int pageSize_1 = Microsoft.FSharp.Core.Operators.DefaultArg<int>(pageSize, 100);
        string filter_1 = Microsoft.FSharp.Core.Operators.DefaultArg<string>(filter, "");
        string sortby_1 = Microsoft.FSharp.Core.Operators.DefaultArg<string>(sortby, "");
        bool isAsc_1 = Microsoft.FSharp.Core.Operators.DefaultArg<bool>(isAsc, true);
        bool recursive_1 = Microsoft.FSharp.Core.Operators.DefaultArg<bool>(recursive, false);
        // Only the incoming path is cut; each entry the inner enumeration yields is passed through
        // a bvj built with the same key before it reaches the caller.
        return FSharp.Control.AsyncSeq.map<Tuple<string, Shared.EntryMetadata>, Tuple<string, Shared.EntryMetadata>>(new Dependencies.bvj(this.key), this.fs.EnumerateEntries(path.Substring(this.key.Length), Microsoft.FSharp.Core.FSharpOption<int>.Some(pageSize_1), Microsoft.FSharp.Core.FSharpOption<string>.Some(filter_1), Microsoft.FSharp.Core.FSharpOption<string>.Some(sortby_1), Microsoft.FSharp.Core.FSharpOption<bool>.Some(isAsc_1), Microsoft.FSharp.Core.FSharpOption<bool>.Some(recursive_1)));
      }

      public Microsoft.FSharp.Control.FSharpAsync<Unit> DeleteDirectory(string path) {
        return this.fs.DeleteDirectory(path.Substring(this.key.Length));
      }

      public Microsoft.FSharp.Control.FSharpAsync<Unit> MoveDirectory(string pathFrom, string pathTo) {
        return this.fs.MoveDirectory(pathFrom.Substring(this.key.Length), pathTo.Substring(this.key.Length));
      }

      /// <summary>
      /// Disposing the wrapper disposes the wrapped file system it forwards to.
      /// </summary>
      void System.IDisposable.Dispose() {
        this.fs.Dispose();
      }

      /// <summary>
      /// Name and NativePath report the inner file system's values unchanged, with no key added
      /// back.
      /// </summary>
      public string Name() {
        return this.fs.Name();
      }

      public string NativePath() {
        return this.fs.NativePath();
      }

    }

    [System.Serializable]
    [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    public partial class VFS : IMountableFileSystem {
      /// <summary>
      /// Asynchronous step awaited with (this VFS, path, false) before FileExists and
      /// GetFileMetadata look up a file system.
      /// </summary>
      internal Microsoft.FSharp.Core.FSharpFunc<Dependencies.VFS, Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<bool, Microsoft.FSharp.Control.FSharpAsync<Unit>>>> pathResolver;
      internal string name;
      /// <summary>
      /// Forward map from a mount path prefix to its normalized prefix; normalizedPathToPath holds
      /// the same pairs reversed, and the Add and Remove members below update both together.
      /// </summary>
      internal IDictionary<string, string> pathToNormailizedPath;
      internal IDictionary<string, string> normalizedPathToPath;
      /// <summary>
      /// Per-path icon overrides, keyed by the exact string given, with no prefix matching.
      /// </summary>
      internal IDictionary<string, IconOverrides> pathIcons;
      /// <summary>
      /// Mounted file systems by string key, each paired with its info record; Dispose empties it.
      /// </summary>
      internal IDictionary<string, Tuple<IFileSystem, MountedFileSystemInfo>> mountDictionary;

      string IMountableFileSystem.GetMountPathFromNormalizedPath(string path) {
        // Builds every leading prefix of path, longest first, by folding the '/'-separated
        // segments with bvl.dnm; empty segments are dropped, so "/m//docs" splits as "m","docs".
        // For "/m/docs/f.txt" the list is "/m/docs/f.txt", "/m/docs", "/m", "".
        Microsoft.FSharp.Collections.FSharpList<string> prefixes = Microsoft.FSharp.Collections.ArrayModule.Fold<string, Microsoft.FSharp.Collections.FSharpList<string>>(Dependencies.bvl.dnm, Microsoft.FSharp.Collections.FSharpList<string>.Cons("", Microsoft.FSharp.Collections.FSharpList<string>.Empty), path.Split('/', StringSplitOptions.RemoveEmptyEntries));
        // TryPick stops at the first prefix found in normalizedPathToPath, so the longest mapped
        // prefix wins over a shorter one.
        Microsoft.FSharp.Core.FSharpOption<string> mountPath = Microsoft.FSharp.Collections.ListModule.TryPick<string, string>(new Dependencies.bvm(this, path), prefixes);
        if (mountPath != null) {
          return mountPath.Value;
        }
        // When no prefix is mapped, including the empty prefix, the input is returned as is.
        return path;
      }

      void IMountableFileSystem.AddMountIconOverides(string path, IconOverrides icon) {
        // A second add for the same path overwrites the earlier icon.
        this.pathIcons[path] = icon;
      }

      IconOverrides IMountableFileSystem.GetMountIconOverides(string path) {
        IconOverrides icon = null;
        if (this.pathIcons.TryGetValue(path, out icon)) {
          return icon;
        }
        // An unknown path gets a fresh IconOverrides built from two nulls rather than null, so
        // callers need no null check.
        return new IconOverrides(null, null);
      }

      bool IMountableFileSystem.RemoveMountIconOverides(string path) {
        // Returns false when no override was stored for path.
        return this.pathIcons.Remove(path);
      }

      void IMountableFileSystem.AddMountNormalizedPath(string path, string replacement) {
        // Both directions are written so that GetMountPathFromNormalizedPath can undo what
        // GetMountNormalizedPath produces; an existing key in either map is overwritten.
        this.pathToNormailizedPath[path] = replacement;
        this.normalizedPathToPath[replacement] = path;
      }

      string IMountableFileSystem.GetMountNormalizedPath(string path) {
        // Mirrors GetMountPathFromNormalizedPath: it builds the same longest-first prefix list,
        // but looks it up in pathToNormailizedPath via bvo, mapping a mount path to its normalized
        // form, and returns path unchanged when nothing matches.
        Microsoft.FSharp.Collections.FSharpList<string> prefixes = Microsoft.FSharp.Collections.ArrayModule.Fold<string, Microsoft.FSharp.Collections.FSharpList<string>>(Dependencies.bvn.dnn, Microsoft.FSharp.Collections.FSharpList<string>.Cons("", Microsoft.FSharp.Collections.FSharpList<string>.Empty), path.Split('/', StringSplitOptions.RemoveEmptyEntries));
        Microsoft.FSharp.Core.FSharpOption<string> normalizedPath = Microsoft.FSharp.Collections.ListModule.TryPick<string, string>(new Dependencies.bvo(this, path), prefixes);
        if (normalizedPath != null) {
          return normalizedPath.Value;
        }
        return path;
      }

      bool IMountableFileSystem.RemoveMountNormalizedPath(string path) {
        string replacement = null;
        // Removal is keyed by the mount path. Its stored replacement is then removed from the
        // reverse map, and that second removal decides the result. A path that was never added
        // returns false and leaves both maps untouched.
        if (this.pathToNormailizedPath.TryGetValue(path, out replacement)) {
          this.pathToNormailizedPath.Remove(path);
          return this.normalizedPathToPath.Remove(replacement);
        }
        return false;
      }

      Microsoft.FSharp.Control.FSharpAsync<bool> IFileSystem.FileExists(string path) {
        // Delay defers all work until the async runs. The body in bvt awaits pathResolver, then
        // asks getFS for the owning file system and answers false if there is none.
        return Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<bool>(new Dependencies.bvt(this, path));
      }

      Microsoft.FSharp.Control.FSharpAsync<Shared.FileMetaData> IFileSystem.GetFileMetadata(string path) {
        // Same sequence as FileExists via bvw and bvu, except that a path with no owning file
        // system makes the Option value access throw instead of yielding a default.
        return Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Shared.FileMetaData>(new Dependencies.bvw(this, path));
      }

      Microsoft.FSharp.Control.FSharpAsync<Unit> IFileSystem.CopyFile(string pathFrom, string pathTo) {
        return Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>(new Dependencies.bwi(this, pathFrom, pathTo));
      }

      Microsoft.FSharp.Control.FSharpAsync<Unit> IFileSystem.MoveFile(string pathFrom, string pathTo) {
        return Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>(new Dependencies.bww(this, pathFrom, pathTo));
      }

      Microsoft.FSharp.Control.FSharpAsync<Unit> IFileSystem.DeleteFile(string path) {
        return Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>(new Dependencies.bwz(this, path));
      }

      Microsoft.FSharp.Control.FSharpAsync<Unit> IFileSystem.CreateFile(string path) {
        return Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>(new Dependencies.bxc(this, path));
      }

      Microsoft.FSharp.Control.FSharpAsync<Streams.IStream> IFileSystem.OpenFile(string path) {
        return Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Streams.IStream>(new Dependencies.bxf(this, path));
      }

      Microsoft.FSharp.Control.FSharpAsync<bool> IFileSystem.DirectoryExists(string path) {
        return Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<bool>(new Dependencies.bxs(this, path));
      }

      Microsoft.FSharp.Control.FSharpAsync<Unit> IFileSystem.CreateDirectory(string path) {
        return Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>(new Dependencies.bxv(this, path));
      }

      FSharp.Control.IAsyncEnumerable<Tuple<string, Shared.EntryMetadata>> IFileSystem.EnumerateEntries(string path, Microsoft.FSharp.Core.FSharpOption<int> pageSize, Microsoft.FSharp.Core.FSharpOption<string> filter, Microsoft.FSharp.Core.FSharpOption<string> sortby, Microsoft.FSharp.Core.FSharpOption<bool> isAsc, Microsoft.FSharp.Core.FSharpOption<bool> recursive) {
        // asyncSeq.Delay postpones building the sequence until it is enumerated. All six
        // arguments, options included, are handed to bye as given, with no defaults filled in
        // here.
        return FSharp.Control.AsyncSeqExtensions.asyncSeq.Delay<Tuple<string, Shared.EntryMetadata>>(new Dependencies.bye(this, path, pageSize, filter, sortby, isAsc, recursive));
      }

      Microsoft.FSharp.Control.FSharpAsync<Unit> IFileSystem.DeleteDirectory(string path) {
        return Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>(new Dependencies.byh(this, path));
      }

      Microsoft.FSharp.Control.FSharpAsync<Unit> IFileSystem.MoveDirectory(string pathFrom, string pathTo) {
        return Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>(new Dependencies.bym(this, pathFrom, pathTo));
      }

      void System.IDisposable.Dispose() {
        // Each mount's tuple is taken from the dictionary values, projected to its IFileSystem by
        // byo.dof and passed to byn.doe. The dictionary is then cleared, so the same mounts are
        // not reached again.
        ICollection<Tuple<IFileSystem, MountedFileSystemInfo>> mounts = this.mountDictionary.Values;
        Microsoft.FSharp.Collections.SeqModule.Iterate<IFileSystem>(Dependencies.byn.doe, Microsoft.FSharp.Collections.SeqModule.Map<Tuple<IFileSystem, MountedFileSystemInfo>, IFileSystem>(Dependencies.byo.dof, mounts));
        this.mountDictionary.Clear();
      }

      string IFileSystem.Name() {
        return this.name;
      }

      string IFileSystem.NativePath() {
        // The virtual root is reported as "/" whatever is mounted.
        return "/";
      }
    }

    [System.Serializable]
    internal sealed class bvl : Microsoft.FSharp.Core.OptimizedClosures.FSharpFunc<Microsoft.FSharp.Collections.FSharpList<string>, string, Microsoft.FSharp.Collections.FSharpList<string>>{

      [System.Diagnostics.DebuggerNonUserCode()]
      internal bvl() {}

    /// <summary>
    /// Fold step that joins the list head, or "" when the list is empty, to the new segment with
    /// "/" and prepends the result. From the seed [""], segments "a" then "b" give ["/a", ""] and
    /// then ["/a/b", "/a", ""], so each built prefix starts with "/" and the seed "" stays last.
    /// </summary>
    public override Microsoft.FSharp.Collections.FSharpList<string> Invoke(Microsoft.FSharp.Collections.FSharpList<string> paths, string segment) {
        string item = Microsoft.FSharp.Core.OptionModule.DefaultValue<string>("", Microsoft.FSharp.Collections.ListModule.TryHead<string>(paths));
        return Microsoft.FSharp.Collections.FSharpList<string>.Cons(item + "/" + segment, paths);
      }

      /// <summary>
      /// Single shared instance; the closure captures nothing, so one object serves every call.
      /// </summary>
      internal static readonly Dependencies.bvl dnm = new Dependencies.bvl();
    }

    [System.Serializable]
    internal sealed class bvm : Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpOption<string>>{
      public Dependencies.VFS @this;
      public string path;

      /// <summary>
      /// For a prefix p found in normalizedPathToPath, joins the stored target with the rest of
      /// path after p.Length characters, trimming slashes at the joint so exactly one remains. With
      /// "/m" mapped to "/mnt/x/", path "/m/docs/f.txt" gives "/mnt/x" + "/" + "docs/f.txt" =
      /// "/mnt/x/docs/f.txt", and path "/m" itself gives "/mnt/x/". Unmapped prefixes return None,
      /// so TryPick moves on.
      /// </summary>
      public override Microsoft.FSharp.Core.FSharpOption<string> Invoke(string p) {
        string str = null;
        return this.@this.normalizedPathToPath.TryGetValue(p, out str) switch {
        true => Microsoft.FSharp.Core.FSharpOption<string>.Some(str.TrimEnd(new char[] { '/' }) + "/" + this.path.Substring(p.Length).TrimStart(new char[] { '/' })), 
        _ => null
      };
      }

    }

    [System.Serializable]
    internal sealed class bvn : Microsoft.FSharp.Core.OptimizedClosures.FSharpFunc<Microsoft.FSharp.Collections.FSharpList<string>, string, Microsoft.FSharp.Collections.FSharpList<string>>{

      [System.Diagnostics.DebuggerNonUserCode()]
      internal bvn() {}

    /// <summary>
    /// Same prefix-building fold as bvl, used by GetMountNormalizedPath.
    /// </summary>
    public override Microsoft.FSharp.Collections.FSharpList<string> Invoke(Microsoft.FSharp.Collections.FSharpList<string> paths, string segment) {
        string item = Microsoft.FSharp.Core.OptionModule.DefaultValue<string>("", Microsoft.FSharp.Collections.ListModule.TryHead<string>(paths));
        return Microsoft.FSharp.Collections.FSharpList<string>.Cons(item + "/" + segment, paths);
      }

      internal static readonly Dependencies.bvn dnn = new Dependencies.bvn();
    }

    [System.Serializable]
    internal sealed class bvo : Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpOption<string>>{
      public Dependencies.VFS @this;
      public string path;

      /// <summary>
      /// Same join as bvm but reads pathToNormailizedPath, so a mount-path prefix is swapped for
      /// its normalized prefix; with "/mnt/x" mapped to "/m", "/mnt/x/a" gives "/m/a".
      /// </summary>
      public override Microsoft.FSharp.Core.FSharpOption<string> Invoke(string p) {
        string str = null;
        return this.@this.pathToNormailizedPath.TryGetValue(p, out str) switch {
        true => Microsoft.FSharp.Core.FSharpOption<string>.Some(str.TrimEnd(new char[] { '/' }) + "/" + this.path.Substring(p.Length).TrimStart(new char[] { '/' })), 
        _ => null
      };
      }

    }

    [System.Serializable]
    internal sealed class bvp : Microsoft.FSharp.Core.FSharpFunc<KeyValuePair<string, Tuple<IFileSystem, MountedFileSystemInfo>>, Tuple<string, MountedFileSystemInfo>>{

      [System.Diagnostics.DebuggerNonUserCode()]
      internal bvp() {}

      /// <summary>
      /// Projects a mount dictionary entry to its key and info record, leaving the file system
      /// object out.
      /// </summary>
      public override Tuple<string, MountedFileSystemInfo> Invoke(KeyValuePair<string, Tuple<IFileSystem, MountedFileSystemInfo>> kv) {
        MountedFileSystemInfo item = kv.Value.Item2;
        return new Tuple<string, MountedFileSystemInfo>(kv.Key, item);
      }

      internal static readonly Dependencies.bvp dno = new Dependencies.bvp();
    }

    [System.Serializable]
    internal sealed class bvq : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Control.AsyncActivation<bool>, Microsoft.FSharp.Control.AsyncReturn>{

      [System.Diagnostics.DebuggerNonUserCode()]
      internal bvq() {}

      /// <summary>
      /// Async body that completes immediately with false; used when getFS finds no file system for
      /// FileExists.
      /// </summary>
      public override Microsoft.FSharp.Control.AsyncReturn Invoke(Microsoft.FSharp.Control.AsyncActivation<bool> ctxt) {
        return Microsoft.FSharp.Control.AsyncActivation<bool>.Success(ctxt, false);
      }

      internal static readonly Dependencies.bvq dnp = new Dependencies.bvq();
    }

    [System.Serializable]
    internal sealed class bvr : Microsoft.FSharp.Core.FSharpFunc<Unit, Microsoft.FSharp.Control.FSharpAsync<bool>>{
      public Dependencies.VFS @this;
      public string path;

      public override Microsoft.FSharp.Control.FSharpAsync<bool> Invoke(Unit _arg1) {
        Microsoft.FSharp.Core.FSharpOption<IFileSystem> fSharpOption;
        // Runs after pathResolver has finished; the original, unrewritten path is passed to the
        // file system that getFS returns.
        return (fSharpOption = this.@this.getFS(this.path)) == null ? Microsoft.FSharp.Control.AsyncPrimitives.MakeAsync<bool>(Dependencies.bvq.dnp) : fSharpOption.Value.FileExists(this.path);
      }

    }

    [System.Serializable]
    internal sealed class bvs : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Control.AsyncActivation<bool>, Microsoft.FSharp.Control.AsyncReturn>{
      [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
      public Microsoft.FSharp.Control.FSharpAsync<Unit> computation;
      [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
      public Microsoft.FSharp.Core.FSharpFunc<Unit, Microsoft.FSharp.Control.FSharpAsync<bool>> binder;

      [System.Diagnostics.DebuggerNonUserCode()]
      internal bvs(Microsoft.FSharp.Control.FSharpAsync<Unit> computation, Microsoft.FSharp.Core.FSharpFunc<Unit, Microsoft.FSharp.Control.FSharpAsync<bool>> binder) {
        this.computation = computation;
        this.binder = binder;
      }

      /// <summary>
      /// Awaits computation, then continues with the async that binder returns, producing its bool.
      /// </summary>
      public override Microsoft.FSharp.Control.AsyncReturn Invoke(Microsoft.FSharp.Control.AsyncActivation<bool> ctxt) {
        return Microsoft.FSharp.Control.AsyncPrimitives.Bind<bool, Unit>(ctxt, this.computation, this.binder);
      }
    }

    [System.Serializable]
    internal sealed class bvt : Microsoft.FSharp.Core.FSharpFunc<Unit, Microsoft.FSharp.Control.FSharpAsync<bool>>{
      public Dependencies.VFS @this;
      public string path;

      public override Microsoft.FSharp.Control.FSharpAsync<bool> Invoke(Unit unitVar) {
        // The resolver is applied to the VFS itself, path and false, and its unit result is
        // discarded. Only its completion matters, because it must finish before the getFS lookup
        // in bvr.
        Microsoft.FSharp.Control.FSharpAsync<Unit> computation = Microsoft.FSharp.Core.FSharpFunc<Dependencies.VFS, string>.InvokeFast<bool, Microsoft.FSharp.Control.FSharpAsync<Unit>>(this.@this.pathResolver, this.@this, this.path, false);
        Microsoft.FSharp.Core.FSharpFunc<Unit, Microsoft.FSharp.Control.FSharpAsync<bool>> binder = new Dependencies.bvr(this.@this, this.path);
        return Microsoft.FSharp.Control.AsyncPrimitives.MakeAsync<bool>(new Dependencies.bvs(computation, binder));
      }
    }

    [System.Serializable]
    internal sealed class bvu : Microsoft.FSharp.Core.FSharpFunc<Unit, Microsoft.FSharp.Control.FSharpAsync<Shared.FileMetaData>>{
      public Dependencies.VFS @this;
      public string path;

      public override Microsoft.FSharp.Control.FSharpAsync<Shared.FileMetaData> Invoke(Unit _arg2) {
        // OptionModule.GetValue throws when getFS returns None, so metadata for a path outside
        // every mount fails rather than returning a value.
        return Microsoft.FSharp.Core.OptionModule.GetValue<IFileSystem>(this.@this.getFS(this.path)).GetFileMetadata(this.path);
      }

    }

    [System.Serializable]
    internal sealed class bvv : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Control.AsyncActivation<Shared.FileMetaData>, Microsoft.FSharp.Control.AsyncReturn>{
      [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
      public Microsoft.FSharp.Control.FSharpAsync<Unit> computation;
      [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
      public Microsoft.FSharp.Core.FSharpFunc<Unit, Microsoft.FSharp.Control.FSharpAsync<Shared.FileMetaData>> binder;

      [System.Diagnostics.DebuggerNonUserCode()]
      internal bvv(Microsoft.FSharp.Control.FSharpAsync<Unit> computation, Microsoft.FSharp.Core.FSharpFunc<Unit, Microsoft.FSharp.Control.FSharpAsync<Shared.FileMetaData>> binder) {
        this.computation = computation;
        this.binder = binder;
      }

      /// <summary>
      /// Same bind as bvs, for the metadata result type.
      /// </summary>
      public override Microsoft.FSharp.Control.AsyncReturn Invoke(Microsoft.FSharp.Control.AsyncActivation<Shared.FileMetaData> ctxt) {
        return Microsoft.FSharp.Control.AsyncPrimitives.Bind<Shared.FileMetaData, Unit>(ctxt, this.computation, this.binder);
      }
    }

    [System.Serializable]
    internal sealed class bvw : Microsoft.FSharp.Core.FSharpFunc<Unit, Microsoft.FSharp.Control.FSharpAsync<Shared.FileMetaData>>{
      public Dependencies.VFS @this;
      public string path;

      public override Microsoft.FSharp.Control.FSharpAsync<Shared.FileMetaData> Invoke(Unit unitVar) {
        // Same order as bvt: pathResolver with false completes first, then bvu performs the
        // lookup.
        Microsoft.FSharp.Control.FSharpAsync<Unit> computation = Microsoft.FSharp.Core.FSharpFunc<Dependencies.VFS, string>.InvokeFast<bool, Microsoft.FSharp.Control.FSharpAsync<Unit>>(this.@this.pathResolver, this.@this, this.path, false);
        Microsoft.FSharp.Core.FSharpFunc<Unit, Microsoft.FSharp.Control.FSharpAsync<Shared.FileMetaData>> binder = new Dependencies.bvu(this.@this, this.path);
        return Microsoft.FSharp.Control.AsyncPrimitives.MakeAsync<Shared.FileMetaData>(new Dependencies.bvv(computation, binder));
      }
    }

    [System.Serializable]
    internal sealed class bvx : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Control.AsyncActivation<Unit>, Microsoft.FSharp.Control.AsyncReturn>{

      [System.Diagnostics.DebuggerNonUserCode()]
      internal bvx() {}

      public override Microsoft.FSharp.Control.AsyncReturn Invoke(Microsoft.FSharp.Control.AsyncActivation<Unit> ctxt) {
        // Async body that completes at once with unit (null); dnq holds its one shared instance.
        return Microsoft.FSharp.Control.AsyncActivation<Unit>.Success(ctxt, null);
      }

      internal static readonly Dependencies.bvx dnq = new Dependencies.bvx();
    }

    [System.Serializable]
    internal sealed partial class bvy : Microsoft.FSharp.Core.FSharpFunc<Unit, Microsoft.FSharp.Control.FSharpAsync<Unit>>{

      /// <summary>
      /// Closure from unit to an async unit result; only its parameterless constructor appears
      /// here.
      /// </summary>
      [System.Diagnostics.DebuggerNonUserCode()]
      internal bvy() {}
    }
  }

}
