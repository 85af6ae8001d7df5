using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using FSharp.Control;
using Shared;
using Shared.BridgeMessages;
using static WelsaRen.CoreTypes;
using static WelsaRen.Dependencies;
using static Microsoft.FSharp.Core.OptionModule;
using static WelsaRen.CoreTypes.PeerPathOperations;

namespace WelsaRen {

    public static partial class PeerAPI {
        /// <summary>
        /// The length of a guid's default string form, used to cut the guid off the start of the
        /// first path segment.
        /// </summary>
        internal static int guidLength = Guid.Empty.ToString().Length;

        internal static Guid currentGuid;

        /// <summary>
        /// Maps a remote request path of the form "&lt;device guid&gt;/&lt;segments...&gt;" to
        /// (device guid, granted permission bits, local path). Returns None when there is no token,
        /// the path has no segment after the guid, a segment is "..", or the device or its sharing
        /// map is unknown.
        /// </summary>
        public static FSharpOption<Tuple<Guid, long, string>> pathMapper(Peer peer, CoreModel model, string path) {
            var split = ArrayModule.ToList(path.Split('/', StringSplitOptions.RemoveEmptyEntries));

            FSharpOption<Tuple<Guid, long, string>> cont(FSharpMap<Guid, FSharpMap<Guid, ShareMember>> allSharingWith, FSharpList<string> segments, string guidStr) {
                if (Guid.TryParse(guidStr.Substring(0, guidLength), out var guid)) {
                    var thisDevice = model.ddp.TryFind(guid);
                    var thisSharing = allSharingWith.TryFind(guid);
                    var pivot = new Tuple<FSharpOption<string>, FSharpOption<FSharpMap<Guid, ShareMember>>>(thisDevice, thisSharing);
                    if (thisDevice != null && thisSharing != null) {
                        var sharingWith = thisSharing.Value;
                        Func<long, Guid, long> folder = (effectivePermission, permission) => {
                            // The OR is applied with the running value on both sides; a member not
                            // in sharingWith contributes effectivePermission itself, which leaves
                            // the result unchanged.
                            return (effectivePermission | (DefaultValue(effectivePermission, Map(FSharpFunc<ShareMember, long>.FromConverter(p => p.Permissions), sharingWith.TryFind(permission)))));
                        };
                        // ORs together the Permissions of every share member id listed in the
                        // peer's SharedWith that exists in this device's sharing map, starting
                        // from 0. For example, members with 1 and 8 give 9.
                        var grantedPermissions = SetModule.Fold(FuncConvert.FromFunc(folder), 0L, peer.dcd);
                        // Always include the peers path
                        var prefix = thisDevice.Value.TrimEnd('/');

                        // Segments are rejoined under the device prefix with its trailing slash
                        // removed, so "/data/" plus ["a","b"] gives "/data/a/b", and no segments
                        // gives "/data".
                        var fullPath = prefix + (segments.Length > 0 ? ("/" + string.Join('/', segments)) : "");
                        return FSharpOption<Tuple<Guid, long, string>>.Some(Tuple.Create(guid, grantedPermissions, fullPath));
                    }
                    else {
                        Console.WriteLine("Something wasnt found: {0}", pivot);
                        return null;
                    }
                }
                else {
                    return null;
                }
            }

            var arg0 = Map(FSharpFunc<TokenResult, FSharpMap<Guid, FSharpMap<Guid, ShareMember>>>.FromConverter(token => token.SharingWith), model.ddo);
            if (arg0 != null) {
                var d = arg0.Value;
                // TailOrNull is null only for an empty list, so an empty or all-slash path yields
                // None here.
                if (split.TailOrNull != null) {
                    var segments = split.TailOrNull;
                    var head = split.HeadOrDefault;
                    // Rejecting any ".." segment keeps the mapped path from climbing above the
                    // device's shared folder prefix. Only the first guidLength characters of the
                    // head are parsed, so a longer head is accepted.
                    if (head.Length >= guidLength && ListModule.TryFind(FSharpFunc<string, bool>.FromConverter(y => String.Equals("..", y)), segments) == null) {
                        return cont(d, segments, head);
                    }
                    else
                    {
                        return null;
                    }
                }
                return null;
            }
           return null; 
        }

        /// <summary>
        /// Moves a file or directory only when the source grants both bits 1 and 8 and the target
        /// grants both bits 2 and 4. Any unmapped path or missing bit returns false without
        /// touching the data store.
        /// </summary>
        internal static FSharpAsync<bool> movePath(Peer peer, ICoreClient<CoreModel, CoreMsg> coreClient, PeerPathOperations peerPathOperations) {
            var builder = ExtraTopLevelOperators.DefaultAsyncBuilder;
            var x = (Move)peerPathOperations;
            var fromPath = pathMapper(peer, coreClient.Model, x._pathFrom);
            var toPath = pathMapper(peer, coreClient.Model, x._pathTo);
            var entryType = x._entryType;
            if (fromPath != null) {
                if (toPath != null) {

                    var acceptableWrite = 2 + 4;
                    var permsTo = toPath.Value.Item2;
                    var toPath_ = toPath.Value.Item3;

                    var fromPath_ = fromPath.Value.Item3;
                    var permsFrom = fromPath.Value.Item2;
                    var acceptableReadRead = 1 + 8;
                    // Both bits must be present; having only one of them fails the test.
                    if ((permsFrom & acceptableReadRead) == acceptableReadRead) {
                        if ((permsTo & acceptableWrite) == acceptableWrite) {
                            // Anything other than PeerEntryType.File is treated as a directory
                            // move.
                            var move = Equals(entryType, PeerEntryType.File) ? coreClient.Model.dds.MoveFile(fromPath_, toPath_) : coreClient.Model.dds.MoveDirectory(fromPath_, toPath_);
                            return builder.Bind(move, FSharpFunc<Unit, FSharpAsync<bool>>.FromConverter(_ => builder.Return(true)));
                        }

                        else {
                            return builder.Return(false);
                        }

                    }
                    else {
                        return builder.Return(false);
                    }
                }

                else {
                    return builder.Return(false);
                }
            }

            else {
                return builder.Return(false);
            }
        }

        /// <summary>
        /// Swallows any exception from a move and reports it as false.
        /// </summary>
        internal static FSharpAsync<bool> moveFailed(Exception error) {
            return ExtraTopLevelOperators.DefaultAsyncBuilder.Return(false);
        }

        public static IPeerAPI buildApi<a>(Peer peer, ICoreClient<CoreModel, CoreMsg> coreClient, a dispatch) {
            var builder = ExtraTopLevelOperators.DefaultAsyncBuilder;
            return new IPeerAPI(
                listEntries(peer, coreClient),
                new EntryMetadataForPath(peer, coreClient),
                performPathOperations(peer, FSharpOption<ICoreClient<CoreModel, CoreMsg>>.Some(coreClient)).Value,
                new ShareForPath(peer, coreClient),
                FSharpFunc<Unit, FSharpAsync<Unit>>.FromConverter(_ => builder.Zero())
                );


        }

#if OTHER_VERSION // another version of this code, kept out of the build (README: files out of the build)
        /// <summary>
        /// A device has at most one registered peer: an earlier one is announced as disconnected
        /// before the new peer is built. That dispatch runs immediately, not when the returned
        /// async starts.
        /// </summary>
        internal static FSharpAsync<Peer> createPeer(ICoreClient<CoreModel, CoreMsg> coreClient, Device device, DateTime beginOn, Exception e) {
            var builder = ExtraTopLevelOperators.DefaultAsyncBuilder;
            var previous = coreClient.Model.devicesPeersRegistry.TryFind(device.PublicKey);
            if (previous != null) {
                coreClient.Dispatch(CoreMsg.NewBridgeMsg(ClientBridgeMsg.NewPeerDisconnected(previous.Value.bridgeId)));
            }

            return builder.Delay(FSharpFunc<Unit, FSharpAsync<Peer>>.FromConverter(_ => {
                // Create a new peer
                var peer = new Peer(
                                    e switch {
                                        null => new FSharpOption<FSharpResult<Unit, Exception>>(FSharpResult<Unit, Exception>.NewOk(null)),
                                        _ => new FSharpOption<FSharpResult<Unit, Exception>>(FSharpResult<Unit, Exception>.NewError(e))
                                    },
                                    beginOn,
                                    coreClient.Model.tryToken != null
                                        ? coreClient.Model.tryToken.Value.SharedWith
                                        : SetModule.Empty<Guid>(),
                                    device.PublicKey,
                                    device.Name,
                                    default);

                return builder.Return(peer);
            }));

        }

        internal static FSharp.Control.IAsyncEnumerable<Tuple<string, EntryMetadata>>
        GetStructureInternal(
            FSharpAsync<Peer> peerTask,
            string path, int pageSize, string filter, string sortby, bool isAsc, bool recursive, int currentPage) {

            var seqBuilder = AsyncSeqExtensions.asyncSeq;

            // Lists one page of currentPath on the peer's file system and pairs every entry with
            // currentPath without surrounding slashes.
            async Task<IEnumerable<Tuple<string, EntryMetadata>>>
            getResulting(Peer peer, string currentPath) {
                List<Tuple<string, EntryMetadata>> hs = new List<Tuple<string, EntryMetadata>>();
                var entries = await peer.fileSystem.Ls(currentPath, pageSize, filter, sortby, isAsc, recursive, currentPage);
                foreach (var val in entries) {
                    var initialPath = currentPath.Trim('/');
                    var newLocal = Tuple.Create(initialPath, val);
                    hs.Add(newLocal);
                }
                return hs;
            }

            return seqBuilder.Delay(FSharpFunc<Unit, FSharp.Control.IAsyncEnumerable<Tuple<string, EntryMetadata>>>.FromConverter(_ =>
                seqBuilder.Bind(peerTask, FSharpFunc<Peer, FSharp.Control.IAsyncEnumerable<Tuple<string, EntryMetadata>>>.FromConverter(peer =>
                    seqBuilder.Bind(FSharpAsync.AwaitTask(getResulting(peer, path)), FSharpFunc<IEnumerable<Tuple<string, EntryMetadata>>, FSharp.Control.IAsyncEnumerable<Tuple<string, EntryMetadata>>>.FromConverter(resulting =>
                        seqBuilder.For(resulting, FSharpFunc<Tuple<string, EntryMetadata>, FSharp.Control.IAsyncEnumerable<Tuple<string, EntryMetadata>>>.FromConverter(i => {
                            var localPath = i.Item1;
                            // Removes every occurrence of the requested path from the listed
                            // location. Because the location was trimmed of slashes, a path given
                            // with a leading or trailing slash may not match.
                            var currentLoc = path == "" ? localPath : localPath.Replace(path, "");
                            return seqBuilder.Yield(new Tuple<string, EntryMetadata>(currentLoc, i.Item2));
                        }))))))));

        }

#endif
        // <param name="share">Remote peers share that has the fileysystem</param>
        public static IFileSystem sharedFS(
              ICoreClient<CoreModel, CoreMsg> coreClient,
              SharedWithMe share
            ) {
            var builder = ExtraTopLevelOperators.DefaultAsyncBuilder;
            var device = share.Device;
            // Delayed so the registry is looked up each time the peer is awaited, not once when
            // the file system is created.
            var peerTask = builder.Delay(FSharpFunc<Unit, FSharpAsync<Peer>>.FromConverter(_ => tryGetConnection(coreClient, share, device)));
            return new FileSystem(
                share,
                peerTask);

#if OTHER_VERSION // another version of this code, kept out of the build (README: files out of the build)
            FSharpAsync<Peer> getDevice(ICoreClient<CoreModel, CoreMsg> client, SharedWithMe sharedWithMe, Device sharedDevice) {
                var registered = client.Model.ddg.TryFind(sharedDevice.PublicKey);
                if (registered != null) {
                    return builder.Return(registered.Value);
                }
                else {
                    // An unregistered device raises an error instead of yielding a peer.
                    throw new Exception("Not found");
                }
            }
#endif

        }

    }

}
