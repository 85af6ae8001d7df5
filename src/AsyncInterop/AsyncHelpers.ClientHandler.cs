using System;
using System.Buffers;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Threading;
using Microsoft.FSharp.Collections;
using Cloudtoid.Interprocess;
using FSharp.Control;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Service;
using Shared;
using Thoth.Json.Net;
using WelsaRen;
using static WelsaRen.CoreTypes;

namespace AsyncInterop;

// The pieces of the service's workflows whose code was lost: the reply to a UI process's call,
// the handler of one UI process, the service's try/with, the update check's fetch and its helpers.
internal static partial class AsyncHelpers {
    /// <summary>
    /// The per-client queues: the service publishes on "&lt;id&gt;_server" and reads "&lt;id&gt;_client",
    /// where id is the client's Guid (sent on "tmsl") or a stream's id (FuncSuccessStream).
    /// </summary>
    internal static QueueOptions ServerQueue(Guid id) => new QueueOptions(id + "_server", 1048576L);

    internal static QueueOptions ClientQueue(Guid id) => new QueueOptions(id + "_client", 1048576L);

    internal static void Send(IPublisher publisher, IPCTypes.IPCServerMessage msg) {
        publisher.TryEnqueue(Encoding.Default.GetBytes(Encode.Auto.toString<IPCTypes.IPCServerMessage>(4, msg, null, FSharpOption<ExtraCoders>.Some(Config.extra), null)));
    }

    /// <summary>
    /// Serves a stream handed out as a call's result on its queue pair, with the stream protocol of
    /// the core's IPC (CoreClient.streamReceiveLoop), until the client closes it.
    /// </summary>
    internal static FSharpAsync<Unit> ServeStream(Dictionary<Guid, Tuple<Lazy<IPublisher>, Lazy<ISubscriber>>> streamIds, Streams.IStream stream, Guid streamId, Tuple<Lazy<IPublisher>, Lazy<ISubscriber>> queues) {
        CoreClient.IPCHandler handler = new QueueStreamHandler(streamIds, streamId, queues);
        return CoreClient.streamReceiveLoop(new Dictionary<Guid, CoreClient.IPCHandler> { [streamId] = handler }, stream, streamId, handler, ArrayPool<byte>.Create());
    }

    /// <summary>
    /// A stream's queue pair as the core's IPC handler: what is sent goes on the stream's server
    /// queue, what is received comes from its client queue; disposing it closes both.
    /// </summary>
    internal sealed class QueueStreamHandler : CoreClient.IPCHandler {
        public Dictionary<Guid, Tuple<Lazy<IPublisher>, Lazy<ISubscriber>>> streamIds;
        public Guid streamId;
        public Tuple<Lazy<IPublisher>, Lazy<ISubscriber>> queues;

        internal QueueStreamHandler(Dictionary<Guid, Tuple<Lazy<IPublisher>, Lazy<ISubscriber>>> streamIds, Guid streamId, Tuple<Lazy<IPublisher>, Lazy<ISubscriber>> queues) {
            this.streamIds = streamIds;
            this.streamId = streamId;
            this.queues = queues;
        }

        public FSharpAsync<bool> Send(ReadOnlySpan<byte> data) {
            return ExtraTopLevelOperators.DefaultAsyncBuilder.Return(queues.Item1.Value.TryEnqueue(data));
        }

        public FSharpAsync<ReadOnlyMemory<byte>> Receive(CancellationToken cancellationToken) {
            return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(FSharpFunc<Unit, FSharpAsync<ReadOnlyMemory<byte>>>.FromConverter(_ =>
                ExtraTopLevelOperators.DefaultAsyncBuilder.Return(queues.Item2.Value.Dequeue(cancellationToken))));
        }

        public void Dispose() {
            lock (streamIds) {
                streamIds.Remove(streamId);
            }
            LazyStreamDisposer.Instance.Invoke(queues);
        }
    }

    /// <summary>
    /// Makes the updater script runnable by its owner, group and others.
    /// </summary>
    internal static void MakeExecutable(string path) {
        File.SetUnixFileMode(path, File.GetUnixFileMode(path) | UnixFileMode.UserExecute | UnixFileMode.GroupExecute | UnixFileMode.OtherExecute);
    }

    internal sealed partial class StringCallback : FSharpFunc<string, Unit> {
        internal StringCallback(FSharpFunc<string, Unit> callback3) {
            this.callback3 = callback3;
        }

        /// <summary>
        /// Hands the login's token to the call's continuation.
        /// </summary>
        public override Unit Invoke(string token) {
            return this.callback3.Invoke(token);
        }
    }

    /// <summary>
    /// The LoginAttempt call: the login model of the arguments is dispatched to the core, and the
    /// call is answered with the token, or with null when the login fails.
    /// </summary>
    [Serializable]
    internal sealed class LoginAttemptDispatch : FSharpFunc<Tuple<FSharpFunc<string, Unit>, FSharpFunc<Exception, Unit>, FSharpFunc<OperationCanceledException, Unit>>, Unit> {
        public ICoreClient<CoreModel, CoreMsg> coreClient;
        public string args;

        internal LoginAttemptDispatch(ICoreClient<CoreModel, CoreMsg> coreClient, string args) {
            this.coreClient = coreClient;
            this.args = args;
        }

        public override Unit Invoke(Tuple<FSharpFunc<string, Unit>, FSharpFunc<Exception, Unit>, FSharpFunc<OperationCanceledException, Unit>> conts) {
            LoginModel loginModel = DecodeOrFail<LoginModel>(args, args);
            coreClient.Dispatch(CoreMsg.NewLoginAttempt(loginModel, new UnitCallback(conts.Item1), new StringCallback(conts.Item1)));
            return null;
        }
    }

    internal sealed partial class ResultPrinter {
        public QueueFactory factory;
        public IPublisher pServer;
        public Dictionary<Guid, Tuple<Lazy<IPublisher>, Lazy<ISubscriber>>> streamIds;
        public Guid callBackId;

        internal ResultPrinter(QueueFactory factory, IPublisher pServer, Dictionary<Guid, Tuple<Lazy<IPublisher>, Lazy<ISubscriber>>> streamIds, Guid callBackId) {
            this.factory = factory;
            this.pServer = pServer;
            this.streamIds = streamIds;
            this.callBackId = callBackId;
        }
    }

    /// <summary>
    /// Sends a call's result to the client: a stream as FuncSuccessStream with the id of the queues
    /// it is served on, anything else as FuncSuccess with its JSON ("null" for none).
    /// </summary>
    [Serializable]
    internal sealed class ResultContinuation : FSharpFunc<Unit, FSharpAsync<Unit>> {
        public QueueFactory factory;
        public IPublisher pServer;
        public Dictionary<Guid, Tuple<Lazy<IPublisher>, Lazy<ISubscriber>>> streamIds;
        public Guid callBackId;
        public object res;

        internal ResultContinuation(QueueFactory factory, IPublisher pServer, Dictionary<Guid, Tuple<Lazy<IPublisher>, Lazy<ISubscriber>>> streamIds, Guid callBackId, object res) {
            this.factory = factory;
            this.pServer = pServer;
            this.streamIds = streamIds;
            this.callBackId = callBackId;
            this.res = res;
        }

        public override FSharpAsync<Unit> Invoke(Unit unitVar) {
            if (res is Streams.IStream stream) {
                Guid streamId = Guid.NewGuid();
                QueueFactory queues = factory;
                Tuple<Lazy<IPublisher>, Lazy<ISubscriber>> pair = new Tuple<Lazy<IPublisher>, Lazy<ISubscriber>>(
                    new Lazy<IPublisher>(() => queues.CreatePublisher(ServerQueue(streamId))),
                    new Lazy<ISubscriber>(() => queues.CreateSubscriber(ClientQueue(streamId))));
                lock (streamIds) {
                    streamIds.Add(streamId, pair);
                }
                // A stream whose queues fail (its client gone) ends with the error printed.
                FSharpAsync.Start(ExtraTopLevelOperators.DefaultAsyncBuilder.TryWith(ServeStream(streamIds, stream, streamId, pair), FSharpFunc<Exception, FSharpAsync<Unit>>.FromConverter(ReportErrorMessageAsync)), null);
                Send(pServer, IPCTypes.IPCServerMessage.NewFuncSuccessStream(callBackId, streamId));
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
            }
            string v = res is null ? "null" : Encode.toString(4, Encode.AutoModule.LowLevel.generateEncoderCached<object>(res.GetType(), null, FSharpOption<ExtraCoders>.Some(Config.extra), null).Invoke(res));
            Send(pServer, IPCTypes.IPCServerMessage.NewFuncSuccess(callBackId, v));
            return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
        }
    }

    /// <summary>
    /// The reply is sent under a try/with: a failure to send is reported, not thrown at the call.
    /// </summary>
    [Serializable]
    internal sealed class ContinuationStarter : FSharpFunc<AsyncActivation<Unit>, AsyncReturn> {
        public FSharpAsync<Unit> computation;

        internal ContinuationStarter(FSharpAsync<Unit> computation) {
            this.computation = computation;
        }

        public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt) {
            return AsyncPrimitives.TryWith(ctxt, computation, FSharpFunc<Exception, FSharpOption<FSharpAsync<Unit>>>.FromConverter(e => FSharpOption<FSharpAsync<Unit>>.Some(ReportErrorAsync(e))));
        }
    }

    internal sealed partial class ClientHandlerState {
        /// <summary>
        /// Serves one UI process: opens its queues, sends it the current model, then answers each
        /// message it sends (a core message is dispatched; a call is evaluated on a peer, the
        /// storage, the virtual file system or as a login, and its result or error sent back under
        /// the call's id) until its queues fail; then the client and its streams are dropped.
        /// </summary>
        internal void Invoke() {
            IPublisher pServer = factory.CreatePublisher(ServerQueue(newClientId));
            ISubscriber sClient = factory.CreateSubscriber(ClientQueue(newClientId));
            Dictionary<Guid, Tuple<int, FSharp.Control.IAsyncEnumerable<Tuple<string, EntryMetadata>>>> sequenceIds = new();
            Dictionary<Guid, Tuple<Lazy<IPublisher>, Lazy<ISubscriber>>> streamIds = new();
            lock (service.clients) {
                service.clients[newClientId] = new Tuple<IPublisher, ISubscriber>(pServer, sClient);
            }
            try {
                Send(pServer, IPCTypes.IPCServerMessage.NewInitialModel(IPCTypes.coreModelToIPC(coreClient.Model)));
                while (true) {
                    string str = Encoding.Default.GetString(sClient.Dequeue(CancellationToken.None).Span);
                    FSharpResult<IPCTypes.IPCClientMessage, string> decoded = Decode.fromString(Decode.Auto.generateDecoder<IPCTypes.IPCClientMessage>(null, FSharpOption<ExtraCoders>.Some(Config.extra)), str);
                    if (decoded.IsError) {
                        Console.Out.WriteLine($"Error decoding message: {decoded.ErrorValue}");
                    }
                    else if (decoded.ResultValue is IPCTypes.IPCClientMessage.Dispatch dispatch) {
                        coreClient.Dispatch(dispatch.Item);
                    }
                    else if (decoded.ResultValue is IPCTypes.IPCClientMessage.CallFunc call) {
                        Guid callBackId = call.callBackId;
                        FSharpAsync<Unit> reply;
                        try {
                            FSharpAsync<object> asyncRes = Evaluate(sequenceIds, call.propertyName, call.funcName, callBackId, call.args);
                            reply = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(new ResultHandlerAsync(factory, pServer, streamIds, callBackId, asyncRes));
                        }
                        catch (Exception e) {
                            reply = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(FSharpFunc<Unit, FSharpAsync<Unit>>.FromConverter(_ => throw e));
                        }
                        IPublisher publisher = pServer;
                        FSharpAsync<Unit> answered = ExtraTopLevelOperators.DefaultAsyncBuilder.TryWith(reply, FSharpFunc<Exception, FSharpAsync<Unit>>.FromConverter(e => {
                            Send(publisher, IPCTypes.IPCServerMessage.NewFuncError(callBackId, (e.InnerException ?? e).Message));
                            return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
                        }));
                        FSharpAsync.Start(ExtraTopLevelOperators.DefaultAsyncBuilder.TryWith(answered, FSharpFunc<Exception, FSharpAsync<Unit>>.FromConverter(ReportErrorMessageAsync)), null);
                    }
                }
            }
            catch (Exception e) {
                lock (service.clients) {
                    service.clients.Remove(newClientId);
                }
                lock (streamIds) {
                    SeqModule.Iterate(LazyStreamDisposer.Instance, streamIds.Values.ToArray());
                    streamIds.Clear();
                }
                sequenceIds.Clear();
                pServer.Dispose();
                sClient.Dispose();
                CoreState.logEvent?.Invoke(EventType.NewError(e.Message, e.StackTrace));
                Console.Out.WriteLine($"Error: {e.Message}");
            }
        }

        FSharpAsync<object> Evaluate(Dictionary<Guid, Tuple<int, FSharp.Control.IAsyncEnumerable<Tuple<string, EntryMetadata>>>> sequenceIds, string propertyName, string funcName, Guid callBackId, string args) {
            FSharpAsyncBuilder builder = ExtraTopLevelOperators.DefaultAsyncBuilder;
            if (propertyName.StartsWith("Peer:")) {
                return builder.Delay(new PeerApiCall(coreClient, propertyName, funcName, args));
            }
            if (propertyName == "Storage") {
                return builder.Delay(new StorageCall(coreClient, funcName, args));
            }
            if (propertyName == "LoginAttempt") {
                return CoreClient.AsyncBoxer.Box<string>(FSharpAsync.FromContinuations(new LoginAttemptDispatch(coreClient, args)));
            }
            if (propertyName != "VFS") {
                throw new ArgumentException($"No such call target: {propertyName}");
            }
            // A call on the virtual file system names one of its members; the arguments are the
            // JSON of its parameters (one value, or a tuple of them).
            WelsaRen.Dependencies.IMountableFileSystem fileSystem = coreClient.Model.dds;
            Type fsType = funcName.Contains("Mount") ? typeof(WelsaRen.Dependencies.IMountableFileSystem) : typeof(WelsaRen.Dependencies.IFileSystem);
            MethodInfo meth = fsType.GetMethod(funcName, BindingFlags.Instance | BindingFlags.Public);
            ParameterInfo[] parameters = meth.GetParameters();
            object[] values = parameters.Length == 0 ? Array.Empty<object>() : parameters.Length == 1
                ? new object[] { DecodeArgs(parameters[0].ParameterType, args) }
                : Microsoft.FSharp.Reflection.FSharpValue.GetTupleFields(DecodeArgs(Microsoft.FSharp.Reflection.FSharpType.MakeTupleType(parameters.Select(p => p.ParameterType).ToArray()), args));
            if (funcName == "EnumerateEntries") {
                // A listing is paged: the first call starts it, each later call with the same id
                // gets its next page.
                FSharpRef<int> pageNum = new FSharpRef<int>(0);
                FSharpRef<FSharp.Control.IAsyncEnumerable<Tuple<string, EntryMetadata>>> seq = new FSharpRef<FSharp.Control.IAsyncEnumerable<Tuple<string, EntryMetadata>>>(null);
                if (sequenceIds.TryGetValue(callBackId, out var cached)) {
                    pageNum.contents = cached.Item1;
                    seq.contents = cached.Item2;
                }
                else {
                    seq.contents = AsyncSeq.cache((FSharp.Control.IAsyncEnumerable<Tuple<string, EntryMetadata>>)meth.Invoke(fileSystem, values));
                }
                return builder.Delay(new FetchPage(sequenceIds, callBackId, values, pageNum, seq));
            }
            object result = meth.Invoke(fileSystem, values);
            Type rType = result?.GetType();
            if (rType != null && rType.IsGenericType && rType.GetGenericTypeDefinition() == typeof(FSharpAsync<>)) {
                MethodInfo box = typeof(CoreClient.AsyncBoxer).GetMethod("Box", BindingFlags.Static | BindingFlags.Public);
                return (FSharpAsync<object>)box.MakeGenericMethod(rType.GetGenericArguments()).Invoke(null, new object[] { result });
            }
            return builder.Delay(new ResultThunk(result));
        }

        static object DecodeArgs(Type type, string args) {
            FSharpResult<object, string> decoded = Decode.AutoModule.LowLevel.fromString<object>(args, type, null, FSharpOption<ExtraCoders>.Some(Config.extra));
            if (decoded.IsError) {
                throw new Exception("Error");
            }
            return decoded.ResultValue;
        }
    }

    internal sealed partial class AsyncHolder {
        internal AsyncHolder(FSharpAsync<Unit> computation) {
            this.computation = computation;
        }

        /// <summary>
        /// Runs the computation; an exception is reported with its stack (ExceptionHandler).
        /// </summary>
        public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt) {
            return AsyncPrimitives.TryWith(ctxt, computation, ExceptionHandler.Instance);
        }
    }

    internal sealed partial class ScriptDoneExit {
        public WelsaRenService @this;

        internal ScriptDoneExit(WelsaRenService @this) {
            this.@this = @this;
        }
    }

    internal sealed partial class UpdaterLaunchStep {
        internal UpdaterLaunchStep(WelsaRenService @this, string servicePath, DirectoryInfo tmpDir, string updaterScriptTmpPath) {
            this.@this = @this;
            this.servicePath = servicePath;
            this.tmpDir = tmpDir;
            this.updaterScriptTmpPath = updaterScriptTmpPath;
        }
    }

    internal sealed partial class ExtractUpdateStep {
        internal ExtractUpdateStep(WelsaRenService @this, string servicePath, DirectoryInfo tmpDir) {
            this.@this = @this;
            this.servicePath = servicePath;
            this.tmpDir = tmpDir;
        }
    }

    internal sealed partial class UpdateCheckStep {
        internal UpdateCheckStep(WelsaRenService @this, StringStorage storage, string servicePath, string zipUrl, HttpClient client, string latestVersion, string currentVersion) {
            this.@this = @this;
            this.storage = storage;
            this.servicePath = servicePath;
            this.zipUrl = zipUrl;
            this.client = client;
            this.latestVersion = latestVersion;
            this.currentVersion = currentVersion;
        }
    }

    internal sealed partial class RemoteVersionFetch {
        internal RemoteVersionFetch(WelsaRenService @this, StringStorage storage, string apiEndpoint, string servicePath, string zipUrl) {
            this.@this = @this;
            this.storage = storage;
            this.apiEndpoint = apiEndpoint;
            this.servicePath = servicePath;
            this.zipUrl = zipUrl;
        }

        /// <summary>
        /// Asks the server for the latest version (the text at apiEndpoint), then checks it.
        /// </summary>
        public override FSharpAsync<Unit> Invoke(HttpClient client) {
            FSharpAsync<string> latestVersion = FSharpAsync.AwaitTask(client.GetStringAsync(apiEndpoint));
            return AsyncPrimitives.MakeAsync<Unit>(new LatestVersionBind(latestVersion, new UpdateAvailabilityCheck(this.@this, storage, servicePath, zipUrl, client)));
        }
    }

    internal sealed partial class UpdateAvailabilityCheck {
        internal UpdateAvailabilityCheck(WelsaRenService @this, StringStorage storage, string servicePath, string zipUrl, HttpClient client) {
            this.@this = @this;
            this.storage = storage;
            this.servicePath = servicePath;
            this.zipUrl = zipUrl;
            this.client = client;
        }
    }

    /// <summary>
    /// Keeps the characters of a version number (digits and dots) of the server's answer.
    /// </summary>
    [Serializable]
    internal sealed class PathCharPredicate : FSharpFunc<char, bool> {
        internal static readonly PathCharPredicate Instance = new PathCharPredicate();

        public override bool Invoke(char c) => char.IsDigit(c) || c == '.';
    }

    [Serializable]
    internal sealed class CurrentVersionCharFilter : FSharpFunc<char, bool> {
        internal static readonly CurrentVersionCharFilter Instance = new CurrentVersionCharFilter();

        public override bool Invoke(char c) => char.IsDigit(c) || c == '.';
    }

    /// <summary>
    /// Deletes the folder of the last update and forgets it.
    /// </summary>
    [Serializable]
    internal sealed class ClearLastUpdateWorkflow : FSharpFunc<Unit, FSharpAsync<Unit>> {
        public StringStorage storage;
        public string updateDirCleanup;

        internal ClearLastUpdateWorkflow(StringStorage storage, string updateDirCleanup) {
            this.storage = storage;
            this.updateDirCleanup = updateDirCleanup;
        }

        public override FSharpAsync<Unit> Invoke(Unit unitVar) {
            Console.Out.WriteLine($"Deleting last update: {updateDirCleanup}");
            Directory.Delete(updateDirCleanup, true);
            FSharpFunc<string, string>.InvokeFast<Unit>(storage.Set, "LastUpdatePath", "");
            return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
        }
    }

    [Serializable]
    internal sealed class CleanupTryWithActivation : FSharpFunc<AsyncActivation<Unit>, AsyncReturn> {
        public FSharpAsync<Unit> computation;

        internal CleanupTryWithActivation(FSharpAsync<Unit> computation) {
            this.computation = computation;
        }

        public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt) {
            return AsyncPrimitives.TryWith(ctxt, computation, FSharpFunc<Exception, FSharpOption<FSharpAsync<Unit>>>.FromConverter(e => FSharpOption<FSharpAsync<Unit>>.Some(ReportDeleteUpdateErrorAsync(e))));
        }
    }

    /// <summary>
    /// After the wait for the internet, the wait starts again.
    /// </summary>
    [Serializable]
    internal sealed class WaitForInternetAgain : FSharpFunc<Unit, FSharpAsync<Unit>> {
        public WelsaRenService service;

        internal WaitForInternetAgain(WelsaRenService service) {
            this.service = service;
        }

        public override FSharpAsync<Unit> Invoke(Unit unitVar) => service.waitForInternet();
    }
}
