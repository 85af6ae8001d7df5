/*
 * Implements, as F# function objects, the client-side request calls over an IPCHandler and the
 * loop that receives from it. The request closures pass an operation name and argument to CallMsg
 * or SendMsg. They also pass a callback dictionary keyed by Guid, whose entries pair a success
 * function on object with a failure function on Exception. On the receive side, MainReceiver wraps
 * a delayed ReceiveLoop in a try-with. ReceiveLoop repeats ReceiveIteration while AlwaysTrue
 * holds, and each iteration binds handler.Receive to a new ReceivedDataHandler. The same
 * dictionary, model reference and proxies are handed from layer to layer, so the senders and the
 * receiver work on shared state.
 */
using System;
using System.Threading;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;

namespace WelsaRen
{
    using CallbackDictionary = System.Collections.Generic.Dictionary<Guid, Tuple<FSharpFunc<object, Unit>, FSharpFunc<Exception, Unit>>>;
    using MsgEvents = FSharpEvent<Tuple<CoreTypes.CoreModel, CoreTypes.CoreModel, CoreTypes.CoreMsg>>;

    public static partial class CoreClient
    {
        internal sealed partial class CallMsgClosure<TArg, TReply> : OptimizedClosures.FSharpFunc<string, TArg, TReply>
        {
            /// <summary>
            /// Reads the handler and callback dictionary from cnr.cnp each time it is invoked and
            /// sends the named request through CallMsg. It returns TReply directly, not an async.
            /// </summary>
            public override TReply Invoke(string name, TArg arg)
            {
                var captured = cnr.cnp;
                return CallMsg<TArg, TReply>(captured.handler, captured.callbackDictionary, name, arg);
            }
        }

        /// <summary>
        /// Two-argument closure that sends a key and a value as one Tuple&lt;string, string&gt;
        /// request named "Set". As an OptimizedClosures form, it can be applied to both arguments
        /// at once without building an intermediate function.
        /// </summary>
        [Serializable]
        internal sealed class SetClosure : OptimizedClosures.FSharpFunc<string, string, Unit>
        {
            public IPCHandler handler;
            public CallbackDictionary callbackDictionary;

            internal SetClosure(IPCHandler handler, CallbackDictionary callbackDictionary)
            {
                this.handler = handler;
                this.callbackDictionary = callbackDictionary;
            }

            public override Unit Invoke(string key, string value)
            {
                // Key and value travel as a single tuple argument, so the operation name "Set" and
                // the tuple type must stay in step with what CallMsg is given elsewhere for this
                // name.
                return CallMsg<Tuple<string, string>, Unit>(handler, callbackDictionary, "Set", new Tuple<string, string>(key, value));
            }
        }

        /// <summary>
        /// Unlike SetClosure, it returns an FSharpAsync and goes through SendMsg, addressing the
        /// request to one peer.
        /// </summary>
        [Serializable]
        internal sealed class PeerCallClosure<TArg, TReply> : FSharpFunc<TArg, FSharpAsync<TReply>>
        {
            /// <summary>
            /// Captured at construction, so every Invoke of one instance reuses the same peer and
            /// operation name.
            /// </summary>
            public IPCHandler handler;
            public CallbackDictionary callbackDictionary;
            public Shared.Client.PeerId peerId;
            public string name;

            internal PeerCallClosure(IPCHandler handler, CallbackDictionary callbackDictionary, Shared.Client.PeerId peerId, string name)
            {
                this.handler = handler;
                this.callbackDictionary = callbackDictionary;
                this.peerId = peerId;
                this.name = name;
            }

            public override FSharpAsync<TReply> Invoke(TArg arg)
            {
                // A fresh Guid is made on each Invoke, so two calls with the same argument still
                // get distinct ids. The target string embeds the peer id: a peer whose Id prints
                // as 7 is addressed as "Peer:7".
                return SendMsg<TArg, TReply>(handler, callbackDictionary, Guid.NewGuid(), $"Peer:{peerId.Id}", name, arg);
            }
        }

        /// <summary>
        /// Maps a peer id to an IPeerAPI whose five operations each become a remote call to that
        /// peer, named after the operation.
        /// </summary>
        [Serializable]
        internal sealed class PeerProxyClosure : FSharpFunc<Shared.Client.PeerId, CoreTypes.IPeerAPI>
        {
            public IPCHandler handler;
            public CallbackDictionary callbackDictionary;

            internal PeerProxyClosure(IPCHandler handler, CallbackDictionary callbackDictionary)
            {
                this.handler = handler;
                this.callbackDictionary = callbackDictionary;
            }

            public override CoreTypes.IPeerAPI Invoke(Shared.Client.PeerId peerId)
            {
                // Argument order must match the IPeerAPI constructor. All five callbacks get the
                // same handler and dictionary. The generic arguments fix the argument and reply
                // types used for each operation name.
                return new CoreTypes.IPeerAPI(
                    PeerCallback<Tuple<int, int, string, string, string, bool, bool>, Tuple<string, Shared.EntryMetadata>[]>(handler, callbackDictionary, peerId, "ListEntries"),
                    PeerCallback<string, FSharpOption<Shared.EntryMetadata>>(handler, callbackDictionary, peerId, "GetEntryInfo"),
                    PeerCallback<CoreTypes.PeerPathOperations, bool>(handler, callbackDictionary, peerId, "PathOperations"),
                    PeerCallback<string, Tuple<string, Guid, FSharpList<Shared.ShareMember>>>(handler, callbackDictionary, peerId, "SharePath"),
                    PeerCallback<Unit, Unit>(handler, callbackDictionary, peerId, "Ping"));
            }
        }

        /// <summary>
        /// Constant loop condition for the receive While. It holds no state, so the one shared
        /// Instance is enough.
        /// </summary>
        [Serializable]
        internal sealed class AlwaysTrue : FSharpFunc<Unit, bool>
        {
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
        /// Forwards a single string to the function it wraps. CurriedSetter uses it to re-wrap a
        /// setter after the key has been applied.
        /// </summary>
        [Serializable]
        internal sealed class PartialSetter : FSharpFunc<string, Unit>
        {
            public FSharpFunc<string, Unit> setValue;

            internal PartialSetter(FSharpFunc<string, Unit> setValue)
            {
                this.setValue = setValue;
            }

            public override Unit Invoke(string value)
            {
                return setValue.Invoke(value);
            }
        }

        /// <summary>
        /// Curried adapter: applying a key calls the wrapped setter with that key and returns the
        /// resulting one-argument function inside a PartialSetter. A full set is therefore
        /// setter(key)(value).
        /// </summary>
        [Serializable]
        internal sealed class CurriedSetter : FSharpFunc<string, FSharpFunc<string, Unit>>
        {
            public FSharpFunc<string, FSharpFunc<string, Unit>> setter;

            internal CurriedSetter(FSharpFunc<string, FSharpFunc<string, Unit>> setter)
            {
                this.setter = setter;
            }

            public override FSharpFunc<string, Unit> Invoke(string key)
            {
                // The key is applied here, at once, so the wrapped setter receives the key before
                // any value is supplied.
                return new PartialSetter(setter.Invoke(key));
            }
        }

        internal sealed partial class ReceivedDataHandler : FSharpFunc<ReadOnlyMemory<byte>, FSharpAsync<Unit>>
        {
            /// <summary>
            /// Binder that runs after each receive with the received bytes. It carries all the
            /// state of ReceiveIteration except handler, and a new instance is made for every
            /// message.
            /// </summary>
            public FSharpFunc<Guid, IPCHandler> streamHandlerCreator;
            public MsgEvents msgEvents;
            public CallbackDictionary callbackDictionary;
            public FSharpRef<CoreTypes.CoreModel> model;
            public Dependencies.IMountableFileSystem vfsProxy;
            public CoreTypes.Dependencies depenenciesProxy;
            public FSharpFunc<Shared.Client.PeerId, CoreTypes.IPeerAPI> peerProxy;
            public FSharpFunc<Unit, Unit> s;
            /// <summary>
            /// The reference created by ReceiveLoop and shared by every handler of one loop run. A
            /// value stored while handling one message is seen by the messages that follow.
            /// </summary>
            public FSharpRef<bool> initModel;

            internal ReceivedDataHandler(FSharpFunc<Guid, IPCHandler> streamHandlerCreator, MsgEvents msgEvents, CallbackDictionary callbackDictionary, FSharpRef<CoreTypes.CoreModel> model, Dependencies.IMountableFileSystem vfsProxy, CoreTypes.Dependencies depenenciesProxy, FSharpFunc<Shared.Client.PeerId, CoreTypes.IPeerAPI> peerProxy, FSharpFunc<Unit, Unit> s, FSharpRef<bool> initModel)
            {
                this.streamHandlerCreator = streamHandlerCreator;
                this.msgEvents = msgEvents;
                this.callbackDictionary = callbackDictionary;
                this.model = model;
                this.vfsProxy = vfsProxy;
                this.depenenciesProxy = depenenciesProxy;
                this.peerProxy = peerProxy;
                this.s = s;
                this.initModel = initModel;
            }
        }

        /// <summary>
        /// Async step that runs computation and, once it yields bytes, hands them to binder through
        /// the activation context ctxt.
        /// </summary>
        [Serializable]
        internal sealed class ReceiveBindStep : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
        {
            public FSharpAsync<ReadOnlyMemory<byte>> computation;
            public FSharpFunc<ReadOnlyMemory<byte>, FSharpAsync<Unit>> binder;

            internal ReceiveBindStep(FSharpAsync<ReadOnlyMemory<byte>> computation, FSharpFunc<ReadOnlyMemory<byte>, FSharpAsync<Unit>> binder)
            {
                this.computation = computation;
                this.binder = binder;
            }

            public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt)
            {
                return AsyncPrimitives.Bind(ctxt, computation, binder);
            }
        }

        [Serializable]
        internal sealed class ReceiveIteration : FSharpFunc<Unit, FSharpAsync<Unit>>
        {
            /// <summary>
            /// Same state as ReceiveLoop, plus the initModel reference that ReceiveLoop creates.
            /// </summary>
            public IPCHandler handler;
            public FSharpFunc<Guid, IPCHandler> streamHandlerCreator;
            public MsgEvents msgEvents;
            public CallbackDictionary callbackDictionary;
            public FSharpRef<CoreTypes.CoreModel> model;
            public Dependencies.IMountableFileSystem vfsProxy;
            public CoreTypes.Dependencies depenenciesProxy;
            public FSharpFunc<Shared.Client.PeerId, CoreTypes.IPeerAPI> peerProxy;
            public FSharpFunc<Unit, Unit> s;
            public FSharpRef<bool> initModel;

            internal ReceiveIteration(IPCHandler handler, FSharpFunc<Guid, IPCHandler> streamHandlerCreator, MsgEvents msgEvents, CallbackDictionary callbackDictionary, FSharpRef<CoreTypes.CoreModel> model, Dependencies.IMountableFileSystem vfsProxy, CoreTypes.Dependencies depenenciesProxy, FSharpFunc<Shared.Client.PeerId, CoreTypes.IPeerAPI> peerProxy, FSharpFunc<Unit, Unit> s, FSharpRef<bool> initModel)
            {
                this.handler = handler;
                this.streamHandlerCreator = streamHandlerCreator;
                this.msgEvents = msgEvents;
                this.callbackDictionary = callbackDictionary;
                this.model = model;
                this.vfsProxy = vfsProxy;
                this.depenenciesProxy = depenenciesProxy;
                this.peerProxy = peerProxy;
                this.s = s;
                this.initModel = initModel;
            }

            public override FSharpAsync<Unit> Invoke(Unit unitVar)
            {
                // Receive is called when the iteration starts, with CancellationToken.None, so
                // nothing here can cancel a pending receive.
                var received = handler.Receive(CancellationToken.None);
                // A new handler per message, but each one shares the same dictionary, model
                // reference and initModel.
                var onReceived = new ReceivedDataHandler(streamHandlerCreator, msgEvents, callbackDictionary, model, vfsProxy, depenenciesProxy, peerProxy, s, initModel);
                return AsyncPrimitives.MakeAsync<Unit>(new ReceiveBindStep(received, onReceived));
            }
        }

        [Serializable]
        internal sealed class ReceiveLoop : FSharpFunc<Unit, FSharpAsync<Unit>>
        {
            /// <summary>
            /// Same state as MainReceiver, passed down unchanged. There is no initModel field
            /// because each run creates its own.
            /// </summary>
            public IPCHandler handler;
            public FSharpFunc<Guid, IPCHandler> streamHandlerCreator;
            public MsgEvents msgEvents;
            public CallbackDictionary callbackDictionary;
            public FSharpRef<CoreTypes.CoreModel> model;
            public Dependencies.IMountableFileSystem vfsProxy;
            public CoreTypes.Dependencies depenenciesProxy;
            public FSharpFunc<Shared.Client.PeerId, CoreTypes.IPeerAPI> peerProxy;
            public FSharpFunc<Unit, Unit> s;

            internal ReceiveLoop(IPCHandler handler, FSharpFunc<Guid, IPCHandler> streamHandlerCreator, MsgEvents msgEvents, CallbackDictionary callbackDictionary, FSharpRef<CoreTypes.CoreModel> model, Dependencies.IMountableFileSystem vfsProxy, CoreTypes.Dependencies depenenciesProxy, FSharpFunc<Shared.Client.PeerId, CoreTypes.IPeerAPI> peerProxy, FSharpFunc<Unit, Unit> s)
            {
                this.handler = handler;
                this.streamHandlerCreator = streamHandlerCreator;
                this.msgEvents = msgEvents;
                this.callbackDictionary = callbackDictionary;
                this.model = model;
                this.vfsProxy = vfsProxy;
                this.depenenciesProxy = depenenciesProxy;
                this.peerProxy = peerProxy;
                this.s = s;
            }

            public override FSharpAsync<Unit> Invoke(Unit unitVar)
            {
                // Created inside Invoke, which MainReceiver delays. Each start of the returned
                // async therefore begins with initModel false.
                var initModel = new FSharpRef<bool>(false);
                var builder = ExtraTopLevelOperators.DefaultAsyncBuilder;
                // Delay makes the While rebuild ReceiveIteration on every pass, so Receive is
                // called again each time. With AlwaysTrue as the condition, the loop never ends
                // normally; only an exception leaves it.
                return builder.While(AlwaysTrue.Instance, builder.Delay<Unit>(new ReceiveIteration(handler, streamHandlerCreator, msgEvents, callbackDictionary, model, vfsProxy, depenenciesProxy, peerProxy, s, initModel)));
            }
        }

        /// <summary>
        /// Try-with filter that returns Some for every exception, so each one is handled by
        /// HandleReceiveError rather than escaping the receive async.
        /// </summary>
        [Serializable]
        internal sealed class ReceiveErrorHandler : FSharpFunc<Exception, FSharpOption<FSharpAsync<Unit>>>
        {
            internal ReceiveErrorHandler()
            {
            }

            public override FSharpOption<FSharpAsync<Unit>> Invoke(Exception exn)
            {
                return FSharpOption<FSharpAsync<Unit>>.Some(HandleReceiveError(exn));
            }

            internal static readonly ReceiveErrorHandler Instance = new ReceiveErrorHandler();
        }

        [Serializable]
        internal sealed class ReceiveTryWith : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
        {
            public FSharpAsync<Unit> computation;

            internal ReceiveTryWith(FSharpAsync<Unit> computation)
            {
                this.computation = computation;
            }

            public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt)
            {
                // The try-with wraps the whole loop, not one iteration. After an exception the
                // loop is not resumed here, and the async completes with the result of
                // HandleReceiveError.
                return AsyncPrimitives.TryWith<Unit>(ctxt, computation, ReceiveErrorHandler.Instance);
            }
        }

        [Serializable]
        internal sealed class MainReceiver : FSharpFunc<Unit, FSharpAsync<Unit>>
        {
            /// <summary>
            /// Holds the state the whole receive chain needs. It is copied into ReceiveLoop, then
            /// into ReceiveIteration, then into each ReceivedDataHandler.
            /// </summary>
            public IPCHandler handler;
            public FSharpFunc<Guid, IPCHandler> streamHandlerCreator;
            public MsgEvents msgEvents;
            public CallbackDictionary callbackDictionary;
            public FSharpRef<CoreTypes.CoreModel> model;
            public Dependencies.IMountableFileSystem vfsProxy;
            public CoreTypes.Dependencies depenenciesProxy;
            public FSharpFunc<Shared.Client.PeerId, CoreTypes.IPeerAPI> peerProxy;
            public FSharpFunc<Unit, Unit> s;

            internal MainReceiver(IPCHandler handler, FSharpFunc<Guid, IPCHandler> streamHandlerCreator, MsgEvents msgEvents, CallbackDictionary callbackDictionary, FSharpRef<CoreTypes.CoreModel> model, Dependencies.IMountableFileSystem vfsProxy, CoreTypes.Dependencies depenenciesProxy, FSharpFunc<Shared.Client.PeerId, CoreTypes.IPeerAPI> peerProxy, FSharpFunc<Unit, Unit> s)
            {
                this.handler = handler;
                this.streamHandlerCreator = streamHandlerCreator;
                this.msgEvents = msgEvents;
                this.callbackDictionary = callbackDictionary;
                this.model = model;
                this.vfsProxy = vfsProxy;
                this.depenenciesProxy = depenenciesProxy;
                this.peerProxy = peerProxy;
                this.s = s;
            }

            public override FSharpAsync<Unit> Invoke(Unit unitVar)
            {
                // Delaying ReceiveLoop means the loop and its initModel are built only when the
                // async starts, and are built again on every start.
                var loop = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>(new ReceiveLoop(handler, streamHandlerCreator, msgEvents, callbackDictionary, model, vfsProxy, depenenciesProxy, peerProxy, s));
                // The order matters: the loop is built first, then guarded, so exceptions raised
                // anywhere inside it reach ReceiveErrorHandler.
                return AsyncPrimitives.MakeAsync<Unit>(new ReceiveTryWith(loop));
            }
        }

        [Serializable]
        internal sealed partial class ContinuationRunner : FSharpFunc<Tuple<FSharpFunc<Unit, Unit>, FSharpFunc<Exception, Unit>, FSharpFunc<OperationCanceledException, Unit>>, Unit>
        {
            /// <summary>
            /// Takes a tuple of success, exception and cancellation continuations. It stores the
            /// same state as MainReceiver except s.
            /// </summary>
            public IPCHandler handler;
            public FSharpFunc<Guid, IPCHandler> streamHandlerCreator;
            public MsgEvents msgEvents;
            public CallbackDictionary callbackDictionary;
            public FSharpRef<CoreTypes.CoreModel> model;
            public Dependencies.IMountableFileSystem vfsProxy;
            public CoreTypes.Dependencies depenenciesProxy;
            public FSharpFunc<Shared.Client.PeerId, CoreTypes.IPeerAPI> peerProxy;
        }
    }
}
