using System;
using Library.Eto;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Shared;
using WelsaRen;
using static Pages.Login.Types;
using Cmd = Microsoft.FSharp.Collections.FSharpList<Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.FSharpFunc<Pages.Login.Types.Msg, Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Core.Unit>>;

namespace Pages.Login
{
    public static class State
    {
        /// <summary>An empty sign-in form.</summary>
        public static Tuple<Model, Cmd> init() =>
            new Tuple<Model, Cmd>(new Model("", "", "", LoginType.Login, true, false, false, ConnectionGroup.Production, LoginType.Login, false), Cmd.Empty);

        public static Tuple<Model, Cmd> update(Msg msg, Model model)
        {
            Model m = model;
            switch (msg)
            {
                case Msg.EmailChanged e:
                    return Done(new Model(e.Item, m.Password, m.PasswordConfirm, m.TypeOfLogin, m.LoginEnabled, m.disableControls, m.Launched, m.gka, m.gkb, m.gke));
                case Msg.PasswordChanged p:
                    return Done(new Model(m.Email, p.Item, m.PasswordConfirm, m.TypeOfLogin, m.LoginEnabled, m.disableControls, m.Launched, m.gka, m.gkb, m.gke));
                case Msg.PasswordConfirmChanged c:
                    return Done(new Model(m.Email, m.Password, c.Item, m.TypeOfLogin, m.LoginEnabled, m.disableControls, m.Launched, m.gka, m.gkb, m.gke));
                case Msg.SetConnectionGroup g:
                    return Done(new Model(m.Email, m.Password, m.PasswordConfirm, m.TypeOfLogin, m.LoginEnabled, m.disableControls, m.Launched, g.Item, m.gkb, m.gke));
                case Msg.SetLoginType t:
                    return Done(WithLoginType(m, t.Item));
            }
            switch (msg.Tag)
            {
                case Msg.Tags.SignUp:
                    return Done(WithLoginType(m, LoginType.Register));
                case Msg.Tags.ForgotPassword:
                    // Passwords are reset on the server's site.
                    Helper.uiDependencies.openUrl.Invoke(Config.server);
                    return Done(m);
                case Msg.Tags.SignIn:
                    // Nothing is sent without an email: the user is told instead.
                    if (string.IsNullOrWhiteSpace(m.Email))
                        return new Tuple<Model, Cmd>(m, ShowMessage("Please enter your email."));
                    return new Tuple<Model, Cmd>(
                        new Model(m.Email, m.Password, m.PasswordConfirm, m.TypeOfLogin, m.LoginEnabled, true, m.Launched, m.gka, m.gkb, true),
                        FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>.Cons(new LoginAttemptCmd(m.Email, m.Password), Cmd.Empty));
                case Msg.Tags.LoginFailed:
                    return new Tuple<Model, Cmd>(
                        new Model(m.Email, m.Password, m.PasswordConfirm, m.TypeOfLogin, m.LoginEnabled, false, m.Launched, m.gka, m.gkb, false),
                        ShowMessage("Sign in failed: the email or the password is wrong, or the server could not be reached."));
                default: // LoginSucceeded: the app shows the signed-in pages
                    return Done(new Model(m.Email, m.Password, m.PasswordConfirm, m.TypeOfLogin, m.LoginEnabled, true, true, m.gka, m.gkb, false));
            }
        }

        private static Tuple<Model, Cmd> Done(Model model) => new Tuple<Model, Cmd>(model, Cmd.Empty);

        private static Model WithLoginType(Model m, LoginType loginType) =>
            new Model(m.Email, m.Password, m.PasswordConfirm, loginType, loginType.Equals(LoginType.Login), m.disableControls, m.Launched, m.gka, loginType, m.gke);

        private static Cmd ShowMessage(string text) =>
            FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>.Cons(new ShowMessageCmd(text), Cmd.Empty);

        /// <summary>Shows the text in a message box; sends no message.</summary>
        internal sealed class ShowMessageCmd : FSharpFunc<FSharpFunc<Msg, Unit>, Unit>
        {
            public string text;

            internal ShowMessageCmd(string text)
            {
                this.text = text;
            }

            public override Unit Invoke(FSharpFunc<Msg, Unit> dispatch) => Helper.uiDependencies.showMessage.Invoke(text);
        }

        /// <summary>
        /// Asks the core to sign in; its answer comes back as LoginFailed or LoginSucceeded.
        /// </summary>
        internal sealed class LoginAttemptCmd : FSharpFunc<FSharpFunc<Msg, Unit>, Unit>
        {
            public string email;
            public string password;

            internal LoginAttemptCmd(string email, string password)
            {
                this.email = email;
                this.password = password;
            }

            public override Unit Invoke(FSharpFunc<Msg, Unit> dispatch)
            {
                Helper.coreClient.Dispatch(CoreTypes.CoreMsg.NewLoginAttempt(new LoginModel(email, password), new OnFail(dispatch), new OnSuccess(dispatch)));
                return null;
            }
        }

        internal sealed class OnFail : FSharpFunc<Unit, Unit>
        {
            public FSharpFunc<Msg, Unit> dispatch;

            internal OnFail(FSharpFunc<Msg, Unit> dispatch)
            {
                this.dispatch = dispatch;
            }

            public override Unit Invoke(Unit unitVar) => dispatch.Invoke(Msg.LoginFailed);
        }

        internal sealed class OnSuccess : FSharpFunc<string, Unit>
        {
            public FSharpFunc<Msg, Unit> dispatch;

            internal OnSuccess(FSharpFunc<Msg, Unit> dispatch)
            {
                this.dispatch = dispatch;
            }

            public override Unit Invoke(string token) => dispatch.Invoke(Msg.NewLoginSucceeded(token));
        }
    }
}
