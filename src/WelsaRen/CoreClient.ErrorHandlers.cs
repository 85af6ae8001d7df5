using System;
using System.Text;
using System.Numerics;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Control;
using FSharp.Control;
using Shared;
using static WelsaRen.CoreTypes;
using static WelsaRen.CoreTypes.IPCTypes;


namespace WelsaRen;

public static partial class CoreClient
{
    /// Sends the message of an exception back to the client as the error result of a callback.
    /// :param cHandler:  Specific IPC instance that receives the error message.
    /// :param callBackId:  Id of the callback that failed.
    /// :param e:  Exception that was raised while handling the callback.
    private static async Task cleanUpIPCHandler(IPCHandler cHandler, Guid callBackId, Exception e)
    {
        var errorMessage = IPCServerMessage.NewFuncError(callBackId, e.Message);
        // The extra coders from Config are passed so that the message's types can be encoded. The
        // JSON is indented by four spaces.
        var data = Encoding.Default.GetBytes(Thoth.Json.Net.Encode.Auto.toString(4, errorMessage, null, FSharpOption<Thoth.Json.Net.ExtraCoders>.Some(Config.extra), null));
        // The send result is discarded. Awaiting it means the task completes only after the error
        // has been sent.
        _ = await FSharpAsync.StartAsTask(cHandler.Send(data), null, null);
    }

    /// <summary>
    /// Logs a fatal error, removes the client from the shared table and closes all streams it
    /// opened.
    /// </summary>
    private static async Task wholeProgramErrorHandler(
        Dictionary<Guid, IPCHandler> clients,
        Guid newClientId,
        Dictionary<Guid, Tuple<int, FSharp.Control.IAsyncEnumerable<Tuple<string, EntryMetadata>>>> sequenceIds,
        Dictionary<Guid, IPCHandler> streamIds,
        Exception e
    )
    {
        CoreState.logEvent.Invoke(EventType.NewError(e.Message, e.StackTrace));
        lock (clients) clients.Remove(newClientId);
        var vals = streamIds.Values;
        // Every open stream handler is closed before the dictionary is cleared, because after
        // Clear the handlers can no longer be reached to close them.
        Microsoft.FSharp.Collections.SeqModule.Iterate(FuncConvert.FromAction<IPCHandler>(x => x.Dispose()), vals);
        streamIds.Clear();
        sequenceIds.Clear();
        Console.WriteLine("Error: {0}", e.Message);
        await Task.CompletedTask;
    }

#if OTHER_VERSION // another version of the IPC server (Library.Eto.cs ServerLoop is the one built); it reads members no file has (IPCHandler.exceptionHandler, CoreClientListenHandlers, Path.SignIn)
    /// Listens for connections from browser proxies in the background and passes every message
    /// received from a client on to the message handler.
    public static void listenForProxies(
        ICoreClient<CoreModel, CoreMsg> coreClient,
        FSharpFunc<Unit, ReadOnlyMemory<byte>> receiver,
        Dictionary<Guid, IPCHandler> clients,
        FSharpFunc<Guid, IPCHandler> createClientHandler,
        FSharpFunc<Guid, IPCHandler> streamHandlerCreator
    )
    {
        var task = Task.Run(async () =>
        { while (true)
        {
            var newClientId = Guid.NewGuid();
            var newClientHandler = createClientHandler.Invoke(newClientId);
            while (!clients.ContainsKey(newClientId)) await Task.Delay(100);
            // Fresh dictionaries for each client keep stream and sequence ids separate between
            // clients.
            var sequenceIds = new Dictionary<Guid, Tuple<int, FSharp.Control.IAsyncEnumerable<Tuple<string, EntryMetadata>>>>();
            var streamIds = new Dictionary<Guid, IPCHandler>();
            // The handler captures this client's own id and dictionaries, so a fatal error clears
            // only this client's streams and sequences and leaves other clients untouched.
            newClientHandler.exceptionHandler =
                (e, _) => wholeProgramErrorHandler(clients, newClientId, sequenceIds, streamIds, e); 
            var receiveTask = Task.Run<Unit>(async () =>
            {
                Console.WriteLine($"Waiting to receive data from client # {clients.Count -1}  ");
                while (true)
                {
                    // F# unit is represented as null when the function is called from C#.
                    var data = receiver.Invoke(null);
                    CoreClientListenHandlers.messageHandler(
                        coreClient,
                        createClientHandler,
                        Path.SignIn,
                        streamHandlerCreator,
                        sequenceIds,
                        streamIds,
                        newClientHandler,
                        data
                    );
                }
            });
        }});
    }
#endif
}
