using System;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Shared;

namespace Widgets.Share
{
    public static class Types
    {
        /// <summary>
        /// A share as the widget shows it: the path shared (as this device maps it), the share's
        /// id and name on the server, and its members with their permission bits.
        /// </summary>
        [Serializable]
        [CompilationMapping(SourceConstructFlags.RecordType)]
        public sealed class Model : FSharpShape
        {
            public Model(string path, Guid shareId, string name, FSharpList<ShareMember> members)
            {
                Path = path;
                ShareId = shareId;
                Name = name;
                Members = members;
            }

            [CompilationMapping(SourceConstructFlags.Field, 0)]
            public string Path { get; }

            [CompilationMapping(SourceConstructFlags.Field, 1)]
            public Guid ShareId { get; }

            [CompilationMapping(SourceConstructFlags.Field, 2)]
            public string Name { get; }

            [CompilationMapping(SourceConstructFlags.Field, 3)]
            public FSharpList<ShareMember> Members { get; }
        }

        /// <summary>
        /// SetPermission: a member's permission chosen in its drop-down; MemberClicked: a member's
        /// row clicked; CopyLink: the link icon pressed; Close: the widget is done with.
        /// </summary>
        [Serializable]
        [CompilationMapping(SourceConstructFlags.SumType)]
        public abstract class Msg : FSharpShape
        {
            public static class Tags
            {
                public const int SetPermission = 0;
                public const int MemberClicked = 1;
                public const int CopyLink = 2;
                public const int Close = 3;
            }

            internal Msg(int tag)
            {
                Tag = tag;
            }

            public int Tag { get; }

            [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
            public static Msg NewSetPermission(ShareMember item1, long item2) => new SetPermission(item1, item2);

            [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
            public static Msg NewMemberClicked(ShareMember item) => new MemberClicked(item);

            [CompilationMapping(SourceConstructFlags.UnionCase, 2)]
            public static Msg CopyLink { get; } = new Case(Tags.CopyLink);

            [CompilationMapping(SourceConstructFlags.UnionCase, 3)]
            public static Msg Close { get; } = new Case(Tags.Close);

            [Serializable]
            internal sealed class Case : Msg
            {
                internal Case(int tag) : base(tag)
                {
                }
            }

            [Serializable]
            public sealed class SetPermission : Msg
            {
                internal SetPermission(ShareMember item1, long item2) : base(Tags.SetPermission)
                {
                    Item1 = item1;
                    Item2 = item2;
                }

                [CompilationMapping(SourceConstructFlags.Field, 0, 0)]
                public ShareMember Item1 { get; }

                [CompilationMapping(SourceConstructFlags.Field, 0, 1)]
                public long Item2 { get; }
            }

            [Serializable]
            public sealed class MemberClicked : Msg
            {
                internal MemberClicked(ShareMember item) : base(Tags.MemberClicked)
                {
                    Item = item;
                }

                [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
                public ShareMember Item { get; }
            }
        }
    }
}
