using System;
using Microsoft.FSharp.Core;
using Shared;
using Entry = System.Tuple<string, Shared.EntryMetadata>;

namespace Pages.Files
{
    public static class Types
    {
        /// <summary>
        /// Path: the folder shown (a path of the core's file system, "/" at the top); Entries: its
        /// entries as the core lists them; Loading: a listing or an action runs, the spinner shows;
        /// InfoMessages: what went wrong, shown above the list; Share: the Share widget of a path
        /// shared, shown in place of the list while open.
        /// </summary>
        [Serializable]
        [CompilationMapping(SourceConstructFlags.RecordType)]
        public sealed class Model : FSharpShape
        {
            public Model(string path, Entry[] entries, bool loading, string[] infoMessages, FSharpOption<Widgets.Share.Types.Model> share)
            {
                Path = path;
                Entries = entries;
                Loading = loading;
                InfoMessages = infoMessages;
                Share = share;
            }

            [CompilationMapping(SourceConstructFlags.Field, 0)]
            public string Path { get; }

            [CompilationMapping(SourceConstructFlags.Field, 1)]
            public Entry[] Entries { get; }

            [CompilationMapping(SourceConstructFlags.Field, 2)]
            public bool Loading { get; }

            [CompilationMapping(SourceConstructFlags.Field, 3)]
            public string[] InfoMessages { get; }

            [CompilationMapping(SourceConstructFlags.Field, 4)]
            public FSharpOption<Widgets.Share.Types.Model> Share { get; }
        }

        /// <summary>
        /// Refresh: the refresh icon (the core looks at its devices and shares again, then the
        /// folder is listed again); OpenFolder, Up: another folder; EntriesLoaded, Failed: what a
        /// listing or an action ended with; OpenFile: a file's name clicked (the app shows its
        /// preview); Download, Share, Delete: a row's actions; ShareMade: the share made for a path;
        /// ShareMsg: a message of the Share widget; Upload, NewFolder: the File menu; Changed: an
        /// action changed the folder, so it is listed again.
        /// </summary>
        [Serializable]
        [CompilationMapping(SourceConstructFlags.SumType)]
        public abstract class Msg : FSharpShape
        {
            public static class Tags
            {
                public const int Refresh = 0;
                public const int OpenFolder = 1;
                public const int Up = 2;
                public const int EntriesLoaded = 3;
                public const int Failed = 4;
                public const int OpenFile = 5;
                public const int Download = 6;
                public const int Share = 7;
                public const int ShareMade = 8;
                public const int ShareMsg = 9;
                public const int Delete = 10;
                public const int Upload = 11;
                public const int NewFolder = 12;
                public const int Changed = 13;
            }

            internal Msg(int tag)
            {
                Tag = tag;
            }

            public int Tag { get; }

            [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
            public static Msg Refresh { get; } = new Case(Tags.Refresh);

            [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
            public static Msg NewOpenFolder(string item) => new OpenFolder(item);

            [CompilationMapping(SourceConstructFlags.UnionCase, 2)]
            public static Msg Up { get; } = new Case(Tags.Up);

            [CompilationMapping(SourceConstructFlags.UnionCase, 3)]
            public static Msg NewEntriesLoaded(string item1, Entry[] item2) => new EntriesLoaded(item1, item2);

            [CompilationMapping(SourceConstructFlags.UnionCase, 4)]
            public static Msg NewFailed(string item) => new Failed(item);

            [CompilationMapping(SourceConstructFlags.UnionCase, 5)]
            public static Msg NewOpenFile(string item) => new OpenFile(item);

            [CompilationMapping(SourceConstructFlags.UnionCase, 6)]
            public static Msg NewDownload(string item) => new Download(item);

            [CompilationMapping(SourceConstructFlags.UnionCase, 7)]
            public static Msg NewShare(string item) => new Share(item);

            [CompilationMapping(SourceConstructFlags.UnionCase, 8)]
            public static Msg NewShareMade(Widgets.Share.Types.Model item) => new ShareMade(item);

            [CompilationMapping(SourceConstructFlags.UnionCase, 9)]
            public static Msg NewShareMsg(Widgets.Share.Types.Msg item) => new ShareMsg(item);

            [CompilationMapping(SourceConstructFlags.UnionCase, 10)]
            public static Msg NewDelete(string item) => new Delete(item);

            [CompilationMapping(SourceConstructFlags.UnionCase, 11)]
            public static Msg Upload { get; } = new Case(Tags.Upload);

            [CompilationMapping(SourceConstructFlags.UnionCase, 12)]
            public static Msg NewFolder { get; } = new Case(Tags.NewFolder);

            [CompilationMapping(SourceConstructFlags.UnionCase, 13)]
            public static Msg Changed { get; } = new Case(Tags.Changed);

            [Serializable]
            internal sealed class Case : Msg
            {
                internal Case(int tag) : base(tag)
                {
                }
            }

            [Serializable]
            public sealed class OpenFolder : Msg
            {
                internal OpenFolder(string item) : base(Tags.OpenFolder)
                {
                    Item = item;
                }

                [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
                public string Item { get; }
            }

            [Serializable]
            public sealed class EntriesLoaded : Msg
            {
                internal EntriesLoaded(string item1, Entry[] item2) : base(Tags.EntriesLoaded)
                {
                    Item1 = item1;
                    Item2 = item2;
                }

                [CompilationMapping(SourceConstructFlags.Field, 3, 0)]
                public string Item1 { get; }

                [CompilationMapping(SourceConstructFlags.Field, 3, 1)]
                public Entry[] Item2 { get; }
            }

            [Serializable]
            public sealed class Failed : Msg
            {
                internal Failed(string item) : base(Tags.Failed)
                {
                    Item = item;
                }

                [CompilationMapping(SourceConstructFlags.Field, 4, 0)]
                public string Item { get; }
            }

            [Serializable]
            public sealed class OpenFile : Msg
            {
                internal OpenFile(string item) : base(Tags.OpenFile)
                {
                    Item = item;
                }

                [CompilationMapping(SourceConstructFlags.Field, 5, 0)]
                public string Item { get; }
            }

            [Serializable]
            public sealed class Download : Msg
            {
                internal Download(string item) : base(Tags.Download)
                {
                    Item = item;
                }

                [CompilationMapping(SourceConstructFlags.Field, 6, 0)]
                public string Item { get; }
            }

            [Serializable]
            public sealed class Share : Msg
            {
                internal Share(string item) : base(Tags.Share)
                {
                    Item = item;
                }

                [CompilationMapping(SourceConstructFlags.Field, 7, 0)]
                public string Item { get; }
            }

            [Serializable]
            public sealed class ShareMade : Msg
            {
                internal ShareMade(Widgets.Share.Types.Model item) : base(Tags.ShareMade)
                {
                    Item = item;
                }

                [CompilationMapping(SourceConstructFlags.Field, 8, 0)]
                public Widgets.Share.Types.Model Item { get; }
            }

            [Serializable]
            public sealed class ShareMsg : Msg
            {
                internal ShareMsg(Widgets.Share.Types.Msg item) : base(Tags.ShareMsg)
                {
                    Item = item;
                }

                [CompilationMapping(SourceConstructFlags.Field, 9, 0)]
                public Widgets.Share.Types.Msg Item { get; }
            }

            [Serializable]
            public sealed class Delete : Msg
            {
                internal Delete(string item) : base(Tags.Delete)
                {
                    Item = item;
                }

                [CompilationMapping(SourceConstructFlags.Field, 10, 0)]
                public string Item { get; }
            }
        }
    }
}
