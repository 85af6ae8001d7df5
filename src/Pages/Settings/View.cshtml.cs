/*
 * Builds Fabulous.Eto widget descriptions by hand: a function object takes a control's builder and
 * returns a stack layout item showing a right-aligned caption beside that control. Invoke fills
 * scalar lists, wraps the label and the control each in an item, nests both items in a horizontal
 * stack, and wraps that stack in an outer item. Small static helpers create builders and append
 * scalar attributes, each returning a new builder.
 */
using Fabulous;
using Fabulous.Eto;
using Microsoft.FSharp.Core;
using ScalarList = Fabulous.StackAllocatedCollections.StackList.StackList<Fabulous.ScalarAttribute>;

namespace Pages.Settings
{

    public static partial class View
    {
        // Lays out a caption and a control side by side as one expanding stack layout item.
        internal sealed partial class LabelWidget<TMsg, TControl> : FSharpFunc<WidgetBuilder<TMsg, TControl>, WidgetBuilder<TMsg, IStackLayoutItem>>
            where TControl : IControl
        {
            public override WidgetBuilder<TMsg, IStackLayoutItem> Invoke(WidgetBuilder<TMsg, TControl> control)
            {
                var labelScalars = ScalarList.empty();
                // Add takes the list by ref and its result is assigned back; labelText supplies
                // the caption.
                labelScalars = ScalarList.add(ref labelScalars, Fabulous.Eto.Label.Text.WithValue(labelText));
                var label = WithScalar(
                    Build<ILabel>(Fabulous.Eto.Label.WidgetKey, labelScalars),
                    new ScalarAttribute(Fabulous.Eto.Label.TextAlignment.Key, Eto.Forms.TextAlignment.Right, 0UL));

                // Both items expand so they share the row, but the label is centered in its slot
                // while the control stretches across its own.
                var labelItem = Expanded(Aligned(Item(label.Compile()), Eto.Forms.HorizontalAlignment.Center));
                var controlItem = Expanded(Aligned(Item(control.Compile()), Eto.Forms.HorizontalAlignment.Stretch));

                var stackScalars = ScalarList.empty();
                stackScalars = ScalarList.add(ref stackScalars, Fabulous.Eto.StackLayout.Orientation.WithValue(Eto.Forms.Orientation.Horizontal));
                stackScalars = ScalarList.add(ref stackScalars, Fabulous.Eto.StackLayout.Spacing.WithValue(10));
                // Top vertical alignment keeps the caption level with the top of a control taller
                // than one line.
                stackScalars = ScalarList.add(ref stackScalars, Fabulous.Eto.StackLayout.VerticalContentAlignment.WithValue(Eto.Forms.VerticalAlignment.Top));

                // Children are compiled first, because the collection attribute stores a count and
                // a Widget array; here the count is 2.
                var items = new[] { labelItem.Compile(), controlItem.Compile() };
                // Unlike Build, the stack gets no widget attributes (ValueNone) and one collection
                // attribute holding its children.
                var stack = new WidgetBuilder<TMsg, IStackLayout>(
                    Fabulous.Eto.StackLayout.WidgetKey,
                    (stackScalars,
                     FSharpValueOption<WidgetAttribute[]>.ValueNone,
                     FSharpValueOption<WidgetCollectionAttribute[]>.NewValueSome(new[]
                     {
                         new WidgetCollectionAttribute(Fabulous.Eto.StackLayout.Items.Key, ((ushort)items.Length, items))
                     })));

                return Expanded(Item(stack.Compile()));
            }

            /// <summary>
            /// With no widgets passed, params gives an empty array, still wrapped in ValueSome.
            /// </summary>
            private static WidgetBuilder<TMsg, TMarker> Build<TMarker>(int widgetKey, ScalarList scalars, params WidgetAttribute[] widgets)
                => new WidgetBuilder<TMsg, TMarker>(
                    widgetKey,
                    (scalars,
                     FSharpValueOption<WidgetAttribute[]>.NewValueSome(widgets),
                     FSharpValueOption<WidgetCollectionAttribute[]>.ValueNone));

            private static WidgetBuilder<TMsg, IStackLayoutItem> Item(Widget content)
                => Build<IStackLayoutItem>(
                    Fabulous.Eto.StackLayoutItem.WidgetKey,
                    ScalarList.empty(),
                    Fabulous.Eto.StackLayoutItem.Control.WithValue(content));

            /// <summary>
            /// The alignment is boxed as a nullable value under the item's alignment key.
            /// </summary>
            private static WidgetBuilder<TMsg, IStackLayoutItem> Aligned(WidgetBuilder<TMsg, IStackLayoutItem> item, Eto.Forms.HorizontalAlignment alignment)
                => WithScalar(
                    item,
                    new ScalarAttribute(Fabulous.Eto.StackLayoutItem.HorizontalAlignment<object>().Key, (Eto.Forms.HorizontalAlignment?)alignment, 0UL));

            /// <summary>
            /// Expand carries no boxed value; its setting sits in the numeric field as 1.
            /// </summary>
            private static WidgetBuilder<TMsg, IStackLayoutItem> Expanded(WidgetBuilder<TMsg, IStackLayoutItem> item)
                => WithScalar(item, new ScalarAttribute(Fabulous.Eto.StackLayoutItem.Expand.Key, null, 1UL));

            private static WidgetBuilder<TMsg, TMarker> WithScalar<TMarker>(WidgetBuilder<TMsg, TMarker> builder, ScalarAttribute attribute)
            {
                // The attribute tuple is split so only the scalar list changes; the key, widgets
                // and collections carry over unchanged.
                var (scalars, widgets, collections) = builder.Attributes;
                return new WidgetBuilder<TMsg, TMarker>(builder.Key, (ScalarList.add(ref scalars, attribute), widgets, collections));
            }
        }
    }
}
