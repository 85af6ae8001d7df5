/*
 * Builds the UI program's shared static wiring once, inside the static constructor. That includes
 * a stateful Fabulous program assembled from init, update and view handlers. It also creates a
 * lazy bitmap and a lazy image from their factories, plus a dependency bundle of UI callbacks. A
 * small async continuation type completes with a fixed integer.
 */
using System;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;

namespace Handlers;

static class ProgramSetup
{
    /// <summary>
    /// The program's argument is a tuple of the core client, the download-manager client and the UI
    /// dependencies.
    /// </summary>
    internal static readonly Fabulous.Program<
        System.Tuple<
            WelsaRen.CoreTypes.ICoreClient<WelsaRen.CoreTypes.CoreModel, WelsaRen.CoreTypes.CoreMsg>,
            WelsaRen.CoreTypes.ICoreClient<
                Services.DownloadManager.Types.Model,
                Services.DownloadManager.Types.Msg
            >,
            UIDependencies.UIDependencies
        >,
        Types.Model,
        Types.Msg,
        Fabulous.Eto.IApplication
    > ProgramInstance;

    /// <summary>
    /// The factory runs on first access to Value, not when the type initializes.
    /// </summary>
    internal static readonly Lazy<Eto.Drawing.Bitmap> LazyBitmap;

    internal static readonly Lazy<Eto.Drawing.Image> LazyImage;

    internal static readonly UIDependencies.UIDependencies Dependencies;

    /// <summary>
    /// Runs before the first use of any static member. Each field is assigned exactly once here,
    /// and none of them reads another.
    /// </summary>
    static ProgramSetup() {
        ProgramSetup.ProgramInstance = Fabulous.Eto.Program.statefulWithCmd<
            System.Tuple<
                WelsaRen.CoreTypes.ICoreClient<WelsaRen.CoreTypes.CoreModel, WelsaRen.CoreTypes.CoreMsg>,
                WelsaRen.CoreTypes.ICoreClient<
                    Services.DownloadManager.Types.Model,
                    Services.DownloadManager.Types.Msg
                >,
                UIDependencies.UIDependencies
            >,
            Types.Model,
            Types.Msg,
            Fabulous.Eto.IApplication
        >(
            EtoApp.App.InitHandler.Instance,
            EtoApp.App.UpdateHandler.Instance,
            EtoApp.App.ViewHandler.Instance
        );
        // Only the factories are captured here, so no bitmap or image is created yet.
        ProgramSetup.LazyBitmap = LazyExtensions.Create<Eto.Drawing.Bitmap>(
            EtoApp.App.DefaultBitmapFactory.Instance
        );
        ProgramSetup.LazyImage = LazyExtensions.Create<Eto.Drawing.Image>(
            EtoApp.App.IconFactory.Instance
        );
        // Arguments are positional: the third is null, the list is empty, and the final pair is
        // (0, 0).
        ProgramSetup.Dependencies = new UIDependencies.UIDependencies(
            EtoApp.App.FolderPickerAsync.Instance,
            EtoApp.App.StreamListAsync.Instance,
            null,
            EtoApp.App.ClipboardCopyAsyncFunc.Instance,
            EtoApp.App.MessageShowFunc.Instance,
            EtoApp.App.ConfirmAsyncFactory.Instance,
            EtoApp.App.AlertAsyncFactory.Instance,
            EtoApp.App.InputAsyncFactory.Instance,
            EtoApp.App.AsyncActionSelector.Instance,
            EtoApp.App.OpenDownloadsPage.Instance,
            FSharpList<string>.Empty,
            EtoApp.App.IconProvider.Instance,
            EtoApp.App.OpenUrl.Instance,
            new Tuple<double, double>(0d, 0d)
        );
    }

    [Serializable]
    internal sealed class AsyncValueReturn : FSharpFunc<AsyncActivation<int>, AsyncReturn>
    {
        /// <summary>
        /// The integer handed to the continuation on success.
        /// </summary>
        public int value;

        internal AsyncValueReturn(int value) {
            this.value = value;
        }

        public override AsyncReturn Invoke(AsyncActivation<int>
            ctxt) {
            // Finishes the async computation successfully with the stored value.
            return AsyncActivation<int>.Success(ctxt, value);
        }
    }
}
