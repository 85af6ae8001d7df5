using System;
using System.Linq;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Shared;
using Shared.BridgeMessages;
using static WelsaRen.CoreTypes;
using static Shared.Client;

namespace WelsaRen
{
    /// <summary>
    /// The update of the core's loop: one branch per CoreMsg case, handing each to the handler
    /// the other CoreState files hold, and the bridge messages to bridgeMessageUpdate.
    /// </summary>
    public static partial class CoreState
    {
        private static FSharpList<FSharpFunc<FSharpFunc<CoreMsg, Unit>, Unit>> noCmd => FSharpList<FSharpFunc<FSharpFunc<CoreMsg, Unit>, Unit>>.Empty;

        private static Tuple<CoreModel, FSharpList<FSharpFunc<FSharpFunc<CoreMsg, Unit>, Unit>>> result(CoreModel model, FSharpList<FSharpFunc<FSharpFunc<CoreMsg, Unit>, Unit>> cmd) => Tuple.Create(model, cmd);

        private static FSharpList<FSharpFunc<FSharpFunc<CoreMsg, Unit>, Unit>> batch(params FSharpList<FSharpFunc<FSharpFunc<CoreMsg, Unit>, Unit>>[] cmds) =>
            Fabulous.Cmd.batch<FSharpList<FSharpList<FSharpFunc<FSharpFunc<CoreMsg, Unit>, Unit>>>, CoreMsg>(ListModule.OfArray(cmds));

        /// <summary>A command that starts the async and dispatches nothing; a failure is logged.</summary>
        private static FSharpList<FSharpFunc<FSharpFunc<CoreMsg, Unit>, Unit>> startCmd(string what, FSharpAsync<Unit> work) =>
            FSharpList<FSharpFunc<FSharpFunc<CoreMsg, Unit>, Unit>>.Cons(FSharpFunc<FSharpFunc<CoreMsg, Unit>, Unit>.FromConverter(_ =>
            {
                FSharpAsync.Start(ExtraTopLevelOperators.DefaultAsyncBuilder.TryWith(work, FSharpFunc<Exception, FSharpAsync<Unit>>.FromConverter(exn =>
                {
                    logError(what, exn);
                    return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
                })), null);
                return null;
            }), FSharpList<FSharpFunc<FSharpFunc<CoreMsg, Unit>, Unit>>.Empty);

        public static Tuple<CoreModel, FSharpList<FSharpFunc<FSharpFunc<CoreMsg, Unit>, Unit>>> update(CoreMsg msg, CoreModel model)
        {
            Tuple<CoreModel, FSharpList<FSharpFunc<FSharpFunc<CoreMsg, Unit>, Unit>>> next = updateModel(msg, model);
            currentModel = next.Item1;
            msgEvents.Trigger(Tuple.Create(model, next.Item1, msg));
            return next;
        }

        private static Tuple<CoreModel, FSharpList<FSharpFunc<FSharpFunc<CoreMsg, Unit>, Unit>>> updateModel(CoreMsg msg, CoreModel model)
        {
            CoreModel m = model;
            switch (msg.Tag)
            {
                case 0:
                    return bridgeMessageUpdate(((CoreMsg.BridgeMsg)msg).Item, model);
                case 1:
                    return result(new CoreModel(m.ddf, m.ddg, m.ddh, m.ddi, m.ddj, FSharpOption<Fable.SignalR.Elmish.Elmish.Hub<ServerBridgeMsg, ClientBridgeMsg>>.Some(((CoreMsg.RegisterHub)msg).Item), m.ddl, m.ddm, m.ddn, m.ddo, m.ddp, m.ddq, m.ddr, m.dds, m.ddt, m.ddu, m.ddv, m.ddw), noCmd);
                case 2:
                    return rtcConfigUpdate(((CoreMsg.RTCConfigMsg)msg).Item, model);
                case 3:
                {
                    CoreMsg.PeerDataChannelMsg dataChannelMsg = (CoreMsg.PeerDataChannelMsg)msg;
                    return peerDataChannelMsgUpdate<CoreMsg>(dataChannelMsg.Item1, dataChannelMsg.Item2, dataChannelMsg.Item3, model);
                }
                case 4:
                {
                    CoreMsg.PeerMsg peerMsg = (CoreMsg.PeerMsg)msg;
                    return peerMsgUpdate(peerMsg.Item1, peerMsg.Item2, model);
                }
                case 5:
                {
                    CoreMsg.AddCallBack callBack = (CoreMsg.AddCallBack)msg;
                    FSharpMap<Guid, Tuple<Type, FSharpFunc<object, Unit>, FSharpFunc<Exception, Unit>>> callBacks = m.ddi.Add(callBack.Item1, Tuple.Create(callBack.Item2, callBack.Item3, callBack.Item4));
                    return result(new CoreModel(m.ddf, m.ddg, m.ddh, callBacks, m.ddj, m.ddk, m.ddl, m.ddm, m.ddn, m.ddo, m.ddp, m.ddq, m.ddr, m.dds, m.ddt, m.ddu, m.ddv, m.ddw), noCmd);
                }
                case 6:
                {
                    CoreMsg.BuildApi buildApi = (CoreMsg.BuildApi)msg;
                    FSharpMap<string, Peer> peers = m.ddg.Change(buildApi.Item1.Id, new MapPeerOption(new SetPeerApi(buildApi.Item2)));
                    return result(new CoreModel(m.ddf, peers, m.ddh, m.ddi, m.ddj, m.ddk, m.ddl, m.ddm, m.ddn, m.ddo, m.ddp, m.ddq, m.ddr, m.dds, m.ddt, m.ddu, m.ddv, m.ddw), noCmd);
                }
                case 7:
                    return ((CoreMsg.AsyncUpdate)msg).Item.Invoke(model);
                case 8:
                {
                    string name = ((CoreMsg.Name)msg).Item;
                    FSharpFunc<string, string>.InvokeFast(m.ddl.Storage.Set, "Name", name);
                    return result(new CoreModel(m.ddf, m.ddg, m.ddh, m.ddi, m.ddj, m.ddk, m.ddl, name, m.ddn, m.ddo, m.ddp, m.ddq, m.ddr, m.dds, m.ddt, m.ddu, m.ddv, m.ddw), noCmd);
                }
                case 9:
                {
                    // The login runs on the model as it was, so it sees a login already running;
                    // the model it leaves marks one as running.
                    CoreMsg.LoginAttempt login = (CoreMsg.LoginAttempt)msg;
                    FSharpAsync<CoreMsg> loginAsync = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(new LoginAttempt(model, login.onSuccess, login.onFail, login.Item1));
                    FSharpList<FSharpFunc<FSharpFunc<CoreMsg, Unit>, Unit>> cmd = Fabulous.Cmd.ofAsyncMsg(Login(loginAsync, CoreMsg.NewAsyncUpdate(ClearLoginFlag.Instance)));
                    return result(new CoreModel(m.ddf, m.ddg, m.ddh, m.ddi, m.ddj, m.ddk, m.ddl, m.ddm, m.ddn, m.ddo, m.ddp, m.ddq, m.ddr, m.dds, true, m.ddu, m.ddv, m.ddw), cmd);
                }
                case 10:
                    dispose(model);
                    return init(model.ddl);
                case 11:
                    return updateMYFS(model);
                case 12:
                    return result(new CoreModel(m.ddf, m.ddg, m.ddh, m.ddi, m.ddj, m.ddk, m.ddl, m.ddm, m.ddn, m.ddo, m.ddp, m.ddq, m.ddr, m.dds, m.ddt, FSharpOption<bool>.Some(((CoreMsg.ApiVersionIsCompatible)msg).Item), m.ddv, m.ddw), noCmd);
                case 13:
                {
                    CoreMsg.AddMappedPath mapped = (CoreMsg.AddMappedPath)msg;
                    FSharpMap<Guid, string> mappedPaths = m.ddp.Add(mapped.Item1, mapped.Item2);
                    m.ddl.Storage.SetMappedPaths(mappedPaths);
                    FSharpOption<TokenResult> token = OptionModule.Map(AddShareMembers(mapped.Item1, mapped.Item3), m.ddo);
                    return result(new CoreModel(m.ddf, m.ddg, m.ddh, m.ddi, m.ddj, m.ddk, m.ddl, m.ddm, m.ddn, token, mappedPaths, m.ddq.Add(mapped.Item2, mapped.Item1), m.ddr, m.dds, m.ddt, m.ddu, m.ddv, m.ddw), noCmd);
                }
                case 14:
                {
                    // Every 30 s: a device that is logged in and connected to the bridge but not
                    // yet in its group identifies again.
                    FSharpList<FSharpFunc<FSharpFunc<CoreMsg, Unit>, Unit>> again = Fabulous.Cmd.ofAsyncMsg(ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(DelayedHubCheck.Instance));
                    bool identify = m.ddo != null && m.ddk != null && m.ddj.Equals(BridgeConnectionState.BridgeConnected);
                    return result(model, identify ? batch(Fabulous.Cmd.ofMsg(CoreMsg.NewBridgeMsg(ClientBridgeMsg.SendId)), again) : again);
                }
                case 15:
                    return result(model, startCmd("tests", ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(new RunSelfTests(model, ((CoreMsg.RunTests)msg).peer))));
                case 16:
                    return addVirtualManagerUpdate(msg, model, null);
                case 17:
                {
                    FSharpMap<Guid, DateTime> pending = m.ddh.Remove(((CoreMsg.RemovePendingConnection)msg).shareId);
                    return result(new CoreModel(m.ddf, m.ddg, pending, m.ddi, m.ddj, m.ddk, m.ddl, m.ddm, m.ddn, m.ddo, m.ddp, m.ddq, m.ddr, m.dds, m.ddt, m.ddu, m.ddv, m.ddw), noCmd);
                }
                default:
                    throw new MatchFailureException("State.fs", 0, 0);
            }
        }

        /// <summary>
        /// UpdateMYFS: mounts the local drives under "/&lt;device id&gt;" (shown as "/This
        /// Device"), then the shares under Shared With Me and the user's other devices under My
        /// Devices; the devices are then stored (DevicesUpdate), which tells that all are mounted.
        /// Nothing is mounted before a login.
        /// </summary>
        private static Tuple<CoreModel, FSharpList<FSharpFunc<FSharpFunc<CoreMsg, Unit>, Unit>>> updateMYFS(CoreModel model)
        {
            if (model.ddo == null)
            {
                return result(model, noCmd);
            }
            TokenResult loginToken = model.ddo.Value;
            string thisDevicePath = "/" + loginToken.DeviceId.ToString();
            Dependencies.IFileSystem[] drives = ArrayModule.Choose(model.ddl.GetDriveFileSystem, SetModule.ToArray(model.ddl.Storage.GetDrives()));
            // vu unmounts this device's path with all under it; a mount there that no drive made
            // (drives mount at priority -100), such as the self-test's folder, is put back after.
            Dependencies.VFS vfs = (Dependencies.VFS)model.dds;
            var kept = vfs.mountDictionary.Where(m => m.Key.StartsWith(thisDevicePath + "/") && m.Value.Item2.orderPriority != -100).ToArray();
            ArrayModule.Iterate(new vu(model, drives, thisDevicePath, loginToken), drives);
            Array.ForEach(kept, m => Dependencies.VFSMount(vfs, m.Key, m.Value.Item1, m.Value.Item2.hidden, m.Value.Item2.orderPriority, m.Value.Item2.metadata, null));
            FSharpMap<string, Dependencies.MountedFileSystemInfo> mountedFS = model.dds.MountedFileSystems();
            FSharpAsync<FSharpMap<Guid, Device>> devices = API.GetDevicesForUser.Invoke(Tuple.Create(loginToken.Token, (FSharpOption<Guid>)null, FSharpList<Guid>.Empty));
            FSharpAsync<Unit> myDevices = AsyncPrimitives.MakeAsync(new BindDevices(devices, new DevicesReceived(model, loginToken)));
            FSharpAsync<Unit> sharedWithMe = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(new xe(true, model, mountedFS, Config.SHARED_WITH_ME_PATH));
            return result(model, startCmd("UpdateMYFS", AsyncPrimitives.MakeAsync(new BindThen(sharedWithMe, new ContinueWith(myDevices)))));
        }

        /// <summary>The bridge's messages: the Send* cases go to the hub, the others to their handlers.</summary>
        public static Tuple<CoreModel, FSharpList<FSharpFunc<FSharpFunc<CoreMsg, Unit>, Unit>>> bridgeMessageUpdate(ClientBridgeMsg msg, CoreModel model)
        {
            CoreModel m = model;
            switch (msg.Tag)
            {
                case ClientBridgeMsg.Tags.SendId:
                    // Identifying needs the login token.
                    return result(model, m.ddo == null ? noCmd : Fabulous.Cmd.ofAsyncMsg(SendConnectionMessage(model)));
                case ClientBridgeMsg.Tags.BridgeConnected:
                {
                    BridgeConnectionState state = ((ClientBridgeMsg.BridgeConnected)msg).Item;
                    Tuple<CoreModel, FSharpList<FSharpFunc<FSharpFunc<CoreMsg, Unit>, Unit>>> connected = bridgeConnectionChanged(model, state, null);
                    CoreModel c = connected.Item1;
                    bool inGroup = state.Equals(BridgeConnectionState.InGroup);
                    return result(new CoreModel(c.ddf, c.ddg, c.ddh, c.ddi, c.ddj, c.ddk, c.ddl, c.ddm, c.ddn, c.ddo, c.ddp, c.ddq, c.ddr, c.dds, c.ddt, c.ddu, c.ddv, inGroup), connected.Item2);
                }
                case ClientBridgeMsg.Tags.ReceivedDescription:
                    return handleReceivedDescription(msg, model, null);
                case ClientBridgeMsg.Tags.ReceivedIceCandidate:
                    return handleReceivedIceCandidate(msg, model, null);
                case ClientBridgeMsg.Tags.SendDescription:
                {
                    ClientBridgeMsg.SendDescription description = (ClientBridgeMsg.SendDescription)msg;
                    return result(model, sendToHub(model, ServerBridgeMsg.NewDescription(description.Item1, description.Item2)));
                }
                case ClientBridgeMsg.Tags.SendCandidate:
                {
                    ClientBridgeMsg.SendCandidate candidate = (ClientBridgeMsg.SendCandidate)msg;
                    return result(model, sendToHub(model, ServerBridgeMsg.NewCandidate(candidate.Item1, candidate.Item2)));
                }
                case ClientBridgeMsg.Tags.SendSignedMessage:
                    return result(model, sendToHub(model, ServerBridgeMsg.NewSignedMessage(((ClientBridgeMsg.SendSignedMessage)msg).Item)));
                case ClientBridgeMsg.Tags.NewPeer:
                {
                    ClientBridgeMsg.NewPeer newPeer = (ClientBridgeMsg.NewPeer)msg;
                    return result(model, Fabulous.Cmd.ofAsyncMsg(ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(new ConnectPeerDelay(model, newPeer.Item1, newPeer.Item2))));
                }
                case ClientBridgeMsg.Tags.PeerDisconnected:
                {
                    PeerId peerId = ((ClientBridgeMsg.PeerDisconnected)msg).Item;
                    FSharpMap<string, Peer> peers = m.ddg.Change(peerId.Id, new DisconnectPeerOption(peerId));
                    return result(new CoreModel(m.ddf, peers, m.ddh, m.ddi, m.ddj, m.ddk, m.ddl, m.ddm, m.ddn, m.ddo, m.ddp, m.ddq, m.ddr, m.dds, m.ddt, m.ddu, m.ddv, m.ddw), noCmd);
                }
                case ClientBridgeMsg.Tags.BeginConnectToDevice:
                {
                    Guid shareId = ((ClientBridgeMsg.BeginConnectToDevice)msg).Item;
                    FSharpMap<Guid, DateTime> pending = m.ddh.Add(shareId, DateTime.Now);
                    return result(new CoreModel(m.ddf, m.ddg, pending, m.ddi, m.ddj, m.ddk, m.ddl, m.ddm, m.ddn, m.ddo, m.ddp, m.ddq, m.ddr, m.dds, m.ddt, m.ddu, m.ddv, m.ddw), sendToHub(model, ServerBridgeMsg.NewConnectToDevice(shareId)));
                }
                default:
                    throw new MatchFailureException("State.fs", 0, 0);
            }
        }

        /// <summary>Sends a message to the bridge hub, when there is one.</summary>
        private static FSharpList<FSharpFunc<FSharpFunc<CoreMsg, Unit>, Unit>> sendToHub(CoreModel model, ServerBridgeMsg msg) =>
            model.ddk == null ? noCmd : startCmd("hub", model.ddk.Value.Send(msg));
    }
}
