using System;
using Library.Eto;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using WelsaRen;
using static WelsaRen.CoreTypes;
using Cmd = Microsoft.FSharp.Collections.FSharpList<Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.FSharpFunc<Types.Msg, Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Core.Unit>>;
using DownloadsCmd = Microsoft.FSharp.Collections.FSharpList<Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.FSharpFunc<Pages.Downloads.Types.Msg, Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Core.Unit>>;
using SettingsCmd = Microsoft.FSharp.Collections.FSharpList<Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.FSharpFunc<Pages.Settings.Types.Msg, Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Core.Unit>>;
using FilesCmd = Microsoft.FSharp.Collections.FSharpList<Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.FSharpFunc<Pages.Files.Types.Msg, Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Core.Unit>>;
using PreviewCmd = Microsoft.FSharp.Collections.FSharpList<Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.FSharpFunc<Pages.Preview.Types.Msg, Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Core.Unit>>;
using LoginCmd = Microsoft.FSharp.Collections.FSharpList<Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.FSharpFunc<Pages.Login.Types.Msg, Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Core.Unit>>;

public static class State
{
    /// <summary>
    /// Keeps the core client and the UI dependencies for the views (Helper), takes the theme
    /// stored in the settings, and starts on the Login page, or on the files when the core is
    /// signed in already. The core's changes are followed from here on.
    /// </summary>
    public static Tuple<Types.Model, Cmd> init(ICoreClient<CoreModel, CoreMsg> coreClient,
        ICoreClient<Services.DownloadManager.Types.Model, Services.DownloadManager.Types.Msg> dmClient,
        UIDependencies.UIDependencies uiDependencies)
    {
        Helper.coreClient = coreClient;
        Helper.uiDependencies = uiDependencies;
        Helper.dmClient = dmClient;
        Helper.loginSize = uiDependencies.loginSize;
        Helper.currentTheme = Helper.themeColors(coreClient.Model.ddl.Storage.GetTheme());
        Tuple<Pages.Login.Types.Model, LoginCmd> login = Pages.Login.State.init();
        Urls.Global.Url url = coreClient.Model.ddo == null ? Urls.Global.Url.Login : Urls.Global.Url.Files;
        Feliz.Router.navigate(Urls.Global.segments(url));
        Cmd cmd = FSharpList<FSharpFunc<FSharpFunc<Types.Msg, Unit>, Unit>>.Cons(new FollowCoreChanges(coreClient), MapLoginCmd(login.Item2));
        cmd = FSharpList<FSharpFunc<FSharpFunc<Types.Msg, Unit>, Unit>>.Cons(new FollowDownloads(dmClient), cmd);
        // Signed in already: the files are listed from the top.
        Tuple<Pages.Files.Types.Model, FilesCmd> files = Pages.Files.State.init();
        if (url.Equals(Urls.Global.Url.Files))
            cmd = ListModule.Append(cmd, MapCmd(files.Item2, FilesMsgOf.Instance));
        return new Tuple<Types.Model, Cmd>(new Types.Model(url, login.Item1, files.Item1, null, Pages.Downloads.State.init().Item1, null), cmd);
    }

    public static Tuple<Types.Model, Cmd> update(Types.Msg msg, Types.Model model)
    {
        switch (msg)
        {
            case Types.Msg.UrlChanged changed:
                return Show(changed.Item, model);
            case Types.Msg.LoginMsg loginMsg:
                Tuple<Pages.Login.Types.Model, LoginCmd> login = Pages.Login.State.update(loginMsg.Item, model.Login);
                // Signed in: the shell shows the files.
                if (loginMsg.Item.Tag == Pages.Login.Types.Msg.Tags.LoginSucceeded)
                {
                    Tuple<Pages.Files.Types.Model, FilesCmd> files = Pages.Files.State.init();
                    Feliz.Router.navigate(Urls.Global.segments(Urls.Global.Url.Files));
                    return new Tuple<Types.Model, Cmd>(new Types.Model(Urls.Global.Url.Files, login.Item1, files.Item1, model.Preview, model.Downloads, model.Settings),
                        ListModule.Append(MapLoginCmd(login.Item2), MapCmd(files.Item2, FilesMsgOf.Instance)));
                }
                return new Tuple<Types.Model, Cmd>(new Types.Model(model.fvl, login.Item1, model.Files, model.Preview, model.Downloads, model.Settings), MapLoginCmd(login.Item2));
            case Types.Msg.FilesMsg filesMsg:
                // A file opened from the files is previewed.
                if (filesMsg.Item is Pages.Files.Types.Msg.OpenFile openFile)
                {
                    Tuple<Pages.Preview.Types.Model, PreviewCmd> preview = Pages.Preview.State.init(openFile.Item);
                    Feliz.Router.navigate(Urls.Global.segments(Urls.Global.Url.Preview));
                    return new Tuple<Types.Model, Cmd>(new Types.Model(Urls.Global.Url.Preview, model.Login, model.Files, preview.Item1, model.Downloads, model.Settings), MapCmd(preview.Item2, PreviewMsgOf.Instance));
                }
                Tuple<Pages.Files.Types.Model, FilesCmd> filesUpdate = Pages.Files.State.update(filesMsg.Item, model.Files);
                return new Tuple<Types.Model, Cmd>(new Types.Model(model.fvl, model.Login, filesUpdate.Item1, model.Preview, model.Downloads, model.Settings), MapCmd(filesUpdate.Item2, FilesMsgOf.Instance));
            case Types.Msg.PreviewMsg previewMsg:
                // Back shows the page before the preview again, as it was left.
                if (previewMsg.Item.Tag == Pages.Preview.Types.Msg.Tags.Back && Feliz.Router.hasHistory())
                {
                    Feliz.Router.urlHistory = Feliz.Router.urlHistory.Tail;
                    return new Tuple<Types.Model, Cmd>(new Types.Model(UrlOf(Feliz.Router.currentUrl()), model.Login, model.Files, model.Preview, model.Downloads, model.Settings), Cmd.Empty);
                }
                Tuple<Pages.Preview.Types.Model, PreviewCmd> previewUpdate = Pages.Preview.State.update(previewMsg.Item, model.Preview);
                return new Tuple<Types.Model, Cmd>(new Types.Model(model.fvl, model.Login, model.Files, previewUpdate.Item1, model.Downloads, model.Settings), MapCmd(previewUpdate.Item2, PreviewMsgOf.Instance));
            case Types.Msg.DownloadsMsg downloadsMsg:
                Tuple<Pages.Downloads.Types.Model, DownloadsCmd> downloads = Pages.Downloads.State.update(downloadsMsg.Item, model.Downloads);
                return new Tuple<Types.Model, Cmd>(new Types.Model(model.fvl, model.Login, model.Files, model.Preview, downloads.Item1, model.Settings), MapCmd(downloads.Item2, DownloadsMsgOf.Instance));
            case Types.Msg.SettingsMsg settingsMsg:
                Tuple<Pages.Settings.Types.Model, SettingsCmd> settings = Pages.Settings.State.update(settingsMsg.Item, model.Settings);
                return new Tuple<Types.Model, Cmd>(new Types.Model(model.fvl, model.Login, model.Files, model.Preview, model.Downloads, settings.Item1), MapCmd(settings.Item2, SettingsMsgOf.Instance));
            default: // CoreChanged: the view is made again from the core's model
                return new Tuple<Types.Model, Cmd>(model, Cmd.Empty);
        }
    }

    /// <summary>Shows the page of the url; the files are shown again as they are now, the Downloads and Settings pages start anew each time they are shown.</summary>
    private static Tuple<Types.Model, Cmd> Show(Urls.Global.Url url, Types.Model model)
    {
        Feliz.Router.navigate(Urls.Global.segments(url));
        if (url.Equals(Urls.Global.Url.Files))
        {
            Tuple<Pages.Files.Types.Model, FilesCmd> files = Pages.Files.State.update(Pages.Files.Types.Msg.Refresh, model.Files);
            return new Tuple<Types.Model, Cmd>(new Types.Model(url, model.Login, files.Item1, model.Preview, model.Downloads, model.Settings), MapCmd(files.Item2, FilesMsgOf.Instance));
        }
        if (url.Equals(Urls.Global.Url.Downloads))
        {
            Tuple<Pages.Downloads.Types.Model, DownloadsCmd> downloads = Pages.Downloads.State.init();
            return new Tuple<Types.Model, Cmd>(new Types.Model(url, model.Login, model.Files, model.Preview, downloads.Item1, model.Settings), MapCmd(downloads.Item2, DownloadsMsgOf.Instance));
        }
        if (url.Equals(Urls.Global.Url.Settings))
        {
            Tuple<Pages.Settings.Types.Model, SettingsCmd> settings = Pages.Settings.State.init();
            return new Tuple<Types.Model, Cmd>(new Types.Model(url, model.Login, model.Files, model.Preview, model.Downloads, settings.Item1), MapCmd(settings.Item2, SettingsMsgOf.Instance));
        }
        return new Tuple<Types.Model, Cmd>(new Types.Model(url, model.Login, model.Files, model.Preview, model.Downloads, model.Settings), Cmd.Empty);
    }

    /// <summary>The url of the router's path segments (Urls.Global.segments the other way).</summary>
    private static Urls.Global.Url UrlOf(FSharpList<string> segments)
    {
        foreach (Microsoft.FSharp.Reflection.UnionCaseInfo info in Microsoft.FSharp.Reflection.FSharpType.GetUnionCases(typeof(Urls.Global.Url), null))
            if (!segments.IsEmpty && info.Name.ToLowerInvariant() == segments.Head)
                return (Urls.Global.Url)Microsoft.FSharp.Reflection.FSharpValue.MakeUnion(info, Array.Empty<object>(), null);
        return Urls.Global.Url.Files;
    }

    /// <summary>A page's command as a command of the app (Cmd.map with the page's case).</summary>
    private static Cmd MapCmd<TPageMsg>(FSharpList<FSharpFunc<FSharpFunc<TPageMsg, Unit>, Unit>> cmd, FSharpFunc<TPageMsg, Types.Msg> toMsg) =>
        ListModule.Map<FSharpFunc<FSharpFunc<TPageMsg, Unit>, Unit>, FSharpFunc<FSharpFunc<Types.Msg, Unit>, Unit>>(new MapPageEffect<TPageMsg>(toMsg), cmd);

    internal sealed class MapPageEffect<TPageMsg> : FSharpFunc<FSharpFunc<FSharpFunc<TPageMsg, Unit>, Unit>, FSharpFunc<FSharpFunc<Types.Msg, Unit>, Unit>>
    {
        public FSharpFunc<TPageMsg, Types.Msg> toMsg;

        internal MapPageEffect(FSharpFunc<TPageMsg, Types.Msg> toMsg)
        {
            this.toMsg = toMsg;
        }

        public override FSharpFunc<FSharpFunc<Types.Msg, Unit>, Unit> Invoke(FSharpFunc<FSharpFunc<TPageMsg, Unit>, Unit> effect) => new PageEffect<TPageMsg>(effect, toMsg);
    }

    internal sealed class PageEffect<TPageMsg> : FSharpFunc<FSharpFunc<Types.Msg, Unit>, Unit>
    {
        public FSharpFunc<FSharpFunc<TPageMsg, Unit>, Unit> effect;
        public FSharpFunc<TPageMsg, Types.Msg> toMsg;

        internal PageEffect(FSharpFunc<FSharpFunc<TPageMsg, Unit>, Unit> effect, FSharpFunc<TPageMsg, Types.Msg> toMsg)
        {
            this.effect = effect;
            this.toMsg = toMsg;
        }

        public override Unit Invoke(FSharpFunc<Types.Msg, Unit> dispatch) => effect.Invoke(new PageDispatch<TPageMsg>(dispatch, toMsg));
    }

    internal sealed class PageDispatch<TPageMsg> : FSharpFunc<TPageMsg, Unit>
    {
        public FSharpFunc<Types.Msg, Unit> dispatch;
        public FSharpFunc<TPageMsg, Types.Msg> toMsg;

        internal PageDispatch(FSharpFunc<Types.Msg, Unit> dispatch, FSharpFunc<TPageMsg, Types.Msg> toMsg)
        {
            this.dispatch = dispatch;
            this.toMsg = toMsg;
        }

        public override Unit Invoke(TPageMsg msg) => dispatch.Invoke(toMsg.Invoke(msg));
    }

    internal sealed class DownloadsMsgOf : FSharpFunc<Pages.Downloads.Types.Msg, Types.Msg>
    {
        internal static readonly DownloadsMsgOf Instance = new DownloadsMsgOf();

        internal DownloadsMsgOf()
        {
        }

        public override Types.Msg Invoke(Pages.Downloads.Types.Msg msg) => Types.Msg.NewDownloadsMsg(msg);
    }

    internal sealed class SettingsMsgOf : FSharpFunc<Pages.Settings.Types.Msg, Types.Msg>
    {
        internal static readonly SettingsMsgOf Instance = new SettingsMsgOf();

        internal SettingsMsgOf()
        {
        }

        public override Types.Msg Invoke(Pages.Settings.Types.Msg msg) => Types.Msg.NewSettingsMsg(msg);
    }

    /// <summary>Sends the Downloads page DownloadsChanged each time the download client's model changes.</summary>
    internal sealed class FollowDownloads : FSharpFunc<FSharpFunc<Types.Msg, Unit>, Unit>
    {
        public ICoreClient<Services.DownloadManager.Types.Model, Services.DownloadManager.Types.Msg> dmClient;

        internal FollowDownloads(ICoreClient<Services.DownloadManager.Types.Model, Services.DownloadManager.Types.Msg> dmClient)
        {
            this.dmClient = dmClient;
        }

        public override Unit Invoke(FSharpFunc<Types.Msg, Unit> dispatch)
        {
            CommonExtensions.AddToObservable(dmClient.Events, new DownloadsChangedDispatch(dispatch));
            return null;
        }
    }

    internal sealed class DownloadsChangedDispatch : FSharpFunc<Tuple<Services.DownloadManager.Types.Model, Services.DownloadManager.Types.Model, Services.DownloadManager.Types.Msg>, Unit>
    {
        public FSharpFunc<Types.Msg, Unit> dispatch;

        internal DownloadsChangedDispatch(FSharpFunc<Types.Msg, Unit> dispatch)
        {
            this.dispatch = dispatch;
        }

        public override Unit Invoke(Tuple<Services.DownloadManager.Types.Model, Services.DownloadManager.Types.Model, Services.DownloadManager.Types.Msg> change) =>
            dispatch.Invoke(Types.Msg.NewDownloadsMsg(Pages.Downloads.Types.Msg.DownloadsChanged));
    }

    internal sealed class FilesMsgOf : FSharpFunc<Pages.Files.Types.Msg, Types.Msg>
    {
        internal static readonly FilesMsgOf Instance = new FilesMsgOf();

        internal FilesMsgOf()
        {
        }

        public override Types.Msg Invoke(Pages.Files.Types.Msg msg) => Types.Msg.NewFilesMsg(msg);
    }

    internal sealed class PreviewMsgOf : FSharpFunc<Pages.Preview.Types.Msg, Types.Msg>
    {
        internal static readonly PreviewMsgOf Instance = new PreviewMsgOf();

        internal PreviewMsgOf()
        {
        }

        public override Types.Msg Invoke(Pages.Preview.Types.Msg msg) => Types.Msg.NewPreviewMsg(msg);
    }

    private static Cmd MapLoginCmd(LoginCmd cmd) =>
        ListModule.Map<FSharpFunc<FSharpFunc<Pages.Login.Types.Msg, Unit>, Unit>, FSharpFunc<FSharpFunc<Types.Msg, Unit>, Unit>>(MapLoginEffect.Instance, cmd);

    /// <summary>A command of the Login page as a command of the app (Cmd.map LoginMsg).</summary>
    internal sealed class MapLoginEffect : FSharpFunc<FSharpFunc<FSharpFunc<Pages.Login.Types.Msg, Unit>, Unit>, FSharpFunc<FSharpFunc<Types.Msg, Unit>, Unit>>
    {
        internal static readonly MapLoginEffect Instance = new MapLoginEffect();

        internal MapLoginEffect()
        {
        }

        public override FSharpFunc<FSharpFunc<Types.Msg, Unit>, Unit> Invoke(FSharpFunc<FSharpFunc<Pages.Login.Types.Msg, Unit>, Unit> effect) => new LoginEffect(effect);
    }

    internal sealed class LoginEffect : FSharpFunc<FSharpFunc<Types.Msg, Unit>, Unit>
    {
        public FSharpFunc<FSharpFunc<Pages.Login.Types.Msg, Unit>, Unit> effect;

        internal LoginEffect(FSharpFunc<FSharpFunc<Pages.Login.Types.Msg, Unit>, Unit> effect)
        {
            this.effect = effect;
        }

        public override Unit Invoke(FSharpFunc<Types.Msg, Unit> dispatch) => effect.Invoke(new LoginDispatch(dispatch));
    }

    internal sealed class LoginDispatch : FSharpFunc<Pages.Login.Types.Msg, Unit>
    {
        public FSharpFunc<Types.Msg, Unit> dispatch;

        internal LoginDispatch(FSharpFunc<Types.Msg, Unit> dispatch)
        {
            this.dispatch = dispatch;
        }

        public override Unit Invoke(Pages.Login.Types.Msg msg) => dispatch.Invoke(Types.Msg.NewLoginMsg(msg));
    }

    /// <summary>Sends CoreChanged each time the core's model changes.</summary>
    internal sealed class FollowCoreChanges : FSharpFunc<FSharpFunc<Types.Msg, Unit>, Unit>
    {
        public ICoreClient<CoreModel, CoreMsg> coreClient;

        internal FollowCoreChanges(ICoreClient<CoreModel, CoreMsg> coreClient)
        {
            this.coreClient = coreClient;
        }

        public override Unit Invoke(FSharpFunc<Types.Msg, Unit> dispatch)
        {
            CommonExtensions.AddToObservable(coreClient.Events, new CoreChangedDispatch(dispatch));
            return null;
        }
    }

    internal sealed class CoreChangedDispatch : FSharpFunc<Tuple<CoreModel, CoreModel, CoreMsg>, Unit>
    {
        public FSharpFunc<Types.Msg, Unit> dispatch;

        internal CoreChangedDispatch(FSharpFunc<Types.Msg, Unit> dispatch)
        {
            this.dispatch = dispatch;
        }

        public override Unit Invoke(Tuple<CoreModel, CoreModel, CoreMsg> change) => dispatch.Invoke(Types.Msg.CoreChanged);
    }
}
