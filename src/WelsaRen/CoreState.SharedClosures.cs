using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Shared;
using Shared.BridgeMessages;
using Shared.RTC;
using static Shared.Client;
using static WelsaRen.CoreTypes;
using static WelsaRen.WebRTC;

namespace WelsaRen
{
    /// <summary>
    /// Closures and functions the other CoreState files call and no file holds, written in their
    /// shapes: the start-up commands, the peer handshake steps, the hub's retry policy, the
    /// handlers of the main data channel's events and the aux connection helpers.
    /// </summary>
    public static partial class CoreState
    {
        // ------------------------------------------------------------------ start-up

        /// <summary>
        /// The first command of init: it keeps dispatch for the code outside the update loop and
        /// starts the 30 s hub check.
        /// </summary>
        internal static FSharpFunc<FSharpFunc<CoreMsg, Unit>, Unit> startupSub =>
            FSharpFunc<FSharpFunc<CoreMsg, Unit>, Unit>.FromConverter(d =>
            {
                dispatch = d;
                return d.Invoke(CoreMsg.CheckHubStatus);
            });

        /// <summary>Asks the server for its API version (CheckApiVersion).</summary>
        internal static FSharpFunc<Unit, FSharpAsync<CoreMsg>> connectToServer =>
            FSharpFunc<Unit, FSharpAsync<CoreMsg>>.FromConverter(_ => CheckApiVersion());

        internal static FSharpFunc<int, int> connectRetryHandler => FSharpFunc<int, int>.FromConverter(ReconnectDelay);

        internal static FSharpFunc<int, int> keySeedRetryHandler => FSharpFunc<int, int>.FromConverter(ReconnectDelay);

        /// <summary>
        /// Derives the public key from the stored key seed and puts the whole key pair into the
        /// model; the device is known to peers and the bridge by that public key.
        /// </summary>
        [Serializable]
        internal sealed class FetchAppNameAndKeySeed : FSharpFunc<Unit, FSharpAsync<CoreMsg>>
        {
            public CoreTypes.Dependencies dependencies;
            public byte[] keySeedBytes;

            internal FetchAppNameAndKeySeed(CoreTypes.Dependencies dependencies, byte[] keySeedBytes)
            {
                this.dependencies = dependencies;
                this.keySeedBytes = keySeedBytes;
            }

            public override FSharpAsync<CoreMsg> Invoke(Unit unitVar)
            {
                byte[] seed = keySeedBytes;
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Bind(DependenciesImplementation.ed25519.GetPublicKey(seed), FSharpFunc<byte[], FSharpAsync<CoreMsg>>.FromConverter(publicKey =>
                {
                    KeyPair keyPair = new KeyPair(seed, Security.ToURIBase64(seed), publicKey, Security.ToURIBase64(publicKey));
                    CoreMsg msg = CoreMsg.NewAsyncUpdate(FSharpFunc<CoreModel, Tuple<CoreModel, FSharpList<FSharpFunc<FSharpFunc<CoreMsg, Unit>, Unit>>>>.FromConverter(model =>
                        Tuple.Create(new CoreModel(keyPair, model.ddg, model.ddh, model.ddi, model.ddj, model.ddk, model.ddl, model.ddm, model.ddn, model.ddo, model.ddp, model.ddq, model.ddr, model.dds, model.ddt, model.ddu, model.ddv, model.ddw),
                            FSharpList<FSharpFunc<FSharpFunc<CoreMsg, Unit>, Unit>>.Empty)));
                    return ExtraTopLevelOperators.DefaultAsyncBuilder.Return(msg);
                }));
            }
        }

        /// <summary>
        /// The path resolver of the VFS: the mounts are made by UpdateMYFS and the login, so a
        /// path needs nothing more before it is listed.
        /// </summary>
        internal static FSharpFunc<Dependencies.VFS, FSharpFunc<string, FSharpFunc<bool, FSharpAsync<Unit>>>> createVFsPeerHandler =>
            FSharpFunc<Dependencies.VFS, FSharpFunc<string, FSharpFunc<bool, FSharpAsync<Unit>>>>.FromConverter(vfs =>
                FSharpFunc<string, FSharpFunc<bool, FSharpAsync<Unit>>>.FromConverter(path =>
                    FSharpFunc<bool, FSharpAsync<Unit>>.FromConverter(refresh => ExtraTopLevelOperators.DefaultAsyncBuilder.Zero())));

        /// <summary>Reconnects to the bridge hub every 5 s, for as long as it takes.</summary>
        internal sealed class WebSocketRetryPolicy : IRetryPolicy
        {
            public TimeSpan? NextRetryDelay(RetryContext retryContext) => TimeSpan.FromSeconds(5);
        }

        /// <summary>
        /// One pass of the search mailbox: takes the next (search string, callback), keeps the
        /// search string and runs the callback.
        /// </summary>
        internal static FSharpAsync<Unit> awaitState(FSharpMailboxProcessor<Tuple<string, FSharpFunc<Unit, Unit>>> mailbox, FSharpRef<string> currentSearchString) =>
            ExtraTopLevelOperators.DefaultAsyncBuilder.Bind(mailbox.Receive(null), FSharpFunc<Tuple<string, FSharpFunc<Unit, Unit>>, FSharpAsync<Unit>>.FromConverter(request =>
            {
                currentSearchString.contents = request.Item1;
                request.Item2.Invoke(null);
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
            }));

        // ------------------------------------------------------------------ signalling

        /// <summary>
        /// Queues a description for a peer not known yet; it takes the place of an earlier queued
        /// description, the queued candidates stay.
        /// </summary>
        [Serializable]
        internal sealed class QueueDescription : FSharpFunc<FSharpOption<FSharpList<ClientBridgeMsg>>, FSharpOption<FSharpList<ClientBridgeMsg>>>
        {
            public PeerId peerId;
            public RTCSessionDescription description;

            internal QueueDescription(PeerId peerId, RTCSessionDescription description)
            {
                this.peerId = peerId;
                this.description = description;
            }

            public override FSharpOption<FSharpList<ClientBridgeMsg>> Invoke(FSharpOption<FSharpList<ClientBridgeMsg>> v)
            {
                FSharpList<ClientBridgeMsg> rest = v == null ? FSharpList<ClientBridgeMsg>.Empty : ListModule.Filter(FSharpFunc<ClientBridgeMsg, bool>.FromConverter(m => m.Tag != ClientBridgeMsg.Tags.ReceivedDescription), v.Value);
                return FSharpOption<FSharpList<ClientBridgeMsg>>.Some(FSharpList<ClientBridgeMsg>.Cons(ClientBridgeMsg.NewReceivedDescription(peerId, description), rest));
            }
        }

        /// <summary>Applies a peer's answer to the offer this side made.</summary>
        [Serializable]
        internal sealed class SetRemoteAnswer : FSharpFunc<FSharpFunc<CoreMsg, Unit>, Unit>
        {
            public RTCSessionDescription description;
            public Peer peer;

            internal SetRemoteAnswer(RTCSessionDescription description, Peer peer)
            {
                this.description = description;
                this.peer = peer;
            }

            public override Unit Invoke(FSharpFunc<CoreMsg, Unit> dispatch)
            {
                FSharpAsync<Unit> apply = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(new IceGatheredBody(description, peer));
                FSharpAsync.Start(ExtraTopLevelOperators.DefaultAsyncBuilder.TryWith(apply, FSharpFunc<Exception, FSharpAsync<Unit>>.FromConverter(exn =>
                {
                    logError("remote answer", exn);
                    dispatch.Invoke(CoreMsg.NewBridgeMsg(ClientBridgeMsg.NewPeerDisconnected(peer.dbx)));
                    return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
                })), null);
                return null;
            }
        }

        /// <summary>Once the local answer is set, it goes to the peer through the bridge.</summary>
        [Serializable]
        internal sealed class AfterLocalAnswerSet : FSharpFunc<Unit, FSharpAsync<CoreMsg>>
        {
            public Peer peer;
            public RTCSessionDescription answer;

            internal AfterLocalAnswerSet(Peer peer, RTCSessionDescription answer)
            {
                this.peer = peer;
                this.answer = answer;
            }

            public override FSharpAsync<CoreMsg> Invoke(Unit unitVar) =>
                ExtraTopLevelOperators.DefaultAsyncBuilder.Return(CoreMsg.NewBridgeMsg(ClientBridgeMsg.NewSendDescription(peer.dbx, answer)));
        }

        [Serializable]
        internal sealed class BindLocalAnswerSet : FSharpFunc<AsyncActivation<CoreMsg>, AsyncReturn>
        {
            public FSharpAsync<Unit> computation;
            public FSharpFunc<Unit, FSharpAsync<CoreMsg>> binder;

            internal BindLocalAnswerSet(FSharpAsync<Unit> computation, FSharpFunc<Unit, FSharpAsync<CoreMsg>> binder)
            {
                this.computation = computation;
                this.binder = binder;
            }

            public override AsyncReturn Invoke(AsyncActivation<CoreMsg> ctxt) => AsyncPrimitives.Bind(ctxt, computation, binder);
        }

        /// <summary>
        /// The command that follows a peer's arrival in the model: the peer's connection and
        /// channel handlers are set up, and the side that made the "main" channel (the one whose
        /// own key is lower, see createPeer) makes the offer and sends it through the bridge.
        /// </summary>
        [Serializable]
        internal sealed class aap : FSharpFunc<FSharpFunc<CoreMsg, Unit>, Unit>
        {
            public CoreModel model;
            public PeerId peerId;
            public Peer peer;

            internal aap(CoreModel model, PeerId peerId, Peer peer)
            {
                this.model = model;
                this.peerId = peerId;
                this.peer = peer;
            }

            public override Unit Invoke(FSharpFunc<CoreMsg, Unit> dispatch)
            {
                setupAndStart(model, peerId, peer).Invoke(dispatch);
                if (peer.dcb != null && peer.dca.SignalingState.Equals(RTCSignalingState.Stable))
                {
                    FSharpAsyncBuilder builder = ExtraTopLevelOperators.DefaultAsyncBuilder;
                    FSharpAsync<Unit> offer = builder.Bind(peer.dca.CreateOffer(), FSharpFunc<RTCSessionDescription, FSharpAsync<Unit>>.FromConverter(description =>
                        builder.Bind(peer.dca.SetLocalDescription(description), FSharpFunc<Unit, FSharpAsync<Unit>>.FromConverter(_ =>
                        {
                            dispatch.Invoke(CoreMsg.NewBridgeMsg(ClientBridgeMsg.NewSendDescription(peer.dbx, description)));
                            return builder.Zero();
                        }))));
                    FSharpAsync.Start(builder.TryWith(offer, FSharpFunc<Exception, FSharpAsync<Unit>>.FromConverter(exn =>
                        builder.Bind(errorHandler(peer, exn), FSharpFunc<CoreMsg, FSharpAsync<Unit>>.FromConverter(msg =>
                        {
                            dispatch.Invoke(msg);
                            return builder.Zero();
                        })))), null);
                }
                return null;
            }
        }

        /// <summary>A peer already connected with an open channel is used as it is.</summary>
        [Serializable]
        internal sealed class ReuseConnectedPeer : FSharpFunc<Unit, FSharpAsync<Peer>>
        {
            public Peer value;

            internal ReuseConnectedPeer(Peer value)
            {
                this.value = value;
            }

            public override FSharpAsync<Peer> Invoke(Unit unitVar) => returnPeer(value);
        }

        /// <summary>A new peer: its connection is made (createPeer).</summary>
        [Serializable]
        internal sealed class ConnectNewPeer : FSharpFunc<Unit, FSharpAsync<Peer>>
        {
            public CoreModel model;
            public FSharpSet<Guid> permissions;
            public PeerId peerId;

            internal ConnectNewPeer(CoreModel model, FSharpSet<Guid> permissions, PeerId peerId)
            {
                this.model = model;
                this.permissions = permissions;
                this.peerId = peerId;
            }

            public override FSharpAsync<Peer> Invoke(Unit unitVar) => createPeer(model, permissions, peerId);
        }

        internal static void closeConnection(IRTCPeerConnection connection) => connection.Dispose();

        // ------------------------------------------------------------------ main data channel

        /// <summary>Each text message of a peer's main channel is read as a signed PeerMsg.</summary>
        [Serializable]
        internal sealed class MessageReceived : FSharpFunc<Unit, FSharpAsync<Unit>>
        {
            public Peer peer;
            public FSharpFunc<CoreMsg, Unit> dispatch;
            public string message;

            internal MessageReceived(Peer peer, FSharpFunc<CoreMsg, Unit> dispatch, string message)
            {
                this.peer = peer;
                this.dispatch = dispatch;
                this.message = message;
            }

            public override FSharpAsync<Unit> Invoke(Unit unitVar) => onNewMessage(peer, dispatch, message);
        }

        /// <summary>A change of the peer's connection or main channel: its state is looked at again.</summary>
        [Serializable]
        internal sealed class PeerHandler<TMsg> : FSharpFunc<TMsg, Unit>
        {
            public Peer peer;
            public FSharpFunc<CoreMsg, Unit> dispatch;

            internal PeerHandler(Peer peer, FSharpFunc<CoreMsg, Unit> dispatch)
            {
                this.peer = peer;
                this.dispatch = dispatch;
            }

            public override Unit Invoke(TMsg _arg) => dispatch.Invoke(CoreMsg.NewRTCConfigMsg(RTCConfigMsg.NewConnectionStateChanged(peer.dbx)));
        }

        /// <summary>The peer's main channel opened: the peer can be greeted.</summary>
        [Serializable]
        internal sealed class PeerFilesHandler<TMsg> : FSharpFunc<TMsg, Unit>
        {
            public Peer peer;
            public FSharpFunc<CoreMsg, Unit> dispatch;

            internal PeerFilesHandler(Peer peer, FSharpFunc<CoreMsg, Unit> dispatch)
            {
                this.peer = peer;
                this.dispatch = dispatch;
            }

            public override Unit Invoke(TMsg _arg) => dispatch.Invoke(CoreMsg.NewRTCConfigMsg(RTCConfigMsg.NewDataChannelOpened(peer.dbx)));
        }

        internal static FSharpFunc<TMsg, Unit> peerMsg<TMsg>(Peer peer, FSharpFunc<CoreMsg, Unit> dispatch) => createPeerHandler<TMsg>(peer, dispatch);

        internal static FSharpFunc<TMsg, Unit> peerOpenMsg<TMsg>(Peer peer, FSharpFunc<CoreMsg, Unit> dispatch) => peerFilesHandler<TMsg>(peer, dispatch);

        /// <summary>Once gathering is over, the remote description is applied.</summary>
        internal static FSharpAsync<Unit> afterIceGathered(RTCSessionDescription description, Peer peer) => peer.dca.SetRemoteDescription(description);

        internal static FSharpAsync<Unit> sdpExceptionHandler(Peer peer, FSharpFunc<CoreMsg, Unit> dispatch, Exception exn)
        {
            logError("session description", exn);
            dispatch.Invoke(CoreMsg.NewBridgeMsg(ClientBridgeMsg.NewPeerDisconnected(peer.dbx)));
            return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
        }

        internal static FSharpAsync<Unit> exceptionHandler(Exception exn)
        {
            logError("peer message", exn);
            return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
        }

        /// <summary>The peer's greeting: its config is read off the Hello.</summary>
        internal static Tuple<CoreModel, FSharpList<FSharpFunc<FSharpFunc<CoreMsg, Unit>, Unit>>> peerHelloUpdate(PeerId peerId, PeerMsg msg, CoreModel model, Unit unitVar) =>
            hello(peerId, ((PeerMsg.Hello)msg).item, model);

        /// <summary>A peer's answer to a call of its API: the waiting callback gets it.</summary>
        internal static Tuple<CoreModel, FSharpList<FSharpFunc<FSharpFunc<CoreMsg, Unit>, Unit>>> peerResponseUpdate(PeerMsg msg, CoreModel model, Unit unitVar)
        {
            PeerMsg.Response response = (PeerMsg.Response)msg;
            return CoreState.response(response._result, response._callBackId, model);
        }

        internal static Tuple<CoreModel, FSharpList<FSharpFunc<FSharpFunc<CoreMsg, Unit>, Unit>>> peerAuxMessageUpdate(PeerId peerId, CoreModel model, AuxMessage msg, int auxIndex, Peer peer, Unit unitVar) =>
            auxMessage(peerId, model, msg, auxIndex, peer);

        /// <summary>The ping of EstablishP2P: a peer that answers stays.</summary>
        [Serializable]
        internal sealed class PingPeer : FSharpFunc<Unit, FSharpAsync<CoreMsg>>
        {
            public Peer peer;

            internal PingPeer(Peer peer)
            {
                this.peer = peer;
            }

            public override FSharpAsync<CoreMsg> Invoke(Unit unitVar) =>
                ExtraTopLevelOperators.DefaultAsyncBuilder.Bind(peer.dcc.Ping.Invoke(null), new PingSucceeded());
        }

        // ------------------------------------------------------------------ aux connections

        /// <summary>An aux channel opened: reported as Opened (CoreState.AuxOfferAnswer afterClientConnectHandlerM).</summary>
        internal static FSharpFunc<Unit, Unit> auxDataChannelOpened(PeerId peerId, int auxIndex) => afterClientConnectHandlerM(peerId, auxIndex);

        /// <summary>The peer's "Connected" on an aux channel (CoreState.AuxOfferAnswer afterDataChannelM).</summary>
        internal static FSharpFunc<string, Unit> auxStrMessageReceived(PeerId peerId, int auxIndex) => afterDataChannelM(peerId, auxIndex);

        internal static FSharpAsync<FSharpOption<RTCDataChannelBase>> openAuxDataChannel(CoreModel model, Peer peer, int auxIndex, IRTCPeerConnection connection, FSharpFunc<Unit, Unit> onDataChannelOpen, FSharpFunc<string, Unit> onStrMessage) =>
            ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(new CreateAuxChannel(model, peer, auxIndex, connection, onDataChannelOpen, onStrMessage));

        internal static FSharpAsync<FSharpOption<RTCDataChannelBase>> openVirtualDataChannel(CoreModel model, Peer peer, IRTCPeerConnection connection) =>
            ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(new CreateVirtualChannel(model, peer, connection));

        internal static FSharpFunc<RTCDataChannelBase, Unit> auxDataChannelReceived(PeerId peerId, Peer peer, FSharpRef<AuxConnection[]> auxConnections, int auxIndex, FSharpFunc<Unit, Unit> onDataChannelOpen, FSharpFunc<string, Unit> onStrMessage) =>
            new OnAuxDataChannel(peerId, peer, auxConnections, auxIndex, onDataChannelOpen, onStrMessage);

        internal static FSharpFunc<RTCPeerConnectionIceEvent, Unit> auxIceCandidateFound(CoreModel model, Peer peer, int auxIndex) =>
            new OnAuxIceCandidate(model, peer, auxIndex);

        internal static FSharpFunc<T, Unit> auxConnectionStateChanged<T>() => LogAuxStateChanged<T>.Instance;

        /// <summary>
        /// The aux answer is set as the aux connection's local description, then sent to the peer
        /// over the main channel (CoreState.PeerRequests SetLocalDesc, SendAuxDescription).
        /// </summary>
        internal static FSharpAsync<Unit> onAuxAnswer(CoreModel model, int auxIndex, Peer peer, RTCSessionDescription answer) =>
            new SetLocalDesc(model, auxIndex, peer).Invoke(answer);

        internal static FSharpAsync<Unit> onAuxAnswerError(Exception exn)
        {
            logError("aux answer", exn);
            return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
        }

        internal static FSharpAsync<Unit> onAuxRemoteDescriptionError(Exception exn)
        {
            logError("aux remote description", exn);
            return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
        }

        // ------------------------------------------------------------------ transfers

        /// <summary>The flush was reported: nothing is counted until the next flush point is set.</summary>
        [Serializable]
        internal sealed class ResetFlushCounters : FSharpFunc<Unit, FSharpAsync<Unit>>
        {
            public FSharpRef<long> bytesWritten;
            public FSharpRef<long> flushAt;

            internal ResetFlushCounters(FSharpRef<long> bytesWritten, FSharpRef<long> flushAt)
            {
                this.bytesWritten = bytesWritten;
                this.flushAt = flushAt;
            }

            public override FSharpAsync<Unit> Invoke(Unit unitVar) =>
                thenResetFlush(ExtraTopLevelOperators.DefaultAsyncBuilder.Zero(), bytesWritten, flushAt);
        }

        /// <summary>One pass of the receive loop (LoopBody).</summary>
        internal static FSharpAsync<Unit> receiveChunk(RTCDataChannelBase dataChannel, FSharpRef<long> totalBytesRead, Streams.IStream writeFileStream, FSharpMailboxProcessor<Tuple<FSharpFunc<Unit, Unit>, FSharpValueOption<ReadOnlyMemory<byte>>>> inbox, FSharpRef<long> bytesWritten, FSharpRef<long> flushAt, FSharpRef<bool> running) =>
            new LoopBody(dataChannel, totalBytesRead, writeFileStream, inbox, bytesWritten, flushAt, running).Invoke(null);

        /// <summary>The mailbox body that writes the received chunks into the file (sendFile's loop).</summary>
        internal static FSharpFunc<FSharpMailboxProcessor<Tuple<FSharpFunc<Unit, Unit>, FSharpValueOption<ReadOnlyMemory<byte>>>>, FSharpAsync<Unit>> receiveFileChunks(RTCDataChannelBase dataChannel, FSharpRef<long> totalBytesRead, Streams.IStream writeFileStream) =>
            FSharpFunc<FSharpMailboxProcessor<Tuple<FSharpFunc<Unit, Unit>, FSharpValueOption<ReadOnlyMemory<byte>>>>, FSharpAsync<Unit>>.FromConverter(inbox =>
                sendFile(dataChannel, totalBytesRead, writeFileStream, inbox));

        internal static FSharpAsync<Unit> handleError(Exception exn)
        {
            logError("serve request", exn);
            return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
        }

        /// <summary>Without the permission a stream that reads and writes nothing stands in.</summary>
        internal static FSharpFunc<Unit, FSharpAsync<Streams.IStream>> noReadFileStream => FSharpFunc<Unit, FSharpAsync<Streams.IStream>>.FromConverter(createStream);

        internal static FSharpFunc<Unit, FSharpAsync<Streams.IStream>> noWriteFileStream => FSharpFunc<Unit, FSharpAsync<Streams.IStream>>.FromConverter(createStream);

        /// <summary>The read side of a transfer: serves the peer's read requests.</summary>
        [Serializable]
        internal sealed class ResolveRead : FSharpFunc<Unit, FSharpAsync<Unit>>
        {
            public NetworkStream writeNetworkStream;
            public Streams.IStream readFileStream;
            public FSharpMailboxProcessor<FSharpOption<OpRequest>> inbox;
            public Memory<byte>[] buffers;

            internal ResolveRead(NetworkStream writeNetworkStream, Streams.IStream readFileStream, FSharpMailboxProcessor<FSharpOption<OpRequest>> inbox, Memory<byte>[] buffers)
            {
                this.writeNetworkStream = writeNetworkStream;
                this.readFileStream = readFileStream;
                this.inbox = inbox;
                this.buffers = buffers;
            }

            public override FSharpAsync<Unit> Invoke(Unit unitVar) => serveRequests(writeNetworkStream, readFileStream, inbox, buffers);
        }

        /// <summary>Completes once the data channel is open.</summary>
        [Serializable]
        internal sealed class WaitForChannelOpen : FSharpFunc<Tuple<FSharpFunc<Unit, Unit>, FSharpFunc<Exception, Unit>, FSharpFunc<OperationCanceledException, Unit>>, Unit>
        {
            public RTCDataChannelBase dataChannel;

            internal WaitForChannelOpen(RTCDataChannelBase dataChannel)
            {
                this.dataChannel = dataChannel;
            }

            public override Unit Invoke(Tuple<FSharpFunc<Unit, Unit>, FSharpFunc<Exception, Unit>, FSharpFunc<OperationCanceledException, Unit>> continuations)
            {
                FSharpFunc<Unit, Unit> success = continuations.Item1;
                int done = 0;
                dataChannel.OnOpen = FSharpFunc<Unit, Unit>.FromConverter(_ =>
                {
                    if (Interlocked.Exchange(ref done, 1) == 0)
                    {
                        success.Invoke(null);
                    }
                    return null;
                });
                if (dataChannel.ReadyState.Equals(RTCDataChannelState.Open) && Interlocked.Exchange(ref done, 1) == 0)
                {
                    success.Invoke(null);
                }
                return null;
            }
        }

        [Serializable]
        internal sealed class BindChannelOpen : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
        {
            public FSharpAsync<FSharpAsync<Unit>> computation;
            public FSharpFunc<FSharpAsync<Unit>, FSharpAsync<Unit>> binder;

            internal BindChannelOpen(FSharpAsync<FSharpAsync<Unit>> computation, FSharpFunc<FSharpAsync<Unit>, FSharpAsync<Unit>> binder)
            {
                this.computation = computation;
                this.binder = binder;
            }

            public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt) => AsyncPrimitives.Bind(ctxt, computation, binder);
        }

        /// <summary>
        /// Once the channel is open the transfer it names runs; it ends when the channel closes.
        /// </summary>
        [Serializable]
        internal sealed class TransferWhenOpen : FSharpFunc<FSharpAsync<Unit>, FSharpAsync<Unit>>
        {
            public PeerId peerId;
            public RTCDataChannelBase dataChannel;
            public CoreModel model;
            public TransferRequest transferRequest;

            internal TransferWhenOpen(PeerId peerId, RTCDataChannelBase dataChannel, CoreModel model, TransferRequest transferRequest)
            {
                this.peerId = peerId;
                this.dataChannel = dataChannel;
                this.model = model;
                this.transferRequest = transferRequest;
            }

            public override FSharpAsync<Unit> Invoke(FSharpAsync<Unit> channelOpen) =>
                ExtraTopLevelOperators.DefaultAsyncBuilder.Bind(channelOpen, FSharpFunc<Unit, FSharpAsync<Unit>>.FromConverter(_ =>
                    requestPathExchange(peerId, dataChannel, model, transferRequest, waitForClose(dataChannel))));
        }

        // ------------------------------------------------------------------ self-test (RunTests)

        /// <summary>Sets peerFound when the peer is one of the user's devices.</summary>
        [Serializable]
        internal sealed class CheckPeerInDevices : FSharpFunc<FSharpMap<Guid, Device>, FSharpAsync<Unit>>
        {
            public string peer;
            public FSharpRef<bool> peerFound;

            internal CheckPeerInDevices(string peer, FSharpRef<bool> peerFound)
            {
                this.peer = peer;
                this.peerFound = peerFound;
            }

            public override FSharpAsync<Unit> Invoke(FSharpMap<Guid, Device> devices)
            {
                foreach (KeyValuePair<Guid, Device> device in devices)
                {
                    if (string.Equals(device.Key.ToString().ToLower(), peer))
                    {
                        peerFound.contents = true;
                    }
                }
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
            }
        }

        /// <summary>Writes the test data into the opened file, reads it back and compares.</summary>
        [Serializable]
        internal sealed class WriteAndReadBackTestFile : FSharpFunc<Streams.IStream, FSharpAsync<TestPosition>>
        {
            public byte[] fileData;
            public FSharpRef<TestPosition> currentPosition;

            internal WriteAndReadBackTestFile(byte[] fileData, FSharpRef<TestPosition> currentPosition)
            {
                this.fileData = fileData;
                this.currentPosition = currentPosition;
            }

            public override FSharpAsync<TestPosition> Invoke(Streams.IStream stream)
            {
                FSharpAsyncBuilder builder = ExtraTopLevelOperators.DefaultAsyncBuilder;
                currentPosition.contents = TestPosition.CopyDataToFile;
                return builder.Using(stream, FSharpFunc<Streams.IStream, FSharpAsync<TestPosition>>.FromConverter(s =>
                    builder.Bind(s.WriteAsync(new ReadOnlyMemory<byte>(fileData)), FSharpFunc<Unit, FSharpAsync<TestPosition>>.FromConverter(_ =>
                        builder.Bind(s.FlushAsync(), FSharpFunc<Unit, FSharpAsync<TestPosition>>.FromConverter(__ =>
                        {
                            currentPosition.contents = TestPosition.CopyFileToData;
                            s.Position = 0L;
                            byte[] readBack = new byte[fileData.Length];
                            return builder.Bind(s.ReadAsync(new Memory<byte>(readBack)), FSharpFunc<int, FSharpAsync<TestPosition>>.FromConverter(read =>
                                builder.Return(bytesEqual(new Memory<byte>(fileData), new Memory<byte>(readBack))
                                    ? TestPosition.Finished
                                    : TestPosition.NewMemoryDifferent(fileData, readBack))));
                        }))))));
            }
        }

        /// <summary>Waits while the device is not logged in.</summary>
        [Serializable]
        internal sealed class NotLoggedIn : FSharpFunc<Unit, bool>
        {
            internal static readonly NotLoggedIn Instance = new NotLoggedIn();

            public override bool Invoke(Unit unitVar) => coreClientProxy.Model.ddo == null;
        }

        [Serializable]
        internal sealed class SleepOneSecond : FSharpFunc<Unit, FSharpAsync<Unit>>
        {
            internal static readonly SleepOneSecond Instance = new SleepOneSecond();

            public override FSharpAsync<Unit> Invoke(Unit unitVar) => FSharpAsync.Sleep(1000);
        }

        /// <summary>Loops while the flag is not set.</summary>
        [Serializable]
        internal sealed class PeerDeviceNotFound : FSharpFunc<Unit, bool>
        {
            public FSharpRef<bool> done;

            internal PeerDeviceNotFound(FSharpRef<bool> done)
            {
                this.done = done;
            }

            public override bool Invoke(Unit unitVar) => !done.contents;
        }

        [Serializable]
        internal sealed class PeerFolderNotFound : FSharpFunc<Unit, bool>
        {
            public FSharpRef<bool> done;

            internal PeerFolderNotFound(FSharpRef<bool> done)
            {
                this.done = done;
            }

            public override bool Invoke(Unit unitVar) => !done.contents;
        }

        /// <summary>Looks the peer up among the user's devices, waiting a second when it is not there.</summary>
        [Serializable]
        internal sealed class LookForPeerDevice : FSharpFunc<Unit, FSharpAsync<Unit>>
        {
            public string peer;
            public FSharpRef<bool> jobDone;

            internal LookForPeerDevice(string peer, FSharpRef<bool> jobDone)
            {
                this.peer = peer;
                this.jobDone = jobDone;
            }

            public override FSharpAsync<Unit> Invoke(Unit unitVar) =>
                ExtraTopLevelOperators.DefaultAsyncBuilder.Bind(new LookupPeer(peer, jobDone).Invoke(null), FSharpFunc<Unit, FSharpAsync<Unit>>.FromConverter(_ =>
                    jobDone.contents ? ExtraTopLevelOperators.DefaultAsyncBuilder.Zero() : FSharpAsync.Sleep(1000)));
        }

        /// <summary>Waits for the peer's test folder to show in the VFS, a second at a time.</summary>
        [Serializable]
        internal sealed class LookForPeerFolder : FSharpFunc<Unit, FSharpAsync<Unit>>
        {
            public CoreModel model;
            public string aggregateName;
            public FSharpRef<bool> aggregateDone;

            internal LookForPeerFolder(CoreModel model, string aggregateName, FSharpRef<bool> aggregateDone)
            {
                this.model = model;
                this.aggregateName = aggregateName;
                this.aggregateDone = aggregateDone;
            }

            public override FSharpAsync<Unit> Invoke(Unit unitVar) =>
                ExtraTopLevelOperators.DefaultAsyncBuilder.Bind(coreClientProxy.Model.dds.DirectoryExists(aggregateName), FSharpFunc<bool, FSharpAsync<Unit>>.FromConverter(exists =>
                {
                    aggregateDone.contents = exists;
                    return exists ? ExtraTopLevelOperators.DefaultAsyncBuilder.Zero() : FSharpAsync.Sleep(1000);
                }));
        }

        /// <summary>
        /// The device that makes the test files writes ten of them in parallel (SaveLargeFileAt) and prints
        /// where each one got to.
        /// </summary>
        [Serializable]
        internal sealed class WriteTestFiles : FSharpFunc<Unit, FSharpAsync<Unit>>
        {
            public string path;
            public string folderId;
            public Random rnd;

            internal WriteTestFiles(string path, string folderId, Random rnd)
            {
                this.path = path;
                this.folderId = folderId;
                this.rnd = rnd;
            }

            public override FSharpAsync<Unit> Invoke(Unit unitVar)
            {
                const int count = 10;
                TestPosition[] largeParResults = new TestPosition[count];
                FSharpAsync<Unit>[] runs = new FSharpAsync<Unit>[count];
                SaveLargeFileAt run = new SaveLargeFileAt(path, folderId, largeParResults);
                for (int i = 0; i < count; i++)
                {
                    largeParResults[i] = TestPosition.CreatingFile;
                    runs[i] = run.Invoke(i, randomLargeTestData(rnd, i));
                }
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Bind(FSharpAsync.Ignore(FSharpAsync.Parallel(runs)), FSharpFunc<Unit, FSharpAsync<Unit>>.FromConverter(_ =>
                {
                    for (int i = 0; i < count; i++)
                    {
                        Console.WriteLine($"Test file {i}: {largeParResults[i]}");
                    }
                    return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
                }));
            }
        }

        [Serializable]
        internal sealed class NoTestFiles : FSharpFunc<Unit, FSharpAsync<Unit>>
        {
            internal static readonly NoTestFiles Instance = new NoTestFiles();

            public override FSharpAsync<Unit> Invoke(Unit unitVar) => ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
        }

        // ------------------------------------------------------------------ generic command closures (CoreState.TimedCommand)

        [Serializable]
        internal sealed class ReturnCommand<a> : FSharpFunc<Unit, FSharpAsync<a>>
        {
            public FSharpAsync<a> aCmd;

            internal ReturnCommand(FSharpAsync<a> aCmd)
            {
                this.aCmd = aCmd;
            }

            public override FSharpAsync<a> Invoke(Unit unitVar) => aCmd;
        }

        /// <summary>The command failed: it answers its default.</summary>
        [Serializable]
        internal sealed class AnswerDefaultOnError<a> : FSharpFunc<Exception, FSharpAsync<a>>
        {
            public a defaultCmd;

            internal AnswerDefaultOnError(a defaultCmd)
            {
                this.defaultCmd = defaultCmd;
            }

            public override FSharpAsync<a> Invoke(Exception exn)
            {
                logError("command", exn);
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Return(defaultCmd);
            }
        }

        [Serializable]
        internal sealed class TryWithDefaultHandler<a> : FSharpFunc<AsyncActivation<a>, AsyncReturn>
        {
            public FSharpAsync<a> computation;
            public FSharpFunc<Exception, FSharpAsync<a>> handler;

            internal TryWithDefaultHandler(FSharpAsync<a> computation, FSharpFunc<Exception, FSharpAsync<a>> handler)
            {
                this.computation = computation;
                this.handler = handler;
            }

            public override AsyncReturn Invoke(AsyncActivation<a> ctxt) =>
                AsyncPrimitives.TryWith(ctxt, computation, FSharpFunc<Exception, FSharpOption<FSharpAsync<a>>>.FromConverter(exn => FSharpOption<FSharpAsync<a>>.Some(handler.Invoke(exn))));
        }

        // ------------------------------------------------------------------ the core as its own code sees it

        /// <summary>
        /// coreClientProxy: the running core as the code outside the update loop reaches it, over
        /// the statics the loop keeps (the current model, dispatch and the two event streams).
        /// </summary>
        internal sealed class CoreStateClient : ICoreClient<CoreModel, CoreMsg>
        {
            public CoreModel Model => currentModel;

            public IEvent<FSharpHandler<Tuple<CoreModel, CoreModel, CoreMsg>>, Tuple<CoreModel, CoreModel, CoreMsg>> Events => msgEvents.Publish;

            public IEvent<FSharpHandler<Tuple<CoreModel, Exception>>, Tuple<CoreModel, Exception>> Error => errorEvents.Publish;

            public void Dispatch(CoreMsg msg) => dispatch.Invoke(msg);

            public void Dispose()
            {
            }
        }
    }
}
