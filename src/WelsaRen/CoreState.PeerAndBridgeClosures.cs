/*
 * Closures that the core update loop passes around as F# function values. They start a command's
 * async work with a fallback message, apply a NewPeer bridge message to the model and batch its
 * command after an earlier one, drop a peer after closing its connections, collect received ICE
 * candidates into an optional list, and forward bridge connection-state changes. Other closures
 * turn a peer entry into a PeerDisconnected command, queue an encrypted group for the model
 * through an AsyncUpdate message, and chain two async computations. Closures without captured
 * state expose one shared Instance, because every call behaves the same.
 */
using Fabulous;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using System;
using System.Collections.Generic;
using System.Threading;
using static WelsaRen.WebRTC;
using Shared;
using Shared.BridgeMessages;
using Command = Microsoft.FSharp.Collections.FSharpList<Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.FSharpFunc<WelsaRen.CoreTypes.CoreMsg, Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Core.Unit>>;
using PeerId = Shared.Client.PeerId;

namespace WelsaRen {

    public static partial class CoreState {

        internal sealed partial class StartCommand : FSharpFunc<Tuple<FSharpFunc<CoreTypes.CoreMsg, Unit>, FSharpFunc<Exception, Unit>, FSharpFunc<OperationCanceledException, Unit>>, Unit> {
          /// <summary>
          /// Only the dispatch function (Item1) is used; the exception and cancellation handlers in
          /// the tuple are ignored. Returning null is how F# unit is returned from C#.
          /// </summary>
          public override Unit Invoke(Tuple<FSharpFunc<CoreTypes.CoreMsg, Unit>, FSharpFunc<Exception, Unit>, FSharpFunc<OperationCanceledException, Unit>> handlers) {
            var dispatch = handlers.Item1;
            // Two separate token sources are created on every call and given to GuardedRunnerBody
            // with dispatch and defaultCmd, so each started command has its own pair.
            var cts = new CancellationTokenSource();
            var cts_2 = new CancellationTokenSource();
            // Delay keeps RunAnswerOnNewThread from running here; it runs only when
            // GuardedRunnerBody starts the delayed async.
            var defaultAsync = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<CoreTypes.CoreMsg>(new RunAnswerOnNewThread(defaultCmd, aCmd));
            // Passing null for the token means F# None, so the runner starts under the default
            // cancellation token, not under either source created above.
            FSharpAsync.Start(ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>(new GuardedRunnerBody(defaultCmd, dispatch, cts, cts_2, defaultAsync)), null);
            return null;
          }
            /// <summary>
            /// defaultCmd and aCmd are set by the constructor and passed on unchanged.
            /// </summary>
            public CoreTypes.CoreMsg defaultCmd;
            public FSharpAsync<CoreTypes.CoreMsg> aCmd;
            internal StartCommand(CoreTypes.CoreMsg defaultCmd, FSharpAsync<CoreTypes.CoreMsg> aCmd) {
              this.defaultCmd = defaultCmd;
              this.aCmd = aCmd;
            }
        }

        /// <summary>
        /// Reads the Token string out of a TokenResult, for use as a projection function.
        /// </summary>
        [Serializable]
        internal sealed class TokenOf : FSharpFunc<TokenResult, string> {
          internal TokenOf() {
          }
          public override string Invoke(TokenResult t) {
            return t.Token;
          }
          internal static readonly TokenOf Instance = new TokenOf();
        }

        /// <summary>
        /// Applies a NewPeer bridge message (a set of Guids and a peer id) to the captured model
        /// and batches the resulting command after the captured command.
        /// </summary>
        [Serializable]
        internal sealed class NewPeerUpdate : FSharpFunc<Tuple<FSharpSet<Guid>, PeerId>, Tuple<CoreTypes.CoreModel, Command>> {
          public CoreTypes.CoreModel model;
          public Command cmd;
          internal NewPeerUpdate(CoreTypes.CoreModel model, Command cmd) {
            this.model = model;
            this.cmd = cmd;
          }
          public override Tuple<CoreTypes.CoreModel, Command> Invoke(Tuple<FSharpSet<Guid>, PeerId> peer) {
            var update = bridgeMessageUpdate(ClientBridgeMsg.NewNewPeer(peer.Item1, peer.Item2), model);
            // Order matters: the captured cmd comes first and the bridge update's command second.
            // For example, cmd [a] and an update command [b] give a batch of a then b.
            var commands = FSharpList<Command>.Cons(cmd, FSharpList<Command>.Cons(update.Item2, FSharpList<Command>.Empty));
            return new Tuple<CoreTypes.CoreModel, Command>(update.Item1, Cmd.batch<FSharpList<Command>, CoreTypes.CoreMsg>(commands));
          }
        }

        /// <summary>
        /// Curried form: applying it to a (model, command) pair returns a NewPeerUpdate that still
        /// needs the peer tuple.
        /// </summary>
        [Serializable]
        internal sealed class NewPeerUpdateFactory : FSharpFunc<Tuple<CoreTypes.CoreModel, Command>, FSharpFunc<Tuple<FSharpSet<Guid>, PeerId>, Tuple<CoreTypes.CoreModel, Command>>> {
          internal NewPeerUpdateFactory() {
          }
          public override FSharpFunc<Tuple<FSharpSet<Guid>, PeerId>, Tuple<CoreTypes.CoreModel, Command>> Invoke(Tuple<CoreTypes.CoreModel, Command> state) {
            return new NewPeerUpdate(state.Item1, state.Item2);
          }
          internal static readonly NewPeerUpdateFactory Instance = new NewPeerUpdateFactory();
        }

        /// <summary>
        /// Returns its argument unchanged. With ArrayModule.Choose, this keeps the Some entries of
        /// an option array, unwrapped, and drops the None entries.
        /// </summary>
        [Serializable]
        internal sealed class IdentityManager : FSharpFunc<FSharpOption<VirtualDataChannelManager>, FSharpOption<VirtualDataChannelManager>> {
          internal IdentityManager() {
          }
          public override FSharpOption<VirtualDataChannelManager> Invoke(FSharpOption<VirtualDataChannelManager> x) {
            return x;
          }
          internal static readonly IdentityManager Instance = new IdentityManager();
        }

        /// <summary>
        /// A handler that does nothing with a data channel and returns unit.
        /// </summary>
        [Serializable]
        internal sealed class IgnoreDataChannel : FSharpFunc<RTCDataChannelBase, Unit> {
          internal IgnoreDataChannel() {
          }
          public override Unit Invoke(RTCDataChannelBase channel) {
            return null;
          }
          internal static readonly IgnoreDataChannel Instance = new IgnoreDataChannel();
        }

        /// <summary>
        /// A unit-to-unit no-op, used where a callback is required but no action is wanted.
        /// </summary>
        [Serializable]
        internal sealed class IgnoreUnit : FSharpFunc<Unit, Unit> {
          internal IgnoreUnit() {
          }
          public override Unit Invoke(Unit value) {
            return null;
          }
          internal static readonly IgnoreUnit Instance = new IgnoreUnit();
        }

        /// <summary>
        /// Discards ICE events by returning unit without reading the event.
        /// </summary>
        [Serializable]
        internal sealed class IgnoreIceEvent : FSharpFunc<RTCPeerConnectionIceEvent, Unit> {
          internal IgnoreIceEvent() {
          }
          public override Unit Invoke(RTCPeerConnectionIceEvent iceEvent) {
            return null;
          }
          internal static readonly IgnoreIceEvent Instance = new IgnoreIceEvent();
        }

        /// <summary>
        /// Returns None for the captured peer, after tearing down its connections, and returns Some
        /// p unchanged for any other peer.
        /// </summary>
        [Serializable]
        internal sealed class DisconnectPeer : FSharpFunc<CoreTypes.Peer, FSharpOption<CoreTypes.Peer>> {
          public PeerId peer;
          internal DisconnectPeer(PeerId peer) {
            this.peer = peer;
          }
          public override FSharpOption<CoreTypes.Peer> Invoke(CoreTypes.Peer p) {
            // Peers are matched by the nonce in dbx, not by the whole id. A different nonce keeps
            // the existing entry and logs that it is already connected.
            if (p.dbx.Nonce == peer.Nonce) {
              Console.Out.WriteLine("peer disconnected");
              try {
                // Only the managers that are present in dcf are cleared.
                var managers = ArrayModule.Choose(IdentityManager.Instance, p.dcf);
                foreach (var manager in managers) {
                  manager.Clear();
                }
                // The main connection dca is closed first, then the connection in each dce entry.
                // If any step throws, the catch skips the remaining steps, and the peer is still
                // dropped by the return of None.
                closeConnection(p.dca);
                foreach (var aux in p.dce) {
                  closeConnection(aux.dbt);
                }
              }
              catch (Exception) {
              }
              return null;
            }
            Console.Out.WriteLine("New peer already connected");
            return FSharpOption<CoreTypes.Peer>.Some(p);
          }
        }

        /// <summary>
        /// Lifts DisconnectPeer over an optional peer. None stays None, and Some p gives whatever
        /// DisconnectPeer returns for p.
        /// </summary>
        [Serializable]
        internal sealed class DisconnectPeerOption : FSharpFunc<FSharpOption<CoreTypes.Peer>, FSharpOption<CoreTypes.Peer>> {
          public PeerId peer;
          internal DisconnectPeerOption(PeerId peer) {
            this.peer = peer;
          }
          public override FSharpOption<CoreTypes.Peer> Invoke(FSharpOption<CoreTypes.Peer> p) {
            return OptionModule.Bind(new DisconnectPeer(peer), p);
          }
        }

        /// <summary>
        /// Prepends a ReceivedIceCandidate message to an optional list, so the newest candidate
        /// comes first. None becomes Some [c], and Some [a] becomes Some [c; a]. The result is
        /// always Some.
        /// </summary>
        [Serializable]
        internal sealed class AppendIceCandidate : FSharpFunc<FSharpOption<FSharpList<ClientBridgeMsg>>, FSharpOption<FSharpList<ClientBridgeMsg>>> {
          public PeerId peerId;
          public object candidate;
          internal AppendIceCandidate(PeerId peerId, object candidate) {
            this.peerId = peerId;
            this.candidate = candidate;
          }
          public override FSharpOption<FSharpList<ClientBridgeMsg>> Invoke(FSharpOption<FSharpList<ClientBridgeMsg>> v) {
            // A null option is F# None, so a missing list starts out empty.
            var rest = v == null ? FSharpList<ClientBridgeMsg>.Empty : v.Value;
            return FSharpOption<FSharpList<ClientBridgeMsg>>.Some(FSharpList<ClientBridgeMsg>.Cons(ClientBridgeMsg.NewReceivedIceCandidate(peerId, candidate), rest));
          }
        }

        /// <summary>
        /// Behaves exactly like AppendIceCandidate: it treats None as an empty list, prepends the
        /// candidate and always returns Some.
        /// </summary>
        [Serializable]
        internal sealed class QueueIceCandidate : FSharpFunc<FSharpOption<FSharpList<ClientBridgeMsg>>, FSharpOption<FSharpList<ClientBridgeMsg>>> {
          public PeerId peerId;
          public object candidate;
          internal QueueIceCandidate(PeerId peerId, object candidate) {
            this.peerId = peerId;
            this.candidate = candidate;
          }
          public override FSharpOption<FSharpList<ClientBridgeMsg>> Invoke(FSharpOption<FSharpList<ClientBridgeMsg>> v) {
            var rest = v == null ? FSharpList<ClientBridgeMsg>.Empty : v.Value;
            return FSharpOption<FSharpList<ClientBridgeMsg>>.Some(FSharpList<ClientBridgeMsg>.Cons(ClientBridgeMsg.NewReceivedIceCandidate(peerId, candidate), rest));
          }
        }

        /// <summary>
        /// Forwards each connection state to the wrapped handler and returns the handler's result.
        /// </summary>
        [Serializable]
        internal sealed class BridgeStateHandler : FSharpFunc<BridgeConnectionState, Unit> {
          public FSharpFunc<BridgeConnectionState, Unit> handler;
          internal BridgeStateHandler(FSharpFunc<BridgeConnectionState, Unit> handler) {
            this.handler = handler;
          }
          public override Unit Invoke(BridgeConnectionState state) {
            return handler.Invoke(state);
          }
        }

        /// <summary>
        /// Wraps a two-argument state handler. Applying it to the previous state gives a
        /// one-argument BridgeStateHandler that still needs the new state.
        /// </summary>
        [Serializable]
        internal sealed class CurriedBridgeStateHandler : FSharpFunc<BridgeConnectionState, FSharpFunc<BridgeConnectionState, Unit>> {
          public FSharpFunc<BridgeConnectionState, FSharpFunc<BridgeConnectionState, Unit>> handler;
          internal CurriedBridgeStateHandler(FSharpFunc<BridgeConnectionState, FSharpFunc<BridgeConnectionState, Unit>> handler) {
            this.handler = handler;
          }
          public override FSharpFunc<BridgeConnectionState, Unit> Invoke(BridgeConnectionState previous) {
            return new BridgeStateHandler(handler.Invoke(previous));
          }
        }

        /// <summary>
        /// Turns a dictionary entry into a command that dispatches PeerDisconnected for the peer's
        /// dbx id. The string key is not used.
        /// </summary>
        [Serializable]
        internal sealed class PeerDisconnectedCmd : FSharpFunc<KeyValuePair<string, CoreTypes.Peer>, Command> {
          internal PeerDisconnectedCmd() {
          }
          public override Command Invoke(KeyValuePair<string, CoreTypes.Peer> peer) {
            return Cmd.ofMsg<CoreTypes.CoreMsg>(CoreTypes.CoreMsg.NewBridgeMsg(ClientBridgeMsg.NewPeerDisconnected(peer.Value.dbx)));
          }
          internal static readonly PeerDisconnectedCmd Instance = new PeerDisconnectedCmd();
        }

        /// <summary>
        /// Returns a copy of the model in which only ddn has encryptedGroup added, and returns no
        /// commands.
        /// </summary>
        [Serializable]
        internal sealed class AddGroupUpdate : FSharpFunc<CoreTypes.CoreModel, Tuple<CoreTypes.CoreModel, Command>> {
          public string encryptedGroup;
          internal AddGroupUpdate(string encryptedGroup) {
            this.encryptedGroup = encryptedGroup;
          }
          public override Tuple<CoreTypes.CoreModel, Command> Invoke(CoreTypes.CoreModel model) {
            // All eighteen fields are passed through in their constructor order. Adding a field to
            // CoreModel means updating this call.
            var updated = new CoreTypes.CoreModel(model.ddf, model.ddg, model.ddh, model.ddi, model.ddj, model.ddk, model.ddl, model.ddm, model.ddn.Add(encryptedGroup), model.ddo, model.ddp, model.ddq, model.ddr, model.dds, model.ddt, model.ddu, model.ddv, model.ddw);
            return new Tuple<CoreTypes.CoreModel, Command>(updated, Command.Empty);
          }
        }

        /// <summary>
        /// Async step that hands the group to the update loop as an AsyncUpdate message instead of
        /// changing a model itself.
        /// </summary>
        [Serializable]
        internal sealed class DispatchAddGroup : FSharpFunc<Unit, FSharpAsync<Unit>> {
          public string encryptedGroup;
          public FSharpFunc<CoreTypes.CoreMsg, Unit> dispatch;
          internal DispatchAddGroup(string encryptedGroup, FSharpFunc<CoreTypes.CoreMsg, Unit> dispatch) {
            this.encryptedGroup = encryptedGroup;
            this.dispatch = dispatch;
          }
          public override FSharpAsync<Unit> Invoke(Unit unitVar) {
            // The model change happens when the AsyncUpdate message is handled; this closure never
            // reads or writes a model.
            dispatch.Invoke(CoreTypes.CoreMsg.NewAsyncUpdate(new AddGroupUpdate(encryptedGroup)));
            // Zero completes the async with unit right after the dispatch.
            return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
          }
        }

        /// <summary>
        /// Returns the captured computation whatever unit it is given, so an existing async can be
        /// used as a continuation, such as part2 of SequentialComputation.
        /// </summary>
        [Serializable]
        internal sealed class ComputationThunk : FSharpFunc<Unit, FSharpAsync<Unit>> {
          public FSharpAsync<Unit> computation;
          internal ComputationThunk(FSharpAsync<Unit> computation) {
            this.computation = computation;
          }
          public override FSharpAsync<Unit> Invoke(Unit unitVar) {
            return computation;
          }
        }

        [Serializable]
        internal sealed partial class SequentialComputation : FSharpFunc<AsyncActivation<Unit>, AsyncReturn> {
          /// <summary>
          /// computation1 runs first. part2 receives its unit result and gives the async that runs
          /// next.
          /// </summary>
          public FSharpAsync<Unit> computation1;
          public FSharpFunc<Unit, FSharpAsync<Unit>> part2;
            internal SequentialComputation(FSharpAsync<Unit> computation1, FSharpFunc<Unit, FSharpAsync<Unit>> part2) {
              this.computation1 = computation1;
              this.part2 = part2;
            }
            public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt) {
              // Bind runs computation1 in the given activation context and then continues with the
              // async that part2 returns, so failure or cancellation of the first step skips
              // part2.
              return AsyncPrimitives.Bind(ctxt, computation1, part2);
            }
        }
      }
}
