/*
 * Builds the Fabulous.Eto widget for one navigation entry by hand: an icon and a label are each
 * wrapped as stack-layout items inside a horizontal stack layout, and that layout is itself
 * wrapped as a stretched stack-layout item. Each child builder is compiled into a Widget before
 * its parent takes it, so construction runs from the leaves upward. Mouse handlers and the
 * background colour are fixed when the entry is built, and `selected` picks the highlight colour.
 */
using Eto.Drawing;
using Eto.Forms;
using Fabulous;
using Microsoft.FSharp.Core;
using Urls.Global;
using FabEto = Fabulous.Eto;
using ScalarList = Fabulous.StackAllocatedCollections.StackList.StackList<Fabulous.ScalarAttribute>;

public static partial class View {
    internal static WidgetBuilder<Types.Msg, FabEto.IStackLayoutItem> NavigationItem(
      Shared.Icon icon,
      string text,
      Url url,
      bool selected) {
        // Local helper that places an already compiled control into a stack-layout item through
        // the single widget attribute `Control`, with no scalars and no collections.
        WidgetBuilder<Types.Msg, FabEto.IStackLayoutItem> StackItem(Widget control) =>
          new WidgetBuilder<Types.Msg, FabEto.IStackLayoutItem>(
            FabEto.StackLayoutItem.WidgetKey,
            (ScalarList.empty(),
             FSharpValueOption<WidgetAttribute[]>.NewValueSome(new[] { FabEto.StackLayoutItem.Control.WithValue(control) }),
             FSharpValueOption<WidgetCollectionAttribute[]>.ValueNone));

        // `LoadIcon` is a curried F# function, so InvokeFast applies both arguments at once: the
        // theme's icon colour as a hex string, then the icon.
        Image iconImage = FSharpFunc<string, Shared.Icon>.InvokeFast<Image>(Helper.uiDependencies.LoadIcon,
                                                                            Helper.currentTheme.IconColor.ToHex(true),
                                                                            icon);
        // Starts with an empty widget-attribute array rather than none. Width and height go in the
        // numeric third argument with a null object, giving a 35 by 35 image.
        WidgetBuilder<Types.Msg, FabEto.IImageView> iconView =
          new WidgetBuilder<Types.Msg, FabEto.IImageView>(
            FabEto.ImageView.WidgetKey,
            (ScalarList.empty(),
             FSharpValueOption<WidgetAttribute[]>.NewValueSome(new WidgetAttribute[0]),
             FSharpValueOption<WidgetCollectionAttribute[]>.ValueNone))
          .AddScalar(FabEto.ImageView.Image.WithValue(iconImage))
          .AddScalar(new ScalarAttribute(FabEto.Control.Height.Key, null, 35ul))
          .AddScalar(new ScalarAttribute(FabEto.Control.Width.Key, null, 35ul));

        // The height of 35 matches the icon so the text lines up with it when centred vertically.
        WidgetBuilder<Types.Msg, FabEto.ILabel> label =
          new WidgetBuilder<Types.Msg, FabEto.ILabel>(
            FabEto.Label.WidgetKey,
            (ScalarList.empty(),
             FSharpValueOption<WidgetAttribute[]>.NewValueSome(new WidgetAttribute[0]),
             FSharpValueOption<WidgetCollectionAttribute[]>.ValueNone))
          .AddScalar(FabEto.Label.Text.WithValue(text))
          .AddScalar(FabEto.Label.VerticalAlignment.WithValue(VerticalAlign.Middle))
          .AddScalar(new ScalarAttribute(FabEto.Control.Height.Key, null, 35ul));

        // Both children are compiled first because the layout's Items collection holds Widget
        // values, not builders.
        Widget[] items = { StackItem(iconView.Compile()).Compile(), StackItem(label.Compile()).Compile() };
        // The item count is stored as a ushort beside the array, so it must equal `items.Length`,
        // here 2. Handlers and colours go in the object slot with 0; AlignLabels uses only the
        // numeric slot, set to 1.
        WidgetBuilder<Types.Msg, FabEto.IStackLayout> layout =
          new WidgetBuilder<Types.Msg, FabEto.IStackLayout>(
            FabEto.StackLayout.WidgetKey,
            (ScalarList.empty(),
             FSharpValueOption<WidgetAttribute[]>.ValueNone,
             FSharpValueOption<WidgetCollectionAttribute[]>.NewValueSome(new[] {
               new WidgetCollectionAttribute(FabEto.StackLayout.Items.Key, ((ushort)items.Length, items))
             })))
          .AddScalar(FabEto.StackLayout.Orientation.WithValue(Orientation.Horizontal))
          .AddScalar(FabEto.StackLayout.Spacing.WithValue(20))
          .AddScalar(FabEto.StackLayout.VerticalContentAlignment.WithValue(VerticalAlignment.Center))
          .AddScalar(new ScalarAttribute(FabEto.Control.MouseEnter.Key, NavigationMouseEnter.Instance, 0ul))
          .AddScalar(new ScalarAttribute(FabEto.Control.MouseLeave.Key, NavigationMouseLeave.Instance, 0ul))
          .AddScalar(new ScalarAttribute(FabEto.Control.MouseDown.Key, new OpenUrlHandler(url), 0ul))
          .AddScalar(new ScalarAttribute(FabEto.Control.BackgroundColor.Key,
                                         selected ? Helper.currentTheme.SelectionColor : Colors.Transparent,
                                         0ul))
          .AddScalar(new ScalarAttribute(FabEto.StackLayout.AlignLabels.Key, null, 1ul))
          .AddScalar(new ScalarAttribute(FabEto.Panel.Padding.Key, new Padding(20, 0), 0ul));

        // Stretch makes the whole entry, including its background and mouse area, span the width
        // of the parent stack.
        return StackItem(layout.Compile())
          .AddScalar(new ScalarAttribute(FabEto.StackLayoutItem.HorizontalAlignment<object>().Key,
                                         (HorizontalAlignment?)HorizontalAlignment.Stretch,
                                         0ul));
    }
}
