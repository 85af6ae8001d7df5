using System;
using System.Collections.Generic;
using Fabulous;
using Fabulous.Eto;
using Fabulous.StackAllocatedCollections;
using Microsoft.FSharp.Core;
using WelsaRen;
using Forms = Eto.Forms;
using MountedFileSystemInfo = WelsaRen.Dependencies.MountedFileSystemInfo;
using Scalars = Fabulous.StackAllocatedCollections.StackList.StackList<Fabulous.ScalarAttribute>;

namespace Pages.Settings
{
    public static partial class View
    {
        /// <summary>
        /// The page's content: the welcome on a first run, the device's name, the theme, the
        /// download folder, this device's drives with their "X", and the stored settings of the
        /// connections (the developer's server and chunk size when developer settings are on).
        /// </summary>
        public static WidgetBuilder<TMsg, IStackLayout> view<TMsg>(Types.Model model, FSharpFunc<Types.Msg, TMsg> msgMap)
        {
            var items = new List<Widget>();
            if (model.Setup != null)
                items.AddRange(ContentWidgets(BuildWelcomeContent<TMsg>(null)));

            var name = PageTextBox<TMsg>(model.Name, new NameChanged<TMsg>(msgMap));
            items.AddRange(ContentWidgets(DeviceNameContent(LabelItem<TMsg, ITextBox>("Device name").Invoke(name), null)));

            items.Add(PageItem<TMsg>(PageLabel<TMsg>("Theme").Compile()).Compile());
            var themes = new List<Widget>();
            foreach (CoreTypes.Theme theme in Enum.GetValues<CoreTypes.Theme>())
                themes.AddRange(ContentWidgets(BuildThemeButton(model, msgMap, theme)));
            items.Add(PageItem<TMsg>(PageStack<TMsg>(Forms.Orientation.Horizontal, themes).Compile()).Compile());

            var pick = new WidgetBuilder<TMsg, IButton>(Fabulous.Eto.Button.WidgetKey, new ScalarAttribute(TextControl.Text.Key, "Choose the download folder", 0ul))
                .AddScalar(Fabulous.Eto.Button.Click.WithValue(new PickFolderClicked<TMsg>(msgMap)));
            var folder = PageLabel<TMsg>(model.DownloadPath == "" ? "No download folder chosen" : model.DownloadPath);
            items.AddRange(ContentWidgets(BuildDownloadSection(PageItem<TMsg>(pick.Compile()), folder, null)));

            items.Add(PageItem<TMsg>(PageLabel<TMsg>("Drives of this device").Compile()).Compile());
            foreach (MountedFileSystemInfo drive in model.Drives)
                items.AddRange(ContentWidgets(BuildDriveRow(model, msgMap, drive)));

            items.Add(PageItem<TMsg>(PageCheckBox<TMsg>("Use native connections", model.UseNative, new UseNativeChecked<TMsg>(msgMap)).Compile()).Compile());
            items.Add(PageItem<TMsg>(PageCheckBox<TMsg>("Developer settings", model.DevSettings, new DevSettingsChecked<TMsg>(msgMap)).Compile()).Compile());
            if (model.DevSettings)
            {
                items.Add(LabelItem<TMsg, ITextBox>("Server").Invoke(PageTextBox<TMsg>(model.DevSettingsServer ?? "", new DevSettingsServerChanged<TMsg>(msgMap))).Compile());
                items.Add(LabelItem<TMsg, ITextBox>("Chunk size").Invoke(PageTextBox<TMsg>(model.DevSettingsChunkSize.ToString(), new DevSettingsChunkSizeChanged<TMsg>(msgMap))).Compile());
            }

            return PageStack<TMsg>(Forms.Orientation.Vertical, items)
                .AddScalar(Fabulous.Eto.StackLayout.Spacing.WithValue(10))
                .AddScalar(Fabulous.Eto.Panel.Padding.WithValue(new Eto.Drawing.Padding(20)));
        }

        private static IEnumerable<Widget> ContentWidgets<TMsg>(Content<TMsg> content)
        {
            // Tag 1 holds one widget, tag 2 a count and an array, any other none.
            MutStackArray1.T<Widget> widgets = content.Widgets;
            if (widgets.Tag == MutStackArray1.T<Widget>.Tags.One)
                yield return widgets.one;
            else if (widgets.Tag == MutStackArray1.T<Widget>.Tags.Many)
                for (int i = 0; i < widgets.Item.Item1; i++)
                    yield return widgets.Item.Item2[i];
        }

        private static WidgetBuilder<TMsg, IStackLayoutItem> PageItem<TMsg>(Widget control) =>
            new WidgetBuilder<TMsg, IStackLayoutItem>(Fabulous.Eto.StackLayoutItem.WidgetKey,
                (Scalars.empty(), FSharpValueOption<WidgetAttribute[]>.NewValueSome(new[] { Fabulous.Eto.StackLayoutItem.Control.WithValue(control) }), FSharpValueOption<WidgetCollectionAttribute[]>.ValueNone));

        private static WidgetBuilder<TMsg, IStackLayout> PageStack<TMsg>(Forms.Orientation orientation, List<Widget> items) =>
            new WidgetBuilder<TMsg, IStackLayout>(Fabulous.Eto.StackLayout.WidgetKey,
                    (Scalars.empty(), FSharpValueOption<WidgetAttribute[]>.ValueNone, FSharpValueOption<WidgetCollectionAttribute[]>.NewValueSome(new[]
                    {
                        new WidgetCollectionAttribute(Fabulous.Eto.StackLayout.Items.Key, ((ushort)items.Count, items.ToArray()))
                    })))
                .AddScalar(Fabulous.Eto.StackLayout.Orientation.WithValue(orientation));

        private static WidgetBuilder<TMsg, ILabel> PageLabel<TMsg>(string text) =>
            new WidgetBuilder<TMsg, ILabel>(Fabulous.Eto.Label.WidgetKey, new ScalarAttribute(TextControl.Text.Key, text, 0ul));

        private static WidgetBuilder<TMsg, ITextBox> PageTextBox<TMsg>(string text, FSharpFunc<string, FSharpFunc<EventArgs, object>> changed) =>
            new WidgetBuilder<TMsg, ITextBox>(Fabulous.Eto.TextBox.WidgetKey, TextControl.TextWithEvent.WithValue(
                new ValueEventData<string, EventArgs>(FSharpOption<string>.Some(text), FSharpOption<FSharpFunc<string, FSharpFunc<EventArgs, object>>>.Some(changed))));

        private static WidgetBuilder<TMsg, ICheckBox> PageCheckBox<TMsg>(string text, bool isChecked, FSharpFunc<bool?, FSharpFunc<EventArgs, object>> changed) =>
            new WidgetBuilder<TMsg, ICheckBox>(Fabulous.Eto.CheckBox.WidgetKey, new ScalarAttribute(TextControl.Text.Key, text, 0ul))
                .AddScalar(Fabulous.Eto.CheckBox.CheckedWithEvent.WithValue(new ValueEventData<bool?, EventArgs>(
                    FSharpOption<bool?>.Some(isChecked), FSharpOption<FSharpFunc<bool?, FSharpFunc<EventArgs, object>>>.Some(changed))));

        /// <summary>The device's name typed.</summary>
        internal sealed class NameChanged<TMsg> : OptimizedClosures.FSharpFunc<string, EventArgs, object>
        {
            public FSharpFunc<Types.Msg, TMsg> msgMap;

            internal NameChanged(FSharpFunc<Types.Msg, TMsg> msgMap)
            {
                this.msgMap = msgMap;
            }

            public override object Invoke(string text, EventArgs args) => msgMap.Invoke(Types.Msg.NewNameChanged(text));
        }

        /// <summary>"Choose the download folder" clicked.</summary>
        internal sealed class PickFolderClicked<TMsg> : OptimizedClosures.FSharpFunc<Forms.Button, EventArgs, TMsg>
        {
            public FSharpFunc<Types.Msg, TMsg> msgMap;

            internal PickFolderClicked(FSharpFunc<Types.Msg, TMsg> msgMap)
            {
                this.msgMap = msgMap;
            }

            public override TMsg Invoke(Forms.Button button, EventArgs args) => msgMap.Invoke(Types.Msg.PickDownloadFolder);
        }

        internal sealed class UseNativeChecked<TMsg> : OptimizedClosures.FSharpFunc<bool?, EventArgs, object>
        {
            public FSharpFunc<Types.Msg, TMsg> msgMap;

            internal UseNativeChecked(FSharpFunc<Types.Msg, TMsg> msgMap)
            {
                this.msgMap = msgMap;
            }

            public override object Invoke(bool? isChecked, EventArgs args) => msgMap.Invoke(Types.Msg.NewUseNativeChanged(isChecked == true));
        }

        internal sealed class DevSettingsChecked<TMsg> : OptimizedClosures.FSharpFunc<bool?, EventArgs, object>
        {
            public FSharpFunc<Types.Msg, TMsg> msgMap;

            internal DevSettingsChecked(FSharpFunc<Types.Msg, TMsg> msgMap)
            {
                this.msgMap = msgMap;
            }

            public override object Invoke(bool? isChecked, EventArgs args) => msgMap.Invoke(Types.Msg.NewDevSettingsChanged(isChecked == true));
        }

        internal sealed class DevSettingsServerChanged<TMsg> : OptimizedClosures.FSharpFunc<string, EventArgs, object>
        {
            public FSharpFunc<Types.Msg, TMsg> msgMap;

            internal DevSettingsServerChanged(FSharpFunc<Types.Msg, TMsg> msgMap)
            {
                this.msgMap = msgMap;
            }

            public override object Invoke(string text, EventArgs args) => msgMap.Invoke(Types.Msg.NewDevSettingsServerChanged(text));
        }

        internal sealed class DevSettingsChunkSizeChanged<TMsg> : OptimizedClosures.FSharpFunc<string, EventArgs, object>
        {
            public FSharpFunc<Types.Msg, TMsg> msgMap;

            internal DevSettingsChunkSizeChanged(FSharpFunc<Types.Msg, TMsg> msgMap)
            {
                this.msgMap = msgMap;
            }

            public override object Invoke(string text, EventArgs args) => msgMap.Invoke(Types.Msg.NewDevSettingsChunkSizeChanged(text));
        }
    }
}
