/*
 * Builds the view content for a link icon: an image view showing the theme-colored link icon at 35
 * by 35, with mouse enter, leave and down handlers that go through msgMap, placed inside a stack
 * layout item that is centered horizontally. Each attribute is added the same way. The previous
 * builder's attribute tuple is taken apart, one scalar attribute is appended to its stack list,
 * and a new builder is made with the same key and unchanged widget and collection attributes. The
 * finished image builder becomes the image child of the stack layout item builder, which is
 * compiled into one widget and returned as single-item content.
 */
using System;
using Fabulous;
using StackAllocatedCollections = Fabulous.StackAllocatedCollections;
using ScalarAttributeDefinitions = Fabulous.ScalarAttributeDefinitions;
using System.Diagnostics;
using Fabulous.Eto;
using Library.Eto;
using Shared;
using Widgets;
using Eto.Forms;
using Eto.Drawing;
using Microsoft.FSharp.Core;
using static Widgets.Share.Types;
using Microsoft.FSharp.Collections;
using Color = Eto.Drawing.Color;
using Control = Eto.Forms.Control;
using HorizontalAlignment = Eto.Forms.HorizontalAlignment;
using Image = Eto.Drawing.Image;

namespace Widgets.Share;
public static partial class View
{
    /// <summary>
    /// msgMap turns this view's Msg values into the caller's TMsg and is handed to each of the
    /// three mouse handler objects. The Unit argument carries no data.
    /// </summary>
    [DebuggerNonUserCode]
    internal static Content<TMsg> LinkIconView<TMsg>(FSharpFunc<Msg, TMsg> msgMap, Unit unitVar)
    {
        // The builders are numbered in reverse build order. item7 is the first image builder,
        // holding mouse enter, and item3 is the last, holding width. item2 is the finished stack
        // layout item.
        WidgetBuilder<TMsg, IStackLayoutItem> item2;
        WidgetBuilder<TMsg, IImageView> item3;
        WidgetBuilder<TMsg, IImageView> item4;
        WidgetBuilder<TMsg, IImageView> item5;
        WidgetBuilder<TMsg, IImageView> item6;
        WidgetBuilder<TMsg, IImageView> item7;
        // The icon comes from calling Helper.uiDependencies.jrx with the current theme's jqd color
        // as a hex string and Shared.Icon.Link. The icon therefore uses the theme color in effect
        // when this view is built.
        Image image = FSharpFunc<string, Shared.Icon>.InvokeFast<Image>(Helper.uiDependencies.jrx, Helper.currentTheme.jqd.ToHex(true), Shared.Icon.Link);
        FSharpOption<Image> some = FSharpOption<Image>.Some(image);
        // some is always Some, so only the mapped branch is used. The LinkImageDefault.Instance
        // default is reached only when there is no image.
        FSharpFunc<StackAllocatedCollections.StackList.StackList<ScalarAttribute>, StackAllocatedCollections.StackList.StackList<ScalarAttribute>> item9 = OptionModule.DefaultValue<FSharpFunc<StackAllocatedCollections.StackList.StackList<ScalarAttribute>, StackAllocatedCollections.StackList.StackList<ScalarAttribute>>>(View.LinkImageDefault.Instance, OptionModule.Map<Image, FSharpFunc<StackAllocatedCollections.StackList.StackList<ScalarAttribute>, StackAllocatedCollections.StackList.StackList<ScalarAttribute>>>(View.LinkImageSetter.Instance, some));
        // cursor is None, so the cursor slot below maps to None.
        FSharpOption<WidgetBuilder<TMsg, ICursor>> cursor = null;
        int imageViewKey = global::Fabulous.Eto.ImageView.WidgetKey;
        // The image view's scalar list starts empty, and item9 (the image setter) is invoked on it
        // when the builder is created below, so the image is its first scalar attribute.
        StackAllocatedCollections.StackList.StackList<ScalarAttribute> item10 = StackAllocatedCollections.StackList.StackList<ScalarAttribute>.empty();
        // Array.choose keeps only the entries for which LinkImageAttributeFilter returns Some. The
        // result is wrapped in ValueSome even when it ends up empty.
        FSharpValueOption<WidgetAttribute[]> vSome = FSharpValueOption<WidgetAttribute[]>.NewValueSome(ArrayModule.Choose<FSharpOption<WidgetAttribute>, WidgetAttribute>(View.LinkImageAttributeFilter.Instance, new FSharpOption<WidgetAttribute>[]
        {
            OptionModule.Map<WidgetBuilder<TMsg, ICursor>, WidgetAttribute>(View.LinkImageCursorMapper<TMsg>.Instance, cursor)
        }));
        // No collection attributes are given, since the image view has no children.
        WidgetBuilder<TMsg, IImageView> widget = new WidgetBuilder<TMsg, IImageView>(imageViewKey, new ValueTuple<StackAllocatedCollections.StackList.StackList<ScalarAttribute>, FSharpValueOption<WidgetAttribute[]>, FSharpValueOption<WidgetCollectionAttribute[]>>(item9.Invoke(item10), vSome, FSharpValueOption<WidgetCollectionAttribute[]>.ValueNone));
        WidgetBuilder<TMsg, IImageView> item11 = widget;
        // mouseEnter is reused as the definition variable for MouseLeave and MouseDown below; only
        // its Key is read each time.
        ScalarAttributeDefinitions.SimpleScalarAttributeDefinition<FSharpFunc<Control, FSharpFunc<MouseEventArgs, object>>> mouseEnter = global::Fabulous.Eto.Control.MouseEnter;
        FSharpFunc<Control, FSharpFunc<MouseEventArgs, object>> mouse = new View.LinkIconMouseEnterHandler<TMsg>(msgMap);
        // Event handlers are simple scalar attributes: the handler object goes in the object slot
        // and the numeric slot is 0.
        ScalarAttribute scalarAttribute = new ScalarAttribute(mouseEnter.Key, mouse, 0UL);
        ValueTuple<StackAllocatedCollections.StackList.StackList<ScalarAttribute>, FSharpValueOption<WidgetAttribute[]>, FSharpValueOption<WidgetCollectionAttribute[]>> valueTuple = item11.Attributes;
        FSharpValueOption<WidgetCollectionAttribute[]> item = valueTuple.Item3;
        FSharpValueOption<WidgetAttribute[]> item12 = valueTuple.Item2;
        // StackList.add takes the list by ref, so the list is first copied out of the tuple into
        // the local item10.
        item10 = valueTuple.Item1;
        // The new builder keeps the same widget key and carries the widget attributes (item12) and
        // collection attributes (item) over unchanged; only the scalar list grows.
        item7 = new WidgetBuilder<TMsg, IImageView>(item11.Key, new ValueTuple<StackAllocatedCollections.StackList.StackList<ScalarAttribute>, FSharpValueOption<WidgetAttribute[]>, FSharpValueOption<WidgetCollectionAttribute[]>>(StackAllocatedCollections.StackList.StackList<ScalarAttribute>.add(ref item10, scalarAttribute), item12, item));
        mouseEnter = global::Fabulous.Eto.Control.MouseLeave;
        FSharpFunc<Control, FSharpFunc<MouseEventArgs, object>> mouse2 = new View.LinkIconMouseLeaveHandler<TMsg>(msgMap);
        scalarAttribute = new ScalarAttribute(mouseEnter.Key, mouse2, 0UL);
        valueTuple = item7.Attributes;
        item = valueTuple.Item3;
        item12 = valueTuple.Item2;
        item10 = valueTuple.Item1;
        // The second step appends MouseLeave to the list that already holds the image and
        // MouseEnter.
        item6 = new WidgetBuilder<TMsg, IImageView>(item7.Key, new ValueTuple<StackAllocatedCollections.StackList.StackList<ScalarAttribute>, FSharpValueOption<WidgetAttribute[]>, FSharpValueOption<WidgetCollectionAttribute[]>>(StackAllocatedCollections.StackList.StackList<ScalarAttribute>.add(ref item10, scalarAttribute), item12, item));
        mouseEnter = global::Fabulous.Eto.Control.MouseDown;
        FSharpFunc<Control, FSharpFunc<MouseEventArgs, object>> mouse3 = new View.LinkIconMouseDownHandler<TMsg>(msgMap);
        scalarAttribute = new ScalarAttribute(mouseEnter.Key, mouse3, 0UL);
        valueTuple = item6.Attributes;
        item = valueTuple.Item3;
        item12 = valueTuple.Item2;
        item10 = valueTuple.Item1;
        // The third step appends MouseDown, after which the scalar list holds the image plus all
        // three mouse handlers.
        item5 = new WidgetBuilder<TMsg, IImageView>(item6.Key, new ValueTuple<StackAllocatedCollections.StackList.StackList<ScalarAttribute>, FSharpValueOption<WidgetAttribute[]>, FSharpValueOption<WidgetCollectionAttribute[]>>(StackAllocatedCollections.StackList.StackList<ScalarAttribute>.add(ref item10, scalarAttribute), item12, item));
        ScalarAttributeDefinitions.SmallScalarAttributeDefinition<int> height = global::Fabulous.Eto.Control.Height;
        // Height is a small scalar attribute, so the value 35 travels in the numeric slot and the
        // object slot is null.
        scalarAttribute = new ScalarAttribute(height.Key, null, 35U);
        valueTuple = item5.Attributes;
        item = valueTuple.Item3;
        item12 = valueTuple.Item2;
        item10 = valueTuple.Item1;
        item4 = new WidgetBuilder<TMsg, IImageView>(item5.Key, new ValueTuple<StackAllocatedCollections.StackList.StackList<ScalarAttribute>, FSharpValueOption<WidgetAttribute[]>, FSharpValueOption<WidgetCollectionAttribute[]>>(StackAllocatedCollections.StackList.StackList<ScalarAttribute>.add(ref item10, scalarAttribute), item12, item));
        // height is reused as the variable for Width, and both end up 35, giving a square icon.
        height = global::Fabulous.Eto.Control.Width;
        scalarAttribute = new ScalarAttribute(height.Key, null, 35U);
        valueTuple = item4.Attributes;
        item = valueTuple.Item3;
        item12 = valueTuple.Item2;
        item10 = valueTuple.Item1;
        item3 = new WidgetBuilder<TMsg, IImageView>(item4.Key, new ValueTuple<StackAllocatedCollections.StackList.StackList<ScalarAttribute>, FSharpValueOption<WidgetAttribute[]>, FSharpValueOption<WidgetCollectionAttribute[]>>(StackAllocatedCollections.StackList.StackList<ScalarAttribute>.add(ref item10, scalarAttribute), item12, item));
        // The finished image builder is wrapped in Some so it can go through the same
        // optional-child mapping and filtering used for the cursor.
        FSharpOption<WidgetBuilder<TMsg, IImageView>> arg = FSharpOption<WidgetBuilder<TMsg, IImageView>>.Some(item3);
        // All three stack item options are None, so each DefaultValue below falls back to its
        // Default function rather than its Setter.
        FSharpOption<HorizontalAlignment?> itemHorizontalAlignment = null;
        FSharpOption<VerticalAlignment?> itemVerticalAlignment = null;
        FSharpOption<bool> itemExpand = null;
        int stackItemKey = global::Fabulous.Eto.StackLayoutItem.WidgetKey;
        StackAllocatedCollections.StackList.StackList<ScalarAttribute> start = StackAllocatedCollections.StackList.StackList<ScalarAttribute>.empty();
        // The scalar list is threaded through the defaults in order. The horizontal default is
        // applied to start, the vertical default to that result (stored in item10), and the expand
        // default to item10 inside the constructor below.
        StackAllocatedCollections.StackList.StackList<ScalarAttribute> item13 = OptionModule.DefaultValue<FSharpFunc<StackAllocatedCollections.StackList.StackList<ScalarAttribute>, StackAllocatedCollections.StackList.StackList<ScalarAttribute>>>(View.LinkItemHorizontalAlignmentDefault.Instance, OptionModule.Map<HorizontalAlignment?, FSharpFunc<StackAllocatedCollections.StackList.StackList<ScalarAttribute>, StackAllocatedCollections.StackList.StackList<ScalarAttribute>>>(View.LinkItemHorizontalAlignmentSetter.Instance, itemHorizontalAlignment)).Invoke(start);
        item10 = OptionModule.DefaultValue<FSharpFunc<StackAllocatedCollections.StackList.StackList<ScalarAttribute>, StackAllocatedCollections.StackList.StackList<ScalarAttribute>>>(View.LinkItemVerticalAlignmentDefault.Instance, OptionModule.Map<VerticalAlignment?, FSharpFunc<StackAllocatedCollections.StackList.StackList<ScalarAttribute>, StackAllocatedCollections.StackList.StackList<ScalarAttribute>>>(View.LinkItemVerticalAlignmentSetter.Instance, itemVerticalAlignment)).Invoke(item13);
        // The image builder is mapped to a widget attribute by LinkItemImageMapper and then
        // filtered by LinkItemAttributeFilter, just as the cursor was.
        item12 = FSharpValueOption<WidgetAttribute[]>.NewValueSome(ArrayModule.Choose<FSharpOption<WidgetAttribute>, WidgetAttribute>(View.LinkItemAttributeFilter.Instance, new FSharpOption<WidgetAttribute>[]
        {
            OptionModule.Map<WidgetBuilder<TMsg, IImageView>, WidgetAttribute>(View.LinkItemImageMapper<TMsg>.Instance, arg)
        }));
        // The stack layout item has no collection attributes; its only child is carried as a
        // widget attribute.
        WidgetBuilder<TMsg, IStackLayoutItem> stackItem = new WidgetBuilder<TMsg, IStackLayoutItem>(stackItemKey, new ValueTuple<StackAllocatedCollections.StackList.StackList<ScalarAttribute>, FSharpValueOption<WidgetAttribute[]>, FSharpValueOption<WidgetCollectionAttribute[]>>(OptionModule.DefaultValue<FSharpFunc<StackAllocatedCollections.StackList.StackList<ScalarAttribute>, StackAllocatedCollections.StackList.StackList<ScalarAttribute>>>(View.LinkItemExpandDefault.Instance, OptionModule.Map<bool, FSharpFunc<StackAllocatedCollections.StackList.StackList<ScalarAttribute>, StackAllocatedCollections.StackList.StackList<ScalarAttribute>>>(View.LinkItemExpandSetter.Instance, itemExpand)).Invoke(item10), item12, FSharpValueOption<WidgetCollectionAttribute[]>.ValueNone));
        // Center alignment is appended here as its own scalar attribute, separately from the None
        // itemHorizontalAlignment option handled by the defaults above. It uses the
        // simple-attribute form, with the nullable value in the object slot.
        ScalarAttributeDefinitions.SimpleScalarAttributeDefinition<HorizontalAlignment?> horizontalAlignment = global::Fabulous.Eto.StackLayoutItem.HorizontalAlignment<object>();
        HorizontalAlignment? item14 = new HorizontalAlignment?(HorizontalAlignment.Center);
        scalarAttribute = new ScalarAttribute(horizontalAlignment.Key, item14, 0UL);
        valueTuple = stackItem.Attributes;
        item = valueTuple.Item3;
        item12 = valueTuple.Item2;
        item10 = valueTuple.Item1;
        item2 = new WidgetBuilder<TMsg, IStackLayoutItem>(stackItem.Key, new ValueTuple<StackAllocatedCollections.StackList.StackList<ScalarAttribute>, FSharpValueOption<WidgetAttribute[]>, FSharpValueOption<WidgetCollectionAttribute[]>>(StackAllocatedCollections.StackList.StackList<ScalarAttribute>.add(ref item10, scalarAttribute), item12, item));
        // Compile turns the stack item builder into a Widget. MutStackArray1.NewOne wraps it so
        // the returned Content holds exactly one widget.
        return new Content<TMsg>(StackAllocatedCollections.MutStackArray1.T<global::Fabulous.Widget>.NewOne(item2.Compile()));
    }
}
