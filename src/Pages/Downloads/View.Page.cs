using System;
using System.Collections.Generic;
using Fabulous;
using Fabulous.Eto;
using Fabulous.StackAllocatedCollections;
using Microsoft.FSharp.Core;
using static Pages.Downloads.Types;
using DownloadState = Services.DownloadManager.Types.DownloadState;
using Forms = Eto.Forms;
using Scalars = Fabulous.StackAllocatedCollections.StackList.StackList<Fabulous.ScalarAttribute>;

namespace Pages.Downloads
{
    public static partial class View
    {
        /// <summary>
        /// The page's content: one row per download with its name, its progress and its state,
        /// Pause while it runs, Resume once it stopped (paused, cancelled or failed), and the
        /// button that changes where it goes while it has not started copying.
        /// </summary>
        public static WidgetBuilder<TMsg, IStackLayout> view<TMsg>(Model model, FSharpFunc<Msg, TMsg> msgMap)
        {
            var rows = new List<Widget>();
            if (model.Rows.Length == 0)
                rows.Add(Item<TMsg>(Text<TMsg>("No downloads yet").Compile(), false));
            foreach (RowData row in model.Rows)
            {
                long percent = row.TotalBytes > 0 ? row.BytesCopied * 100 / row.TotalBytes : 0;
                var cells = new List<Widget>
                {
                    Item<TMsg>(Text<TMsg>(row.Name).Compile(), true),
                    Item<TMsg>(Text<TMsg>(percent + "%").Compile(), false),
                    Item<TMsg>(Text<TMsg>(StateText(row.State)).Compile(), false)
                };
                if (row.State.IsDownloading)
                    cells.Add(Item<TMsg>(RowButton<TMsg>("Pause", new PauseClicked<TMsg>(msgMap, row.Id)).Compile(), false));
                else if (row.State.IsPaused || row.State.IsCancelled || row.State.IsError)
                    cells.Add(Item<TMsg>(RowButton<TMsg>("Resume", new ResumeClicked<TMsg>(msgMap, row.Id)).Compile(), false));
                // Only a download that copied nothing yet can go elsewhere.
                if (row.BytesCopied == 0 && !row.State.IsDownloading && !row.State.IsCompleted)
                {
                    // The button's content holds one widget: its item.
                    cells.Add(CreateButtonContent(msgMap, row, "Change location", null).Widgets.one);
                }
                rows.Add(Item<TMsg>(Stack<TMsg>(Forms.Orientation.Horizontal, cells).AddScalar(StackLayout.Spacing.WithValue(10)).Compile(), false));
            }
            return Stack<TMsg>(Forms.Orientation.Vertical, rows)
                .AddScalar(StackLayout.Spacing.WithValue(10))
                .AddScalar(Panel.Padding.WithValue(new Eto.Drawing.Padding(20)));
        }

        /// <summary>The state as the row shows it.</summary>
        internal static string StateText(DownloadState state) => state.Tag switch
        {
            DownloadState.Tags.Downloading => "Downloading",
            DownloadState.Tags.Paused => "Paused",
            DownloadState.Tags.Cancelled => "Cancelled",
            DownloadState.Tags.Error => "Failed",
            DownloadState.Tags.Completed => "Completed",
            DownloadState.Tags.Queued => "Queued",
            _ => "Preparing"
        };

        private static WidgetBuilder<TMsg, ILabel> Text<TMsg>(string text) =>
            new WidgetBuilder<TMsg, ILabel>(Label.WidgetKey, new ScalarAttribute(TextControl.Text.Key, text, 0ul));

        private static WidgetBuilder<TMsg, IButton> RowButton<TMsg>(string text, FSharpFunc<Forms.Button, FSharpFunc<EventArgs, TMsg>> click) =>
            new WidgetBuilder<TMsg, IButton>(Fabulous.Eto.Button.WidgetKey, new ScalarAttribute(TextControl.Text.Key, text, 0ul))
                .AddScalar(Fabulous.Eto.Button.Click.WithValue(click));

        private static Widget Item<TMsg>(Widget control, bool expand) =>
            new WidgetBuilder<TMsg, IStackLayoutItem>(StackLayoutItem.WidgetKey,
                    (Scalars.empty(), FSharpValueOption<WidgetAttribute[]>.NewValueSome(new[] { StackLayoutItem.Control.WithValue(control) }), FSharpValueOption<WidgetCollectionAttribute[]>.ValueNone))
                .AddScalar(StackLayoutItem.Expand.WithValue(expand))
                .Compile();

        private static WidgetBuilder<TMsg, IStackLayout> Stack<TMsg>(Forms.Orientation orientation, List<Widget> items) =>
            new WidgetBuilder<TMsg, IStackLayout>(StackLayout.WidgetKey,
                    (Scalars.empty(), FSharpValueOption<WidgetAttribute[]>.ValueNone, FSharpValueOption<WidgetCollectionAttribute[]>.NewValueSome(new[]
                    {
                        new WidgetCollectionAttribute(StackLayout.Items.Key, ((ushort)items.Count, items.ToArray()))
                    })))
                .AddScalar(StackLayout.Orientation.WithValue(orientation));

        /// <summary>A row's Pause clicked.</summary>
        internal sealed class PauseClicked<TMsg> : OptimizedClosures.FSharpFunc<Forms.Button, EventArgs, TMsg>
        {
            public FSharpFunc<Msg, TMsg> msgMap;
            public Guid id;

            internal PauseClicked(FSharpFunc<Msg, TMsg> msgMap, Guid id)
            {
                this.msgMap = msgMap;
                this.id = id;
            }

            public override TMsg Invoke(Forms.Button button, EventArgs args) => msgMap.Invoke(Msg.NewPause(id));
        }

        /// <summary>A row's Resume clicked.</summary>
        internal sealed class ResumeClicked<TMsg> : OptimizedClosures.FSharpFunc<Forms.Button, EventArgs, TMsg>
        {
            public FSharpFunc<Msg, TMsg> msgMap;
            public Guid id;

            internal ResumeClicked(FSharpFunc<Msg, TMsg> msgMap, Guid id)
            {
                this.msgMap = msgMap;
                this.id = id;
            }

            public override TMsg Invoke(Forms.Button button, EventArgs args) => msgMap.Invoke(Msg.NewResume(id));
        }
    }
}
