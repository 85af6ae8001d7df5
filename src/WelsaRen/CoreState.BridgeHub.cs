/*
 * Connects the app to the server's SignalR bridge endpoint and turns the hub's lifecycle events
 * and incoming messages into CoreMsg values. hookupWebSockets sets the URL, the retry policy and
 * the callbacks. The closed and reconnecting callbacks both report BridgeDisconnected, and the
 * reconnected callback reports BridgeConnected. getState builds an endless mailbox loop that hands
 * a shared string cell to awaitState. performCatchAction wraps async commands so that a failure is
 * logged and replaced by a default message.
 */
using static WelsaRen.CoreTypes;
using Fabulous;
using Microsoft.AspNetCore.Http.Connections.Client;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Newtonsoft.Json;
using Shared;
using Shared.BridgeMessages;
using System;
using System.IO;
using System.Net.Http;
using System.Net.Security;
using System.Net.WebSockets;
using System.Security.Cryptography.X509Certificates;
using static Fable.SignalR.Elmish.Elmish;
using static Microsoft.FSharp.Core.ExtraTopLevelOperators;

namespace WelsaRen
{
    /// <summary>
    /// CoreState hooks up the SignalR bridge transport and turns its connection changes into app messages.
    /// </summary>
    public static partial class CoreState
    {
        /// <summary>
        /// Creates one ref cell per mailbox before the loop starts, so every awaitState call sees
        /// and can update the same value; the While condition is constant true, so the agent never
        /// finishes on its own.
        /// </summary>
        private static FSharpFunc<FSharpMailboxProcessor<Tuple<string, FSharpFunc<Unit, Unit>>>, FSharpAsync<Unit>> getState() =>
            FSharpFunc<FSharpMailboxProcessor<Tuple<string, FSharpFunc<Unit, Unit>>>,
                FSharpAsync<Unit>>.FromConverter
                (mailbox =>
                    {
                        FSharpRef<string> currentSearchString = new FSharpRef<string>("");
                        return DefaultAsyncBuilder.Delay(FSharpFunc<Unit, FSharpAsync<Unit>>.FromConverter(unitVar =>
                        DefaultAsyncBuilder.While(FSharpFunc<Unit, bool>.FromConverter(loopVar => true),
                            DefaultAsyncBuilder.Delay(FSharpFunc<Unit, FSharpAsync<Unit>>.FromConverter(loopVar =>
                                awaitState(mailbox, currentSearchString))))));
                    });

        /// <summary>
        /// Lifts the union case constructor into an F# function so a built hub can be turned into a
        /// RegisterHub message.
        /// </summary>
        internal static readonly FSharpFunc<Hub<ServerBridgeMsg, ClientBridgeMsg>, CoreMsg> registerHub =
            FSharpFunc<Hub<ServerBridgeMsg, ClientBridgeMsg>, CoreMsg>.FromConverter(CoreMsg.NewRegisterHub);

        /// <summary>
        /// Only an HttpClientHandler is passed through Config.getHandler; any other handler type
        /// comes back unchanged.
        /// </summary>
        private static HttpMessageHandler configureHttpHandler(HttpMessageHandler httpHandler)
        {
            if (httpHandler is HttpClientHandler clientHandler)
            {
                return Config.getHandler(clientHandler);
            }
            return httpHandler;
        }

        /// <summary>
        /// Writes a line for each validation, then accepts the certificate only when the platform
        /// reported no policy errors.
        /// </summary>
        private static bool validateCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            Console.Out.WriteLine("Validating websocket");
            return sslPolicyErrors == SslPolicyErrors.None;
        }

        /// <summary>
        /// Returns a builder transform rather than applying it, so the caller decides when the
        /// bridge configuration runs.
        /// </summary>
        public static FSharpFunc<HubConnectionBuilder<ServerBridgeMsg, Unit, Unit, ClientBridgeMsg, Unit, CoreMsg>, HubConnectionBuilder<ServerBridgeMsg, Unit, Unit, ClientBridgeMsg, Unit, CoreMsg>> hookupWebSockets()
        {
            return
                FSharpFunc<HubConnectionBuilder<ServerBridgeMsg, Unit, Unit, ClientBridgeMsg, Unit, CoreMsg>, HubConnectionBuilder<ServerBridgeMsg, Unit, Unit, ClientBridgeMsg, Unit, CoreMsg>>.FromConverter
                (bridge =>
                bridge.WithUrl(string.Concat(Config.server, "/socket/bridge")
                , FSharpFunc<HttpConnectionOptions, Unit>.FromConverter(options => {
                    // Null is F#'s unit value here, so the connection options are left exactly as
                    // the builder supplied them.
                    return null;
                }

                ))
                .WithAutomaticReconnect(new WebSocketRetryPolicy())
                .OnClosed(FSharpFunc<FSharpOption<Exception>, FSharpAsync<CoreMsg>>.FromConverter(getException))
                .OnReconnected(FSharpFunc<FSharpOption<string>, FSharpAsync<CoreMsg>>.FromConverter(reconnected))
                .OnMessage(FSharpFunc<ClientBridgeMsg, CoreMsg>.FromConverter(CoreMsg.NewBridgeMsg))
                .OnReconnecting(FSharpFunc<FSharpOption<Exception>, FSharpAsync<CoreMsg>>.FromConverter(reconnecting))

                );
        }

        /// <summary>
        /// The thunk ignores its argument and returns the same already-built async each time it is
        /// called.
        /// </summary>
        private static FSharpFunc<Unit, FSharpAsync<a>> deferCommand<a>(FSharpAsync<a> aCmd)
        {
            return FSharpFunc<Unit, FSharpAsync<a>>.FromConverter(unitVar => aCmd);
        }

        //runs a computation within a Catch, logging the error and falling back to the default command
        public static FSharpAsync<a> performCatchAction<a>(a defaultCmd, FSharpAsync<a> computation)
        {
            // The handler logs through logEvent and also prints the message, so one failure shows
            // up in both places.
            FSharpFunc<Exception, FSharpAsync<a>> catchHandler =
                FSharpFunc<Exception, FSharpAsync<a>>.FromConverter(e => {
                    CoreState.logEvent.Invoke(EventType.NewError(e.Message, e.StackTrace));
                    ExtraTopLevelOperators.PrintFormat(new PrintfFormat<FSharpFunc<string, Unit>, TextWriter, Unit, Unit>("Error: %s")).Invoke(e.Message);

                    return DefaultAsyncBuilder.Return(defaultCmd);
                });

            // Any exception raised while the computation runs goes to the handler, so the caller
            // gets either the computation's result or defaultCmd and never the exception.
            return DefaultAsyncBuilder.TryWith(computation, catchHandler);
        }

        /// <summary>
        /// The error is ignored, so every reconnect attempt reports the bridge as disconnected
        /// until reconnected fires.
        /// </summary>
        public static FSharpAsync<CoreMsg> reconnecting(FSharpOption<Exception> error) =>
            DefaultAsyncBuilder.Delay(FSharpFunc<Unit, FSharpAsync<CoreMsg>>.FromConverter(unitVar =>
                DefaultAsyncBuilder.Return(CoreMsg.NewBridgeMsg(ClientBridgeMsg.NewBridgeConnected(BridgeConnectionState.BridgeDisconnected)))));

        /// <summary>
        /// The new connection id is discarded; only the state change to BridgeConnected is
        /// reported.
        /// </summary>
        public static FSharpAsync<CoreMsg> reconnected(FSharpOption<string> connectionId)
        {
            return DefaultAsyncBuilder.Delay(FSharpFunc<Unit, FSharpAsync<CoreMsg>>.FromConverter(unitVar =>
                DefaultAsyncBuilder.Return(CoreMsg.NewBridgeMsg(ClientBridgeMsg.NewBridgeConnected(BridgeConnectionState.BridgeConnected)))));
        }

        /// <summary>
        /// The exception is discarded, so a close with an error and a close without one both
        /// produce the same BridgeDisconnected message.
        /// </summary>
        public static FSharpAsync<CoreMsg> getException(
            FSharpOption<Exception> error)
        {
            return DefaultAsyncBuilder.Delay(FSharpFunc<Unit, FSharpAsync<CoreMsg>>.FromConverter(unitVar =>
                DefaultAsyncBuilder.Return(CoreMsg.NewBridgeMsg(ClientBridgeMsg.NewBridgeConnected(BridgeConnectionState.BridgeDisconnected)))));
        }
    }
}
