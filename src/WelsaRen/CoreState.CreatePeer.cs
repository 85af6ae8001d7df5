/*
 * Builds peer records for a connection and handles their signalling and incoming messages as F#
 * async workflows. createPeer makes a new connection and, depending on an ordinal string
 * comparison, opens the "main" data channel. handleSdp starts a background workflow that waits for
 * ICE gathering before passing the description on, and routes any failure to a handler.
 * onNewMessage decodes a signed message, checks its signature against the peer's Id, and
 * dispatches it only if the check passes.
 */
using System;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Thoth.Json.Net;

namespace WelsaRen;

public static partial class CoreState
{
    /// <summary>
    /// Returns a delayed workflow, so the connection is created only when the workflow runs, and
    /// again on each run.
    /// </summary>
    public static FSharpAsync<CoreTypes.Peer> createPeer(CoreTypes.CoreModel model, FSharpSet<Guid> permissions, Shared.Client.PeerId peerId)
    {
        var builder = ExtraTopLevelOperators.DefaultAsyncBuilder;
        return builder.Delay(FuncConvert.FromFunc((Unit unit) =>
        {
            WebRTC.IRTCPeerConnection connection = CoreTypes.createPeerConnection.Invoke(null);
            FSharpOption<WebRTC.PeerConfig> config = null;
            FSharpOption<WebRTC.RTCDataChannelBase> dataChannel = null;
            FSharpOption<WebRTC.VirtualDataChannelManager>[] virtualManagers = Array.Empty<FSharpOption<WebRTC.VirtualDataChannelManager>>();

            // The peer starts in Connecting status with the empty proxy, no config and no
            // auxiliary connections.
            var peer = new CoreTypes.Peer(peerId, CoreTypes.ConnectionStatus.Connecting, config, connection, dataChannel, PeerAPIImplementation.emptyProxy, permissions, Array.Empty<CoreTypes.AuxConnection>(), virtualManagers);
            Console.WriteLine($"Nonce: {peerId.Nonce}");
            // Ordinal comparison decides which side opens the data channel. With local PublicStr
            // "a" and peer Id "b", this side creates it. The other side compares "b" with "a" and
            // skips it, so of two peers with distinct strings only one opens the channel.
            if (string.CompareOrdinal(model.ddf.PublicStr, peer.dbx.Id) < 0)
            {
                // Peer is immutable here, so a copy is built with only the data channel field set
                // to Some.
                return builder.Bind(peer.dca.CreateDataChannel("main", true), FuncConvert.FromFunc((WebRTC.RTCDataChannelBase a) =>
                    builder.Return(new CoreTypes.Peer(
                        peer.dbx,
                        peer.dby,
                        peer.dbz,
                        peer.dca,
                        FSharpOption<WebRTC.RTCDataChannelBase>.Some(a),
                        peer.dcc,
                        peer.dcd,
                        peer.dce,
                        peer.dcf
                    ))));
            }
            else return builder.Return(peer);
        }));
    }

    /// <summary>
    /// Fire-and-forget: returns at once, and the work runs on the thread pool with the default
    /// cancellation token.
    /// </summary>
    public static void handleSdp(Shared.RTC.RTCSessionDescription description, CoreTypes.Peer peer, FSharpFunc<CoreTypes.CoreMsg, Unit> dispatch)
    {
        var builder = ExtraTopLevelOperators.DefaultAsyncBuilder;
        var verifyIce = builder.Delay(FuncConvert.FromFunc((Unit unit) =>
        {
            Console.WriteLine("Verifying ice gathered");
            // afterIceGathered runs only once the connection's IceGathered workflow completes.
            return builder.Bind(peer.dca.IceGathered, FuncConvert.FromFunc((Unit gathered) => afterIceGathered(description, peer)));
        }));
        FSharpAsync.Start(
            builder.Delay(FuncConvert.FromFunc((Unit unit) =>
                builder.TryWith(verifyIce, FuncConvert.FromFunc((Exception exn) => sdpExceptionHandler(peer, dispatch, exn))))),
            null);
    }

    public static FSharpAsync<Unit> onNewMessage(CoreTypes.Peer peer, FSharpFunc<CoreTypes.CoreMsg, Unit> dispatch, string message)
    {
        var builder = ExtraTopLevelOperators.DefaultAsyncBuilder;
        return builder.TryWith(builder.Delay(FuncConvert.FromFunc((Unit unit) =>
        {
            // Config.extra must match the coders used for encoding, or decoding fails.
            var decoded = Decode.fromString(Decode.Auto.generateDecoder<Shared.Security.SignedMessage<WebRTC.PeerMsg>>(null, FSharpOption<ExtraCoders>.Some(Config.extra)), message);
            if (decoded.IsOk)
            {
                var signature = decoded.ResultValue.PeerSignature;
                var msg = decoded.ResultValue.Message;
                // The message is re-encoded with a 4-space indent and hashed. Verification
                // succeeds only if the signature covers exactly this text.
                var bytes = DependenciesImplementation.md5.Hash(Encode.Auto.toString(4, msg, null, FSharpOption<ExtraCoders>.Some(Config.extra), null));
                var peerVerified = DependenciesImplementation.ed25519.Verify(
                    OptionModule.DefaultValue<byte[]>(null, Shared.Security.FromURIBase64(signature)),
                    bytes,
                    OptionModule.DefaultValue<byte[]>(null, Shared.Security.FromURIBase64(peer.dbx.Id))
                );
                return builder.Bind(peerVerified, FuncConvert.FromFunc((bool verified) =>
                {
                    // Unverified messages are dropped silently; only verified ones are dispatched,
                    // tagged with peer.dbx.
                    if (verified) dispatch.Invoke(CoreTypes.CoreMsg.NewPeerMsg(peer.dbx, msg));
                    return builder.Zero();
                }));
            }
            // Decode errors are logged and ignored rather than thrown.
            Console.WriteLine($"Failed to decode: {decoded.ErrorValue}");
            return builder.Zero();
        })), FuncConvert.FromFunc((Exception exn) => exceptionHandler(exn)));
    }

    internal static WebRTC.RTCDataChannelState readyState(WebRTC.RTCDataChannelBase d) => d.ReadyState;

    internal static bool alwaysTrue() => true;

    internal static FSharpAsync<CoreTypes.Peer> returnPeer(CoreTypes.Peer peer)
    {
        var builder = ExtraTopLevelOperators.DefaultAsyncBuilder;
        // Delay means the peer is returned only when the workflow runs.
        return builder.Delay(FuncConvert.FromFunc((Unit unit) => builder.Return(peer)));
    }
}
