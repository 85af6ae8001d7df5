/*
 * Builds a lazy async workflow that turns a local path into a new share. It checks whether the
 * path is a directory, gets the matching metadata, asks the server API to create the share, and
 * then dispatches an AddMappedPath message and waits on the client's events. Each step is chained
 * through the default async builder's Delay, Bind and Return, and each nested binder receives the
 * previous step's result. The client model must already hold a session, because its token and
 * device id are read when the share is created.
 */
using System;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using CoreTypes;
using Shared;
using JFI = Shared.PathConvertions.log.JFI;

namespace WelsaRen
{
    /// <summary>
    ///   The peer side API for the core client.
    /// </summary>
    public static partial class PeerAPI
    {
        /// <summary>
        /// The result holds the share name, the id the server gave the share, and the member list
        /// it returned.
        /// </summary>
        public static FSharpAsync<Tuple<string, Guid, FSharpList<ShareMember>>> uploadFileToShare(Peer peer, ICoreClient<CoreModel, CoreMsg> coreClient, string initialPath)
        {
            // Every nested lambda captures this one builder, so all steps are composed by the same
            // async builder.
            var builder = ExtraTopLevelOperators.DefaultAsyncBuilder;
            // Delay defers the whole body, so path splitting and the directory check run only when
            // the returned async is started, and again on each start.
            return builder.Delay<Tuple<string, Guid, FSharpList<ShareMember>>>(
                FSharpFunc<Unit, FSharpAsync<Tuple<string, Guid, FSharpList<ShareMember>>>>.FromConverter(unitVar =>
                {
                    // This path is passed to the directory check and the metadata lookup, and it
                    // is the local path recorded in the AddMappedPath message.
                    var path = (String) FilePath.path[JFI.INDEX(initialPath)];
                    // This name becomes the share's name in CreateShare and is returned as the
                    // first item of the result.
                    var shareName = (String) FilePath.filename[JFI.INDEX(initialPath)];
                    // The check is itself asynchronous, and binder chooses the metadata branch
                    // from its bool result.
                    FSharpAsync<bool> isDirAsync = Shared.IO.PathFunctions.isDirectoryTask(path);
                    FSharpFunc<bool, FSharpAsync<Tuple<string, Guid, FSharpList<ShareMember>>>> binder =
                        FSharpFunc<bool, FSharpAsync<Tuple<string, Guid, FSharpList<ShareMember>>>>.FromConverter(isDir =>
                        {
                            FSharpAsync<EntryMetadata> getFileMetadata;
                            if (isDir)
                            {
                                // Directories take their metadata from directoryMetadata and never
                                // reach the provider.
                                getFileMetadata = builder.Delay<EntryMetadata>(directoryMetadata);
                            }
                            else
                            {
                                // Files go through the provider, and the delay keeps the provider
                                // call from running before this branch is reached.
                                getFileMetadata = builder.Delay<EntryMetadata>(
                                    FSharpFunc<Unit, FSharpAsync<EntryMetadata>>.FromConverter(delayArg =>
                                    {
                                        var tmpResult =
                                            coreClient.Model.Provider.GetFileMetadata(
                                                path);
                                        FSharpFunc<FileMetaData, FSharpAsync<EntryMetadata>> binder2 =
                                            FSharpFunc<FileMetaData, FSharpAsync<EntryMetadata>>.FromConverter(m =>
                                            {
                                                // The provider's FileMetaData is wrapped as a File
                                                // case so both branches yield the same EntryMetadata
                                                // type.
                                                var arg =
                                                    EntryMetadata.NewFile(
                                                        m);
                                                return builder.Return<EntryMetadata>(arg);
                                            });
                                        return builder.Bind<FileMetaData, EntryMetadata>(tmpResult, binder2);
                                    }));
                            }
                            FSharpFunc<EntryMetadata, FSharpAsync<Tuple<string, Guid, FSharpList<ShareMember>>>>
                                mapping =
                                    FSharpFunc<EntryMetadata, FSharpAsync<Tuple<string, Guid, FSharpList<ShareMember>>>>.FromConverter(metadata =>
                                    {
                                        // Session is read through Value, so the workflow relies on
                                        // a session being present when this step runs.
                                        var token = coreClient.Model.Session.Value.Token;
                                        var tmp4 =
                                            CoreTypes.API.CreateShare.Invoke(new Tuple<string, string, EntryMetadata, Guid>(token,
                                                shareName, metadata, coreClient.Model.Session.Value.DeviceId));
                                        FSharpFunc<Tuple<Guid, FSharpList<ShareMember>>, FSharpAsync<Tuple<string, Guid, FSharpList<ShareMember>>>>
                                            binder2 =
                                                FSharpFunc<Tuple<Guid, FSharpList<ShareMember>>, FSharpAsync<Tuple<string, Guid, FSharpList<ShareMember>>>>.FromConverter(tupledArg =>
                                                {
                                                    FSharpList<ShareMember> members = tupledArg.Item2;
                                                    Guid id = tupledArg.Item1;
                                                    // The AddMappedPath message is dispatched through
                                                    // coreClient.Dispatch, and the workflow resumes only
                                                    // after the wait over coreClient.Events completes.
                                                    var tmp9 =
                                                        Event.waitForMsgTimeout<CoreMsg, CoreModel, CoreModel, CoreMsg>(-1,
                                                            FSharpFunc<CoreMsg, Unit>.FromConverter(arg00 =>
                                                            {
                                                                coreClient.Dispatch(arg00);
                                                                // Returning null supplies the F# unit value that the
                                                                // FSharpFunc signature requires.
                                                                return null;
                                                            }),
                                                            CoreMsg.NewAddMappedPath(id, path, members), coreClient.Events);
                                                    FSharpFunc<Unit, FSharpAsync<Tuple<string, Guid, FSharpList<ShareMember>>>>
                                                        binder3 = FSharpFunc<Unit, FSharpAsync<Tuple<string, Guid, FSharpList<ShareMember>>>>.FromConverter(_arg25 =>
                                                        {
                                                            // The result is built only after the mapped-path
                                                            // wait, so a caller receives the share id once the
                                                            // message has been handled.
                                                            var tmp10 = new Tuple<string, Guid, FSharpList<ShareMember>>(
                                                                shareName, id, members);
                                                            return builder.Return<
                                                                    Tuple<string, Guid, FSharpList<ShareMember>>>(
                                                                    tmp10);
                                                        });
                                                    return builder
                                                        .Bind<Unit, Tuple<string, Guid, FSharpList<ShareMember>>>(
                                                            tmp9,
                                                            binder3);
                                                });
                                        return builder
                                            .Bind<Tuple<Guid, FSharpList<ShareMember>>,
                                                Tuple<string, Guid, FSharpList<ShareMember>>>(tmp4, binder2);
                                    });
                            // The selected metadata step feeds the share creation, and the result
                            // of that chain is what binder returns.
                            var getTokenAsync =
                                builder
                                    .Bind<EntryMetadata, Tuple<string, Guid, FSharpList<ShareMember>>>(
                                        getFileMetadata, mapping);
                            return getTokenAsync;
                        });
                    // The directory check runs first, and everything else is bound after it.
                    var runAsync =
                        builder
                            .Bind<bool, Tuple<string, Guid, FSharpList<ShareMember>>>(
                                isDirAsync,
                                binder);
                    return runAsync;
                }));
        }
    }
}
