// Headless stand-in for the Eto Gtk platform: it is not a rebuilt renderer. This proxy serves any
// Eto handler interface: it keeps the values set on it, raises the matching "changed" callbacks
// and prints each window, dialog and message box it is asked to show.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Eto.Drawing;
using Eto.Forms;
using CancelEventArgs = System.ComponentModel.CancelEventArgs;

namespace Eto.GtkSharp
{
    internal class HeadlessHandler : DispatchProxy
    {
        // What a getter returns before anything was set, where default(T) would be wrong.
        // The screen values describe one 1920x1080 display at scale 1.
        private static readonly Dictionary<string, object> Defaults = new Dictionary<string, object>
        {
            ["Text"] = "", ["Enabled"] = true, ["Visible"] = true, ["RecurseToChildren"] = true,
            ["SelectedIndex"] = -1, ["Selection"] = new Range<int>(0, -1), ["LogicalPixelSize"] = 1f,
            ["Scale"] = 1f, ["RealScale"] = 1f, ["BitsPerPixel"] = 24, ["IsPrimary"] = true,
            ["Bounds"] = new RectangleF(0, 0, 1920, 1080), ["WorkingArea"] = new RectangleF(0, 0, 1920, 1080),
        };

        private static Screen primaryScreen;
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();
        private Widget widget;
        private object callback;

        internal static object Make(Type handlerType) => Create(handlerType, typeof(HeadlessHandler));

        protected override object Invoke(MethodInfo method, object[] args)
        {
            string name = method.Name;
            Type owner = method.DeclaringType;
            if (name == "set_Widget")
            {
                widget = (Widget)args[0];
                callback = ((ICallbackSource)widget)?.Callback;
            }
            else if (name == "get_Widget")
                return widget;
            else if (name.StartsWith("set_") && args.Length == 1)
                SetValue(name.Substring(4), args[0]);
            else if (name.StartsWith("get_") && args.Length == 0)
                return GetValue(name.Substring(4), method.ReturnType);
            else if (owner == typeof(Application.IHandler))
                MainLoop.Handle(name, args, (Application)widget, (Application.ICallback)callback);
            else if (name == "Create")
            {
                // Keep constructor arguments (width, height, family, size...) as readable properties.
                ParameterInfo[] parameters = method.GetParameters();
                for (int i = 0; i < args.Length; i++)
                    values[char.ToUpperInvariant(parameters[i].Name[0]) + parameters[i].Name.Substring(1)] = args[i];
                if (values.TryGetValue("Width", out object w) && values.TryGetValue("Height", out object h) && w is int && h is int)
                    values["Size"] = new Size((int)w, (int)h);
            }
            else if (owner == typeof(Form.IHandler) && name == "Show")
                ShowWindow("form shown");
            else if (owner == typeof(Dialog.IHandler) && name.StartsWith("ShowModal"))
                ShowWindow("dialog shown"); // returns at once, the result stays as it is
            else if (owner == typeof(Window.IHandler) && name == "Close")
                CloseWindow();
            else if (owner == typeof(MessageBox.IHandler) && name == "ShowDialog")
                return ShowMessageBox();
            else if (owner == typeof(CommonDialog.IHandler) && name == "ShowDialog")
                Console.WriteLine(CommonDialogLine());
            return DefaultOf(method.ReturnType);
        }

        private void SetValue(string name, object value)
        {
            object old = GetValue(name, value?.GetType() ?? typeof(object));
            values[name] = value;
            if (!Equals(old, value))
                Raise("On" + name + "Changed", EventArgs.Empty); // e.g. OnTextChanged, OnSelectedIndexChanged
        }

        private object GetValue(string name, Type type)
        {
            if (values.TryGetValue(name, out object value) && (value == null || type.IsInstanceOfType(value)))
                return value;
            if (name == "VisualControls") // lets Eto pass PreLoad/Load/LoadComplete on to the children
                return widget is Dialog dialog ? dialog.Controls.Concat(dialog.PositiveButtons).Concat(dialog.NegativeButtons)
                    : (widget as Container)?.Controls ?? Enumerable.Empty<Control>();
            if (name == "ApplicationMenu" || name == "HelpMenu")
                return values[name] = new ButtonMenuItem { Text = name == "HelpMenu" ? "&Help" : "&File" };
            if (type == typeof(ITextBuffer))
                return values[name] = Make(type);
            if (type == typeof(Screen) || name == "PrimaryScreen")
                return primaryScreen ??= new Screen();
            if (name == "Screens")
                return new[] { primaryScreen ??= new Screen() };
            if (Defaults.TryGetValue(name, out value) && type.IsInstanceOfType(value))
                return value;
            return name == "DataStore" ? null : DefaultOf(type); // a null DataStore makes Eto create its own list
        }

        private static object DefaultOf(Type type)
        {
            Type generic = type.IsGenericType ? type.GetGenericTypeDefinition() : null;
            if (type == typeof(void))
                return null;
            if (type == typeof(Task))
                return Task.CompletedTask;
            if (generic == typeof(Task<>))
                return typeof(Task).GetMethod("FromResult").MakeGenericMethod(type.GetGenericArguments())
                    .Invoke(null, new[] { DefaultOf(type.GetGenericArguments()[0]) });
            if (generic == typeof(IEnumerable<>))
                return Array.CreateInstance(type.GetGenericArguments()[0], 0);
            return type.IsValueType ? Activator.CreateInstance(type) : null;
        }

        /// <summary>Calls callback.{method}(widget, e) when the widget's callback has such a method.</summary>
        private void Raise(string method, EventArgs e)
        {
            MethodInfo target = callback?.GetType().GetMethods().FirstOrDefault(m => m.Name == method
                && m.GetParameters().Length == 2
                && m.GetParameters()[0].ParameterType.IsInstanceOfType(widget)
                && m.GetParameters()[1].ParameterType.IsInstanceOfType(e));
            target?.Invoke(callback, new object[] { widget, e });
        }

        private void ShowWindow(string kind)
        {
            var window = (Window)widget;
            Console.WriteLine($"[{kind}] {window.Title}");
            List<Control> children = window.VisualChildren.ToList();
            List<string> texts = children.Select(TextOf).Where(t => t != null).ToList();
            if (texts.Count > 0)
                Console.WriteLine("    " + string.Join(" | ", texts));
            Raise("OnShown", EventArgs.Empty);
            foreach (Control child in children)
                (child.Handler as HeadlessHandler)?.Raise("OnShown", EventArgs.Empty);
            Raise("OnLoadComplete", EventArgs.Empty);
        }

        private static string TextOf(Control control)
        {
            string text = control.GetType().GetProperty("Text", typeof(string))?.GetValue(control) as string;
            return string.IsNullOrEmpty(text) ? null : $"{control.GetType().Name} \"{text}\"";
        }

        private void CloseWindow()
        {
            var closing = new CancelEventArgs();
            Raise("OnClosing", closing);
            if (closing.Cancel)
                return;
            Console.WriteLine($"[closed] {((Window)widget).Title}");
            Raise("OnClosed", EventArgs.Empty);
            if (widget == Application.Instance?.MainForm)
                MainLoop.Stop(); // closing the main form ends Run, as on a desktop
        }

        private DialogResult ShowMessageBox()
        {
            string caption = (string)GetValue("Caption", typeof(string)), text = (string)GetValue("Text", typeof(string));
            Console.WriteLine(string.IsNullOrEmpty(caption) ? $"[message box] {text}" : $"[message box] {caption}: {text}");
            var buttons = (MessageBoxButtons)GetValue("Buttons", typeof(MessageBoxButtons));
            var chosen = (MessageBoxDefaultButton)GetValue("DefaultButton", typeof(MessageBoxDefaultButton));
            if (chosen != MessageBoxDefaultButton.Default)
                return Enum.Parse<DialogResult>(chosen.ToString(), ignoreCase: true);
            // Eto's "Default" means the negative button where there is one.
            return buttons == MessageBoxButtons.OK ? DialogResult.Ok
                : buttons == MessageBoxButtons.YesNo ? DialogResult.No : DialogResult.Cancel;
        }

        private string CommonDialogLine()
        {
            if (widget is OpenWithDialog)
                return $"[open with] {GetValue("FilePath", typeof(string))}";
            if (widget is AboutDialog about)
                return $"[about dialog] {about.ProgramName} {about.Version}".TrimEnd();
            // SelectFolderDialog -> "[select folder dialog] <Title>", OpenFileDialog -> "[open file dialog] <Title>"...
            string kind = string.Concat(widget.GetType().Name.Select(c => char.IsUpper(c) ? " " + char.ToLowerInvariant(c) : c.ToString()));
            return $"[{kind.Trim()}] {GetValue("Title", typeof(string))}".TrimEnd();
        }
    }
}
