/*
 * Creates a WebRTC offer for a peer and wraps it in a timed request that always yields a core
 * message. createOffer waits for the peer's ICE gathering, creates the offer, and returns a
 * WhiteNoise message holding the peer, or an error message if either step throws. initializePeer
 * runs createOffer on a new thread and turns any exception into that same WhiteNoise message. It
 * races the request against a DEFAULT_TIMEOUT timer and completes with whichever finishes first.
 */
using System;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Control;

namespace WelsaRen
{
    using CoreMsg = CoreTypes.CoreMsg;
    using Peer = CoreTypes.Peer;
    using IRTCPeerConnection = WebRTC.IRTCPeerConnection;
    using RTCSessionDescription = Shared.RTC.RTCSessionDescription;
    using CancellationTokenSource = System.Threading.CancellationTokenSource;

    public static partial class CoreState
    {
        /// <summary>
        /// Every workflow here is built through F#'s default async builder, so Delay, Bind,
        /// TryWith, Return and Zero play the role of an F# async block's keywords.
        /// </summary>
        private static FSharpAsyncBuilder asyncBuilder => ExtraTopLevelOperators.DefaultAsyncBuilder;

        /// <summary>
        /// Adapts a C# lambda to an F# function value, which the builder methods need for each
        /// continuation.
        /// </summary>
        private static FSharpFunc<T, TResult> fun<T, TResult>(Func<T, TResult> f) =>
            FSharpFunc<T, TResult>.FromConverter(new Converter<T, TResult>(f));

        // =============
        // Create Offer 
        // =============
        public static FSharpAsync<CoreTypes.CoreMsg> createOffer(CoreTypes.Peer peer) =>
          asyncBuilder.Delay(fun<Unit, FSharpAsync<CoreMsg>>(unitVar =>
              asyncBuilder.TryWith(
                  asyncBuilder.Delay(fun<Unit, FSharpAsync<CoreMsg>>(innerUnit =>
                  {
                      IRTCPeerConnection connection = peer.dca;

                      Console.WriteLine("Verifying ice gathered");

                      // The offer is created only after the peer's ICE gathering workflow
                      // completes; Bind resumes with the next step once it does.
                      return asyncBuilder.Bind(peer.dca.IceGathered, fun<Unit, FSharpAsync<CoreMsg>>(_arg14 =>
                      {
                          Console.WriteLine("Ice gathered verified");

                          Console.WriteLine("Creating offer");

                          return asyncBuilder.Bind(connection.CreateOffer(), fun<RTCSessionDescription, FSharpAsync<CoreMsg>>(offer =>
                          {
                              log($"Offer created, updating state");

                              log($"Offer updated");

                              var signal = offer.toSignal.toJson();

                              // On success the peer comes back unchanged inside a WhiteNoise
                              // message.
                              return asyncBuilder.Return<CoreMsg>(CoreMsg.NewWhiteNoise(new Peer[] { peer }));
                          }));
                      }));
                  })),
                  fun<Exception, FSharpAsync<CoreMsg>>(e =>
                  {
                      log("Error: " + e.Message);
                      // Exceptions from gathering or offer creation become an error message
                      // instead of propagating to the caller.
                      return CoreState.toError("Core::createOffer",
                          $"Call fn errored with {e.Message}");
                  }))));

        public static Microsoft.FSharp.Control.FSharpAsync<CoreTypes.CoreMsg> initializePeer(CoreTypes.Peer peer) =>
        asyncBuilder.Delay(fun<Unit, FSharpAsync<CoreMsg>>(unitVar =>
        {
            // Delay makes createOffer run only when the request is started, not when
            // initializePeer is called.
            var aCmd = asyncBuilder.Delay(fun<Unit, FSharpAsync<CoreMsg>>(cmdUnit =>
            {
                return createOffer(peer);
            }));

            // Fallback result used both when the request throws and when the timeout fires first.
            CoreMsg defaultCmd = CoreMsg.NewWhiteNoise(new Peer[] { peer });

            // Runs the offer on a new thread; any exception collapses to defaultCmd, so this
            // request never fails.
            var request = asyncBuilder.Delay(fun<Unit, FSharpAsync<CoreMsg>>(requestUnit =>
                asyncBuilder.Bind(FSharpAsync.SwitchToNewThread(), fun<Unit, FSharpAsync<CoreMsg>>(_arg1 =>
                    asyncBuilder.TryWith(
                        asyncBuilder.Delay(fun<Unit, FSharpAsync<CoreMsg>>(tryUnit => aCmd)),
                        fun<Exception, FSharpAsync<CoreMsg>>(exn => asyncBuilder.Return(defaultCmd)))))));

            // FromContinuations completes with whichever of the request and the timer finishes
            // first; only the success continuation is ever invoked.
            return FSharpAsync.FromContinuations<CoreMsg>(
                fun<Tuple<FSharpFunc<CoreMsg, Unit>, FSharpFunc<Exception, Unit>, FSharpFunc<OperationCanceledException, Unit>>, Unit>(continuations =>
                {
                    FSharpFunc<CoreMsg, Unit> success = continuations.Item1;

                    // sets cancelation sources
                    CancellationTokenSource cancelTimeout = new CancellationTokenSource();
                    // Both sources serve only as flags: each racer cancels the other's source so
                    // the loser skips calling success.
                    CancellationTokenSource cancelRequest = new CancellationTokenSource();

                    var callApiRequest = asyncBuilder.Delay(fun<Unit, FSharpAsync<Unit>>(timeoutUnit =>
                        asyncBuilder.Bind(FSharpAsync.Sleep(DEFAULT_TIMEOUT), fun<Unit, FSharpAsync<Unit>>(_arg3 =>
                        {
                            // For example, if the request has not finished by DEFAULT_TIMEOUT,
                            // cancelRequest is set and the result is WhiteNoise with the peer.
                            if (!cancelTimeout.IsCancellationRequested)
                            {
                                cancelRequest.Cancel();
                                success.Invoke(defaultCmd);
                            }
                            return asyncBuilder.Zero();
                        }))));

                    var callCommand = asyncBuilder.Bind(request, fun<CoreMsg, FSharpAsync<Unit>>(res =>
                    {
                        // Skipped once the timer has fired, so a late offer result is dropped.
                        if (!cancelRequest.IsCancellationRequested)
                        {
                            cancelTimeout.Cancel();
                            success.Invoke(res);
                        }
                        return asyncBuilder.Zero();
                    }));

                    // Both workflows are started without being awaited; returning null supplies
                    // F#'s unit value for the callback.
                    FSharpAsync.Start(callApiRequest, null);
                    FSharpAsync.Start(callCommand, null);
                    return null;
                }));
        }));
    }
}
