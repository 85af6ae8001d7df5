/*
 * Sets up one auxiliary peer connection, identified by an index into a shared array of
 * AuxConnection slots, as chains of F# async closures. CreateAuxChannel and CreateVirtualChannel
 * open an "aux" or "virtual" data channel only when the local public string sorts before the
 * peer's id, and otherwise yield None. The aux path also logs and waits on the connection's
 * IceGathered before handing off to AfterIceGathered. BuildAuxConnection takes a virtual-channel
 * option and its stored aux-channel option, attaches the data-channel, ICE-candidate and
 * state-change handlers, and returns a NotConnected AuxConnection. OnAuxDataChannel writes
 * received channels back into the shared slot array by label, and OnAuxIceCandidate relays local
 * candidates to the peer tagged with the index.
 */
namespace WelsaRen
{
    using Microsoft.FSharp.Core;
    using Microsoft.FSharp.Collections;
    using Microsoft.FSharp.Control;
    using System;
    using System.IO;
    using static WelsaRen.CoreTypes;
    using static Shared.Client;
    using static WelsaRen.WebRTC;
    
    public static partial class CoreState
    {
        internal sealed partial class AuxDataChannelCreated : FSharpFunc<RTCDataChannelBase, FSharpAsync<FSharpOption<RTCDataChannelBase>>>
        {
            /// <summary>
            /// Continuation that runs once the "aux" channel exists. It logs the index, then builds
            /// an async that first waits on the connection's IceGathered and only then calls
            /// AfterIceGathered with the captured state and the new channel.
            /// </summary>
            public override FSharpAsync<FSharpOption<RTCDataChannelBase>> Invoke(RTCDataChannelBase dataChannel)
            {
                PrintfFormat<FSharpFunc<int, Unit>, TextWriter, Unit, Unit, int> aux =
                    new PrintfFormat<FSharpFunc<int, Unit>, TextWriter, Unit, Unit, int>("Verifying ice gathered: %i");
                PrintfModule.PrintFormatLineToTextWriter<FSharpFunc<int, Unit>>(Console.Out, aux).Invoke(auxIndex);
                // Completion of this async gates the continuation f4, so nothing after ICE
                // gathering runs early.
                FSharpAsync<Unit> x1 = connection.IceGathered;
                // f4 carries the same captured state as this closure plus dataChannel, so the step
                // after ICE gathering sees the channel just created.
                FSharpFunc<Unit, FSharpAsync<FSharpOption<RTCDataChannelBase>>> f4 = new CoreState.AfterIceGathered(model, peer, auxIndex, connection, onDataChannelOpen, onStrMessage, dataChannel);
                return AsyncPrimitives.MakeAsync<FSharpOption<RTCDataChannelBase>>(new CoreState.IceGatheredBind(x1, f4));
            }
        }

        /// <summary>
        /// Async body that runs computation, which creates the channel, and feeds its result to
        /// binder, following the usual F# async bind. CreateAuxChannel pairs it with
        /// AuxDataChannelCreated.
        /// </summary>
        [System.Serializable]
        internal sealed class BindAuxChannel : FSharpFunc<AsyncActivation<FSharpOption<RTCDataChannelBase>>, AsyncReturn>
        {
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public FSharpAsync<RTCDataChannelBase> computation;
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public FSharpFunc<RTCDataChannelBase, FSharpAsync<FSharpOption<RTCDataChannelBase>>> binder;

            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal BindAuxChannel(FSharpAsync<RTCDataChannelBase> computation, FSharpFunc<RTCDataChannelBase, FSharpAsync<FSharpOption<RTCDataChannelBase>>> binder)
            {
                this.computation = computation;
                this.binder = binder;
            }
            public override AsyncReturn Invoke(AsyncActivation<FSharpOption<RTCDataChannelBase>> ctxt)
            {
                return AsyncPrimitives.Bind(ctxt, this.computation, this.binder);
            }
        }

        /// <summary>
        /// Async body that completes at once with a stored option. CreateAuxChannel uses it with
        /// None when this side does not open the aux channel.
        /// </summary>
        [System.Serializable]
        internal sealed class ReturnNoAuxChannel : FSharpFunc<AsyncActivation<FSharpOption<RTCDataChannelBase>>, AsyncReturn>
        {
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public FSharpOption<RTCDataChannelBase> value;

            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal ReturnNoAuxChannel(FSharpOption<RTCDataChannelBase> value)
            {
                this.value = value;
            }
            public override AsyncReturn Invoke(AsyncActivation<FSharpOption<RTCDataChannelBase>> ctxt)
            {
                return AsyncActivation<FSharpOption<RTCDataChannelBase>>.Success(ctxt, this.value);
            }
        }

        /// <summary>
        /// Entry step of the aux-channel chain. It holds the state every later step needs and
        /// passes that state on by copying each field into the next closure.
        /// </summary>
        [System.Serializable]
        internal sealed class CreateAuxChannel : FSharpFunc<Unit, FSharpAsync<FSharpOption<RTCDataChannelBase>>>
        {
            public CoreModel model;
            public Peer peer;
            public int auxIndex;
            public IRTCPeerConnection connection;
            public FSharpFunc<Unit, Unit> onDataChannelOpen;
            public FSharpFunc<string, Unit> onStrMessage;

            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal CreateAuxChannel(CoreModel model, Peer peer, int auxIndex, IRTCPeerConnection connection, FSharpFunc<Unit, Unit> onDataChannelOpen, FSharpFunc<string, Unit> onStrMessage)
            {
                this.model = model;
                this.peer = peer;
                this.auxIndex = auxIndex;
                this.connection = connection;
                this.onDataChannelOpen = onDataChannelOpen;
                this.onStrMessage = onStrMessage;
            }
            public override FSharpAsync<FSharpOption<RTCDataChannelBase>> Invoke(Unit unitVar)
            {
                FSharpAsync<FSharpOption<RTCDataChannelBase>> result;
                // This side opens the "aux" channel only when its PublicStr sorts before the
                // peer's id. Otherwise it returns None, and an "aux" channel can only arrive
                // through the connection's data-channel event, which OnAuxDataChannel handles by
                // label.
                if (LanguagePrimitives.HashCompare.GenericLessThanIntrinsic<string>(this.model.ddf.PublicStr, this.peer.dbx.Id))
                {
                    PrintfFormat<FSharpFunc<int, Unit>, TextWriter, Unit, Unit, int> x =
                        new PrintfFormat<FSharpFunc<int, Unit>, TextWriter, Unit, Unit, int>("Creating Aux Connection: %i");
                    PrintfModule.PrintFormatLineToTextWriter<FSharpFunc<int, Unit>>(Console.Out, x).Invoke(this.auxIndex);
                    // The second argument is true here and false for the "virtual" channel. The
                    // label is what OnAuxDataChannel later matches on.
                    FSharpAsync<RTCDataChannelBase> x2 = this.connection.CreateDataChannel("aux", true);
                    FSharpFunc<RTCDataChannelBase, FSharpAsync<FSharpOption<RTCDataChannelBase>>> f5 = new CoreState.AuxDataChannelCreated(model, peer, auxIndex, connection, onDataChannelOpen, onStrMessage);
                    result = AsyncPrimitives.MakeAsync<FSharpOption<RTCDataChannelBase>>(new CoreState.BindAuxChannel(x2, f5));
                }
                else
                {
                    // null is how F# represents None for an option, so this path yields an async
                    // whose result is None.
                    FSharpOption<RTCDataChannelBase> x3 = null;
                    result = AsyncPrimitives.MakeAsync<FSharpOption<RTCDataChannelBase>>(new CoreState.ReturnNoAuxChannel(x3));
                }
                return result;
            }
        }

        /// <summary>
        /// Completes at once with the Some channel built by VirtualChannelCreated.
        /// </summary>
        [System.Serializable]
        internal sealed class ReturnVirtualChannel : FSharpFunc<AsyncActivation<FSharpOption<RTCDataChannelBase>>, AsyncReturn>
        {
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public FSharpOption<RTCDataChannelBase> value;

            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal ReturnVirtualChannel(FSharpOption<RTCDataChannelBase> value)
            {
                this.value = value;
            }
            public override AsyncReturn Invoke(AsyncActivation<FSharpOption<RTCDataChannelBase>> ctxt)
            {
                return AsyncActivation<FSharpOption<RTCDataChannelBase>>.Success(ctxt, this.value);
            }
        }

        /// <summary>
        /// Stateless binder for the virtual path that wraps the created channel in Some. One shared
        /// Instance is reused for every call.
        /// </summary>
        [System.Serializable]
        internal sealed class VirtualChannelCreated : FSharpFunc<RTCDataChannelBase, FSharpAsync<FSharpOption<RTCDataChannelBase>>>
        {
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal VirtualChannelCreated()
            {
            }
            public override FSharpAsync<FSharpOption<RTCDataChannelBase>> Invoke(RTCDataChannelBase vDataChannel)
            {
                FSharpOption<RTCDataChannelBase> value = FSharpOption<RTCDataChannelBase>.Some(vDataChannel);
                return AsyncPrimitives.MakeAsync<FSharpOption<RTCDataChannelBase>>(new CoreState.ReturnVirtualChannel(value));
            }
            internal static readonly CoreState.VirtualChannelCreated Instance = new CoreState.VirtualChannelCreated();
        }

        /// <summary>
        /// Same bind shape as BindAuxChannel, but its binder is VirtualChannelCreated, so no ICE
        /// wait follows the virtual channel.
        /// </summary>
        [System.Serializable]
        internal sealed class BindVirtualChannel : FSharpFunc<AsyncActivation<FSharpOption<RTCDataChannelBase>>, AsyncReturn>
        {
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public FSharpAsync<RTCDataChannelBase> computation;
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public FSharpFunc<RTCDataChannelBase, FSharpAsync<FSharpOption<RTCDataChannelBase>>> binder;
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal BindVirtualChannel(FSharpAsync<RTCDataChannelBase> computation, FSharpFunc<RTCDataChannelBase, FSharpAsync<FSharpOption<RTCDataChannelBase>>> binder)
            {
                this.computation = computation;
                this.binder = binder;
            }
            public override AsyncReturn Invoke(AsyncActivation<FSharpOption<RTCDataChannelBase>> ctxt)
            {
                return AsyncPrimitives.Bind<FSharpOption<RTCDataChannelBase>, RTCDataChannelBase>(ctxt, this.computation, this.binder);
            }
        }

        /// <summary>
        /// Yields the stored option immediately. CreateVirtualChannel passes None when this side
        /// does not open the virtual channel.
        /// </summary>
        [System.Serializable]
        internal sealed class ReturnNoVirtualChannel : FSharpFunc<AsyncActivation<FSharpOption<RTCDataChannelBase>>, AsyncReturn>
        {
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public FSharpOption<RTCDataChannelBase> value;
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal ReturnNoVirtualChannel(FSharpOption<RTCDataChannelBase> value)
            {
                this.value = value;
            }
            public override AsyncReturn Invoke(AsyncActivation<FSharpOption<RTCDataChannelBase>> ctxt)
            {
                return AsyncActivation<FSharpOption<RTCDataChannelBase>>.Success(ctxt, this.value);
            }
        }

        /// <summary>
        /// Virtual counterpart of CreateAuxChannel with less state. It only needs the model and
        /// peer for the tie-break and the connection to open the channel.
        /// </summary>
        [System.Serializable]
        internal sealed class CreateVirtualChannel : FSharpFunc<Unit, FSharpAsync<FSharpOption<RTCDataChannelBase>>>
        {
            public CoreModel model;
            public Peer peer;
            public IRTCPeerConnection connection;
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal CreateVirtualChannel(CoreModel model, Peer peer, IRTCPeerConnection connection)
            {
                this.model = model;
                this.peer = peer;
                this.connection = connection;
            }
            public override FSharpAsync<FSharpOption<RTCDataChannelBase>> Invoke(Unit unitVar)
            {
                FSharpAsync<FSharpOption<RTCDataChannelBase>> result;
                // Same ordering test as the aux path, so for a given model and peer this side
                // opens both channels or neither.
                if (LanguagePrimitives.HashCompare.GenericLessThanIntrinsic<string>(this.model.ddf.PublicStr, this.peer.dbx.Id))
                {
                    FSharpAsync<RTCDataChannelBase> x = this.connection.CreateDataChannel("virtual", false);
                    FSharpFunc<RTCDataChannelBase, FSharpAsync<FSharpOption<RTCDataChannelBase>>> f3 = CoreState.VirtualChannelCreated.Instance;
                    result = AsyncPrimitives.MakeAsync<FSharpOption<RTCDataChannelBase>>(new CoreState.BindVirtualChannel(x, f3));
                }
                else
                {
                    FSharpOption<RTCDataChannelBase> x2 = null;
                    result = AsyncPrimitives.MakeAsync<FSharpOption<RTCDataChannelBase>>(new CoreState.ReturnNoVirtualChannel(x2));
                }
                return result;
            }
        }

        /// <summary>
        /// State-change handler that ignores the event value and prints a fixed line. Instance
        /// gives one shared object per type argument T.
        /// </summary>
        [System.Serializable]
        internal sealed class LogAuxStateChanged<T> : FSharpFunc<T, Unit>
        {
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal LogAuxStateChanged()
            {
            }
            public override Unit Invoke(T e)
            {
                PrintfFormat<Unit, TextWriter, Unit, Unit> aux =
                    new PrintfFormat<Unit, TextWriter, Unit, Unit, Unit>("Aux connection state changed");
                return PrintfModule.PrintFormatLineToTextWriter<Unit>(Console.Out, aux);
            }
            internal static readonly CoreState.LogAuxStateChanged<T> Instance = new CoreState.LogAuxStateChanged<T>();
        }

        /// <summary>
        /// Handler for data channels announced on an aux connection. It holds the FSharpRef to the
        /// shared AuxConnection array, so writes to its contents are seen by every closure that
        /// holds the same reference.
        /// </summary>
        [System.Serializable]
        internal sealed class OnAuxDataChannel : FSharpFunc<RTCDataChannelBase, Unit>
        {
            public PeerId peerId;
            public Peer peer;
            public FSharpRef<AuxConnection[]> auxConnections;
            public int auxIndex;
            public FSharpFunc<Unit, Unit> onDataChannelOpen;
            public FSharpFunc<string, Unit> onStrMessage;
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal OnAuxDataChannel(PeerId peerId, Peer peer, FSharpRef<AuxConnection[]> auxConnections, int auxIndex, FSharpFunc<Unit, Unit> onDataChannelOpen, FSharpFunc<string, Unit> onStrMessage)
            {
                this.peerId = peerId;
                this.peer = peer;
                this.auxConnections = auxConnections;
                this.auxIndex = auxIndex;
                this.onDataChannelOpen = onDataChannelOpen;
                this.onStrMessage = onStrMessage;
            }
            public override Unit Invoke(RTCDataChannelBase dataChannel)
            {
                // The label picks the branch: "aux", "virtual", or anything else, which is treated
                // as JSON.
                string label = dataChannel.Label;
                if (string.Equals(label, "aux"))
                {
                    AuxConnection[] contents = this.auxConnections.contents;
                    int auxIndex = this.auxIndex;
                    // The slot is replaced rather than mutated. The new AuxConnection copies dbt,
                    // dbv and dbw from the current slot and puts the channel in the second field,
                    // dbu.
                    AuxConnection auxConnection = this.auxConnections.contents[this.auxIndex];
                    contents[auxIndex] = new AuxConnection(auxConnection.dbt, FSharpOption<RTCDataChannelBase>.Some(dataChannel), auxConnection.dbv, auxConnection.dbw);
                    // Handlers are set before the state check, so a channel that opens after this
                    // point still raises onDataChannelOpen.
                    dataChannel.OnOpen = this.onDataChannelOpen;
                    dataChannel.OnStringMessage = this.onStrMessage;
                    RTCDataChannelState readyState = dataChannel.ReadyState;
                    RTCDataChannelState x = RTCDataChannelState.Open;
                    // An open event raised before OnOpen was set would not reach the handler. When
                    // the channel is already open, the handler is therefore called directly with a
                    // null unit argument.
                    if (readyState.Equals(x, LanguagePrimitives.GenericEqualityComparer))
                    {
                        dataChannel.OnOpen.Invoke(null);
                    }
                    PrintfFormat<Unit, TextWriter, Unit, Unit> aux =
                        new PrintfFormat<Unit, TextWriter, Unit, Unit, Unit>("Created or Received Aux Connection");
                    return PrintfModule.PrintFormatLineToTextWriter<Unit>(Console.Out, aux);
                }
                else if (string.Equals(label, "virtual"))
                {
                    AuxConnection[] contents2 = this.auxConnections.contents;
                    int auxIndex = this.auxIndex;
                    AuxConnection auxConnection = this.auxConnections.contents[this.auxIndex];
                    // Stores the channel in the third field, dbv, and keeps the other three fields
                    // of the slot.
                    contents2[auxIndex] = new AuxConnection(auxConnection.dbt, auxConnection.dbu, FSharpOption<RTCDataChannelBase>.Some(dataChannel), auxConnection.dbw);
                    // Slots work in pairs, and index is the even member of the pair that holds
                    // auxIndex. For example, auxIndex 5 gives 5 - 1 = 4, so slots 4 and 5 are
                    // checked; auxIndex 4 gives 4 - 0 = 4.
                    int index = this.auxIndex - this.auxIndex % 2;
                    // The virtual manager is added only when both slots of the pair are Connected
                    // and both hold a virtual channel. Otherwise nothing is dispatched from here.
                    if (this.auxConnections.contents[index].dbw == ConnectionStatus.Connected && this.auxConnections.contents[index].dbv != null && this.auxConnections.contents[index + 1].dbw == ConnectionStatus.Connected && this.auxConnections.contents[index + 1].dbv != null)
                    {
                        return CoreState.dispatch.Invoke(CoreMsg.NewAddVirtualManagerToPeer(index, this.peerId.Id));
                    }
                    else
                    {
                        return null;
                    }
                }
                else
                {
                    // Any other label is decoded as a PeerDataChannelMsg with Thoth.Json.Net,
                    // using the default case strategy and the Config.extra coders.
                    FSharpOption<Thoth.Json.Net.CaseStrategy> caseStrategy = null;
                    FSharpOption<Thoth.Json.Net.ExtraCoders> extra = FSharpOption<Thoth.Json.Net.ExtraCoders>.Some(Config.extra);
                    FSharpResult<PeerDataChannelMsg, string> result = Thoth.Json.Net.Decode.fromString<PeerDataChannelMsg>(Thoth.Json.Net.Decode.Auto.generateDecoder<PeerDataChannelMsg>(caseStrategy, extra), label);
                    // A label that fails to decode is dropped without a log line, and the channel
                    // gets no handlers.
                    if (result.IsError)
                    {
                        return null;
                    }
                    else
                    {
                        PeerDataChannelMsg msg = result.ResultValue;
                        // The decoded message is dispatched together with the peer's dbx and the
                        // channel itself, so whatever handles it can use the channel.
                        CoreMsg actMsg = CoreMsg.NewPeerDataChannelMsg(this.peer.dbx, dataChannel, msg);
                        return CoreState.dispatch.Invoke(actMsg);
                    }
                }
            }
        }

        /// <summary>
        /// Relays each local ICE candidate of an aux connection to the peer through peer.dcb. Each
        /// message is wrapped as an AuxMessage tagged with auxIndex.
        /// </summary>
        [System.Serializable]
        internal sealed class OnAuxIceCandidate : FSharpFunc<RTCPeerConnectionIceEvent, Unit>
        {
            public CoreModel model;
            public Peer peer;
            public int auxIndex;
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal OnAuxIceCandidate(CoreModel model, Peer peer, int auxIndex)
            {
                this.model = model;
                this.peer = peer;
                this.auxIndex = auxIndex;
            }
            public override Unit Invoke(RTCPeerConnectionIceEvent iceCanidate)
            {
                PrintfFormat<FSharpFunc<RTCPeerConnectionIceEvent, Unit>, TextWriter, Unit, Unit, RTCPeerConnectionIceEvent> printfFormat =
                    new PrintfFormat<FSharpFunc<RTCPeerConnectionIceEvent, Unit>, TextWriter, Unit, Unit, RTCPeerConnectionIceEvent>("Sending Aux Ice Candidate: %A");
                PrintfModule.PrintFormatLineToTextWriter<FSharpFunc<RTCPeerConnectionIceEvent, Unit>>(Console.Out, printfFormat).Invoke(iceCanidate);
                // An event with no candidate sends nothing; only the log line above is written. In
                // WebRTC such an event marks the end of gathering.
                FSharpOption<RTCIceCandidate> candidate = iceCanidate.Candidate;
                if (candidate != null)
                {
                    FSharpOption<RTCIceCandidate> x1 = candidate;
                    RTCIceCandidate candidate2 = x1.Value;
                    // Requires peer.dcb to be Some, since .Value on None throws. The message is
                    // sent with model.ddf.Private as its first argument.
                    this.peer.dcb.Value.SendPeerMsg(this.model.ddf.Private, PeerMsg.NewAuxMessage(this.auxIndex, AuxMessage.NewCandidate(candidate2)));
                    return null;
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Completes at once with the AuxConnection that BuildAuxConnection constructed.
        /// </summary>
        [System.Serializable]
        internal sealed class ReturnAuxConnection : FSharpFunc<AsyncActivation<AuxConnection>, AsyncReturn>
        {
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public AuxConnection value;
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal ReturnAuxConnection(AuxConnection value)
            {
                this.value = value;
            }
            public override AsyncReturn Invoke(AsyncActivation<AuxConnection> ctxt)
            {
                return AsyncActivation<AuxConnection>.Success(ctxt, this.value);
            }
        }

        [System.Serializable]
        internal sealed partial class BuildAuxConnection : FSharpFunc<FSharpOption<RTCDataChannelBase>, FSharpAsync<AuxConnection>>
        {
            public PeerId peerId;
            public CoreModel model;
            public Peer peer;
            /// <summary>
            /// The shared slot array is handed on to the data-channel handler so it can write
            /// received channels into slot auxIndex.
            /// </summary>
            public FSharpRef<AuxConnection[]> auxConnections;
            public int auxIndex;
            public IRTCPeerConnection connection;
            public FSharpFunc<Unit, Unit> onDataChannelOpen;
            public FSharpFunc<string, Unit> onStrMessage;
            /// <summary>
            /// Goes into the second field of the returned AuxConnection, the same field
            /// OnAuxDataChannel fills for a received "aux" channel. It is None when this side did
            /// not open one.
            /// </summary>
            public FSharpOption<RTCDataChannelBase> dataChannel;
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal BuildAuxConnection(PeerId peerId, CoreModel model, Peer peer, FSharpRef<AuxConnection[]> auxConnections, int auxIndex, IRTCPeerConnection connection, FSharpFunc<Unit, Unit> onDataChannelOpen, FSharpFunc<string, Unit> onStrMessage, FSharpOption<RTCDataChannelBase> dataChannel)
            {
                this.peerId = peerId;
                this.model = model;
                this.peer = peer;
                this.auxConnections = auxConnections;
                this.auxIndex = auxIndex;
                this.connection = connection;
                this.onDataChannelOpen = onDataChannelOpen;
                this.onStrMessage = onStrMessage;
                this.dataChannel = dataChannel;
            }
            /// <summary>
            /// The returned AuxConnection holds connection, dataChannel, virtualDataChannel and
            /// NotConnected in that order. This matches the fields dbt, dbu, dbv and dbw that
            /// OnAuxDataChannel reads and rewrites.
            /// </summary>
            public override FSharpAsync<AuxConnection> Invoke(FSharpOption<RTCDataChannelBase> virtualDataChannel)
            {
                // Handlers are attached once both channel opens are done; each carries auxIndex so its
                // events reach this slot. The connection starts as NotConnected.
                this.connection.OnDataChannel = auxDataChannelReceived(peerId, peer, auxConnections, auxIndex, onDataChannelOpen, onStrMessage);
                // Candidate events are sent with this slot's auxIndex, using the model and peer
                // captured here.
                this.connection.OnIceCandidate = auxIceCandidateFound(model, peer, auxIndex);
                this.connection.OnConnectionStateChange = auxConnectionStateChanged<Unit>();
                // The finished value is wrapped as an async that completes immediately, so it fits
                // the surrounding bind chain.
                return AsyncPrimitives.MakeAsync<AuxConnection>(new CoreState.ReturnAuxConnection(new AuxConnection(connection, dataChannel, virtualDataChannel, ConnectionStatus.NotConnected)));
            }
        }
    }
}
