using System;
using Fabulous;
using Fabulous.Eto;
using Microsoft.FSharp.Core;
using Drawing = Eto.Drawing;
using Forms = Eto.Forms;
using MountedFileSystemInfo = WelsaRen.Dependencies.MountedFileSystemInfo;
using Scalars = Fabulous.StackAllocatedCollections.StackList.StackList<Fabulous.ScalarAttribute>;
using ScalarsFunc = Microsoft.FSharp.Core.FSharpFunc<Fabulous.StackAllocatedCollections.StackList.StackList<Fabulous.ScalarAttribute>, Fabulous.StackAllocatedCollections.StackList.StackList<Fabulous.ScalarAttribute>>;

namespace Pages.Settings
{
    // The closures of the Settings page's view pieces (View.ThemeButton.cs, View.g.cs, View.Settings.cs):
    // the handlers that turn the controls' events into the page's messages, and for each optional
    // argument of a widget the fallback (None adds nothing) and the setter (Some adds the
    // attribute), the chooser of the given widget attributes and the mappers that make a child
    // widget an attribute.
    public static partial class View
    {
        /// <summary>The caption LabelItem puts beside a control.</summary>
        internal sealed partial class LabelWidget<TMsg, TControl>
        {
            public string labelText;

            internal LabelWidget(string labelText)
            {
                this.labelText = labelText;
            }
        }

        /// <summary>A theme's radio button checked: the theme is set. Unchecking sends nothing.</summary>
        internal sealed class ThemeCheckedHandler<TMsg> : OptimizedClosures.FSharpFunc<bool, EventArgs, TMsg>
        {
            public FSharpFunc<Types.Msg, TMsg> msgMap;
            public WelsaRen.CoreTypes.Theme theme;

            internal ThemeCheckedHandler(FSharpFunc<Types.Msg, TMsg> msgMap, WelsaRen.CoreTypes.Theme theme)
            {
                this.msgMap = msgMap;
                this.theme = theme;
            }

            public override TMsg Invoke(bool isChecked, EventArgs args) => isChecked ? msgMap.Invoke(Types.Msg.NewSetTheme(theme)) : default;
        }

        /// <summary>A drive's "X" clicked: the drive is removed.</summary>
        internal sealed class RemoveDriveClickHandler<TMsg> : OptimizedClosures.FSharpFunc<Forms.LinkButton, EventArgs, TMsg>
        {
            public FSharpFunc<Types.Msg, TMsg> msgMap;
            public MountedFileSystemInfo drive;

            internal RemoveDriveClickHandler(FSharpFunc<Types.Msg, TMsg> msgMap, MountedFileSystemInfo drive)
            {
                this.msgMap = msgMap;
                this.drive = drive;
            }

            public override TMsg Invoke(Forms.LinkButton link, EventArgs args) => msgMap.Invoke(Types.Msg.NewRemoveDrive(drive));
        }

        /// <summary>The link's click handler as its Click attribute.</summary>
        internal sealed class ClickEventMapper<TMsg> : FSharpFunc<FSharpFunc<Forms.LinkButton, FSharpFunc<EventArgs, TMsg>>, ScalarsFunc>
        {
            internal static readonly ClickEventMapper<TMsg> Instance = new ClickEventMapper<TMsg>();

            internal ClickEventMapper()
            {
            }

            public override ScalarsFunc Invoke(FSharpFunc<Forms.LinkButton, FSharpFunc<EventArgs, TMsg>> handler) =>
                new ScalarAdder(Fabulous.Eto.LinkButton.Click.WithValue(handler));
        }

        /// <summary>The handler of the Enabled change, giving its message as object.</summary>
        internal sealed class EnabledEventMapper<TMsg> : FSharpFunc<FSharpFunc<bool, FSharpFunc<EventArgs, TMsg>>, FSharpFunc<bool, FSharpFunc<EventArgs, object>>>
        {
            internal static readonly EnabledEventMapper<TMsg> Instance = new EnabledEventMapper<TMsg>();

            internal EnabledEventMapper()
            {
            }

            public override FSharpFunc<bool, FSharpFunc<EventArgs, object>> Invoke(FSharpFunc<bool, FSharpFunc<EventArgs, TMsg>> handler) =>
                new BoxedHandler<bool, EventArgs, TMsg>(handler);
        }

        // BuildThemeButton: the radio button and its item.
        internal sealed class TextAttributeTransform : FSharpFunc<Scalars, Scalars>
        {
            internal static readonly TextAttributeTransform Instance = new TextAttributeTransform();

            internal TextAttributeTransform()
            {
            }

            public override Scalars Invoke(Scalars scalars) => scalars;
        }

        internal sealed class TextAttributeMapper : FSharpFunc<string, ScalarsFunc>
        {
            internal static readonly TextAttributeMapper Instance = new TextAttributeMapper();

            internal TextAttributeMapper()
            {
            }

            public override ScalarsFunc Invoke(string value) => new ScalarAdder(Fabulous.Eto.TextControl.Text.WithValue(value));
        }

        internal sealed class RadioClickTransform : FSharpFunc<Scalars, Scalars>
        {
            internal static readonly RadioClickTransform Instance = new RadioClickTransform();

            internal RadioClickTransform()
            {
            }

            public override Scalars Invoke(Scalars scalars) => scalars;
        }

        /// <summary>The radio button's click handler as its Click attribute.</summary>
        internal sealed class RadioButtonMessageMapper<TMsg> : FSharpFunc<FSharpFunc<Forms.RadioButton, FSharpFunc<EventArgs, TMsg>>, ScalarsFunc>
        {
            internal static readonly RadioButtonMessageMapper<TMsg> Instance = new RadioButtonMessageMapper<TMsg>();

            internal RadioButtonMessageMapper()
            {
            }

            public override ScalarsFunc Invoke(FSharpFunc<Forms.RadioButton, FSharpFunc<EventArgs, TMsg>> handler) =>
                new ScalarAdder(Fabulous.Eto.RadioButton.Click.WithValue(handler));
        }

        /// <summary>The handler of the Checked change, giving its message as object.</summary>
        internal sealed class CheckedEventDataMapper<TMsg> : FSharpFunc<FSharpFunc<bool, FSharpFunc<EventArgs, TMsg>>, FSharpFunc<bool, FSharpFunc<EventArgs, object>>>
        {
            internal static readonly CheckedEventDataMapper<TMsg> Instance = new CheckedEventDataMapper<TMsg>();

            internal CheckedEventDataMapper()
            {
            }

            public override FSharpFunc<bool, FSharpFunc<EventArgs, object>> Invoke(FSharpFunc<bool, FSharpFunc<EventArgs, TMsg>> handler) =>
                new BoxedHandler<bool, EventArgs, TMsg>(handler);
        }

        internal sealed class OptionalAttributeFilter : FSharpFunc<FSharpOption<WidgetAttribute>, FSharpOption<WidgetAttribute>>
        {
            internal static readonly OptionalAttributeFilter Instance = new OptionalAttributeFilter();

            internal OptionalAttributeFilter()
            {
            }

            public override FSharpOption<WidgetAttribute> Invoke(FSharpOption<WidgetAttribute> attribute) => attribute;
        }

        internal sealed class FontWidgetMapper<TMsg> : FSharpFunc<WidgetBuilder<TMsg, IFont>, WidgetAttribute>
        {
            internal static readonly FontWidgetMapper<TMsg> Instance = new FontWidgetMapper<TMsg>();

            internal FontWidgetMapper()
            {
            }

            public override WidgetAttribute Invoke(WidgetBuilder<TMsg, IFont> builder) => Fabulous.Eto.CommonControl.Font.WithValue(builder.Compile());
        }

        internal sealed class CursorWidgetMapper<TMsg> : FSharpFunc<WidgetBuilder<TMsg, ICursor>, WidgetAttribute>
        {
            internal static readonly CursorWidgetMapper<TMsg> Instance = new CursorWidgetMapper<TMsg>();

            internal CursorWidgetMapper()
            {
            }

            public override WidgetAttribute Invoke(WidgetBuilder<TMsg, ICursor> builder) => Fabulous.Eto.Control.Cursor.WithValue(builder.Compile());
        }

        internal sealed class HorizontalAlignmentTransform : FSharpFunc<Scalars, Scalars>
        {
            internal static readonly HorizontalAlignmentTransform Instance = new HorizontalAlignmentTransform();

            internal HorizontalAlignmentTransform()
            {
            }

            public override Scalars Invoke(Scalars scalars) => scalars;
        }

        internal sealed class HorizontalAlignmentMapper : FSharpFunc<Forms.HorizontalAlignment?, ScalarsFunc>
        {
            internal static readonly HorizontalAlignmentMapper Instance = new HorizontalAlignmentMapper();

            internal HorizontalAlignmentMapper()
            {
            }

            public override ScalarsFunc Invoke(Forms.HorizontalAlignment? value) => new ScalarAdder(Fabulous.Eto.StackLayoutItem.HorizontalAlignment<object>().WithValue(value));
        }

        internal sealed class VerticalAlignmentTransform : FSharpFunc<Scalars, Scalars>
        {
            internal static readonly VerticalAlignmentTransform Instance = new VerticalAlignmentTransform();

            internal VerticalAlignmentTransform()
            {
            }

            public override Scalars Invoke(Scalars scalars) => scalars;
        }

        internal sealed class VerticalAlignmentMapper : FSharpFunc<Forms.VerticalAlignment?, ScalarsFunc>
        {
            internal static readonly VerticalAlignmentMapper Instance = new VerticalAlignmentMapper();

            internal VerticalAlignmentMapper()
            {
            }

            public override ScalarsFunc Invoke(Forms.VerticalAlignment? value) => new ScalarAdder(Fabulous.Eto.StackLayoutItem.VerticalAlignment<object>().WithValue(value));
        }

        internal sealed class ExpandTransform : FSharpFunc<Scalars, Scalars>
        {
            internal static readonly ExpandTransform Instance = new ExpandTransform();

            internal ExpandTransform()
            {
            }

            public override Scalars Invoke(Scalars scalars) => scalars;
        }

        /// <summary>The item's expand flag.</summary>
        internal sealed class ExpandAttributeMapper : FSharpFunc<bool, ScalarsFunc>
        {
            internal static readonly ExpandAttributeMapper Instance = new ExpandAttributeMapper();

            internal ExpandAttributeMapper()
            {
            }

            public override ScalarsFunc Invoke(bool value) => new ScalarAdder(Fabulous.Eto.StackLayoutItem.Expand.WithValue(value));
        }

        internal sealed class OptionalAttributeChooser : FSharpFunc<FSharpOption<WidgetAttribute>, FSharpOption<WidgetAttribute>>
        {
            internal static readonly OptionalAttributeChooser Instance = new OptionalAttributeChooser();

            internal OptionalAttributeChooser()
            {
            }

            public override FSharpOption<WidgetAttribute> Invoke(FSharpOption<WidgetAttribute> attribute) => attribute;
        }

        /// <summary>The radio button as the item's control.</summary>
        internal sealed class ButtonWidgetMapper<TMsg> : FSharpFunc<WidgetBuilder<TMsg, IRadioButton>, WidgetAttribute>
        {
            internal static readonly ButtonWidgetMapper<TMsg> Instance = new ButtonWidgetMapper<TMsg>();

            internal ButtonWidgetMapper()
            {
            }

            public override WidgetAttribute Invoke(WidgetBuilder<TMsg, IRadioButton> builder) => Fabulous.Eto.StackLayoutItem.Control.WithValue(builder.Compile());
        }

        // BuildWelcomeContent: the title label and its item.
        internal sealed class TitleTextUnchanged : FSharpFunc<Scalars, Scalars>
        {
            internal static readonly TitleTextUnchanged Instance = new TitleTextUnchanged();

            internal TitleTextUnchanged()
            {
            }

            public override Scalars Invoke(Scalars scalars) => scalars;
        }
        internal sealed class TitleTextSetter : FSharpFunc<string, ScalarsFunc>
        {
            internal static readonly TitleTextSetter Instance = new TitleTextSetter();

            internal TitleTextSetter()
            {
            }

            public override ScalarsFunc Invoke(string value) => new ScalarAdder(Fabulous.Eto.Label.Text.WithValue(value));
        }
        internal sealed class TitleWrapUnchanged : FSharpFunc<Scalars, Scalars>
        {
            internal static readonly TitleWrapUnchanged Instance = new TitleWrapUnchanged();

            internal TitleWrapUnchanged()
            {
            }

            public override Scalars Invoke(Scalars scalars) => scalars;
        }
        internal sealed class TitleWrapSetter : FSharpFunc<Forms.WrapMode, ScalarsFunc>
        {
            internal static readonly TitleWrapSetter Instance = new TitleWrapSetter();

            internal TitleWrapSetter()
            {
            }

            public override ScalarsFunc Invoke(Forms.WrapMode value) => new ScalarAdder(Fabulous.Eto.Label.Wrap.WithValue(value));
        }
        internal sealed class TitleTextAlignmentUnchanged : FSharpFunc<Scalars, Scalars>
        {
            internal static readonly TitleTextAlignmentUnchanged Instance = new TitleTextAlignmentUnchanged();

            internal TitleTextAlignmentUnchanged()
            {
            }

            public override Scalars Invoke(Scalars scalars) => scalars;
        }
        internal sealed class TitleTextAlignmentSetter : FSharpFunc<Forms.TextAlignment, ScalarsFunc>
        {
            internal static readonly TitleTextAlignmentSetter Instance = new TitleTextAlignmentSetter();

            internal TitleTextAlignmentSetter()
            {
            }

            public override ScalarsFunc Invoke(Forms.TextAlignment value) => new ScalarAdder(Fabulous.Eto.Label.TextAlignment.WithValue(value));
        }
        internal sealed class TitleHorizontalAlignUnchanged : FSharpFunc<Scalars, Scalars>
        {
            internal static readonly TitleHorizontalAlignUnchanged Instance = new TitleHorizontalAlignUnchanged();

            internal TitleHorizontalAlignUnchanged()
            {
            }

            public override Scalars Invoke(Scalars scalars) => scalars;
        }
        internal sealed class TitleHorizontalAlignSetter : FSharpFunc<Forms.HorizontalAlign, ScalarsFunc>
        {
            internal static readonly TitleHorizontalAlignSetter Instance = new TitleHorizontalAlignSetter();

            internal TitleHorizontalAlignSetter()
            {
            }

            public override ScalarsFunc Invoke(Forms.HorizontalAlign value) => new ScalarAdder(Fabulous.Eto.Label.TextAlignment.WithValue(value));
        }
        internal sealed class TitleVerticalAlignmentUnchanged : FSharpFunc<Scalars, Scalars>
        {
            internal static readonly TitleVerticalAlignmentUnchanged Instance = new TitleVerticalAlignmentUnchanged();

            internal TitleVerticalAlignmentUnchanged()
            {
            }

            public override Scalars Invoke(Scalars scalars) => scalars;
        }
        internal sealed class TitleVerticalAlignmentSetter : FSharpFunc<Forms.VerticalAlignment, ScalarsFunc>
        {
            internal static readonly TitleVerticalAlignmentSetter Instance = new TitleVerticalAlignmentSetter();

            internal TitleVerticalAlignmentSetter()
            {
            }

            public override ScalarsFunc Invoke(Forms.VerticalAlignment value) => new ScalarAdder(Fabulous.Eto.Label.VerticalAlignment.WithValue(value));
        }
        internal sealed class TitleVerticalAlignUnchanged : FSharpFunc<Scalars, Scalars>
        {
            internal static readonly TitleVerticalAlignUnchanged Instance = new TitleVerticalAlignUnchanged();

            internal TitleVerticalAlignUnchanged()
            {
            }

            public override Scalars Invoke(Scalars scalars) => scalars;
        }
        internal sealed class TitleVerticalAlignSetter : FSharpFunc<Forms.VerticalAlign, ScalarsFunc>
        {
            internal static readonly TitleVerticalAlignSetter Instance = new TitleVerticalAlignSetter();

            internal TitleVerticalAlignSetter()
            {
            }

            public override ScalarsFunc Invoke(Forms.VerticalAlign value) => new ScalarAdder(Fabulous.Eto.Label.VerticalAlignment.WithValue(value));
        }
        internal sealed class TitleFontMapper<TMsg> : FSharpFunc<WidgetBuilder<TMsg, IFont>, WidgetAttribute>
        {
            internal static readonly TitleFontMapper<TMsg> Instance = new TitleFontMapper<TMsg>();

            internal TitleFontMapper()
            {
            }

            public override WidgetAttribute Invoke(WidgetBuilder<TMsg, IFont> builder) => Fabulous.Eto.CommonControl.Font.WithValue(builder.Compile());
        }
        internal sealed class TitleCursorMapper<TMsg> : FSharpFunc<WidgetBuilder<TMsg, ICursor>, WidgetAttribute>
        {
            internal static readonly TitleCursorMapper<TMsg> Instance = new TitleCursorMapper<TMsg>();

            internal TitleCursorMapper()
            {
            }

            public override WidgetAttribute Invoke(WidgetBuilder<TMsg, ICursor> builder) => Fabulous.Eto.Control.Cursor.WithValue(builder.Compile());
        }
        internal sealed class TitleAttributeFilter : FSharpFunc<FSharpOption<WidgetAttribute>, FSharpOption<WidgetAttribute>>
        {
            internal static readonly TitleAttributeFilter Instance = new TitleAttributeFilter();

            internal TitleAttributeFilter()
            {
            }

            public override FSharpOption<WidgetAttribute> Invoke(FSharpOption<WidgetAttribute> attribute) => attribute;
        }
        internal sealed class TitleItemHorizontalUnchanged : FSharpFunc<Scalars, Scalars>
        {
            internal static readonly TitleItemHorizontalUnchanged Instance = new TitleItemHorizontalUnchanged();

            internal TitleItemHorizontalUnchanged()
            {
            }

            public override Scalars Invoke(Scalars scalars) => scalars;
        }
        internal sealed class TitleItemHorizontalSetter : FSharpFunc<Forms.HorizontalAlignment?, ScalarsFunc>
        {
            internal static readonly TitleItemHorizontalSetter Instance = new TitleItemHorizontalSetter();

            internal TitleItemHorizontalSetter()
            {
            }

            public override ScalarsFunc Invoke(Forms.HorizontalAlignment? value) => new ScalarAdder(Fabulous.Eto.StackLayoutItem.HorizontalAlignment<object>().WithValue(value));
        }
        internal sealed class TitleItemVerticalUnchanged : FSharpFunc<Scalars, Scalars>
        {
            internal static readonly TitleItemVerticalUnchanged Instance = new TitleItemVerticalUnchanged();

            internal TitleItemVerticalUnchanged()
            {
            }

            public override Scalars Invoke(Scalars scalars) => scalars;
        }
        internal sealed class TitleItemVerticalSetter : FSharpFunc<Forms.VerticalAlignment?, ScalarsFunc>
        {
            internal static readonly TitleItemVerticalSetter Instance = new TitleItemVerticalSetter();

            internal TitleItemVerticalSetter()
            {
            }

            public override ScalarsFunc Invoke(Forms.VerticalAlignment? value) => new ScalarAdder(Fabulous.Eto.StackLayoutItem.VerticalAlignment<object>().WithValue(value));
        }
        internal sealed class TitleItemFlagUnchanged : FSharpFunc<Scalars, Scalars>
        {
            internal static readonly TitleItemFlagUnchanged Instance = new TitleItemFlagUnchanged();

            internal TitleItemFlagUnchanged()
            {
            }

            public override Scalars Invoke(Scalars scalars) => scalars;
        }
        internal sealed class TitleItemFlagSetter : FSharpFunc<bool, ScalarsFunc>
        {
            internal static readonly TitleItemFlagSetter Instance = new TitleItemFlagSetter();

            internal TitleItemFlagSetter()
            {
            }

            public override ScalarsFunc Invoke(bool value) => new ScalarAdder(Fabulous.Eto.StackLayoutItem.Expand.WithValue(value));
        }
        internal sealed class TitleItemControlMapper<TMsg> : FSharpFunc<WidgetBuilder<TMsg, ILabel>, WidgetAttribute>
        {
            internal static readonly TitleItemControlMapper<TMsg> Instance = new TitleItemControlMapper<TMsg>();

            internal TitleItemControlMapper()
            {
            }

            public override WidgetAttribute Invoke(WidgetBuilder<TMsg, ILabel> builder) => Fabulous.Eto.StackLayoutItem.Control.WithValue(builder.Compile());
        }
        internal sealed class TitleItemAttributeFilter : FSharpFunc<FSharpOption<WidgetAttribute>, FSharpOption<WidgetAttribute>>
        {
            internal static readonly TitleItemAttributeFilter Instance = new TitleItemAttributeFilter();

            internal TitleItemAttributeFilter()
            {
            }

            public override FSharpOption<WidgetAttribute> Invoke(FSharpOption<WidgetAttribute> attribute) => attribute;
        }
        // BuildWelcomeContent: the description label and its item.
        internal sealed class DescriptionTextUnchanged : FSharpFunc<Scalars, Scalars>
        {
            internal static readonly DescriptionTextUnchanged Instance = new DescriptionTextUnchanged();

            internal DescriptionTextUnchanged()
            {
            }

            public override Scalars Invoke(Scalars scalars) => scalars;
        }
        internal sealed class DescriptionTextSetter : FSharpFunc<string, ScalarsFunc>
        {
            internal static readonly DescriptionTextSetter Instance = new DescriptionTextSetter();

            internal DescriptionTextSetter()
            {
            }

            public override ScalarsFunc Invoke(string value) => new ScalarAdder(Fabulous.Eto.Label.Text.WithValue(value));
        }
        internal sealed class DescriptionWrapUnchanged : FSharpFunc<Scalars, Scalars>
        {
            internal static readonly DescriptionWrapUnchanged Instance = new DescriptionWrapUnchanged();

            internal DescriptionWrapUnchanged()
            {
            }

            public override Scalars Invoke(Scalars scalars) => scalars;
        }
        internal sealed class DescriptionWrapSetter : FSharpFunc<Forms.WrapMode, ScalarsFunc>
        {
            internal static readonly DescriptionWrapSetter Instance = new DescriptionWrapSetter();

            internal DescriptionWrapSetter()
            {
            }

            public override ScalarsFunc Invoke(Forms.WrapMode value) => new ScalarAdder(Fabulous.Eto.Label.Wrap.WithValue(value));
        }
        internal sealed class DescriptionTextAlignmentUnchanged : FSharpFunc<Scalars, Scalars>
        {
            internal static readonly DescriptionTextAlignmentUnchanged Instance = new DescriptionTextAlignmentUnchanged();

            internal DescriptionTextAlignmentUnchanged()
            {
            }

            public override Scalars Invoke(Scalars scalars) => scalars;
        }
        internal sealed class DescriptionTextAlignmentSetter : FSharpFunc<Forms.TextAlignment, ScalarsFunc>
        {
            internal static readonly DescriptionTextAlignmentSetter Instance = new DescriptionTextAlignmentSetter();

            internal DescriptionTextAlignmentSetter()
            {
            }

            public override ScalarsFunc Invoke(Forms.TextAlignment value) => new ScalarAdder(Fabulous.Eto.Label.TextAlignment.WithValue(value));
        }
        internal sealed class DescriptionHorizontalAlignUnchanged : FSharpFunc<Scalars, Scalars>
        {
            internal static readonly DescriptionHorizontalAlignUnchanged Instance = new DescriptionHorizontalAlignUnchanged();

            internal DescriptionHorizontalAlignUnchanged()
            {
            }

            public override Scalars Invoke(Scalars scalars) => scalars;
        }
        internal sealed class DescriptionHorizontalAlignSetter : FSharpFunc<Forms.HorizontalAlign, ScalarsFunc>
        {
            internal static readonly DescriptionHorizontalAlignSetter Instance = new DescriptionHorizontalAlignSetter();

            internal DescriptionHorizontalAlignSetter()
            {
            }

            public override ScalarsFunc Invoke(Forms.HorizontalAlign value) => new ScalarAdder(Fabulous.Eto.Label.TextAlignment.WithValue(value));
        }
        internal sealed class DescriptionVerticalAlignmentUnchanged : FSharpFunc<Scalars, Scalars>
        {
            internal static readonly DescriptionVerticalAlignmentUnchanged Instance = new DescriptionVerticalAlignmentUnchanged();

            internal DescriptionVerticalAlignmentUnchanged()
            {
            }

            public override Scalars Invoke(Scalars scalars) => scalars;
        }
        internal sealed class DescriptionVerticalAlignmentSetter : FSharpFunc<Forms.VerticalAlignment, ScalarsFunc>
        {
            internal static readonly DescriptionVerticalAlignmentSetter Instance = new DescriptionVerticalAlignmentSetter();

            internal DescriptionVerticalAlignmentSetter()
            {
            }

            public override ScalarsFunc Invoke(Forms.VerticalAlignment value) => new ScalarAdder(Fabulous.Eto.Label.VerticalAlignment.WithValue(value));
        }
        internal sealed class DescriptionVerticalAlignUnchanged : FSharpFunc<Scalars, Scalars>
        {
            internal static readonly DescriptionVerticalAlignUnchanged Instance = new DescriptionVerticalAlignUnchanged();

            internal DescriptionVerticalAlignUnchanged()
            {
            }

            public override Scalars Invoke(Scalars scalars) => scalars;
        }
        internal sealed class DescriptionVerticalAlignSetter : FSharpFunc<Forms.VerticalAlign, ScalarsFunc>
        {
            internal static readonly DescriptionVerticalAlignSetter Instance = new DescriptionVerticalAlignSetter();

            internal DescriptionVerticalAlignSetter()
            {
            }

            public override ScalarsFunc Invoke(Forms.VerticalAlign value) => new ScalarAdder(Fabulous.Eto.Label.VerticalAlignment.WithValue(value));
        }
        internal sealed class DescriptionFontMapper<TMsg> : FSharpFunc<WidgetBuilder<TMsg, IFont>, WidgetAttribute>
        {
            internal static readonly DescriptionFontMapper<TMsg> Instance = new DescriptionFontMapper<TMsg>();

            internal DescriptionFontMapper()
            {
            }

            public override WidgetAttribute Invoke(WidgetBuilder<TMsg, IFont> builder) => Fabulous.Eto.CommonControl.Font.WithValue(builder.Compile());
        }
        internal sealed class DescriptionCursorMapper<TMsg> : FSharpFunc<WidgetBuilder<TMsg, ICursor>, WidgetAttribute>
        {
            internal static readonly DescriptionCursorMapper<TMsg> Instance = new DescriptionCursorMapper<TMsg>();

            internal DescriptionCursorMapper()
            {
            }

            public override WidgetAttribute Invoke(WidgetBuilder<TMsg, ICursor> builder) => Fabulous.Eto.Control.Cursor.WithValue(builder.Compile());
        }
        internal sealed class DescriptionAttributeFilter : FSharpFunc<FSharpOption<WidgetAttribute>, FSharpOption<WidgetAttribute>>
        {
            internal static readonly DescriptionAttributeFilter Instance = new DescriptionAttributeFilter();

            internal DescriptionAttributeFilter()
            {
            }

            public override FSharpOption<WidgetAttribute> Invoke(FSharpOption<WidgetAttribute> attribute) => attribute;
        }
        internal sealed class DescriptionItemHorizontalUnchanged : FSharpFunc<Scalars, Scalars>
        {
            internal static readonly DescriptionItemHorizontalUnchanged Instance = new DescriptionItemHorizontalUnchanged();

            internal DescriptionItemHorizontalUnchanged()
            {
            }

            public override Scalars Invoke(Scalars scalars) => scalars;
        }
        internal sealed class DescriptionItemHorizontalSetter : FSharpFunc<Forms.HorizontalAlignment?, ScalarsFunc>
        {
            internal static readonly DescriptionItemHorizontalSetter Instance = new DescriptionItemHorizontalSetter();

            internal DescriptionItemHorizontalSetter()
            {
            }

            public override ScalarsFunc Invoke(Forms.HorizontalAlignment? value) => new ScalarAdder(Fabulous.Eto.StackLayoutItem.HorizontalAlignment<object>().WithValue(value));
        }
        internal sealed class DescriptionItemVerticalUnchanged : FSharpFunc<Scalars, Scalars>
        {
            internal static readonly DescriptionItemVerticalUnchanged Instance = new DescriptionItemVerticalUnchanged();

            internal DescriptionItemVerticalUnchanged()
            {
            }

            public override Scalars Invoke(Scalars scalars) => scalars;
        }
        internal sealed class DescriptionItemVerticalSetter : FSharpFunc<Forms.VerticalAlignment?, ScalarsFunc>
        {
            internal static readonly DescriptionItemVerticalSetter Instance = new DescriptionItemVerticalSetter();

            internal DescriptionItemVerticalSetter()
            {
            }

            public override ScalarsFunc Invoke(Forms.VerticalAlignment? value) => new ScalarAdder(Fabulous.Eto.StackLayoutItem.VerticalAlignment<object>().WithValue(value));
        }
        internal sealed class DescriptionItemFlagUnchanged : FSharpFunc<Scalars, Scalars>
        {
            internal static readonly DescriptionItemFlagUnchanged Instance = new DescriptionItemFlagUnchanged();

            internal DescriptionItemFlagUnchanged()
            {
            }

            public override Scalars Invoke(Scalars scalars) => scalars;
        }
        internal sealed class DescriptionItemFlagSetter : FSharpFunc<bool, ScalarsFunc>
        {
            internal static readonly DescriptionItemFlagSetter Instance = new DescriptionItemFlagSetter();

            internal DescriptionItemFlagSetter()
            {
            }

            public override ScalarsFunc Invoke(bool value) => new ScalarAdder(Fabulous.Eto.StackLayoutItem.Expand.WithValue(value));
        }
        internal sealed class DescriptionItemControlMapper<TMsg> : FSharpFunc<WidgetBuilder<TMsg, ILabel>, WidgetAttribute>
        {
            internal static readonly DescriptionItemControlMapper<TMsg> Instance = new DescriptionItemControlMapper<TMsg>();

            internal DescriptionItemControlMapper()
            {
            }

            public override WidgetAttribute Invoke(WidgetBuilder<TMsg, ILabel> builder) => Fabulous.Eto.StackLayoutItem.Control.WithValue(builder.Compile());
        }
        internal sealed class DescriptionItemAttributeFilter : FSharpFunc<FSharpOption<WidgetAttribute>, FSharpOption<WidgetAttribute>>
        {
            internal static readonly DescriptionItemAttributeFilter Instance = new DescriptionItemAttributeFilter();

            internal DescriptionItemAttributeFilter()
            {
            }

            public override FSharpOption<WidgetAttribute> Invoke(FSharpOption<WidgetAttribute> attribute) => attribute;
        }
        // BuildDriveRow: the drive row, its path label, its "X" link and their items.
        internal sealed class RowOrientationMapper : FSharpFunc<Forms.Orientation, ScalarsFunc>
        {
            internal static readonly RowOrientationMapper Instance = new RowOrientationMapper();

            internal RowOrientationMapper()
            {
            }

            public override ScalarsFunc Invoke(Forms.Orientation value) => new ScalarAdder(Fabulous.Eto.StackLayout.Orientation.WithValue(value));
        }
        internal sealed class RowOrientationDefault : FSharpFunc<Scalars, Scalars>
        {
            internal static readonly RowOrientationDefault Instance = new RowOrientationDefault();

            internal RowOrientationDefault()
            {
            }

            public override Scalars Invoke(Scalars scalars) => scalars;
        }
        internal sealed class RowSpacingMapper : FSharpFunc<int, ScalarsFunc>
        {
            internal static readonly RowSpacingMapper Instance = new RowSpacingMapper();

            internal RowSpacingMapper()
            {
            }

            public override ScalarsFunc Invoke(int value) => new ScalarAdder(Fabulous.Eto.StackLayout.Spacing.WithValue(value));
        }
        internal sealed class RowSpacingDefault : FSharpFunc<Scalars, Scalars>
        {
            internal static readonly RowSpacingDefault Instance = new RowSpacingDefault();

            internal RowSpacingDefault()
            {
            }

            public override Scalars Invoke(Scalars scalars) => scalars;
        }
        internal sealed class RowHorizontalContentMapper : FSharpFunc<Forms.HorizontalAlignment, ScalarsFunc>
        {
            internal static readonly RowHorizontalContentMapper Instance = new RowHorizontalContentMapper();

            internal RowHorizontalContentMapper()
            {
            }

            public override ScalarsFunc Invoke(Forms.HorizontalAlignment value) => new ScalarAdder(Fabulous.Eto.StackLayout.HorizontalContentAlignment.WithValue(value));
        }
        internal sealed class RowHorizontalContentDefault : FSharpFunc<Scalars, Scalars>
        {
            internal static readonly RowHorizontalContentDefault Instance = new RowHorizontalContentDefault();

            internal RowHorizontalContentDefault()
            {
            }

            public override Scalars Invoke(Scalars scalars) => scalars;
        }
        internal sealed class RowVerticalContentMapper : FSharpFunc<Forms.VerticalAlignment, ScalarsFunc>
        {
            internal static readonly RowVerticalContentMapper Instance = new RowVerticalContentMapper();

            internal RowVerticalContentMapper()
            {
            }

            public override ScalarsFunc Invoke(Forms.VerticalAlignment value) => new ScalarAdder(Fabulous.Eto.StackLayout.VerticalContentAlignment.WithValue(value));
        }
        internal sealed class RowVerticalContentDefault : FSharpFunc<Scalars, Scalars>
        {
            internal static readonly RowVerticalContentDefault Instance = new RowVerticalContentDefault();

            internal RowVerticalContentDefault()
            {
            }

            public override Scalars Invoke(Scalars scalars) => scalars;
        }
        internal sealed class RowFlagMapper : FSharpFunc<bool, ScalarsFunc>
        {
            internal static readonly RowFlagMapper Instance = new RowFlagMapper();

            internal RowFlagMapper()
            {
            }

            public override ScalarsFunc Invoke(bool value) => new ScalarAdder(Fabulous.Eto.StackLayout.AlignLabels.WithValue(value));
        }
        internal sealed class RowFlagDefault : FSharpFunc<Scalars, Scalars>
        {
            internal static readonly RowFlagDefault Instance = new RowFlagDefault();

            internal RowFlagDefault()
            {
            }

            public override Scalars Invoke(Scalars scalars) => scalars;
        }
        internal sealed class PathTextMapper : FSharpFunc<string, ScalarsFunc>
        {
            internal static readonly PathTextMapper Instance = new PathTextMapper();

            internal PathTextMapper()
            {
            }

            public override ScalarsFunc Invoke(string value) => new ScalarAdder(Fabulous.Eto.Label.Text.WithValue(value));
        }
        internal sealed class PathTextDefault : FSharpFunc<Scalars, Scalars>
        {
            internal static readonly PathTextDefault Instance = new PathTextDefault();

            internal PathTextDefault()
            {
            }

            public override Scalars Invoke(Scalars scalars) => scalars;
        }
        internal sealed class PathWrapMapper : FSharpFunc<Forms.WrapMode, ScalarsFunc>
        {
            internal static readonly PathWrapMapper Instance = new PathWrapMapper();

            internal PathWrapMapper()
            {
            }

            public override ScalarsFunc Invoke(Forms.WrapMode value) => new ScalarAdder(Fabulous.Eto.Label.Wrap.WithValue(value));
        }
        internal sealed class PathWrapDefault : FSharpFunc<Scalars, Scalars>
        {
            internal static readonly PathWrapDefault Instance = new PathWrapDefault();

            internal PathWrapDefault()
            {
            }

            public override Scalars Invoke(Scalars scalars) => scalars;
        }
        internal sealed class PathTextAlignmentMapper : FSharpFunc<Forms.TextAlignment, ScalarsFunc>
        {
            internal static readonly PathTextAlignmentMapper Instance = new PathTextAlignmentMapper();

            internal PathTextAlignmentMapper()
            {
            }

            public override ScalarsFunc Invoke(Forms.TextAlignment value) => new ScalarAdder(Fabulous.Eto.Label.TextAlignment.WithValue(value));
        }
        internal sealed class PathTextAlignmentDefault : FSharpFunc<Scalars, Scalars>
        {
            internal static readonly PathTextAlignmentDefault Instance = new PathTextAlignmentDefault();

            internal PathTextAlignmentDefault()
            {
            }

            public override Scalars Invoke(Scalars scalars) => scalars;
        }
        internal sealed class PathHorizontalAlignMapper : FSharpFunc<Forms.HorizontalAlign, ScalarsFunc>
        {
            internal static readonly PathHorizontalAlignMapper Instance = new PathHorizontalAlignMapper();

            internal PathHorizontalAlignMapper()
            {
            }

            public override ScalarsFunc Invoke(Forms.HorizontalAlign value) => new ScalarAdder(Fabulous.Eto.Label.TextAlignment.WithValue(value));
        }
        internal sealed class PathHorizontalAlignDefault : FSharpFunc<Scalars, Scalars>
        {
            internal static readonly PathHorizontalAlignDefault Instance = new PathHorizontalAlignDefault();

            internal PathHorizontalAlignDefault()
            {
            }

            public override Scalars Invoke(Scalars scalars) => scalars;
        }
        internal sealed class PathVerticalAlignmentMapper : FSharpFunc<Forms.VerticalAlignment, ScalarsFunc>
        {
            internal static readonly PathVerticalAlignmentMapper Instance = new PathVerticalAlignmentMapper();

            internal PathVerticalAlignmentMapper()
            {
            }

            public override ScalarsFunc Invoke(Forms.VerticalAlignment value) => new ScalarAdder(Fabulous.Eto.Label.VerticalAlignment.WithValue(value));
        }
        internal sealed class PathVerticalAlignmentDefault : FSharpFunc<Scalars, Scalars>
        {
            internal static readonly PathVerticalAlignmentDefault Instance = new PathVerticalAlignmentDefault();

            internal PathVerticalAlignmentDefault()
            {
            }

            public override Scalars Invoke(Scalars scalars) => scalars;
        }
        internal sealed class PathVerticalAlignMapper : FSharpFunc<Forms.VerticalAlign, ScalarsFunc>
        {
            internal static readonly PathVerticalAlignMapper Instance = new PathVerticalAlignMapper();

            internal PathVerticalAlignMapper()
            {
            }

            public override ScalarsFunc Invoke(Forms.VerticalAlign value) => new ScalarAdder(Fabulous.Eto.Label.VerticalAlignment.WithValue(value));
        }
        internal sealed class PathVerticalAlignDefault : FSharpFunc<Scalars, Scalars>
        {
            internal static readonly PathVerticalAlignDefault Instance = new PathVerticalAlignDefault();

            internal PathVerticalAlignDefault()
            {
            }

            public override Scalars Invoke(Scalars scalars) => scalars;
        }
        internal sealed class PathAttributeChooser : FSharpFunc<FSharpOption<WidgetAttribute>, FSharpOption<WidgetAttribute>>
        {
            internal static readonly PathAttributeChooser Instance = new PathAttributeChooser();

            internal PathAttributeChooser()
            {
            }

            public override FSharpOption<WidgetAttribute> Invoke(FSharpOption<WidgetAttribute> attribute) => attribute;
        }
        internal sealed class FontAttributeMapper<TMsg> : FSharpFunc<WidgetBuilder<TMsg, IFont>, WidgetAttribute>
        {
            internal static readonly FontAttributeMapper<TMsg> Instance = new FontAttributeMapper<TMsg>();

            internal FontAttributeMapper()
            {
            }

            public override WidgetAttribute Invoke(WidgetBuilder<TMsg, IFont> builder) => Fabulous.Eto.CommonControl.Font.WithValue(builder.Compile());
        }
        internal sealed class CursorAttributeMapper<TMsg> : FSharpFunc<WidgetBuilder<TMsg, ICursor>, WidgetAttribute>
        {
            internal static readonly CursorAttributeMapper<TMsg> Instance = new CursorAttributeMapper<TMsg>();

            internal CursorAttributeMapper()
            {
            }

            public override WidgetAttribute Invoke(WidgetBuilder<TMsg, ICursor> builder) => Fabulous.Eto.Control.Cursor.WithValue(builder.Compile());
        }
        internal sealed class PathItemHorizontalMapper : FSharpFunc<Forms.HorizontalAlignment?, ScalarsFunc>
        {
            internal static readonly PathItemHorizontalMapper Instance = new PathItemHorizontalMapper();

            internal PathItemHorizontalMapper()
            {
            }

            public override ScalarsFunc Invoke(Forms.HorizontalAlignment? value) => new ScalarAdder(Fabulous.Eto.StackLayoutItem.HorizontalAlignment<object>().WithValue(value));
        }
        internal sealed class PathItemHorizontalDefault : FSharpFunc<Scalars, Scalars>
        {
            internal static readonly PathItemHorizontalDefault Instance = new PathItemHorizontalDefault();

            internal PathItemHorizontalDefault()
            {
            }

            public override Scalars Invoke(Scalars scalars) => scalars;
        }
        internal sealed class PathItemVerticalMapper : FSharpFunc<Forms.VerticalAlignment?, ScalarsFunc>
        {
            internal static readonly PathItemVerticalMapper Instance = new PathItemVerticalMapper();

            internal PathItemVerticalMapper()
            {
            }

            public override ScalarsFunc Invoke(Forms.VerticalAlignment? value) => new ScalarAdder(Fabulous.Eto.StackLayoutItem.VerticalAlignment<object>().WithValue(value));
        }
        internal sealed class PathItemVerticalDefault : FSharpFunc<Scalars, Scalars>
        {
            internal static readonly PathItemVerticalDefault Instance = new PathItemVerticalDefault();

            internal PathItemVerticalDefault()
            {
            }

            public override Scalars Invoke(Scalars scalars) => scalars;
        }
        internal sealed class PathItemExpandMapper : FSharpFunc<bool, ScalarsFunc>
        {
            internal static readonly PathItemExpandMapper Instance = new PathItemExpandMapper();

            internal PathItemExpandMapper()
            {
            }

            public override ScalarsFunc Invoke(bool value) => new ScalarAdder(Fabulous.Eto.StackLayoutItem.Expand.WithValue(value));
        }
        internal sealed class PathItemExpandDefault : FSharpFunc<Scalars, Scalars>
        {
            internal static readonly PathItemExpandDefault Instance = new PathItemExpandDefault();

            internal PathItemExpandDefault()
            {
            }

            public override Scalars Invoke(Scalars scalars) => scalars;
        }
        internal sealed class PathItemAttributeChooser : FSharpFunc<FSharpOption<WidgetAttribute>, FSharpOption<WidgetAttribute>>
        {
            internal static readonly PathItemAttributeChooser Instance = new PathItemAttributeChooser();

            internal PathItemAttributeChooser()
            {
            }

            public override FSharpOption<WidgetAttribute> Invoke(FSharpOption<WidgetAttribute> attribute) => attribute;
        }
        internal sealed class LabelAttributeMapper<TMsg> : FSharpFunc<WidgetBuilder<TMsg, ILabel>, WidgetAttribute>
        {
            internal static readonly LabelAttributeMapper<TMsg> Instance = new LabelAttributeMapper<TMsg>();

            internal LabelAttributeMapper()
            {
            }

            public override WidgetAttribute Invoke(WidgetBuilder<TMsg, ILabel> builder) => Fabulous.Eto.StackLayoutItem.Control.WithValue(builder.Compile());
        }
        internal sealed class LinkItemHorizontalMapper : FSharpFunc<Forms.HorizontalAlignment?, ScalarsFunc>
        {
            internal static readonly LinkItemHorizontalMapper Instance = new LinkItemHorizontalMapper();

            internal LinkItemHorizontalMapper()
            {
            }

            public override ScalarsFunc Invoke(Forms.HorizontalAlignment? value) => new ScalarAdder(Fabulous.Eto.StackLayoutItem.HorizontalAlignment<object>().WithValue(value));
        }
        internal sealed class LinkItemHorizontalDefault : FSharpFunc<Scalars, Scalars>
        {
            internal static readonly LinkItemHorizontalDefault Instance = new LinkItemHorizontalDefault();

            internal LinkItemHorizontalDefault()
            {
            }

            public override Scalars Invoke(Scalars scalars) => scalars;
        }
        internal sealed class LinkItemVerticalMapper : FSharpFunc<Forms.VerticalAlignment?, ScalarsFunc>
        {
            internal static readonly LinkItemVerticalMapper Instance = new LinkItemVerticalMapper();

            internal LinkItemVerticalMapper()
            {
            }

            public override ScalarsFunc Invoke(Forms.VerticalAlignment? value) => new ScalarAdder(Fabulous.Eto.StackLayoutItem.VerticalAlignment<object>().WithValue(value));
        }
        internal sealed class LinkItemVerticalDefault : FSharpFunc<Scalars, Scalars>
        {
            internal static readonly LinkItemVerticalDefault Instance = new LinkItemVerticalDefault();

            internal LinkItemVerticalDefault()
            {
            }

            public override Scalars Invoke(Scalars scalars) => scalars;
        }
        internal sealed class LinkItemExpandMapper : FSharpFunc<bool, ScalarsFunc>
        {
            internal static readonly LinkItemExpandMapper Instance = new LinkItemExpandMapper();

            internal LinkItemExpandMapper()
            {
            }

            public override ScalarsFunc Invoke(bool value) => new ScalarAdder(Fabulous.Eto.StackLayoutItem.Expand.WithValue(value));
        }
        internal sealed class LinkItemExpandDefault : FSharpFunc<Scalars, Scalars>
        {
            internal static readonly LinkItemExpandDefault Instance = new LinkItemExpandDefault();

            internal LinkItemExpandDefault()
            {
            }

            public override Scalars Invoke(Scalars scalars) => scalars;
        }
        internal sealed class LinkItemAttributeChooser : FSharpFunc<FSharpOption<WidgetAttribute>, FSharpOption<WidgetAttribute>>
        {
            internal static readonly LinkItemAttributeChooser Instance = new LinkItemAttributeChooser();

            internal LinkItemAttributeChooser()
            {
            }

            public override FSharpOption<WidgetAttribute> Invoke(FSharpOption<WidgetAttribute> attribute) => attribute;
        }
        internal sealed class LinkButtonAttributeMapper<TMsg> : FSharpFunc<WidgetBuilder<TMsg, ILinkButton>, WidgetAttribute>
        {
            internal static readonly LinkButtonAttributeMapper<TMsg> Instance = new LinkButtonAttributeMapper<TMsg>();

            internal LinkButtonAttributeMapper()
            {
            }

            public override WidgetAttribute Invoke(WidgetBuilder<TMsg, ILinkButton> builder) => Fabulous.Eto.StackLayoutItem.Control.WithValue(builder.Compile());
        }
        internal sealed class RowItemHorizontalMapper : FSharpFunc<Forms.HorizontalAlignment?, ScalarsFunc>
        {
            internal static readonly RowItemHorizontalMapper Instance = new RowItemHorizontalMapper();

            internal RowItemHorizontalMapper()
            {
            }

            public override ScalarsFunc Invoke(Forms.HorizontalAlignment? value) => new ScalarAdder(Fabulous.Eto.StackLayoutItem.HorizontalAlignment<object>().WithValue(value));
        }
        internal sealed class RowItemHorizontalDefault : FSharpFunc<Scalars, Scalars>
        {
            internal static readonly RowItemHorizontalDefault Instance = new RowItemHorizontalDefault();

            internal RowItemHorizontalDefault()
            {
            }

            public override Scalars Invoke(Scalars scalars) => scalars;
        }
        internal sealed class RowItemVerticalMapper : FSharpFunc<Forms.VerticalAlignment?, ScalarsFunc>
        {
            internal static readonly RowItemVerticalMapper Instance = new RowItemVerticalMapper();

            internal RowItemVerticalMapper()
            {
            }

            public override ScalarsFunc Invoke(Forms.VerticalAlignment? value) => new ScalarAdder(Fabulous.Eto.StackLayoutItem.VerticalAlignment<object>().WithValue(value));
        }
        internal sealed class RowItemVerticalDefault : FSharpFunc<Scalars, Scalars>
        {
            internal static readonly RowItemVerticalDefault Instance = new RowItemVerticalDefault();

            internal RowItemVerticalDefault()
            {
            }

            public override Scalars Invoke(Scalars scalars) => scalars;
        }
        internal sealed class RowItemExpandMapper : FSharpFunc<bool, ScalarsFunc>
        {
            internal static readonly RowItemExpandMapper Instance = new RowItemExpandMapper();

            internal RowItemExpandMapper()
            {
            }

            public override ScalarsFunc Invoke(bool value) => new ScalarAdder(Fabulous.Eto.StackLayoutItem.Expand.WithValue(value));
        }
        internal sealed class RowItemExpandDefault : FSharpFunc<Scalars, Scalars>
        {
            internal static readonly RowItemExpandDefault Instance = new RowItemExpandDefault();

            internal RowItemExpandDefault()
            {
            }

            public override Scalars Invoke(Scalars scalars) => scalars;
        }
        internal sealed class RowItemAttributeChooser : FSharpFunc<FSharpOption<WidgetAttribute>, FSharpOption<WidgetAttribute>>
        {
            internal static readonly RowItemAttributeChooser Instance = new RowItemAttributeChooser();

            internal RowItemAttributeChooser()
            {
            }

            public override FSharpOption<WidgetAttribute> Invoke(FSharpOption<WidgetAttribute> attribute) => attribute;
        }
        internal sealed class StackLayoutAttributeMapper<TMsg> : FSharpFunc<WidgetBuilder<TMsg, IStackLayout>, WidgetAttribute>
        {
            internal static readonly StackLayoutAttributeMapper<TMsg> Instance = new StackLayoutAttributeMapper<TMsg>();

            internal StackLayoutAttributeMapper()
            {
            }

            public override WidgetAttribute Invoke(WidgetBuilder<TMsg, IStackLayout> builder) => Fabulous.Eto.StackLayoutItem.Control.WithValue(builder.Compile());
        }
        internal sealed class LinkTextMapper : FSharpFunc<string, ScalarsFunc>
        {
            internal static readonly LinkTextMapper Instance = new LinkTextMapper();

            internal LinkTextMapper()
            {
            }

            public override ScalarsFunc Invoke(string value) => new ScalarAdder(Fabulous.Eto.TextControl.Text.WithValue(value));
        }
        internal sealed class LinkTextDefault : FSharpFunc<Scalars, Scalars>
        {
            internal static readonly LinkTextDefault Instance = new LinkTextDefault();

            internal LinkTextDefault()
            {
            }

            public override Scalars Invoke(Scalars scalars) => scalars;
        }
        internal sealed class LinkColorMapper : FSharpFunc<Drawing.Color, ScalarsFunc>
        {
            internal static readonly LinkColorMapper Instance = new LinkColorMapper();

            internal LinkColorMapper()
            {
            }

            public override ScalarsFunc Invoke(Drawing.Color value) => new ScalarAdder(Fabulous.Eto.TextControl.TextColor.WithValue(value));
        }
        internal sealed class LinkColorDefault : FSharpFunc<Scalars, Scalars>
        {
            internal static readonly LinkColorDefault Instance = new LinkColorDefault();

            internal LinkColorDefault()
            {
            }

            public override Scalars Invoke(Scalars scalars) => scalars;
        }
        internal sealed class LinkClickDefault : FSharpFunc<Scalars, Scalars>
        {
            internal static readonly LinkClickDefault Instance = new LinkClickDefault();

            internal LinkClickDefault()
            {
            }

            public override Scalars Invoke(Scalars scalars) => scalars;
        }
        internal sealed class LinkAttributeChooser : FSharpFunc<FSharpOption<WidgetAttribute>, FSharpOption<WidgetAttribute>>
        {
            internal static readonly LinkAttributeChooser Instance = new LinkAttributeChooser();

            internal LinkAttributeChooser()
            {
            }

            public override FSharpOption<WidgetAttribute> Invoke(FSharpOption<WidgetAttribute> attribute) => attribute;
        }
        internal sealed class LinkFontAttributeMapper<TMsg> : FSharpFunc<WidgetBuilder<TMsg, IFont>, WidgetAttribute>
        {
            internal static readonly LinkFontAttributeMapper<TMsg> Instance = new LinkFontAttributeMapper<TMsg>();

            internal LinkFontAttributeMapper()
            {
            }

            public override WidgetAttribute Invoke(WidgetBuilder<TMsg, IFont> builder) => Fabulous.Eto.CommonControl.Font.WithValue(builder.Compile());
        }
        internal sealed class LinkCursorAttributeMapper<TMsg> : FSharpFunc<WidgetBuilder<TMsg, ICursor>, WidgetAttribute>
        {
            internal static readonly LinkCursorAttributeMapper<TMsg> Instance = new LinkCursorAttributeMapper<TMsg>();

            internal LinkCursorAttributeMapper()
            {
            }

            public override WidgetAttribute Invoke(WidgetBuilder<TMsg, ICursor> builder) => Fabulous.Eto.Control.Cursor.WithValue(builder.Compile());
        }
    }
}
