using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using AsyncInterop;
using Cloudtoid.Interprocess;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using WelsaRen;
using static WelsaRen.CoreTypes;

namespace Service
{
    /// <summary>
    /// The background service (-d): its run is AsyncHelpers.StartService (the core client, the IPC
    /// server for UI processes, the drive and the hourly update check); a failure of the run is
    /// reported, and the service then stays up until the host stops.
    /// </summary>
    internal sealed class WelsaRenService : BackgroundService
    {
        public IHostApplicationLifetime hostedLifetime;

        /// <summary>The connected UI processes by their id: the queue to them and the one from them.</summary>
        public Dictionary<Guid, Tuple<IPublisher, ISubscriber>> clients = new Dictionary<Guid, Tuple<IPublisher, ISubscriber>>();

        public WelsaRenService(IHostApplicationLifetime hostedLifetime)
        {
            this.hostedLifetime = hostedLifetime;
        }

        protected override Task ExecuteAsync(CancellationToken stoppingToken)
        {
            FSharpAsync<Unit> run = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(new AsyncHelpers.StartService(this, stoppingToken));
            return FSharpAsync.StartAsTask(AsyncPrimitives.MakeAsync(new AsyncHelpers.AsyncHolder(run)), null, FSharpOption<CancellationToken>.Some(stoppingToken));
        }

        /// <summary>
        /// Completes once the server at Config.server answers; until then it asks again every ten
        /// seconds.
        /// </summary>
        internal FSharpAsync<Unit> waitForInternet()
        {
            FSharpAsyncBuilder builder = ExtraTopLevelOperators.DefaultAsyncBuilder;
            FSharpAsync<Unit> ask = builder.Delay(FSharpFunc<Unit, FSharpAsync<Unit>>.FromConverter(_ =>
            {
                HttpClient client = new HttpClient();
                return builder.Bind(FSharpAsync.AwaitTask(client.GetAsync(Config.server)), FSharpFunc<HttpResponseMessage, FSharpAsync<Unit>>.FromConverter(response =>
                {
                    client.Dispose();
                    return builder.Zero();
                }));
            }));
            return builder.TryWith(ask, FSharpFunc<Exception, FSharpAsync<Unit>>.FromConverter(e => AsyncHelpers.WaitForConnectionAsync(this, e)));
        }

        /// <summary>
        /// Asks the server for the latest version of the service; when it differs from this one, the
        /// new version is downloaded and its updater started (AsyncHelpers.RemoteVersionFetch). Runs
        /// in the background; a failure is printed.
        /// </summary>
        internal void checkForUpdate(StringStorage storage)
        {
            string apiEndpoint = Config.server + "/service/version";
            string zipUrl = Config.server + "/service/latest.zip";
            // Where the program is installed; on macOS the bundle, two folders above the program.
            string servicePath = RuntimeInformation.IsOSPlatform(OSPlatform.OSX)
                ? Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "..", ".."))
                : AppContext.BaseDirectory;
            HttpClient client = new HttpClient();
            FSharpAsync<Unit> check = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(FSharpFunc<Unit, FSharpAsync<Unit>>.FromConverter(_ =>
                new AsyncHelpers.RemoteVersionFetch(this, storage, apiEndpoint, servicePath, zipUrl).Invoke(client)));
            FSharpAsync.Start(ExtraTopLevelOperators.DefaultAsyncBuilder.TryWith(check, FSharpFunc<Exception, FSharpAsync<Unit>>.FromConverter(AsyncHelpers.ReportErrorMessageAsync)), null);
        }
    }

    /// <summary>
    /// The start of the service process (-d): a host that runs WelsaRenService until it is stopped.
    /// </summary>
    internal static class Daemon
    {
        internal static int daemon(string[] args)
        {
            // -d --tests <peer id>: the service runs the self-test against that peer once it starts.
            foreach (EtoApp.App.Args arg in new Argu.ArgumentParser<EtoApp.App.Args>(null, null, null, null, null).Parse(FSharpOption<string[]>.Some(args), null, null, null, null).GetAllResults(null))
            {
                if (arg is EtoApp.App.Args.Tests tests)
                {
                    ServiceHelper.runTests = FSharpOption<string>.Some(tests.Item);
                }
            }
            IHost host = Host.CreateDefaultBuilder()
                .ConfigureServices(services => services.AddHostedService<WelsaRenService>())
                .Build();
            host.Run();
            return 0;
        }
    }
}
