/*
 * Holds the value types and helpers behind a virtual file system that mounts several IFileSystem
 * instances under path prefixes, plus an in-memory file system's file and directory operations.
 * IconOverrides and MountedFileSystemInfo are immutable records with structural equality, hashing
 * and ordering. The mount helpers all read and write the same VFS.mountDictionary, which maps a
 * mount path to a pair of the file system and its captured MountedFileSystemInfo. Lookups pick the
 * longest mount key that the path starts with. The InMemoryFileSystem helpers keep three stores in
 * step: fileStore (chunk lists), metadataStore (FileMetaData) and folderStore (each directory's
 * set of child paths). Most of these helpers turn incoming paths into store keys through
 * pathResolver.
 */
using System;
using System.Collections.Generic;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Shared;
using static Microsoft.FSharp.Core.LanguagePrimitives.HashCompare;

namespace WelsaRen
{
    public static partial class Dependencies
    {
        [Serializable]
        public sealed class IconOverrides : System.IEquatable<IconOverrides>
                                          , System.Collections.IStructuralEquatable
                                          , System.IComparable<IconOverrides>, System.IComparable
                                          , System.Collections.IStructuralComparable
        {
            /// <summary>
            /// Optional icon that replaces the default one; None means no override.
            /// </summary>
            internal readonly FSharpOption<Shared.Icon> icon;
            /// <summary>
            /// Optional colour as a hex string, stored exactly as given with no format check.
            /// </summary>
            internal readonly FSharpOption<string> iconColorHex;
            /// <summary>
            /// Renders the record with F#'s "%+A" structured formatting, so field names appear in
            /// the output.
            /// </summary>
            public override string ToString()
                => ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<IconOverrides, string>>(new PrintfFormat<FSharpFunc<IconOverrides, string>, Unit, string, string, IconOverrides>("%+A"))
                    .Invoke(this);

            public FSharpOption<Shared.Icon> Icon
                => this.icon;

            public FSharpOption<string> IconColorHex
                => this.iconColorHex;

            public IconOverrides(FSharpOption<Shared.Icon> icon, FSharpOption<string> iconColorHex)
            {
                this.icon = icon;
                this.iconColorHex = iconColorHex;
            }

            /// <summary>
            /// Orders by icon first and uses the colour only to break a tie. For example, two
            /// values with equal icons and colours "#111" and "#222" compare by the colour strings
            /// alone. A null argument sorts before any instance.
            /// </summary>
            public int CompareTo(IconOverrides obj)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        int num = GenericComparisonWithComparerIntrinsic<FSharpOption<Shared.Icon>>(LanguagePrimitives.GenericComparer, this.icon, obj.icon);
                        if (num < 0)
                            return num;
                        else if (num > 0)
                            return num;
                        else
                            return GenericComparisonWithComparerIntrinsic<FSharpOption<string>>(LanguagePrimitives.GenericComparer, this.iconColorHex, obj.iconColorHex);
                    }
                    return 1;
                }
                else if (obj != null)
                    return -1;
                return 0;
            }

            /// <summary>
            /// Casts without a type check, so an argument that is not an IconOverrides throws
            /// InvalidCastException.
            /// </summary>
            public int CompareTo(object obj) => this.CompareTo((IconOverrides)obj);

            /// <summary>
            /// Same ordering as CompareTo(IconOverrides), but the caller's comparer is used for
            /// both fields. This lets structural comparison of a containing value pass its comparer
            /// down.
            /// </summary>
            public int CompareTo(object obj, System.Collections.IComparer comp)
            {
                IconOverrides iconOverride = (IconOverrides)obj;
                if (this != null)
                {
                    if ((IconOverrides)obj != null)
                    {
                        int num = GenericComparisonWithComparerIntrinsic<FSharpOption<Shared.Icon>>(comp, this.icon, iconOverride.icon);
                        if (num < 0)
                            return num;
                        else if (num > 0)
                            return num;
                        else
                            return GenericComparisonWithComparerIntrinsic<FSharpOption<string>>(comp, this.iconColorHex, iconOverride.iconColorHex);
                    }
                    return 1;
                }
                else if ((IconOverrides)obj != null)
                    return -1;
                return 0;
            }

            /// <summary>
            /// Folds the field hashes in reverse declaration order, colour first and then icon.
            /// Each step adds a fixed constant, the field hash and a shifted mix of the running
            /// value, so the order of the fields changes the result.
            /// </summary>
            public int GetHashCode(System.Collections.IEqualityComparer comp)
            {
                if (this != null)
                {
                    int num = 0;
                    num = -1640531527 + (GenericHashWithComparerIntrinsic<FSharpOption<string>>(comp, this.iconColorHex) + ((num << 6) + (num >> 2)));
                    num = -1640531527 + (GenericHashWithComparerIntrinsic<FSharpOption<Shared.Icon>>(comp, this.icon) + ((num << 6) + (num >> 2)));
                    return num;
                }
                return 0;
            }

            /// <summary>
            /// Uses F#'s generic equality comparer, so this hash matches Equals for values that
            /// compare equal.
            /// </summary>
            public sealed override int GetHashCode() => this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            /// <summary>
            /// Structural equality under the caller's comparer: it is false for null or for an
            /// object of any other type, and otherwise compares icon and then colour, stopping at
            /// the first field that differs.
            /// </summary>
            public bool Equals(object obj, System.Collections.IEqualityComparer comp)
            {
                if (this != null)
                {
                    IconOverrides iconOverride = obj as IconOverrides;
                    if (iconOverride != null)
                    {
                        if (GenericEqualityWithComparerIntrinsic<FSharpOption<Shared.Icon>>(comp, this.icon, iconOverride.icon))
                            return GenericEqualityWithComparerIntrinsic<FSharpOption<string>>(comp, this.iconColorHex, iconOverride.iconColorHex);
                        return false;
                    }
                    return false;
                }
                return (obj != null) ? false : true;
            }

            /// <summary>
            /// Typed equality that compares icon first and reads the colour only when the icons
            /// match.
            /// </summary>
            public bool Equals(IconOverrides obj)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        if (GenericEqualityERIntrinsic<FSharpOption<Shared.Icon>>(this.icon, obj.icon))
                            return GenericEqualityERIntrinsic<FSharpOption<string>>(this.iconColorHex, obj.iconColorHex);
                        return false;
                    }
                    return false;
                }
                return (obj != null) ? false : true;
            }

            /// <summary>
            /// A null argument or one of another type gives false, and only then is the typed
            /// Equals skipped.
            /// </summary>
            public sealed override bool Equals(object obj)
            {
                IconOverrides iconOvr = obj as IconOverrides;
                if (iconOvr != null)
                    return this.Equals(iconOvr);
                return false;
            }
        }

        [Serializable]
        public sealed partial class MountedFileSystemInfo : System.IEquatable<MountedFileSystemInfo>
                                                          , System.Collections.IStructuralEquatable
                                                          , System.IComparable<MountedFileSystemInfo>, System.IComparable
                                                          , System.Collections.IStructuralComparable
        {
            /// <summary>
            /// Name reported by the mounted file system at the moment it was mounted.
            /// </summary>
            internal readonly string name;
            /// <summary>
            /// Mount path that serves as this entry's key in the VFS mount dictionary.
            /// </summary>
            internal readonly string mountedAt;
            /// <summary>
            /// Native path reported by the file system at the moment it was mounted.
            /// </summary>
            internal readonly string nativePath;
            internal readonly bool hidden;
            /// <summary>
            /// Tie-breaker used when ordering mounts that have the same native path and hidden
            /// flag; lower values sort first.
            /// </summary>
            internal readonly int orderPriority;
            internal readonly Shared.EntryMetadata metadata;
            public string Name => this.name;
            public string MountedAt => this.mountedAt;
            public string NativePath => this.nativePath;
            public bool Hidden => this.hidden;
            public int OrderPriority => this.orderPriority;
            public Shared.EntryMetadata Metadata => this.metadata;
            public MountedFileSystemInfo(string name, string mountedAt, string nativePath, bool hidden, int orderPriority, Shared.EntryMetadata metadata)
            {
                this.name = name;
                this.mountedAt = mountedAt;
                this.nativePath = nativePath;
                this.hidden = hidden;
                this.orderPriority = orderPriority;
                this.metadata = metadata;
            }
        }

        /// <summary>
        /// Ordering for MountedFileSystemInfo that uses F#'s generic comparer for the metadata. The
        /// keys are nativePath (ordinal, case-sensitive), then hidden (false before true), then
        /// orderPriority ascending, then metadata. Name and mountedAt play no part, so two mounts
        /// of the same native path with equal flags, priority and metadata compare as 0.
        /// </summary>
        internal static int compareMountedFileSystemInfo(MountedFileSystemInfo @this, MountedFileSystemInfo obj, Unit unitVar)
        {
            int num = 0;
            System.Collections.IComparer genericComparer = LanguagePrimitives.GenericComparer;
            num = string.CompareOrdinal(@this.nativePath, obj.nativePath);
            if (num < 0)
                return num;
            else if (num > 0)
                return num;
            genericComparer = LanguagePrimitives.GenericComparer;
            int num2 = 0;
            bool thisHidden = @this.hidden;
            bool otherHidden = obj.hidden;
            int num7;
            // Maps the booleans to 0 and 1, so a visible entry (0) sorts ahead of a hidden one
            // (1).
            if ((thisHidden ? 1 : 0) < (otherHidden ? 1 : 0))
                num7 = -1;
            else
                num7 = ((thisHidden ? 1 : 0) > (otherHidden ? 1 : 0)) ? 1 : 0;
            num2 = num7;
            if (num2 < 0)
                return num2;
            else if (num2 > 0)
                return num2;
            genericComparer = LanguagePrimitives.GenericComparer;
            int num3 = 0;
            int thisPriority = @this.orderPriority;
            int otherPriority = obj.orderPriority;
            int num8;
            // Uses explicit comparisons rather than subtraction, so extreme priorities such as
            // int.MinValue and int.MaxValue cannot overflow the result.
            if (thisPriority < otherPriority)
                num8 = -1;
            else
                num8 = thisPriority > otherPriority ? 1 : 0;
            num3 = num8;
            if (num3 < 0)
                return num3;
            else if (num3 > 0)
                return num3;
            genericComparer = LanguagePrimitives.GenericComparer;
            Shared.EntryMetadata thisMetadata = @this.metadata;
            Shared.EntryMetadata otherMetadata = obj.metadata;
            num = thisMetadata.CompareTo((object)otherMetadata, genericComparer);
            return num;
        }

        /// <summary>
        /// Same key order as compareMountedFileSystemInfo. The only difference is that the metadata
        /// comparison uses the comparer passed in by the caller.
        /// </summary>
        internal static int compareMountedFileSystemInfoWith(System.Collections.IComparer comp, MountedFileSystemInfo @this, MountedFileSystemInfo objTemp, Unit unitVar)
        {
            int num = 0;
            num = string.CompareOrdinal(@this.nativePath, objTemp.nativePath);
            if (num < 0)
                return num;
            else if (num > 0)
                return num;
            int num2 = 0;
            bool thisHidden = @this.hidden;
            bool otherHidden = objTemp.hidden;
            int num6;
            if ((thisHidden ? 1 : 0) < (otherHidden ? 1 : 0))
                num6 = -1;
            else
                num6 = ((thisHidden ? 1 : 0) > (otherHidden ? 1 : 0)) ? 1 : 0;
            num2 = num6;
            if (num2 < 0)
                return num2;
            else if (num2 > 0)
                return num2;
            int num3 = 0;
            int thisPriority = @this.orderPriority;
            int otherPriority = objTemp.orderPriority;
            int num7;
            if (thisPriority < otherPriority)
                num7 = -1;
            else
                num7 = thisPriority > otherPriority ? 1 : 0;
            num3 = num7;
            if (num3 < 0)
                return num3;
            else if (num3 > 0)
                return num3;
            Shared.EntryMetadata thisMetadata = @this.metadata;
            Shared.EntryMetadata otherMetadata = objTemp.metadata;
            num = thisMetadata.CompareTo((object)otherMetadata, comp);
            return num;
        }

        /// <summary>
        /// Hashes every field, including name and mountedAt, starting from metadata and ending with
        /// name, and mixes each one in with the same constant-plus-shift step used for
        /// IconOverrides. A null string contributes 0, so null fields do not throw.
        /// </summary>
        internal static int hashMountedFileSystemInfo(System.Collections.IEqualityComparer comp, MountedFileSystemInfo @this, Unit unitVar)
        {
            int num = 0;
            num = -1640531527 + (@this.metadata.GetHashCode(comp) + ((num << 6) + (num >> 2)));
            num = -1640531527 + (@this.orderPriority + ((num << 6) + (num >> 2)));
            num = -1640531527 + ((@this.hidden ? 1 : 0) + ((num << 6) + (num >> 2)));
            int num2 = -1640531527;
            string text = @this.nativePath;
            num = num2 + (((object)text != null) ? ((object)text).GetHashCode() : 0) + ((num << 6) + (num >> 2));
            int num3 = -1640531527;
            text = @this.mountedAt;
            num = num3 + (((object)text != null) ? ((object)text).GetHashCode() : 0) + ((num << 6) + (num >> 2));
            int num4 = -1640531527;
            text = @this.name;
            num = num4 + (((object)text != null) ? ((object)text).GetHashCode() : 0) + ((num << 6) + (num >> 2));
            return num;
        }

        /// <summary>
        /// Splits the path on '/' with empty segments dropped and compares the first segment with
        /// owner; when there is no segment at all, "" is compared instead. For example,
        /// "/users/bob" with owner "users" gives Some(()), while "" or "/" with owner "users" gives
        /// None. The comparison is ordinal and case-sensitive.
        /// </summary>
        [CompilationArgumentCounts(new int[] { 1, 1 })]
        public static FSharpOption<Unit> partIs(string path, string owner) =>
            string.Equals(
                OptionModule.DefaultValue<string>("",
                        ArrayModule.TryHead<string>(path.Split('/', StringSplitOptions.RemoveEmptyEntries)))
              , owner)
            ? FSharpOption<Unit>.Some(null)
            : null;

        /// <summary>
        /// One shared IFileSystem_Null instance, created once when the class is initialised.
        /// </summary>
        internal static readonly IFileSystem nullFileSystem = new Dependencies.IFileSystem_Null();

        /// <summary>
        /// Returns that same shared instance on every read, never a new one.
        /// </summary>
        public static IFileSystem nullFS => nullFileSystem;

        /// <summary>
        /// Wraps fs together with key in a new wrapperFS on each call.
        /// </summary>
        [CompilationArgumentCounts(new int[] { 1, 1 })]
        public static IFileSystem createWrapperFS(string key, IFileSystem fs)
            =>
                new wrapperFS(key, fs);

        /// <summary>
        /// Adds a mount only when the exact mount path is not already a key; otherwise it returns
        /// false and changes nothing. Name and native path are read from fs once, here, so the info
        /// keeps those values even if fs reports different ones later.
        /// </summary>
        internal static bool mountFileSystem(VFS vfs, string mountTo, IFileSystem fs, bool hidden, int orderPriority, EntryMetadata metadata, Unit unitVar0)
        {
            if (vfs.mountDictionary.ContainsKey(mountTo))
                return false;
            MountedFileSystemInfo value = new MountedFileSystemInfo(fs.Name(), mountTo, fs.NativePath(), hidden, orderPriority, metadata);
            vfs.mountDictionary.Add(mountTo, new Tuple<IFileSystem, MountedFileSystemInfo>(fs, value));
            return true;
        }

        /// <summary>
        /// Removes every mount whose key starts with the given text and reports whether at least
        /// one was removed, by comparing the count before and after. For example, unmounting
        /// "/data" also removes "/data/photos".
        /// </summary>
        internal static bool unmountFileSystem(VFS vfs, string mount, Unit unitVar0)
        {
            int count = vfs.mountDictionary.Count;
            // Copies the entries into an array first, because removing keys from the dictionary
            // while enumerating it directly would break the enumeration.
            KeyValuePair<string, Tuple<IFileSystem, MountedFileSystemInfo>>[] array = Microsoft.FSharp.Collections.SeqModule.ToArray<KeyValuePair<string, Tuple<IFileSystem, MountedFileSystemInfo>>>(vfs.mountDictionary);
            if (array == null)
                throw new System.ArgumentNullException("array");
            for (int i = 0; i < array.Length; i = i + 1)
            {
                KeyValuePair<string, Tuple<IFileSystem, MountedFileSystemInfo>> keyValuePair = array[i];
                if (keyValuePair.Key.StartsWith(mount))
                {
                    bool flag = vfs.mountDictionary.Remove(keyValuePair.Key);
                }
            }
            return count > vfs.mountDictionary.Count;
        }

        /// <summary>
        /// Builds an immutable F# map from mount path to info, dropping the file systems. Later
        /// mounts and unmounts do not change a map that has already been returned.
        /// </summary>
        internal static FSharpMap<string, MountedFileSystemInfo> mountedFileSystems(VFS vfs, Unit unitVar0)
        {
            IDictionary<string, Tuple<IFileSystem, MountedFileSystemInfo>> dictionary = vfs.mountDictionary;
            FSharpFunc<KeyValuePair<string, Tuple<IFileSystem, MountedFileSystemInfo>>, Tuple<string, MountedFileSystemInfo>> toEntry =
                FSharpFunc<KeyValuePair<string, Tuple<IFileSystem, MountedFileSystemInfo>>, Tuple<string, MountedFileSystemInfo>>.FromConverter(
                    pair => new Tuple<string, MountedFileSystemInfo>(pair.Key, pair.Value.Item2));
            return Microsoft.FSharp.Collections.MapModule.OfSeq<string, MountedFileSystemInfo>(SeqModule.Map<KeyValuePair<string, Tuple<IFileSystem, MountedFileSystemInfo>>, Tuple<string, MountedFileSystemInfo>>(toEntry, dictionary));
        }

        /// <summary>
        /// Longest-prefix match: keys are sorted by length, longest first, and the first key that
        /// the path starts with wins. For example, with mounts "/" and "/media", the path
        /// "/media/a.txt" resolves to "/media" and "/docs/x" resolves to "/". It returns None when
        /// no key is a prefix of the path.
        /// </summary>
        internal static FSharpOption<Tuple<string, Tuple<IFileSystem, MountedFileSystemInfo>>> tryFindMount(VFS @this, string path, Unit unitVar0)
        {
            FSharpFunc<string, Tuple<string, Tuple<IFileSystem, MountedFileSystemInfo>>> mapping =
                FSharpFunc<string, Tuple<string, Tuple<IFileSystem, MountedFileSystemInfo>>>.FromConverter(
                    key => new Tuple<string, Tuple<IFileSystem, MountedFileSystemInfo>>(key, @this.mountDictionary[key]));
            FSharpFunc<string, bool> predicate = FSharpFunc<string, bool>.FromConverter(key => path.StartsWith(key));
            // Compares the second length with the first, which reverses the usual order so that
            // longer keys come first.
            FSharpFunc<string, FSharpFunc<string, int>> comparer =
                FSharpFunc<string, FSharpFunc<string, int>>.FromConverter(fst => FSharpFunc<string, int>.FromConverter(snd => snd.Length.CompareTo(fst.Length)));
            ICollection<string> collection = @this.mountDictionary.Keys;
            IEnumerable<string> source = collection;
            if (source == null)
                throw new System.ArgumentNullException("source");
            // The mapping closure reads the dictionary again by key, so it returns the pair that
            // is stored at the moment of lookup.
            return OptionModule.Map<string, Tuple<string, Tuple<IFileSystem, MountedFileSystemInfo>>>(mapping, SeqModule.TryFind<string>(predicate, SeqModule.SortWith<string>(comparer, source)));
        }

        /// <summary>
        /// Same longest-prefix search as tryFindMount, but it returns only the file system and not
        /// the mount key or its info.
        /// </summary>
        internal static FSharpOption<IFileSystem> tryFindFileSystem(VFS @this, string path, Unit unitVar0)
        {
            VFS vfs = @this;
            FSharpFunc<string, IFileSystem> mapping = FSharpFunc<string, IFileSystem>.FromConverter(key => vfs.mountDictionary[key].Item1);
            FSharpFunc<string, bool> predicate = FSharpFunc<string, bool>.FromConverter(key => path.StartsWith(key));
            FSharpFunc<string, FSharpFunc<string, int>> comparer =
                FSharpFunc<string, FSharpFunc<string, int>>.FromConverter(fst => FSharpFunc<string, int>.FromConverter(snd => snd.Length.CompareTo(fst.Length)));
            ICollection<string> collection = vfs.mountDictionary.Keys;
            IEnumerable<string> source = collection;
            if (source == null)
                throw new System.ArgumentNullException("source");
            return OptionModule.Map<string, IFileSystem>(mapping, SeqModule.TryFind<string>(predicate, SeqModule.SortWith<string>(comparer, source)));
        }

        /// <summary>
        /// Builds a new metadata record that copies every field except the length. Nothing is
        /// written back, so the caller has to store the result. The path is used as a key directly,
        /// without going through pathResolver.
        /// </summary>
        internal static FileMetaData withFileLength(InMemoryFileSystem @this, string path, System.Int64 length, Unit unitVar0)
        {
            FileMetaData value = @this.metadataStore[path];
            return new FileMetaData(value.Name, length, value.MimeType, value.LastModified);
        }

        /// <summary>
        /// Copies each chunk into a new array, so later writes to the copy and the source do not
        /// affect each other. The destination overwrites any existing entry under that key.
        /// </summary>
        internal static void copyFile(InMemoryFileSystem @this, string pathTo, string pathFrom, Unit unitVar0)
        {
            string key = @this.pathResolver(pathFrom);
            string key2 = @this.pathResolver(pathTo);
            @this.checkFileExists(key);
            FSharpFunc<System.Memory<byte>, System.Memory<byte>> copyChunk =
                FSharpFunc<System.Memory<byte>, System.Memory<byte>>.FromConverter(chunk => new System.Memory<byte>(chunk.ToArray()));
            @this.fileStore[key2] = new System.Collections.Generic.List<System.Memory<byte>>(SeqModule.Map<System.Memory<byte>, System.Memory<byte>>(copyChunk, @this.fileStore[key]));
            @this.metadataStore[key2] = @this.metadataStore[key];
        }

        /// <summary>
        /// Returning early when both paths resolve to the same key matters: without it, the two
        /// removals below would delete the only copy of the file.
        /// </summary>
        internal static void moveFile(InMemoryFileSystem @this, string pathTo, string pathFrom, Unit unitVar0)
        {
            string key = @this.pathResolver(pathFrom);
            string key2 = @this.pathResolver(pathTo);
            @this.checkFileExists(key);
            if (key == key2)
                return;
            // The destination takes the same chunk list object, and the old keys are then removed,
            // so no bytes are copied.
            @this.fileStore[key2] = @this.fileStore[key];
            @this.metadataStore[key2] = @this.metadataStore[key];
            bool flag = @this.fileStore.Remove(key);
            flag = @this.metadataStore.Remove(key);
        }

        /// <summary>
        /// The path is used as a key without resolving it, and a missing key is ignored because the
        /// bool result from Remove is dropped.
        /// </summary>
        internal static void removeFile(InMemoryFileSystem @this, string path, Unit unitVar0)
        {
            bool flag = @this.fileStore.Remove(path);
            flag = @this.metadataStore.Remove(path);
        }

        internal static void createFile(InMemoryFileSystem @this, string path, Unit unitVar0)
        {
            // Works out the parent path by dropping the last segment. For example, "/docs/a.txt"
            // gives "docs" and "a.txt" gives "". An empty path or a bare "/" makes Tail throw at
            // this point.
            string arg = System.String.Join('/', ArrayModule.Reverse<string>(ArrayModule.Tail<string>(ArrayModule.Reverse<string>(path.Split('/', StringSplitOptions.RemoveEmptyEntries)))));
            string key = @this.pathResolver(arg);
            @this.checkDirExists(key);
            // Registers the file in its parent's child set; the parent must already exist, which
            // checkDirExists verifies.
            @this.folderStore[key] = SetModule.Add<string>(path, @this.folderStore[key]);
            @this.fileStore[path] = new System.Collections.Generic.List<System.Memory<byte>>();
            string[] array = path.Split('/', StringSplitOptions.RemoveEmptyEntries);
            if (array == null)
                throw new System.ArgumentNullException("array");
            if (array.Length == 0)
                throw new System.ArgumentException(LanguagePrimitives.ErrorStrings.InputArrayEmptyString, "array");
            string name = array[array.Length - 1];
            // The new file starts with length 0 and the current UTC time. Its MIME type comes from
            // the file name, and "" is used when none is known.
            @this.metadataStore[path] = new FileMetaData(name, (System.Int64)0, OptionModule.DefaultValue<string>("", Config.tryFileMimeType(name)), System.DateTime.UtcNow);
        }

        internal static Streams.IStream openFileStream(InMemoryFileSystem @this, string path, Unit unitVar0)
        {
            string key = @this.pathResolver(path);
            @this.checkFileExists(key);
            // Buffer size is ten chunks, cast to int. The stream is given the stored chunk list
            // itself, not a copy.
            return new Streams.MemoryStream((int)(Config.chunkSize * 10L), @this.fileStore[key]);
        }

        internal static void createDirectory(InMemoryFileSystem @this, string path, Unit unitVar0)
        {
            string key = @this.pathResolver(path);
            // Parent path of the resolved key, found by the same drop-last-segment steps that
            // createFile uses, and then resolved again.
            string arg = System.String.Join('/', ArrayModule.Reverse<string>(ArrayModule.Tail<string>(ArrayModule.Reverse<string>(key.Split('/', StringSplitOptions.RemoveEmptyEntries)))));
            string key2 = @this.pathResolver(arg);
            @this.checkDirExists(key2);
            @this.folderStore[key2] = SetModule.Add<string>(key, @this.folderStore[key2]);
            // Sets the directory's child set to empty, so creating a directory that already exists
            // replaces its child set.
            @this.folderStore[key] = SetModule.Empty<string>();
        }

        /// <summary>
        /// Returns a function object that sorts an async sequence by the key selector passed as
        /// filter, ascending when isAsc is true.
        /// </summary>
        internal static FSharpFunc<global::FSharp.Control.IAsyncEnumerable<TItem>, global::FSharp.Control.IAsyncEnumerable<TItem>> sortAsyncSeq<TItem, TKey>(Boolean isAsc, FSharpFunc<TItem, TKey> filter)
        {
            return new SortAsyncSeq<TItem, TKey>(isAsc, filter);
        }

        /// <summary>
        /// Removes only this directory's own entry from folderStore. Files, subfolders and the
        /// entry in the parent's child set are left in place.
        /// </summary>
        internal static void deleteDirectory(InMemoryFileSystem @this, string path, Unit unitVar0)
        {
            string key = @this.pathResolver(path);
            @this.checkDirExists(key);
            bool flag = @this.folderStore.Remove(key);
        }

        /// <summary>
        /// Moves the child set to the new key and then removes the old key. The paths stored inside
        /// the set are not rewritten.
        /// </summary>
        internal static void moveDirectory(InMemoryFileSystem @this, string pathTo, string pathFrom, Unit unitVar0)
        {
            string key = @this.pathResolver(pathFrom);
            string key2 = @this.pathResolver(pathTo);
            @this.checkDirExists(key);
            @this.folderStore[key2] = @this.folderStore[key];
            bool flag = @this.folderStore.Remove(key);
        }
    }
}
