/*
 * Builds one "Open" button menu item as Fabulous Eto content, with a Click handler that wraps
 * msgMap. Optional enabled and image settings are folded into a scalar attribute list, and a
 * collection builder ties that list to the menu item's widget key and its Items attribute. An
 * empty widget array is turned into the Items collection, then Text and Click scalars are appended
 * before the widget is compiled.
 */
using System.Diagnostics;
using Fabulous;
using Fabulous.Eto;
using Microsoft.FSharp.Core;
using static Pages.Preview.Types;
using ScalarList = Fabulous.StackAllocatedCollections.StackList.StackList<Fabulous.ScalarAttribute>;
using WidgetArray = Fabulous.StackAllocatedCollections.MutStackArray1.T<Fabulous.Widget>;
using AttributeUpdate = Microsoft.FSharp.Core.FSharpFunc<Fabulous.StackAllocatedCollections.StackList.StackList<Fabulous.ScalarAttribute>, Fabulous.StackAllocatedCollections.StackList.StackList<Fabulous.ScalarAttribute>>;

namespace Pages.Preview
{
    [CompilationMapping(SourceConstructFlags.Module)]
    public static partial class View
    {
        [DebuggerNonUserCode]
        internal static Content<TMsg> BuildOpenMenuItem<TMsg>(FSharpFunc<Msg, TMsg> msgMap, Unit unitVar)
        {
            // Both options are None, so the two steps below take their default updates.
            FSharpOption<bool> enabled = null;
            FSharpOption<Eto.Drawing.Image> image = null;

            // When an option is None, Map also gives None and DefaultValue falls back to the
            // pass-through update, which leaves the list unchanged.
            ScalarList baseScalars = OptionModule.DefaultValue<AttributeUpdate>(
                DefaultAttributes.PassThrough,
                OptionModule.Map<bool, AttributeUpdate>(EnabledAttributes.SetEnabled, enabled)).Invoke(ScalarList.empty());
            baseScalars = OptionModule.DefaultValue<AttributeUpdate>(
                ImageAttributes.KeepImage,
                OptionModule.Map<Eto.Drawing.Image, AttributeUpdate>(ImageSetter.SetImage, image)).Invoke(baseScalars);

            var itemsBuilder = new CollectionBuilder<TMsg, IButtonMenuItem, IControl>(
                Fabulous.Eto.ButtonMenuItem.WidgetKey, baseScalars, Fabulous.Eto.ButtonMenuItem.Items);

            var noItems = new Content<TMsg>(WidgetArray.Empty);
            WidgetArray widgets = noItems.Widgets;
            FSharpValueOption<(ushort, Widget[])> collected;
            // One becomes a count of 1 with a one-element array, and Many keeps its stored (count,
            // array) pair. The empty array built above takes the default branch, so the items
            // become the default tuple.
            switch (widgets.Tag)
            {
                case WidgetArray.Tags.One:
                    collected = FSharpValueOption<(ushort, Widget[])>.NewValueSome(((ushort)1, new[] { widgets.one }));
                    break;
                case WidgetArray.Tags.Many:
                    collected = FSharpValueOption<(ushort, Widget[])>.NewValueSome(widgets.Item);
                    break;
                default:
                    collected = FSharpValueOption<(ushort, Widget[])>.ValueNone;
                    break;
            }

            (ushort, Widget[]) items = collected.IsSome ? collected.Value : default((ushort, Widget[]));

            // The collection is keyed by the builder's Items attribute, so the child items attach
            // to that property.
            var collections = new[] { new WidgetCollectionAttribute(itemsBuilder.Attr.Key, items) };
            var menuItem = new WidgetBuilder<TMsg, IButtonMenuItem>(
                itemsBuilder.WidgetKey,
                (itemsBuilder.Scalars,
                 FSharpValueOption<WidgetAttribute[]>.ValueNone,
                 FSharpValueOption<WidgetCollectionAttribute[]>.NewValueSome(collections)));

            // Each call rebuilds the builder with one more scalar. The widget and collection
            // attributes are passed on unchanged.
            WidgetBuilder<TMsg, IButtonMenuItem> AddScalar(WidgetBuilder<TMsg, IButtonMenuItem> builder, ScalarAttribute attribute)
            {
                var (list, widgetAttributes, collectionAttributes) = builder.Attributes;
                return new WidgetBuilder<TMsg, IButtonMenuItem>(
                    builder.Key,
                    (ScalarList.add(ref list, attribute), widgetAttributes, collectionAttributes));
            }

            menuItem = AddScalar(menuItem, new ScalarAttribute(Fabulous.Eto.MenuItem.Text.Key, "Open", 0UL));
            menuItem = AddScalar(menuItem, new ScalarAttribute(Fabulous.Eto.MenuItem.Click.Key, new OpenMenuItemClickHandler<TMsg>(msgMap), 0UL));

            // The compiled menu item is returned as single-widget content.
            return new Content<TMsg>(WidgetArray.NewOne(menuItem.Compile()));
        }
    }
}
