using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using DokanNet;
using DokanNet.Native;
using static WelsaRen.Dependencies;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Shared;
using static Microsoft.FSharp.Core.ExtraTopLevelOperators;

namespace Service
{
  internal static partial class Windows
  {
    internal static FSharpAsync<Tuple<bool, bool>> HandleEntryErrorAsync(ICacheEntry entry, FSharpRef<FSharpOption<Exception>> didError, Exception e)
    {
      // A 1 ms sliding expiration makes a failed lookup drop out of the cache almost at once, so
      // the next request retries the store instead of reusing (false, false).
      entry.SlidingExpiration = new Nullable<TimeSpan>(TimeSpan.FromMilliseconds(1.0));
      PrintFormatLineToTextWriter<FSharpFunc<string, Unit>>(Console.Out, new PrintfFormat<FSharpFunc<string, Unit>, TextWriter, Unit, Unit, string>("Error Getting Entry: %s")).Invoke(e.Message);
      // Records the exception so the caller can tell this (false, false) apart from a path that
      // truly does not exist.
      didError.contents = FSharpOption<Exception>.Some(e);
      return AsyncPrimitives.MakeAsync(new PairReturnContinuation(new Tuple<bool, bool>(false, false)));
    }

    /// <summary>
    /// Writes both the message and the stack trace to standard output, then completes with
    /// ReturnUnsuccessful.Instance.
    /// </summary>
    internal static FSharpAsync<NtStatus> HandleExceptionAsync(Exception e)
    {
      FSharpFunc<string, FSharpFunc<string, Unit>> printFormatLineToTextWriter = PrintFormatLineToTextWriter<FSharpFunc<string, FSharpFunc<string, Unit>>>(Console.Out, new PrintfFormat<FSharpFunc<string, FSharpFunc<string, Unit>>, TextWriter, Unit, Unit, Tuple<string, string>>("Error: %s. %s"));
      FSharpFunc<string, string>.InvokeFast<Unit>(new CurriedStringAction(printFormatLineToTextWriter), e.Message, e.StackTrace);
      return AsyncPrimitives.MakeAsync(ReturnUnsuccessful.Instance);
    }

    /// <summary>
    /// Same as HandleEntryErrorAsync, but it does not record the exception. Its (false, false)
    /// therefore reads like a plain "not found".
    /// </summary>
    internal static FSharpAsync<Tuple<bool, bool>> HandleEntryFailureAsync(ICacheEntry entry, Exception e)
    {
      entry.SlidingExpiration = new Nullable<TimeSpan>(TimeSpan.FromMilliseconds(1.0));
      PrintFormatLineToTextWriter<FSharpFunc<string, Unit>>(Console.Out, new PrintfFormat<FSharpFunc<string, Unit>, TextWriter, Unit, Unit, string>("Error Getting Entry: %s")).Invoke(e.Message);
      return AsyncPrimitives.MakeAsync(new ReturnTupleResult(new Tuple<bool, bool>(false, false)));
    }

    /// <summary>
    /// On failure the cache entry expires at once and the result is null metadata. Callers must
    /// handle null instead of expecting an exception.
    /// </summary>
    internal static FSharpAsync<FileMetaData> HandleMetadataErrorAsync(ICacheEntry entry, Exception e)
    {
      entry.SlidingExpiration = new Nullable<TimeSpan>(TimeSpan.FromMilliseconds(1.0));
      PrintFormatLineToTextWriter<FSharpFunc<string, Unit>>(Console.Out, new PrintfFormat<FSharpFunc<string, Unit>, TextWriter, Unit, Unit, string>("Error Getting Metadata: %s")).Invoke(e.Message);
      FileMetaData metadata = null;
      return AsyncPrimitives.MakeAsync(new ConstantMetadata(metadata));
    }

    [Serializable]
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    internal static class DokanOptionsSetup
    {
      /// <summary>
      /// Fills in the options the Dokan driver mounts with. It must run before the drive is mounted
      /// to take effect.
      /// </summary>
      internal static void Invoke(DOKAN_OPTIONS options)
      {
        options.Options = default(DokanNet.DokanOptions);
        options.MountPoint = "T";
        // Callbacks may run on several threads at once, so the handlers they reach must tolerate
        // concurrent calls.
        options.SingleThread = false;
        options.UNCName = "AlbeVex";
        options.Version = 200;
        // 480 seconds is 8 minutes, allowing slow remote lookups before a request times out.
        options.TimeOut = TimeSpan.FromSeconds(480.0);
      }
    }

    /// <summary>
    /// Completes an async step with NtStatus.Success. One shared instance is used, as it holds no
    /// state.
    /// </summary>
    [Serializable]
    internal sealed class NtStatusSuccessFunc : FSharpFunc<Microsoft.FSharp.Control.AsyncActivation<NtStatus>, Microsoft.FSharp.Control.AsyncReturn>
    {
      [DebuggerNonUserCode]
      internal NtStatusSuccessFunc()
      {
      }

      public override AsyncReturn Invoke(Microsoft.FSharp.Control.AsyncActivation<NtStatus> ctxt)
      {
        return Microsoft.FSharp.Control.AsyncActivation<NtStatus>.Success(ctxt, NtStatus.Success);
      }

      internal static readonly Windows.NtStatusSuccessFunc Instance = new Windows.NtStatusSuccessFunc();
    }

    [Serializable]
    internal sealed class FalseBoolContinuation : FSharpFunc<Microsoft.FSharp.Control.AsyncActivation<bool>, Microsoft.FSharp.Control.AsyncReturn>
    {
      [DebuggerNonUserCode]
      internal FalseBoolContinuation()
      {
      }

      public override AsyncReturn Invoke(Microsoft.FSharp.Control.AsyncActivation<bool> ctxt)
      {
        return Microsoft.FSharp.Control.AsyncActivation<bool>.Success(ctxt, false);
      }

      internal static readonly Windows.FalseBoolContinuation Instance = new Windows.FalseBoolContinuation();
    }

    /// <summary>
    /// Delay builds the constant-false computation only when it is run.
    /// </summary>
    [Serializable]
    internal sealed class DelayedFalseAsyncFactory : FSharpFunc<Unit, Microsoft.FSharp.Control.FSharpAsync<bool>>
    {
      [DebuggerNonUserCode]
      internal DelayedFalseAsyncFactory()
      {
      }

      public override Microsoft.FSharp.Control.FSharpAsync<bool> Invoke(Unit unitVar)
      {
        return AsyncPrimitives.MakeAsync(Windows.FalseBoolContinuation.Instance);
      }

      internal static readonly Windows.DelayedFalseAsyncFactory Instance = new Windows.DelayedFalseAsyncFactory();
    }

    /// <summary>
    /// Completes an async step with a fixed pair captured at construction.
    /// </summary>
    [Serializable]
    internal sealed class PairValueContinuation : FSharpFunc<Microsoft.FSharp.Control.AsyncActivation<Tuple<bool, bool>>, Microsoft.FSharp.Control.AsyncReturn>
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public Tuple<bool, bool> value;

      [DebuggerNonUserCode]
      internal PairValueContinuation(Tuple<bool, bool> value)
      {
        this.value = value;
      }

      public override AsyncReturn Invoke(Microsoft.FSharp.Control.AsyncActivation<Tuple<bool, bool>> ctxt)
      {
        return Microsoft.FSharp.Control.AsyncActivation<Tuple<bool, bool>>.Success(ctxt, value);
      }
    }

    [Serializable]
    internal sealed class DirectoryExistsBinder : FSharpFunc<bool, Microsoft.FSharp.Control.FSharpAsync<Tuple<bool, bool>>>
    {
      public bool dExists;

      [DebuggerNonUserCode]
      internal DirectoryExistsBinder(bool dExists)
      {
        this.dExists = dExists;
      }

      public override Microsoft.FSharp.Control.FSharpAsync<Tuple<bool, bool>> Invoke(bool fExists)
      {
        // Tuple order is (dirExists, fileExists), the same as in FileExistsBinder, even though the
        // directory was checked first here.
        Tuple<bool, bool> value = new Tuple<bool, bool>(dExists, fExists);
        return AsyncPrimitives.MakeAsync(new PairValueContinuation(value));
      }
    }

    /// <summary>
    /// Runs the computation, then feeds its bool to the binder, which completes the pair.
    /// </summary>
    [Serializable]
    internal sealed class BindExistsComputation : FSharpFunc<Microsoft.FSharp.Control.AsyncActivation<Tuple<bool, bool>>, Microsoft.FSharp.Control.AsyncReturn>
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public Microsoft.FSharp.Control.FSharpAsync<bool> computation;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<bool, Microsoft.FSharp.Control.FSharpAsync<Tuple<bool, bool>>> binder;

      [DebuggerNonUserCode]
      internal BindExistsComputation(Microsoft.FSharp.Control.FSharpAsync<bool> computation, FSharpFunc<bool, Microsoft.FSharp.Control.FSharpAsync<Tuple<bool, bool>>> binder)
      {
        this.computation = computation;
        this.binder = binder;
      }

      public override AsyncReturn Invoke(Microsoft.FSharp.Control.AsyncActivation<Tuple<bool, bool>> ctxt)
      {
        return AsyncPrimitives.Bind(ctxt, computation, binder);
      }
    }

    [Serializable]
    internal sealed class FileExistsAfterDirCheck : FSharpFunc<bool, Microsoft.FSharp.Control.FSharpAsync<Tuple<bool, bool>>>
    {
      public Service.QuickFileService @this;
      public string fileName;

      internal FileExistsAfterDirCheck(Service.QuickFileService @this, string fileName)
      {
        this.@this = @this;
        this.fileName = fileName;
      }

      public override Microsoft.FSharp.Control.FSharpAsync<Tuple<bool, bool>> Invoke(bool dExists)
      {
        FSharpAsync<bool> computation;
        // When the directory exists, the file check is skipped and reported as false.
        if (dExists)
        {
          computation = DefaultAsyncBuilder.Delay(Windows.DelayedFalseAsyncFactory.Instance);
        }
        else
        {
          computation = ((IFileSystem)this.@this.coreClient.Model.dds).FileExists(fileName);
        }
        FSharpAsync<bool> computation2 = computation;
        FSharpFunc<bool, Microsoft.FSharp.Control.FSharpAsync<Tuple<bool, bool>>> binder = new DirectoryExistsBinder(dExists);
        return AsyncPrimitives.MakeAsync(new BindExistsComputation(computation2, binder));
      }
    }

    /// <summary>
    /// Runs the directory check, then hands its result to FileExistsAfterDirCheck.
    /// </summary>
    [Serializable]
    internal sealed class BindDirectoryCheck : FSharpFunc<Microsoft.FSharp.Control.AsyncActivation<Tuple<bool, bool>>, Microsoft.FSharp.Control.AsyncReturn>
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public Microsoft.FSharp.Control.FSharpAsync<bool> computation;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<bool, Microsoft.FSharp.Control.FSharpAsync<Tuple<bool, bool>>> binder;

      [DebuggerNonUserCode]
      internal BindDirectoryCheck(Microsoft.FSharp.Control.FSharpAsync<bool> computation, FSharpFunc<bool, Microsoft.FSharp.Control.FSharpAsync<Tuple<bool, bool>>> binder)
      {
        this.computation = computation;
        this.binder = binder;
      }

      public override AsyncReturn Invoke(Microsoft.FSharp.Control.AsyncActivation<Tuple<bool, bool>> ctxt)
      {
        return AsyncPrimitives.Bind(ctxt, computation, binder);
      }
    }

    [Serializable]
    internal sealed class FalseConstantAsync : FSharpFunc<Microsoft.FSharp.Control.AsyncActivation<bool>, Microsoft.FSharp.Control.AsyncReturn>
    {
      [DebuggerNonUserCode]
      internal FalseConstantAsync()
      {
      }

      public override AsyncReturn Invoke(Microsoft.FSharp.Control.AsyncActivation<bool> ctxt)
      {
        return Microsoft.FSharp.Control.AsyncActivation<bool>.Success(ctxt, false);
      }

      internal static readonly Windows.FalseConstantAsync Instance = new Windows.FalseConstantAsync();
    }

    [Serializable]
    internal sealed class FalseAsyncFactory : FSharpFunc<Unit, Microsoft.FSharp.Control.FSharpAsync<bool>>
    {
      [DebuggerNonUserCode]
      internal FalseAsyncFactory()
      {
      }

      public override Microsoft.FSharp.Control.FSharpAsync<bool> Invoke(Unit unitVar)
      {
        return AsyncPrimitives.MakeAsync(Windows.FalseConstantAsync.Instance);
      }

      internal static readonly Windows.FalseAsyncFactory Instance = new Windows.FalseAsyncFactory();
    }

    [Serializable]
    internal sealed class PairResultContinuation : FSharpFunc<Microsoft.FSharp.Control.AsyncActivation<Tuple<bool, bool>>, Microsoft.FSharp.Control.AsyncReturn>
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public Tuple<bool, bool> value;

      [DebuggerNonUserCode]
      internal PairResultContinuation(Tuple<bool, bool> value)
      {
        this.value = value;
      }

      public override AsyncReturn Invoke(Microsoft.FSharp.Control.AsyncActivation<Tuple<bool, bool>> ctxt)
      {
        return Microsoft.FSharp.Control.AsyncActivation<Tuple<bool, bool>>.Success(ctxt, value);
      }
    }

    [Serializable]
    internal sealed class FileExistsBinder : FSharpFunc<bool, Microsoft.FSharp.Control.FSharpAsync<Tuple<bool, bool>>>
    {
      public bool fExists;

      [DebuggerNonUserCode]
      internal FileExistsBinder(bool fExists)
      {
        this.fExists = fExists;
      }

      public override Microsoft.FSharp.Control.FSharpAsync<Tuple<bool, bool>> Invoke(bool dExists)
      {
        // Tuple order is (dirExists, fileExists), even though the file was checked first here.
        Tuple<bool, bool> value = new Tuple<bool, bool>(dExists, fExists);
        return AsyncPrimitives.MakeAsync(new PairResultContinuation(value));
      }
    }

    [Serializable]
    internal sealed class BindFileCheck : FSharpFunc<Microsoft.FSharp.Control.AsyncActivation<Tuple<bool, bool>>, Microsoft.FSharp.Control.AsyncReturn>
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public Microsoft.FSharp.Control.FSharpAsync<bool> computation;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<bool, Microsoft.FSharp.Control.FSharpAsync<Tuple<bool, bool>>> binder;

      [DebuggerNonUserCode]
      internal BindFileCheck(Microsoft.FSharp.Control.FSharpAsync<bool> computation, FSharpFunc<bool, Microsoft.FSharp.Control.FSharpAsync<Tuple<bool, bool>>> binder)
      {
        this.computation = computation;
        this.binder = binder;
      }

      public override AsyncReturn Invoke(Microsoft.FSharp.Control.AsyncActivation<Tuple<bool, bool>> ctxt)
      {
        return AsyncPrimitives.Bind(ctxt, computation, binder);
      }
    }

    [Serializable]
    internal sealed class DirectoryExistsAfterFileCheck : FSharpFunc<bool, Microsoft.FSharp.Control.FSharpAsync<Tuple<bool, bool>>>
    {
      public Service.QuickFileService @this;
      public string fileName;

      internal DirectoryExistsAfterFileCheck(Service.QuickFileService @this, string fileName)
      {
        this.@this = @this;
        this.fileName = fileName;
      }

      public override Microsoft.FSharp.Control.FSharpAsync<Tuple<bool, bool>> Invoke(bool fExists)
      {
        FSharpAsync<bool> computation;
        // When the file exists, the directory check is skipped and reported as false.
        if (fExists)
        {
          computation = DefaultAsyncBuilder.Delay(Windows.FalseAsyncFactory.Instance);
        }
        else
        {
          computation = ((IFileSystem)this.@this.coreClient.Model.dds).DirectoryExists(fileName);
        }
        FSharpAsync<bool> computation2 = computation;
        FSharpFunc<bool, Microsoft.FSharp.Control.FSharpAsync<Tuple<bool, bool>>> binder = new FileExistsBinder(fExists);
        return AsyncPrimitives.MakeAsync(new BindFileCheck(computation2, binder));
      }
    }

    /// <summary>
    /// Runs the file check, then hands its result to DirectoryExistsAfterFileCheck.
    /// </summary>
    [Serializable]
    internal sealed class BindFileExistence : FSharpFunc<Microsoft.FSharp.Control.AsyncActivation<Tuple<bool, bool>>, Microsoft.FSharp.Control.AsyncReturn>
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public Microsoft.FSharp.Control.FSharpAsync<bool> computation;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<bool, Microsoft.FSharp.Control.FSharpAsync<Tuple<bool, bool>>> binder;

      [DebuggerNonUserCode]
      internal BindFileExistence(Microsoft.FSharp.Control.FSharpAsync<bool> computation, FSharpFunc<bool, Microsoft.FSharp.Control.FSharpAsync<Tuple<bool, bool>>> binder)
      {
        this.computation = computation;
        this.binder = binder;
      }

      public override AsyncReturn Invoke(Microsoft.FSharp.Control.AsyncActivation<Tuple<bool, bool>> ctxt)
      {
        return AsyncPrimitives.Bind(ctxt, computation, binder);
      }
    }

    /// <summary>
    /// Decides whether a path names a directory, a file or neither, and yields the pair (dirExists,
    /// fileExists). Only one check runs when the first one succeeds, so the result is never (true,
    /// true).
    /// </summary>
    [Serializable]
    internal sealed class PathExistenceChecker : FSharpFunc<Unit, Microsoft.FSharp.Control.FSharpAsync<Tuple<bool, bool>>>
    {
      public Service.QuickFileService @this;
      public string fileName;
      public ICacheEntry entry;

      internal PathExistenceChecker(Service.QuickFileService @this, string fileName, ICacheEntry entry)
      {
        this.@this = @this;
        this.fileName = fileName;
        this.entry = entry;
      }

      public override Microsoft.FSharp.Control.FSharpAsync<Tuple<bool, bool>> Invoke(Unit unitVar)
      {
        // Successful lookups stay cached while they are read at least every 15 seconds. The error
        // handlers shorten this to 1 ms so failures are not reused.
        entry.SlidingExpiration = new Nullable<TimeSpan>(TimeSpan.FromSeconds(15.0));
        bool looksLikeFile = false;
        // Empty, "/" and any path ending in '/' skip the name test and are probed as directories
        // first. A null fileName throws here.
        if (!fileName.EndsWith('/') && !string.Equals(fileName, "") && !string.Equals(fileName, "/"))
        {
          // The path is non-empty and does not end in '/', so its last segment is non-empty and
          // Last cannot fail on an empty array. For example, "a//b.txt" splits to ["a", "b.txt"].
          string[] array = fileName.Split('/', StringSplitOptions.RemoveEmptyEntries);
          looksLikeFile = ArrayModule.Last(array).Contains('.');
        }
        FSharpAsync<bool> computation;
        FSharpFunc<bool, Microsoft.FSharp.Control.FSharpAsync<Tuple<bool, bool>>> binder;
        // A dot in the last segment only picks which check runs first. "docs/report.pdf" probes
        // the file first, and "docs/src" probes the directory first; either way the other check
        // still runs if the first is false.
        if (looksLikeFile)
        {
          computation = ((IFileSystem)this.@this.coreClient.Model.dds).FileExists(fileName);
          binder = new DirectoryExistsAfterFileCheck(this.@this, fileName);
          return AsyncPrimitives.MakeAsync(new BindFileExistence(computation, binder));
        }
        computation = ((IFileSystem)this.@this.coreClient.Model.dds).DirectoryExists(fileName);
        binder = new FileExistsAfterDirCheck(this.@this, fileName);
        return AsyncPrimitives.MakeAsync(new BindDirectoryCheck(computation, binder));
      }
    }

    [Serializable]
    internal sealed class PairReturnContinuation : FSharpFunc<Microsoft.FSharp.Control.AsyncActivation<Tuple<bool, bool>>, Microsoft.FSharp.Control.AsyncReturn>
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public Tuple<bool, bool> value;

      [DebuggerNonUserCode]
      internal PairReturnContinuation(Tuple<bool, bool> value)
      {
        this.value = value;
      }

      public override AsyncReturn Invoke(Microsoft.FSharp.Control.AsyncActivation<Tuple<bool, bool>> ctxt)
      {
        return Microsoft.FSharp.Control.AsyncActivation<Tuple<bool, bool>>.Success(ctxt, value);
      }
    }

    [Serializable]
    internal sealed class ErrorToResultMapper : FSharpFunc<Exception, FSharpOption<Microsoft.FSharp.Control.FSharpAsync<Tuple<bool, bool>>>>
    {
      public FSharpRef<FSharpOption<Exception>> didError;
      public ICacheEntry entry;

      [DebuggerNonUserCode]
      internal ErrorToResultMapper(FSharpRef<FSharpOption<Exception>> didError, ICacheEntry entry)
      {
        this.didError = didError;
        this.entry = entry;
      }

      /// <summary>
      /// Always returns Some, so every exception is handled here and turned into (false, false).
      /// None propagates to the caller.
      /// </summary>
      public override FSharpOption<Microsoft.FSharp.Control.FSharpAsync<Tuple<bool, bool>>> Invoke(Exception exn)
      {
        return FSharpOption<Microsoft.FSharp.Control.FSharpAsync<Tuple<bool, bool>>>.Some(Windows.HandleEntryErrorAsync(entry, didError, exn));
      }
    }

    [Serializable]
    internal sealed partial class ErrorCaptureAsync : FSharpFunc<Microsoft.FSharp.Control.AsyncActivation<Tuple<bool, bool>>, Microsoft.FSharp.Control.AsyncReturn>
    {
      /// <summary>
      /// Shared with ErrorToResultMapper through didError, so whoever reads it after the
      /// computation sees whether the lookup failed.
      /// </summary>
      public FSharpRef<FSharpOption<Exception>> didError;
      public ICacheEntry entry;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public Microsoft.FSharp.Control.FSharpAsync<Tuple<bool, bool>> computation;

      [DebuggerNonUserCode]
      internal ErrorCaptureAsync(FSharpRef<FSharpOption<Exception>> didError, ICacheEntry entry, Microsoft.FSharp.Control.FSharpAsync<Tuple<bool, bool>> computation)
      {
        this.didError = didError;
        this.entry = entry;
        this.computation = computation;
      }
    }
  }
}
