using System.Diagnostics;
using System.Text;
using Eto.Forms;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Xunit;

namespace EtoApp.Tests;

/// <summary>The UI tests: one at a time (the settings file and the platform are the process's), sharing one stand-in server.</summary>
[CollectionDefinition("ui", DisableParallelization = true)]
public class UiCollection : ICollectionFixture<UiServer>
{
}

/// <summary>
/// The stand-in server (alice:secret, and bob:secret a member of her shares) for the whole class, and the settings file of the core that
/// the UI runs in its own process when no service answers, pointing it at that server.
/// </summary>
public sealed class UiServer : IDisposable
{
    readonly StandInServer server = new StandInServer();
    readonly string settingsFile;
    readonly string savedSettings;

    public UiServer()
    {
        // A service left listening on "tmsl" in this process (the server runners of the service's
        // tests never stop) would answer the UI; the UI here runs its core itself, as it does
        // when no service runs.
        NewConnectionQueue();
        // On Linux the core reads /etc/<the program's name>/settings.json; the name is the one the
        // program gives itself in its usage line.
        string usage = AppRun.Output(() => App.runApp(new[] { "--help" }, AppRun.Never, AppRun.NeverApp));
        string name = usage.Substring(usage.IndexOf("USAGE: ") + 7).Split(' ')[0];
        settingsFile = Path.Combine("/etc", name, "settings.json");
        savedSettings = File.Exists(settingsFile) ? File.ReadAllText(settingsFile) : null;
        Directory.CreateDirectory(Path.GetDirectoryName(settingsFile));
    }

    /// <summary>A new connection queue file ("tmsl"): a server runner already reading the old one no longer sees new clients.</summary>
    public static void NewConnectionQueue()
    {
        foreach (string dir in new[] { "/dev/shm", Path.GetTempPath() })
            if (Directory.Exists(Path.Combine(dir, "cloudtoid-interprocess")))
                File.Delete(Path.Combine(dir, "cloudtoid-interprocess", "tmsl.qu"));
    }

    /// <summary>Settings of a first start (a sign-in stores its token there), pointing at the server, with the extra settings given.</summary>
    public void FreshSettings(IDictionary<string, string> extra = null)
    {
        var settings = new Dictionary<string, string>(extra ?? new Dictionary<string, string>()) { ["DevSettingsServer"] = server.Url };
        File.WriteAllText(settingsFile, System.Text.Json.JsonSerializer.Serialize(settings));
    }

    /// <summary>A setting as the settings file holds it now (null when absent).</summary>
    public string Setting(string key)
    {
        try
        {
            return System.Text.Json.JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(settingsFile)).GetValueOrDefault(key);
        }
        catch (Exception e) when (e is System.Text.Json.JsonException or IOException)
        {
            return null; // read while the program writes it
        }
    }

    public void Dispose()
    {
        if (savedSettings == null)
            File.Delete(settingsFile);
        else
            File.WriteAllText(settingsFile, savedSettings);
        server.Dispose();
    }
}

/// <summary>The program run as Main runs it, on a thread of its own, and driven on its UI thread.</summary>
sealed class AppRun : IDisposable
{
    public static readonly FSharpFunc<string[], int> Never = FuncConvert.FromFunc<string[], int>(_ => throw new Exception("the service was started"));
    public static readonly FSharpFunc<Unit, int> NeverApp = FuncConvert.FromFunc<Unit, int>(_ => throw new Exception("the UI was started"));

    static readonly object ConsoleLock = new object();
    readonly Thread thread;
    Exception failure;
    readonly StringBuilder console = new StringBuilder();
    readonly TextWriter originalOut = Console.Out;

    /// <summary>What the action prints.</summary>
    public static string Output(Action action)
    {
        lock (ConsoleLock)
        {
            TextWriter original = Console.Out;
            var text = new StringWriter();
            Console.SetOut(text);
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(original);
            }
            return text.ToString();
        }
    }

    public AppRun(UiServer server, IDictionary<string, string> settings = null)
    {
        // A service runner another test left on the queues would answer this start.
        UiServer.NewConnectionQueue();
        server.FreshSettings(settings);
        Console.SetOut(new Tee(console, originalOut));
        Eto.Platform.AllowReinitialize = true;
        // The platform is one for the process; this thread reads the app's Application through it.
        Eto.Platform.Initialize(Eto.Platform.Detect);
        Application before = Application.Instance;
        thread = new Thread(() =>
        {
            try
            {
                App.runApp(Array.Empty<string>(), Never, App.AppProgram.Instance);
            }
            catch (Exception e)
            {
                failure = e;
            }
        }) { IsBackground = true };
        thread.Start();
        // The UI waits 5 s for the service before it runs the core itself.
        WaitFor(() => failure == null ? Application.Instance != before && Printed.Contains("[form shown] Login") : throw new Exception("the program failed", failure), 30);
    }

    public string Printed
    {
        get
        {
            lock (console)
                return console.ToString();
        }
    }

    public Form Form => Application.Instance?.MainForm;

    /// <summary>Runs on the UI thread; a loop that died fails the test instead of blocking it.</summary>
    public T On<T>(Func<T> read)
    {
        Task<T> task = Application.Instance.InvokeAsync(read);
        Assert.True(task.Wait(TimeSpan.FromSeconds(20)), failure?.ToString() ?? "the UI thread did not answer");
        return task.Result;
    }

    public void On(Action action) => On(() => { action(); return 0; });

    /// <summary>Types the email and the password in the Login form and clicks Sign In.</summary>
    public void SignIn(string email, string password) => On(() =>
    {
        List<Control> controls = Form.Children.ToList();
        controls.OfType<TextBox>().Single().Text = email;
        controls.OfType<PasswordBox>().Single().Text = password;
        controls.OfType<Button>().Single(b => b.Text == "Sign In").PerformClick();
    });

    /// <summary>Raises a control's event on the UI thread as the platform does, through its On... method (e.g. "OnClick").</summary>
    public void Raise(object control, string method, EventArgs args) => On(() =>
        control.GetType().GetMethod(method, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, new[] { args.GetType() })
            .Invoke(control, new object[] { args }));

    /// <summary>Clicks the sidebar entry with the text and waits for its page.</summary>
    public void Open(string entry)
    {
        StackLayout item = On(() => Form.Children.OfType<StackLayout>().First(s => s.Items.Any(i => i.Control is Label l && l.Text == entry) && s.Items.Any(i => i.Control is ImageView)));
        Raise(item, "OnMouseDown", new MouseEventArgs(MouseButtons.Primary, Keys.None, Eto.Drawing.PointF.Empty));
        WaitFor(() => On(() => Form.Title) == entry);
    }

    /// <summary>The folder picker gives this folder from now on, as if the user chose it.</summary>
    public static void PickFolder(string folder)
    {
        UIDependencies.UIDependencies d = Library.Eto.Helper.uiDependencies;
        var pick = FuncConvert.FromFunc<Unit, Microsoft.FSharp.Control.FSharpAsync<FSharpOption<string>>>(_ =>
            Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Return(FSharpOption<string>.Some(folder)));
        Library.Eto.Helper.uiDependencies = new UIDependencies.UIDependencies(pick, d.listStreams, d.unknown3, d.copyToClipboard, d.showMessage, d.confirm,
            d.Message, d.input, d.selectAction, d.openDownloads, d.unknown11, d.jrx, d.openUrl, d.loginSize);
    }

    /// <summary>The texts of the labels of the page in the shell, in the order they are laid out.</summary>
    public List<string> PageLabels() => On(() => Form.Children.OfType<Scrollable>().Single().Children.OfType<Label>().Select(l => l.Text).ToList());

    public static void WaitFor(Func<bool> condition, int seconds = 20)
    {
        var watch = Stopwatch.StartNew();
        while (!condition())
        {
            Assert.True(watch.Elapsed < TimeSpan.FromSeconds(seconds), "timed out");
            Thread.Sleep(50);
        }
    }

    public void Dispose()
    {
        On(() => Application.Instance.Quit());
        thread.Join(TimeSpan.FromSeconds(10));
        Console.SetOut(originalOut);
    }

    sealed class Tee : TextWriter
    {
        readonly StringBuilder text;
        readonly TextWriter other;

        public Tee(StringBuilder text, TextWriter other)
        {
            this.text = text;
            this.other = other;
        }

        public override Encoding Encoding => Encoding.UTF8;

        public override void Write(char value)
        {
            lock (text)
                text.Append(value);
            other.Write(value);
        }

        public override void Write(string value)
        {
            lock (text)
                text.Append(value);
            other.Write(value);
        }
    }
}

/// <summary>
/// The program's start (App.runApp with the UI of App.AppProgram) on the headless Eto platform,
/// signing in against the stand-in server through the core the UI runs itself.
/// </summary>
[Collection("ui")]
public class AppStartTests
{
    readonly UiServer server;

    public AppStartTests(UiServer server)
    {
        this.server = server;
    }

    [Fact]
    public void TheUiStartsOnTheLoginForm()
    {
        using var app = new AppRun(server);

        Assert.Contains("[form shown] Login", app.Printed);
        Assert.Equal(1, app.On(() => app.Form.Children.OfType<Button>().Count(b => b.Text == "Sign In")));
    }

    [Fact]
    public void SigningInShowsTheShellWithTheSignedInEntries()
    {
        // alice signed in on another device before.
        using (var before = new AppRun(server))
        {
            before.SignIn("alice", "secret");
            AppRun.WaitFor(() => before.On(() => before.Form.Title) == "Files");
        }
        using var app = new AppRun(server);

        app.SignIn("alice", "secret");

        AppRun.WaitFor(() => app.On(() => app.Form.Title) == "Files");
        AppRun.WaitFor(() => app.On(() => app.Form.Children.OfType<Label>().Any(l => l.Text == "Files")));
        // The files are listed once the core has mounted that device.
        AppRun.WaitFor(() => app.On(() => app.Form.Children.OfType<Label>().Any(l => l.Text == "My Devices/")));
        Assert.True(Library.Eto.Helper.coreClient.Model.ddo != null);
        Assert.Contains("Downloads", app.On(() => app.Form.Children.OfType<Label>().Select(l => l.Text).ToList()));
    }

    [Fact]
    public void AWrongPasswordShowsTheFailureAndStaysOnLogin()
    {
        using var app = new AppRun(server);

        app.SignIn("alice", "wrong");

        AppRun.WaitFor(() => app.Printed.Contains("[message box] Sign in failed"));
        Assert.Equal("Login", app.On(() => app.Form.Title));
        // The form is back: the password can be typed again.
        Assert.True(app.On(() => app.Form.Children.OfType<PasswordBox>().Single().Enabled));
    }

    [Fact]
    public void AnEmptyEmailIsRefused()
    {
        using var app = new AppRun(server);

        app.SignIn("", "secret");

        AppRun.WaitFor(() => app.Printed.Contains("[message box] Please enter your email."));
        Thread.Sleep(500);
        Assert.Equal("Login", app.On(() => app.Form.Title));
        Assert.Null(Library.Eto.Helper.coreClient.Model.ddo);
    }
    [Fact]
    public void TheSignUpLinkAsksForThePasswordAgain()
    {
        using var app = new AppRun(server);

        // LinkButton has no PerformClick: its Click is raised as a click raises it.
        app.Raise(app.On(() => app.Form.Children.OfType<LinkButton>().Single(l => l.Text.StartsWith("Don't have an account"))), "OnClick", EventArgs.Empty);

        AppRun.WaitFor(() => app.On(() => app.Form.Children.OfType<PasswordBox>().Count()) == 2);
        Assert.Contains("Password again", app.On(() => app.Form.Children.OfType<Label>().Select(l => l.Text).ToList()));
        Assert.Empty(app.On(() => app.Form.Children.OfType<LinkButton>().ToList()));
    }
}

/// <summary>The UI's core client when a service answers on the queues (its server runner over a core of its own).</summary>
[Collection("ui")]
public class ServiceClientTests
{
    [Fact]
    public void TheUiUsesTheServicesCoreAndReadsItsSettings()
    {
        UiServer.NewConnectionQueue();
        var core = ServiceTestCore.Create(out WelsaRen.CoreTypes.StringStorage storage);
        FSharpFunc<string, string>.InvokeFast(storage.Set, "Name", "desk");
        Task.Run(new AsyncInterop.AsyncHelpers.ServerRunner(new Service.WelsaRenService(null), core).Invoke);

        var client = App.createCoreClientProxy(App.DriveMountPoint.Instance);

        Assert.Equal(core.Model.ddm, client.Model.ddm);
        Assert.Equal("desk", client.Model.ddl.Storage.Get.Invoke("Name"));
        // An unset setting comes back as null, so the stored theme falls back to Light.
        Assert.Null(client.Model.ddl.Storage.Get.Invoke("Theme"));
        Assert.Equal(WelsaRen.CoreTypes.Theme.Light, client.Model.ddl.Storage.GetTheme());
        // A call of the service's file system without arguments (the Settings page's drives).
        Assert.Contains("/mem", client.Model.dds.MountedFileSystems().Keys);
    }

    [Fact]
    public void TheUiWritesAndReadsAServiceFileOverItsStream()
    {
        UiServer.NewConnectionQueue();
        Task.Run(new AsyncInterop.AsyncHelpers.ServerRunner(new Service.WelsaRenService(null), ServiceTestCore.Create(out _)).Invoke);
        WelsaRen.Dependencies.IFileSystem fs = App.createCoreClientProxy(App.DriveMountPoint.Instance).Model.dds;
        // More bytes than two of a stream request's pieces.
        byte[] data = new byte[600_000];
        new Random(1).NextBytes(data);

        FSharpAsync.RunSynchronously(fs.CreateFile("/mem/a.bin"), null, null);
        using (var stream = FSharpAsync.RunSynchronously(fs.OpenFile("/mem/a.bin"), null, null))
            FSharpAsync.RunSynchronously(stream.WriteAsync(data), null, null);
        using (var stream = FSharpAsync.RunSynchronously(fs.OpenFile("/mem/a.bin"), null, null))
        {
            Assert.Equal(data.Length, stream.Length);
            // As the download manager resumes: the stream goes on from the bytes already copied.
            stream.Position = 300_000;
            var read = new byte[data.Length];
            Assert.Equal(300_000, FSharpAsync.RunSynchronously(stream.ReadAsync(read), null, null));
            Assert.Equal(data[300_000..], read[..300_000]);
        }
    }
}

/// <summary>Where runApp sends its arguments: "-d" to the service with all of them, a bad one nowhere.</summary>
[Collection("ui")] // AppRun.Output swaps the console, which the self-test's test reads at the same time
public class RunAppTests
{
    [Fact]
    public void DashDGoesToTheServiceWithTheArguments()
    {
        string[] given = null;
        var daemon = FuncConvert.FromFunc<string[], int>(args => { given = args; return 7; });

        Assert.Equal(7, App.runApp(new[] { "-d" }, daemon, AppRun.NeverApp));
        Assert.Equal(new[] { "-d" }, given);
    }

    [Fact]
    public void ABadArgumentPrintsTheUsageAndStartsNothing()
    {
        int result = -1;
        string printed = AppRun.Output(() => result = App.runApp(new[] { "--bogus" }, AppRun.Never, AppRun.NeverApp));

        Assert.Equal(0, result);
        Assert.Contains("unrecognized argument: '--bogus'", printed);
        Assert.Contains("-d", printed);
    }
}
