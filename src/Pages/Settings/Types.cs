using System;
using Microsoft.FSharp.Core;
using Shared;
using WelsaRen;
using MountedFileSystemInfo = WelsaRen.Dependencies.MountedFileSystemInfo;

namespace Pages.Settings
{
    public static class Types
    {
        /// <summary>
        /// Name: the device's name; DownloadPath: the folder downloads are saved in (loaded with the
        /// drives); Drives: the drives of this device mounted in the virtual file system; jct: the
        /// theme; NewPassword, NewPasswordConfirm and Invite: typed texts; IsBusy: a load or a
        /// change runs (the drives' "X" is off then); UseNative, DevSettings, DevSettingsServer and
        /// DevSettingsChunkSize: the stored settings of the same names; Setup: the first-run setup
        /// step (Some 0 on a first run: the welcome is shown).
        /// </summary>
        [Serializable]
        [CompilationMapping(SourceConstructFlags.RecordType)]
        public sealed class Model : FSharpShape
        {
            public Model(string name, string downloadPath, MountedFileSystemInfo[] drives, CoreTypes.Theme jct, string newPassword,
                string newPasswordConfirm, string invite, bool isBusy, bool useNative, FSharpOption<int> setup, bool devSettings,
                string devSettingsServer, long devSettingsChunkSize)
            {
                Name = name;
                DownloadPath = downloadPath;
                Drives = drives;
                this.jct = jct;
                NewPassword = newPassword;
                NewPasswordConfirm = newPasswordConfirm;
                Invite = invite;
                IsBusy = isBusy;
                UseNative = useNative;
                Setup = setup;
                DevSettings = devSettings;
                DevSettingsServer = devSettingsServer;
                DevSettingsChunkSize = devSettingsChunkSize;
            }

            [CompilationMapping(SourceConstructFlags.Field, 0)]
            public string Name { get; }

            [CompilationMapping(SourceConstructFlags.Field, 1)]
            public string DownloadPath { get; }

            [CompilationMapping(SourceConstructFlags.Field, 2)]
            public MountedFileSystemInfo[] Drives { get; }

            [CompilationMapping(SourceConstructFlags.Field, 3)]
            public CoreTypes.Theme jct { get; }

            [CompilationMapping(SourceConstructFlags.Field, 4)]
            public string NewPassword { get; }

            [CompilationMapping(SourceConstructFlags.Field, 5)]
            public string NewPasswordConfirm { get; }

            [CompilationMapping(SourceConstructFlags.Field, 6)]
            public string Invite { get; }

            [CompilationMapping(SourceConstructFlags.Field, 7)]
            public bool IsBusy { get; }

            [CompilationMapping(SourceConstructFlags.Field, 8)]
            public bool UseNative { get; }

            [CompilationMapping(SourceConstructFlags.Field, 9)]
            public FSharpOption<int> Setup { get; }

            [CompilationMapping(SourceConstructFlags.Field, 10)]
            public bool DevSettings { get; }

            [CompilationMapping(SourceConstructFlags.Field, 11)]
            public string DevSettingsServer { get; }

            [CompilationMapping(SourceConstructFlags.Field, 12)]
            public long DevSettingsChunkSize { get; }
        }

        /// <summary>
        /// ShowErrorMessage: a load failed; Loaded: this device's drives and the download folder;
        /// the texts typed and the choices made on the page; RemoveDrive: the drive's "X".
        /// </summary>
        [Serializable]
        [CompilationMapping(SourceConstructFlags.SumType)]
        public abstract class Msg : FSharpShape
        {
            public static class Tags
            {
                public const int ShowErrorMessage = 0;
                public const int Loaded = 1;
                public const int NameChanged = 2;
                public const int SetTheme = 3;
                public const int PickDownloadFolder = 4;
                public const int DownloadFolderPicked = 5;
                public const int RemoveDrive = 6;
                public const int UseNativeChanged = 7;
                public const int DevSettingsChanged = 8;
                public const int DevSettingsServerChanged = 9;
                public const int DevSettingsChunkSizeChanged = 10;
            }

            internal Msg(int tag)
            {
                Tag = tag;
            }

            public int Tag { get; }

            [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
            public static Msg NewShowErrorMessage(string item) => new ShowErrorMessage(item);

            [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
            public static Msg NewLoaded(MountedFileSystemInfo[] item1, string item2) => new Loaded(item1, item2);

            [CompilationMapping(SourceConstructFlags.UnionCase, 2)]
            public static Msg NewNameChanged(string item) => new NameChanged(item);

            [CompilationMapping(SourceConstructFlags.UnionCase, 3)]
            public static Msg NewSetTheme(CoreTypes.Theme item) => new SetTheme(item);

            [CompilationMapping(SourceConstructFlags.UnionCase, 4)]
            public static Msg PickDownloadFolder { get; } = new Case(Tags.PickDownloadFolder);

            [CompilationMapping(SourceConstructFlags.UnionCase, 5)]
            public static Msg NewDownloadFolderPicked(FSharpOption<string> item) => new DownloadFolderPicked(item);

            [CompilationMapping(SourceConstructFlags.UnionCase, 6)]
            public static Msg NewRemoveDrive(MountedFileSystemInfo item) => new RemoveDrive(item);

            [CompilationMapping(SourceConstructFlags.UnionCase, 7)]
            public static Msg NewUseNativeChanged(bool item) => new UseNativeChanged(item);

            [CompilationMapping(SourceConstructFlags.UnionCase, 8)]
            public static Msg NewDevSettingsChanged(bool item) => new DevSettingsChanged(item);

            [CompilationMapping(SourceConstructFlags.UnionCase, 9)]
            public static Msg NewDevSettingsServerChanged(string item) => new DevSettingsServerChanged(item);

            [CompilationMapping(SourceConstructFlags.UnionCase, 10)]
            public static Msg NewDevSettingsChunkSizeChanged(string item) => new DevSettingsChunkSizeChanged(item);

            [Serializable]
            internal sealed class Case : Msg
            {
                internal Case(int tag) : base(tag)
                {
                }
            }

            [Serializable]
            public sealed class ShowErrorMessage : Msg
            {
                internal ShowErrorMessage(string item) : base(Tags.ShowErrorMessage)
                {
                    Item = item;
                }

                [CompilationMapping(SourceConstructFlags.Field, 0, 0)]
                public string Item { get; }
            }

            [Serializable]
            public sealed class Loaded : Msg
            {
                internal Loaded(MountedFileSystemInfo[] item1, string item2) : base(Tags.Loaded)
                {
                    Item1 = item1;
                    Item2 = item2;
                }

                [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
                public MountedFileSystemInfo[] Item1 { get; }

                [CompilationMapping(SourceConstructFlags.Field, 1, 1)]
                public string Item2 { get; }
            }

            [Serializable]
            public sealed class NameChanged : Msg
            {
                internal NameChanged(string item) : base(Tags.NameChanged)
                {
                    Item = item;
                }

                [CompilationMapping(SourceConstructFlags.Field, 2, 0)]
                public string Item { get; }
            }

            [Serializable]
            public sealed class SetTheme : Msg
            {
                internal SetTheme(CoreTypes.Theme item) : base(Tags.SetTheme)
                {
                    Item = item;
                }

                [CompilationMapping(SourceConstructFlags.Field, 3, 0)]
                public CoreTypes.Theme Item { get; }
            }

            [Serializable]
            public sealed class DownloadFolderPicked : Msg
            {
                internal DownloadFolderPicked(FSharpOption<string> item) : base(Tags.DownloadFolderPicked)
                {
                    Item = item;
                }

                [CompilationMapping(SourceConstructFlags.Field, 5, 0)]
                public FSharpOption<string> Item { get; }
            }

            [Serializable]
            public sealed class RemoveDrive : Msg
            {
                internal RemoveDrive(MountedFileSystemInfo item) : base(Tags.RemoveDrive)
                {
                    Item = item;
                }

                [CompilationMapping(SourceConstructFlags.Field, 6, 0)]
                public MountedFileSystemInfo Item { get; }
            }

            [Serializable]
            public sealed class UseNativeChanged : Msg
            {
                internal UseNativeChanged(bool item) : base(Tags.UseNativeChanged)
                {
                    Item = item;
                }

                [CompilationMapping(SourceConstructFlags.Field, 7, 0)]
                public bool Item { get; }
            }

            [Serializable]
            public sealed class DevSettingsChanged : Msg
            {
                internal DevSettingsChanged(bool item) : base(Tags.DevSettingsChanged)
                {
                    Item = item;
                }

                [CompilationMapping(SourceConstructFlags.Field, 8, 0)]
                public bool Item { get; }
            }

            [Serializable]
            public sealed class DevSettingsServerChanged : Msg
            {
                internal DevSettingsServerChanged(string item) : base(Tags.DevSettingsServerChanged)
                {
                    Item = item;
                }

                [CompilationMapping(SourceConstructFlags.Field, 9, 0)]
                public string Item { get; }
            }

            [Serializable]
            public sealed class DevSettingsChunkSizeChanged : Msg
            {
                internal DevSettingsChunkSizeChanged(string item) : base(Tags.DevSettingsChunkSizeChanged)
                {
                    Item = item;
                }

                [CompilationMapping(SourceConstructFlags.Field, 10, 0)]
                public string Item { get; }
            }
        }
    }
}
