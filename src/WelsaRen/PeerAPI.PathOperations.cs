/*
 * Turns peer path requests (copy, delete, create, set length) into file operations on the core
 * model's `dds`, with each one gated by permission bits that `pathMapper` returns for the peer's
 * path. `performPathOperations` hands out an F# function, and each call to it builds a deferred F#
 * async around `performOpAsync`, so no work starts until that async runs. Every branch maps its
 * path, tests the flags, and then awaits the `dds` async bridged to a Task. A failed mapping, a
 * missing permission or any exception all give false. `addMappedPath` dispatches an
 * `AddMappedPath` message and waits on the client's events before returning the share details.
 */
using System;
using System.Threading.Tasks;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;

namespace WelsaRen
{
    using Peer = CoreTypes.Peer;
    using CoreModel = CoreTypes.CoreModel;
    using CoreMsg = CoreTypes.CoreMsg;
    using ICoreClient = CoreTypes.ICoreClient<CoreTypes.CoreModel, CoreTypes.CoreMsg>;
    using PeerPathOperations = CoreTypes.PeerPathOperations;
    using PeerEntryType = CoreTypes.PeerEntryType;
    using ShareMember = Shared.ShareMember;

    public static partial class PeerAPI
    {
        /// <summary>
        /// These are separate bits, so one flags value can hold several rights. For example, 6
        /// means write plus create, and 15 means all four.
        /// </summary>
        private const long CanRead = 1L;
        private const long CanWrite = 2L;
        private const long CanCreate = 4L;
        private const long CanDelete = 8L;

        /// <summary>
        /// Passing null for both options leaves the task creation options and the cancellation
        /// token at their defaults.
        /// </summary>
        private static Task<T> startAsTask<T>(FSharpAsync<T> computation)
        {
            return FSharpAsync.StartAsTask(computation, null, null);
        }

        /// <summary>
        /// `Delay` stops `start` from being called when the async is built. Each run of the async
        /// calls `start` again, so starting it twice runs the Task-based work twice.
        /// </summary>
        private static FSharpAsync<T> deferred<T>(Func<Task<T>> start)
        {
            return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(
                FuncConvert.FromFunc<Unit, FSharpAsync<T>>(_ => FSharpAsync.AwaitTask(start())));
        }

        private static async Task<bool> performOpAsync(Peer peer, ICoreClient coreClient, PeerPathOperations pathOp)
        {
            try
            {
                switch (pathOp)
                {
                    case PeerPathOperations.Copy copy:
                    {
                        // Both ends must map successfully. A null option here is F#'s None,
                        // meaning the peer path could not be mapped.
                        var fromMetadata = pathMapper(peer, coreClient.Model, copy._pathFrom);
                        var toMetadata = pathMapper(peer, coreClient.Model, copy._pathTo);
                        if (fromMetadata == null || toMetadata == null)
                            return false;
                        var fromFlags = fromMetadata.Value.Item2;
                        var fromPath = fromMetadata.Value.Item3;
                        var toFlags = toMetadata.Value.Item2;
                        var toPath = toMetadata.Value.Item3;
                        // The source needs the read bit, and the destination needs both create and
                        // write. Destination flags of 4 alone are refused, while 6 is accepted.
                        if ((fromFlags & CanRead) == CanRead &&
                            (toFlags & (CanCreate | CanWrite)) == (CanCreate | CanWrite))
                        {
                            await startAsTask(coreClient.Model.dds.CopyFile(fromPath, toPath));
                            return true;
                        }
                        return false;
                    }
                    case PeerPathOperations.Delete delete:
                    {
                        var metadata = pathMapper(peer, coreClient.Model, delete._path);
                        if (metadata == null)
                            return false;
                        var flags = metadata.Value.Item2;
                        var mappedPath = metadata.Value.Item3;
                        if ((flags & CanDelete) == CanDelete)
                        {
                            // Any entry type other than File is handled as a directory.
                            if (delete._entryType.Equals(PeerEntryType.File))
                                await startAsTask(coreClient.Model.dds.DeleteFile(mappedPath));
                            else
                                await startAsTask(coreClient.Model.dds.DeleteDirectory(mappedPath));
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    case PeerPathOperations.Create create:
                    {
                        var metadata = pathMapper(peer, coreClient.Model, create._path);
                        if (metadata == null)
                            return false;
                        var flags = metadata.Value.Item2;
                        var mappedPath = metadata.Value.Item3;
                        if ((flags & CanCreate) == CanCreate)
                        {
                            // `Ignore` discards whatever `CreateFile` yields, so only its
                            // completion matters here.
                            if (create._entryType.Equals(PeerEntryType.File))
                                await startAsTask(FSharpAsync.Ignore(coreClient.Model.dds.CreateFile(mappedPath)));
                            else
                                await startAsTask(coreClient.Model.dds.CreateDirectory(mappedPath));
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    case PeerPathOperations.SetLength setLength:
                    {
                        var metadata = pathMapper(peer, coreClient.Model, setLength._path);
                        if (metadata == null)
                            return false;
                        var flags = metadata.Value.Item2;
                        var mappedPath = metadata.Value.Item3;
                        // Changing a length needs only the write bit, not create, so this branch
                        // never makes a new file.
                        if ((flags & CanWrite) == CanWrite)
                        {
                            // If the mapped file does not exist, nothing is changed and the result
                            // is false.
                            var exists = await startAsTask(coreClient.Model.dds.FileExists(mappedPath));
                            if (exists)
                            {
                                // SetFileLength is awaited, so the method reports true once the
                                // length is set.
                                await startAsTask(coreClient.Model.dds.SetFileLength(mappedPath, setLength._length));
                                return true;
                            }
                            else
                            {
                                return false;
                            }
                        }
                        else
                        {
                            return false;
                        }
                    }
                    default:
                        // Anything other than the four cases above goes to
                        // `performOtherOperation`. Its result is awaited, so its exceptions are
                        // also caught below.
                        return await startAsTask(performOtherOperation(peer, coreClient, pathOp));
                }
            }
            catch (Exception)
            {
                // Every exception is turned into false, so a caller cannot tell a refused
                // permission from a failed `dds` call.
                return false;
            }
        }

        /// <summary>
        /// Wraps the Task-based method so callers get a cold F# async that runs only when started.
        /// </summary>
        private static FSharpAsync<bool> performOp(Peer peer, ICoreClient coreClient, PeerPathOperations pathOp)
        {
            return deferred(() => performOpAsync(peer, coreClient, pathOp));
        }

        /// <summary>
        /// A None client (null) gives a None result. Otherwise the client is unwrapped once and
        /// captured by the returned function for all later calls.
        /// </summary>
        public static FSharpOption<FSharpFunc<PeerPathOperations, FSharpAsync<bool>>> performPathOperations(Peer peer, FSharpOption<ICoreClient> coreClient)
        {
            if (coreClient == null)
                return null;
            var client = coreClient.Value;
            return FSharpOption<FSharpFunc<PeerPathOperations, FSharpAsync<bool>>>.Some(
                FuncConvert.FromFunc<PeerPathOperations, FSharpAsync<bool>>(pathOp => performOp(peer, client, pathOp)));
        }

        private static async Task<Tuple<string, Guid, FSharpList<ShareMember>>> addMappedPathAsync(ICoreClient coreClient, string path, Guid share, Tuple<string, FSharpList<ShareMember>> shareInfo)
        {
            var name = shareInfo.Item1;
            var members = shareInfo.Item2;
            // Sends `AddMappedPath` through the client's `Dispatch` and waits on the client's
            // `Events`, passing -1 as the timeout argument to `waitForMsgTimeout`.
            await startAsTask(Event.waitForMsgTimeout<CoreMsg, CoreModel, CoreModel, CoreMsg>(
                -1,
                FuncConvert.FromAction<CoreMsg>(msg => coreClient.Dispatch(msg)),
                CoreMsg.NewAddMappedPath(share, path, members),
                coreClient.Events));
            // The result does not come from the awaited message. It is rebuilt from the inputs,
            // with the share id placed between the name and the members.
            return Tuple.Create(name, share, members);
        }

        private static FSharpAsync<Tuple<string, Guid, FSharpList<ShareMember>>> addMappedPath(ICoreClient coreClient, string path, Guid share, Tuple<string, FSharpList<ShareMember>> shareInfo)
        {
            // Deferred like `performOp`, so the message is only dispatched when the returned async
            // is started.
            return deferred(() => addMappedPathAsync(coreClient, path, share, shareInfo));
        }
    }
}
