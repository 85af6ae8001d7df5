/*
 * Builds the service's self-update workflow as a chain of F# async closures.
 * UpdateAvailabilityCheck receives the remote latest version and deletes the temp directory
 * recorded by an earlier update. It then runs UpdateCheckStep, which decides whether to update,
 * records the attempt in storage and downloads the update zip. ExtractUpdateStep unpacks the zip,
 * copies the platform's updater script into the same temp directory, and UpdaterLaunchStep starts
 * that script with the service path. On Linux the app waits for the script to exit and then stops
 * itself through ScriptDoneExit. The Bind and Sequential step classes only link one async to the
 * next through AsyncPrimitives.Bind.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Threading;
using static WelsaRen.CoreTypes;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Service;

namespace AsyncInterop;

internal static partial class AsyncHelpers {
    internal sealed partial class ScriptDoneExit : FSharpFunc<Unit, FSharpAsync<Unit>> {
        /// <summary>
        /// Last continuation of the Linux update path: it stops the hosted application, then
        /// returns an empty async so the bind chain completes.
        /// </summary>
        public override FSharpAsync<Unit> Invoke(Unit unitVar) {
            Console.Out.WriteLine("Script done, exiting app");
            this.@this.hostedLifetime.StopApplication();
            return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
        }
    }

    /// <summary>
    /// Activation body that runs computation and passes its unit result to binder.
    /// UpdaterLaunchStep uses it to wait for the updater process and then run ScriptDoneExit.
    /// </summary>
    [Serializable]
    internal sealed class AsyncBindStep : FSharpFunc<AsyncActivation<Unit>, AsyncReturn> {
        public FSharpAsync<Unit> computation;
        public FSharpFunc<Unit, FSharpAsync<Unit>> binder;

        internal AsyncBindStep(FSharpAsync<Unit> computation, FSharpFunc<Unit, FSharpAsync<Unit>> binder) {
            this.computation = computation;
            this.binder = binder;
        }

        public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt) {
            return AsyncPrimitives.Bind<Unit, Unit>(ctxt, computation, binder);
        }
    }

    [Serializable]
    internal sealed partial class UpdaterLaunchStep : FSharpFunc<Unit, FSharpAsync<Unit>> {
        public WelsaRenService @this;
        public string servicePath;
        public DirectoryInfo tmpDir;
        public string updaterScriptTmpPath;

        /// <summary>
        /// Starts the copied script directly, with no shell and no window. The working directory is
        /// tmpDir, so any relative path the script uses resolves inside that directory.
        /// </summary>
        public override FSharpAsync<Unit> Invoke(Unit unitVar) {
            var procInfo = new Process();

            procInfo.StartInfo.UseShellExecute = false;
            procInfo.StartInfo.CreateNoWindow = true;
            procInfo.StartInfo.WorkingDirectory = tmpDir.FullName;
            procInfo.StartInfo.FileName = updaterScriptTmpPath;
            // ArgumentList passes servicePath as one argument, so spaces in the path do not split
            // it.
            procInfo.StartInfo.ArgumentList.Add(servicePath);

            Console.Out.WriteLine("Starting");
            procInfo.Start();
            Console.Out.WriteLine("Started");
            // Only Linux awaits the process exit and then stops the app. On Windows and macOS the
            // async completes right after Start and the app keeps running.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux)) {
                FSharpAsync<Unit> part1 = FSharpAsync.AwaitTask(procInfo.WaitForExitAsync(CancellationToken.None));
                return AsyncPrimitives.MakeAsync<Unit>(new AsyncBindStep(part1, new ScriptDoneExit(this.@this)));
            }
            return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
        }
    }

    /// <summary>
    /// Ignores its unit input and returns the async it was built with; it serves as the second half
    /// of a sequence.
    /// </summary>
    [Serializable]
    internal sealed class ReturnComputation2 : FSharpFunc<Unit, FSharpAsync<Unit>> {
        public FSharpAsync<Unit> computation2;

        internal ReturnComputation2(FSharpAsync<Unit> computation2) {
            this.computation2 = computation2;
        }

        public override FSharpAsync<Unit> Invoke(Unit unitVar) {
            return computation2;
        }
    }

    /// <summary>
    /// Runs computation1, then the async that part2 returns. ExtractUpdateStep uses it to run the
    /// delayed launch.
    /// </summary>
    [Serializable]
    internal sealed class SequentialStep : FSharpFunc<AsyncActivation<Unit>, AsyncReturn> {
        public FSharpAsync<Unit> computation1;
        public FSharpFunc<Unit, FSharpAsync<Unit>> part2;

        internal SequentialStep(FSharpAsync<Unit> computation1, FSharpFunc<Unit, FSharpAsync<Unit>> part2) {
            this.computation1 = computation1;
            this.part2 = part2;
        }

        public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt) {
            return AsyncPrimitives.Bind<Unit, Unit>(ctxt, computation1, part2);
        }
    }

    [Serializable]
    internal sealed partial class ExtractUpdateStep : FSharpFunc<Stream, FSharpAsync<Unit>> {
        public WelsaRenService @this;
        public string servicePath;
        public DirectoryInfo tmpDir;

        /// <summary>
        /// Receives the HTTP response stream and copies it synchronously into latestService.zip.
        /// </summary>
        public override FSharpAsync<Unit> Invoke(Stream zipUrlStream) {
            var updateZipFile = Path.Combine(tmpDir.FullName, "latestService.zip");
            var unzippedNewVersion = Directory.CreateDirectory(Path.Combine(tmpDir.FullName, "latestService"));
            var fs = File.Create(updateZipFile);
            zipUrlStream.CopyTo(fs);
            // The file is flushed and disposed before ExtractToDirectory opens it by path, so the
            // archive on disk is complete and no longer held open.
            fs.Flush();
            fs.Dispose();
            zipUrlStream.Dispose();
            // With overwrite set to true, files that already exist in latestService are replaced
            // instead of causing an exception.
            ZipFile.ExtractToDirectory(updateZipFile, unzippedNewVersion.FullName, true);

            // Windows gets updater.bat; every other platform gets updater.sh.
            var scriptExtension = RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? "bat" : "sh";
            var updaterScriptName = $"updater.{scriptExtension}";
            // On macOS, servicePath is treated as a bundle root. For example,
            // "/Applications/X.app" resolves to
            // "/Applications/X.app/Contents/Resources/updater.sh".
            var originalScriptLocation = RuntimeInformation.IsOSPlatform(OSPlatform.OSX)
                ? Path.Combine(servicePath, "Contents/Resources", updaterScriptName)
                : Path.Combine(servicePath, updaterScriptName);

            var updaterScriptTmpFileName = Path.Combine(tmpDir.FullName, updaterScriptName);
            // The script runs from the temp copy, not from servicePath. tmpDir is a fresh GUID
            // directory, so the non-overwriting Copy finds no existing file.
            File.Copy(originalScriptLocation, updaterScriptTmpFileName);
            Console.Out.WriteLine($"Temp Location: {updaterScriptTmpFileName}");
            // MakeExecutable is applied only off Windows, before the script is started as the
            // process FileName.
            if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows)) {
                MakeExecutable(updaterScriptTmpFileName);
            }

            // part1 is an empty async. Delay holds off the process start until the sequence
            // actually runs.
            FSharpAsync<Unit> part1 = ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
            FSharpAsync<Unit> launch = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>(
                new UpdaterLaunchStep(this.@this, servicePath, tmpDir, updaterScriptTmpFileName));
            return AsyncPrimitives.MakeAsync<Unit>(new SequentialStep(part1, new ReturnComputation2(launch)));
        }
    }

    /// <summary>
    /// Awaits the download stream and hands it to the binder, which is an ExtractUpdateStep in
    /// UpdateCheckStep.
    /// </summary>
    [Serializable]
    internal sealed class DownloadStreamBind : FSharpFunc<AsyncActivation<Unit>, AsyncReturn> {
        public FSharpAsync<Stream> computation;
        public FSharpFunc<Stream, FSharpAsync<Unit>> binder;

        internal DownloadStreamBind(FSharpAsync<Stream> computation, FSharpFunc<Stream, FSharpAsync<Unit>> binder) {
            this.computation = computation;
            this.binder = binder;
        }

        public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt) {
            return AsyncPrimitives.Bind<Unit, Stream>(ctxt, computation, binder);
        }
    }

    [Serializable]
    internal sealed partial class UpdateCheckStep : FSharpFunc<Unit, FSharpAsync<Unit>> {
        public WelsaRenService @this;
        public StringStorage storage;
        public string servicePath;
        public string zipUrl;
        public HttpClient client;
        public string latestVersion;
        public string currentVersion;

        /// <summary>
        /// An update proceeds only when the versions differ and either the stored LastUpdate is a
        /// different version or the last attempt was more than a day ago. For example, with latest
        /// "B" and current "A": if LastUpdate is "B" and was written 3 hours ago, the update is
        /// skipped; if it was written 25 hours ago, it is retried.
        /// </summary>
        public override FSharpAsync<Unit> Invoke(Unit unitVar) {
            if (!string.Equals(latestVersion, currentVersion)) {
                var lastUpdate = storage.Get.Invoke("LastUpdate");
                // When LastUpdateOn is missing or not a number, the value becomes
                // DateTime.MinValue, so the one-day test always passes.
                var lastUpdateOn = long.TryParse(storage.Get.Invoke("LastUpdateOn"), out var ticks)
                    ? new DateTime(ticks)
                    : DateTime.MinValue;
                if (!string.Equals(lastUpdate, latestVersion) || DateTime.Compare(lastUpdateOn.AddDays(1.0), DateTime.Now) < 0) {
                    // The attempt is recorded before the download starts. A failed download still
                    // counts, so the same version is not tried again for a day.
                    FSharpFunc<string, string>.InvokeFast<Unit>(storage.Set, "LastUpdate", latestVersion);
                    FSharpFunc<string, string>.InvokeFast<Unit>(storage.Set, "LastUpdateOn", DateTime.Now.Ticks.ToString());
                    // A GUID name under the system temp path gives a new, unique directory.
                    // Storing it as LastUpdatePath lets the next run's cleanup find it.
                    var tmpDir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()));
                    FSharpFunc<string, string>.InvokeFast<Unit>(storage.Set, "LastUpdatePath", tmpDir.FullName);

                    // The GET request starts when this delayed body runs, not when the workflow is
                    // built.
                    FSharpAsync<Stream> zipUrlStream = FSharpAsync.AwaitTask(client.GetStreamAsync(zipUrl));
                    return AsyncPrimitives.MakeAsync<Unit>(
                        new DownloadStreamBind(zipUrlStream, new ExtractUpdateStep(this.@this, servicePath, tmpDir)));
                }
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
            }
            return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
        }
    }

    /// <summary>
    /// Same role as ReturnComputation2: it returns the stored computation2 for the sequence that
    /// UpdateAvailabilityCheck builds.
    /// </summary>
    [Serializable]
    internal sealed class ReturnSecondComputation : FSharpFunc<Unit, FSharpAsync<Unit>> {
        public FSharpAsync<Unit> computation2;

        internal ReturnSecondComputation(FSharpAsync<Unit> computation2) {
            this.computation2 = computation2;
        }

        public override FSharpAsync<Unit> Invoke(Unit unitVar) {
            return computation2;
        }
    }

    /// <summary>
    /// Runs the cleanup async first and then the update check that part2 yields.
    /// </summary>
    [Serializable]
    internal sealed class SequentialStepTwo : FSharpFunc<AsyncActivation<Unit>, AsyncReturn> {
        public FSharpAsync<Unit> computation1;
        public FSharpFunc<Unit, FSharpAsync<Unit>> part2;

        internal SequentialStepTwo(FSharpAsync<Unit> computation1, FSharpFunc<Unit, FSharpAsync<Unit>> part2) {
            this.computation1 = computation1;
            this.part2 = part2;
        }

        public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt) {
            return AsyncPrimitives.Bind<Unit, Unit>(ctxt, computation1, part2);
        }
    }

    [Serializable]
    internal sealed partial class UpdateAvailabilityCheck : FSharpFunc<string, FSharpAsync<Unit>> {
        public WelsaRenService @this;
        public StringStorage storage;
        public string servicePath;
        public string zipUrl;
        public HttpClient client;

        /// <summary>
        /// Both version strings pass through their character filters before comparison, so the
        /// values logged here are the values UpdateCheckStep compares.
        /// </summary>
        public override FSharpAsync<Unit> Invoke(string latestVersion) {
            var filteredLatest = new string(ArrayModule.Filter<char>(PathCharPredicate.Instance, latestVersion.ToCharArray()));
            var currentVersion = new string(ArrayModule.Filter<char>(CurrentVersionCharFilter.Instance, "1.1.20231010".ToCharArray()));
            Console.Out.WriteLine($"Current Version: {currentVersion}");
            Console.Out.WriteLine($"Latest Version: {filteredLatest}");

            var updateDirCleanup = storage.Get.Invoke("LastUpdatePath");
            FSharpAsync<Unit> cleanup;
            // Cleanup happens only when the stored path is non-empty, starts with the current temp
            // path, and still exists. Any other stored value is ignored and "No previous update"
            // is printed.
            if (!string.IsNullOrEmpty(updateDirCleanup) && updateDirCleanup.StartsWith(Path.GetTempPath()) && Directory.Exists(updateDirCleanup)) {
                FSharpAsync<Unit> cleanupBody = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>(
                    new ClearLastUpdateWorkflow(storage, updateDirCleanup));
                // The cleanup body is delayed and wrapped by CleanupTryWithActivation before it is
                // sequenced.
                cleanup = AsyncPrimitives.MakeAsync<Unit>(new CleanupTryWithActivation(cleanupBody));
            } else {
                Console.Out.WriteLine("No previous update");
                cleanup = ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
            }

            FSharpAsync<Unit> updateCheck = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>(
                new UpdateCheckStep(this.@this, storage, servicePath, zipUrl, client, filteredLatest, currentVersion));
            // Cleanup runs before the update check, so the previous LastUpdatePath is dealt with
            // before UpdateCheckStep may overwrite it with a new directory.
            return AsyncPrimitives.MakeAsync<Unit>(new SequentialStepTwo(cleanup, new ReturnSecondComputation(updateCheck)));
        }
    }

    /// <summary>
    /// Awaits a string result and passes it to a binder from string to async, which is the shape of
    /// UpdateAvailabilityCheck.
    /// </summary>
    [Serializable]
    internal sealed class LatestVersionBind : FSharpFunc<AsyncActivation<Unit>, AsyncReturn> {
        public FSharpAsync<string> computation;
        public FSharpFunc<string, FSharpAsync<Unit>> binder;

        internal LatestVersionBind(FSharpAsync<string> computation, FSharpFunc<string, FSharpAsync<Unit>> binder) {
            this.computation = computation;
            this.binder = binder;
        }

        public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt) {
            return AsyncPrimitives.Bind<Unit, string>(ctxt, computation, binder);
        }
    }

    [Serializable]
    internal sealed partial class RemoteVersionFetch : FSharpFunc<HttpClient, FSharpAsync<Unit>> {
        /// <summary>
        /// Holds apiEndpoint together with the service, storage, path and zip URL that later steps
        /// such as UpdateAvailabilityCheck receive.
        /// </summary>
        public WelsaRenService @this;
        public StringStorage storage;
        public string apiEndpoint;
        public string servicePath;
        public string zipUrl;
    }
}
