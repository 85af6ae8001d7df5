/*
 * Runs an IPC server for the core. A blocking loop reads 16-byte client ids, and each valid id
 * starts an async task that registers a handler for that client, sends it the current model as
 * JSON, and then serves its messages until an exception occurs. Each client gets its own sequence
 * and stream dictionaries, which are shared by the receive loop and the error handler. The shared
 * clients dictionary is written under a lock when a client joins, and it is also given to the
 * subscriber for model events.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;

namespace WelsaRen
{
  public static partial class CoreClient
  {
        /// <summary>
        /// Disposes the given handler and returns null, which is how F# unit is represented in C#.
        /// </summary>
        internal static readonly FSharpFunc<IPCHandler, Unit> disposeHandler =
            FSharpFunc<IPCHandler, Unit>.FromConverter(s =>
            {
                s.Dispose();
                return null;
            });

        /// <summary>
        /// An async value that yields an empty string each time it is run.
        /// </summary>
        internal static readonly FSharpAsync<string> emptyText =
            ExtraTopLevelOperators.DefaultAsyncBuilder.Return("");

        static FSharpAsync<Unit> receiveLoop(CoreTypes.ICoreClient<CoreTypes.CoreModel, CoreTypes.CoreMsg> coreClient,
            FSharpFunc<Guid, IPCHandler> streamHandlerCreator,
            IPCHandler cHandler,
            Dictionary<Guid, Tuple<int, FSharp.Control.IAsyncEnumerable<Tuple<string, Shared.EntryMetadata>>>> sequenceIds,
            Dictionary<Guid, IPCHandler> streamIds)
        {
            var builder = ExtraTopLevelOperators.DefaultAsyncBuilder;
            // Each pass awaits the next message from cHandler with no cancellation and passes the
            // bytes to ReceiveClientMessage. That handler gets the same two dictionaries, so state
            // carries over between messages. The shown loop has no exit except an exception.
            return builder.Delay(FSharpFunc<Unit, FSharpAsync<Unit>>.FromConverter(_ =>
                builder.While(AlwaysTrue.Instance,
                    builder.Delay(FSharpFunc<Unit, FSharpAsync<Unit>>.FromConverter(__ =>
                        builder.Bind<ReadOnlyMemory<byte>, Unit>(
                            cHandler.Receive(CancellationToken.None),
                            new ReceiveClientMessage(coreClient, streamHandlerCreator, cHandler, sequenceIds, streamIds)))))));
        }

        static FSharpAsync<Unit> serveClient(CoreTypes.ICoreClient<CoreTypes.CoreModel, CoreTypes.CoreMsg> coreClient,
            Dictionary<Guid, IPCHandler> clients,
            FSharpFunc<Guid, IPCHandler> streamHandlerCreator,
            Guid newClientId,
            IPCHandler cHandler)
        {
            // These dictionaries are created per client, so no two clients share sequence or
            // stream state.
            var sequenceIds = new Dictionary<Guid, Tuple<int, FSharp.Control.IAsyncEnumerable<Tuple<string, Shared.EntryMetadata>>>>();
            var streamIds = new Dictionary<Guid, IPCHandler>();
            var computation = receiveLoop(coreClient, streamHandlerCreator, cHandler, sequenceIds, streamIds);
            // Any exception from the receive loop is routed to wholeProgramErrorHandler with this
            // client's id and dictionaries, and the returned Task is awaited.
            return ExtraTopLevelOperators.DefaultAsyncBuilder.TryWith(computation,
                FSharpFunc<Exception, FSharpAsync<Unit>>.FromConverter(exn =>
                    FSharpAsync.AwaitTask(wholeProgramErrorHandler(clients, newClientId, sequenceIds, streamIds, exn))));
        }

        static FSharpAsync<Unit> acceptClient(CoreTypes.ICoreClient<CoreTypes.CoreModel, CoreTypes.CoreMsg> coreClient,
            Dictionary<Guid, IPCHandler> clients,
            FSharpFunc<Guid, IPCHandler> createClientHandler,
            FSharpFunc<Guid, IPCHandler> streamHandlerCreator,
            byte[] receivedId)
        {
            // dispatch
            var newId = new Guid(receivedId);
            // The id is passed to the factory so the handler can be tied to this client.
            var handler = createClientHandler.Invoke(newId);
            // Accept tasks run concurrently on the thread pool, so the write is locked. A repeated
            // id replaces the earlier entry.
            lock (clients) clients[newId] = handler;
            var send = CoreTypes.IPCTypes.IPCServerMessage.NewInitialModel(CoreTypes.IPCTypes.coreModelToIPC(coreClient.Model));
            // The message is serialised with an indentation of 4, using the extra coders from
            // Config.
            var response = Thoth.Json.Net.Encode.Auto.toString<CoreTypes.IPCTypes.IPCServerMessage>(4, send, null, FSharpOption<Thoth.Json.Net.ExtraCoders>.Some(Config.extra), null);

            var initialModel = handler.Send(System.Text.Encoding.Default.GetBytes(response));

            // The bool from Send is ignored, and serving begins once the initial model has been
            // sent.
            return ExtraTopLevelOperators.DefaultAsyncBuilder.Bind<bool, Unit>(initialModel,
                FSharpFunc<bool, FSharpAsync<Unit>>.FromConverter(_arg1 =>
                    serveClient(coreClient, clients, streamHandlerCreator, newId, handler)));
        }

        /// <summary>
        /// Bundles the server's dependencies. Invoke blocks the calling thread until the receiver
        /// throws.
        /// </summary>
        [System.Serializable]
        internal sealed class ServerLoop
        {
            public CoreTypes.ICoreClient<CoreTypes.CoreModel,CoreTypes.CoreMsg> coreClient;
            public FSharpFunc<Unit, ReadOnlyMemory<byte>> receiver;
            public Dictionary<System.Guid,WelsaRen.CoreClient.IPCHandler> clients;
            public FSharpFunc<Guid, IPCHandler> createClientHandler;
            public FSharpFunc<Guid, IPCHandler> streamHandlerCreator;

            public ServerLoop(CoreTypes.ICoreClient<CoreTypes.CoreModel,CoreTypes.CoreMsg> coreClient, FSharpFunc<Unit, ReadOnlyMemory<byte>> receiver, Dictionary<Guid,IPCHandler> clients, FSharpFunc<Guid, IPCHandler> createClientHandler, FSharpFunc<Guid, IPCHandler> streamHandlerCreator)
            {
                this.coreClient = coreClient;
                this.receiver = receiver;
                this.clients = clients;
                this.createClientHandler = createClientHandler;
                this.streamHandlerCreator = streamHandlerCreator;
            }

            internal void Invoke(){
                // The subscription is made before any id is read, so model events can reach
                // clients as soon as they are added to the dictionary.
                CommonExtensions.AddToObservable<Tuple<CoreTypes.CoreModel, CoreTypes.CoreModel, CoreTypes.CoreMsg>>(coreClient.Events, new OnMsgAction(clients));
                Console.WriteLine("Starting server");
                try
                {
                    Console.WriteLine("Server listening");
                    while (true)
                    {
                        // The receiver is called with null as unit and is expected to block until
                        // the next id arrives.
                        var byteId = receiver.Invoke(null);
                        // The bytes are copied to an array because the Guid constructor takes a
                        // byte array of exactly 16 bytes.
                        var receivedId = byteId.Span.ToArray();
                        // A length other than 16 is logged and the id is skipped; the loop waits
                        // for the next id.
                        if (receivedId.Length != 16)
                        {
                            // The log entry holds the wrong length and the bytes formatted with
                            // %A.
                            CoreState.logEvent.Invoke(Shared.EventType.NewError(
                                $"Span is {receivedId.Length} long",
                                ExtraTopLevelOperators.PrintFormatToString(
                                    new PrintfFormat<FSharpFunc<byte[], string>, Unit, string, string, byte[]>("%A"))
                                    .Invoke(receivedId)));
                            continue;
                        }
                        var computation = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(
                            FSharpFunc<Unit, FSharpAsync<Unit>>.FromConverter(_ =>
                                acceptClient(coreClient, clients, createClientHandler, streamHandlerCreator, receivedId)));
                        // Each client is started without being awaited, so a slow handshake does
                        // not delay accepting the next id.
                        FSharpAsync.Start(computation, FSharpOption<CancellationToken>.None);
                    }
                }
                catch (Exception ex)
                {
                    // An exception from the receiver or the loop is logged, and the server stops
                    // listening. It is not restarted here.
                    CoreState.logEvent.Invoke(Shared.EventType.NewError(ex.Message, ex.StackTrace));
                    Console.WriteLine($"Error {ex.Message}");
                }
            }
        }
    }
}
