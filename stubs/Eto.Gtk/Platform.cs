// Headless stand-in for the Eto Gtk platform: it is not a rebuilt renderer. Every Eto handler
// interface is served by a HeadlessHandler proxy that keeps property values and prints the
// windows, dialogs and message boxes it is asked to show.
using System;
using System.Linq;
using System.Reflection;
using Eto.Forms;

namespace Eto.GtkSharp
{
    /// <summary>
    /// Found by Eto.Platform.Detect on Linux through the type name "Eto.GtkSharp.Platform, Eto.Gtk".
    /// </summary>
    public class Platform : Eto.Platform
    {
        public override string ID => "Gtk";

        public override bool IsGtk => true;

        public override bool IsDesktop => true;

        public Platform()
        {
            foreach (Type type in HandlerInterfaces())
                Add(type, () => HeadlessHandler.Make(type));
        }

        /// <summary>
        /// Every interface named by a [Handler] attribute, every public nested IHandler, and the
        /// shared handlers that Eto looks up by interface alone.
        /// </summary>
        private static Type[] HandlerInterfaces()
        {
            Type[] types = typeof(Widget).Assembly.GetTypes();
            var fromAttributes = types
                .Select(t => t.GetCustomAttribute<HandlerAttribute>(false)?.Type)
                .Where(t => t != null && t.IsInterface);
            var nested = types.Where(t => t.IsInterface && t.IsNestedPublic && t.Name == "IHandler");
            var shared = new[] { typeof(Screen.IScreensHandler), typeof(Window.IWindowHandler) };
            return fromAttributes.Concat(nested).Concat(shared).Distinct().ToArray();
        }
    }
}
