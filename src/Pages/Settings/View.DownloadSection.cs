/*
 * Builds the download part of the settings page as Fabulous content for an Eto UI. It holds the
 * caller's download control, then the caller's name label, then a fixed hint label. Each label is
 * wrapped in a stack layout item. Helpers turn each compiled widget into single-widget content and
 * join contents pairwise in that order.
 */
using Fabulous;
using Fabulous.Eto;
using Fabulous.StackAllocatedCollections;
using Microsoft.FSharp.Core;

namespace Pages.Settings
{
    public static partial class View
    {
        internal static Content<TMsg> BuildDownloadSection<TMsg>(WidgetBuilder<TMsg, IStackLayoutItem> downloadControl, WidgetBuilder<TMsg, ILabel> downloadName, Unit unitVar)
        {
            Content<TMsg> controlContent = SingleWidget<TMsg>(downloadControl.Compile());
            Content<TMsg> nameContent = SingleWidget<TMsg>(StackLayoutItemOf(downloadName).Compile());

            // The hint label is built from a raw attribute tuple: one scalar text attribute, an
            // empty widget-attribute array and no collection attributes.
            WidgetBuilder<TMsg, ILabel> hint = new WidgetBuilder<TMsg, ILabel>(
                Label.WidgetKey,
                new System.ValueTuple<StackList.StackList<ScalarAttribute>, FSharpValueOption<WidgetAttribute[]>, FSharpValueOption<WidgetCollectionAttribute[]>>(
                    StackList.one(Label.Text.WithValue("Items downloaded from other devices will be saved here")),
                    FSharpValueOption<WidgetAttribute[]>.NewValueSome(new WidgetAttribute[0]),
                    FSharpValueOption<WidgetCollectionAttribute[]>.ValueNone));
            Content<TMsg> hintContent = SingleWidget<TMsg>(StackLayoutItemOf(hint).Compile());

            // The name and hint are joined first and appended after the control, so the order
            // comes out as control, name, hint.
            Content<TMsg> rest = Combine(nameContent, hintContent);
            return Combine(controlContent, rest);
        }

        /// <summary>
        /// Compiles the label and stores it as the item's Control widget attribute. No scalar
        /// attributes are set on the item.
        /// </summary>
        private static WidgetBuilder<TMsg, IStackLayoutItem> StackLayoutItemOf<TMsg>(WidgetBuilder<TMsg, ILabel> control)
        {
            return new WidgetBuilder<TMsg, IStackLayoutItem>(
                StackLayoutItem.WidgetKey,
                new System.ValueTuple<StackList.StackList<ScalarAttribute>, FSharpValueOption<WidgetAttribute[]>, FSharpValueOption<WidgetCollectionAttribute[]>>(
                    StackList.StackList<ScalarAttribute>.empty(),
                    FSharpValueOption<WidgetAttribute[]>.NewValueSome(new WidgetAttribute[] { StackLayoutItem.Control.WithValue(control.Compile()) }),
                    FSharpValueOption<WidgetCollectionAttribute[]>.ValueNone));
        }

        private static Content<TMsg> SingleWidget<TMsg>(Widget widget)
        {
            return new Content<TMsg>(MutStackArray1.T<Widget>.NewOne(widget));
        }

        private static Content<TMsg> Combine<TMsg>(Content<TMsg> first, Content<TMsg> second)
        {
            MutStackArray1.T<Widget> widgets = first.Widgets;
            // The first array is copied into a local because combineMut takes it by ref. The
            // returned array then backs the new content.
            return new Content<TMsg>(MutStackArray1.combineMut<Widget>(ref widgets, second.Widgets));
        }
    }
}
