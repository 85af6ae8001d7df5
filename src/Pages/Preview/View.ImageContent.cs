/*
 * Decodes an image from a stream into a bitmap and returns it as preview content: one image view
 * inside a dynamic control that scales in both directions.
 */
using Fabulous;
using Fabulous.Eto;
using Fabulous.StackAllocatedCollections;
using WelsaRen.GUIComponents;
using static WelsaRen.Streams;
using static WelsaRen.StreamExtensions;
using Eto.Drawing;
using static Library.Eto.UIComponentsExtensions;
using Microsoft.FSharp.Core;

namespace Pages.Preview
{
    public static partial class View
    {
        internal static Content<TMsg> CreateImageContent<TMsg>(IStream stream, Unit unitVar)
        {
            var image = new Bitmap(new IStreamWrapper(stream, FSharpOption<bool>.Some(false)));
            // XScale and YScale let the container stretch the image view horizontally and
            // vertically.
            var control = DynamicControl<TMsg>(FSharpOption<bool?>.None, FSharpOption<bool?>.None).XScale(true).YScale(true).Child(ImageView<TMsg>(FSharpOption<Image>.Some(image)));
            return new Content<TMsg>(MutStackArray1.T<Widget>.NewOne(control.Compile()));
        }
    }
}
