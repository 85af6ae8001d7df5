/*
 * Returns an F# function, fixed to the given label text, that turns a Fabulous Eto widget builder
 * into a stack layout item.
 */
using Microsoft.FSharp.Core;
using Eto.Forms;
using Fabulous;
using Fabulous.Eto;
using Application = Eto.Forms.Application;

namespace Pages.Settings
{
    public static partial class View
    {
        internal static FSharpFunc<WidgetBuilder<TMsg, TMarker>, WidgetBuilder<TMsg, IStackLayoutItem>> LabelItem<TMsg, TMarker>(string labelText) where TMarker : IControl
        {
            // The label text is captured now, and the builder is supplied when the returned
            // function is called.
            return new LabelWidget<TMsg, TMarker>(labelText);
        }
    }
}
