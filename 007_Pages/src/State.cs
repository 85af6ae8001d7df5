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
        return new Tuple<Types.Model, Cmd>(new Types.Model(url, login.Item1,
            Pages.Downloads.State.init().Item1,
            null), cmd);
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
                    return new Tuple<Types.Model, Cmd>(Show(Urls.Global.Url.Files, With(model, login.Item1)).Item1, MapLoginCmd(login.Item2));
                return new Tuple<Types.Model, Cmd>(With(model, login.Item1), MapLoginCmd(login.Item2));
            case Types.Msg.DownloadsMsg downloadsMsg:
                Tuple<Pages.Downloads.Types.Model, DownloadsCmd> downloads = Pages.Downloads.State.update(downloadsMsg.Item, model.Downloads);
                return new Tuple<Types.Model, Cmd>(new Types.Model(model.fvl, model.Login, downloads.Item1, model.Settings), MapCmd(downloads.Item2, DownloadsMsgOf.Instance));
            case Types.Msg.SettingsMsg settingsMsg:
                Tuple<Pages.Settings.Types.Model, SettingsCmd> settings = Pages.Settings.State.update(settingsMsg.Item, model.Settings);
                return new Tuple<Types.Model, Cmd>(new Types.Model(model.fvl, model.Login, model.Downloads, settings.Item1), MapCmd(settings.Item2, SettingsMsgOf.Instance));
            default: // CoreChanged: the view is made again from the core's model
                return new Tuple<Types.Model, Cmd>(model, Cmd.Empty);
        }
    }

    /// <summary>Shows the page of the url; the Downloads and Settings pages start anew each time they are shown.</summary>
    private static Tuple<Types.Model, Cmd> Show(Urls.Global.Url url, Types.Model model)
    {
        Feliz.Router.navigate(Urls.Global.segments(url));
        if (url.Equals(Urls.Global.Url.Downloads))
        {
            Tuple<Pages.Downloads.Types.Model, DownloadsCmd> downloads = Pages.Downloads.State.init();
            return new Tuple<Types.Model, Cmd>(new Types.Model(url, model.Login, downloads.Item1, model.Settings), MapCmd(downloads.Item2, DownloadsMsgOf.Instance));
        }
        if (url.Equals(Urls.Global.Url.Settings))
        {
            Tuple<Pages.Settings.Types.Model, SettingsCmd> settings = Pages.Settings.State.init();
            return new Tuple<Types.Model, Cmd>(new Types.Model(url, model.Login, model.Downloads, settings.Item1), MapCmd(settings.Item2, SettingsMsgOf.Instance));
        }
        return new Tuple<Types.Model, Cmd>(new Types.Model(url, model.Login, model.Downloads, model.Settings), Cmd.Empty);
    }

    private static Types.Model With(Types.Model model, Pages.Login.Types.Model login) => new Types.Model(model.fvl, login, model.Downloads, model.Settings);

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
