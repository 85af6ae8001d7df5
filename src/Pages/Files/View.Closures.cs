using System;
using Fabulous;
using Fabulous.Eto;
using Library.Eto;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Scalars = Fabulous.StackAllocatedCollections.StackList.StackList<Fabulous.ScalarAttribute>;
using ScalarsFunc = Microsoft.FSharp.Core.FSharpFunc<Fabulous.StackAllocatedCollections.StackList.StackList<Fabulous.ScalarAttribute>, Fabulous.StackAllocatedCollections.StackList.StackList<Fabulous.ScalarAttribute>>;
using WidgetArray = Fabulous.StackAllocatedCollections.MutStackArray1.T<Fabulous.Widget>;

namespace Pages.Files
{
    // The closures of the Files page's view pieces (RefreshIconView, BuildLayout): the refresh
    // icon's pointer handlers, and for each optional argument of a widget the fallback (None adds
    // nothing) and the setter (Some adds the attribute), the chooser of the given widget
    // attributes and the mappers that make a child widget an attribute.
    public static partial class View
    {
        /// <summary>The pointer over the refresh icon shows a hand; sends no message.</summary>
        internal sealed class MouseEnterHandler<a> : OptimizedClosures.FSharpFunc<Eto.Forms.Control, Eto.Forms.MouseEventArgs, object>
        {
            public FSharpFunc<Types.Msg, a> msgMap;

            internal MouseEnterHandler(FSharpFunc<Types.Msg, a> msgMap)
            {
                this.msgMap = msgMap;
            }

            public override object Invoke(Eto.Forms.Control control, Eto.Forms.MouseEventArgs args)
            {
                control.Cursor = Eto.Forms.Cursors.Pointer;
                return null;
            }
        }

        /// <summary>The pointer leaving the refresh icon shows the arrow again; sends no message.</summary>
        internal sealed class MouseLeaveHandler<a> : OptimizedClosures.FSharpFunc<Eto.Forms.Control, Eto.Forms.MouseEventArgs, object>
        {
            public FSharpFunc<Types.Msg, a> msgMap;

            internal MouseLeaveHandler(FSharpFunc<Types.Msg, a> msgMap)
            {
                this.msgMap = msgMap;
            }

            public override object Invoke(Eto.Forms.Control control, Eto.Forms.MouseEventArgs args)
            {
                control.Cursor = Eto.Forms.Cursors.Default;
                return null;
            }
        }

        /// <summary>The refresh icon pressed.</summary>
        internal sealed class MouseDownHandler<a> : OptimizedClosures.FSharpFunc<Eto.Forms.Control, Eto.Forms.MouseEventArgs, object>
        {
            public FSharpFunc<Types.Msg, a> msgMap;

            internal MouseDownHandler(FSharpFunc<Types.Msg, a> msgMap)
            {
                this.msgMap = msgMap;
            }

            public override object Invoke(Eto.Forms.Control control, Eto.Forms.MouseEventArgs args) => msgMap.Invoke(Types.Msg.Refresh);
        }

        /// <summary>None: the attribute is left unset.</summary>
        internal sealed class KeepImageScalars : FSharpFunc<Scalars, Scalars>
        {
            internal static readonly KeepImageScalars Instance = new KeepImageScalars();

            internal KeepImageScalars()
            {
            }

            public override Scalars Invoke(Scalars scalars) => scalars;
        }

        internal sealed class ImageAttributeMapper : FSharpFunc<Eto.Drawing.Image, ScalarsFunc>
        {
            internal static readonly ImageAttributeMapper Instance = new ImageAttributeMapper();

            internal ImageAttributeMapper()
            {
            }

            public override ScalarsFunc Invoke(Eto.Drawing.Image value) => new ScalarAdder(Fabulous.Eto.ImageView.Image.WithValue(value));
        }

        internal sealed class ImageWidgetChooser : FSharpFunc<FSharpOption<WidgetAttribute>, FSharpOption<WidgetAttribute>>
        {
            internal static readonly ImageWidgetChooser Instance = new ImageWidgetChooser();

            internal ImageWidgetChooser()
            {
            }

            public override FSharpOption<WidgetAttribute> Invoke(FSharpOption<WidgetAttribute> attribute) => attribute;
        }

        internal sealed class CursorAttributeMapper<TMsg> : FSharpFunc<WidgetBuilder<TMsg, ICursor>, WidgetAttribute>
        {
            internal static readonly CursorAttributeMapper<TMsg> Instance = new CursorAttributeMapper<TMsg>();

            internal CursorAttributeMapper()
            {
            }

            public override WidgetAttribute Invoke(WidgetBuilder<TMsg, ICursor> builder) => Fabulous.Eto.Control.Cursor.WithValue(builder.Compile());
        }

        /// <summary>None: the attribute is left unset.</summary>
        internal sealed class KeepHorizontalAlignmentScalars : FSharpFunc<Scalars, Scalars>
        {
            internal static readonly KeepHorizontalAlignmentScalars Instance = new KeepHorizontalAlignmentScalars();

            internal KeepHorizontalAlignmentScalars()
            {
            }

            public override Scalars Invoke(Scalars scalars) => scalars;
        }

        internal sealed class HorizontalAlignmentMapper : FSharpFunc<Eto.Forms.HorizontalAlignment?, ScalarsFunc>
        {
            internal static readonly HorizontalAlignmentMapper Instance = new HorizontalAlignmentMapper();

            internal HorizontalAlignmentMapper()
            {
            }

            public override ScalarsFunc Invoke(Eto.Forms.HorizontalAlignment? value) => new ScalarAdder(Fabulous.Eto.StackLayoutItem.HorizontalAlignment<object>().WithValue(value));
        }

        /// <summary>None: the attribute is left unset.</summary>
        internal sealed class KeepVerticalAlignmentScalars : FSharpFunc<Scalars, Scalars>
        {
            internal static readonly KeepVerticalAlignmentScalars Instance = new KeepVerticalAlignmentScalars();

            internal KeepVerticalAlignmentScalars()
            {
            }

            public override Scalars Invoke(Scalars scalars) => scalars;
        }

        internal sealed class VerticalAlignmentMapper : FSharpFunc<Eto.Forms.VerticalAlignment?, ScalarsFunc>
        {
            internal static readonly VerticalAlignmentMapper Instance = new VerticalAlignmentMapper();

            internal VerticalAlignmentMapper()
            {
            }

            public override ScalarsFunc Invoke(Eto.Forms.VerticalAlignment? value) => new ScalarAdder(Fabulous.Eto.StackLayoutItem.VerticalAlignment<object>().WithValue(value));
        }

        /// <summary>None: the attribute is left unset.</summary>
        internal sealed class KeepExpandScalars : FSharpFunc<Scalars, Scalars>
        {
            internal static readonly KeepExpandScalars Instance = new KeepExpandScalars();

            internal KeepExpandScalars()
            {
            }

            public override Scalars Invoke(Scalars scalars) => scalars;
        }

        internal sealed class ExpandMapper : FSharpFunc<bool, ScalarsFunc>
        {
            internal static readonly ExpandMapper Instance = new ExpandMapper();

            internal ExpandMapper()
            {
            }

            public override ScalarsFunc Invoke(bool value) => new ScalarAdder(Fabulous.Eto.StackLayoutItem.Expand.WithValue(value));
        }

        internal sealed class ItemWidgetChooser : FSharpFunc<FSharpOption<WidgetAttribute>, FSharpOption<WidgetAttribute>>
        {
            internal static readonly ItemWidgetChooser Instance = new ItemWidgetChooser();

            internal ItemWidgetChooser()
            {
            }

            public override FSharpOption<WidgetAttribute> Invoke(FSharpOption<WidgetAttribute> attribute) => attribute;
        }

        internal sealed class ItemViewAttributeMapper<TMsg> : FSharpFunc<WidgetBuilder<TMsg, IImageView>, WidgetAttribute>
        {
            internal static readonly ItemViewAttributeMapper<TMsg> Instance = new ItemViewAttributeMapper<TMsg>();

            internal ItemViewAttributeMapper()
            {
            }

            public override WidgetAttribute Invoke(WidgetBuilder<TMsg, IImageView> builder) => Fabulous.Eto.StackLayoutItem.Control.WithValue(builder.Compile());
        }

        /// <summary>None: the attribute is left unset.</summary>
        internal sealed class StackLayoutOrientationUnset : FSharpFunc<Scalars, Scalars>
        {
            internal static readonly StackLayoutOrientationUnset Instance = new StackLayoutOrientationUnset();

            internal StackLayoutOrientationUnset()
            {
            }

            public override Scalars Invoke(Scalars scalars) => scalars;
        }

        internal sealed class StackLayoutOrientationSetter : FSharpFunc<Eto.Forms.Orientation, ScalarsFunc>
        {
            internal static readonly StackLayoutOrientationSetter Instance = new StackLayoutOrientationSetter();

            internal StackLayoutOrientationSetter()
            {
            }

            public override ScalarsFunc Invoke(Eto.Forms.Orientation value) => new ScalarAdder(Fabulous.Eto.StackLayout.Orientation.WithValue(value));
        }

        /// <summary>None: the attribute is left unset.</summary>
        internal sealed class StackLayoutSpacingUnset : FSharpFunc<Scalars, Scalars>
        {
            internal static readonly StackLayoutSpacingUnset Instance = new StackLayoutSpacingUnset();

            internal StackLayoutSpacingUnset()
            {
            }

            public override Scalars Invoke(Scalars scalars) => scalars;
        }

        internal sealed class StackLayoutSpacingSetter : FSharpFunc<int, ScalarsFunc>
        {
            internal static readonly StackLayoutSpacingSetter Instance = new StackLayoutSpacingSetter();

            internal StackLayoutSpacingSetter()
            {
            }

            public override ScalarsFunc Invoke(int value) => new ScalarAdder(Fabulous.Eto.StackLayout.Spacing.WithValue(value));
        }

        /// <summary>None: the attribute is left unset.</summary>
        internal sealed class StackLayoutHorizontalAlignmentUnset : FSharpFunc<Scalars, Scalars>
        {
            internal static readonly StackLayoutHorizontalAlignmentUnset Instance = new StackLayoutHorizontalAlignmentUnset();

            internal StackLayoutHorizontalAlignmentUnset()
            {
            }

            public override Scalars Invoke(Scalars scalars) => scalars;
        }

        internal sealed class StackLayoutHorizontalAlignmentSetter : FSharpFunc<Eto.Forms.HorizontalAlignment, ScalarsFunc>
        {
            internal static readonly StackLayoutHorizontalAlignmentSetter Instance = new StackLayoutHorizontalAlignmentSetter();

            internal StackLayoutHorizontalAlignmentSetter()
            {
            }

            public override ScalarsFunc Invoke(Eto.Forms.HorizontalAlignment value) => new ScalarAdder(Fabulous.Eto.StackLayout.HorizontalContentAlignment.WithValue(value));
        }

        /// <summary>None: the attribute is left unset.</summary>
        internal sealed class StackLayoutVerticalAlignmentUnset : FSharpFunc<Scalars, Scalars>
        {
            internal static readonly StackLayoutVerticalAlignmentUnset Instance = new StackLayoutVerticalAlignmentUnset();

            internal StackLayoutVerticalAlignmentUnset()
            {
            }

            public override Scalars Invoke(Scalars scalars) => scalars;
        }

        internal sealed class StackLayoutVerticalAlignmentSetter : FSharpFunc<Eto.Forms.VerticalAlignment, ScalarsFunc>
        {
            internal static readonly StackLayoutVerticalAlignmentSetter Instance = new StackLayoutVerticalAlignmentSetter();

            internal StackLayoutVerticalAlignmentSetter()
            {
            }

            public override ScalarsFunc Invoke(Eto.Forms.VerticalAlignment value) => new ScalarAdder(Fabulous.Eto.StackLayout.VerticalContentAlignment.WithValue(value));
        }

        /// <summary>None: the attribute is left unset.</summary>
        internal sealed class StackLayoutAlignLabelsUnset : FSharpFunc<Scalars, Scalars>
        {
            internal static readonly StackLayoutAlignLabelsUnset Instance = new StackLayoutAlignLabelsUnset();

            internal StackLayoutAlignLabelsUnset()
            {
            }

            public override Scalars Invoke(Scalars scalars) => scalars;
        }

        internal sealed class StackLayoutAlignLabelsSetter : FSharpFunc<bool, ScalarsFunc>
        {
            internal static readonly StackLayoutAlignLabelsSetter Instance = new StackLayoutAlignLabelsSetter();

            internal StackLayoutAlignLabelsSetter()
            {
            }

            public override ScalarsFunc Invoke(bool value) => new ScalarAdder(Fabulous.Eto.StackLayout.AlignLabels.WithValue(value));
        }

        /// <summary>None: the attribute is left unset.</summary>
        internal sealed class SpinnerEnabledUnset : FSharpFunc<Scalars, Scalars>
        {
            internal static readonly SpinnerEnabledUnset Instance = new SpinnerEnabledUnset();

            internal SpinnerEnabledUnset()
            {
            }

            public override Scalars Invoke(Scalars scalars) => scalars;
        }

        internal sealed class SpinnerEnabledSetter : FSharpFunc<bool, ScalarsFunc>
        {
            internal static readonly SpinnerEnabledSetter Instance = new SpinnerEnabledSetter();

            internal SpinnerEnabledSetter()
            {
            }

            public override ScalarsFunc Invoke(bool value) => new ScalarAdder(Fabulous.Eto.Control.Enabled.WithValue(value));
        }

        internal sealed class SpinnerAttributeChooser : FSharpFunc<FSharpOption<WidgetAttribute>, FSharpOption<WidgetAttribute>>
        {
            internal static readonly SpinnerAttributeChooser Instance = new SpinnerAttributeChooser();

            internal SpinnerAttributeChooser()
            {
            }

            public override FSharpOption<WidgetAttribute> Invoke(FSharpOption<WidgetAttribute> attribute) => attribute;
        }

        internal sealed class SpinnerCursorMapper<TMsg> : FSharpFunc<WidgetBuilder<TMsg, ICursor>, WidgetAttribute>
        {
            internal static readonly SpinnerCursorMapper<TMsg> Instance = new SpinnerCursorMapper<TMsg>();

            internal SpinnerCursorMapper()
            {
            }

            public override WidgetAttribute Invoke(WidgetBuilder<TMsg, ICursor> builder) => Fabulous.Eto.Control.Cursor.WithValue(builder.Compile());
        }

        internal sealed class SizeChangedMapper<TMsg> : FSharpFunc<FSharpFunc<Eto.Drawing.Size, FSharpFunc<EventArgs, TMsg>>, FSharpFunc<Eto.Drawing.Size, FSharpFunc<EventArgs, object>>>
        {
            internal static readonly SizeChangedMapper<TMsg> Instance = new SizeChangedMapper<TMsg>();

            internal SizeChangedMapper()
            {
            }

            public override FSharpFunc<Eto.Drawing.Size, FSharpFunc<EventArgs, object>> Invoke(FSharpFunc<Eto.Drawing.Size, FSharpFunc<EventArgs, TMsg>> handler) => new BoxedHandler<Eto.Drawing.Size, EventArgs, TMsg>(handler);
        }

        /// <summary>None: the attribute is left unset.</summary>
        internal sealed class SpinnerItemHorizontalAlignmentUnset : FSharpFunc<Scalars, Scalars>
        {
            internal static readonly SpinnerItemHorizontalAlignmentUnset Instance = new SpinnerItemHorizontalAlignmentUnset();

            internal SpinnerItemHorizontalAlignmentUnset()
            {
            }

            public override Scalars Invoke(Scalars scalars) => scalars;
        }

        internal sealed class SpinnerItemHorizontalAlignmentSetter : FSharpFunc<Eto.Forms.HorizontalAlignment?, ScalarsFunc>
        {
            internal static readonly SpinnerItemHorizontalAlignmentSetter Instance = new SpinnerItemHorizontalAlignmentSetter();

            internal SpinnerItemHorizontalAlignmentSetter()
            {
            }

            public override ScalarsFunc Invoke(Eto.Forms.HorizontalAlignment? value) => new ScalarAdder(Fabulous.Eto.StackLayoutItem.HorizontalAlignment<object>().WithValue(value));
        }

        /// <summary>None: the attribute is left unset.</summary>
        internal sealed class SpinnerItemVerticalAlignmentUnset : FSharpFunc<Scalars, Scalars>
        {
            internal static readonly SpinnerItemVerticalAlignmentUnset Instance = new SpinnerItemVerticalAlignmentUnset();

            internal SpinnerItemVerticalAlignmentUnset()
            {
            }

            public override Scalars Invoke(Scalars scalars) => scalars;
        }

        internal sealed class SpinnerItemVerticalAlignmentSetter : FSharpFunc<Eto.Forms.VerticalAlignment?, ScalarsFunc>
        {
            internal static readonly SpinnerItemVerticalAlignmentSetter Instance = new SpinnerItemVerticalAlignmentSetter();

            internal SpinnerItemVerticalAlignmentSetter()
            {
            }

            public override ScalarsFunc Invoke(Eto.Forms.VerticalAlignment? value) => new ScalarAdder(Fabulous.Eto.StackLayoutItem.VerticalAlignment<object>().WithValue(value));
        }

        /// <summary>None: the attribute is left unset.</summary>
        internal sealed class SpinnerItemExpandUnset : FSharpFunc<Scalars, Scalars>
        {
            internal static readonly SpinnerItemExpandUnset Instance = new SpinnerItemExpandUnset();

            internal SpinnerItemExpandUnset()
            {
            }

            public override Scalars Invoke(Scalars scalars) => scalars;
        }

        internal sealed class SpinnerItemExpandSetter : FSharpFunc<bool, ScalarsFunc>
        {
            internal static readonly SpinnerItemExpandSetter Instance = new SpinnerItemExpandSetter();

            internal SpinnerItemExpandSetter()
            {
            }

            public override ScalarsFunc Invoke(bool value) => new ScalarAdder(Fabulous.Eto.StackLayoutItem.Expand.WithValue(value));
        }

        internal sealed class SpinnerItemAttributeChooser : FSharpFunc<FSharpOption<WidgetAttribute>, FSharpOption<WidgetAttribute>>
        {
            internal static readonly SpinnerItemAttributeChooser Instance = new SpinnerItemAttributeChooser();

            internal SpinnerItemAttributeChooser()
            {
            }

            public override FSharpOption<WidgetAttribute> Invoke(FSharpOption<WidgetAttribute> attribute) => attribute;
        }

        internal sealed class SpinnerItemContentMapper<TMsg> : FSharpFunc<WidgetBuilder<TMsg, ISpinner>, WidgetAttribute>
        {
            internal static readonly SpinnerItemContentMapper<TMsg> Instance = new SpinnerItemContentMapper<TMsg>();

            internal SpinnerItemContentMapper()
            {
            }

            public override WidgetAttribute Invoke(WidgetBuilder<TMsg, ISpinner> builder) => Fabulous.Eto.StackLayoutItem.Control.WithValue(builder.Compile());
        }

        /// <summary>None: the attribute is left unset.</summary>
        internal sealed class LayoutItemHorizontalAlignmentUnset : FSharpFunc<Scalars, Scalars>
        {
            internal static readonly LayoutItemHorizontalAlignmentUnset Instance = new LayoutItemHorizontalAlignmentUnset();

            internal LayoutItemHorizontalAlignmentUnset()
            {
            }

            public override Scalars Invoke(Scalars scalars) => scalars;
        }

        internal sealed class LayoutItemHorizontalAlignmentSetter : FSharpFunc<Eto.Forms.HorizontalAlignment?, ScalarsFunc>
        {
            internal static readonly LayoutItemHorizontalAlignmentSetter Instance = new LayoutItemHorizontalAlignmentSetter();

            internal LayoutItemHorizontalAlignmentSetter()
            {
            }

            public override ScalarsFunc Invoke(Eto.Forms.HorizontalAlignment? value) => new ScalarAdder(Fabulous.Eto.StackLayoutItem.HorizontalAlignment<object>().WithValue(value));
        }

        /// <summary>None: the attribute is left unset.</summary>
        internal sealed class LayoutItemVerticalAlignmentUnset : FSharpFunc<Scalars, Scalars>
        {
            internal static readonly LayoutItemVerticalAlignmentUnset Instance = new LayoutItemVerticalAlignmentUnset();

            internal LayoutItemVerticalAlignmentUnset()
            {
            }

            public override Scalars Invoke(Scalars scalars) => scalars;
        }

        internal sealed class LayoutItemVerticalAlignmentSetter : FSharpFunc<Eto.Forms.VerticalAlignment?, ScalarsFunc>
        {
            internal static readonly LayoutItemVerticalAlignmentSetter Instance = new LayoutItemVerticalAlignmentSetter();

            internal LayoutItemVerticalAlignmentSetter()
            {
            }

            public override ScalarsFunc Invoke(Eto.Forms.VerticalAlignment? value) => new ScalarAdder(Fabulous.Eto.StackLayoutItem.VerticalAlignment<object>().WithValue(value));
        }

        /// <summary>None: the attribute is left unset.</summary>
        internal sealed class LayoutItemExpandUnset : FSharpFunc<Scalars, Scalars>
        {
            internal static readonly LayoutItemExpandUnset Instance = new LayoutItemExpandUnset();

            internal LayoutItemExpandUnset()
            {
            }

            public override Scalars Invoke(Scalars scalars) => scalars;
        }

        internal sealed class LayoutItemExpandSetter : FSharpFunc<bool, ScalarsFunc>
        {
            internal static readonly LayoutItemExpandSetter Instance = new LayoutItemExpandSetter();

            internal LayoutItemExpandSetter()
            {
            }

            public override ScalarsFunc Invoke(bool value) => new ScalarAdder(Fabulous.Eto.StackLayoutItem.Expand.WithValue(value));
        }

        internal sealed class LayoutItemAttributeChooser : FSharpFunc<FSharpOption<WidgetAttribute>, FSharpOption<WidgetAttribute>>
        {
            internal static readonly LayoutItemAttributeChooser Instance = new LayoutItemAttributeChooser();

            internal LayoutItemAttributeChooser()
            {
            }

            public override FSharpOption<WidgetAttribute> Invoke(FSharpOption<WidgetAttribute> attribute) => attribute;
        }

        internal sealed class LayoutItemContentMapper<TMsg> : FSharpFunc<WidgetBuilder<TMsg, IStackLayout>, WidgetAttribute>
        {
            internal static readonly LayoutItemContentMapper<TMsg> Instance = new LayoutItemContentMapper<TMsg>();

            internal LayoutItemContentMapper()
            {
            }

            public override WidgetAttribute Invoke(WidgetBuilder<TMsg, IStackLayout> builder) => Fabulous.Eto.StackLayoutItem.Control.WithValue(builder.Compile());
        }
    }
}
