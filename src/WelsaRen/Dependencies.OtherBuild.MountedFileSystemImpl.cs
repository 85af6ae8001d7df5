using System;
using System.Collections;
using FSharp.Control;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;

namespace WelsaRen
{
    public static partial class Dependencies
    {
        public sealed partial class MountedFileSystemInfo : IEquatable<MountedFileSystemInfo>, IStructuralEquatable, IComparable<MountedFileSystemInfo>, IComparable, IStructuralComparable
        {
            /// <summary>
            /// Formats the whole record through F# structured printing with the "%+A" pattern, so
            /// the output follows the F# printer's layout rather than a hand-written one.
            /// </summary>
            public override string ToString()
            {
                return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<MountedFileSystemInfo, string>>(
                    new PrintfFormat<FSharpFunc<MountedFileSystemInfo, string>, Unit, string, string, MountedFileSystemInfo>("%+A")).Invoke(this);
            }

            /// <summary>
            /// Any instance sorts after null. Otherwise fields are compared in a fixed order, dms
            /// then dmt by ordinal string comparison, and dlx is consulted only when both are
            /// equal.
            /// </summary>
            public int CompareTo(MountedFileSystemInfo obj)
            {
                if (obj == null)
                {
                    return 1;
                }

                int result = string.CompareOrdinal(dms, obj.dms);
                if (result != 0)
                {
                    return result;
                }

                result = string.CompareOrdinal(dmt, obj.dmt);
                if (result != 0)
                {
                    return result;
                }

                return dlx(this, obj, null);
            }

            /// <summary>
            /// The cast throws for any object that is not a MountedFileSystemInfo. A null argument
            /// casts to null and returns 1.
            /// </summary>
            public int CompareTo(object obj)
            {
                return CompareTo((MountedFileSystemInfo)obj);
            }

            /// <summary>
            /// Follows the same order as the typed overload, but the last step goes through dly and
            /// hands it the caller's comparer.
            /// </summary>
            public int CompareTo(object obj, IComparer comp)
            {
                var other = (MountedFileSystemInfo)obj;
                if (other == null)
                {
                    return 1;
                }

                int result = string.CompareOrdinal(dms, other.dms);
                if (result != 0)
                {
                    return result;
                }

                result = string.CompareOrdinal(dmt, other.dmt);
                if (result != 0)
                {
                    return result;
                }

                return dly(comp, this, other, null);
            }

            public int GetHashCode(IEqualityComparer comp)
            {
                return dlz(comp, this, null);
            }

            /// <summary>
            /// Routes through the comparer overload with F#'s generic equality comparer, so both
            /// hash entry points share the dlz path.
            /// </summary>
            public override int GetHashCode()
            {
                return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// The string fields and dmv/dmw are compared directly. The caller's comparer reaches
            /// only the dmx comparison.
            /// </summary>
            public bool Equals(object obj, IEqualityComparer comp)
            {
                var other = obj as MountedFileSystemInfo;
                if (other == null)
                {
                    return false;
                }

                return string.Equals(dms, other.dms)
                    && string.Equals(dmt, other.dmt)
                    && string.Equals(dmu, other.dmu)
                    && dmv == other.dmv
                    && dmw == other.dmw
                    && dmx.Equals((object)other.dmx, comp);
            }

            /// <summary>
            /// Two instances are equal only when all six fields match. The strings compare
            /// ordinally, so case differences count.
            /// </summary>
            public bool Equals(MountedFileSystemInfo obj)
            {
                if (obj == null)
                {
                    return false;
                }

                return string.Equals(dms, obj.dms)
                    && string.Equals(dmt, obj.dmt)
                    && string.Equals(dmu, obj.dmu)
                    && dmv == obj.dmv
                    && dmw == obj.dmw
                    && dmx.Equals(obj.dmx);
            }

            /// <summary>
            /// Any non-MountedFileSystemInfo, including null, yields false instead of throwing,
            /// unlike CompareTo(object).
            /// </summary>
            public override bool Equals(object obj)
            {
                var other = obj as MountedFileSystemInfo;
                if (other != null)
                {
                    return Equals(other);
                }
                return false;
            }
        }

        internal sealed class UnimplementedFileSystemImpl : IFileSystem
        {
            FSharpAsync<bool> IFileSystem.FileExists(string path)
            {
                // Delay defers the body until the async is started. Each exception below is raised
                // at run time, not when the method is called.
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(
                    FSharpFunc<Unit, FSharpAsync<bool>>.FromConverter(_ => ExtraTopLevelOperators.DefaultAsyncBuilder.Return(false)));
            }

            FSharpAsync<Shared.FileMetaData> IFileSystem.GetFileMetadata(string path)
            {
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(
                    FSharpFunc<Unit, FSharpAsync<Shared.FileMetaData>>.FromConverter(_ => throw new Exception("No")));
            }

            FSharpAsync<Unit> IFileSystem.CopyFile(string pathFrom, string pathTo)
            {
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(
                    FSharpFunc<Unit, FSharpAsync<Unit>>.FromConverter(_ => ExtraTopLevelOperators.DefaultAsyncBuilder.Zero()));
            }

            FSharpAsync<Unit> IFileSystem.MoveFile(string pathFrom, string pathTo)
            {
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(
                    FSharpFunc<Unit, FSharpAsync<Unit>>.FromConverter(_ => ExtraTopLevelOperators.DefaultAsyncBuilder.Zero()));
            }

            FSharpAsync<Unit> IFileSystem.DeleteFile(string path)
            {
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(
                    FSharpFunc<Unit, FSharpAsync<Unit>>.FromConverter(_ => ExtraTopLevelOperators.DefaultAsyncBuilder.Zero()));
            }

            FSharpAsync<Unit> IFileSystem.CreateFile(string path)
            {
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(
                    FSharpFunc<Unit, FSharpAsync<Unit>>.FromConverter(_ => throw new Exception("No")));
            }

            FSharpAsync<Streams.IStream> IFileSystem.OpenFile(string path)
            {
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(
                    FSharpFunc<Unit, FSharpAsync<Streams.IStream>>.FromConverter(_ => throw new Exception("No")));
            }

            FSharpAsync<bool> IFileSystem.DirectoryExists(string path)
            {
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(
                    FSharpFunc<Unit, FSharpAsync<bool>>.FromConverter(_ => ExtraTopLevelOperators.DefaultAsyncBuilder.Return(false)));
            }

            FSharpAsync<Unit> IFileSystem.CreateDirectory(string path)
            {
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(
                    FSharpFunc<Unit, FSharpAsync<Unit>>.FromConverter(_ => ExtraTopLevelOperators.DefaultAsyncBuilder.Zero()));
            }

            /// <summary>
            /// Yields an empty async sequence whatever the paging, filter, sort or recursion
            /// options.
            /// </summary>
            IAsyncEnumerable<Tuple<string, Shared.EntryMetadata>> IFileSystem.EnumerateEntries(string path, FSharpOption<int> pageSize, FSharpOption<string> filter, FSharpOption<string> sortby, FSharpOption<bool> isAsc, FSharpOption<bool> recursive)
            {
                return AsyncSeq.empty<Tuple<string, Shared.EntryMetadata>>();
            }

            FSharpAsync<Unit> IFileSystem.DeleteDirectory(string path)
            {
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(
                    FSharpFunc<Unit, FSharpAsync<Unit>>.FromConverter(_ => ExtraTopLevelOperators.DefaultAsyncBuilder.Zero()));
            }

            FSharpAsync<Unit> IFileSystem.MoveDirectory(string pathFrom, string pathTo)
            {
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(
                    FSharpFunc<Unit, FSharpAsync<Unit>>.FromConverter(_ => ExtraTopLevelOperators.DefaultAsyncBuilder.Zero()));
            }

            void IDisposable.Dispose()
            {
            }

            string IFileSystem.Name()
            {
                return "";
            }

            string IFileSystem.NativePath()
            {
                return "";
            }
        }

        /// <summary>
        /// Example: key "/mnt/" with entry "/a.txt" gives "/mnt/a.txt". Trimming both sides keeps
        /// exactly one slash at the join. A key of "/" trims to nothing, so it gives "/a.txt".
        /// </summary>
        internal sealed class PrefixEntryPath : FSharpFunc<Tuple<string, Shared.EntryMetadata>, Tuple<string, Shared.EntryMetadata>>
        {
            public string key;

            internal PrefixEntryPath(string key)
            {
                this.key = key;
            }

            public override Tuple<string, Shared.EntryMetadata> Invoke(Tuple<string, Shared.EntryMetadata> entry)
            {
                string path = entry.Item1;
                Shared.EntryMetadata metadata = entry.Item2;
                // Only the path is rewritten. The metadata object is passed through into the new
                // tuple.
                return new Tuple<string, Shared.EntryMetadata>(string.Concat(key.TrimEnd('/'), "/", path.TrimStart('/')), metadata);
            }
        }

        internal sealed partial class MountedFileSystemImpl : IFileSystem
        {
            /// <summary>
            /// The number of leading characters stripped from every incoming path. The code never
            /// checks that the path really starts with this key.
            /// </summary>
            public string key;
            public IFileSystem fs;

            /// <summary>
            /// Example: key "/mnt" and path "/mnt/a.txt" forward "/a.txt". A path shorter than the
            /// key makes Substring throw synchronously here, because this call is not wrapped in
            /// Delay.
            /// </summary>
            FSharpAsync<bool> IFileSystem.FileExists(string path)
            {
                return fs.FileExists(path.Substring(key.Length));
            }

            FSharpAsync<Shared.FileMetaData> IFileSystem.GetFileMetadata(string path)
            {
                // Wrapping in Delay moves the Substring and the forwarded call to the time the
                // async runs, so a too-short path fails then instead of at the call.
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(
                    FSharpFunc<Unit, FSharpAsync<Shared.FileMetaData>>.FromConverter(_ => fs.GetFileMetadata(path.Substring(key.Length))));
            }
        }
    }
}
