using Eto.Drawing;
using Fabulous;
using Fabulous.Eto;
using Microsoft.FSharp.Core;
using Scalars = Fabulous.StackAllocatedCollections.StackList.StackList<Fabulous.ScalarAttribute>;

namespace Library.Eto
{
    /// <summary>Widget functions with optional arguments (F# None is null) that the views call.</summary>
    [CompilationMapping(SourceConstructFlags.Module)]
    public static class UIComponentsExtensions
    {
        /// <summary>A cell of a dynamic layout, scaled across and down when given; its control comes with Child.</summary>
        public static WidgetBuilder<TMsg, IDynamicControl> DynamicControl<TMsg>(FSharpOption<bool?> xscale, FSharpOption<bool?> yscale)
        {
            var control = new WidgetBuilder<TMsg, IDynamicControl>(Fabulous.Eto.DynamicControl.WidgetKey,
                (Scalars.empty(), FSharpValueOption<WidgetAttribute[]>.ValueNone, FSharpValueOption<WidgetCollectionAttribute[]>.ValueNone));
            if (xscale != null)
                control = control.AddScalar(DynamicItem.XScale<object>().WithValue(xscale.Value));
            if (yscale != null)
                control = control.AddScalar(DynamicItem.YScale<object>().WithValue(yscale.Value));
            return control;
        }

        /// <summary>An image view showing the image, when given.</summary>
        public static WidgetBuilder<TMsg, IImageView> ImageView<TMsg>(FSharpOption<Image> image)
        {
            var view = new WidgetBuilder<TMsg, IImageView>(Fabulous.Eto.ImageView.WidgetKey,
                (Scalars.empty(), FSharpValueOption<WidgetAttribute[]>.ValueNone, FSharpValueOption<WidgetCollectionAttribute[]>.ValueNone));
            return image == null ? view : view.AddScalar(Fabulous.Eto.ImageView.Image.WithValue(image.Value));
        }
    }
}

namespace WelsaRen.GUIComponents
{
    /// <summary>The modifiers of a dynamic layout's cell.</summary>
    public static class DynamicControlModifiers
    {
        public static WidgetBuilder<TMsg, IDynamicControl> XScale<TMsg>(this WidgetBuilder<TMsg, IDynamicControl> control, bool value) =>
            control.AddScalar(DynamicItem.XScale<object>().WithValue(value));

        public static WidgetBuilder<TMsg, IDynamicControl> YScale<TMsg>(this WidgetBuilder<TMsg, IDynamicControl> control, bool value) =>
            control.AddScalar(DynamicItem.YScale<object>().WithValue(value));

        /// <summary>The cell's control.</summary>
        public static WidgetBuilder<TMsg, IDynamicControl> Child<TMsg, TMarker>(this WidgetBuilder<TMsg, IDynamicControl> control, WidgetBuilder<TMsg, TMarker> child) =>
            control.AddWidget(Fabulous.Eto.DynamicControl.Control.WithValue(child.Compile()));
    }
}
