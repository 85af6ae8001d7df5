/*
 * Adjusts the native WPF controls behind an Eto application. Small initializer classes each take
 * an Eto handler and change its control: they merge XAML resource dictionaries loaded by pack URI,
 * turn on ModernWpf window styling, and strip borders, grid lines and toolbar overflow chrome.
 * ControlThemeApplier gives a control a ModernWpf style by matching its native type name against
 * the SupportedControls list. ThemeSwitchAction wraps ThemeSwitcher as an F# function value, which
 * runs through Eto's dispatcher and sets the ModernWpf application theme from the stored theme.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using ControlCatalog;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace EtoApp.Wpf
{
    public static partial class Program
    {
        /// <summary>
        /// Each read returns the same array instance held by SupportedControls, not a copy.
        /// </summary>
        public static string[] supportedControls
        {
            get { return SupportedControls.SupportedControlNames; }
        }

        /// <summary>
        /// FromArgb takes alpha first, so an Eto colour with Ab 255, Rb 0, Gb 128, Bb 255 becomes
        /// the opaque WPF colour #FF0080FF.
        /// </summary>
        public static System.Windows.Media.Color eColorToW(Eto.Drawing.Color color)
        {
            return System.Windows.Media.Color.FromArgb((byte)color.Ab, (byte)color.Rb, (byte)color.Gb, (byte)color.Bb);
        }

        internal static class AppResourceInitializer
        {
            internal static void Invoke(Eto.Wpf.Forms.ApplicationHandler handler)
            {
                var uri = new Uri("pack://application:,,,/wpfTest;component/Resources2.xaml");
                // Setting Source loads the dictionary, and merging it into the application's
                // resources makes its keys visible to every control.
                var dictionary = new ResourceDictionary { Source = uri };
                handler.Control.Resources.MergedDictionaries.Add(dictionary);
            }
        }

        internal static class WindowStyleInitializer
        {
            internal static void Invoke(Eto.Wpf.Forms.FormHandler handler)
            {
                ModernWpf.Controls.Primitives.WindowHelper.SetUseModernWindowStyle(handler.Control, true);
            }
        }

        internal static class ScrollableBorderInitializer
        {
            internal static void Invoke(Eto.Wpf.Forms.Controls.ScrollableHandler handler)
            {
                // Sets the scrollable's native border type to none.
                Eto.Wpf.WpfConversions.SetEtoBorderType(handler.Control, Eto.Forms.BorderType.None, null);
            }
        }

        internal static class SplitterGridInitializer
        {
            internal static void Invoke(Eto.Wpf.Forms.Controls.SplitterHandler handler)
            {
                handler.Control.ShowGridLines = false;
            }
        }

        /// <summary>
        /// Keeps the handler so that the Loaded callback can reach the toolbar, whose template
        /// parts can only be found once the template has been applied.
        /// </summary>
        internal sealed class ToolBarOverflowHandler
        {
            public Eto.Wpf.Forms.ToolBar.ToolBarHandler Handler;

            internal ToolBarOverflowHandler(Eto.Wpf.Forms.ToolBar.ToolBarHandler handler)
            {
                Handler = handler;
            }

            internal void OnLoaded(object sender, RoutedEventArgs e)
            {
                var toolBar = Handler.Control;

                // FindName returns null when the template has no part with that name, and the null
                // checks let templates without these parts pass unchanged.
                var overflowGrid = (FrameworkElement)toolBar.Template.FindName("OverflowGrid", toolBar);
                if (overflowGrid != null)
                {
                    overflowGrid.Visibility = Visibility.Collapsed;
                }

                var mainPanelBorder = (FrameworkElement)toolBar.Template.FindName("MainPanelBorder", toolBar);
                if (mainPanelBorder != null)
                {
                    // A default Thickness is zero on all sides, which removes the main panel's
                    // margin.
                    mainPanelBorder.Margin = new Thickness();
                }
            }
        }

        internal static class ToolBarInitializer
        {
            internal static void Invoke(Eto.Wpf.Forms.ToolBar.ToolBarHandler handler)
            {
                handler.Control.Background = new SolidColorBrush(Colors.Transparent);

                var uri = new Uri("pack://application:,,,/wpfTest;component/ToolBarStyle.xaml");
                var dictionary = new ResourceDictionary { Source = uri };
                handler.Control.Resources.MergedDictionaries.Add(dictionary);
                // The dictionary is merged before its style is read, and the key built here is
                // "DefaultToolBarStyle".
                handler.Control.Style = (Style)dictionary[string.Format("Default{0}Style", "ToolBar")];

                // Each initialized toolbar gets its own overflow handler. Loaded can fire more
                // than once, and repeating the collapse and zero margin leaves the same result.
                handler.Control.Loaded += new ToolBarOverflowHandler(handler).OnLoaded;
            }
        }

        internal static class ButtonToolItemInitializer
        {
            internal static void Invoke(Eto.Wpf.Forms.ToolBar.ButtonToolItemHandler handler)
            {
                handler.Control.Background = new SolidColorBrush(Colors.Transparent);
                // The brush keeps the text colour read at this moment from the current theme; a
                // later theme change does not update it.
                handler.Control.Foreground = new SolidColorBrush(eColorToW(global::Helper.currentTheme.Text));
            }
        }

        internal static class ControlThemeApplier
        {
            internal static void Invoke(Eto.Forms.Control control)
            {
                // Forms are skipped, so only other controls receive a ModernWpf style here.
                if (control is Eto.Forms.Form)
                {
                    return;
                }

                var nativeControl = Eto.Forms.WpfHelpers.ToNative(control, false);
                var controlName = nativeControl.GetType().Name;

                string matchedName = null;
                // The longest matching suffix wins. For a type named RepeatButton, "Button"
                // matches first with length 6, then "RepeatButton" with length 12 replaces it.
                foreach (var name in supportedControls)
                {
                    if (controlName.EndsWith(name) && (matchedName == null || name.Length > matchedName.Length))
                    {
                        matchedName = name;
                    }
                }

                // A control with no matching name keeps its current style.
                if (matchedName == null)
                {
                    return;
                }

                // Loads a fresh, unmerged dictionary for the match, for example
                // Styles/RepeatButton.xaml with key DefaultRepeatButtonStyle, and uses only that
                // one style from it.
                var uri = new Uri(string.Format("pack://application:,,,/ModernWpf;component/Styles/{0}.xaml", matchedName));
                var dictionary = new ResourceDictionary { Source = uri };
                nativeControl.Style = (Style)dictionary[string.Format("Default{0}Style", matchedName)];
            }
        }

        /// <summary>
        /// An F# function from unit to string that always returns "T:". PrefixProvider is a shared
        /// instance, so callers need not allocate one.
        /// </summary>
        internal sealed class TypeNamePrefixFunction : FSharpFunc<Unit, string>
        {
            internal static readonly TypeNamePrefixFunction PrefixProvider = new TypeNamePrefixFunction();

            internal TypeNamePrefixFunction()
            {
            }

            public override string Invoke(Unit unit)
            {
                return "T:";
            }
        }

        internal sealed class ThemeSwitcher
        {
            public WelsaRen.CoreTypes.ICoreClient<WelsaRen.CoreTypes.CoreModel, WelsaRen.CoreTypes.CoreMsg> client;

            public ThemeSwitcher(WelsaRen.CoreTypes.ICoreClient<WelsaRen.CoreTypes.CoreModel, WelsaRen.CoreTypes.CoreMsg> client)
            {
                this.client = client;
            }

            internal void Invoke()
            {
                // A stored Light theme selects ModernWpf's light theme; any other stored value
                // falls through to dark.
                if (client.Model.Dependencies.Storage.GetTheme() == WelsaRen.CoreTypes.Theme.Light)
                {
                    // ApplicationTheme is nullable, and setting an explicit value overrides the
                    // default.
                    ModernWpf.ThemeManager.Current.ApplicationTheme = new ModernWpf.ApplicationTheme?(ModernWpf.ApplicationTheme.Light);
                    return;
                }
                ModernWpf.ThemeManager.Current.ApplicationTheme = new ModernWpf.ApplicationTheme?(ModernWpf.ApplicationTheme.Dark);
            }
        }

        internal sealed class ThemeSwitchAction : FSharpFunc<Unit, Unit>
        {
            public WelsaRen.CoreTypes.ICoreClient<WelsaRen.CoreTypes.CoreModel, WelsaRen.CoreTypes.CoreMsg> client;

            internal ThemeSwitchAction(WelsaRen.CoreTypes.ICoreClient<WelsaRen.CoreTypes.CoreModel, WelsaRen.CoreTypes.CoreMsg> client)
            {
                this.client = client;
            }

            public override Unit Invoke(Unit unit)
            {
                // Application.Instance.Invoke runs the switch on Eto's UI thread, and each call
                // builds a new ThemeSwitcher over the same client.
                Eto.Forms.Application.Instance.Invoke(new Action(new ThemeSwitcher(client).Invoke));
                // F# represents the unit value as null, so returning null is the unit result.
                return null;
            }
        }
    }
}

namespace ControlCatalog
{
    /// <summary>
    /// ControlThemeApplier matches these names as suffixes of native WPF type names, and it builds
    /// both the ModernWpf Styles/{name}.xaml path and the Default{name}Style key from them.
    /// </summary>
    internal static class SupportedControls
    {
        internal static readonly string[] SupportedControlNames = new string[]
        {
            "AutoSuggestBox",
            "Button",
            "Calendar",
            "CheckBox",
            "ComboBox",
            "CommandBar",
            "ContextMenu",
            "DataGrid",
            "DatePicker",
            "Expander",
            "GridSplitter",
            "GroupBox",
            "GroupItem",
            "Hyperlink",
            "Label",
            "ListBox",
            "ListView",
            "Menu",
            "MenuItem",
            "NavigationBackButton",
            "NavigationView",
            "PasswordBox",
            "Pivot",
            "ProgressBar",
            "RadioButton",
            "RatingControl",
            "RepeatButton",
            "ResizeGrip",
            "RichTextBox",
            "ScrollBar",
            "ScrollViewer",
            "Slider",
            "StatusBar",
            "TabControl",
            "TextBox",
            "TextStyles",
            "TimePicker",
            "ToggleButton",
            "ToolTip",
            "TreeView",
            "Window"
        };
    }
}
