/*
 * Builds the Fabulous widget tree for one clickable link row: a themed 35-pixel icon and a label
 * side by side inside a horizontal stack layout. Each piece starts from empty attribute sets and
 * gains its settings through AddScalar. The local Item helper wraps each compiled widget as a
 * stack layout item, so the row's inner parts and the finished row all reach a parent layout the
 * same way.
 */
using System.Diagnostics;
using Eto.Drawing;
using Fabulous;
using Fabulous.Eto;
using Fabulous.StackAllocatedCollections.StackList;
using Microsoft.FSharp.Core;
using Shared;
public static partial class View {
  [DebuggerNonUserCode]
  internal static WidgetBuilder<Types.Msg, IStackLayoutItem> BuildLinkItem(Icon icon, string text, Urls.Global.Url url, bool selected) {
    // These empty attribute sets are shared by every builder below, so each widget carries only
    // what is added to it explicitly.
    var noScalars = StackList<ScalarAttribute>.empty();
    var noWidgets = FSharpValueOption<WidgetAttribute[]>.ValueNone;
    var noCollections = FSharpValueOption<WidgetCollectionAttribute[]>.ValueNone;

    // Item puts an already compiled widget into a StackLayoutItem through its Control widget
    // attribute, with no scalars of its own.
    WidgetBuilder<Types.Msg, IStackLayoutItem> Item(Widget child) =>
        new WidgetBuilder<Types.Msg, IStackLayoutItem>(
            StackLayoutItem.WidgetKey,
            (noScalars,
             FSharpValueOption<WidgetAttribute[]>.NewValueSome(new[] { StackLayoutItem.Control.WithValue(child) }),
             noCollections));

    // The icon is requested in the current theme's icon colour, passed as a hex string.
    Image iconImage = FSharpFunc<string, Icon>.InvokeFast(
        Helper.uiDependencies.getIcon,
        Helper.currentTheme.iconColor.ToHex(true),
        icon);
    var image =
        new WidgetBuilder<Types.Msg, IImageView>(ImageView.WidgetKey, (noScalars, noWidgets, noCollections))
            .AddScalar(ImageView.Image.WithValue(iconImage))
            .AddScalar(Control.Height.WithValue(35))
            .AddScalar(Control.Width.WithValue(35));

    var label =
        new WidgetBuilder<Types.Msg, ILabel>(Label.WidgetKey, (noScalars, noWidgets, noCollections))
            .AddScalar(Label.Text.WithValue(text))
            .AddScalar(Label.VerticalAlignment.WithValue(Eto.Forms.VerticalAlign.Middle))
            .AddScalar(Control.Height.WithValue(35));

    // The children are compiled before they go into the Items collection attribute, which stores
    // their count as a ushort next to the array.
    var children = new[] { Item(image.Compile()).Compile(), Item(label.Compile()).Compile() };
    var stack =
        new WidgetBuilder<Types.Msg, IStackLayout>(
                StackLayout.WidgetKey,
                (noScalars,
                 noWidgets,
                 FSharpValueOption<WidgetCollectionAttribute[]>.NewValueSome(new[] {
                     new WidgetCollectionAttribute(StackLayout.Items.Key, ((ushort)children.Length, children))
                 })))
            .AddScalar(StackLayout.Orientation.WithValue(Eto.Forms.Orientation.Horizontal))
            .AddScalar(StackLayout.Spacing.WithValue(20))
            .AddScalar(StackLayout.VerticalContentAlignment.WithValue(Eto.Forms.VerticalAlignment.Center))
            .AddScalar(Control.MouseEnter.WithValue(MouseEnterHandler.Instance))
            .AddScalar(Control.MouseLeave.WithValue(MouseLeaveHandler.Instance))
            .AddScalar(Control.MouseDown.WithValue(new UrlClickHandler(url)))
            .AddScalar(Control.BackgroundColor.WithValue(selected ? Helper.currentTheme.foregroundColor : Colors.Transparent))
            .AddScalar(StackLayout.AlignLabels.WithValue(true))
            .AddScalar(Panel.Padding.WithValue(new Padding(20, 0)));

    // The finished row is wrapped once more and stretched horizontally within its parent layout.
    return Item(stack.Compile())
        .AddScalar(StackLayoutItem.HorizontalAlignment<object>().WithValue(Eto.Forms.HorizontalAlignment.Stretch));
  }
}
