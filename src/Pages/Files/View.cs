/*
 * Builds a refresh icon for an Eto stack layout as a Fabulous widget tree. An ImageView holds the
 * icon image, mouse enter, leave and down handlers wrapped with msgMap, and a 35 by 35 size. It
 * sits inside a StackLayoutItem centered horizontally, and the result is one compiled widget.
 * Options left as None fall back to the "keep" functions, so they add no scalars.
 */
using Eto.Drawing;
using Fabulous;
using Fabulous.Eto;
using Fabulous.StackAllocatedCollections;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;

using static Library.Eto.Helper;

using ScalarList = Fabulous.StackAllocatedCollections.StackList.StackList<Fabulous.ScalarAttribute>;

namespace Pages.Files {

    public static partial class View {
        internal static Content<a> RefreshIconView<a>(
          FSharpFunc<Types.Msg, a> msgMap,
          Unit unitVar)
        {
          // Returns a new builder with the same key and attribute tuple plus one more scalar. The
          // scalars are copied into a local first because ScalarList.add takes them by ref.
          WidgetBuilder<a, TMarker> WithScalar<TMarker>(WidgetBuilder<a, TMarker> builder, ScalarAttribute attribute)
          {
            var (scalars, widgets, widgetCollections) = builder.Attributes;
            return new WidgetBuilder<a, TMarker>(builder.Key, (ScalarList.add(ref scalars, attribute), widgets, widgetCollections));
          }

          // The image comes from uiDependencies.jrx, called with the current theme value as a hex
          // string and the Refresh icon.
          Image refreshIcon = FSharpFunc<string, Shared.Icon>.InvokeFast<Image>(uiDependencies.jrx, currentTheme.jqd.ToHex(true), Shared.Icon.Refresh);
          FSharpOption<Image> image = FSharpOption<Image>.Some(refreshIcon);
          // A null FSharpOption is None, so Map yields None, Choose drops it, and the widget
          // attribute array ends up empty.
          FSharpOption<WidgetBuilder<a, ICursor>> cursor = null;

          // For Some(image), Map gives a function that adds the image scalar; for None,
          // DefaultValue uses the keep function instead. Either function is then applied to an
          // empty list.
          ScalarList imageScalars = OptionModule.DefaultValue(
              KeepImageScalars.Instance,
              OptionModule.Map(ImageAttributeMapper.Instance, image)).Invoke(ScalarList.empty());

          WidgetBuilder<a, IImageView> imageView = new WidgetBuilder<a, IImageView>(
              Fabulous.Eto.ImageView.WidgetKey,
              (imageScalars,
               FSharpValueOption<WidgetAttribute[]>.NewValueSome(ArrayModule.Choose(ImageWidgetChooser.Instance, new[] { OptionModule.Map(CursorAttributeMapper<a>.Instance, cursor) })),
               FSharpValueOption<WidgetCollectionAttribute[]>.ValueNone));

          imageView = WithScalar(imageView, new ScalarAttribute(Fabulous.Eto.Control.MouseEnter.Key, new MouseEnterHandler<a>(msgMap), 0ul));
          imageView = WithScalar(imageView, new ScalarAttribute(Fabulous.Eto.Control.MouseLeave.Key, new MouseLeaveHandler<a>(msgMap), 0ul));
          imageView = WithScalar(imageView, new ScalarAttribute(Fabulous.Eto.Control.MouseDown.Key, new MouseDownHandler<a>(msgMap), 0ul));
          // Size scalars carry their value, 35, in the numeric third field with a null object. The
          // handler scalars above carry a boxed object and 0.
          imageView = WithScalar(imageView, new ScalarAttribute(Fabulous.Eto.Control.Height.Key, null, 35ul));
          imageView = WithScalar(imageView, new ScalarAttribute(Fabulous.Eto.Control.Width.Key, null, 35ul));

          FSharpOption<WidgetBuilder<a, IImageView>> itemContent = FSharpOption<WidgetBuilder<a, IImageView>>.Some(imageView);
          FSharpOption<Eto.Forms.HorizontalAlignment?> horizontalAlignment = null;
          FSharpOption<Eto.Forms.VerticalAlignment?> verticalAlignment = null;
          FSharpOption<bool> expand = null;

          // All three options are None, so each keep function passes itemScalars through
          // unchanged.
          ScalarList itemScalars = OptionModule.DefaultValue(
              KeepHorizontalAlignmentScalars.Instance,
              OptionModule.Map(HorizontalAlignmentMapper.Instance, horizontalAlignment)).Invoke(ScalarList.empty());
          itemScalars = OptionModule.DefaultValue(
              KeepVerticalAlignmentScalars.Instance,
              OptionModule.Map(VerticalAlignmentMapper.Instance, verticalAlignment)).Invoke(itemScalars);
          itemScalars = OptionModule.DefaultValue(
              KeepExpandScalars.Instance,
              OptionModule.Map(ExpandMapper.Instance, expand)).Invoke(itemScalars);

          WidgetBuilder<a, IStackLayoutItem> stackItem = new WidgetBuilder<a, IStackLayoutItem>(
              Fabulous.Eto.StackLayoutItem.WidgetKey,
              (itemScalars,
               FSharpValueOption<WidgetAttribute[]>.NewValueSome(ArrayModule.Choose(ItemWidgetChooser.Instance, new[] { OptionModule.Map(ItemViewAttributeMapper<a>.Instance, itemContent) })),
               FSharpValueOption<WidgetCollectionAttribute[]>.ValueNone));

          Eto.Forms.HorizontalAlignment? centered = Eto.Forms.HorizontalAlignment.Center;
          stackItem = WithScalar(stackItem, new ScalarAttribute(Fabulous.Eto.StackLayoutItem.HorizontalAlignment<object>().Key, centered, 0ul));

          // Compile turns the builder into a Widget, and NewOne wraps it as the single child of
          // the Content.
          return new Content<a>(MutStackArray1.T<Fabulous.Widget>.NewOne(stackItem.Compile()));
        }
    }
}
