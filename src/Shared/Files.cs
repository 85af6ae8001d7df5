using System;
using Microsoft.FSharp.Core;

namespace Shared
{
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class FileMetaData : FSharpShape
    {
        public FileMetaData(string name, long size, string mimeType, DateTime lastModified)
        {
            Name = name;
            Size = size;
            MimeType = mimeType;
            LastModified = lastModified;
        }

        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public string Name { get; }

        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public long Size { get; }

        [CompilationMapping(SourceConstructFlags.Field, 2)]
        public string MimeType { get; }

        [CompilationMapping(SourceConstructFlags.Field, 3)]
        public DateTime LastModified { get; }
    }

    /// <summary>What a path holds: a folder, or a file with its metadata.</summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public class EntryMetadata : FSharpShape
    {
        public static class Tags
        {
            public const int Folder = 0;
            public const int File = 1;
        }

        internal EntryMetadata(int tag)
        {
            Tag = tag;
        }

        public int Tag { get; }

        public bool IsFolder => Tag == Tags.Folder;

        public bool IsFile => Tag == Tags.File;

        [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
        public static EntryMetadata Folder { get; } = new EntryMetadata(Tags.Folder);

        [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
        public static EntryMetadata NewFile(FileMetaData item)
        {
            return new File(item);
        }

        [Serializable]
        public sealed class File : EntryMetadata
        {
            internal File(FileMetaData item) : base(Tags.File)
            {
                Item = item;
            }

            [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
            public FileMetaData Item { get; }
        }
    }

    /// <summary>The kind of an application file, for the preview.</summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public class ApplicationType : FSharpShape
    {
        public static class Tags
        {
            public const int Pdf = 0;
            public const int Other = 1;
        }

        internal ApplicationType(int tag)
        {
            Tag = tag;
        }

        public int Tag { get; }

        public bool IsPdf => Tag == Tags.Pdf;

        [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
        public static ApplicationType Pdf { get; } = new ApplicationType(Tags.Pdf);

        [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
        public static ApplicationType Other { get; } = new ApplicationType(Tags.Other);
    }

    /// <summary>What a file shows as; each case is its own class, as the type patterns read them.</summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public abstract class FileType : FSharpShape
    {
        public static class Tags
        {
            public const int HEIC = 0;
            public const int Photo = 1;
            public const int Document = 2;
            public const int Text = 3;
            public const int Video = 4;
            public const int Audio = 5;
            public const int Application = 6;
        }

        private FileType(int tag)
        {
            Tag = tag;
        }

        public int Tag { get; }

        public bool IsText => Tag == Tags.Text;

        public bool IsVideo => Tag == Tags.Video;

        public bool IsAudio => Tag == Tags.Audio;

        public bool IsImage => Tag == Tags.Photo || Tag == Tags.HEIC;

        [Serializable]
        public sealed class HEIC : FileType { public HEIC() : base(Tags.HEIC) { } }

        [Serializable]
        public sealed class Photo : FileType { public Photo() : base(Tags.Photo) { } }

        [Serializable]
        public sealed class Document : FileType { public Document() : base(Tags.Document) { } }

        [Serializable]
        public sealed class Text : FileType { public Text() : base(Tags.Text) { } }

        [Serializable]
        public sealed class Video : FileType { public Video() : base(Tags.Video) { } }

        [Serializable]
        public sealed class Audio : FileType { public Audio() : base(Tags.Audio) { } }

        [Serializable]
        public sealed class Application : FileType
        {
            public Application(ApplicationType item) : base(Tags.Application)
            {
                Item = item;
            }

            [CompilationMapping(SourceConstructFlags.Field, 6, 0)]
            public ApplicationType Item { get; }
        }
    }
}
