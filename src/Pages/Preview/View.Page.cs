/*
 * Builds the preview page as a tuple of the page title, a File menu, a single Back tool item and a
 * form. The form holds one dynamic layout with one row, whose content is chosen from the model's
 * file type, preview value and loading flag. Child widgets are gathered into stack-allocated
 * arrays, then handed to Fabulous collection builders, and each click handler receives msgMap to
 * turn page messages into the caller's message type.
 */
using System;
using static WelsaRen.Streams;
using Fabulous;
using Fabulous.Eto;
using Library.Eto;
using Fabulous.StackAllocatedCollections;
using Shared;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Scalars = Fabulous.StackAllocatedCollections.StackList.StackList<Fabulous.ScalarAttribute>;

namespace Pages.Preview
{
    public static partial class View
    {
        /// <summary>
        /// The result is the title "Preview", a one-element menu list, a one-element tool list and
        /// the form.
        /// </summary>
        public static
        Tuple<string
            , FSharpList<WidgetBuilder<Msg, IButtonMenuItem>>
            , FSharpList<WidgetBuilder<Msg, IButtonToolItem>>
            , WidgetBuilder<Msg, IForm>> view<Msg>(Types.Model model, FSharpFunc<Types.Msg, Msg> msgMap)
        {
            var fileMenu = new CollectionBuilder<Msg, IButtonMenuItem, IControl>(ButtonMenuItem.WidgetKey, Scalars.empty(), ButtonMenuItem.Items);

            // When CanOpenFile rejects model.hoh, an empty Content is used instead, so the File
            // menu then holds only Download.
            var openItem = Helper.coreClient.Model.ddl.CanOpenFile.Invoke(model.hoh)
                ? BuildOpenMenuItem(msgMap, null)
                : new Content<Msg>(MutStackArray1.T<Widget>.Empty);

            var downloadItem = new CollectionBuilder<Msg, IButtonMenuItem, IControl>(ButtonMenuItem.WidgetKey, Scalars.empty(), ButtonMenuItem.Items)
                .Run(new Content<Msg>(MutStackArray1.T<Widget>.Empty))
                .AddScalar(MenuItem.Text.WithValue("Download"))
                .AddScalar(MenuItem.Click.WithValue(new DownloadMenuItemClickHandler<Msg>(msgMap)))
                //Although it's not possible under usual conditions to download if still previewing, it's possible for the preview to have manually been set too early, so this is needed.
                .AddScalar(MenuItem.Enabled.WithValue(!model.hol));

            var openWidgets = openItem.Widgets;
            // openWidgets is copied into a local because combineMut takes its first argument by
            // ref, which a property cannot supply; the compiled Download widget is joined to it.
            var fileItems = new Content<Msg>(MutStackArray1.combineMut(ref openWidgets, MutStackArray1.T<Widget>.NewOne(downloadItem.Compile())));

            var menuItems = FSharpList<WidgetBuilder<Msg, IButtonMenuItem>>.Cons(
                fileMenu.Run(fileItems).AddScalar(MenuItem.Text.WithValue("&File")),
                FSharpList<WidgetBuilder<Msg, IButtonMenuItem>>.Empty);

            // The Back item is enabled only when the router reports navigation history.
            var backItem = new WidgetBuilder<Msg, IButtonToolItem>(ButtonToolItem.WidgetKey,
                    (Scalars.empty(), FSharpValueOption<WidgetAttribute[]>.ValueNone, FSharpValueOption<WidgetCollectionAttribute[]>.ValueNone))
                .AddScalar(ToolItem.Enabled.WithValue(Feliz.Router.hasHistory()))
                .AddScalar(ToolItem.Image.WithValue(FSharpFunc<string, Shared.Icon>.InvokeFast(Helper.uiDependencies.jrx, "", Shared.Icon.Close)))
                .AddScalar(ToolItem.Text.WithValue(" Back "))
                .AddScalar(ToolItem.Click.WithValue(new BackToolItemClickHandler<Msg>(msgMap)));

            var toolItems = FSharpList<WidgetBuilder<Msg, IButtonToolItem>>.Cons(backItem, FSharpList<WidgetBuilder<Msg, IButtonToolItem>>.Empty);

            Content<Msg> content;
            var fileType = model.FileType;
            var preview = model.Preview;
            // Cases are tried in order: text with a Raw preview, then image with a Streamable
            // preview, then audio, video or PDF in a web view. The web view is used only off Linux
            // and only when the file can be opened; otherwise the loading view is shown while
            // Loading, or else the backup content. For example, a video on Linux falls through to
            // loading or backup.
            if (fileType.IsText && preview is Types.Preview.Raw raw)
                content = BuildTextContent<Msg>(raw.item, null);
            else if (fileType.IsImage && preview is Types.Preview.Streamable streamable)
                content = CreateImageContent<Msg>(streamable.item, null);
            else if ((fileType.IsAudio || fileType.IsVideo || (fileType is FileType.Application application && application.Item.IsPdf))
                     && Helper.coreClient.Model.ddl.DeviceType != Shared.DeviceType.Linux
                     && Helper.coreClient.Model.ddl.CanOpenFile.Invoke(model.hoh))
                content = BuildFileWebView<Msg>(model, null);
            else if (model.Loading)
                content = BuildLoadingContent<Msg>(null);
            else
                content = BuildBackupContent<Msg>(model, msgMap, null);

            // The chosen content becomes the items of the single row, and that compiled row is the
            // layout's only row.
            var row = new CollectionBuilder<Msg, IDynamicRow, IControl>(DynamicRow.WidgetKey, Scalars.empty(), DynamicRow.Items)
                .Run(content);

            var layout = new CollectionBuilder<Msg, IDynamicLayout, IControl>(DynamicLayout.WidgetKey, Scalars.empty(), DynamicLayout.Rows)
                .Run(new Content<Msg>(MutStackArray1.T<Widget>.NewOne(row.Compile())));

            // The form has no scalars; the layout is attached to it as a widget attribute built by
            // DynamicLayoutAttributeMapper.
            var form = new WidgetBuilder<Msg, IForm>(Form.WidgetKey,
                (Scalars.empty(),
                 FSharpValueOption<WidgetAttribute[]>.NewValueSome(new[] { new DynamicLayoutAttributeMapper<Msg>().Invoke(layout) }),
                 FSharpValueOption<WidgetCollectionAttribute[]>.ValueNone));

            return Tuple.Create("Preview", menuItems, toolItems, form);
        }
    }
}
