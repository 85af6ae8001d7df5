using System;
using System.Collections;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace WelsaRen {
  /// <summary>This module contains all the dependencies types and functions for WelsaRen.</summary>
  [CompilationMapping(SourceConstructFlags.Module)]
  public static partial class Dependencies {
    /// <summary>Options to override the default icon and IconColorHex from EntryMetadata</summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class IconOverrides : IEquatable<IconOverrides>, IComparable<IconOverrides>, IComparable, IStructuralEquatable, IStructuralComparable {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal FSharpOption<Shared.Icon> icon;

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal FSharpOption<string> iconColorHex;

      [CompilationMapping(SourceConstructFlags.Field, 0)]
      public FSharpOption<Shared.Icon> Icon {
        [DebuggerNonUserCode]
        get {
          return this.icon;
        }
      }

      [CompilationMapping(SourceConstructFlags.Field, 1)]
      public FSharpOption<string> IconColorHex {
        [DebuggerNonUserCode]
        get {
          return this.iconColorHex;
        }
      }

      public IconOverrides(FSharpOption<Shared.Icon> icon, FSharpOption<string> iconColorHex) {
        this.icon = icon;
        this.iconColorHex = iconColorHex;
      }

      /// <summary>
      /// "%+A" prints the record with its field names.
      /// </summary>
      public override string ToString() {
        return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<IconOverrides, string>>(new PrintfFormat<FSharpFunc<IconOverrides, string>, Unit, string, string, IconOverrides>("%+A")).Invoke(this);
      }

      [DebuggerNonUserCode]
      public int CompareTo(IconOverrides obj) {
        IconOverrides _arg1 = obj;
        // A null instance sorts before any non-null one. Icon decides first, and IconColorHex is
        // consulted only when the icons compare equal.
        if (this != null) {
          if (obj != null) {
            int num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpOption<Shared.Icon>>(LanguagePrimitives.GenericComparer, this.icon, (FSharpOption<Shared.Icon>)_arg1.icon);
            if (num < 0) {
              return num;
            }
            if (num > 0) {
              return num;
            }
            return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpOption<string>>(LanguagePrimitives.GenericComparer, this.iconColorHex, (FSharpOption<string>)_arg1.iconColorHex);
          }
          return 1;
        }

        if (obj != null) {
          return -1;
        }
        return 0;
      }

      [DebuggerNonUserCode]
      public int CompareTo(object obj) {
        // This cast throws InvalidCastException for any non-null object that is not an
        // IconOverrides.
        return this.CompareTo((IconOverrides)obj);
      }

      [DebuggerNonUserCode]
      public int CompareTo(object obj, IComparer comp) {
        IconOverrides iconOverride = (IconOverrides)obj;
        IconOverrides _arg1 = iconOverride;
        if (this != null) {
          if ((IconOverrides)obj != null) {
            int num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpOption<Shared.Icon>>(comp, this.icon, (FSharpOption<Shared.Icon>)_arg1.icon);
            if (num < 0) {
              return num;
            }
            if (num > 0) {
              return num;
            }
            return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpOption<string>>(comp, this.iconColorHex, (FSharpOption<string>)_arg1.iconColorHex);
          }
          return 1;
        }

        if ((IconOverrides)obj != null) {
          return -1;
        }
        return 0;
      }

      [DebuggerNonUserCode]
      public int GetHashCode(IEqualityComparer comp) {
        IEqualityComparer _arg1 = comp;
        if (this == null) {
          return 0;
        }
        else {
          int num = 0;
          // This is the same fold as the mounted-info hash. IconColorHex goes in first and Icon
          // last, so swapping the order changes every stored hash.
          int num1 = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharpOption<string>>(_arg1, (FSharpOption<string>)this.iconColorHex) + ((num << 6) + (num >> 2)));
          int num2 = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharpOption<Shared.Icon>>(_arg1, (FSharpOption<Shared.Icon>)this.icon) + ((num1 << 6) + (num1 >> 2)));
          return num2;
        }
      }

      [DebuggerNonUserCode]
      public sealed override int GetHashCode() {
        return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
      }

      [DebuggerNonUserCode]
      public bool Equals(object obj, IEqualityComparer comp) {
        IEqualityComparer _arg1 = comp;
        if (this != null) {
          IconOverrides iconOverride = obj as IconOverrides;
          if (iconOverride != null) {
            IconOverrides _arg2 = iconOverride;
            if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<FSharpOption<Shared.Icon>>(_arg1, (FSharpOption<Shared.Icon>)this.icon, (FSharpOption<Shared.Icon>)_arg2.icon)) {
              return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<FSharpOption<string>>(_arg1, (FSharpOption<string>)this.iconColorHex, (FSharpOption<string>)_arg2.iconColorHex);
            }
            return false;
          }
          return false;
        }

        // This branch only runs when the method is invoked with a null receiver. In that case it
        // reports equal only when obj is also null.
        return !(obj != null);
      }

      [DebuggerNonUserCode]
      public bool Equals(IconOverrides obj) {
        if (this != null) {
          if (obj != null) {
            if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpOption<Shared.Icon>>((FSharpOption<Shared.Icon>)this.icon, (FSharpOption<Shared.Icon>)obj.icon)) {
              return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpOption<string>>((FSharpOption<string>)this.iconColorHex, (FSharpOption<string>)obj.iconColorHex);
            }
            return false;
          }
          return false;
        }

        return !(obj != null);
      }

      [DebuggerNonUserCode]
      public sealed override bool Equals(object obj) {
        IconOverrides iconOverride = obj as IconOverrides;
        // Any object that is not an IconOverrides, including null, is unequal here rather than
        // throwing.
        if (iconOverride != null) {
          return this.Equals(iconOverride);
        }
        return false;
      }
    }

    /// <summary>This is the data about a mounted file system</summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed partial class MountedFileSystemInfo : IEquatable<MountedFileSystemInfo>, IComparable<MountedFileSystemInfo>, IComparable, IStructuralEquatable, IStructuralComparable {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal string name;

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal string mountedAt;

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal string nativePath;

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal bool hidden;

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal int orderPriority;

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal Shared.EntryMetadata metadata;

      [CompilationMapping(SourceConstructFlags.Field, 0)]
      public string Name {
        [DebuggerNonUserCode]
        get {
          return this.name;
        }
      }

      [CompilationMapping(SourceConstructFlags.Field, 1)]
      public string MountedAt {
        [DebuggerNonUserCode]
        get {
          return this.mountedAt;
        }
      }

      [CompilationMapping(SourceConstructFlags.Field, 2)]
      public string NativePath {
        [DebuggerNonUserCode]
        get {
          return this.nativePath;
        }
      }

      [CompilationMapping(SourceConstructFlags.Field, 3)]
      public bool Hidden {
        [DebuggerNonUserCode]
        get {
          return this.hidden;
        }
      }

      [CompilationMapping(SourceConstructFlags.Field, 4)]
      public int OrderPriority {
        [DebuggerNonUserCode]
        get {
          return this.orderPriority;
        }
      }

      [CompilationMapping(SourceConstructFlags.Field, 5)]
      public Shared.EntryMetadata Metadata {
        [DebuggerNonUserCode]
        get {
          return this.metadata;
        }
      }

      public MountedFileSystemInfo(
        string name, string mountedAt, string nativePath, bool hidden, int orderPriority, Shared.EntryMetadata metadata) {
        this.name = name;
        this.mountedAt = mountedAt;
        this.nativePath = nativePath;
        this.hidden = hidden;
        this.orderPriority = orderPriority;
        this.metadata = metadata;
      }
    }

    /// <summary>
    /// The order is NativePath (ordinal), then Hidden, then OrderPriority, then Metadata. Name and
    /// MountedAt are never compared, so two mounts that differ only in those fields compare as 0.
    /// </summary>
    [DebuggerNonUserCode]
    internal static int MountedFileSystemInfoCompareTo(MountedFileSystemInfo @this, MountedFileSystemInfo obj, Unit unitVar) {
      int num;
      IComparer genericComparer = LanguagePrimitives.GenericComparer;
      num = string.CompareOrdinal(@this.nativePath, obj.nativePath);
      if (num < 0) {
        return num;
      }
      if (num > 0) {
        return num;
      }
      genericComparer = LanguagePrimitives.GenericComparer;
      int num1;
      bool flag = @this.hidden;
      bool flag1 = obj.hidden;
      // Hidden is mapped to 0 or 1 here, so an entry that is not hidden sorts before a hidden one
      // when their native paths are equal.
      int num2 = (!flag ? 0 : 1);
      int num3 = (!flag1 ? 0 : 1);
      if (num2 < num3) {
        num1 = -1;
      }
      else {
        num1 = num2 <= num3 ? 0 : 1;
      }
      if (num1 < 0) {
        return num1;
      }
      if (num1 > 0) {
        return num1;
      }
      // Among equal paths and hidden flags, the lower OrderPriority sorts first, for example 1
      // before 5.
      genericComparer = LanguagePrimitives.GenericComparer;
      int num4;
      int num5 = @this.orderPriority;
      int num6 = obj.orderPriority;
      if (num5 < num6) {
        num4 = -1;
      }
      else {
        num4 = num5 <= num6 ? 0 : 1;
      }
      if (num4 < 0) {
        return num4;
      }
      if (num4 > 0) {
        return num4;
      }
      genericComparer = LanguagePrimitives.GenericComparer;
      Shared.EntryMetadata entryMetadatum = @this.metadata;
      Shared.EntryMetadata entryMetadatum1 = obj.metadata;
      return entryMetadatum.CompareTo(entryMetadatum1, genericComparer);
    }

    /// <summary>
    /// This uses the same field order as MountedFileSystemInfoCompareTo. The only difference is
    /// that the supplied comparer, not the generic one, is passed down to the Metadata comparison.
    /// </summary>
    [DebuggerNonUserCode]
    internal static int MountedFileSystemInfoCompareToWithComparer(IComparer comp, MountedFileSystemInfo @this, MountedFileSystemInfo objTemp, Unit unitVar) {
      IComparer _arg1 = comp;
      int num = string.CompareOrdinal(@this.nativePath, objTemp.nativePath);
      if (num < 0) {
        return num;
      }
      if (num > 0) {
        return num;
      }
      int num1;
      bool flag = @this.hidden;
      bool flag1 = objTemp.hidden;
      int num2 = (!flag ? 0 : 1);
      int num3 = (!flag1 ? 0 : 1);
      if (num2 < num3) {
        num1 = -1;
      }
      else {
        num1 = num2 <= num3 ? 0 : 1;
      }
      if (num1 < 0) {
        return num1;
      }
      if (num1 > 0) {
        return num1;
      }
      int num4;
      int num5 = @this.orderPriority;
      int num6 = objTemp.orderPriority;
      if (num5 < num6) {
        num4 = -1;
      }
      else {
        num4 = num5 <= num6 ? 0 : 1;
      }
      if (num4 < 0) {
        return num4;
      }
      if (num4 > 0) {
        return num4;
      }
      Shared.EntryMetadata entryMetadatum = @this.metadata;
      Shared.EntryMetadata entryMetadatum1 = objTemp.metadata;
      return entryMetadatum.CompareTo(entryMetadatum1, _arg1);
    }

    [DebuggerNonUserCode]
    internal static int MountedFileSystemInfoGetHashCode(IEqualityComparer comp, MountedFileSystemInfo @this, Unit unitVar) {
      IEqualityComparer _arg1 = comp;
      int num = 0;
      // Fields are folded in reverse declaration order, starting with Metadata and ending with
      // Name. Each step adds the field hash, the constant and (acc << 6) + (acc >> 2). Arithmetic
      // wraps on overflow. Unlike the comparison, all six fields take part, and null strings count
      // as 0.
      int num1 = -1640531527 + (@this.metadata.GetHashCode(_arg1) + ((num << 6) + (num >> 2)));
      int num2 = -1640531527 + (@this.orderPriority + ((num1 << 6) + (num1 >> 2)));
      int num3 = -1640531527 + ((!@this.hidden ? 0 : 1) + ((num2 << 6) + (num2 >> 2)));
      int num4 = -1640531527;
      string str = @this.nativePath;
      int num5 = num4 + ((str != null ? str.GetHashCode() : 0) + ((num3 << 6) + (num3 >> 2)));
      int num6 = -1640531527;
      str = @this.mountedAt;
      int num7 = num6 + ((str != null ? str.GetHashCode() : 0) + ((num5 << 6) + (num5 >> 2)));
      int num8 = -1640531527;
      str = @this.name;
      int num9 = num8 + ((str != null ? str.GetHashCode() : 0) + ((num7 << 6) + (num7 >> 2)));
      return num9;
    }

    /// <summary>Validates the owner of the file</summary>
    /// <param name="path">Full path to owner and filename separated by '/'. e.g. "user1/foo.tmp"</param>
    /// <param name="owner">The owner of the file. e.g. "user1"</param>
    /// <returns>FSharpOption of Unit. Some() is valid and None() is invalid</returns>
    [CompilationArgumentCounts(new int[] { 1, 1 })]
    public static FSharpOption<Unit> ValidOwner(string path, string owner) {
      // Only the first non-empty segment of path is compared with owner, using an ordinal,
      // case-sensitive match, so "/user1/foo.tmp" and "user1//foo.tmp" both yield "user1". A path
      // with no segments falls back to "" before the comparison. A mismatch returns null, which is
      // F#'s None.
      if (!string.Equals(OptionModule.DefaultValue<string>("", ArrayModule.TryHead<string>(path.Split('/', StringSplitOptions.RemoveEmptyEntries))), owner)) {
        return null;
      }
      else {
        return FSharpOption<Unit>.Some(null);
      }
    }

    /// <summary>Implements IFileSystem to provide readable errors for functions</summary>
    [CompilationMapping(SourceConstructFlags.Value)]
    public static Dependencies.IFileSystem nullFS {
      get {
        return Startup.Dependencies.nullFS;
      }
    }

    /// <summary>Creates an IFileSystem wrapper with implmentaiton detail/name for debugging</summary>
    /// <param name="key">implementation detail to name the file system. e.g InMemory, DropBox, S3, etc.</param>
    /// <param name="fs">object type of IFileSystem</param>
    /// <returns>object type of IFileSystem</returns>
    [CompilationArgumentCounts(new int[] { 1, 1 })]
    public static Dependencies.IFileSystem createWrapperFS(string key, Dependencies.IFileSystem fs) {
      return new Dependencies.WrapperFileSystem(key, fs);
    }

    /// <summary>Adds a filesystem to the VFS</summary>
    [DebuggerNonUserCode]
    internal static bool VFSMount(Dependencies.VFS vfs, string mountTo, Dependencies.IFileSystem fs, bool hidden, int orderPriority, Shared.EntryMetadata metadata, Unit unitVar0) {
      // Mounting to an occupied key returns false and leaves the existing mount in place. The key
      // must match exactly.
      if (vfs.mountDictionary.ContainsKey(mountTo)) {
        return false;
      }
      // Name and NativePath are read from fs once, at mount time. Later changes in fs are not
      // reflected in the stored info.
      Dependencies.MountedFileSystemInfo mountedFileSystemInfo =
        new Dependencies.MountedFileSystemInfo(fs.Name(), mountTo, fs.NativePath(), hidden, orderPriority, metadata);
      vfs.mountDictionary.Add(mountTo, new Tuple<Dependencies.IFileSystem, Dependencies.MountedFileSystemInfo>(fs, mountedFileSystemInfo));
      return true;
    }

    /// <summary>Removes a filesystem from the VFS</summary>
    [DebuggerNonUserCode]
    internal static bool VFSUnmount(Dependencies.VFS vfs, string mount, Unit unitVar0) {
      int count = vfs.mountDictionary.Count;
      System.Collections.Generic.KeyValuePair<string, Tuple<Dependencies.IFileSystem, Dependencies.MountedFileSystemInfo>> keyValuePair;
      System.Collections.Generic.IDictionary<string, Tuple<Dependencies.IFileSystem, Dependencies.MountedFileSystemInfo>> dictionaries = vfs.mountDictionary;
      // The entries are copied to an array first, because removing from a dictionary while
      // enumerating it throws InvalidOperationException.
      System.Collections.Generic.KeyValuePair<string, Tuple<Dependencies.IFileSystem, Dependencies.MountedFileSystemInfo>>[] tuples = SeqModule.ToArray<System.Collections.Generic.KeyValuePair<string, Tuple<Dependencies.IFileSystem, Dependencies.MountedFileSystemInfo>>>(dictionaries);
      if (tuples == null) {
        throw new ArgumentNullException("array");
      }
      for (int i = 0; i < tuples.Length; i++) {
        keyValuePair = tuples[i];
        // This is a prefix test, so unmounting "/media" also removes every key that starts with
        // "/media", including nested mounts.
        if (keyValuePair.Key.StartsWith(mount)) {
          bool flag = vfs.mountDictionary.Remove(keyValuePair.Key);
        }
      }
      // The result is true only if at least one mount was removed.
      return count > vfs.mountDictionary.Count;
    }

    /// <summary>Converts a VFS to a generic FSharpMap object to be used by scripts and CLI functions</summary>
    [DebuggerNonUserCode]
    internal static FSharpMap<string, Dependencies.MountedFileSystemInfo> VFSToMap(Dependencies.VFS vfs, Unit unitVar0) {
      System.Collections.Generic.IDictionary<string, Tuple<Dependencies.IFileSystem, Dependencies.MountedFileSystemInfo>> dictionaries = vfs.mountDictionary;
      // The map is an immutable snapshot, ordered by key. Mounts added or removed afterwards do
      // not change it.
      return MapModule.OfSeq<string, Dependencies.MountedFileSystemInfo>(SeqModule.Map<System.Collections.Generic.KeyValuePair<string, Tuple<Dependencies.IFileSystem, Dependencies.MountedFileSystemInfo>>, Tuple<string, Dependencies.MountedFileSystemInfo>>(Dependencies.MountInfoSelector.Instance, dictionaries));
    }

    /// <summary>Searches for a mounted filesystem based off of a path</summary>
    /// <param name="path">Path of the entry to search for the underlying filesystem</param>
    /// <returns>None if no filesystem was found, Some(...) which is the mount key with its IFileSystem and info</returns>
    [DebuggerNonUserCode]
    internal static FSharpOption<Tuple<string, Tuple<Dependencies.IFileSystem, Dependencies.MountedFileSystemInfo>>> VFSTryFindMount(Dependencies.VFS @this, string path, Unit unitVar0) {
      Dependencies.MountEntryForKey lookUp = new Dependencies.MountEntryForKey(@this);
      Dependencies.PathUnderMountKey ownsPath = new Dependencies.PathUnderMountKey(path);
      System.Collections.Generic.ICollection<string> keys = @this.mountDictionary.Keys;
      System.Collections.Generic.IEnumerable<string> source = keys;
      if (source == null) {
        throw new ArgumentNullException("source");
      }
      // The mount keys are sorted first and the first key the predicate accepts wins. Because of
      // this, the result depends on the sort order, not on dictionary enumeration order. An empty
      // mount table yields None.
      return OptionModule.Map<string, Tuple<string, Tuple<Dependencies.IFileSystem, Dependencies.MountedFileSystemInfo>>>(lookUp, SeqModule.TryFind<string>(ownsPath, SeqModule.SortWith<string>(Dependencies.LongestKeyFirst.Instance, source)));
    }

    /// <summary>Searches for a mounted filesystem based off of a path</summary>
    /// <param name="path">Path of the entry to search for the underlying filesystem</param>
    /// <returns>None if no filesystem was found, Some(...) which is a IFileSystem</returns>
    [DebuggerNonUserCode]
    internal static FSharpOption<Dependencies.IFileSystem> VFSTryFindFileSystem(Dependencies.VFS @this, string path, Unit unitVar0) {
      Dependencies.VFS fVFS = @this;
      Dependencies.FileSystemForKey lookUp = new Dependencies.FileSystemForKey(fVFS);
      Dependencies.PathUnderMountKey ownsPath = new Dependencies.PathUnderMountKey(path);
      System.Collections.Generic.ICollection<string> keys = fVFS.mountDictionary.Keys;
      System.Collections.Generic.IEnumerable<string> source = keys;
      if (source == null) {
        throw new ArgumentNullException("source");
      }
      // The search uses the same sort-then-first-match scheme as VFSTryFindMount, but only the
      // file system is returned.
      return OptionModule.Map<string, Dependencies.IFileSystem>(lookUp, SeqModule.TryFind<string>(ownsPath, SeqModule.SortWith<string>(Dependencies.LongestKeyFirst.Instance, source)));
    }

    /// <summary>Gets file metadata from a filesystem with a new file length</summary>
    /// <param name="path">path of the meta data to copy</param>
    /// <param name="length">new file length</param>
    /// <returns>FileMetaData where length has been re-written</returns>
    [DebuggerNonUserCode]
    internal static Shared.FileMetaData InMemoryMetadataWithLength(Dependencies.InMemoryFileSystem @this, string path, long length, Unit unitVar0) {
      // The dictionary indexer throws KeyNotFoundException when path has no metadata. Path is used
      // here exactly as given, without pathResolver. Name, MimeType and LastModified are carried
      // over, and only the length changes.
      Shared.FileMetaData fileMetaData = @this.metadataStore[path];
      return new Shared.FileMetaData(fileMetaData.Name, length, fileMetaData.MimeType, fileMetaData.LastModified);
    }

    /// <summary>Copies a file and updates the associated file stores</summary>
    /// <param name="pathTo">The outcome/new file path</param>
    /// <param name="pathFrom">The origin file path</param>
    [DebuggerNonUserCode]
    internal static void InMemoryCopyFile(Dependencies.InMemoryFileSystem @this, string pathTo, string pathFrom, Unit unitVar0) {
      // Both paths are resolved before use, and only the source must exist. An existing
      // destination is overwritten.
      string str = @this.pathResolver(pathFrom);
      string str1 = @this.pathResolver(pathTo);
      @this.checkFileExists(str);
      System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<Memory<byte>>> strs = @this.fileStore;
      string _arg2 = str1;
      System.Collections.Generic.List<Memory<byte>> item = @this.fileStore[str];
      // The destination gets its own List instance, so adding or removing chunks on one path
      // leaves the other path's list unchanged.
      strs[_arg2] = new System.Collections.Generic.List<Memory<byte>>(SeqModule.Map<Memory<byte>, Memory<byte>>(Dependencies.CopyChunk.Instance, (System.Collections.Generic.IEnumerable<Memory<byte>>)item));
      @this.metadataStore[str1] = @this.metadataStore[str];
    }

    /// <summary>Moves a file and updates the associated file stores</summary>
    /// <param name="pathTo">The outcome/new file path</param>
    /// <param name="pathFrom">The origin file path</param>
    [DebuggerNonUserCode]
    internal static void InMemoryMoveFile(Dependencies.InMemoryFileSystem @this, string pathTo, string pathFrom, Unit unitVar0) {
      string str = @this.pathResolver(pathFrom);
      string str1 = @this.pathResolver(pathTo);
      @this.checkFileExists(str);
      // The destination is written before the source keys are removed, so the entries are read
      // while they still exist.
      @this.fileStore[str1] = @this.fileStore[str];
      @this.metadataStore[str1] = @this.metadataStore[str];
      bool flag = @this.fileStore.Remove(str);
      flag = @this.metadataStore.Remove(str);
    }

    /// <summary>Deletes a file and updates the associated file stores</summary>
    /// <param name="path">The path of a file to delete.</param>
    [DebuggerNonUserCode]
    internal static void InMemoryDeleteFile(Dependencies.InMemoryFileSystem @this, string path, Unit unitVar0) {
      // Removing a path that is not stored returns false and does not throw. The path is used as
      // given, without pathResolver.
      bool flag = @this.fileStore.Remove(path);
      flag = @this.metadataStore.Remove(path);
    }

    /// <summary>Creates a file at a path and appends 0 byte memory and metadata records</summary>
    /// <param name="path">The path and file name to create</param>
    [DebuggerNonUserCode]
    internal static void InMemoryCreateFile(Dependencies.InMemoryFileSystem @this, string path, Unit unitVar0) {
      // The parent is the path minus its last segment, for example "a/b/c.txt" gives "a/b". Empty
      // segments are dropped, so "/a//b.txt" gives "a". A path with no segments makes Tail throw.
      string str = string.Join('/', ArrayModule.Reverse<string>(ArrayModule.Tail<string>(ArrayModule.Reverse<string>(path.Split('/', StringSplitOptions.RemoveEmptyEntries)))));
      string str1 = @this.pathResolver(str);
      // The parent check runs before the folderStore indexer, which would otherwise throw
      // KeyNotFoundException for a missing parent.
      @this.checkDirExists(str1);
      // folderStore holds F# sets, so adding a path that is already listed leaves the set
      // unchanged.
      @this.folderStore[str1] = @this.folderStore[str1].Add(path);
      // Creating over an existing file replaces its content with an empty chunk list.
      @this.fileStore[path] = new System.Collections.Generic.List<Memory<byte>>();
      string item = ArrayModule.Last<string>(path.Split('/', StringSplitOptions.RemoveEmptyEntries));
      // New files start with length 0 and a UTC timestamp. When Config.tryFileMimeType finds no
      // type for the name, the MIME type is "".
      @this.metadataStore[path] = new Shared.FileMetaData(item, 0L, OptionModule.DefaultValue<string>("", Config.tryFileMimeType(item)), DateTime.UtcNow);
    }

    /// <summary>Reads a file</summary>
    /// <param name="path">File path and name</param>
    /// <returns>A stream type which has helped methods for reading</returns>
    [DebuggerNonUserCode]
    internal static Streams.IStream InMemoryReadFile(Dependencies.InMemoryFileSystem @this, string path, Unit unitVar0) {
      string str = @this.pathResolver(path);
      @this.checkFileExists(str);
      // The buffer size is Config.chunkSize * 10 computed as a long and then cast to int, for
      // example 4096 gives 40960. A product above int.MaxValue wraps in the cast.
      return new Streams.MemoryStream((int)(Config.chunkSize * 10L), @this.fileStore[str]);
    }

    /// <summary>Creates a folder</summary>
    /// <param name="path">Path to where the folder should be created</param>
    [DebuggerNonUserCode]
    internal static void InMemoryCreateFolder(Dependencies.InMemoryFileSystem @this, string path, Unit unitVar0) {
      string str = @this.pathResolver(path);
      // Unlike InMemoryCreateFile, the parent is taken from the already-resolved path, and the
      // parent itself is resolved again before the check.
      string str1 =
        string.Join('/',
          ArrayModule.Reverse<string>(ArrayModule.Tail<string>(ArrayModule.Reverse<string>(str.Split('/', StringSplitOptions.RemoveEmptyEntries)))));
      string str2 = @this.pathResolver(str1);
      @this.checkDirExists(str2);
      // The new folder's resolved path is added to its parent's child set. Adding one that is
      // already there changes nothing.
      @this.folderStore[str2] = @this.folderStore[str2].Add(str);
      // This assignment also runs for a folder that already exists, and it resets that folder's
      // child set to empty.
      @this.folderStore[str] = SetModule.Empty<string>();
    }

    /// <summary>The file system of the mount at key.</summary>
    [Serializable]
    internal sealed class FileSystemForKey : FSharpFunc<string, Dependencies.IFileSystem> {
      public Dependencies.VFS fVFS;

      [DebuggerNonUserCode]
      internal FileSystemForKey(Dependencies.VFS fVFS) {
        this.fVFS = fVFS;
      }

      public override Dependencies.IFileSystem Invoke(string key) {
        return this.fVFS.mountDictionary[key].Item1;
      }
    }

    /// <summary>A copy of a chunk in a new array, so the two files no longer share bytes.</summary>
    [Serializable]
    internal sealed class CopyChunk : FSharpFunc<Memory<byte>, Memory<byte>> {
      internal static readonly Dependencies.CopyChunk Instance = new Dependencies.CopyChunk();

      [DebuggerNonUserCode]
      internal CopyChunk() {
      }

      public override Memory<byte> Invoke(Memory<byte> chunk) {
        return new Memory<byte>(chunk.ToArray());
      }
    }

    internal static FSharpFunc<FSharp.Control.IAsyncEnumerable<TItem>, FSharp.Control.IAsyncEnumerable<TItem>> SortedFilter<TItem, TKey>(bool isAsc, FSharpFunc<TItem, TKey> filter) {
      return Dependencies.FlattenAndSortBy<TItem, TKey>(isAsc, filter);
    }

    /// <summary>Deletes a folder</summary>
    /// <param name="path">Path of the folder to delete</param>
    [DebuggerNonUserCode]
    internal static void InMemoryDeleteFolder(Dependencies.InMemoryFileSystem @this, string path, Unit unitVar0) {
      string str = @this.pathResolver(path);
      @this.checkDirExists(str);
      // Only the folder's own key is removed from folderStore.
      bool flag = @this.folderStore.Remove(str);
    }

    /// <summary>Moves a file path</summary>
    /// <param name="pathTo">The outcome/new file path</param>
    /// <param name="pathFrom">The origin file path</param>
    [DebuggerNonUserCode]
    internal static void InMemoryMoveFolder(Dependencies.InMemoryFileSystem @this, string pathTo, string pathFrom, Unit unitVar0) {
      string str = @this.pathResolver(pathFrom);
      string str1 = @this.pathResolver(pathTo);
      @this.checkDirExists(str);
      // The child set is copied to the destination key before the source key is removed. An
      // existing destination is overwritten.
      @this.folderStore[str1] = @this.folderStore[str];
      bool flag = @this.folderStore.Remove(str);
    }
  }
}
