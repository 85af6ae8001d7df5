/*
 * Builds the fallback view shown when a preview cannot be rendered: a left-aligned vertical column
 * holding a "Preview unavailable" label, an optional open-file control and a Download button.
 * BuildBackupContent assembles each control as a Fabulous widget builder, compiles it into a
 * Widget, and wraps it in a stack layout item so it can sit inside an Eto stack layout. The column
 * is then nested in an expanding item, a horizontal top-aligned stack and finally a scaling
 * dynamic control. That dynamic control is returned as single-widget content. The local ToItems
 * helper turns collected widgets into the count-and-array pair that a stack layout's Items
 * collection attribute takes.
 */
using System;
using Eto.Forms;
using Fabulous;
using Fabulous.StackAllocatedCollections;
using static Fabulous.StackAllocatedCollections.StackListTypes;
using Microsoft.FSharp.Core;
using Library.Eto;
using static Pages.Preview.Types;

namespace Pages.Preview
{
    public static partial class View
    {
        /// <summary>
        /// Returns content typed over the caller's message type a; msgMap converts this page's Msg
        /// values into a, so a click yields a message the caller can dispatch. The Unit parameter
        /// is not read.
        /// </summary>
        internal static Content<a> BuildBackupContent<a>(Model model, FSharpFunc<Msg, a> msgMap, Unit unitVar)
        {
            // Scalar attributes are collected by passing the StackList by reference to add and
            // reassigning the local to each result.
            StackList<ScalarAttribute> labelScalars = StackList<ScalarAttribute>.empty();
            labelScalars = StackList<ScalarAttribute>.add(ref labelScalars,
                Fabulous.Eto.TextControl.Text.WithValue("Preview unavailable"));
            // The label and button builders pass an empty widget-attribute array and no collection
            // attributes, so their scalars carry all their settings.
            WidgetBuilder<a, Fabulous.Eto.ILabel> label = new WidgetBuilder<a, Fabulous.Eto.ILabel>(
                Fabulous.Eto.Label.WidgetKey,
                (labelScalars,
                    FSharpValueOption<WidgetAttribute[]>.NewValueSome(new WidgetAttribute[0]),
                    FSharpValueOption<WidgetCollectionAttribute[]>.ValueNone));

            // Stack layouts take StackLayoutItem children, so each control is compiled and set as
            // the Control widget attribute of an item before it is added.
            WidgetBuilder<a, Fabulous.Eto.IStackLayoutItem> labelItem = new WidgetBuilder<a, Fabulous.Eto.IStackLayoutItem>(
                Fabulous.Eto.StackLayoutItem.WidgetKey,
                (StackList<ScalarAttribute>.empty(),
                    FSharpValueOption<WidgetAttribute[]>.NewValueSome(new[]
                    {
                        Fabulous.Eto.StackLayoutItem.Control.WithValue(label.Compile())
                    }),
                    FSharpValueOption<WidgetCollectionAttribute[]>.ValueNone));
            Content<a> labelContent = new Content<a>(MutStackArray1.T<Widget>.NewOne(labelItem.Compile()));

            Content<a> widgets;
            // The open control is added only when the shared client's CanOpenFile predicate
            // accepts model.hoh. Otherwise an empty array takes its place, so the combine steps
            // below run the same way in both cases.
            if (Helper.coreClient.Model.ddl.CanOpenFile.Invoke(model.hoh))
            {
                widgets = BuildOpenButton<a>(msgMap, null);
            }
            else
            {
                widgets = new Content<a>(MutStackArray1.T<Widget>.Empty);
            }

            // The curried handler ignores both the button and the event args and always maps
            // Msg.Download_StopDownload through msgMap.
            FSharpFunc<Eto.Forms.Button, FSharpFunc<EventArgs, a>> onClick =
                FSharpFunc<Eto.Forms.Button, FSharpFunc<EventArgs, a>>.FromConverter(button =>
                    FSharpFunc<EventArgs, a>.FromConverter(args => msgMap.Invoke(Msg.Download_StopDownload)));

            StackList<ScalarAttribute> buttonScalars = StackList<ScalarAttribute>.empty();
            buttonScalars = StackList<ScalarAttribute>.add(ref buttonScalars,
                Fabulous.Eto.TextControl.Text.WithValue("Download"));
            buttonScalars = StackList<ScalarAttribute>.add(ref buttonScalars,
                Fabulous.Eto.Button.Click.WithValue(onClick));
            // The enabled value is passed with no change handler, so the button is enabled exactly
            // when model.hol is false.
            Fabulous.Eto.ValueEventData<bool, EventArgs> enabled =
                new Fabulous.Eto.ValueEventData<bool, EventArgs>(FSharpOption<bool>.Some(!model.hol), null);
            buttonScalars = StackList<ScalarAttribute>.add(ref buttonScalars,
                new ScalarAttribute(Fabulous.Eto.Control.EnabledWithEvent.Key, enabled, 0UL));
            WidgetBuilder<a, Fabulous.Eto.IButton> downloadButton = new WidgetBuilder<a, Fabulous.Eto.IButton>(
                Fabulous.Eto.Button.WidgetKey,
                (buttonScalars,
                    FSharpValueOption<WidgetAttribute[]>.NewValueSome(new WidgetAttribute[0]),
                    FSharpValueOption<WidgetCollectionAttribute[]>.ValueNone));

            WidgetBuilder<a, Fabulous.Eto.IStackLayoutItem> downloadItem = new WidgetBuilder<a, Fabulous.Eto.IStackLayoutItem>(
                Fabulous.Eto.StackLayoutItem.WidgetKey,
                (StackList<ScalarAttribute>.empty(),
                    FSharpValueOption<WidgetAttribute[]>.NewValueSome(new[]
                    {
                        Fabulous.Eto.StackLayoutItem.Control.WithValue(downloadButton.Compile())
                    }),
                    FSharpValueOption<WidgetCollectionAttribute[]>.ValueNone));
            Content<a> downloadControlContent = new Content<a>(MutStackArray1.T<Widget>.NewOne(downloadItem.Compile()));

            // Combining runs in two passes: the optional open control is joined with the download
            // item, then the label is joined in front of that result. Top to bottom, this gives
            // the label, the open control if present, then Download.
            MutStackArray1.T<Widget> widgetArray = widgets.Widgets;
            Content<a> contents = new Content<a>(MutStackArray1.combineMut(ref widgetArray, downloadControlContent.Widgets));
            // The local is reloaded with the label widgets because combineMut takes its first
            // argument by reference. The second pass must start from the label, not from the
            // previous result.
            widgetArray = labelContent.Widgets;
            Content<a> innerItems = new Content<a>(MutStackArray1.combineMut(ref widgetArray, contents.Widgets));

            // The inner column is vertical, with 20 units of spacing between rows and its content
            // aligned left.
            StackList<ScalarAttribute> innerScalars = StackList<ScalarAttribute>.empty();
            innerScalars = StackList<ScalarAttribute>.add(ref innerScalars,
                Fabulous.Eto.StackLayout.Orientation.WithValue(Orientation.Vertical));
            innerScalars = StackList<ScalarAttribute>.add(ref innerScalars,
                Fabulous.Eto.StackLayout.Spacing.WithValue(20));
            innerScalars = StackList<ScalarAttribute>.add(ref innerScalars,
                Fabulous.Eto.StackLayout.HorizontalContentAlignment.WithValue(HorizontalAlignment.Left));
            WidgetBuilder<a, Fabulous.Eto.IStackLayout> inner = new WidgetBuilder<a, Fabulous.Eto.IStackLayout>(
                Fabulous.Eto.StackLayout.WidgetKey,
                (innerScalars,
                    FSharpValueOption<WidgetAttribute[]>.ValueNone,
                    FSharpValueOption<WidgetCollectionAttribute[]>.NewValueSome(new[]
                    {
                        new WidgetCollectionAttribute(Fabulous.Eto.StackLayout.Items.Key, ToItems(innerItems.Widgets))
                    })));

            // Expand is set through the attribute's numeric field, with value 1 and no boxed
            // value, so the column's item expands within the outer stack.
            StackList<ScalarAttribute> innerItemScalars = StackList<ScalarAttribute>.empty();
            innerItemScalars = StackList<ScalarAttribute>.add(ref innerItemScalars,
                new ScalarAttribute(Fabulous.Eto.StackLayoutItem.Expand.Key, null, 1UL));
            WidgetBuilder<a, Fabulous.Eto.IStackLayoutItem> innerItem = new WidgetBuilder<a, Fabulous.Eto.IStackLayoutItem>(
                Fabulous.Eto.StackLayoutItem.WidgetKey,
                (innerItemScalars,
                    FSharpValueOption<WidgetAttribute[]>.NewValueSome(new[]
                    {
                        Fabulous.Eto.StackLayoutItem.Control.WithValue(inner.Compile())
                    }),
                    FSharpValueOption<WidgetCollectionAttribute[]>.ValueNone));
            // The expanding item is wrapped as one-widget content so ToItems can turn it into the
            // outer stack's Items collection.
            Content<a> downloadArea = new Content<a>(MutStackArray1.T<Widget>.NewOne(innerItem.Compile()));

            // The outer stack is horizontal and aligns its content to the top, so the column sits
            // at the top of the available height.
            StackList<ScalarAttribute> outerScalars = StackList<ScalarAttribute>.empty();
            outerScalars = StackList<ScalarAttribute>.add(ref outerScalars,
                Fabulous.Eto.StackLayout.Orientation.WithValue(Orientation.Horizontal));
            outerScalars = StackList<ScalarAttribute>.add(ref outerScalars,
                Fabulous.Eto.StackLayout.VerticalContentAlignment.WithValue(VerticalAlignment.Top));
            WidgetBuilder<a, Fabulous.Eto.IStackLayout> item = new WidgetBuilder<a, Fabulous.Eto.IStackLayout>(
                Fabulous.Eto.StackLayout.WidgetKey,
                (outerScalars,
                    FSharpValueOption<WidgetAttribute[]>.ValueNone,
                    FSharpValueOption<WidgetCollectionAttribute[]>.NewValueSome(new[]
                    {
                        new WidgetCollectionAttribute(Fabulous.Eto.StackLayout.Items.Key, ToItems(downloadArea.Widgets))
                    })));

            // XScale and YScale are both set to true so the dynamic item scales horizontally and
            // vertically inside its parent.
            StackList<ScalarAttribute> dynamicScalars = StackList<ScalarAttribute>.empty();
            dynamicScalars = StackList<ScalarAttribute>.add(ref dynamicScalars,
                new ScalarAttribute(Fabulous.Eto.DynamicItem.XScale<object>().Key, (bool?)true, 0UL));
            dynamicScalars = StackList<ScalarAttribute>.add(ref dynamicScalars,
                new ScalarAttribute(Fabulous.Eto.DynamicItem.YScale<object>().Key, (bool?)true, 0UL));
            WidgetBuilder<a, Fabulous.Eto.IDynamicControl> dynamicControl = new WidgetBuilder<a, Fabulous.Eto.IDynamicControl>(
                Fabulous.Eto.DynamicControl.WidgetKey,
                (dynamicScalars,
                    FSharpValueOption<WidgetAttribute[]>.NewValueSome(new[]
                    {
                        Fabulous.Eto.DynamicControl.Control.WithValue(item.Compile())
                    }),
                    FSharpValueOption<WidgetCollectionAttribute[]>.ValueNone));

            // The whole fallback view goes back to the caller as exactly one widget.
            Content<a> content = new Content<a>(MutStackArray1.T<Widget>.NewOne(dynamicControl.Compile()));
            return content;

            // Converts the widget array into the pair that a WidgetCollectionAttribute holds: the
            // number of widgets and the array itself.
            static ValueTuple<ushort, Widget[]> ToItems(MutStackArray1.T<Widget> source)
            {
                switch (source.Tag)
                {
                    case MutStackArray1.T<Widget>.Tags.One:
                        // A single widget, say w, becomes (1, [w]) in a new one-element array.
                        return new ValueTuple<ushort, Widget[]>(1, new[] { source.one });
                    case MutStackArray1.T<Widget>.Tags.Many:
                        // A Many array already stores its count and backing array as a pair, which
                        // is returned unchanged.
                        return source.Item;
                    default:
                        // Only the empty case reaches here. It yields a count of 0 with a null
                        // array rather than an empty one.
                        return new ValueTuple<ushort, Widget[]>(0, null);
                }
            }
        }
    }
}
