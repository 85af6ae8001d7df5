/*
 * Holds key pairs, peer identities and connection messages as F# record types inside the Client
 * module, each set once through its constructor and read through getter-only properties.
 * StringKeyPair keeps keys as text, and its ToKeyPair decodes both strings with
 * Security.FromURIBase64 into a KeyPair that carries bytes and text side by side. ConnectionMsg
 * wraps a PeerId together with a ticks string and an optional token. Every type gets structural
 * equality, ordering and hashing over all of its fields. Comparisons walk the fields in
 * declaration order and stop at the first nonzero result, while hashes fold the fields in reverse
 * order. ConnectionMsg's equality, ordering and hashing reach into PeerId's own implementations
 * for its first field.
 */
namespace Shared {
  using Microsoft.FSharp.Core;
  
  
  /// <summary>
  /// The Module flag on CompilationMapping makes F# code see Client as a module, so the record
  /// types below are reached as Client.KeyPair and so on. The static class itself holds no state.
  /// </summary>
  [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Module)]
  public static class Client {
    /// <summary>
    /// A key pair comprising private and public keys.
    ///Byte[]: actual key
    ///string: bytes converted to string
    /// </summary>
    [global::System.Serializable(), global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.RecordType)]
    public sealed class KeyPair : global::System.IEquatable<global::Shared.Client.KeyPair>, global::System.Collections.IStructuralEquatable, global::System.IComparable<global::Shared.Client.KeyPair>, global::System.IComparable, global::System.Collections.IStructuralComparable {
      /// <summary>
      /// Backing store for Private, hidden from the debugger so that only the property shows. The
      /// field is internal and not readonly, but within this file only the constructor writes it,
      /// so a KeyPair keeps the array reference it was built with.
      /// </summary>
      [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      internal byte[] privateKey;
      
      /// <summary>
      /// Text form kept beside the bytes. Nothing here checks that it matches privateKey, so both
      /// values are exactly what the caller passed.
      /// </summary>
      [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      internal string privateKeyStr;
      
      /// <summary>
      /// Raw public key bytes. This field is third in comparison order but second in the hash fold,
      /// because the hash walks the fields backwards.
      /// </summary>
      [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      internal byte[] publicKey;
      
      [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      internal string publicKeyStr;
      
      /// <summary>
      /// Field index 0 in CompilationMapping fixes this property's place in the record for F#
      /// reflection and for the %+A printout. The getter hands back the stored array itself, so
      /// changing its contents changes what Equals, CompareTo and GetHashCode see for this KeyPair.
      /// </summary>
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute(), global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 0)]
      public byte[] Private {
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        get {
          return this.privateKey;
        }
      }
      
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute(), global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 1)]
      public string PrivateStr {
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        get {
          return this.privateKeyStr;
        }
      }
      
      /// <summary>
      /// Same rule as Private: the stored array is returned directly, and edits to its elements
      /// show in this record's equality and hash.
      /// </summary>
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute(), global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 2)]
      public byte[] Public {
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        get {
          return this.publicKey;
        }
      }
      
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute(), global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 3)]
      public string PublicStr {
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        get {
          return this.publicKeyStr;
        }
      }
      
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
      public KeyPair(byte[] @private, string privateStr, byte[] @public, string publicStr) {
        this.privateKey = @private;
        this.privateKeyStr = privateStr;
        this.publicKey = @public;
        this.publicKeyStr = publicStr;
      }
      
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
      public override string ToString() {
        // %+A is F# structured formatting. It prints the record with field names and values, so
        // the result includes the bytes and the text of both keys.
        return global::Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString<global::Microsoft.FSharp.Core.FSharpFunc<global::Shared.Client.KeyPair, string>>(new global::Microsoft.FSharp.Core.PrintfFormat<global::Microsoft.FSharp.Core.FSharpFunc<global::Shared.Client.KeyPair, string>, global::Microsoft.FSharp.Core.Unit, string, string, global::Shared.Client.KeyPair>("%+A")).Invoke(this);
      }
      
      /// <summary>
      /// Orders by privateKey, then privateKeyStr, then publicKey, then publicKeyStr, and returns
      /// the first nonzero result. A null argument sorts before any instance, so this returns 1 for
      /// it.
      /// </summary>
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
      public int CompareTo(global::Shared.Client.KeyPair obj) {
        if ((object)this == null) {
          if ((object)obj == null) {
            return 0;
          }
          else {
            return -1;
          }
        }
        else {
          if ((object)obj == null) {
            return 1;
          }
          else {
            // Byte arrays go through the F# generic comparer, which compares arrays structurally
            // rather than by reference: first by length, then element by element. A 2-byte key
            // therefore sorts before any 3-byte key, whatever their contents.
            int num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<byte[]>(LanguagePrimitives.GenericComparer, this.privateKey, obj.privateKey);
            if (num < 0) {
              return num;
            }
            else {
              if (num > 0) {
                return num;
              }
              else {
                // CompareOrdinal compares UTF-16 code units and may return any negative or
                // positive number, not just -1 or 1, so only the sign of num1 is meaningful.
                // Uppercase sorts before lowercase: "Z" (90) comes before "a" (97).
                int num1 = global::System.String.CompareOrdinal(this.privateKeyStr, obj.privateKeyStr);
                if (num1 < 0) {
                  return num1;
                }
                else {
                  if (num1 > 0) {
                    return num1;
                  }
                  else {
                    int num2 = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<byte[]>(LanguagePrimitives.GenericComparer, this.publicKey, obj.publicKey);
                    if (num2 < 0) {
                      return num2;
                    }
                    else {
                      if (num2 > 0) {
                        return num2;
                      }
                      else {
                        return global::System.String.CompareOrdinal(this.publicKeyStr, obj.publicKeyStr);
                      }
                    }
                  }
                }
              }
            }
          }
        }
      }
      
      /// <summary>
      /// Casts and defers to the typed overload. An object of another type throws
      /// InvalidCastException, while null casts to null and yields 1.
      /// </summary>
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
      public int CompareTo(object obj) {
        return this.CompareTo((global::Shared.Client.KeyPair)obj);
      }
      
      /// <summary>
      /// Uses the same field order as the typed CompareTo, but both byte arrays are compared with
      /// the supplied comp instead of the F# default comparer. The strings stay ordinal whatever
      /// comp is.
      /// </summary>
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
      public int CompareTo(object obj, global::System.Collections.IComparer comp) {
        if ((object)this == null) {
          if ((object)((global::Shared.Client.KeyPair)obj) == null) {
            return 0;
          }
          else {
            return -1;
          }
        }
        else {
          // A non-KeyPair obj throws InvalidCastException at this cast instead of producing a
          // result.
          global::Shared.Client.KeyPair other = (global::Shared.Client.KeyPair)obj;
          if ((object)other == null) {
            return 1;
          }
          else {
            int num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<byte[]>(comp, this.privateKey, other.privateKey);
            if (num < 0) {
              return num;
            }
            else {
              if (num > 0) {
                return num;
              }
              else {
                int num1 = global::System.String.CompareOrdinal(this.privateKeyStr, other.privateKeyStr);
                if (num1 < 0) {
                  return num1;
                }
                else {
                  if (num1 > 0) {
                    return num1;
                  }
                  else {
                    int num2 = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<byte[]>(comp, this.publicKey, other.publicKey);
                    if (num2 < 0) {
                      return num2;
                    }
                    else {
                      if (num2 > 0) {
                        return num2;
                      }
                      else {
                        return global::System.String.CompareOrdinal(this.publicKeyStr, other.publicKeyStr);
                      }
                    }
                  }
                }
              }
            }
          }
        }
      }
      
      /// <summary>
      /// Folds the fields in reverse declaration order: publicKeyStr, publicKey, privateKeyStr,
      /// privateKey. Each step adds the constant -1640531527, the field's hash and
      /// (num&lt;&lt;6)+(num&gt;&gt;2) of the running value. Under C#'s default unchecked
      /// arithmetic, overflow wraps instead of throwing.
      /// </summary>
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
      public int GetHashCode(global::System.Collections.IEqualityComparer comp) {
        if ((object)this == null) {
          return 0;
        }
        else {
          // Worked step: if num were 4, (4<<6)+(4>>2) is 256+1 = 257, and that is added to the
          // next field's hash and the constant. The shift pair spreads earlier fields across the
          // bits of later ones.
          int num = 0;
          string s = this.publicKeyStr;
          int num1 = -1640531527;
          int num2;
          // Null strings contribute 0. Non-null strings use string.GetHashCode, which on .NET Core
          // is randomized per process, so these hash codes must not be stored or compared across
          // processes.
          if ((object)s == null) {
            num2 = 0;
          }
          else {
            num2 = s.GetHashCode();
          }
          num = num1+(num2+((num<<6)+(num>>2)));
          // The byte array is hashed through comp. With the F# generic equality comparer this
          // hashes contents, so equal arrays at different references hash alike, which matches
          // Equals.
          num = -1640531527+(LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<byte[]>(comp, this.publicKey)+((num<<6)+(num>>2)));
          string s1 = this.privateKeyStr;
          int num3 = -1640531527;
          int num4;
          if ((object)s1 == null) {
            num4 = 0;
          }
          else {
            num4 = s1.GetHashCode();
          }
          num = num3+(num4+((num<<6)+(num>>2)));
          num = -1640531527+(LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<byte[]>(comp, this.privateKey)+((num<<6)+(num>>2)));
          return num;
        }
      }
      
      /// <summary>
      /// Passes the F# generic equality comparer so the plain hash agrees with the plain Equals,
      /// which compares arrays by content. This lets a KeyPair act as a dictionary key by value.
      /// </summary>
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
      public override int GetHashCode() {
        return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
      }
      
      /// <summary>
      /// Structural equality under a caller-supplied comparer. Fields are checked in declaration
      /// order and the check stops at the first difference. Arrays go through comp, while strings
      /// use ordinal String.Equals, where two nulls count as equal.
      /// </summary>
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
      public bool Equals(object obj, global::System.Collections.IEqualityComparer comp) {
        if ((object)this == null) {
          return obj == null;
        }
        else {
          // The as cast yields null for any non-KeyPair obj, which falls through to the final
          // false instead of throwing, unlike CompareTo(object).
          global::Shared.Client.KeyPair objTyped = obj as global::Shared.Client.KeyPair;
          if ((object)objTyped != null) {
            if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<byte[]>(comp, this.privateKey, objTyped.privateKey)) {
              if (global::System.String.Equals(this.privateKeyStr, objTyped.privateKeyStr)) {
                if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<byte[]>(comp, this.publicKey, objTyped.publicKey)) {
                  return global::System.String.Equals(this.publicKeyStr, objTyped.publicKeyStr);
                }
                else {
                  return false;
                }
              }
              else {
                return false;
              }
            }
            else {
              return false;
            }
          }
          else {
            return false;
          }
        }
      }
      
      /// <summary>
      /// Makes the same field checks as the comparer overload, but the byte arrays use F#
      /// equivalence-relation equality, which compares contents. Two distinct arrays holding {1,2}
      /// and {1,2} count as equal here.
      /// </summary>
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
      public bool Equals(global::Shared.Client.KeyPair obj) {
        if ((object)this == null) {
          return (object)obj == null;
        }
        else {
          if ((object)obj != null) {
            if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<byte[]>(this.privateKey, obj.privateKey)) {
              if (global::System.String.Equals(this.privateKeyStr, obj.privateKeyStr)) {
                if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<byte[]>(this.publicKey, obj.publicKey)) {
                  return global::System.String.Equals(this.publicKeyStr, obj.publicKeyStr);
                }
                else {
                  return false;
                }
              }
              else {
                return false;
              }
            }
            else {
              return false;
            }
          }
          else {
            return false;
          }
        }
      }
      
      /// <summary>
      /// Routes through the typed Equals using an as cast, so null or any non-KeyPair argument
      /// returns false.
      /// </summary>
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
      public override bool Equals(object obj) {
        return this.Equals(obj as global::Shared.Client.KeyPair);
      }
    }
    
    /// <summary>
    /// String representation of a KeyPair
    /// </summary>
    [global::System.Serializable(), global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.RecordType)]
    public sealed class StringKeyPair : global::System.IEquatable<global::Shared.Client.StringKeyPair>, global::System.Collections.IStructuralEquatable, global::System.IComparable<global::Shared.Client.StringKeyPair>, global::System.IComparable, global::System.Collections.IStructuralComparable {
      /// <summary>
      /// Private key text. ToKeyPair passes it to Security.FromURIBase64 and copies it unchanged
      /// into the KeyPair it builds.
      /// </summary>
      [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      internal string privateKeyStr;
      
      /// <summary>
      /// Public key text; second in ordering, first in the hash fold.
      /// </summary>
      [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      internal string publicKeyStr;
      
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute(), global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 0)]
      public string PrivateStr {
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        get {
          return this.privateKeyStr;
        }
      }
      
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute(), global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 1)]
      public string PublicStr {
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        get {
          return this.publicKeyStr;
        }
      }
      
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
      public StringKeyPair(string privateStr, string publicStr) {
        this.privateKeyStr = privateStr;
        this.publicKeyStr = publicStr;
      }
      
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
      public override string ToString() {
        // Prints both key strings with their field names through F# %+A formatting.
        return global::Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString<global::Microsoft.FSharp.Core.FSharpFunc<global::Shared.Client.StringKeyPair, string>>(new global::Microsoft.FSharp.Core.PrintfFormat<global::Microsoft.FSharp.Core.FSharpFunc<global::Shared.Client.StringKeyPair, string>, global::Microsoft.FSharp.Core.Unit, string, string, global::Shared.Client.StringKeyPair>("%+A")).Invoke(this);
      }
      
      /// <summary>
      /// Orders ordinally by privateKeyStr, then by publicKeyStr. A null argument returns 1. If
      /// privateKeyStr is "a" against "b", the result is decided without looking at publicKeyStr.
      /// </summary>
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
      public int CompareTo(global::Shared.Client.StringKeyPair obj) {
        if ((object)this == null) {
          if ((object)obj == null) {
            return 0;
          }
          else {
            return -1;
          }
        }
        else {
          if ((object)obj == null) {
            return 1;
          }
          else {
            int num = global::System.String.CompareOrdinal(this.privateKeyStr, obj.privateKeyStr);
            if (num < 0) {
              return num;
            }
            else {
              if (num > 0) {
                return num;
              }
              else {
                return global::System.String.CompareOrdinal(this.publicKeyStr, obj.publicKeyStr);
              }
            }
          }
        }
      }
      
      /// <summary>
      /// Casts to StringKeyPair. Another type throws InvalidCastException, and null returns 1.
      /// </summary>
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
      public int CompareTo(object obj) {
        return this.CompareTo((global::Shared.Client.StringKeyPair)obj);
      }
      
      /// <summary>
      /// comp is not consulted in this overload. Both fields are strings compared ordinally, so the
      /// result matches the typed CompareTo.
      /// </summary>
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
      public int CompareTo(object obj, global::System.Collections.IComparer comp) {
        if ((object)this == null) {
          if ((object)((global::Shared.Client.StringKeyPair)obj) == null) {
            return 0;
          }
          else {
            return -1;
          }
        }
        else {
          global::Shared.Client.StringKeyPair other = (global::Shared.Client.StringKeyPair)obj;
          if ((object)other == null) {
            return 1;
          }
          else {
            int num = global::System.String.CompareOrdinal(this.privateKeyStr, other.privateKeyStr);
            if (num < 0) {
              return num;
            }
            else {
              if (num > 0) {
                return num;
              }
              else {
                return global::System.String.CompareOrdinal(this.publicKeyStr, other.publicKeyStr);
              }
            }
          }
        }
      }
      
      /// <summary>
      /// Folds publicKeyStr, then privateKeyStr, using the same mixing step as KeyPair, and comp
      /// plays no part. With both strings null and C = -1640531527, the first step gives C and the
      /// second gives C + (C&lt;&lt;6) + (C&gt;&gt;2), wrapping on overflow.
      /// </summary>
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
      public int GetHashCode(global::System.Collections.IEqualityComparer comp) {
        if ((object)this == null) {
          return 0;
        }
        else {
          int num = 0;
          string s = this.publicKeyStr;
          int num1 = -1640531527;
          int num2;
          if ((object)s == null) {
            num2 = 0;
          }
          else {
            num2 = s.GetHashCode();
          }
          num = num1+(num2+((num<<6)+(num>>2)));
          string s1 = this.privateKeyStr;
          int num3 = -1640531527;
          int num4;
          if ((object)s1 == null) {
            num4 = 0;
          }
          else {
            num4 = s1.GetHashCode();
          }
          num = num3+(num4+((num<<6)+(num>>2)));
          return num;
        }
      }
      
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
      public override int GetHashCode() {
        // Uses the F# generic equality comparer, which keeps this consistent with Equals; both
        // compare or hash the two strings without looking at comp.
        return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
      }
      
      /// <summary>
      /// Returns true only when obj is a StringKeyPair whose two strings match this one's
      /// ordinally. A null obj or one of another type gives false.
      /// </summary>
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
      public bool Equals(object obj, global::System.Collections.IEqualityComparer comp) {
        if ((object)this == null) {
          return obj == null;
        }
        else {
          global::Shared.Client.StringKeyPair objTyped = obj as global::Shared.Client.StringKeyPair;
          if ((object)objTyped != null) {
            if (global::System.String.Equals(this.privateKeyStr, objTyped.privateKeyStr)) {
              return global::System.String.Equals(this.publicKeyStr, objTyped.publicKeyStr);
            }
            else {
              return false;
            }
          }
          else {
            return false;
          }
        }
      }
      
      /// <summary>
      /// Decode from base64url to bytes.
      /// </summary>
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
      public global::Shared.Client.KeyPair ToKeyPair() {
        // FromURIBase64 returns an option. When it is None, DefaultValue on the next line
        // substitutes an empty array, so the failure is not reported to the caller.
        FSharpOption<byte[]> private_ = global::Shared.Security.FromURIBase64(this.privateKeyStr);
        // Array.Empty returns a shared zero-length instance. A KeyPair built from text that did
        // not decode therefore holds zero bytes next to a non-empty PrivateStr.
        byte[] priv = OptionModule.DefaultValue<byte[]>(global::System.Array.Empty<byte>(), private_);
        // The original text, not a re-encoding of the decoded bytes, goes into the KeyPair.
        // PrivateStr therefore matches this record's PrivateStr even when decoding returned None.
        string privateStr = this.privateKeyStr;
        FSharpOption<byte[]> public_ = global::Shared.Security.FromURIBase64(this.publicKeyStr);
        // The public key is handled the same way: a None result becomes the shared empty array.
        byte[] pubKey = OptionModule.DefaultValue<byte[]>(global::System.Array.Empty<byte>(), public_);
        string publicStr = this.publicKeyStr;
        // Argument order is private bytes, private text, public bytes, public text, which matches
        // KeyPair's constructor.
        return new global::Shared.Client.KeyPair(priv, privateStr, pubKey, publicStr);
      }
      
      /// <summary>
      /// Typed equality: an ordinal match of privateKeyStr, then of publicKeyStr. A null argument
      /// gives false, and two null fields count as equal.
      /// </summary>
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
      public bool Equals(global::Shared.Client.StringKeyPair obj) {
        if ((object)this == null) {
          return (object)obj == null;
        }
        else {
          if ((object)obj != null) {
            if (global::System.String.Equals(this.privateKeyStr, obj.privateKeyStr)) {
              return global::System.String.Equals(this.publicKeyStr, obj.publicKeyStr);
            }
            else {
              return false;
            }
          }
          else {
            return false;
          }
        }
      }
      
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
      public override bool Equals(object obj) {
        // Non-StringKeyPair arguments become null through as and return false.
        return this.Equals(obj as global::Shared.Client.StringKeyPair);
      }
    }
    
    /// <summary>
    /// Peer Id, which is an identifier and the magic for authentication.
    /// </summary>
    [global::System.Serializable(), global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.RecordType)]
    public sealed class PeerId : global::System.IEquatable<global::Shared.Client.PeerId>, global::System.Collections.IStructuralEquatable, global::System.IComparable<global::Shared.Client.PeerId>, global::System.IComparable, global::System.Collections.IStructuralComparable {
      /// <summary>
      /// Identifier text: the first key in ordering and equality, and the last field folded into
      /// the hash.
      /// </summary>
      [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      internal string id;
      
      /// <summary>
      /// Second ordering key. The F# generic comparer compares it through Guid's own CompareTo,
      /// since Guid implements IComparable.
      /// </summary>
      [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      internal global::System.Guid nonce;
      
      /// <summary>
      /// F# represents None as null, so code outside F# should read this through FSharpOption
      /// helpers; reading .Value on a None deviceId throws NullReferenceException.
      /// </summary>
      [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      internal FSharpOption<global::System.Guid> deviceId;
      
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute(), global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 0)]
      public string Id {
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        get {
          return this.id;
        }
      }
      
      /// <summary>
      /// Session nonce.
      /// </summary>
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute(), global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 1)]
      public global::System.Guid Nonce {
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        get {
          return this.nonce;
        }
      }
      
      /// <summary>
      /// Device Id for reclaiming an identity in order to continue an interrupted session.
      /// </summary>
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute(), global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 2)]
      public FSharpOption<global::System.Guid> DeviceId {
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        get {
          return this.deviceId;
        }
      }
      
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
      public PeerId(string id, global::System.Guid nonce, FSharpOption<global::System.Guid> deviceId) {
        this.id = id;
        this.nonce = nonce;
        this.deviceId = deviceId;
      }
      
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
      public override string ToString() {
        // %+A output shows Id, Nonce and DeviceId with their names, with DeviceId printed as None
        // or as Some with its value.
        return global::Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString<global::Microsoft.FSharp.Core.FSharpFunc<global::Shared.Client.PeerId, string>>(new global::Microsoft.FSharp.Core.PrintfFormat<global::Microsoft.FSharp.Core.FSharpFunc<global::Shared.Client.PeerId, string>, global::Microsoft.FSharp.Core.Unit, string, string, global::Shared.Client.PeerId>("%+A")).Invoke(this);
      }
      
      /// <summary>
      /// Orders by id ordinally, then by nonce, then by deviceId, where None sorts before any Some.
      /// Of two peers with equal id and nonce, the one without a device id comes first.
      /// </summary>
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
      public int CompareTo(global::Shared.Client.PeerId obj) {
        if ((object)this == null) {
          if ((object)obj == null) {
            return 0;
          }
          else {
            return -1;
          }
        }
        else {
          if ((object)obj == null) {
            return 1;
          }
          else {
            int num = global::System.String.CompareOrdinal(this.id, obj.id);
            if (num < 0) {
              return num;
            }
            else {
              if (num > 0) {
                return num;
              }
              else {
                int num1 = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<global::System.Guid>(LanguagePrimitives.GenericComparer, this.nonce, obj.nonce);
                if (num1 < 0) {
                  return num1;
                }
                else {
                  if (num1 > 0) {
                    return num1;
                  }
                  else {
                    return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpOption<global::System.Guid>>(LanguagePrimitives.GenericComparer, this.deviceId, obj.deviceId);
                  }
                }
              }
            }
          }
        }
      }
      
      /// <summary>
      /// Casts to PeerId. Another type throws InvalidCastException, and null returns 1.
      /// </summary>
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
      public int CompareTo(object obj) {
        return this.CompareTo((global::Shared.Client.PeerId)obj);
      }
      
      /// <summary>
      /// Same order as the typed overload, but nonce and deviceId go through comp. id is always
      /// compared ordinally.
      /// </summary>
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
      public int CompareTo(object obj, global::System.Collections.IComparer comp) {
        if ((object)this == null) {
          if ((object)((global::Shared.Client.PeerId)obj) == null) {
            return 0;
          }
          else {
            return -1;
          }
        }
        else {
          global::Shared.Client.PeerId other = (global::Shared.Client.PeerId)obj;
          if ((object)other == null) {
            return 1;
          }
          else {
            int num = global::System.String.CompareOrdinal(this.id, other.id);
            if (num < 0) {
              return num;
            }
            else {
              if (num > 0) {
                return num;
              }
              else {
                int num1 = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<global::System.Guid>(comp, this.nonce, other.nonce);
                if (num1 < 0) {
                  return num1;
                }
                else {
                  if (num1 > 0) {
                    return num1;
                  }
                  else {
                    return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpOption<global::System.Guid>>(comp, this.deviceId, other.deviceId);
                  }
                }
              }
            }
          }
        }
      }
      
      /// <summary>
      /// Folds deviceId, then nonce, then id, the reverse of comparison order, with the same
      /// constant and (num&lt;&lt;6)+(num&gt;&gt;2) mixing used by the key pair records.
      /// </summary>
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
      public int GetHashCode(global::System.Collections.IEqualityComparer comp) {
        if ((object)this == null) {
          return 0;
        }
        else {
          int num = 0;
          // A None deviceId is null, and the F# generic hash gives null 0. Peers without a device
          // id therefore differ in hash only through nonce and id.
          num = -1640531527+(LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharpOption<global::System.Guid>>(comp, this.deviceId)+((num<<6)+(num>>2)));
          num = -1640531527+(LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<global::System.Guid>(comp, this.nonce)+((num<<6)+(num>>2)));
          string s = this.id;
          int num1 = -1640531527;
          int num2;
          if ((object)s == null) {
            num2 = 0;
          }
          else {
            num2 = s.GetHashCode();
          }
          num = num1+(num2+((num<<6)+(num>>2)));
          return num;
        }
      }
      
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
      public override int GetHashCode() {
        // Uses the F# generic equality comparer, matching the typed Equals so that equal PeerIds
        // produce equal hashes.
        return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
      }
      
      /// <summary>
      /// Checks id ordinally, then nonce and deviceId through comp, stopping at the first mismatch.
      /// Null or an object of another type gives false.
      /// </summary>
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
      public bool Equals(object obj, global::System.Collections.IEqualityComparer comp) {
        if ((object)this == null) {
          return obj == null;
        }
        else {
          global::Shared.Client.PeerId objTyped = obj as global::Shared.Client.PeerId;
          if ((object)objTyped != null) {
            if (global::System.String.Equals(this.id, objTyped.id)) {
              if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<global::System.Guid>(comp, this.nonce, objTyped.nonce)) {
                return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<FSharpOption<global::System.Guid>>(comp, this.deviceId, objTyped.deviceId);
              }
              else {
                return false;
              }
            }
            else {
              return false;
            }
          }
          else {
            return false;
          }
        }
      }
      
      /// <summary>
      /// Typed equality with F# equivalence-relation semantics for nonce and deviceId. Some g
      /// equals Some g when the Guids match, and None equals only None.
      /// </summary>
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
      public bool Equals(global::Shared.Client.PeerId obj) {
        if ((object)this == null) {
          return (object)obj == null;
        }
        else {
          if ((object)obj != null) {
            if (global::System.String.Equals(this.id, obj.id)) {
              if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<global::System.Guid>(this.nonce, obj.nonce)) {
                return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpOption<global::System.Guid>>(this.deviceId, obj.deviceId);
              }
              else {
                return false;
              }
            }
            else {
              return false;
            }
          }
          else {
            return false;
          }
        }
      }
      
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
      public override bool Equals(object obj) {
        // An as cast turns non-PeerId arguments into null, which the typed Equals answers with
        // false.
        return this.Equals(obj as global::Shared.Client.PeerId);
      }
    }
    
    /// <summary>
    /// Connection message for peer to send on connection.
    /// PeerId: peer identifier and initiation "magic" for authentication.
    /// Ticks: Datetime encoded as integer, defaulting to zero.
    /// Token: captcha completion token.
    /// </summary>
    [global::System.Serializable(), global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.RecordType)]
    public sealed class ConnectionMsg : global::System.IEquatable<global::Shared.Client.ConnectionMsg>, global::System.Collections.IStructuralEquatable, global::System.IComparable<global::Shared.Client.ConnectionMsg>, global::System.IComparable, global::System.Collections.IStructuralComparable {
      /// <summary>
      /// Nested PeerId record. ConnectionMsg's equality, ordering and hashing defer to PeerId's own
      /// implementations for this field.
      /// </summary>
      [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      internal global::Shared.Client.PeerId peerId;
      
      /// <summary>
      /// Ticks are kept as text, so ordering compares characters rather than numeric values.
      /// </summary>
      [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      internal string ticks;
      
      /// <summary>
      /// Optional token. None is null, sorts before any Some and hashes to 0.
      /// </summary>
      [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      internal FSharpOption<string> token;
      
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute(), global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 0)]
      public global::Shared.Client.PeerId PeerId {
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        get {
          return this.peerId;
        }
      }
      
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute(), global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 1)]
      public string Ticks {
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        get {
          return this.ticks;
        }
      }
      
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute(), global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 2)]
      public FSharpOption<string> Token {
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        get {
          return this.token;
        }
      }
      
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
      public ConnectionMsg(global::Shared.Client.PeerId peerId, string ticks, FSharpOption<string> token) {
        this.peerId = peerId;
        this.ticks = ticks;
        this.token = token;
      }
      
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
      public override string ToString() {
        // %+A prints the nested PeerId's fields inside this record's output, along with Ticks and
        // Token.
        return global::Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString<global::Microsoft.FSharp.Core.FSharpFunc<global::Shared.Client.ConnectionMsg, string>>(new global::Microsoft.FSharp.Core.PrintfFormat<global::Microsoft.FSharp.Core.FSharpFunc<global::Shared.Client.ConnectionMsg, string>, global::Microsoft.FSharp.Core.Unit, string, string, global::Shared.Client.ConnectionMsg>("%+A")).Invoke(this);
      }
      
      /// <summary>
      /// Orders by peerId through the generic comparer, which reaches PeerId's own field-by-field
      /// comparison. Ties go to ticks, compared ordinally, and then to token.
      /// </summary>
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
      public int CompareTo(global::Shared.Client.ConnectionMsg obj) {
        if ((object)this == null) {
          if ((object)obj == null) {
            return 0;
          }
          else {
            return -1;
          }
        }
        else {
          if ((object)obj == null) {
            return 1;
          }
          else {
            int num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<global::Shared.Client.PeerId>(LanguagePrimitives.GenericComparer, this.peerId, obj.peerId);
            if (num < 0) {
              return num;
            }
            else {
              if (num > 0) {
                return num;
              }
              else {
                // Ticks compare as strings. In "10" against "9", '1' (49) meets '9' (57) first, so
                // "10" sorts before "9" despite its larger value. Only digit strings of equal
                // length come out in numeric order.
                int num1 = global::System.String.CompareOrdinal(this.ticks, obj.ticks);
                if (num1 < 0) {
                  return num1;
                }
                else {
                  if (num1 > 0) {
                    return num1;
                  }
                  else {
                    // Token options order None before Some. Two Some values compare their strings
                    // ordinally through the generic comparer.
                    return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpOption<string>>(LanguagePrimitives.GenericComparer, this.token, obj.token);
                  }
                }
              }
            }
          }
        }
      }
      
      /// <summary>
      /// Casts to ConnectionMsg. Another type throws InvalidCastException, and null returns 1.
      /// </summary>
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
      public int CompareTo(object obj) {
        return this.CompareTo((global::Shared.Client.ConnectionMsg)obj);
      }
      
      /// <summary>
      /// comp is passed down to the peerId and token comparisons, while ticks stays ordinal.
      /// </summary>
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
      public int CompareTo(object obj, global::System.Collections.IComparer comp) {
        if ((object)this == null) {
          if ((object)((global::Shared.Client.ConnectionMsg)obj) == null) {
            return 0;
          }
          else {
            return -1;
          }
        }
        else {
          global::Shared.Client.ConnectionMsg other = (global::Shared.Client.ConnectionMsg)obj;
          if ((object)other == null) {
            return 1;
          }
          else {
            int num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<global::Shared.Client.PeerId>(comp, this.peerId, other.peerId);
            if (num < 0) {
              return num;
            }
            else {
              if (num > 0) {
                return num;
              }
              else {
                int num1 = global::System.String.CompareOrdinal(this.ticks, other.ticks);
                if (num1 < 0) {
                  return num1;
                }
                else {
                  if (num1 > 0) {
                    return num1;
                  }
                  else {
                    return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpOption<string>>(comp, this.token, other.token);
                  }
                }
              }
            }
          }
        }
      }
      
      /// <summary>
      /// Folds token, then ticks, then peerId, the reverse of comparison order. The peerId
      /// contribution comes from PeerId's GetHashCode(comp), reached through the F# generic hash.
      /// </summary>
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
      public int GetHashCode(global::System.Collections.IEqualityComparer comp) {
        if ((object)this == null) {
          return 0;
        }
        else {
          int num = 0;
          num = -1640531527+(LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharpOption<string>>(comp, this.token)+((num<<6)+(num>>2)));
          string s = this.ticks;
          int num1 = -1640531527;
          int num2;
          if ((object)s == null) {
            num2 = 0;
          }
          else {
            num2 = s.GetHashCode();
          }
          num = num1+(num2+((num<<6)+(num>>2)));
          num = -1640531527+(global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<global::Shared.Client.PeerId>(comp, this.peerId)+((num<<6)+(num>>2)));
          return num;
        }
      }
      
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
      public override int GetHashCode() {
        // Uses the F# generic equality comparer, so the nested PeerId is hashed by value and
        // matches the typed Equals.
        return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
      }
      
      /// <summary>
      /// Calls peerId.Equals(object, comp) directly, so PeerId's structural equality decides the
      /// first field. Ticks then compare ordinally, and token goes through comp.
      /// </summary>
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
      public bool Equals(object obj, global::System.Collections.IEqualityComparer comp) {
        if ((object)this == null) {
          return obj == null;
        }
        else {
          global::Shared.Client.ConnectionMsg objTyped = obj as global::Shared.Client.ConnectionMsg;
          if ((object)objTyped != null) {
            if (this.peerId.Equals((object)objTyped.peerId, comp)) {
              if (global::System.String.Equals(this.ticks, objTyped.ticks)) {
                return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<FSharpOption<string>>(comp, this.token, objTyped.token);
              }
              else {
                return false;
              }
            }
            else {
              return false;
            }
          }
          else {
            return false;
          }
        }
      }
      
      /// <summary>
      /// The typed path uses PeerId.Equals(PeerId), comparing the nested fields with
      /// equivalence-relation semantics, and then checks ticks and token.
      /// </summary>
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
      public bool Equals(global::Shared.Client.ConnectionMsg obj) {
        if ((object)this == null) {
          return (object)obj == null;
        }
        else {
          if ((object)obj != null) {
            if (this.peerId.Equals(obj.peerId)) {
              if (global::System.String.Equals(this.ticks, obj.ticks)) {
                return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpOption<string>>(this.token, obj.token);
              }
              else {
                return false;
              }
            }
            else {
              return false;
            }
          }
          else {
            return false;
          }
        }
      }
      
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
      public override bool Equals(object obj) {
        // Non-ConnectionMsg arguments become null through as and return false.
        return this.Equals(obj as global::Shared.Client.ConnectionMsg);
      }
    }
  }
}
