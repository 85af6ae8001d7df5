using System;
using System.Threading;
using Library.Eto;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using WelsaRen;
using static Pages.Settings.Types;
using Cmd = Microsoft.FSharp.Collections.FSharpList<Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.FSharpFunc<Pages.Settings.Types.Msg, Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Core.Unit>>;
using MountedFileSystemInfo = WelsaRen.Dependencies.MountedFileSystemInfo;

namespace Pages.Settings
{
    public static partial class State
    {
        /// <summary>
        /// The page as the sidebar opens it: a first run (no download folder chosen yet) is setup
        /// step 0, which shows the welcome.
        /// </summary>
        public static Tuple<Model, Cmd> init() =>
            Initialize(Helper.coreClient.Model.ddl.Storage.Get.Invoke("DownloadPath") == null ? FSharpOption<int>.Some(0) : FSharpOption<int>.None);

        public static Tuple<Model, Cmd> update(Msg msg, Model model)
        {
            Model m = model;
            CoreTypes.StringStorage storage = Helper.coreClient.Model.ddl.Storage;
            switch (msg)
            {
                case Msg.ShowErrorMessage error:
                    return new Tuple<Model, Cmd>(
                        new Model(m.Name, m.DownloadPath, m.Drives, m.jct, m.NewPassword, m.NewPasswordConfirm, m.Invite, false, m.UseNative, m.Setup, m.DevSettings, m.DevSettingsServer, m.DevSettingsChunkSize),
                        One(new ShowMessageCmd(error.Item)));
                case Msg.Loaded loaded:
                    // A folder picked while the load ran stays.
                    return Done(new Model(m.Name, m.DownloadPath != "" ? m.DownloadPath : loaded.Item2 ?? "", loaded.Item1, m.jct, m.NewPassword, m.NewPasswordConfirm, m.Invite, false, m.UseNative, m.Setup, m.DevSettings, m.DevSettingsServer, m.DevSettingsChunkSize));
                case Msg.NameChanged name:
                    // The core stores the name and shows it to the other devices.
                    return new Tuple<Model, Cmd>(
                        new Model(name.Item, m.DownloadPath, m.Drives, m.jct, m.NewPassword, m.NewPasswordConfirm, m.Invite, m.IsBusy, m.UseNative, m.Setup, m.DevSettings, m.DevSettingsServer, m.DevSettingsChunkSize),
                        One(new SetNameCmd(name.Item)));
                case Msg.SetTheme theme:
                    FSharpFunc<string, string>.InvokeFast(storage.Set, "Theme", theme.Item.ToString());
                    Helper.currentTheme = Helper.themeColors(theme.Item);
                    return Done(new Model(m.Name, m.DownloadPath, m.Drives, theme.Item, m.NewPassword, m.NewPasswordConfirm, m.Invite, m.IsBusy, m.UseNative, m.Setup, m.DevSettings, m.DevSettingsServer, m.DevSettingsChunkSize));
                case Msg.DownloadFolderPicked picked:
                    // A cancelled picker changes nothing; a folder becomes the download folder,
                    // which the download client mounts again.
                    if (picked.Item == null)
                        return Done(m);
                    FSharpFunc<string, string>.InvokeFast(storage.Set, "DownloadPath", picked.Item.Value);
                    return new Tuple<Model, Cmd>(
                        new Model(m.Name, picked.Item.Value, m.Drives, m.jct, m.NewPassword, m.NewPasswordConfirm, m.Invite, m.IsBusy, m.UseNative, m.Setup, m.DevSettings, m.DevSettingsServer, m.DevSettingsChunkSize),
                        One(SaveDownloadsCmd.Instance));
                case Msg.RemoveDrive drive:
                    // The drive is taken out of the stored drives and out of the virtual file
                    // system, and the list is loaded anew (the core mounts the others again).
                    return new Tuple<Model, Cmd>(
                        new Model(m.Name, m.DownloadPath, m.Drives, m.jct, m.NewPassword, m.NewPasswordConfirm, m.Invite, true, m.UseNative, m.Setup, m.DevSettings, m.DevSettingsServer, m.DevSettingsChunkSize),
                        FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>.Cons(new RemoveDriveCmd(drive.Item), Load()));
                case Msg.UseNativeChanged useNative:
                    FSharpFunc<string, string>.InvokeFast(storage.Set, "UseNative", useNative.Item.ToString());
                    return Done(new Model(m.Name, m.DownloadPath, m.Drives, m.jct, m.NewPassword, m.NewPasswordConfirm, m.Invite, m.IsBusy, useNative.Item, m.Setup, m.DevSettings, m.DevSettingsServer, m.DevSettingsChunkSize));
                case Msg.DevSettingsChanged devSettings:
                    FSharpFunc<string, string>.InvokeFast(storage.Set, "DevSettings", devSettings.Item.ToString());
                    return Done(new Model(m.Name, m.DownloadPath, m.Drives, m.jct, m.NewPassword, m.NewPasswordConfirm, m.Invite, m.IsBusy, m.UseNative, m.Setup, devSettings.Item, m.DevSettingsServer, m.DevSettingsChunkSize));
                case Msg.DevSettingsServerChanged server:
                    FSharpFunc<string, string>.InvokeFast(storage.Set, "DevSettingsServer", server.Item);
                    return Done(new Model(m.Name, m.DownloadPath, m.Drives, m.jct, m.NewPassword, m.NewPasswordConfirm, m.Invite, m.IsBusy, m.UseNative, m.Setup, m.DevSettings, server.Item, m.DevSettingsChunkSize));
                case Msg.DevSettingsChunkSizeChanged chunkSize:
                    // Only a number is stored; other text leaves the size as it was.
                    if (!long.TryParse(chunkSize.Item, out long size))
                        return Done(m);
                    FSharpFunc<string, string>.InvokeFast(storage.Set, "DevSettingsChunkSize", size.ToString());
                    return Done(new Model(m.Name, m.DownloadPath, m.Drives, m.jct, m.NewPassword, m.NewPasswordConfirm, m.Invite, m.IsBusy, m.UseNative, m.Setup, m.DevSettings, m.DevSettingsServer, size));
                default: // PickDownloadFolder
                    return new Tuple<Model, Cmd>(m, Fabulous.Cmd.ofAsyncMsg(
                        ExtraTopLevelOperators.DefaultAsyncBuilder.Bind(Helper.uiDependencies.pickFolder.Invoke(null), FolderPicked.Instance)));
            }
        }

        private static Tuple<Model, Cmd> Done(Model model) => new Tuple<Model, Cmd>(model, Cmd.Empty);

        private static Cmd One(FSharpFunc<FSharpFunc<Msg, Unit>, Unit> effect) => FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>.Cons(effect, Cmd.Empty);

        /// <summary>Loads the drives and the download folder as Initialize does.</summary>
        private static Cmd Load() =>
            Fabulous.Cmd.ofAsyncMsg(FSharpAsync.FromContinuations<Msg>(new CommandRunner(Msg.NewShowErrorMessage("Something went wrong, please try again later"),
                ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Msg>(LoadDrives.Instance))));

        internal sealed partial class CommandRunner
        {
            public Msg defaultCmd;
            public FSharpAsync<Msg> aCmd;

            internal CommandRunner(Msg defaultCmd, FSharpAsync<Msg> aCmd)
            {
                this.defaultCmd = defaultCmd;
                this.aCmd = aCmd;
            }
        }

        /// <summary>The command's work on a thread of its own; a failure gives defaultCmd.</summary>
        internal sealed class DeferredCmd : FSharpFunc<Unit, FSharpAsync<Msg>>
        {
            public Msg defaultCmd;
            public FSharpAsync<Msg> aCmd;

            internal DeferredCmd(Msg defaultCmd, FSharpAsync<Msg> aCmd)
            {
                this.defaultCmd = defaultCmd;
                this.aCmd = aCmd;
            }

            public override FSharpAsync<Msg> Invoke(Unit unitVar) =>
                ExtraTopLevelOperators.DefaultAsyncBuilder.Bind(FSharpAsync.SwitchToNewThread(), new TryCmd(defaultCmd, aCmd));
        }

        internal sealed class TryCmd : FSharpFunc<Unit, FSharpAsync<Msg>>
        {
            public Msg defaultCmd;
            public FSharpAsync<Msg> aCmd;

            internal TryCmd(Msg defaultCmd, FSharpAsync<Msg> aCmd)
            {
                this.defaultCmd = defaultCmd;
                this.aCmd = aCmd;
            }

            public override FSharpAsync<Msg> Invoke(Unit unitVar) =>
                ExtraTopLevelOperators.DefaultAsyncBuilder.TryWith(aCmd, new DefaultOnError(defaultCmd));
        }

        internal sealed class DefaultOnError : FSharpFunc<Exception, FSharpAsync<Msg>>
        {
            public Msg defaultCmd;

            internal DefaultOnError(Msg defaultCmd)
            {
                this.defaultCmd = defaultCmd;
            }

            public override FSharpAsync<Msg> Invoke(Exception exn) => ExtraTopLevelOperators.DefaultAsyncBuilder.Return(defaultCmd);
        }

        /// <summary>
        /// Races the command against 30 s: whichever ends first gives the message (the command's
        /// own, or defaultCmd when it fails or takes longer), the other is cancelled.
        /// </summary>
        internal sealed class CmdWorkflow : FSharpFunc<Unit, FSharpAsync<Unit>>
        {
            public Msg defaultCmd;
            public FSharpFunc<Msg, Unit> completed;
            public CancellationTokenSource cancelTimeout;
            public CancellationTokenSource cancelRequest;
            public FSharpAsync<Msg> request;

            internal CmdWorkflow(Msg defaultCmd, FSharpFunc<Msg, Unit> completed, CancellationTokenSource cancelTimeout, CancellationTokenSource cancelRequest, FSharpAsync<Msg> request)
            {
                this.defaultCmd = defaultCmd;
                this.completed = completed;
                this.cancelTimeout = cancelTimeout;
                this.cancelRequest = cancelRequest;
                this.request = request;
            }

            public override FSharpAsync<Unit> Invoke(Unit unitVar)
            {
                FSharpAsyncBuilder async = ExtraTopLevelOperators.DefaultAsyncBuilder;
                FSharpAsync.Start(async.Bind(FSharpAsync.Sleep(30_000), new TimedOut(this)), FSharpOption<CancellationToken>.Some(cancelTimeout.Token));
                return async.TryWith(async.Bind(request, new Answered(this)), new Failed(this));
            }

            /// <summary>The first answer wins: it cancels the other side and is dispatched.</summary>
            internal FSharpAsync<Unit> Finish(CancellationTokenSource mine, CancellationTokenSource other, Msg msg)
            {
                if (!mine.IsCancellationRequested)
                {
                    other.Cancel();
                    completed.Invoke(msg);
                }
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
            }
        }

        internal sealed class TimedOut : FSharpFunc<Unit, FSharpAsync<Unit>>
        {
            public CmdWorkflow workflow;

            internal TimedOut(CmdWorkflow workflow)
            {
                this.workflow = workflow;
            }

            public override FSharpAsync<Unit> Invoke(Unit unitVar) => workflow.Finish(workflow.cancelTimeout, workflow.cancelRequest, workflow.defaultCmd);
        }

        internal sealed class Answered : FSharpFunc<Msg, FSharpAsync<Unit>>
        {
            public CmdWorkflow workflow;

            internal Answered(CmdWorkflow workflow)
            {
                this.workflow = workflow;
            }

            public override FSharpAsync<Unit> Invoke(Msg msg) => workflow.Finish(workflow.cancelRequest, workflow.cancelTimeout, msg);
        }

        internal sealed class Failed : FSharpFunc<Exception, FSharpAsync<Unit>>
        {
            public CmdWorkflow workflow;

            internal Failed(CmdWorkflow workflow)
            {
                this.workflow = workflow;
            }

            public override FSharpAsync<Unit> Invoke(Exception exn) => workflow.Finish(workflow.cancelRequest, workflow.cancelTimeout, workflow.defaultCmd);
        }

        /// <summary>
        /// Loads the drives of this device (the mounted file systems of the stored drives) and the
        /// download folder. The core mounts the drives on UpdateMYFS: it is asked to, and they are
        /// read once it did.
        /// </summary>
        internal sealed class LoadDrives : FSharpFunc<Unit, FSharpAsync<Msg>>
        {
            internal static readonly LoadDrives Instance = new LoadDrives();

            internal LoadDrives()
            {
            }

            public override FSharpAsync<Msg> Invoke(Unit unitVar)
            {
                var mounted = new System.Threading.Tasks.TaskCompletionSource<bool>();
                IDisposable watch = CommonExtensions.SubscribeToObservable(Helper.coreClient.Events, new MountsUpdated(mounted));
                Helper.coreClient.Dispatch(CoreTypes.CoreMsg.UpdateMYFS);
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Bind(FSharpAsync.AwaitTask(mounted.Task), new ReadDrives(watch));
            }
        }

        internal sealed class MountsUpdated : FSharpFunc<Tuple<CoreTypes.CoreModel, CoreTypes.CoreModel, CoreTypes.CoreMsg>, Unit>
        {
            public System.Threading.Tasks.TaskCompletionSource<bool> mounted;

            internal MountsUpdated(System.Threading.Tasks.TaskCompletionSource<bool> mounted)
            {
                this.mounted = mounted;
            }

            public override Unit Invoke(Tuple<CoreTypes.CoreModel, CoreTypes.CoreModel, CoreTypes.CoreMsg> change)
            {
                if (change.Item3.IsUpdateMYFS)
                    mounted.TrySetResult(true);
                return null;
            }
        }

        internal sealed class ReadDrives : FSharpFunc<bool, FSharpAsync<Msg>>
        {
            public IDisposable watch;

            internal ReadDrives(IDisposable watch)
            {
                this.watch = watch;
            }

            public override FSharpAsync<Msg> Invoke(bool mounted)
            {
                watch.Dispose();
                CoreTypes.CoreModel core = Helper.coreClient.Model;
                FSharpSet<string> drives = core.ddl.Storage.GetDrives();
                var infos = new System.Collections.Generic.List<MountedFileSystemInfo>();
                foreach (System.Collections.Generic.KeyValuePair<string, MountedFileSystemInfo> entry in core.dds.MountedFileSystems())
                    if (drives.Contains(entry.Value.NativePath))
                        infos.Add(entry.Value);
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Return(Msg.NewLoaded(infos.ToArray(), core.ddl.Storage.Get.Invoke("DownloadPath")));
            }
        }

        /// <summary>The folder picked, as DownloadFolderPicked.</summary>
        internal sealed class FolderPicked : FSharpFunc<FSharpOption<string>, FSharpAsync<Msg>>
        {
            internal static readonly FolderPicked Instance = new FolderPicked();

            internal FolderPicked()
            {
            }

            public override FSharpAsync<Msg> Invoke(FSharpOption<string> folder) => ExtraTopLevelOperators.DefaultAsyncBuilder.Return(Msg.NewDownloadFolderPicked(folder));
        }

        /// <summary>Shows the text in a message box; sends no message.</summary>
        internal sealed class ShowMessageCmd : FSharpFunc<FSharpFunc<Msg, Unit>, Unit>
        {
            public string text;

            internal ShowMessageCmd(string text)
            {
                this.text = text;
            }

            public override Unit Invoke(FSharpFunc<Msg, Unit> dispatch) => Helper.uiDependencies.showMessage.Invoke(text);
        }

        /// <summary>Gives the core the device's new name.</summary>
        internal sealed class SetNameCmd : FSharpFunc<FSharpFunc<Msg, Unit>, Unit>
        {
            public string name;

            internal SetNameCmd(string name)
            {
                this.name = name;
            }

            public override Unit Invoke(FSharpFunc<Msg, Unit> dispatch)
            {
                Helper.coreClient.Dispatch(CoreTypes.CoreMsg.NewName(name));
                return null;
            }
        }

        /// <summary>Tells the download client that the download folder changed.</summary>
        internal sealed class SaveDownloadsCmd : FSharpFunc<FSharpFunc<Msg, Unit>, Unit>
        {
            internal static readonly SaveDownloadsCmd Instance = new SaveDownloadsCmd();

            internal SaveDownloadsCmd()
            {
            }

            public override Unit Invoke(FSharpFunc<Msg, Unit> dispatch)
            {
                Helper.dmClient.Dispatch(Services.DownloadManager.Types.Msg.SaveDownloads);
                return null;
            }
        }

        internal sealed class RemoveDriveCmd : FSharpFunc<FSharpFunc<Msg, Unit>, Unit>
        {
            public MountedFileSystemInfo drive;

            internal RemoveDriveCmd(MountedFileSystemInfo drive)
            {
                this.drive = drive;
            }

            public override Unit Invoke(FSharpFunc<Msg, Unit> dispatch)
            {
                // Every drive of this device is unmounted, as where the others go depends on how
                // many there are; the load that follows has the core mount the rest again.
                CoreTypes.CoreModel core = Helper.coreClient.Model;
                FSharpSet<string> drives = core.ddl.Storage.GetDrives();
                foreach (System.Collections.Generic.KeyValuePair<string, MountedFileSystemInfo> entry in core.dds.MountedFileSystems())
                    if (drives.Contains(entry.Value.NativePath))
                        core.dds.UnMount(entry.Key);
                core.ddl.Storage.SetDrives(drives.Remove(drive.NativePath));
                return null;
            }
        }
    }
}
