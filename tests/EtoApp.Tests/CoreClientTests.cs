using System.Collections.Concurrent;
using System.Text;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Newtonsoft.Json.Linq;
using Thoth.Json.Net;
using WelsaRen;
using Xunit;
using Cmd = Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Core.Unit>;
using Core = WelsaRen.CoreTypes.ICoreClient<WelsaRen.CoreTypes.CoreModel, WelsaRen.CoreTypes.CoreMsg>;
using IPCClientMessage = WelsaRen.CoreTypes.IPCTypes.IPCClientMessage;

namespace EtoApp.Tests;

/// <summary>
/// The core's loop (createCoreClient) over a string model whose update appends each message, and
/// the service's side of a UI process's calls (receiveBytes) over a core built the same way.
/// </summary>
public class CoreClientTests
{
    static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

    static Cmd Send(string msg) => FuncConvert.FromAction<FSharpFunc<string, Unit>>(dispatch => dispatch.Invoke(msg));

    static Tuple<string, FSharpList<Cmd>> Result(string model, params Cmd[] cmds) => Tuple.Create(model, ListModule.OfArray(cmds));

    static FSharpFunc<string, FSharpFunc<string, Tuple<string, FSharpList<Cmd>>>> Update(Func<string, string, Tuple<string, FSharpList<Cmd>>> update) =>
        FuncConvert.FromFunc<string, string, Tuple<string, FSharpList<Cmd>>>(update);

    static CoreTypes.ICoreClient<string, string> Start(Func<string, string, Tuple<string, FSharpList<Cmd>>> update, Action<string> dispose = null, params Cmd[] initCmds) =>
        CoreClient.createCoreClient("", FuncConvert.FromFunc<string, Tuple<string, FSharpList<Cmd>>>(arg => Result(arg, initCmds)), Update(update),
            FuncConvert.FromAction<string>(dispose ?? (_ => { })));

    static BlockingCollection<Tuple<string, string, string>> Changes(CoreTypes.ICoreClient<string, string> client)
    {
        var changes = new BlockingCollection<Tuple<string, string, string>>();
        client.Events.AddHandler(new FSharpHandler<Tuple<string, string, string>>((_, change) => changes.Add(change)));
        return changes;
    }

    static T Next<T>(BlockingCollection<T> items)
    {
        Assert.True(items.TryTake(out T item, Wait), "nothing arrived");
        return item;
    }

    [Fact]
    public void InitRunsOnceAndTheMessagesOfItsCommandsReachUpdate()
    {
        int inits = 0;
        var init = FuncConvert.FromFunc<string, Tuple<string, FSharpList<Cmd>>>(arg => { inits++; return Result(arg + "0", Send("i")); });
        var client = CoreClient.createCoreClient("start:", init, Update((msg, model) => Result(model + msg)), FuncConvert.FromAction<string>(_ => { }));

        // The model, not the change event: init's command may run before a handler is added.
        Assert.True(SpinWait.SpinUntil(() => client.Model == "start:0i", Wait), client.Model);
        Assert.Equal(1, inits);
    }

    [Fact]
    public void MessagesAreAppliedInOrderEachChangeIsPublishedAndUpdatesCommandsAreRun()
    {
        var client = Start((msg, model) => msg == "c" ? Result(model + msg, Send("d")) : Result(model + msg));
        var changes = Changes(client);

        foreach (var msg in new[] { "a", "b", "c" })
        {
            client.Dispatch(msg);
        }

        Assert.Equal(Tuple.Create("", "a", "a"), Next(changes));
        Assert.Equal(Tuple.Create("a", "ab", "b"), Next(changes));
        Assert.Equal(Tuple.Create("ab", "abc", "c"), Next(changes));
        Assert.Equal(Tuple.Create("abc", "abcd", "d"), Next(changes));
        Assert.Equal("abcd", client.Model);
    }

    [Fact]
    public void AnExceptionFromUpdateIsPublishedOnErrorAndTheLoopGoesOn()
    {
        var client = Start((msg, model) => msg == "bad" ? throw new InvalidOperationException("no") : Result(model + msg));
        var changes = Changes(client);
        var errors = new BlockingCollection<Tuple<string, Exception>>();
        client.Error.AddHandler(new FSharpHandler<Tuple<string, Exception>>((_, error) => errors.Add(error)));

        client.Dispatch("a");
        client.Dispatch("bad");
        client.Dispatch("b");

        Assert.Equal(Tuple.Create("", "a", "a"), Next(changes));
        var error = Next(errors);
        Assert.Equal("a", error.Item1);
        Assert.Equal("no", error.Item2.Message);
        Assert.Equal(Tuple.Create("a", "ab", "b"), Next(changes));
    }

    [Fact]
    public void DisposeHandsTheModelToDisposeAndStopsTheLoop()
    {
        var disposed = new BlockingCollection<string>();
        var client = Start((msg, model) => Result(model + msg), disposed.Add);
        var changes = Changes(client);
        client.Dispatch("a");
        Next(changes);

        client.Dispose();
        client.Dispatch("b");

        Assert.Equal("a", Next(disposed));
        Assert.False(changes.TryTake(out _, TimeSpan.FromMilliseconds(300)));
        Assert.Equal("a", client.Model);
    }

    /// <summary>The IPC channel to one UI process: what the service sends is kept.</summary>
    sealed class Channel : CoreClient.IPCHandler
    {
        public readonly BlockingCollection<JArray> Sent = new();

        public FSharpAsync<bool> Send(ReadOnlySpan<byte> data)
        {
            Sent.Add(JArray.Parse(Encoding.Default.GetString(data)));
            return ExtraTopLevelOperators.DefaultAsyncBuilder.Return(true);
        }

        public FSharpAsync<ReadOnlyMemory<byte>> Receive(CancellationToken cancellationToken) => throw new NotSupportedException();

        public void Dispose()
        {
        }
    }

    static CoreTypes.CoreModel Model(CoreTypes.StringStorage storage, Dependencies.IMountableFileSystem vfs) =>
        new(null, null, null, null, null, null, new CoreTypes.Dependencies(storage, null, null, null, null, null, null, Shared.DeviceType.Linux, ""),
            "", null, null, null, null, null, vfs, false, null, null, false);

    static Core StartCore(CoreTypes.StringStorage storage, Func<CoreTypes.CoreMsg, CoreTypes.CoreModel, CoreTypes.CoreModel> update, Dependencies.IMountableFileSystem vfs = null) =>
        CoreClient.createCoreClient(storage,
            FuncConvert.FromFunc<CoreTypes.StringStorage, Tuple<CoreTypes.CoreModel, FSharpList<FSharpFunc<FSharpFunc<CoreTypes.CoreMsg, Unit>, Unit>>>>(s => Tuple.Create(Model(s, vfs), FSharpList<FSharpFunc<FSharpFunc<CoreTypes.CoreMsg, Unit>, Unit>>.Empty)),
            FuncConvert.FromFunc<CoreTypes.CoreMsg, CoreTypes.CoreModel, Tuple<CoreTypes.CoreModel, FSharpList<FSharpFunc<FSharpFunc<CoreTypes.CoreMsg, Unit>, Unit>>>>((msg, model) => Tuple.Create(update(msg, model), FSharpList<FSharpFunc<FSharpFunc<CoreTypes.CoreMsg, Unit>, Unit>>.Empty)),
            FuncConvert.FromAction<CoreTypes.CoreModel>(_ => { }));

    /// <summary>A CallFunc as a UI process sends it, its argument as JSON; the service's answer.</summary>
    static JArray Call(Core core, Channel channel, string property, string func, object arg, Guid? callBackId = null,
        Dictionary<Guid, Tuple<int, FSharp.Control.IAsyncEnumerable<Tuple<string, Shared.EntryMetadata>>>> listings = null)
    {
        Guid id = callBackId ?? Guid.NewGuid();
        string args = Encode.toString(4, Encode.AutoModule.LowLevel.generateEncoderCached<object>(arg.GetType(), null, FSharpOption<ExtraCoders>.Some(Config.extra), null).Invoke(arg));
        string json = Encode.Auto.toString(4, IPCClientMessage.NewCallFunc(property, func, args, id), null, FSharpOption<ExtraCoders>.Some(Config.extra), null);
        FSharpAsync.RunSynchronously(CoreClient.receiveBytes(core, null, channel, listings ?? new(), new(), Encoding.Default.GetBytes(json)), null, null);
        JArray answer = Next(channel.Sent);
        Assert.Equal(id, Guid.Parse((string)answer[1]));
        return answer;
    }

    [Fact]
    public void StorageCallsAreEvaluatedOnTheModelsStorageAndAnswered()
    {
        var storage = CoreTypes.createFileStringStorage(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json"));
        var core = StartCore(storage, (_, model) => model);
        var channel = new Channel();

        Assert.Equal("FuncSuccess", (string)Call(core, channel, "Storage", "Set", Tuple.Create("Name", "laptop"))[0]);
        Assert.Equal("laptop", storage.Get.Invoke("Name"));

        JArray got = Call(core, channel, "Storage", "Get", "Name");
        Assert.Equal("FuncSuccess", (string)got[0]);
        Assert.Equal("laptop", JToken.Parse((string)got[2]));

        JArray failed = Call(core, channel, "Storage", "Drop", "Name");
        Assert.Equal("FuncError", (string)failed[0]);
    }

    [Fact]
    public void ALoginAttemptIsDispatchedToTheCoreAndAnsweredWithItsTokenOrNull()
    {
        var core = StartCore(CoreTypes.createFileStringStorage(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json")), (msg, model) =>
        {
            var attempt = (CoreTypes.CoreMsg.LoginAttempt)msg;
            if (attempt.Item1.Password == "secret")
            {
                attempt._onSuccess.Invoke("token-1");
            }
            else
            {
                attempt._onFail.Invoke(null);
            }
            return model;
        });
        var channel = new Channel();

        JArray ok = Call(core, channel, "LoginAttempt", "", new Shared.LoginModel("alice", "secret"));
        Assert.Equal("\"token-1\"", ((string)ok[2]).Trim());

        JArray refused = Call(core, channel, "LoginAttempt", "", new Shared.LoginModel("alice", "wrong"));
        Assert.Equal("FuncSuccess", (string)refused[0]);
        Assert.Equal("null", (string)refused[2]);
    }

    [Fact]
    public void VFSCallsRunOnTheModelsFileSystemByNameAndAListingIsAnsweredAPageAtATime()
    {
        var vfs = new Dependencies.VFS("test", FuncConvert.FromFunc<Dependencies.VFS, string, bool, FSharpAsync<Unit>>((_, _, _) => ExtraTopLevelOperators.DefaultAsyncBuilder.Zero()));
        ((Dependencies.IMountableFileSystem)vfs).Mount("/mem", Dependencies.createWrapperFS("/mem", new Dependencies.InMemoryFileSystem()), null, null, null);
        var core = StartCore(CoreTypes.createFileStringStorage(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json")), (_, model) => model, vfs);
        var channel = new Channel();
        foreach (var name in new[] { "a.txt", "b.txt", "c.txt" })
        {
            Assert.Equal("FuncSuccess", (string)Call(core, channel, "VFS", "CreateFile", "/mem/" + name)[0]);
        }

        Assert.Equal("true", (string)Call(core, channel, "VFS", "FileExists", "/mem/b.txt")[2]);

        var listings = new Dictionary<Guid, Tuple<int, FSharp.Control.IAsyncEnumerable<Tuple<string, Shared.EntryMetadata>>>>();
        Guid listing = Guid.NewGuid();
        var none = Tuple.Create<string, FSharpOption<int>, FSharpOption<string>, FSharpOption<string>, FSharpOption<bool>, FSharpOption<bool>>("/mem", null, null, null, null, null);
        JArray first = Call(core, channel, "VFS", "EnumerateEntries", none, listing, listings);
        Assert.Equal(new[] { "/mem/a.txt", "/mem/b.txt", "/mem/c.txt" }, JArray.Parse((string)first[2]).Select(entry => (string)entry[0]).Order());
        Assert.True(listings.ContainsKey(listing));

        JArray last = Call(core, channel, "VFS", "EnumerateEntries", none, listing, listings);
        Assert.Empty(JArray.Parse((string)last[2]));
        Assert.False(listings.ContainsKey(listing));
    }

    [Fact]
    public void AMessageAUIProcessDispatchesReachesTheCoresUpdate()
    {
        var names = new BlockingCollection<string>();
        var core = StartCore(CoreTypes.createFileStringStorage(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json")), (msg, model) =>
        {
            names.Add(((CoreTypes.CoreMsg.Name)msg).Item);
            return model;
        });
        string json = Encode.Auto.toString(4, IPCClientMessage.NewDispatch(CoreTypes.CoreMsg.NewName("desk")), null, FSharpOption<ExtraCoders>.Some(Config.extra), null);

        FSharpAsync.RunSynchronously(CoreClient.receiveBytes(core, null, new Channel(), new(), new(), Encoding.Default.GetBytes(json)), null, null);

        Assert.Equal("desk", Next(names));
    }
}
