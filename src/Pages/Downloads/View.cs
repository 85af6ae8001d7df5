/*
 * Builds a right-aligned button for one downloads row; clicking it sends a
 * show-download-location-modal message carrying that row's data, converted by msgMap into the
 * caller's message type. The button is wrapped in a stack layout item and returned as content
 * holding that single widget.
 */
using System;
using System.Diagnostics;
using Eto.Drawing;
using Eto.Forms;
using Fabulous;
using Microsoft.FSharp.Core;
using static Pages.Downloads.Types;

namespace Pages.Downloads 
{
public static partial class View
{
    [DebuggerNonUserCode]
    internal static Content<TMsg> CreateButtonContent<TMsg>(FSharpFunc<Msg, TMsg> msgMap, RowData data, String text, Unit unitVar) {
        // Only the text and the click command are given; every other button option is passed as
        // None.
        var button = Fabulous.Eto.Button.Create<TMsg>(
        text: FSharpOption<String>.Some(text), 
        image: FSharpOption<Image>.None, 
        imagePosition: FSharpOption<ButtonImagePosition>.None, 
        minimumSize: FSharpOption<Size>.None, 
        size: FSharpOption<Size>.None, 
        width: FSharpOption<Int32>.None, 
        height: FSharpOption<Int32>.None, 
        command: FSharpOption<FSharpFunc<Eto.Forms.Button, FSharpFunc<EventArgs, TMsg>>>.Some(FSharpFunc<Eto.Forms.Button, FSharpFunc<EventArgs, TMsg>>.FromConverter(clickEvent =>
    {
        // The clicked button and event arguments are ignored, so each click sends the row data
        // captured when the content was built.
        return FSharpFunc<EventArgs, TMsg>.FromConverter(args => msgMap.Invoke(Msg.NewShowDownloadLocationModal(data)));
    })), 
        font: FSharpOption<WidgetBuilder<TMsg, Fabulous.Eto.IFont>>.None, 
        cursor: FSharpOption<WidgetBuilder<TMsg, Fabulous.Eto.ICursor>>.None);
    // Right alignment is set on the layout item, not on the button itself.
    var item = Fabulous.Eto.StackLayoutItem.Create<TMsg>(
        content: FSharpOption<WidgetBuilder<TMsg, Fabulous.Eto.IButton>>.Some(button), 
        horizontalAlignment: FSharpOption<Nullable<HorizontalAlignment>>.Some(new Nullable<HorizontalAlignment>(HorizontalAlignment.Right)), 
        verticalAlignment: FSharpOption<Nullable<VerticalAlignment>>.None, 
        expand: FSharpOption<Boolean>.None);
    // The item is compiled to a widget and stored as the one entry of the content.
    return new Content<TMsg>(Fabulous.StackAllocatedCollections.MutStackArray1.T<Widget>.NewOne(item.Compile()));
}
}
}
