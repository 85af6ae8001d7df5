/*
 * Builds the login page as a Fabulous widget tree for Eto: a form holding a horizontal stack,
 * which holds one expanded vertical stack with a painted clock on top and, below it, either the
 * signing-in pane or the credential form. The view method assembles that tree from the bottom up,
 * turning each child into a compiled Widget or a content mapper attribute before handing it to its
 * parent. The static helpers never change a builder in place; each returns a new WidgetBuilder, so
 * callers keep only the returned value. The device type read from the shared core client decides
 * the clock's top offset.
 */
using System;

using Eto.Drawing;

using Fabulous;
using Fabulous.Eto;
using Fabulous.StackAllocatedCollections;

using Library.Eto;

using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

using Shared;

using ScalarList = Fabulous.StackAllocatedCollections.StackList.StackList<Fabulous.ScalarAttribute>;
using BuilderAttributes = System.ValueTuple<Fabulous.StackAllocatedCollections.StackList.StackList<Fabulous.ScalarAttribute>, Microsoft.FSharp.Core.FSharpValueOption<Fabulous.WidgetAttribute[]>, Microsoft.FSharp.Core.FSharpValueOption<Fabulous.WidgetCollectionAttribute[]>>;


namespace Pages.Login {

    public static partial class View {

        /// <summary>
        /// Returns the page title "Login", two empty lists typed by the caller, and the form
        /// builder. msgMap lifts this page's messages into the caller's message type a, so the
        /// handlers given it dispatch in that type.
        /// </summary>
        public static Tuple<string, FSharpList<b>, FSharpList<c>, WidgetBuilder<a, IForm>> view<a, b, c>(Types.Model model, FSharpFunc<Types.Msg, a> msgMap) {

            var isServerRadioCheck = UnionRadioButtons<Types.ConnectionGroup, a>(model, new ConnectionGroupChosen<a>(msgMap), model.gka);

            var isProductionRadioCheck = UnionRadioButtons<Types.LoginType, a>(model, new LoginTypeChosen<a>(msgMap), model.gkb);

            // Each setter is curried: the first Invoke takes the value, and the second takes the
            // list and returns it with the attribute added. The result must be reassigned before
            // the next setter is applied.
            ScalarList outerScalars = OuterOrientationSetter.Instance.Invoke(Eto.Forms.Orientation.Horizontal).Invoke(ScalarList.empty());
            outerScalars = OuterVerticalAlignmentSetter.Instance.Invoke(Eto.Forms.VerticalAlignment.Stretch).Invoke(outerScalars);
            var outerStack = new CollectionBuilder<a, IStackLayout, IControl>(Fabulous.Eto.StackLayout.WidgetKey, outerScalars, Fabulous.Eto.StackLayout.Items);

            // The inner column stacks its items vertically, 10 units apart, aligned to the left.
            ScalarList innerScalars = InnerOrientationSetter.Instance.Invoke(Eto.Forms.Orientation.Vertical).Invoke(ScalarList.empty());
            innerScalars = InnerSpacingSetter.Instance.Invoke(10).Invoke(innerScalars);
            innerScalars = InnerHorizontalAlignmentSetter.Instance.Invoke(Eto.Forms.HorizontalAlignment.Left).Invoke(innerScalars);
            var innerStack = new CollectionBuilder<a, IStackLayout, IControl>(Fabulous.Eto.StackLayout.WidgetKey, innerScalars, Fabulous.Eto.StackLayout.Items);

            float scaling = Helper.coreClient.Model.ddl.DeviceType is DeviceType.Android or DeviceType.IOS ? 1f : 1f;
            // On Android and iOS the clock is drawn 20 units lower, while other devices get 0.
            // This offset goes only to the paint handler.
            float pushTop = Helper.coreClient.Model.ddl.DeviceType is DeviceType.Android or DeviceType.IOS ? 20f : 0f;

            // The width is the negated login width minus 2 and the height is 250, both multiplied
            // by scaling. For example, a login width of 400 gives a size of -402 by 250.
            SizeF clock_size = new SizeF((float)(-1d * Helper.loginSize.Item1 - 2d), 250f) * scaling;
            float UI_SECTION_HEIGHT = 50f * scaling;


            // The paint handler gets the float size and the section height, while the widget's own
            // size is the int-truncated copy of clock_size.
            var clock = Drawable<a>(paint: new ClockPaintHandler<a>(model, msgMap, scaling, pushTop, clock_size, UI_SECTION_HEIGHT),
                                    size: new Size((int)clock_size.Width, (int)clock_size.Height));

            // The clock is first wrapped in a StackLayoutItem and compiled, because the stack
            // array holds plain Widgets.
            var clockContent = new Content<a>(MutStackArray1.T<Widget>.NewOne(StackLayoutItem<a>(clock).Compile()));
            // When gke is set, the result of SigningInPane replaces the credential form in the same
            // slot below the clock.
            Content<a> pane = model.gke ? SigningInPane<a>(null) : BuildLoginView<a>(model, msgMap, null);
            // combineMut takes its first argument by ref, so the Widgets value is copied into a
            // local first. Clock widgets come before pane widgets, which keeps the clock on top.
            var clockWidgets = clockContent.Widgets;
            var innerContent = new Content<a>(MutStackArray1.combineMut<Widget>(ref clockWidgets, pane.Widgets));

            // Expand carries its value in the numeric slot (1) with a null object. This lets the
            // inner column take the spare space of the outer row.
            var loginItem = AddScalar(StackLayoutItem<a>(WithItems(innerStack, innerContent)),
                                      new ScalarAttribute(Fabulous.Eto.StackLayoutItem.Expand.Key, null, 1ul));
            // The outer row's only item is the expanded inner column.
            var content = new Content<a>(MutStackArray1.T<Widget>.NewOne(loginItem.Compile()));

            // The form has no scalars or collections; its single widget attribute is the outer
            // row, set as the form's content.
            var form = new WidgetBuilder<a, IForm>(Fabulous.Eto.Form.WidgetKey,
                                                   new BuilderAttributes(ScalarList.empty(),
                                                                         FSharpValueOption<WidgetAttribute[]>.NewValueSome(new WidgetAttribute[] {
                                                                             FormContentMapper<a>.Instance.Invoke(WithItems(outerStack, content))
                                                                         }),
                                                                         FSharpValueOption<WidgetCollectionAttribute[]>.ValueNone));

            return new Tuple<string, FSharpList<b>, FSharpList<c>, WidgetBuilder<a, IForm>>("Login", FSharpList<b>.Empty, FSharpList<c>.Empty, form);
        }

        /// <summary>
        /// Builds a drawable with an empty widget attribute array, then adds the requested size as
        /// a SizeWithEvent value with no event handler, and finally the paint callback. Each
        /// AddScalar result replaces the previous builder.
        /// </summary>
        static WidgetBuilder<a, IDrawable> Drawable<a>(FSharpFunc<Eto.Forms.Drawable, FSharpFunc<Eto.Forms.PaintEventArgs, object>> paint, Size size) {

            var drawable = new WidgetBuilder<a, IDrawable>(Fabulous.Eto.Drawable.WidgetKey,
                                                           new BuilderAttributes(ScalarList.empty(),
                                                                                 FSharpValueOption<WidgetAttribute[]>.NewValueSome(new WidgetAttribute[0]),
                                                                                 FSharpValueOption<WidgetCollectionAttribute[]>.ValueNone));

            drawable = AddScalar(drawable, new ScalarAttribute(Fabulous.Eto.Control.SizeWithEvent.Key,
                                                               new ValueEventData<Size, EventArgs>(FSharpOption<Size>.Some(size), null),
                                                               0ul));

            return AddScalar(drawable, new ScalarAttribute(Fabulous.Eto.Drawable.Paint.Key, paint, 0ul));
        }

        /// <summary>
        /// Wraps a drawable in a StackLayoutItem through the drawable content mapper, so it can sit
        /// in a stack layout's items.
        /// </summary>
        static WidgetBuilder<a, IStackLayoutItem> StackLayoutItem<a>(WidgetBuilder<a, IDrawable> o) {

            return new WidgetBuilder<a, IStackLayoutItem>(Fabulous.Eto.StackLayoutItem.WidgetKey,
                                                          new BuilderAttributes(ScalarList.empty(),
                                                                                FSharpValueOption<WidgetAttribute[]>.NewValueSome(new WidgetAttribute[] {
                                                                                    DrawableItemContentMapper<a>.Instance.Invoke(o)
                                                                                }),
                                                                                FSharpValueOption<WidgetCollectionAttribute[]>.ValueNone));
        }

        /// <summary>
        /// Works the same as the drawable overload, but maps a stack layout as the item's content;
        /// this is how the inner column sits inside the outer row.
        /// </summary>
        static WidgetBuilder<a, IStackLayoutItem> StackLayoutItem<a>(WidgetBuilder<a, IStackLayout> o) {

            return new WidgetBuilder<a, IStackLayoutItem>(Fabulous.Eto.StackLayoutItem.WidgetKey,
                                                          new BuilderAttributes(ScalarList.empty(),
                                                                                FSharpValueOption<WidgetAttribute[]>.NewValueSome(new WidgetAttribute[] {
                                                                                    StackLayoutItemContentMapper<a>.Instance.Invoke(o)
                                                                                }),
                                                                                FSharpValueOption<WidgetCollectionAttribute[]>.ValueNone));
        }

        /// <summary>
        /// Deconstructs the builder's attribute triple and appends one scalar with ScalarList.add,
        /// which needs a ref to the local. It then rebuilds the builder with the same key and the
        /// unchanged widget and collection attributes.
        /// </summary>
        static WidgetBuilder<a, T> AddScalar<a, T>(WidgetBuilder<a, T> builder, ScalarAttribute attribute) {

            var (scalars, widgets, collections) = builder.Attributes;

            return new WidgetBuilder<a, T>(builder.Key, new BuilderAttributes(ScalarList.add(ref scalars, attribute), widgets, collections));
        }

        /// <summary>
        /// Turns a Content into the builder's single collection attribute, keyed by its Attr key.
        /// It keeps the builder's scalars and leaves the widget attributes empty.
        /// </summary>
        static WidgetBuilder<a, IStackLayout> WithItems<a>(CollectionBuilder<a, IStackLayout, IControl> builder, Content<a> content) {

            var widgets = content.Widgets;

            ValueTuple<ushort, Widget[]> items;
            // The collection attribute stores a count-and-array pair. One becomes count 1 with a
            // one-element array, Many passes its pair through, and any other tag yields count 0
            // with a null array.
            switch (widgets.Tag) {
                case MutStackArray1.T<Widget>.Tags.One:
                    items = new ValueTuple<ushort, Widget[]>(1, new Widget[] { widgets.one });
                    break;
                case MutStackArray1.T<Widget>.Tags.Many:
                    items = widgets.Item;
                    break;
                default:
                    items = new ValueTuple<ushort, Widget[]>(0, null);
                    break;
            }

            var attr = builder.Attr;

            return new WidgetBuilder<a, IStackLayout>(builder.WidgetKey,
                                                      new BuilderAttributes(builder.Scalars,
                                                                            FSharpValueOption<WidgetAttribute[]>.ValueNone,
                                                                            FSharpValueOption<WidgetCollectionAttribute[]>.NewValueSome(new WidgetCollectionAttribute[] {
                                                                                new WidgetCollectionAttribute(attr.Key, items)
                                                                            })));
        }

    }

    
}
