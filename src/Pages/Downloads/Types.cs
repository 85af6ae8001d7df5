using System;
using Microsoft.FSharp.Core;
using Shared;
using DownloadState = Services.DownloadManager.Types.DownloadState;

namespace Pages.Downloads
{
    public static class Types
    {
        /// <summary>
        /// One download as its row shows it: its id in the download client, its name, where it is
        /// copied to, the bytes copied of the total and its state.
        /// </summary>
        [Serializable]
        [CompilationMapping(SourceConstructFlags.RecordType)]
        public sealed class RowData : FSharpShape
        {
            public RowData(Guid id, string name, string copyTo, long bytesCopied, long totalBytes, DownloadState state)
            {
                Id = id;
                Name = name;
                CopyTo = copyTo;
                BytesCopied = bytesCopied;
                TotalBytes = totalBytes;
                State = state;
            }

            [CompilationMapping(SourceConstructFlags.Field, 0)]
            public Guid Id { get; }

            [CompilationMapping(SourceConstructFlags.Field, 1)]
            public string Name { get; }

            [CompilationMapping(SourceConstructFlags.Field, 2)]
            public string CopyTo { get; }

            [CompilationMapping(SourceConstructFlags.Field, 3)]
            public long BytesCopied { get; }

            [CompilationMapping(SourceConstructFlags.Field, 4)]
            public long TotalBytes { get; }

            [CompilationMapping(SourceConstructFlags.Field, 5)]
            public DownloadState State { get; }
        }

        /// <summary>Rows: the download client's downloads, the newest first.</summary>
        [Serializable]
        [CompilationMapping(SourceConstructFlags.RecordType)]
        public sealed class Model : FSharpShape
        {
            public Model(RowData[] rows)
            {
                Rows = rows;
            }

            [CompilationMapping(SourceConstructFlags.Field, 0)]
            public RowData[] Rows { get; }
        }

        /// <summary>
        /// DownloadsChanged: the download client's model changed; Pause and Resume: a row's
        /// buttons; ShowDownloadLocationModal: a row's location button, whose folder comes back as
        /// LocationPicked.
        /// </summary>
        [Serializable]
        [CompilationMapping(SourceConstructFlags.SumType)]
        public abstract class Msg : FSharpShape
        {
            public static class Tags
            {
                public const int DownloadsChanged = 0;
                public const int Pause = 1;
                public const int Resume = 2;
                public const int ShowDownloadLocationModal = 3;
                public const int LocationPicked = 4;
            }

            internal Msg(int tag)
            {
                Tag = tag;
            }

            public int Tag { get; }

            [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
            public static Msg DownloadsChanged { get; } = new Case(Tags.DownloadsChanged);

            [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
            public static Msg NewPause(Guid item) => new Pause(item);

            [CompilationMapping(SourceConstructFlags.UnionCase, 2)]
            public static Msg NewResume(Guid item) => new Resume(item);

            [CompilationMapping(SourceConstructFlags.UnionCase, 3)]
            public static Msg NewShowDownloadLocationModal(RowData item) => new ShowDownloadLocationModal(item);

            [CompilationMapping(SourceConstructFlags.UnionCase, 4)]
            public static Msg NewLocationPicked(RowData item1, FSharpOption<string> item2) => new LocationPicked(item1, item2);

            [Serializable]
            internal sealed class Case : Msg
            {
                internal Case(int tag) : base(tag)
                {
                }
            }

            [Serializable]
            public sealed class Pause : Msg
            {
                internal Pause(Guid item) : base(Tags.Pause)
                {
                    Item = item;
                }

                [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
                public Guid Item { get; }
            }

            [Serializable]
            public sealed class Resume : Msg
            {
                internal Resume(Guid item) : base(Tags.Resume)
                {
                    Item = item;
                }

                [CompilationMapping(SourceConstructFlags.Field, 2, 0)]
                public Guid Item { get; }
            }

            [Serializable]
            public sealed class ShowDownloadLocationModal : Msg
            {
                internal ShowDownloadLocationModal(RowData item) : base(Tags.ShowDownloadLocationModal)
                {
                    Item = item;
                }

                [CompilationMapping(SourceConstructFlags.Field, 3, 0)]
                public RowData Item { get; }
            }

            [Serializable]
            public sealed class LocationPicked : Msg
            {
                internal LocationPicked(RowData item1, FSharpOption<string> item2) : base(Tags.LocationPicked)
                {
                    Item1 = item1;
                    Item2 = item2;
                }

                [CompilationMapping(SourceConstructFlags.Field, 4, 0)]
                public RowData Item1 { get; }

                [CompilationMapping(SourceConstructFlags.Field, 4, 1)]
                public FSharpOption<string> Item2 { get; }
            }
        }
    }
}
