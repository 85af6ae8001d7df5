using System;
using Microsoft.FSharp.Core;
using Shared;

namespace Pages.Preview
{
    public static class Types
    {
        /// <summary>
        /// What the page shows of the file: its bytes (a text), a stream to read (an image), or
        /// nothing yet or at all.
        /// </summary>
        [Serializable]
        [CompilationMapping(SourceConstructFlags.SumType)]
        public abstract class Preview : FSharpShape
        {
            public static class Tags
            {
                public const int Raw = 0;
                public const int Streamable = 1;
                public const int NotLoaded = 2;
            }

            internal Preview(int tag)
            {
                Tag = tag;
            }

            public int Tag { get; }

            [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
            public static Preview NewRaw(byte[] item) => new Raw(item);

            [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
            public static Preview NewStreamable(WelsaRen.Streams.IStream item) => new Streamable(item);

            [CompilationMapping(SourceConstructFlags.UnionCase, 2)]
            public static Preview NotLoaded { get; } = new Case(Tags.NotLoaded);

            [Serializable]
            internal sealed class Case : Preview
            {
                internal Case(int tag) : base(tag)
                {
                }
            }

            [Serializable]
            public sealed class Raw : Preview
            {
                internal Raw(byte[] item) : base(Tags.Raw)
                {
                    this.item = item;
                }

                [CompilationMapping(SourceConstructFlags.Field, 0, 0)]
                public byte[] item { get; }
            }

            [Serializable]
            public sealed class Streamable : Preview
            {
                internal Streamable(WelsaRen.Streams.IStream item) : base(Tags.Streamable)
                {
                    this.item = item;
                }

                [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
                public WelsaRen.Streams.IStream item { get; }
            }
        }

        /// <summary>
        /// hoh: the file's path in the core's file system; hol: the preview is still being made
        /// (no download meanwhile); FileType: what the file is, from its MIME type; Preview: what
        /// was read of it; Loading: the file is being read, the spinner shows.
        /// </summary>
        [Serializable]
        [CompilationMapping(SourceConstructFlags.RecordType)]
        public sealed class Model : FSharpShape
        {
            public Model(string hoh, bool hol, FileType fileType, Preview preview, bool loading)
            {
                this.hoh = hoh;
                this.hol = hol;
                FileType = fileType;
                Preview = preview;
                Loading = loading;
            }

            [CompilationMapping(SourceConstructFlags.Field, 0)]
            public string hoh { get; }

            [CompilationMapping(SourceConstructFlags.Field, 1)]
            public bool hol { get; }

            [CompilationMapping(SourceConstructFlags.Field, 2)]
            public FileType FileType { get; }

            [CompilationMapping(SourceConstructFlags.Field, 3)]
            public Preview Preview { get; }

            [CompilationMapping(SourceConstructFlags.Field, 4)]
            public bool Loading { get; }
        }

        /// <summary>
        /// Download_StopDownload: the file is downloaded (File menu, the fallback's button); Open:
        /// opened with the device's own program; Back: the page before is shown again; Loaded,
        /// LoadFailed: what reading the file ended with.
        /// </summary>
        [Serializable]
        [CompilationMapping(SourceConstructFlags.SumType)]
        public abstract class Msg : FSharpShape
        {
            public static class Tags
            {
                public const int Download_StopDownload = 0;
                public const int Open = 1;
                public const int Back = 2;
                public const int Loaded = 3;
                public const int LoadFailed = 4;
            }

            internal Msg(int tag)
            {
                Tag = tag;
            }

            public int Tag { get; }

            [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
            public static Msg Download_StopDownload { get; } = new Case(Tags.Download_StopDownload);

            [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
            public static Msg Open { get; } = new Case(Tags.Open);

            [CompilationMapping(SourceConstructFlags.UnionCase, 2)]
            public static Msg Back { get; } = new Case(Tags.Back);

            [CompilationMapping(SourceConstructFlags.UnionCase, 3)]
            public static Msg NewLoaded(Preview item) => new Loaded(item);

            [CompilationMapping(SourceConstructFlags.UnionCase, 4)]
            public static Msg NewLoadFailed(string item) => new LoadFailed(item);

            [Serializable]
            internal sealed class Case : Msg
            {
                internal Case(int tag) : base(tag)
                {
                }
            }

            [Serializable]
            public sealed class Loaded : Msg
            {
                internal Loaded(Preview item) : base(Tags.Loaded)
                {
                    Item = item;
                }

                [CompilationMapping(SourceConstructFlags.Field, 3, 0)]
                public Preview Item { get; }
            }

            [Serializable]
            public sealed class LoadFailed : Msg
            {
                internal LoadFailed(string item) : base(Tags.LoadFailed)
                {
                    Item = item;
                }

                [CompilationMapping(SourceConstructFlags.Field, 4, 0)]
                public string Item { get; }
            }
        }
    }
}
