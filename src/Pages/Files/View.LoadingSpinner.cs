/*
 * Builds the Fabulous view for a loading indicator: a 50x50 enabled spinner inside a stack layout
 * item, inside a vertical, horizontally centred stack layout, inside an outer stack layout item.
 * Each widget's scalar attributes are built in a stack-allocated list: an optional value either
 * goes through a setter function or falls back to an unset function, and the chosen function
 * transforms the list. Child widgets are compiled and passed up to their parent as a content
 * attribute or as a widget collection. The outer item's Expand is then appended from the model, so
 * it expands only while `model.InfoMessages` is empty.
 */
using System;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Fabulous;
using ScalarList = Fabulous.StackAllocatedCollections.StackList.StackList<Fabulous.ScalarAttribute>;
using WidgetArray = System.ValueTuple<ushort, Fabulous.Widget[]>;
using WidgetStack = Fabulous.StackAllocatedCollections.MutStackArray1.T<Fabulous.Widget>;

namespace Pages.Files
{
  using ScalarListUpdate = FSharpFunc<ScalarList, ScalarList>;
  using WidgetAttributes = System.ValueTuple<
    ScalarList,
    FSharpValueOption<WidgetAttribute[]>,
    FSharpValueOption<WidgetCollectionAttribute[]>
  >;

  public static partial class View
  {
    /// <summary>
    /// Builds the spinner, layout and item builders in order, from the innermost widget outwards,
    /// because each parent needs its compiled child before it can be created. Only
    /// `model.InfoMessages` is read from the model.
    /// </summary>
    [System.Diagnostics.DebuggerNonUserCodeAttribute]
    internal static Content<TMsg> BuildLayout<TMsg>(Types.Model model, Unit unitVar)
    {
      // A null `FSharpOption` is F#'s None, so spacing, `flag` and `verticalAlignment` take the
      // unset path below, while orientation and horizontal alignment take the setter path.
      FSharpOption<int> spacing = null;
      FSharpOption<Eto.Forms.HorizontalAlignment> horizontalAlignment = FSharpOption<
        Eto.Forms.HorizontalAlignment
      >.Some(Eto.Forms.HorizontalAlignment.Center);
      FSharpOption<bool> flag = null;
      FSharpOption<Eto.Forms.Orientation> orientation = FSharpOption<
        Eto.Forms.Orientation
      >.Some(Eto.Forms.Orientation.Vertical);
      FSharpOption<Eto.Forms.VerticalAlignment> verticalAlignment = null;
      int layoutKey = Fabulous.Eto.StackLayout.WidgetKey;
      ScalarList scalars = ScalarList.empty();
      // Each block maps the option to a setter function, or uses the unset function when the
      // option is None, and applies it to the running list. Orientation goes first, then spacing,
      // then the two alignments.
      scalars = OptionModule.DefaultValue<ScalarListUpdate>(
        StackLayoutOrientationUnset.Instance,
        OptionModule.Map<Eto.Forms.Orientation, ScalarListUpdate>(
          StackLayoutOrientationSetter.Instance,
          orientation
        )
      ).Invoke(scalars);
      scalars = OptionModule.DefaultValue<ScalarListUpdate>(
        StackLayoutSpacingUnset.Instance,
        OptionModule.Map<int, ScalarListUpdate>(
          StackLayoutSpacingSetter.Instance,
          spacing
        )
      ).Invoke(scalars);
      scalars = OptionModule.DefaultValue<ScalarListUpdate>(
        StackLayoutHorizontalAlignmentUnset.Instance,
        OptionModule.Map<Eto.Forms.HorizontalAlignment, ScalarListUpdate>(
          StackLayoutHorizontalAlignmentSetter.Instance,
          horizontalAlignment
        )
      ).Invoke(scalars);
      scalars = OptionModule.DefaultValue<ScalarListUpdate>(
        StackLayoutVerticalAlignmentUnset.Instance,
        OptionModule.Map<Eto.Forms.VerticalAlignment, ScalarListUpdate>(
          StackLayoutVerticalAlignmentSetter.Instance,
          verticalAlignment
        )
      ).Invoke(scalars);
      // AlignLabels is applied inline as the constructor's scalars and is the last scalar step for
      // the layout. The builder holds only the key, the scalars and the `StackLayout.Items`
      // collection definition; its children are attached later, when the final layout builder is
      // made.
      CollectionBuilder<
        TMsg,
        Fabulous.Eto.IStackLayout,
        Fabulous.Eto.IControl
      > layoutBuilder = new CollectionBuilder<
        TMsg,
        Fabulous.Eto.IStackLayout,
        Fabulous.Eto.IControl
      >(
        layoutKey,
        OptionModule.DefaultValue<ScalarListUpdate>(
          StackLayoutAlignLabelsUnset.Instance,
          OptionModule.Map<bool, ScalarListUpdate>(
            StackLayoutAlignLabelsSetter.Instance,
            flag
          )
        ).Invoke(scalars),
        Fabulous.Eto.StackLayout.Items
      );

      // The flag variable is reused for the spinner's Enabled attribute, set to true here.
      flag = FSharpOption<bool>.Some(true);
      // The cursor is None, so the one entry in the array below is None before it reaches
      // `ArrayModule.Choose` with its chooser. The attribute array itself is still wrapped as
      // ValueSome.
      FSharpOption<WidgetBuilder<TMsg, Fabulous.Eto.ICursor>> cursor = null;
      int spinnerKey = Fabulous.Eto.Spinner.WidgetKey;
      scalars = ScalarList.empty();
      WidgetBuilder<TMsg, Fabulous.Eto.ISpinner> spinner = new WidgetBuilder<TMsg, Fabulous.Eto.ISpinner>(
        spinnerKey,
        new WidgetAttributes(
          OptionModule.DefaultValue<ScalarListUpdate>(
            SpinnerEnabledUnset.Instance,
            OptionModule.Map<bool, ScalarListUpdate>(
              SpinnerEnabledSetter.Instance,
              flag
            )
          ).Invoke(scalars),
          FSharpValueOption<WidgetAttribute[]>.NewValueSome(
            ArrayModule.Choose<FSharpOption<WidgetAttribute>, WidgetAttribute>(
              SpinnerAttributeChooser.Instance,
              new FSharpOption<WidgetAttribute>[]
              {
                OptionModule.Map<WidgetBuilder<TMsg, Fabulous.Eto.ICursor>, WidgetAttribute>(
                  SpinnerCursorMapper<TMsg>.Instance,
                  cursor
                )
              }
            )
          ),
          FSharpValueOption<WidgetCollectionAttribute[]>.ValueNone
        )
      );

      // With no size-changed handler, the event part of the value data maps to None, so only the
      // fixed size value is carried.
      FSharpOption<
        FSharpFunc<Eto.Drawing.Size, FSharpFunc<EventArgs, TMsg>>
      > onSizeChanged = null;
      Fabulous.ScalarAttributeDefinitions.SimpleScalarAttributeDefinition<
        Fabulous.Eto.ValueEventData<Eto.Drawing.Size, EventArgs>
      > sizeDefinition = Fabulous.Eto.Control.SizeWithEvent;
      // The spinner is sized 50 by 50.
      Eto.Drawing.Size spinnerSize = new Eto.Drawing.Size(50, 50);
      Fabulous.Eto.ValueEventData<Eto.Drawing.Size, EventArgs> sizeData =
        new Fabulous.Eto.ValueEventData<Eto.Drawing.Size, EventArgs>(
          FSharpOption<Eto.Drawing.Size>.Some(spinnerSize),
          OptionModule.Map<
            FSharpFunc<Eto.Drawing.Size, FSharpFunc<EventArgs, TMsg>>,
            FSharpFunc<Eto.Drawing.Size, FSharpFunc<EventArgs, object>>
          >(SizeChangedMapper<TMsg>.Instance, onSizeChanged)
        );
      // The size travels as boxed data in the attribute, so the numeric field is 0UL. The Expand
      // attribute further down is the reverse: null data and the value in the numeric field.
      ScalarAttribute sizeAttribute = new ScalarAttribute(sizeDefinition.Key, sizeData, 0UL);
      WidgetAttributes spinnerAttributes = spinner.Attributes;
      scalars = spinnerAttributes.Item1;
      // The size attribute is appended to the spinner's scalars, which already hold the Enabled
      // entry. The attribute arrays and collections are carried over unchanged.
      WidgetBuilder<TMsg, Fabulous.Eto.ISpinner> sizedSpinner = new WidgetBuilder<TMsg, Fabulous.Eto.ISpinner>(
        spinner.Key,
        new WidgetAttributes(
          ScalarList.add(ref scalars, sizeAttribute),
          spinnerAttributes.Item2,
          spinnerAttributes.Item3
        )
      );

      // The sized spinner becomes the single content of the first stack layout item.
      FSharpOption<WidgetBuilder<TMsg, Fabulous.Eto.ISpinner>> spinnerContent = FSharpOption<
        WidgetBuilder<TMsg, Fabulous.Eto.ISpinner>
      >.Some(sizedSpinner);
      // Both alignments and Expand (`flag` reset to None) take the unset path for this item.
      FSharpOption<Nullable<Eto.Forms.HorizontalAlignment>> itemHorizontalAlignment = null;
      FSharpOption<Nullable<Eto.Forms.VerticalAlignment>> itemVerticalAlignment = null;
      flag = null;
      int spinnerItemKey = Fabulous.Eto.StackLayoutItem.WidgetKey;
      scalars = ScalarList.empty();
      scalars = OptionModule.DefaultValue<ScalarListUpdate>(
        SpinnerItemHorizontalAlignmentUnset.Instance,
        OptionModule.Map<Nullable<Eto.Forms.HorizontalAlignment>, ScalarListUpdate>(
          SpinnerItemHorizontalAlignmentSetter.Instance,
          itemHorizontalAlignment
        )
      ).Invoke(scalars);
      scalars = OptionModule.DefaultValue<ScalarListUpdate>(
        SpinnerItemVerticalAlignmentUnset.Instance,
        OptionModule.Map<Nullable<Eto.Forms.VerticalAlignment>, ScalarListUpdate>(
          SpinnerItemVerticalAlignmentSetter.Instance,
          itemVerticalAlignment
        )
      ).Invoke(scalars);
      WidgetBuilder<TMsg, Fabulous.Eto.IStackLayoutItem> spinnerItem = new WidgetBuilder<TMsg, Fabulous.Eto.IStackLayoutItem>(
        spinnerItemKey,
        new WidgetAttributes(
          OptionModule.DefaultValue<ScalarListUpdate>(
            SpinnerItemExpandUnset.Instance,
            OptionModule.Map<bool, ScalarListUpdate>(
              SpinnerItemExpandSetter.Instance,
              flag
            )
          ).Invoke(scalars),
          FSharpValueOption<WidgetAttribute[]>.NewValueSome(
            ArrayModule.Choose<FSharpOption<WidgetAttribute>, WidgetAttribute>(
              SpinnerItemAttributeChooser.Instance,
              new FSharpOption<WidgetAttribute>[]
              {
                OptionModule.Map<WidgetBuilder<TMsg, Fabulous.Eto.ISpinner>, WidgetAttribute>(
                  SpinnerItemContentMapper<TMsg>.Instance,
                  spinnerContent
                )
              }
            )
          ),
          FSharpValueOption<WidgetCollectionAttribute[]>.ValueNone
        )
      );
      // Compiling the item gives one widget, wrapped as a one-element stack in a Content value.
      Content<TMsg> layoutContent = new Content<TMsg>(WidgetStack.NewOne(spinnerItem.Compile()));

      // Converts the widget stack into a (count, array) pair for the collection attribute. A
      // single widget becomes (1, [widget]), a many-stack passes its own pair through, and an
      // empty stack gives (0, null). Because the content above was built with `NewOne`, the
      // single-widget branch is the one taken here.
      WidgetStack widgets = layoutContent.Widgets;
      FSharpValueOption<WidgetArray> widgetArray;
      if (widgets.IsOne) {
        widgetArray = FSharpValueOption<WidgetArray>.NewValueSome(
          new WidgetArray(1, new Widget[] { widgets.one })
        );
      } else if (widgets.IsMany) {
        widgetArray = FSharpValueOption<WidgetArray>.NewValueSome(widgets.Item);
      } else {
        widgetArray = FSharpValueOption<WidgetArray>.ValueNone;
      }
      WidgetArray children;
      if (widgetArray.IsSome) {
        children = widgetArray.Value;
      } else {
        children = new WidgetArray(0, null);
      }

      // The layout carries exactly one widget collection, keyed by the Items definition held in
      // the collection builder, with no widget attributes of its own.
      WidgetCollectionAttribute[] collections = new WidgetCollectionAttribute[1];
      collections[0] = new WidgetCollectionAttribute(layoutBuilder.Attr.Key, children);
      WidgetBuilder<TMsg, Fabulous.Eto.IStackLayout> layout = new WidgetBuilder<TMsg, Fabulous.Eto.IStackLayout>(
        layoutBuilder.WidgetKey,
        new WidgetAttributes(
          layoutBuilder.Scalars,
          FSharpValueOption<WidgetAttribute[]>.ValueNone,
          FSharpValueOption<WidgetCollectionAttribute[]>.NewValueSome(collections)
        )
      );
      // Wrapped in Some so it can be mapped into the outer item's content attribute, the same way
      // the spinner was mapped into the inner item.
      FSharpOption<WidgetBuilder<TMsg, Fabulous.Eto.IStackLayout>> layoutOption = FSharpOption<
        WidgetBuilder<TMsg, Fabulous.Eto.IStackLayout>
      >.Some(layout);

      // These variables are reset to None so the outer item also starts with unset alignments and
      // Expand before its own Expand value is appended.
      itemHorizontalAlignment = null;
      itemVerticalAlignment = null;
      flag = null;
      int layoutItemKey = Fabulous.Eto.StackLayoutItem.WidgetKey;
      scalars = ScalarList.empty();
      scalars = OptionModule.DefaultValue<ScalarListUpdate>(
        LayoutItemHorizontalAlignmentUnset.Instance,
        OptionModule.Map<Nullable<Eto.Forms.HorizontalAlignment>, ScalarListUpdate>(
          LayoutItemHorizontalAlignmentSetter.Instance,
          itemHorizontalAlignment
        )
      ).Invoke(scalars);
      scalars = OptionModule.DefaultValue<ScalarListUpdate>(
        LayoutItemVerticalAlignmentUnset.Instance,
        OptionModule.Map<Nullable<Eto.Forms.VerticalAlignment>, ScalarListUpdate>(
          LayoutItemVerticalAlignmentSetter.Instance,
          itemVerticalAlignment
        )
      ).Invoke(scalars);
      // Same shape as the inner item, but its content is the stack layout instead of the spinner.
      WidgetBuilder<TMsg, Fabulous.Eto.IStackLayoutItem> layoutItem = new WidgetBuilder<TMsg, Fabulous.Eto.IStackLayoutItem>(
        layoutItemKey,
        new WidgetAttributes(
          OptionModule.DefaultValue<ScalarListUpdate>(
            LayoutItemExpandUnset.Instance,
            OptionModule.Map<bool, ScalarListUpdate>(
              LayoutItemExpandSetter.Instance,
              flag
            )
          ).Invoke(scalars),
          FSharpValueOption<WidgetAttribute[]>.NewValueSome(
            ArrayModule.Choose<FSharpOption<WidgetAttribute>, WidgetAttribute>(
              LayoutItemAttributeChooser.Instance,
              new FSharpOption<WidgetAttribute>[]
              {
                OptionModule.Map<WidgetBuilder<TMsg, Fabulous.Eto.IStackLayout>, WidgetAttribute>(
                  LayoutItemContentMapper<TMsg>.Instance,
                  layoutOption
                )
              }
            )
          ),
          FSharpValueOption<WidgetCollectionAttribute[]>.ValueNone
        )
      );

      // Expand depends only on whether there are info messages. An empty array gives true, and any
      // messages give false.
      bool noInfoMessages = model.InfoMessages.Length == 0;
      Fabulous.ScalarAttributeDefinitions.SmallScalarAttributeDefinition<
        bool
      > expandDefinition = Fabulous.Eto.StackLayoutItem.Expand;
      int expandKey = expandDefinition.Key;
      ulong expandValue;
      // The boolean is encoded as a ulong for the small scalar definition. Length 0 gives 1UL, and
      // length 3 gives 0UL.
      if (noInfoMessages) {
        expandValue = 1UL;
      } else {
        expandValue = 0UL;
      }
      ScalarAttribute expandAttribute = new ScalarAttribute(expandKey, null, expandValue);
      WidgetAttributes itemAttributes = layoutItem.Attributes;
      scalars = itemAttributes.Item1;
      // The Expand attribute is added after the scalars already produced by the unset Expand step
      // above. The widget and collection attributes are carried over unchanged.
      WidgetBuilder<TMsg, Fabulous.Eto.IStackLayoutItem> expandedItem = new WidgetBuilder<TMsg, Fabulous.Eto.IStackLayoutItem>(
        layoutItem.Key,
        new WidgetAttributes(
          ScalarList.add(ref scalars, expandAttribute),
          itemAttributes.Item2,
          itemAttributes.Item3
        )
      );
      // The result is the compiled outer item as a single-widget Content, ready to be placed in a
      // parent layout's collection.
      return new Content<TMsg>(WidgetStack.NewOne(expandedItem.Compile()));
    }
  }
}
