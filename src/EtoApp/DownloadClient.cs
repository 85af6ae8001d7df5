using System;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace EtoApp
{
    public static partial class App
    {
        /// <summary>
        /// Lets State.init be passed as an F# function value. It returns the initial model together
        /// with the list of startup commands.
        /// </summary>
        internal sealed class DownloadStateInitializer
            : FSharpFunc<Services.DownloadManager.Types.DownloadDependencies,
                Tuple<Services.DownloadManager.Types.Model,
                    FSharpList<FSharpFunc<FSharpFunc<Services.DownloadManager.Types.Msg, Unit>, Unit>>>>
        {
            internal static readonly DownloadStateInitializer InitFunction = new DownloadStateInitializer();

            internal DownloadStateInitializer()
            {
            }

            public override Tuple<Services.DownloadManager.Types.Model,
                FSharpList<FSharpFunc<FSharpFunc<Services.DownloadManager.Types.Msg, Unit>, Unit>>> Invoke(
                Services.DownloadManager.Types.DownloadDependencies dependencies)
            {
                // Passes the call straight through, so any initial commands come from State.init.
                return Services.DownloadManager.State.init(dependencies);
            }
        }

        /// <summary>
        /// The two-argument closure type allows update to be called with both arguments at once
        /// instead of through curried calls. The dependencies captured at construction are used for
        /// every message.
        /// </summary>
        internal sealed class DownloadUpdater
            : OptimizedClosures.FSharpFunc<Services.DownloadManager.Types.Msg, Services.DownloadManager.Types.Model,
                Tuple<Services.DownloadManager.Types.Model,
                    FSharpList<FSharpFunc<FSharpFunc<Services.DownloadManager.Types.Msg, Unit>, Unit>>>>
        {
            public Services.DownloadManager.Types.DownloadDependencies downloadDependencies;

            internal DownloadUpdater(Services.DownloadManager.Types.DownloadDependencies downloadDependencies)
            {
                this.downloadDependencies = downloadDependencies;
            }

            public override Tuple<Services.DownloadManager.Types.Model,
                FSharpList<FSharpFunc<FSharpFunc<Services.DownloadManager.Types.Msg, Unit>, Unit>>> Invoke(
                Services.DownloadManager.Types.Msg msg, Services.DownloadManager.Types.Model model)
            {
                return Services.DownloadManager.State.update(downloadDependencies, msg, model);
            }
        }

        internal sealed class NoOpModelHandler : FSharpFunc<Services.DownloadManager.Types.Model, Unit>
        {
            internal static readonly NoOpModelHandler DiscardHandler = new NoOpModelHandler();

            internal NoOpModelHandler()
            {
            }

            public override Unit Invoke(Services.DownloadManager.Types.Model model)
            {
                // Returns the unit value and ignores the model it was given.
                return null;
            }
        }
    }
}
