/*
 * Builds the core's startup state and commands, and routes incoming peer session descriptions.
 * init reads the private key, display name, developer overrides, API version markers and
 * native-connection flag from storage, writing back generated or normalized values. It then
 * constructs the CoreModel, publishes it in currentModel, and returns it with a batch of startup
 * commands: a startup subscription, a retried server connection, a retried app-name and key-seed
 * fetch, and hub registration. handleReceivedDescription sends an offer or answer to the matching
 * peer in ddg, or queues it in ddv when that peer is not yet known.
 */
using System;
using System.Linq;
using Fabulous;
using Shared;
using Shared.BridgeMessages;
using static Shared.Client;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using static WelsaRen.CoreTypes;

namespace WelsaRen;

public static partial class CoreState
{
    public static Tuple<CoreModel, FSharpList<FSharpFunc<FSharpFunc<CoreMsg, Unit>, Unit>>> init(CoreTypes.Dependencies dependencies)
    {
        // Compared against the stored ApiVersion and PeerApiVersion below, so any other stored
        // value is overwritten with this one.
        const string ApiVersion = "1.0.20230719";

        var keySeedBytes = dependencies.Storage.CreateOrGetPrivateKey();

        // The URL-safe Base64 form is kept alongside the raw bytes in the KeyPair built below.
        var keySeedB64 = Security.ToURIBase64(keySeedBytes);

        var storedName = dependencies.Storage.Get.Invoke("Name");
        string name;
        // A name is generated only when none is stored, then persisted so later starts reuse the
        // same name.
        if (string.IsNullOrEmpty(storedName))
        {
            name = dependencies.createName.Invoke(null);
            FSharpFunc<string, string>.InvokeFast(dependencies.Storage.Set, "Name", name);
        }
        else
        {
            name = storedName;
        }

        // Developer overrides change the global Config before the model is built and before the
        // server is logged and connected to.
        var devSettingsServer = dependencies.Storage.Get.Invoke("DevSettingsServer");
        if (!string.IsNullOrWhiteSpace(devSettingsServer))
        {
            Config.server = devSettingsServer;
        }

        var devSettingsChunkSize = dependencies.Storage.Get.Invoke("DevSettingsChunkSize");
        // The chunk size is applied only when it parses as a long, so a value such as "abc" leaves
        // the default in place.
        if (!string.IsNullOrWhiteSpace(devSettingsChunkSize) && long.TryParse(devSettingsChunkSize, out var resultValue))
        {
            Config.chunkSize = resultValue;
        }

        var apiVersion = dependencies.Storage.Get.Invoke("ApiVersion");
        var peerApiVersion = dependencies.Storage.Get.Invoke("PeerApiVersion");

        // Mismatches are only logged and overwritten here; no other migration step runs in this
        // method.
        if (apiVersion != ApiVersion)
        {
            Console.Out.WriteLine($"Migrating api from {apiVersion} to {ApiVersion}");
            FSharpFunc<string, string>.InvokeFast(dependencies.Storage.Set, "ApiVersion", ApiVersion);
        }

        if (peerApiVersion != ApiVersion)
        {
            Console.Out.WriteLine($"Migrating peer api from {peerApiVersion} to {ApiVersion}");
            FSharpFunc<string, string>.InvokeFast(dependencies.Storage.Set, "PeerApiVersion", ApiVersion);
        }

        var useNativeSetting = dependencies.Storage.Get.Invoke("UseNative");
        // A missing or empty setting defaults to native, and otherwise only the exact text of
        // true.ToString() ("True") counts, so "true" in lowercase yields false.
        var useNative = string.IsNullOrEmpty(useNativeSetting) || useNativeSetting == true.ToString();
        Console.Out.WriteLine("UseNative:" + (useNative ? "true" : "false"));
        if (useNative)
        {
            // When useNative is false the global createPeerConnection factory is left as it was.
            CoreTypes.createPeerConnection = createNativePeerConnection;
        }
        // Writing the parsed flag back stores the setting as "True" or "False" on every start.
        FSharpFunc<string, string>.InvokeFast(dependencies.Storage.Set, "UseNative", useNative.ToString());

        var peerDatastoreCaches = dependencies.Storage.GetMappedPaths();
        // Each (Guid, path) entry of the mapped paths becomes a (path, Guid) pair, giving a map
        // keyed by path; if two Guids share a path, the later entry wins.
        var devices = MapModule.ToArray(peerDatastoreCaches).Select(x => new Tuple<string, Guid>(x.Item2, x.Item1)).ToArray();
        var model = new CoreModel(
            new KeyPair(keySeedBytes, keySeedB64, null, ""),
            MapModule.Empty<string, Peer>(),
            MapModule.Empty<Guid, DateTime>(),
            MapModule.Empty<Guid, Tuple<Type, FSharpFunc<object, Unit>, FSharpFunc<Exception, Unit>>>(),
            BridgeConnectionState.InitialState,
            null,
            dependencies,
            name,
            SetModule.Empty<string>(),
            null,
            peerDatastoreCaches,
            MapModule.OfArray(devices),
            MapModule.Empty<Guid, Device>(),
            new Dependencies.VFS("AlbeVex", createVFsPeerHandler),
            false,
            null,
            MapModule.Empty<string, FSharpList<ClientBridgeMsg>>(),
            false);
        // Mount paths and icon overrides are registered on the model's VFS before the model is
        // published.
        model.dds.AddMountNormalizedPath(Config.MY_DEVICES_PATH, Config.MY_DEVICES_NORMALIZED_PATH);
        model.dds.AddMountIconOverides(Config.MY_DEVICES_PATH, new Dependencies.IconOverrides(FSharpOption<Icon>.Some(Icon.Devices), null));
        model.dds.AddMountNormalizedPath(Config.SHARED_WITH_ME_PATH, Config.SHARED_WITH_ME_NORMALIZED_PATH);
        model.dds.AddMountIconOverides(Config.SHARED_WITH_ME_PATH, new Dependencies.IconOverrides(FSharpOption<Icon>.Some(Icon.Group), null));
        // The static currentModel is assigned before any of the returned commands can run.
        currentModel = model;

        var fetchAppNameAndCreateOrGetKeySeed = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<CoreMsg>(new FetchAppNameAndKeySeed(dependencies, keySeedBytes));

        Console.Out.WriteLine($"Server: {Config.server}");

        // Cmd.batch merges the four command lists into a single command list, so all four start
        // from this one init result.
        return new Tuple<CoreModel, FSharpList<FSharpFunc<FSharpFunc<CoreMsg, Unit>, Unit>>>(model,
            Cmd.batch<FSharpList<FSharpList<FSharpFunc<FSharpFunc<CoreMsg, Unit>, Unit>>>, CoreMsg>(ListModule.OfArray(new FSharpList<FSharpFunc<FSharpFunc<CoreMsg, Unit>, Unit>>[]
            {
                FSharpList<FSharpFunc<FSharpFunc<CoreMsg, Unit>, Unit>>.Cons(startupSub, FSharpList<FSharpFunc<FSharpFunc<CoreMsg, Unit>, Unit>>.Empty),
                waitAndRetry(-1, connectRetryHandler, CoreMsg.Restart, DEFAULT_TIMEOUT, ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<CoreMsg>(connectToServer)),
                waitAndRetry(-1, keySeedRetryHandler, CoreMsg.Restart, DEFAULT_TIMEOUT, fetchAppNameAndCreateOrGetKeySeed),
                registerHubCmd
            })));
    }

    /// <summary>
    /// The cast assumes the message is a ReceivedDescription, so any other case throws
    /// InvalidCastException.
    /// </summary>
    internal static Tuple<CoreModel, FSharpList<FSharpFunc<FSharpFunc<CoreMsg, Unit>, Unit>>> handleReceivedDescription(ClientBridgeMsg msg, CoreModel model, Unit unitVar)
    {
        var receivedDescription = (ClientBridgeMsg.ReceivedDescription)msg;
        var peerId = receivedDescription.Item1;
        var peerDesc = receivedDescription.Item2;
        var peer = model.ddg.TryFind(peerId.Id);
        // An unknown peer's description is queued in ddv through a QueueDescription updater, the
        // model is copied with only that field replaced, and no command is issued.
        if (peer == null)
        {
            Console.Out.WriteLine("Peer not found");
            var pendingPeerMessages = model.ddv.Change(peerId.Id, new QueueDescription(peerId, peerDesc));
            var newModel = new CoreModel(model.ddf, model.ddg, model.ddh, model.ddi, model.ddj, model.ddk, model.ddl, model.ddm, model.ddn, model.ddo, model.ddp, model.ddq, model.ddr, model.dds, model.ddt, model.ddu, pendingPeerMessages, model.ddw);
            return new Tuple<CoreModel, FSharpList<FSharpFunc<FSharpFunc<CoreMsg, Unit>, Unit>>>(newModel, FSharpList<FSharpFunc<FSharpFunc<CoreMsg, Unit>, Unit>>.Empty);
        }

        var foundPeer = peer.Value;
        // An offer is answered asynchronously, with a PeerDisconnected message for this peer also
        // given to the continuation wrapper. An answer becomes a SetRemoteAnswer command. Any
        // other description type is ignored.
        var cmd = peerDesc.Type switch
        {
            var type when type.IsOffer => Cmd.ofAsyncMsg<CoreMsg>(
                FSharpAsync.FromContinuations<CoreMsg>(new CmdContinuations(
                    CoreMsg.NewBridgeMsg(ClientBridgeMsg.NewPeerDisconnected(foundPeer.dbx)),
                    ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<CoreMsg>(new AnswerWithErrorHandling(peerDesc, foundPeer))))),
            var type when type.IsAnswer => FSharpList<FSharpFunc<FSharpFunc<CoreMsg, Unit>, Unit>>.Cons(
                new SetRemoteAnswer(peerDesc, foundPeer), FSharpList<FSharpFunc<FSharpFunc<CoreMsg, Unit>, Unit>>.Empty),
            _ => FSharpList<FSharpFunc<FSharpFunc<CoreMsg, Unit>, Unit>>.Empty
        };
        // For a known peer the model is returned unchanged; only the command carries the work.
        return new Tuple<CoreModel, FSharpList<FSharpFunc<FSharpFunc<CoreMsg, Unit>, Unit>>>(model, cmd);
    }

    /// <summary>
    /// Wraps the peer and dispatch function in a handler that is called with each incoming TMsg.
    /// </summary>
    internal static FSharpFunc<TMsg, Unit> createPeerHandler<TMsg>(Peer peer, FSharpFunc<CoreMsg, Unit> dispatch)
    {
        return new PeerHandler<TMsg>(peer, dispatch);
    }

    /// <summary>
    /// Same shape as createPeerHandler, but it builds a PeerFilesHandler instead.
    /// </summary>
    internal static FSharpFunc<TMsg, Unit> peerFilesHandler<TMsg>(Peer peer, FSharpFunc<CoreMsg, Unit> dispatch)
    {
        return new PeerFilesHandler<TMsg>(peer, dispatch);
    }
}
