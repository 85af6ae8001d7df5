/*
 * Exposes a paged directory listing to a peer as an F# function from a seven-field request tuple
 * to an async array of path and metadata pairs. The request path is resolved through pathMapper
 * against the core model and checked for the peer's listing bit. It is then tested as a directory:
 * directories are enumerated and paged, and anything else goes to fileListing. entryMetadataAt
 * classifies a single path as a folder, a file with its metadata, or absent.
 */
using System;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Control;
using FSharp.Control;
using static WelsaRen.CoreTypes;
using Shared;

namespace WelsaRen
{
    public static partial class PeerAPI
    {
        /// <summary>
        /// The tuple fields are, in order: page, pageSize, initialPath, filter, sortby, isAsc and
        /// recursive.
        /// </summary>
        public static FSharpFunc<Tuple<int, int, string, string, string, bool, bool>, FSharpAsync<Tuple<string, EntryMetadata>[]>> listEntries(Peer peer, ICoreClient<CoreModel, CoreMsg> coreClient)
        {
            return FSharpFunc<Tuple<int, int, string, string, string, bool, bool>, FSharpAsync<Tuple<string, EntryMetadata>[]>>.FromConverter(tupledArg =>
            {
                int page = tupledArg.Item1,
                    pageSize = tupledArg.Item2;
                string initialPath = tupledArg.Item3,
                     filter = tupledArg.Item4,
                     sortby = tupledArg.Item5;
                bool isAsc = tupledArg.Item6,
                     recursive = tupledArg.Item7;
                var builder = ExtraTopLevelOperators.DefaultAsyncBuilder;
                // Delay defers all the work, including the path lookup and its exceptions, until
                // the returned async is run rather than when the function is applied.
                return builder.Delay(FSharpFunc<Unit, FSharpAsync<Tuple<string, EntryMetadata>[]>>.FromConverter(_ =>
                {
                    Console.WriteLine("Listing entries");
                    var pathO = PeerAPI.pathMapper(peer, coreClient.Model, initialPath);
                    if (pathO == null)
                        throw new Exception("Not found");
                    var (_, permissions, path) = pathO.Value;
                    // Only bit 1 grants listing, so permissions 5 passes and 6 fails, with the
                    // same "Not found" error as an unmapped path.
                    Console.WriteLine("Peer Permissions: " + permissions);
                    // Check permissions
                    if ((permissions & 1L) != 1L)
                        throw new Exception("Not found");
                    return builder.Bind(coreClient.Model.dds.DirectoryExists(path), FSharpFunc<bool, FSharpAsync<Tuple<string, EntryMetadata>[]>>.FromConverter(dExists =>
                    {
                        // A path that is not a directory is passed to fileListing together with
                        // the FileExists result.
                        if (!dExists)
                            return builder.Bind(coreClient.Model.dds.FileExists(path), PeerAPI.fileListing(coreClient, initialPath, path));
                        // Paging is zero-based: page 2 with pageSize 10 skips 20 entries and takes
                        // entries 21 to 30, each turned into a pair by listedEntry.
                        return AsyncSeq.toArrayAsync(AsyncSeq.map(PeerAPI.listedEntry(path), AsyncSeq.take(pageSize, AsyncSeq.skip(page * pageSize, coreClient.Model.dds.EnumerateEntries(path, FSharpOption<int>.Some(pageSize), FSharpOption<string>.Some(filter), FSharpOption<string>.Some(sortby), FSharpOption<bool>.Some(isAsc), FSharpOption<bool>.Some(recursive))))));
                    }));
                }));
            });
        }

        private static FSharpAsync<FSharpOption<EntryMetadata>> entryMetadataAt(ICoreClient<CoreModel, CoreMsg> coreClient, string path)
        {
            var builder = ExtraTopLevelOperators.DefaultAsyncBuilder;
            return builder.Bind(coreClient.Model.dds.DirectoryExists(path), FSharpFunc<bool, FSharpAsync<FSharpOption<EntryMetadata>>>.FromConverter(dExists =>
            {
                if (dExists)
                    return builder.Return(FSharpOption<EntryMetadata>.Some(EntryMetadata.Folder));
                return builder.Bind(coreClient.Model.dds.FileExists(path), FSharpFunc<bool, FSharpAsync<FSharpOption<EntryMetadata>>>.FromConverter(fExists =>
                {
                    if (fExists)
                        return builder.Bind(coreClient.Model.dds.GetFileMetadata(path), FSharpFunc<FileMetaData, FSharpAsync<FSharpOption<EntryMetadata>>>.FromConverter(m =>
                            builder.Return(FSharpOption<EntryMetadata>.Some(EntryMetadata.NewFile(m)))));
                    // A path that is neither a folder nor a file yields None, which F# represents
                    // as null.
                    return builder.Return<FSharpOption<EntryMetadata>>(null);
                }));
            }));
        }
    }
}
