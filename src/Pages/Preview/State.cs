using System;
using System.IO;
using System.Threading.Tasks;
using Library.Eto;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Shared;
using WelsaRen;
using static Pages.Preview.Types;
using Cmd = Microsoft.FSharp.Collections.FSharpList<Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.FSharpFunc<Pages.Preview.Types.Msg, Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Core.Unit>>;

namespace Pages.Preview
{
    public static class State
    {
        /// <summary>The preview of the file at path: its type from its MIME type, and the file read for it.</summary>
        public static Tuple<Model, Cmd> init(string path)
        {
            FileType fileType = fileTypeOf(OptionModule.DefaultValue("", Config.tryFileMimeType(Config.nameFromPath(path))));
            return new Tuple<Model, Cmd>(new Model(path, true, fileType, Types.Preview.NotLoaded, true),
                FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>.Cons(new LoadCmd(path, fileType), Cmd.Empty));
        }

        /// <summary>What a MIME type shows as.</summary>
        public static FileType fileTypeOf(string mimeType)
        {
            if (mimeType == "image/heic" || mimeType == "image/heif")
                return new FileType.HEIC();
            if (mimeType.StartsWith("image/"))
                return new FileType.Photo();
            if (mimeType.StartsWith("text/") || mimeType == "application/json" || mimeType == "application/xml")
                return new FileType.Text();
            if (mimeType.StartsWith("video/"))
                return new FileType.Video();
            if (mimeType.StartsWith("audio/"))
                return new FileType.Audio();
            if (mimeType == "application/pdf")
                return new FileType.Application(ApplicationType.Pdf);
            if (mimeType.StartsWith("application/"))
                return new FileType.Application(ApplicationType.Other);
            return new FileType.Document();
        }

        public static Tuple<Model, Cmd> update(Msg msg, Model model)
        {
            Model m = model;
            switch (msg)
            {
                case Msg.Loaded loaded:
                    return Done(new Model(m.hoh, false, m.FileType, loaded.Item, false));
                case Msg.LoadFailed failed:
                    Console.WriteLine("Preview failed: " + failed.Item);
                    return Done(new Model(m.hoh, false, m.FileType, m.Preview, false));
            }
            switch (msg.Tag)
            {
                case Msg.Tags.Download_StopDownload:
                    Helper.dmClient.Dispatch(Services.DownloadManager.Types.Msg.NewAddDownloadDefault(
                        Services.DownloadManager.Types.FileSource.NewPath(m.hoh), Config.nameFromPath(Helper.coreClient.Model.dds.GetMountNormalizedPath(m.hoh))));
                    return Done(m);
                case Msg.Tags.Open:
                    Helper.coreClient.Model.ddl.OpenFile.Invoke(m.hoh);
                    return Done(m);
                default: // Back: the app shows the page before
                    return Done(m);
            }
        }

        private static Tuple<Model, Cmd> Done(Model model) => new Tuple<Model, Cmd>(model, Cmd.Empty);

        /// <summary>
        /// Reads what the preview shows, off the UI thread: a text file is loaded to the temporary
        /// folder (loadFile) and its bytes read, an image is opened as a stream; other files have
        /// nothing to read here.
        /// </summary>
        internal sealed class LoadCmd : FSharpFunc<FSharpFunc<Msg, Unit>, Unit>
        {
            public string path;
            public FileType fileType;

            internal LoadCmd(string path, FileType fileType)
            {
                this.path = path;
                this.fileType = fileType;
            }

            public override Unit Invoke(FSharpFunc<Msg, Unit> dispatch)
            {
                Task.Run(async () =>
                {
                    try
                    {
                        if (fileType.IsText)
                        {
                            // loadFile writes the file at its path under the temporary folder.
                            Directory.CreateDirectory(Path.GetDirectoryName(Config.tempDir() + path));
                            CoreClient.loadFile(Helper.coreClient, path);
                            dispatch.Invoke(Msg.NewLoaded(Types.Preview.NewRaw(await File.ReadAllBytesAsync(Config.tempDir() + path))));
                        }
                        else if (fileType is FileType.Photo)
                            dispatch.Invoke(Msg.NewLoaded(Types.Preview.NewStreamable(await FSharpAsync.StartAsTask(Helper.coreClient.Model.dds.OpenFile(path), null, null))));
                        else
                            dispatch.Invoke(Msg.NewLoaded(Types.Preview.NotLoaded));
                    }
                    catch (Exception e)
                    {
                        dispatch.Invoke(Msg.NewLoadFailed(e.Message));
                    }
                });
                return null;
            }
        }
    }
}
