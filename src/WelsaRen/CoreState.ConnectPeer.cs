/*
 * Builds two asynchronous flows for the core state out of FSharpFunc subclasses: a timed request
 * and a peer connection. TimedRequestSub starts a timer and a guarded request side by side, and
 * both hold the same success callback and the same two cancellation sources. The request runs its
 * runner, hands the resulting CoreMsg to ResultReceived, and sends any exception to cmdExn instead
 * of letting it escape. ConnectPeerDelay either reuses a known peer or connects a new one, then
 * turns the Peer into an AsyncUpdate message that stores it in the model and replays bridge
 * messages held for it. The remaining classes give immediate results and a catch-all error handler
 * for command asyncs.
 */
using System;
using Microsoft.FSharp.Core;
using static WelsaRen.CoreTypes;
using Shared;
using static WelsaRen.WebRTC;
using System.Threading;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Collections;
using System.Runtime.InteropServices;
using System.Diagnostics;

namespace WelsaRen
{
    public static partial class CoreState
    {
        /// <summary>
        /// Async body that runs runner and passes its CoreMsg to binder, so binder runs only after
        /// runner succeeds.
        /// </summary>
        [Serializable]
        internal sealed class RunnerLoopBind : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpAsync<CoreMsg> runner;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<CoreMsg, FSharpAsync<Unit>> binder;

            [DebuggerNonUserCode]
            internal RunnerLoopBind(FSharpAsync<CoreMsg> runner, FSharpFunc<CoreMsg, FSharpAsync<Unit>> binder)
            {
                this.runner = runner;
                this.binder = binder;
            }

            /// <summary>
            /// Bind continues on ctxt, so an exception or cancellation in runner reaches ctxt's
            /// handlers and binder is never called.
            /// </summary>
            public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt)
            {
                return AsyncPrimitives.Bind(ctxt, runner, binder);
            }
        }

        /// <summary>
        /// Delayed body for the request: the runner's message goes to ResultReceived, which gets
        /// the same success callback and cancellation sources as the timer.
        /// </summary>
        [Serializable]
        internal sealed class RunnerLoop : FSharpFunc<Unit, FSharpAsync<Unit>>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<CoreMsg, Unit> success;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public CancellationTokenSource cancelTimeout;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public CancellationTokenSource cancelRequest;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpAsync<CoreMsg> runner;

            [DebuggerNonUserCode]
            internal RunnerLoop(FSharpFunc<CoreMsg, Unit> success, CancellationTokenSource cancelTimeout, CancellationTokenSource cancelRequest, FSharpAsync<CoreMsg> runner)
            {
                this.success = success;
                this.cancelTimeout = cancelTimeout;
                this.cancelRequest = cancelRequest;
                this.runner = runner;
            }

            /// <summary>
            /// A new ResultReceived is built on each call, so each start of the delayed async gets
            /// its own step over the same shared fields.
            /// </summary>
            public override FSharpAsync<Unit> Invoke(Unit unitVar)
            {
                FSharpFunc<CoreMsg, FSharpAsync<Unit>> loop = new ResultReceived(success, cancelTimeout, cancelRequest);
                return AsyncPrimitives.MakeAsync(new RunnerLoopBind(runner, loop));
            }
        }

        /// <summary>
        /// Exception filter for GuardedRequest that handles every exception: it always returns
        /// Some, so TryWith never rethrows and the async from cmdExn runs in its place.
        /// </summary>
        [Serializable]
        internal sealed class RequestFailureHandler : FSharpFunc<Exception, FSharpOption<FSharpAsync<Unit>>>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public CoreMsg defaultCmd;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<CoreMsg, Unit> success;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public CancellationTokenSource cancelTimeout;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public CancellationTokenSource cancelRequest;

            [DebuggerNonUserCode]
            internal RequestFailureHandler(CoreMsg defaultCmd, FSharpFunc<CoreMsg, Unit> success, CancellationTokenSource cancelTimeout, CancellationTokenSource cancelRequest)
            {
                this.defaultCmd = defaultCmd;
                this.success = success;
                this.cancelTimeout = cancelTimeout;
                this.cancelRequest = cancelRequest;
            }

            public override FSharpOption<FSharpAsync<Unit>> Invoke(Exception exn)
            {
                // cmdExn gets both cancellation sources along with the exception, so the failure
                // path can reach the same timer and request state as the success path.
                return FSharpOption<FSharpAsync<Unit>>.Some(cmdExn(defaultCmd, success, cancelTimeout, cancelRequest, exn));
            }
        }

        /// <summary>
        /// Async body that runs computation inside a try-with whose handler is a new
        /// RequestFailureHandler built from this object's fields.
        /// </summary>
        [Serializable]
        internal sealed class GuardedRequest : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public CoreMsg defaultCmd;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<CoreMsg, Unit> success;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public CancellationTokenSource cancelTimeout;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public CancellationTokenSource cancelRequest;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpAsync<Unit> computation;

            [DebuggerNonUserCode]
            internal GuardedRequest(CoreMsg defaultCmd, FSharpFunc<CoreMsg, Unit> success, CancellationTokenSource cancelTimeout, CancellationTokenSource cancelRequest, FSharpAsync<Unit> computation)
            {
                this.defaultCmd = defaultCmd;
                this.success = success;
                this.cancelTimeout = cancelTimeout;
                this.cancelRequest = cancelRequest;
                this.computation = computation;
            }

            /// <summary>
            /// TryWith covers both the runner and the ResultReceived step, because computation is
            /// the whole delayed RunnerLoop.
            /// </summary>
            public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt)
            {
                return AsyncPrimitives.TryWith(ctxt, computation, new RequestFailureHandler(defaultCmd, success, cancelTimeout, cancelRequest));
            }
        }

        /// <summary>
        /// Delayed entry point of the request side: it builds the runner-to-ResultReceived chain
        /// and wraps it in GuardedRequest.
        /// </summary>
        [Serializable]
        internal sealed class GuardedRequestDelay : FSharpFunc<Unit, FSharpAsync<Unit>>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public CoreMsg defaultCmd;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<CoreMsg, Unit> success;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public CancellationTokenSource cancelTimeout;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public CancellationTokenSource cancelRequest;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpAsync<CoreMsg> runner;

            [DebuggerNonUserCode]
            internal GuardedRequestDelay(CoreMsg defaultCmd, FSharpFunc<CoreMsg, Unit> success, CancellationTokenSource cancelTimeout, CancellationTokenSource cancelRequest, FSharpAsync<CoreMsg> runner)
            {
                this.defaultCmd = defaultCmd;
                this.success = success;
                this.cancelTimeout = cancelTimeout;
                this.cancelRequest = cancelRequest;
                this.runner = runner;
            }

            public override FSharpAsync<Unit> Invoke(Unit unitVar)
            {
                // Delay defers building the bind until the async starts, so nothing runs when this
                // object is created.
                FSharpAsync<Unit> computation = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(new RunnerLoop(success, cancelTimeout, cancelRequest, runner));
                return AsyncPrimitives.MakeAsync(new GuardedRequest(defaultCmd, success, cancelTimeout, cancelRequest, computation));
            }
        }

        /// <summary>
        /// Subscription function that receives a tuple of success, exception and cancellation
        /// callbacks; of the three, only the success callback is read here.
        /// </summary>
        [Serializable]
        internal sealed class TimedRequestSub : FSharpFunc<Tuple<FSharpFunc<CoreMsg, Unit>, FSharpFunc<Exception, Unit>, FSharpFunc<OperationCanceledException, Unit>>, Unit>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public CoreMsg defaultCmd;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpAsync<CoreMsg> aCmd;

            [DebuggerNonUserCode]
            internal TimedRequestSub(CoreMsg defaultCmd, FSharpAsync<CoreMsg> aCmd)
            {
                this.defaultCmd = defaultCmd;
                this.aCmd = aCmd;
            }

            /// <summary>
            /// Returns at once after starting both asyncs; results arrive later through success.
            /// </summary>
            public override Unit Invoke(Tuple<FSharpFunc<CoreMsg, Unit>, FSharpFunc<Exception, Unit>, FSharpFunc<OperationCanceledException, Unit>> tupledArg)
            {
                FSharpFunc<CoreMsg, Unit> success = tupledArg.Item1;
                // One source is created per invocation, so separate subscriptions never share
                // timer or request cancellation.
                CancellationTokenSource cancelTimeout = new CancellationTokenSource();
                CancellationTokenSource cancelRequest = new CancellationTokenSource();
                // The runner is only described here: RunAnswerOnNewThread runs when the guarded
                // request starts it.
                FSharpAsync<CoreMsg> runner = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(new RunAnswerOnNewThread(defaultCmd, aCmd));
                // The timer is started under cancelTimeout's token, so cancelling cancelTimeout
                // stops the timer async.
                FSharpAsync.Start(ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(new TimerBody(defaultCmd, success, cancelTimeout, cancelRequest)), FSharpOption<CancellationToken>.Some(cancelTimeout.Token));
                // The request is started without a cancellation token; cancelRequest reaches it
                // only through the objects that are handed the source. Both Start calls return at
                // once, so timer and request run at the same time.
                FSharpAsync.Start(ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(new GuardedRequestDelay(defaultCmd, success, cancelTimeout, cancelRequest, runner)), null);
                // Null is the Unit value, as the FSharpFunc signature requires.
                return null;
            }
        }

        /// <summary>
        /// State change applied when a peer connection completes. It takes the model as an argument
        /// instead of capturing one, so it changes whichever model it is invoked with.
        /// </summary>
        [Serializable]
        internal sealed class PeerConnectedUpdate : FSharpFunc<CoreModel, Tuple<CoreModel, FSharpList<FSharpFunc<FSharpFunc<CoreMsg, Unit>, Unit>>>>
        {
            public Peer peer;

            /// <summary>
            /// Commands built before the update (see PeerConnectedMsg); they run ahead of the
            /// replayed messages.
            /// </summary>
            public FSharpList<FSharpFunc<FSharpFunc<CoreMsg, Unit>, Unit>> eventCmd;

            [DebuggerNonUserCode]
            internal PeerConnectedUpdate(Peer peer, FSharpList<FSharpFunc<FSharpFunc<CoreMsg, Unit>, Unit>> eventCmd)
            {
                this.peer = peer;
                this.eventCmd = eventCmd;
            }
            /// <summary>
            /// Puts the peer into the model under its public key and runs the event command; signalling
            /// messages queued for the peer in ddv before it existed are dispatched again and dropped from
            /// the queue.
            /// </summary>
            public override Tuple<CoreModel, FSharpList<FSharpFunc<FSharpFunc<CoreMsg, Unit>, Unit>>> Invoke(CoreModel model)
            {
                // An absent key gives null, which is the F# None; then there is nothing to replay.
                FSharpOption<FSharpList<Shared.BridgeMessages.ClientBridgeMsg>> queued = model.ddv.TryFind(peer.dbx.Id);
                // Reverse flips the stored order before dispatch: a stored list [c; b; a] is
                // dispatched as a, b, c. Each message is sent back into the loop as a separate
                // BridgeMsg command.
                FSharpList<FSharpFunc<FSharpFunc<CoreMsg, Unit>, Unit>> replay = queued == null
                    ? FSharpList<FSharpFunc<FSharpFunc<CoreMsg, Unit>, Unit>>.Empty
                    : Fabulous.Cmd.batch<FSharpList<FSharpList<FSharpFunc<FSharpFunc<CoreMsg, Unit>, Unit>>>, CoreMsg>(ListModule.Map(FuncConvert.FromFunc((Shared.BridgeMessages.ClientBridgeMsg m) => Fabulous.Cmd.ofMsg(CoreMsg.NewBridgeMsg(m))), ListModule.Reverse(queued.Value)));
                // Every field is passed through unchanged except two. Add overwrites any peer
                // already stored under the same id, and Remove drops the queue so the same
                // messages are not replayed twice. The arguments are positional, so their order
                // must match CoreModel's constructor.
                CoreModel updated = new CoreModel(model.ddf, model.ddg.Add(peer.dbx.Id, peer), model.ddh, model.ddi, model.ddj, model.ddk, model.ddl, model.ddm, model.ddn, model.ddo, model.ddp, model.ddq, model.ddr, model.dds, model.ddt, model.ddu, model.ddv.Remove(peer.dbx.Id), model.ddw);
                // The batch lists eventCmd before replay; with no queue, replay is empty and only
                // eventCmd remains.
                return Tuple.Create(updated, Fabulous.Cmd.batch<FSharpList<FSharpList<FSharpFunc<FSharpFunc<CoreMsg, Unit>, Unit>>>, CoreMsg>(FSharpList<FSharpList<FSharpFunc<FSharpFunc<CoreMsg, Unit>, Unit>>>.Cons(eventCmd, FSharpList<FSharpList<FSharpFunc<FSharpFunc<CoreMsg, Unit>, Unit>>>.Cons(replay, FSharpList<FSharpList<FSharpFunc<FSharpFunc<CoreMsg, Unit>, Unit>>>.Empty))));
            }
        }

        /// <summary>
        /// Async that completes at once with a fixed CoreMsg and does no work.
        /// </summary>
        [Serializable]
        internal sealed class ReturnMsg : FSharpFunc<AsyncActivation<CoreMsg>, AsyncReturn>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public CoreMsg value;

            [DebuggerNonUserCode]
            internal ReturnMsg(CoreMsg value)
            {
                this.value = value;
            }

            public override AsyncReturn Invoke(AsyncActivation<CoreMsg> ctxt)
            {
                return AsyncActivation<CoreMsg>.Success(ctxt, value);
            }
        }

        /// <summary>
        /// Binder for the peer connection. It turns the connected Peer into a CoreMsg; aap is built
        /// from the model captured at connect time, while PeerConnectedUpdate later receives the
        /// model it is applied to.
        /// </summary>
        [Serializable]
        internal sealed class PeerConnectedMsg : FSharpFunc<Peer, FSharpAsync<CoreMsg>>
        {
            public CoreModel model;

            public Shared.Client.PeerId peerId;

            [DebuggerNonUserCode]
            internal PeerConnectedMsg(CoreModel model, Shared.Client.PeerId peerId)
            {
                this.model = model;
                this.peerId = peerId;
            }

            public override FSharpAsync<CoreMsg> Invoke(Peer peer)
            {
                // A one-element command list, so the peer and its id travel with the update.
                FSharpList<FSharpFunc<FSharpFunc<CoreMsg, Unit>, Unit>> eventCmd = FSharpList<FSharpFunc<FSharpFunc<CoreMsg, Unit>, Unit>>.Cons(new aap(model, peerId, peer), FSharpList<FSharpFunc<FSharpFunc<CoreMsg, Unit>, Unit>>.Empty);
                // The update is wrapped as an AsyncUpdate message rather than applied here,
                // because this code only has the captured model.
                CoreMsg value = CoreMsg.NewAsyncUpdate(new PeerConnectedUpdate(peer, eventCmd));
                return AsyncPrimitives.MakeAsync(new ReturnMsg(value));
            }
        }

        /// <summary>
        /// Async body that runs the peer-producing computation and passes the Peer to binder, here
        /// PeerConnectedMsg.
        /// </summary>
        [Serializable]
        internal sealed class PeerBind : FSharpFunc<AsyncActivation<CoreMsg>, AsyncReturn>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpAsync<Peer> computation;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<Peer, FSharpAsync<CoreMsg>> binder;

            [DebuggerNonUserCode]
            internal PeerBind(FSharpAsync<Peer> computation, FSharpFunc<Peer, FSharpAsync<CoreMsg>> binder)
            {
                this.computation = computation;
                this.binder = binder;
            }

            public override AsyncReturn Invoke(AsyncActivation<CoreMsg> ctxt)
            {
                return AsyncPrimitives.Bind(ctxt, computation, binder);
            }
        }

        /// <summary>
        /// Delayed body for connecting to a peer. When the async starts, it chooses between reusing
        /// a stored peer and opening a new connection, then binds the result to PeerConnectedMsg.
        /// </summary>
        [Serializable]
        internal sealed class ConnectPeerDelay : FSharpFunc<Unit, FSharpAsync<CoreMsg>>
        {
            public CoreModel model;

            public FSharpSet<Guid> permissions;

            public Shared.Client.PeerId peerId;

            [DebuggerNonUserCode]
            internal ConnectPeerDelay(CoreModel model, FSharpSet<Guid> permissions, Shared.Client.PeerId peerId)
            {
                this.model = model;
                this.permissions = permissions;
                this.peerId = peerId;
            }

            /// <summary>
            /// The checks read the model captured at construction, at the time the delayed async
            /// starts, not when this object is created.
            /// </summary>
            public override FSharpAsync<CoreMsg> Invoke(Unit unitVar)
            {
                // Null marks that no reusable peer has been found yet.
                FSharpAsync<Peer> computation = null;

                FSharpOption<Peer> found = model.ddg.TryFind(peerId.Id);
                if (found != null)
                {
                    Peer value = found.Value;
                    // A stored peer with the same id but a different nonce is not reused. For
                    // example, id X with stored nonce 1 and requested nonce 2 falls through to
                    // ConnectNewPeer.
                    if (LanguagePrimitives.HashCompare.GenericEqualityIntrinsic(value.dbx.Nonce, peerId.Nonce))
                    {
                        // dcb is optional: with no data channel, Map gives None and the peer is
                        // not reused.
                        FSharpOption<RTCDataChannelState> state = OptionModule.Map(FuncConvert.FromFunc<RTCDataChannelBase, RTCDataChannelState>(readyState), value.dcb);
                        // Reuse needs all three conditions: a peer stored under the id, an equal
                        // nonce, and a data channel in the open state. Any other state, such as
                        // connecting or closed, leads to a new connection.
                        if (state != null && state.Value.IsOpen)
                            computation = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(new ReuseConnectedPeer(value));
                    }
                }

                // Reached when the id is unknown, the nonce differs, or the channel is missing or
                // not open.
                if (computation == null)
                    computation = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(new ConnectNewPeer(model, permissions, peerId));

                // Both paths end in the same binder, so a reused peer and a new peer yield the
                // same kind of AsyncUpdate message.
                FSharpFunc<Peer, FSharpAsync<CoreMsg>> binder = new PeerConnectedMsg(model, peerId);
                return AsyncPrimitives.MakeAsync(new PeerBind(computation, binder));
            }
        }

        /// <summary>
        /// Delay wrapper that returns an existing command async, so the command is obtained only
        /// when the outer async starts.
        /// </summary>
        [Serializable]
        internal sealed class CommandDelay : FSharpFunc<Unit, FSharpAsync<CoreMsg>>
        {
            public FSharpAsync<CoreMsg> cmd;

            [DebuggerNonUserCode]
            internal CommandDelay(FSharpAsync<CoreMsg> cmd)
            {
                this.cmd = cmd;
            }

            public override FSharpAsync<CoreMsg> Invoke(Unit unitVar)
            {
                return cmd;
            }
        }

        /// <summary>
        /// Async that completes at once with defaultCmd as its result.
        /// </summary>
        [Serializable]
        internal sealed class DefaultCmdReturn : FSharpFunc<AsyncActivation<CoreMsg>, AsyncReturn>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public CoreMsg defaultCmd;

            [DebuggerNonUserCode]
            internal DefaultCmdReturn(CoreMsg defaultCmd)
            {
                this.defaultCmd = defaultCmd;
            }
            public override AsyncReturn Invoke(AsyncActivation<CoreMsg> ctxt)
            {
                return AsyncActivation<CoreMsg>.Success(ctxt, defaultCmd);
            }
        }

        /// <summary>
        /// Exception filter for command asyncs that handles every exception: it always returns
        /// Some, so the async from defaultError replaces the failure and nothing is rethrown.
        /// </summary>
        [Serializable]
        internal sealed class CommandFailureHandler : FSharpFunc<Exception, FSharpOption<FSharpAsync<CoreMsg>>>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public CoreMsg defaultCmd;

            [DebuggerNonUserCode]
            internal CommandFailureHandler(CoreMsg defaultCmd)
            {
                this.defaultCmd = defaultCmd;
            }

            public override FSharpOption<FSharpAsync<CoreMsg>> Invoke(Exception exn)
            {
                // defaultError gets defaultCmd along with the exception, so the replacement async
                // is built from both.
                return FSharpOption<FSharpAsync<CoreMsg>>.Some(defaultError(defaultCmd, exn));
            }
        }
    }
}
