/*
 * Keeps a persisted list of file downloads and runs them one at a time, as the update side of an
 * Elmish program written against the F# Elmish and Thoth.Json APIs. init loads the model from
 * local storage, and update routes each message to a handler that returns a new model plus
 * commands. Those commands dispatch further messages such as StartDownload, InfoGathered,
 * BytesCopied and ErrorDownload, so a download moves from GatheringInfo through Queued and
 * Downloading to Completed, Paused or Error. The counter cmb goes up when a copy starts and down
 * when one pauses, errors or completes, and beginDownload starts the oldest queued entry only
 * while it is below 1. The static cancellDict links each running copy to its
 * CancellationTokenSource, and every update writes the model back to storage, leaving out
 * stream-based entries.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Elmish;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using WelsaRen;
using Shared;
using Thoth.Json.Net;
using MsgCmd = Microsoft.FSharp.Collections.FSharpList<Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.FSharpFunc<Services.DownloadManager.Types.Msg, Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Core.Unit>>;

namespace Services.DownloadManager
{
    public static partial class State
    {
        /// <summary>
        /// Storage key under which update writes the encoded model and from which init reads it
        /// back.
        /// </summary>
        internal const string DownloadKey = "Downloads";

        /// <summary>
        /// Mount point for the download file system that init and the SaveDownloads message mount;
        /// AddDownloadDefault places new targets under it.
        /// </summary>
        public const string DownloadVFSPath = "/_Downloads";

        /// <summary>
        /// Shared by every model, because it is static: startDownload adds one entry for each copy
        /// it launches, keyed by the operation id stored in the Downloading state, and
        /// pauseDownload and errorDownload look that id up to cancel the running copy.
        /// </summary>
        public static Dictionary<Guid, CancellationTokenSource> cancellDict { get; } = new Dictionary<Guid, CancellationTokenSource>();

        /// <summary>
        /// The default F# async builder; the helpers below wrap its methods so the async workflows
        /// can be written with C# lambdas.
        /// </summary>
        private static readonly FSharpAsyncBuilder AsyncBuilder = ExtraTopLevelOperators.DefaultAsyncBuilder;

        /// <summary>
        /// Converts a C# delegate into the F# function type that the FSharp.Core modules and
        /// builders expect.
        /// </summary>
        private static FSharpFunc<T, TResult> Fun<T, TResult>(Func<T, TResult> func) =>
            FuncConvert.FromFunc(func);

        /// <summary>
        /// Defers calling body until the async actually runs, so side effects inside it (for
        /// example the dispatch in openDestination) happen at run time rather than when the
        /// workflow is built.
        /// </summary>
        private static FSharpAsync<T> Delay<T>(Func<FSharpAsync<T>> body) =>
            AsyncBuilder.Delay(Fun<Unit, FSharpAsync<T>>(_ => body()));

        /// <summary>
        /// Sequences two async steps: runs computation, then passes its result to binder to get the
        /// next step.
        /// </summary>
        private static FSharpAsync<TResult> Bind<T, TResult>(FSharpAsync<T> computation, Func<T, FSharpAsync<TResult>> binder) =>
            AsyncBuilder.Bind(computation, Fun(binder));

        /// <summary>
        /// Only a Path source has ids to report; a Stream source yields an empty array. The result
        /// is used only in the transfer events passed to logEvent.
        /// </summary>
        private static Guid[] idsFromSource(Types.FileSource source) =>
            source is Types.FileSource.Path path ? Config.getIdsFromPath(path.Item) : Array.Empty<Guid>();

        /// <summary>
        /// Emits a StartDownload for the queued download with the earliest clv, but only while cmb
        /// is below 1; otherwise, or when nothing is queued, the command list is empty.
        /// </summary>
        internal static MsgCmd beginDownload(Types.Model model)
        {
            if (model.cmb < 1)
            {
                // Filters the entries of clx to the Queued state and sorts them by clv, ascending,
                // so the entry added first wins. For example, queued entries added at 10:00 and
                // 10:05 give the 10:00 one. TryHead returns null when no entry qualifies.
                var download = SeqModule.TryHead(
                    SeqModule.SortBy(
                        Fun<Tuple<Guid, Types.DownloadModel>, DateTime>(entry => entry.Item2.clv),
                        SeqModule.Filter(
                            Fun<Tuple<Guid, Types.DownloadModel>, bool>(entry => entry.Item2.clw.Equals(Types.DownloadState.Queued)),
                            MapModule.ToSeq(model.clx))));
                if (download != null)
                {
                    var id = download.Value.Item1;
                    // The start itself happens in startDownload when this message comes back
                    // through update, and startDownload checks the state and cmb again.
                    return Cmd.OfFunc.result(Types.Msg.NewStartDownload(id));
                }
                return MsgCmd.Empty;
            }
            return MsgCmd.Empty;
        }

        /// <summary>
        /// Builds the start-up model from storage, mounts the download drive if one is configured,
        /// and repairs the loaded state before it tries to start a queued download.
        /// </summary>
        public static Tuple<Types.Model, MsgCmd> init(Types.DownloadDependencies dependencies)
        {
            // Load json representing the downloads from local storage
            var jsonOpt = dependencies.core.Model.ddl.Storage.Get.Invoke(DownloadKey);
            var json = OptionModule.DefaultValue("", OptionModule.OfObj(jsonOpt));

            // Decode data from json string
            var decodedModel = Decode.fromString(Decode.Auto.generateDecoder<Types.Model>(null, FSharpOption<ExtraCoders>.Some(Config.extra)), json);
            // If decoding does not succeed, the program starts with empty maps, an empty queue and
            // cmb at 0, instead of failing.
            var model = decodedModel.IsOk
                ? decodedModel.ResultValue
                : new Types.Model(
                    MapModule.Empty<Guid, Types.DownloadModel>(),
                    MapModule.Empty<string, Guid>(),
                    MapModule.Empty<string, Guid>(),
                    FSharpList<Guid>.Empty,
                    0);

            // Set up fs if there is one
            var fsOpt = dependencies.core.Model.ddl.GetDriveFileSystem.Invoke(dependencies.core.Model.ddl.Storage.Get.Invoke("DownloadPath"));
            // The mount is set up only when GetDriveFileSystem returns a value for the stored
            // "DownloadPath" setting; the UnMount first clears any earlier mount at the same path.
            if (fsOpt != null)
            {
                dependencies.core.Model.dds.UnMount(DownloadVFSPath);
                dependencies.core.Model.dds.Mount(DownloadVFSPath, Dependencies.createWrapperFS(DownloadVFSPath, fsOpt.Value), FSharpOption<bool>.Some(true), null, null);
            }

            // It is a rare scenario, but mark any downloads that were downloading
            // as queued
            var downloads = MapModule.Map(
                FuncConvert.FromFunc<Guid, Types.DownloadModel, Types.DownloadModel>((k, v) =>
                    v.clw is Types.DownloadState.Downloading
                        ? new Types.DownloadModel(v.clo, v.clp, v.clq, v.clr, v.cls, v.clt, v.clu, v.clv, Types.DownloadState.Queued)
                        : v),
                model.clx);

            // Fix the queue removing ids that do not exist in the downloads
            var queue = ListModule.Filter(Fun<Guid, bool>(x => downloads.ContainsKey(x)), model.cma);

            // cmb is reset to 0 because no copy is running right after a load, and the Downloading
            // entries above were turned back into Queued. Without this, a saved non-zero count
            // would keep beginDownload from ever starting anything.
            model = new Types.Model(
                downloads,
                model.cly,
                model.clz,
                queue,
                0);
            // Resumes work at once: the oldest queued entry, including one that was Downloading
            // before, gets a StartDownload.
            return Tuple.Create(model, beginDownload(model));
        }

        /// <summary>
        /// Records a new entry in GatheringInfo with a fresh Guid, zero progress and zero size,
        /// then returns a command that finds out the source size and answers with InfoGathered or
        /// ErrorDownload for that id.
        /// </summary>
        internal static Tuple<Types.Model, MsgCmd> addDownload(Types.DownloadDependencies dependencies, Types.Msg msg, Types.Model model)
        {
            var add = (Types.Msg.AddDownload)msg;
            var name = add.name;
            var downloadFrom = add.downloadFrom;
            var downloadTo = add.downloadTo;

            // Next Id
            var newDownloadId = Guid.NewGuid();
            // The two numbers after name are clt and clu, both 0 here: progress and size start at
            // zero, and the size is filled in later by InfoGathered. clv is set to the time of the
            // add, and beginDownload orders the queue by it.
            var newDownload = new Types.DownloadModel(
                downloadFrom,
                downloadTo,
                false,
                false,
                name,
                0L,
                0L,
                DateTime.Now,
                Types.DownloadState.GatheringInfo);

            // cly maps the target path to the new id and clz maps the source path to it; entries
            // that are streams get no mapping. F# Map.Add replaces any id already stored under the
            // same path.
            var srcIds = downloadTo is Types.FileSource.Path toPath
                ? model.cly.Add(toPath.Item, newDownloadId)
                : model.cly;

            var destIds = downloadFrom is Types.FileSource.Path fromPath
                ? model.clz.Add(fromPath.Item, newDownloadId)
                : model.clz;

            // The new id is put at the front of cma; cmb is left alone because nothing has started
            // yet.
            model = new Types.Model(
                model.clx.Add(newDownloadId, newDownload),
                srcIds,
                destIds,
                FSharpList<Guid>.Cons(newDownloadId, model.cma),
                model.cmb);

            // Make sure this is async
            MsgCmd cmd;
            if (downloadFrom is Types.FileSource.Path item)
            {
                var copyFrom = item.Item;
                // The fallback message repeats this AddDownload with the same source, target and
                // name. If the timeout fires, update sends it to addDownload again, which creates
                // another entry under a new id.
                var defaultCmd = Types.Msg.NewAddDownload(Types.FileSource.NewPath(copyFrom), downloadTo, name);
                // Any exception while checking or reading the source is turned into a message by
                // lookupFailed, so the command always yields a message for newDownloadId.
                var aCmd = Delay(() => AsyncBuilder.TryWith(
                    Delay(() => Bind(dependencies.core.Model.dds.FileExists(copyFrom), fExists =>
                        // If the file exists at the local path, then it is a local file not a remote one
                        fExists
                            ? Bind(dependencies.core.Model.dds.GetFileMetadata(copyFrom), metadata =>
                                AsyncBuilder.Return(Types.Msg.NewInfoGathered(newDownloadId, metadata.Size, false)))
                            : AsyncBuilder.Return(Types.Msg.NewErrorDownload(newDownloadId, new Exception("File does not exist"))))),
                    Fun<Exception, FSharpAsync<Types.Msg>>(exn => lookupFailed(newDownloadId, exn))));

                // Wraps the timed race as an async: only the success continuation is passed on,
                // and raceTimeout calls it with whichever message wins.
                var request = FSharpAsync.FromContinuations(
                    Fun<Tuple<FSharpFunc<Types.Msg, Unit>, FSharpFunc<Exception, Unit>, FSharpFunc<OperationCanceledException, Unit>>, Unit>(
                        continuations => raceTimeout(defaultCmd, aCmd, continuations.Item1)));

                // Starts the async with FSharpAsync.Start through the given starter, and Elmish
                // dispatches the message it produces.
                cmd = Cmd.OfAsyncWith.result(
                    Fun<FSharpAsync<Unit>, Unit>(x =>
                    {
                        FSharpAsync.Start(x, null);
                        return null;
                    }),
                    request);
            }
            else
            {
                // Any source that is not a Path is treated here as a Stream; its Length gives the
                // size at once, so no lookup or timeout is needed.
                var strm = ((Types.FileSource.Stream)downloadFrom).Item;
                cmd = Cmd.OfFunc.result(Types.Msg.NewInfoGathered(newDownloadId, strm.Length, false));
            }

            return Tuple.Create(model, cmd);
        }

        /// <summary>
        /// Runs aCmd on a new thread against a 30-second timer (FSharpAsync.Sleep takes
        /// milliseconds) and calls success with the result of the side that finishes first, or with
        /// defaultCmd if the timer wins or the lookup throws.
        /// </summary>
        private static Unit raceTimeout(Types.Msg defaultCmd, FSharpAsync<Types.Msg> aCmd, FSharpFunc<Types.Msg, Unit> success)
        {
            // The two token sources act as flags between the two sides: each side checks the
            // other's flag before reporting, then sets its own so the other side stays quiet.
            var cancelTimeout = new CancellationTokenSource();
            var cancelRequest = new CancellationTokenSource();

            // SwitchToNewThread keeps a slow or blocking lookup off the caller's thread; an
            // exception inside aCmd is turned into defaultCmd by lookupFallback.
            var runner = Delay(() => Bind(FSharpAsync.SwitchToNewThread(), _ =>
                AsyncBuilder.TryWith(
                    Delay(() => aCmd),
                    Fun<Exception, FSharpAsync<Types.Msg>>(exn => lookupFallback(defaultCmd, exn)))));

            // The timer reports defaultCmd only if the request has not already cancelled it.
            // Because it is started with cancelTimeout's token, cancelling that token also stops
            // the sleep.
            var timeout = Delay(() => Bind(FSharpAsync.Sleep(30_000), _ =>
            {
                if (!cancelTimeout.IsCancellationRequested)
                {
                    cancelRequest.Cancel();
                    success.Invoke(defaultCmd);
                }
                return AsyncBuilder.Zero();
            }));

            // The timer is started first and the request second; neither call blocks, so
            // raceTimeout returns at once and the reply arrives later through success.
            FSharpAsync.Start(timeout, FSharpOption<CancellationToken>.Some(cancelTimeout.Token));

            // The request reports its result only if the timer has not set cancelRequest; any
            // failure in this chain is handled by requestFailed.
            FSharpAsync.Start(Delay(() => AsyncBuilder.TryWith(
                Delay(() => Bind(runner, res =>
                {
                    if (!cancelRequest.IsCancellationRequested)
                    {
                        cancelTimeout.Cancel();
                        success.Invoke(res);
                    }
                    return AsyncBuilder.Zero();
                })),
                Fun<Exception, FSharpAsync<Unit>>(exn => requestFailed(defaultCmd, success, cancelTimeout, cancelRequest, exn)))), null);

            // Unit is represented by null when F# unit is returned from C#.
            return null;
        }

        /// <summary>
        /// A failed look-up of a source becomes the error of that download.
        /// </summary>
        private static FSharpAsync<Types.Msg> lookupFailed(Guid id, Exception exn) =>
            AsyncBuilder.Return(Types.Msg.NewErrorDownload(id, exn));

        /// <summary>
        /// A look-up that throws past its own handler reports the fallback message, as a timeout
        /// does.
        /// </summary>
        private static FSharpAsync<Types.Msg> lookupFallback(Types.Msg defaultCmd, Exception exn) =>
            AsyncBuilder.Return(defaultCmd);

        /// <summary>
        /// A failure on the request side reports the fallback message, once, unless the timeout has
        /// already reported.
        /// </summary>
        private static FSharpAsync<Unit> requestFailed(Types.Msg defaultCmd, FSharpFunc<Types.Msg, Unit> success, CancellationTokenSource cancelTimeout, CancellationTokenSource cancelRequest, Exception exn)
        {
            // Uses the same guard as the request's success path, so the fallback is not reported
            // if the timer has already cancelled the request.
            if (!cancelRequest.IsCancellationRequested)
            {
                cancelTimeout.Cancel();
                success.Invoke(defaultCmd);
            }
            return AsyncBuilder.Zero();
        }

        /// <summary>
        /// A copy that throws marks its download as failed.
        /// </summary>
        private static FSharpAsync<Unit> copyFailed(Guid id, FSharpFunc<Types.Msg, Unit> dispatch, Exception exn)
        {
            // The ErrorDownload goes back through update to errorDownload, which cancels the
            // copy's token, marks the entry Error and lowers cmb.
            dispatch.Invoke(Types.Msg.NewErrorDownload(id, exn));
            return AsyncBuilder.Zero();
        }

        /// <summary>
        /// Only an entry in Downloading can be paused; a pause for any other state or an unknown id
        /// leaves the model unchanged and sends no command.
        /// </summary>
        internal static Tuple<Types.Model, MsgCmd> pauseDownload(Types.Msg msg, Types.Model model)
        {
            var id = ((Types.Msg.PauseDownload)msg).Item;
            // Pause a download
            var download = MapModule.TryFind(id, model.clx);
            if (download != null && download.Value.clw is Types.DownloadState.Downloading downloading)
            {
                // The Downloading case carries the operation id (Item2) under which startDownload
                // registered the copy's token source in cancellDict; cancelling it stops the
                // running copy.
                var d = download.Value;

                // Cancel download
                cancellDict[downloading.Item2].Cancel();

                // Update mappings
                var updated = new Types.Model(
                    model.clx.Add(id, new Types.DownloadModel(
                        d.clo,
                        d.clp,
                        d.clq,
                        d.clr,
                        d.cls,
                        d.clt,
                        d.clu,
                        d.clv,
                        Types.DownloadState.Paused)),
                    model.cly,
                    model.clz,
                    model.cma,
                    model.cmb - 1);

                // The entry keeps clt, its last reported progress, so a later resume continues
                // from that offset. cmb is lowered because this copy no longer runs.
                var ids = idsFromSource(d.clo);

                // Log event
                CoreState.logEvent.Invoke(EventType.NewTransfer(OptionModule.DefaultValue("", Config.tryFileMimeType(d.cls)), d.clu, d.clr, ids, TransferFileEventType.NewPaused(DateTime.Now)));
                // Freeing the slot lets the next queued download start straight away.
                return Tuple.Create(updated, beginDownload(updated));
            }
            return Tuple.Create(model, MsgCmd.Empty);
        }

        /// <summary>
        /// Handles ErrorDownload sent by the size lookup in addDownload or by copyFailed, with the
        /// two cases described by the comment below.
        /// </summary>
        internal static Tuple<Types.Model, MsgCmd> errorDownload(Types.Msg msg, Types.Model model)
        {
            var error = (Types.Msg.ErrorDownload)msg;
            var id = error.Item1;
            var exn = error.Item2;
            // Error a download
            var download = MapModule.TryFind(id, model.clx);
            // A running download is moved to Error and logged, and one still gathering info is
            // moved to Error; an error for a download in any other state is ignored.
            if (download != null && download.Value.clw is Types.DownloadState.Downloading downloading)
            {
                // As in pauseDownload, the operation id in the Downloading state selects the token
                // source to cancel, and cmb is lowered by one.
                var d = download.Value;

                // Cancel download
                cancellDict[downloading.Item2].Cancel();

                // The exception's message and stack trace go into the Failed transfer event.
                var ids = idsFromSource(d.clo);

                // Log event
                CoreState.logEvent.Invoke(EventType.NewTransfer(OptionModule.DefaultValue("", Config.tryFileMimeType(d.cls)), d.clu, d.clr, ids, TransferFileEventType.NewFailed(exn.Message, exn.StackTrace)));

                // Update mappings
                var updated = new Types.Model(
                    model.clx.Add(id, new Types.DownloadModel(
                        d.clo,
                        d.clp,
                        d.clq,
                        d.clr,
                        d.cls,
                        d.clt,
                        d.clu,
                        d.clv,
                        Types.DownloadState.Error)),
                    model.cly,
                    model.clz,
                    model.cma,
                    model.cmb - 1);

                // Like a pause, an error frees the slot for the next queued download.
                return Tuple.Create(updated, beginDownload(updated));
            }
            // An entry still in GatheringInfo never raised cmb, so it is marked Error without
            // changing the counter or starting anything else.
            if (download != null && download.Value.clw.Equals(Types.DownloadState.GatheringInfo))
            {
                var g = download.Value;
                var gathered = new Types.Model(
                    model.clx.Add(id, new Types.DownloadModel(g.clo, g.clp, g.clq, g.clr, g.cls, g.clt, g.clu, g.clv, Types.DownloadState.Error)),
                    model.cly,
                    model.clz,
                    model.cma,
                    model.cmb);
                // No command here, because the number of running downloads has not changed.
                return Tuple.Create(gathered, MsgCmd.Empty);
            }
            return Tuple.Create(model, MsgCmd.Empty);
        }

        /// <summary>
        /// Puts a stopped entry back in the queue, or adds it again from scratch if it failed
        /// before its size was known.
        /// </summary>
        internal static Tuple<Types.Model, MsgCmd> resumeDownload(Types.Msg msg, Types.Model model)
        {
            var id = ((Types.Msg.ResumeDownload)msg).Item;
            // Resume a download and put it in its queued state
            var download = MapModule.TryFind(id, model.clx);
            if (download != null)
            {
                var d = download.Value;
                // A download that failed before its size was known is added again, so its size is
                // looked up before it is queued.
                if (d.clw.Equals(Types.DownloadState.Error) && d.clu == 0L)
                {
                    // The old entry is dropped from clx and cma, and an AddDownload with the same
                    // source, target and name follows. That goes through addDownload again under a
                    // new id, and the size lookup runs again.
                    var removed = new Types.Model(model.clx.Remove(id), model.cly, model.clz, ListModule.Filter(Fun<Guid, bool>(x => x != id), model.cma), model.cmb);
                    return Tuple.Create(removed, Cmd.OfFunc.result(Types.Msg.NewAddDownload(d.clo, d.clp, d.cls)));
                }
                // Paused, Cancelled and Error entries return to Queued; an entry that is already
                // Queued, Downloading, Completed or GatheringInfo is left as it is.
                if (d.clw.Equals(Types.DownloadState.Paused)
                    || d.clw.Equals(Types.DownloadState.Cancelled)
                    || d.clw.Equals(Types.DownloadState.Error))
                {
                    // clt is kept so copyDownload resumes from it, and cmb is unchanged because a
                    // queued entry does not count as running.
                    var updated = new Types.Model(
                        model.clx.Add(id, new Types.DownloadModel(
                            d.clo,
                            d.clp,
                            d.clq,
                            d.clr,
                            d.cls,
                            d.clt,
                            d.clu,
                            d.clv,
                            Types.DownloadState.Queued)),
                        model.cly,
                        model.clz,
                        model.cma,
                        model.cmb);

                    // beginDownload may start this entry or an older queued one, whichever was
                    // added first.
                    return Tuple.Create(updated, beginDownload(updated));
                }
            }
            return Tuple.Create(model, MsgCmd.Empty);
        }

        /// <summary>
        /// Records copy progress; bytes is an absolute offset, because the progress callback in
        /// copyData adds the starting clt to the amount copied in this run.
        /// </summary>
        internal static Tuple<Types.Model, MsgCmd> bytesCopied(Types.Msg msg, Types.Model model)
        {
            var copied = (Types.Msg.BytesCopied)msg;
            var id = copied.Item1;
            var bytes = copied.Item2;
            var download = MapModule.TryFind(id, model.clx);
            // An unknown id, such as one already removed by resumeDownload, is ignored.
            if (download != null)
            {
                var d = download.Value;
                // Download is complete
                if (bytes == d.clu && !d.clw.Equals(Types.DownloadState.Completed))
                {
                    // Reaching the size completes the entry. For example, with clu 1000, a
                    // BytesCopied of 1000 marks it Completed, lowers cmb and starts the next
                    // queued download. The Completed check keeps a repeated message at full size
                    // from lowering cmb twice.
                    var completed = new Types.Model(
                        model.clx.Add(id, new Types.DownloadModel(
                            d.clo,
                            d.clp,
                            d.clq,
                            d.clr,
                            d.cls,
                            bytes,
                            d.clu,
                            d.clv,
                            Types.DownloadState.Completed)),
                        model.cly,
                        model.clz,
                        model.cma,
                        model.cmb - 1);

                    return Tuple.Create(completed, beginDownload(completed));
                }

                // Below the size, only clt changes and the state stays as it is, so progress can
                // still come in after a pause.
                var updated = new Types.Model(
                    model.clx.Add(id, new Types.DownloadModel(
                        d.clo,
                        d.clp,
                        d.clq,
                        d.clr,
                        d.cls,
                        bytes,
                        d.clu,
                        d.clv,
                        d.clw)),
                    model.cly,
                    model.clz,
                    model.cma,
                    model.cmb);

                return Tuple.Create(updated, MsgCmd.Empty);
            }
            return Tuple.Create(model, MsgCmd.Empty);
        }

        // Gets the name of the file, and makes a new copyTo name
        internal static string clonePath(string copyTo, int index)
        {
            // Adds the index before the last period, so copyTo "/_Downloads/a.txt" with index 2
            // gives "/_Downloads/a(2).txt". Without a period, the index is added at the end:
            // "notes" with index 1 gives "notes(1)".
            var lastPeriodPos = copyTo.LastIndexOf('.');
            if (lastPeriodPos > -1)
            {
                var copyToName = copyTo.Substring(0, lastPeriodPos);
                var copyToExt = copyTo.Substring(lastPeriodPos);
                return $"{copyToName}({index}){copyToExt}";
            }
            return $"{copyTo}({index})";
        }

        /// <summary>
        /// Starts the copy for a Queued entry while cmb is below 1; otherwise, including for an
        /// unknown id, nothing changes. The check is repeated here because several StartDownload
        /// messages can be queued before any of them runs.
        /// </summary>
        internal static Tuple<Types.Model, MsgCmd> startDownload(Types.DownloadDependencies dependencies, Types.Msg msg, Types.Model model)
        {
            var id = ((Types.Msg.StartDownload)msg).Item;
            // Download is being set to downloading state
            var download = MapModule.TryFind(id, model.clx);
            if (download != null)
            {
                var d = download.Value;
                if (d.clw.Equals(Types.DownloadState.Queued) && model.cmb < 1)
                {
                    // One token source for each run; a paused and then resumed download gets a new
                    // one under a new operation id.
                    var cts = new CancellationTokenSource();

                    // Cancellation will have to originate from here and be forwarded downward
                    var opId = Guid.NewGuid();
                    // The operation id, not the download id, is the key, so each start of the same
                    // download has its own entry in cancellDict.
                    cancellDict.Add(opId, cts);

                    // The command dispatches nothing by itself: it launches the copy, which
                    // reports back through dispatch with BytesCopied, UpdateCopyTo or
                    // ErrorDownload.
                    var cmd = MsgCmd.Cons(
                        Fun<FSharpFunc<Types.Msg, Unit>, Unit>(dispatch =>
                        {
                            // The copy moves to a new thread so a long copy does not block the
                            // dispatch loop; copyFailed turns any exception into an ErrorDownload
                            // for this id.
                            var run = Delay(() => AsyncBuilder.TryWith(
                                Delay(() => Bind(FSharpAsync.SwitchToNewThread(), _ => copyDownload(dependencies, id, d, dispatch))),
                                Fun<Exception, FSharpAsync<Unit>>(exn => copyFailed(id, dispatch, exn))));
                            // The async is started with cts's token, so the Cancel in
                            // pauseDownload or errorDownload reaches it.
                            FSharpAsync.StartImmediate(run, FSharpOption<CancellationToken>.Some(cts.Token));
                            return null;
                        }),
                        MsgCmd.Empty);

                    // The Begin event uses the size (clu) and the source's ids.
                    var srcFs = idsFromSource(d.clo);

                    CoreState.logEvent.Invoke(EventType.NewTransfer(OptionModule.DefaultValue("", Config.tryFileMimeType(d.cls)), d.clu, d.clr, srcFs, TransferFileEventType.NewBegin(DateTime.Now)));

                    // Downloading records the start time, the operation id and the offset it
                    // started from; cmb goes up by one, which holds back further starts until it
                    // drops again.
                    var updated = new Types.Model(
                        model.clx.Add(id, new Types.DownloadModel(
                            d.clo,
                            d.clp,
                            d.clq,
                            d.clr,
                            d.cls,
                            d.clt,
                            d.clu,
                            d.clv,
                            Types.DownloadState.NewDownloading(DateTime.Now, opId, d.clt))),
                        model.cly,
                        model.clz,
                        model.cma,
                        model.cmb + 1);

                    return Tuple.Create(updated, cmd);
                }
            }
            return Tuple.Create(model, MsgCmd.Empty);
        }

        /// <summary>
        /// Opens the source, seeks to the saved offset, opens or creates the target, and then hands
        /// both streams to copyData. It works on the snapshot taken when startDownload ran, so
        /// later model changes do not reach a running copy.
        /// </summary>
        private static FSharpAsync<Unit> copyDownload(Types.DownloadDependencies dependencies, Guid id, Types.DownloadModel download, FSharpFunc<Types.Msg, Unit> dispatch)
        {
            // Taken before the streams are opened, so the logged rate also covers the time spent
            // opening.
            var startTime = DateTime.Now;

            // A Path source is opened through dds; a Stream source is used as it is. Both are
            // wrapped in Using, so the stream is disposed when the copy finishes or fails.
            var openFrom = download.clo is Types.FileSource.Path fromPath
                ? dependencies.core.Model.dds.OpenFile(fromPath.Item)
                : Delay(() => AsyncBuilder.Return(((Types.FileSource.Stream)download.clo).Item));

            return Bind(openFrom, opened => AsyncBuilder.Using(opened, Fun<Streams.IStream, FSharpAsync<Unit>>(fileFrom =>
            {
                // Seeking to clt is what makes resume work: a download paused at 400 bytes
                // continues reading from byte 400.
                fileFrom.Position = download.clt;

                // A Path target may be created or renamed by openDestination; a Stream target is
                // written to directly.
                var openTo = download.clp is Types.FileSource.Path toPath
                    ? Delay(() => openDestination(dependencies.core.Model.dds, id, download, dispatch, toPath.Item))
                    : Delay(() => AsyncBuilder.Return(((Types.FileSource.Stream)download.clp).Item));

                // The target is also disposed by Using once copyData's async ends.
                return Bind(openTo, created => AsyncBuilder.Using(created, Fun<Streams.IStream, FSharpAsync<Unit>>(fileTo =>
                    copyData(id, download, dispatch, startTime, fileFrom, fileTo))));
            })));
        }

        /// <summary>
        /// Gives an open stream for the target path: a new file if the path is free, a numbered
        /// copy if a fresh download would overwrite an existing file, or the existing file when a
        /// download resumes with progress greater than zero.
        /// </summary>
        private static FSharpAsync<Streams.IStream> openDestination(Dependencies.IFileSystem fs, Guid id, Types.DownloadModel download, FSharpFunc<Types.Msg, Unit> dispatch, string copyTo)
        {
            return Bind(fs.FileExists(copyTo), fToExists =>
            {
                if (!fToExists)
                {
                    return Bind(fs.CreateFile(copyTo), _ => fs.OpenFile(copyTo));
                }

                // clt of 0 means nothing has been written for this download, so an existing file
                // belongs to something else and a new name is chosen. With clt above 0, the file
                // is this download's partial output and is reopened.
                if (download.clt == 0L)
                {
                    // Find the first index whose copy name is free
                    var currentIndex = 1;
                    var exists = true;

                    // Loops from index 1 upward until clonePath gives a name that does not exist.
                    // For example, if "a(1).txt" exists and "a(2).txt" does not, the first check
                    // moves currentIndex to 2, the second sets exists to false, and the loop ends
                    // with currentIndex 2.
                    var findFreeName = AsyncBuilder.While(
                        Fun<Unit, bool>(_ => exists),
                        Delay(() => Bind(fs.FileExists(clonePath(copyTo, currentIndex)), found =>
                        {
                            exists = found;
                            if (exists)
                            {
                                currentIndex = currentIndex + 1;
                            }
                            return AsyncBuilder.Zero();
                        })));

                    // Runs after the loop, so it reads the final currentIndex. UpdateCopyTo stores
                    // the new path and name in the model, so a later resume finds the renamed
                    // file.
                    var createCopy = Delay(() =>
                    {
                        var newCopyTo = clonePath(copyTo, currentIndex);
                        dispatch.Invoke(Types.Msg.NewUpdateCopyTo(id, newCopyTo));
                        return Bind(fs.CreateFile(newCopyTo), created => fs.OpenFile(newCopyTo));
                    });

                    // The file is created and then opened, because openDestination must return an
                    // open stream.
                    return Bind(findFreeName, _ => createCopy);
                }

                // Resuming: the existing partial file is reopened, and copyData seeks to clt in
                // it.
                return fs.OpenFile(copyTo);
            });
        }

        /// <summary>
        /// Copies from the source's current position into the target at the same offset, reports
        /// absolute progress through BytesCopied, and logs a Success event when CopyToAsync ends.
        /// </summary>
        private static FSharpAsync<Unit> copyData(Guid id, Types.DownloadModel download, FSharpFunc<Types.Msg, Unit> dispatch, DateTime startTime, Streams.IStream fileFrom, Streams.IStream fileTo)
        {
            // The target write position matches the source read position set in copyDownload, so
            // resumed bytes land where they belong.
            fileTo.Position = download.clt;

            FSharpAsync<Unit> setLength;
            // Grows the target to the source length before copying when the target is shorter; a
            // target that is already the same length or longer is left as it is.
            if (fileFrom.Length > fileTo.Length)
            {
                Console.WriteLine("Set length");
                setLength = fileTo.SetLengthAsync(fileFrom.Length);
            }
            else
            {
                setLength = AsyncBuilder.Zero();
            }

            return Bind(setLength, _ => Delay(() =>
            {
                Console.WriteLine("Begin copy");

                // Copy the data
                var progress = Fun<long, Unit>(amt => dispatch.Invoke(Types.Msg.NewBytesCopied(id, download.clt + amt)));
                // Each progress amount is added to clt, so the model sees totals for the whole
                // file. For example, resuming at 400 with 100 more copied reports 500.
                var copy = fileFrom.CopyToAsync(fileTo, FSharpOption<FSharpFunc<long, Unit>>.Some(progress), null, null, null, null);

                // Marking the entry Completed is left to bytesCopied, when the reported total
                // reaches clu; this step only logs the transfer.
                return Bind(copy, copied =>
                {
                    Console.WriteLine("Copy complete");

                    var srcFs = idsFromSource(download.clo);

                    // The logged figure is the elapsed seconds divided by clu, cast to long.
                    CoreState.logEvent.Invoke(
                        EventType.NewTransfer(
                            OptionModule.DefaultValue("", Config.tryFileMimeType(download.cls)), download.clu, download.clr, srcFs,
                            TransferFileEventType.NewSuccess(DateTime.Now, (long)((DateTime.Now - startTime).TotalSeconds / download.clu))));
                    return AsyncBuilder.Zero();
                });
            }));
        }

        /// <summary>
        /// Routes each message by its tag, then saves the resulting model to storage before
        /// returning it with its commands.
        /// </summary>
        public static Tuple<Types.Model, MsgCmd> update(Types.DownloadDependencies dependencies, Types.Msg msg, Types.Model model)
        {
            Tuple<Types.Model, MsgCmd> result;
            // Each case sets result; AddDownload and any tag not listed go to addDownload.
            switch (msg.Tag)
            {
                case Types.Msg.Tags.AddDownloadDefault:
                {
                    var addDefault = (Types.Msg.AddDownloadDefault)msg;
                    // The target becomes a Path under DownloadVFSPath, for example name "a.txt"
                    // gives "/_Downloads/a.txt"; openDestination later picks a numbered name if
                    // that file already exists.
                    result = Tuple.Create(model, Cmd.OfFunc.result(Types.Msg.NewAddDownload(addDefault.downloadFrom, Types.FileSource.NewPath(DownloadVFSPath + "/" + addDefault.name), addDefault.name)));
                    break;
                }
                case Types.Msg.Tags.PauseDownload:
                    result = pauseDownload(msg, model);
                    break;
                case Types.Msg.Tags.ErrorDownload:
                    result = errorDownload(msg, model);
                    break;
                case Types.Msg.Tags.ResumeDownload:
                    result = resumeDownload(msg, model);
                    break;
                case Types.Msg.Tags.BytesCopied:
                    result = bytesCopied(msg, model);
                    break;
                case Types.Msg.Tags.InfoGathered:
                {
                    var info = (Types.Msg.InfoGathered)msg;
                    var id = info.Item1;
                    var size = info.Item2;
                    var native = info.Item3;
                    // Change with Option.Map leaves the map unchanged for an unknown id. Otherwise
                    // it stores the size in clu and the flag in clq, sets the entry to Queued
                    // whatever its state was, and beginDownload may start it.
                    var updated = new Types.Model(
                        model.clx.Change(id, Fun<FSharpOption<Types.DownloadModel>, FSharpOption<Types.DownloadModel>>(option =>
                            OptionModule.Map(Fun<Types.DownloadModel, Types.DownloadModel>(d => new Types.DownloadModel(
                                d.clo,
                                d.clp,
                                native,
                                d.clr,
                                d.cls,
                                d.clt,
                                size,
                                d.clv,
                                Types.DownloadState.Queued)), option))),
                        model.cly,
                        model.clz,
                        model.cma,
                        model.cmb);

                    // Update info and add to the queue
                    result = Tuple.Create(updated, beginDownload(updated));
                    break;
                }
                case Types.Msg.Tags.StartDownload:
                    result = startDownload(dependencies, msg, model);
                    break;
                case Types.Msg.Tags.SaveDownloads:
                {
                    // Remounts the download drive from the stored "DownloadPath" setting; the
                    // model is unchanged, and the storage save below still runs.
                    var fsOpt = dependencies.core.Model.ddl.GetDriveFileSystem.Invoke(dependencies.core.Model.ddl.Storage.Get.Invoke("DownloadPath"));
                    if (fsOpt != null)
                    {
                        dependencies.core.Model.dds.UnMount(DownloadVFSPath);
                        dependencies.core.Model.dds.Mount(DownloadVFSPath, Dependencies.createWrapperFS(DownloadVFSPath, fsOpt.Value), FSharpOption<bool>.Some(true), null, null);
                    }
                    result = Tuple.Create(model, MsgCmd.Empty);
                    break;
                }
                case Types.Msg.Tags.UpdateCopyTo:
                {
                    var update = (Types.Msg.UpdateCopyTo)msg;
                    var id = update.Item1;
                    var copyTo = update.Item2;
                    // The displayed name (cls) is taken from the new path, so both stay in step
                    // after openDestination renames the target.
                    var name = Config.nameFromPath(copyTo);
                    var updated = new Types.Model(
                        model.clx.Change(id, Fun<FSharpOption<Types.DownloadModel>, FSharpOption<Types.DownloadModel>>(option =>
                            OptionModule.Map(Fun<Types.DownloadModel, Types.DownloadModel>(download => new Types.DownloadModel(
                                download.clo,
                                Types.FileSource.NewPath(copyTo),
                                download.clq,
                                download.clr,
                                name,
                                download.clt,
                                download.clu,
                                download.clv,
                                download.clw)), option))),
                        model.cly,
                        model.clz,
                        model.cma,
                        model.cmb);
                    result = Tuple.Create(updated, MsgCmd.Empty);
                    break;
                }
                case Types.Msg.Tags.SaveDownloadsDefault:
                    // The mount is removed first, and init mounts it again only if a drive is
                    // found. The current model is then replaced by the one read back from storage,
                    // with cmb reset to 0.
                    dependencies.core.Model.dds.UnMount(DownloadVFSPath);
                    result = init(dependencies);
                    break;
                case Types.Msg.Tags.AddDownload:
                default:
                    result = addDownload(dependencies, msg, model);
                    break;
            }

            // The save below runs for every message, including ones that did not change the model.
            var newModel = result.Item1;
            var cmd = result.Item2;
            try
            {
                // Don't persist downloads that read from or write to a stream, they are only valid during the session
                var persisted = MapModule.Filter(
                    FuncConvert.FromFunc<Guid, Types.DownloadModel, bool>((k, v) =>
                        !(v.clo is Types.FileSource.Stream) && !(v.clp is Types.FileSource.Stream)),
                    newModel.clx);

                // The entries that are streams are dropped from clx only; cly, clz, cma and cmb
                // are written as they are. init later filters cma against the loaded entries,
                // which removes ids left over from them.
                var json = Encode.Auto.toString(4, new Types.Model(
                    persisted,
                    newModel.cly,
                    newModel.clz,
                    newModel.cma,
                    newModel.cmb), null, FSharpOption<ExtraCoders>.Some(Config.extra), null);

                // Storage.Set is curried: the key is applied first, then the JSON text.
                dependencies.core.Model.ddl.Storage.Set.Invoke(DownloadKey).Invoke(json);
            }
            catch (Exception ex)
            {
                CoreState.logEvent.Invoke(EventType.NewError(ex.Message, ex.StackTrace));
                Console.WriteLine($"Error: {ex.Message}");
            }
            // A failed save is only logged; the new model and commands are returned anyway, so the
            // update itself is not lost.
            return Tuple.Create(newModel, cmd);
        }
    }
}
