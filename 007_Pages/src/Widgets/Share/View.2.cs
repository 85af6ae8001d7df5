using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Timers;
using Eto.Drawing;
using Eto.Forms;
using Fabulous;
using Fabulous.Eto;
using Fabulous.StackAllocatedCollections;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Widgets.User;
using static Fabulous.Eto.StackLayout;
using static Fabulous.Eto.TabControl;
using static Fabulous.Eto.Control;
using static Fabulous.Eto.StackLayoutItem;
using static Fabulous.Eto.Font;
using static Fabulous.Eto.ImageProvider;
using static Fabulous.Eto.SeparatorLine;
using static Fabulous.Eto.Panel;
// ReSharper disable FunctionNeverReturns

namespace Widgets.Share;

// ReSharper disable UnassignedGetOnlyAutoProperty
// ReSharper disable once ClassCanBeSealed.Global
public static partial class View
{
    internal static WidgetBuilder<TMsg, IStackLayoutItem> CreateShareMemberItem<TMsg>(FSharpFunc<Types.Msg, TMsg> msgMap,
        Shared.ShareMember shareMember)
    {
        // Editor's value is 15 | 16 = 31, the bits of 15 plus bit 16. Viewer is 1 and Restricted
        // is 0.
        var roles = ListModule.OfSeq(new List<Tuple<string, long>>
        {
            new("Restricted", 0),
            new("Viewer", 1),
            new("Editor", 15 | 16),
        });

        // A Permissions value of -1 yields empty content, so the row shows only the name.
        // Otherwise the signed-in user's own row gets the self marker instead of a picker.
        // LoginToken is null-checked before reading its DeviceId, so with no login every member
        // gets the picker.
        var permissionContent = shareMember.Permissions != -1
            ? Helper.coreClient.Model.LoginToken != null &&
              shareMember.Member.Id == Helper.coreClient.Model.LoginToken.Value.DeviceId
                ? CreateSelfContent<TMsg>(null)
                : CreateShareDropDown(msgMap, shareMember, roles, null)
            : new Content<TMsg>(MutStackArray1.T<Widget>.Empty);

        // The click handler sits on the whole row, while hover enter and leave sit only on the
        // name label.
        return StackLayoutItem(
            Expand(),
            StackLayout(
                Orientation(Orientation.Horizontal),
                Spacing(20),
                VerticalContentAlignment(VerticalAlignment.Top),
                MouseDown(new MouseDownHandler<TMsg>(msgMap, shareMember)),
                Children(
                    StackLayoutItem(
                        HorizontalAlignment(HorizontalAlignment.Center),
                        Expand(),
                        Label(
                            Text(shareMember.Member.DisplayName),
                            TextAlignment(TextAlignment.Right),
                            MouseEnter(new MouseEnterHandler<TMsg>(msgMap, shareMember)),
                            MouseLeave(new MouseLeaveHandler<TMsg>(msgMap, shareMember)),
                            Height(32))),
                    permissionContent)));
    }
}
