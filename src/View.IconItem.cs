/*
 * Builds one clickable horizontal row for a stack layout: a 35-by-35 icon beside a label, with the
 * theme highlight as background when selected. Hovering shows a pointer cursor, and mouse-down is
 * handled by an OpenUrlHandler2 built from the url. Widgets are built as Fabulous WidgetBuilder
 * values by hand: CreateWidget starts a builder with no scalars, WithScalar returns a new builder
 * with one more scalar, and each child is compiled before a parent attribute takes it.
 */
using Fabulous;
using Library.Eto;
using Microsoft.FSharp.Core;
using Scalars = Fabulous.StackAllocatedCollections.StackList.StackList<Fabulous.ScalarAttribute>;

public static partial class View
{
    internal static WidgetBuilder<Types.Msg, Fabulous.Eto.IStackLayoutItem> BuildIconItem(Shared.Icon icon, string text, Urls.Global.Url url, bool selected)
    {
        // The image comes from Helper.uiDependencies.jrx, called with a hex string from the
        // current theme's jqd and the icon.
        Eto.Drawing.Image image = FSharpFunc<string, Shared.Icon>.InvokeFast(Helper.uiDependencies.jrx, Helper.currentTheme.jqd.ToHex(true), icon);

        var imageView = CreateWidget<Fabulous.Eto.IImageView>(Fabulous.Eto.ImageView.WidgetKey)
            .WithScalar(Fabulous.Eto.ImageView.Image.WithValue(image))
            .WithScalar(Fabulous.Eto.Control.Height.WithValue(35))
            .WithScalar(Fabulous.Eto.Control.Width.WithValue(35));

        var label = CreateWidget<Fabulous.Eto.ILabel>(Fabulous.Eto.Label.WidgetKey)
            .WithScalar(Fabulous.Eto.Label.Text.WithValue(text))
            .WithScalar(Fabulous.Eto.Label.VerticalAlignment.WithValue(Eto.Forms.VerticalAlign.Middle))
            .WithScalar(Fabulous.Eto.Control.Height.WithValue(35));

        // Each child is wrapped in its own StackLayoutItem and compiled, because the Items
        // collection holds compiled Widget values, not builders.
        Widget[] items =
        {
            CreateWidget<Fabulous.Eto.IStackLayoutItem>(Fabulous.Eto.StackLayoutItem.WidgetKey, Fabulous.Eto.StackLayoutItem.Control.WithValue(imageView.Compile())).Compile(),
            CreateWidget<Fabulous.Eto.IStackLayoutItem>(Fabulous.Eto.StackLayoutItem.WidgetKey, Fabulous.Eto.StackLayoutItem.Control.WithValue(label.Compile())).Compile()
        };

        // The layout is built with the constructor rather than CreateWidget because its children
        // go in a widget collection; the item count is cast to ushort, which is 2 here.
        var layout = new WidgetBuilder<Types.Msg, Fabulous.Eto.IStackLayout>(
                Fabulous.Eto.StackLayout.WidgetKey,
                (Scalars.empty(),
                 FSharpValueOption<WidgetAttribute[]>.ValueNone,
                 FSharpValueOption<WidgetCollectionAttribute[]>.NewValueSome(new[]
                 {
                     new WidgetCollectionAttribute(Fabulous.Eto.StackLayout.Items.Key, ((ushort)items.Length, items))
                 })))
            .WithScalar(Fabulous.Eto.StackLayout.Orientation.WithValue(Eto.Forms.Orientation.Horizontal))
            .WithScalar(Fabulous.Eto.StackLayout.Spacing.WithValue(20))
            .WithScalar(Fabulous.Eto.StackLayout.VerticalContentAlignment.WithValue(Eto.Forms.VerticalAlignment.Center))
            .WithScalar(Fabulous.Eto.Control.MouseEnter.WithValue(FuncConvert.FromFunc<Eto.Forms.Control, Eto.Forms.MouseEventArgs, object>((c, evt) =>
            {
                // The cast assumes these handlers are attached only to this StackLayout;
                // MouseLeave below restores the Default cursor, and null serves as the F#
                // function's result.
                var stackLayout = (Eto.Forms.StackLayout)c;
                stackLayout.Cursor = Eto.Forms.Cursors.Pointer;
                return null;
            })))
            .WithScalar(Fabulous.Eto.Control.MouseLeave.WithValue(FuncConvert.FromFunc<Eto.Forms.Control, Eto.Forms.MouseEventArgs, object>((c, evt) =>
            {
                var stackLayout = (Eto.Forms.StackLayout)c;
                stackLayout.Cursor = Eto.Forms.Cursors.Default;
                return null;
            })))
            .WithScalar(Fabulous.Eto.Control.MouseDown.WithValue(new OpenUrlHandler2(url)))
            .WithScalar(Fabulous.Eto.Control.BackgroundColor.WithValue(selected ? Helper.currentTheme.backgroundHighlighted : Eto.Drawing.Colors.Transparent))
            .WithScalar(Fabulous.Eto.StackLayout.AlignLabels.WithValue(true))
            .WithScalar(Fabulous.Eto.Panel.Padding.WithValue(new Eto.Drawing.Padding(20, 0)));

        // The row is wrapped in an outer StackLayoutItem, stretched horizontally so the background
        // spans the parent's width.
        return CreateWidget<Fabulous.Eto.IStackLayoutItem>(Fabulous.Eto.StackLayoutItem.WidgetKey, Fabulous.Eto.StackLayoutItem.Control.WithValue(layout.Compile()))
            .WithScalar(Fabulous.Eto.StackLayoutItem.HorizontalAlignment<object>().WithValue(Eto.Forms.HorizontalAlignment.Stretch));
    }

    /// <summary>
    /// The params array becomes the single-widget attributes; with no arguments an empty array is
    /// still wrapped in ValueSome, not ValueNone.
    /// </summary>
    private static WidgetBuilder<Types.Msg, TMarker> CreateWidget<TMarker>(int key, params WidgetAttribute[] widgets)
    {
        return new WidgetBuilder<Types.Msg, TMarker>(
            key,
            (Scalars.empty(),
             FSharpValueOption<WidgetAttribute[]>.NewValueSome(widgets),
             FSharpValueOption<WidgetCollectionAttribute[]>.ValueNone));
    }

    /// <summary>
    /// Returns a new builder with the same key, widgets and collections, plus the given scalar
    /// added to the scalar list.
    /// </summary>
    private static WidgetBuilder<Types.Msg, TMarker> WithScalar<TMarker>(this WidgetBuilder<Types.Msg, TMarker> builder, ScalarAttribute attribute)
    {
        var (scalars, widgets, collections) = builder.Attributes;
        return new WidgetBuilder<Types.Msg, TMarker>(builder.Key, (Scalars.add(ref scalars, attribute), widgets, collections));
    }
}
