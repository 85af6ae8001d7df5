// Stand-in for the Fabulous binding for Eto.Forms: the widget functions with optional arguments
// (F# None is null) that the app calls: View.Label, View.StackLayoutItem, Button.Create and
// StackLayoutItem.Create.
using System;
using Fabulous.ScalarAttributeDefinitions;
using Fabulous.StackAllocatedCollections;
using Microsoft.FSharp.Core;
using Drawing = global::Eto.Drawing;
using Forms = global::Eto.Forms;

namespace Fabulous.Eto
{
    public static class View
    {
        public static WidgetBuilder<TMsg, ILabel> Label<TMsg>(
            FSharpOption<string> text, FSharpOption<Forms.WrapMode> wrap, FSharpOption<Forms.TextAlignment> textAlignment,
            FSharpOption<Forms.HorizontalAlign> horizontalAlign, FSharpOption<Forms.VerticalAlignment> verticalAlignment,
            FSharpOption<Forms.VerticalAlign> verticalAlign, FSharpOption<WidgetBuilder<TMsg, IFont>> font,
            FSharpOption<WidgetBuilder<TMsg, ICursor>> cursor)
        {
            NoFontOrCursor(font, cursor);
            var label = DslHelpers.Empty<TMsg, ILabel>(Fabulous.Eto.Label.WidgetKey);
            label = DslHelpers.With(label, Fabulous.Eto.Label.Text, text);
            label = DslHelpers.With(label, Fabulous.Eto.Label.Wrap, wrap);
            label = DslHelpers.With(label, Fabulous.Eto.Label.TextAlignment, textAlignment);
            if (horizontalAlign != null)
                label = label.AddScalar(Fabulous.Eto.Label.TextAlignment.WithValue(horizontalAlign.Value));
            label = DslHelpers.With(label, Fabulous.Eto.Label.VerticalAlignment, verticalAlignment);
            if (verticalAlign != null)
                label = label.AddScalar(Fabulous.Eto.Label.VerticalAlignment.WithValue(verticalAlign.Value));
            return label;
        }

        /// <summary>content: an FSharpOption of a WidgetBuilder of any control (the compiled library's generic parameter).</summary>
        public static WidgetBuilder<TMsg, IStackLayoutItem> StackLayoutItem<TMsg>(
            object content, FSharpOption<Forms.HorizontalAlignment?> horizontalAlignment,
            FSharpOption<Forms.VerticalAlignment?> verticalAlignment, FSharpOption<bool> expand) =>
            Fabulous.Eto.StackLayoutItem.Create<TMsg>(content, horizontalAlignment, verticalAlignment, expand);

        internal static void NoFontOrCursor(object font, object cursor)
        {
            if (font != null || cursor != null)
                throw new NotSupportedException("The Fabulous stand-in has no Font or Cursor widget yet.");
        }
    }

    public static partial class StackLayoutItem
    {
        /// <summary>content: an FSharpOption of a WidgetBuilder of any control (the compiled library's generic parameter).</summary>
        public static WidgetBuilder<TMsg, IStackLayoutItem> Create<TMsg>(
            object content, FSharpOption<Forms.HorizontalAlignment?> horizontalAlignment,
            FSharpOption<Forms.VerticalAlignment?> verticalAlignment, FSharpOption<bool> expand)
        {
            var item = DslHelpers.Empty<TMsg, IStackLayoutItem>(WidgetKey);
            item = DslHelpers.With(item, HorizontalAlignment<object>(), horizontalAlignment);
            item = DslHelpers.With(item, VerticalAlignment<object>(), verticalAlignment);
            if (expand != null)
                item = item.AddScalar(Expand.WithValue(expand.Value));
            object builder = content?.GetType().GetProperty("Value")?.GetValue(content);
            if (builder != null)
                item = item.AddWidget(Control.WithValue(((IWidgetBuilder)builder).Compile()));
            return item;
        }
    }

    public static partial class Button
    {
        public static WidgetBuilder<TMsg, IButton> Create<TMsg>(
            FSharpOption<string> text, FSharpOption<Drawing.Image> image, FSharpOption<Forms.ButtonImagePosition> imagePosition,
            FSharpOption<Drawing.Size> minimumSize, FSharpOption<Drawing.Size> size, FSharpOption<int> width, FSharpOption<int> height,
            FSharpOption<FSharpFunc<Forms.Button, FSharpFunc<EventArgs, TMsg>>> command,
            FSharpOption<WidgetBuilder<TMsg, IFont>> font, FSharpOption<WidgetBuilder<TMsg, ICursor>> cursor)
        {
            View.NoFontOrCursor(font, cursor);
            var button = DslHelpers.Empty<TMsg, IButton>(WidgetKey);
            button = DslHelpers.With(button, TextControl.Text, text);
            button = DslHelpers.With(button, Image, image);
            button = DslHelpers.With(button, ImagePosition, imagePosition);
            button = DslHelpers.With(button, MinimumSize, minimumSize);
            if (size != null)
                button = button.AddScalar(Control.SizeWithEvent.WithValue(new ValueEventData<Drawing.Size, EventArgs>(size, null)));
            if (width != null)
                button = button.AddScalar(Width.WithValue(width.Value));
            if (height != null)
                button = button.AddScalar(Height.WithValue(height.Value));
            if (command != null)
                button = button.AddScalar(Click.WithValue(command.Value));
            return button;
        }
    }

    internal static class DslHelpers
    {
        public static WidgetBuilder<TMsg, TMarker> Empty<TMsg, TMarker>(int key) =>
            new WidgetBuilder<TMsg, TMarker>(key, (StackList.StackList<ScalarAttribute>.empty(),
                FSharpValueOption<WidgetAttribute[]>.ValueNone, FSharpValueOption<WidgetCollectionAttribute[]>.ValueNone));

        public static WidgetBuilder<TMsg, TMarker> With<TMsg, TMarker, T>(WidgetBuilder<TMsg, TMarker> builder, SimpleScalarAttributeDefinition<T> definition, FSharpOption<T> value) =>
            value == null ? builder : builder.AddScalar(definition.WithValue(value.Value));
    }
}
