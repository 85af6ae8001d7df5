using System;
using Microsoft.FSharp.Core;
using Shared;

namespace Pages.Login
{
    public static class Types
    {
        /// <summary>Signing in with an account, or making one (a second password box asks again).</summary>
        [Serializable]
        [CompilationMapping(SourceConstructFlags.SumType)]
        public class LoginType : FSharpShape
        {
            public static class Tags
            {
                public const int Login = 0;
                public const int Register = 1;
            }

            internal LoginType(int tag)
            {
                Tag = tag;
            }

            public int Tag { get; }

            [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
            public static LoginType Login { get; } = new LoginType(Tags.Login);

            [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
            public static LoginType Register { get; } = new LoginType(Tags.Register);
        }

        /// <summary>The group of servers to sign in to.</summary>
        [Serializable]
        [CompilationMapping(SourceConstructFlags.SumType)]
        public class ConnectionGroup : FSharpShape
        {
            public static class Tags
            {
                public const int Production = 0;
                public const int Development = 1;
            }

            internal ConnectionGroup(int tag)
            {
                Tag = tag;
            }

            public int Tag { get; }

            [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
            public static ConnectionGroup Production { get; } = new ConnectionGroup(Tags.Production);

            [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
            public static ConnectionGroup Development { get; } = new ConnectionGroup(Tags.Development);
        }

        /// <summary>
        /// Email and Password: what was typed; PasswordConfirm: the second password (Register);
        /// TypeOfLogin: the form shown; LoginEnabled: signing in (not registering), the second
        /// password box is off then; disableControls: the password box is off while an attempt
        /// runs; Launched: signed in, the email box and the button stay off; gka and gkb: the
        /// server group and login type chosen; gke: an attempt is waiting for its answer,
        /// SigningInPane shows in place of the form.
        /// </summary>
        [Serializable]
        [CompilationMapping(SourceConstructFlags.RecordType)]
        public sealed class Model : FSharpShape
        {
            public Model(string email, string password, string passwordConfirm, LoginType typeOfLogin, bool loginEnabled,
                bool disableControls, bool launched, ConnectionGroup gka, LoginType gkb, bool gke)
            {
                Email = email;
                Password = password;
                PasswordConfirm = passwordConfirm;
                TypeOfLogin = typeOfLogin;
                LoginEnabled = loginEnabled;
                this.disableControls = disableControls;
                Launched = launched;
                this.gka = gka;
                this.gkb = gkb;
                this.gke = gke;
            }

            [CompilationMapping(SourceConstructFlags.Field, 0)]
            public string Email { get; }

            [CompilationMapping(SourceConstructFlags.Field, 1)]
            public string Password { get; }

            [CompilationMapping(SourceConstructFlags.Field, 2)]
            public string PasswordConfirm { get; }

            [CompilationMapping(SourceConstructFlags.Field, 3)]
            public LoginType TypeOfLogin { get; }

            [CompilationMapping(SourceConstructFlags.Field, 4)]
            public bool LoginEnabled { get; }

            [CompilationMapping(SourceConstructFlags.Field, 5)]
            public bool disableControls { get; }

            [CompilationMapping(SourceConstructFlags.Field, 6)]
            public bool Launched { get; }

            [CompilationMapping(SourceConstructFlags.Field, 7)]
            public ConnectionGroup gka { get; }

            [CompilationMapping(SourceConstructFlags.Field, 8)]
            public LoginType gkb { get; }

            [CompilationMapping(SourceConstructFlags.Field, 9)]
            public bool gke { get; }
        }

        /// <summary>
        /// What the page's controls send (the texts typed, Sign In, the two links, the radio
        /// choices) and what the core answers to a sign-in (LoginFailed, LoginSucceeded with the
        /// token).
        /// </summary>
        [Serializable]
        [CompilationMapping(SourceConstructFlags.SumType)]
        public abstract class Msg : FSharpShape
        {
            public static class Tags
            {
                public const int EmailChanged = 0;
                public const int PasswordChanged = 1;
                public const int PasswordConfirmChanged = 2;
                public const int SignIn = 3;
                public const int SignUp = 4;
                public const int ForgotPassword = 5;
                public const int SetConnectionGroup = 6;
                public const int SetLoginType = 7;
                public const int LoginFailed = 8;
                public const int LoginSucceeded = 9;
            }

            internal Msg(int tag)
            {
                Tag = tag;
            }

            public int Tag { get; }

            [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
            public static Msg NewEmailChanged(string item) => new EmailChanged(item);

            [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
            public static Msg NewPasswordChanged(string item) => new PasswordChanged(item);

            [CompilationMapping(SourceConstructFlags.UnionCase, 2)]
            public static Msg NewPasswordConfirmChanged(string item) => new PasswordConfirmChanged(item);

            [CompilationMapping(SourceConstructFlags.UnionCase, 3)]
            public static Msg SignIn { get; } = new Case(Tags.SignIn);

            [CompilationMapping(SourceConstructFlags.UnionCase, 4)]
            public static Msg SignUp { get; } = new Case(Tags.SignUp);

            [CompilationMapping(SourceConstructFlags.UnionCase, 5)]
            public static Msg ForgotPassword { get; } = new Case(Tags.ForgotPassword);

            [CompilationMapping(SourceConstructFlags.UnionCase, 6)]
            public static Msg NewSetConnectionGroup(ConnectionGroup item) => new SetConnectionGroup(item);

            [CompilationMapping(SourceConstructFlags.UnionCase, 7)]
            public static Msg NewSetLoginType(LoginType item) => new SetLoginType(item);

            [CompilationMapping(SourceConstructFlags.UnionCase, 8)]
            public static Msg LoginFailed { get; } = new Case(Tags.LoginFailed);

            [CompilationMapping(SourceConstructFlags.UnionCase, 9)]
            public static Msg NewLoginSucceeded(string item) => new LoginSucceeded(item);

            [Serializable]
            internal sealed class Case : Msg
            {
                internal Case(int tag) : base(tag)
                {
                }
            }

            [Serializable]
            public sealed class EmailChanged : Msg
            {
                internal EmailChanged(string item) : base(Tags.EmailChanged)
                {
                    Item = item;
                }

                [CompilationMapping(SourceConstructFlags.Field, 0, 0)]
                public string Item { get; }
            }

            [Serializable]
            public sealed class PasswordChanged : Msg
            {
                internal PasswordChanged(string item) : base(Tags.PasswordChanged)
                {
                    Item = item;
                }

                [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
                public string Item { get; }
            }

            [Serializable]
            public sealed class PasswordConfirmChanged : Msg
            {
                internal PasswordConfirmChanged(string item) : base(Tags.PasswordConfirmChanged)
                {
                    Item = item;
                }

                [CompilationMapping(SourceConstructFlags.Field, 2, 0)]
                public string Item { get; }
            }

            [Serializable]
            public sealed class SetConnectionGroup : Msg
            {
                internal SetConnectionGroup(ConnectionGroup item) : base(Tags.SetConnectionGroup)
                {
                    Item = item;
                }

                [CompilationMapping(SourceConstructFlags.Field, 6, 0)]
                public ConnectionGroup Item { get; }
            }

            [Serializable]
            public sealed class SetLoginType : Msg
            {
                internal SetLoginType(LoginType item) : base(Tags.SetLoginType)
                {
                    Item = item;
                }

                [CompilationMapping(SourceConstructFlags.Field, 7, 0)]
                public LoginType Item { get; }
            }

            [Serializable]
            public sealed class LoginSucceeded : Msg
            {
                internal LoginSucceeded(string item) : base(Tags.LoginSucceeded)
                {
                    Item = item;
                }

                [CompilationMapping(SourceConstructFlags.Field, 9, 0)]
                public string Item { get; }
            }
        }
    }
}
