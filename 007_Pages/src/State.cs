using System;
using Library.Eto;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using WelsaRen;
using static WelsaRen.CoreTypes;
using Cmd = Microsoft.FSharp.Collections.FSharpList<Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.FSharpFunc<Types.Msg, Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Core.Unit>>;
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
        Helper.loginSize = uiDependencies.loginSize;
        Helper.currentTheme = Helper.themeColors(coreClient.Model.ddl.Storage.GetTheme());
        Tuple<Pages.Login.Types.Model, LoginCmd> login = Pages.Login.State.init();
        Urls.Global.Url url = coreClient.Model.ddo == null ? Urls.Global.Url.Login : Urls.Global.Url.Files;
        Feliz.Router.navigate(Urls.Global.segments(url));
        Cmd cmd = FSharpList<FSharpFunc<FSharpFunc<Types.Msg, Unit>, Unit>>.Cons(new FollowCoreChanges(coreClient), MapLoginCmd(login.Item2));
        return new Tuple<Types.Model, Cmd>(new Types.Model(url, login.Item1), cmd);
    }

    public static Tuple<Types.Model, Cmd> update(Types.Msg msg, Types.Model model)
    {
        switch (msg)
        {
            case Types.Msg.UrlChanged changed:
                return Show(changed.Item, model.Login);
            case Types.Msg.LoginMsg loginMsg:
                Tuple<Pages.Login.Types.Model, LoginCmd> login = Pages.Login.State.update(loginMsg.Item, model.Login);
                // Signed in: the shell shows the files.
                if (loginMsg.Item.Tag == Pages.Login.Types.Msg.Tags.LoginSucceeded)
                    return new Tuple<Types.Model, Cmd>(Show(Urls.Global.Url.Files, login.Item1).Item1, MapLoginCmd(login.Item2));
                return new Tuple<Types.Model, Cmd>(new Types.Model(model.fvl, login.Item1), MapLoginCmd(login.Item2));
            default: // CoreChanged: the view is made again from the core's model
                return new Tuple<Types.Model, Cmd>(model, Cmd.Empty);
        }
    }

    private static Tuple<Types.Model, Cmd> Show(Urls.Global.Url url, Pages.Login.Types.Model login)
    {
        Feliz.Router.navigate(Urls.Global.segments(url));
        return new Tuple<Types.Model, Cmd>(new Types.Model(url, login), Cmd.Empty);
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
