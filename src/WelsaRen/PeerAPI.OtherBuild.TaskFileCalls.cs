using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CoreTypes;
using Shared;
using SIPSorcery.Net;
using System.Security.Policy;
using CoreTypes.Platform;
using System.IO;
using Client.Lib;
using System.Net.Http;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Control;
using CoreTypes.RoomServer;
using static Library.Eto.InitUtils;
using CoreTypes.RoomServer.ClientToRoomServer;
using static CoreTypes.RoomServer.ClientToRoomServer.Data.Reply;

#nullable enable
namespace WelsaRen
{
    using static Library.Eto.InitUtils;

    public static partial class PeerAPI
    {
        /// <summary>
        /// Returns the metadata of a file on the connected peer. The task faults if the path is not
        /// a file.
        /// </summary>
        public static Task<FileMetaData> GetFileInfoAsync(string path)
        {
            FSharpAsync<Peer> peerTask = dcc;
            return new Func<Task<FileMetaData>>(async delegate
            {
                // The peer is awaited fresh on every call, with no cancellation token; the
                // returned task waits as long as obtaining the peer does.
                var peer = await FSharpAsync.StartAsTask(peerTask, (FSharpOption<TaskCreationOptions>)null, (FSharpOption<CancellationToken>)null);
                Func<Peer, Task<FileMetaData>> binder = async delegate (Peer peer)
                {
                    var info = await FSharpAsync.StartAsTask(peer.dcc.dbn.Invoke(path), (FSharpOption<TaskCreationOptions>)null, (FSharpOption<CancellationToken>)null);
                    // A null option means the peer returned no entry for the path; that case falls
                    // through to the same exception as a folder.
                    if (info != null)
                    {
                        var entry = info.Value;
                        if (entry.IsFile)
                        {
                            var file = ((EntryMetadata.File)entry).Item;
                            return file;
                        }
                    }
                    // Callers get this exception both for a folder and for a missing entry, so the
                    // message does not tell the two apart.
                    throw new Exception("Entry is folder");

                };
                return await binder((Peer)peer);
            })();
        }
        public static Task CopyFile(string pathFrom, string pathTo)
        {
            FSharpAsync<Peer> peerTask = dcc;
            return new Func<Task<Unit>>(async delegate
            {
                var peer = await FSharpAsync.StartAsTask(peerTask, (FSharpOption<TaskCreationOptions>)null, (FSharpOption<CancellationToken>)null);
                Func<Peer, Task<Unit>> binder = delegate (Peer peer)
                {
                    // The bool reply from the peer is discarded, so the returned task completes
                    // even if the peer reports the copy as not done.
                    return FSharpAsync.StartAsTask(FSharpAsync.Ignore<bool>(peer.dcc.dbo.Invoke(PeerPathOperations.NewCopy(pathFrom, pathTo))), (FSharpOption<TaskCreationOptions>)null, (FSharpOption<CancellationToken>)null);
                };
                return await binder((Peer)peer);
            })();
        }
        public static Task MoveFile(string pathFrom, string pathTo)
        {
            FSharpAsync<Peer> peerTask = dcc;
            return new Func<Task<Unit>>(async delegate
            {
                var peer = await FSharpAsync.StartAsTask(peerTask, (FSharpOption<TaskCreationOptions>)null, (FSharpOption<CancellationToken>)null);
                Func<Peer, Task<Unit>> binder = delegate (Peer peer)
                {
                    return FSharpAsync.StartAsTask(FSharpAsync.Ignore<bool>(peer.dcc.dbo.Invoke(PeerPathOperations.NewMove(PeerEntryType.File, pathFrom, pathTo))), (FSharpOption<TaskCreationOptions>)null, (FSharpOption<CancellationToken>)null);
                };
                return await binder((Peer)peer);
            })();
        }
        public static Task DeleteFile(string path)
        {
            FSharpAsync<Peer> peerTask = dcc;
            return new Func<Task<Unit>>(async delegate
            {
                var peer = await FSharpAsync.StartAsTask(peerTask, (FSharpOption<TaskCreationOptions>)null, (FSharpOption<CancellationToken>)null);
                Func<Peer, Task<Unit>> binder = delegate (Peer peer)
                {
                    return FSharpAsync.StartAsTask(FSharpAsync.Ignore<bool>(peer.dcc.dbo.Invoke(PeerPathOperations.NewDelete(PeerEntryType.File, path))), (FSharpOption<TaskCreationOptions>)null, (FSharpOption<CancellationToken>)null);
                };
                return await binder((Peer)peer);
            })();
        }

        public static Task CreateFolder(string path)
        {
            FSharpAsync<Peer> peerTask = dcc;
            return new Func<Task<Unit>>(async delegate
            {
                var peer = await FSharpAsync.StartAsTask(peerTask, (FSharpOption<TaskCreationOptions>)null, (FSharpOption<CancellationToken>)null);
                Func<Peer, Task<Unit>> binder = delegate (Peer peer)
                {
                    return FSharpAsync.StartAsTask(FSharpAsync.Ignore<bool>(peer.dcc.dbo.Invoke(PeerPathOperations.NewCreate(PeerEntryType.File, path))), (FSharpOption<TaskCreationOptions>)null, (FSharpOption<CancellationToken>)null);
                };
                return await binder((Peer)peer);
            })();
        }
        /// <summary>
        /// Waits for the given span, then reports whether any of the peer's connections is up.
        /// </summary>
        public static async Task<FSharpOption<Unit>?> isConnected(TimeSpan d)
        {
            await Task.Delay(d);
            // The delay always runs before the check, so callers wait the full span even when a
            // connection is already up. The result is true only if at least one entry reports
            // Connected; an empty list gives null.
            if ((await FSharpAsync.StartAsTask(dcc, (FSharpOption<TaskCreationOptions>)null, (FSharpOption<CancellationToken>)null)).aux.Any(a => a.dbw == ConnectionStatus.Connected) == false)
            { return null; }
            // F# represents unit as null on the .NET side, so Some(null) is the "connected" value
            // and a null option means "not connected".
            return FSharpOption<Unit>.Some(null!);

        }
    }
}
