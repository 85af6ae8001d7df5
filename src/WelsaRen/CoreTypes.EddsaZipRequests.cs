/*
 * Defines three message types as closed case hierarchies: an Eddsa request that is either a Sign
 * job or a Verify job, each carrying a reply channel; a zip request that is either a progress
 * report (file plus percentage) or a blob of bytes; and the base of an RTC configuration message.
 * Each case is a nested subclass whose fields are set once by an internal constructor and read
 * through properties, and a debugger proxy shows those fields because the raw fields are hidden.
 * Equality and hashing look at the case first and then at the fields in declared order, with byte
 * arrays compared by content. ZipRequest has two equality rules: the comparer overload treats NaN
 * percentages as unequal, while the typed and object overloads treat two NaNs as equal.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;

namespace WelsaRen
{
    public static partial class CoreTypes
    {
        public abstract partial class EddsaRequest : global::System.IEquatable<EddsaRequest>, global::System.Collections.IStructuralEquatable
        {
            /// <summary>
            /// Anything that is not an EddsaRequest, null included, gives false. Otherwise it
            /// defers to the typed overload, so both overloads give the same answer.
            /// </summary>
            [DebuggerNonUserCode]
            public sealed override bool Equals(object obj)
            {
                EddsaRequest other = obj as EddsaRequest;

                if (other != null)
                {
                    return this.Equals(other);
                }

                return false;
            }

            /// <summary>The case, then each field in order: the byte arrays by content, the reply
            /// channels by reference.</summary>
            [DebuggerNonUserCode]
            public bool Equals(object obj, global::System.Collections.IEqualityComparer comp)
            {
                // The runtime types must match first, so a Sign never equals a Verify. The tagged
                // field arrays are then compared element by element with comp. A null obj fails
                // the pattern test and gives false.
                return obj is EddsaRequest other && other.GetType() == GetType()
                    && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, Fields(), other.Fields());
            }

            /// <summary>
            /// Runs the comparer path above with the ER comparer. No field here is a floating-point
            /// value, so ER and PER semantics give the same result for these cases.
            /// </summary>
            [DebuggerNonUserCode]
            public bool Equals(EddsaRequest obj) => Equals(obj, LanguagePrimitives.GenericEqualityERComparer);

            /// <summary>
            /// Hashes the same tagged array that Equals compares, so two requests that are equal
            /// under comp hash alike. The leading tag makes a Sign and a Verify with identical
            /// bytes hash apart.
            /// </summary>
            [DebuggerNonUserCode]
            public int GetHashCode(global::System.Collections.IEqualityComparer comp) =>
                LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, Fields());

            [DebuggerNonUserCode]
            public sealed override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);

            /// <summary>
            /// Puts the case tag (0 for Sign, 1 for Verify) first, then the fields in the order
            /// given by their CompilationMapping indexes. Any instance that is not a Sign is cast
            /// to Verify. A new array is built on every call to Equals or GetHashCode.
            /// </summary>
            private object[] Fields() => this is Sign sign
                ? new object[] { 0, sign._hash, sign._privateKey, sign._signatureChannel }
                : new object[] { 1, ((Verify)this)._signature, ((Verify)this)._hash, ((Verify)this)._publicKey, ((Verify)this)._verifiedChannel };

            /// <summary>
            /// Case 0: a signing job. Its three fields map to indexes 0, 1 and 2.
            /// </summary>
            [global::System.Serializable]
            [SpecialName]
            [DebuggerDisplay("{__DebugDisplay(),nq}"), DebuggerTypeProxy(typeof(WelsaRen.CoreTypes.EddsaRequest.SignDebugView))]
            public class Sign : EddsaRequest
            {
                /// <summary>
                /// Bytes to be signed. The caller's array is kept by reference.
                /// </summary>
                [global::System.Diagnostics.DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly byte[] _hash;

                /// <summary>
                /// Key bytes used for the signature. They are kept by reference like the hash.
                /// </summary>
                [global::System.Diagnostics.DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly byte[] _privateKey;

                /// <summary>
                /// Reply channel that the signature bytes are sent back through. It takes part in
                /// equality only by reference.
                /// </summary>
                [global::System.Diagnostics.DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly FSharpAsyncReplyChannel<byte[]> _signatureChannel;

                /// <summary>
                /// Stores the references exactly as given and copies no arrays. Later changes the
                /// caller makes to these arrays show up here and change equality and hash results.
                /// </summary>
                [DebuggerNonUserCode]
                internal Sign(byte[] _hash, byte[] _privateKey, FSharpAsyncReplyChannel<byte[]> _signatureChannel)
                {
                    this._hash = _hash;
                    this._privateKey = _privateKey;
                    this._signatureChannel = _signatureChannel;
                }

                /// <summary>
                /// Case 0, field 0. This matches the position right after the tag in Fields.
                /// </summary>
                [CompilationMapping(SourceConstructFlags.Field, 0, 0)]
                [DebuggerNonUserCode]
                public byte[] hash { [DebuggerNonUserCode] get { return _hash; } }

                [CompilationMapping(SourceConstructFlags.Field, 0, 1)]
                [DebuggerNonUserCode]
                public byte[] privateKey { [DebuggerNonUserCode] get { return _privateKey; } }

                [CompilationMapping(SourceConstructFlags.Field, 0, 2)]
                [DebuggerNonUserCode]
                public FSharpAsyncReplyChannel<byte[]> signatureChannel { [DebuggerNonUserCode] get { return _signatureChannel; } }
            }

            /// <summary>
            /// Debugger proxy for Sign. The fields carry DebuggerBrowsable Never, so these
            /// properties are what the debugger displays.
            /// </summary>
            [SpecialName]
            internal class SignDebugView
            {
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal EddsaRequest.Sign _obj;

                [DebuggerNonUserCode]
                public SignDebugView(EddsaRequest.Sign obj)
                {
                    this._obj = obj;
                }

                [CompilationMapping(SourceConstructFlags.Field, 0, 0)]
                [DebuggerNonUserCode]
                public byte[] hash { [DebuggerNonUserCode] get { return _obj._hash; } }

                [CompilationMapping(SourceConstructFlags.Field, 0, 1)]
                [DebuggerNonUserCode]
                public byte[] privateKey { [DebuggerNonUserCode] get { return _obj._privateKey; } }

                [CompilationMapping(SourceConstructFlags.Field, 0, 2)]
                [DebuggerNonUserCode]
                public FSharpAsyncReplyChannel<byte[]> signatureChannel { [DebuggerNonUserCode] get { return _obj._signatureChannel; } }
            }
            /// <summary>
            /// Case 1: a verification job. It carries four fields at indexes 0 to 3.
            /// </summary>
            [global::System.Serializable]
            [SpecialName]
            [DebuggerDisplay("{__DebugDisplay(),nq}"), DebuggerTypeProxy(typeof(WelsaRen.CoreTypes.EddsaRequest.VerifyDebugView))]
            public class Verify : EddsaRequest
            {
                /// <summary>
                /// Signature bytes to be checked. They are kept by reference.
                /// </summary>
                [global::System.Diagnostics.DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly byte[] _signature;

                /// <summary>
                /// Bytes the signature is checked against.
                /// </summary>
                [global::System.Diagnostics.DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly byte[] _hash;

                /// <summary>
                /// Key bytes used for the check.
                /// </summary>
                [global::System.Diagnostics.DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly byte[] _publicKey;

                /// <summary>
                /// Reply channel that carries the true or false verdict back.
                /// </summary>
                [global::System.Diagnostics.DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly FSharpAsyncReplyChannel<bool> _verifiedChannel;

                /// <summary>
                /// Assigns the references without copying, in the same order as Fields lists them
                /// after tag 1.
                /// </summary>
                [DebuggerNonUserCode]
                internal Verify(byte[] _signature, byte[] _hash, byte[] _publicKey, FSharpAsyncReplyChannel<bool> _verifiedChannel)
                {
                    this._signature = _signature;
                    this._hash = _hash;
                    this._publicKey = _publicKey;
                    this._verifiedChannel = _verifiedChannel;
                }

                /// <summary>
                /// Case 1, field 0. The second number in each mapping here is the field's position
                /// in the Verify case.
                /// </summary>
                [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
                [DebuggerNonUserCode]
                public byte[] signature { [DebuggerNonUserCode] get { return _signature; } }

                [CompilationMapping(SourceConstructFlags.Field, 1, 1)]
                [DebuggerNonUserCode]
                public byte[] hash { [DebuggerNonUserCode] get { return _hash; } }

                [CompilationMapping(SourceConstructFlags.Field, 1, 2)]
                [DebuggerNonUserCode]
                public byte[] publicKey { [DebuggerNonUserCode] get { return _publicKey; } }

                [CompilationMapping(SourceConstructFlags.Field, 1, 3)]
                [DebuggerNonUserCode]
                public FSharpAsyncReplyChannel<bool> verifiedChannel { [DebuggerNonUserCode] get { return _verifiedChannel; } }
            }

            /// <summary>
            /// Debugger proxy for Verify. It reads the hidden fields directly from the wrapped
            /// instance.
            /// </summary>
            [SpecialName]
            internal class VerifyDebugView
            {
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal EddsaRequest.Verify _obj;

                [DebuggerNonUserCode]
                public VerifyDebugView(EddsaRequest.Verify obj)
                {
                    this._obj = obj;
                }

                [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
                [DebuggerNonUserCode]
                public byte[] signature { [DebuggerNonUserCode] get { return _obj._signature; } }

                [CompilationMapping(SourceConstructFlags.Field, 1, 1)]
                [DebuggerNonUserCode]
                public byte[] hash { [DebuggerNonUserCode] get { return _obj._hash; } }

                [CompilationMapping(SourceConstructFlags.Field, 1, 2)]
                [DebuggerNonUserCode]
                public byte[] publicKey { [DebuggerNonUserCode] get { return _obj._publicKey; } }

                [CompilationMapping(SourceConstructFlags.Field, 1, 3)]
                [DebuggerNonUserCode]
                public FSharpAsyncReplyChannel<bool> verifiedChannel { [DebuggerNonUserCode] get { return _obj._verifiedChannel; } }
            }
        }

        /// <summary>
        /// Zip messages as two cases. Because the constructor is internal, code outside this
        /// assembly cannot add more cases.
        /// </summary>
        [global::System.Serializable]
        [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
        [DebuggerDisplay("{__DebugDisplay(),nq}")]
        [CompilationMapping(SourceConstructFlags.SumType)]
        public abstract class ZipRequest : global::System.IEquatable<ZipRequest>, global::System.Collections.IStructuralEquatable, global::System.IComparable<ZipRequest>, global::System.IComparable, global::System.Collections.IStructuralComparable
        {
            /// <summary>
            /// Kept internal so that only the nested case classes can derive from ZipRequest.
            /// </summary>
            [DebuggerNonUserCode]
            internal ZipRequest()
            {

            }

            /// <summary>
            /// Builds case 0. Since the ZipProgress constructor is internal, this is the only
            /// public way to create one.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
            public static ZipRequest NewZipProgress(string _file, double _percent)
            {
                return new ZipRequest.ZipProgress(_file, _percent);
            }
            /// <summary>
            /// A type test that matches Tag == 0 for the two cases defined here.
            /// </summary>
            [DebuggerNonUserCode]
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public bool IsZipProgress
            {
                [DebuggerNonUserCode]
                get
                {
                    return this is ZipRequest.ZipProgress;
                }
            }

            /// <summary>
            /// Builds case 1 and wraps the array as given, without copying it.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
            public static ZipRequest NewZipBlob(byte[] item)
            {
                return new ZipRequest.ZipBlob(item);
            }
            [DebuggerNonUserCode]
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public bool IsZipBlob
            {
                [DebuggerNonUserCode]
                get
                {
                    return this is ZipRequest.ZipBlob;
                }
            }

            /// <summary>
            /// Only the ZipBlob type is tested, so any instance that is not a ZipBlob reports 0.
            /// Equals uses this same 0/1 mapping.
            /// </summary>
            [DebuggerNonUserCode]
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public int Tag
            {
                [DebuggerNonUserCode]
                get
                {
                    int result;

                    ZipRequest x = this;

                    if (x is ZipRequest.ZipBlob)
                    {
                        result = 1;
                    }
                    else
                    {
                        result = 0;
                    }

                    return result;
                }
            }

            /// <summary>
            /// Backs the DebuggerDisplay attribute. The nq specifier drops the quotes around the
            /// string it returns.
            /// </summary>
            [SpecialName]
            [DebuggerNonUserCode]
            internal object __DebugDisplay()
            {
                return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<ZipRequest, string>>(new PrintfFormat<FSharpFunc<ZipRequest, string>, Unit, string, string, string>("%+0.8A")).Invoke(this);
            }

            /// <summary>
            /// Formats the case and its fields with F# structured %A printing.
            /// </summary>
            public override string ToString()
            {
                return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<ZipRequest, string>>(new PrintfFormat<FSharpFunc<ZipRequest, string>, Unit, string, string, ZipRequest>("%+A")).Invoke(this);
            }

            /// <summary>
            /// For a non-null receiver, ordering is left to CoreTypes.CompareUnions. In the null
            /// branch, a null receiver sorts before any non-null argument and ties with null.
            /// </summary>
            [DebuggerNonUserCode]
            public int CompareTo(ZipRequest obj)
            {
                if (this != null)
                {
                    return CoreTypes.CompareUnions(this, obj, null);
                }
                else
                {
                    if (obj != null)
                    {
                        return -1;
                    }
                    else
                    {
                        return 0;
                    }
                }
            }

            /// <summary>
            /// The cast throws InvalidCastException for a non-null argument that is not a
            /// ZipRequest. A null argument passes through as null.
            /// </summary>
            [DebuggerNonUserCode]
            public int CompareTo(object obj)
            {
                return this.CompareTo((ZipRequest)obj);
            }

            /// <summary>
            /// Applies the same cast rule as above. Both the raw obj and the cast value are handed
            /// to CompareUnions together with comp.
            /// </summary>
            [DebuggerNonUserCode]
            public int CompareTo(object obj, global::System.Collections.IComparer comp)
            {
                ZipRequest other = (ZipRequest)obj;

                if (this != null)
                {
                    return CoreTypes.CompareUnions(comp, this, obj, other, null);
                }
                else
                {
                    if ((ZipRequest)obj != null)
                    {
                        return -1;
                    }
                    else
                    {
                        return 0;
                    }
                }
            }
            /// <summary>
            /// Starts from the case tag and mixes in each field with a constant, left and right
            /// shifts and addition. Equal values therefore give equal hashes, and the two cases
            /// give different hashes when their field hashes coincide.
            /// </summary>
            [DebuggerNonUserCode]
            public int GetHashCode(global::System.Collections.IEqualityComparer comp)
            {
                if (this != null)
                {
                    int tag = 0;

                    if (this is ZipRequest.ZipProgress)
                    {
                        ZipRequest.ZipProgress progress = (ZipRequest.ZipProgress)this;

                        tag = 0;

                        // With tag 0 both shift terms are 0, so after this step tag = -1640531527
                        // + hash(percent). The int additions can overflow.
                        tag = ((((((-1640531527 + LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<double>(comp, progress._percent)) + ((tag << 6))) + ((tag >> 2))))));

                        // Mixes the previous value into the file hash: tag = -1640531527 + (tag <<
                        // 6) + (tag >> 2) + fileHash. A null file contributes 0.
                        tag = (-1640531527 + (((((((tag << 6)) + ((tag >> 2)))) + ((progress._file == null) ? (0) : (progress._file.GetHashCode()))))));

                        return tag;
                    }
                    else
                    {
                        ZipRequest.ZipBlob blob = (ZipRequest.ZipBlob)this;

                        tag = 1;

                        // With tag 1, (1 << 6) is 64 and (1 >> 2) is 0, so the result is
                        // -1640531527 + hash(item) + 64. The array is hashed by its content
                        // through comp.
                        tag = ((((((-1640531527 + LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<byte[]>(comp, blob.item)) + ((tag << 6))) + ((tag >> 2))))));

                        return tag;
                    }
                }
                else
                {
                    // Only reached when the receiver is null, which gives the same hash as a null
                    // value.
                    return 0;
                }
            }

            [DebuggerNonUserCode]
            public sealed override int GetHashCode()
            {
                return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// Equality under a caller-supplied comparer. Percentages are compared with ==, so NaN
            /// never equals NaN and 0.0 equals -0.0. comp is used only for the blob bytes.
            /// </summary>
            [DebuggerNonUserCode]
            public bool Equals(object obj, global::System.Collections.IEqualityComparer comp)
            {
                if (this != null)
                {
                    ZipRequest other = obj as ZipRequest;

                    if (other != null)
                    {
                        // The case tags come from the same mapping as Tag. Different cases return
                        // false before any field is read.
                        int thisTag = (!(this is ZipRequest.ZipBlob)) ? (0) : (1);
                        int otherTag = (!(other is ZipRequest.ZipBlob)) ? (0) : (1);
                        if (thisTag == otherTag)
                        {
                            if (this is ZipRequest.ZipProgress)
                            {
                                ZipRequest.ZipProgress thisProgress = (ZipRequest.ZipProgress)this;

                                ZipRequest.ZipProgress otherProgress = (ZipRequest.ZipProgress)other;

                                // string.Equals compares ordinally and accepts null, so two
                                // progress reports whose files are both null count as equal here.
                                return string.Equals(thisProgress._file, otherProgress._file) && (thisProgress._percent == otherProgress._percent);
                            }
                            else
                            {
                                ZipRequest.ZipBlob thisBlob = (ZipRequest.ZipBlob)this;

                                ZipRequest.ZipBlob otherBlob = (ZipRequest.ZipBlob)other;

                                // Compares the byte arrays element by element with comp, rather
                                // than by reference.
                                return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<byte[]>(comp, thisBlob.item, otherBlob.item);
                            }
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    // With a null receiver, the result is true only when obj is null as well.
                    return obj == null;
                }
            }

            /// <summary>
            /// The typed overload, which the object overload also uses. Here two NaN percentages
            /// compare equal, which keeps Equals consistent with hashing and with use as a
            /// dictionary key.
            /// </summary>
            [DebuggerNonUserCode]
            public bool Equals(ZipRequest obj)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        int thisTag = (!(this is ZipRequest.ZipBlob)) ? (0) : (1);
                        int otherTag = (!(obj is ZipRequest.ZipBlob)) ? (0) : (1);
                        if (thisTag == otherTag)
                        {
                            if (this is ZipRequest.ZipProgress)
                            {
                                ZipRequest.ZipProgress thisProgress = (ZipRequest.ZipProgress)this;

                                ZipRequest.ZipProgress otherProgress = (ZipRequest.ZipProgress)obj;

                                // x != x is true only for NaN, so the second clause accepts a pair
                                // where both percentages are NaN. Example: percents NaN and NaN
                                // with the same file gives true, while NaN and 50.0 gives false.
                                return string.Equals(thisProgress._file, otherProgress._file) && (thisProgress._percent == otherProgress._percent || (thisProgress._percent != thisProgress._percent && otherProgress._percent != otherProgress._percent));
                            }
                            else
                            {
                                ZipRequest.ZipBlob thisBlob = (ZipRequest.ZipBlob)this;

                                ZipRequest.ZipBlob otherBlob = (ZipRequest.ZipBlob)obj;

                                // ER comparison of the two arrays: their lengths and every byte
                                // must match.
                                return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<byte[]>(thisBlob.item, otherBlob.item);
                            }
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return obj == null;
                }
            }

            /// <summary>
            /// Any argument that is not a ZipRequest, null included, gives false. Otherwise the
            /// ER-style typed overload decides.
            /// </summary>
            [DebuggerNonUserCode]
            public sealed override bool Equals(object obj)
            {
                ZipRequest other = obj as ZipRequest;

                if (other != null)
                {
                    return this.Equals(other);
                }

                return false;
            }

            /// <summary>
            /// Case 0: a progress report for one file.
            /// </summary>
            [global::System.Serializable]
            [SpecialName]
            [DebuggerDisplay("{__DebugDisplay(),nq}"), DebuggerTypeProxy(typeof(WelsaRen.CoreTypes.ZipRequest.ZipProgressDebugView))]
            public class ZipProgress : ZipRequest
            {
                /// <summary>
                /// File name for the report. It may be null, and equality and hashing both allow
                /// that.
                /// </summary>
                [global::System.Diagnostics.DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly string _file;

                /// <summary>
                /// Progress value. No range is enforced, so any double, including NaN, is stored as
                /// given.
                /// </summary>
                [global::System.Diagnostics.DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly double _percent;

                /// <summary>
                /// Stores both values unchanged. Callers go through NewZipProgress.
                /// </summary>
                [DebuggerNonUserCode]
                internal ZipProgress(string _file, double _percent)
                {
                    this._file = _file;
                    this._percent = _percent;
                }

                [CompilationMapping(SourceConstructFlags.Field, 0, 0)]
                [DebuggerNonUserCode]
                public string file { [DebuggerNonUserCode] get { return _file; } }

                [CompilationMapping(SourceConstructFlags.Field, 0, 1)]
                [DebuggerNonUserCode]
                public double percent { [DebuggerNonUserCode] get { return _percent; } }
            }

            /// <summary>
            /// Debugger proxy that exposes the hidden file and percent fields.
            /// </summary>
            [SpecialName]
            internal class ZipProgressDebugView
            {
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal ZipRequest.ZipProgress _obj;

                [DebuggerNonUserCode]
                public ZipProgressDebugView(ZipRequest.ZipProgress obj)
                {
                    this._obj = obj;
                }

                [CompilationMapping(SourceConstructFlags.Field, 0, 0)]
                [DebuggerNonUserCode]
                public string file { [DebuggerNonUserCode] get { return _obj._file; } }

                [CompilationMapping(SourceConstructFlags.Field, 0, 1)]
                [DebuggerNonUserCode]
                public double percent { [DebuggerNonUserCode] get { return _obj._percent; } }
            }
            /// <summary>
            /// Case 1: a block of bytes.
            /// </summary>
            [global::System.Serializable]
            [SpecialName]
            [DebuggerDisplay("{__DebugDisplay(),nq}"), DebuggerTypeProxy(typeof(WelsaRen.CoreTypes.ZipRequest.ZipBlobDebugView))]
            public class ZipBlob : ZipRequest
            {
                /// <summary>
                /// Payload array, kept by reference. Its content decides equality and the hash.
                /// </summary>
                [global::System.Diagnostics.DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly byte[] item;

                [DebuggerNonUserCode]
                internal ZipBlob(byte[] item)
                {
                    this.item = item;
                }

                /// <summary>
                /// Returns the stored array itself, so a caller can change the contents and thereby
                /// change this value's equality and hash.
                /// </summary>
                [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
                [DebuggerNonUserCode]
                public byte[] Item { [DebuggerNonUserCode] get { return this.item; } }
            }

            /// <summary>
            /// Debugger proxy that exposes the hidden payload.
            /// </summary>
            [SpecialName]
            internal class ZipBlobDebugView
            {
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal ZipRequest.ZipBlob _obj;

                [DebuggerNonUserCode]
                public ZipBlobDebugView(ZipRequest.ZipBlob obj)
                {
                    this._obj = obj;
                }

                [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
                [DebuggerNonUserCode]
                public byte[] Item { [DebuggerNonUserCode] get { return this._obj.item; } }
            }
        }

        [global::System.Serializable]
        [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
        [DebuggerDisplay("{__DebugDisplay(),nq}")]
        [CompilationMapping(SourceConstructFlags.SumType)]
        public abstract partial class RTCConfigMsg : global::System.IEquatable<RTCConfigMsg>, global::System.Collections.IStructuralEquatable
        {
            /// <summary>
            /// Kept internal so that only nested case classes in this assembly can derive from
            /// RTCConfigMsg.
            /// </summary>
            [DebuggerNonUserCode]
            internal RTCConfigMsg()
            {

            }
        }
    }
}
