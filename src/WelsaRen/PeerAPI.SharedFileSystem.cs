using System;
using System.IO;
using FSharp.Control;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Shared;
using Thoth.Json.Net;
using static WelsaRen.CoreTypes;

namespace WelsaRen
{
    public static partial class PeerAPI
    {
        /// <summary>
        /// The file system of a share on another device, as sharedFS mounts it: its name is the
        /// share's. Its paths are the peer's ("/&lt;share or device id&gt;/..."); each call awaits
        /// the connected peer, then asks its API: GetEntryInfo for what an entry is, ListEntries a
        /// page at a time for a folder, PathOperations for changes (a refused one throws), and
        /// CreateStreamForEntry for a file's contents.
        /// </summary>
        internal sealed class FileSystem : Dependencies.IFileSystem
        {
            internal readonly SharedWithMe share;
            internal readonly FSharpAsync<Peer> peerTask;

            internal FileSystem(SharedWithMe share, FSharpAsync<Peer> peerTask)
            {
                this.share = share;
                this.peerTask = peerTask;
            }

            private static FSharpAsyncBuilder builder => ExtraTopLevelOperators.DefaultAsyncBuilder;

            private FSharpAsync<T> withPeer<T>(Func<Peer, FSharpAsync<T>> body) =>
                builder.Bind(peerTask, FSharpFunc<Peer, FSharpAsync<T>>.FromConverter(peer => body(peer)));

            private FSharpAsync<FSharpOption<EntryMetadata>> entryInfo(string path) =>
                withPeer(peer => peer.dcc.GetEntryInfo.Invoke(path));

            private FSharpAsync<Unit> perform(PeerPathOperations operation) =>
                withPeer(peer => builder.Bind(peer.dcc.PathOperations.Invoke(operation), FSharpFunc<bool, FSharpAsync<Unit>>.FromConverter(done =>
                {
                    if (!done)
                        throw new IOException("The device refused " + operation);
                    return builder.Zero();
                })));

            public FSharpAsync<bool> FileExists(string path) => isFileOnPeer(peerTask, path);

            public FSharpAsync<FileMetaData> GetFileMetadata(string path) =>
                builder.Bind(entryInfo(path), FSharpFunc<FSharpOption<EntryMetadata>, FSharpAsync<FileMetaData>>.FromConverter(info =>
                {
                    if (info != null && info.Value is EntryMetadata.File file)
                        return builder.Return(file.Item);
                    throw new FileNotFoundException("Not found", path);
                }));

            public FSharpAsync<Unit> CopyFile(string pathFrom, string pathTo) => perform(PeerPathOperations.NewCopy(pathFrom, pathTo));

            public FSharpAsync<Unit> MoveFile(string pathFrom, string pathTo) => perform(PeerPathOperations.NewMove(PeerEntryType.File, pathFrom, pathTo));

            public FSharpAsync<Unit> DeleteFile(string path) => perform(PeerPathOperations.NewDelete(PeerEntryType.File, path));

            public FSharpAsync<Unit> CreateFile(string path) => perform(PeerPathOperations.NewCreate(PeerEntryType.File, path));

            public FSharpAsync<Streams.IStream> OpenFile(string path) =>
                withPeer(peer => builder.Bind(peer.dcc.GetEntryInfo.Invoke(path), new CreateStreamForEntry(path, peer)));

            public FSharpAsync<bool> DirectoryExists(string path) =>
                builder.Bind(entryInfo(path), FSharpFunc<FSharpOption<EntryMetadata>, FSharpAsync<bool>>.FromConverter(info =>
                    builder.Return(info != null && info.Value.IsFolder)));

            public FSharpAsync<Unit> CreateDirectory(string path) => perform(PeerPathOperations.NewCreate(PeerEntryType.Folder, path));

            /// <summary>
            /// The entries a page at a time, the next page asked for only when the one before was
            /// full. The peer names each entry by its path under the listed folder (a file listed
            /// by itself by the path asked for), so each is joined to path.
            /// </summary>
            public IAsyncEnumerable<Tuple<string, EntryMetadata>> EnumerateEntries(string path, FSharpOption<int> pageSize, FSharpOption<string> filter, FSharpOption<string> sortby, FSharpOption<bool> isAsc, FSharpOption<bool> recursive) =>
                listPage(path, Operators.DefaultArg(pageSize, 100), Operators.DefaultArg(filter, ""), Operators.DefaultArg(sortby, ""), Operators.DefaultArg(isAsc, true), Operators.DefaultArg(recursive, false), 0);

            private IAsyncEnumerable<Tuple<string, EntryMetadata>> listPage(string path, int pageSize, string filter, string sortby, bool isAsc, bool recursive, int page)
            {
                var seq = AsyncSeqExtensions.asyncSeq;
                FSharpAsync<Tuple<string, EntryMetadata>[]> entries = withPeer(peer => peer.dcc.ListEntries.Invoke(Tuple.Create(page, pageSize, path, filter, sortby, isAsc, recursive)));
                return seq.Bind(entries, FSharpFunc<Tuple<string, EntryMetadata>[], IAsyncEnumerable<Tuple<string, EntryMetadata>>>.FromConverter(found =>
                {
                    Tuple<string, EntryMetadata>[] joined = Array.ConvertAll(found, entry =>
                        Tuple.Create(entry.Item1 == path.Trim('/') ? path : path.TrimEnd('/') + "/" + entry.Item1.TrimStart('/'), entry.Item2));
                    IAsyncEnumerable<Tuple<string, EntryMetadata>> next = found.Length == pageSize
                        ? seq.Delay(FSharpFunc<Unit, IAsyncEnumerable<Tuple<string, EntryMetadata>>>.FromConverter(_ => listPage(path, pageSize, filter, sortby, isAsc, recursive, page + 1)))
                        : AsyncSeq.empty<Tuple<string, EntryMetadata>>();
                    return seq.Combine(AsyncSeq.ofSeq(joined), next);
                }));
            }

            public FSharpAsync<Unit> DeleteDirectory(string path) => perform(PeerPathOperations.NewDelete(PeerEntryType.Folder, path));

            public FSharpAsync<Unit> MoveDirectory(string pathFrom, string pathTo) => perform(PeerPathOperations.NewMove(PeerEntryType.Folder, pathFrom, pathTo));

            public FSharpAsync<Unit> SetFileLength(string path, long length) => perform(PeerPathOperations.NewSetLength(path, length));

            public string Name() => share.Name;

            public string NativePath() => "";

            public void Dispose()
            {
            }
        }
    }

    /// <summary>
    /// The client side of another device's API: each field sends the call as a signed
    /// PeerMsg.Request over the peer's main data channel and completes with the answer
    /// (CoreState.response) or fails with the error the device sent back (ResponseError).
    /// </summary>
    [CompilationMapping(SourceConstructFlags.Module)]
    public static class PeerAPIImplementation
    {
        private static FSharpFunc<TArg, FSharpAsync<TResult>> notConnected<TArg, TResult>() =>
            FSharpFunc<TArg, FSharpAsync<TResult>>.FromConverter(_ => ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(FSharpFunc<Unit, FSharpAsync<TResult>>.FromConverter(__ =>
                throw new InvalidOperationException("The peer is not connected yet"))));

        /// <summary>The peer API a peer has before its main channel has built the real one.</summary>
        public static IPeerAPI emptyProxy { get; } = new IPeerAPI(
            notConnected<Tuple<int, int, string, string, string, bool, bool>, Tuple<string, EntryMetadata>[]>(),
            notConnected<string, FSharpOption<EntryMetadata>>(),
            notConnected<PeerPathOperations, bool>(),
            notConnected<string, Tuple<string, Guid, FSharpList<ShareMember>>>(),
            notConnected<Unit, Unit>());

        public static IPeerAPI buildProxy(CoreModel model, WebRTC.RTCDataChannelBase dataChannel, FSharpFunc<CoreMsg, Unit> dispatch) =>
            new IPeerAPI(
                request<Tuple<int, int, string, string, string, bool, bool>, Tuple<string, EntryMetadata>[]>(model, dataChannel, dispatch, "ListEntries"),
                request<string, FSharpOption<EntryMetadata>>(model, dataChannel, dispatch, "GetEntryInfo"),
                request<PeerPathOperations, bool>(model, dataChannel, dispatch, "PathOperations"),
                request<string, Tuple<string, Guid, FSharpList<ShareMember>>>(model, dataChannel, dispatch, "SharePath"),
                request<Unit, Unit>(model, dataChannel, dispatch, "Ping"));

        /// <summary>
        /// One call: the answer's callback is registered with the core (AddCallBack) before the
        /// request goes out, so the answer, which arrives as a later message, finds it.
        /// </summary>
        private static FSharpFunc<TArg, FSharpAsync<TResult>> request<TArg, TResult>(CoreModel model, WebRTC.RTCDataChannelBase dataChannel, FSharpFunc<CoreMsg, Unit> dispatch, string methodName) =>
            FSharpFunc<TArg, FSharpAsync<TResult>>.FromConverter(args => FSharpAsync.FromContinuations(FuncConvert.FromAction<Tuple<FSharpFunc<TResult, Unit>, FSharpFunc<Exception, Unit>, FSharpFunc<OperationCanceledException, Unit>>>(continuations =>
            {
                Guid callBackId = Guid.NewGuid();
                dispatch.Invoke(CoreMsg.NewAddCallBack(callBackId, typeof(TResult),
                    FSharpFunc<object, Unit>.FromConverter(result => continuations.Item1.Invoke((TResult)result)),
                    FSharpFunc<Exception, Unit>.FromConverter(error => continuations.Item2.Invoke(error))));
                string json = Encode.Auto.toString<TArg>(4, args, null, FSharpOption<ExtraCoders>.Some(Config.extra), null);
                dataChannel.SendPeerMsg(model.ddf.Private, WebRTC.PeerMsg.NewRequest(callBackId, methodName, json));
            })));
    }
}
