using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Shared;
using Shared.BridgeMessages;
using WelsaRen;
using static Shared.Client;
using static WelsaRen.CoreTypes;

namespace EtoApp.Tests;

/// <summary>
/// A core client (createCoreClient, whose update keeps the model) for the service's tests: its VFS
/// holds an in-memory file system at "/mem" (and, when a folder is given, that folder at "/local"),
/// and its settings are a file of their own.
/// </summary>
static class ServiceTestCore
{
    public static ICoreClient<CoreModel, CoreMsg> Create(out StringStorage storage, string localFolder = null)
    {
        storage = createFileStringStorage(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json"));
        var noResolve = FuncConvert.FromFunc<WelsaRen.Dependencies.VFS, string, bool, FSharpAsync<Unit>>((_, _, _) => ExtraTopLevelOperators.DefaultAsyncBuilder.Zero());
        WelsaRen.Dependencies.IMountableFileSystem vfs = new WelsaRen.Dependencies.VFS("test", noResolve);
        vfs.Mount("/mem", WelsaRen.Dependencies.createWrapperFS("/mem", new WelsaRen.Dependencies.InMemoryFileSystem()), null, null, null);
        if (localFolder != null)
        {
            vfs.Mount("/local", WelsaRen.Dependencies.createWrapperFS("/local", FileSystem.FS(localFolder, FuncConvert.FromAction(() => { }))), null, null, null);
        }
        var deps = new CoreTypes.Dependencies(storage, null, null, null, null, null, null, DeviceType.Linux, "test");
        var model = new CoreModel(new KeyPair(new byte[32], "", new byte[32], "public"), MapModule.Empty<string, Peer>(), MapModule.Empty<Guid, DateTime>(),
            MapModule.Empty<Guid, Tuple<Type, FSharpFunc<object, Unit>, FSharpFunc<Exception, Unit>>>(), BridgeConnectionState.InitialState, null, deps, "laptop",
            SetModule.Empty<string>(), null, MapModule.Empty<Guid, string>(), MapModule.Empty<string, Guid>(), MapModule.Empty<Guid, Device>(), vfs, false, null,
            MapModule.Empty<string, FSharpList<ClientBridgeMsg>>(), false);
        var noCmds = FSharpList<FSharpFunc<FSharpFunc<CoreMsg, Unit>, Unit>>.Empty;
        return CoreClient.createCoreClient(deps, FuncConvert.FromFunc<CoreTypes.Dependencies, Tuple<CoreModel, FSharpList<FSharpFunc<FSharpFunc<CoreMsg, Unit>, Unit>>>>(_ => Tuple.Create(model, noCmds)),
            FuncConvert.FromFunc<CoreMsg, CoreModel, Tuple<CoreModel, FSharpList<FSharpFunc<FSharpFunc<CoreMsg, Unit>, Unit>>>>((_, current) => Tuple.Create(current, noCmds)),
            FuncConvert.FromAction<CoreModel>(_ => { }));
    }
}
