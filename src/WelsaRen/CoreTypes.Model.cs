using System;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Shared;
using Shared.BridgeMessages;
using static Shared.Client;

namespace WelsaRen
{
    public static partial class CoreTypes
    {
        /// <summary>Where a peer's WebRTC connection stands; hashed as its number.</summary>
        public enum ConnectionStatus
        {
            NotConnected,
            Connecting,
            Connected
        }

        /// <summary>The UI's colour scheme, stored under "Theme".</summary>
        public enum Theme
        {
            Light,
            Dark
        }

        /// <summary>
        /// What the core needs from the platform it runs on: its settings, the machine's name, a
        /// way to show notifications, the file system of a local drive, the drive it mounts at, a
        /// way to open a file there and to ask whether that file exists, the kind of device and a
        /// line describing it.
        /// </summary>
        [Serializable]
        [CompilationMapping(SourceConstructFlags.RecordType)]
        public sealed class Dependencies
        {
            public Dependencies(StringStorage storage, FSharpFunc<Unit, string> createName, FSharpFunc<Notification, Unit> showNotification,
                FSharpFunc<string, FSharpOption<WelsaRen.Dependencies.IFileSystem>> getDriveFileSystem, FSharpFunc<Unit, string> getMountPoint,
                FSharpFunc<string, Unit> openFile, FSharpFunc<string, bool> canOpenFile, DeviceType deviceType, string deviceInfo)
            {
                Storage = storage;
                this.createName = createName;
                ShowNotification = showNotification;
                GetDriveFileSystem = getDriveFileSystem;
                GetMountPoint = getMountPoint;
                OpenFile = openFile;
                CanOpenFile = canOpenFile;
                DeviceType = deviceType;
                DeviceInfo = deviceInfo;
            }

            [CompilationMapping(SourceConstructFlags.Field, 0)]
            public StringStorage Storage { get; }

            [CompilationMapping(SourceConstructFlags.Field, 1)]
            public FSharpFunc<Unit, string> createName { get; }

            [CompilationMapping(SourceConstructFlags.Field, 2)]
            public FSharpFunc<Notification, Unit> ShowNotification { get; }

            [CompilationMapping(SourceConstructFlags.Field, 3)]
            public FSharpFunc<string, FSharpOption<WelsaRen.Dependencies.IFileSystem>> GetDriveFileSystem { get; }

            [CompilationMapping(SourceConstructFlags.Field, 4)]
            public FSharpFunc<Unit, string> GetMountPoint { get; }

            [CompilationMapping(SourceConstructFlags.Field, 5)]
            public FSharpFunc<string, Unit> OpenFile { get; }

            [CompilationMapping(SourceConstructFlags.Field, 6)]
            public FSharpFunc<string, bool> CanOpenFile { get; }

            [CompilationMapping(SourceConstructFlags.Field, 7)]
            public DeviceType DeviceType { get; }

            [CompilationMapping(SourceConstructFlags.Field, 8)]
            public string DeviceInfo { get; }
        }

        /// <summary>
        /// The core's state: its key pair, its peers by public key, the pending connect requests
        /// by share, the callbacks waiting for a peer's answer, the bridge's state and hub, the
        /// platform, the device's name, its groups, the login token, the mapped paths both ways,
        /// the user's devices, the virtual file system, whether a login runs, whether the
        /// server's API fits, the signalling messages queued per peer, and whether the bridge
        /// knows this device.
        /// </summary>
        [Serializable]
        [CompilationMapping(SourceConstructFlags.RecordType)]
        public sealed class CoreModel
        {
            public CoreModel(KeyPair ddf, FSharpMap<string, Peer> ddg, FSharpMap<Guid, DateTime> ddh,
                FSharpMap<Guid, Tuple<Type, FSharpFunc<object, Unit>, FSharpFunc<Exception, Unit>>> ddi, BridgeConnectionState ddj,
                FSharpOption<Fable.SignalR.Elmish.Elmish.Hub<ServerBridgeMsg, ClientBridgeMsg>> ddk, Dependencies ddl, string ddm,
                FSharpSet<string> ddn, FSharpOption<TokenResult> ddo, FSharpMap<Guid, string> ddp, FSharpMap<string, Guid> ddq,
                FSharpMap<Guid, Device> ddr, WelsaRen.Dependencies.IMountableFileSystem dds, bool ddt, FSharpOption<bool> ddu,
                FSharpMap<string, FSharpList<ClientBridgeMsg>> ddv, bool ddw)
            {
                this.ddf = ddf;
                this.ddg = ddg;
                this.ddh = ddh;
                this.ddi = ddi;
                this.ddj = ddj;
                this.ddk = ddk;
                this.ddl = ddl;
                this.ddm = ddm;
                this.ddn = ddn;
                this.ddo = ddo;
                this.ddp = ddp;
                this.ddq = ddq;
                this.ddr = ddr;
                this.dds = dds;
                this.ddt = ddt;
                this.ddu = ddu;
                this.ddv = ddv;
                this.ddw = ddw;
            }

            [CompilationMapping(SourceConstructFlags.Field, 0)]
            public KeyPair ddf { get; }

            [CompilationMapping(SourceConstructFlags.Field, 1)]
            public FSharpMap<string, Peer> ddg { get; }

            [CompilationMapping(SourceConstructFlags.Field, 2)]
            public FSharpMap<Guid, DateTime> ddh { get; }

            [CompilationMapping(SourceConstructFlags.Field, 3)]
            public FSharpMap<Guid, Tuple<Type, FSharpFunc<object, Unit>, FSharpFunc<Exception, Unit>>> ddi { get; }

            [CompilationMapping(SourceConstructFlags.Field, 4)]
            public BridgeConnectionState ddj { get; }

            [CompilationMapping(SourceConstructFlags.Field, 5)]
            public FSharpOption<Fable.SignalR.Elmish.Elmish.Hub<ServerBridgeMsg, ClientBridgeMsg>> ddk { get; }

            [CompilationMapping(SourceConstructFlags.Field, 6)]
            public Dependencies ddl { get; }

            [CompilationMapping(SourceConstructFlags.Field, 7)]
            public string ddm { get; }

            [CompilationMapping(SourceConstructFlags.Field, 8)]
            public FSharpSet<string> ddn { get; }

            [CompilationMapping(SourceConstructFlags.Field, 9)]
            public FSharpOption<TokenResult> ddo { get; }

            [CompilationMapping(SourceConstructFlags.Field, 10)]
            public FSharpMap<Guid, string> ddp { get; }

            [CompilationMapping(SourceConstructFlags.Field, 11)]
            public FSharpMap<string, Guid> ddq { get; }

            [CompilationMapping(SourceConstructFlags.Field, 12)]
            public FSharpMap<Guid, Device> ddr { get; }

            [CompilationMapping(SourceConstructFlags.Field, 13)]
            public WelsaRen.Dependencies.IMountableFileSystem dds { get; }

            [CompilationMapping(SourceConstructFlags.Field, 14)]
            public bool ddt { get; }

            [CompilationMapping(SourceConstructFlags.Field, 15)]
            public FSharpOption<bool> ddu { get; }

            [CompilationMapping(SourceConstructFlags.Field, 16)]
            public FSharpMap<string, FSharpList<ClientBridgeMsg>> ddv { get; }

            [CompilationMapping(SourceConstructFlags.Field, 17)]
            public bool ddw { get; }
        }

        /// <summary>
        /// A running Elmish-style loop over a model: its current model, each change as (old model,
        /// new model, message), each error with the model it happened on, and the way in.
        /// </summary>
        public interface ICoreClient<TModel, TMsg> : IDisposable
        {
            TModel Model { get; }

            IEvent<FSharpHandler<Tuple<TModel, TModel, TMsg>>, Tuple<TModel, TModel, TMsg>> Events { get; }

            IEvent<FSharpHandler<Tuple<TModel, Exception>>, Tuple<TModel, Exception>> Error { get; }

            void Dispatch(TMsg msg);
        }
    }
}
