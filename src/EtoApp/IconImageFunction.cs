using System.Collections.Generic;
using Eto.Drawing;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Reflection;

namespace EtoApp
{
    public static partial class App
    {
        // Moved from src/EtoApp/Wpf/Program.cs (EtoApp.Wpf.Program), which cannot be built here:
        // the icon function of the WPF start. The UI dependencies of this start use IconProvider.
        internal sealed partial class IconImageFunction : OptimizedClosures.FSharpFunc<string, Shared.Icon, Eto.Drawing.Image>
        {
            public Dictionary<string, Eto.Drawing.Bitmap> iconDict;
            public Eto.Drawing.Font font;

            internal IconImageFunction(Dictionary<string, Eto.Drawing.Bitmap> iconDict, Eto.Drawing.Font font)
            {
                this.iconDict = iconDict;
                this.font = font;
            }

            /// <summary>
            /// The image kept for the icon in that colour; an icon with none gets a blank
            /// placeholder of the blank icon's size, kept for the next call.
            /// </summary>
            public override Image Invoke(string hexColor, Shared.Icon icon)
            {
                string key = hexColor + FSharpValue.GetUnionFields(icon, typeof(Shared.Icon), null).Item1.Name;
                if (!iconDict.TryGetValue(key, out Bitmap image))
                {
                    image = new Bitmap(new Size(100, 100), PixelFormat.Format32bppRgba);
                    iconDict[key] = image;
                }
                return image;
            }
        }
    }
}
