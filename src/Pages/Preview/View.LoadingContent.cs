/*
 * Builds a loading indicator as a Fabulous.Eto widget tree, from the innermost widget outward: a
 * 50 by 50 enabled spinner, in a vertical stack centred horizontally, in an item with an Expand
 * attribute inside a horizontal stack centred vertically, all inside a dynamic control scaled on
 * both axes. At each level the code collects scalar attributes, then compiles the child builder
 * and passes it to its parent as a widget or collection attribute. The compiled root is returned
 * as the only widget of the Content.
 */
using Scalars = Fabulous.StackAllocatedCollections.StackList.StackList<Fabulous.ScalarAttribute>;
using WidgetAttributes = Microsoft.FSharp.Core.FSharpValueOption<Fabulous.WidgetAttribute[]>;
using CollectionAttributes = Microsoft.FSharp.Core.FSharpValueOption<Fabulous.WidgetCollectionAttribute[]>;

namespace Pages.Preview
{
  using System;
  using Fabulous;
  using Fabulous.StackAllocatedCollections;
  using Microsoft.FSharp.Core;

  public static partial class View
  {
    internal static Content<a> BuildLoadingContent<a>(Unit unitVar)
    {
      // Spinner, 50 x 50
      var spinnerScalars = Scalars.empty();
      // Scalars.add takes the list by ref and returns the result, which is assigned back to the
      // same variable so each later add builds on it.
      spinnerScalars = Scalars.add(ref spinnerScalars, Fabulous.Eto.Control.Enabled.WithValue(true));
      // The size is set with no event part (null), so only the value is supplied.
      var size = new Fabulous.Eto.ValueEventData<Eto.Drawing.Size, EventArgs>(FSharpOption<Eto.Drawing.Size>.Some(new Eto.Drawing.Size(50, 50)), null);
      spinnerScalars = Scalars.add(ref spinnerScalars, new ScalarAttribute(Fabulous.Eto.Control.SizeWithEvent.Key, size, 0UL));
      // The spinner has no child widgets: its widget attributes are an empty array, and it has no
      // collections.
      var spinner = new WidgetBuilder<a, Fabulous.Eto.ISpinner>(
        Fabulous.Eto.Spinner.WidgetKey,
        (spinnerScalars, WidgetAttributes.NewValueSome(new WidgetAttribute[0]), CollectionAttributes.ValueNone));

      var spinnerItem = new WidgetBuilder<a, Fabulous.Eto.IStackLayoutItem>(
        Fabulous.Eto.StackLayoutItem.WidgetKey,
        (Scalars.empty(), WidgetAttributes.NewValueSome(new[] { Fabulous.Eto.StackLayoutItem.Control.WithValue(spinner.Compile()) }), CollectionAttributes.ValueNone));

      // Vertical stack, horizontally centred
      var innerScalars = Scalars.empty();
      innerScalars = Scalars.add(ref innerScalars, Fabulous.Eto.StackLayout.Orientation.WithValue(Eto.Forms.Orientation.Vertical));
      innerScalars = Scalars.add(ref innerScalars, Fabulous.Eto.StackLayout.HorizontalContentAlignment.WithValue(Eto.Forms.HorizontalAlignment.Center));
      // The Items collection pairs a count of 1 with a one-element array of compiled items. Adding
      // an item means changing both.
      var innerStack = new WidgetBuilder<a, Fabulous.Eto.IStackLayout>(
        Fabulous.Eto.StackLayout.WidgetKey,
        (innerScalars, WidgetAttributes.ValueNone, CollectionAttributes.NewValueSome(new[] { new WidgetCollectionAttribute(Fabulous.Eto.StackLayout.Items.Key, ((ushort)1, new[] { spinnerItem.Compile() })) })));

      var innerItemScalars = Scalars.empty();
      // This raw attribute passes a null object and 1 in its numeric slot. The XScale and YScale
      // attributes below instead box a bool? and pass 0.
      innerItemScalars = Scalars.add(ref innerItemScalars, new ScalarAttribute(Fabulous.Eto.StackLayoutItem.Expand.Key, null, 1UL));
      var innerItem = new WidgetBuilder<a, Fabulous.Eto.IStackLayoutItem>(
        Fabulous.Eto.StackLayoutItem.WidgetKey,
        (innerItemScalars, WidgetAttributes.NewValueSome(new[] { Fabulous.Eto.StackLayoutItem.Control.WithValue(innerStack.Compile()) }), CollectionAttributes.ValueNone));

      // Horizontal stack, vertically centred
      var outerScalars = Scalars.empty();
      outerScalars = Scalars.add(ref outerScalars, Fabulous.Eto.StackLayout.Orientation.WithValue(Eto.Forms.Orientation.Horizontal));
      outerScalars = Scalars.add(ref outerScalars, Fabulous.Eto.StackLayout.VerticalContentAlignment.WithValue(Eto.Forms.VerticalAlignment.Center));
      var outerStack = new WidgetBuilder<a, Fabulous.Eto.IStackLayout>(
        Fabulous.Eto.StackLayout.WidgetKey,
        (outerScalars, WidgetAttributes.ValueNone, CollectionAttributes.NewValueSome(new[] { new WidgetCollectionAttribute(Fabulous.Eto.StackLayout.Items.Key, ((ushort)1, new[] { innerItem.Compile() })) })));

      // Container scaled in both directions
      var dynamicScalars = Scalars.empty();
      // XScale<object>() and YScale<object>() are called only to read their Key.
      dynamicScalars = Scalars.add(ref dynamicScalars, new ScalarAttribute(Fabulous.Eto.DynamicItem.XScale<object>().Key, new bool?(true), 0UL));
      dynamicScalars = Scalars.add(ref dynamicScalars, new ScalarAttribute(Fabulous.Eto.DynamicItem.YScale<object>().Key, new bool?(true), 0UL));
      var dynamicControl = new WidgetBuilder<a, Fabulous.Eto.IDynamicControl>(
        Fabulous.Eto.DynamicControl.WidgetKey,
        (dynamicScalars, WidgetAttributes.NewValueSome(new[] { Fabulous.Eto.DynamicControl.Control.WithValue(outerStack.Compile()) }), CollectionAttributes.ValueNone));

      // The dynamic control is the tree's root, so compiling it carries every nested widget
      // compiled above.
      return new Content<a>(MutStackArray1.T<Widget>.NewOne(dynamicControl.Compile()));
    }
  }
}
