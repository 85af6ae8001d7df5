using System.Collections.Concurrent;
using System.Diagnostics;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Shared;
using WelsaRen;
using Xunit;
using CoreModel = WelsaRen.CoreTypes.CoreModel;
using CoreMsg = WelsaRen.CoreTypes.CoreMsg;
using Core = WelsaRen.CoreTypes.ICoreClient<WelsaRen.CoreTypes.CoreModel, WelsaRen.CoreTypes.CoreMsg>;
using Cmd = Microsoft.FSharp.Collections.FSharpList<Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.FSharpFunc<WelsaRen.CoreTypes.CoreMsg, Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Core.Unit>>;

namespace EtoApp.Tests;

/// <summary>
/// The stand-in server (stubs/Server, built with the tests) for the core's tests: started once
/// with the users alice:secret and bob:secret, each share alice creates having bob as a member
/// with the read bit (1), stopped at the end. Config.server is process-wide, so the tests
/// that reach the server share this one.
/// </summary>
public sealed class StandInServer : IDisposable
{
    private readonly Process process;

    public string Url { get; }

    public StandInServer() : this("--user", "alice:secret", "--user", "bob:secret", "--member", "alice:bob:1")
    {
    }

    /// <summary>The server started with these users (and members).</summary>
    internal StandInServer(params string[] users)
    {
        string dir = AppContext.BaseDirectory;
        string configuration = new DirectoryInfo(dir).Parent.Name;
        while (!File.Exists(Path.Combine(dir, "EtoApp.sln")))
        {
            dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
        }
        string server = Path.Combine(dir, "stubs", "Server", "bin", configuration, "net10.0", "Server.dll");
        var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false };
        foreach (string arg in new[] { server, "--urls", "http://127.0.0.1:0" }.Concat(users))
        {
            start.ArgumentList.Add(arg);
        }
        var firstLine = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
        process = Process.Start(start);
        process.OutputDataReceived += (_, e) => firstLine.TrySetResult(e.Data);
        process.ErrorDataReceived += (_, _) => { };
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
        if (!firstLine.Task.Wait(TimeSpan.FromSeconds(60)))
        {
            process.Kill(true);
            Assert.Fail("the stand-in server did not start");
        }
        // "Server listening on <url> with users: ..."
        Url = firstLine.Task.Result.Split(' ')[3];
    }

    public void Dispose()
    {
        process.Kill(true);
        process.WaitForExit();
        process.Dispose();
    }
}

/// <summary>
/// The core (CoreState.init/update/dispose run by CoreClient.createCoreClient) against the
/// stand-in server: login, the checks before it, the plain model changes, and two devices of one
/// user meeting through the bridge hub and greeting each other over WebRTC.
/// </summary>
public partial class CoreStateTests : IClassFixture<StandInServer>, IDisposable
{
    static readonly TimeSpan Wait = TimeSpan.FromSeconds(30);

    readonly StandInServer server;
    readonly List<Core> clients = new List<Core>();
    readonly List<string> dirs = new List<string>();

    public CoreStateTests(StandInServer server)
    {
        this.server = server;
    }

    public void Dispose()
    {
        foreach (Core client in clients)
        {
            client.Dispose();
        }
        foreach (dynamic device in devices)
        {
            device.Dispose();
        }
        foreach (string dir in dirs)
        {
            try { Directory.Delete(dir, true); } catch (IOException) { }
        }
    }

    string TempDir()
    {
        string dir = Path.Combine(Path.GetTempPath(), "corestate-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        dirs.Add(dir);
        return dir;
    }

    /// <summary>
    /// A core with its own settings file pointing at the server, one local drive (a temp folder
    /// holding a.txt) and the machine name given.
    /// </summary>
    Core Start(string name, string serverUrl = null, Action<CoreTypes.StringStorage> settings = null)
    {
        Core client = PeerDevice.StartCore(TempDir(), serverUrl ?? server.Url, name, settings);
        clients.Add(client);
        return client;
    }

    static void Until(Func<bool> condition, string what) => PeerDevice.Until(condition, what);

    static Task<string> LogIn(Core client, string user, string password) => PeerDevice.LogIn(client, user, password);

    [Fact]
    public void LoginRegistersTheDeviceListsTheDevicesAndMountsThisDevice()
    {
        Core client = Start("laptop");
        Task<string> login = LogIn(client, "alice", "secret");
        Assert.True(login.Wait(Wait), "the login did not end");
        string token = login.Result;
        Assert.NotNull(token);

        Until(() => client.Model.ddo != null && !client.Model.ddr.IsEmpty && !client.Model.ddt, "the token and the devices in the model");
        CoreModel model = client.Model;
        TokenResult stored = model.ddo.Value;
        Assert.Equal(token, stored.Token);
        Assert.Equal(stored.DeviceId.ToString(), model.ddl.Storage.Get.Invoke("DeviceId"));
        Assert.Equal(token, model.ddl.Storage.Get.Invoke("Password"));
        Device me = model.ddr[stored.DeviceId];
        Assert.Equal("laptop", me.Name);
        Assert.Equal(model.ddf.PublicStr, me.PublicKey);

        string thisDevice = "/" + stored.DeviceId;
        PeerDevice.Refresh(client);
        Assert.True(client.Model.dds.MountedFileSystems().ContainsKey(thisDevice), "the local drive under " + thisDevice);
        Assert.Equal("/This Device", client.Model.dds.GetMountNormalizedPath(thisDevice).TrimEnd('/'));
        Assert.True(FSharpAsync.RunSynchronously(client.Model.dds.FileExists(thisDevice + "/a.txt"), (int)Wait.TotalMilliseconds, null));
    }

    [Fact]
    public void AWrongPasswordReachesOnFailAndEndsTheLogin()
    {
        Core client = Start("laptop");
        Task<string> login = LogIn(client, "alice", "wrong");
        Assert.True(login.Wait(Wait), "the login did not end");
        Assert.Null(login.Result);
        Until(() => !client.Model.ddt, "the login flag to clear");
        Assert.Null(client.Model.ddo);
    }

    [Fact]
    public void ABlankNameIsRefusedBeforeAnyCall()
    {
        // The server is a closed port: a login that called it would keep retrying and never
        // reach onFail.
        Core client = Start("laptop", "http://127.0.0.1:9");
        try
        {
            Task<string> login = LogIn(client, "  ", "secret");
            Assert.True(login.Wait(Wait), "the blank name was not refused");
            Assert.Null(login.Result);
            Until(() => !client.Model.ddt, "the login flag to clear");
        }
        finally
        {
            Config.server = server.Url;
        }
    }

    [Fact]
    public void NameAndAsyncUpdateChangeTheModel()
    {
        Core client = Start("laptop");
        client.Dispatch(CoreMsg.NewName("desk"));
        Until(() => client.Model.ddm == "desk", "the new name");
        Assert.Equal("desk", client.Model.ddl.Storage.Get.Invoke("Name"));

        client.Dispatch(CoreMsg.NewAsyncUpdate(FuncConvert.FromFunc<CoreModel, Tuple<CoreModel, Cmd>>(m =>
            Tuple.Create(new CoreModel(m.ddf, m.ddg, m.ddh, m.ddi, m.ddj, m.ddk, m.ddl, m.ddm, m.ddn.Add("group"), m.ddo, m.ddp, m.ddq, m.ddr, m.dds, m.ddt, m.ddu, m.ddv, m.ddw), Cmd.Empty))));
        Until(() => client.Model.ddn.Contains("group"), "the function's change");
        Assert.Equal("desk", client.Model.ddm);
    }

    [Fact]
    public void TwoDevicesOfOneUserMeetThroughTheHubAndSayHello()
    {
        Core first = Start("first");
        Core second = Start("second");
        Assert.NotNull(LogIn(first, "alice", "secret").Result);
        Assert.NotNull(LogIn(second, "alice", "secret").Result);

        // Hello sets the peer Connected with the config the other side sent.
        bool greeted(Core client, Core other) =>
            client.Model.ddg.TryFind(other.Model.ddf.PublicStr) is FSharpOption<CoreTypes.Peer> peer && peer != null
            && peer.Value.dby == CoreTypes.ConnectionStatus.Connected && peer.Value.dbz != null;
        Until(() => greeted(first, second) && greeted(second, first), "both devices to greet each other");
        Assert.Equal("second", first.Model.ddg[second.Model.ddf.PublicStr].dbz.Value.Name);
        Assert.Equal("first", second.Model.ddg[first.Model.ddf.PublicStr].dbz.Value.Name);
        Assert.True(first.Model.ddw && second.Model.ddw, "the bridge put both devices in their group");
    }
}
