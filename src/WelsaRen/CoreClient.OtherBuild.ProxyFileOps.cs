/*
 * Runs file operations against a local mountable virtual file system and falls back to a remote
 * "VFS" service over IPC when the local copy is missing. Each operation is a pair of closures. A
 * delayed Unit-to-async step asks the local VFS whether the target exists (for file creation,
 * whether its parent directory exists). A bool-taking step then calls the local VFS or forwards
 * the same path through callShared. A small Bind wrapper joins the two so the existence check
 * finishes before the branch is chosen, and the handler and callback dictionary ride along into
 * every closure that can reach callShared.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core.CompilerServices;
using Microsoft.FSharp.Quotations;
using Microsoft.FSharp.Reflection;

namespace WelsaRen
{
  public static partial class CoreClient
  {
    /// <summary>
    /// Async body that runs the captured bool computation and passes its result to the binder; gy
    /// wraps it with MakeAsync, so nothing here runs until that async is started.
    /// </summary>
    [Serializable]
    internal sealed class gx : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpAsync<bool> computation;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<bool, FSharpAsync<Unit>> binder;

      [DebuggerNonUserCode]
      internal gx(FSharpAsync<bool> computation, FSharpFunc<bool, FSharpAsync<Unit>> binder)
      {
        this.computation = computation;
        this.binder = binder;
      }

      public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt)
      {
        // Bind carries ctxt's continuations along, so if the existence check fails or is cancelled
        // the binder is never invoked.
        return AsyncPrimitives.Bind<Unit, bool>(ctxt, this.computation, this.binder);
      }
    }

    [Serializable]
    internal sealed class gy : FSharpFunc<Unit, FSharpAsync<Unit>>
    {
      public CoreClient.IPCHandler handler;
      public Dictionary<Guid, Tuple<FSharpFunc<object, Unit>, FSharpFunc<Exception, Unit>>> callbackDictionary;
      public Dependencies.IMountableFileSystem localVFS;
      public Dependencies.IMountableFileSystem @this;
      public string pathFrom;
      public string pathTo;

      public override FSharpAsync<Unit> Invoke(Unit unitVar)
      {
        // Only pathFrom is checked here; pathTo is passed on to gw without any existence check.
        FSharpAsync<bool> computation = this.localVFS.FileExists(this.pathFrom);
        FSharpFunc<bool, FSharpAsync<Unit>> binder = (FSharpFunc<bool, FSharpAsync<Unit>>) new CoreClient.gw(this.handler, this.callbackDictionary, this.localVFS, this.@this, this.pathFrom, this.pathTo);
        return AsyncPrimitives.MakeAsync<Unit>((FSharpFunc<AsyncActivation<Unit>, AsyncReturn>) new CoreClient.gx(computation, binder));
      }
    }

    /// <summary>
    /// Delete step: true from the local FileExists check deletes through the local VFS, and false
    /// sends DeleteFile with the path as its single argument to the remote VFS service.
    /// </summary>
    [Serializable]
    internal sealed class gz : FSharpFunc<bool, FSharpAsync<Unit>>
    {
      /// <summary>
      /// The same callback dictionary is shared with callShared, which is given a new Guid per request, so
      /// each remote call gets its own key there.
      /// </summary>
      public CoreClient.IPCHandler handler;
      public Dictionary<Guid, Tuple<FSharpFunc<object, Unit>, FSharpFunc<Exception, Unit>>> callbackDictionary;
      public Dependencies.IMountableFileSystem localVFS;
      public string path;

      [DebuggerNonUserCode]
      internal gz(CoreClient.IPCHandler handler, Dictionary<Guid, Tuple<FSharpFunc<object, Unit>, FSharpFunc<Exception, Unit>>> callbackDictionary, Dependencies.IMountableFileSystem localVFs, string path)
      {
        this.handler = handler;
        this.callbackDictionary = callbackDictionary;
        this.localVFS = localVFs;
        this.path = path;
      }

      public override FSharpAsync<Unit> Invoke(bool fExists)
      {
        // Example: a path found locally is deleted with no IPC at all; a path not found locally
        // becomes callShared<string, Unit>, whose Unit result matches the local branch so both
        // arms share one type.
        return fExists ? this.localVFS.DeleteFile(this.path) : CoreClient.callShared<string, Unit>(this.handler, this.callbackDictionary, Guid.NewGuid(), "VFS", "DeleteFile", this.path);
      }
    }

    /// <summary>
    /// Same bind wrapper as gx, used by hb so the delete choice in gz waits for the local
    /// FileExists result.
    /// </summary>
    [Serializable]
    internal sealed class ha : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpAsync<bool> computation;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<bool, FSharpAsync<Unit>> binder;

      [DebuggerNonUserCode]
      internal ha(FSharpAsync<bool> computation, FSharpFunc<bool, FSharpAsync<Unit>> binder)
      {
        this.computation = computation;
        this.binder = binder;
      }

      public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt)
      {
        return AsyncPrimitives.Bind<Unit, bool>(ctxt, this.computation, this.binder);
      }
    }

    /// <summary>
    /// Entry point for delete: pairs localVFS.FileExists(path) with the gz binder and wraps both in
    /// one async, so the check is always awaited before the delete branch is chosen.
    /// </summary>
    [Serializable]
    internal sealed class hb : FSharpFunc<Unit, FSharpAsync<Unit>>
    {
      public CoreClient.IPCHandler handler;
      public Dictionary<Guid, Tuple<FSharpFunc<object, Unit>, FSharpFunc<Exception, Unit>>> callbackDictionary;
      public Dependencies.IMountableFileSystem localVFS;
      public string path;

      [DebuggerNonUserCode]
      internal hb(CoreClient.IPCHandler handler, Dictionary<Guid, Tuple<FSharpFunc<object, Unit>, FSharpFunc<Exception, Unit>>> callbackDictionary, Dependencies.IMountableFileSystem localVFs, string path)
      {
        this.handler = handler;
        this.callbackDictionary = callbackDictionary;
        this.localVFS = localVFs;
        this.path = path;
      }

      public override FSharpAsync<Unit> Invoke(Unit unitVar)
      {
        FSharpAsync<bool> computation = this.localVFS.FileExists(this.path);
        FSharpFunc<bool, FSharpAsync<Unit>> binder = (FSharpFunc<bool, FSharpAsync<Unit>>) new CoreClient.gz(this.handler, this.callbackDictionary, this.localVFS, this.path);
        return AsyncPrimitives.MakeAsync<Unit>((FSharpFunc<AsyncActivation<Unit>, AsyncReturn>) new CoreClient.ha(computation, binder));
      }
    }

    /// <summary>
    /// Create step: the flag it receives is whether the parent directory exists locally (see he),
    /// not whether the file exists; a local parent creates the file in the local VFS, otherwise
    /// CreateFile is forwarded to the remote VFS.
    /// </summary>
    [Serializable]
    internal sealed class hc : FSharpFunc<bool, FSharpAsync<Unit>>
    {
      public CoreClient.IPCHandler handler;
      public Dictionary<Guid, Tuple<FSharpFunc<object, Unit>, FSharpFunc<Exception, Unit>>> callbackDictionary;
      public Dependencies.IMountableFileSystem localVFS;
      public string path;

      [DebuggerNonUserCode]
      internal hc(CoreClient.IPCHandler handler, Dictionary<Guid, Tuple<FSharpFunc<object, Unit>, FSharpFunc<Exception, Unit>>> callbackDictionary, Dependencies.IMountableFileSystem localVFs, string path)
      {
        this.handler = handler;
        this.callbackDictionary = callbackDictionary;
        this.localVFS = localVFs;
        this.path = path;
      }

      public override FSharpAsync<Unit> Invoke(bool fExists)
      {
        // Example: if the local DirectoryExists check on Config.getParent(path) returns false, the
        // create goes over IPC with the full path, not the parent.
        return fExists ? this.localVFS.CreateFile(this.path) : CoreClient.callShared<string, Unit>(this.handler, this.callbackDictionary, Guid.NewGuid(), "VFS", "CreateFile", this.path);
      }
    }

    /// <summary>
    /// Bind wrapper for the create path, joining the parent-directory check to hc.
    /// </summary>
    [Serializable]
    internal sealed class hd : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpAsync<bool> computation;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<bool, FSharpAsync<Unit>> binder;

      [DebuggerNonUserCode]
      internal hd(FSharpAsync<bool> computation, FSharpFunc<bool, FSharpAsync<Unit>> binder)
      {
        this.computation = computation;
        this.binder = binder;
      }

      public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt)
      {
        return AsyncPrimitives.Bind<Unit, bool>(ctxt, this.computation, this.binder);
      }
    }

    /// <summary>
    /// Entry point for create: builds the parent-directory check and the hc binder and combines
    /// them in one async.
    /// </summary>
    [Serializable]
    internal sealed class he : FSharpFunc<Unit, FSharpAsync<Unit>>
    {
      public CoreClient.IPCHandler handler;
      public Dictionary<Guid, Tuple<FSharpFunc<object, Unit>, FSharpFunc<Exception, Unit>>> callbackDictionary;
      public Dependencies.IMountableFileSystem localVFS;
      public string path;

      [DebuggerNonUserCode]
      internal he(CoreClient.IPCHandler handler, Dictionary<Guid, Tuple<FSharpFunc<object, Unit>, FSharpFunc<Exception, Unit>>> callbackDictionary, Dependencies.IMountableFileSystem localVFs, string path)
      {
        this.handler = handler;
        this.callbackDictionary = callbackDictionary;
        this.localVFS = localVFs;
        this.path = path;
      }

      public override FSharpAsync<Unit> Invoke(Unit unitVar)
      {
        // The parent is checked because a file about to be created normally does not exist yet;
        // testing the file itself would give false for every new file and send every create to the
        // remote side.
        FSharpAsync<bool> computation = this.localVFS.DirectoryExists(Config.getParent(this.path));
        FSharpFunc<bool, FSharpAsync<Unit>> binder = (FSharpFunc<bool, FSharpAsync<Unit>>) new CoreClient.hc(this.handler, this.callbackDictionary, this.localVFS, this.path);
        return AsyncPrimitives.MakeAsync<Unit>((FSharpFunc<AsyncActivation<Unit>, AsyncReturn>) new CoreClient.hd(computation, binder));
      }
    }

    /// <summary>
    /// Open step returning a stream: a file found locally is opened through the local VFS,
    /// otherwise OpenFile is sent to the remote VFS and its IStream result is returned instead.
    /// </summary>
    [Serializable]
    internal sealed class hf : FSharpFunc<bool, FSharpAsync<Streams.IStream>>
    {
      public CoreClient.IPCHandler handler;
      public Dictionary<Guid, Tuple<FSharpFunc<object, Unit>, FSharpFunc<Exception, Unit>>> callbackDictionary;
      public Dependencies.IMountableFileSystem localVFS;
      public string path;

      [DebuggerNonUserCode]
      internal hf(CoreClient.IPCHandler handler, Dictionary<Guid, Tuple<FSharpFunc<object, Unit>, FSharpFunc<Exception, Unit>>> callbackDictionary, Dependencies.IMountableFileSystem localVFs, string path)
      {
        this.handler = handler;
        this.callbackDictionary = callbackDictionary;
        this.localVFS = localVFs;
        this.path = path;
      }

      public override FSharpAsync<Streams.IStream> Invoke(bool fExists)
      {
        return fExists ? this.localVFS.OpenFile(this.path) : CoreClient.callShared<string, Streams.IStream>(this.handler, this.callbackDictionary, Guid.NewGuid(), "VFS", "OpenFile", this.path);
      }
    }

    /// <summary>
    /// Bind wrapper typed for an IStream result, so the stream produced by hf becomes the result of
    /// the whole open workflow.
    /// </summary>
    [Serializable]
    internal sealed class hg : FSharpFunc<AsyncActivation<Streams.IStream>, AsyncReturn>
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpAsync<bool> computation;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<bool, FSharpAsync<Streams.IStream>> binder;

      [DebuggerNonUserCode]
      internal hg(FSharpAsync<bool> computation, FSharpFunc<bool, FSharpAsync<Streams.IStream>> binder)
      {
        this.computation = computation;
        this.binder = binder;
      }

      public override AsyncReturn Invoke(AsyncActivation<Streams.IStream> ctxt)
      {
        return AsyncPrimitives.Bind<Streams.IStream, bool>(ctxt, this.computation, this.binder);
      }
    }

    /// <summary>
    /// Entry point for open: checks FileExists(path) locally and binds the answer to hf.
    /// </summary>
    [Serializable]
    internal sealed class hh : FSharpFunc<Unit, FSharpAsync<Streams.IStream>>
    {
      public CoreClient.IPCHandler handler;
      public Dictionary<Guid, Tuple<FSharpFunc<object, Unit>, FSharpFunc<Exception, Unit>>> callbackDictionary;
      public Dependencies.IMountableFileSystem localVFS;
      public string path;

      [DebuggerNonUserCode]
      internal hh(CoreClient.IPCHandler handler, Dictionary<Guid, Tuple<FSharpFunc<object, Unit>, FSharpFunc<Exception, Unit>>> callbackDictionary, Dependencies.IMountableFileSystem localVFs, string path)
      {
        this.handler = handler;
        this.callbackDictionary = callbackDictionary;
        this.localVFS = localVFs;
        this.path = path;
      }

      public override FSharpAsync<Streams.IStream> Invoke(Unit unitVar)
      {
        FSharpAsync<bool> computation = this.localVFS.FileExists(this.path);
        FSharpFunc<bool, FSharpAsync<Streams.IStream>> binder = (FSharpFunc<bool, FSharpAsync<Streams.IStream>>) new CoreClient.hf(this.handler, this.callbackDictionary, this.localVFS, this.path);
        return AsyncPrimitives.MakeAsync<Streams.IStream>((FSharpFunc<AsyncActivation<Streams.IStream>, AsyncReturn>) new CoreClient.hg(computation, binder));
      }
    }

    /// <summary>
    /// Second half of a curried printf adapter: forwards the bool to the function that already has
    /// the string applied.
    /// </summary>
    [Serializable]
    internal sealed class hi : FSharpFunc<bool, Unit>
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<bool, Unit> clo2;

      [DebuggerNonUserCode]
      internal hi(FSharpFunc<bool, Unit> clo2)
      {
        this.clo2 = clo2;
      }

      public override Unit Invoke(bool arg20)
      {
        return this.clo2.Invoke(arg20);
      }
    }

    /// <summary>
    /// Curried wrapper over the printf function from ho; each string it is given yields an hi that
    /// then takes the bool, matching the two-argument shape InvokeFast expects.
    /// </summary>
    [Serializable]
    internal sealed class hj : FSharpFunc<string, FSharpFunc<bool, Unit>>
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<string, FSharpFunc<bool, Unit>> clo1;

      [DebuggerNonUserCode]
      internal hj(FSharpFunc<string, FSharpFunc<bool, Unit>> clo1)
      {
        this.clo1 = clo1;
      }

      public override FSharpFunc<bool, Unit> Invoke(string arg10)
      {
        FSharpFunc<bool, Unit> clo2 = this.clo1.Invoke(arg10);
        return (FSharpFunc<bool, Unit>) new CoreClient.hi(clo2);
      }
    }

    /// <summary>
    /// Completes at once with the remote DirectoryExists answer, after hl has logged it.
    /// </summary>
    [Serializable]
    internal sealed class hk : FSharpFunc<AsyncActivation<bool>, AsyncReturn>
    {
      public bool dExists;

      [DebuggerNonUserCode]
      internal hk(bool dExists)
      {
        this.dExists = dExists;
      }

      public override AsyncReturn Invoke(AsyncActivation<bool> ctxt)
      {
        return AsyncActivation<bool>.Success(ctxt, this.dExists);
      }
    }

    /// <summary>
    /// Stateless continuation, so the single static instance cnm serves every call; it prints the
    /// remote DirectoryExists result and returns it unchanged.
    /// </summary>
    [Serializable]
    internal sealed class hl : FSharpFunc<bool, FSharpAsync<bool>>
    {
      internal static readonly CoreClient.hl cnm = new CoreClient.hl();

      [DebuggerNonUserCode]
      internal hl()
      {
      }

      public override FSharpAsync<bool> Invoke(bool dExists)
      {
        // %b formats an F# bool as true or false, so a remote miss prints "Remote exists: false".
        PrintfFormat<FSharpFunc<bool, Unit>, TextWriter, Unit, Unit> printfFormat1 = new PrintfFormat<FSharpFunc<bool, Unit>, TextWriter, Unit, Unit, bool>("Remote exists: %b");
        PrintfModule.PrintFormatLineToTextWriter<FSharpFunc<bool, Unit>>(Console.Out, printfFormat1).Invoke(dExists);
        return AsyncPrimitives.MakeAsync<bool>((FSharpFunc<AsyncActivation<bool>, AsyncReturn>) new CoreClient.hk(dExists));
      }
    }

    /// <summary>
    /// Bind wrapper that awaits the remote DirectoryExists call and feeds its bool to hl.cnm.
    /// </summary>
    [Serializable]
    internal sealed class hm : FSharpFunc<AsyncActivation<bool>, AsyncReturn>
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpAsync<bool> computation;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<bool, FSharpAsync<bool>> binder;

      [DebuggerNonUserCode]
      internal hm(FSharpAsync<bool> computation, FSharpFunc<bool, FSharpAsync<bool>> binder)
      {
        this.computation = computation;
        this.binder = binder;
      }

      public override AsyncReturn Invoke(AsyncActivation<bool> ctxt)
      {
        return AsyncPrimitives.Bind<bool, bool>(ctxt, this.computation, this.binder);
      }
    }

    /// <summary>
    /// Completes immediately with the local result; used only on the true branch, so it always
    /// yields true.
    /// </summary>
    [Serializable]
    internal sealed class hn : FSharpFunc<AsyncActivation<bool>, AsyncReturn>
    {
      public bool fExists;

      [DebuggerNonUserCode]
      internal hn(bool fExists)
      {
        this.fExists = fExists;
      }

      public override AsyncReturn Invoke(AsyncActivation<bool> ctxt)
      {
        return AsyncActivation<bool>.Success(ctxt, this.fExists);
      }
    }

    /// <summary>
    /// Directory-exists step: it logs the local result, returns true at once when the directory
    /// exists locally, and otherwise asks the remote VFS and returns that answer. The result is
    /// true if either side has the directory and false only when both report it absent.
    /// </summary>
    [Serializable]
    internal sealed class ho : FSharpFunc<bool, FSharpAsync<bool>>
    {
      public CoreClient.IPCHandler handler;
      public Dictionary<Guid, Tuple<FSharpFunc<object, Unit>, FSharpFunc<Exception, Unit>>> callbackDictionary;
      public string path;

      [DebuggerNonUserCode]
      internal ho(CoreClient.IPCHandler handler, Dictionary<Guid, Tuple<FSharpFunc<object, Unit>, FSharpFunc<Exception, Unit>>> callbackDictionary, string path)
      {
        this.handler = handler;
        this.callbackDictionary = callbackDictionary;
        this.path = path;
      }

      public override FSharpAsync<bool> Invoke(bool fExists)
      {
        PrintfFormat<FSharpFunc<string, FSharpFunc<bool, Unit>>, TextWriter, Unit, Unit> format = 
            new PrintfFormat<FSharpFunc<string, FSharpFunc<bool, Unit>>, TextWriter, Unit, 
                Unit, Tuple<string, bool>>("Directory %s exists: %b");
        FSharpFunc<string, FSharpFunc<bool, Unit>> clo1 = PrintfModule.PrintFormatLineToTextWriter<FSharpFunc<string, FSharpFunc<bool, Unit>>>(Console.Out, format);
        // InvokeFast applies path and fExists together, filling %s and %b; for example a local
        // miss on "docs" prints "Directory docs exists: false".
        FSharpFunc<string, bool>.InvokeFast<Unit>((FSharpFunc<string, FSharpFunc<bool, Unit>>) new CoreClient.hj(clo1), this.path, fExists);
        // A local hit ends here with no IPC; a miss builds callShared<string, bool> under a new
        // Guid key and binds it to hl.cnm, so the remote answer is printed before it is returned.
        return fExists ? AsyncPrimitives.MakeAsync<bool>((FSharpFunc<AsyncActivation<bool>, AsyncReturn>) new CoreClient.hn(fExists)) : AsyncPrimitives.MakeAsync<bool>((FSharpFunc<AsyncActivation<bool>, AsyncReturn>) new CoreClient.hm(CoreClient.callShared<string, bool>(this.handler, this.callbackDictionary, Guid.NewGuid(), "VFS", "DirectoryExists", this.path), (FSharpFunc<bool, FSharpAsync<bool>>) CoreClient.hl.cnm));
      }
    }

    [Serializable]
    internal sealed partial class hp : FSharpFunc<AsyncActivation<bool>, AsyncReturn>
    {
      /// <summary>
      /// Same shape as hm: computation is the bool async to await, and binder receives its result
      /// and produces the next bool async.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpAsync<bool> computation;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<bool, FSharpAsync<bool>> binder;
    }
  }
}
