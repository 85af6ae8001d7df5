/*
 * Builds view content holding one drop-down placed inside a stack layout item. It first finds
 * which entry of items matches shareMember, then assembles the drop-down's scalar and widget
 * attributes and appends a load handler and a selected-index attribute. The finished drop-down is
 * nested as a widget attribute of the stack item, which is compiled and returned as single-widget
 * Content. Every optional setting here is None, so each attribute step falls back to its default
 * modifier.
 */
using System;
using System.Diagnostics;
using Fabulous;
using Fabulous.StackAllocatedCollections;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Shared;
using static Widgets.Share.Types;
using ScalarAttributes = Fabulous.StackAllocatedCollections.StackList.StackList<Fabulous.ScalarAttribute>;
using AttributesModifier = Microsoft.FSharp.Core.FSharpFunc<Fabulous.StackAllocatedCollections.StackList.StackList<Fabulous.ScalarAttribute>, Fabulous.StackAllocatedCollections.StackList.StackList<Fabulous.ScalarAttribute>>;
using WidgetAttributes = System.ValueTuple<Fabulous.StackAllocatedCollections.StackList.StackList<Fabulous.ScalarAttribute>, Microsoft.FSharp.Core.FSharpValueOption<Fabulous.WidgetAttribute[]>, Microsoft.FSharp.Core.FSharpValueOption<Fabulous.WidgetCollectionAttribute[]>>;

namespace Widgets.Share
{
  public static partial class View
  {
    /// <summary>
    /// Builds the share drop-down from msgMap, shareMember and items; unitVar is not read.
    /// </summary>
    [DebuggerNonUserCode]
    internal static Content<TMsg> CreateShareDropDown<TMsg>(FSharpFunc<Msg, TMsg> msgMap, ShareMember shareMember, FSharpList<Tuple<string, long>> items, Unit unitVar)
    {
      // FindIndex returns the position of the first entry the matcher accepts: if the third tuple
      // matches, selectedIndex is 2. It throws when no entry matches, including for an empty list,
      // so items must contain shareMember's entry.
      int selectedIndex = ListModule.FindIndex<Tuple<string, long>>(new ShareItemMatcher(shareMember), items);

      // All of these optional settings are None, so every mapping step below uses the Default
      // instance instead of the Mapper.
      FSharpOption<Eto.Forms.IIndirectBinding<Eto.Drawing.Image>> imageBinding = FSharpOption<Eto.Forms.IIndirectBinding<Eto.Drawing.Image>>.None;
      FSharpOption<bool> showBorder = FSharpOption<bool>.None;
      FSharpOption<FSharpFunc<Eto.Forms.DropDown, FSharpFunc<EventArgs, TMsg>>> changed = FSharpOption<FSharpFunc<Eto.Forms.DropDown, FSharpFunc<EventArgs, TMsg>>>.None;
      FSharpOption<FSharpFunc<Eto.Forms.DropDown, FSharpFunc<EventArgs, TMsg>>> selected = FSharpOption<FSharpFunc<Eto.Forms.DropDown, FSharpFunc<EventArgs, TMsg>>>.None;
      FSharpOption<FSharpFunc<Eto.Forms.DropDown, FSharpFunc<Eto.Forms.DropDownFormatEventArgs, TMsg>>> format = FSharpOption<FSharpFunc<Eto.Forms.DropDown, FSharpFunc<Eto.Forms.DropDownFormatEventArgs, TMsg>>>.None;
      FSharpOption<WidgetBuilder<TMsg, Fabulous.Eto.IFont>> font = FSharpOption<WidgetBuilder<TMsg, Fabulous.Eto.IFont>>.None;
      FSharpOption<WidgetBuilder<TMsg, Fabulous.Eto.ICursor>> cursor = FSharpOption<WidgetBuilder<TMsg, Fabulous.Eto.ICursor>>.None;

      int dropDownKey = Fabulous.Eto.DropDown.WidgetKey;
      ScalarAttributes scalars = ScalarAttributes.empty();
      // Map turns a Some value into a modifier and DefaultValue substitutes the default modifier
      // for None; the chosen modifier is applied to the current list, and each line feeds the
      // next.
      scalars = OptionModule.DefaultValue<AttributesModifier>(EmptyStackDefault.Instance, OptionModule.Map<Eto.Forms.IIndirectBinding<Eto.Drawing.Image>, AttributesModifier>(ImageBindingMapper.Instance, imageBinding)).Invoke(scalars);
      scalars = OptionModule.DefaultValue<AttributesModifier>(ShowBorderDefault.Instance, OptionModule.Map<bool, AttributesModifier>(ShowBorderMapper.Instance, showBorder)).Invoke(scalars);
      scalars = OptionModule.DefaultValue<AttributesModifier>(ChangedHandlerDefault.Instance, OptionModule.Map<FSharpFunc<Eto.Forms.DropDown, FSharpFunc<EventArgs, TMsg>>, AttributesModifier>(ChangedHandlerMapper<TMsg>.Instance, changed)).Invoke(scalars);
      scalars = OptionModule.DefaultValue<AttributesModifier>(SelectedHandlerDefault.Instance, OptionModule.Map<FSharpFunc<Eto.Forms.DropDown, FSharpFunc<EventArgs, TMsg>>, AttributesModifier>(SelectedHandlerMapper<TMsg>.Instance, selected)).Invoke(scalars);
      scalars = OptionModule.DefaultValue<AttributesModifier>(FormatHandlerDefault.Instance, OptionModule.Map<FSharpFunc<Eto.Forms.DropDown, FSharpFunc<Eto.Forms.DropDownFormatEventArgs, TMsg>>, AttributesModifier>(FormatHandlerMapper<TMsg>.Instance, format)).Invoke(scalars);
      // Child widget attributes are kept as options so that Choose can keep only the results its
      // filter returns as Some.
      FSharpOption<WidgetAttribute>[] dropDownWidgets = new FSharpOption<WidgetAttribute>[]
      {
        OptionModule.Map<WidgetBuilder<TMsg, Fabulous.Eto.IFont>, WidgetAttribute>(FontAttributeMapper<TMsg>.Instance, font),
        OptionModule.Map<WidgetBuilder<TMsg, Fabulous.Eto.ICursor>, WidgetAttribute>(CursorAttributeMapper<TMsg>.Instance, cursor)
      };
      // The third tuple item is ValueNone because a drop-down built here has no child collections.
      WidgetBuilder<TMsg, Fabulous.Eto.IDropDown> dropDown = new WidgetBuilder<TMsg, Fabulous.Eto.IDropDown>(dropDownKey, new WidgetAttributes(
        scalars,
        FSharpValueOption<WidgetAttribute[]>.NewValueSome(ArrayModule.Choose<FSharpOption<WidgetAttribute>, WidgetAttribute>(WidgetAttributeFilter.Instance, dropDownWidgets)),
        FSharpValueOption<WidgetCollectionAttribute[]>.ValueNone));

      // The load handler keeps msgMap and items, so the messages it produces on Control.Load can
      // draw on the same list the drop-down shows.
      FSharpFunc<Eto.Forms.Control, FSharpFunc<EventArgs, object>> loadHandler = new ControlLoadHandler<TMsg>(msgMap, items);
      ScalarAttribute attribute = new ScalarAttribute(Fabulous.Eto.Control.Load.Key, loadHandler, 0ul);
      // A WidgetBuilder is immutable, so adding a scalar means unpacking its attributes, adding to
      // the scalar list, and building a new builder with the same key and the same widget and
      // collection attributes.
      WidgetAttributes attributes = dropDown.Attributes;
      scalars = attributes.Item1;
      // StackList.add takes the list by ref, which is why the scalars are first copied into a
      // local.
      dropDown = new WidgetBuilder<TMsg, Fabulous.Eto.IDropDown>(dropDown.Key, new WidgetAttributes(ScalarAttributes.add(ref scalars, attribute), attributes.Item2, attributes.Item3));

      // The handler keeps shareMember, items and the initial selectedIndex along with msgMap, so
      // it can relate a newly chosen index back to an entry of the same list.
      FSharpOption<FSharpFunc<int, FSharpFunc<EventArgs, TMsg>>> onSelectedIndexChanged = FSharpOption<FSharpFunc<int, FSharpFunc<EventArgs, TMsg>>>.Some(new SelectedIndexChangedHandler<TMsg>(msgMap, shareMember, items, selectedIndex));
      // Some(selectedIndex) makes the matched entry the selected one. The mapper turns the
      // TMsg-typed handler into one returning object, the form the event attribute stores.
      Fabulous.Eto.ValueEventData<int, EventArgs> selectedIndexData = new Fabulous.Eto.ValueEventData<int, EventArgs>(
        FSharpOption<int>.Some(selectedIndex),
        OptionModule.Map<FSharpFunc<int, FSharpFunc<EventArgs, TMsg>>, FSharpFunc<int, FSharpFunc<EventArgs, object>>>(SelectedIndexMapper<TMsg>.Instance, onSelectedIndexChanged));
      // This attribute follows the same unpack, add and rebuild steps as the load handler, after
      // which the drop-down carries both event attributes.
      attribute = new ScalarAttribute(Fabulous.Eto.ListControl.SelectedIndexWithEvent.Key, selectedIndexData, 0ul);
      attributes = dropDown.Attributes;
      scalars = attributes.Item1;
      dropDown = new WidgetBuilder<TMsg, Fabulous.Eto.IDropDown>(dropDown.Key, new WidgetAttributes(ScalarAttributes.add(ref scalars, attribute), attributes.Item2, attributes.Item3));

      // Wrapping the finished drop-down in Some lets the stack item use the same option-and-Choose
      // path as the drop-down's own children.
      FSharpOption<WidgetBuilder<TMsg, Fabulous.Eto.IDropDown>> control = FSharpOption<WidgetBuilder<TMsg, Fabulous.Eto.IDropDown>>.Some(dropDown);
      // The alignment and expand settings are None, so the stack item takes its default modifiers.
      FSharpOption<Eto.Forms.HorizontalAlignment?> horizontalAlignment = FSharpOption<Eto.Forms.HorizontalAlignment?>.None;
      FSharpOption<Eto.Forms.VerticalAlignment?> verticalAlignment = FSharpOption<Eto.Forms.VerticalAlignment?>.None;
      FSharpOption<bool> itemExpand = FSharpOption<bool>.None;

      int stackItemKey = Fabulous.Eto.StackLayoutItem.WidgetKey;
      ScalarAttributes itemScalars = ScalarAttributes.empty();
      itemScalars = OptionModule.DefaultValue<AttributesModifier>(HorizontalAlignmentDefault.Instance, OptionModule.Map<Eto.Forms.HorizontalAlignment?, AttributesModifier>(HorizontalAlignmentMapper.Instance, horizontalAlignment)).Invoke(itemScalars);
      itemScalars = OptionModule.DefaultValue<AttributesModifier>(VerticalAlignmentDefault.Instance, OptionModule.Map<Eto.Forms.VerticalAlignment?, AttributesModifier>(VerticalAlignmentMapper.Instance, verticalAlignment)).Invoke(itemScalars);
      itemScalars = OptionModule.DefaultValue<AttributesModifier>(ItemExpandDefault.Instance, OptionModule.Map<bool, AttributesModifier>(ItemExpandMapper.Instance, itemExpand)).Invoke(itemScalars);
      // The drop-down becomes the stack item's only child widget attribute.
      FSharpOption<WidgetAttribute>[] itemWidgets = new FSharpOption<WidgetAttribute>[]
      {
        OptionModule.Map<WidgetBuilder<TMsg, Fabulous.Eto.IDropDown>, WidgetAttribute>(DropDownAttributeMapper<TMsg>.Instance, control)
      };
      WidgetBuilder<TMsg, Fabulous.Eto.IStackLayoutItem> stackItem = new WidgetBuilder<TMsg, Fabulous.Eto.IStackLayoutItem>(stackItemKey, new WidgetAttributes(
        itemScalars,
        FSharpValueOption<WidgetAttribute[]>.NewValueSome(ArrayModule.Choose<FSharpOption<WidgetAttribute>, WidgetAttribute>(StackAttributeFilter.Instance, itemWidgets)),
        FSharpValueOption<WidgetCollectionAttribute[]>.ValueNone));

      // Compile turns the stack item builder into a Widget, and NewOne wraps it as a one-element
      // array, the form Content expects.
      return new Content<TMsg>(MutStackArray1.T<Widget>.NewOne(stackItem.Compile()));
    }
  }
}
