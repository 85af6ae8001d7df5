/*
 * F# function objects that the service combines into async workflows over a core client.
 * InitStateClosure, UpdateClosure and DisposeClosure forward to CoreState. BroadcastEventsClosure
 * sends each new model and its message to every connected UI process. PeerApiCall and StorageCall
 * decode JSON arguments and dispatch a named call to a peer's or the local storage's functions,
 * boxing each result so that every call yields FSharpAsync<object>. For paged listings, FetchPage
 * takes one page from a stored async sequence, and PageSequenceHandler records the next page
 * number in the shared sequenceIds dictionary, or removes the entry, before the page is returned.
 */
using Cloudtoid.Interprocess;
using WelsaRen;
using static WelsaRen.CoreTypes;
using FSharp.Control;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Shared;
using System;
using System.Diagnostics;
using System.Text;
using Thoth.Json.Net;
using Dependencies = WelsaRen.CoreTypes.Dependencies;

namespace AsyncInterop {
  internal static partial class AsyncHelpers {
    internal sealed partial class PartialStringApply : FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, string>>>>> {
      /// <summary>
      /// Applies the first string to innerFunction, then wraps the four-string function it returns
      /// in a StringCurry4Closure, so the remaining arguments can still be supplied one at a time.
      /// </summary>
      public override FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, string>>>> Invoke(string arg10) {
        FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, string>>>> clo5 = this.innerFunction.Invoke(arg10);
        return new StringCurry4Closure(clo5);
      }
    }

    /// <summary>
    /// Holds no state, so the single shared Instance is reused, and each call passes its
    /// dependencies straight to CoreState.init.
    /// </summary>
    [Serializable]
    internal sealed class InitStateClosure : FSharpFunc<Dependencies, Tuple<CoreModel, FSharpList<FSharpFunc<FSharpFunc<CoreMsg, Unit>, Unit>>>> {
      [System.Diagnostics.DebuggerNonUserCodeAttribute()]
      internal InitStateClosure() { }
      public override Tuple<CoreModel, FSharpList<FSharpFunc<FSharpFunc<CoreMsg, Unit>, Unit>>> Invoke(Dependencies dependencies) {
        return CoreState.init(dependencies);
      }

      internal static readonly InitStateClosure Instance = new InitStateClosure();
    }

    /// <summary>
    /// The two-argument base class lets a caller supply message and model in one call, without
    /// building an intermediate function; both go straight to CoreState.update.
    /// </summary>
    [Serializable]
    internal sealed class UpdateClosure : OptimizedClosures.FSharpFunc<CoreMsg, CoreModel, Tuple<CoreModel, FSharpList<FSharpFunc<FSharpFunc<CoreMsg, Unit>, Unit>>>> {
      [System.Diagnostics.DebuggerNonUserCodeAttribute()]
      internal UpdateClosure() { }
      public override Tuple<CoreModel, FSharpList<FSharpFunc<FSharpFunc<CoreMsg, Unit>, Unit>>> Invoke(CoreMsg msg, CoreModel model) {
        return CoreState.update(msg, model);
      }

      internal static readonly UpdateClosure Instance = new UpdateClosure();
    }

    [Serializable]
    internal sealed class DisposeClosure : FSharpFunc<CoreModel, Unit> {
      [System.Diagnostics.DebuggerNonUserCodeAttribute()]
      internal DisposeClosure() { }
      /// <summary>
      /// The null return value stands for F# unit.
      /// </summary>
      public override Unit Invoke(CoreModel model) {
        CoreState.dispose(model);
        return null;
      }

      internal static readonly DisposeClosure Instance = new DisposeClosure();
    }

    /// <summary>
    /// Receives the (old model, new model, message) tuple after an update. Only the new model,
    /// converted by coreModelToIPC, and the message go into the Events broadcast; the old model is
    /// not read.
    /// </summary>
    [Serializable]
    internal sealed class BroadcastEventsClosure : FSharpFunc<Tuple<CoreModel, CoreModel, CoreMsg>, Unit> {
      public Service.WelsaRenService service;

      [DebuggerNonUserCodeAttribute()]
      internal BroadcastEventsClosure(Service.WelsaRenService service) {
        this.service = service;
      }
      public override Unit Invoke(Tuple<CoreModel, CoreModel, CoreMsg> tupledArg) {
        CoreModel oldModel = tupledArg.Item1;
        CoreModel newModel = tupledArg.Item2;
        CoreMsg msg = tupledArg.Item3;
        IPCTypes.IPCServerMessage broadcast = IPCTypes.IPCServerMessage.NewEvents(
          IPCTypes.coreModelToIPC(newModel),
          msg
        );

        // An exception from any client ends the loop, so the remaining clients miss this
        // broadcast. The exception is swallowed here and never reaches the caller.
        try {
          // The client map is enumerated under its lock, which the client handlers also take to
          // add and remove themselves.
          lock (this.service.clients)
          foreach (Tuple<IPublisher, ISubscriber> client in this.service.clients.Values)
          {
            // The message is encoded again for each client, with four-space indentation and the
            // Config.extra coders, while the lock is still held; the bytes come from
            // Encoding.Default.
            client.Item1.TryEnqueue(Encoding.Default.GetBytes(
              Encode.Auto.toString<IPCTypes.IPCServerMessage>(
                4,
                broadcast,
                null,
                FSharpOption<ExtraCoders>.Some(Config.extra),
                null
              )
            ));
          }
        }
        catch (Exception) {
        }

        return null;
      }
    }

    /// <summary>
    /// Completes the activation at once with the stored result.
    /// </summary>
    [Serializable]
    internal sealed class SuccessReturnAsync : FSharpFunc<AsyncActivation<object>, AsyncReturn> {
      public object res;

      [System.Diagnostics.DebuggerNonUserCodeAttribute()]
      internal SuccessReturnAsync(object res) {
        this.res = res;
      }
      public override AsyncReturn Invoke(AsyncActivation<object> ctxt) {
        return AsyncActivation<object>.Success(ctxt, res);
      }
    }

    /// <summary>
    /// Wraps a value in an async that completes immediately. PeerApiCall uses it as the binder, so
    /// the bound workflow passes the boxed peer result through unchanged.
    /// </summary>
    [Serializable]
    internal sealed class ReturnAsync : FSharpFunc<object, FSharpAsync<object>> {
      [System.Diagnostics.DebuggerNonUserCodeAttribute()]
      internal ReturnAsync() { }
      public override FSharpAsync<object> Invoke(object res) {
        return AsyncPrimitives.MakeAsync<object>(new AsyncHelpers.SuccessReturnAsync(res));
      }

      internal static readonly ReturnAsync Instance = new ReturnAsync();
    }

    /// <summary>
    /// Runs computation, then feeds its result to binder through the F# async Bind primitive.
    /// </summary>
    [Serializable]
    internal sealed class BindAsync : FSharpFunc<AsyncActivation<object>, AsyncReturn> {
      [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
      public FSharpAsync<object> computation;

      [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
      public FSharpFunc<object, FSharpAsync<object>> binder;

      [DebuggerNonUserCodeAttribute()]
      internal BindAsync(FSharpAsync<object> computation, FSharpFunc<object, FSharpAsync<object>> binder) {
        this.computation = computation;
        this.binder = binder;
      }
      public override AsyncReturn Invoke(AsyncActivation<object> ctxt) {
        return AsyncPrimitives.Bind<object, object>(ctxt, this.computation, this.binder);
      }
    }

    /// <summary>
    /// Runs one call against a peer. The peer is chosen by the id in propertyName and the function
    /// by funcName; args holds the JSON-encoded argument.
    /// </summary>
    [Serializable]
    internal sealed class PeerApiCall : FSharpFunc<Unit, FSharpAsync<object>> {
      public ICoreClient<CoreModel, CoreMsg> coreClient;

      public string propertyName;

      public string funcName;

      public string args;
      [System.Diagnostics.DebuggerNonUserCodeAttribute()]
      internal PeerApiCall(ICoreClient<CoreModel, CoreMsg> coreClient, string propertyName, string funcName, string args) {
        this.coreClient = coreClient;
        this.propertyName = propertyName;
        this.funcName = funcName;
        this.args = args;
      }
      public override FSharpAsync<object> Invoke(Unit unitVar) {
        // The id is whatever follows the "Peer:" prefix, so "Peer:ABC" gives "ABC". Substring
        // throws when propertyName is shorter than that prefix.
        string id = this.propertyName.Substring("Peer:".Length);
        Peer peer = this.coreClient.Model.ddg[id];
        FSharpAsync<object> arg20_0;
        // Each branch decodes args into the argument type its peer function expects, then boxes
        // the typed async result to object.
        if (string.Equals(this.funcName, "Ping")) {
          arg20_0 = CoreClient.AsyncBoxer.Box<Unit>(peer.dcc.Ping.Invoke(AsyncHelpers.DecodeOrFail<Unit>(this.args, this.args)));
        }
        else if (string.Equals(this.funcName, "ListEntries")) {
          // ListEntries takes a seven-field tuple of two ints, three strings and two bools, and
          // returns an array of (name, metadata) pairs.
          arg20_0 = CoreClient.AsyncBoxer.Box<Tuple<string, EntryMetadata>[]>(peer.dcc.ListEntries.Invoke(AsyncHelpers.DecodeOrFail<Tuple<int, int, string, string, string, bool, bool>>(this.args, this.args)));
        }
        else if (string.Equals(this.funcName, "GetEntryInfo")) {
          arg20_0 = CoreClient.AsyncBoxer.Box<FSharpOption<EntryMetadata>>(peer.dcc.GetEntryInfo.Invoke(AsyncHelpers.DecodeOrFail<string>(this.args, this.args)));
        }
        else if (string.Equals(this.funcName, "PathOperations")) {
          arg20_0 = CoreClient.AsyncBoxer.Box<bool>(peer.dcc.PathOperations.Invoke(AsyncHelpers.DecodeOrFail<PeerPathOperations>(this.args, this.args)));
        }
        else {
          // A funcName outside the five handled names throws MatchFailureException.
          if (!string.Equals(this.funcName, "SharePath")) {
            throw new MatchFailureException("C:\\Users\\Galvilin\\source\\repos\\SAFEWelsaRen\\src\\Service\\Service.Windows\\..\\Service\\WelsaRenService.fs",
                                              406, 66);
          }
          arg20_0 = CoreClient.AsyncBoxer.Box<Tuple<string, System.Guid, FSharpList<ShareMember>>>(peer.dcc.SharePath.Invoke(AsyncHelpers.DecodeOrFail<string>(this.args, this.args)));
        }
        // Binding to ReturnAsync.Instance keeps the boxed result unchanged; the peer call runs
        // only when the returned async is started.
        FSharpAsync<object> computation = arg20_0;
        FSharpFunc<object, FSharpAsync<object>> binder = AsyncHelpers.ReturnAsync.Instance;
        return AsyncPrimitives.MakeAsync<object>(new AsyncHelpers.BindAsync(computation, binder));
      }
    }

    /// <summary>
    /// Completes the activation at once with the stored storage result.
    /// </summary>
    [Serializable]
    internal sealed class SuccessReturnOfResult : FSharpFunc<AsyncActivation<object>, AsyncReturn> {
      public object res;

      [System.Diagnostics.DebuggerNonUserCodeAttribute()]
      internal SuccessReturnOfResult(object res) {
        this.res = res;
      }
      public override AsyncReturn Invoke(AsyncActivation<object> ctxt) {
        return AsyncActivation<object>.Success(ctxt, res);
      }
    }

    /// <summary>
    /// Dispatches Get, Set or Clear to the StringStorage in the core model's ddl field, with
    /// arguments decoded from JSON.
    /// </summary>
    [Serializable]
    internal sealed class StorageCall : FSharpFunc<Unit, FSharpAsync<object>> {
      public ICoreClient<CoreModel, CoreMsg> coreClient;

      public string funcName;

      public string args;
      [System.Diagnostics.DebuggerNonUserCodeAttribute()]
      internal StorageCall(ICoreClient<CoreModel, CoreMsg> coreClient, string funcName, string args) {
        this.coreClient = coreClient;
        this.funcName = funcName;
        this.args = args;
      }
      public override FSharpAsync<object> Invoke(Unit unitVar) {
        StringStorage storage = this.coreClient.Model.ddl.Storage;
        object res;
        if (string.Equals(this.funcName, "Get")) {
          // Get takes a single JSON-encoded string.
          res = storage.Get.Invoke(AsyncHelpers.DecodeOrFail<string>(args, args));
        }
        else {
          if (string.Equals(this.funcName, "Set")) {
            // Set expects a two-element pair; InvokeFast passes both strings to the curried Set
            // function in one call.
            Tuple<string, string> tupledArg = AsyncHelpers.DecodeOrFail<Tuple<string, string>>(args, args);
            res = FSharpFunc<string, string>.InvokeFast<Unit>(storage.Set, tupledArg.Item1, tupledArg.Item2);
          }
          else {
            // Any name other than Get, Set or Clear throws MatchFailureException.
            if (!string.Equals(funcName, "Clear")) {
              throw new MatchFailureException("C:\\Users\\Galvilin\\source\\repos\\SAFEWelsaRen\\src\\Service\\Service.Windows\\..\\Service\\WelsaRenService.fs",
                420, 66);
            }

            // Clear takes unit, which is passed as null.
            res = storage.Clear.Invoke(null);
          }
        }

        object res2 = res;
        // The storage function has already run by this point, during Invoke. The returned async
        // only hands back its result.
        return AsyncPrimitives.MakeAsync<object>(new SuccessReturnOfResult(res2));
      }
    }

    [Serializable]
    internal sealed class ValueReturnAsync : FSharpFunc<AsyncActivation<object>, AsyncReturn> {
      [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
      public object value;

      [System.Diagnostics.DebuggerNonUserCodeAttribute()]
      internal ValueReturnAsync(object value) {
        this.value = value;
      }
      public override AsyncReturn Invoke(AsyncActivation<object> ctxt) {
        return AsyncActivation<object>.Success(ctxt, this.value);
      }
    }

    /// <summary>
    /// Returns the fetched page, boxed as object, once the delayed async runs.
    /// </summary>
    [Serializable]
    internal sealed class PageDelay : FSharpFunc<Unit, FSharpAsync<object>> {
      public Tuple<string, EntryMetadata>[] page;
      [System.Diagnostics.DebuggerNonUserCodeAttribute()]
      internal PageDelay(Tuple<string, EntryMetadata>[] page) {
        this.page = page;
      }
      public override FSharpAsync<object> Invoke(Unit unitVar) {
        object value = this.page;
        return AsyncPrimitives.MakeAsync<object>(new ValueReturnAsync(value));
      }
    }

    /// <summary>
    /// Ignores its unit argument and returns the stored computation, so it can serve as the second
    /// half of a Bind.
    /// </summary>
    [Serializable]
    internal sealed class ComputationThunk : FSharpFunc<Unit, FSharpAsync<object>> {
      [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
      public FSharpAsync<object> computation2;

      [System.Diagnostics.DebuggerNonUserCodeAttribute()]
      internal ComputationThunk(FSharpAsync<object> computation2) {
        this.computation2 = computation2;
      }
      public override FSharpAsync<object> Invoke(Unit unitVar0) {
        return this.computation2;
      }
    }

    /// <summary>
    /// Runs the unit-typed bookkeeping step in computation1, then continues with the async that
    /// part2 returns.
    /// </summary>
    [Serializable]
    internal sealed class BindPart : FSharpFunc<AsyncActivation<object>, AsyncReturn> {
      [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
      public FSharpAsync<Unit> computation1;

      [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
      public FSharpFunc<Unit, FSharpAsync<object>> part2;

      [System.Diagnostics.DebuggerNonUserCodeAttribute()]
      internal BindPart(FSharpAsync<Unit> computation1, FSharpFunc<Unit, FSharpAsync<object>> part2) {
        this.computation1 = computation1;
        this.part2 = part2;
      }
      public override AsyncReturn Invoke(AsyncActivation<object> ctxt) {
        return AsyncPrimitives.Bind<object, Unit>(ctxt, this.computation1, this.part2);
      }
    }

    /// <summary>
    /// Called with each fetched page. It shares the pageNum and seq references with the FetchPage
    /// that created it, and keeps the sequenceIds entry for callBackId current.
    /// </summary>
    [Serializable]
    internal sealed class PageSequenceHandler : FSharpFunc<Tuple<string, EntryMetadata>[], FSharpAsync<object>> {
      public System.Collections.Generic.Dictionary<Guid, Tuple<int, FSharp.Control.IAsyncEnumerable<Tuple<string, EntryMetadata>>>> sequenceIds;

      public Guid callBackId;

      public FSharpRef<int> pageNum;

      public FSharpRef<FSharp.Control.IAsyncEnumerable<Tuple<string, EntryMetadata>>> seq;
      [System.Diagnostics.DebuggerNonUserCodeAttribute()]
      internal PageSequenceHandler(System.Collections.Generic.Dictionary<Guid, Tuple<int, FSharp.Control.IAsyncEnumerable<Tuple<string, EntryMetadata>>>> sequenceIds, Guid callBackId, FSharpRef<int> pageNum, FSharpRef<FSharp.Control.IAsyncEnumerable<Tuple<string, EntryMetadata>>> seq) {
        this.sequenceIds = sequenceIds;
        this.callBackId = callBackId;
        this.pageNum = pageNum;
        this.seq = seq;
      }
      public override FSharpAsync<object> Invoke(Tuple<string, EntryMetadata>[] page) {
        FSharpAsync<Unit> part1;
        FSharpAsync<Unit> computation1;
        // An empty page means the sequence is exhausted, so the entry is dropped. Remove simply
        // returns false if the entry is already gone.
        if (page.Length == 0) {
          bool res = this.sequenceIds.Remove(this.callBackId);
          computation1 = (ExtraTopLevelOperators.DefaultAsyncBuilder).Zero();
          part1 = computation1;
        }
        else {
          // Stores the next page number together with the same sequence. For example, a stored
          // page 0 becomes 1, so the next fetch skips one page; the pageNum reference itself is
          // left unchanged.
          this.sequenceIds[this.callBackId] = new Tuple<int, FSharp.Control.IAsyncEnumerable<Tuple<string, EntryMetadata>>>(this.pageNum.contents + 1, this.seq.contents);
          computation1 = (ExtraTopLevelOperators.DefaultAsyncBuilder).Zero();
          part1 = computation1;
        }

        // The page is returned only after the dictionary update, because BindPart runs part1
        // first.
        FSharpAsync<object> computation2 = (ExtraTopLevelOperators.DefaultAsyncBuilder).Delay<object>(new AsyncHelpers.PageDelay(page));
        FSharpFunc<Unit, FSharpAsync<object>> part2 = new AsyncHelpers.ComputationThunk(computation2);

        return AsyncPrimitives.MakeAsync<object>(new AsyncHelpers.BindPart(part1, part2));
      }
    }

    /// <summary>
    /// Binds the page-fetching computation to PageSequenceHandler, so the bookkeeping sees the
    /// materialized array.
    /// </summary>
    [Serializable]
    internal sealed class BindPage : FSharpFunc<AsyncActivation<object>, AsyncReturn> {
      [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
      public FSharpAsync<Tuple<string, EntryMetadata>[]> computation;

      [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
      public FSharpFunc<Tuple<string, EntryMetadata>[], FSharpAsync<object>> binder;

      [DebuggerNonUserCodeAttribute()]
      internal BindPage(FSharpAsync<Tuple<string, EntryMetadata>[]> computation, FSharpFunc<Tuple<string, EntryMetadata>[], FSharpAsync<object>> binder) {
        this.computation = computation;
        this.binder = binder;
      }
      public override AsyncReturn Invoke(AsyncActivation<object> ctxt) {
        return AsyncPrimitives.Bind<object, Tuple<string, EntryMetadata>[]>(ctxt, this.computation, this.binder);
      }
    }

    /// <summary>
    /// Fetches one page from the sequence registered for callBackId. args[1] holds the optional
    /// page size.
    /// </summary>
    [Serializable]
    internal sealed class FetchPage : FSharpFunc<Unit, FSharpAsync<object>> {
      public System.Collections.Generic.Dictionary<Guid, Tuple<int, FSharp.Control.IAsyncEnumerable<Tuple<string, EntryMetadata>>>> sequenceIds;

      public Guid callBackId;

      public object[] args;

      public FSharpRef<int> pageNum;

      public FSharpRef<FSharp.Control.IAsyncEnumerable<Tuple<string, EntryMetadata>>> seq;
      [System.Diagnostics.DebuggerNonUserCodeAttribute()]
      internal FetchPage(System.Collections.Generic.Dictionary<Guid, Tuple<int, FSharp.Control.IAsyncEnumerable<Tuple<string, EntryMetadata>>>> sequenceIds, Guid callBackId, object[] args, FSharpRef<int> pageNum, FSharpRef<FSharp.Control.IAsyncEnumerable<Tuple<string, EntryMetadata>>> seq) {
        this.sequenceIds = sequenceIds;
        this.callBackId = callBackId;
        this.args = args;
        this.pageNum = pageNum;
        this.seq = seq;
      }
      public override FSharpAsync<object> Invoke(Unit unitVar) {
        int pageSize = OptionModule.DefaultValue<int>(100, (FSharpOption<int>)this.args[1]);
        // Skip count is the stored page number times the size in args[1], or 100 when that option
        // is None; page 2 with None skips 200 entries. The take count uses the same size, and
        // args[1] must be an FSharpOption<int> or the cast throws.
        FSharpAsync<Tuple<string, EntryMetadata>[]> computation = AsyncSeq.toArrayAsync<Tuple<string, EntryMetadata>>(AsyncSeq.take<Tuple<string, EntryMetadata>>(pageSize, AsyncSeq.skip<Tuple<string, EntryMetadata>>(this.pageNum.contents * pageSize, this.seq.contents)));
        // The handler receives the same references, so it records the page that was actually read.
        FSharpFunc<Tuple<string, EntryMetadata>[], FSharpAsync<object>> binder = new AsyncHelpers.PageSequenceHandler(this.sequenceIds, this.callBackId, this.pageNum, this.seq);
        return AsyncPrimitives.MakeAsync<object>(new AsyncHelpers.BindPage(computation, binder));
      }
    }

    [Serializable]
    internal sealed class SuccessReturnOfValue : FSharpFunc<AsyncActivation<object>, AsyncReturn> {
      public object res;

      [System.Diagnostics.DebuggerNonUserCodeAttribute()]
      internal SuccessReturnOfValue(object res) {
        this.res = res;
      }
      public override AsyncReturn Invoke(AsyncActivation<object> ctxt) {
        return AsyncActivation<object>.Success(ctxt, this.res);
      }
    }

    /// <summary>
    /// Delays returning res until the async is run.
    /// </summary>
    [Serializable]
    internal sealed class ResultThunk : FSharpFunc<Unit, FSharpAsync<object>> {
      public object res;
      [System.Diagnostics.DebuggerNonUserCodeAttribute()]
      internal ResultThunk(object res) {
        this.res = res;
      }
      public override FSharpAsync<object> Invoke(Unit unitVar) {
        return AsyncPrimitives.MakeAsync<object>(new SuccessReturnOfValue(this.res));
      }
    }

    /// <summary>
    /// Adapts a string callback to a unit callback by invoking it with a null string.
    /// </summary>
    [Serializable]
    internal sealed class UnitCallback : FSharpFunc<Unit, Unit> {
      public FSharpFunc<string, Unit> callback2;
      [System.Diagnostics.DebuggerNonUserCodeAttribute()]
      internal UnitCallback(FSharpFunc<string, Unit> callback2) {
        this.callback2 = callback2;
      }
      public override Unit Invoke(Unit unitVar0) {
        return this.callback2.Invoke(null);
      }
    }

    [Serializable]
    internal sealed partial class StringCallback : FSharpFunc<string, Unit> {
      public FSharpFunc<string, Unit> callback3;
    }
  }
}
