using System;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Shared.BridgeMessages;
using Thoth.Json.Net;
using static WelsaRen.WebRTC;

namespace WelsaRen;

/// <summary>
/// Concurrently Manages WebRTC PEER connections
/// </summary>
public static partial class CoreState
{

  /// <summary>
  /// Builds a mailbox that takes raw channel text for one peer and hands each string to
  /// MessageReceived. The loop never ends, so the mailbox stays alive as long as something holds a
  /// reference to it.
  /// </summary>
  public static FSharpMailboxProcessor<string> buildDataChannelMessageHandler ( WelsaRen.CoreTypes.Peer peer, FSharpFunc<WelsaRen.CoreTypes.CoreMsg, Microsoft.FSharp.Core.Unit> dispatch)
    {
      FSharpAsyncBuilder builder = ExtraTopLevelOperators.DefaultAsyncBuilder;

      return FSharpMailboxProcessor<string>.Start(
        FSharpFunc<FSharpMailboxProcessor<string>, FSharpAsync<Unit>>.FromConverter(inbox =>
          builder.Delay(FSharpFunc<Unit, FSharpAsync<Unit>>.FromConverter(loopStart =>
            builder.While(
              FSharpFunc<Unit, bool>.FromConverter(guard => true),
              builder.Delay(FSharpFunc<Unit, FSharpAsync<Unit>>.FromConverter(iteration =>
                builder.Bind(
                  inbox.Receive(null),
                  FSharpFunc<string, FSharpAsync<Unit>>.FromConverter(message =>
                  {
                    FSharpAsync<Unit> work = builder.Delay(new MessageReceived(peer, dispatch, message));
                    // Starting each message as its own async lets the loop go straight back to
                    // Receive, so a slow handler never holds up later messages; it also means
                    // messages can be handled concurrently and finish out of order.
                    FSharpAsync.Start(work, null);
                    return builder.Zero();
                  })))))))),
        null);
    }

  /// | Peer Connection Proccesor - on CreateOffer
  public static FSharpFunc<FSharpFunc<WelsaRen.CoreTypes.CoreMsg, Unit>, Unit> setupAndStart(
    WelsaRen.CoreTypes.CoreModel model,
    Shared.Client.PeerId peerId,
    WelsaRen.CoreTypes.Peer peer)
    {
      return FSharpFunc<FSharpFunc<WelsaRen.CoreTypes.CoreMsg, Unit>, Unit>.FromConverter(dispatch =>
      {
        // A single mailbox serves both the announced "main" channel and the channel held in
        // peer.dcb, so text from either is routed through the same handler.
        FSharpMailboxProcessor<string> messageHandler =
          CoreState.buildDataChannelMessageHandler(peer, dispatch);

        FSharpFunc<RTCDataChannelBase, Unit> onDataChannel =
          FSharpFunc<RTCDataChannelBase, Unit>.FromConverter(dataChannel =>
          {
            Console.WriteLine($"Received: {dataChannel.Label}");

            string label = dataChannel.Label;

            // Main Channel
            if (string.Equals(label, "main"))
            {
              dataChannel.OnStringMessage = FSharpFunc<string, Unit>.FromConverter(str =>
              {
                messageHandler.Post(str);
                return null;
              });
              dataChannel.OnOpen = CoreState.peerOpenMsg<Unit>(peer, dispatch);
              dataChannel.OnClose = CoreState.peerMsg<Unit>(peer, dispatch);
              dataChannel.OnError = CoreState.peerMsg<Exception>(peer, dispatch);

              // BUILD PEER API
              WelsaRen.CoreTypes.IPeerAPI api = PeerAPIImplementation.buildProxy(model, dataChannel, dispatch);

              // The API is dispatched before the channel is reported as received, so later
              // handling of ReceivedDataChannel can count on the peer's API already being
              // registered.
              dispatch.Invoke(WelsaRen.CoreTypes.CoreMsg.NewBuildApi(peerId, api));

              dispatch.Invoke(WelsaRen.CoreTypes.CoreMsg.NewRTCConfigMsg(
                WelsaRen.CoreTypes.RTCConfigMsg.NewReceivedDataChannel(peer.dbx, dataChannel)));

              if (dataChannel.ReadyState.Equals(RTCDataChannelState.Open))
              {
                // The channel may already be open when it is announced, in which case OnOpen would
                // never fire on its own; invoking the handler here makes sure the open message is
                // still dispatched.
                return dataChannel.OnOpen.Invoke(null);
              }
              return null;
            }

            // Data Gram for Data Channel
            FSharpResult<WelsaRen.CoreTypes.PeerDataChannelMsg, string> maybePeerDataChannelMsg =
              Decode.fromString<WelsaRen.CoreTypes.PeerDataChannelMsg>(
                Decode.Auto.generateDecoder<WelsaRen.CoreTypes.PeerDataChannelMsg>(
                  null,
                  FSharpOption<ExtraCoders>.Some(Config.extra)),
                label);

            // A label that fails to decode is dropped without any message, so channels with
            // unknown labels are simply ignored.
            if (maybePeerDataChannelMsg.IsOk)
            {
              return dispatch.Invoke(WelsaRen.CoreTypes.CoreMsg.NewPeerDataChannelMsg(
                peer.dbx, dataChannel, maybePeerDataChannelMsg.ResultValue));
            }
            return null;
          });

        // Handlers are attached inside the returned function, so nothing is wired up until the
        // caller supplies dispatch.
        peer.dca.OnDataChannel = onDataChannel;

        peer.dca.OnIceCandidate = FSharpFunc<RTCPeerConnectionIceEvent, Unit>.FromConverter(iceCanidate =>
        {
          PrintfModule.PrintFormatLineToTextWriter<FSharpFunc<RTCPeerConnectionIceEvent, Unit>>(
            Console.Out,
            new PrintfFormat<FSharpFunc<RTCPeerConnectionIceEvent, Unit>, System.IO.TextWriter, Unit, Unit, RTCPeerConnectionIceEvent>("Sending Ice Candidate: %A"))
            .Invoke(iceCanidate);

          FSharpOption<RTCIceCandidate> maybeIce = iceCanidate.Candidate;
          // A None option shows up here as null. No candidate is sent in that case.
          if (maybeIce != null)
          {
            return dispatch.Invoke(WelsaRen.CoreTypes.CoreMsg.NewBridgeMsg(
              ClientBridgeMsg.NewSendCandidate(peer.dbx, (object)maybeIce.Value)));
          }
          return null;
        });

        peer.dca.OnConnectionStateChange = CoreState.peerMsg<Unit>(peer, dispatch);

        FSharpOption<RTCDataChannelBase> maybeDataChannel = peer.dcb;
        if (maybeDataChannel != null)
        {
          RTCDataChannelBase dataChannel = maybeDataChannel.Value;

          dataChannel.OnStringMessage = FSharpFunc<string, Unit>.FromConverter(str =>
          {
            messageHandler.Post(str);
            return null;
          });
          dataChannel.OnOpen = CoreState.peerOpenMsg<Unit>(peer, dispatch);
          dataChannel.OnClose = CoreState.peerMsg<Unit>(peer, dispatch);
          dataChannel.OnError = CoreState.peerMsg<Exception>(peer, dispatch);

          // The same open check applies to the channel this side created, since it may have opened
          // before these handlers were attached.
          if (dataChannel.ReadyState.Equals(RTCDataChannelState.Open))
          {
            dataChannel.OnOpen.Invoke(null);
          }

          // BUILD PEER API
          WelsaRen.CoreTypes.IPeerAPI api = PeerAPIImplementation.buildProxy(model, dataChannel, dispatch);

          return dispatch.Invoke(WelsaRen.CoreTypes.CoreMsg.NewBuildApi(peerId, api));
        }
        return null;
      });
    }

#if OTHER_VERSION // another version of this code, kept out of the build (README: files out of the build)
    /// <summary>
    /// The local description is set before the offer is returned for signalling, so the offer sent
    /// through the bridge is the one the connection has committed to. Nothing runs until the
    /// returned async is started.
    /// </summary>
    public static FSharpAsync<CoreTypes.CoreMsg> createOffer (WelsaRen.CoreTypes.Peer peer,
        WelsaRen.CoreTypes.CoreModel model)
    {
      FSharpAsyncBuilder builder = ExtraTopLevelOperators.DefaultAsyncBuilder;
      WebRTC.IRTCPeerConnection connection = peer.dca;

      return builder.Delay(FSharpFunc<Unit, FSharpAsync<CoreTypes.CoreMsg>>.FromConverter(start =>
        builder.Bind(
          connection._offer(),
          FSharpFunc<Shared.RTC.RTCSessionDescription, FSharpAsync<CoreTypes.CoreMsg>>.FromConverter(offer =>
            // Step 2: Set Local Description
            builder.Bind(
              connection.SetLocalDescription(offer),
              FSharpFunc<Unit, FSharpAsync<CoreTypes.CoreMsg>>.FromConverter(described =>
                builder.Return(CoreTypes.CoreMsg.NewBridgeMsg(
                  ClientBridgeMsg.NewSendDescription(peer.dbx, offer)))))))));
    }
#endif
}
