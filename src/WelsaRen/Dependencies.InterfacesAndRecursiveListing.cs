/*
 * Declares the service contracts used elsewhere: a symmetric cipher, a signing and key-exchange
 * interface, a file system with paged listing, an MD5 hasher, a mountable file system and zip
 * packing. It also holds closure classes and helpers that expand and sort directory listings as
 * asynchronous sequences. ExpandEntry maps each listed entry to a sequence. A File becomes a
 * one-item sequence through YieldFile. Any other entry becomes itself followed by its own
 * EnumerateEntries listing through ExpandDirectory, with the same paging, filter, sort and
 * recursion options. The sort-key functions with FlattenAndSortBy buffer a listing and reorder it,
 * while PassThrough returns the sequence unchanged.
 */
using System;
using FSharp.Control;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Shared;
using static WelsaRen.Streams;
using static Shared.EntryMetadata;

namespace WelsaRen
{
    public static partial class Dependencies
    {
        public interface IAES
        {
            /// <summary>
            /// Key and IV are passed on every call, so decrypting needs the same pair that was
            /// given to the matching Encrypt.
            /// </summary>
            byte[] Encrypt(byte[] bytes, byte[] key, byte[] iv);

            byte[] Decrypt(byte[] encryptedBytes, byte[] key, byte[] iv);
        }

        /// <summary>
        /// Key creation and GetShared return at once, while GetPublicKey, Sign, Verify and Sha512
        /// return FSharpAsync values that do nothing until they are run.
        /// </summary>
        public interface IED25519
        {
            byte[] CreateRandomPrivateKey();

            FSharpAsync<byte[]> GetPublicKey(byte[] privateKey);

            /// <summary>
            /// Takes a hash rather than the message, so the caller hashes first (Sha512 is offered
            /// for that) and passes the same hash to Verify.
            /// </summary>
            FSharpAsync<byte[]> Sign(byte[] hash, byte[] privateKey);

            FSharpAsync<bool> Verify(byte[] signature, byte[] hash, byte[] publicKey);

            FSharpAsync<byte[]> Sha512(byte[] p0);

            byte[] GetShared(byte[] privateBytes, byte[] publicBytes);

            System.Numerics.BigInteger N { get; }
        }

        /// <summary>
        /// Extends IDisposable, so whoever holds an instance must dispose it; every FSharpAsync
        /// below runs only when started.
        /// </summary>
        public interface IFileSystem : IDisposable
        {
            FSharpAsync<bool> FileExists(string path);
            FSharpAsync<FileMetaData> GetFileMetadata(string path);

            FSharpAsync<Unit> CopyFile(string pathFrom, string pathTo);

            FSharpAsync<Unit> MoveFile(string pathFrom, string pathTo);

            FSharpAsync<Unit> DeleteFile(string path);

            FSharpAsync<Unit> CreateFile(string path);

            FSharpAsync<IStream> OpenFile(string path);

            FSharpAsync<bool> DirectoryExists(string path);

            FSharpAsync<Unit> CreateDirectory(string path);
            /// <summary>
            /// Each option may be None, which is null in C#, so a C# caller passes null to leave an
            /// option out.
            /// </summary>
            IAsyncEnumerable<Tuple<string, EntryMetadata>> EnumerateEntries(string path,
                [OptionalArgument] FSharpOption<int> pageSize,
                [OptionalArgument] FSharpOption<string> filter,
                [OptionalArgument] FSharpOption<string> sortBy,
                [OptionalArgument] FSharpOption<bool> isAsc,
                [OptionalArgument] FSharpOption<bool> recursive);

            FSharpAsync<Unit> DeleteDirectory(string path);

            FSharpAsync<Unit> MoveDirectory(string pathFrom, string pathTo);

            /// <summary>Cuts the file at path to length bytes, or pads it with zeros.</summary>
            FSharpAsync<Unit> SetFileLength(string path, long length);

            string Name();
            string NativePath();

        }

        public interface IMD5
        {
            byte[] Hash(string p0);
        }

        /// <summary>
        /// Being an IFileSystem itself, one mountable file system can be passed as the fs of
        /// another one's Mount.
        /// </summary>
        public interface IMountableFileSystem : IFileSystem
        {
            FSharpMap<string, MountedFileSystemInfo> MountedFileSystems();

            bool Mount(string mountTo, IFileSystem fs,
                [OptionalArgument] FSharpOption<bool> hidden,
                [OptionalArgument] FSharpOption<int> orderPriority,
                [OptionalArgument] FSharpOption<EntryMetadata> metadata);

            bool UnMount(string mount);

            /// <summary>
            /// These two map between a path and its normalized form, and AddMountNormalizedPath
            /// registers the replacement they use.
            /// </summary>
            string GetMountNormalizedPath(string path);

            string GetMountPathFromNormalizedPath(string normalizedPath);

            void AddMountNormalizedPath(string path, string replacement);

            bool RemoveMountNormalizedPath(string path);

            IconOverrides GetMountIconOverides(string path);

            void AddMountIconOverides(string path, IconOverrides icon);

            bool RemoveMountIconOverides(string path);
        }

        public interface IZip
        {
            /// <summary>
            /// Each file is given as a name paired with a function from Guid to IStream. The result
            /// pairs a progress event carrying a string and a double with the async that yields the
            /// zip stream.
            /// </summary>
            Tuple<IEvent<FSharpHandler<Tuple<string, double>>, Tuple<string, double>>, FSharpAsync<IStream>> Zip(Tuple<string, FSharpFunc<Guid, IStream>>[] files);

            /// <summary>
            /// Mirrors Zip: a zip stream goes in and name/stream-factory pairs come out, again
            /// paired with a progress event.
            /// </summary>
            Tuple<IEvent<FSharpHandler<Tuple<string, double>>, Tuple<string, double>>, FSharpAsync<Tuple<string, FSharpFunc<Guid, IStream>>[]>> Unzip(IStream zip);
        }

        // Files are yielded as they are, directories are expanded further.
        internal sealed partial class ExpandEntry : FSharpFunc<Tuple<string, EntryMetadata>, IAsyncEnumerable<Tuple<string, EntryMetadata>>>
        {
            /// <summary>
            /// Listing options captured here are passed unchanged into every ExpandDirectory this
            /// closure creates.
            /// </summary>
            public IFileSystem @this;
            public int pageSize;
            public string filter;
            public string sortby;
            public bool isAsc;
            public bool recursive;

            internal ExpandEntry(IFileSystem @this, int pageSize, string filter, string sortby, bool isAsc, bool recursive)
            {
                this.@this = @this;
                this.pageSize = pageSize;
                this.filter = filter;
                this.sortby = sortby;
                this.isAsc = isAsc;
                this.recursive = recursive;
            }

            public override IAsyncEnumerable<Tuple<string, EntryMetadata>> Invoke(Tuple<string, EntryMetadata> tupledArg)
            {
                string path = tupledArg.Item1;
                EntryMetadata metadata = tupledArg.Item2;
                // Only the File case is yielded directly; every other metadata case goes through
                // ExpandDirectory.
                if (metadata is File)
                {
                    // Delay defers the work until the consumer starts enumerating, so building
                    // this sequence costs nothing by itself.
                    return AsyncSeqExtensions.asyncSeq.Delay<Tuple<string, EntryMetadata>>(new YieldFile(path, metadata));
                }
                return AsyncSeqExtensions.asyncSeq.Delay<Tuple<string, EntryMetadata>>(new ExpandDirectory(@this, pageSize, filter, sortby, isAsc, recursive, path, metadata));
            }
        }

        internal sealed class YieldFile : FSharpFunc<Unit, IAsyncEnumerable<Tuple<string, EntryMetadata>>>
        {
            public string path;
            public EntryMetadata metadata;

            internal YieldFile(string path, EntryMetadata metadata)
            {
                this.path = path;
                this.metadata = metadata;
            }

            /// <summary>
            /// One-item sequence holding the entry exactly as it was listed.
            /// </summary>
            public override IAsyncEnumerable<Tuple<string, EntryMetadata>> Invoke(Unit unitVar) =>
                AsyncSeq.singleton(new Tuple<string, EntryMetadata>(path, metadata));
        }

        // The directory itself comes first, then its own listing with the same options.
        internal sealed class ExpandDirectory : FSharpFunc<Unit, IAsyncEnumerable<Tuple<string, EntryMetadata>>>
        {
            public IFileSystem @this;
            public int pageSize;
            public string filter;
            public string sortby;
            public bool isAsc;
            public bool recursive;
            public string path;
            public EntryMetadata metadata;

            internal ExpandDirectory(IFileSystem @this, int pageSize, string filter, string sortby, bool isAsc, bool recursive, string path, EntryMetadata metadata)
            {
                this.@this = @this;
                this.pageSize = pageSize;
                this.filter = filter;
                this.sortby = sortby;
                this.isAsc = isAsc;
                this.recursive = recursive;
                this.path = path;
                this.metadata = metadata;
            }

            /// <summary>
            /// Combine puts the directory's own entry ahead of its children. Because of Delay,
            /// EnumerateEntries on this path is called only when the consumer reads past that first
            /// entry. The recursive flag is handed to the nested call, so whether deeper levels
            /// expand depends on that call.
            /// </summary>
            public override IAsyncEnumerable<Tuple<string, EntryMetadata>> Invoke(Unit unitVar) =>
                AsyncSeqExtensions.asyncSeq.Combine<Tuple<string, EntryMetadata>>(
                    AsyncSeq.singleton(new Tuple<string, EntryMetadata>(path, metadata)),
                    AsyncSeqExtensions.asyncSeq.Delay<Tuple<string, EntryMetadata>>(FSharpFunc<Unit, IAsyncEnumerable<Tuple<string, EntryMetadata>>>.FromConverter(_ =>
                        @this.EnumerateEntries(path, FSharpOption<int>.Some(pageSize), FSharpOption<string>.Some(filter), FSharpOption<string>.Some(sortby), FSharpOption<bool>.Some(isAsc), FSharpOption<bool>.Some(recursive)))));
        }

        /// <summary>
        /// Sorts by the full path string, so entries order by their whole path rather than by a
        /// bare name.
        /// </summary>
        internal static readonly FSharpFunc<Tuple<string, EntryMetadata>, string> SortByNamed =
            FSharpFunc<Tuple<string, EntryMetadata>, string>.FromConverter(s => s.Item1);

        /// <summary>
        /// Non-file entries get -1, so ascending they come before any file. For example, a
        /// directory, a 10-byte file and a 3-byte file yield the directory, then the 3-byte file,
        /// then the 10-byte file.
        /// </summary>
        internal static readonly FSharpFunc<Tuple<string, EntryMetadata>, long> SortBySize =
            FSharpFunc<Tuple<string, EntryMetadata>, long>.FromConverter(s => s.Item2 is File d ? d.Item.Size : -1L);

        /// <summary>
        /// Non-files take DateTime.MinValue, so they come first when ascending and last when
        /// descending.
        /// </summary>
        internal static readonly FSharpFunc<Tuple<string, EntryMetadata>, DateTime> SortByModified =
            FSharpFunc<Tuple<string, EntryMetadata>, DateTime>.FromConverter(s => s.Item2 is File d ? d.Item.LastModified : DateTime.MinValue);

        /// <summary>
        /// Identity step for when no sort is applied; the sequence streams through without being
        /// buffered.
        /// </summary>
        internal static readonly FSharpFunc<IAsyncEnumerable<Tuple<string, EntryMetadata>>, IAsyncEnumerable<Tuple<string, EntryMetadata>>> PassThrough =
            FSharpFunc<IAsyncEnumerable<Tuple<string, EntryMetadata>>, IAsyncEnumerable<Tuple<string, EntryMetadata>>>.FromConverter(x => x);

        // Collects the whole sequence, sorts it by the given key and yields it again.
        internal static FSharpFunc<IAsyncEnumerable<T1>, IAsyncEnumerable<T1>> FlattenAndSortBy<T1, T2>(bool isAsc, FSharpFunc<T1, T2> filter) =>
            FSharpFunc<IAsyncEnumerable<T1>, IAsyncEnumerable<T1>>.FromConverter(seq =>
                AsyncSeqExtensions.asyncSeq.Delay<T1>(FSharpFunc<Unit, IAsyncEnumerable<T1>>.FromConverter(_ =>
                    AsyncSeqExtensions.asyncSeq.Bind<T1[], T1>(
                        AsyncSeq.toArrayAsync(seq),
                        FSharpFunc<T1[], IAsyncEnumerable<T1>>.FromConverter(arr =>
                            AsyncSeqExtensions.asyncSeq.For<T1, T1>(
                                isAsc
                                    ? ArrayModule.SortBy(filter, arr)
                                    : ArrayModule.SortWith(FuncConvert.FromFunc<T1, T1, int>((c, d) => LanguagePrimitives.HashCompare.GenericComparisonIntrinsic(filter.Invoke(d), filter.Invoke(c))), arr),
                                FSharpFunc<T1, IAsyncEnumerable<T1>>.FromConverter(x => AsyncSeq.singleton(x))))))));
    }
}
