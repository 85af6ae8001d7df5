using System;
using System.Linq;
using Library.Eto;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using static Pages.Downloads.Types;
using Cmd = Microsoft.FSharp.Collections.FSharpList<Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.FSharpFunc<Pages.Downloads.Types.Msg, Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Core.Unit>>;
using DM = Services.DownloadManager.Types;
using MountedFileSystemInfo = WelsaRen.Dependencies.MountedFileSystemInfo;

namespace Pages.Downloads
{
    public static class State
    {
        /// <summary>The download client's downloads as they are now.</summary>
        public static Tuple<Model, Cmd> init() => Done(new Model(Rows(Helper.dmClient.Model)));

        public static Tuple<Model, Cmd> update(Msg msg, Model model)
        {
            switch (msg)
            {
                case Msg.Pause pause:
                    return new Tuple<Model, Cmd>(model, One(new DispatchCmd(DM.Msg.NewPauseDownload(pause.Item))));
                case Msg.Resume resume:
                    return new Tuple<Model, Cmd>(model, One(new DispatchCmd(DM.Msg.NewResumeDownload(resume.Item))));
                case Msg.ShowDownloadLocationModal show:
                    return new Tuple<Model, Cmd>(model, Fabulous.Cmd.ofAsyncMsg(
                        ExtraTopLevelOperators.DefaultAsyncBuilder.Bind(Helper.uiDependencies.pickFolder.Invoke(null), new LocationPickedMapper(show.Item))));
                case Msg.LocationPicked picked:
                    // A cancelled picker changes nothing.
                    if (picked.Item2 == null)
                        return Done(model);
                    string to = VirtualPath(picked.Item2.Value);
                    return new Tuple<Model, Cmd>(model, to == null
                        ? One(new ShowMessageCmd("Downloads can be saved only in the download folder or in a drive of this device."))
                        : One(new DispatchCmd(DM.Msg.NewUpdateCopyTo(picked.Item1.Id, to + "/" + picked.Item1.Name))));
                default: // DownloadsChanged
                    return Done(new Model(Rows(Helper.dmClient.Model)));
            }
        }

        private static Tuple<Model, Cmd> Done(Model model) => new Tuple<Model, Cmd>(model, Cmd.Empty);

        private static Cmd One(FSharpFunc<FSharpFunc<Msg, Unit>, Unit> effect) => FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>.Cons(effect, Cmd.Empty);

        /// <summary>One row per download, the newest first.</summary>
        internal static RowData[] Rows(DM.Model downloads) =>
            downloads.Downloads
                .OrderByDescending(entry => entry.Value.Added)
                .Select(entry => new RowData(entry.Key, entry.Value.Name,
                    entry.Value.CopyTo is DM.FileSource.Path path ? path.Item : entry.Value.Name,
                    entry.Value.BytesCopied, entry.Value.TotalBytes, entry.Value.State))
                .ToArray();

        /// <summary>
        /// The folder as a path of the virtual file system: under the mount whose native folder
        /// holds it (the download folder, or a drive of this device); null when none does.
        /// </summary>
        internal static string VirtualPath(string folder)
        {
            MountedFileSystemInfo best = null;
            foreach (System.Collections.Generic.KeyValuePair<string, MountedFileSystemInfo> entry in Helper.coreClient.Model.dds.MountedFileSystems())
            {
                string native = entry.Value.NativePath?.TrimEnd('/', '\\');
                if (string.IsNullOrEmpty(native) || !(folder == native || folder.StartsWith(native + "/") || folder.StartsWith(native + "\\")))
                    continue;
                if (best == null || native.Length > best.NativePath.TrimEnd('/', '\\').Length)
                    best = entry.Value;
            }
            if (best == null)
                return null;
            return best.MountedAt.TrimEnd('/') + folder.Substring(best.NativePath.TrimEnd('/', '\\').Length).Replace('\\', '/').TrimEnd('/');
        }

        /// <summary>The folder picked for the row, as LocationPicked.</summary>
        internal sealed class LocationPickedMapper : FSharpFunc<FSharpOption<string>, FSharpAsync<Msg>>
        {
            public RowData row;

            internal LocationPickedMapper(RowData row)
            {
                this.row = row;
            }

            public override FSharpAsync<Msg> Invoke(FSharpOption<string> folder) => ExtraTopLevelOperators.DefaultAsyncBuilder.Return(Msg.NewLocationPicked(row, folder));
        }

        /// <summary>Sends the message to the download client.</summary>
        internal sealed class DispatchCmd : FSharpFunc<FSharpFunc<Msg, Unit>, Unit>
        {
            public DM.Msg msg;

            internal DispatchCmd(DM.Msg msg)
            {
                this.msg = msg;
            }

            public override Unit Invoke(FSharpFunc<Msg, Unit> dispatch)
            {
                Helper.dmClient.Dispatch(msg);
                return null;
            }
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
    }
}
