// Stand-in for the Fabulous binding for Eto.Forms: one module per Eto class, with the widget key
// (WidgetKey) and the attribute definitions the app's views use. A definition applies to the Eto
// class it is declared on and to its subclasses (TextControl.Text sets a Label's or a Button's text).
using System;
using Fabulous.ScalarAttributeDefinitions;
using Drawing = global::Eto.Drawing;
using Forms = global::Eto.Forms;

namespace Fabulous.Eto
{
    public static partial class Application
    {
        public static readonly int WidgetKey = Define.Widget("Application", () => Forms.Application.Instance);

        /// <summary>Makes the form the application's main form and shows it; a form it replaces is closed.</summary>
        public static readonly WidgetAttributeDefinition MainForm = Define.Child<Forms.Application, Forms.Form>("Application.MainForm", (app, form) =>
        {
            Forms.Form previous = app.MainForm;
            app.MainForm = form;
            form.Show();
            if (previous != null && previous != form)
                previous.Close();
        });
    }

    public static partial class Control
    {
        public static readonly SmallScalarAttributeDefinition<int> Width = Define.Int<Forms.Control>("Control.Width", (c, v) => c.Width = v);
        public static readonly SmallScalarAttributeDefinition<int> Height = Define.Int<Forms.Control>("Control.Height", (c, v) => c.Height = v);
        public static readonly SmallScalarAttributeDefinition<bool> Enabled = Define.Bool<Forms.Control>("Control.Enabled", (c, v) => c.Enabled = v);
        public static readonly SimpleScalarAttributeDefinition<Drawing.Color> BackgroundColor = Define.Property<Forms.Control, Drawing.Color>("Control.BackgroundColor", (c, v) => c.BackgroundColor = v);

        public static readonly SimpleScalarAttributeDefinition<ValueEventData<bool, EventArgs>> EnabledWithEvent =
            Define.ValueEvent<Forms.Control, bool>("Control.EnabledWithEvent", c => c.Enabled, (c, v) => c.Enabled = v, (c, h) => c.EnabledChanged += h);

        public static readonly SimpleScalarAttributeDefinition<ValueEventData<Drawing.Size, EventArgs>> SizeWithEvent =
            Define.ValueEvent<Forms.Control, Drawing.Size>("Control.SizeWithEvent", c => c.Size, (c, v) => c.Size = v, (c, h) => c.SizeChanged += h);

        public static readonly EventDefinition<Forms.Control, EventArgs> Load = Define.Event<Forms.Control, EventArgs>("Control.Load", (c, h) => c.Load += h);
        public static readonly EventDefinition<Forms.Control, Forms.MouseEventArgs> MouseDown = Define.Event<Forms.Control, Forms.MouseEventArgs>("Control.MouseDown", (c, h) => c.MouseDown += h);
        public static readonly EventDefinition<Forms.Control, Forms.MouseEventArgs> MouseEnter = Define.Event<Forms.Control, Forms.MouseEventArgs>("Control.MouseEnter", (c, h) => c.MouseEnter += h);
        public static readonly EventDefinition<Forms.Control, Forms.MouseEventArgs> MouseLeave = Define.Event<Forms.Control, Forms.MouseEventArgs>("Control.MouseLeave", (c, h) => c.MouseLeave += h);
        public static readonly WidgetAttributeDefinition Cursor = Define.Child<Forms.Control, Forms.Cursor>("Control.Cursor", (c, v) => c.Cursor = v);
    }

    public static partial class CommonControl
    {
        public static readonly WidgetAttributeDefinition Font = Define.Child<Forms.CommonControl, Drawing.Font>("CommonControl.Font", (c, v) => c.Font = v);
    }

    public static partial class TextControl
    {
        public static readonly SimpleScalarAttributeDefinition<string> Text = Define.Property<Forms.TextControl, string>("TextControl.Text", (c, v) => c.Text = v);
        public static readonly SimpleScalarAttributeDefinition<Drawing.Color> TextColor = Define.Property<Forms.TextControl, Drawing.Color>("TextControl.TextColor", (c, v) => c.TextColor = v);

        public static readonly SimpleScalarAttributeDefinition<ValueEventData<string, EventArgs>> TextWithEvent =
            Define.ValueEvent<Forms.TextControl, string>("TextControl.TextWithEvent", c => c.Text, (c, v) => c.Text = v, (c, h) => c.TextChanged += h);
    }

    public static partial class Label
    {
        public static readonly int WidgetKey = Define.Widget("Label", () => new Forms.Label());
        public static readonly SimpleScalarAttributeDefinition<string> Text = TextControl.Text;
        public static readonly SimpleScalarAttributeDefinition<Forms.WrapMode> Wrap = Define.Property<Forms.Label, Forms.WrapMode>("Label.Wrap", (c, v) => c.Wrap = v);
        public static readonly SimpleScalarAttributeDefinition<Forms.TextAlignment> TextAlignment = Define.Property<Forms.Label, Forms.TextAlignment>("Label.TextAlignment", (c, v) => c.TextAlignment = v);
        public static readonly SimpleScalarAttributeDefinition<Forms.VerticalAlignment> VerticalAlignment = Define.Property<Forms.Label, Forms.VerticalAlignment>("Label.VerticalAlignment", (c, v) => c.VerticalAlignment = v);
    }

    public static partial class Button
    {
        public static readonly int WidgetKey = Define.Widget("Button", () => new Forms.Button());
        public static readonly EventDefinition<Forms.Button, EventArgs> Click = Define.Event<Forms.Button, EventArgs>("Button.Click", (c, h) => c.Click += h);
        public static readonly SmallScalarAttributeDefinition<int> Width = Control.Width;
        public static readonly SmallScalarAttributeDefinition<int> Height = Control.Height;
        public static readonly SimpleScalarAttributeDefinition<Drawing.Image> Image = Define.Property<Forms.Button, Drawing.Image>("Button.Image", (c, v) => c.Image = v);
        public static readonly SimpleScalarAttributeDefinition<Forms.ButtonImagePosition> ImagePosition = Define.Property<Forms.Button, Forms.ButtonImagePosition>("Button.ImagePosition", (c, v) => c.ImagePosition = v);
        public static readonly SimpleScalarAttributeDefinition<Drawing.Size> MinimumSize = Define.Property<Forms.Button, Drawing.Size>("Button.MinimumSize", (c, v) => c.MinimumSize = v);
    }

    public static partial class LinkButton
    {
        public static readonly int WidgetKey = Define.Widget("LinkButton", () => new Forms.LinkButton());
        public static readonly EventDefinition<Forms.LinkButton, EventArgs> Click = Define.Event<Forms.LinkButton, EventArgs>("LinkButton.Click", (c, h) => c.Click += h);
    }

    public static partial class RadioButton
    {
        public static readonly int WidgetKey = Define.Widget("RadioButton", () => new Forms.RadioButton());
        public static readonly EventDefinition<Forms.RadioButton, EventArgs> Click = Define.Event<Forms.RadioButton, EventArgs>("RadioButton.Click", (c, h) => c.Click += h);

        public static readonly SimpleScalarAttributeDefinition<ValueEventData<bool, EventArgs>> CheckedWithEvent =
            Define.ValueEvent<Forms.RadioButton, bool>("RadioButton.CheckedWithEvent", c => c.Checked, (c, v) => c.Checked = v, (c, h) => c.CheckedChanged += h);
    }

    public static partial class CheckBox
    {
        public static readonly int WidgetKey = Define.Widget("CheckBox", () => new Forms.CheckBox());

        public static readonly SimpleScalarAttributeDefinition<ValueEventData<bool?, EventArgs>> CheckedWithEvent =
            Define.ValueEvent<Forms.CheckBox, bool?>("CheckBox.CheckedWithEvent", c => c.Checked, (c, v) => c.Checked = v, (c, h) => c.CheckedChanged += h);
    }

    public static partial class TextBox
    {
        public static readonly int WidgetKey = Define.Widget("TextBox", () => new Forms.TextBox());
    }

    public static partial class PasswordBox
    {
        public static readonly int WidgetKey = Define.Widget("PasswordBox", () => new Forms.PasswordBox());
        public static readonly SmallScalarAttributeDefinition<bool> ReadOnly = Define.Bool<Forms.PasswordBox>("PasswordBox.ReadOnly", (c, v) => c.ReadOnly = v);
        public static readonly SmallScalarAttributeDefinition<int> MaxLength = Define.Int<Forms.PasswordBox>("PasswordBox.MaxLength", (c, v) => c.MaxLength = v);
        public static readonly SimpleScalarAttributeDefinition<char> PasswordChar = Define.Property<Forms.PasswordBox, char>("PasswordBox.PasswordChar", (c, v) => c.PasswordChar = v);
    }

    public static partial class ListControl
    {
        public static readonly SimpleScalarAttributeDefinition<ValueEventData<int, EventArgs>> SelectedIndexWithEvent =
            Define.ValueEvent<Forms.ListControl, int>("ListControl.SelectedIndexWithEvent", c => c.SelectedIndex, (c, v) => c.SelectedIndex = v, (c, h) => c.SelectedIndexChanged += h);
    }

    public static partial class DropDown
    {
        public static readonly int WidgetKey = Define.Widget("DropDown", () => new Forms.DropDown());
        public static readonly SimpleScalarAttributeDefinition<Forms.IIndirectBinding<Drawing.Image>> ItemImageBinding = Define.Property<Forms.DropDown, Forms.IIndirectBinding<Drawing.Image>>("DropDown.ItemImageBinding", (c, v) => c.ItemImageBinding = v);
        public static readonly SmallScalarAttributeDefinition<bool> ShowBorder = Define.Bool<Forms.DropDown>("DropDown.ShowBorder", (c, v) => c.ShowBorder = v);
        public static readonly EventDefinition<Forms.DropDown, EventArgs> SelectedValueChanged = Define.Event<Forms.DropDown, EventArgs>("DropDown.SelectedValueChanged", (c, h) => c.SelectedValueChanged += h);
        public static readonly EventDefinition<Forms.DropDown, EventArgs> SelectedKeyChanged = Define.Event<Forms.DropDown, EventArgs>("DropDown.SelectedKeyChanged", (c, h) => c.SelectedKeyChanged += h);
        public static readonly EventDefinition<Forms.DropDown, Forms.DropDownFormatEventArgs> FormatItem = Define.Event<Forms.DropDown, Forms.DropDownFormatEventArgs>("DropDown.FormatItem", (c, h) => c.FormatItem += h);
    }

    public static partial class ImageView
    {
        public static readonly int WidgetKey = Define.Widget("ImageView", () => new Forms.ImageView());
        public static readonly SimpleScalarAttributeDefinition<Drawing.Image> Image = Define.Property<Forms.ImageView, Drawing.Image>("ImageView.Image", (c, v) => c.Image = v);
    }

    public static partial class Spinner
    {
        public static readonly int WidgetKey = Define.Widget("Spinner", () => new Forms.Spinner());
    }

    public static partial class WebView
    {
        public static readonly int WidgetKey = Define.Widget("WebView", () => new Forms.WebView());
        public static readonly SimpleScalarAttributeDefinition<Uri> Url = Define.Property<Forms.WebView, Uri>("WebView.Url", (c, v) => c.Url = v);
        public static readonly SmallScalarAttributeDefinition<bool> BrowserContextMenuEnabled = Define.Bool<Forms.WebView>("WebView.BrowserContextMenuEnabled", (c, v) => c.BrowserContextMenuEnabled = v);
        public static readonly EventDefinition<Forms.WebView, Forms.WebViewLoadedEventArgs> Navigated = Define.Event<Forms.WebView, Forms.WebViewLoadedEventArgs>("WebView.Navigated", (c, h) => c.Navigated += h);
        public static readonly EventDefinition<Forms.WebView, Forms.WebViewLoadedEventArgs> DocumentLoaded = Define.Event<Forms.WebView, Forms.WebViewLoadedEventArgs>("WebView.DocumentLoaded", (c, h) => c.DocumentLoaded += h);
        public static readonly EventDefinition<Forms.WebView, Forms.WebViewLoadingEventArgs> DocumentLoading = Define.Event<Forms.WebView, Forms.WebViewLoadingEventArgs>("WebView.DocumentLoading", (c, h) => c.DocumentLoading += h);
        public static readonly EventDefinition<Forms.WebView, Forms.WebViewNewWindowEventArgs> OpenNewWindow = Define.Event<Forms.WebView, Forms.WebViewNewWindowEventArgs>("WebView.OpenNewWindow", (c, h) => c.OpenNewWindow += h);
        public static readonly EventDefinition<Forms.WebView, Forms.WebViewTitleEventArgs> DocumentTitleChanged = Define.Event<Forms.WebView, Forms.WebViewTitleEventArgs>("WebView.DocumentTitleChanged", (c, h) => c.DocumentTitleChanged += h);
    }

    public static partial class Drawable
    {
        public static readonly int WidgetKey = Define.Widget("Drawable", () => new Forms.Drawable());
        public static readonly EventDefinition<Forms.Drawable, Forms.PaintEventArgs> Paint = Define.Event<Forms.Drawable, Forms.PaintEventArgs>("Drawable.Paint", (c, h) => c.Paint += h);
    }

    public static partial class Panel
    {
        public static readonly SimpleScalarAttributeDefinition<Drawing.Padding> Padding = Define.Property<Forms.Panel, Drawing.Padding>("Panel.Padding", (c, v) => c.Padding = v);
        public static readonly WidgetAttributeDefinition Content = Define.Child<Forms.Panel, Forms.Control>("Panel.Content", (c, child) => c.Content = child);
    }

    public static partial class Scrollable
    {
        public static readonly int WidgetKey = Define.Widget("Scrollable", () => new Forms.Scrollable());
        public static readonly WidgetAttributeDefinition Content = Panel.Content;
        public static readonly SimpleScalarAttributeDefinition<Forms.BorderType> Border = Define.Property<Forms.Scrollable, Forms.BorderType>("Scrollable.Border", (c, v) => c.Border = v);
    }

    public static partial class Window
    {
        public static readonly SimpleScalarAttributeDefinition<string> Title = Define.Property<Forms.Window, string>("Window.Title", (c, v) => c.Title = v);

        /// <summary>Items: ButtonMenuItem widgets, shown as the window's menu bar.</summary>
        public static readonly WidgetCollectionAttributeDefinition Menu = Define.Items<Forms.Window, Forms.MenuItem>("Window.Menu", (c, items) => c.Menu = new Forms.MenuBar(items));

        /// <summary>Items: ButtonToolItem widgets, shown as the window's tool bar.</summary>
        public static readonly WidgetCollectionAttributeDefinition ToolBar = Define.Items<Forms.Window, Forms.ToolItem>("Window.ToolBar", (c, items) =>
        {
            var bar = new Forms.ToolBar();
            foreach (Forms.ToolItem item in items)
                bar.Items.Add(item);
            c.ToolBar = bar;
        });
    }

    public static partial class Form
    {
        public static readonly int WidgetKey = Define.Widget("Form", () => new Forms.Form());
    }

    public static partial class StackLayout
    {
        public static readonly int WidgetKey = Define.Widget("StackLayout", () => new Forms.StackLayout());
        public static readonly SimpleScalarAttributeDefinition<Forms.Orientation> Orientation = Define.Property<Forms.StackLayout, Forms.Orientation>("StackLayout.Orientation", (c, v) => c.Orientation = v);
        public static readonly SmallScalarAttributeDefinition<int> Spacing = Define.Int<Forms.StackLayout>("StackLayout.Spacing", (c, v) => c.Spacing = v);
        public static readonly SmallScalarAttributeDefinition<bool> AlignLabels = Define.Bool<Forms.StackLayout>("StackLayout.AlignLabels", (c, v) => c.AlignLabels = v);

        public static readonly SimpleScalarAttributeDefinition<Forms.HorizontalAlignment> HorizontalContentAlignment =
            Define.Property<Forms.StackLayout, Forms.HorizontalAlignment>("StackLayout.HorizontalContentAlignment", (c, v) => c.HorizontalContentAlignment = v);

        public static readonly SimpleScalarAttributeDefinition<Forms.VerticalAlignment> VerticalContentAlignment =
            Define.Property<Forms.StackLayout, Forms.VerticalAlignment>("StackLayout.VerticalContentAlignment", (c, v) => c.VerticalContentAlignment = v);

        /// <summary>The same as VerticalContentAlignment (StackLayout has no VerticalAlignment of its own).</summary>
        public static readonly SimpleScalarAttributeDefinition<Forms.VerticalAlignment> VerticalAlignment = VerticalContentAlignment;

        /// <summary>The layout each item was put in, so a new control of the item goes in through the layout.</summary>
        internal static readonly System.Runtime.CompilerServices.ConditionalWeakTable<Forms.StackLayoutItem, Forms.StackLayout> LayoutOf =
            new System.Runtime.CompilerServices.ConditionalWeakTable<Forms.StackLayoutItem, Forms.StackLayout>();

        /// <summary>Items: StackLayoutItem widgets (a bare control is wrapped in a new item).</summary>
        public static readonly WidgetCollectionAttributeDefinition Items = Define.Items<Forms.StackLayout, object>("StackLayout.Items", (c, items) =>
        {
            c.Items.Clear();
            foreach (object item in items)
            {
                var layoutItem = item as Forms.StackLayoutItem ?? new Forms.StackLayoutItem((Forms.Control)item);
                c.Items.Add(layoutItem);
                LayoutOf.AddOrUpdate(layoutItem, c);
            }
        });
    }

    public static partial class StackLayoutItem
    {
        public static readonly int WidgetKey = Define.Widget("StackLayoutItem", () => new Forms.StackLayoutItem());
        /// <summary>An item already in a layout is taken out and put back, so the layout owns its new control.</summary>
        public static readonly WidgetAttributeDefinition Control = Define.Child<Forms.StackLayoutItem, Forms.Control>("StackLayoutItem.Control", (c, child) =>
        {
            int index = StackLayout.LayoutOf.TryGetValue(c, out Forms.StackLayout layout) ? layout.Items.IndexOf(c) : -1;
            if (index < 0)
            {
                c.Control = child;
                return;
            }
            layout.Items.RemoveAt(index);
            c.Control = child;
            layout.Items.Insert(index, c);
        });
        public static readonly WidgetAttributeDefinition View = Control;
        public static readonly SmallScalarAttributeDefinition<bool> Expand = Define.Bool<Forms.StackLayoutItem>("StackLayoutItem.Expand", (c, v) => c.Expand = v);

        private static readonly SimpleScalarAttributeDefinition<Forms.HorizontalAlignment?> horizontalAlignment =
            Define.Property<Forms.StackLayoutItem, Forms.HorizontalAlignment?>("StackLayoutItem.HorizontalAlignment", (c, v) => c.HorizontalAlignment = v);

        private static readonly SimpleScalarAttributeDefinition<Forms.VerticalAlignment?> verticalAlignment =
            Define.Property<Forms.StackLayoutItem, Forms.VerticalAlignment?>("StackLayoutItem.VerticalAlignment", (c, v) => c.VerticalAlignment = v);

        /// <summary>A generic function in the compiled library; the type argument is not used.</summary>
        public static SimpleScalarAttributeDefinition<Forms.HorizontalAlignment?> HorizontalAlignment<T>() => horizontalAlignment;

        public static SimpleScalarAttributeDefinition<Forms.VerticalAlignment?> VerticalAlignment<T>() => verticalAlignment;
    }

    public static partial class Splitter
    {
        public static readonly int WidgetKey = Define.Widget("Splitter", () => new Forms.Splitter());
        public static readonly SimpleScalarAttributeDefinition<Forms.SplitterFixedPanel> FixedPanel = Define.Property<Forms.Splitter, Forms.SplitterFixedPanel>("Splitter.FixedPanel", (c, v) => c.FixedPanel = v);
        public static readonly SmallScalarAttributeDefinition<int> Panel1MinimumSize = Define.Int<Forms.Splitter>("Splitter.Panel1MinimumSize", (c, v) => c.Panel1MinimumSize = v);
        public static readonly WidgetAttributeDefinition Panel1 = Define.Child<Forms.Splitter, Forms.Control>("Splitter.Panel1", (c, child) => c.Panel1 = child);
        public static readonly WidgetAttributeDefinition Panel2 = Define.Child<Forms.Splitter, Forms.Control>("Splitter.Panel2", (c, child) => c.Panel2 = child);
        public static readonly SimpleScalarAttributeDefinition<Forms.Orientation> Orientation = Define.Property<Forms.Splitter, Forms.Orientation>("Splitter.Orientation", (c, v) => c.Orientation = v);
        public static readonly SimpleScalarAttributeDefinition<double> RelativePosition = Define.Property<Forms.Splitter, double>("Splitter.RelativePosition", (c, v) => c.RelativePosition = v);
        public static readonly SmallScalarAttributeDefinition<int> SplitterWidth = Define.Int<Forms.Splitter>("Splitter.SplitterWidth", (c, v) => c.SplitterWidth = v);
        public static readonly SmallScalarAttributeDefinition<int> Panel2MinimumSize = Define.Int<Forms.Splitter>("Splitter.Panel2MinimumSize", (c, v) => c.Panel2MinimumSize = v);
        public static readonly EventDefinition<Forms.Splitter, Forms.SplitterPositionChangingEventArgs> PositionChanging = Define.Event<Forms.Splitter, Forms.SplitterPositionChangingEventArgs>("Splitter.PositionChanging", (c, h) => c.PositionChanging += h);
        public static readonly EventDefinition<Forms.Splitter, EventArgs> PositionChangeStarted = Define.Event<Forms.Splitter, EventArgs>("Splitter.PositionChangeStarted", (c, h) => c.PositionChangeStarted += h);
        public static readonly EventDefinition<Forms.Splitter, EventArgs> PositionChangeCompleted = Define.Event<Forms.Splitter, EventArgs>("Splitter.PositionChangeCompleted", (c, h) => c.PositionChangeCompleted += h);

        public static readonly SimpleScalarAttributeDefinition<ValueEventData<int, EventArgs>> PositionWithEvent =
            Define.ValueEvent<Forms.Splitter, int>("Splitter.PositionWithEvent", c => c.Position, (c, v) => c.Position = v, (c, h) => c.PositionChanged += h);
    }

    public static partial class DynamicItem
    {
        private static readonly SimpleScalarAttributeDefinition<bool?> xScale = Define.Property<Forms.DynamicItem, bool?>("DynamicItem.XScale", (c, v) => c.XScale = v);
        private static readonly SimpleScalarAttributeDefinition<bool?> yScale = Define.Property<Forms.DynamicItem, bool?>("DynamicItem.YScale", (c, v) => c.YScale = v);

        /// <summary>Generic functions in the compiled library; the type argument is not used.</summary>
        public static SimpleScalarAttributeDefinition<bool?> XScale<T>() => xScale;

        public static SimpleScalarAttributeDefinition<bool?> YScale<T>() => yScale;
    }

    public static partial class DynamicControl
    {
        public static readonly int WidgetKey = Define.Widget("DynamicControl", () => new Forms.DynamicControl());
        public static readonly WidgetAttributeDefinition Control = Define.Child<Forms.DynamicControl, Forms.Control>("DynamicControl.Control", (c, child) => c.Control = child);
    }

    public static partial class DynamicRow
    {
        public static readonly int WidgetKey = Define.Widget("DynamicRow", () => new Forms.DynamicRow());

        /// <summary>Items: DynamicControl widgets.</summary>
        public static readonly WidgetCollectionAttributeDefinition Items = Define.Items<Forms.DynamicRow, Forms.DynamicItem>("DynamicRow.Items", (c, items) =>
        {
            c.Clear();
            foreach (Forms.DynamicItem item in items)
                c.Add(item);
        });
    }

    public static partial class DynamicLayout
    {
        public static readonly int WidgetKey = Define.Widget("DynamicLayout", () => new Forms.DynamicLayout());

        /// <summary>Rows: DynamicRow widgets. The layout is made again from its rows each time they change.</summary>
        public static readonly WidgetCollectionAttributeDefinition Rows = Define.Items<Forms.DynamicLayout, Forms.DynamicRow>("DynamicLayout.Rows", (c, rows) =>
        {
            c.Rows.Clear();
            foreach (Forms.DynamicRow row in rows)
                c.Rows.Add(row);
            if (c.IsCreated)
                c.Create();
        });
    }

    public static partial class MenuItem
    {
        public static readonly SimpleScalarAttributeDefinition<string> Text = Define.Property<Forms.MenuItem, string>("MenuItem.Text", (c, v) => c.Text = v);
        public static readonly SmallScalarAttributeDefinition<bool> Enabled = Define.Bool<Forms.MenuItem>("MenuItem.Enabled", (c, v) => c.Enabled = v);
        public static readonly EventDefinition<Forms.MenuItem, EventArgs> Click = Define.Event<Forms.MenuItem, EventArgs>("MenuItem.Click", (c, h) => c.Click += h);
    }

    public static partial class ButtonMenuItem
    {
        public static readonly int WidgetKey = Define.Widget("ButtonMenuItem", () => new Forms.ButtonMenuItem());
        public static readonly SimpleScalarAttributeDefinition<Drawing.Image> Image = Define.Property<Forms.ButtonMenuItem, Drawing.Image>("ButtonMenuItem.Image", (c, v) => c.Image = v);

        /// <summary>Items: the sub-menu's ButtonMenuItem widgets.</summary>
        public static readonly WidgetCollectionAttributeDefinition Items = Define.Items<Forms.ButtonMenuItem, Forms.MenuItem>("ButtonMenuItem.Items", (c, items) =>
        {
            c.Items.Clear();
            foreach (Forms.MenuItem item in items)
                c.Items.Add(item);
        });
    }

    public static partial class ToolItem
    {
        public static readonly SimpleScalarAttributeDefinition<string> Text = Define.Property<Forms.ToolItem, string>("ToolItem.Text", (c, v) => c.Text = v);
        public static readonly SimpleScalarAttributeDefinition<Drawing.Image> Image = Define.Property<Forms.ToolItem, Drawing.Image>("ToolItem.Image", (c, v) => c.Image = v);
        public static readonly SmallScalarAttributeDefinition<bool> Enabled = Define.Bool<Forms.ToolItem>("ToolItem.Enabled", (c, v) => c.Enabled = v);
        public static readonly EventDefinition<Forms.ToolItem, EventArgs> Click = Define.Event<Forms.ToolItem, EventArgs>("ToolItem.Click", (c, h) => c.Click += h);
    }

    public static partial class ButtonToolItem
    {
        public static readonly int WidgetKey = Define.Widget("ButtonToolItem", () => new Forms.ButtonToolItem());
    }
}
