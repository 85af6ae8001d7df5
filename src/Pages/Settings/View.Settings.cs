/*
 * Builds the widget tree for one settings row that shows a mounted drive. The tree is an expanding
 * stack-layout item that holds a horizontal stack layout with two children: a label with the
 * drive's native path, and a right-aligned "X" link button whose click is mapped through msgMap.
 * Each widget's scalar list starts empty and is filled by ApplyOption. BuildAttributes then packs
 * those scalars with the widget's child attributes, and AddScalar appends more scalars to a
 * builder that already exists. The two children are compiled, joined and attached to the row
 * layout as its items collection before the outer item is compiled and returned.
 */
using System;
using System.Diagnostics;
using Fabulous;
using Fabulous.Eto;
using Fabulous.StackAllocatedCollections;
using static WelsaRen.Dependencies;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Library.Eto;
using Forms = Eto.Forms;
using Drawing = Eto.Drawing;
using Scalars = Fabulous.StackAllocatedCollections.StackList.StackList<Fabulous.ScalarAttribute>;
using ScalarsUpdate = Microsoft.FSharp.Core.FSharpFunc<Fabulous.StackAllocatedCollections.StackList.StackList<Fabulous.ScalarAttribute>, Fabulous.StackAllocatedCollections.StackList.StackList<Fabulous.ScalarAttribute>>;
using WidgetAttributes = System.ValueTuple<Fabulous.StackAllocatedCollections.StackList.StackList<Fabulous.ScalarAttribute>, Microsoft.FSharp.Core.FSharpValueOption<Fabulous.WidgetAttribute[]>, Microsoft.FSharp.Core.FSharpValueOption<Fabulous.WidgetCollectionAttribute[]>>;
using WidgetArray = Fabulous.StackAllocatedCollections.MutStackArray1.T<Fabulous.Widget>;

namespace Pages.Settings
{
    public static partial class View
    {
        /// <summary>
        /// Returns a Content with a single compiled widget, the outer stack-layout item. The link
        /// button is enabled only while model.IsBusy is false, so it cannot be clicked while the
        /// model is busy.
        /// </summary>
        [DebuggerNonUserCode]
        internal static Content<TMsg> BuildDriveRow<TMsg>(Types.Model model, FSharpFunc<Types.Msg, TMsg> msgMap, MountedFileSystemInfo drive)
        {
            // Only the orientation (Horizontal) and the vertical content alignment (Center) get
            // values here. The other three options are None and so take their default updates. row
            // keeps these scalars and the StackLayout.Items key until its children are attached
            // further down.
            Scalars rowScalars = Scalars.empty();
            rowScalars = ApplyOption(rowScalars, RowOrientationMapper.Instance, RowOrientationDefault.Instance, FSharpOption<Forms.Orientation>.Some(Forms.Orientation.Horizontal));
            rowScalars = ApplyOption(rowScalars, RowSpacingMapper.Instance, RowSpacingDefault.Instance, FSharpOption<int>.None);
            rowScalars = ApplyOption(rowScalars, RowHorizontalContentMapper.Instance, RowHorizontalContentDefault.Instance, FSharpOption<Forms.HorizontalAlignment>.None);
            rowScalars = ApplyOption(rowScalars, RowVerticalContentMapper.Instance, RowVerticalContentDefault.Instance, FSharpOption<Forms.VerticalAlignment>.Some(Forms.VerticalAlignment.Center));
            rowScalars = ApplyOption(rowScalars, RowFlagMapper.Instance, RowFlagDefault.Instance, FSharpOption<bool>.None);
            var row = new CollectionBuilder<TMsg, IStackLayout, IControl>(StackLayout.WidgetKey, rowScalars, StackLayout.Items);

            Scalars pathScalars = Scalars.empty();
            // The label text is the drive's NativePath followed by four spaces; for example, a
            // NativePath of "D:\" displays as "D:\    ".
            pathScalars = ApplyOption(pathScalars, PathTextMapper.Instance, PathTextDefault.Instance, FSharpOption<string>.Some(string.Concat(drive.NativePath, "    ")));
            pathScalars = ApplyOption(pathScalars, PathWrapMapper.Instance, PathWrapDefault.Instance, FSharpOption<Forms.WrapMode>.None);
            pathScalars = ApplyOption(pathScalars, PathTextAlignmentMapper.Instance, PathTextAlignmentDefault.Instance, FSharpOption<Forms.TextAlignment>.None);
            pathScalars = ApplyOption(pathScalars, PathHorizontalAlignMapper.Instance, PathHorizontalAlignDefault.Instance, FSharpOption<Forms.HorizontalAlign>.None);
            pathScalars = ApplyOption(pathScalars, PathVerticalAlignmentMapper.Instance, PathVerticalAlignmentDefault.Instance, FSharpOption<Forms.VerticalAlignment>.None);
            pathScalars = ApplyOption(pathScalars, PathVerticalAlignMapper.Instance, PathVerticalAlignDefault.Instance, FSharpOption<Forms.VerticalAlign>.None);
            // A null FSharpOption is F#'s None, so OptionModule.Map returns None for the font and
            // the cursor. The chooser therefore receives None for both entries.
            FSharpOption<WidgetBuilder<TMsg, IFont>> pathFont = null;
            FSharpOption<WidgetBuilder<TMsg, ICursor>> pathCursor = null;
            var pathLabel = new WidgetBuilder<TMsg, ILabel>(Label.WidgetKey, BuildAttributes(pathScalars, PathAttributeChooser.Instance,
                OptionModule.Map(FontAttributeMapper<TMsg>.Instance, pathFont),
                OptionModule.Map(CursorAttributeMapper<TMsg>.Instance, pathCursor)));

            // The options for the path's own stack-layout item are all None, so only their default
            // updates apply. The label is its single child attribute.
            Scalars pathItemScalars = Scalars.empty();
            pathItemScalars = ApplyOption(pathItemScalars, PathItemHorizontalMapper.Instance, PathItemHorizontalDefault.Instance, FSharpOption<Forms.HorizontalAlignment?>.None);
            pathItemScalars = ApplyOption(pathItemScalars, PathItemVerticalMapper.Instance, PathItemVerticalDefault.Instance, FSharpOption<Forms.VerticalAlignment?>.None);
            pathItemScalars = ApplyOption(pathItemScalars, PathItemExpandMapper.Instance, PathItemExpandDefault.Instance, FSharpOption<bool>.None);
            var pathItem = new WidgetBuilder<TMsg, IStackLayoutItem>(StackLayoutItem.WidgetKey, BuildAttributes(pathItemScalars, PathItemAttributeChooser.Instance,
                OptionModule.Map(LabelAttributeMapper<TMsg>.Instance, FSharpOption<WidgetBuilder<TMsg, ILabel>>.Some(pathLabel))));
            // Expand is set after the item is built, through the attribute's numeric field (1UL)
            // with no boxed value. The enabled and colour scalars added to the link button instead
            // box their value and leave the numeric field at 0.
            pathItem = AddScalar(pathItem, new ScalarAttribute(StackLayoutItem.Expand.Key, null, 1UL));
            var pathContent = new Content<TMsg>(WidgetArray.NewOne(pathItem.Compile()));

            // The handler captures msgMap and this row's drive. It is passed as Some, so
            // ClickEventMapper's update is applied instead of LinkClickDefault.
            FSharpFunc<Forms.LinkButton, FSharpFunc<EventArgs, TMsg>> onClick = new RemoveDriveClickHandler<TMsg>(msgMap, drive);
            Scalars linkScalars = Scalars.empty();
            linkScalars = ApplyOption(linkScalars, LinkTextMapper.Instance, LinkTextDefault.Instance, FSharpOption<string>.Some("X"));
            linkScalars = ApplyOption(linkScalars, LinkColorMapper.Instance, LinkColorDefault.Instance, FSharpOption<Drawing.Color>.None);
            linkScalars = ApplyOption(linkScalars, ClickEventMapper<TMsg>.Instance, LinkClickDefault.Instance, FSharpOption<FSharpFunc<Forms.LinkButton, FSharpFunc<EventArgs, TMsg>>>.Some(onClick));
            // As with the label, both options are None, so the link button receives no font or
            // cursor attribute from the mapper.
            FSharpOption<WidgetBuilder<TMsg, IFont>> linkFont = null;
            FSharpOption<WidgetBuilder<TMsg, ICursor>> linkCursor = null;
            var linkButton = new WidgetBuilder<TMsg, ILinkButton>(LinkButton.WidgetKey, BuildAttributes(linkScalars, LinkAttributeChooser.Instance,
                OptionModule.Map(LinkFontAttributeMapper<TMsg>.Instance, linkFont),
                OptionModule.Map(LinkCursorAttributeMapper<TMsg>.Instance, linkCursor)));

            FSharpOption<FSharpFunc<bool, FSharpFunc<EventArgs, TMsg>>> onEnabledChanged = null;
            // Enabled is set to the inverse of model.IsBusy. The change-event option is None
            // because onEnabledChanged is null, so no message is sent when the enabled state
            // changes.
            var enabled = new ValueEventData<bool, EventArgs>(FSharpOption<bool>.Some(!model.IsBusy), OptionModule.Map(EnabledEventMapper<TMsg>.Instance, onEnabledChanged));
            linkButton = AddScalar(linkButton, new ScalarAttribute(Control.EnabledWithEvent.Key, enabled, 0UL));
            // The text colour is read from Helper.currentTheme each time the row is built, so rows
            // built later pick up whichever theme is current then.
            linkButton = AddScalar(linkButton, new ScalarAttribute(TextControl.TextColor.Key, Helper.currentTheme.TextColor, 0UL));

            Scalars linkItemScalars = Scalars.empty();
            linkItemScalars = ApplyOption(linkItemScalars, LinkItemHorizontalMapper.Instance, LinkItemHorizontalDefault.Instance, FSharpOption<Forms.HorizontalAlignment?>.None);
            linkItemScalars = ApplyOption(linkItemScalars, LinkItemVerticalMapper.Instance, LinkItemVerticalDefault.Instance, FSharpOption<Forms.VerticalAlignment?>.None);
            linkItemScalars = ApplyOption(linkItemScalars, LinkItemExpandMapper.Instance, LinkItemExpandDefault.Instance, FSharpOption<bool>.None);
            var linkItem = new WidgetBuilder<TMsg, IStackLayoutItem>(StackLayoutItem.WidgetKey, BuildAttributes(linkItemScalars, LinkItemAttributeChooser.Instance,
                OptionModule.Map(LinkButtonAttributeMapper<TMsg>.Instance, FSharpOption<WidgetBuilder<TMsg, ILinkButton>>.Some(linkButton))));
            // The link's item is aligned to the right and does not set Expand. The path item does
            // set Expand, so it is the one that fills the width between them.
            linkItem = AddScalar(linkItem, new ScalarAttribute(StackLayoutItem.HorizontalAlignment<object>().Key, new Forms.HorizontalAlignment?(Forms.HorizontalAlignment.Right), 0UL));
            var linkContent = new Content<TMsg>(WidgetArray.NewOne(linkItem.Compile()));

            // combineMut needs a ref argument, so pathContent's widgets are first copied to a
            // local. The link widget is then joined onto that local.
            WidgetArray rowWidgets = pathContent.Widgets;
            var rowContent = new Content<TMsg>(MutStackArray1.combineMut(ref rowWidgets, linkContent.Widgets));
            WidgetArray children = rowContent.Widgets;
            ValueTuple<ushort, Widget[]> childArray;
            // The joined array is converted into the (count, array) pair that a
            // WidgetCollectionAttribute holds. A single widget becomes (1, [widget]). A Many array
            // is used as it stands. Any other tag gives (0, null), so the layout gets no children.
            switch (children.Tag)
            {
                case WidgetArray.Tags.One:
                    childArray = new ValueTuple<ushort, Widget[]>(1, new[] { children.one });
                    break;
                case WidgetArray.Tags.Many:
                    childArray = children.Item;
                    break;
                default:
                    childArray = new ValueTuple<ushort, Widget[]>(0, null);
                    break;
            }

            // row.Attr.Key is the StackLayout.Items key, so the path and link widgets become the
            // row's items.
            var rowCollections = new[] { new WidgetCollectionAttribute(row.Attr.Key, childArray) };
            // The row layout reuses row's widget key and scalars. It has no widget attributes,
            // only the one items collection.
            var rowLayout = new WidgetBuilder<TMsg, IStackLayout>(row.WidgetKey, new WidgetAttributes(row.Scalars,
                FSharpValueOption<WidgetAttribute[]>.ValueNone,
                FSharpValueOption<WidgetCollectionAttribute[]>.NewValueSome(rowCollections)));

            Scalars rowItemScalars = Scalars.empty();
            rowItemScalars = ApplyOption(rowItemScalars, RowItemHorizontalMapper.Instance, RowItemHorizontalDefault.Instance, FSharpOption<Forms.HorizontalAlignment?>.None);
            rowItemScalars = ApplyOption(rowItemScalars, RowItemVerticalMapper.Instance, RowItemVerticalDefault.Instance, FSharpOption<Forms.VerticalAlignment?>.None);
            rowItemScalars = ApplyOption(rowItemScalars, RowItemExpandMapper.Instance, RowItemExpandDefault.Instance, FSharpOption<bool>.None);
            var rowItem = new WidgetBuilder<TMsg, IStackLayoutItem>(StackLayoutItem.WidgetKey, BuildAttributes(rowItemScalars, RowItemAttributeChooser.Instance,
                OptionModule.Map(StackLayoutAttributeMapper<TMsg>.Instance, FSharpOption<WidgetBuilder<TMsg, IStackLayout>>.Some(rowLayout))));
            // The outer item also expands, so the whole row fills the space its parent gives it
            // before it is compiled into the returned Content.
            rowItem = AddScalar(rowItem, new ScalarAttribute(StackLayoutItem.Expand.Key, null, 1UL));
            return new Content<TMsg>(WidgetArray.NewOne(rowItem.Compile()));
        }

        /// <summary>
        /// Chooses the update to run on the scalars. When value is Some, mapper turns it into an
        /// update of the scalar list; when it is None, fallback is used. The chosen update is then
        /// invoked on scalars and its result returned. For example, Some(Orientation.Horizontal)
        /// runs the orientation mapper, while FSharpOption&lt;int&gt;.None runs the spacing
        /// default.
        /// </summary>
        private static Scalars ApplyOption<T>(Scalars scalars, FSharpFunc<T, ScalarsUpdate> mapper, ScalarsUpdate fallback, FSharpOption<T> value)
        {
            return OptionModule.DefaultValue(fallback, OptionModule.Map(mapper, value)).Invoke(scalars);
        }

        /// <summary>
        /// Puts the scalars together with the widget attributes. ArrayModule.Choose keeps only the
        /// entries that the chooser maps to Some, so the widget-attribute array can be shorter than
        /// widgets or empty. The collection slot is always ValueNone; the row layout is built
        /// directly instead, because it needs an items collection.
        /// </summary>
        private static WidgetAttributes BuildAttributes(Scalars scalars, FSharpFunc<FSharpOption<WidgetAttribute>, FSharpOption<WidgetAttribute>> chooser, params FSharpOption<WidgetAttribute>[] widgets)
        {
            return new WidgetAttributes(scalars,
                FSharpValueOption<WidgetAttribute[]>.NewValueSome(ArrayModule.Choose(chooser, widgets)),
                FSharpValueOption<WidgetCollectionAttribute[]>.ValueNone);
        }

        /// <summary>
        /// Returns a new builder with the same key, in which only the scalar list has attribute
        /// appended. The widget attributes and collection attributes are carried over unchanged.
        /// Scalars.add takes a ref, so the scalar list is first copied to a local and is passed in
        /// that form.
        /// </summary>
        private static WidgetBuilder<TMsg, TMarker> AddScalar<TMsg, TMarker>(WidgetBuilder<TMsg, TMarker> builder, ScalarAttribute attribute)
        {
            WidgetAttributes attributes = builder.Attributes;
            Scalars scalars = attributes.Item1;
            return new WidgetBuilder<TMsg, TMarker>(builder.Key, new WidgetAttributes(Scalars.add(ref scalars, attribute), attributes.Item2, attributes.Item3));
        }
    }
}
