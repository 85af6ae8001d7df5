/*
 * Builds one horizontal share-list row for a member: a name label followed by whatever permission
 * content the member's state selects. Enter, leave and down mouse handlers carry the member and
 * route events through msgMap into the caller's message type. The row is returned wrapped as a
 * stack layout item for a parent list.
 */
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
using Library.Eto;
using static Fabulous.Eto.StackLayout;
using static Fabulous.Eto.Control;
// ReSharper disable FunctionNeverReturns

namespace Widgets.Share;

// ReSharper disable UnassignedGetOnlyAutoProperty
// ReSharper disable once ClassCanBeSealed.Global
public static partial class View
{
    internal static WidgetBuilder<TMsg, IStackLayoutItem> CreateShareMemberItem<TMsg>(FSharpFunc<Types.Msg, TMsg> msgMap,
        Shared.ShareMember shareMember)
    {
        // Role choices for the picker as name/value pairs; Editor's value is 15 | 16, which is 31.
        var roles = ListModule.OfSeq(new List<Tuple<string, long>>
        {
            new("Restricted", 0),
            new("Viewer", 1),
            new("Editor", 15 | 16),
        });

        // A Permissions value of -1 yields empty content, so the row shows only the name.
        // Otherwise this device's own row gets the self marker instead of a picker.
        // LoginToken is null-checked before reading its DeviceId, so with no login every member
        // gets the picker.
        var permissionContent = shareMember.Permissions != -1
            ? Helper.coreClient.Model.ddo != null &&
              shareMember.Member.Id == Helper.coreClient.Model.ddo.Value.DeviceId
                ? CreateSelfContent<TMsg>(null)
                : CreateShareDropDown(msgMap, shareMember, roles, null)
            : new Content<TMsg>(MutStackArray1.T<Widget>.Empty);

        // Label fixed at 32 high; its enter and leave handlers capture this member so events
        // identify the row.
        var label = Fabulous.Eto.View.Label<TMsg>(shareMember.Member.DisplayName, null, TextAlignment.Right, null, null, null, null, null)
            .AddScalar(MouseEnter.WithValue(new MouseEnterHandler<TMsg>(msgMap, shareMember)))
            .AddScalar(MouseLeave.WithValue(new MouseLeaveHandler<TMsg>(msgMap, shareMember)))
            .AddScalar(Height.WithValue(32));
        // The label becomes the row's first child, horizontally centred, compiled into a one-slot
        // array so permission widgets can be appended after it.
        var children = MutStackArray1.T<Widget>.NewOne(Fabulous.Eto.StackLayoutItem.Create<TMsg>(FSharpOption<WidgetBuilder<TMsg, ILabel>>.Some(label),
            HorizontalAlignment.Center, null, true).Compile());
        // combineMut puts the label first and the permission widgets after it; empty content
        // leaves a label-only row. MouseDown sits on the whole row.
        var row = new CollectionBuilder<TMsg, IStackLayout, IControl>(Fabulous.Eto.StackLayout.WidgetKey, StackList.StackList<ScalarAttribute>.empty(), Items)
            .Run(new Content<TMsg>(MutStackArray1.combineMut(ref children, permissionContent.Widgets)))
            .AddScalar(Fabulous.Eto.StackLayout.Orientation.WithValue(Eto.Forms.Orientation.Horizontal))
            .AddScalar(Spacing.WithValue(20))
            .AddScalar(VerticalContentAlignment.WithValue(Eto.Forms.VerticalAlignment.Top))
            .AddScalar(MouseDown.WithValue(new MouseDownHandler<TMsg>(msgMap, shareMember)));
        // Wraps the finished row as an item for the enclosing stack layout.
        return Fabulous.Eto.StackLayoutItem.Create<TMsg>(FSharpOption<WidgetBuilder<TMsg, IStackLayout>>.Some(row), null, null, true);
    }
}
