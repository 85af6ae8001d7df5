using System;
using Eto.Drawing;
using Microsoft.FSharp.Core;
using Shared;
using WelsaRen;

namespace Library.Eto
{
    /// <summary>
    /// What every view reads without having it passed in: the core client, the UI dependencies,
    /// the colours of the theme in use and the size of the login window. State.init sets them.
    /// </summary>
    public static class Helper
    {
        public static CoreTypes.ICoreClient<CoreTypes.CoreModel, CoreTypes.CoreMsg> coreClient { get; set; }

        public static UIDependencies.UIDependencies uiDependencies { get; set; }

        /// <summary>The download client: the pages add downloads to it and follow them.</summary>
        public static CoreTypes.ICoreClient<Services.DownloadManager.Types.Model, Services.DownloadManager.Types.Msg> dmClient { get; set; }

        public static ThemeColors currentTheme { get; set; } = light;

        /// <summary>The login window's size; the login clock is -Item1 - 2 wide.</summary>
        public static Tuple<double, double> loginSize { get; set; } = new Tuple<double, double>(0d, 0d);

        /// <summary>
        /// AccentColor: buttons; TextColor: text; jqd: the icons; backgroundHighlighted: the
        /// selected sidebar entry.
        /// </summary>
        [Serializable]
        [CompilationMapping(SourceConstructFlags.RecordType)]
        public sealed class ThemeColors : FSharpShape
        {
            public ThemeColors(Color accentColor, Color textColor, Color jqd, Color backgroundHighlighted)
            {
                AccentColor = accentColor;
                TextColor = textColor;
                this.jqd = jqd;
                this.backgroundHighlighted = backgroundHighlighted;
            }

            [CompilationMapping(SourceConstructFlags.Field, 0)]
            public Color AccentColor { get; }

            [CompilationMapping(SourceConstructFlags.Field, 1)]
            public Color TextColor { get; }

            [CompilationMapping(SourceConstructFlags.Field, 2)]
            public Color jqd { get; }

            [CompilationMapping(SourceConstructFlags.Field, 3)]
            public Color backgroundHighlighted { get; }
        }

        public static ThemeColors light => new ThemeColors(Color.Parse("#2937f0"), Colors.Black, Colors.Black, Color.Parse("#e0e0e0"));

        public static ThemeColors dark => new ThemeColors(Color.Parse("#2937f0"), Colors.White, Colors.White, Color.Parse("#404040"));

        /// <summary>The colours of the theme stored in the settings.</summary>
        public static ThemeColors themeColors(CoreTypes.Theme theme) => theme == CoreTypes.Theme.Dark ? dark : light;
    }
}
