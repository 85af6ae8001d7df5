using System;
using System.Collections.Generic;
using Fabulous;
using Fabulous.Eto;
using Library.Eto;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Shared;
using WelsaRen;
using Scalars = Fabulous.StackAllocatedCollections.StackList.StackList<Fabulous.ScalarAttribute>;
using WidgetArray = Fabulous.StackAllocatedCollections.MutStackArray1.T<Fabulous.Widget>;

namespace Pages.Files
{
    public static partial class View
    {
        /// <summary>
        /// Returns the page title, the menu items (File: Upload, New Folder), the tool bar items
        /// (Up) and the form: the folder's name with the refresh icon, what went wrong, then the
        /// spinner while loading, the Share widget while a share is open, or one row per entry
        /// (its name opens it; Download, Share and Delete below the top). msgMap lifts page
        /// messages into the caller's Msg.
        /// </summary>
        public static Tuple<string, FSharpList<WidgetBuilder<TMsg, IButtonMenuItem>>, FSharpList<WidgetBuilder<TMsg, IButtonToolItem>>, WidgetBuilder<TMsg, IForm>> view<TMsg>(
            Types.Model model, FSharpFunc<Types.Msg, TMsg> msgMap)
        {
            bool top = model.Path == "/";
            var items = new List<Widget>();
            var header = new List<Widget> { Item<TMsg>(Text<TMsg>(top ? "Files" : Helper.coreClient.Model.dds.GetMountNormalizedPath(model.Path).TrimEnd('/')).Compile(), true) };
            header.Add(RefreshIconView(msgMap, null).Widgets.one);
            items.Add(Item<TMsg>(Stack<TMsg>(Eto.Forms.Orientation.Horizontal, header).Compile(), false));
            foreach (string message in model.InfoMessages)
                items.Add(Item<TMsg>(Text<TMsg>(message).Compile(), false));
            if (model.Loading)
                items.Add(BuildLayout<TMsg>(model, null).Widgets.one);
            else if (model.Share != null)
            {
                WidgetArray share = Widgets.Share.View.view(model.Share.Value, new ShareMsgMapper<TMsg>(msgMap)).Widgets;
                items.AddRange(MutStackArray1Items(share));
            }
            else
                foreach (Tuple<string, EntryMetadata> entry in model.Entries)
                    items.Add(Item<TMsg>(Row(msgMap, entry.Item1, entry.Item2.IsFolder, top).Compile(), false));

            var content = Stack<TMsg>(Eto.Forms.Orientation.Vertical, items)
                .AddScalar(StackLayout.Spacing.WithValue(10))
                .AddScalar(Panel.Padding.WithValue(new Eto.Drawing.Padding(10)));
            var form = new WidgetBuilder<TMsg, IForm>(Form.WidgetKey,
                (Scalars.empty(), FSharpValueOption<WidgetAttribute[]>.NewValueSome(new[] { Panel.Content.WithValue(content.Compile()) }), FSharpValueOption<WidgetCollectionAttribute[]>.ValueNone));

            // Files go into a folder, so neither is offered at the top.
            var fileMenu = new CollectionBuilder<TMsg, IButtonMenuItem, IControl>(ButtonMenuItem.WidgetKey, Scalars.empty(), ButtonMenuItem.Items)
                .Run(new Content<TMsg>(WidgetArray.NewMany((2, new[]
                {
                    MenuEntry<TMsg>("Upload", !top, new MenuClickHandler<TMsg>(msgMap, Types.Msg.Upload)).Compile(),
                    MenuEntry<TMsg>("New Folder", !top, new MenuClickHandler<TMsg>(msgMap, Types.Msg.NewFolder)).Compile()
                }))))
                .AddScalar(MenuItem.Text.WithValue("&File"));
            var up = new WidgetBuilder<TMsg, IButtonToolItem>(ButtonToolItem.WidgetKey, ToolItem.Text.WithValue(" Up "))
                .AddScalar(ToolItem.Enabled.WithValue(!top))
                .AddScalar(ToolItem.Click.WithValue(new UpToolItemClickHandler<TMsg>(msgMap)));
            return Tuple.Create("Files",
                FSharpList<WidgetBuilder<TMsg, IButtonMenuItem>>.Cons(fileMenu, FSharpList<WidgetBuilder<TMsg, IButtonMenuItem>>.Empty),
                FSharpList<WidgetBuilder<TMsg, IButtonToolItem>>.Cons(up, FSharpList<WidgetBuilder<TMsg, IButtonToolItem>>.Empty),
                form);
        }

        /// <summary>An entry: its name (a folder's ends in "/"), clicked to open it, and its actions below the top.</summary>
        private static WidgetBuilder<TMsg, IStackLayout> Row<TMsg>(FSharpFunc<Types.Msg, TMsg> msgMap, string path, bool isFolder, bool top)
        {
            var name = Text<TMsg>(State.NameOf(path) + (isFolder ? "/" : ""))
                .AddScalar(Control.MouseDown.WithValue(new EntryClickHandler<TMsg>(msgMap, path, isFolder)));
            var cells = new List<Widget> { Item<TMsg>(name.Compile(), true) };
            if (!top)
            {
                if (!isFolder)
                    cells.Add(Item<TMsg>(Action<TMsg>("Download", msgMap, Types.Msg.NewDownload(path)).Compile(), false));
                cells.Add(Item<TMsg>(Action<TMsg>("Share", msgMap, Types.Msg.NewShare(path)).Compile(), false));
                cells.Add(Item<TMsg>(Action<TMsg>("Delete", msgMap, Types.Msg.NewDelete(path)).Compile(), false));
            }
            return Stack<TMsg>(Eto.Forms.Orientation.Horizontal, cells).AddScalar(StackLayout.Spacing.WithValue(10));
        }

        private static IEnumerable<Widget> MutStackArray1Items(WidgetArray widgets)
        {
            if (widgets.IsOne)
                yield return widgets.one;
            for (int i = 0; widgets.IsMany && i < widgets.Item.Item1; i++)
                yield return widgets.Item.Item2[i];
        }

        private static WidgetBuilder<TMsg, ILabel> Text<TMsg>(string text) =>
            new WidgetBuilder<TMsg, ILabel>(Label.WidgetKey, TextControl.Text.WithValue(text));

        private static WidgetBuilder<TMsg, ILinkButton> Action<TMsg>(string text, FSharpFunc<Types.Msg, TMsg> msgMap, Types.Msg msg) =>
            new WidgetBuilder<TMsg, ILinkButton>(LinkButton.WidgetKey, TextControl.Text.WithValue(text))
                .AddScalar(LinkButton.Click.WithValue(new ActionClickHandler<TMsg>(msgMap, msg)));

        private static WidgetBuilder<TMsg, IButtonMenuItem> MenuEntry<TMsg>(string text, bool enabled, FSharpFunc<Eto.Forms.MenuItem, FSharpFunc<EventArgs, TMsg>> click) =>
            new WidgetBuilder<TMsg, IButtonMenuItem>(ButtonMenuItem.WidgetKey, MenuItem.Text.WithValue(text))
                .AddScalar(MenuItem.Enabled.WithValue(enabled))
                .AddScalar(MenuItem.Click.WithValue(click));

        private static Widget Item<TMsg>(Widget control, bool expand) =>
            new WidgetBuilder<TMsg, IStackLayoutItem>(StackLayoutItem.WidgetKey,
                (Scalars.empty(), FSharpValueOption<WidgetAttribute[]>.NewValueSome(new[] { StackLayoutItem.Control.WithValue(control) }), FSharpValueOption<WidgetCollectionAttribute[]>.ValueNone))
                .AddScalar(StackLayoutItem.Expand.WithValue(expand)).Compile();

        private static WidgetBuilder<TMsg, IStackLayout> Stack<TMsg>(Eto.Forms.Orientation orientation, List<Widget> items) =>
            new CollectionBuilder<TMsg, IStackLayout, IControl>(StackLayout.WidgetKey, Scalars.empty(), StackLayout.Items)
                .Run(new Content<TMsg>(WidgetArray.NewMany(((ushort)items.Count, items.ToArray()))))
                .AddScalar(StackLayout.Orientation.WithValue(orientation));

        /// <summary>An entry's name clicked: a folder is opened, a file previewed.</summary>
        internal sealed class EntryClickHandler<TMsg> : OptimizedClosures.FSharpFunc<Eto.Forms.Control, Eto.Forms.MouseEventArgs, TMsg>
        {
            public FSharpFunc<Types.Msg, TMsg> msgMap;
            public string path;
            public bool isFolder;

            internal EntryClickHandler(FSharpFunc<Types.Msg, TMsg> msgMap, string path, bool isFolder)
            {
                this.msgMap = msgMap;
                this.path = path;
                this.isFolder = isFolder;
            }

            public override TMsg Invoke(Eto.Forms.Control control, Eto.Forms.MouseEventArgs args) =>
                msgMap.Invoke(isFolder ? Types.Msg.NewOpenFolder(path) : Types.Msg.NewOpenFile(path));
        }

        /// <summary>A row's action clicked.</summary>
        internal sealed class ActionClickHandler<TMsg> : OptimizedClosures.FSharpFunc<Eto.Forms.LinkButton, EventArgs, TMsg>
        {
            public FSharpFunc<Types.Msg, TMsg> msgMap;
            public Types.Msg msg;

            internal ActionClickHandler(FSharpFunc<Types.Msg, TMsg> msgMap, Types.Msg msg)
            {
                this.msgMap = msgMap;
                this.msg = msg;
            }

            public override TMsg Invoke(Eto.Forms.LinkButton link, EventArgs args) => msgMap.Invoke(msg);
        }

        /// <summary>A File menu entry clicked.</summary>
        internal sealed class MenuClickHandler<TMsg> : OptimizedClosures.FSharpFunc<Eto.Forms.MenuItem, EventArgs, TMsg>
        {
            public FSharpFunc<Types.Msg, TMsg> msgMap;
            public Types.Msg msg;

            internal MenuClickHandler(FSharpFunc<Types.Msg, TMsg> msgMap, Types.Msg msg)
            {
                this.msgMap = msgMap;
                this.msg = msg;
            }

            public override TMsg Invoke(Eto.Forms.MenuItem item, EventArgs args) => msgMap.Invoke(msg);
        }

        /// <summary>Up clicked in the tool bar.</summary>
        internal sealed class UpToolItemClickHandler<TMsg> : OptimizedClosures.FSharpFunc<Eto.Forms.ToolItem, EventArgs, TMsg>
        {
            public FSharpFunc<Types.Msg, TMsg> msgMap;

            internal UpToolItemClickHandler(FSharpFunc<Types.Msg, TMsg> msgMap)
            {
                this.msgMap = msgMap;
            }

            public override TMsg Invoke(Eto.Forms.ToolItem item, EventArgs args) => msgMap.Invoke(Types.Msg.Up);
        }

        /// <summary>A message of the Share widget as a page message.</summary>
        internal sealed class ShareMsgMapper<TMsg> : FSharpFunc<Widgets.Share.Types.Msg, TMsg>
        {
            public FSharpFunc<Types.Msg, TMsg> msgMap;

            internal ShareMsgMapper(FSharpFunc<Types.Msg, TMsg> msgMap)
            {
                this.msgMap = msgMap;
            }

            public override TMsg Invoke(Widgets.Share.Types.Msg msg) => msgMap.Invoke(Types.Msg.NewShareMsg(msg));
        }
    }
}
