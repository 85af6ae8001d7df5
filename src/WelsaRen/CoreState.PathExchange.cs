using System;
using System.Threading;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Shared;
using static Shared.Client;
using static WelsaRen.WebRTC;
using WriteMessage = System.Tuple<Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Core.FSharpValueOption<System.ReadOnlyMemory<byte>>>;

namespace WelsaRen;

public static partial class CoreState
{
    /// <summary>
    /// Permissions are bit flags; a value of 3 grants both read and write.
    /// </summary>
    private const long ReadPermission = 1L;
    private const long WritePermission = 2L;

    /// <summary>
    /// Handle a peer's request to exchange (upload or download) the file at the mapped path.
    /// </summary>
    /// <param name="peerId">Instance of Peer Id from CoreModel.</param>
    /// <param name="dataChannel">Instance of RTC Data Channel to send the request</param>
    /// <param name="model">Instance of CoreModel</param>
    /// <param name="transferRequest">Instance of client TransferRequest containing details specifying the type of transfer requested.</param>
    /// <param name="waitForClose">Computation that completes when the transfer closes.</param>
    /// <returns>A computation that runs the transfer, or does nothing when it is not permitted or the file does not exist.</returns>
    public static FSharpAsync<Unit> requestPathExchange(PeerId peerId, RTCDataChannelBase dataChannel,
        CoreTypes.CoreModel model, CoreTypes.TransferRequest transferRequest, FSharpAsync<Unit> waitForClose) {
        var asyncBuilder = ExtraTopLevelOperators.DefaultAsyncBuilder;
        // requestGuid and startTime are not read anywhere in this method.
        var requestGuid = Guid.NewGuid();

        FSharpAsync<Unit> Write(string path, long permissions, FileMetaData metadata,
            CoreTypes.NetworkStream writeNetworkStream,
            FSharpMailboxProcessor<WriteMessage> writeProcessor) {
            // Without read permission the stream comes from noReadFileStream, so the send step
            // still runs through the same Using path.
            var readFileStream = (permissions & ReadPermission) == ReadPermission
                ? model.dds.OpenFile(path)
                : asyncBuilder.Delay(noReadFileStream);

            return asyncBuilder.Bind(readFileStream,
                FSharpFunc<Streams.IStream, FSharpAsync<Unit>>.FromConverter(stream =>
                    asyncBuilder.Using(stream,
                        new UseReadFileStream(peerId, dataChannel, model, transferRequest, waitForClose, metadata,
                            writeNetworkStream, writeProcessor))));
        }

        FSharpAsync<Unit> Read(string path, long permissions, FSharpRef<long> totalBytesRead, FileMetaData metadata,
            CoreTypes.NetworkStream writeNetworkStream) {
            // Without write permission the stream comes from noWriteFileStream; a read-only
            // request still gets a stream to bind to.
            var writeFileStream =
                (permissions & WritePermission) == WritePermission
                    ? model.dds.OpenFile(path)
                    : asyncBuilder.Delay(noWriteFileStream);

            // Disposal nests inside out: the write processor is disposed first, then the file
            // stream, so no chunk is written after the file closes.
            return asyncBuilder.Bind(writeFileStream,
                FSharpFunc<Streams.IStream, FSharpAsync<Unit>>.FromConverter(fileStream =>
                    asyncBuilder.Using(fileStream,
                        FSharpFunc<Streams.IStream, FSharpAsync<Unit>>.FromConverter(stream =>
                            // Message handlers, determines what to do with the stream data
                            asyncBuilder.Using(
                                FSharpMailboxProcessor<WriteMessage>.Start(
                                    receiveFileChunks(dataChannel, totalBytesRead, stream),
                                    FSharpOption<CancellationToken>.None),
                                FSharpFunc<FSharpMailboxProcessor<WriteMessage>, FSharpAsync<Unit>>.FromConverter(
                                    writeProcessor =>
                                        Write(path, permissions, metadata, writeNetworkStream, writeProcessor)))))));
        }

        // Both lookups assume the peer is present in model.ddg; an unknown peer id is not handled
        // here.
        var peer = model.ddg[peerId.Id];
        // .Value assumes the mapper returns Some for the requested channel; a None result throws
        // instead of skipping the request.
        var (_, permissions, path) = PeerAPI.pathMapper(peer, model, transferRequest.Path).Value;
        // See if the client has permission to read or write
        if ((permissions & ReadPermission) == ReadPermission || (permissions & WritePermission) == WritePermission) {
            return asyncBuilder.Bind(model.dds.FileExists(path),
                FSharpFunc<bool, FSharpAsync<Unit>>.FromConverter(fExists => {
                    if (fExists) {
                        // Shared by reference with receiveFileChunks, which adds to it as chunks
                        // are written.
                        var totalBytesRead = new FSharpRef<long>(0L);
                        var startTime = DateTime.Now;
                        // Get the expected file data before beginning the transfer
                        return asyncBuilder.Bind(model.dds.GetFileMetadata(path),
                            FSharpFunc<FileMetaData, FSharpAsync<Unit>>.FromConverter(metadata =>
                                asyncBuilder.Using(
                                    new CoreTypes.NetworkStream(model.ddg.TryFind(peerId.Id).Value, dataChannel,
                                        transferRequest, metadata, false, true, null, null),
                                    FSharpFunc<CoreTypes.NetworkStream, FSharpAsync<Unit>>.FromConverter(
                                        writeNetworkStream =>
                                            Read(path, permissions,
                                                totalBytesRead,
                                                metadata, writeNetworkStream)))));
                    }

                    // A missing file ends the request quietly, with no error sent back.
                    return asyncBuilder.Zero();
                }));
        }

        // Ignore the request as neither Read nor Write is permitted on this file path (probably a disabled
        // file) and no error condition exists.
        return asyncBuilder.Zero();
    }
}
