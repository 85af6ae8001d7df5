using System;
using System.Linq;
using System.Threading.Tasks;
using FSharp.Control;
using Library.Eto;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Shared;
using WelsaRen;
using static Pages.Files.Types;
using Cmd = Microsoft.FSharp.Collections.FSharpList<Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.FSharpFunc<Pages.Files.Types.Msg, Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Core.Unit>>;
using Entry = System.Tuple<string, Shared.EntryMetadata>;
using ShareCmd = Microsoft.FSharp.Collections.FSharpList<Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.FSharpFunc<Widgets.Share.Types.Msg, Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Core.Unit>>;

namespace Pages.Files
{
    public static class State
    {
        /// <summary>The top of the core's file system, listed once the core has mounted its devices and shares.</summary>
        public static Tuple<Model, Cmd> init() =>
            new Tuple<Model, Cmd>(new Model("/", Array.Empty<Entry>(), true, Array.Empty<string>(), null), One(new ListCmd("/", true)));

        public static Tuple<Model, Cmd> update(Msg msg, Model model)
        {
            Model m = model;
            switch (msg)
            {
                case Msg.OpenFolder open:
                    return new Tuple<Model, Cmd>(new Model(open.Item, Array.Empty<Entry>(), true, Array.Empty<string>(), null), One(new ListCmd(open.Item, false)));
                case Msg.EntriesLoaded loaded:
                    // A listing of a folder left meanwhile is dropped.
                    return Done(loaded.Item1 == m.Path ? new Model(m.Path, loaded.Item2, false, Array.Empty<string>(), m.Share) : m);
                case Msg.Failed failed:
                    return Done(new Model(m.Path, m.Entries, false, new[] { failed.Item }, m.Share));
                case Msg.Download download:
                    return new Tuple<Model, Cmd>(m, One(new DownloadCmd(download.Item)));
                case Msg.Share share:
                    return new Tuple<Model, Cmd>(new Model(m.Path, m.Entries, true, Array.Empty<string>(), m.Share), One(new SharePathCmd(share.Item)));
                case Msg.ShareMade made:
                    return Done(new Model(m.Path, m.Entries, false, Array.Empty<string>(), FSharpOption<Widgets.Share.Types.Model>.Some(made.Item)));
                case Msg.ShareMsg shareMsg:
                    if (shareMsg.Item.Tag == Widgets.Share.Types.Msg.Tags.Close || m.Share == null)
                        return Done(new Model(m.Path, m.Entries, m.Loading, m.InfoMessages, null));
                    Tuple<Widgets.Share.Types.Model, ShareCmd> shared = Widgets.Share.State.update(shareMsg.Item, m.Share.Value);
                    return new Tuple<Model, Cmd>(new Model(m.Path, m.Entries, m.Loading, m.InfoMessages, FSharpOption<Widgets.Share.Types.Model>.Some(shared.Item1)),
                        ListModule.Map(MapShareEffect.Instance, shared.Item2));
                case Msg.Delete delete:
                    return new Tuple<Model, Cmd>(m, One(new DeleteCmd(delete.Item)));
            }
            switch (msg.Tag)
            {
                case Msg.Tags.Refresh:
                    return new Tuple<Model, Cmd>(new Model(m.Path, m.Entries, true, Array.Empty<string>(), m.Share), One(new ListCmd(m.Path, true)));
                case Msg.Tags.Up:
                    return m.Path == "/" ? Done(m) : update(Msg.NewOpenFolder(Config.getParent(m.Path)), m);
                case Msg.Tags.Upload:
                    return new Tuple<Model, Cmd>(m, One(new UploadCmd(m.Path)));
                case Msg.Tags.NewFolder:
                    return new Tuple<Model, Cmd>(m, One(new NewFolderCmd(m.Path)));
                case Msg.Tags.Changed:
                    return new Tuple<Model, Cmd>(new Model(m.Path, m.Entries, true, Array.Empty<string>(), m.Share), One(new ListCmd(m.Path, false)));
                default: // OpenFile: the app shows the preview
                    return Done(m);
            }
        }

        private static Tuple<Model, Cmd> Done(Model model) => new Tuple<Model, Cmd>(model, Cmd.Empty);

        private static Cmd One(FSharpFunc<FSharpFunc<Msg, Unit>, Unit> effect) => FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>.Cons(effect, Cmd.Empty);

        private static CoreTypes.ICoreClient<CoreTypes.CoreModel, CoreTypes.CoreMsg> core => Helper.coreClient;

        /// <summary>The name a path shows as ("/This Device" for this device's own path).</summary>
        internal static string NameOf(string path) => Config.nameFromPath(core.Model.dds.GetMountNormalizedPath(path));

        /// <summary>
        /// Runs the work off the UI thread and sends the message it ends with (none for null); a
        /// failure is sent as Failed with its message.
        /// </summary>
        private static void Run(FSharpFunc<Msg, Unit> dispatch, Func<Task<Msg>> work) =>
            Task.Run(async () =>
            {
                Msg result;
                try
                {
                    result = await work();
                }
                catch (Exception e)
                {
                    result = Msg.NewFailed((e as AggregateException)?.InnerException?.Message ?? e.Message);
                }
                if (result != null)
                    dispatch.Invoke(result);
            });

        private static Task<T> Start<T>(FSharpAsync<T> computation) => FSharpAsync.StartAsTask(computation, null, null);

        /// <summary>
        /// Lists the folder through the core's file system; with refresh the core first looks at
        /// its drives, shares and devices again (UpdateMYFS), and the folder is listed once that
        /// has gone through the core, then again once the core has mounted the shares and devices:
        /// it stores the devices last (DevicesUpdate; a core behind the service sends none, there
        /// the folder is listed again after 10 s).
        /// </summary>
        internal sealed class ListCmd : FSharpFunc<FSharpFunc<Msg, Unit>, Unit>
        {
            public string path;
            public bool refresh;

            internal ListCmd(string path, bool refresh)
            {
                this.path = path;
                this.refresh = refresh;
            }

            public override Unit Invoke(FSharpFunc<Msg, Unit> dispatch)
            {
                Run(dispatch, async () =>
                {
                    Task<Entry[]> List() => Start(AsyncSeq.toArrayAsync(core.Model.dds.EnumerateEntries(path, FSharpOption<int>.Some(100), null, null, null, FSharpOption<bool>.Some(false))));
                    // The core mounts its drives, devices and shares once it is signed in; a
                    // page shown on the sign-in's answer waits for the login token first.
                    while (refresh && core.Model.ddo == null)
                        await Task.Delay(100);
                    if (refresh)
                    {
                        Task mounted = FSharpAsync.StartImmediateAsTask(FSharpAsync.Catch(Event.waitTimeout(FuncConvert.FromFunc<Tuple<CoreTypes.CoreModel, CoreTypes.CoreModel, CoreTypes.CoreMsg>, FSharpOption<Unit>>(change =>
                            change.Item3 is CoreTypes.CoreMsg.AsyncUpdate { Item: CoreState.DevicesUpdate } ? FSharpOption<Unit>.Some(null) : null), 10000, core.Events)), null);
                        await Start(Event.waitForMsgTimeout(10000, FuncConvert.FromAction<CoreTypes.CoreMsg>(core.Dispatch), CoreTypes.CoreMsg.UpdateMYFS, core.Events));
                        dispatch.Invoke(Msg.NewEntriesLoaded(path, await List()));
                        await mounted;
                    }
                    return Msg.NewEntriesLoaded(path, await List());
                });
                return null;
            }
        }

        /// <summary>
        /// Adds the file to the download client, to the download folder of the settings; without
        /// one the user picks it first, and no folder picked downloads nothing.
        /// </summary>
        internal sealed class DownloadCmd : FSharpFunc<FSharpFunc<Msg, Unit>, Unit>
        {
            public string path;

            internal DownloadCmd(string path)
            {
                this.path = path;
            }

            public override Unit Invoke(FSharpFunc<Msg, Unit> dispatch)
            {
                Run(dispatch, async () =>
                {
                    CoreTypes.StringStorage storage = core.Model.ddl.Storage;
                    if (string.IsNullOrEmpty(storage.Get.Invoke("DownloadPath")))
                    {
                        FSharpOption<string> folder = await Start(Helper.uiDependencies.pickFolder.Invoke(null));
                        if (folder == null)
                            return null;
                        FSharpFunc<string, string>.InvokeFast(storage.Set, "DownloadPath", folder.Value);
                        Helper.dmClient.Dispatch(Services.DownloadManager.Types.Msg.SaveDownloads);
                    }
                    Helper.dmClient.Dispatch(Services.DownloadManager.Types.Msg.NewAddDownloadDefault(Services.DownloadManager.Types.FileSource.NewPath(path), NameOf(path)));
                    return null;
                });
                return null;
            }
        }

        /// <summary>
        /// Shares the path. A path of this device becomes a share on the server (CreateShare, with
        /// the entry's metadata) mapped to the path in the core (AddMappedPath); a path of another
        /// of the user's devices is shared by that device, asked through its peer API (SharePath).
        /// </summary>
        internal sealed class SharePathCmd : FSharpFunc<FSharpFunc<Msg, Unit>, Unit>
        {
            public string path;

            internal SharePathCmd(string path)
            {
                this.path = path;
            }

            public override Unit Invoke(FSharpFunc<Msg, Unit> dispatch)
            {
                Run(dispatch, async () =>
                {
                    TokenResult token = core.Model.ddo.Value;
                    string name = NameOf(path);
                    if (path.StartsWith(Config.MY_DEVICES_PATH + "/"))
                    {
                        string onDevice = path.Substring(Config.MY_DEVICES_PATH.Length);
                        Device device = core.Model.ddr[Config.getIdsFromPath(onDevice)[0]];
                        Tuple<string, Guid, FSharpList<ShareMember>> remote = await Start(core.Model.ddg[device.PublicKey].dcc.SharePath.Invoke(onDevice));
                        return Msg.NewShareMade(new Widgets.Share.Types.Model(path, remote.Item2, remote.Item1, remote.Item3));
                    }
                    EntryMetadata metadata = await Start(core.Model.dds.DirectoryExists(path))
                        ? EntryMetadata.Folder
                        : EntryMetadata.NewFile(await Start(core.Model.dds.GetFileMetadata(path)));
                    Tuple<Guid, FSharpList<ShareMember>> share = await Start(CoreTypes.API.CreateShare.Invoke(Tuple.Create(token.Token, name, metadata, token.DeviceId)));
                    await Start(Event.waitForMsgTimeout(-1, FuncConvert.FromAction<CoreTypes.CoreMsg>(core.Dispatch),
                        CoreTypes.CoreMsg.NewAddMappedPath(share.Item1, path, share.Item2), core.Events));
                    return Msg.NewShareMade(new Widgets.Share.Types.Model(path, share.Item1, name, share.Item2));
                });
                return null;
            }
        }

        /// <summary>Deletes the file or folder once the user confirms; the folder is then listed again.</summary>
        internal sealed class DeleteCmd : FSharpFunc<FSharpFunc<Msg, Unit>, Unit>
        {
            public string path;

            internal DeleteCmd(string path)
            {
                this.path = path;
            }

            public override Unit Invoke(FSharpFunc<Msg, Unit> dispatch)
            {
                Run(dispatch, async () =>
                {
                    if (!await Start(FSharpFunc<string, string>.InvokeFast(Helper.uiDependencies.confirm, "Delete", "Delete " + NameOf(path) + "?")))
                        return null;
                    await Start(CoreClient.deleteFile(core, path));
                    return Msg.Changed;
                });
                return null;
            }
        }

        /// <summary>
        /// Uploads the files the user picks into the folder, each under its own name; none picked
        /// uploads nothing.
        /// </summary>
        internal sealed class UploadCmd : FSharpFunc<FSharpFunc<Msg, Unit>, Unit>
        {
            public string folder;

            internal UploadCmd(string folder)
            {
                this.folder = folder;
            }

            public override Unit Invoke(FSharpFunc<Msg, Unit> dispatch)
            {
                Run(dispatch, async () =>
                {
                    FSharpList<Tuple<string, Streams.IStream>> files = await Start(Helper.uiDependencies.listStreams.Invoke(null));
                    if (files.IsEmpty)
                        return null;
                    foreach (Tuple<string, Streams.IStream> file in files)
                    {
                        // uploadFile reads the picked file from its own path.
                        var picked = (StreamExtensions.SystemStreamStream)file.Item2;
                        picked.stream.Dispose();
                        await Start(CoreClient.uploadFile(core, picked.path.Value, folder.TrimEnd('/') + "/" + file.Item1));
                    }
                    return Msg.Changed;
                });
                return null;
            }
        }

        /// <summary>Makes a folder under the name the user types; no name makes none.</summary>
        internal sealed class NewFolderCmd : FSharpFunc<FSharpFunc<Msg, Unit>, Unit>
        {
            public string folder;

            internal NewFolderCmd(string folder)
            {
                this.folder = folder;
            }

            public override Unit Invoke(FSharpFunc<Msg, Unit> dispatch)
            {
                Run(dispatch, async () =>
                {
                    string name = await Start(FSharpFunc<string, string>.InvokeFast(Helper.uiDependencies.input, "New Folder", "Name of the new folder"));
                    if (string.IsNullOrWhiteSpace(name))
                        return null;
                    await Start(core.Model.dds.CreateDirectory(folder.TrimEnd('/') + "/" + name));
                    return Msg.Changed;
                });
                return null;
            }
        }

        /// <summary>A command of the Share widget as a command of the page (Cmd.map ShareMsg).</summary>
        internal sealed class MapShareEffect : FSharpFunc<FSharpFunc<FSharpFunc<Widgets.Share.Types.Msg, Unit>, Unit>, FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>
        {
            internal static readonly MapShareEffect Instance = new MapShareEffect();

            internal MapShareEffect()
            {
            }

            public override FSharpFunc<FSharpFunc<Msg, Unit>, Unit> Invoke(FSharpFunc<FSharpFunc<Widgets.Share.Types.Msg, Unit>, Unit> effect) => new ShareEffect(effect);
        }

        internal sealed class ShareEffect : FSharpFunc<FSharpFunc<Msg, Unit>, Unit>
        {
            public FSharpFunc<FSharpFunc<Widgets.Share.Types.Msg, Unit>, Unit> effect;

            internal ShareEffect(FSharpFunc<FSharpFunc<Widgets.Share.Types.Msg, Unit>, Unit> effect)
            {
                this.effect = effect;
            }

            public override Unit Invoke(FSharpFunc<Msg, Unit> dispatch) => effect.Invoke(new ShareDispatch(dispatch));
        }

        internal sealed class ShareDispatch : FSharpFunc<Widgets.Share.Types.Msg, Unit>
        {
            public FSharpFunc<Msg, Unit> dispatch;

            internal ShareDispatch(FSharpFunc<Msg, Unit> dispatch)
            {
                this.dispatch = dispatch;
            }

            public override Unit Invoke(Widgets.Share.Types.Msg msg) => dispatch.Invoke(Msg.NewShareMsg(msg));
        }
    }
}
