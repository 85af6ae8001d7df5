/*
 * Defines the immutable-by-construction data of a download manager. It has a union of download
 * states, a union of file sources (a path string or an IStream), a holder for the core client, a
 * record for one download, a model of all downloads and a union of messages sent into the manager.
 * Unions keep a case number, either stored or worked out from the subclass, and every Is* test,
 * comparison, hash and equality check branches on it before touching a payload. Records compare
 * field by field and delegate to the Equals and GetHashCode of their nested unions, so a Model
 * compares by the contents of its maps, list and counter. DownloadState alone is also ordered,
 * first by case number and then by its payload. Each of these types prints through F# %+A
 * formatting in ToString.
 */
using System;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;

namespace Services.DownloadManager {
  /// <summary>
  /// Groups the download types as nested classes, so outside code names them as
  /// Types.DownloadState, Types.Msg, Types.Model and so on.
  /// </summary>
  public static class Types {
    /// The DownloadState type is an enum of possible states of an instance of
    /// the DownloadModel.
    [CompilationMapping(SourceConstructFlags.SumType)]
    public class DownloadState : IEquatable<DownloadState>, System.Collections.IStructuralEquatable, IComparable<DownloadState>, IComparable, System.Collections.IStructuralComparable {
      /// <summary>
      /// Case number of this instance, 0 for Downloading through 6 for GatheringInfo as listed in
      /// Tags; CompareTo, the hashes, both Equals overloads and every Is* property read it.
      /// </summary>
      internal readonly int _tag;
      /// <summary>
      /// Internal, so cases are created only inside this assembly: Downloading passes 0 through its
      /// own constructor, and each payloadless case is built once below with its fixed number.
      /// </summary>
      internal DownloadState(int _tag) {
        this._tag = _tag;
      }
      /// <summary>
      /// Only Downloading carries data, a DateTime, a Guid and a long, held in the nested
      /// Downloading class; the factory just forwards the three values.
      /// </summary>
      [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
      public static DownloadState NewDownloading(DateTime item1, Guid item2, long item3) => new Downloading(item1, item2, item3);
      public bool IsDownloading => this.Tag == 0;
      /// <summary>
      /// Each payloadless case is a single shared instance made when the type loads, so Paused,
      /// Cancelled and the rest return the same reference on every call, while equality still goes
      /// by tag rather than by reference.
      /// </summary>
      internal static readonly DownloadState _unique_Paused = new DownloadState(1);
      [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
      public static DownloadState Paused => _unique_Paused;
      public bool IsPaused => this.Tag == 1;
      internal static readonly DownloadState _unique_Cancelled = new DownloadState(2);
      [CompilationMapping(SourceConstructFlags.UnionCase, 2)]
      public static DownloadState Cancelled => _unique_Cancelled;
      public bool IsCancelled => this.Tag == 2;
      internal static readonly DownloadState _unique_Error = new DownloadState(3);
      [CompilationMapping(SourceConstructFlags.UnionCase, 3)]
      public static DownloadState Error => _unique_Error;
      public bool IsError => this.Tag == 3;
      internal static readonly DownloadState _unique_Completed = new DownloadState(4);
      [CompilationMapping(SourceConstructFlags.UnionCase, 4)]
      public static DownloadState Completed => _unique_Completed;
      public bool IsCompleted => this.Tag == 4;
      internal static readonly DownloadState _unique_Queued = new DownloadState(5);
      [CompilationMapping(SourceConstructFlags.UnionCase, 5)]
      public static DownloadState Queued => _unique_Queued;
      public bool IsQueued => this.Tag == 5;
      internal static readonly DownloadState _unique_GatheringInfo = new DownloadState(6);
      [CompilationMapping(SourceConstructFlags.UnionCase, 6)]
      public static DownloadState GatheringInfo => _unique_GatheringInfo;
      public bool IsGatheringInfo => this.Tag == 6;
      /// <summary>
      /// These constants repeat the numbers passed to the constructors and tested by the Is*
      /// properties; adding a case means keeping all three in step.
      /// </summary>
      public static class Tags {
        public const int Downloading = 0;
        public const int Paused = 1;
        public const int Cancelled = 2;
        public const int Error = 3;
        public const int Completed = 4;
        public const int Queued = 5;
        public const int GatheringInfo = 6;
      }
      public int Tag => this._tag;

      /// <summary>
      /// Formats through F# printf with %+A, so the output shows the case name and, for
      /// Downloading, its three values.
      /// </summary>
      public override string ToString() {
        return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<DownloadState, string>>(new PrintfFormat<FSharpFunc<DownloadState, string>, Unit, string, string, DownloadState>("%+A")).Invoke(this);
      }

      /// <summary>
      /// Orders first by tag using me - them, so Downloading sorts before Paused, Cancelled, Error,
      /// Completed, Queued and GatheringInfo; for Paused (1) against Completed (4) the result is
      /// -3. Two Downloading values compare by DateTime, then Guid, then long, and any other pair
      /// with equal tags gives 0.
      /// </summary>
      public int CompareTo(DownloadState obj) {
        if (this != null && obj != null) {
          int me = this._tag, them = obj._tag;
          if (me == them) {
            switch (this.Tag, obj.Tag) {
              case (0, 0): {
                DownloadState.Downloading c = (DownloadState.Downloading)this, d = (DownloadState.Downloading)obj;
                int ix;
                // The first non-zero comparison decides, so the Guid and the long only matter when
                // the two DateTimes are equal.
                ix = DateTime.Compare(c.item1, d.item1);
                if (ix < 0) return ix;
                if (ix > 0) return ix;
                int i = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<Guid>(LanguagePrimitives.GenericComparer, c.item2, d.item2);
                if (i < 0) return i;
                if (i > 0) return i;
                long a = c.item3, b = d.item3;
                // Comparing with < and > keeps the result at -1, 0 or 1 for any pair of longs,
                // where a difference of two longs cast to int could overflow and flip the sign.
                if (a < b) return -1;
                else return a > b ? 1 : 0;
              }
              default: return 0;
            }
          } else return me - them;
        } else if (this != null) return 1;
        else return !(obj is null) ? -1 : 0;
      }
      /// <summary>
      /// The cast throws InvalidCastException for an object that is not a DownloadState, while null
      /// casts to null and the typed overload returns 1.
      /// </summary>
      public int CompareTo(object obj) {
        return this.CompareTo((DownloadState)obj);
      }
      /// <summary>
      /// Gives the same ordering as the typed CompareTo, with the supplied comparer used for the
      /// Guid step.
      /// </summary>
      public int CompareTo(object obj, System.Collections.IComparer comp) {
        var otherTuple = (DownloadState)obj;
        if (this != null) {
          if ((DownloadState)obj != null) {
            int me = this._tag, them = otherTuple._tag;
            if (me == them) {
              switch (this.Tag, otherTuple.Tag) {
                case (0, 0): {
                  DownloadState.Downloading c = (DownloadState.Downloading)this, d = (DownloadState.Downloading)otherTuple;
                  int ix = DateTime.Compare(c.item1, d.item1);
                  if (ix < 0) return ix;
                  if (ix > 0) return ix;
                  // Only this step goes through comp; the DateTime and the long keep their own
                  // built-in ordering.
                  int index = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<Guid>(comp, c.item2, d.item2);
                  if (index < 0) return index;
                  if (index > 0) return index;
                  long a = c.item3, b = d.item3;
                  if (a < b) return -1;
                  else return a > b ? 1 : 0;
                }
                default: return 0;
              }
            } else return me - them;
          } else return 1;
        } else return (DownloadState)obj != null ? -1 : 0;
      }

      /// <summary>
      /// Downloading starts from 0 and folds in its fields in reverse order, long first, then Guid,
      /// then DateTime. Each step adds the field hash to a constant plus the running hash shifted
      /// left by 6 and right by 2. Every other case hashes to its tag, so Queued gives 5.
      /// </summary>
      public int GetHashCode(System.Collections.IEqualityComparer comp) {
        if (this != null) {
          int myTag = this.Tag;
          int combinedHash = 0;
          switch (myTag) {
            case 0: {
              DownloadState.Downloading c = (DownloadState.Downloading)this;
              combinedHash = 0;
              // A long is cut to 32 bits by XORing its low and high halves: 0x100000002 gives 2 ^
              // 1 = 3.
              combinedHash = -1640531527 + ((combinedHash << 6) + (combinedHash >> 2)) + ((int)c.item3 ^ (int)(c.item3 >> 32));
              combinedHash = -1640531527 + ((combinedHash << 6) + (combinedHash >> 2)) + LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Guid>(comp, c.item2);
              combinedHash = -1640531527 + ((combinedHash << 6) + (combinedHash >> 2)) + LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<DateTime>(comp, c.item1);
              return combinedHash;
            }
            default: return myTag;
          }
        } else return 0;
      }

      /// <summary>
      /// Uses F# generic equality comparer, so the plain hash matches the structural one and stays
      /// consistent with both Equals overloads.
      /// </summary>
      public sealed override int GetHashCode() {
        return ((System.Collections.IStructuralEquatable)this).GetHashCode(LanguagePrimitives.GenericEqualityComparer);
      }
      /// <summary>
      /// Different tags are unequal. Downloading needs equal DateTime, Guid under comp and long,
      /// checked in that order and stopping at the first difference. Payloadless cases with the
      /// same tag are equal.
      /// </summary>
      public bool Equals(object obj, System.Collections.IEqualityComparer comp) {
        if (this != null) {
          if (obj is DownloadState that) {
            int myTag = this._tag, theirTag = that._tag;
            if (myTag == theirTag) {
              switch (this.Tag) {
                case 0: {
                  DownloadState.Downloading c = (DownloadState.Downloading)this, d = (DownloadState.Downloading)that;
                  // DateTime.Equals compares ticks only, so two Downloading states whose DateTimes
                  // differ only in Kind count as equal.
                  if (DateTime.Equals(c.item1, d.item1)) {
                    if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Guid>(comp, c.item2, d.item2))
                        return c.item3 == d.item3;
                    else return false;
                  } else return false;
                }
                default: return true;
              }
            } else return false;
          } else return false;
        } else return obj is null;
      }

      /// <summary>
      /// Applies the same checks as the comparer overload, but uses F# default generic equality for
      /// the Guid; a null argument gives false.
      /// </summary>
      public bool Equals(DownloadState obj) {
        if (this != null) {
          if (!(obj is null)) {
            int myTag = this._tag, theirTag = obj._tag;
            if (myTag == theirTag) {
              switch (this.Tag) {
                case 0: {
                  DownloadState.Downloading c = (DownloadState.Downloading)this, d = (DownloadState.Downloading)obj;
                  if (DateTime.Equals(c.item1, d.item1))
                      if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Guid>(c.item2, d.item2))
                          return c.item3 == d.item3;
                      else return false;
                  else return false;
                }
                default: return true;
              }
            } else return false;
          } else return false;
        } else return obj is null;
      }

      /// <summary>
      /// Any argument that is not a DownloadState, including null, returns false before the typed
      /// Equals runs.
      /// </summary>
      public sealed override bool Equals(object obj) {
        if (obj is DownloadState that)
            return this.Equals(that);
        else return false;
      }

      /// <summary>
      /// Case 0: its constructor hands tag 0 to the base, so Tag and IsDownloading report it, and
      /// the readonly fields are exposed as Item1, Item2 and Item3.
      /// </summary>
      public class Downloading : DownloadState {
        internal readonly DateTime item1;
        internal readonly Guid item2;
        internal readonly long item3;
        internal Downloading(DateTime item1, Guid item2, long item3) : base(0) {
          this.item1 = item1;
          this.item2 = item2;
          this.item3 = item3;
        }

        [CompilationMapping(SourceConstructFlags.Field, 0, 0)]
        public DateTime Item1 => this.item1;
        [CompilationMapping(SourceConstructFlags.Field, 0, 1)]
        public Guid Item2 => this.item2;
        [CompilationMapping(SourceConstructFlags.Field, 0, 2)]
        public long Item3 => this.item3;
      }
    }

    /// File sources can come from:
    /// - a file path
    /// - a stream, such as one from a network peer
    [CompilationMapping(SourceConstructFlags.SumType)]
    public abstract class FileSource : IEquatable<FileSource>, System.Collections.IStructuralEquatable {
      /// <summary>
      /// Unlike DownloadState and Msg, no tag is stored; the case is told by the runtime subclass,
      /// Path or Stream.
      /// </summary>
      internal FileSource() { }
      [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
      public static FileSource NewPath(string item) => new Path(item);
      public bool IsPath => this is Path;
      [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
      public static FileSource NewStream(WelsaRen.Streams.IStream item) => new Stream(item);
      public bool IsStream => this is Stream;
      public static class Tags {
        public const int Path = 0;
        public const int Stream = 1;
      }
      /// <summary>
      /// Worked out from the runtime type: Stream gives 1, and anything else, including Path, gives
      /// 0, so Tags.Path matches the fall-through branch.
      /// </summary>
      public int Tag => this switch {
        Stream _ => 1,
        _ => 0
      };

      public override string ToString() {
        return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<FileSource, string>>(new PrintfFormat<FSharpFunc<FileSource, string>, Unit, string, string, FileSource>("%+A")).Invoke(this);
      }

      /// <summary>
      /// Seeds with the case number, 0 for Path and 1 for Stream, then mixes in one payload hash. A
      /// null path string adds 0, and the path uses string.GetHashCode without comp, while the
      /// stream is hashed through comp.
      /// </summary>
      public int GetHashCode(System.Collections.IEqualityComparer comp) {
        if (this != null) {
          int combinedHash = 0;
          if (this is Path p) {
            combinedHash = 0;
            combinedHash = -1640531527 + ((combinedHash << 6) + (combinedHash >> 2)) + (p.item == null ? 0 : p.item.GetHashCode());
            return combinedHash;
          }
          // Reached only when this is not a Path; the cast throws InvalidCastException for any
          // case other than Stream.
          Stream s = (Stream)this;
          combinedHash = 1;
          combinedHash = -1640531527 + ((combinedHash << 6) + (combinedHash >> 2)) + LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<WelsaRen.Streams.IStream>(comp, s.item);
          return combinedHash;
        } else return 0;
      }

      public sealed override int GetHashCode() {
        return ((System.Collections.IStructuralEquatable)this).GetHashCode(LanguagePrimitives.GenericEqualityComparer);
      }

      /// <summary>
      /// Tags must match before either side is cast, which keeps the casts to Path or Stream below
      /// valid for both values.
      /// </summary>
      public bool Equals(object obj, System.Collections.IEqualityComparer comp) {
        if (this != null) {
          if (obj is FileSource that) {
            if (this.Tag == that.Tag) {
              // string.Equals is ordinal and case-sensitive, so paths differing only in letter
              // case are different sources, and two null paths are equal.
              if (this is Path p)
                  return string.Equals(p.item, ((Path)that).item);
              return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<WelsaRen.Streams.IStream>(comp, ((Stream)this).item, ((Stream)that).item);
            } else return false;
          } else return false;
        } else return obj is null;
      }

      /// <summary>
      /// Applies the same rules as the comparer overload, with F# default generic equality for
      /// streams; a null argument gives false.
      /// </summary>
      public bool Equals(FileSource obj) {
        if (this != null) {
          if (!(obj is null)) {
            if (this.Tag == obj.Tag) {
              if (this is Path p)
                  return string.Equals(p.item, ((Path)obj).item);
              return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<WelsaRen.Streams.IStream>(((Stream)this).item, ((Stream)obj).item);
            } else return false;
          } else return false;
        } else return obj is null;
      }

      public sealed override bool Equals(object obj) {
        if (obj is FileSource that)
            return this.Equals(that);
        else return false;
      }

      /// <summary>
      /// Case 0: holds a path string, which may be null; hashing adds 0 for it, and equality treats
      /// two nulls as equal.
      /// </summary>
      public class Path : FileSource {
        internal readonly string item;
        internal Path(string item) {
          this.item = item;
        }
        [CompilationMapping(SourceConstructFlags.Field, 0, 0)]
        public string Item => this.item;
      }


      /// <summary>
      /// Case 1: holds an IStream, which is compared and hashed with F# generic equality and
      /// generic hashing rather than by string rules.
      /// </summary>
      public class Stream : FileSource {
        internal readonly WelsaRen.Streams.IStream item;
        internal Stream(WelsaRen.Streams.IStream item) {
          this.item = item;
        }
        [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
        public WelsaRen.Streams.IStream Item => this.item;
      }
    }

    /// <summary>
    /// Holds one core client; two instances are equal when their clients are equal under F# generic
    /// equality, and the hash mixes in only that client's hash.
    /// </summary>
    public sealed class DownloadDependencies : IEquatable<DownloadDependencies>, System.Collections.IStructuralEquatable {
      /// <summary>
      /// Internal and not readonly, so code in this assembly can reassign it after construction;
      /// Core reads its current value.
      /// </summary>
      internal WelsaRen.CoreTypes.ICoreClient<WelsaRen.CoreTypes.CoreModel, WelsaRen.CoreTypes.CoreMsg> core;
      public WelsaRen.CoreTypes.ICoreClient<WelsaRen.CoreTypes.CoreModel, WelsaRen.CoreTypes.CoreMsg> Core => core;
      public DownloadDependencies(WelsaRen.CoreTypes.ICoreClient<WelsaRen.CoreTypes.CoreModel, WelsaRen.CoreTypes.CoreMsg> core) {
        this.core = core;
      }

      public override string ToString() {
        return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<DownloadDependencies, string>>(new PrintfFormat<FSharpFunc<DownloadDependencies, string>, Unit, string, string, DownloadDependencies>("%+A")).Invoke(this);
      }

      /// <summary>
      /// Starts from 0 and mixes in the single field with the same constant, shift and add step
      /// used across this file.
      /// </summary>
      public int GetHashCode(System.Collections.IEqualityComparer comp) {
        if (this != null) {
          int combinedHash = 0;
          combinedHash = -1640531527 + ((combinedHash << 6) + (combinedHash >> 2)) + LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<WelsaRen.CoreTypes.ICoreClient<WelsaRen.CoreTypes.CoreModel, WelsaRen.CoreTypes.CoreMsg>>(comp, core);
          return combinedHash;
        } else return 0;
      }

      public sealed override int GetHashCode() {
        return ((System.Collections.IStructuralEquatable)this).GetHashCode(LanguagePrimitives.GenericEqualityComparer);
      }
      public bool Equals(object obj, System.Collections.IEqualityComparer comp) {
        if (this != null) {
          if (obj is DownloadDependencies that) {
            return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<WelsaRen.CoreTypes.ICoreClient<WelsaRen.CoreTypes.CoreModel, WelsaRen.CoreTypes.CoreMsg>>(comp, core, that.core);
          } else return false;
        } else return obj is null;
      }

      public bool Equals(DownloadDependencies obj) {
        if (this != null) {
          if (!(obj is null)) {
            return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<WelsaRen.CoreTypes.ICoreClient<WelsaRen.CoreTypes.CoreModel, WelsaRen.CoreTypes.CoreMsg>>(core, obj.core);
          } else return false;
        } else return obj is null;
      }

      public sealed override bool Equals(object obj) {
        if (obj is DownloadDependencies that)
            return this.Equals(that);
        else return false;
      }
    }

    /// The DownloadModel is a store of information about a download from
    /// the time it was created to the time the download was completed.
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class DownloadModel : IEquatable<DownloadModel>, System.Collections.IStructuralEquatable {
      /// <summary>
      /// Backs CopyFrom. Like every field of this record it is internal and writable, and the
      /// public properties only read it.
      /// </summary>
      internal FileSource clo;
      internal FileSource clp;
      internal bool clq;
      internal bool clr;
      internal string cls;
      /// <summary>
      /// clt and clu back BytesCopied and TotalBytes; this type does not check that either is
      /// non-negative or that one stays within the other.
      /// </summary>
      internal long clt;
      internal long clu;
      /// <summary>
      /// Backs Added. Equality uses DateTime.Equals, which compares ticks only, so values differing
      /// only in Kind match.
      /// </summary>
      internal DateTime clv;
      /// <summary>
      /// Backs State, whose comparer-taking Equals and hash are called directly below, so it must
      /// be non-null for those calls.
      /// </summary>
      internal DownloadState clw;
      [CompilationMapping(SourceConstructFlags.Field, 0)]
      public FileSource CopyFrom => clo;
      [CompilationMapping(SourceConstructFlags.Field, 1)]
      public FileSource CopyTo => clp;
      [CompilationMapping(SourceConstructFlags.Field, 2)]
      public bool IsCopyFromNative => clq;
      [CompilationMapping(SourceConstructFlags.Field, 3)]
      public bool IsCopyToNative => clr;
      [CompilationMapping(SourceConstructFlags.Field, 4)]
      public string Name => cls;
      [CompilationMapping(SourceConstructFlags.Field, 5)]
      public long BytesCopied => clt;
      [CompilationMapping(SourceConstructFlags.Field, 6)]
      public long TotalBytes => clu;
      [CompilationMapping(SourceConstructFlags.Field, 7)]
      public DateTime Added => clv;
      [CompilationMapping(SourceConstructFlags.Field, 8)]
      public DownloadState State => clw;
      /// <summary>
      /// Stores all nine values as given, with no checks. Name may be null, which hashing treats as
      /// 0, but GetHashCode and Equals call methods on CopyFrom, CopyTo and State and need them
      /// non-null.
      /// </summary>
      public DownloadModel(FileSource copyFrom, FileSource copyTo, bool isCopyFromNative, bool isCopyToNative, string name, long bytesCopied, long totalBytes, DateTime added, DownloadState state) {
        this.clo = copyFrom;
        this.clp = copyTo;
        this.clq = isCopyFromNative;
        this.clr = isCopyToNative;
        this.cls = name;
        this.clt = bytesCopied;
        this.clu = totalBytes;
        this.clv = added;
        this.clw = state;
      }

      public override string ToString() {
        return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<DownloadModel, string>>(new PrintfFormat<FSharpFunc<DownloadModel, string>, Unit, string, string, DownloadModel>("%+A")).Invoke(this);
      }

      /// <summary>
      /// Mixes the fields in reverse order of declaration, State first and CopyFrom last, with the
      /// shared constant, shift and add step; a different order of mixing would change every stored
      /// hash value.
      /// </summary>
      public int GetHashCode(System.Collections.IEqualityComparer comp) {
        if (this != null) {
          int combinedHash = 0;
          combinedHash = -1640531527 + ((combinedHash << 6) + (combinedHash >> 2)) + ((System.Collections.IStructuralEquatable)clw).GetHashCode(comp);
          combinedHash = -1640531527 + ((combinedHash << 6) + (combinedHash >> 2)) + LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<DateTime>(comp, clv);
          // A long is folded by XORing its halves: a TotalBytes of 4294967296 (2^32) gives 0 ^ 1 =
          // 1, the same contribution as a TotalBytes of 1.
          combinedHash = -1640531527 + ((combinedHash << 6) + (combinedHash >> 2)) + ((int)clu ^ (int)(clu >> 32));
          combinedHash = -1640531527 + ((combinedHash << 6) + (combinedHash >> 2)) + ((int)clt ^ (int)(clt >> 32));
          // A null Name adds 0 rather than throwing; each bool below adds 1 for true and 0 for
          // false.
          combinedHash = -1640531527 + ((combinedHash << 6) + (combinedHash >> 2)) + (cls == null ? 0 : cls.GetHashCode());
          combinedHash = -1640531527 + ((combinedHash << 6) + (combinedHash >> 2)) + (clr ? 1 : 0);
          combinedHash = -1640531527 + ((combinedHash << 6) + (combinedHash >> 2)) + (clq ? 1 : 0);
          combinedHash = -1640531527 + ((combinedHash << 6) + (combinedHash >> 2)) + ((System.Collections.IStructuralEquatable)clp).GetHashCode(comp);
          combinedHash = -1640531527 + ((combinedHash << 6) + (combinedHash >> 2)) + ((System.Collections.IStructuralEquatable)clo).GetHashCode(comp);
          return combinedHash;
        } else return 0;
      }

      public sealed override int GetHashCode() {
        return ((System.Collections.IStructuralEquatable)this).GetHashCode(LanguagePrimitives.GenericEqualityComparer);
      }
      /// <summary>
      /// Checks the fields in declaration order, CopyFrom through State, and stops at the first
      /// difference. The FileSource and DownloadState fields use their comparer-taking Equals, Name
      /// uses ordinal string.Equals, Added uses DateTime.Equals and the rest use ==.
      /// </summary>
      public bool Equals(object obj, System.Collections.IEqualityComparer comp) {
        if (this != null) {
          if (obj is DownloadModel that) {
            FileSource thisCopyFrom = clo, thatCopyFrom = that.clo;
            if (thisCopyFrom.Equals(thatCopyFrom, comp)) {
              FileSource thisCopyTo = clp, thatCopyTo = that.clp;
              if (thisCopyTo.Equals(thatCopyTo, comp)) {
                if (clq == that.clq) {
                  if (clr == that.clr) {
                    // string.Equals treats two null names as equal and a null against any string
                    // as unequal.
                    if (string.Equals(cls, that.cls)) {
                      if (clt == that.clt) {
                        if (clu == that.clu) {
                          if (clv.Equals(that.clv)) {
                            DownloadState thisState = clw, thatState = that.clw;
                            return thisState.Equals(thatState, comp);
                          } else return false;
                        } else return false;
                      } else return false;
                    } else return false;
                  } else return false;
                } else return false;
              } else return false;
            } else return false;
          } else return false;
        } else return obj is null;
      }

      /// <summary>
      /// Uses the same order and rules, but calls the typed Equals of each nested union; a null
      /// argument gives false.
      /// </summary>
      public bool Equals(DownloadModel obj) {
        if (this != null) {
          if (!(obj is null)) {
            if ((clo).Equals(obj.clo))
              if ((clp).Equals(obj.clp))
                if (clq == obj.clq)
                  if (clr == obj.clr)
                    if (string.Equals(cls, obj.cls))
                      if (clt == obj.clt)
                        if (clu == obj.clu)
                          if (clv.Equals(obj.clv))
                              return clw.Equals(obj.clw);
                          else return false;
                        else return false;
                      else return false;
                    else return false;
                  else return false;
                else return false;
              else return false;
            else return false;
          } else return false;
        } else return obj is null;
      }

      public sealed override bool Equals(object obj) {
        if (obj is DownloadModel that)
            return this.Equals(that);
        else return false;
      }
    }

    /// As its name suggests, the Model type represents the state of all
    /// of the active downloads.
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class Model : IEquatable<Model>, System.Collections.IStructuralEquatable {
      /// <summary>
      /// Backs Downloads, an FSharpMap keyed by Guid. FSharpMap is immutable, so a changed set of
      /// downloads needs a new map, although the field itself is internal and can be reassigned.
      /// </summary>
      internal FSharpMap<Guid, DownloadModel> clx;
      /// <summary>
      /// cly and clz back CopyToMap and CopyFromMap, each mapping a string to a Guid; nothing in
      /// this type ties those Guids to keys in Downloads.
      /// </summary>
      internal FSharpMap<string, Guid> cly;
      internal FSharpMap<string, Guid> clz;
      /// <summary>
      /// Backs DownloadStack, an F# list of Guids. List equality compares elements in order, so two
      /// Models holding the same ids in a different order are unequal.
      /// </summary>
      internal FSharpList<Guid> cma;
      /// <summary>
      /// Backs ConcurrentDownloads, a plain int with no range check here.
      /// </summary>
      internal int cmb;
      [CompilationMapping(SourceConstructFlags.Field, 0)]
      public FSharpMap<Guid, DownloadModel> Downloads => clx;
      [CompilationMapping(SourceConstructFlags.Field, 1)]
      public FSharpMap<string, Guid> CopyToMap => cly;
      [CompilationMapping(SourceConstructFlags.Field, 2)]
      public FSharpMap<string, Guid> CopyFromMap => clz;
      [CompilationMapping(SourceConstructFlags.Field, 3)]
      public FSharpList<Guid> DownloadStack => cma;
      [CompilationMapping(SourceConstructFlags.Field, 4)]
      public int ConcurrentDownloads => cmb;

      /// <summary>
      /// Takes the five values in field order and stores them as given.
      /// </summary>
      public Model(FSharpMap<Guid, DownloadModel> downloads, FSharpMap<string, Guid> copyToMap, FSharpMap<string, Guid> copyFromMap, FSharpList<Guid> downloadStack, int concurrentDownloads) {
        this.clx = downloads;
        this.cly = copyToMap;
        this.clz = copyFromMap;
        this.cma = downloadStack;
        this.cmb = concurrentDownloads;
      }

      public override string ToString() {
        return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<Model, string>>(new PrintfFormat<FSharpFunc<Model, string>, Unit, string, string, Model>("%+A")).Invoke(this);
      }

      /// <summary>
      /// Mixes ConcurrentDownloads first, then the list and the three maps. The list and maps hash
      /// their contents, so Models built separately with equal contents get equal hashes.
      /// </summary>
      public int GetHashCode(System.Collections.IEqualityComparer comp) {
        if (this != null) {
          int combinedHash = 0;
          // An int adds directly: with a running hash of 0 and ConcurrentDownloads of 3, this step
          // gives the constant plus 3.
          combinedHash = -1640531527 + ((combinedHash << 6) + (combinedHash >> 2)) + this.cmb;
          combinedHash = -1640531527 + ((combinedHash << 6) + (combinedHash >> 2)) + ((System.Collections.IStructuralEquatable)cma).GetHashCode(comp);
          combinedHash = -1640531527 + ((combinedHash << 6) + (combinedHash >> 2)) + LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharpMap<string, Guid>>(comp, clz);
          combinedHash = -1640531527 + ((combinedHash << 6) + (combinedHash >> 2)) + LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharpMap<string, Guid>>(comp, cly);
          combinedHash = -1640531527 + ((combinedHash << 6) + (combinedHash >> 2)) + LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharpMap<Guid, DownloadModel>>(comp, clx);
          return combinedHash;
        } else return 0;
      }

      public sealed override int GetHashCode() {
        return ((System.Collections.IStructuralEquatable)this).GetHashCode(LanguagePrimitives.GenericEqualityComparer);
      }
      /// <summary>
      /// Compares Downloads, CopyToMap, CopyFromMap, DownloadStack and ConcurrentDownloads in that
      /// order, stopping at the first mismatch. Map equality compares keys and values, so the
      /// Equals of each DownloadModel takes part.
      /// </summary>
      public bool Equals(object obj, System.Collections.IEqualityComparer comp) {
        if (this != null) {
          if (obj is Model that) {
            if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<FSharpMap<Guid, DownloadModel>>(comp, clx, that.clx)) {
              if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<FSharpMap<string, Guid>>(comp, cly, that.cly)) {
                if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<FSharpMap<string, Guid>>(comp, clz, that.clz)) {
                  FSharpList<Guid> thisDownloadStack = cma, thatDownloadStack = that.cma;
                  if (thisDownloadStack.Equals(thatDownloadStack, comp)) {
                    return cmb == that.cmb;
                  } else return false;
                } else return false;
              } else return false;
            } else return false;
          } else return false;
        } else return obj is null;
      }

      /// <summary>
      /// Applies the same order with F# default generic equality for the maps and list; a null
      /// argument gives false.
      /// </summary>
      public bool Equals(Model obj) {
        if (this != null) {
          if (!(obj is null)) {
            if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpMap<Guid, DownloadModel>>(clx, obj.clx))
              if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpMap<string, Guid>>(cly, obj.cly))
                if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpMap<string, Guid>>(clz, obj.clz))
                  if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpList<Guid>>(cma, obj.cma))
                      return cmb == obj.cmb;
                  else return false;
                else return false;
              else return false;
            else return false;
          } else return false;
        } else return obj is null;
      }

      public sealed override bool Equals(object obj) {
        if (obj is Model that)
            return this.Equals(that);
        else return false;
      }
    }

    /// The Msg type are messages coming from interface code
    /// into the DownloadManager.
    public class Msg : IEquatable<Msg>, System.Collections.IStructuralEquatable {
      /// <summary>
      /// Case number from 0 to 10 as listed in Tags; each data-carrying subclass passes its fixed
      /// number to this constructor, and the two payloadless cases are shared instances.
      /// </summary>
      internal readonly int _tag;
      internal Msg(int _tag) {
        this._tag = _tag;
      }
      /// <summary>
      /// Each factory forwards its arguments unchanged to the nested class of the same name.
      /// </summary>
      public static Msg NewAddDownload(FileSource _downloadFrom, FileSource _downloadTo, string _name) => new AddDownload(_downloadFrom, _downloadTo, _name);
      public bool IsAddDownload => this.Tag == 0;
      public static Msg NewAddDownloadDefault(FileSource _downloadFrom, string _name) => new AddDownloadDefault(_downloadFrom, _name);
      public bool IsAddDownloadDefault => this.Tag == 1;
      public static Msg NewPauseDownload(Guid item) => new PauseDownload(item);
      public bool IsPauseDownload => this.Tag == 2;
      public static Msg NewErrorDownload(Guid item1, Exception item2) => new ErrorDownload(item1, item2);
      public bool IsErrorDownload => this.Tag == 3;
      public static Msg NewResumeDownload(Guid item) => new ResumeDownload(item);
      public bool IsResumeDownload => this.Tag == 4;
      public static Msg NewBytesCopied(Guid item1, long item2) => new BytesCopied(item1, item2);
      public bool IsBytesCopied => this.Tag == 5;
      public static Msg NewInfoGathered(Guid item1, long item2, bool item3) => new InfoGathered(item1, item2, item3);
      public bool IsInfoGathered => this.Tag == 6;
      public static Msg NewStartDownload(Guid item) => new StartDownload(item);
      public bool IsStartDownload => this.Tag == 7;
      /// <summary>
      /// SaveDownloads takes tag 8, so UpdateCopyTo uses 9 even though it is declared after
      /// StartDownload (7). The tags must match the switch cases in GetHashCode and Equals.
      /// </summary>
      internal static readonly Msg _unique_SaveDownloads = new Msg(8);
      public static Msg SaveDownloads => _unique_SaveDownloads;
      public bool IsSaveDownloads => this.Tag == 8;
      public static Msg NewUpdateCopyTo(Guid item1, string item2) => new UpdateCopyTo(item1, item2);
      public bool IsUpdateCopyTo => this.Tag == 9;
      /// <summary>
      /// Like SaveDownloads, this is one shared instance, here with tag 10, and has no subclass of
      /// its own.
      /// </summary>
      internal static readonly Msg _unique_SaveDownloadsDefault = new Msg(10);
      public static Msg SaveDownloadsDefault => _unique_SaveDownloadsDefault;
      public bool IsSaveDownloadsDefault => this.Tag == 10;
      /// <summary>
      /// The Is* properties, the constructors and the switch cases below must all agree with these
      /// values; 8 and 10 have no switch case and fall to the default.
      /// </summary>
      public static class Tags {
        public const int AddDownload = 0;
        public const int AddDownloadDefault = 1;
        public const int PauseDownload = 2;
        public const int ErrorDownload = 3;
        public const int ResumeDownload = 4;
        public const int BytesCopied = 5;
        public const int InfoGathered = 6;
        public const int StartDownload = 7;
        public const int SaveDownloads = 8;
        public const int UpdateCopyTo = 9;
        public const int SaveDownloadsDefault = 10;
      }
      public int Tag => this._tag;
      public override string ToString() {
        return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<Msg, string>>(new PrintfFormat<FSharpFunc<Msg, string>, Unit, string, string, Msg>("%+A")).Invoke(this);
      }

      /// <summary>
      /// Each data-carrying case seeds the running hash with its tag, then mixes in its fields in
      /// reverse order of declaration; AddDownload mixes name, then downloadTo, then downloadFrom.
      /// The tag seed gives PauseDownload (2) and ResumeDownload (4) with the same Guid different
      /// starting values.
      /// </summary>
      public int GetHashCode(System.Collections.IEqualityComparer comp) {
        if (this != null) {
          int myTag = this.Tag;
          int combinedHash = 0;
          switch (myTag) {
            case 0: {
              AddDownload c = (AddDownload)this;
              combinedHash = 0;
              // A null name adds 0 rather than throwing, and the string hash does not use comp.
              combinedHash = -1640531527 + ((combinedHash << 6) + (combinedHash >> 2)) + (c._name == null ? 0 : c._name.GetHashCode());
              combinedHash = -1640531527 + ((combinedHash << 6) + (combinedHash >> 2)) + ((System.Collections.IStructuralEquatable)c._downloadTo).GetHashCode(comp);
              combinedHash = -1640531527 + ((combinedHash << 6) + (combinedHash >> 2)) + ((System.Collections.IStructuralEquatable)c._downloadFrom).GetHashCode(comp);
              return combinedHash;
            }
            case 1: {
              AddDownloadDefault c = (AddDownloadDefault)this;
              combinedHash = 1;
              combinedHash = -1640531527 + ((combinedHash << 6) + (combinedHash >> 2)) + (c._name == null ? 0 : c._name.GetHashCode());
              combinedHash = -1640531527 + ((combinedHash << 6) + (combinedHash >> 2)) + ((System.Collections.IStructuralEquatable)c._downloadFrom).GetHashCode(comp);
              return combinedHash;
            }
            case 2: {
              PauseDownload c = (PauseDownload)this;
              combinedHash = 2;
              combinedHash = -1640531527 + ((combinedHash << 6) + (combinedHash >> 2)) + LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Guid>(comp, c.item);
              return combinedHash;
            }
            case 3: {
              ErrorDownload c = (ErrorDownload)this;
              combinedHash = 3;
              // The Exception goes through F# generic hashing with comp, and Exception does not
              // override GetHashCode, so unless a subclass does, separate exception objects
              // usually hash differently.
              combinedHash = -1640531527 + ((combinedHash << 6) + (combinedHash >> 2)) + LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Exception>(comp, c.item2);
              combinedHash = -1640531527 + ((combinedHash << 6) + (combinedHash >> 2)) + LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Guid>(comp, c.item1);
              return combinedHash;
            }
            case 4: {
              ResumeDownload c = (ResumeDownload)this;
              combinedHash = 4;
              combinedHash = -1640531527 + ((combinedHash << 6) + (combinedHash >> 2)) + LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Guid>(comp, c.item);
              return combinedHash;
            }
            case 5: {
              BytesCopied c = (BytesCopied)this;
              combinedHash = 5;
              combinedHash = -1640531527 + ((combinedHash << 6) + (combinedHash >> 2)) + ((int)c.item2 ^ (int)(c.item2 >> 32));
              combinedHash = -1640531527 + ((combinedHash << 6) + (combinedHash >> 2)) + LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Guid>(comp, c.item1);
              return combinedHash;
            }
            case 6: {
              InfoGathered c = (InfoGathered)this;
              combinedHash = 6;
              // The bool adds 1 for true and 0 for false before the long and the Guid are mixed
              // in.
              combinedHash = -1640531527 + ((combinedHash << 6) + (combinedHash >> 2)) + (c.item3 ? 1 : 0);
              combinedHash = -1640531527 + ((combinedHash << 6) + (combinedHash >> 2)) + ((int)c.item2 ^ (int)(c.item2 >> 32));
              combinedHash = -1640531527 + ((combinedHash << 6) + (combinedHash >> 2)) + LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Guid>(comp, c.item1);
              return combinedHash;
            }
            case 7: {
              StartDownload c = (StartDownload)this;
              combinedHash = 7;
              combinedHash = -1640531527 + ((combinedHash << 6) + (combinedHash >> 2)) + LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Guid>(comp, c.item);
              return combinedHash;
            }
            case 9: {
              UpdateCopyTo c = (UpdateCopyTo)this;
              combinedHash = 9;
              combinedHash = -1640531527 + ((combinedHash << 6) + (combinedHash >> 2)) + (c.item2 == null ? 0 : c.item2.GetHashCode());
              combinedHash = -1640531527 + ((combinedHash << 6) + (combinedHash >> 2)) + LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Guid>(comp, c.item1);
              return combinedHash;
            }
            // Reached only by the payloadless SaveDownloads and SaveDownloadsDefault, which hash to their tag.
            default: return myTag;
          }
        } else return 0;
      }

      public sealed override int GetHashCode() {
        return ((System.Collections.IStructuralEquatable)this).GetHashCode(LanguagePrimitives.GenericEqualityComparer);
      }
      /// <summary>
      /// Unequal tags return false before any cast, so the casts in each case below always see the
      /// same subclass on both sides.
      /// </summary>
      public bool Equals(object obj, System.Collections.IEqualityComparer comp) {
        if (this != null) {
          if (obj is Msg that) {
            int myTag = this._tag, theirTag = that._tag;
            if (myTag == theirTag) {
              switch (this.Tag) {
                case 0: {
                  AddDownload c = (AddDownload)this, d = (AddDownload)that;
                  FileSource thisDownloadFrom = c._downloadFrom, thatDownloadFrom = d._downloadFrom;
                  if (thisDownloadFrom.Equals(thatDownloadFrom, comp)) {
                    // The same locals are reused for the downloadTo pair, so from here
                    // thisDownloadFrom and thatDownloadFrom hold the destinations, not the
                    // sources.
                    thisDownloadFrom = c._downloadTo;
                    thatDownloadFrom = d._downloadTo;
                    if (thisDownloadFrom.Equals(thatDownloadFrom, comp)) {
                      // Name is compared with ordinal string.Equals, so two null names are equal.
                      return string.Equals(c._name, d._name);
                    } else return false;
                  } else return false;
                }
                case 1: {
                  AddDownloadDefault c = (AddDownloadDefault)this, d = (AddDownloadDefault)that;
                  FileSource thisDownloadFrom = c._downloadFrom, thatDownloadFrom = d._downloadFrom;
                  if (thisDownloadFrom.Equals(thatDownloadFrom, comp)) {
                    return string.Equals(c._name, d._name);
                  } else return false;
                }
                case 2: {
                  PauseDownload c = (PauseDownload)this, d = (PauseDownload)that;
                  return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Guid>(comp, c.item, d.item);
                }
                case 3: {
                  ErrorDownload c = (ErrorDownload)this, d = (ErrorDownload)that;
                  if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Guid>(comp, c.item1, d.item1)) {
                    // Exception does not override Equals, so unless a subclass does, two
                    // ErrorDownload messages match only when they carry the same exception object.
                    return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Exception>(comp, c.item2, d.item2);
                  } else return false;
                }
                case 4: {
                  ResumeDownload c = (ResumeDownload)this, d = (ResumeDownload)that;
                  return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Guid>(comp, c.item, d.item);
                }
                case 5: {
                  BytesCopied c = (BytesCopied)this, d = (BytesCopied)that;
                  if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Guid>(comp, c.item1, d.item1)) {
                    return c.item2 == d.item2;
                  } else return false;
                }
                case 6: {
                  InfoGathered c = (InfoGathered)this, d = (InfoGathered)that;
                  if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Guid>(comp, c.item1, d.item1))
                      if (c.item2 == d.item2)
                          return c.item3 == d.item3;
                      else return false;
                  else return false;
                }
                case 7: {
                  StartDownload c = (StartDownload)this, d = (StartDownload)that;
                  return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Guid>(comp, c.item, d.item);
                }
                case 9: {
                  UpdateCopyTo c = (UpdateCopyTo)this, d = (UpdateCopyTo)that;
                  if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Guid>(comp, c.item1, d.item1)) {
                    return string.Equals(c.item2, d.item2);
                  } else return false;
                }
                // Equal tags without a payload, SaveDownloads or SaveDownloadsDefault, are always equal.
                default: return true;
              }
            } else return false;
          } else return false;
        } else return obj is null;
      }

      /// <summary>
      /// Applies the same per-case checks as the comparer overload, but nested FileSource values
      /// use their typed Equals and Guids and Exceptions use F# default generic equality.
      /// </summary>
      public bool Equals(Msg obj) {
        if (this != null) {
          if (!(obj is null)) {
            int myTag = this._tag, theirTag = obj._tag;
            if (myTag == theirTag) {
              switch (this.Tag) {
                case 0: {
                  AddDownload c = (AddDownload)this, d = (AddDownload)obj;
                  // Calls Equals on this message's downloadFrom, so that value must be non-null; a
                  // null on the other side just gives false.
                  if ((c._downloadFrom).Equals(d._downloadFrom))
                      if ((c._downloadTo).Equals(d._downloadTo))
                          return string.Equals(c._name, d._name);
                      else return false;
                  else return false;
                }
                case 1: {
                  AddDownloadDefault c = (AddDownloadDefault)this, d = (AddDownloadDefault)obj;
                  if ((c._downloadFrom).Equals(d._downloadFrom))
                      return string.Equals(c._name, d._name);
                  else return false;
                }
                case 2: {
                  PauseDownload c = (PauseDownload)this, d = (PauseDownload)obj;
                  return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Guid>(c.item, d.item);
                }
                case 3: {
                  ErrorDownload c = (ErrorDownload)this, d = (ErrorDownload)obj;
                  if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Guid>(c.item1, d.item1))
                      return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Exception>(c.item2, d.item2);
                  else return false;
                }
                case 4: {
                  ResumeDownload c = (ResumeDownload)this, d = (ResumeDownload)obj;
                  return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Guid>(c.item, d.item);
                }
                case 5: {
                  BytesCopied c = (BytesCopied)this, d = (BytesCopied)obj;
                  if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Guid>(c.item1, d.item1))
                      return c.item2 == d.item2;
                  else return false;
                }
                case 6: {
                  InfoGathered c = (InfoGathered)this, d = (InfoGathered)obj;
                  if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Guid>(c.item1, d.item1))
                      if (c.item2 == d.item2)
                          return c.item3 == d.item3;
                      else return false;
                  else return false;
                }
                case 7: {
                  StartDownload c = (StartDownload)this, d = (StartDownload)obj;
                  return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Guid>(c.item, d.item);
                }
                case 9: {
                  UpdateCopyTo c = (UpdateCopyTo)this, d = (UpdateCopyTo)obj;
                  if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Guid>(c.item1, d.item1))
                      return string.Equals(c.item2, d.item2);
                  else return false;
                }
                default: return true;
              }
            } else return false;
          } else return false;
        } else return obj is null;
      }

      /// <summary>
      /// Routes any Msg to the typed Equals; other types and null give false.
      /// </summary>
      public sealed override bool Equals(object obj) {
        if (obj is Msg that)
            return this.Equals(that);
        else return false;
      }

      /// <summary>
      /// Tag 0 carries a source, a destination and a name string, exposed through the lower-case
      /// properties over readonly fields.
      /// </summary>
      public class AddDownload : Msg {
        internal readonly FileSource _downloadFrom;
        internal readonly FileSource _downloadTo;
        internal readonly string _name;
        internal AddDownload(FileSource _downloadFrom, FileSource _downloadTo, string _name) : base(0) {
          this._downloadFrom = _downloadFrom;
          this._downloadTo = _downloadTo;
          this._name = _name;
        }

        public FileSource downloadFrom => this._downloadFrom;

        public FileSource downloadTo => this._downloadTo;

        public string name => this._name;
      }

      /// <summary>
      /// Tag 1 has the same shape as AddDownload without a destination, so equality and hashing
      /// cover only the source and the name.
      /// </summary>
      public class AddDownloadDefault : Msg {
        internal readonly FileSource _downloadFrom;
        internal readonly string _name;
        internal AddDownloadDefault(FileSource _downloadFrom, string _name) : base(1) {
          this._downloadFrom = _downloadFrom;
          this._name = _name;
        }

        public FileSource downloadFrom => this._downloadFrom;

        public string name => this._name;
      }

      /// <summary>
      /// Tag 2 carries one Guid, the same key type as Model.Downloads.
      /// </summary>
      public class PauseDownload : Msg {
        internal readonly Guid item;
        internal PauseDownload(Guid item) : base(2) {
          this.item = item;
        }

        public Guid Item => this.item;
      }

      /// <summary>
      /// Tag 3 carries a Guid and an Exception, and the Exception takes part in both equality and
      /// hashing.
      /// </summary>
      public class ErrorDownload : Msg {
        internal readonly Guid item1;
        internal readonly Exception item2;
        internal ErrorDownload(Guid item1, Exception item2) : base(3) {
          this.item1 = item1;
          this.item2 = item2;
        }

        public Guid Item1 => this.item1;

        public Exception Item2 => this.item2;
      }

      /// <summary>
      /// Tag 4 carries one Guid, so it differs from PauseDownload and StartDownload only by tag,
      /// which equality checks first.
      /// </summary>
      public class ResumeDownload : Msg {
        internal readonly Guid item;
        internal ResumeDownload(Guid item) : base(4) {
          this.item = item;
        }

        public Guid Item => this.item;
      }

      /// <summary>
      /// Tag 5 carries a Guid and a long; nothing here keeps the long non-negative.
      /// </summary>
      public class BytesCopied : Msg {
        internal readonly Guid item1;
        internal readonly long item2;
        internal BytesCopied(Guid item1, long item2) : base(5) {
          this.item1 = item1;
          this.item2 = item2;
        }

        public Guid Item1 => this.item1;

        public long Item2 => this.item2;
      }

      /// <summary>
      /// Tag 6 carries a Guid, a long and a bool, compared in that order by both Equals overloads.
      /// </summary>
      public class InfoGathered : Msg {
        internal readonly Guid item1;
        internal readonly long item2;
        internal readonly bool item3;
        internal InfoGathered(Guid item1, long item2, bool item3) : base(6) {
          this.item1 = item1;
          this.item2 = item2;
          this.item3 = item3;
        }

        public Guid Item1 => this.item1;

        public long Item2 => this.item2;

        public bool Item3 => this.item3;
      }

      /// <summary>
      /// Tag 7 carries one Guid.
      /// </summary>
      public class StartDownload : Msg {
        internal readonly Guid item;
        internal StartDownload(Guid item) : base(7) {
          this.item = item;
        }

        public Guid Item => this.item;
      }

      /// <summary>
      /// Tag 9 carries a Guid and a string. The string may be null; it then hashes to 0 and equals
      /// only another null.
      /// </summary>
      public class UpdateCopyTo : Msg {
        internal readonly Guid item1;
        internal readonly string item2;
        internal UpdateCopyTo(Guid item1, string item2) : base(9) {
          this.item1 = item1;
          this.item2 = item2;
        }

        public Guid Item1 => this.item1;

        public string Item2 => this.item2;
      }
    }
  }
}
