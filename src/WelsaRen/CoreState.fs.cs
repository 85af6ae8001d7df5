/*
 * Closures for device handling in the core state: mounting this device's drives, mounting the
 * account's other devices under the devices path, and storing the device list in the model. The
 * device flow starts at BindDevices, which runs an async that yields a device map and passes the
 * map to a handler of DevicesReceived's type. DevicesReceived drops the logged-in device, may
 * clear the devices mount, and chains MountDevices. MountDevices sorts the devices, mounts each
 * one through MountDevice, then dispatches DevicesUpdate. The mounting closures all change the
 * mount table held in the model's dds, and they unmount a path before mounting it. The other
 * classes are small filters, selectors and async wrappers.
 */
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using System;
using System.Collections.Generic;
using System.Diagnostics;
namespace WelsaRen
{
    public static partial class CoreState
    {
        internal sealed partial class vu : FSharpFunc<Dependencies.IFileSystem, Unit>
        {
            /// <summary>
            /// Mounts one drive of this device. The drive's name and the number of drives choose
            /// the path, and the device id from the login token names the entry.
            /// </summary>
            public override Unit Invoke(Dependencies.IFileSystem fs)
            {
                string text = fs.Name();
                // A nameless drive, or the only drive, is mounted straight at thisDevicePath. Any
                // other drive gets a subfolder: base "P" and name "C" give "P/C".
                string text2 = string.Equals(text, "") || drives.Length == 1 ? thisDevicePath : FSharpFunc<string, string>.InvokeFast(PrintfModule.PrintFormatToStringThen(new PrintfFormat<FSharpFunc<string, FSharpFunc<string, string>>, Unit, string, string> ("%s/%s")), thisDevicePath, text);
                string arg = text2;
                // Any earlier mount at the same path is removed before the new wrapper is mounted
                // there.
                model.dds.UnMount(arg);
                // The wrapper is built for the same path. Its priority, -100, is below the
                // zero-based indexes that MountDevice gives the other devices.
                model.dds.Mount(arg, Dependencies.createWrapperFS(arg, fs), null, FSharpOption<int>.Some(-100), null);
                // Pairs "/" plus this device's id with "/This Device". Every drive sets the same
                // pair, whatever path it was mounted at.
                model.dds.AddMountNormalizedPath(PrintfModule.PrintFormatToStringThen(new PrintfFormat<FSharpFunc<string, string>, Unit, string, string> ("/%s")).Invoke(loginToken.DeviceId.ToString()), PrintfModule.PrintFormatToStringThen(new PrintfFormat<FSharpFunc<string, string>, Unit, string, string> ("/%s")).Invoke("This Device"));
                return null;
            }
            /// <summary>
            /// Captured state: the model whose mount table is changed, all drives (only their count
            /// is read), the base path, and the login token (only its device id is read).
            /// </summary>
            public CoreTypes.CoreModel model;
            public Dependencies.IFileSystem[] drives;
            public string thisDevicePath;
            public Shared.TokenResult loginToken;

            [DebuggerNonUserCode]
            internal vu(CoreTypes.CoreModel model, Dependencies.IFileSystem[] drives, string thisDevicePath, Shared.TokenResult loginToken)
            {
                this.model = model;
                this.drives = drives;
                this.thisDevicePath = thisDevicePath;
                this.loginToken = loginToken;
            }
        }

        /// <summary>
        /// Predicate over mount table entries. It keeps the entries whose path starts with the
        /// devices path, where MountDevice places its mounts.
        /// </summary>
        [Serializable]
        internal sealed class DeviceMountFilter : FSharpFunc<KeyValuePair<string, Dependencies.MountedFileSystemInfo>, bool>
        {
            [DebuggerNonUserCode]
            internal DeviceMountFilter()
            {
            }
            public override bool Invoke(KeyValuePair<string, Dependencies.MountedFileSystemInfo> p)
            {
                return p.Key.StartsWith(Config.MY_DEVICES_PATH);
            }

            /// <summary>
            /// One instance is shared because the predicate holds no state.
            /// </summary>
            internal static readonly DeviceMountFilter Instance = new DeviceMountFilter();
        }

        /// <summary>
        /// Model updater sent inside an AsyncUpdate message. It copies the model with only the
        /// device map field replaced, which is the one after ddq, and it returns an empty command
        /// list.
        /// </summary>
        [Serializable]
        internal sealed class DevicesUpdate : FSharpFunc<CoreTypes.CoreModel, Tuple<CoreTypes.CoreModel, FSharpList<FSharpFunc<FSharpFunc<CoreTypes.CoreMsg, Unit>, Unit>>>>
        {
            public FSharpMap<Guid, Shared.Device> devices;
            [DebuggerNonUserCode]
            internal DevicesUpdate(FSharpMap<Guid, Shared.Device> devices)
            {
                this.devices = devices;
            }
            public override Tuple<CoreTypes.CoreModel, FSharpList<FSharpFunc<FSharpFunc<CoreTypes.CoreMsg, Unit>, Unit>>> Invoke(CoreTypes.CoreModel model)
            {
                return new Tuple<CoreTypes.CoreModel, FSharpList<FSharpFunc<FSharpFunc<CoreTypes.CoreMsg, Unit>, Unit>>>(new CoreTypes.CoreModel(model.ddf, model.ddg, model.ddh, model.ddi, model.ddj, model.ddk, model.ddl, model.ddm, model.ddn, model.ddo, model.ddp, model.ddq, devices, model.dds, model.ddt, model.ddu, model.ddv, model.ddw), FSharpList<FSharpFunc<FSharpFunc<CoreTypes.CoreMsg, Unit>, Unit>>.Empty);
            }
        }

        /// <summary>
        /// Map filter that drops the entry keyed by the logged-in device's id, leaving the
        /// account's other devices. The device value is ignored.
        /// </summary>
        [Serializable]
        internal sealed class OtherDeviceFilter : OptimizedClosures.FSharpFunc<Guid, Shared.Device, bool>
        {
            public Shared.TokenResult loginToken;
            [DebuggerNonUserCode]
            internal OtherDeviceFilter(Shared.TokenResult loginToken)
            {
                this.loginToken = loginToken;
            }
            public override bool Invoke(Guid k, Shared.Device _arg1)
            {
                Guid deviceId = loginToken.DeviceId;
                // F# generic equality compares the Guids by value.
                return !LanguagePrimitives.HashCompare.GenericEqualityIntrinsic(k, deviceId);
            }
        }

        /// <summary>
        /// Holds a printf closure that already has its first string, and applies the second string
        /// to it.
        /// </summary>
        [Serializable]
        internal sealed class DeviceMountPathTail : FSharpFunc<string, string>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<string, string> clo2;
            [DebuggerNonUserCode]
            internal DeviceMountPathTail(FSharpFunc<string, string> clo2)
            {
                this.clo2 = clo2;
            }
            public override string Invoke(string arg20)
            {
                return clo2.Invoke(arg20);
            }
        }

        /// <summary>
        /// Curried wrapper around a two-string printf closure. Invoke applies the first string and
        /// returns a DeviceMountPathTail, and the tail applies the second string, so the result
        /// matches calling the printf closure directly.
        /// </summary>
        [Serializable]
        internal sealed class DeviceMountPathFormat : FSharpFunc<string, FSharpFunc<string, string>>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<string, FSharpFunc<string, string>> clo1;
            [DebuggerNonUserCode]
            internal DeviceMountPathFormat(FSharpFunc<string, FSharpFunc<string, string>> clo1)
            {
                this.clo1 = clo1;
            }
            public override FSharpFunc<string, string> Invoke(string arg10)
            {
                FSharpFunc<string, string> clo = clo1.Invoke(arg10);
                return new DeviceMountPathTail(clo);
            }
        }

        /// <summary>
        /// Display-path twin of DeviceMountPathTail: it applies the second string to the partly
        /// applied closure.
        /// </summary>
        [Serializable]
        internal sealed class DeviceDisplayPathTail : FSharpFunc<string, string>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<string, string> clo2;
            [DebuggerNonUserCode]
            internal DeviceDisplayPathTail(FSharpFunc<string, string> clo2)
            {
                this.clo2 = clo2;
            }
            public override string Invoke(string arg20)
            {
                return clo2.Invoke(arg20);
            }
        }

        /// <summary>
        /// Display-path twin of DeviceMountPathFormat, built the same way.
        /// </summary>
        [Serializable]
        internal sealed class DeviceDisplayPathFormat : FSharpFunc<string, FSharpFunc<string, string>>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<string, FSharpFunc<string, string>> clo1;
            [DebuggerNonUserCode]
            internal DeviceDisplayPathFormat(FSharpFunc<string, FSharpFunc<string, string>> clo1)
            {
                this.clo1 = clo1;
            }
            public override FSharpFunc<string, string> Invoke(string arg10)
            {
                FSharpFunc<string, string> clo = clo1.Invoke(arg10);
                return new DeviceDisplayPathTail(clo);
            }
        }

        [Serializable]
        internal sealed class MountDevice : OptimizedClosures.FSharpFunc<int, KeyValuePair<Guid, Shared.Device>, Unit>
        {
            public CoreTypes.CoreModel model;
            [DebuggerNonUserCode]
            internal MountDevice(CoreTypes.CoreModel model)
            {
                this.model = model;
            }
            /// <summary>
            /// Mounts one other device. i is the device's zero-based position in the order set by
            /// MountDevices, and it becomes the mount priority.
            /// </summary>
            public override Unit Invoke(int i, KeyValuePair<Guid, Shared.Device> device)
            {
                string item = device.Value.Name;
                Shared.EntryMetadata item2 = Shared.EntryMetadata.Folder;
                // The device's share is reached through PeerAPI.sharedFS and wrapped for the
                // devices path. The share record is filled from the device's name, id and value
                // and the Folder entry kind.
                Dependencies.IFileSystem fs = Dependencies.createWrapperFS(Config.MY_DEVICES_PATH, PeerAPI.sharedFS(coreClientProxy, new Shared.SharedWithMe(item, device.Key, 31L, device.Value, item2)));
                // The mount path is the devices path plus the full id, so two devices with the
                // same name still get distinct paths.
                string arg = FSharpFunc<string, string>.InvokeFast(new DeviceMountPathFormat(PrintfModule.PrintFormatToStringThen(new PrintfFormat<FSharpFunc<string, FSharpFunc<string, string>>, Unit, string, string> ("%s/%s"))), Config.MY_DEVICES_PATH, device.Key.ToString());
                // The display path uses the device's name. When the name is null, empty or
                // whitespace, it uses "Device " and the id's first dash-separated group instead:
                // id 1a2b3c4d-... gives "Device 1a2b3c4d".
                string arg2 = FSharpFunc<string, string>.InvokeFast(new DeviceDisplayPathFormat(PrintfModule.PrintFormatToStringThen(new PrintfFormat<FSharpFunc<string, FSharpFunc<string, string>>, Unit, string, string> ("%s/%s"))), Config.MY_DEVICES_NORMALIZED_PATH, string.IsNullOrWhiteSpace(device.Value.Name) ? PrintfModule.PrintFormatToStringThen(new PrintfFormat<FSharpFunc<string, string>, Unit, string, string> ("Device %s")).Invoke(device.Key.ToString().Split('-')[0]) : device.Value.Name);
                // Removes any mount at this path, mounts the share with priority i, then pairs the
                // mount path with its display path.
                model.dds.UnMount(arg);
                model.dds.Mount(arg, fs, null, FSharpOption<int>.Some(i), null);
                model.dds.AddMountNormalizedPath(arg, arg2);
                FSharpOption<string> arg3;
                // Only online devices get a colour. The first colour is used when a peer is known
                // for the device's public key, with dbz set and an open data channel in dcb;
                // otherwise the second colour is used. Offline devices get none.
                if (device.Value.IsOnline)
                {
                    // Peers in ddg are looked up by the device's public key, not by its id.
                    FSharpOption<CoreTypes.Peer> fSharpOption = model.ddg.TryFind(device.Value.PublicKey);
                    bool flag = false;
                    if (fSharpOption != null)
                    {
                        CoreTypes.Peer value = fSharpOption.Value;
                        // Both options must be present before dcb.Value is read. A missing peer or
                        // a missing option leaves flag false.
                        if (value.dbz != null && value.dcb != null)
                        {
                            WebRTC.RTCDataChannelState readyState = value.dcb.Value.ReadyState;
                            WebRTC.RTCDataChannelState item3 = WebRTC.RTCDataChannelState.Open;
                            flag = readyState.Equals(item3, LanguagePrimitives.GenericEqualityComparer);
                        }
                    }
                    arg3 = flag ? FSharpOption<string>.Some("#00c853") : FSharpOption<string>.Some("#2937f0");
                }
                else
                {
                    arg3 = null;
                }
                // The icon always follows the device type. The colour is arg3, which is None for
                // offline devices.
                model.dds.AddMountIconOverides(arg, new Dependencies.IconOverrides(FSharpOption<Shared.Icon>.Some(Shared.Icon.NewDevice(device.Value.DeviceType)), arg3));
                return null;
            }
        }

        /// <summary>
        /// Sort key for the first sort pass: the device name.
        /// </summary>
        [Serializable]
        internal sealed class DeviceNameKey : FSharpFunc<KeyValuePair<Guid, Shared.Device>, string>
        {
            [DebuggerNonUserCode]
            internal DeviceNameKey()
            {
            }
            public override string Invoke(KeyValuePair<Guid, Shared.Device> d)
            {
                return d.Value.Name;
            }

            internal static readonly DeviceNameKey Instance = new DeviceNameKey();
        }

        /// <summary>
        /// Comparer that puts online devices first.
        /// </summary>
        [Serializable]
        internal sealed class OnlineFirstComparer : OptimizedClosures.FSharpFunc<KeyValuePair<Guid, Shared.Device>, KeyValuePair<Guid, Shared.Device>, int>
        {
            [DebuggerNonUserCode]
            internal OnlineFirstComparer()
            {
            }
            /// <summary>
            /// Returns -1 when only a is online, 1 when only b is online, and 0 when both are the
            /// same. For example, with a online and b offline, item is 0 and item2 is 1, and 0 &lt;
            /// 1 gives -1.
            /// </summary>
            public override int Invoke(KeyValuePair<Guid, Shared.Device> a, KeyValuePair<Guid, Shared.Device> b)
            {
                int item = b.Value.IsOnline ? 1 : 0;
                int item2 = a.Value.IsOnline ? 1 : 0;
                if (item < item2)
                {
                    return -1;
                }

                return item > item2 ? 1 : 0;
            }

            internal static readonly OnlineFirstComparer Instance = new OnlineFirstComparer();
        }

        [Serializable]
        internal sealed class MountDevices : FSharpFunc<Unit, FSharpAsync<Unit>>
        {
            public CoreTypes.CoreModel model;
            /// <summary>
            /// devices holds the devices to mount. allDevices is the full map stored in the model,
            /// and when built by DevicesReceived it also holds this device.
            /// </summary>
            public FSharpMap<Guid, Shared.Device> devices;
            public FSharpMap<Guid, Shared.Device> allDevices;
            [DebuggerNonUserCode]
            internal MountDevices(CoreTypes.CoreModel model, FSharpMap<Guid, Shared.Device> devices, FSharpMap<Guid, Shared.Device> allDevices)
            {
                this.model = model;
                this.devices = devices;
                this.allDevices = allDevices;
            }
            public override FSharpAsync<Unit> Invoke(Unit unitVar)
            {
                // Devices are ordered by name first. Seq.sortWith below is a stable sort, so name
                // order is kept within the online group and within the offline group.
                IEnumerable<KeyValuePair<Guid, Shared.Device>> enumerable = SeqModule.SortBy(DeviceNameKey.Instance, devices);
                IEnumerable<KeyValuePair<Guid, Shared.Device>> raw;
                // The sorted sequence is checked for null before use; a null result throws
                // ArgumentNullException naming source.
                if (enumerable != null)
                {
                    raw = enumerable;
                }
                else
                {
                    throw new ArgumentNullException("source");
                }
                // Indexes count from zero over the final order, so online devices take the lowest
                // priorities. For example, online B and offline A are sorted by name to A, B, then
                // online-first to B(0), A(1).
                SeqModule.IterateIndexed(new MountDevice(model), SeqModule.SortWith(OnlineFirstComparer.Instance, raw));
                // The device list is stored through a dispatched update once the devices are
                // mounted (the shares are before): its arrival tells that all of them are.
                coreClientProxy.Dispatch(CoreTypes.CoreMsg.NewAsyncUpdate(new DevicesUpdate(allDevices)));
                // The work is already done when the delayed body runs, so the returned async does
                // nothing further.
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
            }
        }

        /// <summary>
        /// Continuation that ignores its unit input and returns the stored computation. BindThen
        /// uses it as its second step.
        /// </summary>
        [Serializable]
        internal sealed class ContinueWith : FSharpFunc<Unit, FSharpAsync<Unit>>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpAsync<Unit> computation2;
            [DebuggerNonUserCode]
            internal ContinueWith(FSharpAsync<Unit> computation2)
            {
                this.computation2 = computation2;
            }
            public override FSharpAsync<Unit> Invoke(Unit unitVar0)
            {
                return computation2;
            }
        }

        /// <summary>
        /// Async body that runs computation1 and then the continuation part2 in the given
        /// activation context, through the async Bind primitive.
        /// </summary>
        [Serializable]
        internal sealed class BindThen : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpAsync<Unit> computation1;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<Unit, FSharpAsync<Unit>> part2;
            [DebuggerNonUserCode]
            internal BindThen(FSharpAsync<Unit> computation1, FSharpFunc<Unit, FSharpAsync<Unit>> part2)
            {
                this.computation1 = computation1;
                this.part2 = part2;
            }
            public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt)
            {
                return AsyncPrimitives.Bind(ctxt, computation1, part2);
            }
        }

        [Serializable]
        internal sealed class DevicesReceived : FSharpFunc<FSharpMap<Guid, Shared.Device>, FSharpAsync<Unit>>
        {
            public CoreTypes.CoreModel model;
            public Shared.TokenResult loginToken;
            [DebuggerNonUserCode]
            internal DevicesReceived(CoreTypes.CoreModel model, Shared.TokenResult loginToken)
            {
                this.model = model;
                this.loginToken = loginToken;
            }
            public override FSharpAsync<Unit> Invoke(FSharpMap<Guid, Shared.Device> devices)
            {
                // The device list is stored once they are mounted (MountDevices). The mounting
                // below uses the model captured when this closure was built, not the updated one.
                // Only other devices are mounted. This device is mounted separately under "This
                // Device".
                FSharpMap<Guid, Shared.Device> other = MapModule.Filter(new OtherDeviceFilter(loginToken), devices);
                // action is an empty async in both branches. The branches differ only in the
                // unmount, which runs when Invoke is called, not when the returned async runs.
                FSharpAsync<Unit> action;
                FSharpAsync<Unit> arg;
                if (other.IsEmpty)
                {
                    arg = ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
                }
                else
                {
                    // Removes the mount at the devices path before the other devices are mounted.
                    // When there are no other devices this step is skipped, and the mount table is
                    // left as it is.
                    model.dds.UnMount(Config.MY_DEVICES_PATH);
                    arg = ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
                }
                action = arg;
                // Delay defers MountDevices until the combined async runs after action. With an
                // empty map it still runs, and then it only dispatches the device list.
                FSharpAsync<Unit> computation = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>(new MountDevices(model, other, devices));
                ContinueWith part = new ContinueWith(computation);
                return AsyncPrimitives.MakeAsync(new BindThen(action, part));
            }
        }

        /// <summary>
        /// Async body that runs a computation yielding the device map and passes that map to
        /// binder, whose async becomes the rest of the run.
        /// </summary>
        [Serializable]
        internal sealed class BindDevices : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpAsync<FSharpMap<Guid, Shared.Device>> computation;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<FSharpMap<Guid, Shared.Device>, FSharpAsync<Unit>> binder;
            [DebuggerNonUserCode]
            internal BindDevices(FSharpAsync<FSharpMap<Guid, Shared.Device>> computation, FSharpFunc<FSharpMap<Guid, Shared.Device>, FSharpAsync<Unit>> binder)
            {
                this.computation = computation;
                this.binder = binder;
            }
            public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt)
            {
                return AsyncPrimitives.Bind(ctxt, computation, binder);
            }
        }

        /// <summary>
        /// Predicate over mount table entries that keeps the entries whose path starts with the
        /// shared-with-me path.
        /// </summary>
        [Serializable]
        internal sealed class SharedMountFilter : FSharpFunc<KeyValuePair<string, Dependencies.MountedFileSystemInfo>, bool>
        {
            [DebuggerNonUserCode]
            internal SharedMountFilter()
            {
            }
            public override bool Invoke(KeyValuePair<string, Dependencies.MountedFileSystemInfo> p)
            {
                return p.Key.StartsWith(Config.SHARED_WITH_ME_PATH);
            }

            internal static readonly SharedMountFilter Instance = new SharedMountFilter();
        }

        /// <summary>
        /// Projects a login result to its token string. One instance is shared.
        /// </summary>
        [Serializable]
        internal sealed class TokenSelector : FSharpFunc<Shared.TokenResult, string>
        {
            [DebuggerNonUserCode]
            internal TokenSelector()
            {
            }
            public override string Invoke(Shared.TokenResult l)
            {
                return l.Token;
            }

            internal static readonly TokenSelector Instance = new TokenSelector();
        }

        /// <summary>
        /// Async body that completes at once with the stored map, as a return step that does not
        /// wait.
        /// </summary>
        [Serializable]
        internal sealed class ReturnSharedWithMe : FSharpFunc<AsyncActivation<FSharpMap<Guid, FSharpList<Shared.SharedWithMe>>>, AsyncReturn>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpMap<Guid, FSharpList<Shared.SharedWithMe>> value;
            [DebuggerNonUserCode]
            internal ReturnSharedWithMe(FSharpMap<Guid, FSharpList<Shared.SharedWithMe>> value)
            {
                this.value = value;
            }
            public override AsyncReturn Invoke(AsyncActivation<FSharpMap<Guid, FSharpList<Shared.SharedWithMe>>> ctxt)
            {
                return AsyncActivation<FSharpMap<Guid, FSharpList<Shared.SharedWithMe>>>.Success(ctxt, value);
            }
        }
    }
}
