using System.Diagnostics;
using System.Reflection;
using System.Runtime.Loader;
using FSharp.Control;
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
/// One device: a core with its own settings file pointing at the server and one local drive (a
/// folder holding a.txt). The core keeps process-wide state (CoreState's current model, dispatch,
/// events; Config), as the program runs one core per process; so a device that meets another
/// one in a test runs in a load context of its own (DeviceContext), and is driven through the
/// plain-valued members below.
/// </summary>
public sealed class PeerDevice : IDisposable
{
    public static readonly TimeSpan Wait = TimeSpan.FromSeconds(60);

    /// <summary>The path My Devices mounts another device of the user at.</summary>
    public const string MyDevices = "/8ddcca43-3362-48cb-b076-bdd604e05722";

    public static Core StartCore(string dir, string serverUrl, string name, Action<CoreTypes.StringStorage> settings = null)
    {
        string drive = Path.Combine(dir, "drive");
        Directory.CreateDirectory(drive);
        File.WriteAllText(Path.Combine(drive, "a.txt"), "hello");
        CoreTypes.StringStorage storage = CoreTypes.createFileStringStorage(Path.Combine(dir, "settings.json"));
        FSharpFunc<string, string>.InvokeFast(storage.Set, "DevSettingsServer", serverUrl);
        storage.SetDrives(SetModule.Singleton(drive));
        settings?.Invoke(storage);
        var dependencies = new CoreTypes.Dependencies(
            storage,
            FuncConvert.FromFunc<Unit, string>(_ => name),
            FuncConvert.FromFunc<CoreTypes.Notification, Unit>(_ => null),
            FuncConvert.FromFunc<string, FSharpOption<Dependencies.IFileSystem>>(path => FSharpOption<Dependencies.IFileSystem>.Some(WelsaRen.FileSystem.FS(path, FuncConvert.FromFunc<Unit, Unit>(_ => null)))),
            FuncConvert.FromFunc<Unit, string>(_ => ""),
            FuncConvert.FromFunc<string, Unit>(_ => null),
            FuncConvert.FromFunc<string, bool>(_ => false),
            DeviceType.Linux,
            "test device");
        Core client = CoreClient.createCoreClient(
            dependencies,
            FuncConvert.FromFunc<CoreTypes.Dependencies, Tuple<CoreModel, Cmd>>(CoreState.init),
            FuncConvert.FromFunc<CoreMsg, FSharpFunc<CoreModel, Tuple<CoreModel, Cmd>>>(msg => FuncConvert.FromFunc<CoreModel, Tuple<CoreModel, Cmd>>(model => CoreState.update(msg, model))),
            FuncConvert.FromAction<CoreModel>(CoreState.dispose));
        // The device's key pair is derived by a start-up command.
        Until(() => client.Model.ddf.PublicStr != "", "the key pair");
        return client;
    }

    public static void Until(Func<bool> condition, string what)
    {
        var clock = Stopwatch.StartNew();
        while (!condition())
        {
            if (clock.Elapsed > Wait)
            {
                throw new TimeoutException("timed out waiting for " + what);
            }
            Thread.Sleep(50);
        }
    }

    /// <summary>Dispatches a login and returns what reached onSuccess (the token) or onFail (null).</summary>
    public static Task<string> LogIn(Core client, string user, string password)
    {
        var done = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
        client.Dispatch(CoreMsg.NewLoginAttempt(new LoginModel(user, password),
            FuncConvert.FromFunc<Unit, Unit>(_ => { done.TrySetResult(null); return null; }),
            FuncConvert.FromFunc<string, Unit>(token => { done.TrySetResult(token); return null; })));
        return done.Task;
    }

    static T Run<T>(FSharpAsync<T> work)
    {
        Task<T> task = FSharpAsync.StartAsTask(work, null, null);
        if (!task.Wait(Wait))
        {
            throw new TimeoutException("timed out waiting for the device");
        }
        return task.Result;
    }

    readonly string dir;
    readonly Core core;

    /// <summary>Its local drive, shown as "/This Device".</summary>
    public string Drive { get; }

    public PeerDevice(string serverUrl, string name, string chunkSize)
    {
        dir = Path.Combine(Path.GetTempPath(), "device-" + Guid.NewGuid().ToString("N"));
        Drive = Path.Combine(dir, "drive");
        core = StartCore(dir, serverUrl, name, chunkSize == null ? null : storage => FSharpFunc<string, string>.InvokeFast(storage.Set, "DevSettingsChunkSize", chunkSize));
    }

    public string PublicKey => core.Model.ddf.PublicStr;

    public string DeviceId => core.Model.ddo.Value.DeviceId.ToString();

    /// <summary>Logs in and waits until the token, the devices and the mapped paths are in the model.</summary>
    public void LogIn(string user, string password)
    {
        Task<string> login = LogIn(core, user, password);
        if (!login.Wait(Wait) || login.Result == null)
        {
            throw new InvalidOperationException("the login failed");
        }
        Until(() => core.Model.ddo != null && !core.Model.ddr.IsEmpty && !core.Model.ddp.IsEmpty, "the token and devices");
    }

    /// <summary>
    /// Whether the device with this public key is a connected peer that has built this one's API
    /// and has a virtual channel manager for transfers.
    /// </summary>
    public bool Meets(string publicKey) =>
        core.Model.ddg.TryFind(publicKey) is FSharpOption<CoreTypes.Peer> peer && peer != null
        && peer.Value.dby == CoreTypes.ConnectionStatus.Connected && peer.Value.dcc != PeerAPIImplementation.emptyProxy
        && peer.Value.dcf.Any(manager => manager != null);

    /// <summary>
    /// UpdateMYFS, then waits for the core: it stores the devices (DevicesUpdate) once the drives,
    /// shares and devices are mounted, so the mounts are read after that, not while they change.
    /// </summary>
    public static void Refresh(Core core)
    {
        bool refreshing = false;
        Task stored = FSharpAsync.StartImmediateAsTask(Event.waitTimeout(FuncConvert.FromFunc<Tuple<CoreModel, CoreModel, CoreMsg>, FSharpOption<Unit>>(change =>
            (refreshing |= change.Item3.IsUpdateMYFS) && change.Item3 is CoreMsg.AsyncUpdate { Item: CoreState.DevicesUpdate } ? FSharpOption<Unit>.Some(null) : null),
            (int)Wait.TotalMilliseconds, core.Events), null);
        core.Dispatch(CoreMsg.UpdateMYFS);
        stored.Wait();
    }

    /// <summary>Refreshes; the other device is then mounted under My Devices.</summary>
    public void MountDevices(string otherDeviceId)
    {
        Refresh(core);
        Assert.True(core.Model.dds.MountedFileSystems().ContainsKey(MyDevices + "/" + otherDeviceId), "the other device under My Devices");
    }

    /// <summary>Refreshes; the share is then mounted under Shared With Me, and this returns where.</summary>
    public string MountSharedWithMe(string shareId)
    {
        Refresh(core);
        return Assert.Single(core.Model.dds.MountedFileSystems().Keys, path => path.StartsWith(Config.SHARED_WITH_ME_PATH + "/") && path.EndsWith("/" + shareId));
    }

    /// <summary>
    /// The entries of a folder of the VFS whose names hold filter, by name, as "path|Folder" or
    /// "path|size", listed in pages of two.
    /// </summary>
    public string[] List(string path, string filter, bool recursive) =>
        Run(AsyncSeq.toArrayAsync(core.Model.dds.EnumerateEntries(path, FSharpOption<int>.Some(2), FSharpOption<string>.Some(filter), FSharpOption<string>.Some("Name"), null, FSharpOption<bool>.Some(recursive))))
            .Select(entry => entry.Item1 + "|" + (entry.Item2 is EntryMetadata.File file ? file.Item.Size.ToString() : "Folder"))
            .ToArray();

    /// <summary>What the VFS says of a path: "Folder", "File name size" or "None".</summary>
    public string Info(string path)
    {
        if (Run(core.Model.dds.DirectoryExists(path)))
        {
            return "Folder";
        }
        if (Run(core.Model.dds.FileExists(path)))
        {
            FileMetaData metadata = Run(core.Model.dds.GetFileMetadata(path));
            return "File " + metadata.Name + " " + metadata.Size;
        }
        return "None";
    }

    /// <summary>A file of the VFS, read through its stream to the end.</summary>
    public byte[] Read(string path)
    {
        Streams.IStream stream = Run(core.Model.dds.OpenFile(path));
        var data = new MemoryStream();
        var buffer = new byte[3000];
        int read;
        while ((read = Run(stream.ReadAsync(new Memory<byte>(buffer)))) > 0)
        {
            data.Write(buffer, 0, read);
        }
        stream.Close();
        return data.ToArray();
    }

    CoreTypes.IPeerAPI Api(string publicKey) => core.Model.ddg[publicKey].dcc;

    /// <summary>Asks another device to create a file, through its API.</summary>
    public bool CreateFileOn(string publicKey, string path) =>
        Run(Api(publicKey).PathOperations.Invoke(CoreTypes.PeerPathOperations.NewCreate(CoreTypes.PeerEntryType.File, path)));

    /// <summary>Asks another device to share one of its paths: the share's name, id and member permissions.</summary>
    public string[] ShareOn(string publicKey, string path)
    {
        Tuple<string, Guid, FSharpList<ShareMember>> share = Run(Api(publicKey).SharePath.Invoke(path));
        return new[] { share.Item1, share.Item2.ToString() }.Concat(share.Item3.Select(member => member.Member.DisplayName + ":" + member.Permissions)).ToArray();
    }

    /// <summary>The share's name and members as the server has them.</summary>
    public string[] ServerShare(Guid shareId)
    {
        Tuple<string, FSharpList<ShareMember>> share = Run(CoreTypes.API.GetShare.Invoke(Tuple.Create(core.Model.ddo.Value.Token, shareId)));
        return new[] { share.Item1 }.Concat(share.Item2.Select(member => member.Member.DisplayName + ":" + member.Permissions)).ToArray();
    }

    /// <summary>Maps a share of this device to a path, the member given (a device id) holding the permission bits given.</summary>
    public void MapShare(Guid shareId, string path, Guid memberDevice, long permissions)
    {
        core.Dispatch(CoreMsg.NewAddMappedPath(shareId, path, FSharpList<ShareMember>.Cons(new ShareMember(new Member(memberDevice, "", MemberType.Device), permissions), FSharpList<ShareMember>.Empty)));
        Until(() => core.Model.ddp.ContainsKey(shareId), "the mapped share");
    }

    public void RunTests(string peerDeviceId) => core.Dispatch(CoreMsg.NewRunTests(peerDeviceId));

    public void Dispose()
    {
        core.Dispose();
        try { Directory.Delete(dir, true); } catch (IOException) { }
    }
}

/// <summary>
/// A load context holding its own copy of the app and the tests (and their libraries), as a
/// process of its own would: a PeerDevice made in it has its own CoreState and Config.
/// </summary>
sealed class DeviceContext : AssemblyLoadContext
{
    static readonly string dir = AppContext.BaseDirectory;

    public DeviceContext() : base("device-" + Guid.NewGuid().ToString("N"))
    {
    }

    protected override Assembly Load(AssemblyName name)
    {
        string path = Path.Combine(dir, name.Name + ".dll");
        return File.Exists(path) ? LoadFromAssemblyPath(path) : null;
    }

    public static dynamic NewDevice(string serverUrl, string name, string chunkSize = null)
    {
        Assembly tests = new DeviceContext().LoadFromAssemblyPath(typeof(PeerDevice).Assembly.Location);
        return Activator.CreateInstance(tests.GetType(typeof(PeerDevice).FullName), serverUrl, name, chunkSize);
    }
}

/// <summary>
/// Two devices of one user, each in its own load context, meet through the hub: each answers
/// the other's API on the main channel and serves its files over virtual channels; each mounts
/// the other under My Devices.
/// </summary>
public partial class CoreStateTests
{
    (dynamic first, dynamic second) Pair(string chunkSize = null)
    {
        dynamic first = DeviceContext.NewDevice(server.Url, "first", chunkSize);
        devices.Add(first);
        dynamic second = DeviceContext.NewDevice(server.Url, "second", chunkSize);
        devices.Add(second);
        first.LogIn("alice", "secret");
        second.LogIn("alice", "secret");
        string firstKey = first.PublicKey, secondKey = second.PublicKey;
        PeerDevice.Until(() => (bool)first.Meets(secondKey) && (bool)second.Meets(firstKey), "the devices to meet with their APIs and virtual channels");
        first.MountDevices((string)second.DeviceId);
        second.MountDevices((string)first.DeviceId);
        return (first, second);
    }

    [Fact]
    public void ADeviceListsAndStatsAnotherDevicesFilesUnderMyDevices()
    {
        var (first, second) = Pair();
        Directory.CreateDirectory(Path.Combine((string)second.Drive, "docs", "inner"));
        File.WriteAllText(Path.Combine((string)second.Drive, "docs", "b.txt"), "bee");
        File.WriteAllText(Path.Combine((string)second.Drive, "docs", "c.txt"), "sea!");
        File.WriteAllText(Path.Combine((string)second.Drive, "docs", "inner", "d.txt"), "d");
        string there = PeerDevice.MyDevices + "/" + (string)second.DeviceId;

        Assert.Equal(new[] { there + "/a.txt|5", there + "/docs|Folder" }, (string[])first.List(there, "", false));
        Assert.Equal(string.Join("\n", there + "/docs/b.txt|3", there + "/docs/c.txt|4", there + "/docs/inner/d.txt|1", there + "/docs/inner|Folder"),
            string.Join("\n", ((string[])first.List(there + "/docs", "", true)).Order(StringComparer.Ordinal)));
        Assert.Equal(new[] { there + "/docs/c.txt|4" }, (string[])first.List(there + "/docs", "C", false));
        Assert.Equal("File c.txt 4", (string)first.Info(there + "/docs/c.txt"));
        Assert.Equal("Folder", (string)first.Info(there + "/docs/inner"));
        Assert.Equal("None", (string)first.Info(there + "/docs/none.txt"));
    }

    [Fact]
    public void ADeviceReadsAFileOfSeveralChunksOfAnotherDeviceByteForByte()
    {
        var (first, second) = Pair();
        // Five 16 KiB chunks and a part of a sixth.
        byte[] data = new byte[5 * 16384 + 1234];
        new Random(7).NextBytes(data);
        File.WriteAllBytes(Path.Combine((string)second.Drive, "big.bin"), data);

        Assert.Equal(data, (byte[])first.Read(PeerDevice.MyDevices + "/" + (string)second.DeviceId + "/big.bin"));
    }

    [Fact]
    public void AnotherDevicesCreateIsRefusedWithoutThePermissionBitAndDoneWithIt()
    {
        var (first, second) = Pair();
        Directory.CreateDirectory(Path.Combine((string)second.Drive, "docs"));
        string docs = "/" + (string)second.DeviceId + "/docs";
        Guid firstDevice = Guid.Parse((string)first.DeviceId);
        Guid readOnly = Guid.NewGuid(), creatable = Guid.NewGuid();
        second.MapShare(readOnly, docs, firstDevice, 1L);
        second.MapShare(creatable, docs, firstDevice, 4L);
        string secondKey = second.PublicKey;

        Assert.False((bool)first.CreateFileOn(secondKey, "/" + readOnly + "/new.txt"));
        Assert.False(File.Exists(Path.Combine((string)second.Drive, "docs", "new.txt")));
        Assert.True((bool)first.CreateFileOn(secondKey, "/" + creatable + "/new.txt"));
        Assert.True(File.Exists(Path.Combine((string)second.Drive, "docs", "new.txt")));
    }

    [Fact]
    public void ADeviceSharesAPathOfAnotherDeviceWhichThenAnswersForTheShare()
    {
        var (first, second) = Pair();
        Directory.CreateDirectory(Path.Combine((string)second.Drive, "docs"));
        string secondKey = second.PublicKey;
        string docs = "/" + (string)second.DeviceId + "/docs";

        string[] share = first.ShareOn(secondKey, docs);
        Assert.Equal("docs", share[0]);
        // Its creator is the device that shares it.
        Assert.Equal(new[] { "second:31", "bob:1" }, share[2..]);
        Guid shareId = Guid.Parse(share[1]);
        Assert.Equal(new[] { "docs", "second:31", "bob:1" }, (string[])first.ServerShare(shareId));
        // Shared again, the path answers with the share it has.
        Assert.Equal(share, (string[])first.ShareOn(secondKey, docs));
    }

    /// <summary>
    /// A share alice makes (the server gives it bob as a member with the read bit) is listed on
    /// bob's device under Shared With Me: UpdateMYFS mounts it from GetSharedWithMe, and the
    /// listing and the read connect to the owner device through ConnectToDevice.
    /// </summary>
    [Fact]
    public void AnotherUsersShareIsListedAndReadUnderSharedWithMe()
    {
        var (first, second) = Pair();
        Directory.CreateDirectory(Path.Combine((string)second.Drive, "docs"));
        File.WriteAllText(Path.Combine((string)second.Drive, "docs", "b.txt"), "bee");
        string[] share = first.ShareOn((string)second.PublicKey, "/" + (string)second.DeviceId + "/docs");
        dynamic bob = DeviceContext.NewDevice(server.Url, "bob's");
        devices.Add(bob);
        bob.LogIn("bob", "secret");

        string there = bob.MountSharedWithMe(share[1]);
        Assert.Equal(new[] { there + "/b.txt|3" }, (string[])bob.List(there, "", false));
        Assert.Equal("bee", System.Text.Encoding.UTF8.GetString((byte[])bob.Read(there + "/b.txt")));
    }

    [Fact]
    public void RunTestsWritesReadsBackAndComparesTheTestFilesOnThePeer()
    {
        // RunTests prints where each of its ten test files got to.
        var output = new StringWriter();
        TextWriter console = Console.Out;
        TextWriter synced = TextWriter.Synchronized(new TeeWriter(console, output));
        Console.SetOut(synced);
        try
        {
            // Each device writes ten files of up to 1000 chunks into the other's; smaller chunks
            // keep them inside the 20 s each file has on a slow machine.
            var (first, second) = Pair("4096");
            first.RunTests((string)second.DeviceId);
            second.RunTests((string)first.DeviceId);
            // A refresh once each has mounted its Test folder over its drive keeps the folder.
            foreach (var (device, other) in new[] { (first, second), (second, first) })
            {
                PeerDevice.Until(() => (string)device.Info("/" + (string)device.DeviceId + "/Test") == "Folder", "the Test folder");
                device.MountDevices((string)other.DeviceId);
            }
            // The devices print while this reads; the synchronized writer locks on itself.
            string[] results() { lock (synced) return output.ToString().Split('\n').Where(line => line.StartsWith("Test file ")).ToArray(); }
            PeerDevice.Until(() => results().Length == 10, "the ten test files");
            Assert.All(results(), line => Assert.EndsWith(": Finished", line.TrimEnd()));
        }
        finally
        {
            Console.SetOut(console);
        }
    }

    sealed class TeeWriter : TextWriter
    {
        readonly TextWriter first, second;

        public TeeWriter(TextWriter first, TextWriter second)
        {
            this.first = first;
            this.second = second;
        }

        public override System.Text.Encoding Encoding => first.Encoding;

        public override void Write(char value)
        {
            first.Write(value);
            second.Write(value);
        }

        public override void Write(string value)
        {
            first.Write(value);
            second.Write(value);
        }
    }

    /// <summary>
    /// What another device may do to this device's shares (File-Management-Helper, the move in
    /// PeerAPI.movePath): each path operation is refused when any permission bit it needs is
    /// missing from the share, and done with all of them. A share here maps the device's own
    /// drive, and the asking device is one of its members.
    /// </summary>
    [Fact]
    public void APathOperationWithoutANeededPermissionBitIsRefusedAndOneWithThemIsDone()
    {
        Core client = Start("laptop");
        Assert.NotNull(LogIn(client, "alice", "secret").Result);
        Until(() => client.Model.ddo != null && !client.Model.ddt, "the token");
        string root = "/" + client.Model.ddo.Value.DeviceId;
        PeerDevice.Refresh(client);
        Assert.True(client.Model.dds.MountedFileSystems().ContainsKey(root), "the local drive");
        string drive = client.Model.ddl.Storage.GetDrives().MinimumElement;
        Guid member = Guid.NewGuid();
        var peer = new CoreTypes.Peer(new Shared.Client.PeerId("other", Guid.NewGuid(), null), CoreTypes.ConnectionStatus.Connected, null, null, null,
            PeerAPIImplementation.emptyProxy, SetModule.Singleton(member), Array.Empty<CoreTypes.AuxConnection>(), Array.Empty<FSharpOption<WebRTC.VirtualDataChannelManager>>());
        FSharpFunc<CoreTypes.PeerPathOperations, FSharpAsync<bool>> operate = PeerAPI.performPathOperations(peer, FSharpOption<Core>.Some(client)).Value;
        Guid share(long permissions)
        {
            Guid id = Guid.NewGuid();
            client.Dispatch(CoreMsg.NewAddMappedPath(id, root, FSharpList<ShareMember>.Cons(new ShareMember(new Member(member, "", MemberType.Device), permissions), FSharpList<ShareMember>.Empty)));
            Until(() => client.Model.ddp.ContainsKey(id), "the share");
            return id;
        }
        string local(string name) => Path.Combine(drive, name);
        // Each case: the bits the operation needs, the operation on a share, and whether it was done.
        var cases = new (long bits, Func<Guid, CoreTypes.PeerPathOperations> op, Func<bool> done)[]
        {
            (4L, id => CoreTypes.PeerPathOperations.NewCreate(CoreTypes.PeerEntryType.File, $"/{id}/new.txt"), () => File.Exists(local("new.txt"))),
            (8L, id => CoreTypes.PeerPathOperations.NewDelete(CoreTypes.PeerEntryType.File, $"/{id}/old.txt"), () => !File.Exists(local("old.txt"))),
            (2L, id => CoreTypes.PeerPathOperations.NewSetLength($"/{id}/a.txt", 2L), () => new FileInfo(local("a.txt")).Length == 2),
            (1L | 2L | 4L, id => CoreTypes.PeerPathOperations.NewCopy($"/{id}/a.txt", $"/{id}/copy.txt"), () => File.Exists(local("copy.txt"))),
            (1L | 2L | 4L | 8L, id => CoreTypes.PeerPathOperations.NewMove(CoreTypes.PeerEntryType.File, $"/{id}/moved.txt", $"/{id}/there.txt"), () => File.Exists(local("there.txt"))),
        };
        File.WriteAllText(local("old.txt"), "old");
        File.WriteAllText(local("moved.txt"), "moved");
        foreach (var (bits, op, done) in cases)
        {
            for (long bit = 1; bit <= 16; bit <<= 1)
            {
                if ((bits & bit) != 0)
                {
                    Assert.False(FSharpAsync.RunSynchronously(operate.Invoke(op(share(31L & ~bit))), null, null), op(Guid.Empty) + " without bit " + bit);
                    Assert.False(done(), op(Guid.Empty) + " was done without bit " + bit);
                }
            }
            Assert.True(FSharpAsync.RunSynchronously(operate.Invoke(op(share(bits))), null, null), op(Guid.Empty) + " with its bits");
            Assert.True(done(), op(Guid.Empty) + " was not done");
        }
    }

    readonly List<dynamic> devices = new List<dynamic>();
}
