using System;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Shared;

namespace Urls
{
    public static class Global
    {
        /// <summary>
        /// The pages of the app, one case per page; the shell's sidebar entries and the router's
        /// history name them. A page added later is one more case here.
        /// </summary>
        [Serializable]
        [CompilationMapping(SourceConstructFlags.SumType)]
        public class Url : FSharpShape
        {
            public static class Tags
            {
                public const int Login = 0;
                public const int Files = 1;
                public const int Downloads = 2;
                public const int Settings = 3;
                public const int Preview = 4;
            }

            internal Url(int tag)
            {
                Tag = tag;
            }

            public int Tag { get; }

            [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
            public static Url Login { get; } = new Url(Tags.Login);

            [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
            public static Url Files { get; } = new Url(Tags.Files);

            [CompilationMapping(SourceConstructFlags.UnionCase, 2)]
            public static Url Downloads { get; } = new Url(Tags.Downloads);

            [CompilationMapping(SourceConstructFlags.UnionCase, 3)]
            public static Url Settings { get; } = new Url(Tags.Settings);

            /// <summary>The preview of a file, shown from the files.</summary>
            [CompilationMapping(SourceConstructFlags.UnionCase, 4)]
            public static Url Preview { get; } = new Url(Tags.Preview);
        }

        /// <summary>The url as the router keeps it: its path segments ("downloads" for Downloads).</summary>
        public static FSharpList<string> segments(Url url) =>
            FSharpList<string>.Cons(Microsoft.FSharp.Reflection.FSharpValue.GetUnionFields(url, typeof(Url), null).Item1.Name.ToLowerInvariant(), FSharpList<string>.Empty);
    }
}

namespace Feliz
{
    /// <summary>
    /// The app's router: the history of the urls shown, newest first, each as its path segments
    /// and its query pairs.
    /// </summary>
    public static class Router
    {
        public static FSharpList<Tuple<FSharpList<string>, FSharpList<Tuple<string, string>>>> urlHistory { get; set; } =
            FSharpList<Tuple<FSharpList<string>, FSharpList<Tuple<string, string>>>>.Empty;

        /// <summary>The segments of the url shown now; empty before the first navigation.</summary>
        public static FSharpList<string> currentUrl() =>
            urlHistory.IsEmpty ? FSharpList<string>.Empty : urlHistory.Head.Item1;

        /// <summary>True when there is a url to go back to.</summary>
        public static bool hasHistory() => urlHistory.Length > 1;

        /// <summary>Makes the segments the current url, the one before it stays in the history.</summary>
        public static void navigate(FSharpList<string> segments)
        {
            urlHistory = FSharpList<Tuple<FSharpList<string>, FSharpList<Tuple<string, string>>>>.Cons(
                new Tuple<FSharpList<string>, FSharpList<Tuple<string, string>>>(segments, FSharpList<Tuple<string, string>>.Empty), urlHistory);
        }
    }
}

/// <summary>The app's model and messages: the url shown and each page's own model and messages.</summary>
public static class Types
{
    /// <summary>
    /// fvl is the url shown; a page's model sits in a field of its own (the Login page's in
    /// Login), so a page added later is one more field.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class Model : FSharpShape
    {
        public Model(Urls.Global.Url fvl, Pages.Login.Types.Model login,
            Pages.Files.Types.Model files,
            Pages.Preview.Types.Model preview,
            Pages.Downloads.Types.Model downloads,
            Pages.Settings.Types.Model settings)
        {
            this.fvl = fvl;
            Login = login;
            Files = files;
            Preview = preview;
            Downloads = downloads;
            Settings = settings;
        }

        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public Urls.Global.Url fvl { get; }

        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public Pages.Login.Types.Model Login { get; }

        /// <summary>The Files page's model.</summary>
        [CompilationMapping(SourceConstructFlags.Field, 2)]
        public Pages.Files.Types.Model Files { get; }

        /// <summary>The Preview page's model; null until a file is first previewed.</summary>
        [CompilationMapping(SourceConstructFlags.Field, 3)]
        public Pages.Preview.Types.Model Preview { get; }

        /// <summary>The Downloads page's model.</summary>
        [CompilationMapping(SourceConstructFlags.Field, 4)]
        public Pages.Downloads.Types.Model Downloads { get; }

        /// <summary>The Settings page's model; null until the page is first shown.</summary>
        [CompilationMapping(SourceConstructFlags.Field, 5)]
        public Pages.Settings.Types.Model Settings { get; }
    }

    /// <summary>
    /// UrlChanged shows another page; LoginMsg carries a message of the Login page (a page added
    /// later gets a case like it); CoreChanged tells that the core's model changed, so the view is
    /// made again from it.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public abstract class Msg : FSharpShape
    {
        public static class Tags
        {
            public const int UrlChanged = 0;
            public const int LoginMsg = 1;
            public const int CoreChanged = 2;
            public const int FilesMsg = 3;
            public const int PreviewMsg = 4;
            public const int DownloadsMsg = 5;
            public const int SettingsMsg = 6;
        }

        internal Msg(int tag)
        {
            Tag = tag;
        }

        public int Tag { get; }

        [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
        public static Msg NewUrlChanged(Urls.Global.Url item) => new UrlChanged(item);

        [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
        public static Msg NewLoginMsg(Pages.Login.Types.Msg item) => new LoginMsg(item);

        [CompilationMapping(SourceConstructFlags.UnionCase, 2)]
        public static Msg CoreChanged { get; } = new _CoreChanged();

        [CompilationMapping(SourceConstructFlags.UnionCase, 3)]
        public static Msg NewFilesMsg(Pages.Files.Types.Msg item) => new FilesMsg(item);

        [CompilationMapping(SourceConstructFlags.UnionCase, 4)]
        public static Msg NewPreviewMsg(Pages.Preview.Types.Msg item) => new PreviewMsg(item);

        [CompilationMapping(SourceConstructFlags.UnionCase, 5)]
        public static Msg NewDownloadsMsg(Pages.Downloads.Types.Msg item) => new DownloadsMsg(item);

        [CompilationMapping(SourceConstructFlags.UnionCase, 6)]
        public static Msg NewSettingsMsg(Pages.Settings.Types.Msg item) => new SettingsMsg(item);

        [Serializable]
        public sealed class UrlChanged : Msg
        {
            internal UrlChanged(Urls.Global.Url item) : base(Tags.UrlChanged)
            {
                Item = item;
            }

            [CompilationMapping(SourceConstructFlags.Field, 0, 0)]
            public Urls.Global.Url Item { get; }
        }

        [Serializable]
        public sealed class LoginMsg : Msg
        {
            internal LoginMsg(Pages.Login.Types.Msg item) : base(Tags.LoginMsg)
            {
                Item = item;
            }

            [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
            public Pages.Login.Types.Msg Item { get; }
        }

        [Serializable]
        internal sealed class _CoreChanged : Msg
        {
            internal _CoreChanged() : base(Tags.CoreChanged)
            {
            }
        }

        [Serializable]
        public sealed class FilesMsg : Msg
        {
            internal FilesMsg(Pages.Files.Types.Msg item) : base(Tags.FilesMsg)
            {
                Item = item;
            }

            [CompilationMapping(SourceConstructFlags.Field, 3, 0)]
            public Pages.Files.Types.Msg Item { get; }
        }

        [Serializable]
        public sealed class PreviewMsg : Msg
        {
            internal PreviewMsg(Pages.Preview.Types.Msg item) : base(Tags.PreviewMsg)
            {
                Item = item;
            }

            [CompilationMapping(SourceConstructFlags.Field, 4, 0)]
            public Pages.Preview.Types.Msg Item { get; }
        }

        [Serializable]
        public sealed class DownloadsMsg : Msg
        {
            internal DownloadsMsg(Pages.Downloads.Types.Msg item) : base(Tags.DownloadsMsg)
            {
                Item = item;
            }

            [CompilationMapping(SourceConstructFlags.Field, 5, 0)]
            public Pages.Downloads.Types.Msg Item { get; }
        }

        [Serializable]
        public sealed class SettingsMsg : Msg
        {
            internal SettingsMsg(Pages.Settings.Types.Msg item) : base(Tags.SettingsMsg)
            {
                Item = item;
            }

            [CompilationMapping(SourceConstructFlags.Field, 6, 0)]
            public Pages.Settings.Types.Msg Item { get; }
        }
    }
}
