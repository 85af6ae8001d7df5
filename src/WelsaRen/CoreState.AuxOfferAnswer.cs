/*
 * Runs the WebRTC offer/answer exchange for one of a peer's auxiliary connections, picked by index
 * into peer.dce, and turns that connection's events into dispatched messages. answerAuxOffer waits
 * for ICE gathering on the aux transport, applies the remote offer, creates an answer and passes
 * it to onAuxAnswer. acceptAuxAnswer does the same wait and then only applies a remote answer.
 * Exceptions in either workflow are routed to their error handler by TryWith. The two callback
 * builders capture a peer id and aux index so that later events dispatch aux messages through the
 * shared dispatch function.
 */
using System;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Control;
using static WelsaRen.CoreTypes;
using Shared.RTC;
using static Shared.Client;
using static WelsaRen.WebRTC;
namespace WelsaRen
{
    public static partial class CoreState
    {
        public static FSharpAsync<Unit> answerAuxOffer(CoreModel model, int auxIndex, Peer peer, RTCSessionDescription description)
        {
            FSharpAsyncBuilder builder = ExtraTopLevelOperators.DefaultAsyncBuilder;
            // Delay defers every step until the returned async is started, so calling this method
            // alone touches no transport.
            return builder.Delay(FSharpFunc<Unit, FSharpAsync<Unit>>.FromConverter(unitVar =>
                builder.TryWith(
                    builder.Delay(FSharpFunc<Unit, FSharpAsync<Unit>>.FromConverter(innerUnit =>
                    {
                        Console.Out.WriteLine("Verifying aux ice gathered");
                        // The remote description is applied only after IceGathered completes,
                        // giving the order: gather, set remote, create answer.
                        return builder.Bind(peer.dce[auxIndex].dbt.IceGathered, FSharpFunc<Unit, FSharpAsync<Unit>>.FromConverter(_arg3 =>
                        {
                            Console.Out.WriteLine("aux Ice gathered verified");
                            // CreateAnswer is bound after SetRemoteDescription finishes, because
                            // an answer can only be built once the remote offer is applied.
                            return builder.Bind(peer.dce[auxIndex].dbt.SetRemoteDescription(description), FSharpFunc<Unit, FSharpAsync<Unit>>.FromConverter(_arg4 =>
                                builder.Bind(peer.dce[auxIndex].dbt.CreateAnswer(), FSharpFunc<RTCSessionDescription, FSharpAsync<Unit>>.FromConverter(answer =>
                                    onAuxAnswer(model, auxIndex, peer, answer)))));
                        }));
                    })),
                    FSharpFunc<Exception, FSharpAsync<Unit>>.FromConverter(exn => onAuxAnswerError(exn)))));
        }

        public static FSharpAsync<Unit> acceptAuxAnswer(int auxIndex, Peer peer, RTCSessionDescription description)
        {
            FSharpAsyncBuilder builder = ExtraTopLevelOperators.DefaultAsyncBuilder;
            return builder.Delay(FSharpFunc<Unit, FSharpAsync<Unit>>.FromConverter(unitVar =>
                builder.TryWith(
                    builder.Delay(FSharpFunc<Unit, FSharpAsync<Unit>>.FromConverter(innerUnit =>
                    {
                        Console.Out.WriteLine("Verifying aux ice gathered");
                        return builder.Bind(peer.dce[auxIndex].dbt.IceGathered, FSharpFunc<Unit, FSharpAsync<Unit>>.FromConverter(_arg8 =>
                        {
                            Console.Out.WriteLine("aux Ice gathered verified");
                            // No answer is created here, and the workflow returns unit as soon as
                            // the remote answer is applied.
                            return builder.Bind(peer.dce[auxIndex].dbt.SetRemoteDescription(description), FSharpFunc<Unit, FSharpAsync<Unit>>.FromConverter(_arg9 =>
                                builder.Return<Unit>(null)));
                        }));
                    })),
                    FSharpFunc<Exception, FSharpAsync<Unit>>.FromConverter(exn => onAuxRemoteDescriptionError(exn)))));
        }

        public static FSharpFunc<Unit, Unit> afterClientConnectHandlerM(PeerId peerId, int auxIndex)
      { 
          // The unit argument is ignored, and each call dispatches AuxMessage.Opened for the
          // captured peer and aux index.
          return FSharpFunc<Unit, Unit>.FromConverter((Unit unitVar0) => 
          {
            return dispatch.Invoke(CoreMsg.NewPeerMsg(peerId
            ,PeerMsg.NewAuxMessage(auxIndex,AuxMessage.Opened)));
          });
      }


     public static FSharpFunc<string, Unit> afterDataChannelM(PeerId peerId, int auxIndex)
      { 
          return FSharpFunc<string, Unit>.FromConverter((string msg) =>
          {
              // The comparison is ordinal and case-sensitive, so only the exact text "Connected"
              // dispatches, while any other message returns null (unit) and is dropped.
              if (string.Equals(msg, "Connected"))
              {
                  return dispatch.Invoke(CoreMsg.NewPeerMsg(peerId
                  ,PeerMsg.NewAuxMessage(auxIndex,AuxMessage.Connected)));
              }else{
                  return  null;
              }
          });
      }
    }
}
