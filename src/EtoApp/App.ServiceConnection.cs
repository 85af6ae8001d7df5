using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Cloudtoid.Interprocess;
using Eto.Forms;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Shared;
using Thoth.Json.Net;
using WelsaRen;
using static WelsaRen.CoreTypes;
using static WelsaRen.CoreTypes.IPCTypes;
using static WelsaRen.Dependencies;
using static WelsaRen.Streams;
using CallbackDictionary = System.Collections.Generic.Dictionary<System.Guid, System.Tuple<Microsoft.FSharp.Core.FSharpFunc<object, Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Core.FSharpFunc<System.Exception, Microsoft.FSharp.Core.Unit>>>;

namespace EtoApp;

// The pieces of App whose code was lost: the UI program that runApp starts, the connection to the
// service over the queues, the body of a remote call and of the reply loop, the pickers of the UI
// dependencies and the closures that had no body.
public static partial class App
{
    /// <summary>
    /// The UI: the core client (the service's, or one in this process when the service does not
    /// answer), the download client and the UI dependencies, then App.program on the Eto
    /// application until it quits.
    /// </summary>
    internal sealed class AppProgram : FSharpFunc<Unit, int>
    {
        internal static readonly AppProgram Instance = new AppProgram();

        internal AppProgram()
        {
        }

        public override int Invoke(Unit unitVar)
        {
            ICoreClient<CoreModel, CoreMsg> coreClient = createCoreClientProxy(DriveMountPoint.Instance);
            var downloadDependencies = new Services.DownloadManager.Types.DownloadDependencies(coreClient);
            ICoreClient<Services.DownloadManager.Types.Model, Services.DownloadManager.Types.Msg> dmClient = CoreClient.createCoreClient(downloadDependencies,
                DownloadStateInitializer.InitFunction, new DownloadUpdater(downloadDependencies), NoOpModelHandler.DiscardHandler);
            var application = new Application(Eto.Platform.Detect);
            return Fabulous.Eto.Program.run(program, new Tuple<ICoreClient<CoreModel, CoreMsg>, ICoreClient<Services.DownloadManager.Types.Model, Services.DownloadManager.Types.Msg>, UIDependencies.UIDependencies>(coreClient, dmClient, uiDependencies), application);
        }
    }

    /// <summary>The drive the service mounts the files on (T:).</summary>
    internal sealed class DriveMountPoint : FSharpFunc<Unit, string>
    {
        internal static readonly DriveMountPoint Instance = new DriveMountPoint();

        internal DriveMountPoint()
        {
        }

        public override string Invoke(Unit unitVar) => "T:";
    }

    /// <summary>Prints the two strings with the format it wraps ("Error: %s %s").</summary>
    internal sealed class CurriedStringActionWrapper : FSharpFunc<string, FSharpFunc<string, Unit>>
    {
        public FSharpFunc<string, FSharpFunc<string, Unit>> inner;

        internal CurriedStringActionWrapper(FSharpFunc<string, FSharpFunc<string, Unit>> inner)
        {
            this.inner = inner;
        }

        public override FSharpFunc<string, Unit> Invoke(string value) => inner.Invoke(value);
    }

    /// <summary>A failure of the connection to the service is printed and ends the startup quietly.</summary>
    internal sealed class ExceptionOptionMapper : FSharpFunc<Exception, FSharpOption<FSharpAsync<Unit>>>
    {
        internal static readonly ExceptionOptionMapper Instance = new ExceptionOptionMapper();

        internal ExceptionOptionMapper()
        {
        }

        public override FSharpOption<FSharpAsync<Unit>> Invoke(Exception e) => FSharpOption<FSharpAsync<Unit>>.Some(LogErrorAsync(e));
    }

    internal sealed partial class FolderPickerStart
    {
        /// <summary>The folder dialog runs on the UI thread; Some folder, or None when cancelled.</summary>
        public override FSharpAsync<FSharpOption<string>> Invoke(Unit unitVar) =>
            FSharpAsync.AwaitTask(Application.Instance.InvokeAsync<FSharpOption<string>>(FolderPicker.Invoke));
    }

    internal sealed partial class StreamListStart
    {
        /// <summary>
        /// The files chosen in an open-file dialog (several may be chosen), each with its name and
        /// a stream that reads it; empty when cancelled.
        /// </summary>
        public override FSharpAsync<FSharpList<Tuple<string, Streams.IStream>>> Invoke(Unit unitVar) =>
            FSharpAsync.AwaitTask(Application.Instance.InvokeAsync<FSharpList<Tuple<string, Streams.IStream>>>(() =>
            {
                var dialog = new OpenFileDialog { MultiSelect = true };
                if (dialog.ShowDialog((Window)null) != DialogResult.Ok)
                    return FSharpList<Tuple<string, Streams.IStream>>.Empty;
                return ListModule.OfSeq(dialog.Filenames.Select(file => new Tuple<string, Streams.IStream>(
                    Path.GetFileName(file), new StreamExtensions.SystemStreamStream(File.OpenRead(file), FSharpOption<string>.Some(file)))));
            }));
    }

    internal sealed partial class PublishRequest<A, R>
    {
        /// <summary>
        /// Keeps the call's continuations under its id until the reply comes (the reply loop
        /// decodes the answer into R), then sends CallFunc with the argument as JSON.
        /// </summary>
        public override Unit Invoke(Tuple<FSharpFunc<R, Unit>, FSharpFunc<Exception, Unit>, FSharpFunc<OperationCanceledException, Unit>> tupledArg)
        {
            FSharpFunc<R, Unit> onSuccess = tupledArg.Item1;
            FSharpFunc<Exception, Unit> onError = tupledArg.Item2;
            lock (callbackDictionary)
                callbackDictionary[callBackId] = new Tuple<FSharpFunc<object, Unit>, FSharpFunc<Exception, Unit>>(new JsonResponseHandler<R>(onSuccess, onError), onError);
            string args = Encode.Auto.toString(4, arg, null, FSharpOption<ExtraCoders>.Some(Config.extra), null);
            IPCClientMessage message = IPCClientMessage.NewCallFunc(propertyName, funcName, args, callBackId);
            pClient.TryEnqueue(Encoding.Default.GetBytes(Encode.Auto.toString(4, message, null, FSharpOption<ExtraCoders>.Some(Config.extra), null)));
            return null;
        }
    }

    internal sealed partial class PublishingFileSystem
    {
        internal PublishingFileSystem(IPublisher pClient, CallbackDictionary callbackDictionary, WelsaRen.Dependencies.IMountableFileSystem localVFS)
        {
            this.pClient = pClient;
            this.callbackDictionary = callbackDictionary;
            this.localVFS = localVFS;
        }

        /// <summary>Like the other file operations: a local file is changed here, any other by the service.</summary>
        FSharpAsync<Unit> WelsaRen.Dependencies.IFileSystem.SetFileLength(string path, long length) =>
            ExtraTopLevelOperators.DefaultAsyncBuilder.Bind(((WelsaRen.Dependencies.IFileSystem)localVFS).FileExists(path),
                FuncConvert.FromFunc<bool, FSharpAsync<Unit>>(exists => exists
                    ? ((WelsaRen.Dependencies.IFileSystem)localVFS).SetFileLength(path, length)
                    : InvokeRemoteAsync<Tuple<string, long>, Unit>(pClient, callbackDictionary, Guid.NewGuid(), "VFS", "SetFileLength", new Tuple<string, long>(path, length))));
    }

    /// <summary>The service's queue names for an id (a client's or a stream's): it publishes on "&lt;id&gt;_server" and reads "&lt;id&gt;_client".</summary>
    internal static QueueOptions ServerQueue(Guid id) => new QueueOptions(id + "_server", 1048576L);

    internal static QueueOptions ClientQueue(Guid id) => new QueueOptions(id + "_client", 1048576L);

    /// <summary>
    /// Connects to the service: sends a new client id on "tmsl", opens the client's two queues,
    /// builds the proxies of the VFS, the storage, the peers and the dependencies, waits for the
    /// service's first model, then makes the client (ClientEventLoop) and puts it in clientRef.
    /// </summary>
    internal sealed class ClientQueueSetupAsync : FSharpFunc<Unit, FSharpAsync<Unit>>
    {
        public FSharpFunc<Unit, string> getMountPoint;
        public FSharpRef<ICoreClient<CoreModel, CoreMsg>> clientRef;

        internal ClientQueueSetupAsync(FSharpFunc<Unit, string> getMountPoint, FSharpRef<ICoreClient<CoreModel, CoreMsg>> clientRef)
        {
            this.getMountPoint = getMountPoint;
            this.clientRef = clientRef;
        }

        public override FSharpAsync<Unit> Invoke(Unit unitVar)
        {
            var factory = new QueueFactory();
            Guid clientId = Guid.NewGuid();
            using (IPublisher connect = factory.CreatePublisher(new QueueOptions("tmsl", 1048576L)))
                connect.TryEnqueue(clientId.ToByteArray());
            IPublisher pClient = factory.CreatePublisher(ClientQueue(clientId));
            ISubscriber sServer = factory.CreateSubscriber(ServerQueue(clientId));

            var msgEvents = new FSharpEvent<Tuple<CoreModel, CoreModel, CoreMsg>>();
            var errorEvents = new FSharpEvent<Tuple<CoreModel, Exception>>();
            var callbackDictionary = new CallbackDictionary();
            var model = new FSharpRef<CoreModel>(null);

            // Mounts made in this process stay in a local VFS (named after the program's
            // executable); the rest goes to the service's.
            WelsaRen.Dependencies.IMountableFileSystem localVFS = new WelsaRen.Dependencies.VFS(Path.GetFileNameWithoutExtension(Environment.ProcessPath ?? "vfs"), NoOpFileAsync.Instance);
            WelsaRen.Dependencies.IMountableFileSystem vfsProxy = new PublishingFileSystem(pClient, callbackDictionary, localVFS);
            var storageCall = new GetStringFunc(pClient, callbackDictionary);
            var storage = new StringStorage(
                ((FSharpFunc<string, FSharpFunc<string, string>>)((FSharpTypeFunc)storageCall.Specialize<string>()).Specialize<string>()).Invoke("Get"),
                new SetInvoker(pClient, callbackDictionary),
                ((FSharpFunc<string, FSharpFunc<Unit, Unit>>)((FSharpTypeFunc)storageCall.Specialize<Unit>()).Specialize<Unit>()).Invoke("Clear"));
            FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, string>>>>> formatDeviceInfo =
                PrintfModule.PrintFormatToStringThen(
                    new PrintfFormat<FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, string>>>>>, Unit, string, string, Tuple<string, string, string, string, string>>("%s, %s, %s, %s, %s"));
            string deviceInfo = FSharpFunc<string, string>.InvokeFast<string, string, string, string>(new CurriedPathQuint(formatDeviceInfo),
                RuntimeInformation.FrameworkDescription, RuntimeInformation.OSArchitecture.ToString(), RuntimeInformation.ProcessArchitecture.ToString(),
                RuntimeInformation.RuntimeIdentifier, RuntimeInformation.OSDescription);
            var depenenciesProxy = new WelsaRen.CoreTypes.Dependencies(storage, MachineNameProvider.Instance, NotificationPublisher.Ignore, FileSystemLookup.Factory,
                EmptyStringProvider.Empty, new FileOpenHandler(getMountPoint, clientRef), new MountPointExistsCheck(getMountPoint), deviceType(), deviceInfo);
            FSharpFunc<Shared.Client.PeerId, IPeerAPI> peerProxy = new PeerApiFactory(pClient, callbackDictionary);

            FSharpAsync<Unit> initModel = FSharpAsync.FromContinuations(new ClientRequestContinuation(msgEvents, sServer, pClient, callbackDictionary, model, vfsProxy, depenenciesProxy, peerProxy));
            return AsyncPrimitives.MakeAsync(new AsyncStartWrapper(initModel, new ClientEventLoop(clientRef, msgEvents, errorEvents, sServer, pClient, callbackDictionary, model)));
        }
    }

    /// <summary>The kind of this device, as createCoreClientProxy finds it.</summary>
    internal static DeviceType deviceType() =>
        RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? DeviceType.Windows
        : RuntimeInformation.IsOSPlatform(OSPlatform.OSX) ? DeviceType.MacOS
        : RuntimeInformation.IsOSPlatform(OSPlatform.Linux) ? DeviceType.Linux
        : DeviceType.Unknown;

    internal sealed partial class MessageLoopBody
    {
        /// <summary>The model's changes handed to their handlers, one after another.</summary>
        private System.Threading.Tasks.Task changesHandled = System.Threading.Tasks.Task.CompletedTask;

        /// <summary>
        /// Takes the service's next message and acts on it: the first model (it ends the wait of
        /// ClientRequestContinuation), a change of the model with its message, or the answer to a
        /// call (the call's continuation runs, its entry is removed; a stream is read and written
        /// over the queues of its id). The changes' handlers and the answers' continuations run off
        /// this thread, in order for the changes: one that waits on a call of this client would
        /// otherwise wait for an answer only this thread takes.
        /// </summary>
        public override FSharpAsync<Unit> Invoke(Unit unitVar)
        {
            ReadOnlyMemory<byte> frame = sServer.Dequeue(CancellationToken.None);
            FSharpResult<IPCServerMessage, string> decoded = Decode.fromString(
                Decode.Auto.generateDecoder<IPCServerMessage>(null, FSharpOption<ExtraCoders>.Some(Config.extra)), Encoding.Default.GetString(frame.Span));
            if (decoded.IsError)
            {
                Console.WriteLine("Failed to read message " + decoded.ErrorValue);
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
            }
            switch (decoded.ResultValue)
            {
                case IPCServerMessage.InitialModel initial:
                    bool first = model.contents == null;
                    model.contents = ToCoreModel(initial.Item);
                    if (first)
                        Continuation.Invoke(null);
                    break;
                case IPCServerMessage.Events events:
                    CoreModel previous = model.contents;
                    model.contents = ToCoreModel(events.Item1);
                    var change = new Tuple<CoreModel, CoreModel, CoreMsg>(previous, model.contents, events.Item2);
                    changesHandled = changesHandled.ContinueWith(_ => msgEvents.Trigger(change), System.Threading.Tasks.TaskScheduler.Default);
                    break;
                case IPCServerMessage.FuncSuccess success:
                    AnswerOffThread(Answer(success.callBackId).Item1, success.res);
                    break;
                case IPCServerMessage.FuncSuccessStream stream:
                    var queues = new QueueFactory();
                    AnswerOffThread(Answer(stream.callBackId).Item1, new EtoApp.IPCStream { sStreamServer = queues.CreateSubscriber(ServerQueue(stream.streamId)), pStreamClient = queues.CreatePublisher(ClientQueue(stream.streamId)) });
                    break;
                case IPCServerMessage.FuncError error:
                    AnswerOffThread(Answer(error.callBackId).Item2, new Exception(error.err));
                    break;
            }
            return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
        }

        private static void AnswerOffThread<T>(FSharpFunc<T, Unit> continuation, T answer) =>
            ThreadPool.QueueUserWorkItem(_ => continuation.Invoke(answer));

        private Tuple<FSharpFunc<object, Unit>, FSharpFunc<Exception, Unit>> Answer(Guid callBackId)
        {
            lock (callbackDictionary)
            {
                Tuple<FSharpFunc<object, Unit>, FSharpFunc<Exception, Unit>> callbacks = callbackDictionary[callBackId];
                callbackDictionary.Remove(callBackId);
                return callbacks;
            }
        }

        /// <summary>
        /// The service's model as this process holds it: its peers call through peerProxy, its
        /// files through vfsProxy, its dependencies through depenenciesProxy; what only the
        /// service has (connections, the hub, pending replies) stays empty.
        /// </summary>
        private CoreModel ToCoreModel(CoreModelIPCData data)
        {
            FSharpMap<string, Peer> peers = MapModule.Map(FuncConvert.FromFunc<string, PeerIPC, Peer>((id, peer) =>
                new Peer(peer.deo, peer.ConnectionStatus, peer.dep, null, FSharpOption<WebRTC.RTCDataChannelBase>.None, peerProxy.Invoke(peer.deo), peer.deq,
                    Array.Empty<AuxConnection>(), Array.Empty<FSharpOption<WebRTC.VirtualDataChannelManager>>())), data.Peers);
            return new CoreModel(data.Id, peers, data.PendingConnections, MapModule.Empty<Guid, Tuple<Type, FSharpFunc<object, Unit>, FSharpFunc<Exception, Unit>>>(),
                Shared.BridgeMessages.BridgeConnectionState.InitialState, FSharpOption<Fable.SignalR.Elmish.Elmish.Hub<Shared.BridgeMessages.ServerBridgeMsg, Shared.BridgeMessages.ClientBridgeMsg>>.None,
                depenenciesProxy, data.DisplayName, SetModule.Empty<string>(), data.LoginToken, data.MappedPaths, data.MappedShares, data.Devices, vfsProxy, false,
                data.ApiVersionCompatible, MapModule.Empty<string, FSharpList<Shared.BridgeMessages.ClientBridgeMsg>>(), data.IdReceived);
        }
    }

    // The constructors of the closures that are made with arguments.
    internal sealed partial class CopyFromOpenedFile
    {
        internal CopyFromOpenedFile(IMountableFileSystem @this, string pathTo, IStream streamFrom)
        {
            this.@this = @this;
            this.pathTo = pathTo;
            this.streamFrom = streamFrom;
        }
    }

    internal sealed partial class CreateTargetIfMissing
    {
        internal CreateTargetIfMissing(IMountableFileSystem @this, string pathTo, IStream streamFrom)
        {
            this.@this = @this;
            this.pathTo = pathTo;
            this.streamFrom = streamFrom;
        }
    }

    internal sealed partial class CopyWhenSourceOpened
    {
        internal CopyWhenSourceOpened(IMountableFileSystem @this, string pathTo)
        {
            this.@this = @this;
            this.pathTo = pathTo;
        }
    }

    internal sealed partial class UsingStreamWriteTo
    {
        internal UsingStreamWriteTo(IMountableFileSystem @this, string pathTo)
        {
            this.@this = @this;
            this.pathTo = pathTo;
        }
    }

    internal sealed partial class CopyFileOrRemote
    {
        internal CopyFileOrRemote(IPublisher pClient, Dictionary<Guid, Tuple<FSharpFunc<object, Unit>, FSharpFunc<Exception, Unit>>> callbackDictionary, IMountableFileSystem localVFS, IMountableFileSystem @this, string pathFrom, string pathTo, bool fFromExists)
        {
            this.pClient = pClient;
            this.callbackDictionary = callbackDictionary;
            this.localVFS = localVFS;
            this.@this = @this;
            this.pathFrom = pathFrom;
            this.pathTo = pathTo;
            this.fFromExists = fFromExists;
        }
    }

    internal sealed partial class CheckTargetExists
    {
        internal CheckTargetExists(IPublisher pClient, Dictionary<Guid, Tuple<FSharpFunc<object, Unit>, FSharpFunc<Exception, Unit>>> callbackDictionary, IMountableFileSystem localVFS, IMountableFileSystem @this, string pathFrom, string pathTo)
        {
            this.pClient = pClient;
            this.callbackDictionary = callbackDictionary;
            this.localVFS = localVFS;
            this.@this = @this;
            this.pathFrom = pathFrom;
            this.pathTo = pathTo;
        }
    }

    internal sealed partial class UsingCopyStream
    {
        internal UsingCopyStream(WelsaRen.Dependencies.IMountableFileSystem @this, string pathFrom, WelsaRen.Streams.IStream streamFrom)
        {
            this.@this = @this;
            this.pathFrom = pathFrom;
            this.streamFrom = streamFrom;
        }
    }

    internal sealed partial class OpenDestinationStream
    {
        internal OpenDestinationStream(WelsaRen.Dependencies.IMountableFileSystem @this, string pathFrom, string pathTo, WelsaRen.Streams.IStream streamFrom)
        {
            this.@this = @this;
            this.pathFrom = pathFrom;
            this.pathTo = pathTo;
            this.streamFrom = streamFrom;
        }
    }

    internal sealed partial class EnsureDestinationExists
    {
        internal EnsureDestinationExists(WelsaRen.Dependencies.IMountableFileSystem @this, string pathFrom, string pathTo, WelsaRen.Streams.IStream streamFrom)
        {
            this.@this = @this;
            this.pathFrom = pathFrom;
            this.pathTo = pathTo;
            this.streamFrom = streamFrom;
        }
    }

    internal sealed partial class CheckDestinationExists
    {
        internal CheckDestinationExists(WelsaRen.Dependencies.IMountableFileSystem @this, string pathFrom, string pathTo)
        {
            this.@this = @this;
            this.pathFrom = pathFrom;
            this.pathTo = pathTo;
        }
    }

    internal sealed partial class UsingSourceStream
    {
        internal UsingSourceStream(WelsaRen.Dependencies.IMountableFileSystem @this, string pathFrom, string pathTo)
        {
            this.@this = @this;
            this.pathFrom = pathFrom;
            this.pathTo = pathTo;
        }
    }

    internal sealed partial class MoveOrPublishFile
    {
        internal MoveOrPublishFile(Cloudtoid.Interprocess.IPublisher pClient, System.Collections.Generic.Dictionary<System.Guid,System.Tuple<Microsoft.FSharp.Core.FSharpFunc<object,Microsoft.FSharp.Core.Unit>,Microsoft.FSharp.Core.FSharpFunc<System.Exception,Microsoft.FSharp.Core.Unit>>> callbackDictionary, WelsaRen.Dependencies.IMountableFileSystem localVFS, WelsaRen.Dependencies.IMountableFileSystem @this, string pathFrom, string pathTo, bool fFromExists)
        {
            this.pClient = pClient;
            this.callbackDictionary = callbackDictionary;
            this.localVFS = localVFS;
            this.@this = @this;
            this.pathFrom = pathFrom;
            this.pathTo = pathTo;
            this.fFromExists = fFromExists;
        }
    }

    internal sealed partial class DeleteSourceFileAsync
    {
        internal DeleteSourceFileAsync(WelsaRen.Dependencies.IMountableFileSystem @this, string pathFrom)
        {
            this.@this = @this;
            this.pathFrom = pathFrom;
        }
    }

    internal sealed partial class CopyStreamToAsync
    {
        internal CopyStreamToAsync(WelsaRen.Dependencies.IMountableFileSystem @this, string pathFrom, WelsaRen.Streams.IStream streamFrom)
        {
            this.@this = @this;
            this.pathFrom = pathFrom;
            this.streamFrom = streamFrom;
        }
    }

    internal sealed partial class CopyFileWorkflow
    {
        internal CopyFileWorkflow(IPublisher pClient, Dictionary<Guid, Tuple<FSharpFunc<object, Unit>, FSharpFunc<Exception, Unit>>> callbackDictionary, IMountableFileSystem localVFS, IMountableFileSystem @this, string pathFrom, string pathTo)
        {
            this.pClient = pClient;
            this.callbackDictionary = callbackDictionary;
            this.localVFS = localVFS;
            this.@this = @this;
            this.pathFrom = pathFrom;
            this.pathTo = pathTo;
        }
    }

    internal sealed partial class MoveFileWorkflow
    {
        internal MoveFileWorkflow(Cloudtoid.Interprocess.IPublisher pClient, System.Collections.Generic.Dictionary<System.Guid,System.Tuple<Microsoft.FSharp.Core.FSharpFunc<object,Microsoft.FSharp.Core.Unit>,Microsoft.FSharp.Core.FSharpFunc<System.Exception,Microsoft.FSharp.Core.Unit>>> callbackDictionary, WelsaRen.Dependencies.IMountableFileSystem localVFS, WelsaRen.Dependencies.IMountableFileSystem @this, string pathFrom, string pathTo)
        {
            this.pClient = pClient;
            this.callbackDictionary = callbackDictionary;
            this.localVFS = localVFS;
            this.@this = @this;
            this.pathFrom = pathFrom;
            this.pathTo = pathTo;
        }
    }

    internal sealed partial class CheckMoveTargetExists
    {
        internal CheckMoveTargetExists(Cloudtoid.Interprocess.IPublisher pClient, System.Collections.Generic.Dictionary<System.Guid,System.Tuple<Microsoft.FSharp.Core.FSharpFunc<object,Microsoft.FSharp.Core.Unit>,Microsoft.FSharp.Core.FSharpFunc<System.Exception,Microsoft.FSharp.Core.Unit>>> callbackDictionary, WelsaRen.Dependencies.IMountableFileSystem localVFS, WelsaRen.Dependencies.IMountableFileSystem @this, string pathFrom, string pathTo)
        {
            this.pClient = pClient;
            this.callbackDictionary = callbackDictionary;
            this.localVFS = localVFS;
            this.@this = @this;
            this.pathFrom = pathFrom;
            this.pathTo = pathTo;
        }
    }
}
