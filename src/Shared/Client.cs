/*
 * Defines four immutable F# record types nested in the Client module: KeyPair pairs two byte
 * arrays with two strings, StringKeyPair holds only the two strings and can build a KeyPair from
 * them, PeerId combines a string id, a Guid nonce and an optional Guid, and ConnectionMsg wraps a
 * PeerId with a ticks string and an optional token string. Each type implements equality, hashing
 * and ordering by visiting its fields in declaration order. Strings are compared ordinally, and
 * arrays, Guids and options go through F# LanguagePrimitives helpers. ConnectionMsg hands the
 * PeerId part of each operation to PeerId's own members. Every ToString renders the record with
 * the F# "%+A" format.
 */
namespace Shared {
  using System;
  using System.Collections;
  using System.Diagnostics;
  using Microsoft.FSharp.Core;
  
  
  [CompilationMapping(SourceConstructFlags.Module)]
  public static class Client {
    
    /// <summary>
    /// Record of four fields set once in the constructor and exposed through read-only properties,
    /// so two instances with equal contents compare and hash alike.
    /// </summary>
    [Serializable()]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class KeyPair : IEquatable<KeyPair>, IStructuralEquatable, IComparable<KeyPair>, System.IComparable, IStructuralComparable {
      
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly byte[] privateKey;
      
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly string privateKeyStr;
      
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly byte[] publicKey;
      
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly string publicKeyStr;
      
      /// <summary>
      /// Stores the given references as they are; the arrays are not copied, so a caller that later
      /// changes one of them also changes this record's equality, hash and ordering.
      /// </summary>
      public KeyPair(byte[] @private, string privateStr, byte[] @public, string publicStr) {
        this.privateKey = @private;
        this.privateKeyStr = privateStr;
        this.publicKey = @public;
        this.publicKeyStr = publicStr;
      }
      
      [DebuggerNonUserCode()]
      [CompilationMapping(SourceConstructFlags.Field, 0)]
      public byte[] Private {
        get {
          return this.privateKey;
        }
      }
      
      [DebuggerNonUserCode()]
      [CompilationMapping(SourceConstructFlags.Field, 1)]
      public string PrivateStr {
        get {
          return this.privateKeyStr;
        }
      }
      
      [DebuggerNonUserCode()]
      [CompilationMapping(SourceConstructFlags.Field, 2)]
      public byte[] Public {
        get {
          return this.publicKey;
        }
      }
      
      [DebuggerNonUserCode()]
      [CompilationMapping(SourceConstructFlags.Field, 3)]
      public string PublicStr {
        get {
          return this.publicKeyStr;
        }
      }
      
      /// <summary>
      /// Formats the record with the F# "%+A" specifier, which prints field names next to values,
      /// e.g. a record-style listing of Private, PrivateStr, Public and PublicStr.
      /// </summary>
      public override string ToString() {
        return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<KeyPair, string>>(new PrintfFormat<FSharpFunc<KeyPair, string>, Microsoft.FSharp.Core.Unit, string, string, KeyPair>("%+A")).Invoke(this);
      }
      
      /// <summary>
      /// Orders lexicographically by field: privateKey, then privateKeyStr, then publicKey, then
      /// publicKeyStr, and returns the first nonzero result. A null argument sorts before any
      /// instance, so x.CompareTo(null) returns 1.
      /// </summary>
      [DebuggerNonUserCode()]
      public int CompareTo(KeyPair obj) {
        if ((this == null)) {
          if ((obj == null)) {
            return 0;
          }
          else {
            return -1;
          }
        }
        else if ((obj == null)) {
          return 1;
        }
        else {
          // Byte arrays are compared through the F# generic comparer rather than by reference, so
          // two distinct arrays with the same contents give 0 and the chain moves on to the next
          // field.
          int num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<byte[]>(LanguagePrimitives.GenericComparer, this.privateKey, obj.privateKey);
          if ((num < 0)) {
            return num;
          }
          else if ((num > 0)) {
            return num;
          }
          else {
            // Ordinal comparison looks only at character codes and ignores culture; a null string
            // sorts before any non-null one, e.g. CompareOrdinal(null, "a") is negative.
            num = System.String.CompareOrdinal(this.privateKeyStr, obj.privateKeyStr);
            if ((num < 0)) {
              return num;
            }
            else if ((num > 0)) {
              return num;
            }
            else {
              num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<byte[]>(LanguagePrimitives.GenericComparer, this.publicKey, obj.publicKey);
              if ((num < 0)) {
                return num;
              }
              else if ((num > 0)) {
                return num;
              }
              else {
                return System.String.CompareOrdinal(this.publicKeyStr, obj.publicKeyStr);
              }
            }
          }
        }
      }

      /// <summary>
      /// The explicit cast throws InvalidCastException when obj is some other type; a null obj
      /// casts to null and ends up in the typed overload's null branch.
      /// </summary>
      [DebuggerNonUserCode()]
      public int CompareTo(object obj) {
        return this.CompareTo(((KeyPair)(obj)));
      }
      
      /// <summary>
      /// Same field order as the typed CompareTo, but the supplied comparer is passed to the
      /// byte-array comparisons; the string fields still use ordinal comparison whatever comp is.
      /// </summary>
      [DebuggerNonUserCode()]
      public int CompareTo(object obj, IComparer comp) {
        KeyPair obj2 = ((KeyPair)(obj));
        if ((this == null)) {
          if ((obj2 == null)) {
            return 0;
          }
          else {
            return -1;
          }
        }
        else if ((obj2 == null)) {
          return 1;
        }
        else {
          int num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<byte[]>(comp, this.privateKey, obj2.privateKey);
          if ((num < 0)) {
            return num;
          }
          else if ((num > 0)) {
            return num;
          }
          else {
            num = System.String.CompareOrdinal(this.privateKeyStr, obj2.privateKeyStr);
            if ((num < 0)) {
              return num;
            }
            else if ((num > 0)) {
              return num;
            }
            else {
              num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<byte[]>(comp, this.publicKey, obj2.publicKey);
              if ((num < 0)) {
                return num;
              }
              else if ((num > 0)) {
                return num;
              }
              else {
                return System.String.CompareOrdinal(this.publicKeyStr, obj2.publicKeyStr);
              }
            }
          }
        }
      }
      
      /// <summary>
      /// Folds all four fields into a single int, starting from 0 and going from the last field to
      /// the first. Each step adds a constant, the field's hash and the accumulator shifted left by
      /// 6 and right by 2. Integer overflow wraps and does not throw, because the code is not in a
      /// checked context.
      /// </summary>
      [DebuggerNonUserCode()]
      public int GetHashCode(IEqualityComparer comp) {
        if ((this == null)) {
          return 0;
        }
        else {
          int num = 0;
          // With num still 0, both shift terms are 0, so after this step num is just the constant
          // plus publicKeyStr's hash, or the constant alone when publicKeyStr is null.
          num = (-1640531527 + (((this.publicKeyStr == null) ? 0 : this.publicKeyStr.GetHashCode()) + ((num << 6) + (num >> 2))));
          num = (-1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<byte[]>(comp, this.publicKey) + ((num << 6) + (num >> 2))));
          num = (-1640531527 + (((this.privateKeyStr == null) ? 0 : this.privateKeyStr.GetHashCode()) + ((num << 6) + (num >> 2))));
          // privateKey is mixed in last, so it passes through the fewest shifts; the byte arrays
          // are hashed through comp, while the strings use their own GetHashCode.
          return (-1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<byte[]>(comp, this.privateKey) + ((num << 6) + (num >> 2))));
        }
      }

      /// <summary>
      /// Uses the F# generic equality comparer, so the hash follows array contents and matches the
      /// content-based Equals below; records that are Equal get the same hash.
      /// </summary>
      [DebuggerNonUserCode()]
      public sealed override int GetHashCode() {
        return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
      }
      
      /// <summary>
      /// Returns true only when obj is a KeyPair whose four fields match in order. It stops at the
      /// first mismatch, compares the arrays through comp and the strings ordinally.
      /// </summary>
      [DebuggerNonUserCode()]
      public bool Equals(object obj, IEqualityComparer comp) {
        if ((this == null)) {
          return (obj == null);
        }
        else {
          // The as-cast yields null for a non-KeyPair, which then returns false and does not
          // throw.
          KeyPair obj2 = (obj as KeyPair);
          if (!(obj2 == null)) {
            if (!LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<byte[]>(comp, this.privateKey, obj2.privateKey)) {
              return false;
            }
            else if (!System.String.Equals(this.privateKeyStr, obj2.privateKeyStr)) {
              return false;
            }
            else if (!LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<byte[]>(comp, this.publicKey, obj2.publicKey)) {
              return false;
            }
            else {
              return System.String.Equals(this.publicKeyStr, obj2.publicKeyStr);
            }
          }
          else {
            return false;
          }
        }
      }
      
      /// <summary>
      /// Typed equality used by the object override; arrays are checked element by element through
      /// the F# equivalence-relation helper, so two separate arrays holding the same bytes count as
      /// equal.
      /// </summary>
      [DebuggerNonUserCode()]
      public bool Equals(KeyPair obj) {
        if ((this == null)) {
          return (obj == null);
        }
        else if (!(obj == null)) {
          if (!LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<byte[]>(this.privateKey, obj.privateKey)) {
            return false;
          }
          else if (!System.String.Equals(this.privateKeyStr, obj.privateKeyStr)) {
            return false;
          }
          else if (!LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<byte[]>(this.publicKey, obj.publicKey)) {
            return false;
          }
          else {
            return System.String.Equals(this.publicKeyStr, obj.publicKeyStr);
          }
        }
        else {
          return false;
        }
      }
      
      /// <summary>
      /// Any argument that is not a KeyPair, null included, gives false; otherwise the typed Equals
      /// decides.
      /// </summary>
      [DebuggerNonUserCode()]
      public sealed override bool Equals(object obj) {
        KeyPair i = (obj as KeyPair);
        if (!(i == null)) {
          return this.Equals(i);
        }
        else {
          return false;
        }
      }
    }
    
    /// <summary>
    /// String-only counterpart of KeyPair, with equality, hashing and ordering over privateStr and
    /// then publicStr, plus ToKeyPair to build the byte-carrying record.
    /// </summary>
    [CompilationMapping(SourceConstructFlags.RecordType)]
    [Serializable()]
    public sealed class StringKeyPair : IEquatable<StringKeyPair>, IStructuralEquatable, IComparable<StringKeyPair>, System.IComparable, IStructuralComparable {
      
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly string privateStr;
      
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly string publicStr;
      
      /// <summary>
      /// Null strings are accepted; comparison and hashing treat them as lowest and as 0.
      /// </summary>
      public StringKeyPair(string privateStr, string publicStr) {
        this.privateStr = privateStr;
        this.publicStr = publicStr;
      }
      
      [DebuggerNonUserCode()]
      [CompilationMapping(SourceConstructFlags.Field, 0)]
      public string PrivateStr {
        get {
          return this.privateStr;
        }
      }
      
      [DebuggerNonUserCode()]
      [CompilationMapping(SourceConstructFlags.Field, 1)]
      public string PublicStr {
        get {
          return this.publicStr;
        }
      }
      
      public override string ToString() {
        return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<StringKeyPair, string>>(new PrintfFormat<FSharpFunc<StringKeyPair, string>, Microsoft.FSharp.Core.Unit, string, string, StringKeyPair>("%+A")).Invoke(this);
      }
      
      /// <summary>
      /// Orders by privateStr and then by publicStr, both ordinally; e.g. ("a","z") sorts before
      /// ("b","a") because the first field already decides.
      /// </summary>
      [DebuggerNonUserCode()]
      public int CompareTo(StringKeyPair obj) {
        if ((this == null)) {
          if ((obj == null)) {
            return 0;
          }
          else {
            return -1;
          }
        }
        else if ((obj == null)) {
          return 1;
        }
        else {
          int num = System.String.CompareOrdinal(this.privateStr, obj.privateStr);
          if ((num < 0)) {
            return num;
          }
          else if ((num > 0)) {
            return num;
          }
          else {
            return System.String.CompareOrdinal(this.publicStr, obj.publicStr);
          }
        }
      }

      /// <summary>
      /// Throws InvalidCastException for a non-StringKeyPair argument; a null argument returns 1
      /// through the typed overload.
      /// </summary>
      [DebuggerNonUserCode()]
      public int CompareTo(object obj) {
        return this.CompareTo(((StringKeyPair)(obj)));
      }
      
      /// <summary>
      /// comp is accepted for the interface but not used, since both fields are strings compared
      /// ordinally.
      /// </summary>
      [DebuggerNonUserCode()]
      public int CompareTo(object obj, IComparer comp) {
        StringKeyPair obj2 = ((StringKeyPair)(obj));
        if ((this == null)) {
          if ((obj2 == null)) {
            return 0;
          }
          else {
            return -1;
          }
        }
        else if ((obj2 == null)) {
          return 1;
        }
        else {
          int num = System.String.CompareOrdinal(this.privateStr, obj2.privateStr);
          if ((num < 0)) {
            return num;
          }
          else if ((num > 0)) {
            return num;
          }
          else {
            return System.String.CompareOrdinal(this.publicStr, obj2.publicStr);
          }
        }
      }
      
      /// <summary>
      /// Same mixing scheme as KeyPair over two fields: publicStr first, then privateStr. comp is
      /// not consulted because the strings hash themselves.
      /// </summary>
      [DebuggerNonUserCode()]
      public int GetHashCode(IEqualityComparer comp) {
        if ((this == null)) {
          return 0;
        }
        else {
          int num = 0;
          // num is 0 here, so the shift terms vanish and num becomes the constant plus publicStr's
          // hash, or the constant alone when publicStr is null.
          num = (-1640531527 + (((this.publicStr == null) ? 0 : this.publicStr.GetHashCode()) + ((num << 6) + (num >> 2))));
          return (-1640531527 + (((this.privateStr == null) ? 0 : this.privateStr.GetHashCode()) + ((num << 6) + (num >> 2))));
        }
      }

      [DebuggerNonUserCode()]
      public sealed override int GetHashCode() {
        return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
      }
      
      /// <summary>
      /// True only for another StringKeyPair with ordinally equal privateStr and publicStr; comp
      /// plays no part.
      /// </summary>
      [DebuggerNonUserCode()]
      public bool Equals(object obj, IEqualityComparer comp) {
        if ((this == null)) {
          return (obj == null);
        }
        else {
          StringKeyPair obj2 = (obj as StringKeyPair);
          if (!(obj2 == null)) {
            if (!System.String.Equals(this.privateStr, obj2.privateStr)) {
              return false;
            }
            else {
              return System.String.Equals(this.publicStr, obj2.publicStr);
            }
          }
          else {
            return false;
          }
        }
      }
      
      /// <summary>
      /// Builds a KeyPair that keeps both original strings and adds the byte arrays
      /// Security.FromURIBase64 returns for them. It never fails on bad input: a None result
      /// becomes an empty array.
      /// </summary>
      public KeyPair ToKeyPair() {
        // Each string is passed to Security.FromURIBase64 separately. Its option result is stored
        // in source, which is then reused for the public string.
        FSharpOption<byte[]> source = Security.FromURIBase64(this.privateStr);
        // OptionModule.DefaultValue returns the array inside Some, or the new zero-length array
        // when source is None. An empty array therefore stands for a string with no byte form.
        byte[] privateBytes = OptionModule.DefaultValue<byte[]>(new byte[0], source);
        string privateText = this.privateStr;
        source = Security.FromURIBase64(this.publicStr);
        return new KeyPair(privateBytes, privateText, OptionModule.DefaultValue<byte[]>(new byte[0], source), this.publicStr);
      }
      
      /// <summary>
      /// Typed equality: both strings must match ordinally, privateStr first; a null argument gives
      /// false.
      /// </summary>
      [DebuggerNonUserCode()]
      public bool Equals(StringKeyPair obj) {
        if ((this == null)) {
          return (obj == null);
        }
        else if (!(obj == null)) {
          if (!System.String.Equals(this.privateStr, obj.privateStr)) {
            return false;
          }
          else {
            return System.String.Equals(this.publicStr, obj.publicStr);
          }
        }
        else {
          return false;
        }
      }
      
      /// <summary>
      /// Routes through the typed Equals when obj is a StringKeyPair, and returns false for
      /// anything else.
      /// </summary>
      [DebuggerNonUserCode()]
      public sealed override bool Equals(object obj) {
        StringKeyPair i = (obj as StringKeyPair);
        if (!(i == null)) {
          return this.Equals(i);
        }
        else {
          return false;
        }
      }
    }
    
    /// <summary>
    /// Identity record: id string, nonce Guid and an optional device Guid, compared and hashed in
    /// that order.
    /// </summary>
    [Serializable()]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class PeerId : IEquatable<PeerId>, IStructuralEquatable, IComparable<PeerId>, System.IComparable, IStructuralComparable {
      
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly string id;
      
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly System.Guid nonce;
      
      /// <summary>
      /// An F# option whose None is represented as null. It is handled through the generic helpers,
      /// which accept that null, and it is never dereferenced directly.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly FSharpOption<System.Guid> deviceId;
      
      public PeerId(string id, System.Guid nonce, FSharpOption<System.Guid> deviceId) {
        this.id = id;
        this.nonce = nonce;
        this.deviceId = deviceId;
      }
      
      [DebuggerNonUserCode()]
      [CompilationMapping(SourceConstructFlags.Field, 0)]
      public string Id {
        get {
          return this.id;
        }
      }
      
      [DebuggerNonUserCode()]
      [CompilationMapping(SourceConstructFlags.Field, 1)]
      public System.Guid Nonce {
        get {
          return this.nonce;
        }
      }
      
      [DebuggerNonUserCode()]
      [CompilationMapping(SourceConstructFlags.Field, 2)]
      public FSharpOption<System.Guid> DeviceId {
        get {
          return this.deviceId;
        }
      }
      
      public override string ToString() {
        return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<PeerId, string>>(new PrintfFormat<FSharpFunc<PeerId, string>, Microsoft.FSharp.Core.Unit, string, string, PeerId>("%+A")).Invoke(this);
      }
      
      /// <summary>
      /// Orders by id ordinally, then nonce, then deviceId, and returns the first nonzero result. A
      /// null argument sorts first, so x.CompareTo(null) is 1.
      /// </summary>
      [DebuggerNonUserCode()]
      public int CompareTo(PeerId obj) {
        if ((this == null)) {
          if ((obj == null)) {
            return 0;
          }
          else {
            return -1;
          }
        }
        else if ((obj == null)) {
          return 1;
        }
        else {
          int num = System.String.CompareOrdinal(this.id, obj.id);
          if ((num < 0)) {
            return num;
          }
          else if ((num > 0)) {
            return num;
          }
          else {
            // Guids are compared through the F# generic comparer; equal ids with different nonces
            // are ordered here.
            num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<System.Guid>(LanguagePrimitives.GenericComparer, this.nonce, obj.nonce);
            if ((num < 0)) {
              return num;
            }
            else if ((num > 0)) {
              return num;
            }
            else {
              // The optional device Guid decides only when id and nonce both tie; the generic
              // helper accepts None.
              return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpOption<System.Guid>>(LanguagePrimitives.GenericComparer, this.deviceId, obj.deviceId);
            }
          }
        }
      }

      /// <summary>
      /// The explicit cast throws InvalidCastException for a non-PeerId; null passes through to the
      /// null branch of the typed overload.
      /// </summary>
      [DebuggerNonUserCode()]
      public int CompareTo(object obj) {
        return this.CompareTo(((PeerId)(obj)));
      }
      
      /// <summary>
      /// Uses the supplied comparer for nonce and deviceId, but id always compares ordinally.
      /// ConnectionMsg calls this overload to order its peerId field.
      /// </summary>
      [DebuggerNonUserCode()]
      public int CompareTo(object obj, IComparer comp) {
        PeerId obj2 = ((PeerId)(obj));
        if ((this == null)) {
          if ((obj2 == null)) {
            return 0;
          }
          else {
            return -1;
          }
        }
        else if ((obj2 == null)) {
          return 1;
        }
        else {
          int num = System.String.CompareOrdinal(this.id, obj2.id);
          if ((num < 0)) {
            return num;
          }
          else if ((num > 0)) {
            return num;
          }
          else {
            num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<System.Guid>(comp, this.nonce, obj2.nonce);
            if ((num < 0)) {
              return num;
            }
            else if ((num > 0)) {
              return num;
            }
            else {
              return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpOption<System.Guid>>(comp, this.deviceId, obj2.deviceId);
            }
          }
        }
      }
      
      /// <summary>
      /// Mixes deviceId, then nonce, then id into the accumulator with the same add-and-shift step
      /// as the other records. ConnectionMsg folds the result into its own hash.
      /// </summary>
      [DebuggerNonUserCode()]
      public int GetHashCode(IEqualityComparer comp) {
        if ((this == null)) {
          return 0;
        }
        else {
          int num = 0;
          // With num at 0, the first step is the constant plus deviceId's hash from comp; a None
          // deviceId still goes through the helper, so the null option is not dereferenced.
          num = (-1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharpOption<System.Guid>>(comp, this.deviceId) + ((num << 6) + (num >> 2))));
          num = (-1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<System.Guid>(comp, this.nonce) + ((num << 6) + (num >> 2))));
          return (-1640531527 + (((this.id == null) ? 0 : this.id.GetHashCode()) + ((num << 6) + (num >> 2))));
        }
      }

      [DebuggerNonUserCode()]
      public sealed override int GetHashCode() {
        return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
      }
      
      /// <summary>
      /// ConnectionMsg calls this overload for its peerId. It requires another PeerId with an
      /// ordinally equal id, then compares the Guid and the option through comp.
      /// </summary>
      [DebuggerNonUserCode()]
      public bool Equals(object obj, IEqualityComparer comp) {
        if ((this == null)) {
          return (obj == null);
        }
        else {
          PeerId obj2 = (obj as PeerId);
          if (!(obj2 == null)) {
            if (!System.String.Equals(this.id, obj2.id)) {
              return false;
            }
            else if (!LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<System.Guid>(comp, this.nonce, obj2.nonce)) {
              return false;
            }
            else {
              return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<FSharpOption<System.Guid>>(comp, this.deviceId, obj2.deviceId);
            }
          }
          else {
            return false;
          }
        }
      }
      
      /// <summary>
      /// Typed equality checks id, nonce and deviceId in order and returns false at the first
      /// mismatch; a null argument gives false.
      /// </summary>
      [DebuggerNonUserCode()]
      public bool Equals(PeerId obj) {
        if ((this == null)) {
          return (obj == null);
        }
        else if (!(obj == null)) {
          if (!System.String.Equals(this.id, obj.id)) {
            return false;
          }
          else if (!LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<System.Guid>(this.nonce, obj.nonce)) {
            return false;
          }
          else {
            return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpOption<System.Guid>>(this.deviceId, obj.deviceId);
          }
        }
        else {
          return false;
        }
      }
      
      /// <summary>
      /// A non-PeerId or null argument gives false, and a PeerId goes to the typed Equals.
      /// </summary>
      [DebuggerNonUserCode()]
      public sealed override bool Equals(object obj) {
        PeerId i = (obj as PeerId);
        if (!(i == null)) {
          return this.Equals(i);
        }
        else {
          return false;
        }
      }
    }
    
    /// <summary>
    /// Record combining a PeerId with a ticks string and an optional token. Equality, hashing and
    /// ordering start with the nested PeerId.
    /// </summary>
    [Serializable()]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class ConnectionMsg : IEquatable<ConnectionMsg>, IStructuralEquatable, IComparable<ConnectionMsg>, System.IComparable, IStructuralComparable {
      
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly PeerId peerId;
      
      /// <summary>
      /// Held as text, so ordering compares characters and not numbers: "10" sorts before "9"
      /// because '1' is below '9'.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly string ticks;
      
      /// <summary>
      /// Optional token; None is null and the comparisons handle it through the generic helpers.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly FSharpOption<string> token;
      
      public ConnectionMsg(PeerId peerId, string ticks, FSharpOption<string> token) {
        this.peerId = peerId;
        this.ticks = ticks;
        this.token = token;
      }
      
      [DebuggerNonUserCode()]
      [CompilationMapping(SourceConstructFlags.Field, 0)]
      public PeerId PeerId {
        get {
          return this.peerId;
        }
      }
      
      [DebuggerNonUserCode()]
      [CompilationMapping(SourceConstructFlags.Field, 1)]
      public string Ticks {
        get {
          return this.ticks;
        }
      }
      
      [DebuggerNonUserCode()]
      [CompilationMapping(SourceConstructFlags.Field, 2)]
      public FSharpOption<string> Token {
        get {
          return this.token;
        }
      }
      
      public override string ToString() {
        return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<ConnectionMsg, string>>(new PrintfFormat<FSharpFunc<ConnectionMsg, string>, Microsoft.FSharp.Core.Unit, string, string, ConnectionMsg>("%+A")).Invoke(this);
      }
      
      /// <summary>
      /// Orders by peerId through PeerId's comparer overload, then by ticks ordinally, then by
      /// token. The call on this.peerId means a record with a null peerId cannot be compared.
      /// </summary>
      [DebuggerNonUserCode()]
      public int CompareTo(ConnectionMsg obj) {
        if ((this == null)) {
          if ((obj == null)) {
            return 0;
          }
          else {
            return -1;
          }
        }
        else if ((obj == null)) {
          return 1;
        }
        else {
          // Passes the F# generic comparer down, so the nested record follows the same rules as a
          // direct PeerId comparison.
          int num = this.peerId.CompareTo((object)obj.peerId, LanguagePrimitives.GenericComparer);
          if ((num < 0)) {
            return num;
          }
          else if ((num > 0)) {
            return num;
          }
          else {
            // Reached only when the two PeerIds compare equal; the ticks strings then decide
            // ordinally.
            num = System.String.CompareOrdinal(this.ticks, obj.ticks);
            if ((num < 0)) {
              return num;
            }
            else if ((num > 0)) {
              return num;
            }
            else {
              return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpOption<string>>(LanguagePrimitives.GenericComparer, this.token, obj.token);
            }
          }
        }
      }

      /// <summary>
      /// The explicit cast throws InvalidCastException for a non-ConnectionMsg; a null argument
      /// returns 1.
      /// </summary>
      [DebuggerNonUserCode()]
      public int CompareTo(object obj) {
        return this.CompareTo(((ConnectionMsg)(obj)));
      }
      
      /// <summary>
      /// Same order as the typed overload, but comp is handed to both the nested PeerId comparison
      /// and the token comparison.
      /// </summary>
      [DebuggerNonUserCode()]
      public int CompareTo(object obj, IComparer comp) {
        ConnectionMsg obj2 = ((ConnectionMsg)(obj));
        if ((this == null)) {
          if ((obj2 == null)) {
            return 0;
          }
          else {
            return -1;
          }
        }
        else if ((obj2 == null)) {
          return 1;
        }
        else {
          int num = this.peerId.CompareTo((object)obj2.peerId, comp);
          if ((num < 0)) {
            return num;
          }
          else if ((num > 0)) {
            return num;
          }
          else {
            num = System.String.CompareOrdinal(this.ticks, obj2.ticks);
            if ((num < 0)) {
              return num;
            }
            else if ((num > 0)) {
              return num;
            }
            else {
              return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpOption<string>>(comp, this.token, obj2.token);
            }
          }
        }
      }
      
      /// <summary>
      /// Folds token, then ticks, then peerId into the accumulator, with the same
      /// constant-plus-shift step. peerId's hash comes from its own comparer overload, and peerId
      /// must be non-null.
      /// </summary>
      [DebuggerNonUserCode()]
      public int GetHashCode(IEqualityComparer comp) {
        if ((this == null)) {
          return 0;
        }
        else {
          int num = 0;
          num = (-1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharpOption<string>>(comp, this.token) + ((num << 6) + (num >> 2))));
          num = (-1640531527 + (((this.ticks == null) ? 0 : this.ticks.GetHashCode()) + ((num << 6) + (num >> 2))));
          // The nested PeerId hash is added last. Two messages that differ only in peerId
          // therefore differ in the final mixing step.
          return (-1640531527 + (this.peerId.GetHashCode(comp) + ((num << 6) + (num >> 2))));
        }
      }

      [DebuggerNonUserCode()]
      public sealed override int GetHashCode() {
        return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
      }
      
      /// <summary>
      /// Uses peerId's comparer-taking Equals, so comp also governs the nested Guid and option
      /// checks; ticks compares ordinally and token through comp.
      /// </summary>
      [DebuggerNonUserCode()]
      public bool Equals(object obj, IEqualityComparer comp) {
        if ((this == null)) {
          return (obj == null);
        }
        else {
          ConnectionMsg obj2 = (obj as ConnectionMsg);
          if (!(obj2 == null)) {
            // The call is made on this.peerId, so this record's peerId must be non-null. The other
            // record's peerId may be null, and then the result is false.
            if (!this.peerId.Equals((object)obj2.peerId, comp)) {
              return false;
            }
            else if (!System.String.Equals(this.ticks, obj2.ticks)) {
              return false;
            }
            else {
              return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<FSharpOption<string>>(comp, this.token, obj2.token);
            }
          }
          else {
            return false;
          }
        }
      }
      
      /// <summary>
      /// Typed equality calls the nested PeerId's object Equals, which accepts only another PeerId.
      /// Ticks is compared ordinally, and the token through the F# equivalence helper.
      /// </summary>
      [DebuggerNonUserCode()]
      public bool Equals(ConnectionMsg obj) {
        if ((this == null)) {
          return (obj == null);
        }
        else if (!(obj == null)) {
          // A mismatch in any PeerId field, including the nonce or the device Guid, makes the
          // messages unequal before ticks is examined.
          if (!this.peerId.Equals(obj.peerId)) {
            return false;
          }
          else if (!System.String.Equals(this.ticks, obj.ticks)) {
            return false;
          }
          else {
            return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpOption<string>>(this.token, obj.token);
          }
        }
        else {
          return false;
        }
      }
      
      /// <summary>
      /// Returns false for any argument that is not a ConnectionMsg; otherwise the typed Equals
      /// decides.
      /// </summary>
      [DebuggerNonUserCode()]
      public sealed override bool Equals(object obj) {
        ConnectionMsg i = (obj as ConnectionMsg);
        if (!(i == null)) {
          return this.Equals(i);
        }
        else {
          return false;
        }
      }
    }
  }
}
