// Stands in for Fable.SignalR's .NET Elmish client: the hub, its builder and the command that connects it.
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http.Connections.Client;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;

namespace Fable.SignalR.Elmish
{
    public static class Elmish
    {
        /// <summary>
        /// A hub connection as the program holds it. TClientApi is what the client sends to the
        /// server, TServerApi what the server sends to the client. Send calls the server method
        /// "Send" with one string: the JSON of the message. Dispose stops the connection.
        /// </summary>
        public sealed class Hub<TClientApi, TServerApi> : IDisposable
        {
            private readonly HubConnection connection;

            private readonly CancellationTokenSource disposed = new CancellationTokenSource();

            // Set once the first start has been tried, whether it worked or not.
            internal readonly TaskCompletionSource firstStart = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);

            internal Hub(HubConnection connection)
            {
                this.connection = connection;
            }

            internal HubConnection Connection => connection;

            internal CancellationToken DisposedToken => disposed.Token;

            internal bool IsDisposed => disposed.IsCancellationRequested;

            public FSharpAsync<Unit> Send(TClientApi msg)
            {
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(FSharpFunc<Unit, FSharpAsync<Unit>>.FromConverter(_ =>
                    FSharpAsync.AwaitTask(SendAsync(msg))));
            }

            private async Task SendAsync(TClientApi msg)
            {
                string json = HubJson.Write(msg);
                // A message sent while the connection is still starting waits for that start.
                await firstStart.Task.ConfigureAwait(false);
                await connection.SendAsync("Send", json).ConfigureAwait(false);
            }

            public void Dispose()
            {
                if (IsDisposed)
                {
                    return;
                }
                disposed.Cancel();
                Task.Run(() => connection.DisposeAsync().AsTask()).GetAwaiter().GetResult();
            }
        }

        /// <summary>
        /// What the connection is made with: the URL and its options, the reconnect policy, and the
        /// handlers that turn connection events and server messages into program messages.
        /// </summary>
        public sealed class HubConnectionBuilder<TClientApi, TClientStreamFromApi, TClientStreamToApi, TServerApi, TServerStreamApi, TMsg>
        {
            internal string url;

            internal FSharpFunc<HttpConnectionOptions, Unit> options;

            internal IRetryPolicy retryPolicy;

            internal FSharpFunc<FSharpOption<Exception>, FSharpAsync<TMsg>> onClosed;

            internal FSharpFunc<FSharpOption<string>, FSharpAsync<TMsg>> onReconnected;

            internal FSharpFunc<FSharpOption<Exception>, FSharpAsync<TMsg>> onReconnecting;

            internal FSharpFunc<TServerApi, TMsg> onMessage;

            public HubConnectionBuilder<TClientApi, TClientStreamFromApi, TClientStreamToApi, TServerApi, TServerStreamApi, TMsg> WithUrl(string url, FSharpFunc<HttpConnectionOptions, Unit> options)
            {
                this.url = url;
                this.options = options;
                return this;
            }

            public HubConnectionBuilder<TClientApi, TClientStreamFromApi, TClientStreamToApi, TServerApi, TServerStreamApi, TMsg> WithAutomaticReconnect(IRetryPolicy policy)
            {
                retryPolicy = policy;
                return this;
            }

            public HubConnectionBuilder<TClientApi, TClientStreamFromApi, TClientStreamToApi, TServerApi, TServerStreamApi, TMsg> OnClosed(FSharpFunc<FSharpOption<Exception>, FSharpAsync<TMsg>> handler)
            {
                onClosed = handler;
                return this;
            }

            public HubConnectionBuilder<TClientApi, TClientStreamFromApi, TClientStreamToApi, TServerApi, TServerStreamApi, TMsg> OnReconnected(FSharpFunc<FSharpOption<string>, FSharpAsync<TMsg>> handler)
            {
                onReconnected = handler;
                return this;
            }

            public HubConnectionBuilder<TClientApi, TClientStreamFromApi, TClientStreamToApi, TServerApi, TServerStreamApi, TMsg> OnReconnecting(FSharpFunc<FSharpOption<Exception>, FSharpAsync<TMsg>> handler)
            {
                onReconnecting = handler;
                return this;
            }

            public HubConnectionBuilder<TClientApi, TClientStreamFromApi, TClientStreamToApi, TServerApi, TServerStreamApi, TMsg> OnMessage(FSharpFunc<TServerApi, TMsg> handler)
            {
                onMessage = handler;
                return this;
            }
        }

        public static class Cmd
        {
            public static class SignalR
            {
                /// <summary>
                /// A command that, when run, builds the connection from config, hands the hub to the
                /// program once as registerHub(hub) and starts the connection in the background.
                /// </summary>
                public static FSharpList<FSharpFunc<FSharpFunc<TMsg, Unit>, Unit>> connect<TClientApi, TClientStreamFromApi, TClientStreamToApi, TServerApi, TServerStreamApi, TMsg>(
                    FSharpFunc<Hub<TClientApi, TServerApi>, TMsg> registerHub,
                    FSharpFunc<HubConnectionBuilder<TClientApi, TClientStreamFromApi, TClientStreamToApi, TServerApi, TServerStreamApi, TMsg>, HubConnectionBuilder<TClientApi, TClientStreamFromApi, TClientStreamToApi, TServerApi, TServerStreamApi, TMsg>> config)
                {
                    FSharpFunc<FSharpFunc<TMsg, Unit>, Unit> run = FSharpFunc<FSharpFunc<TMsg, Unit>, Unit>.FromConverter(dispatch =>
                    {
                        Connect(registerHub, config.Invoke(new HubConnectionBuilder<TClientApi, TClientStreamFromApi, TClientStreamToApi, TServerApi, TServerStreamApi, TMsg>()), dispatch);
                        return null;
                    });
                    return FSharpList<FSharpFunc<FSharpFunc<TMsg, Unit>, Unit>>.Cons(run, FSharpList<FSharpFunc<FSharpFunc<TMsg, Unit>, Unit>>.Empty);
                }

                private static void Connect<TClientApi, TClientStreamFromApi, TClientStreamToApi, TServerApi, TServerStreamApi, TMsg>(
                    FSharpFunc<Hub<TClientApi, TServerApi>, TMsg> registerHub,
                    HubConnectionBuilder<TClientApi, TClientStreamFromApi, TClientStreamToApi, TServerApi, TServerStreamApi, TMsg> settings,
                    FSharpFunc<TMsg, Unit> dispatch)
                {
                    IHubConnectionBuilder builder = new Microsoft.AspNetCore.SignalR.Client.HubConnectionBuilder()
                        .WithUrl(settings.url, options => settings.options?.Invoke(options));
                    if (settings.retryPolicy != null)
                    {
                        builder = builder.WithAutomaticReconnect(settings.retryPolicy);
                    }
                    HubConnection connection = builder.Build();
                    Hub<TClientApi, TServerApi> hub = new Hub<TClientApi, TServerApi>(connection);

                    // Runs a handler's async and dispatches the message it gives; nothing is
                    // dispatched once the hub is disposed.
                    async Task Report<T>(FSharpFunc<T, FSharpAsync<TMsg>> handler, T arg)
                    {
                        if (handler == null || hub.IsDisposed)
                        {
                            return;
                        }
                        try
                        {
                            TMsg msg = await FSharpAsync.StartAsTask(handler.Invoke(arg), null, null).ConfigureAwait(false);
                            if (!hub.IsDisposed)
                            {
                                dispatch.Invoke(msg);
                            }
                        }
                        catch (Exception e)
                        {
                            Console.Error.WriteLine("SignalR: a connection handler failed: " + e.Message);
                        }
                    }

                    connection.On<string>("Receive", json =>
                    {
                        if (settings.onMessage == null)
                        {
                            return;
                        }
                        FSharpResult<TServerApi, string> read = HubJson.Read<TServerApi>(json);
                        if (read.IsOk)
                        {
                            dispatch.Invoke(settings.onMessage.Invoke(read.ResultValue));
                        }
                        else
                        {
                            Console.Error.WriteLine("SignalR: a message could not be read: " + read.ErrorValue);
                        }
                    });
                    connection.Closed += error => Report(settings.onClosed, error == null ? null : FSharpOption<Exception>.Some(error));
                    connection.Reconnecting += error => Report(settings.onReconnecting, error == null ? null : FSharpOption<Exception>.Some(error));
                    connection.Reconnected += connectionId => Report(settings.onReconnected, connectionId == null ? null : FSharpOption<string>.Some(connectionId));

                    _ = Start(hub, error => Report(settings.onClosed, error), connectionId => Report(settings.onReconnected, connectionId));
                    dispatch.Invoke(registerHub.Invoke(hub));
                }

                /// <summary>
                /// Starts the connection; a failed start is reported through the OnClosed handler and
                /// tried again every 5 s until it starts or the hub is disposed. A start that works
                /// after a failure is reported through the OnReconnected handler.
                /// </summary>
                private static async Task Start<TClientApi, TServerApi>(
                    Hub<TClientApi, TServerApi> hub,
                    Func<FSharpOption<Exception>, Task> reportClosed,
                    Func<FSharpOption<string>, Task> reportReconnected)
                {
                    bool failed = false;
                    while (!hub.IsDisposed)
                    {
                        try
                        {
                            await hub.Connection.StartAsync(hub.DisposedToken).ConfigureAwait(false);
                            hub.firstStart.TrySetResult();
                            if (failed)
                            {
                                await reportReconnected(FSharpOption<string>.Some(hub.Connection.ConnectionId)).ConfigureAwait(false);
                            }
                            return;
                        }
                        catch (Exception e)
                        {
                            hub.firstStart.TrySetResult();
                            if (hub.IsDisposed)
                            {
                                return;
                            }
                            failed = true;
                            Console.Error.WriteLine("SignalR: the connection could not start: " + e.Message);
                            await reportClosed(FSharpOption<Exception>.Some(e)).ConfigureAwait(false);
                        }
                        try
                        {
                            await Task.Delay(5000, hub.DisposedToken).ConfigureAwait(false);
                        }
                        catch (OperationCanceledException)
                        {
                            return;
                        }
                    }
                }
            }
        }
    }
}
