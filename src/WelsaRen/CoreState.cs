namespace WelsaRen;

using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Collections;
using Fabulous;
using Shared;
using static WelsaRen.CoreTypes;
using static WelsaRen.Streams;
using static WelsaRen.WebRTC;
using static WelsaRen.Dependencies;

public static partial class CoreState
{
    public const int DEFAULT_TIMEOUT = 20000;

    public static bool typeHasThumbnail(FileType t) => t switch
        {
            FileType.HEIC _ => true,
            FileType.Photo _ => true,
            FileType.Document _ => false,
            FileType.Text _ => false,
            FileType.Video _ => false,
            FileType.Audio _ => false
        };

    public static CoreModel currentModel
    {
        get;
        set;
    }
    internal static FSharpFunc<CoreMsg, Unit> dispatch { get; set; }
    internal static FSharpEvent<Tuple<CoreModel, CoreModel, CoreMsg>> msgEvents { get; } =
        new FSharpEvent<Tuple<CoreModel, CoreModel, CoreMsg>>();
    internal static FSharpEvent<Tuple<CoreModel, Exception>> errorEvents { get; } = new FSharpEvent<Tuple<CoreModel, Exception>>();
    internal static ICoreClient<CoreModel, CoreMsg> coreClientProxy { get; } = new CoreStateClient();
    public static FSharpFunc<EventType, Unit> logEvent { get; set; } = FuncConvert.FromAction<EventType>(e => Console.WriteLine("Event: " + e));

    public static int maxAuxConnections
    {
        get;
    } = 4;
    
    internal static AppDomain appDomain { get; }

    public static FSharpMailboxProcessor<Tuple<string, FSharpFunc<Unit, Unit>>> searchProcessor { get; }

    public static FSharpList<FSharpFunc<FSharpFunc<CoreMsg, Unit>, Unit>> registerHubCmd => Fable.SignalR.Elmish.Elmish.Cmd.SignalR.connect(registerHub, hookupWebSockets());

#if OTHER_VERSION // another version of this code, kept out of the build (README: files out of the build)
    public static FSharpList<FSharpFunc<FSharpFunc<a, Unit>, Unit>> cmdAsync<a>(a defaultCmd, int timeout, FSharpAsync<a> aCmd)
    {
        var message = FSharpAsync.FromContinuations(FuncConvert.FromAction<Tuple<FSharpFunc<a, Unit>, FSharpFunc<Exception, Unit>, FSharpFunc<OperationCanceledException, Unit>>>(conts =>
        {
            void eval(a msg)
            {
                conts.Item1.Invoke(msg);
            }

            void exErr(Exception e)
            {
                conts.Item2.Invoke(e);
            }

            // The timeout check compares against a start time taken just before, so it only counts
            // as elapsed when the timeout is zero or negative; the async then runs without a time
            // limit.
            var timeoutStart = DateTime.Now;

            // If not timedout start up async
            var timedOut = DateTime.Now > timeoutStart.AddMilliseconds(timeout);
            // Faults from the started task go to the error continuation; without this the
            // exception would be lost and the message never dispatched.
            if (!timedOut) Task.Factory.StartNew(async () => eval(await FSharpAsync.StartAsTask(aCmd, null, null))).Unwrap()
                    .ContinueWith(x => exErr(x.Exception), TaskContinuationOptions.OnlyOnFaulted);
            else eval(defaultCmd);
        }));
        return Cmd.ofAsyncMsg(message);
    }

#endif
#if OTHER_VERSION // another version of this code, kept out of the build (README: files out of the build)
    internal static CoreMsg retryUpdate(int timesToRetry, FSharpFunc<int, int> wait, CoreMsg defaultCmd, int timeout, FSharpAsync<CoreMsg> cmd, int attemptNum)
    {
        async Task<CoreMsg> attempt()
        {
            var res = await FSharpAsync.StartAsTask(cmd, null, null);

            // If we got an ok response in time, return that
            if (res.IsPartialAppSettingsResponse == false || (res is CoreMsg.PartialAppSettingsResponse response && response.Item.IsResponseOk == true))
                return res;
            // If we timed out or are out of retries, return the latest response or on the original default
            else if (object.ReferenceEquals(res, defaultCmd) || attemptNum >= timesToRetry)
                return object.ReferenceEquals(res, defaultCmd) ? res : defaultCmd;
            // Otherwise wait and retry
            else
            {
                // wait maps the attempt number to a delay in milliseconds, so the backoff shape is
                // chosen by the caller.
                await Task.Delay(wait.Invoke(attemptNum));

                // Return reccursive call after incrementing attemptNum
                return retryUpdate(timesToRetry, wait, defaultCmd, timeout, cmd, attemptNum + 1);
            }
        }

        return CoreMsg.NewAsyncUpdate(FuncConvert.FromFunc<Unit, FSharpAsync<CoreMsg>>(_ => FSharpAsync.AwaitTask(attempt())));
    }

#endif
    /// If a response ia an error code or not recieved in a timely manner retry by calling cmd again
    public static FSharpList<FSharpFunc<FSharpFunc<CoreMsg, Unit>, Unit>> waitAndRetry(int timesToRetry, FSharpFunc<int, int> wait, CoreMsg defaultCmd, int timeout, FSharpAsync<CoreMsg> cmd)
    {
        // The retry message is built up front with attempt 0 and is dispatched only when the
        // timeout counts as elapsed.
        var retryMsg = defaultCmd;

        return Cmd.ofAsyncMsg(
            FSharpAsync.FromContinuations(FuncConvert.FromAction<Tuple<FSharpFunc<CoreMsg, Unit>, FSharpFunc<Exception, Unit>, FSharpFunc<OperationCanceledException, Unit>>>(conts =>
            {
                void exErr(Exception e)
                {
                    conts.Item2.Invoke(e);
                }

                var timeoutStart = DateTime.Now;

                // If not timedout start up async
                var timedOut = DateTime.Now >= timeoutStart.AddMilliseconds(timeout);
                if (!timedOut)
                {
                    Task.Factory.StartNew(async () => conts.Item1.Invoke(await FSharpAsync.StartAsTask(cmd, null, null))).Unwrap()
                        .ContinueWith(x => exErr(x.Exception), TaskContinuationOptions.OnlyOnFaulted);
                }
                else conts.Item1.Invoke(retryMsg);
            })));
    }

    public static void dispose(CoreModel model)
    {
        // The hub is optional; dispose does nothing when the model has no hub.
        OptionModule.Iterate(
            FuncConvert.FromAction<Fable.SignalR.Elmish.Elmish.Hub<Shared.BridgeMessages.ServerBridgeMsg, Shared.BridgeMessages.ClientBridgeMsg>>(hub => ((IDisposable)hub).Dispose()),
            model.ddk);
    }

#if OTHER_VERSION // another version of this code, kept out of the build (README: files out of the build)
    internal static FSharpAsync<Unit> updateDeviceMounts(bool refresh, CoreModel model, FSharpMap<string, MountedFileSystemInfo> mountedFS, string path, TokenResult loginToken, string thisDevicePath, Unit unitVar)
    {
        // Local drives are remounted when this device's own path is refreshed, or when a path
        // under it is visited before any mount exists for it; a path that only shares this
        // device's prefix also matches the StartsWith test.
        if (((string.Equals(path, thisDevicePath) && refresh) || (path.StartsWith(thisDevicePath) &&   
            SeqModule.TryFind(FuncConvert.FromFunc<KeyValuePair<string, MountedFileSystemInfo>, bool>(x => thisDevicePath == x.Key), mountedFS) == null)))
        {
            var thisDevicesFS = SeqModule.ToArray(SeqModule.Choose(model.localFS.tryGetDriveFS, model.localFS.driveProvider.GetDrives()));
            Array.ForEach(thisDevicesFS, x => model.dds.AddMountNormalizedPath(thisDevicePath + 
                Utils.NormalStr(x.DriveName), preDel(thisDevicePath, x.DriveName)));

            return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
        }

        // The device-list branch covers two cases: the root itself (on refresh, or when it has no
        // mount yet), or a path under it at least 74 characters long whose first 74 characters are
        // not yet mounted. 74 is the 37-character root plus a slash plus a 36-character GUID,
        // which Substring(38, 36) then parses.
        if ((string.Equals(path, "/8ddcca43-3362-48cb-b076-bdd604e05722") && (refresh ||
                SeqModule.TryFind(FuncConvert.FromFunc<KeyValuePair<string, MountedFileSystemInfo>, bool>(x => string.Equals(x.Key, "/8ddcca43-3362-48cb-b076-bdd604e05722")), mountedFS) == null)) ||
           path.StartsWith("/8ddcca43-3362-48cb-b076-bdd604e05722") && path.Length >= 74 && !mountedFS.ContainsKey(path.Substring(0, 74)))
        {
            // Listing the root asks for every device of the user; a deeper path asks only for the
            // one device whose GUID follows the root.
            var dev =
                string.Equals(path, "/8ddcca43-3362-48cb-b076-bdd604e05722") ?
                API.GetDevicesForUser.Invoke(new Tuple<string, FSharpOption<Guid>, FSharpList<Guid>>(loginToken.Token, null, FSharpList<Guid>.Empty)) :
                API.GetDevicesForUser.Invoke(new Tuple<string, FSharpOption<Guid>, FSharpList<Guid>>(loginToken.Token, null, 
                    FSharpList<Guid>.Cons(Guid.Parse(path.Substring(38, 36)), FSharpList<Guid>.Empty)));

            return ExtraTopLevelOperators.DefaultAsyncBuilder.Bind(dev, FuncConvert.FromFunc<FSharpMap<Guid, Device>, FSharpAsync<Unit>>(ownedDevices =>
            {
                var allDevices = ownedDevices;
                Array.ForEach(allDevices.Select(x => Utils.NormalStr(pad(4) + x.Value.Name)).ToArray(), drive =>
                    model.dds.UpdateMountNormalizedPath("/8ddcca43-3362-48cb-b076-bdd604e05722" + drive, Utils.NormalStr("All Devices" + drive), path));
                model.dds.UpdateMountNormalizedPath("/8ddcca43-3362-48cb-b076-bdd604e05722/Shared With Me" + Utils.NormalStr(""), Utils.NormalStr("Shared With Me"), 
                    path);

                return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
            }));
        }
        else return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
    }

    internal static FSharpAsync<Unit> updateMounts(bool refresh, CoreModel model, FSharpMap<string, MountedFileSystemInfo> mountedFS, string path, 
        FSharpOption<TokenResult> matchValue, Unit unitVar)
    {
        // The login token is read with .Value, so callers must pass Some; None throws.
        var loginToken = matchValue.Value;
        var thisDevicePath = $"/{loginToken.DeviceId}";

        // Both an empty string and "/" count as the root and trigger a full remount only when
        // refresh is set.
        if ((string.Equals(path, "") || string.Equals(path, "/")) && refresh)
        {
            var thisDevicesFS = SeqModule.ToArray(SeqModule.Choose(model.localFS.tryGetDriveFS, model.localFS.driveProvider.GetDrives()));
            Array.ForEach(thisDevicesFS, x => model.dds.AddMountNormalizedPath(thisDevicePath + Utils.NormalStr(x.DriveName), 
                Utils.NormalStr(pad(4) + x.DisplayName)));

            // Each virtual root is unmounted before being mounted again with an empty filesystem
            // so that a refresh replaces the old entry; the negative order values -99 and -98 are
            // distinct from the non-negative share orders.
            bool ofourDevices = model.dds.UnMount("/8ddcca43-3362-48cb-b076-bdd604e05722");
            ofourDevices = model.dds.Mount("/8ddcca43-3362-48cb-b076-bdd604e05722", Dependencies.nullFS, null, FSharpOption<int>.Some(-99), null);

            bool ffs = model.dds.UnMount("/e6a7bfe6-74ce-4d55-9811-1286e53230f3");
            ffs = model.dds.Mount("/e6a7bfe6-74ce-4d55-9811-1286e53230f3", Dependencies.nullFS, null, FSharpOption<int>.Some(-98), null);

            return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
        }
        else
        {
            return updateDeviceMounts(refresh, model, mountedFS, path, loginToken, thisDevicePath, null);
        }
    }

#endif
    internal static void mountShare(CoreModel model, int i, KeyValuePair<Guid, FSharpList<SharedWithMe>> u, string userName, int j, SharedWithMe share)
    {
        var shareFS = Dependencies.createWrapperFS($"{Config.SHARED_WITH_ME_PATH}/{u.Key}", PeerAPI.sharedFS(coreClientProxy, share));
        var userMountPath = $"{Config.SHARED_WITH_ME_PATH}/{u.Key}";
        var shareMountPath = $"{userMountPath}/{share.ShareId}";
        var userDisplayPath = $"{Config.SHARED_WITH_ME_NORMALIZED_PATH}/{userName}";
        var shareDisplayPath = $"{userDisplayPath}/{share.Name}";

        // Unmount first so remounting the same share id replaces the old filesystem rather than
        // keeping it.
        var isMounted = model.dds.UnMount(shareMountPath);
        // The sort order is i * 10000 + j, so user 2, share 5 gives 20005; this keeps users
        // grouped as long as a user has fewer than 10000 shares.
        isMounted = model.dds.Mount(shareMountPath, shareFS, null, FSharpOption<int>.Some((i * 10000) + j), FSharpOption<EntryMetadata>.Some(share.Metadata));
        model.dds.AddMountNormalizedPath(userMountPath, userDisplayPath);
        model.dds.AddMountNormalizedPath(shareMountPath, shareDisplayPath);
        // Online peers get green only when a peer entry exists with a connection and an open data
        // channel, and blue otherwise; offline devices get no colour.
        var color =
            share.Device.IsOnline ?
                (model.ddg.TryFind(share.Device.PublicKey) is FSharpOption<Peer> matchValue && 
                        matchValue.Value is Peer item && item.connection != null && item.dataChannel != null &&
                        item.dataChannel.Value.ReadyState.Equals(RTCDataChannelState.Open) ?
                            FSharpOption<string>.Some("#00c853") :  /* Green ish if online */
                                FSharpOption<string>.Some("#2937f0") /* Blue ish if online without an open data channel */)
                : null; /* Null if not online */

        model.dds.AddMountIconOverides(userMountPath, new IconOverrides(FSharpOption<Icon>.Some(Icon.User), color));
    }
}
