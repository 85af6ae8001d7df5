/*
 * Turns raw bytes into a text preview: the bytes are decoded and shown in a label, which sits
 * inside a borderless scrollable, which sits inside a dynamic control; the outer control alone is
 * returned as the page content.
 */
using System.Text;
using Eto.Forms;
using Fabulous;
using Fabulous.Eto;
using Fabulous.StackAllocatedCollections;
using Microsoft.FSharp.Core;

namespace Pages.Preview
{
    public static partial class View
    {
        internal static Content<TMsg> BuildTextContent<TMsg>(byte[] bytes, Unit unitVar)
        {
            // Uses the platform's default encoding, so the same bytes may decode differently on
            // other systems.
            var text = Encoding.Default.GetString(bytes);

            var label = new WidgetBuilder<TMsg, ILabel>(
                Fabulous.Eto.Label.WidgetKey,
                new ScalarAttribute(Fabulous.Eto.Label.Text.Key, text, 0ul));

            var scrollable = new WidgetBuilder<TMsg, IScrollable>(
                    Fabulous.Eto.Scrollable.WidgetKey,
                    new ScalarAttribute(Fabulous.Eto.Scrollable.Border.Key, BorderType.None, 0ul))
                .AddWidget(new WidgetAttribute(Fabulous.Eto.Scrollable.Content.Key, label.Compile()));

            // XScale set to true lets this item take extra horizontal space in its dynamic layout.
            var dynamicControl = new WidgetBuilder<TMsg, IDynamicControl>(
                    Fabulous.Eto.DynamicControl.WidgetKey,
                    new ScalarAttribute(Fabulous.Eto.DynamicItem.XScale<object>().Key, (bool?)true, 0ul))
                .AddWidget(new WidgetAttribute(Fabulous.Eto.DynamicControl.Control.Key, scrollable.Compile()));

            // The content holds exactly one widget, the compiled outer control.
            return new Content<TMsg>(MutStackArray1.T<Widget>.NewOne(dynamicControl.Compile()));
        }
    }
}
