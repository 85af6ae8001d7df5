/*
 * Broadcasts model updates to connected IPC clients, and serves remote calls that are routed by a
 * function name to a peer's functions, to the model's string storage, or to a paged listing of
 * entries. Each call class picks a branch by comparing the name, decodes the JSON argument text
 * with decodeArgs, and wraps the outcome as an FSharpAsync<object>, so every call yields the same
 * boxed result type. Paging shares a dictionary keyed by callback id that holds a page number and
 * the sequence. FetchNextPage reads one page, then AdvancePageCursor moves that entry forward or
 * removes it. The remaining small function objects forward a string to a wrapped function or
 * complete an async with a value they hold.
 */
using System;
using System.Collections.Generic;
using System.Text;
using static WelsaRen.CoreTypes;
using FSharp.Control;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Shared;
using Thoth.Json.Net;


namespace WelsaRen
{
    public static partial class CoreClient
    {
        internal sealed partial class OnMsgAction : FSharpFunc<Tuple<CoreModel, CoreModel, CoreMsg>, Unit>
        {
            /// <summary>
            /// Ignores the first model in the tuple. It sends the current model, converted for IPC,
            /// together with the message as a single Events message to every handler in clients.
            /// Each Send is started with FSharpAsync.Start and not awaited, and its bool result is
            /// dropped, so this method returns before any client has received the data.
            /// </summary>
            public override Unit Invoke(Tuple<CoreModel, CoreModel, CoreMsg> tupledArg)
            {
                CoreModel current = tupledArg.Item2;
                CoreMsg msg = tupledArg.Item3;
                // Builds the message once, before the lock, so every handler gets the same
                // content.
                IPCTypes.IPCServerMessage message = IPCTypes.IPCServerMessage.NewEvents(IPCTypes.coreModelToIPC(current), msg);
                // An exception while walking the clients is swallowed. In that case the remaining
                // clients miss this update. The walk holds the table's lock, so clients connecting
                // or leaving meanwhile wait for it.
                try
                {
                    lock (clients)
                    foreach (IPCHandler handler in clients.Values)
                    {
                        // Serialises with an indent of 4 and the extra coders from Config, then
                        // turns the JSON text into bytes with Encoding.Default. The message is the
                        // same on each pass, so every handler is sent identical bytes.
                        byte[] payload = Encoding.Default.GetBytes(Encode.Auto.toString<IPCTypes.IPCServerMessage>(4, message, default(FSharpOption<CaseStrategy>), FSharpOption<ExtraCoders>.Some(Config.extra), default(FSharpOption<bool>)));
                        FSharpAsync<Unit> send = FSharpAsync.Ignore<bool>(handler.Send(payload));
                        FSharpAsync.Start(send, default(FSharpOption<System.Threading.CancellationToken>));
                    }
                }
                catch (Exception)
                {
                }
                // F# represents unit as null, so returning null completes the action.
                return null;
            }
        }

        /// <summary>
        /// Predicate that ignores its unit argument and always answers true. It holds no state, so
        /// the single Instance can be shared.
        /// </summary>
        [Serializable]
        internal sealed class AlwaysTrue : FSharpFunc<Unit, bool>
        {
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal AlwaysTrue()
            {
            }

            public override bool Invoke(Unit unitVar)
            {
                return true;
            }

            internal static readonly AlwaysTrue Instance = new AlwaysTrue();
        }

        /// <summary>
        /// Wraps a string-to-unit function and passes each argument through unchanged.
        /// ApplyFirstArg uses it as the second stage of a two-string call.
        /// </summary>
        [Serializable]
        internal sealed class ApplySecondArg : FSharpFunc<string, Unit>
        {
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public FSharpFunc<string, Unit> clo2;

            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal ApplySecondArg(FSharpFunc<string, Unit> clo2)
            {
                this.clo2 = clo2;
            }

            public override Unit Invoke(string arg20)
            {
                return clo2.Invoke(arg20);
            }
        }

        /// <summary>
        /// Adapts a curried two-string function. Applying the first string runs clo1 right away;
        /// the function it returns is wrapped, and the second string then goes to that function.
        /// </summary>
        [Serializable]
        internal sealed class ApplyFirstArg : FSharpFunc<string, FSharpFunc<string, Unit>>
        {
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public FSharpFunc<string, FSharpFunc<string, Unit>> clo1;

            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal ApplyFirstArg(FSharpFunc<string, FSharpFunc<string, Unit>> clo1)
            {
                this.clo1 = clo1;
            }

            public override FSharpFunc<string, Unit> Invoke(string arg10)
            {
                // The first argument is consumed here, so clo1's own work for it happens now,
                // before the second argument arrives.
                FSharpFunc<string, Unit> partial = clo1.Invoke(arg10);
                return new ApplySecondArg(partial);
            }
        }

        /// <summary>
        /// Completes the given async activation with the stored res, delivering an already known
        /// value as the result of an async step.
        /// </summary>
        [Serializable]
        internal sealed class ReturnBoxedResult : FSharpFunc<AsyncActivation<object>, AsyncReturn>
        {
            public object res;

            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal ReturnBoxedResult(object res)
            {
                this.res = res;
            }

            public override AsyncReturn Invoke(AsyncActivation<object> ctxt)
            {
                return AsyncActivation<object>.Success(ctxt, res);
            }
        }

        /// <summary>
        /// Binder that turns any value into an async completing with that same value. After
        /// BindBoxed it passes a peer call's boxed result through unchanged.
        /// </summary>
        [Serializable]
        internal sealed class BoxedReturn : FSharpFunc<object, FSharpAsync<object>>
        {
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal BoxedReturn()
            {
            }

            public override FSharpAsync<object> Invoke(object res)
            {
                return AsyncPrimitives.MakeAsync<object>(new ReturnBoxedResult(res));
            }

            internal static readonly BoxedReturn Instance = new BoxedReturn();
        }

        /// <summary>
        /// Async step that runs computation and then hands its result to binder, continuing in the
        /// same activation context.
        /// </summary>
        [Serializable]
        internal sealed class BindBoxed : FSharpFunc<AsyncActivation<object>, AsyncReturn>
        {
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public FSharpAsync<object> computation;

            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public FSharpFunc<object, FSharpAsync<object>> binder;

            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal BindBoxed(FSharpAsync<object> computation, FSharpFunc<object, FSharpAsync<object>> binder)
            {
                this.computation = computation;
                this.binder = binder;
            }

            public override AsyncReturn Invoke(AsyncActivation<object> ctxt)
            {
                return AsyncPrimitives.Bind<object, object>(ctxt, computation, binder);
            }
        }

        /// <summary>
        /// Deferred call to a named function on one peer. propertyName carries the peer id after a
        /// "Peer:" prefix, and args is the JSON text of the arguments.
        /// </summary>
        [Serializable]
        internal sealed class CallPeerFunction : FSharpFunc<Unit, FSharpAsync<object>>
        {
            public ICoreClient<CoreModel, CoreMsg> coreClient;
            public string propertyName;
            public string funcName;
            public string args;

            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal CallPeerFunction(ICoreClient<CoreModel, CoreMsg> coreClient, string propertyName, string funcName, string args)
            {
                this.coreClient = coreClient;
                this.propertyName = propertyName;
                this.funcName = funcName;
                this.args = args;
            }

            public override FSharpAsync<object> Invoke(Unit unitVar)
            {
                // Drops the first five characters, the length of "Peer:". For example, "Peer:abc"
                // becomes "abc". A propertyName shorter than five characters makes Substring
                // throw.
                string peerId = propertyName.Substring("Peer:".Length);
                Peer peer = coreClient.Model.ddg[peerId];
                FSharpAsync<object> call;
                // string.Equals with two strings compares ordinally, so the name must match
                // exactly, case included.
                if (string.Equals(funcName, "ListEntries"))
                {
                    // ListEntries takes a seven-field tuple (three ints are not implied; the shape
                    // is int, int, three strings and two bools) decoded from args, and yields an
                    // array of name and metadata pairs.
                    call = AsyncBoxer.Box<Tuple<string, EntryMetadata>[]>(peer.dcc.ListEntries.Invoke(decodeArgs<Tuple<int, int, string, string, string, bool, bool>>(args, args)));
                }
                else if (string.Equals(funcName, "GetEntryInfo"))
                {
                    call = AsyncBoxer.Box<FSharpOption<EntryMetadata>>(peer.dcc.GetEntryInfo.Invoke(decodeArgs<string>(args, args)));
                }
                else if (string.Equals(funcName, "PathOperations"))
                {
                    call = AsyncBoxer.Box<bool>(peer.dcc.PathOperations.Invoke(decodeArgs<PeerPathOperations>(args, args)));
                }
                else if (string.Equals(funcName, "SharePath"))
                {
                    call = AsyncBoxer.Box<Tuple<string, Guid, FSharpList<ShareMember>>>(peer.dcc.SharePath.Invoke(decodeArgs<string>(args, args)));
                }
                else if (string.Equals(funcName, "Ping"))
                {
                    // Ping ignores args and is called with unit.
                    call = AsyncBoxer.Box<Unit>(peer.dcc.Ping.Invoke(default(Unit)));
                }
                else
                {
                    // Any other function name throws MatchFailureException, so the caller gets a
                    // failure rather than a result.
                    throw new MatchFailureException("C:\\Users\\devuser\\source\\repos\\SAFEWelsaRen\\src\\Library\\CoreClient.Dotnet.fs", 564, 58);
                }
                // Binding through BoxedReturn yields the peer result unchanged, typed as object.
                return AsyncPrimitives.MakeAsync<object>(new BindBoxed(call, BoxedReturn.Instance));
            }
        }

        /// <summary>
        /// Completes the activation with the value a storage call already produced.
        /// </summary>
        [Serializable]
        internal sealed class ReturnStorageResult : FSharpFunc<AsyncActivation<object>, AsyncReturn>
        {
            public object res;

            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal ReturnStorageResult(object res)
            {
                this.res = res;
            }

            public override AsyncReturn Invoke(AsyncActivation<object> ctxt)
            {
                return AsyncActivation<object>.Success(ctxt, res);
            }
        }

        /// <summary>
        /// Deferred call to the model's string storage, chosen by funcName from Get, Set and Clear,
        /// with args as JSON text.
        /// </summary>
        [Serializable]
        internal sealed class CallStorageFunction : FSharpFunc<Unit, FSharpAsync<object>>
        {
            public ICoreClient<CoreModel, CoreMsg> coreClient;
            public string funcName;
            public string args;

            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal CallStorageFunction(ICoreClient<CoreModel, CoreMsg> coreClient, string funcName, string args)
            {
                this.coreClient = coreClient;
                this.funcName = funcName;
                this.args = args;
            }

            /// <summary>
            /// Unlike the peer calls, the storage function runs here during Invoke. The async built
            /// afterwards only hands back the value it returned.
            /// </summary>
            public override FSharpAsync<object> Invoke(Unit unitVar)
            {
                // The storage is read from the client's current model each time, so a model
                // replaced between calls is picked up.
                StringStorage storage = coreClient.Model.ddl.Storage;
                object result;
                if (string.Equals(funcName, "Get"))
                {
                    result = storage.Get.Invoke(decodeArgs<string>(args, args));
                }
                else if (string.Equals(funcName, "Set"))
                {
                    Tuple<string, string> pair = decodeArgs<Tuple<string, string>>(args, args);
                    // Set is curried over key and value. InvokeFast applies both strings of the
                    // decoded pair in one call.
                    result = FSharpFunc<string, string>.InvokeFast<Unit>(storage.Set, pair.Item1, pair.Item2);
                }
                else if (string.Equals(funcName, "Clear"))
                {
                    result = storage.Clear.Invoke(default(Unit));
                }
                else
                {
                    // Any name other than Get, Set or Clear throws MatchFailureException.
                    throw new MatchFailureException("C:\\Users\\devuser\\source\\repos\\SAFEWelsaRen\\src\\Library\\CoreClient.Dotnet.fs", 578, 58);
                }
                return AsyncPrimitives.MakeAsync<object>(new ReturnStorageResult(result));
            }
        }

        /// <summary>
        /// Completes the activation with one page of entries, boxed as object.
        /// </summary>
        [Serializable]
        internal sealed class ReturnPage : FSharpFunc<AsyncActivation<object>, AsyncReturn>
        {
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public object value;

            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal ReturnPage(object value)
            {
                this.value = value;
            }

            public override AsyncReturn Invoke(AsyncActivation<object> ctxt)
            {
                return AsyncActivation<object>.Success(ctxt, value);
            }
        }

        /// <summary>
        /// Run under Delay, so the async that returns the page is built only when the surrounding
        /// step starts.
        /// </summary>
        [Serializable]
        internal sealed class DelayReturnPage : FSharpFunc<Unit, FSharpAsync<object>>
        {
            public Tuple<string, EntryMetadata>[] page;

            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal DelayReturnPage(Tuple<string, EntryMetadata>[] page)
            {
                this.page = page;
            }

            public override FSharpAsync<object> Invoke(Unit unitVar)
            {
                object boxedPage = page;
                return AsyncPrimitives.MakeAsync<object>(new ReturnPage(boxedPage));
            }
        }

        /// <summary>
        /// Ignores its unit argument and returns the stored async. This lets a ready computation
        /// act as the second step of a bind.
        /// </summary>
        [Serializable]
        internal sealed class ContinueWithComputation : FSharpFunc<Unit, FSharpAsync<object>>
        {
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public FSharpAsync<object> computation2;

            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal ContinueWithComputation(FSharpAsync<object> computation2)
            {
                this.computation2 = computation2;
            }

            public override FSharpAsync<object> Invoke(Unit unitVar0)
            {
                return computation2;
            }
        }

        /// <summary>
        /// Runs the unit-typed computation1, then continues with part2, whose async produces the
        /// final object.
        /// </summary>
        [Serializable]
        internal sealed class BindAfterUnit : FSharpFunc<AsyncActivation<object>, AsyncReturn>
        {
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public FSharpAsync<Unit> computation1;
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public FSharpFunc<Unit, FSharpAsync<object>> part2;

            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal BindAfterUnit(FSharpAsync<Unit> computation1, FSharpFunc<Unit, FSharpAsync<object>> part2)
            {
                this.computation1 = computation1;
                this.part2 = part2;
            }

            public override AsyncReturn Invoke(AsyncActivation<object> ctxt)
            {
                return AsyncPrimitives.Bind<object, Unit>(ctxt, computation1, part2);
            }
        }

        /// <summary>
        /// Runs after a page is fetched and updates the shared paging entry for callBackId. Worked
        /// example with 230 items and a page size of 100: pages 0, 1 and 2 return 100, 100 and 30
        /// items, each storing the next page number. Page 3 is empty, which removes the entry.
        /// </summary>
        [Serializable]
        internal sealed class AdvancePageCursor : FSharpFunc<Tuple<string, EntryMetadata>[], FSharpAsync<object>>
        {
            public Dictionary<Guid, Tuple<int, FSharp.Control.IAsyncEnumerable<Tuple<string, EntryMetadata>>>> sequenceIds;
            public Guid callBackId;
            public FSharpRef<int> pageNum;
            public FSharpRef<FSharp.Control.IAsyncEnumerable<Tuple<string, EntryMetadata>>> seq;

            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal AdvancePageCursor(Dictionary<Guid, Tuple<int, FSharp.Control.IAsyncEnumerable<Tuple<string, EntryMetadata>>>> sequenceIds, Guid callBackId, FSharpRef<int> pageNum, FSharpRef<FSharp.Control.IAsyncEnumerable<Tuple<string, EntryMetadata>>> seq)
            {
                this.sequenceIds = sequenceIds;
                this.callBackId = callBackId;
                this.pageNum = pageNum;
                this.seq = seq;
            }

            public override FSharpAsync<object> Invoke(Tuple<string, EntryMetadata>[] page)
            {
                FSharpAsync<Unit> bookkeeping;
                // An empty page means the sequence is exhausted, so the callback's entry is
                // removed. A short but non-empty last page still advances, and it takes one more
                // request to reach the empty page.
                if (page.Length == 0)
                {
                    sequenceIds.Remove(callBackId);
                    bookkeeping = ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
                }
                else
                {
                    // Stores the next page number together with the same sequence. The pageNum ref
                    // itself is not incremented; only the dictionary value moves on. For example,
                    // after page 0 it stores 1.
                    sequenceIds[callBackId] = new Tuple<int, FSharp.Control.IAsyncEnumerable<Tuple<string, EntryMetadata>>>(pageNum.contents + 1, seq.contents);
                    bookkeeping = ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
                }
                // The dictionary update above has already happened during Invoke. The returned
                // async only runs the empty bookkeeping step and then yields the page.
                FSharpAsync<object> returnPage = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<object>(new DelayReturnPage(page));
                FSharpFunc<Unit, FSharpAsync<object>> continuation = new ContinueWithComputation(returnPage);
                return AsyncPrimitives.MakeAsync<object>(new BindAfterUnit(bookkeeping, continuation));
            }
        }

        /// <summary>
        /// Runs the page fetch, then passes the resulting array to binder, which is
        /// AdvancePageCursor.
        /// </summary>
        [Serializable]
        internal sealed class BindPage : FSharpFunc<AsyncActivation<object>, AsyncReturn>
        {
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public FSharpAsync<Tuple<string, EntryMetadata>[]> computation;
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public FSharpFunc<Tuple<string, EntryMetadata>[], FSharpAsync<object>> binder;

            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal BindPage(FSharpAsync<Tuple<string, EntryMetadata>[]> computation, FSharpFunc<Tuple<string, EntryMetadata>[], FSharpAsync<object>> binder)
            {
                this.computation = computation;
                this.binder = binder;
            }

            public override AsyncReturn Invoke(AsyncActivation<object> ctxt)
            {
                return AsyncPrimitives.Bind<object, Tuple<string, EntryMetadata>[]>(ctxt, computation, binder);
            }
        }

        /// <summary>
        /// Fetches one page of the entry sequence for a paging callback. The sequence and the page
        /// number come from refs shared with AdvancePageCursor.
        /// </summary>
        [Serializable]
        internal sealed class FetchNextPage : FSharpFunc<Unit, FSharpAsync<object>>
        {
            public Dictionary<Guid, Tuple<int, FSharp.Control.IAsyncEnumerable<Tuple<string, EntryMetadata>>>> sequenceIds;
            public Guid callBackId;
            public object[] args;
            public FSharpRef<int> pageNum;
            public FSharpRef<FSharp.Control.IAsyncEnumerable<Tuple<string, EntryMetadata>>> seq;

            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal FetchNextPage(Dictionary<Guid, Tuple<int, FSharp.Control.IAsyncEnumerable<Tuple<string, EntryMetadata>>>> sequenceIds, Guid callBackId, object[] args, FSharpRef<int> pageNum, FSharpRef<FSharp.Control.IAsyncEnumerable<Tuple<string, EntryMetadata>>> seq)
            {
                this.sequenceIds = sequenceIds;
                this.callBackId = callBackId;
                this.args = args;
                this.pageNum = pageNum;
                this.seq = seq;
            }

            public override FSharpAsync<object> Invoke(Unit unitVar)
            {
                FSharp.Control.IAsyncEnumerable<Tuple<string, EntryMetadata>> entries = seq.contents;
                // args[1] must hold an int option. Some n sets the page size, and None, which is
                // null at runtime, gives 100. Any other type makes the cast throw.
                int pageSize = OptionModule.DefaultValue<int>(100, (FSharpOption<int>)args[1]);
                // The skip and the take both use the caller's page size, so pages tile. Example:
                // with size 50, page 2 skips 100 items and returns items 100 to 149.
                FSharpAsync<Tuple<string, EntryMetadata>[]> fetch = AsyncSeq.toArrayAsync<Tuple<string, EntryMetadata>>(AsyncSeq.take<Tuple<string, EntryMetadata>>(pageSize, AsyncSeq.skip<Tuple<string, EntryMetadata>>(pageNum.contents * pageSize, entries)));
                // The cursor update is tied to the result of this fetch, so the dictionary changes
                // only after a page has actually been read.
                FSharpFunc<Tuple<string, EntryMetadata>[], FSharpAsync<object>> onPage = new AdvancePageCursor(sequenceIds, callBackId, pageNum, seq);
                return AsyncPrimitives.MakeAsync<object>(new BindPage(fetch, onPage));
            }
        }

        /// <summary>
        /// Completes the activation with the stored res.
        /// </summary>
        [Serializable]
        internal sealed class ReturnValue : FSharpFunc<AsyncActivation<object>, AsyncReturn>
        {
            public object res;

            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal ReturnValue(object res)
            {
                this.res = res;
            }

            public override AsyncReturn Invoke(AsyncActivation<object> ctxt)
            {
                return AsyncActivation<object>.Success(ctxt, res);
            }
        }

        /// <summary>
        /// Builds, when invoked, an async that returns res. Used where a computation must be
        /// created lazily.
        /// </summary>
        [Serializable]
        internal sealed class DelayReturnValue : FSharpFunc<Unit, FSharpAsync<object>>
        {
            public object res;

            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal DelayReturnValue(object res)
            {
                this.res = res;
            }

            public override FSharpAsync<object> Invoke(Unit unitVar)
            {
                return AsyncPrimitives.MakeAsync<object>(new ReturnValue(res));
            }
        }

        /// <summary>
        /// Calls s with a null string, because default(string) is null, so the wrapped function
        /// runs without a token.
        /// </summary>
        [Serializable]
        internal sealed class InvokeWithoutToken : FSharpFunc<Unit, Unit>
        {
            public FSharpFunc<string, Unit> s;

            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal InvokeWithoutToken(FSharpFunc<string, Unit> s)
            {
                this.s = s;
            }

            public override Unit Invoke(Unit unitVar0)
            {
                return s.Invoke(default(string));
            }
        }

        /// <summary>
        /// Passes the received token to s unchanged.
        /// </summary>
        [Serializable]
        internal sealed class ForwardToken : FSharpFunc<string, Unit>
        {
            public FSharpFunc<string, Unit> s;

            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal ForwardToken(FSharpFunc<string, Unit> s)
            {
                this.s = s;
            }

            public override Unit Invoke(string token)
            {
                return s.Invoke(token);
            }
        }

        [Serializable]
        internal sealed partial class RpcContinuations : FSharpFunc<Tuple<FSharpFunc<string, Unit>, FSharpFunc<Exception, Unit>, FSharpFunc<OperationCanceledException, Unit>>, Unit>
        {
            /// <summary>
            /// Client whose model the call reads. The type is a function over a triple of success,
            /// exception and cancellation callbacks.
            /// </summary>
            public ICoreClient<CoreModel, CoreMsg> coreClient;
            /// <summary>
            /// JSON text of the call's arguments, still undecoded.
            /// </summary>
            public string args;

            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal RpcContinuations(ICoreClient<CoreModel, CoreMsg> coreClient, string args)
            {
                this.coreClient = coreClient;
                this.args = args;
            }
        }
    }
}
