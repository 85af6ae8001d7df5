using System;
using FSharp.Control;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Shared;
using static WelsaRen.CoreTypes;

namespace WelsaRen
{
    public static partial class PeerAPI
    {
        /// <summary>
        /// The file system of a share on another device, as sharedFS mounts it: its name is the
        /// share's; reading and changing it go through the peer's API and transfer channels, whose
        /// client side (PeerAPI.2.2, .5, .8) is not in the build yet, so each such call fails
        /// saying so.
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

            private static FSharpAsync<T> notInBuild<T>(string member) =>
                ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(FSharpFunc<Unit, FSharpAsync<T>>.FromConverter(_ =>
                    throw new NotSupportedException("A shared device's " + member + " is not in the build yet")));

            public FSharpAsync<bool> FileExists(string path) => notInBuild<bool>("FileExists");

            public FSharpAsync<FileMetaData> GetFileMetadata(string path) => notInBuild<FileMetaData>("GetFileMetadata");

            public FSharpAsync<Unit> CopyFile(string pathFrom, string pathTo) => notInBuild<Unit>("CopyFile");

            public FSharpAsync<Unit> MoveFile(string pathFrom, string pathTo) => notInBuild<Unit>("MoveFile");

            public FSharpAsync<Unit> DeleteFile(string path) => notInBuild<Unit>("DeleteFile");

            public FSharpAsync<Unit> CreateFile(string path) => notInBuild<Unit>("CreateFile");

            public FSharpAsync<Streams.IStream> OpenFile(string path) => notInBuild<Streams.IStream>("OpenFile");

            public FSharpAsync<bool> DirectoryExists(string path) => notInBuild<bool>("DirectoryExists");

            public FSharpAsync<Unit> CreateDirectory(string path) => notInBuild<Unit>("CreateDirectory");

            public IAsyncEnumerable<Tuple<string, EntryMetadata>> EnumerateEntries(string path, FSharpOption<int> pageSize, FSharpOption<string> filter, FSharpOption<string> sortby, FSharpOption<bool> isAsc, FSharpOption<bool> recursive) =>
                AsyncSeqExtensions.asyncSeq.Bind(notInBuild<Unit>("EnumerateEntries"), FSharpFunc<Unit, IAsyncEnumerable<Tuple<string, EntryMetadata>>>.FromConverter(_ => AsyncSeq.empty<Tuple<string, EntryMetadata>>()));

            public FSharpAsync<Unit> DeleteDirectory(string path) => notInBuild<Unit>("DeleteDirectory");

            public FSharpAsync<Unit> MoveDirectory(string pathFrom, string pathTo) => notInBuild<Unit>("MoveDirectory");

            public FSharpAsync<Unit> SetFileLength(string path, long length) => notInBuild<Unit>("SetFileLength");

            public string Name() => share.Name;

            public string NativePath() => "";

            public void Dispose()
            {
            }
        }
    }

    /// <summary>The peer API a peer has before its main channel has built the real one.</summary>
    [CompilationMapping(SourceConstructFlags.Module)]
    public static class PeerAPIImplementation
    {
        private static FSharpFunc<TArg, FSharpAsync<TResult>> notConnected<TArg, TResult>() =>
            FSharpFunc<TArg, FSharpAsync<TResult>>.FromConverter(_ => ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(FSharpFunc<Unit, FSharpAsync<TResult>>.FromConverter(__ =>
                throw new InvalidOperationException("The peer is not connected yet"))));

        public static IPeerAPI emptyProxy { get; } = new IPeerAPI(
            notConnected<Tuple<int, int, string, string, string, bool, bool>, Tuple<string, EntryMetadata>[]>(),
            notConnected<string, FSharpOption<EntryMetadata>>(),
            notConnected<PeerPathOperations, bool>(),
            notConnected<string, Tuple<string, Guid, FSharpList<ShareMember>>>(),
            notConnected<Unit, Unit>());
    }
}
