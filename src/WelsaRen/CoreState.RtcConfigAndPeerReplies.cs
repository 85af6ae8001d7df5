/*
 * Handles RTC configuration and peer reply messages in the Elm style. Each handler takes a message
 * and the current CoreModel and returns a pair: a model, plus a list of commands, each a function
 * that receives the dispatch function. A returned model differs from its input only in the peer
 * map ddg or the callback map ddi, if at all. Network work such as sending a hello, answering an
 * offer or adding an ICE candidate is started as a fire-and-forget async job rather than returned
 * as a command. A hello from a known peer marks it connected and queues a CreateConnections aux
 * message, which starts aux connection setup. Later, Connected replies on both connections of an
 * aux pair dispatch a request to add a virtual manager.
 */
using System;
using Fabulous;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Thoth.Json.Net;
using static WelsaRen.CoreTypes;
using static Shared.Client;

namespace WelsaRen
{
    public static partial class CoreState
    {
    // ------------------------------------------------------------------- RTCConfig State Logic
    /* Parses RTC Configuration messages */
         public static Tuple<CoreModel, FSharpList<FSharpFunc<FSharpFunc<CoreMsg, Unit>, Unit>>> rtcConfigUpdate(RTCConfigMsg msg,
             CoreModel model)
         {
             // Picks the handler by the message's case. The last branch casts without a type test,
             // so it is reached by every case other than ReceivedDataChannel and
             // DataChannelOpened.
             return msg is RTCConfigMsg.ReceivedDataChannel ? receivedDatachannel(((RTCConfigMsg.ReceivedDataChannel) msg).item1, ((RTCConfigMsg.ReceivedDataChannel) msg).item2, model) 
                 : msg is RTCConfigMsg.DataChannelOpened ? dataChannelOpened(((RTCConfigMsg.DataChannelOpened) msg).item, model) 
                 : connectionStateChanged(((RTCConfigMsg.ConnectionStateChanged) msg).item, model);
         }

         /// <summary>
         /// Leaves the model as it is and derives commands only from the peer stored in ddg under
         /// this id.
         /// </summary>
         private static Tuple<CoreModel, FSharpList<FSharpFunc<FSharpFunc<CoreMsg, Unit>, Unit>>> connectionStateChanged(PeerId peerId, CoreModel model)
         {
             // Every field is copied unchanged, so the new model equals the input.
             var outputModel = new CoreModel(
                 model.ddf,
                 model.ddg,
                 model.ddh,
                 model.ddi,
                 model.ddj,
                 model.ddk,
                 model.ddl,
                 model.ddm,
                 model.ddn,
                 model.ddo,
                 model.ddp,
                 model.ddq,
                 model.ddr,
                 model.dds,
                 model.ddt,
                 model.ddu,
                 model.ddv,
                 model.ddw);
             // If the peer is absent, the Option is None and the result is an empty command list.
             // If the peer is present, EstablishP2P.cur turns it into the command list that is
             // returned.
             return new Tuple<CoreModel, FSharpList<FSharpFunc<FSharpFunc<CoreMsg, Unit>, Unit>>>(outputModel,
                 OptionModule.DefaultValue(
                     ListModule.Empty<FSharpFunc<FSharpFunc<CoreMsg,Unit>,Unit>>(),
                     OptionModule.Map(
                         EstablishP2P.cur,
                         MapModule.TryFind(peerId.Id, model.ddg))));
         }

         /// <summary>
         /// Sends a hello over the peer's dcb data channel once that channel reports Open; the
         /// model itself is not changed.
         /// </summary>
         internal static Tuple<CoreModel, FSharpList<FSharpFunc<FSharpFunc<CoreMsg, Unit>, Unit>>> dataChannelOpened(PeerId peerId, CoreModel model)
         {
             // TryFind gives an F# Option, and None is represented as null. So the null tests
             // below check that the peer exists and has a dcb channel before its state is read.
             var peer = model.ddg.TryFind(peerId.Id);
             if ((peer != null) && (peer.Value.dcb != null) && peer.Value.dcb.Value.ReadyState.Equals(WebRTC.RTCDataChannelState.Open))
             {
                 var dataChannel = peer.Value.dcb.Value;
                 // Delay wraps the hello in an async that Start runs in the background. This
                 // handler returns at once and never sees whether the send succeeded.
                 FSharpAsync.Start(ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(
                     FSharpFunc<Unit, FSharpAsync<Unit>>.FromConverter(unit => new SendHello(model, dataChannel).Invoke(null))), null);
             }

             return new Tuple<CoreModel, FSharpList<FSharpFunc<FSharpFunc<CoreMsg, Unit>, Unit>>>(
                 new CoreModel(
                     model.ddf,
                     model.ddg,
                     model.ddh,
                     model.ddi,
                     model.ddj,
                     model.ddk,
                     model.ddl,
                     model.ddm,
                     model.ddn,
                     model.ddo,
                     model.ddp,
                     model.ddq,
                     model.ddr,
                     model.dds,
                     model.ddt,
                     model.ddu,
                     model.ddv,
                     model.ddw),
                 ListModule.Empty<FSharpFunc<FSharpFunc<CoreMsg,Unit>,Unit>>());
         }

         /// <summary>
         /// Stores a data channel received from a remote peer on that peer's entry in ddg and
         /// issues no commands.
         /// </summary>
         private static Tuple<CoreModel, FSharpList<FSharpFunc<FSharpFunc<CoreMsg, Unit>, Unit>>> receivedDatachannel(PeerId peerId, WebRTC.RTCDataChannelBase dataChannel, CoreModel model)
         {
             // Builds the Peer-to-Peer update that SetPeerDataChannel applies to the optional
             // entry for this id.
             var updatePeer = FSharpFunc<Peer, Peer>.FromConverter(peer => new SetDataChannel(dataChannel).Invoke(peer));
             // Map.Change passes the current Option for the key to the function. A Some result
             // replaces the entry and a None result removes it.
             return new Tuple<CoreModel, FSharpList<FSharpFunc<FSharpFunc<CoreMsg, Unit>, Unit>>>(
                 new CoreModel(
                     model.ddf,
                     model.ddg.Change(peerId.Id,
                         FSharpFunc<FSharpOption<Peer>, FSharpOption<Peer>>.FromConverter(x => new SetPeerDataChannel(updatePeer).Invoke(x))),
                     model.ddh,
                     model.ddi,
                     model.ddj,
                     model.ddk,
                     model.ddl,
                     model.ddm,
                     model.ddn,
                     model.ddo,
                     model.ddp,
                     model.ddq,
                     model.ddr,
                     model.dds,
                     model.ddt,
                     model.ddu,
                     model.ddv,
                     model.ddw),
                 ListModule.Empty<FSharpFunc<FSharpFunc<CoreMsg,Unit>,Unit>>());
         }

         /// <summary>
         /// Returns a function that ignores its argument and returns null, which is F#'s unit
         /// value, for callers that need a handler that does nothing.
         /// </summary>
         internal static FSharpFunc<T, Unit> doNothing<T>()
         {
            return FSharpFunc<T, Unit>.FromConverter(it => null); 
         }
    // --------------------------------------------------------------------- PeerState
    // A more core set of state that manages things like the peer server messaging, webrtc messaging, and datachannel transport ect.
    // ============ Aux Connection

         internal static FSharpAsync<AuxConnection> AuxConnectionServices(PeerId peerId, CoreModel model, Peer peer, FSharpRef<AuxConnection[]> auxConnections, int auxIndex)
         {
             // Delay means create does not run when this method is called, but each time the
             // returned async is started. The ref cell lets that work read and replace the peer's
             // aux connection array.
             return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(
                 FSharpFunc<Unit, FSharpAsync<AuxConnection>>.FromConverter(unit => create(peerId, model, peer, auxConnections, auxIndex)));
         }

        // ---------------------------------------------------------------------------- PeerMsg State Logic

         internal static Tuple<CoreModel, FSharpList<FSharpFunc<FSharpFunc<CoreMsg, Unit>, Unit>>> hello (PeerId peerId, WebRTC.PeerConfig config, CoreModel model)
         {
            // Logs the name from the remote config before the checks, so ignored hellos are logged
            // too.
            Console.WriteLine($"Hello from {config.Name}");
            if ((FSharpOption<Peer>.get_IsNone(model.ddg.TryFind(peerId.Id)))
                 || (FSharpOption<WebRTC.PeerConfig>.get_IsSome(model.ddg.TryFind(peerId.Id).Value.config)))
            {
                return new Tuple<CoreModel, FSharpList<FSharpFunc<FSharpFunc<CoreMsg, Unit>, Unit>>>(model, ListModule.Empty<FSharpFunc<FSharpFunc<CoreMsg, Unit>, Unit>>());
            }
            // Copies the stored peer, setting status to Connected and config to the received one,
            // and keeps every other field.
            var peer = new Peer(model.ddg.TryFind(peerId.Id).Value.dbx, CoreTypes.ConnectionStatus.Connected, FSharpOption<WebRTC.PeerConfig>.Some(config), 
                 model.ddg.TryFind(peerId.Id).Value.connection,  
                 model.ddg.TryFind(peerId.Id).Value.dcb,  
                 model.ddg.TryFind(peerId.Id).Value.dcc, 
                 model.ddg.TryFind(peerId.Id).Value.dcd,  
                 model.ddg.TryFind(peerId.Id).Value.auxConnections,  
                 model.ddg.TryFind(peerId.Id).Value.dcf);
             // Map.Add replaces any entry under the same key, here the peer's own dbx id.
             return new Tuple<CoreModel, FSharpList<FSharpFunc<FSharpFunc<CoreMsg, Unit>, Unit>>>(
                 new CoreModel(
                 model.ddf,
                 model.ddg.Add(peer.dbx.Id, peer),
                 model.ddh,
                 model.ddi,
                 model.ddj,
                 model.ddk,
                 model.ddl,
                 model.ddm,
                 model.ddn,
                 model.ddo,
                 model.ddp,
                 model.ddq,
                 model.ddr,
                 model.dds,
                 model.ddt,
                 model.ddu,
                 model.ddv,
                 model.ddw),
                 Fabulous.Cmd.ofMsg<CoreMsg>(CoreMsg.NewPeerMsg(
                     peerId,
                     WebRTC.PeerMsg.NewAuxMessage(
                         -1,
                         WebRTC.AuxMessage.CreateConnections))));
         }

         /// <summary>
         /// Completes a pending request: decodes the JSON reply with the callback stored under
         /// callBackId, then removes that callback.
         /// </summary>
         internal static Tuple<CoreModel, FSharpList<FSharpFunc<FSharpFunc<CoreMsg, Unit>, Unit>>> response (string result, Guid callBackId, CoreModel model)
         {
             var callback = model.ddi.TryFind(callBackId);
             // An unknown or already used id leaves the model unchanged and invokes nothing.
             if (callback == null)
             {
                 return new Tuple<CoreModel, FSharpList<FSharpFunc<FSharpFunc<CoreMsg, Unit>, Unit>>>(model, ListModule.Empty<FSharpFunc<FSharpFunc<CoreMsg,Unit>,Unit>>());
             }
             try
             {
                 // Item1 of the stored triple is given to Thoth as the type to decode into, and
                 // Config.extra supplies extra coders.
                 FSharpResult<object, string> decodeResult = Decode.AutoModule.LowLevel.fromString<object>(
                     result,
                     callback.Value.Item1, null, FSharpOption<ExtraCoders>.Some(Config.extra));
                 // A decode error does not throw. It goes to the error callback Item3 wrapped in
                 // an Exception with the decoder's message.
                 if (decodeResult.IsOk)
                 {
                     callback.Value.Item2.Invoke(decodeResult.ResultValue);
                 }
                 else
                 {
                     var error = decodeResult.ErrorValue;
                     callback.Value.Item3.Invoke(new Exception(error));
                 } 
             } catch (Exception e)
             {
                 // An exception thrown during decoding or by the success callback is logged and
                 // then also sent to Item3.
                 logEvent.Invoke(Shared.EventType.NewError(e.Message, e.StackTrace));
                 callback.Value.Item3.Invoke(e);
             }
             // The entry is removed on every path once it has been found, so a duplicate reply for
             // the same id hits the early return above.
             return new Tuple<CoreModel, FSharpList<FSharpFunc<FSharpFunc<CoreMsg, Unit>, Unit>>>(
                 new CoreModel(
                     model.ddf,
                     model.ddg,
                     model.ddh,
                     model.ddi.Remove(callBackId),
                     model.ddj,
                     model.ddk,
                     model.ddl,
                     model.ddm,
                     model.ddn,
                     model.ddo,
                     model.ddp,
                     model.ddq,
                     model.ddr,
                     model.dds,
                     model.ddt,
                     model.ddu,
                     model.ddv,
                     model.ddw),
                 ListModule.Empty<FSharpFunc<FSharpFunc<CoreMsg,Unit>,Unit>>());
         }

         /// <summary>
         /// Handles one signalling or status message for the aux connection at auxIndex. Nearly all
         /// work is started asynchronously or done in place, and the model is returned unchanged.
         /// </summary>
         internal static Tuple<CoreModel, FSharpList<FSharpFunc<FSharpFunc<CoreMsg, Unit>, Unit>>> auxMessage(PeerId peerId, CoreModel model, WebRTC.AuxMessage auxMessage, int auxIndex, Peer peer)
         {
             // Every tag except CreateConnections indexes peer.auxConnections, so those messages
             // are dropped when the array is missing or the index is out of range. For example,
             // index -1 passes only with CreateConnections.
             if (auxMessage.Tag != WebRTC.AuxMessage.Tags.CreateConnections
                 && (peer.auxConnections == null || auxIndex < 0 || auxIndex >= peer.auxConnections.Length))
             {
                 return new Tuple<CoreModel, FSharpList<FSharpFunc<FSharpFunc<CoreMsg, Unit>, Unit>>>(
                     model,
                     ListModule.Empty<FSharpFunc<FSharpFunc<CoreMsg,Unit>,Unit>>());
             }
             switch (auxMessage.Tag)
             {
                 case WebRTC.AuxMessage.Tags.Candidate:
                 {
                     var newMessage = (WebRTC.AuxMessage.Candidate) auxMessage;
                     var rtcIceCandidate = newMessage._candidate;
                     // A missing sdpMid becomes an empty string, and a missing sdpMLineIndex
                     // becomes 0 (uint.MinValue) before the cast to int.
                     FSharpAsync.Start(peer.auxConnections[auxIndex].connection.AddIceCandidate(rtcIceCandidate.candidate, 
                             OptionModule.DefaultValue("", rtcIceCandidate.sdpMid),
                             (int)OptionModule.DefaultValue(uint.MinValue, rtcIceCandidate.sdpMLineIndex), null),
                         null);
                     break;
                 }
                 case WebRTC.AuxMessage.Tags.Description:
                 {
                     var newMessage = (WebRTC.AuxMessage.Description) auxMessage;
                     var newDescription = newMessage._description;
                     // Offers are answered and answers are accepted, each on a background async.
                     if (newDescription.Type.IsOffer)
                     {
                         FSharpAsync.Start(ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(
                             FSharpFunc<Unit, FSharpAsync<Unit>>.FromConverter(unit => answerAuxOffer(model, auxIndex, peer, newDescription))), null);
                     }
                     else if (newDescription.Type.IsAnswer)
                     {
                         FSharpAsync.Start(ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(
                             FSharpFunc<Unit, FSharpAsync<Unit>>.FromConverter(unit => acceptAuxAnswer(auxIndex, peer, newDescription))), null);
                     }
                     else
                     {
                         // A description that is neither an offer nor an answer throws here,
                         // inside the update.
                         throw new MatchFailureException("State.fs", 1345, 22);
                     }

                     break;
                 }
                 case WebRTC.AuxMessage.Tags.CreateConnections:
                 {
                     // init receives the peer and model as they are now. Anything it creates
                     // becomes visible later through its own messages, not through this return
                     // value.
                     FSharpAsync.Start(ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(
                         FSharpFunc<Unit, FSharpAsync<Unit>>.FromConverter(unit => init(peerId, model, peer))), null);
                     break;
                 }
                 case WebRTC.AuxMessage.Tags.Connected:
                 {
                     Console.WriteLine("Aux Connected: " + auxIndex);
                     // This is the same array object as peer.auxConnections. The write below
                     // changes the stored peer in place even though the model is returned as it
                     // was.
                     var newAuxConnections = peer.auxConnections;
                     newAuxConnections[auxIndex] = new AuxConnection(
                         peer.auxConnections[auxIndex].connection,
                         peer.auxConnections[auxIndex].dbu,
                         peer.auxConnections[auxIndex].dbv,
                         CoreTypes.ConnectionStatus.Connected);
                     // Check both a & b connections to see if they are connected, meaning that we can create the virtual manager
                     var aIndex = auxIndex - (auxIndex % 2);
                     // The bound check drops a last even index that has no partner. The dispatch
                     // happens only once both members are Connected and have a dbv value.
                     if ((aIndex + 1 < newAuxConnections.Length)
                         && (newAuxConnections[aIndex].dbw == CoreTypes.ConnectionStatus.Connected) && (newAuxConnections[aIndex].dbv != null)
                         && (newAuxConnections[aIndex + 1].dbw == CoreTypes.ConnectionStatus.Connected)
                         && (newAuxConnections[aIndex + 1].dbv != null))
                     {
                         // dispatch is called straight away instead of returning a command, so the
                         // message is sent before this update returns.
                         dispatch.Invoke(CoreMsg.NewAddVirtualManagerToPeer(aIndex, peerId.Id));
                     }
                     break;
                 }
                 case WebRTC.AuxMessage.Tags.Opened:
                 {
                     Console.WriteLine("Aux Opened: " + auxIndex);
                     // Tells the other side over the dbu channel that this aux connection is open,
                     // without waiting for the send to finish.
                     FSharpAsync.Start(peer.auxConnections[auxIndex].dbu.Value.SendMsg("Connected"), null);
                     break;
                 }
             }
             return new Tuple<CoreModel, FSharpList<FSharpFunc<FSharpFunc<CoreMsg, Unit>, Unit>>>(
                 model,
                 ListModule.Empty<FSharpFunc<FSharpFunc<CoreMsg,Unit>,Unit>>());
         }
    }
}
