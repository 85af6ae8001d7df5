using System;
using System.Diagnostics;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Shared;
using static WelsaRen.CoreTypes;
using static WelsaRen.Streams;
using static WelsaRen.WebRTC;

namespace WelsaRen
{
    /// <summary>
    /// Helpers the other PeerAPI files call: the listing helpers of listEntries, the move of the
    /// path operations, the event log, the steps of tryGetConnection (whose bodies are PeerAPI.ShareForPathAndConnect's
    /// closures), the entry lookup and share closures, and the body of CreateStreamForEntry.
    /// </summary>
    public static partial class PeerAPI
    {
        // ------------------------------------------------------------------ ListEntries (PeerAPI.ListEntries)

        /// <summary>
        /// The listing of a path that is no folder: the file itself, keyed by the caller's path
        /// without surrounding slashes; a path that is neither throws "Not found".
        /// </summary>
        internal static FSharpFunc<bool, FSharpAsync<Tuple<string, EntryMetadata>[]>> fileListing(ICoreClient<CoreModel, CoreMsg> coreClient, string initialPath, string path)
        {
            var builder = ExtraTopLevelOperators.DefaultAsyncBuilder;
            return FSharpFunc<bool, FSharpAsync<Tuple<string, EntryMetadata>[]>>.FromConverter(fExists =>
            {
                if (!fExists)
                    throw new Exception("Not found");
                return builder.Bind(coreClient.Model.dds.GetFileMetadata(path), FSharpFunc<FileMetaData, FSharpAsync<Tuple<string, EntryMetadata>[]>>.FromConverter(fileMeta =>
                    builder.Return(new Tuple<string, EntryMetadata>[] { Tuple.Create(initialPath.Trim('/'), EntryMetadata.NewFile(fileMeta)) })));
            });
        }

        /// <summary>
        /// An entry of a listed folder as the peer sees it: its path with the local folder's path
        /// cut off, so "/dev/docs/a.txt" listed under "/dev/docs" is "/a.txt".
        /// </summary>
        internal static FSharpFunc<Tuple<string, EntryMetadata>, Tuple<string, EntryMetadata>> listedEntry(string path)
        {
            return FSharpFunc<Tuple<string, EntryMetadata>, Tuple<string, EntryMetadata>>.FromConverter(entry =>
                Tuple.Create(entry.Item1.StartsWith(path) ? entry.Item1.Substring(path.Length) : entry.Item1, entry.Item2));
        }

        // ------------------------------------------------------------------ PathOperations (File-Management-Helper)

        /// <summary>
        /// The operation performPathOperations does not handle itself, the move: movePath, with
        /// any exception (an unmapped path, another case) reported as false.
        /// </summary>
        internal static FSharpAsync<bool> performOtherOperation(Peer peer, ICoreClient<CoreModel, CoreMsg> coreClient, PeerPathOperations peerPathOperations)
        {
            var builder = ExtraTopLevelOperators.DefaultAsyncBuilder;
            if (peerPathOperations is PeerPathOperations.Move)
            {
                // Delay makes pathMapper and the cast inside movePath run within TryWith,
                // so their exceptions become false as well.
                return builder.TryWith(
                    builder.Delay(FSharpFunc<Unit, FSharpAsync<bool>>.FromConverter(_ => movePath(peer, coreClient, peerPathOperations))),
                    FSharpFunc<Exception, FSharpAsync<bool>>.FromConverter(moveFailed));
            }
            else
            {
                return builder.Return(false);
            }
        }

        // ------------------------------------------------------------------ events

        /// <summary>
        /// Sends an event to the server's log with the login token when there is one, without
        /// waiting; a failure is dropped.
        /// </summary>
        internal static void addEvent(ICoreClient<CoreModel, CoreMsg> coreClient, EventType @event)
        {
            FSharpOption<string> token = OptionModule.Map(FuncConvert.FromFunc((TokenResult result) => result.Token), coreClient.Model.ddo);
            FSharpAsync.Start(FSharpAsync.Ignore(asResult(API.Event.Invoke(Tuple.Create(token, @event)))), null);
        }

        // ------------------------------------------------------------------ tryGetConnection (PeerAPI.TryGetConnection)

        internal static FSharpFunc<Unit, bool> keepWaiting(ICoreClient<CoreModel, CoreMsg> coreClient) => new HubNotReady(coreClient);

        internal static FSharpFunc<Unit, FSharpAsync<Unit>> waitStep(FSharpRef<int> waitedMS) => new WaitLoopBody(waitedMS);

        internal static FSharpFunc<Tuple<CoreModel, CoreModel, CoreMsg>, FSharpOption<Unit>> connectingFinished(ICoreClient<CoreModel, CoreMsg> coreClient, Device device, DateTime beginOn) =>
            new LogDeviceConnected(coreClient, device, beginOn);

        internal static FSharpFunc<Unit, Unit> ignoreTimeout => Identity.Instance;

        internal static FSharpFunc<Unit, FSharpAsync<Peer>> afterConnecting(ICoreClient<CoreModel, CoreMsg> coreClient, SharedWithMe share, Device device) =>
            new TakeConnectedPeer(coreClient, share, device);

        internal static FSharpFunc<Tuple<CoreModel, CoreModel, CoreMsg>, FSharpOption<Unit>> peerConnected(Device device) => new DeviceConnectedFilter(device);

        internal static FSharpFunc<Unit, Unit> requestConnection(ICoreClient<CoreModel, CoreMsg> coreClient, SharedWithMe share) => new BeginConnect(coreClient, share);

        // ------------------------------------------------------------------ GetEntryInfo (PeerAPI.EntryMetadataLookup)

        /// <summary>Folder when the folder check found one, else the file's metadata, else None.</summary>
        [Serializable]
        internal sealed class EntryMetadataAfterFolderCheck : FSharpFunc<bool, FSharpAsync<FSharpOption<EntryMetadata>>>
        {
            public ICoreClient<CoreModel, CoreMsg> coreClient;

            public string localPath;

            [DebuggerNonUserCode]
            internal EntryMetadataAfterFolderCheck(ICoreClient<CoreModel, CoreMsg> coreClient, string localPath)
            {
                this.coreClient = coreClient;
                this.localPath = localPath;
            }

            public override FSharpAsync<FSharpOption<EntryMetadata>> Invoke(bool dExists)
            {
                var builder = ExtraTopLevelOperators.DefaultAsyncBuilder;
                if (dExists)
                    return builder.Return(FSharpOption<EntryMetadata>.Some(EntryMetadata.Folder));
                return builder.Bind(coreClient.Model.dds.FileExists(localPath), FSharpFunc<bool, FSharpAsync<FSharpOption<EntryMetadata>>>.FromConverter(fExists =>
                {
                    if (fExists)
                        return builder.Bind(coreClient.Model.dds.GetFileMetadata(localPath), FSharpFunc<FileMetaData, FSharpAsync<FSharpOption<EntryMetadata>>>.FromConverter(m =>
                            builder.Return(FSharpOption<EntryMetadata>.Some(EntryMetadata.NewFile(m)))));
                    return builder.Return<FSharpOption<EntryMetadata>>(null);
                }));
            }
        }

        [Serializable]
        internal sealed class FolderCheckBind : FSharpFunc<AsyncActivation<FSharpOption<EntryMetadata>>, AsyncReturn>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpAsync<bool> computation;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<bool, FSharpAsync<FSharpOption<EntryMetadata>>> binder;

            [DebuggerNonUserCode]
            internal FolderCheckBind(FSharpAsync<bool> computation, FSharpFunc<bool, FSharpAsync<FSharpOption<EntryMetadata>>> binder)
            {
                this.computation = computation;
                this.binder = binder;
            }

            public override AsyncReturn Invoke(AsyncActivation<FSharpOption<EntryMetadata>> ctxt) =>
                AsyncPrimitives.Bind(ctxt, computation, binder);
        }

        [Serializable]
        internal sealed class ReturnUnflaggedEntry : FSharpFunc<AsyncActivation<FSharpOption<EntryMetadata>>, AsyncReturn>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpOption<EntryMetadata> value;

            [DebuggerNonUserCode]
            internal ReturnUnflaggedEntry(FSharpOption<EntryMetadata> value)
            {
                this.value = value;
            }

            public override AsyncReturn Invoke(AsyncActivation<FSharpOption<EntryMetadata>> ctxt) =>
                AsyncActivation<FSharpOption<EntryMetadata>>.Success(ctxt, value);
        }

        [Serializable]
        internal sealed class ReturnMissingEntry : FSharpFunc<AsyncActivation<FSharpOption<EntryMetadata>>, AsyncReturn>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpOption<EntryMetadata> value;

            [DebuggerNonUserCode]
            internal ReturnMissingEntry(FSharpOption<EntryMetadata> value)
            {
                this.value = value;
            }

            public override AsyncReturn Invoke(AsyncActivation<FSharpOption<EntryMetadata>> ctxt) =>
                AsyncActivation<FSharpOption<EntryMetadata>>.Success(ctxt, value);
        }

        // ------------------------------------------------------------------ SharePath (PeerAPI.ShareForPathAndConnect)

        internal sealed partial class ShareForPathBody
        {
            public Peer peer;

            public ICoreClient<CoreModel, CoreMsg> coreClient;

            public string initialPath;

            [DebuggerNonUserCode]
            internal ShareForPathBody(Peer peer, ICoreClient<CoreModel, CoreMsg> coreClient, string initialPath)
            {
                this.peer = peer;
                this.coreClient = coreClient;
                this.initialPath = initialPath;
            }
        }

        /// <summary>A known share, fetched from the server: mapped again, then answered.</summary>
        [Serializable]
        internal sealed class MapKnownShare : FSharpFunc<Tuple<string, FSharpList<ShareMember>>, FSharpAsync<Tuple<string, Guid, FSharpList<ShareMember>>>>
        {
            public ICoreClient<CoreModel, CoreMsg> coreClient;

            public string path;

            public Guid shareId;

            [DebuggerNonUserCode]
            internal MapKnownShare(ICoreClient<CoreModel, CoreMsg> coreClient, string path, Guid shareId)
            {
                this.coreClient = coreClient;
                this.path = path;
                this.shareId = shareId;
            }

            public override FSharpAsync<Tuple<string, Guid, FSharpList<ShareMember>>> Invoke(Tuple<string, FSharpList<ShareMember>> shareInfo) =>
                addMappedPath(coreClient, path, shareId, shareInfo);
        }

        [Serializable]
        internal sealed class KnownShareBind : FSharpFunc<AsyncActivation<Tuple<string, Guid, FSharpList<ShareMember>>>, AsyncReturn>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpAsync<Tuple<string, FSharpList<ShareMember>>> computation;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<Tuple<string, FSharpList<ShareMember>>, FSharpAsync<Tuple<string, Guid, FSharpList<ShareMember>>>> binder;

            [DebuggerNonUserCode]
            internal KnownShareBind(FSharpAsync<Tuple<string, FSharpList<ShareMember>>> computation, FSharpFunc<Tuple<string, FSharpList<ShareMember>>, FSharpAsync<Tuple<string, Guid, FSharpList<ShareMember>>>> binder)
            {
                this.computation = computation;
                this.binder = binder;
            }

            public override AsyncReturn Invoke(AsyncActivation<Tuple<string, Guid, FSharpList<ShareMember>>> ctxt) =>
                AsyncPrimitives.Bind(ctxt, computation, binder);
        }

        /// <summary>
        /// A path not shared yet: a folder, or the file with its metadata, becomes a new share on
        /// the server (named after the path, on this device), which is then mapped to the path.
        /// </summary>
        [Serializable]
        internal sealed class CreateShareForPath : FSharpFunc<bool, FSharpAsync<Tuple<string, Guid, FSharpList<ShareMember>>>>
        {
            public ICoreClient<CoreModel, CoreMsg> coreClient;

            public string path;

            public string name;

            [DebuggerNonUserCode]
            internal CreateShareForPath(ICoreClient<CoreModel, CoreMsg> coreClient, string path, string name)
            {
                this.coreClient = coreClient;
                this.path = path;
                this.name = name;
            }

            public override FSharpAsync<Tuple<string, Guid, FSharpList<ShareMember>>> Invoke(bool isDir)
            {
                var builder = ExtraTopLevelOperators.DefaultAsyncBuilder;
                FSharpAsync<EntryMetadata> metadata = isDir
                    ? builder.Return(EntryMetadata.Folder)
                    : builder.Bind(coreClient.Model.dds.GetFileMetadata(path), FSharpFunc<FileMetaData, FSharpAsync<EntryMetadata>>.FromConverter(m => builder.Return(EntryMetadata.NewFile(m))));
                return builder.Bind(metadata, FSharpFunc<EntryMetadata, FSharpAsync<Tuple<string, Guid, FSharpList<ShareMember>>>>.FromConverter(entry =>
                {
                    TokenResult session = coreClient.Model.ddo.Value;
                    FSharpAsync<Tuple<Guid, FSharpList<ShareMember>>> created = API.CreateShare.Invoke(Tuple.Create(session.Token, name, entry, session.DeviceId));
                    return builder.Bind(created, FSharpFunc<Tuple<Guid, FSharpList<ShareMember>>, FSharpAsync<Tuple<string, Guid, FSharpList<ShareMember>>>>.FromConverter(share =>
                        addMappedPath(coreClient, path, share.Item1, Tuple.Create(name, share.Item2))));
                }));
            }
        }

        [Serializable]
        internal sealed class NewShareBind : FSharpFunc<AsyncActivation<Tuple<string, Guid, FSharpList<ShareMember>>>, AsyncReturn>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpAsync<bool> computation;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<bool, FSharpAsync<Tuple<string, Guid, FSharpList<ShareMember>>>> binder;

            [DebuggerNonUserCode]
            internal NewShareBind(FSharpAsync<bool> computation, FSharpFunc<bool, FSharpAsync<Tuple<string, Guid, FSharpList<ShareMember>>>> binder)
            {
                this.computation = computation;
                this.binder = binder;
            }

            public override AsyncReturn Invoke(AsyncActivation<Tuple<string, Guid, FSharpList<ShareMember>>> ctxt) =>
                AsyncPrimitives.Bind(ctxt, computation, binder);
        }

        // ------------------------------------------------------------------ opening a file of a peer (PeerAPI.OpenPeerFile)

        /// <summary>Calls success once, from whichever of the open event and the state check comes first.</summary>
        internal static void onDataChannelOpen(RTCDataChannelBase dc, FSharpFunc<Unit, Unit> success, FSharpRef<bool> successCalled, Unit unitVar)
        {
            lock (successCalled)
            {
                if (successCalled.contents)
                    return;
                successCalled.contents = true;
            }
            success.Invoke(null);
        }

        internal sealed partial class CreateStreamForEntry
        {
            /// <summary>
            /// A file's stream: the transfer request (binary chunks when both sides have
            /// capability bit 4, else text chunks of 3/4 of the chunk size), a wait until the peer
            /// has a virtual channel manager, then the transfer stream over them. Anything but a
            /// file cannot be opened.
            /// </summary>
            public override FSharpAsync<IStream> Invoke(FSharpOption<EntryMetadata> entry)
            {
                if (entry != null && entry.Value is EntryMetadata.File file)
                {
                    FileMetaData m = file.Item;
                    bool binary = (peer.dbz.Value.SupportedCapabilities & 4L) == 4L && (Config.SupportedCapabilities & 4L) == 4L;
                    TransferRequest request = new TransferRequest(Guid.NewGuid(), path, binary ? DownloadType.Binary : DownloadType.String, binary ? (int)Config.chunkSize : (int)(Config.chunkSize / 4 * 3));
                    FSharpAsync<Unit> waitForConnections = ExtraTopLevelOperators.DefaultAsyncBuilder.While(new PeerHasNoConnections(peer), ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(ShortSleep.Instance));
                    FSharpAsync<IStream> transferStream = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(new CreateTransferStream(peer, m, request));
                    return AsyncPrimitives.MakeAsync(new BindThenStream(waitForConnections, new ReturnStreamComputation(transferStream)));
                }
                throw new Exception("Cannot Open File");
            }
        }
    }
}
