using System;
using Microsoft.FSharp.Core;

namespace Shared
{
    /// <summary>The icons the UI asks the icon provider for.</summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public class Icon : FSharpShape
    {
        public static class Tags
        {
            public const int Devices = 0;
            public const int Group = 1;
            public const int User = 2;
            public const int Device = 3;
            public const int Download = 4;
            public const int Settings = 5;
            public const int Refresh = 6;
            public const int Link = 7;
            public const int Close = 8;
        }

        internal Icon(int tag)
        {
            Tag = tag;
        }

        public int Tag { get; }

        [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
        public static Icon Devices { get; } = new Icon(Tags.Devices);

        [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
        public static Icon Group { get; } = new Icon(Tags.Group);

        [CompilationMapping(SourceConstructFlags.UnionCase, 2)]
        public static Icon User { get; } = new Icon(Tags.User);

        [CompilationMapping(SourceConstructFlags.UnionCase, 3)]
        public static Icon NewDevice(DeviceType item) => new Device(item);

        [CompilationMapping(SourceConstructFlags.UnionCase, 4)]
        public static Icon Download { get; } = new Icon(Tags.Download);

        [CompilationMapping(SourceConstructFlags.UnionCase, 5)]
        public static Icon Settings { get; } = new Icon(Tags.Settings);

        [CompilationMapping(SourceConstructFlags.UnionCase, 6)]
        public static Icon Refresh { get; } = new Icon(Tags.Refresh);

        [CompilationMapping(SourceConstructFlags.UnionCase, 7)]
        public static Icon Link { get; } = new Icon(Tags.Link);

        [CompilationMapping(SourceConstructFlags.UnionCase, 8)]
        public static Icon Close { get; } = new Icon(Tags.Close);

        [Serializable]
        public sealed class Device : Icon
        {
            internal Device(DeviceType item) : base(Tags.Device)
            {
                Item = item;
            }

            [CompilationMapping(SourceConstructFlags.Field, 3, 0)]
            public DeviceType Item { get; }
        }
    }
}
