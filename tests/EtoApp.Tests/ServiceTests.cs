using System.IO.Compression;
using System.Net;
using System.Text;
using AsyncInterop;
using Cloudtoid.Interprocess;
using Microsoft.Extensions.Hosting;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Service;
using Thoth.Json.Net;
using WelsaRen;
using Xunit;
using static WelsaRen.CoreTypes;

namespace EtoApp.Tests;

/// <summary>
/// The service's jobs besides the drive: its start (the wait for the server of its settings, -d
/// --tests), serving a UI process over the shared-memory queues, and the update check against a
/// server that answers a version and a zip.
/// </summary>
[Collection("ui")] // its server runners listen on "tmsl", where the UI tests' program looks for a service
public sealed class ServiceTests
{
    readonly UiServer server;

    public ServiceTests(UiServer server) => this.server = server;

    /// <summary>What the service prints from its start until it serves on the queues (its runner then no longer sees the next tests' clients).</summary>
    static string Serving(Action start)
    {
        var output = new StringWriter();
        TextWriter console = Console.Out;
        Console.SetOut(TextWriter.Synchronized(output));
        try
        {
            start();
            AppRun.WaitFor(() => output.ToString().Contains("Server listening"), 30);
            UiServer.NewConnectionQueue();
            return output.ToString();
        }
        finally
        {
            Console.SetOut(console);
        }
    }

    [Fact]
    public void TheServiceWaitsForTheServerOfItsSettings()
    {
        server.FreshSettings();
        Config.server = "http://127.0.0.1:1"; // answers nothing

        string printed = Serving(() => new WelsaRenService(new Lifetime()).StartAsync(CancellationToken.None));

        Assert.Contains("Server: " + server.Setting("DevSettingsServer"), printed);
        Assert.DoesNotContain("Waiting for internet connection", printed);
    }

    [Fact]
    public void DashDWithTestsDispatchesTheSelfTestAgainstThePeer()
    {
        server.FreshSettings();

        string printed = Serving(() => new Thread(() => App.runApp(new[] { "-d", "--tests", "peer" }, FuncConvert.FromFunc<string[], int>(Daemon.daemon), AppRun.NeverApp)) { IsBackground = true }.Start());

        Assert.Contains("Dispatching tests", printed);
        Assert.Equal("peer", ServiceHelper.runTests.Value);
        ServiceHelper.runTests = null;
    }

    sealed class Lifetime : IHostApplicationLifetime
    {
        public readonly TaskCompletionSource Stopped = new();
        public CancellationToken ApplicationStarted => CancellationToken.None;
        public CancellationToken ApplicationStopping => CancellationToken.None;
        public CancellationToken ApplicationStopped => CancellationToken.None;
        public void StopApplication() => Stopped.TrySetResult();
    }

    static IPCTypes.IPCServerMessage Receive(ISubscriber queue)
    {
        using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(10));
        string json = Encoding.Default.GetString(queue.Dequeue(timeout.Token).Span);
        var decoded = Decode.fromString(Decode.Auto.generateDecoder<IPCTypes.IPCServerMessage>(null, Config.extra), json);
        Assert.True(decoded.IsOk, decoded.IsOk ? "" : decoded.ErrorValue);
        return decoded.ResultValue;
    }

    static void Send(IPublisher queue, IPCTypes.IPCClientMessage msg) =>
        Assert.True(queue.TryEnqueue(Encoding.Default.GetBytes(Encode.Auto.toString(4, msg, null, Config.extra, null))));

    [Fact]
    public void AClientOnTheQueuesGetsTheModelAndItsCallsAnswered()
    {
        var core = ServiceTestCore.Create(out StringStorage storage);
        FSharpFunc<string, string>.InvokeFast(storage.Set, "Name", "desk");
        var service = new WelsaRenService(null);
        Task.Run(new AsyncHelpers.ServerRunner(service, core).Invoke);

        // The client's side: its id on "tmsl", then the queues named after it.
        Guid id = Guid.NewGuid();
        var factory = new QueueFactory();
        using (var connect = factory.CreatePublisher(new QueueOptions("tmsl", 1048576L)))
        {
            // A message that is no id is passed over; the id after it is still taken.
            Assert.True(connect.TryEnqueue(new byte[] { 1, 2, 3 }));
            Assert.True(connect.TryEnqueue(id.ToByteArray()));
        }
        using var fromService = factory.CreateSubscriber(new QueueOptions(id + "_server", 1048576L));
        using var toService = factory.CreatePublisher(new QueueOptions(id + "_client", 1048576L));

        var initial = Assert.IsType<IPCTypes.IPCServerMessage.InitialModel>(Receive(fromService));
        Assert.Equal("laptop", initial.Item.DisplayName);
        Assert.Equal(core.Model.ddf.PublicStr, initial.Item.Id.PublicStr);

        Guid get = Guid.NewGuid();
        Send(toService, IPCTypes.IPCClientMessage.NewCallFunc("Storage", "Get", "\"Name\"", get));
        var answer = Assert.IsType<IPCTypes.IPCServerMessage.FuncSuccess>(Receive(fromService));
        Assert.Equal(get, answer.callBackId);
        Assert.Equal("\"desk\"", answer.res);

        // A call on the VFS by name, and a call that fails, answered under their ids.
        Guid exists = Guid.NewGuid();
        Send(toService, IPCTypes.IPCClientMessage.NewCallFunc("VFS", "DirectoryExists", "\"/mem\"", exists));
        var found = Assert.IsType<IPCTypes.IPCServerMessage.FuncSuccess>(Receive(fromService));
        Assert.Equal((exists, "true"), (found.callBackId, found.res));

        // A listing is paged under its call's id: the first page, then an empty one.
        var vfs = core.Model.dds;
        FSharpAsync.RunSynchronously(vfs.CreateFile("/mem/a.txt"), null, null);
        using (var stream = FSharpAsync.RunSynchronously(vfs.OpenFile("/mem/a.txt"), null, null))
        {
            FSharpAsync.RunSynchronously(stream.WriteAsync(Encoding.UTF8.GetBytes("hello")), null, null);
        }
        Guid list = Guid.NewGuid();
        Send(toService, IPCTypes.IPCClientMessage.NewCallFunc("VFS", "EnumerateEntries", "[\"/mem\", null, null, null, null, null]", list));
        Assert.Contains("/mem/a.txt", Assert.IsType<IPCTypes.IPCServerMessage.FuncSuccess>(Receive(fromService)).res);
        Send(toService, IPCTypes.IPCClientMessage.NewCallFunc("VFS", "EnumerateEntries", "[\"/mem\", null, null, null, null, null]", list));
        Assert.Equal("[]", Assert.IsType<IPCTypes.IPCServerMessage.FuncSuccess>(Receive(fromService)).res);

        // A stream is served on the queues named after its id (5: its length).
        Guid open = Guid.NewGuid();
        Send(toService, IPCTypes.IPCClientMessage.NewCallFunc("VFS", "OpenFile", "\"/mem/a.txt\"", open));
        Guid streamId = Assert.IsType<IPCTypes.IPCServerMessage.FuncSuccessStream>(Receive(fromService)).streamId;
        using (var toStream = factory.CreatePublisher(new QueueOptions(streamId + "_client", 1048576L)))
        using (var fromStream = factory.CreateSubscriber(new QueueOptions(streamId + "_server", 1048576L)))
        using (var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(10)))
        {
            Assert.True(toStream.TryEnqueue(new byte[] { 5 }));
            Assert.Equal(5L, BitConverter.ToInt64(fromStream.Dequeue(timeout.Token).Span));
            Assert.True(toStream.TryEnqueue(new byte[] { 4 }));
        }

        // A core message is dispatched to the core, and the change it makes is sent to the client.
        Send(toService, IPCTypes.IPCClientMessage.NewDispatch(CoreMsg.NewApiVersionIsCompatible(true)));
        var change = Assert.IsType<IPCTypes.IPCServerMessage.Events>(Receive(fromService));
        Assert.True(change.Item2.IsApiVersionIsCompatible);

        Guid bad = Guid.NewGuid();
        Send(toService, IPCTypes.IPCClientMessage.NewCallFunc("Storage", "Remove", "\"Name\"", bad));
        Assert.Equal(bad, Assert.IsType<IPCTypes.IPCServerMessage.FuncError>(Receive(fromService)).callBackId);
        Assert.True(service.clients.ContainsKey(id));

        // The service keeps this client's queues open until this process ends: their files go now.
        string queues = Directory.Exists("/dev/shm") ? "/dev/shm/cloudtoid-interprocess" : Path.Combine(Path.GetTempPath(), "cloudtoid-interprocess");
        File.Delete(Path.Combine(queues, id + "_server.qu"));
        File.Delete(Path.Combine(queues, id + "_client.qu"));
    }

    /// <summary>
    /// A server of the service's versions: the version it is given at /service/version (as JSON)
    /// and a zip holding version.txt at /service/latest.zip.
    /// </summary>
    static HttpListener VersionServer(string version, List<string> asked)
    {
        var listener = new HttpListener();
        int port = Random.Shared.Next(20000, 60000);
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        Config.server = $"http://127.0.0.1:{port}";
        _ = Task.Run(async () =>
        {
            while (listener.IsListening)
            {
                var context = await listener.GetContextAsync();
                lock (asked) asked.Add(context.Request.Url.AbsolutePath);
                var body = new MemoryStream();
                if (context.Request.Url.AbsolutePath == "/service/version")
                {
                    body.Write(Encoding.UTF8.GetBytes($"\"{version}\"\n"));
                }
                else
                {
                    using var zip = new ZipArchive(body, ZipArchiveMode.Create, true);
                    using var writer = new StreamWriter(zip.CreateEntry("version.txt").Open());
                    writer.Write(version);
                }
                context.Response.OutputStream.Write(body.ToArray());
                context.Response.Close();
            }
        });
        return listener;
    }

    [Fact]
    public void TheUpdateCheckDownloadsANewVersionAndRunsTheUpdater()
    {
        string updater = Path.Combine(AppContext.BaseDirectory, "updater.sh");
        File.WriteAllText(updater, "#!/bin/sh\necho \"$1\" > ran.txt\n");
        try
        {
            var storage = createFileStringStorage(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json"));
            var lifetime = new Lifetime();
            var asked = new List<string>();

            // The same version as this one: nothing is downloaded.
            using (VersionServer("1.1.20231010", asked))
            {
                new WelsaRenService(lifetime).checkForUpdate(storage);
                Thread.Sleep(1000);
            }
            Assert.Equal(new[] { "/service/version" }, asked);
            Assert.Null(storage.Get.Invoke("LastUpdate"));

            using (VersionServer("1.2.20240101", asked))
            {
                new WelsaRenService(lifetime).checkForUpdate(storage);
                Assert.True(lifetime.Stopped.Task.Wait(TimeSpan.FromSeconds(20)));
            }
            Assert.Equal("1.2.20240101", storage.Get.Invoke("LastUpdate"));
            string tmpDir = storage.Get.Invoke("LastUpdatePath");
            Assert.Equal("1.2.20240101", File.ReadAllText(Path.Combine(tmpDir, "latestService", "version.txt")));
            Assert.Equal(AppContext.BaseDirectory, File.ReadAllText(Path.Combine(tmpDir, "ran.txt")).TrimEnd('\n'));
            Directory.Delete(tmpDir, true);
        }
        finally
        {
            File.Delete(updater);
        }
    }
}
