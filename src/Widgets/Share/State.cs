using System;
using Library.Eto;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Shared;
using WelsaRen;
using static Widgets.Share.Types;
using Cmd = Microsoft.FSharp.Collections.FSharpList<Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.FSharpFunc<Widgets.Share.Types.Msg, Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Core.Unit>>;

namespace Widgets.Share
{
    public static class State
    {
        /// <summary>
        /// SetPermission gives the member the permission chosen and hands the share's members to
        /// the core (AddMappedPath keeps them with the share in the login token and maps the path
        /// again); the server is not told: its API has no call that changes a share's members.
        /// CopyLink puts the share's link on the clipboard. Close is the page's to handle.
        /// </summary>
        public static Tuple<Model, Cmd> update(Msg msg, Model model)
        {
            switch (msg)
            {
                case Msg.SetPermission set:
                    FSharpList<ShareMember> members = ListModule.Map(new WithPermission(set.Item1.Member.Id, set.Item2), model.Members);
                    return new Tuple<Model, Cmd>(new Model(model.Path, model.ShareId, model.Name, members),
                        FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>.Cons(new MapMembersCmd(model.ShareId, model.Path, members), Cmd.Empty));
            }
            if (msg.Tag == Msg.Tags.CopyLink)
                return new Tuple<Model, Cmd>(model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>.Cons(new CopyLinkCmd(link(model)), Cmd.Empty));
            return new Tuple<Model, Cmd>(model, Cmd.Empty);
        }

        /// <summary>The share's link: the server's address and the share's id.</summary>
        public static string link(Model model) => Config.server + "/share/" + model.ShareId;

        internal sealed class WithPermission : FSharpFunc<ShareMember, ShareMember>
        {
            public Guid memberId;
            public long permissions;

            internal WithPermission(Guid memberId, long permissions)
            {
                this.memberId = memberId;
                this.permissions = permissions;
            }

            public override ShareMember Invoke(ShareMember member) =>
                member.Member.Id == memberId ? new ShareMember(member.Member, permissions) : member;
        }

        /// <summary>The share's members as the core keeps them with the share (AddMappedPath); sends no message.</summary>
        internal sealed class MapMembersCmd : FSharpFunc<FSharpFunc<Msg, Unit>, Unit>
        {
            public Guid shareId;
            public string path;
            public FSharpList<ShareMember> members;

            internal MapMembersCmd(Guid shareId, string path, FSharpList<ShareMember> members)
            {
                this.shareId = shareId;
                this.path = path;
                this.members = members;
            }

            public override Unit Invoke(FSharpFunc<Msg, Unit> dispatch)
            {
                Helper.coreClient.Dispatch(CoreTypes.CoreMsg.NewAddMappedPath(shareId, path, members));
                return null;
            }
        }

        /// <summary>Copies the link through the clipboard of the UI dependencies; sends no message.</summary>
        internal sealed class CopyLinkCmd : FSharpFunc<FSharpFunc<Msg, Unit>, Unit>
        {
            public string link;

            internal CopyLinkCmd(string link)
            {
                this.link = link;
            }

            public override Unit Invoke(FSharpFunc<Msg, Unit> dispatch)
            {
                FSharpAsync.Start(Helper.uiDependencies.copyToClipboard.Invoke(link), null);
                return null;
            }
        }
    }
}
