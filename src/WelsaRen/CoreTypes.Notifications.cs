/*
 * Defines tagged-union data types for network activity and notifications. The first is
 * NetworkEvent, with its cases ChunkReceived, StatusChange and Zipping. The others are
 * NotificationStatus and TransferNotificationType, each a closed set of cases with no data. Each
 * NetworkEvent case stores its payload in readonly internal fields, set once by an internal
 * constructor and exposed through read-only properties. A matching debug-view class hands those
 * same fields to the debugger. NotificationStatus and TransferNotificationType carry only an
 * integer tag, each case is a shared static instance, and their Is* properties, ordering and
 * hashing all work from that tag. The FSharp.Core CompilationMapping attributes record which case
 * and field position each member represents, so their indices must stay in step with the case
 * order.
 */
namespace WelsaRen {
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.FSharp.Core;

/// <summary>
/// More data types
/// </summary>
public static partial class CoreTypes {
  /// <summary>
  /// The types of events that can occur with the network
  /// </summary>
  public abstract partial class NetworkEvent : IEquatable<NetworkEvent>, IStructuralEquatable,
                                               IComparable<NetworkEvent>, System.IComparable, IStructuralComparable {
    /// <summary>
    /// Case 0 of NetworkEvent is a received chunk, described by a byte count and a timestamp. The
    /// debugger shows it through ChunkReceivedDebugView rather than through its raw fields.
    /// </summary>
    [Serializable]
    [SpecialName]
    [DebuggerTypeProxy(typeof(ChunkReceivedDebugView))]
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    public class ChunkReceived : NetworkEvent {
      /// <summary>
      /// Both backing fields are hidden from debugger windows, and the debug view shows them again
      /// under their property names.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly int _bytes;

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly DateTime _time;

      /// <summary>
      /// Being internal, this constructor cannot be called by code outside the assembly to build a
      /// ChunkReceived, and it makes no range check on the byte count or the time.
      /// </summary>
      [DebuggerNonUserCode]
      internal ChunkReceived(int _bytes, DateTime _time) {
        this._bytes = _bytes;
        this._time = _time;
      }

      /// <summary>
      /// The mapping pair (0, 0) means case 0, field 0, and the debug view's bytes property carries
      /// the same pair.
      /// </summary>
      [CompilationMapping(SourceConstructFlags.Field, 0, 0)]
      [DebuggerNonUserCode]
      public int bytes { [DebuggerNonUserCode] get { return _bytes; } }
      [CompilationMapping(SourceConstructFlags.Field, 0, 1)]
      [DebuggerNonUserCode]
      public DateTime time { [DebuggerNonUserCode] get { return _time; } }
    }

    /// <summary>
    /// Case 1 of NetworkEvent wraps a single NetworkStatus value, which the constructor stores as
    /// given.
    /// </summary>
    [Serializable]
    [SpecialName]
    [DebuggerTypeProxy(typeof(StatusChangeDebugView))]
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    public class StatusChange : NetworkEvent {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly NetworkStatus item;

      [DebuggerNonUserCode]
      internal StatusChange(NetworkStatus item) {
        this.item = item;
      }

      [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
      [DebuggerNonUserCode]
      public NetworkStatus Item { [DebuggerNonUserCode] get { return item; } }
    }

    /// <summary>
    /// Case 2 of NetworkEvent pairs a file string with a double named per. Both are stored without
    /// checks, so a null file or any double value is kept.
    /// </summary>
    [Serializable]
    [SpecialName]
    [DebuggerTypeProxy(typeof(ZippingDebugView))]
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    public class Zipping : NetworkEvent {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly string _file;

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly double _per;

      [DebuggerNonUserCode]
      internal Zipping(string _file, double _per) {
        this._file = _file;
        this._per = _per;
      }

      /// <summary>
      /// The second mapping number gives the field's position within case 2: file is 0 and per is
      /// 1, matching the constructor's parameter order.
      /// </summary>
      [CompilationMapping(SourceConstructFlags.Field, 2, 0)]
      [DebuggerNonUserCode]
      public string file { [DebuggerNonUserCode] get { return _file; } }
      [CompilationMapping(SourceConstructFlags.Field, 2, 1)]
      [DebuggerNonUserCode]
      public double per { [DebuggerNonUserCode] get { return _per; } }
    }

    /// <summary>
    /// This is the debugger proxy for ChunkReceived. The debugger builds it with the inspected
    /// case, and each property reads that case's internal fields on access.
    /// </summary>
    [SpecialName]
    internal class ChunkReceivedDebugView {
      /// <summary>
      /// This holds the inspected case and is hidden so that only the mirrored properties appear.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal ChunkReceived _obj;

      [DebuggerNonUserCode]
      public ChunkReceivedDebugView(ChunkReceived obj) {
        _obj = obj;
      }

      [CompilationMapping(SourceConstructFlags.Field, 0, 0)]
      [DebuggerNonUserCode]
      public int bytes { [DebuggerNonUserCode] get { return _obj._bytes; } }
      [CompilationMapping(SourceConstructFlags.Field, 0, 1)]
      [DebuggerNonUserCode]
      public DateTime time { [DebuggerNonUserCode] get { return _obj._time; } }
    }

    /// <summary>
    /// This is the debugger proxy for StatusChange, and it exposes the wrapped status under the
    /// same Item name and mapping as the case itself.
    /// </summary>
    [SpecialName]
    internal class StatusChangeDebugView {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal StatusChange _obj;

      [DebuggerNonUserCode]
      public StatusChangeDebugView(StatusChange obj) {
        _obj = obj;
      }

      [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
      [DebuggerNonUserCode]
      public NetworkStatus Item { [DebuggerNonUserCode] get { return _obj.item; } }
    }

    /// <summary>
    /// This is the debugger proxy for Zipping, and it mirrors the file and per fields with the
    /// case's own mapping indices.
    /// </summary>
    [SpecialName]
    internal class ZippingDebugView {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal Zipping _obj;

      [DebuggerNonUserCode]
      public ZippingDebugView(Zipping obj) {
        _obj = obj;
      }

      [CompilationMapping(SourceConstructFlags.Field, 2, 0)]
      [DebuggerNonUserCode]
      public string file { [DebuggerNonUserCode] get { return _obj._file; } }
      [CompilationMapping(SourceConstructFlags.Field, 2, 1)]
      [DebuggerNonUserCode]
      public double per { [DebuggerNonUserCode] get { return _obj._per; } }
    }
  }

  /// <summary>
  /// This is a five-case status with no payload: Info, Running, Cancelled, Failed and Complete,
  /// tagged 0 through 4 in that order.
  /// </summary>
  [Serializable]
  [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
  [RequireQualifiedAccess]
  [CompilationMapping(SourceConstructFlags.SumType)]
  [DebuggerDisplay("{__DebugDisplay(),nq}")]
  public sealed class NotificationStatus : IEquatable<NotificationStatus>,
                                           IStructuralEquatable,
                                           IComparable<NotificationStatus>,
                                           IComparable,
                                           IStructuralComparable {
    /// <summary>
    /// This is the case number, and every member below that tests, compares or hashes a case reads
    /// only this value.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)] internal readonly int _tag;
    /// <summary>
    /// Each case has one shared instance created when the class is initialised, so the static
    /// properties return the same object every time.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)] internal static readonly NotificationStatus _unique_Info =
      new NotificationStatus(0);
    /// <summary>
    /// Being internal, this constructor makes callers outside the assembly go through the static
    /// case properties. A tag outside 0 to 4 passed here would match none of the Is* properties.
    /// </summary>
    [DebuggerNonUserCode]
    internal NotificationStatus(int _tag) {
      this._tag = _tag;
    }
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    [DebuggerNonUserCode]
    public static NotificationStatus Info { [CompilationMapping(SourceConstructFlags.UnionCase, 0)] get { return _unique_Info; } }
    /// <summary>
    /// This is true for the Info instance and for any other object built with tag 0.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    [DebuggerNonUserCode]
    public bool IsInfo { [DebuggerNonUserCode] get { return _tag == 0; } }

    [DebuggerBrowsable(DebuggerBrowsableState.Never)] internal static readonly NotificationStatus _unique_Running =
      new NotificationStatus(1);
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    [DebuggerNonUserCode]
    public static NotificationStatus Running { [CompilationMapping(SourceConstructFlags.UnionCase, 1)] get { return _unique_Running; } }
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    [DebuggerNonUserCode]
    public bool IsRunning { [DebuggerNonUserCode] get { return _tag == 1; } }

    [DebuggerBrowsable(DebuggerBrowsableState.Never)] internal static readonly NotificationStatus _unique_Cancelled =
      new NotificationStatus(2);
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    [DebuggerNonUserCode]
    public static NotificationStatus Cancelled { [CompilationMapping(SourceConstructFlags.UnionCase, 2)] get { return _unique_Cancelled; } }
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    [DebuggerNonUserCode]
    public bool IsCancelled { [DebuggerNonUserCode] get { return _tag == 2; } }
    [DebuggerBrowsable(DebuggerBrowsableState.Never)] internal static readonly NotificationStatus _unique_Failed =
      new NotificationStatus(3);
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    [DebuggerNonUserCode]
    public static NotificationStatus Failed { [CompilationMapping(SourceConstructFlags.UnionCase, 3)] get { return _unique_Failed; } }
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    [DebuggerNonUserCode]
    public bool IsFailed { [DebuggerNonUserCode] get { return _tag == 3; } }

    [DebuggerBrowsable(DebuggerBrowsableState.Never)] internal static readonly NotificationStatus _unique_Complete =
      new NotificationStatus(4);
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    [DebuggerNonUserCode]
    public static NotificationStatus Complete { [CompilationMapping(SourceConstructFlags.UnionCase, 4)] get { return _unique_Complete; } }
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    [DebuggerNonUserCode]
    public bool IsComplete { [DebuggerNonUserCode] get { return _tag == 4; } }

    /// <summary>
    /// This is the raw case number, for example 3 for Failed, and it can be used in a switch over
    /// the cases.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    [DebuggerNonUserCode]
    public int Tag { [DebuggerNonUserCode] get { return _tag; } }

    /// <summary>
    /// This backs the DebuggerDisplay attribute, formatting the value with the %+0.8A printf
    /// pattern through FSharp.Core.
    /// </summary>
    [SpecialName]
    [DebuggerNonUserCode]
    internal Object __DebugDisplay() => ExtraTopLevelOperators.PrintFormatToString(
      new PrintfFormat<FSharpFunc<NotificationStatus, string>, Unit, string, string>(
        "%+0.8A"))
          .Invoke(this);

    /// <summary>
    /// This formats with %+A, so the text comes from FSharp.Core's structured printing of this
    /// value.
    /// </summary>
    public override string ToString() => ExtraTopLevelOperators.PrintFormatToString(
      new PrintfFormat<FSharpFunc<NotificationStatus, string>, Unit, string, string, NotificationStatus>(
        "%+A"))
          .Invoke(this);

    /// <summary>
    /// Ordering follows the tags in declaration order, so Info &lt; Running &lt; Cancelled &lt;
    /// Failed &lt; Complete. A null argument sorts before any instance, so the result is 1.
    /// </summary>
    [DebuggerNonUserCode]
    public int CompareTo(NotificationStatus obj) {
      // For example, Running.CompareTo(Failed) compares 1 with 3 and returns -1.
      return this == null ? obj == null ? 0 : -1 : obj == null ? 1 : (_tag.CompareTo(obj._tag));
    }
    [DebuggerNonUserCode]
    public int CompareTo(object obj) {
      // The cast throws InvalidCastException when obj is some other type. A null obj casts to
      // null, and the null branch then returns 1.
      var other0 = (NotificationStatus)obj;
      return this == null ? obj == null ? 0 : -1 : obj == null ? 1 : (_tag.CompareTo(other0._tag));
    }
    /// <summary>
    /// The comparer argument is never used, so ordering is still by tag alone.
    /// </summary>
    [DebuggerNonUserCode]
    public int CompareTo(object obj, IComparer comp) {
      var other0 = (NotificationStatus)obj;
      return this == null ?  obj == null ? 0 : -1 : obj == null ? 1 : (_tag.CompareTo(other0._tag));
    }
    /// <summary>
    /// The hash is the tag itself, so Complete hashes to 4 and equal cases always share a hash; the
    /// comparer is ignored.
    /// </summary>
    [DebuggerNonUserCode]
    public int GetHashCode(IEqualityComparer comp) => this == null ? 0 : (_tag);

    /// <summary>
    /// This delegates to the comparer overload and so gives the same tag-based hash.
    /// </summary>
    [DebuggerNonUserCode]
    public override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);

    /// <summary>
    /// This is true only when obj is a NotificationStatus with the same tag, and comp plays no
    /// part.
    /// </summary>
    [DebuggerNonUserCode]
    public bool Equals(Object obj, IEqualityComparer comp) =>
      this == null ? (obj == null) : obj is NotificationStatus && _tag == ((NotificationStatus)obj)._tag;
    /// <summary>
    /// Tags are compared rather than references, so two instances with the same tag are equal even
    /// when they are distinct objects.
    /// </summary>
    [DebuggerNonUserCode]
    public bool Equals(NotificationStatus obj) => this == null ? obj == null : obj != null && _tag == obj._tag;
    /// <summary>
    /// A null obj, or one of another type, fails the type test and yields false before the typed
    /// overload runs.
    /// </summary>
    [DebuggerNonUserCode]
    public override bool Equals(object obj) => obj is NotificationStatus && Equals((NotificationStatus)obj);
  }

  [Serializable]
  [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
  [RequireQualifiedAccess]
  [CompilationMapping(SourceConstructFlags.SumType)]
  [DebuggerDisplay("{__DebugDisplay(),nq}")]
  public sealed partial class TransferNotificationType : IEquatable<TransferNotificationType>,
                                                         IStructuralEquatable,
                                                         IComparable<TransferNotificationType>,
                                                         IComparable,
                                                         IStructuralComparable {
    /// <summary>
    /// This is a two-case union with no payload, Download tagged 0 and Upload tagged 1, built the
    /// same way as NotificationStatus.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)] internal readonly int _tag;
    /// <summary>
    /// This is the shared Download instance, and Upload below is the only other instance created
    /// here.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)] internal static readonly TransferNotificationType _unique_Download =
      new TransferNotificationType(0);
    /// <summary>
    /// This constructor is internal, so the static case properties are the way to obtain a case.
    /// </summary>
    [DebuggerNonUserCode]
    internal TransferNotificationType(int _tag) {
      this._tag = _tag;
    }
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    [DebuggerNonUserCode]
    public static TransferNotificationType Download { [CompilationMapping(SourceConstructFlags.UnionCase, 0)] get { return _unique_Download; } }
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    [DebuggerNonUserCode]
    public bool IsDownload { [DebuggerNonUserCode] get { return _tag == 0; } }

    [DebuggerBrowsable(DebuggerBrowsableState.Never)] internal static readonly TransferNotificationType _unique_Upload =
      new TransferNotificationType(1);
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    [DebuggerNonUserCode]
    public static TransferNotificationType Upload { [CompilationMapping(SourceConstructFlags.UnionCase, 1)] get { return _unique_Upload; } }
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    [DebuggerNonUserCode]
    public bool IsUpload { [DebuggerNonUserCode] get { return _tag == 1; } }

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    [DebuggerNonUserCode]
    public int Tag { [DebuggerNonUserCode] get { return _tag; } }

    [SpecialName]
    [DebuggerNonUserCode]
    internal Object __DebugDisplay() => ExtraTopLevelOperators.PrintFormatToString(
      new PrintfFormat<FSharpFunc<TransferNotificationType, string>, Unit, string, string>(
        "%+0.8A"))
          .Invoke(this);

    public override string ToString() => ExtraTopLevelOperators.PrintFormatToString(
      new PrintfFormat<FSharpFunc<TransferNotificationType, string>, Unit, string, string, TransferNotificationType>(
        "%+A"))
          .Invoke(this);

    /// <summary>
    /// Download sorts before Upload, since 0.CompareTo(1) is -1, and a null argument gives 1.
    /// </summary>
    [DebuggerNonUserCode]
    public int CompareTo(TransferNotificationType obj) {
      return this == null ? obj == null ? 0 : -1 : obj == null ? 1 : (_tag.CompareTo(obj._tag));
    }
    [DebuggerNonUserCode]
    public int CompareTo(object obj) {
      // This cast throws InvalidCastException if obj is not a TransferNotificationType.
      var other0 = (TransferNotificationType)obj;
      return this == null ? obj == null ? 0 : -1 : obj == null ? 1 : (_tag.CompareTo(other0._tag));
    }
    [DebuggerNonUserCode]
    public int CompareTo(object obj, IComparer comp) {
      // comp is ignored, so the result matches the untyped overload.
      var other0 = (TransferNotificationType)obj;
      return this == null ?  obj == null ? 0 : -1 : obj == null ? 1 : (_tag.CompareTo(other0._tag));
    }
    /// <summary>
    /// The hash equals the tag: 0 for Download and 1 for Upload.
    /// </summary>
    [DebuggerNonUserCode]
    public int GetHashCode(IEqualityComparer comp) => this == null ? 0 : (_tag);
  }
}
}
