using Eto.Forms;
using Microsoft.FSharp.Core;
using Xunit;

namespace EtoApp.Tests;

/// <summary>
/// The Files and Preview pages and the Share widget, through the program's start on the headless
/// platform, signed in against the stand-in server with a local drive (This Device) holding a
/// folder and a text file.
/// </summary>
[Collection("ui")]
public class FilesPageTests : IDisposable
{
    readonly UiServer server;
    readonly string drive = Path.Combine(Path.GetTempPath(), "files-page-" + Guid.NewGuid().ToString("N"));

    public FilesPageTests(UiServer server)
    {
        this.server = server;
        Directory.CreateDirectory(Path.Combine(drive, "docs"));
        File.WriteAllText(Path.Combine(drive, "docs", "inside.txt"), "inside");
        File.WriteAllText(Path.Combine(drive, "note.txt"), "hello from the note");
    }

    public void Dispose() => Directory.Delete(drive, true);

    static List<string> Labels(AppRun app) => app.On(() => app.Form.Children.OfType<Label>().Select(l => l.Text).ToList());

    static void WaitForLabel(AppRun app, string text) => AppRun.WaitFor(() => Labels(app).Contains(text));

    /// <summary>Presses the mouse on the label with the text (an entry's name opens it).</summary>
    static void ClickLabel(AppRun app, string text) =>
        app.Raise(app.On(() => app.Form.Children.OfType<Label>().Single(l => l.Text == text)), "OnMouseDown", new MouseEventArgs(MouseButtons.Primary, Keys.None, default));

    /// <summary>Clicks the action of the entry's row (Download, Share, Delete).</summary>
    static void ClickAction(AppRun app, string entry, string action) =>
        app.Raise(app.On(() => app.Form.Children.OfType<Label>().Single(l => l.Text == entry).Parent.Children.OfType<LinkButton>().Single(b => b.Text == action)),
            "OnClick", EventArgs.Empty);

    /// <summary>Signs in and opens This Device, the drive.</summary>
    AppRun OpenThisDevice()
    {
        var app = new AppRun(server, new Dictionary<string, string> { ["DrivePaths"] = System.Text.Json.JsonSerializer.Serialize(new[] { drive }) });
        app.SignIn("alice", "secret");
        WaitForLabel(app, "This Device/");
        ClickLabel(app, "This Device/");
        WaitForLabel(app, "note.txt");
        return app;
    }

    [Fact]
    public void OpeningAFolderListsItsEntries()
    {
        using AppRun app = OpenThisDevice();
        Assert.Contains("docs/", Labels(app));

        ClickLabel(app, "docs/");

        WaitForLabel(app, "inside.txt");
        Assert.Contains("/This Device/docs", Labels(app));
        Assert.DoesNotContain("note.txt", Labels(app));
    }

    [Fact]
    public void ATextFileIsPreviewedAndBackReturnsToItsFolder()
    {
        using AppRun app = OpenThisDevice();

        ClickLabel(app, "note.txt");

        AppRun.WaitFor(() => app.On(() => app.Form.Title) == "Preview");
        WaitForLabel(app, "hello from the note");
        ToolItem back = app.On(() => app.Form.ToolBar.Items.Single(i => i.Text == " Back "));
        Assert.True(app.On(() => back.Enabled));
        app.Raise(back, "OnClick", EventArgs.Empty);
        AppRun.WaitFor(() => app.On(() => app.Form.Title) == "Files");
        WaitForLabel(app, "note.txt");
        Assert.Contains("/This Device", Labels(app));
    }

    [Fact]
    public void AFolderIsSharedAndAMembersPermissionSet()
    {
        using AppRun app = OpenThisDevice();

        ClickAction(app, "docs/", "Share");

        WaitForLabel(app, "Share docs");
        var core = Library.Eto.Helper.coreClient;
        Guid shareId = core.Model.ddq["/" + core.Model.ddo.Value.DeviceId + "/docs"];
        // This device made the share: its own row has no drop-down; bob's (a member, Viewer) has.
        Assert.Contains("This device", Labels(app));
        DropDown permission = app.On(() => app.Form.Children.OfType<DropDown>().Single());
        Assert.Equal(new[] { "Restricted", "Viewer", "Editor" }, app.On(() => permission.DataStore.Cast<string>().ToArray()));
        Assert.Equal(1, app.On(() => permission.SelectedIndex));

        app.On(() => permission.SelectedIndex = 2);

        AppRun.WaitFor(() => core.Model.ddo.Value.SharingWith[shareId].Values.Single(m => m.Member.DisplayName == "bob").Permissions == 31L);
        AppRun.WaitFor(() => app.On(() => permission.SelectedIndex) == 2);
    }

    [Fact]
    public void ADownloadWithNoFolderChosenIsRefused()
    {
        using AppRun app = OpenThisDevice();

        // No download folder is set yet, so one is asked for; the headless picker chooses none.
        ClickAction(app, "note.txt", "Download");

        AppRun.WaitFor(() => app.Printed.Contains("[select folder dialog]"));
        Thread.Sleep(1000);
        Assert.True(Library.Eto.Helper.dmClient.Model.clx.IsEmpty);
        Assert.Null(Library.Eto.Helper.coreClient.Model.ddl.Storage.Get.Invoke("DownloadPath"));
        Assert.Equal("Files", app.On(() => app.Form.Title));
    }
}
