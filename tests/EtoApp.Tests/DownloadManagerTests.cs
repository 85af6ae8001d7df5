using FSharp.Control;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Services.DownloadManager;
using Shared;
using WelsaRen;
using Xunit;
using static WelsaRen.CoreTypes;
using IFS = WelsaRen.Dependencies.IFileSystem;
using InMemoryFS = WelsaRen.Dependencies.InMemoryFileSystem;
using DownloadClient = WelsaRen.CoreTypes.ICoreClient<Services.DownloadManager.Types.Model, Services.DownloadManager.Types.Msg>;

namespace EtoApp.Tests;

using Types = Services.DownloadManager.Types;

/// <summary>
/// The download client as the program makes it: createCoreClient with the app's init, update and
/// dispose closures, over a core whose model holds the settings storage and a VFS. Sources are in
/// an in-memory file system mounted at "/src"; the default folder ("DownloadPath") is another one,
/// which the download manager mounts at "/_Downloads".
/// </summary>
public sealed class DownloadManagerTests : IDisposable
{
    internal const int Chunk = 640 * 16384;
    readonly string settingsFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString(), "settings.json");
    readonly InMemoryFS sources = new();
    readonly ManualResetEventSlim release = new();
    readonly Dictionary<string, IFS> drives = new();

    public DownloadManagerTests() => CoreState.logEvent ??= FuncConvert.FromAction<EventType>(_ => { });

    public void Dispose() => release.Set();

    static T Run<T>(FSharpAsync<T> work) => FSharpAsync.RunSynchronously(work, null, null);

    internal static byte[] Bytes(int length, int seed) => Enumerable.Range(0, length).Select(i => (byte)(i * 7 + seed)).ToArray();

    static void Write(IFS fs, string path, byte[] bytes)
    {
        Run(fs.CreateFile(path));
        using var stream = Run(fs.OpenFile(path));
        Run(stream.WriteAsync(bytes));
    }

    static byte[] Read(IFS fs, string path)
    {
        using var stream = Run(fs.OpenFile(path));
        return Run(Streams.streamToBytes(stream));
    }

    /// <summary>A core over a new VFS: the sources (through a gate when given) and the storage.</summary>
    ICoreClient<CoreModel, CoreMsg> Core(IFS downloadFolder, GatedFS gate = null)
    {
        WelsaRen.Dependencies.IMountableFileSystem vfs = new WelsaRen.Dependencies.VFS("test", FuncConvert.FromFunc<WelsaRen.Dependencies.VFS, string, bool, FSharpAsync<Unit>>((_, _, _) => ExtraTopLevelOperators.DefaultAsyncBuilder.Zero()));
        vfs.Mount("/src", WelsaRen.Dependencies.createWrapperFS("/src", (IFS)gate ?? sources), null, null, null);
        var storage = createFileStringStorage(settingsFile);
        FSharpFunc<string, string>.InvokeFast(storage.Set, "DownloadPath", "/home/me/Downloads");
        drives["/home/me/Downloads"] = downloadFolder;
        var drive = FuncConvert.FromFunc<string, FSharpOption<IFS>>(path => drives.TryGetValue(path, out var fs) ? FSharpOption<IFS>.Some(fs) : null);
        var dependencies = new CoreTypes.Dependencies(storage, null, null, drive, null, null, null, DeviceType.Linux, "test");
        var model = new CoreModel(null, null, null, null, null, null, dependencies, "test", null, null, null, null, null, vfs, false, null, null, false);
        var noCommands = FSharpList<FSharpFunc<FSharpFunc<CoreMsg, Unit>, Unit>>.Empty;
        return CoreClient.createCoreClient<CoreModel, CoreModel, CoreMsg>(model,
            FuncConvert.FromFunc<CoreModel, Tuple<CoreModel, FSharpList<FSharpFunc<FSharpFunc<CoreMsg, Unit>, Unit>>>>(m => Tuple.Create(m, noCommands)),
            FuncConvert.FromFunc<CoreMsg, CoreModel, Tuple<CoreModel, FSharpList<FSharpFunc<FSharpFunc<CoreMsg, Unit>, Unit>>>>((_, m) => Tuple.Create(m, noCommands)),
            FuncConvert.FromAction<CoreModel>(_ => { }));
    }

    static DownloadClient Downloads(ICoreClient<CoreModel, CoreMsg> core)
    {
        var dependencies = new Types.DownloadDependencies(core);
        return CoreClient.createCoreClient(dependencies, App.DownloadStateInitializer.InitFunction, new App.DownloadUpdater(dependencies), App.NoOpModelHandler.DiscardHandler);
    }

    static Types.Msg Add(string name) => Types.Msg.NewAddDownloadDefault(Types.FileSource.NewPath("/src/" + name), name);

    static Types.DownloadModel Find(DownloadClient client, string source) =>
        client.Model.Downloads.Select(entry => entry.Value).SingleOrDefault(d => ((Types.FileSource.Path)d.CopyFrom).Item == "/src/" + source);

    static Types.DownloadModel WaitFor(DownloadClient client, string source, Func<Types.DownloadModel, bool> until)
    {
        var deadline = DateTime.Now.AddSeconds(20);
        while (DateTime.Now < deadline)
        {
            var download = Find(client, source);
            if (download != null && until(download)) return download;
            Thread.Sleep(10);
        }
        throw new TimeoutException($"{source}: {Find(client, source)}");
    }

    /// <summary>Each download's states in the order the client's model took them.</summary>
    static List<string> StateLog(DownloadClient client)
    {
        var log = new List<string>();
        client.Events.AddHandler(new FSharpHandler<Tuple<Types.Model, Types.Model, Types.Msg>>((_, change) =>
        {
            foreach (var entry in change.Item2.Downloads)
            {
                var before = change.Item1.Downloads.TryFind(entry.Key);
                if (before == null || before.Value.State.Tag != entry.Value.State.Tag)
                    lock (log) log.Add(entry.Value.Name + " " + entry.Value.State.Tag);
            }
        }));
        return log;
    }

    [Fact]
    public void ADownloadCopiesTheFileIntoTheDefaultFolderAndEndsDone()
    {
        var folder = new InMemoryFS();
        var bytes = Bytes(100_000, 1);
        Write(sources, "/movie.bin", bytes);
        var client = Downloads(Core(folder));

        client.Dispatch(Add("movie.bin"));

        var done = WaitFor(client, "movie.bin", d => d.State.IsCompleted);
        Assert.Equal(bytes.Length, done.TotalBytes);
        Assert.Equal(bytes.Length, done.BytesCopied);
        Assert.Equal("/_Downloads/movie.bin", ((Types.FileSource.Path)done.CopyTo).Item);
        Assert.Equal(bytes, Read(folder, "/movie.bin"));
        Assert.Equal(0, client.Model.ConcurrentDownloads);
    }

    [Fact]
    public void SavingANewDownloadPathMountsThatFolderAndReloadingKeepsTheQueue()
    {
        Write(sources, "/one.bin", Bytes(3000, 12));
        var core = Core(new InMemoryFS());
        var client = Downloads(core);
        var other = new InMemoryFS();
        drives["/home/me/Other"] = other;

        var errors = new List<Exception>();
        var reloaded = new ManualResetEventSlim();
        client.Error.AddHandler(new FSharpHandler<Tuple<Types.Model, Exception>>((_, error) => errors.Add(error.Item2)));
        client.Events.AddHandler(new FSharpHandler<Tuple<Types.Model, Types.Model, Types.Msg>>((_, change) => { if (change.Item3.IsSaveDownloadsDefault) reloaded.Set(); }));

        FSharpFunc<string, string>.InvokeFast(core.Model.ddl.Storage.Set, "DownloadPath", "/home/me/Other");
        client.Dispatch(Types.Msg.SaveDownloads);
        client.Dispatch(Add("one.bin"));
        var done = WaitFor(client, "one.bin", d => d.State.IsCompleted);
        client.Dispatch(Types.Msg.SaveDownloadsDefault);

        Assert.True(reloaded.Wait(TimeSpan.FromSeconds(20)), string.Join(", ", errors));
        Assert.Empty(errors);
        Assert.Equal(Bytes(3000, 12), Read(other, "/one.bin"));
        Assert.Equal(done, Find(client, "one.bin"));
    }

    [Fact]
    public void ASecondDownloadWaitsUntilTheFirstEnds()
    {
        Write(sources, "/a.bin", Bytes(5000, 2));
        Write(sources, "/b.bin", Bytes(7000, 3));
        var gate = new GatedFS(sources) { OnOpen = _ => release.Wait() };
        var client = Downloads(Core(new InMemoryFS(), gate));
        var log = StateLog(client);

        client.Dispatch(Add("a.bin"));
        WaitFor(client, "a.bin", d => d.State.IsDownloading);
        client.Dispatch(Types.Msg.NewAddDownload(Types.FileSource.NewPath("/src/b.bin"), Types.FileSource.NewPath("/src/b-copy.bin"), "b.bin"));
        WaitFor(client, "b.bin", d => d.State.IsQueued);
        release.Set();
        WaitFor(client, "b.bin", d => d.State.IsCompleted);

        Assert.True(log.IndexOf("a.bin " + Types.DownloadState.Tags.Completed) < log.IndexOf("b.bin " + Types.DownloadState.Tags.Downloading), string.Join(", ", log));
        Assert.True(Find(client, "a.bin").State.IsCompleted);
        Assert.Equal(Bytes(7000, 3), Read(sources, "/b-copy.bin"));
    }

    [Fact]
    public void APausedDownloadResumesWhereItStoppedAndEndsWithTheSameBytes()
    {
        var bytes = Bytes(2 * Chunk + 5000, 4);
        Write(sources, "/big.bin", bytes);
        var reached = new ManualResetEventSlim();
        var gate = new GatedFS(sources) { OnRead = position => { if (position >= 2 * Chunk && !release.IsSet) { reached.Set(); release.Wait(); } } };
        var folder = new InMemoryFS();
        var client = Downloads(Core(folder, gate));

        client.Dispatch(Add("big.bin"));
        Assert.True(reached.Wait(TimeSpan.FromSeconds(20)));
        var id = client.Model.Downloads.Single().Key;
        WaitFor(client, "big.bin", d => d.BytesCopied == 2 * Chunk);
        client.Dispatch(Types.Msg.NewPauseDownload(id));
        WaitFor(client, "big.bin", d => d.State.IsPaused);
        release.Set();
        Thread.Sleep(200);
        Assert.Equal(2 * Chunk, Find(client, "big.bin").BytesCopied);

        client.Dispatch(Types.Msg.NewResumeDownload(id));

        var done = WaitFor(client, "big.bin", d => d.State.IsCompleted);
        Assert.Equal("/_Downloads/big.bin", ((Types.FileSource.Path)done.CopyTo).Item);
        Assert.Equal(bytes, Read(folder, "/big.bin"));
    }

    [Fact]
    public void ANameTakenInTheFolderGetsANewName()
    {
        var folder = new InMemoryFS();
        Write(folder, "/report.pdf", Bytes(10, 5));
        Write(folder, "/report(1).pdf", Bytes(10, 6));
        Write(sources, "/report.pdf", Bytes(3000, 7));
        var client = Downloads(Core(folder));

        client.Dispatch(Add("report.pdf"));

        var done = WaitFor(client, "report.pdf", d => d.State.IsCompleted);
        Assert.Equal("report(2).pdf", done.Name);
        Assert.Equal("/_Downloads/report(2).pdf", ((Types.FileSource.Path)done.CopyTo).Item);
        Assert.Equal(Bytes(3000, 7), Read(folder, "/report(2).pdf"));
        Assert.Equal(Bytes(10, 5), Read(folder, "/report.pdf"));
    }

    [Fact]
    public void ASourceThatFailsEndsInTheErrorStateAndTheNextStarts()
    {
        Write(sources, "/bad.bin", Bytes(4000, 8));
        Write(sources, "/good.bin", Bytes(4000, 9));
        var gate = new GatedFS(sources) { OnOpen = path => { if (path.EndsWith("bad.bin")) { release.Wait(); throw new IOException("the disk went away"); } } };
        var client = Downloads(Core(new InMemoryFS(), gate));

        client.Dispatch(Add("bad.bin"));
        WaitFor(client, "bad.bin", d => d.State.IsDownloading);
        client.Dispatch(Add("good.bin"));
        WaitFor(client, "good.bin", d => d.State.IsQueued);
        release.Set();

        WaitFor(client, "bad.bin", d => d.State.IsError);
        WaitFor(client, "good.bin", d => d.State.IsCompleted);
    }

    [Fact]
    public void AMissingSourceFailsAndIsResumedOnceItIsThere()
    {
        var folder = new InMemoryFS();
        var client = Downloads(Core(folder));

        client.Dispatch(Add("late.bin"));
        WaitFor(client, "late.bin", d => d.State.IsError);

        Write(sources, "/late.bin", Bytes(4000, 3));
        client.Dispatch(Types.Msg.NewResumeDownload(client.Model.Downloads.Single().Key));
        WaitFor(client, "late.bin", d => d.State.IsCompleted);
        Assert.Equal(Bytes(4000, 3), Read(folder, "/late.bin"));
    }

    [Fact]
    public void ANewClientReadsTheSavedQueueAndCarriesItOn()
    {
        Write(sources, "/a.bin", Bytes(5000, 10));
        Write(sources, "/b.bin", Bytes(6000, 11));
        // The first run hangs opening its first source, as if the program stopped there.
        var gate = new GatedFS(sources) { OnOpen = _ => { release.Wait(); throw new IOException("stopped"); } };
        var first = Downloads(Core(new InMemoryFS(), gate));
        first.Dispatch(Add("a.bin"));
        WaitFor(first, "a.bin", d => d.State.IsDownloading);
        first.Dispatch(Add("b.bin"));
        WaitFor(first, "b.bin", d => d.State.IsQueued);

        var folder = new InMemoryFS();
        var second = Downloads(Core(folder));

        Assert.Equal(first.Model.Downloads.Select(d => d.Key).Order(), second.Model.Downloads.Select(d => d.Key).Order());
        Assert.Equal(first.Model.DownloadStack, second.Model.DownloadStack);
        WaitFor(second, "a.bin", d => d.State.IsCompleted);
        WaitFor(second, "b.bin", d => d.State.IsCompleted);
        Assert.Equal(Bytes(5000, 10), Read(folder, "/a.bin"));
        Assert.Equal(Bytes(6000, 11), Read(folder, "/b.bin"));
    }

    /// <summary>
    /// An in-memory file system whose opens and reads first run a hook, to hold a copy at a point
    /// or make it fail there.
    /// </summary>
    internal sealed class GatedFS(IFS inner) : IFS
    {
        public Action<string> OnOpen = _ => { };
        public Action<long> OnRead = _ => { };

        static FSharpAsync<T> Delay<T>(Func<FSharpAsync<T>> body) => ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(FuncConvert.FromFunc<Unit, FSharpAsync<T>>(_ => body()));

        public FSharpAsync<Streams.IStream> OpenFile(string path) => Delay(() => { OnOpen(path); return ExtraTopLevelOperators.DefaultAsyncBuilder.Bind(inner.OpenFile(path), FuncConvert.FromFunc<Streams.IStream, FSharpAsync<Streams.IStream>>(s => ExtraTopLevelOperators.DefaultAsyncBuilder.Return<Streams.IStream>(new GatedStream(s, this)))); });
        public FSharpAsync<bool> FileExists(string path) => inner.FileExists(path);
        public FSharpAsync<FileMetaData> GetFileMetadata(string path) => inner.GetFileMetadata(path);
        public FSharpAsync<Unit> CopyFile(string pathFrom, string pathTo) => inner.CopyFile(pathFrom, pathTo);
        public FSharpAsync<Unit> MoveFile(string pathFrom, string pathTo) => inner.MoveFile(pathFrom, pathTo);
        public FSharpAsync<Unit> DeleteFile(string path) => inner.DeleteFile(path);
        public FSharpAsync<Unit> CreateFile(string path) => inner.CreateFile(path);
        public FSharpAsync<bool> DirectoryExists(string path) => inner.DirectoryExists(path);
        public FSharpAsync<Unit> CreateDirectory(string path) => inner.CreateDirectory(path);
        public FSharp.Control.IAsyncEnumerable<Tuple<string, EntryMetadata>> EnumerateEntries(string path, FSharpOption<int> pageSize, FSharpOption<string> filter, FSharpOption<string> sortBy, FSharpOption<bool> isAsc, FSharpOption<bool> recursive) => inner.EnumerateEntries(path, pageSize, filter, sortBy, isAsc, recursive);
        public FSharpAsync<Unit> DeleteDirectory(string path) => inner.DeleteDirectory(path);
        public FSharpAsync<Unit> MoveDirectory(string pathFrom, string pathTo) => inner.MoveDirectory(pathFrom, pathTo);
        public FSharpAsync<Unit> SetFileLength(string path, long length) => inner.SetFileLength(path, length);
        public string Name() => inner.Name();
        public string NativePath() => inner.NativePath();
        public void Dispose() { }

        sealed class GatedStream(Streams.IStream inner, GatedFS fs) : Streams.IStream
        {
            public override long Length => inner.Length;
            public override long Position { get => inner.Position; set => inner.Position = value; }
            public override FSharpAsync<Unit> SetLengthAsync(long length) => inner.SetLengthAsync(length);
            public override FSharpAsync<Unit> WriteAsync(ReadOnlyMemory<byte> bytes) => inner.WriteAsync(bytes);
            public override FSharpAsync<int> ReadAsync(Memory<byte> bytes) => Delay(() => { fs.OnRead(inner.Position); return inner.ReadAsync(bytes); });
            public override FSharpAsync<Unit> FlushAsync() => inner.FlushAsync();
            public override void Close() => inner.Close();
        }
    }
}
