using System;
using System.Threading.Tasks;
using Microsoft.Extensions.Caching.Memory;
using System.IO;
using DokanNet;
using static WelsaRen.CoreTypes;
using static WelsaRen.Dependencies;
using Shared;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Collections;
using Service;
using static Microsoft.FSharp.Core.ExtraTopLevelOperators;
using static Microsoft.FSharp.Core.LanguagePrimitives;

namespace Service {
  internal static partial class Windows
  {
    internal sealed partial class ExistenceToFileInfoBinder : FSharpFunc<Tuple<bool, bool>, FSharpAsync<FSharpOption<FileInformation>>>
    {
      /// <summary>
      /// Maps the cached (isWorkDir, exists) pair to Dokan file details: a synthesized directory,
      /// file metadata from a second cache, or None when neither flag is set.
      /// </summary>
      public override FSharpAsync<FSharpOption<FileInformation>> Invoke(Tuple<bool, bool> _arg25)
      {
        // Item1 is tested first, so when both flags are true the entry is reported as a directory
        // and no metadata is fetched.
        bool item = _arg25.Item2;
        bool isWorkDir = _arg25.Item1;
        if (isWorkDir)
        {
          // Sets the flag on the request's IDokanFileInfo as well as in the returned record.
          info.IsDirectory = true;
          FileInformation fileInformation = default;
          FileInformation @base = fileInformation;
          CoreModel model = @this.coreClient.Model;
          // The name is derived from the mount-normalized path, not from the raw fileName passed
          // in.
          @base.FileName = WelsaRen.Config.nameFromPath(model.dds.GetMountNormalizedPath(fileName));
          // NotContentIndexed keeps the directory out of Windows content indexing.
          @base.Attributes = global::System.IO.FileAttributes.Directory | global::System.IO.FileAttributes.NotContentIndexed;
          FileInformation fileInformation2 = @base;
          FSharpOption<FileInformation> value2 = FSharpOption<FileInformation>.Some(fileInformation2);
          return AsyncPrimitives.MakeAsync<FSharpOption<FileInformation>>(new ReturnFileInfoOption(value2));
        }
        if (item)
        {
          // Metadata lives in a separate cache keyed by the raw fileName. MetadataTaskFactory runs
          // only when that key is missing.
          FSharpAsync<FileMetaData> computation = FSharpAsync.AwaitTask(@this.cacheInfoProvider.GetOrCreateAsync<FileMetaData>(fileName, new Func<ICacheEntry, Task<FileMetaData>>(new MetadataTaskFactory(@this, fileName).Invoke)));
          FSharpFunc<FileMetaData, FSharpAsync<FSharpOption<FileInformation>>> @object = new FileInfoBuilder(@this, info, fileName);
          return AsyncPrimitives.MakeAsync<FSharpOption<FileInformation>>(new BindMetadataToFileInfo(computation, @object));
        }
        // A null option is None, which the caller receives as "no such entry".
        FSharpOption<FileInformation> value = null;
        return AsyncPrimitives.MakeAsync<FSharpOption<FileInformation>>(new ReturnFileInfoOptionResult(value));
      }
    }

    /// <summary>
    /// Runs the existence lookup, then hands its pair to the binder. If the lookup throws, the
    /// binder is never called.
    /// </summary>
    [global::System.Serializable]
    internal sealed class FileInfoBindAsync : FSharpFunc<AsyncActivation<FSharpOption<FileInformation>>, AsyncReturn>
    {
      [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      public FSharpAsync<Tuple<bool, bool>> computation;
      [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      public FSharpFunc<Tuple<bool, bool>, FSharpAsync<FSharpOption<FileInformation>>> binder;

      [global::System.Diagnostics.DebuggerNonUserCode]
      internal FileInfoBindAsync(FSharpAsync<Tuple<bool, bool>> computation, FSharpFunc<Tuple<bool, bool>, FSharpAsync<FSharpOption<FileInformation>>> binder)
      {
        this.computation = computation;
        this.binder = binder;
      }

      public override AsyncReturn Invoke(AsyncActivation<FSharpOption<FileInformation>> ctxt)
      {
        return AsyncPrimitives.Bind(ctxt, computation, binder);
      }
    }

    [global::System.Serializable]
    internal sealed partial class GetFileInformationAsync : FSharpFunc<Unit, FSharpAsync<FSharpOption<FileInformation>>>
    {
      public QuickFileService @this;
      public IDokanFileInfo info;
      public string fileName;

      public override FSharpAsync<FSharpOption<FileInformation>> Invoke(Unit unitVar)
      {
        // The existence pair is cached per raw fileName. ExistenceTaskFactory runs only on a cache
        // miss, so later lookups reuse the stored pair until the entry is removed.
        FSharpAsync<Tuple<bool, bool>> computation = FSharpAsync.AwaitTask(@this.cacheEntryExistsProvider.GetOrCreateAsync<Tuple<bool, bool>>(fileName, new Func<ICacheEntry, Task<Tuple<bool, bool>>>(new ExistenceTaskFactory(@this, fileName).Invoke)));
        FSharpFunc<Tuple<bool, bool>, FSharpAsync<FSharpOption<FileInformation>>> @object = new ExistenceToFileInfoBinder(@this, info, fileName);
        return AsyncPrimitives.MakeAsync<FSharpOption<FileInformation>>(new FileInfoBindAsync(computation, @object));
      }
    }

    [global::System.Serializable]
    internal sealed class SuccessNtStatus : FSharpFunc<AsyncActivation<NtStatus>, AsyncReturn>
    {
      /// <summary>
      /// The class holds no state, so one shared instance serves every call.
      /// </summary>
      internal static readonly SuccessNtStatus Instance = new SuccessNtStatus();

      [global::System.Diagnostics.DebuggerNonUserCode]
      internal SuccessNtStatus()
      {
      }

      public override AsyncReturn Invoke(AsyncActivation<NtStatus> ctxt)
      {
        // The move chain never reports a failure status from here. Errors surface as exceptions
        // from the move itself.
        return AsyncActivation<NtStatus>.Success(ctxt, DokanResult.Success);
      }
    }

    [global::System.Serializable]
    internal sealed partial class RemoveOldAndNewEntries : FSharpFunc<Unit, FSharpAsync<NtStatus>>
    {
      public QuickFileService @this;
      public string oldName;
      public string newName;

      internal RemoveOldAndNewEntries(QuickFileService @this, string oldName, string newName)
      {
        this.@this = @this;
        this.oldName = oldName;
        this.newName = newName;
      }

      public override FSharpAsync<NtStatus> Invoke(Unit _arg29)
      {
        // Both paths and their parents are dropped from the cache only after MoveFile has
        // completed. If the move throws, Bind never calls this binder, so the cache is left as it
        // was and the exception propagates.
        @this.removeAndParent(oldName);
        @this.removeAndParent(newName);
        return AsyncPrimitives.MakeAsync<NtStatus>(SuccessNtStatus.Instance);
      }
    }

    [global::System.Serializable]
    internal sealed class MoveFileBindAsync : FSharpFunc<AsyncActivation<NtStatus>, AsyncReturn>
    {
      [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      public FSharpAsync<Unit> computation;
      [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      public FSharpFunc<Unit, FSharpAsync<NtStatus>> binder;

      [global::System.Diagnostics.DebuggerNonUserCode]
      internal MoveFileBindAsync(FSharpAsync<Unit> computation, FSharpFunc<Unit, FSharpAsync<NtStatus>> binder)
      {
        this.computation = computation;
        this.binder = binder;
      }

      public override AsyncReturn Invoke(AsyncActivation<NtStatus> ctxt)
      {
        return AsyncPrimitives.Bind(ctxt, computation, binder);
      }
    }

    [global::System.Serializable]
    internal sealed partial class MoveFileAsync : FSharpFunc<Unit, FSharpAsync<NtStatus>>
    {
      public QuickFileService @this;
      public string oldName;
      public string newName;

      public override FSharpAsync<NtStatus> Invoke(Unit unitVar)
      {
        // Both names are cleaned against the current model. The cache removal then gets the
        // cleaned forms, not the raw Dokan names.
        string value = ServiceHelper.fileNameCleaner(@this.coreClient.Model, oldName);
        string value2 = ServiceHelper.fileNameCleaner(@this.coreClient.Model, newName);
        // MoveFile is reached through the IFileSystem interface on the VFS.
        FSharpAsync<Unit> computation = ((IFileSystem)@this.coreClient.Model.dds).MoveFile(value, value2);
        FSharpFunc<Unit, FSharpAsync<NtStatus>> @object = new RemoveOldAndNewEntries(@this, value, value2);
        return AsyncPrimitives.MakeAsync<NtStatus>(new MoveFileBindAsync(computation, @object));
      }
    }

    [global::System.Serializable]
    internal sealed class SuccessResult2 : FSharpFunc<AsyncActivation<FSharpOption<int>>, AsyncReturn>
    {
      [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      public FSharpOption<int> value;

      [global::System.Diagnostics.DebuggerNonUserCode]
      internal SuccessResult2(FSharpOption<int> value)
      {
        this.value = value;
      }

      public override AsyncReturn Invoke(AsyncActivation<FSharpOption<int>> ctxt)
      {
        return AsyncActivation<FSharpOption<int>>.Success(ctxt, value);
      }
    }

    [global::System.Serializable]
    internal sealed class ReleaseStreamResult : FSharpFunc<Unit, FSharpAsync<FSharpOption<int>>>
    {
      /// <summary>
      /// This ref is shared by every step of one read, and it is how the steps agree on which
      /// stream is currently rented.
      /// </summary>
      public FSharpRef<FSharpOption<WelsaRen.Streams.IStream>> rentedStream;
      public int res;

      [global::System.Diagnostics.DebuggerNonUserCode]
      internal ReleaseStreamResult(FSharpRef<FSharpOption<WelsaRen.Streams.IStream>> rentedStream, int res)
      {
        this.rentedStream = rentedStream;
        this.res = res;
      }

      public override FSharpAsync<FSharpOption<int>> Invoke(Unit _arg33)
      {
        // Cleared only after ReturnStreamAsync has completed, so if returning the stream fails,
        // the ref still holds it. Null is how FSharpOption represents None, so afterwards the
        // shared ref reports no rented stream.
        rentedStream.contents = null;
        FSharpOption<int> value = FSharpOption<int>.Some(res);
        return AsyncPrimitives.MakeAsync<FSharpOption<int>>(new SuccessResult2(value));
      }
    }

    [global::System.Serializable]
    internal sealed class ReturnStreamBindAsync : FSharpFunc<AsyncActivation<FSharpOption<int>>, AsyncReturn>
    {
      [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      public FSharpAsync<Unit> computation;
      [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      public FSharpFunc<Unit, FSharpAsync<FSharpOption<int>>> binder;

      [global::System.Diagnostics.DebuggerNonUserCode]
      internal ReturnStreamBindAsync(FSharpAsync<Unit> computation, FSharpFunc<Unit, FSharpAsync<FSharpOption<int>>> binder)
      {
        this.computation = computation;
        this.binder = binder;
      }

      public override AsyncReturn Invoke(AsyncActivation<FSharpOption<int>> ctxt)
      {
        return AsyncPrimitives.Bind(ctxt, computation, binder);
      }
    }

    [global::System.Serializable]
    internal sealed class ReturnStreamContinuation : FSharpFunc<int, FSharpAsync<FSharpOption<int>>>
    {
      public FSharpRef<FSharpOption<WelsaRen.Streams.IStream>> rentedStream;
      public ServiceHelper.Context context;

      [global::System.Diagnostics.DebuggerNonUserCode]
      internal ReturnStreamContinuation(FSharpRef<FSharpOption<WelsaRen.Streams.IStream>> rentedStream, ServiceHelper.Context context)
      {
        this.rentedStream = rentedStream;
        this.context = context;
      }

      public override FSharpAsync<FSharpOption<int>> Invoke(int res)
      {
        // Value assumes FlushAndReadAsync filled the ref earlier in this chain. If the ref is None
        // (null), this throws instead of returning a stream.
        FSharpAsync<Unit> computation = context.ReturnStreamAsync(rentedStream.contents.Value);
        FSharpFunc<Unit, FSharpAsync<FSharpOption<int>>> @object = new ReleaseStreamResult(rentedStream, res);
        return AsyncPrimitives.MakeAsync<FSharpOption<int>>(new ReturnStreamBindAsync(computation, @object));
      }
    }

    /// <summary>
    /// Awaits the read, then passes the byte count on to return the stream.
    /// </summary>
    [global::System.Serializable]
    internal sealed class ReadBindAsync : FSharpFunc<AsyncActivation<FSharpOption<int>>, AsyncReturn>
    {
      [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      public FSharpAsync<int> computation;
      [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      public FSharpFunc<int, FSharpAsync<FSharpOption<int>>> binder;

      [global::System.Diagnostics.DebuggerNonUserCode]
      internal ReadBindAsync(FSharpAsync<int> computation, FSharpFunc<int, FSharpAsync<FSharpOption<int>>> binder)
      {
        this.computation = computation;
        this.binder = binder;
      }

      public override AsyncReturn Invoke(AsyncActivation<FSharpOption<int>> ctxt)
      {
        return AsyncPrimitives.Bind(ctxt, computation, binder);
      }
    }

    [global::System.Serializable]
    internal sealed class ReadFromStreamAsync : FSharpFunc<Unit, FSharpAsync<FSharpOption<int>>>
    {
      public byte[] buffer;
      public long offset;
      public FSharpRef<FSharpOption<WelsaRen.Streams.IStream>> rentedStream;
      public ServiceHelper.Context context;
      public WelsaRen.Streams.IStream rStream;

      [global::System.Diagnostics.DebuggerNonUserCode]
      internal ReadFromStreamAsync(byte[] buffer, long offset, FSharpRef<FSharpOption<WelsaRen.Streams.IStream>> rentedStream, ServiceHelper.Context context, WelsaRen.Streams.IStream rStream)
      {
        this.buffer = buffer;
        this.offset = offset;
        this.rentedStream = rentedStream;
        this.context = context;
        this.rStream = rStream;
      }

      public override FSharpAsync<FSharpOption<int>> Invoke(Unit _arg31)
      {
        // Position is set on every read because a borrowed stream can arrive at whatever offset
        // its last use left it.
        rStream.Position = offset;
        // The Memory spans the whole buffer, so up to buffer.Length bytes are asked for, and the
        // count read becomes Some(count). For example, a 4096-byte buffer at offset 8192 of a
        // 10000-byte file can yield at most 1808 on a normal stream.
        FSharpAsync<int> computation = rStream.ReadAsync(new Memory<byte>(buffer));
        FSharpFunc<int, FSharpAsync<FSharpOption<int>>> @object = new ReturnStreamContinuation(rentedStream, context);
        return AsyncPrimitives.MakeAsync<FSharpOption<int>>(new ReadBindAsync(computation, @object));
      }
    }

    [global::System.Serializable]
    internal sealed class FlushBindAsync : FSharpFunc<AsyncActivation<FSharpOption<int>>, AsyncReturn>
    {
      [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      public FSharpAsync<Unit> computation;
      [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      public FSharpFunc<Unit, FSharpAsync<FSharpOption<int>>> binder;

      [global::System.Diagnostics.DebuggerNonUserCode]
      internal FlushBindAsync(FSharpAsync<Unit> computation, FSharpFunc<Unit, FSharpAsync<FSharpOption<int>>> binder)
      {
        this.computation = computation;
        this.binder = binder;
      }

      public override AsyncReturn Invoke(AsyncActivation<FSharpOption<int>> ctxt)
      {
        return AsyncPrimitives.Bind(ctxt, computation, binder);
      }
    }

    [global::System.Serializable]
    internal sealed class FlushAndReadAsync : FSharpFunc<WelsaRen.Streams.IStream, FSharpAsync<FSharpOption<int>>>
    {
      public byte[] buffer;
      public long offset;
      public FSharpRef<FSharpOption<WelsaRen.Streams.IStream>> rentedStream;
      public ServiceHelper.Context context;

      [global::System.Diagnostics.DebuggerNonUserCode]
      internal FlushAndReadAsync(byte[] buffer, long offset, FSharpRef<FSharpOption<WelsaRen.Streams.IStream>> rentedStream, ServiceHelper.Context context)
      {
        this.buffer = buffer;
        this.offset = offset;
        this.rentedStream = rentedStream;
        this.context = context;
      }

      public override FSharpAsync<FSharpOption<int>> Invoke(WelsaRen.Streams.IStream rStream)
      {
        // The rented stream goes into the shared ref before the flush is awaited, so if the flush
        // or the read fails, the ref already holds it.
        rentedStream.contents = FSharpOption<WelsaRen.Streams.IStream>.Some(rStream);
        // Flushing before the read pushes out any buffered writes on this stream first.
        FSharpAsync<Unit> computation = rentedStream.contents.Value.FlushAsync();
        FSharpFunc<Unit, FSharpAsync<FSharpOption<int>>> @object = new ReadFromStreamAsync(buffer, offset, rentedStream, context, rStream);
        return AsyncPrimitives.MakeAsync<FSharpOption<int>>(new FlushBindAsync(computation, @object));
      }
    }

    /// <summary>
    /// Awaits obtaining the stream, then passes it to the flush-and-read step.
    /// </summary>
    [global::System.Serializable]
    internal sealed class StreamBindAsync : FSharpFunc<AsyncActivation<FSharpOption<int>>, AsyncReturn>
    {
      [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      public FSharpAsync<WelsaRen.Streams.IStream> computation;
      [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      public FSharpFunc<WelsaRen.Streams.IStream, FSharpAsync<FSharpOption<int>>> binder;

      [global::System.Diagnostics.DebuggerNonUserCode]
      internal StreamBindAsync(FSharpAsync<WelsaRen.Streams.IStream> computation, FSharpFunc<WelsaRen.Streams.IStream, FSharpAsync<FSharpOption<int>>> binder)
      {
        this.computation = computation;
        this.binder = binder;
      }

      public override AsyncReturn Invoke(AsyncActivation<FSharpOption<int>> ctxt)
      {
        return AsyncPrimitives.Bind(ctxt, computation, binder);
      }
    }

    [global::System.Serializable]
    internal sealed class CompletedResult : FSharpFunc<AsyncActivation<FSharpOption<int>>, AsyncReturn>
    {
      [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      public FSharpOption<int> value;

      [global::System.Diagnostics.DebuggerNonUserCode]
      internal CompletedResult(FSharpOption<int> value)
      {
        this.value = value;
      }

      public override AsyncReturn Invoke(AsyncActivation<FSharpOption<int>> ctxt)
      {
        return AsyncActivation<FSharpOption<int>>.Success(ctxt, value);
      }
    }

    [global::System.Serializable]
    internal sealed class DisposeStreamContinuation : FSharpFunc<int, FSharpAsync<FSharpOption<int>>>
    {
      public WelsaRen.Streams.IStream s;

      [global::System.Diagnostics.DebuggerNonUserCode]
      internal DisposeStreamContinuation(WelsaRen.Streams.IStream s)
      {
        this.s = s;
      }

      /// <summary>
      /// This path disposes the stream rather than returning it to a context. Disposal happens only
      /// once the read has produced a count.
      /// </summary>
      public override FSharpAsync<FSharpOption<int>> Invoke(int res)
      {
        // Dispose is called through IDisposable, which IStream converts to here.
        global::System.IDisposable disposable = s;
        disposable.Dispose();
        FSharpOption<int> value = FSharpOption<int>.Some(res);
        return AsyncPrimitives.MakeAsync<FSharpOption<int>>(new CompletedResult(value));
      }
    }
  }
}
