/*
 * Builds a VFS's asynchronous file operations (move, delete, create, open and the folder test) as
 * chains of closures. Each operation first runs the VFS's pathResolver on its path or paths, then
 * looks up the owning storage through getFS and forwards the call with the unchanged VFS path. An
 * operation pairs a starter class, which begins resolution, with a Bind class that sequences it
 * through AsyncPrimitives.Bind and an AfterResolve class that does the work. A move resolves the
 * source and then the target, then either calls MoveFile on one shared storage or copies through
 * streams between two storages and deletes the source. The remaining small classes complete an
 * async with a fixed or stored boolean, match mount keys against paths, or order keys by length.
 */
using System;
using System.Diagnostics;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using static WelsaRen.Streams;

namespace WelsaRen
{
  public static partial class Dependencies
  {
    /// <summary>
    /// A move across two storages once the source is open as f1: the target, which must exist,
    /// is opened on fs2, f1 is copied into it, both are closed, and only then is pathFrom
    /// deleted on fs1.
    /// </summary>
    [Serializable]
    internal sealed class MoveFileCopyThenDelete : FSharpFunc<IStream, FSharpAsync<Unit>>
    {
      public string pathFrom;
      public string pathTo;
      /// <summary>
      /// The constructor takes fs2 before fs1, so callers pass the target's storage first and the
      /// source's storage second.
      /// </summary>
      public IFileSystem fs2;
      public IFileSystem fs1;

      [DebuggerNonUserCode]
      internal MoveFileCopyThenDelete(string pathFrom, string pathTo, IFileSystem fs2, IFileSystem fs1)
      {
        this.pathFrom = pathFrom;
        this.pathTo = pathTo;
        this.fs2 = fs2;
        this.fs1 = fs1;
      }

      /// <summary>
      /// f1 is the source stream, opened on the source storage by MoveFileAfterResolve and handed
      /// over through MoveFileOpenBind.
      /// </summary>
      public override FSharpAsync<Unit> Invoke(IStream f1)
      {
        // Two nested binds keep the order fixed: the target must be open as f2 before the copy
        // starts, and the copy must finish before the streams are closed and the source is
        // deleted.
        FSharpAsyncBuilder builder = ExtraTopLevelOperators.DefaultAsyncBuilder;
        // fs2.OpenFile(pathTo) is only requested when this closure runs, that is after f1 is
        // already open.
        return builder.Bind<IStream, Unit>(fs2.OpenFile(pathTo), FSharpFunc<IStream, FSharpAsync<Unit>>.FromConverter(f2 =>
          builder.Bind<Unit, Unit>(f1.CopyToAsync(f2, null, null, null, null, null), FSharpFunc<Unit, FSharpAsync<Unit>>.FromConverter(_ =>
          {
            // This runs only after the copy has completed, so a failure while opening the target
            // or copying ends the async before the delete. In that case pathFrom stays in place.
            f1.Dispose();
            f2.Dispose();
            // Both streams are closed before DeleteFile is started, so this move no longer holds
            // the source open when it is removed.
            return fs1.DeleteFile(pathFrom);
          }))));
      }
    }

    [Serializable]
    internal sealed partial class MoveFileOpenBind : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpAsync<IStream> computation;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<IStream, FSharpAsync<Unit>> binder;

      [DebuggerNonUserCode]
      internal MoveFileOpenBind(FSharpAsync<IStream> computation, FSharpFunc<IStream, FSharpAsync<Unit>> binder)
      {
        this.computation = computation;
        this.binder = binder;
      }

      public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt)
      {
        // Binds the opened stream to the binder, the MoveFileCopyThenDelete built in MoveFileAfterResolve. The copy only starts once
        // OpenFile has produced the stream.
        return AsyncPrimitives.Bind<Unit, IStream>(ctxt, this.computation, this.binder);
      }
    }


    /// <summary>
    /// Last step of a move, run once both paths are resolved. It chooses between a move within one
    /// storage and a copy across two storages.
    /// </summary>
    [Serializable]
    internal sealed class MoveFileAfterResolve : FSharpFunc<Unit, FSharpAsync<Unit>>
    {
      public VFS @this;
      public string pathFrom;
      public string pathTo;

      [DebuggerNonUserCode]
      internal MoveFileAfterResolve(VFS @this, string pathFrom, string pathTo)
      {
        this.@this = @this;
        this.pathFrom = pathFrom;
        this.pathTo = pathTo;
      }

      public override FSharpAsync<Unit> Invoke(Unit _arg9)
      {
        // Both storages are looked up only after both paths have gone through pathResolver in MoveFileAsync
        // and MoveFileResolveTarget, so the lookups see any mounting that resolution performed.
        FSharpOption<IFileSystem> fsOption1 = @this.getFS(pathFrom);
        FSharpOption<IFileSystem> fsOption2 = @this.getFS(pathTo);
        // F# represents None as null, so these checks test whether getFS found a storage. If
        // either path has none, control falls through to the exception below.
        if (fsOption1 != null)
        {
          FSharpOption<IFileSystem> fsOption3 = fsOption1;
          if (fsOption2 != null)
          {
            FSharpOption<IFileSystem> fsOption4 = fsOption2;
            IFileSystem fileSystem1;
            IFileSystem fileSystem2;
            // Uses F# generic equality on the two storages. When they are equal, for example when
            // getFS returns the same storage for both paths, that storage's MoveFile handles both
            // paths and no stream copy happens.
            if (LanguagePrimitives.HashCompare.GenericEqualityIntrinsic<IFileSystem>(fsOption3.Value, fsOption4.Value))
            {
              fileSystem1 = fsOption4.Value;
              fileSystem2 = fsOption3.Value;
              return fileSystem2.MoveFile(pathFrom, pathTo);
            }
            // From here fileSystem1 holds the target's storage and fileSystem2 the source's. They
            // reach MoveFileCopyThenDelete as its fs2 and fs1, in that order.
            fileSystem1 = fsOption4.Value;
            fileSystem2 = fsOption3.Value;
            // Different storages: the source is opened on the first storage and MoveFileCopyThenDelete receives both
            // storages to finish the transfer through the stream.
            FSharpAsync<IStream> computation = fileSystem2.OpenFile(pathFrom);
            FSharpFunc<IStream, FSharpAsync<Unit>> binder = new MoveFileCopyThenDelete(pathFrom, pathTo, fileSystem1, fileSystem2);
            // MakeAsync only wraps the bind, so nothing is opened until the returned async is run.
            return AsyncPrimitives.MakeAsync<Unit>(new MoveFileOpenBind(computation, binder));
          }
        }
        // Reached when either getFS lookup returns None, before any storage is touched.
        throw new Exception("One or more FS do not exist");
      }
    }

    [Serializable]
    internal sealed class MoveFileTargetBind : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpAsync<Unit> computation;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<Unit, FSharpAsync<Unit>> binder;

      [DebuggerNonUserCode]
      internal MoveFileTargetBind(FSharpAsync<Unit> computation, FSharpFunc<Unit, FSharpAsync<Unit>> binder)
      {
        this.computation = computation;
        this.binder = binder;
      }

      public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt)
      {
        // Runs the resolution computation, then continues with MoveFileAfterResolve after it completes.
        return AsyncPrimitives.Bind<Unit, Unit>(ctxt, this.computation, this.binder);
      }
    }


    /// <summary>
    /// Second step of a move: it runs after the source path is resolved and starts resolving the
    /// target.
    /// </summary>
    [Serializable]
    internal sealed class MoveFileResolveTarget : FSharpFunc<Unit, FSharpAsync<Unit>>
    {
      public VFS @this;
      public string pathFrom;
      public string pathTo;

      [DebuggerNonUserCode]
      internal MoveFileResolveTarget(VFS @this, string pathFrom, string pathTo)
      {
        this.@this = @this;
        this.pathFrom = pathFrom;
        this.pathTo = pathTo;
      }

      public override FSharpAsync<Unit> Invoke(Unit _arg8)
      {
        // Same resolver call as for the source, with the same false argument. MoveFileAfterResolve
        // runs only after this completes.
        FSharpAsync<Unit> computation = FSharpFunc<VFS, string>.InvokeFast<bool, FSharpAsync<Unit>>(this.@this.pathResolver, this.@this, pathTo, false);
        FSharpFunc<Unit, FSharpAsync<Unit>> binder = new MoveFileAfterResolve(@this, pathFrom, pathTo);
        return AsyncPrimitives.MakeAsync<Unit>(new MoveFileTargetBind(computation, binder));
      }
    }

    /// <summary>
    /// First link of the move chain: it runs source resolution and then MoveFileResolveTarget.
    /// </summary>
    [Serializable]
    internal sealed class MoveFileSourceBind : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpAsync<Unit> computation;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<Unit, FSharpAsync<Unit>> binder;

      [DebuggerNonUserCode]
      internal MoveFileSourceBind(FSharpAsync<Unit> computation, FSharpFunc<Unit, FSharpAsync<Unit>> binder)
      {
        this.computation = computation;
        this.binder = binder;
      }

      public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt)
      {
        return AsyncPrimitives.Bind<Unit, Unit>(ctxt, this.computation, this.binder);
      }
    }


    /// <summary>
    /// Entry point of a move. It captures the VFS and both paths, and every later step receives
    /// them unchanged.
    /// </summary>
    [Serializable]
    internal sealed class MoveFileAsync : FSharpFunc<Unit, FSharpAsync<Unit>>
    {
      public VFS @this;
      public string pathFrom;
      public string pathTo;

      [DebuggerNonUserCode]
      internal MoveFileAsync(VFS @this, string pathFrom, string pathTo)
      {
        this.@this = @this;
        this.pathFrom = pathFrom;
        this.pathTo = pathTo;
      }

      public override FSharpAsync<Unit> Invoke(Unit unitVar)
      {
        // Move pipeline, step 1: resolve the source path. MoveFileResolveTarget then resolves the destination, and
        // MoveFileAfterResolve performs the move or copy. Each step starts only after the previous async finishes.
        FSharpAsync<Unit> computation = FSharpFunc<VFS, string>.InvokeFast<bool, FSharpAsync<Unit>>(this.@this.pathResolver, this.@this, pathFrom, false);
        FSharpFunc<Unit, FSharpAsync<Unit>> binder = new MoveFileResolveTarget(@this, pathFrom, pathTo);
        return AsyncPrimitives.MakeAsync<Unit>(new MoveFileSourceBind(computation, binder));
      }
    }

    /// <summary>
    /// Final step of a delete, run after pathResolver has finished with the path.
    /// </summary>
    [Serializable]
    internal sealed class DeleteFileAfterResolve : FSharpFunc<Unit, FSharpAsync<Unit>>
    {
      public VFS @this;
      public string path;

      [DebuggerNonUserCode]
      internal DeleteFileAfterResolve(VFS @this, string path)
      {
        this.@this = @this;
        this.path = path;
      }

      public override FSharpAsync<Unit> Invoke(Unit _arg14)
      {
        // OptionModule.GetValue throws when getFS finds no storage. An unowned path therefore
        // fails here with an ArgumentException, not with the "One or more FS do not exist" message
        // that a move raises.
        return OptionModule.GetValue<IFileSystem>(@this.getFS(path)).DeleteFile(path);
      }
    }

    [Serializable]
    internal sealed class DeleteFileBind : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpAsync<Unit> computation;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<Unit, FSharpAsync<Unit>> binder;

      [DebuggerNonUserCode]
      internal DeleteFileBind(FSharpAsync<Unit> computation, FSharpFunc<Unit, FSharpAsync<Unit>> binder)
      {
        this.computation = computation;
        this.binder = binder;
      }

      public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt)
      {
        // If resolution fails, the failure propagates and DeleteFileAfterResolve is never invoked.
        return AsyncPrimitives.Bind<Unit, Unit>(ctxt, this.computation, this.binder);
      }
    }


    [Serializable]
    internal sealed class DeleteFileAsync : FSharpFunc<Unit, FSharpAsync<Unit>>
    {
      public VFS @this;
      public string path;

      [DebuggerNonUserCode]
      internal DeleteFileAsync(VFS @this, string path)
      {
        this.@this = @this;
        this.path = path;
      }

      public override FSharpAsync<Unit> Invoke(Unit unitVar)
      {
        // Delete runs in two stages: resolve the path first, then DeleteFileAfterResolve deletes on whichever storage
        // getFS returns afterwards.
        FSharpAsync<Unit> computation = FSharpFunc<VFS, string>.InvokeFast<bool, FSharpAsync<Unit>>(this.@this.pathResolver, this.@this, path, false);
        FSharpFunc<Unit, FSharpAsync<Unit>> binder = new DeleteFileAfterResolve(@this, path);
        return AsyncPrimitives.MakeAsync<Unit>(new DeleteFileBind(computation, binder));
      }
    }

    [Serializable]
    internal sealed class CreateFileAfterResolve : FSharpFunc<Unit, FSharpAsync<Unit>>
    {
      public VFS @this;
      public string path;

      [DebuggerNonUserCode]
      internal CreateFileAfterResolve(VFS @this, string path)
      {
        this.@this = @this;
        this.path = path;
      }

      public override FSharpAsync<Unit> Invoke(Unit _arg15)
      {
        // As with delete, GetValue throws if no storage owns the path, and the storage receives
        // the full VFS path rather than a part of it.
        return OptionModule.GetValue<IFileSystem>(@this.getFS(path)).CreateFile(path);
      }
    }

    [Serializable]
    internal sealed class CreateFileBind : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpAsync<Unit> computation;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<Unit, FSharpAsync<Unit>> binder;

      [DebuggerNonUserCode]
      internal CreateFileBind(FSharpAsync<Unit> computation, FSharpFunc<Unit, FSharpAsync<Unit>> binder)
      {
        this.computation = computation;
        this.binder = binder;
      }

      public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt)
      {
        // Runs resolution, then CreateFileAfterResolve. A resolution failure skips the create.
        return AsyncPrimitives.Bind<Unit, Unit>(ctxt, this.computation, this.binder);
      }
    }


    [Serializable]
    internal sealed class CreateFileAsync : FSharpFunc<Unit, FSharpAsync<Unit>>
    {
      public VFS @this;
      public string path;

      [DebuggerNonUserCode]
      internal CreateFileAsync(VFS @this, string path)
      {
        this.@this = @this;
        this.path = path;
      }

      public override FSharpAsync<Unit> Invoke(Unit unitVar)
      {
        // Create runs in two stages: resolve first, then CreateFileAfterResolve creates the file on the storage found
        // after resolution.
        FSharpAsync<Unit> computation = FSharpFunc<VFS, string>.InvokeFast<bool, FSharpAsync<Unit>>(this.@this.pathResolver, this.@this, path, false);
        FSharpFunc<Unit, FSharpAsync<Unit>> binder = new CreateFileAfterResolve(@this, path);
        return AsyncPrimitives.MakeAsync<Unit>(new CreateFileBind(computation, binder));
      }
    }

    [Serializable]
    internal sealed class OpenFileAfterResolve : FSharpFunc<Unit, FSharpAsync<IStream>>
    {
      public VFS @this;
      public string path;

      [DebuggerNonUserCode]
      internal OpenFileAfterResolve(VFS @this, string path)
      {
        this.@this = @this;
        this.path = path;
      }

      public override FSharpAsync<IStream> Invoke(Unit _arg16)
      {
        // The storage's stream is returned to the caller without being disposed here, unlike the
        // streams of a cross-storage move.
        return OptionModule.GetValue<IFileSystem>(@this.getFS(path)).OpenFile(path);
      }
    }

    [Serializable]
    internal sealed class OpenFileBind : FSharpFunc<AsyncActivation<IStream>, AsyncReturn>
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpAsync<Unit> computation;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<Unit, FSharpAsync<IStream>> binder;

      [DebuggerNonUserCode]
      internal OpenFileBind(FSharpAsync<Unit> computation, FSharpFunc<Unit, FSharpAsync<IStream>> binder)
      {
        this.computation = computation;
        this.binder = binder;
      }

      public override AsyncReturn Invoke(AsyncActivation<IStream> ctxt)
      {
        // Unlike the other binds, the result type is IStream while the resolution step still
        // yields Unit.
        return AsyncPrimitives.Bind<IStream, Unit>(ctxt, this.computation, this.binder);
      }
    }


    [Serializable]
    internal sealed class OpenFileAsync : FSharpFunc<Unit, FSharpAsync<IStream>>
    {
      public VFS @this;
      public string path;

      [DebuggerNonUserCode]
      internal OpenFileAsync(VFS @this, string path)
      {
        this.@this = @this;
        this.path = path;
      }

      public override FSharpAsync<IStream> Invoke(Unit unitVar)
      {
        // Open runs in two stages: resolve first, then OpenFileAfterResolve opens the file, yielding an IStream
        // rather than Unit.
        FSharpAsync<Unit> computation = FSharpFunc<VFS, string>.InvokeFast<bool, FSharpAsync<Unit>>(this.@this.pathResolver, this.@this, path, false);
        FSharpFunc<Unit, FSharpAsync<IStream>> binder = new OpenFileAfterResolve(@this, path);
        return AsyncPrimitives.MakeAsync<IStream>(new OpenFileBind(computation, binder));
      }
    }

    [Serializable]
    internal sealed class ReturnIsAFolder : FSharpFunc<AsyncActivation<bool>, AsyncReturn>
    {
      /// <summary>
      /// Stateless singleton, so one object serves every caller.
      /// </summary>
      internal static readonly ReturnIsAFolder Instance = new ReturnIsAFolder();

      [DebuggerNonUserCode]
      internal ReturnIsAFolder()
      {
      }

      public override AsyncReturn Invoke(AsyncActivation<bool> ctxt)
      {
        // Completes the activation at once with true, without waiting on any other work.
        return AsyncActivation<bool>.Success(ctxt, true);
      }
    }


    [Serializable]
    internal sealed class MountKeyUnderPath : FSharpFunc<string, bool>
    {
      /// <summary>
      /// With path "/" the trimmed text is empty, so every key that begins with "/" matches. The
      /// root therefore counts as a folder whenever any such mount key exists.
      /// </summary>
      public string path;

      [DebuggerNonUserCode]
      internal MountKeyUnderPath(string path)
      {
        this.path = path;
      }

      public override bool Invoke(string key)
      {
        // Trailing slashes are stripped from the path before matching, so "/mnt/" and "/mnt"
        // select the same keys. A key that only extends the path's text does not match, e.g.
        // path "/a" does not match key "/ab".
        return key == path.TrimEnd('/') || key.StartsWith(path.TrimEnd('/') + "/");
      }
    }

    [Serializable]
    internal sealed class bww : FSharpFunc<AsyncActivation<bool>, AsyncReturn>
    {
      /// <summary>
      /// Stateless singleton whose Invoke, like ReturnIsAFolder's, completes at once with true.
      /// </summary>
      internal static readonly bww dmx = new bww();

      [DebuggerNonUserCode]
      internal bww()
      {
      }

      public override AsyncReturn Invoke(AsyncActivation<bool> ctxt)
      {
        return AsyncActivation<bool>.Success(ctxt, true);
      }
    }

    [Serializable]
    internal sealed class bwx : FSharpFunc<AsyncActivation<bool>, AsyncReturn>
    {
      /// <summary>
      /// Another stateless singleton completing with true, identical in behaviour to bww.dmx.
      /// </summary>
      internal static readonly bwx dmy = new bwx();

      [DebuggerNonUserCode]
      internal bwx()
      {
      }

      public override AsyncReturn Invoke(AsyncActivation<bool> ctxt)
      {
        return AsyncActivation<bool>.Success(ctxt, true);
      }
    }

    [Serializable]
    internal sealed class ReturnNotAFolder : FSharpFunc<AsyncActivation<bool>, AsyncReturn>
    {
      internal static readonly ReturnNotAFolder Instance = new ReturnNotAFolder();

      [DebuggerNonUserCode]
      internal ReturnNotAFolder()
      {
      }

      public override AsyncReturn Invoke(AsyncActivation<bool> ctxt)
      {
        // Completes immediately with false. The mirror image is ReturnIsAFolder/bww/bwx, which return true.
        return AsyncActivation<bool>.Success(ctxt, false);
      }
    }

    [Serializable]
    internal sealed class MountEntryForKey : FSharpFunc<string, Tuple<string, Tuple<IFileSystem, MountedFileSystemInfo>>>
    {
      /// <summary>
      /// Only this VFS's mountDictionary is read.
      /// </summary>
      public VFS @this;

      [DebuggerNonUserCode]
      internal MountEntryForKey(VFS @this)
      {
        this.@this = @this;
      }

      public override Tuple<string, Tuple<IFileSystem, MountedFileSystemInfo>> Invoke(string key)
      {
        // Builds the pair (key, (storage, info)) by looking the key up with the indexer, so the
        // key given must be one of mountDictionary's keys.
        return new Tuple<string, Tuple<IFileSystem, MountedFileSystemInfo>>(key, @this.mountDictionary[key]);
      }
    }

    [Serializable]
    internal sealed class PathUnderMountKey : FSharpFunc<string, bool>
    {
      /// <summary>
      /// Worked cases: key "/" already ends with a separator, so it is used as is and matches every
      /// path starting with "/". Key "/data" becomes "/data/" and matches "/data/x", and it matches
      /// "/data" itself through the equality test.
      /// </summary>
      public string path;

      [DebuggerNonUserCode]
      internal PathUnderMountKey(string path)
      {
        this.path = path;
      }

      public override bool Invoke(string arg00)
      {
        // Prefix test that requires the key to end at a separator. A path "/database" does not
        // match a mount key "/data".
        return this.path == arg00 || this.path.StartsWith(arg00.EndsWith("/") ? arg00 : arg00 + "/");
      }
    }

    [Serializable]
    internal sealed class LongestKeyFirst : OptimizedClosures.FSharpFunc<string, string, int>
    {
      internal static readonly LongestKeyFirst Instance = new LongestKeyFirst();

      [DebuggerNonUserCode]
      internal LongestKeyFirst()
      {
      }

      public override int Invoke(string a, string b)
      {
        // The length comparison is reversed: a longer a gives a negative result. For example, a =
        // "/data/x" (7) and b = "/data" (5) gives -1, so an ascending sort with this comparer puts
        // longer keys first, and equal lengths give 0.
        int length1 = b.Length;
        int length2 = a.Length;
        if (length1 < length2)
          return -1;
        return length1 > length2 ? 1 : 0;
      }
    }

    [Serializable]
    internal sealed class bxc : FSharpFunc<AsyncActivation<bool>, AsyncReturn>
    {
      /// <summary>
      /// The boolean this activation completes with, fixed when the object is built. It allows any
      /// result, unlike the true or false singletons.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public bool value;

      [DebuggerNonUserCode]
      internal bxc(bool value)
      {
        this.value = value;
      }

      public override AsyncReturn Invoke(AsyncActivation<bool> ctxt)
      {
        return AsyncActivation<bool>.Success(ctxt, this.value);
      }
    }

    [Serializable]
    internal sealed class bxd : FSharpFunc<AsyncActivation<bool>, AsyncReturn>
    {
      /// <summary>
      /// Stateless singleton that completes with false, like ReturnNotAFolder.Instance.
      /// </summary>
      internal static readonly bxd dnb = new bxd();

      [DebuggerNonUserCode]
      internal bxd()
      {
      }

      public override AsyncReturn Invoke(AsyncActivation<bool> ctxt)
      {
        return AsyncActivation<bool>.Success(ctxt, false);
      }
    }

    /// <summary>
    /// A path is a folder when a mount key starts with it (so the root, a mount and the folders
    /// leading to one exist), and otherwise when the storage that owns it says so. A path no
    /// storage owns is no folder.
    /// </summary>
    [Serializable]
    internal sealed class DirectoryExistsAfterResolve : FSharpFunc<Unit, FSharpAsync<bool>>
    {
      public VFS @this;
      public string path;

      [DebuggerNonUserCode]
      internal DirectoryExistsAfterResolve(VFS @this, string path)
      {
        this.@this = @this;
        this.path = path;
      }

      public override FSharpAsync<bool> Invoke(Unit _arg17)
      {
        // Checked first, so a folder implied by a mount key wins even when getFS finds no storage
        // for the path. For example, path "/mnt" with mount key "/mnt/usb" is a folder.
        if (Microsoft.FSharp.Collections.SeqModule.Exists<string>(new MountKeyUnderPath(path), @this.mountDictionary.Keys))
        {
          return AsyncPrimitives.MakeAsync<bool>(ReturnIsAFolder.Instance);
        }
        FSharpOption<IFileSystem> fsOption = @this.getFS(path);
        if (fsOption != null)
        {
          // The owning storage answers for the full VFS path, not a path relative to its mount.
          return fsOption.Value.DirectoryExists(path);
        }
        return AsyncPrimitives.MakeAsync<bool>(ReturnNotAFolder.Instance);
      }
    }

    [Serializable]
    internal sealed class DirectoryExistsBind : FSharpFunc<AsyncActivation<bool>, AsyncReturn>
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpAsync<Unit> computation;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<Unit, FSharpAsync<bool>> binder;

      [DebuggerNonUserCode]
      internal DirectoryExistsBind(FSharpAsync<Unit> computation, FSharpFunc<Unit, FSharpAsync<bool>> binder)
      {
        this.computation = computation;
        this.binder = binder;
      }

      public override AsyncReturn Invoke(AsyncActivation<bool> ctxt)
      {
        // Yields the boolean from DirectoryExistsAfterResolve. A resolution failure propagates and
        // no folder test runs.
        return AsyncPrimitives.Bind<bool, Unit>(ctxt, this.computation, this.binder);
      }
    }


    [Serializable]
    internal sealed class DirectoryExistsAsync : FSharpFunc<Unit, FSharpAsync<bool>>
    {
      public VFS @this;
      public string path;

      [DebuggerNonUserCode]
      internal DirectoryExistsAsync(VFS @this, string path)
      {
        this.@this = @this;
        this.path = path;
      }

      public override FSharpAsync<bool> Invoke(Unit unitVar)
      {
        // Resolves the path before DirectoryExistsAfterResolve computes the boolean result for it.
        FSharpAsync<Unit> computation = FSharpFunc<VFS, string>.InvokeFast<bool, FSharpAsync<Unit>>(this.@this.pathResolver, this.@this, path, false);
        FSharpFunc<Unit, FSharpAsync<bool>> binder = new DirectoryExistsAfterResolve(@this, path);
        return AsyncPrimitives.MakeAsync<bool>(new DirectoryExistsBind(computation, binder));
      }
    }

    [Serializable]
    internal sealed partial class CreateDirectoryAfterResolve : FSharpFunc<Unit, FSharpAsync<Unit>>
    {
      /// <summary>
      /// Captures the VFS and the path, as the other AfterResolve steps do, for use once resolution
      /// has finished.
      /// </summary>
      public VFS @this;
      public string path;

      [DebuggerNonUserCode]
      internal CreateDirectoryAfterResolve(VFS @this, string path)
      {
        this.@this = @this;
        this.path = path;
      }
    }
  }
}
