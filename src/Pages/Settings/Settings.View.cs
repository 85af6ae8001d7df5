/*
 * Builds a Fabulous Eto content block for the device-name setting: the caller's name control
 * followed by a hint label, each compiled to a widget and merged in that order.
 */
namespace Pages.Settings;

using Fabulous;
using Fabulous.StackAllocatedCollections;
using Microsoft.FSharp.Core;
using static Fabulous.Eto.View;

public static partial class View
{
    /// <summary>
    /// unitVar is never read, so the result depends only on nameControl.
    /// </summary>
    internal static Content<TMsg> DeviceNameContent<TMsg>(WidgetBuilder<TMsg, Fabulous.Eto.IStackLayoutItem> nameControl, Unit unitVar)
    {
        Content<TMsg> nameContent = new Content<TMsg>(MutStackArray1.T<Widget>.NewOne(nameControl.Compile()));

        // Only the label text is supplied; each null here is an F# None for an option left unset.
        WidgetBuilder<TMsg, Fabulous.Eto.ILabel> hintLabel = Label<TMsg>(
            FSharpOption<string>.Some("The name that this device will appear as from your other devices"),
            null,
            null,
            null,
            null,
            null,
            null,
            null);

        WidgetBuilder<TMsg, Fabulous.Eto.IStackLayoutItem> hintItem = StackLayoutItem<TMsg>(
            FSharpOption<WidgetBuilder<TMsg, Fabulous.Eto.ILabel>>.Some(hintLabel),
            null,
            null,
            null);

        Content<TMsg> hintContent = new Content<TMsg>(MutStackArray1.T<Widget>.NewOne(hintItem.Compile()));

        // combineMut takes its first array by ref, so it is passed through this local; the name
        // widget comes first, then the hint.
        MutStackArray1.T<Widget> widgets = nameContent.Widgets;
        return new Content<TMsg>(MutStackArray1.combineMut<Widget>(ref widgets, hintContent.Widgets));
    }
}
