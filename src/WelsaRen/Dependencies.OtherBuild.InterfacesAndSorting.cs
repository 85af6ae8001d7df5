/*
 * Defines F#-style function objects that expand file-system entries into async sequences and sort
 * entry sequences by a chosen key, alongside the interfaces for AES, Ed25519, MD5, zip and
 * (mountable) file systems. Sorting flows through three objects: SortSeq delays the work,
 * SortSeqBody collects the whole source into an array, and SortArray sorts that array and re-emits
 * it one element at a time. EntryName, EntrySize and EntryLastModified supply the sort keys, and
 * IdentitySort leaves order unchanged. The static Fs field gives every member of Dependencies one
 * shared in-memory file system.
 */
using System;
using System.Numerics;
using FSharp.Control;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Shared;

namespace WelsaRen
{
    public static partial class Dependencies
    {
        /// <summary>
        /// Created once during type initialization of Dependencies, so every use of Fs works
        /// against the same in-memory store.
        /// </summary>
        internal static readonly IFileSystem Fs = new InMemoryFileSystem();

        internal sealed partial class EntryEnumerator : FSharpFunc<Tuple<string, EntryMetadata>, IAsyncEnumerable<Tuple<string, EntryMetadata>>>
        {
            /// <summary>
            /// Both branches return a delayed sequence, so no entry is yielded and no directory is
            /// listed until the result is iterated.
            /// </summary>
            public override IAsyncEnumerable<Tuple<string, EntryMetadata>> Invoke(Tuple<string, EntryMetadata> entry)
            {
                string path = entry.Item1;
                EntryMetadata metadata = entry.Item2;
                // Only the File case takes the single-entry path; every other metadata case is
                // handed to directory enumeration, together with the page size, filter, sort key,
                // direction and recursion setting.
                if (metadata is EntryMetadata.File)
                {
                    return AsyncSeqExtensions.asyncSeq.Delay<Tuple<string, EntryMetadata>>(new YieldFileEntry(path, metadata));
                }
                return AsyncSeqExtensions.asyncSeq.Delay<Tuple<string, EntryMetadata>>(new EnumerateDirectoryEntries(@this, pageSize, filter, sortby, isAsc, recursive, path, metadata));
            }
        }

        /// <summary>
        /// Reverses key order so that SortWith produces a descending result; for keys 3 and 5 it
        /// returns GenericComparison(5, 3), which is positive, so 5 is placed before 3.
        /// </summary>
        internal sealed class DescendingComparer<T, TKey> : OptimizedClosures.FSharpFunc<T, T, int>
        {
            public FSharpFunc<T, TKey> filter;

            internal DescendingComparer(FSharpFunc<T, TKey> filter)
            {
                this.filter = filter;
            }

            public override int Invoke(T first, T second)
            {
                TKey secondKey = filter.Invoke(second);
                TKey firstKey = filter.Invoke(first);
                // The arguments are swapped on purpose, and that swap is the only thing making the
                // order descending.
                return LanguagePrimitives.GenericComparison<TKey>(secondKey, firstKey);
            }
        }

        /// <summary>
        /// Wraps one value as a one-item async sequence; SortArray uses the shared Instance as the
        /// loop body that turns a sorted array back into a sequence.
        /// </summary>
        internal sealed class SingletonSeq<T> : FSharpFunc<T, IAsyncEnumerable<T>>
        {
            internal static readonly SingletonSeq<T> Instance = new SingletonSeq<T>();

            internal SingletonSeq()
            {
            }

            public override IAsyncEnumerable<T> Invoke(T item)
            {
                return AsyncSeq.singleton<T>(item);
            }
        }

        internal sealed class SortArray<T, TKey> : FSharpFunc<T[], IAsyncEnumerable<T>>
        {
            public bool isAsc;
            public FSharpFunc<T, TKey> filter;

            internal SortArray(bool isAsc, FSharpFunc<T, TKey> filter)
            {
                this.isAsc = isAsc;
                this.filter = filter;
            }

            public override IAsyncEnumerable<T> Invoke(T[] items)
            {
                // Ascending order uses SortBy on the key directly, and descending order uses
                // SortWith with the reversed comparer; both return a new array rather than sorting
                // items in place.
                T[] sorted = isAsc
                    ? ArrayModule.SortBy<T, TKey>(filter, items)
                    : ArrayModule.SortWith<T>(new DescendingComparer<T, TKey>(filter), items);
                // Looping over the sorted array with a singleton body concatenates one-element
                // sequences, so elements come out in sorted order.
                return AsyncSeqExtensions.asyncSeq.For<T, T>(sorted, SingletonSeq<T>.Instance);
            }
        }

        /// <summary>
        /// Sorting needs every element, so this body yields nothing until the source sequence
        /// completes; a source that never ends never produces output.
        /// </summary>
        internal sealed class SortSeqBody<T, TKey> : FSharpFunc<Unit, IAsyncEnumerable<T>>
        {
            public bool isAsc;
            public FSharpFunc<T, TKey> filter;
            public IAsyncEnumerable<T> seq;

            internal SortSeqBody(bool isAsc, FSharpFunc<T, TKey> filter, IAsyncEnumerable<T> seq)
            {
                this.isAsc = isAsc;
                this.filter = filter;
                this.seq = seq;
            }

            public override IAsyncEnumerable<T> Invoke(Unit unitVar)
            {
                // toArrayAsync buffers the whole source in memory, and Bind then hands that array
                // to SortArray.
                return AsyncSeqExtensions.asyncSeq.Bind<T[], T>(AsyncSeq.toArrayAsync<T>(seq), new SortArray<T, TKey>(isAsc, filter));
            }
        }

        /// <summary>
        /// Entry point for sorting an async sequence by a key selector in the given direction.
        /// </summary>
        internal sealed class SortSeq<T, TKey> : FSharpFunc<IAsyncEnumerable<T>, IAsyncEnumerable<T>>
        {
            public bool isAsc;
            public FSharpFunc<T, TKey> filter;

            internal SortSeq(bool isAsc, FSharpFunc<T, TKey> filter)
            {
                this.isAsc = isAsc;
                this.filter = filter;
            }

            public override IAsyncEnumerable<T> Invoke(IAsyncEnumerable<T> seq)
            {
                // Delay makes each enumeration of the result run the body again, so the source is
                // collected and sorted anew each time.
                return AsyncSeqExtensions.asyncSeq.Delay<T>(new SortSeqBody<T, TKey>(isAsc, filter, seq));
            }
        }

        internal sealed class EntryName : FSharpFunc<Tuple<string, EntryMetadata>, string>
        {
            internal static readonly EntryName Instance = new EntryName();

            internal EntryName()
            {
            }

            public override string Invoke(Tuple<string, EntryMetadata> entry)
            {
                // The key is the full path string, and F# generic comparison orders strings
                // ordinally, so "B" sorts before "a".
                return entry.Item1;
            }
        }

        internal sealed class EntrySize : FSharpFunc<Tuple<string, EntryMetadata>, long>
        {
            internal static readonly EntrySize Instance = new EntrySize();

            internal EntrySize()
            {
            }

            public override long Invoke(Tuple<string, EntryMetadata> entry)
            {
                if (entry.Item2 is EntryMetadata.File file)
                {
                    return file.Item.Size;
                }
                // Non-file entries get -1, which places them before any file of size 0 or more
                // when sorting ascending and after them when sorting descending.
                return -1L;
            }
        }

        internal sealed class EntryLastModified : FSharpFunc<Tuple<string, EntryMetadata>, DateTime>
        {
            internal static readonly EntryLastModified Instance = new EntryLastModified();

            internal EntryLastModified()
            {
            }

            public override DateTime Invoke(Tuple<string, EntryMetadata> entry)
            {
                if (entry.Item2 is EntryMetadata.File file)
                {
                    return file.Item.LastModified;
                }
                // Non-file entries get DateTime.MinValue, so they come first in ascending order
                // and last in descending order.
                return DateTime.MinValue;
            }
        }

        /// <summary>
        /// Pass-through used when no sort is applied; entries keep the order the enumeration
        /// produced.
        /// </summary>
        internal sealed class IdentitySort : FSharpFunc<IAsyncEnumerable<Tuple<string, EntryMetadata>>, IAsyncEnumerable<Tuple<string, EntryMetadata>>>
        {
            internal static readonly IdentitySort Instance = new IdentitySort();

            internal IdentitySort()
            {
            }

            public override IAsyncEnumerable<Tuple<string, EntryMetadata>> Invoke(IAsyncEnumerable<Tuple<string, EntryMetadata>> entries)
            {
                return entries;
            }
        }

        public interface IAES
        {
            /// <summary>
            /// Symmetric encryption over whole byte arrays, with the key and IV passed on every
            /// call.
            /// </summary>
            byte[] Encrypt(byte[] bytes, byte[] key, byte[] iv);
            byte[] Decrypt(byte[] encryptedBytes, byte[] key, byte[] iv);
        }

        public interface IED25519
        {
            /// <summary>
            /// Key creation and GetShared are synchronous, while public-key derivation, signing,
            /// verification and SHA-512 return FSharpAsync values that run only when started.
            /// </summary>
            byte[] CreateRandomPrivateKey();
            FSharpAsync<byte[]> GetPublicKey(byte[] privateKey);
            FSharpAsync<byte[]> Sign(byte[] hash, byte[] privateKey);
            FSharpAsync<bool> Verify(byte[] signature, byte[] hash, byte[] publicKey);
            FSharpAsync<byte[]> Sha512(byte[] p0);
            byte[] GetShared(byte[] privateBytes, byte[] publicBytes);
            BigInteger N { get; }
        }

        /// <summary>
        /// Every operation that touches storage returns FSharpAsync, so nothing happens until the
        /// async is run; implementations are disposable.
        /// </summary>
        public interface IFileSystem : IDisposable
        {
            FSharpAsync<bool> FileExists(string path);
            FSharpAsync<FileMetaData> GetFileMetadata(string path);
            FSharpAsync<Unit> CopyFile(string pathFrom, string pathTo);
            FSharpAsync<Unit> MoveFile(string pathFrom, string pathTo);
            FSharpAsync<Unit> DeleteFile(string path);
            FSharpAsync<Unit> CreateFile(string path);
            FSharpAsync<Streams.IStream> OpenFile(string path);
            FSharpAsync<bool> DirectoryExists(string path);
            FSharpAsync<Unit> CreateDirectory(string path);
            /// <summary>
            /// The optional arguments are FSharpOption values, so omitted settings arrive as None.
            /// </summary>
            IAsyncEnumerable<Tuple<string, EntryMetadata>> EnumerateEntries(string path, [OptionalArgument] FSharpOption<int> pageSize, [OptionalArgument] FSharpOption<string> filter, [OptionalArgument] FSharpOption<string> sortBy, [OptionalArgument] FSharpOption<bool> isAsc, [OptionalArgument] FSharpOption<bool> recursive);
            FSharpAsync<Unit> DeleteDirectory(string path);
            FSharpAsync<Unit> MoveDirectory(string pathFrom, string pathTo);
            string Name();
            string NativePath();
        }

        public interface IMD5
        {
            byte[] Hash(string p0);
        }

        /// <summary>
        /// Adds mounting of other IFileSystem instances at paths, plus per-path tables of
        /// normalized-path replacements and icon overrides.
        /// </summary>
        public interface IMountableFileSystem : IFileSystem
        {
            FSharpMap<string, MountedFileSystemInfo> MountedFileSystems();
            /// <summary>
            /// Mount, UnMount and the Remove methods report their outcome as a bool instead of
            /// throwing.
            /// </summary>
            bool Mount(string mountTo, IFileSystem fs, [OptionalArgument] FSharpOption<bool> hidden, [OptionalArgument] FSharpOption<int> orderPriority, [OptionalArgument] FSharpOption<EntryMetadata> metadata);
            bool UnMount(string mount);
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
            /// Returns a pair: an event that reports (string, double) progress, and an async that
            /// produces the archive stream; each input file is a name with a function from Guid to
            /// stream.
            /// </summary>
            Tuple<IEvent<FSharpHandler<Tuple<string, double>>, Tuple<string, double>>, FSharpAsync<Streams.IStream>> Zip(Tuple<string, FSharpFunc<Guid, Streams.IStream>>[] files);
            Tuple<IEvent<FSharpHandler<Tuple<string, double>>, Tuple<string, double>>, FSharpAsync<Tuple<string, FSharpFunc<Guid, Streams.IStream>>[]>> Unzip(Streams.IStream zip);
        }
    }
}
