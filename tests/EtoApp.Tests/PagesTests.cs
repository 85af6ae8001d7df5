using System.Text.Json;
using Eto.Forms;
using Library.Eto;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Xunit;
using DM = Services.DownloadManager.Types;
using InMemoryFS = WelsaRen.Dependencies.InMemoryFileSystem;

namespace EtoApp.Tests;

/// <summary>
/// The Downloads page through the program's start: a folder of files is mounted in the core's
/// virtual file system at "/src" and the download folder is in the settings; a download is added
/// to the download client the app holds, as the Files page adds one, and followed on the page.
/// </summary>
[Collection("ui")]
public class DownloadsPageTests : IClassFixture<UiServer>, IDisposable
{
    readonly UiServer server;
    readonly string drive = Directory.CreateTempSubdirectory().FullName;
    readonly string folder = Directory.CreateTempSubdirectory().FullName;
    readonly ManualResetEventSlim release = new();

    public DownloadsPageTests(UiServer server)
    {
        this.server = server;
    }

    public void Dispose()
    {
        release.Set();
        Directory.Delete(drive, true);
        Directory.Delete(folder, true);
    }

    AppRun SignedInOnDownloads()
    {
        var app = new AppRun(server, new Dictionary<string, string> { ["DownloadPath"] = folder });
        app.SignIn("alice", "secret");
        AppRun.WaitFor(() => app.On(() => app.Form.Title) == "Files");
        WelsaRen.CoreTypes.CoreModel core = Helper.coreClient.Model;
        core.dds.Mount("/src", WelsaRen.Dependencies.createWrapperFS("/src", core.ddl.GetDriveFileSystem.Invoke(drive).Value), null, null, null);
        // The download folder as Settings sets it (the one read at the start can be lost to a
        // write of an earlier run's clients, which share the settings file).
        FSharpFunc<string, string>.InvokeFast(core.ddl.Storage.Set, "DownloadPath", folder);
        Helper.dmClient.Dispatch(DM.Msg.SaveDownloads);
        AppRun.WaitFor(() => core.dds.MountedFileSystems().TryFind(Services.DownloadManager.State.DownloadVFSPath)?.Value.NativePath == folder);
        app.Open("Downloads");
        return app;
    }

    static void Add(string path, string name) =>
        Helper.dmClient.Dispatch(DM.Msg.NewAddDownloadDefault(DM.FileSource.NewPath(path), name));

    static DM.DownloadModel Download(string name) => Helper.dmClient.Model.Downloads.Select(d => d.Value).Single(d => d.Name == name);

    /// <summary>
    /// big.bin at "/gate", whose reads stop past two chunks until release is set; reached is set
    /// once a read waits there.
    /// </summary>
    byte[] GatedBigFile(ManualResetEventSlim reached)
    {
        var bytes = DownloadManagerTests.Bytes(2 * DownloadManagerTests.Chunk + 5000, 4);
        var files = new InMemoryFS();
        FSharpAsync.RunSynchronously(((WelsaRen.Dependencies.IFileSystem)files).CreateFile("/big.bin"), null, null);
        using (var stream = FSharpAsync.RunSynchronously(((WelsaRen.Dependencies.IFileSystem)files).OpenFile("/big.bin"), null, null))
            FSharpAsync.RunSynchronously(stream.WriteAsync(bytes), null, null);
        var gate = new DownloadManagerTests.GatedFS(files)
        {
            OnRead = position => { if (position >= 2 * DownloadManagerTests.Chunk && !release.IsSet) { reached.Set(); release.Wait(); } }
        };
        Helper.coreClient.Model.dds.Mount("/gate", WelsaRen.Dependencies.createWrapperFS("/gate", gate), null, null, null);
        return bytes;
    }

    static Button ButtonOn(AppRun app, string text) => app.On(() => app.Form.Children.OfType<Button>().SingleOrDefault(b => b.Text == text));

    static void Click(AppRun app, string text) => app.On(() => app.Form.Children.OfType<Button>().Single(b => b.Text == text).PerformClick());

    [Fact]
    public void ADownloadAddedShowsOnThePageAndEndsCompletedInTheDownloadFolder()
    {
        byte[] bytes = DownloadManagerTests.Bytes(300_000, 9);
        File.WriteAllBytes(Path.Combine(drive, "song.bin"), bytes);
        using var app = SignedInOnDownloads();
        Assert.Contains("No downloads yet", app.PageLabels());

        Add("/src/song.bin", "song.bin");

        AppRun.WaitFor(() => app.PageLabels().Contains("Completed"));
        Assert.Equal(new[] { "song.bin", "100%", "Completed" }, app.PageLabels());
        Assert.Equal(bytes, File.ReadAllBytes(Path.Combine(folder, "song.bin")));
    }

    [Fact]
    public void PauseAndResumeOnTheRowStopTheDownloadAndFinishIt()
    {
        using var app = SignedInOnDownloads();
        var reached = new ManualResetEventSlim();
        byte[] bytes = GatedBigFile(reached);
        Add("/gate/big.bin", "big.bin");
        Assert.True(reached.Wait(TimeSpan.FromSeconds(20)));
        AppRun.WaitFor(() => Download("big.bin").BytesCopied == 2 * DownloadManagerTests.Chunk && ButtonOn(app, "Pause") != null);

        Click(app, "Pause");

        AppRun.WaitFor(() => app.PageLabels().Contains("Paused") && ButtonOn(app, "Resume") != null);
        Assert.True(Download("big.bin").State.IsPaused);
        release.Set();

        Click(app, "Resume");

        AppRun.WaitFor(() => app.PageLabels().Contains("Completed"));
        Assert.Equal(bytes, File.ReadAllBytes(Path.Combine(folder, "big.bin")));
    }

    [Fact]
    public void AQueuedDownloadGoesWhereItsRowButtonSendsIt()
    {
        File.WriteAllBytes(Path.Combine(drive, "small.bin"), DownloadManagerTests.Bytes(5000, 2));
        Directory.CreateDirectory(Path.Combine(drive, "keep"));
        using var app = SignedInOnDownloads();
        var reached = new ManualResetEventSlim();
        GatedBigFile(reached);
        Add("/gate/big.bin", "big.bin");
        Assert.True(reached.Wait(TimeSpan.FromSeconds(20)));
        Add("/src/small.bin", "small.bin");
        // One download runs at a time: small.bin waits, and only its row can go elsewhere.
        AppRun.WaitFor(() => app.PageLabels().Contains("Queued") && ButtonOn(app, "Change location") != null);

        // A folder of no mounted file system is refused.
        AppRun.PickFolder(Path.GetTempPath());
        Click(app, "Change location");
        AppRun.WaitFor(() => app.Printed.Contains("[message box] Downloads can be saved only in the download folder or in a drive of this device."));
        Assert.Equal("/_Downloads/small.bin", ((DM.FileSource.Path)Download("small.bin").CopyTo).Item);

        AppRun.PickFolder(Path.Combine(drive, "keep"));
        Click(app, "Change location");

        AppRun.WaitFor(() => ((DM.FileSource.Path)Download("small.bin").CopyTo).Item == "/src/keep/small.bin");
        release.Set();
        AppRun.WaitFor(() => app.PageLabels().Count(l => l == "Completed") == 2);
        Assert.Equal(DownloadManagerTests.Bytes(5000, 2), File.ReadAllBytes(Path.Combine(drive, "keep", "small.bin")));
        Assert.False(File.Exists(Path.Combine(folder, "small.bin")));
    }
}

/// <summary>The Settings page through the program's start, signed in against the stand-in server.</summary>
[Collection("ui")]
public class SettingsPageTests : IClassFixture<UiServer>
{
    readonly UiServer server;

    public SettingsPageTests(UiServer server)
    {
        this.server = server;
    }

    AppRun SignedInOnSettings(IDictionary<string, string> settings = null)
    {
        var app = new AppRun(server, settings);
        app.SignIn("alice", "secret");
        AppRun.WaitFor(() => app.On(() => app.Form.Title) == "Files");
        app.Open("Settings");
        return app;
    }

    [Fact]
    public void TheDeviceNameAndTheThemeChosenAreStored()
    {
        using var app = SignedInOnSettings();
        // No download folder chosen yet: a first run, welcomed.
        Assert.StartsWith("Welcome to", app.PageLabels()[0]);

        app.On(() => app.Form.Children.OfType<TextBox>().Single().Text = "studio-pc");
        app.On(() => app.Form.Children.OfType<RadioButton>().Single(r => r.Text == "DARK").Checked = true);

        AppRun.WaitFor(() => server.Setting("Name") == "studio-pc" && server.Setting("Theme") == "Dark");
        AppRun.WaitFor(() => Helper.coreClient.Model.ddm == "studio-pc");
        Assert.Equal(Eto.Drawing.Colors.White, Helper.currentTheme.TextColor);
        Assert.False(app.On(() => app.Form.Children.OfType<RadioButton>().Single(r => r.Text == "LIGHT").Checked));
    }

    [Fact]
    public void TheFolderPickedBecomesTheDownloadFolder()
    {
        string chosen = Directory.CreateTempSubdirectory().FullName;
        using var app = SignedInOnSettings();
        Assert.Contains("No download folder chosen", app.PageLabels());
        AppRun.PickFolder(chosen);

        app.On(() => app.Form.Children.OfType<Button>().Single(b => b.Text == "Choose the download folder").PerformClick());

        AppRun.WaitFor(() => server.Setting("DownloadPath") == chosen && app.PageLabels().Contains(chosen));
        // The download client mounts it as its folder.
        AppRun.WaitFor(() => Helper.coreClient.Model.dds.MountedFileSystems().TryFind(Services.DownloadManager.State.DownloadVFSPath)?.Value.NativePath == chosen);
        Directory.Delete(chosen, true);
    }

    [Fact]
    public void TheXOfADriveRemovesItFromTheStoredDrivesAndThePage()
    {
        string kept = Directory.CreateTempSubdirectory().FullName, removed = Directory.CreateTempSubdirectory().FullName;
        using var app = SignedInOnSettings(new Dictionary<string, string> { ["DrivePaths"] = JsonSerializer.Serialize(new[] { kept, removed }) });
        AppRun.WaitFor(() => app.On(() => app.Form.Children.OfType<LinkButton>().Count(l => l.Text == "X")) == 2);
        List<string> paths = app.PageLabels().Where(l => l.StartsWith(kept) || l.StartsWith(removed)).ToList();
        LinkButton x = app.On(() => app.Form.Children.OfType<LinkButton>().Where(l => l.Text == "X").ElementAt(paths.IndexOf(removed + "    ")));

        app.Raise(x, "OnClick", EventArgs.Empty);

        AppRun.WaitFor(() => server.Setting("DrivePaths") != null && !server.Setting("DrivePaths").Contains(removed));
        Assert.Contains(kept, server.Setting("DrivePaths"));
        AppRun.WaitFor(() => app.On(() => app.Form.Children.OfType<LinkButton>().Count(l => l.Text == "X")) == 1);
        Assert.DoesNotContain(removed + "    ", app.PageLabels());
        Assert.DoesNotContain(Helper.coreClient.Model.dds.MountedFileSystems(), m => m.Value.NativePath == removed);
        Directory.Delete(kept, true);
        Directory.Delete(removed, true);
    }
}
