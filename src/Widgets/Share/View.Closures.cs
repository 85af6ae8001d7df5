using System;
using Fabulous;
using Fabulous.Eto;
using Library.Eto;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Scalars = Fabulous.StackAllocatedCollections.StackList.StackList<Fabulous.ScalarAttribute>;
using ScalarsFunc = Microsoft.FSharp.Core.FSharpFunc<Fabulous.StackAllocatedCollections.StackList.StackList<Fabulous.ScalarAttribute>, Fabulous.StackAllocatedCollections.StackList.StackList<Fabulous.ScalarAttribute>>;
using WidgetArray = Fabulous.StackAllocatedCollections.MutStackArray1.T<Fabulous.Widget>;
using Shared;

namespace Widgets.Share
{
    // The closures of the Share widget's view pieces (CreateShareDropDown, CreateShareMemberItem,
    // LinkIconView) and the own row's content (CreateSelfContent): the drop-down's items and its
    // choice, the pointer handlers, and for each optional argument of a widget the fallback (None
    // adds nothing) and the setter (Some adds the attribute), the chooser of the given widget
    // attributes and the mappers that make a child widget an attribute.
    public static partial class View
    {
        /// <summary>The pointer over a member's name shows a hand; sends no message.</summary>
        internal sealed class MouseEnterHandler<TMsg> : OptimizedClosures.FSharpFunc<Eto.Forms.Control, Eto.Forms.MouseEventArgs, object>
        {
            public FSharpFunc<Types.Msg, TMsg> msgMap;
            public ShareMember shareMember;

            internal MouseEnterHandler(FSharpFunc<Types.Msg, TMsg> msgMap, ShareMember shareMember)
            {
                this.msgMap = msgMap;
                this.shareMember = shareMember;
            }

            public override object Invoke(Eto.Forms.Control control, Eto.Forms.MouseEventArgs args)
            {
                control.Cursor = Eto.Forms.Cursors.Pointer;
                return null;
            }
        }

        /// <summary>The pointer leaving a member's name shows the arrow again; sends no message.</summary>
        internal sealed class MouseLeaveHandler<TMsg> : OptimizedClosures.FSharpFunc<Eto.Forms.Control, Eto.Forms.MouseEventArgs, object>
        {
            public FSharpFunc<Types.Msg, TMsg> msgMap;
            public ShareMember shareMember;

            internal MouseLeaveHandler(FSharpFunc<Types.Msg, TMsg> msgMap, ShareMember shareMember)
            {
                this.msgMap = msgMap;
                this.shareMember = shareMember;
            }

            public override object Invoke(Eto.Forms.Control control, Eto.Forms.MouseEventArgs args)
            {
                control.Cursor = Eto.Forms.Cursors.Default;
                return null;
            }
        }

        /// <summary>A member's row clicked.</summary>
        internal sealed class MouseDownHandler<TMsg> : OptimizedClosures.FSharpFunc<Eto.Forms.Control, Eto.Forms.MouseEventArgs, object>
        {
            public FSharpFunc<Types.Msg, TMsg> msgMap;
            public ShareMember shareMember;

            internal MouseDownHandler(FSharpFunc<Types.Msg, TMsg> msgMap, ShareMember shareMember)
            {
                this.msgMap = msgMap;
                this.shareMember = shareMember;
            }

            public override object Invoke(Eto.Forms.Control control, Eto.Forms.MouseEventArgs args) => msgMap.Invoke(Types.Msg.NewMemberClicked(shareMember));
        }

        /// <summary>The pointer over the link icon shows a hand; sends no message.</summary>
        internal sealed class LinkIconMouseEnterHandler<TMsg> : OptimizedClosures.FSharpFunc<Eto.Forms.Control, Eto.Forms.MouseEventArgs, object>
        {
            public FSharpFunc<Types.Msg, TMsg> msgMap;

            internal LinkIconMouseEnterHandler(FSharpFunc<Types.Msg, TMsg> msgMap)
            {
                this.msgMap = msgMap;
            }

            public override object Invoke(Eto.Forms.Control control, Eto.Forms.MouseEventArgs args)
            {
                control.Cursor = Eto.Forms.Cursors.Pointer;
                return null;
            }
        }

        /// <summary>The pointer leaving the link icon shows the arrow again; sends no message.</summary>
        internal sealed class LinkIconMouseLeaveHandler<TMsg> : OptimizedClosures.FSharpFunc<Eto.Forms.Control, Eto.Forms.MouseEventArgs, object>
        {
            public FSharpFunc<Types.Msg, TMsg> msgMap;

            internal LinkIconMouseLeaveHandler(FSharpFunc<Types.Msg, TMsg> msgMap)
            {
                this.msgMap = msgMap;
            }

            public override object Invoke(Eto.Forms.Control control, Eto.Forms.MouseEventArgs args)
            {
                control.Cursor = Eto.Forms.Cursors.Default;
                return null;
            }
        }

        /// <summary>The link icon pressed: the share's link is copied.</summary>
        internal sealed class LinkIconMouseDownHandler<TMsg> : OptimizedClosures.FSharpFunc<Eto.Forms.Control, Eto.Forms.MouseEventArgs, object>
        {
            public FSharpFunc<Types.Msg, TMsg> msgMap;

            internal LinkIconMouseDownHandler(FSharpFunc<Types.Msg, TMsg> msgMap)
            {
                this.msgMap = msgMap;
            }

            public override object Invoke(Eto.Forms.Control control, Eto.Forms.MouseEventArgs args) => msgMap.Invoke(Types.Msg.CopyLink);
        }

        /// <summary>The own row shows, in place of a permission drop-down, that the member is this device.</summary>
        internal static Content<TMsg> CreateSelfContent<TMsg>(Unit unitVar)
        {
            var label = new WidgetBuilder<TMsg, ILabel>(Fabulous.Eto.Label.WidgetKey, Fabulous.Eto.TextControl.Text.WithValue("This device"));
            return new Content<TMsg>(WidgetArray.NewOne(new WidgetBuilder<TMsg, IStackLayoutItem>(Fabulous.Eto.StackLayoutItem.WidgetKey,
                (Scalars.empty(), FSharpValueOption<WidgetAttribute[]>.NewValueSome(new[] { Fabulous.Eto.StackLayoutItem.Control.WithValue(label.Compile()) }), FSharpValueOption<WidgetCollectionAttribute[]>.ValueNone)).Compile()));
        }

        /// <summary>The entry of the drop-down's items that holds the member's permission.</summary>
        internal sealed class ShareItemMatcher : FSharpFunc<Tuple<string, long>, bool>
        {
            public ShareMember shareMember;

            internal ShareItemMatcher(ShareMember shareMember)
            {
                this.shareMember = shareMember;
            }

            public override bool Invoke(Tuple<string, long> item) => item.Item2 == shareMember.Permissions;
        }

        /// <summary>Once loaded, the drop-down lists the permissions' names, in the items' order.</summary>
        internal sealed class ControlLoadHandler<TMsg> : OptimizedClosures.FSharpFunc<Eto.Forms.Control, EventArgs, object>
        {
            public FSharpFunc<Types.Msg, TMsg> msgMap;
            public FSharpList<Tuple<string, long>> items;

            internal ControlLoadHandler(FSharpFunc<Types.Msg, TMsg> msgMap, FSharpList<Tuple<string, long>> items)
            {
                this.msgMap = msgMap;
                this.items = items;
            }

            public override object Invoke(Eto.Forms.Control control, EventArgs args)
            {
                var dropDown = (Eto.Forms.DropDown)control;
                // The index the view set before the items were there is kept.
                int selected = dropDown.SelectedIndex;
                dropDown.DataStore = ListModule.ToArray(ListModule.Map(FSharpFunc<Tuple<string, long>, string>.FromConverter(item => item.Item1), items));
                dropDown.SelectedIndex = selected;
                return null;
            }
        }

        /// <summary>
        /// Another permission chosen for the member: SetPermission with its bits. The index the
        /// view selected, and no selection at all (-1), send nothing.
        /// </summary>
        internal sealed class SelectedIndexChangedHandler<TMsg> : OptimizedClosures.FSharpFunc<int, EventArgs, TMsg>
        {
            public FSharpFunc<Types.Msg, TMsg> msgMap;
            public ShareMember shareMember;
            public FSharpList<Tuple<string, long>> items;
            public int index1;

            internal SelectedIndexChangedHandler(FSharpFunc<Types.Msg, TMsg> msgMap, ShareMember shareMember, FSharpList<Tuple<string, long>> items, int index1)
            {
                this.msgMap = msgMap;
                this.shareMember = shareMember;
                this.items = items;
                this.index1 = index1;
            }

            public override TMsg Invoke(int index, EventArgs args) =>
                index < 0 || index == index1 ? default : msgMap.Invoke(Types.Msg.NewSetPermission(shareMember, items[index].Item2));
        }

        /// <summary>None: the attribute is left unset.</summary>
        internal sealed class EmptyStackDefault : FSharpFunc<Scalars, Scalars>
        {
            internal static readonly EmptyStackDefault Instance = new EmptyStackDefault();

            internal EmptyStackDefault()
            {
            }

            public override Scalars Invoke(Scalars scalars) => scalars;
        }

        internal sealed class ImageBindingMapper : FSharpFunc<Eto.Forms.IIndirectBinding<Eto.Drawing.Image>, ScalarsFunc>
        {
            internal static readonly ImageBindingMapper Instance = new ImageBindingMapper();

            internal ImageBindingMapper()
            {
            }

            public override ScalarsFunc Invoke(Eto.Forms.IIndirectBinding<Eto.Drawing.Image> value) => new ScalarAdder(Fabulous.Eto.DropDown.ItemImageBinding.WithValue(value));
        }

        /// <summary>None: the attribute is left unset.</summary>
        internal sealed class ShowBorderDefault : FSharpFunc<Scalars, Scalars>
        {
            internal static readonly ShowBorderDefault Instance = new ShowBorderDefault();

            internal ShowBorderDefault()
            {
            }

            public override Scalars Invoke(Scalars scalars) => scalars;
        }

        internal sealed class ShowBorderMapper : FSharpFunc<bool, ScalarsFunc>
        {
            internal static readonly ShowBorderMapper Instance = new ShowBorderMapper();

            internal ShowBorderMapper()
            {
            }

            public override ScalarsFunc Invoke(bool value) => new ScalarAdder(Fabulous.Eto.DropDown.ShowBorder.WithValue(value));
        }

        /// <summary>None: the attribute is left unset.</summary>
        internal sealed class ChangedHandlerDefault : FSharpFunc<Scalars, Scalars>
        {
            internal static readonly ChangedHandlerDefault Instance = new ChangedHandlerDefault();

            internal ChangedHandlerDefault()
            {
            }

            public override Scalars Invoke(Scalars scalars) => scalars;
        }

        internal sealed class ChangedHandlerMapper<TMsg> : FSharpFunc<FSharpFunc<Eto.Forms.DropDown, FSharpFunc<EventArgs, TMsg>>, ScalarsFunc>
        {
            internal static readonly ChangedHandlerMapper<TMsg> Instance = new ChangedHandlerMapper<TMsg>();

            internal ChangedHandlerMapper()
            {
            }

            public override ScalarsFunc Invoke(FSharpFunc<Eto.Forms.DropDown, FSharpFunc<EventArgs, TMsg>> handler) => new ScalarAdder(new ScalarAttribute(Fabulous.Eto.DropDown.SelectedValueChanged.Key, new BoxedHandler<Eto.Forms.DropDown, EventArgs, TMsg>(handler), 0UL));
        }

        /// <summary>None: the attribute is left unset.</summary>
        internal sealed class SelectedHandlerDefault : FSharpFunc<Scalars, Scalars>
        {
            internal static readonly SelectedHandlerDefault Instance = new SelectedHandlerDefault();

            internal SelectedHandlerDefault()
            {
            }

            public override Scalars Invoke(Scalars scalars) => scalars;
        }

        internal sealed class SelectedHandlerMapper<TMsg> : FSharpFunc<FSharpFunc<Eto.Forms.DropDown, FSharpFunc<EventArgs, TMsg>>, ScalarsFunc>
        {
            internal static readonly SelectedHandlerMapper<TMsg> Instance = new SelectedHandlerMapper<TMsg>();

            internal SelectedHandlerMapper()
            {
            }

            public override ScalarsFunc Invoke(FSharpFunc<Eto.Forms.DropDown, FSharpFunc<EventArgs, TMsg>> handler) => new ScalarAdder(new ScalarAttribute(Fabulous.Eto.DropDown.SelectedKeyChanged.Key, new BoxedHandler<Eto.Forms.DropDown, EventArgs, TMsg>(handler), 0UL));
        }

        /// <summary>None: the attribute is left unset.</summary>
        internal sealed class FormatHandlerDefault : FSharpFunc<Scalars, Scalars>
        {
            internal static readonly FormatHandlerDefault Instance = new FormatHandlerDefault();

            internal FormatHandlerDefault()
            {
            }

            public override Scalars Invoke(Scalars scalars) => scalars;
        }

        internal sealed class FormatHandlerMapper<TMsg> : FSharpFunc<FSharpFunc<Eto.Forms.DropDown, FSharpFunc<Eto.Forms.DropDownFormatEventArgs, TMsg>>, ScalarsFunc>
        {
            internal static readonly FormatHandlerMapper<TMsg> Instance = new FormatHandlerMapper<TMsg>();

            internal FormatHandlerMapper()
            {
            }

            public override ScalarsFunc Invoke(FSharpFunc<Eto.Forms.DropDown, FSharpFunc<Eto.Forms.DropDownFormatEventArgs, TMsg>> handler) => new ScalarAdder(new ScalarAttribute(Fabulous.Eto.DropDown.FormatItem.Key, new BoxedHandler<Eto.Forms.DropDown, Eto.Forms.DropDownFormatEventArgs, TMsg>(handler), 0UL));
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

        internal sealed class WidgetAttributeFilter : FSharpFunc<FSharpOption<WidgetAttribute>, FSharpOption<WidgetAttribute>>
        {
            internal static readonly WidgetAttributeFilter Instance = new WidgetAttributeFilter();

            internal WidgetAttributeFilter()
            {
            }

            public override FSharpOption<WidgetAttribute> Invoke(FSharpOption<WidgetAttribute> attribute) => attribute;
        }

        internal sealed class SelectedIndexMapper<TMsg> : FSharpFunc<FSharpFunc<int, FSharpFunc<EventArgs, TMsg>>, FSharpFunc<int, FSharpFunc<EventArgs, object>>>
        {
            internal static readonly SelectedIndexMapper<TMsg> Instance = new SelectedIndexMapper<TMsg>();

            internal SelectedIndexMapper()
            {
            }

            public override FSharpFunc<int, FSharpFunc<EventArgs, object>> Invoke(FSharpFunc<int, FSharpFunc<EventArgs, TMsg>> handler) => new BoxedHandler<int, EventArgs, TMsg>(handler);
        }

        /// <summary>None: the attribute is left unset.</summary>
        internal sealed class HorizontalAlignmentDefault : FSharpFunc<Scalars, Scalars>
        {
            internal static readonly HorizontalAlignmentDefault Instance = new HorizontalAlignmentDefault();

            internal HorizontalAlignmentDefault()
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
        internal sealed class VerticalAlignmentDefault : FSharpFunc<Scalars, Scalars>
        {
            internal static readonly VerticalAlignmentDefault Instance = new VerticalAlignmentDefault();

            internal VerticalAlignmentDefault()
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
        internal sealed class ItemExpandDefault : FSharpFunc<Scalars, Scalars>
        {
            internal static readonly ItemExpandDefault Instance = new ItemExpandDefault();

            internal ItemExpandDefault()
            {
            }

            public override Scalars Invoke(Scalars scalars) => scalars;
        }

        internal sealed class ItemExpandMapper : FSharpFunc<bool, ScalarsFunc>
        {
            internal static readonly ItemExpandMapper Instance = new ItemExpandMapper();

            internal ItemExpandMapper()
            {
            }

            public override ScalarsFunc Invoke(bool value) => new ScalarAdder(Fabulous.Eto.StackLayoutItem.Expand.WithValue(value));
        }

        internal sealed class DropDownAttributeMapper<TMsg> : FSharpFunc<WidgetBuilder<TMsg, IDropDown>, WidgetAttribute>
        {
            internal static readonly DropDownAttributeMapper<TMsg> Instance = new DropDownAttributeMapper<TMsg>();

            internal DropDownAttributeMapper()
            {
            }

            public override WidgetAttribute Invoke(WidgetBuilder<TMsg, IDropDown> builder) => Fabulous.Eto.StackLayoutItem.Control.WithValue(builder.Compile());
        }

        internal sealed class StackAttributeFilter : FSharpFunc<FSharpOption<WidgetAttribute>, FSharpOption<WidgetAttribute>>
        {
            internal static readonly StackAttributeFilter Instance = new StackAttributeFilter();

            internal StackAttributeFilter()
            {
            }

            public override FSharpOption<WidgetAttribute> Invoke(FSharpOption<WidgetAttribute> attribute) => attribute;
        }

        /// <summary>None: the attribute is left unset.</summary>
        internal sealed class LinkImageDefault : FSharpFunc<Scalars, Scalars>
        {
            internal static readonly LinkImageDefault Instance = new LinkImageDefault();

            internal LinkImageDefault()
            {
            }

            public override Scalars Invoke(Scalars scalars) => scalars;
        }

        internal sealed class LinkImageSetter : FSharpFunc<Eto.Drawing.Image, ScalarsFunc>
        {
            internal static readonly LinkImageSetter Instance = new LinkImageSetter();

            internal LinkImageSetter()
            {
            }

            public override ScalarsFunc Invoke(Eto.Drawing.Image value) => new ScalarAdder(Fabulous.Eto.ImageView.Image.WithValue(value));
        }

        internal sealed class LinkImageAttributeFilter : FSharpFunc<FSharpOption<WidgetAttribute>, FSharpOption<WidgetAttribute>>
        {
            internal static readonly LinkImageAttributeFilter Instance = new LinkImageAttributeFilter();

            internal LinkImageAttributeFilter()
            {
            }

            public override FSharpOption<WidgetAttribute> Invoke(FSharpOption<WidgetAttribute> attribute) => attribute;
        }

        internal sealed class LinkImageCursorMapper<TMsg> : FSharpFunc<WidgetBuilder<TMsg, ICursor>, WidgetAttribute>
        {
            internal static readonly LinkImageCursorMapper<TMsg> Instance = new LinkImageCursorMapper<TMsg>();

            internal LinkImageCursorMapper()
            {
            }

            public override WidgetAttribute Invoke(WidgetBuilder<TMsg, ICursor> builder) => Fabulous.Eto.Control.Cursor.WithValue(builder.Compile());
        }

        /// <summary>None: the attribute is left unset.</summary>
        internal sealed class LinkItemHorizontalAlignmentDefault : FSharpFunc<Scalars, Scalars>
        {
            internal static readonly LinkItemHorizontalAlignmentDefault Instance = new LinkItemHorizontalAlignmentDefault();

            internal LinkItemHorizontalAlignmentDefault()
            {
            }

            public override Scalars Invoke(Scalars scalars) => scalars;
        }

        internal sealed class LinkItemHorizontalAlignmentSetter : FSharpFunc<Eto.Forms.HorizontalAlignment?, ScalarsFunc>
        {
            internal static readonly LinkItemHorizontalAlignmentSetter Instance = new LinkItemHorizontalAlignmentSetter();

            internal LinkItemHorizontalAlignmentSetter()
            {
            }

            public override ScalarsFunc Invoke(Eto.Forms.HorizontalAlignment? value) => new ScalarAdder(Fabulous.Eto.StackLayoutItem.HorizontalAlignment<object>().WithValue(value));
        }

        /// <summary>None: the attribute is left unset.</summary>
        internal sealed class LinkItemVerticalAlignmentDefault : FSharpFunc<Scalars, Scalars>
        {
            internal static readonly LinkItemVerticalAlignmentDefault Instance = new LinkItemVerticalAlignmentDefault();

            internal LinkItemVerticalAlignmentDefault()
            {
            }

            public override Scalars Invoke(Scalars scalars) => scalars;
        }

        internal sealed class LinkItemVerticalAlignmentSetter : FSharpFunc<Eto.Forms.VerticalAlignment?, ScalarsFunc>
        {
            internal static readonly LinkItemVerticalAlignmentSetter Instance = new LinkItemVerticalAlignmentSetter();

            internal LinkItemVerticalAlignmentSetter()
            {
            }

            public override ScalarsFunc Invoke(Eto.Forms.VerticalAlignment? value) => new ScalarAdder(Fabulous.Eto.StackLayoutItem.VerticalAlignment<object>().WithValue(value));
        }

        /// <summary>None: the attribute is left unset.</summary>
        internal sealed class LinkItemExpandDefault : FSharpFunc<Scalars, Scalars>
        {
            internal static readonly LinkItemExpandDefault Instance = new LinkItemExpandDefault();

            internal LinkItemExpandDefault()
            {
            }

            public override Scalars Invoke(Scalars scalars) => scalars;
        }

        internal sealed class LinkItemExpandSetter : FSharpFunc<bool, ScalarsFunc>
        {
            internal static readonly LinkItemExpandSetter Instance = new LinkItemExpandSetter();

            internal LinkItemExpandSetter()
            {
            }

            public override ScalarsFunc Invoke(bool value) => new ScalarAdder(Fabulous.Eto.StackLayoutItem.Expand.WithValue(value));
        }

        internal sealed class LinkItemAttributeFilter : FSharpFunc<FSharpOption<WidgetAttribute>, FSharpOption<WidgetAttribute>>
        {
            internal static readonly LinkItemAttributeFilter Instance = new LinkItemAttributeFilter();

            internal LinkItemAttributeFilter()
            {
            }

            public override FSharpOption<WidgetAttribute> Invoke(FSharpOption<WidgetAttribute> attribute) => attribute;
        }

        internal sealed class LinkItemImageMapper<TMsg> : FSharpFunc<WidgetBuilder<TMsg, IImageView>, WidgetAttribute>
        {
            internal static readonly LinkItemImageMapper<TMsg> Instance = new LinkItemImageMapper<TMsg>();

            internal LinkItemImageMapper()
            {
            }

            public override WidgetAttribute Invoke(WidgetBuilder<TMsg, IImageView> builder) => Fabulous.Eto.StackLayoutItem.Control.WithValue(builder.Compile());
        }
    }
}
