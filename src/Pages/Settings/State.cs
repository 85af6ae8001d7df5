/*
 * Builds the settings page's starting state from stored values, optionally resetting router
 * history first, and hands back one command for the caller to run. The command wraps deferred
 * drive loading, along with a prepared error message, in an async built from continuations, so the
 * model is returned before any drive work runs.
 */
using static WelsaRen.CoreTypes;

using Fabulous;

using Feliz;

using FSharp.Control;

using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;

using System;
using Library.Eto;

using static Pages.Settings.Types;

namespace Pages.Settings;

public static partial class State
{
    public static Tuple<Types.Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>> Initialize(
      FSharpOption<int> setup)
    {
        // A null option is F# None, so history is reset only when setup is Some 0, leaving a
        // single entry of the current URL with no query pairs.
        if (setup != null && setup.Value == 0)
        {
            Router.urlHistory = FSharpList<Tuple<FSharpList<string>, FSharpList<Tuple<string, string>>>>.Cons(
              new Tuple<FSharpList<string>, FSharpList<Tuple<string, string>>>(Router.currentUrl(), FSharpList<Tuple<string, string>>.Empty),
              FSharpList<Tuple<FSharpList<string>, FSharpList<Tuple<string, string>>>>.Empty);
        }
        string name = Helper.coreClient.Model.ddl.Storage.Get.Invoke("Name");
        string downloadPath = "";
        WelsaRen.Dependencies.MountedFileSystemInfo[] drives = Array.Empty<WelsaRen.Dependencies.MountedFileSystemInfo>();
        Theme theme = Helper.coreClient.Model.ddl.Storage.GetTheme();
        string newPassword = "";
        string newPasswordConfirm = "";
        string invite = "";
        bool isBusy = true;
        // The stored text must equal "True" exactly (bool.ToString casing), so "true" or a missing
        // value gives false.
        bool useNative = string.Equals(Helper.coreClient.Model.ddl.Storage.Get.Invoke("UseNative"), true.ToString());
        bool devSettings = string.Equals(Helper.coreClient.Model.ddl.Storage.Get.Invoke("DevSettings"), true.ToString());
        string devSettingsServer = Helper.coreClient.Model.ddl.Storage.Get.Invoke("DevSettingsServer");
        long result;
        // Missing or unparsable text, such as "abc", falls back to the configured default chunk
        // size.
        long devSettingsChunkSize = long.TryParse(Helper.coreClient.Model.ddl.Storage.Get.Invoke("DevSettingsChunkSize"), out result) ? result : WelsaRen.Config.chunkSize;
        Types.Model model = new Types.Model(name, downloadPath, drives, theme, newPassword, newPasswordConfirm, invite, isBusy, useNative, setup, devSettings,
          devSettingsServer, devSettingsChunkSize);
        Msg error = Msg.NewShowErrorMessage("Something went wrong, please try again later");
        // Delay defers LoadDrives until the async is started, not during Initialize.
        FSharpAsync<Msg> loadDrives = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Msg>(LoadDrives.Instance);
        return new Tuple<Types.Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>>(model,
          Cmd.ofAsyncMsg(FSharpAsync.FromContinuations<Msg>(
            new CommandRunner(error, loadDrives))));
    }
}
