/*
 * Wraps a peer's file store in F# async workflows and an async sequence. GetFile, IsFolder and
 * CreateFolder each build a delayed workflow that binds the peer from CoreAPI.GetPeer and then
 * calls that peer's files functions. GetFile then waits for a main RTC connection before starting
 * a download. ListFiles pages through filtered, sorted results. It prefixes each name with the
 * requested path and fetches the next page only while pages come back full.
 */
using System;
using System.IO;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using FSharp.Control;
using SIPSorcery.Net;
using Streams;
using CoreTypes;
using Shared;

namespace WelsaRen {
public static partial class PeerAPI
{
    public static FSharpAsync<IStream> GetFile(string path)
    {
        FSharpAsync<Peer> peerTask = CoreAPI.GetPeer();

        return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(FuncConvert.FromFunc<Unit, FSharpAsync<IStream>>(unitVar =>
            ExtraTopLevelOperators.DefaultAsyncBuilder.Bind(peerTask, FuncConvert.FromFunc<Peer, FSharpAsync<IStream>>(peer =>
                ExtraTopLevelOperators.DefaultAsyncBuilder.Bind(
                    peer.files.getFile.Invoke(path)
                    ,FuncConvert.FromFunc<FSharpOption<EntryMetadata>, FSharpAsync<IStream>>(info => {
                        // A null option means no entry was found. Only file entries go on to a
                        // download; folders and missing paths throw.
                        if (info != null && info.Value is EntryMetadata.File file) {
                            FileMetaData fileData = file.Item;
                            // Binary transfer needs capability bit 4 on both sides. For example, a
                            // peer value of 6 with a local value of 5 gives 4 and 4, so the result
                            // is true; a local value of 3 gives 0, so it is false.
                            bool mergeRq = (((long)peer.nmConnectionDetails.Value.nmCapabilities & 4L) == 4L && ((long)Config.SupportedCapabilities& 4L) == 4L );
                            // Binary uses the full chunk size, while string transfer uses three
                            // quarters of it. For example, a chunk size of 1024 gives 768.
                            var TransferRequest = new TransferRequest(Guid.NewGuid(), path, mergeRq == true ? DownloadType.Binary : DownloadType.String , mergeRq == true ? (int)Config.chunkSize : (int)(Config.chunkSize / 4 * 3) );
                            AuxConnection[] connections = Array.FindAll(peer.auxConnections, element => element.readyState == RTCDataChannelState.open); 
                            // Polls every millisecond until mainConnection is set, with no
                            // timeout, so the download never starts if it stays null.
                            FSharpAsync<Unit> WaitForConnection = ExtraTopLevelOperators.DefaultAsyncBuilder.While(
                                FuncConvert.FromFunc<Unit, bool>(guardArg => Library.RTCConnections.mainConnection == null)
                                ,ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(FuncConvert.FromFunc<Unit, FSharpAsync<Unit>>(sleepArg => FSharpAsync.Sleep(1)))
                                );
                            // Delay defers DownloadFile until the workflow runs this step, so the
                            // call comes after the wait rather than when the workflow is built.
                            FSharpAsync<IStream> download = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(FuncConvert.FromFunc<Unit, FSharpAsync<IStream>>(downloadArg => {
                                IStream obj = PeerFiles.DownloadFile(fileData, TransferRequest);
                                return ExtraTopLevelOperators.DefaultAsyncBuilder.Return(obj);
                            }));
                            // Sequencing the wait before the download means DownloadFile only runs
                            // once mainConnection is non-null.
                            return ExtraTopLevelOperators.DefaultAsyncBuilder.Bind(WaitForConnection, FuncConvert.FromFunc<Unit, FSharpAsync<IStream>>(waited => download));
                        } else { throw new Exception($"Cannot Open File"); }
                    })
                )
            ))
        ));
    }

    /// <summary>
    /// Returns false both for a missing entry and for an entry that is not a folder.
    /// </summary>
    public static FSharpAsync<bool> IsFolder(string path) {
        FSharpAsync<Peer> peerTask = CoreAPI.GetPeer();

        return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(FuncConvert.FromFunc<Unit, FSharpAsync<bool>>(unitVar =>
            ExtraTopLevelOperators.DefaultAsyncBuilder.Bind(peerTask, FuncConvert.FromFunc<Peer, FSharpAsync<bool>>(peer =>
                ExtraTopLevelOperators.DefaultAsyncBuilder.Bind(
                    peer.files.getFile.Invoke(path)
                    ,FuncConvert.FromFunc<FSharpOption<EntryMetadata>, FSharpAsync<bool>>(info =>
                        ExtraTopLevelOperators.DefaultAsyncBuilder.Return(info != null && info.Value.IsFolder))
                )
            ))
        ));
    }

    /// <summary>
    /// The value returned by createEntry is discarded, so callers only learn that the call
    /// completed.
    /// </summary>
    public static FSharpAsync<Unit> CreateFolder(string path)
    {
        FSharpAsync<Peer> peerTask = CoreAPI.GetPeer();

        return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(FuncConvert.FromFunc<Unit, FSharpAsync<Unit>>(unitVar =>
            ExtraTopLevelOperators.DefaultAsyncBuilder.Bind(peerTask, FuncConvert.FromFunc<Peer, FSharpAsync<Unit>>(peer =>
                ExtraTopLevelOperators.DefaultAsyncBuilder.Bind(
                    FSharpAsync.Ignore(peer.files.createEntry.Invoke(
                        PeerPathOperations.NewCreate(PeerEntryType.Folder, path)))
                    ,FuncConvert.FromFunc<Unit, FSharpAsync<Unit>>(created => ExtraTopLevelOperators.DefaultAsyncBuilder.Return(default(Unit)))
                )
            ))
        ));
    }

    /// <summary>
    /// Each call fetches one page, starting at currentPage, and then recurses for the following
    /// page.
    /// </summary>
    public static IAsyncEnumerable<Tuple<string, EntryMetadata>> ListFiles(string path,int pageSize,string filter,string sortby,bool isAsc,bool recursive,int currentPage = 0)
    {
        var pageTask = OnlyPeerAPI.FilterSort(path, filter, sortby, isAsc,pageSize, currentPage);

        return AsyncSeqExtensions.asyncSeq.Bind(pageTask, FuncConvert.FromFunc<Tuple<string, EntryMetadata>[], IAsyncEnumerable<Tuple<string, EntryMetadata>>>(page => {
            if (page.Length>0)
            {
                return AsyncSeqExtensions.asyncSeq.Combine(
                    AsyncSeqExtensions.asyncSeq.For(page, FuncConvert.FromFunc<Tuple<string, EntryMetadata>, IAsyncEnumerable<Tuple<string, EntryMetadata>>>((tuple) => {
                        var (name, data ) = tuple;
                        // Slashes are trimmed on both sides before joining, so "/docs/" and
                        // "/a.txt" become "/docs/a.txt".
                        string newPath = path.TrimEnd('/') + '/' + name.TrimStart('/');
                        return AsyncSeq.singleton(Tuple.Create(newPath,data));
                    })),
                    AsyncSeqExtensions.asyncSeq.Delay(FuncConvert.FromFunc<Unit, IAsyncEnumerable<Tuple<string, EntryMetadata>>>(unitVar => {
                        // Because this runs inside Delay, the next page is requested only after
                        // the consumer has read this page's items. A full page may mean more
                        // results remain. When the total is an exact multiple of pageSize, one
                        // extra request returns an empty page, and the sequence ends there.
                        if (page.Length == pageSize)
                        {
                            return PeerAPI.ListFiles(path,pageSize,filter,sortby,isAsc,recursive,currentPage + 1);
                        } else 
                        {
                            return AsyncSeq.empty<Tuple<string,EntryMetadata>>(); 
                        } }))
                );
            } else 
            {
                return AsyncSeq.empty<Tuple<string,EntryMetadata>>(); 
            } 
        }));  
    }
}
}
