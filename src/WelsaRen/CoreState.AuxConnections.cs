/*
 * Sets up a peer's auxiliary WebRTC connections and records them in the core model. init picks how
 * many to build, runs create for each index in parallel, and stores the results in a shared
 * mutable reference. It then dispatches an async update that copies them into the peer entry.
 * create opens an aux data channel and a virtual data channel, and only then wires the
 * connection's event handlers. Those handlers receive the same shared reference, which stays empty
 * until init fills it. Small helpers wrap a channel's close event, an empty stream, a running flag
 * and a counter reset after a computation.
 */
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using static Shared.Client;
using static WelsaRen.Streams;
using System;
using static WelsaRen.WebRTC;

namespace WelsaRen
{
    using static WelsaRen.CoreTypes;

    public static partial class CoreState
    {
        /// <summary>
        /// Builds one auxiliary connection for slot auxIndex; the open and message callbacks are
        /// created once and shared by the locally opened channel and any channel the remote side
        /// announces.
        /// </summary>
        private static FSharpAsync<AuxConnection> create(PeerId peerId, CoreModel model, Peer peer, FSharpRef<AuxConnection[]> auxConnections, int auxIndex)
        {
            var builder = ExtraTopLevelOperators.DefaultAsyncBuilder;

            return builder.Delay(FuncConvert.FromFunc((Unit unitVar) =>
            {
                IRTCPeerConnection connection = createPeerConnection.Invoke(null);
                FSharpFunc<Unit, Unit> onDataChannelOpen = auxDataChannelOpened(peerId, auxIndex);
                FSharpFunc<string, Unit> onStrMessage = auxStrMessageReceived(peerId, auxIndex);

                // The aux channel open must finish before the virtual channel is opened. Either
                // result may be None, and it is stored as is.
                return builder.Bind(openAuxDataChannel(model, peer, auxIndex, connection, onDataChannelOpen, onStrMessage), FuncConvert.FromFunc((FSharpOption<RTCDataChannelBase> dataChannel) =>
                    builder.Bind(openVirtualDataChannel(model, peer, connection), FuncConvert.FromFunc((FSharpOption<RTCDataChannelBase> virtualDataChannel) =>
                    {
                        connection.OnDataChannel = auxDataChannelReceived(peerId, peer, auxConnections, auxIndex, onDataChannelOpen, onStrMessage);
                        connection.OnIceCandidate = auxIceCandidateFound(model, peer, auxIndex);
                        // Handlers are attached only after both channel opens complete, so no ICE
                        // or state events are routed before that point.
                        connection.OnConnectionStateChange = auxConnectionStateChanged<Unit>();

                        // Every new connection starts as NotConnected.
                        var res = new AuxConnection(connection, dataChannel, virtualDataChannel, ConnectionStatus.NotConnected);

                        return builder.Return(res);
                    }))));
            }));
        }

        private static FSharpAsync<Unit> init(PeerId peerId, CoreModel model, Peer peer)
        {
            var builder = ExtraTopLevelOperators.DefaultAsyncBuilder;

            return builder.Delay(FuncConvert.FromFunc((Unit unitVar) =>
            {
                FSharpRef<AuxConnection[]> auxConnections = new(Array.Empty<AuxConnection>());
                // The count is the smaller of the peer's limit and the global limit, clamped at
                // zero. For example, limits 8 and 4 give 4 slots, and a negative peer limit gives
                // 0.
                var ongoingUpdates = new FSharpAsync<AuxConnection>[Math.Max(0, Math.Min(peer.dbz.Value.MaxAuxConnections, maxAuxConnections))];

                for (int i = 0; i < ongoingUpdates.Length; i++)
                {
                    ongoingUpdates[i] = create(peerId, model, peer, auxConnections, i);
                }

                return builder.Bind(FSharpAsync.Parallel(ongoingUpdates), FuncConvert.FromFunc((AuxConnection[] auxConnectionsRes) =>
                {
                    // Integer division gives one manager slot per pair of connections: 5
                    // connections give 2 slots, and every slot starts as None.
                    var virtualConnectionManagers = new FSharpOption<VirtualDataChannelManager>[auxConnectionsRes.Length / 2];

                    // Filled before dispatch so the update closure and the already attached
                    // handlers see the finished array.
                    auxConnections.contents = auxConnectionsRes;

                    var msg = CoreMsg.NewAsyncUpdate(FuncConvert.FromFunc((CoreModel current) =>
                    {
                        var noEffects = FSharpList<FSharpFunc<FSharpFunc<CoreMsg, Unit>, Unit>>.Empty;
                        FSharpOption<Peer> found = current.ddg.TryFind(peerId.Id);

                        // If the peer was removed while connections were being built, the model is
                        // returned unchanged and the results are dropped.
                        if (found == null)
                        {
                            return Tuple.Create(current, noEffects);
                        }

                        Peer p = found.Value;
                        // Only the aux connection array and the manager slots change; every other
                        // peer field is carried over.
                        var updatedPeer = new Peer(p.dbx, p.dby, p.dbz, p.dca, p.dcb, p.dcc, p.dcd, auxConnections.contents, virtualConnectionManagers);

                        return Tuple.Create(
                            new CoreModel(
                                current.ddf,
                                current.ddg.Add(peerId.Id, updatedPeer),
                                current.ddh,
                                current.ddi,
                                current.ddj,
                                current.ddk,
                                current.ddl,
                                current.ddm,
                                current.ddn,
                                current.ddo,
                                current.ddp,
                                current.ddq,
                                current.ddr,
                                current.dds,
                                current.ddt,
                                current.ddu,
                                current.ddv,
                                current.ddw),
                            noEffects);
                    }));

                    dispatch.Invoke(msg);

                    return builder.Zero();
                }));
            }));
        }

        /// <summary>
        /// Completes when the channel fires OnClose, replacing any handler set earlier. It never
        /// reports an error or cancellation.
        /// </summary>
        internal static FSharpAsync<Unit> waitForClose(RTCDataChannelBase dataChannel)
        {
            return FSharpAsync.FromContinuations(FuncConvert.FromFunc<Tuple<FSharpFunc<Unit, Unit>, FSharpFunc<Exception, Unit>, FSharpFunc<OperationCanceledException, Unit>>, Unit>(continuations =>
            {
                FSharpFunc<Unit, Unit> success = continuations.Item1;

                dataChannel.OnClose = FuncConvert.FromFunc((Unit _) => success.Invoke(null));

                return null;
            }));
        }

        internal static FSharpAsync<IStream> nullStream()
        {
            var builder = ExtraTopLevelOperators.DefaultAsyncBuilder;

            // Delay makes each run of the async create a fresh NullStream.
            return builder.Delay(FuncConvert.FromFunc((Unit _) => builder.Return<IStream>(new NullStream())));
        }

        internal static FSharpFunc<Unit, bool> isRunning(FSharpRef<bool> running)
        {
            // Reads the reference on every call, so a later change to the flag is seen by callers.
            return FuncConvert.FromFunc((Unit _) => running.contents);
        }

        internal static FSharpAsync<Unit> thenResetFlush(FSharpAsync<Unit> computation, FSharpRef<long> bytesWritten, FSharpRef<long> flushAt)
        {
            var builder = ExtraTopLevelOperators.DefaultAsyncBuilder;

            // The reset runs only after the computation succeeds. If it throws, both counters keep
            // their values.
            return builder.Bind(computation, FuncConvert.FromFunc((Unit _) =>
            {
                bytesWritten.contents = 0L;
                // Setting the threshold to long.MaxValue means no flush point is pending until a
                // new one is set.
                flushAt.contents = long.MaxValue;

                return builder.Zero();
            }));
        }
    }
}
