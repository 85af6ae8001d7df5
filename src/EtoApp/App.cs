/*
 * Builds the Fabulous/Eto stateful program for the UI and provides helpers for remote calls
 * through an IPublisher, where each request is tied to a pair of success/error callbacks in a
 * shared dictionary keyed by Guid. createCoreClientProxy starts an async startup workflow, then
 * polls a shared reference cell for a client with growing sleeps for up to five seconds. If that
 * fails, it builds a local core client from file settings and platform details instead. runApp
 * parses the command line with Argu and hands control to either the daemon or the UI program. The
 * bitmap and icon are created lazily, and the icon is scaled to the primary screen.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Argu;
using Cloudtoid.Interprocess;
using Eto.Drawing;
using Eto.Forms;
using Fabulous;
using Fabulous.Eto;
using WelsaRen;
using FSharp.Control;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Shared;
using static WelsaRen.CoreTypes;
using Path = System.IO.Path;
using Icon = Eto.Drawing.Icon;

namespace EtoApp;

public static partial class App
{
    /// <summary>
    /// The program's argument is a tuple of the core client, the download-manager client and the UI
    /// dependencies; the three handler singletons below forward init, update and view to State and
    /// View.
    /// </summary>
    public static Fabulous.Program<Tuple<ICoreClient<CoreModel, CoreMsg>, ICoreClient<Services.DownloadManager.Types.Model, Services.DownloadManager.Types.Msg>, UIDependencies.UIDependencies>, Types.Model,
        Types.Msg, IApplication> program { get; } =
        Fabulous.Eto.Program
            .statefulWithCmdMsg(InitHandler.Instance, UpdateHandler.Instance, ViewHandler.Instance);

    public static Lazy<Bitmap> bitmap { get; } = new((Func<Bitmap>)(() => DefaultBitmapFactory.Instance.Invoke(null)));

    /// <summary>
    /// IconFactory reads bitmap.Value, so the first access to icon also creates the shared bitmap.
    /// </summary>
    public static Lazy<Image> icon { get; } = new Lazy<Image>((Func<Image>)(() => IconFactory.Instance.Invoke(null)));

    /// <summary>
    /// Read from Handlers.ProgramSetup on every access; nothing is cached here.
    /// </summary>
    public static UIDependencies.UIDependencies uiDependencies => Handlers.ProgramSetup.Dependencies;

    /// <summary>
    /// Nothing is sent when this is called; PublishRequest runs only when the returned async is
    /// started. It receives the success and exception continuations that FromContinuations
    /// supplies, which match the shape of the callback pairs stored in the dictionary.
    /// </summary>
    internal static FSharpAsync<R> InvokeRemoteAsync<A, R>(
        IPublisher pClient,
        Dictionary<Guid, Tuple<FSharpFunc<object, Unit>, FSharpFunc<Exception, Unit>>> callbackDictionary,
        Guid callBackId,
        string propertyName,
        string funcName,
        A arg
    )
    {
        return FSharpAsync.FromContinuations<R>(
            new PublishRequest<A, R>(pClient, callbackDictionary, callBackId, propertyName, funcName, arg));
    }

    internal static FSharp.Control.IAsyncEnumerable<Tuple<string, EntryMetadata>> ListEntriesAsync(
        IPublisher pClient,
        Dictionary<Guid, Tuple<FSharpFunc<object, Unit>, FSharpFunc<Exception, Unit>>> callbackDictionary,
        FSharpOption<string> sortby,
        FSharpOption<bool> recursive, string path, FSharpOption<int> pageSize,
        FSharpOption<bool> isAsc, FSharpOption<string> filter, Guid contextId,
        int currentPage)
    {
        // Delay defers EnumerateEntriesAsync until the sequence is enumerated, so each enumeration
        // starts the listing afresh from currentPage.
        return AsyncSeqExtensions.asyncSeq.Delay<Tuple<string, EntryMetadata>>(
            new EnumerateEntriesAsync(pClient, callbackDictionary, sortby, recursive, path, pageSize,
                isAsc, filter, contextId, currentPage));
    }


    internal static B CallStorageSync<A, B>(
        IPublisher pClient,
        Dictionary<Guid, Tuple<FSharpFunc<object, Unit>, FSharpFunc<Exception, Unit>>> callbackDictionary,
        string name, A
            arg)
    {
        // Each call gets a fresh Guid and always targets the "Storage" property.
        var request = InvokeRemoteAsync<A, B>(pClient, callbackDictionary
            ,
            Guid.NewGuid(), "Storage", name, arg);

        // No timeout or cancellation token is passed, so the calling thread blocks until the reply
        // arrives, and a failure is rethrown here.
        return FSharpAsync
            .RunSynchronously(request, FSharpOption<int>.None,
                FSharpOption<System.Threading.CancellationToken>.None);
    }

    internal static FSharpFunc<A, FSharpAsync<B>> CreateRemoteCall<A, B>(IPublisher pClient,
        Dictionary<Guid, Tuple<FSharpFunc<object, Unit>, FSharpFunc<Exception, Unit>>> callbackDictionary,
        Shared.Client.PeerId peerId, string name)
    {
        // Returns a curried function; each application sends a new request named name to the given
        // peer.
        return new PeerRequest<A, B>(pClient, callbackDictionary, peerId, name);
    }

    /// <summary>
    /// The message and stack trace are printed as soon as this method is called, not when the
    /// returned async runs; the returned async does nothing.
    /// </summary>
    internal static FSharpAsync<Unit> LogErrorAsync(Exception e)
    {
        var format = new PrintfFormat<FSharpFunc<string, FSharpFunc<string, Unit>>, TextWriter, Unit, Unit, Tuple<string, string>>("Error: %s %s");
        FSharpFunc<string, FSharpFunc<string, Unit>> print = PrintfModule.PrintFormatLineToTextWriter(Console.Out, format);
        FSharpFunc<string, string>.InvokeFast<Unit>(new CurriedStringActionWrapper(print), e.Message, e.StackTrace);
        return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
    }

    public static ICoreClient<CoreModel, CoreMsg> createCoreClientProxy(FSharpFunc<Unit, string> getMountPoint)
    {
        // Null means "not connected yet"; the startup workflow gets this cell, and the loop below
        // watches it.
        var clientRef = new FSharpRef<ICoreClient<CoreModel, CoreMsg>>(null);
        FSharpAsync<Unit> startup = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>(new StartupWorkflow(getMountPoint, clientRef));
        FSharpAsync.Start(startup, null);

        ICoreClient<CoreModel, CoreMsg> client;
        try
        {
            // Sleeps double from 16 ms and are capped at the time left:
            // 16+32+64+128+256+512+1024+2048 = 4080 ms, then min(4096, ~920) ≈ 920, after which
            // the elapsed check throws. Math.Abs keeps the sleep non-negative if a sleep
            // overshoots the deadline.
            TimeSpan timeout = TimeSpan.FromSeconds(5);
            DateTime started = DateTime.Now;
            int sleepMilliseconds = 16;
            while (clientRef.contents == null)
            {
                if (DateTime.Now - started >= timeout)
                {
                    // Caught just below, so a timeout falls through to building a local client
                    // rather than failing the caller.
                    throw new Exception("Timeout");
                }
                Thread.Sleep(sleepMilliseconds);
                TimeSpan remaining = timeout - (DateTime.Now - started);
                sleepMilliseconds = Math.Min(sleepMilliseconds * 2, (int)Math.Abs(remaining.TotalMilliseconds));
            }
            client = clientRef.contents;
        }
        catch (Exception ex)
        {
            // On Linux, settings live in a fixed system directory; on other platforms they live in
            // the working directory.
            string settingsDirectory = RuntimeInformation.IsOSPlatform(OSPlatform.Linux)
                ? "/etc/albevex/"
                : DependenciesImplementation.getWorkingDirectory();
            StringStorage storage = CoreTypes.createFileStringStorage(Path.Combine(settingsDirectory, "settings.json"));

            FSharpMailboxProcessor<WelsaRen.CoreTypes.Notification> notifications =
                DependenciesImplementation.notificationProcessor<WelsaRen.CoreTypes.Notification>(IgnoreNotificationFunc.Instance, 3d);

            // Checked in order Windows, macOS, Linux; any other platform is reported as Unknown.
            DeviceType deviceType;
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                deviceType = DeviceType.Windows;
            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            {
                deviceType = DeviceType.MacOS;
            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                deviceType = DeviceType.Linux;
            }
            else
            {
                deviceType = DeviceType.Unknown;
            }

            // Joins framework description, OS architecture, process architecture, runtime
            // identifier and OS description, separated by commas.
            FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, string>>>>> formatDeviceInfo =
                PrintfModule.PrintFormatToStringThen(
                    new PrintfFormat<FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, string>>>>>, Unit, string, string, Tuple<string, string, string, string, string>>("%s, %s, %s, %s, %s"));
            string deviceInfo = FSharpFunc<string, string>.InvokeFast<string, string, string, string>(
                new CurryStringFunc5(formatDeviceInfo),
                RuntimeInformation.FrameworkDescription,
                RuntimeInformation.OSArchitecture.ToString(),
                RuntimeInformation.ProcessArchitecture.ToString(),
                RuntimeInformation.RuntimeIdentifier,
                RuntimeInformation.OSDescription);

            // Positional arguments; their order must match the Dependencies constructor.
            var dependencies = new WelsaRen.CoreTypes.Dependencies(
                storage,
                MachineNameProvider.Instance,
                new PostNotificationFunc(notifications),
                CreateFileSystemOption.Instance,
                EmptyStringProvider2.Instance,
                IgnoreStringFunc.Instance,
                AlwaysFalsePathCheck.Instance,
                deviceType,
                deviceInfo);

            // Started fire-and-forget, so the delayed warning runs in the background while the
            // fallback client is built.
            FSharpAsync<Unit> warning = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>(DelayThenWarnFunc.Instance);
            FSharpAsync.Start(warning, null);

            FSharpFunc<string, FSharpFunc<string, string>> formatError = PrintfModule.PrintFormatToStringThen(
                new PrintfFormat<FSharpFunc<string, FSharpFunc<string, string>>, Unit, string, string, Tuple<string, string>>("Failed To Connect To Service - %s - %s"));
            // The message combines device info with the connection error; the stack trace is
            // logged separately.
            CoreState.logEvent.Invoke(EventType.NewError(
                FSharpFunc<string, string>.InvokeFast<string>(new CurryStringFuncOuter(formatError), dependencies.DeviceInfo, ex.Message),
                ex.StackTrace));

            // Local fallback client, driven by the init, update and dispose handlers given here.
            client = CoreClient.createCoreClient<WelsaRen.CoreTypes.Dependencies, CoreModel, CoreMsg>(
                dependencies, InitCoreStateFunc.Instance, UpdateCoreStateFunc.Instance, DisposeCoreModelFunc.Instance);
        }
        return client;
    }

    public static int runApp(string[] args, FSharpFunc<string[], int> daemon, FSharpFunc<Unit, int> appProgram)
    {
        // Passed to Argu as the program name shown in usage text.
        string programName = RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? "AlbeVex.exe" : "albevex";

        FSharpResult<ParseResults<Args>, Exception> p;

        // Argu reports parse errors, and requests for help, by throwing, so any exception is
        // captured as an Error result instead of escaping.
        try
        {
            var parser = new ArgumentParser<Args>(FSharpOption<string>.Some(programName), null, null, null, null);
            p = FSharpResult<ParseResults<Args>, Exception>.NewOk(parser
                .Parse(FSharpOption<string[]>.Some(args), null, null, null, null));
        }
        catch (Exception ex)
        {
            p = FSharpResult<ParseResults<Args>, Exception>.NewError(ex);
        }

        // The message is printed and the exit code is 0 even though parsing failed.
        if (p.IsError)
        {
            var errMessage = p.ErrorValue;
            PrintfModule.PrintFormatLineToTextWriter(Console.Out, new PrintfFormat<FSharpFunc<string, Unit>, TextWriter, Unit, Unit, string>("%s"))
                .Invoke(errMessage.Message);
            return 0;
        }

        ParseResults<Args> parseResults = p.ResultValue;
        // If any parsed result is the Daemon case, the original raw args go to the daemon.
        if (parseResults.GetAllResults(null).Any(result => result.IsDaemon))
        {
            return daemon.Invoke(args);
        }
        // Otherwise the UI program runs; the args are not forwarded to it.
        return appProgram.Invoke((Unit)null);
    }

    /// <summary>
    /// Unpacks the program's argument tuple so State.init receives the three clients and
    /// dependencies as separate parameters; it returns the initial model and its command list.
    /// </summary>
    internal sealed class InitHandler : FSharpFunc<Tuple<ICoreClient<CoreModel, CoreMsg>, ICoreClient<Services.DownloadManager.Types.Model, Services.DownloadManager.Types.Msg>, UIDependencies.UIDependencies>, Tuple<Types.Model, FSharpList<FSharpFunc<FSharpFunc<Types.Msg, Unit>, Unit>>>>
    {
        internal static readonly InitHandler Instance = new InitHandler();

        internal InitHandler()
        {
        }

        public override Tuple<Types.Model, FSharpList<FSharpFunc<FSharpFunc<Types.Msg, Unit>, Unit>>> Invoke(
            Tuple<ICoreClient<CoreModel, CoreMsg>, ICoreClient<Services.DownloadManager.Types.Model, Services.DownloadManager.Types.Msg>, UIDependencies.UIDependencies> tupledArg)
        {
            var arg = tupledArg.Item1;
            var arg_1 = tupledArg.Item2;
            var arg_2 = tupledArg.Item3;
            return State.init(arg, arg_1, arg_2);
        }
    }

    /// <summary>
    /// Two-argument optimized closure, so Fabulous can call update with message and model without
    /// an intermediate partial function.
    /// </summary>
    internal sealed class UpdateHandler : OptimizedClosures.FSharpFunc<Types.Msg, Types.Model, Tuple<Types.Model, FSharpList<FSharpFunc<FSharpFunc<Types.Msg, Unit>, Unit>>>>
    {
        internal static readonly UpdateHandler Instance = new UpdateHandler();

        internal UpdateHandler()
        {
        }

        public override Tuple<Types.Model, FSharpList<FSharpFunc<FSharpFunc<Types.Msg, Unit>, Unit>>> Invoke(Types.Msg msg, Types.Model model)
        {
            return State.update(msg, model);
        }
    }

    /// <summary>
    /// Rebuilds the widget tree from the model on each call.
    /// </summary>
    internal sealed class ViewHandler : FSharpFunc<Types.Model, WidgetBuilder<Types.Msg, IApplication>>
    {
        internal static readonly ViewHandler Instance = new ViewHandler();

        internal ViewHandler()
        {
        }

        public override WidgetBuilder<Types.Msg, IApplication> Invoke(Types.Model model)
        {
            return View.view(model);
        }
    }

    /// <summary>
    /// Produces a blank 100x100 32-bit RGBA bitmap, used as the icon's image.
    /// </summary>
    internal sealed class DefaultBitmapFactory : FSharpFunc<Unit, Bitmap>
    {
        internal static readonly DefaultBitmapFactory Instance = new DefaultBitmapFactory();

        internal DefaultBitmapFactory()
        {
        }

        public override Bitmap Invoke(Unit unitVar)
        {
            return new Bitmap(new Size(100, 100), PixelFormat.Format32bppRgba);
        }
    }

    /// <summary>
    /// Wraps the shared bitmap in an Icon whose scale matches the primary screen's logical pixel
    /// size.
    /// </summary>
    internal sealed class IconFactory : FSharpFunc<Unit, Image>
    {
        internal static readonly IconFactory Instance = new IconFactory();

        internal IconFactory()
        {
        }

        public override Image Invoke(Unit unitVar)
        {
            bool noScreen;
            // Reading PrimaryScreen can throw when no display is available; that case is treated
            // the same as a null screen.
            try
            {
                noScreen = Screen.PrimaryScreen == null;
            }
            catch (Exception)
            {
                noScreen = true;
            }

            // With no screen the scale is 1; on a display whose logical pixel size is 2, the icon
            // is marked at scale 2.
            float scale = noScreen ? 1f : Screen.PrimaryScreen.LogicalPixelSize;
            return new Icon(scale, App.bitmap.Value);
        }
    }
}
