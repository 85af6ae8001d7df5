/*
 * Gives MountedFileSystemInfo its printing, ordering, equality and hashing, and supplies
 * IFileSystem implementations built on F# async. NullFileSystem reports that nothing exists and
 * lists no entries. On it, directory and file mutations finish without effect, while creating,
 * opening, resizing or reading metadata of a file fails when run. WrapperFileSystem strips a
 * leading key from each path before forwarding to an inner file system. PrefixEntryPath does the
 * reverse for enumerated entries, putting a key in front of each entry path.
 */
using System;
using System.Collections;
using System.Diagnostics;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Control;
using static Microsoft.FSharp.Core.LanguagePrimitives;
using static Microsoft.FSharp.Core.ExtraTopLevelOperators;

namespace WelsaRen
{

public static partial class Dependencies
{

public sealed partial class MountedFileSystemInfo : IEquatable<MountedFileSystemInfo>, IComparable<MountedFileSystemInfo>, IComparable, IStructuralEquatable, IStructuralComparable
{
public override string ToString()
{
// The F# "%+A" format prints the record structurally, with field names and values.
return PrintFormatToString<FSharpFunc<MountedFileSystemInfo, string>>(new PrintfFormat<FSharpFunc<MountedFileSystemInfo, string>, Unit, string, string, MountedFileSystemInfo>("%+A")).Invoke(this);
}

[DebuggerNonUserCode]
public int CompareTo(MountedFileSystemInfo obj)
{
int result;
// Two nulls compare as 0; a null sorts before a non-null.
if (this == null)
{
if (obj == null)
{
result = 0;
}
else
{
result = -1;
}
}
else if (obj == null)
{
result = 1;
}
else
{
// Ordering uses name, then mountedAt, by ordinal comparison; equal pairs fall through to the
// remaining fields.
int num = string.CompareOrdinal(this.name, obj.name);
if (num < 0)
{
result = num;
}
else if (num > 0)
{
result = num;
}
else
{
// Reached only when names are equal.
int num2 = string.CompareOrdinal(this.mountedAt, obj.mountedAt);
if (num2 < 0)
{
result = num2;
}
else if (num2 > 0)
{
result = num2;
}
else
{
// A tie on both strings is settled by the Dependencies helper over the remaining fields.
result = Dependencies.MountedFileSystemInfoCompareTo(this, obj, null);
}
}
}
return result;
}

[DebuggerNonUserCode]
public int CompareTo(object obj)
{
// A wrong type makes the cast throw InvalidCastException; null casts through and yields 1 from the
// null branch.
return this.CompareTo((MountedFileSystemInfo)obj);
}

[DebuggerNonUserCode]
public int CompareTo(object obj, IComparer comp)
{
// The order matches the typed CompareTo, but the final tie-breaker receives comp, so the remaining
// fields are ordered by the caller's comparer.
MountedFileSystemInfo mountedFileSystemInfo = (MountedFileSystemInfo)obj;
int result;
if (this == null)
{
if ((MountedFileSystemInfo)obj == null)
{
result = 0;
}
else
{
result = -1;
}
}
else if ((MountedFileSystemInfo)obj == null)
{
result = 1;
}
else
{
int num = string.CompareOrdinal(this.name, mountedFileSystemInfo.name);
if (num < 0)
{
result = num;
}
else if (num > 0)
{
result = num;
}
else
{
int num2 = string.CompareOrdinal(this.mountedAt, mountedFileSystemInfo.mountedAt);
if (num2 < 0)
{
result = num2;
}
else if (num2 > 0)
{
result = num2;
}
else
{
result = Dependencies.MountedFileSystemInfoCompareToWithComparer(comp, this, mountedFileSystemInfo, null);
}
}
}
return result;
}

[DebuggerNonUserCode]
public int GetHashCode(IEqualityComparer comp)
{
int result;
if (this == null)
{
result = 0;
}
else
{
result = Dependencies.MountedFileSystemInfoGetHashCode(comp, this, null);
}
return result;
}

[DebuggerNonUserCode]
public sealed override int GetHashCode()
{
// The parameterless hash uses F#'s GenericEqualityComparer, so it matches GetHashCode(comp) when
// comp is that comparer.
return this.GetHashCode(GenericEqualityComparer);
}

[DebuggerNonUserCode]
public bool Equals(object obj, IEqualityComparer comp)
{
bool result;
if (this == null)
{
result = obj == null;
}
else
{
// A null obj or one of another type gives false rather than throwing.
MountedFileSystemInfo mountedFileSystemInfo = obj as MountedFileSystemInfo;
if (mountedFileSystemInfo == null)
{
result = false;
}
else if (!string.Equals(this.name, mountedFileSystemInfo.name))
{
result = false;
}
else if (!string.Equals(this.mountedAt, mountedFileSystemInfo.mountedAt))
{
result = false;
}
else if (!string.Equals(this.nativePath, mountedFileSystemInfo.nativePath))
{
result = false;
}
else if (!(this.hidden == mountedFileSystemInfo.hidden))
{
result = false;
}
else if (!(this.orderPriority == mountedFileSystemInfo.orderPriority))
{
result = false;
}
else
{
// metadata is compared last, structurally with comp; all five earlier fields must match exactly.
result = ((IStructuralEquatable)this.metadata).Equals(mountedFileSystemInfo.metadata, comp);
}
}
return result;
}

[DebuggerNonUserCode]
public bool Equals(MountedFileSystemInfo obj)
{
bool result;
if (this == null)
{
result = (obj == null);
}
else if (obj == null)
{
result = false;
}
else if (!string.Equals(this.name, obj.name))
{
result = false;
}
else if (!string.Equals(this.mountedAt, obj.mountedAt))
{
result = false;
}
else if (!string.Equals(this.nativePath, obj.nativePath))
{
result = false;
}
else if (!(this.hidden == obj.hidden))
{
result = false;
}
else if (!(this.orderPriority == obj.orderPriority))
{
result = false;
}
else
{
// Unlike the comparer overload, metadata here uses its own Equals.
result = this.metadata.Equals(obj.metadata);
}
return result;
}

[DebuggerNonUserCode]
public sealed override bool Equals(object obj)
{
// A null obj or one of another type gives false; otherwise the typed Equals decides.
MountedFileSystemInfo mountedFileSystemInfo = obj as MountedFileSystemInfo;
bool result;
if (mountedFileSystemInfo == null)
{
result = false;
}
else
{
result = this.Equals(mountedFileSystemInfo);
}
return result;
}
}

internal sealed class NullFileSystem : IFileSystem
{
/// <summary>
/// Delay defers body until the async is started, so the throwing lambdas below fail when run, not
/// when the method is called. Each start runs body again.
/// </summary>
private static FSharpAsync<T> Delayed<T>(Func<FSharpAsync<T>> body)
{
return DefaultAsyncBuilder.Delay(FSharpFunc<Unit, FSharpAsync<T>>.FromConverter(_ => body()));
}

FSharpAsync<bool> IFileSystem.FileExists(string path)
{
// Any path, including null or empty, reports false.
return Delayed(() => DefaultAsyncBuilder.Return(false));
}

FSharpAsync<global::Shared.FileMetaData> IFileSystem.GetFileMetadata(string path)
{
// No file exists here, so its metadata cannot be produced; running this raises an Exception with
// message "No".
return Delayed<global::Shared.FileMetaData>(() => throw new Exception("No"));
}

FSharpAsync<Unit> IFileSystem.CopyFile(string pathFrom, string pathTo)
{
// Copy, move, delete and directory operations finish with unit and change nothing.
return Delayed(() => DefaultAsyncBuilder.Zero());
}

FSharpAsync<Unit> IFileSystem.MoveFile(string pathFrom, string pathTo)
{
return Delayed(() => DefaultAsyncBuilder.Zero());
}

FSharpAsync<Unit> IFileSystem.DeleteFile(string path)
{
return Delayed(() => DefaultAsyncBuilder.Zero());
}

FSharpAsync<Unit> IFileSystem.CreateFile(string path)
{
return Delayed<Unit>(() => throw new Exception("No"));
}

FSharpAsync<Streams.IStream> IFileSystem.OpenFile(string path)
{
return Delayed<Streams.IStream>(() => throw new Exception("No"));
}

FSharpAsync<bool> IFileSystem.DirectoryExists(string path)
{
return Delayed(() => DefaultAsyncBuilder.Return(false));
}

FSharpAsync<Unit> IFileSystem.CreateDirectory(string path)
{
return Delayed(() => DefaultAsyncBuilder.Zero());
}

global::FSharp.Control.IAsyncEnumerable<Tuple<string, global::Shared.EntryMetadata>> IFileSystem.EnumerateEntries(string path, FSharpOption<int> pageSize, FSharpOption<string> filter, FSharpOption<string> sortby, FSharpOption<bool> isAsc, FSharpOption<bool> recursive)
{
// An empty sequence is returned whatever paging, filter, sort or recursion options are passed.
return global::FSharp.Control.AsyncSeq.empty<Tuple<string, global::Shared.EntryMetadata>>();
}

FSharpAsync<Unit> IFileSystem.DeleteDirectory(string path)
{
return Delayed(() => DefaultAsyncBuilder.Zero());
}

FSharpAsync<Unit> IFileSystem.MoveDirectory(string pathFrom, string pathTo)
{
return Delayed(() => DefaultAsyncBuilder.Zero());
}

FSharpAsync<Unit> IFileSystem.SetFileLength(string path, long length)
{
// Like CreateFile and OpenFile, a write to a file that cannot exist here fails when run.
return Delayed<Unit>(() => throw new Exception("No"));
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
/// Joins key and entry path with exactly one slash, trimming all trailing slashes from key and all
/// leading slashes from the path. For example, key "/mnt/" and entry "/a.txt" give "/mnt/a.txt";
/// the metadata is passed through unchanged.
/// </summary>
internal sealed class PrefixEntryPath : FSharpFunc<Tuple<string, global::Shared.EntryMetadata>, Tuple<string, global::Shared.EntryMetadata>>
{
public string key;

internal PrefixEntryPath(string key)
{
this.key = key;
}

public override Tuple<string, global::Shared.EntryMetadata> Invoke(Tuple<string, global::Shared.EntryMetadata> entry)
{
string entryPath = entry.Item1;
global::Shared.EntryMetadata metadata = entry.Item2;
return new Tuple<string, global::Shared.EntryMetadata>(key.TrimEnd('/') + "/" + entryPath.TrimStart('/'), metadata);
}
}

internal sealed partial class WrapperFileSystem : IFileSystem
{
/// <summary>
/// key is the prefix removed from incoming paths; fs is the wrapped file system that receives the
/// shortened path.
/// </summary>
public string key;

public IFileSystem fs;

internal WrapperFileSystem(string key, IFileSystem fs)
{
this.key = key;
this.fs = fs;
}

FSharpAsync<bool> IFileSystem.FileExists(string path)
{
// Drops the first key.Length characters, which assumes path starts with key. For example, key
// "/mnt" and path "/mnt/a.txt" forward "/a.txt". A path shorter than key throws
// ArgumentOutOfRangeException right at the call.
return fs.FileExists(path.Substring(key.Length));
}

FSharpAsync<global::Shared.FileMetaData> IFileSystem.GetFileMetadata(string path)
{
// Unlike FileExists, the substring and the inner call are deferred inside Delay. A too-short path
// therefore fails only when the async runs, and fs is asked again on each run.
return DefaultAsyncBuilder.Delay(FSharpFunc<Unit, FSharpAsync<global::Shared.FileMetaData>>.FromConverter(_ => fs.GetFileMetadata(path.Substring(key.Length))));
}
}
}

}
