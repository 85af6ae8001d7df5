/*
 * Defines immutable request records and two tag-based case types for describing transfers and path
 * operations, each with structural equality, hashing and ordering. OpRequest pairs a PathOp with a
 * position and a count. TransferRequest bundles a Guid context, a path, a DownloadType and a
 * maximum chunk size. Record ordering is lexicographic over fields in declaration order and
 * delegates to PathOp and DownloadType, which compare, hash and equate by their integer tag alone.
 * Records that are equal field by field compare as 0 and hash alike, and their text forms come
 * from F# %A structured formatting.
 */
using Microsoft.FSharp.Core;
using System;
using System.Collections;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace WelsaRen
{
    public static partial class CoreTypes
    {
        [Serializable]
        [CompilationMapping(SourceConstructFlags.RecordType)]
        public sealed partial class OpRequest : IEquatable<OpRequest>, IStructuralEquatable, IComparable<OpRequest>, IComparable, IStructuralComparable
        {
            /// <summary>
            /// Operation kind and first sort key, so every request with a lower-tag op sorts before
            /// any request with a higher-tag op.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal PathOp op;

            /// <summary>
            /// Offset of the request; CompareTo consults it only when the ops tie.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal long position;

            /// <summary>
            /// Last sort key; CompareTo reads it only when both op and position tie.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal int count;

            /// <summary>
            /// Only getters are public, so outside the assembly a request cannot change after
            /// construction; the CompilationMapping index gives the field's place in the record.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.Field, 0)]
            public PathOp Op { [DebuggerNonUserCode] get => op; }

            [CompilationMapping(SourceConstructFlags.Field, 1)]
            public long Position { [DebuggerNonUserCode] get => position; }

            [CompilationMapping(SourceConstructFlags.Field, 2)]
            public int Count { [DebuggerNonUserCode] get => count; }

            /// <summary>
            /// Stores the values as given, with no null or range checks, so negative position or
            /// count values are accepted. A null op would make CompareTo throw when it calls
            /// op.CompareTo.
            /// </summary>
            public OpRequest(PathOp op, long position, int count)
            {
                this.op = op;
                this.position = position;
                this.count = count;
            }

            public override string ToString()
            {
                // Uses F# %+A structured printing, so the text lists the record's field names and
                // values.
                return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<OpRequest, string>, Unit, string, string, OpRequest>("%+A")).Invoke(this);
            }

            /// <summary>
            /// Orders by op, then position, then count. Example: (Read,10,5) against (Read,10,7)
            /// ties on op and position, then 5 &lt; 7 gives -1. (Flush,0,0) against (Read,99,99)
            /// stops at the op and returns 1 - 0 = 1.
            /// </summary>
            [DebuggerNonUserCode]
            public int CompareTo(OpRequest obj)
            {
                // Null ordering follows the same pattern throughout this file: null sorts before
                // any instance, and two nulls are equal.
                if (this != null)
                {
                    if (obj != null)
                    {
                        // PathOp's comparison returns the raw tag difference, so this can be a
                        // value like -3 rather than -1. Callers must test only the sign.
                        int num = op.CompareTo((object)obj.op, LanguagePrimitives.GenericComparer);

                        if (num < 0)
                        {
                            return num;
                        }
                        else if (num > 0)
                        {
                            return num;
                        }

                        // Reached only when the ops tie. The generic comparer orders the two longs
                        // numerically.
                        int num2 = LanguagePrimitives.GenericComparer.Compare(position, obj.position);

                        if (num2 < 0)
                        {
                            return num2;
                        }
                        else if (num2 > 0)
                        {
                            return num2;
                        }

                        int num3 = LanguagePrimitives.GenericComparer.Compare(count, obj.count);

                        // Unlike the earlier keys, the final count result is folded to exactly -1,
                        // 0 or 1.
                        if (num3 < 0)
                        {
                            return -1;
                        }
                        else
                        {
                            return num3 <= 0 ? 0 : 1;
                        }
                    }

                    // A non-null request against a null one sorts after it.
                    return 1;
                }

                if (obj != null)
                {
                    return -1;
                }

                return 0;
            }
        }

        public sealed partial class DownloadType : IEquatable<DownloadType>, IStructuralEquatable, IComparable<DownloadType>, IComparable, IStructuralComparable
        {
            /// <summary>
            /// Formats the value with %+0.8A, a compact structured form meant for debugger display
            /// text; ToString uses the full %+A form instead.
            /// </summary>
            [SpecialName]
            [DebuggerNonUserCode]
            internal object __DebugDisplay()
            {
                return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<DownloadType, string>, Unit, string, string, string>("%+0.8A")).Invoke(this);
            }

            public override string ToString()
            {
                return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<DownloadType, string>, Unit, string, string, DownloadType>("%+A")).Invoke(this);
            }

            /// <summary>
            /// Cases carry no data, so ordering is just the tag difference: equal tags give 0, and
            /// otherwise the result's sign follows the tag order.
            /// </summary>
            [DebuggerNonUserCode]
            public int CompareTo(DownloadType obj)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        int tag = _tag;
                        int tag2 = obj._tag;

                        if (tag == tag2)
                        {
                            return 0;
                        }
                        else
                        {
                            return tag - tag2;
                        }
                    }
                    return 1;
                }
                if (obj != null)
                {
                    return -1;
                }
                return 0;
            }

            [DebuggerNonUserCode]
            public int CompareTo(object obj)
            {
                // The cast throws InvalidCastException for a non-DownloadType argument. A null
                // argument survives the cast and makes the result 1.
                return CompareTo((DownloadType)obj);
            }

            /// <summary>
            /// The comparer is never consulted, so this gives the same result as
            /// CompareTo(DownloadType).
            /// </summary>
            [DebuggerNonUserCode]
            public int CompareTo(object obj, IComparer comp)
            {
                DownloadType downloadType = (DownloadType)obj;
                if (this != null)
                {
                    if ((DownloadType)obj != null)
                    {
                        int tag = _tag;
                        int tag2 = downloadType._tag;

                        if (tag == tag2)
                        {
                            return 0;
                        }
                        else
                        {
                            return tag - tag2;
                        }
                    }
                    return 1;
                }
                if ((DownloadType)obj != null)
                {
                    return -1;
                }
                return 0;
            }

            /// <summary>
            /// The hash is the tag itself and the comparer is ignored, so equal cases always hash
            /// alike.
            /// </summary>
            [DebuggerNonUserCode]
            public int GetHashCode(IEqualityComparer comp)
            {
                if (this != null)
                {
                    return _tag;
                }
                return 0;
            }

            [DebuggerNonUserCode]
            public override sealed int GetHashCode()
            {
                return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// Unlike CompareTo(object), a non-DownloadType argument yields false here instead of
            /// throwing, because of the as-cast.
            /// </summary>
            [DebuggerNonUserCode]
            public bool Equals(object obj, IEqualityComparer comp)
            {
                if (this != null)
                {
                    DownloadType downloadType = obj as DownloadType;

                    if (downloadType != null)
                    {
                        int tag = _tag;
                        int tag2 = downloadType._tag;
                        return tag == tag2;
                    }
                    return false;
                }
                // Reached only for a null receiver; true exactly when the argument is also null.
                return !(obj != null);
            }

            [DebuggerNonUserCode]
            public bool Equals(DownloadType obj)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        int tag = _tag;
                        int tag2 = obj._tag;
                        return tag == tag2;
                    }
                    return false;
                }
                return !(obj != null);
            }

            /// <summary>
            /// The as-cast turns null and other types into false before delegating to the typed
            /// Equals.
            /// </summary>
            [DebuggerNonUserCode]
            public sealed override bool Equals(object obj)
            {
                DownloadType downloadType = obj as DownloadType;
                if (downloadType != null)
                {
                    return Equals(downloadType);
                }
                return false;
            }
        }

        /// <summary>
        /// Describes one transfer: the context Guid, the target path, the download kind and the
        /// chunk-size limit. Equality, hashing and ordering cover all four fields.
        /// </summary>
        [Serializable]
        [CompilationMapping(SourceConstructFlags.RecordType)]
        public sealed class TransferRequest : IEquatable<TransferRequest>, IStructuralEquatable, IComparable<TransferRequest>, IComparable, IStructuralComparable
        {
            /// <summary>
            /// First sort key and last field folded into the hash.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal Guid ctx;

            /// <summary>
            /// May be null. Comparison is ordinal and the hash treats null as 0, so a null path is
            /// handled without throwing.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal string path;

            /// <summary>
            /// Third sort key. A null value here makes CompareTo, GetHashCode and Equals throw,
            /// because each calls a method on it.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal DownloadType type;

            /// <summary>
            /// Not validated; zero or negative sizes are stored as given and take part in equality
            /// and ordering like any other value.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal int maxChunkSize;

            [CompilationMapping(SourceConstructFlags.Field, 0)]
            public Guid Context { [DebuggerNonUserCode] get => ctx; }

            [CompilationMapping(SourceConstructFlags.Field, 1)]
            public string Path { [DebuggerNonUserCode] get => path; }

            [CompilationMapping(SourceConstructFlags.Field, 2)]
            public DownloadType Type { [DebuggerNonUserCode] get => type; }

            [CompilationMapping(SourceConstructFlags.Field, 3)]
            public int MaxChunkSize { [DebuggerNonUserCode] get => maxChunkSize; }

            /// <summary>
            /// Stores all four arguments as given, with no null checks or range checks on the path
            /// or chunk size.
            /// </summary>
            public TransferRequest(Guid context, string path, DownloadType type, int maxChunkSize)
            {
                this.ctx = context;
                this.path = path;
                this.type = type;
                this.maxChunkSize = maxChunkSize;
            }

            public override string ToString()
            {
                return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<TransferRequest, string>, Unit, string, string, TransferRequest>("%+A")).Invoke(this);
            }

            /// <summary>
            /// Lexicographic order: ctx, then path compared ordinally (culture-insensitive), then
            /// the type's tag, then maxChunkSize. Example: two requests with the same ctx and paths
            /// "a" and "b" stop at the path step with a negative result, and the later keys are not
            /// read.
            /// </summary>
            [DebuggerNonUserCode]
            public int CompareTo(TransferRequest obj)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        // Guid ordering through the generic comparer; a non-zero result is
                        // returned unchanged.
                        int num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(LanguagePrimitives.GenericComparer, ctx, obj.ctx);
                        if (num < 0)
                        {
                            return num;
                        }
                        else if (num > 0)
                        {
                            return num;
                        }

                        // Ordinal comparison puts a null path before any non-null one, and only
                        // the sign of its result is meaningful.
                        int num2 = string.CompareOrdinal(path, obj.path);
                        if (num2 < 0)
                        {
                            return num2;
                        }
                        else if (num2 > 0)
                        {
                            return num2;
                        }

                        // Returns DownloadType's tag difference, which need not be ±1.
                        int num3 = type.CompareTo(obj.type, LanguagePrimitives.GenericComparer);
                        if (num3 < 0)
                        {
                            return num3;
                        }
                        else if (num3 > 0)
                        {
                            return num3;
                        }

                        // The final key is folded to -1, 0 or 1, as in OpRequest.
                        int num4 = LanguagePrimitives.GenericComparer.Compare(maxChunkSize, obj.maxChunkSize);
                        if (num4 < 0)
                        {
                            return -1;
                        }
                        else
                        {
                            return num4 <= 0 ? 0 : 1;
                        }
                    }
                    // A non-null request sorts after null.
                    return 1;
                }
                if (obj != null)
                {
                    return -1;
                }
                return 0;
            }

            [DebuggerNonUserCode]
            public int CompareTo(object obj)
            {
                // Throws InvalidCastException for arguments that are not TransferRequest; null is
                // passed through.
                return CompareTo((TransferRequest)obj);
            }

            /// <summary>
            /// The supplied comparer is used only for ctx and type. Path stays ordinal and
            /// maxChunkSize always uses the generic comparer, so a custom comparer cannot change
            /// those two keys.
            /// </summary>
            [DebuggerNonUserCode]
            public int CompareTo(object obj, IComparer comp)
            {
                TransferRequest transferRequest = (TransferRequest)obj;
                if (this != null)
                {
                    if ((TransferRequest)obj != null)
                    {
                        int num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, ctx, transferRequest.ctx);
                        if (num < 0)
                        {
                            return num;
                        }
                        else if (num > 0)
                        {
                            return num;
                        }

                        int num2 = string.CompareOrdinal(path, transferRequest.path);
                        if (num2 < 0)
                        {
                            return num2;
                        }
                        else if (num2 > 0)
                        {
                            return num2;
                        }

                        int num3 = type.CompareTo(transferRequest.type, comp);
                        if (num3 < 0)
                        {
                            return num3;
                        }
                        else if (num3 > 0)
                        {
                            return num3;
                        }

                        int num4 = LanguagePrimitives.GenericComparer.Compare(maxChunkSize, transferRequest.maxChunkSize);
                        if (num4 < 0)
                        {
                            return -1;
                        }
                        else
                        {
                            return num4 <= 0 ? 0 : 1;
                        }
                    }
                    return 1;
                }
                if ((TransferRequest)obj != null)
                {
                    return -1;
                }
                return 0;
            }

            /// <summary>
            /// Folds the fields in reverse declaration order (maxChunkSize, type, path, ctx). Each
            /// step sets num = -1640531527 + (field + (num &lt;&lt; 6) + (num &gt;&gt; 2)), with
            /// int arithmetic wrapping silently on overflow. Because each step mixes in the shifted
            /// previous value, swapping two field values usually changes the hash.
            /// </summary>
            [DebuggerNonUserCode]
            public int GetHashCode(IEqualityComparer comp)
            {
                if (this != null)
                {
                    int num = 0;
                    // Example: starting from num = 0 with maxChunkSize = 4, the shifts are both 0
                    // and num becomes -1640531527 + 4 = -1640531523.
                    num = -1640531527 + (maxChunkSize + ((num << 6) + (num >> 2)));
                    // The type contributes its tag, so two requests differing only in DownloadType
                    // differ at this step.
                    num = -1640531527 + (type.GetHashCode(comp) + ((num << 6) + (num >> 2)));
                    int num2 = -1640531527;
                    string str = path;
                    int num3;
                    // A null path contributes 0 instead of throwing.
                    if (str == null)
                    {
                        num3 = 0;
                    }
                    else
                    {
                        num3 = str.GetHashCode();
                    }
                    num = num2 + (num3 + ((num << 6) + (num >> 2)));
                    // ctx is hashed through the supplied comparer, matching the comparer-based
                    // equality for ctx in Equals(object, comp).
                    num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, ctx) + ((num << 6) + (num >> 2)));
                    return num;
                }
                // A null receiver hashes to 0.
                return 0;
            }

            [DebuggerNonUserCode]
            public sealed override int GetHashCode()
            {
                return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// Checks fields in declaration order and returns false at the first mismatch. ctx and
            /// type go through the supplied comparer, path uses ordinal string equality with two
            /// nulls equal, and maxChunkSize is compared with ==.
            /// </summary>
            [DebuggerNonUserCode]
            public bool Equals(object obj, IEqualityComparer comp)
            {
                if (this != null)
                {
                    TransferRequest transferRequest = obj as TransferRequest;

                    if (transferRequest != null)
                    {
                        if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, ctx, transferRequest.ctx))
                        {
                            if (string.Equals(path, transferRequest.path))
                            {
                                if (type.Equals(transferRequest.type, comp))
                                {
                                    return maxChunkSize == transferRequest.maxChunkSize;
                                }
                                return false;
                            }
                            return false;
                        }
                        return false;
                    }
                    return false;
                }
                // Reached only for a null receiver; true exactly when the argument is also null.
                return !(obj != null);
            }

            /// <summary>
            /// Same field order as the comparer overload. ctx uses F# equality, path uses ordinal
            /// string.Equals, and type goes through DownloadType.Equals(object), which as-casts and
            /// then compares tags.
            /// </summary>
            [DebuggerNonUserCode]
            public bool Equals(TransferRequest obj)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(ctx, obj.ctx))
                        {
                            if (string.Equals(path, obj.path))
                            {
                                // Throws NullReferenceException if this request's type is null.
                                if (type.Equals((object)obj.type))
                                {
                                    return maxChunkSize == obj.maxChunkSize;
                                }
                                return false;
                            }
                            return false;
                        }
                        return false;
                    }
                    return false;
                }
                // A null receiver equals only null.
                return !(obj != null);
            }

            [DebuggerNonUserCode]
            public sealed override bool Equals(object obj)
            {
                // Null and other types give false through the as-cast rather than an exception.
                TransferRequest transferRequest = obj as TransferRequest;
                if (transferRequest != null)
                {
                    return Equals(transferRequest);
                }
                return false;
            }
        }

        /// <summary>
        /// A four-case type whose identity is just the tag 0 to 3. Each case is a shared instance,
        /// so comparing, hashing and equating it never looks beyond the tag.
        /// </summary>
        [Serializable]
        [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
        [RequireQualifiedAccess]
        [DebuggerDisplay("{__DebugDisplay(),nq}")]
        [CompilationMapping(SourceConstructFlags.SumType)]
        public sealed class PathOp : IEquatable<PathOp>, IStructuralEquatable, IComparable<PathOp>, IComparable, IStructuralComparable
        {
            /// <summary>
            /// Set once in the constructor. Tags 0 to 3 map to Read, Flush, Initialized and
            /// WriteComplete, and every comparison and hash below reads only this field.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly int _tag;

            /// <summary>
            /// Four shared instances, one per case, created once when the type is initialised. The
            /// public case properties return these instead of allocating.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal static readonly PathOp _unique_Read = new PathOp(0);

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal static readonly PathOp _unique_Flush = new PathOp(1);

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal static readonly PathOp _unique_Initialized = new PathOp(2);

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal static readonly PathOp _unique_WriteComplete = new PathOp(3);

            /// <summary>
            /// Internal, so only code in this assembly can make new instances. Equality still goes
            /// by tag, so a fresh instance with tag 1 equals Flush.
            /// </summary>
            [DebuggerNonUserCode]
            internal PathOp(int _tag)
            {
                this._tag = _tag;
            }

            /// <summary>
            /// Returns the shared tag-0 instance on every call.
            /// </summary>
            [DebuggerNonUserCode]
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public static PathOp Read { [CompilationMapping(SourceConstructFlags.UnionCase, 0)] get => _unique_Read; }

            /// <summary>
            /// Each Is property tests the tag, so exactly one is true for any instance with a tag
            /// from 0 to 3.
            /// </summary>
            [DebuggerNonUserCode]
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public bool IsRead => (Tag == 0);

            [DebuggerNonUserCode]
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public static PathOp Flush { [CompilationMapping(SourceConstructFlags.UnionCase, 1)] get => _unique_Flush; }

            [DebuggerNonUserCode]
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public bool IsFlush => (Tag == 1);

            [DebuggerNonUserCode]
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public static PathOp Initialized { [CompilationMapping(SourceConstructFlags.UnionCase, 2)] get => _unique_Initialized; }

            [DebuggerNonUserCode]
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public bool IsInitialized => (Tag == 2);

            [DebuggerNonUserCode]
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public static PathOp WriteComplete { [CompilationMapping(SourceConstructFlags.UnionCase, 3)] get => _unique_WriteComplete; }

            [DebuggerNonUserCode]
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public bool IsWriteComplete => Tag == 3;

            /// <summary>
            /// Exposes the case number; the Is properties and IsRead through IsWriteComplete
            /// compare against it.
            /// </summary>
            [DebuggerNonUserCode]
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public int Tag => _tag;

            /// <summary>
            /// Called by the DebuggerDisplay attribute on this type; the nq flag keeps the debugger
            /// from wrapping the text in quotes.
            /// </summary>
            [SpecialName]
            [DebuggerNonUserCode]
            internal object __DebugDisplay()
            {
                return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<PathOp, string>, Unit, string, string, string>("%+0.8A")).Invoke(this);
            }

            public override string ToString()
            {
                // Uses %+A structured printing, so the text is the case name.
                return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<PathOp, string>, Unit, string, string, PathOp>("%+A")).Invoke(this);
            }

            /// <summary>
            /// Ordering follows the tag: Read &lt; Flush &lt; Initialized &lt; WriteComplete.
            /// Example: Read against WriteComplete returns 0 - 3 = -3, and with tags limited to 0
            /// to 3 the subtraction cannot overflow.
            /// </summary>
            [DebuggerNonUserCode]
            public int CompareTo(PathOp obj)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        int tag = _tag;
                        int tag2 = obj._tag;

                        if (tag == tag2)
                        {
                            return 0;
                        }
                        else
                        {
                            return tag - tag2;
                        }
                    }
                    return 1;
                }
                if (obj != null)
                {
                    return -1;
                }
                return 0;
            }

            [DebuggerNonUserCode]
            public int CompareTo(object obj)
            {
                // Throws InvalidCastException for arguments that are not PathOp; null is passed
                // through and makes the result 1.
                return CompareTo((PathOp)obj);
            }

            /// <summary>
            /// The comparer is ignored because cases carry no fields, so this matches
            /// CompareTo(PathOp).
            /// </summary>
            [DebuggerNonUserCode]
            public int CompareTo(object obj, IComparer comp)
            {
                PathOp pathOp = (PathOp)obj;
                if (this != null)
                {
                    if ((PathOp)obj != null)
                    {
                        int tag = _tag;
                        int tag2 = pathOp._tag;

                        if (tag == tag2)
                        {
                            return 0;
                        }
                        else
                        {
                            return tag - tag2;
                        }
                    }
                    return 1;
                }
                if ((PathOp)obj != null)
                {
                    return -1;
                }
                return 0;
            }

            /// <summary>
            /// Returns the tag unchanged, so Read hashes to 0, the same value a null receiver
            /// yields, while Flush, Initialized and WriteComplete give 1, 2 and 3.
            /// </summary>
            [DebuggerNonUserCode]
            public int GetHashCode(IEqualityComparer comp)
            {
                if (this != null)
                {
                    return _tag;
                }
                return 0;
            }

            [DebuggerNonUserCode]
            public sealed override int GetHashCode()
            {
                return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// Tags decide equality; a non-PathOp or null argument gives false.
            /// </summary>
            [DebuggerNonUserCode]
            public bool Equals(object obj, IEqualityComparer comp)
            {
                if (this != null)
                {
                    PathOp pathOp = obj as PathOp;

                    if (pathOp != null)
                    {
                        int tag = _tag;
                        int tag2 = pathOp._tag;
                        return tag == tag2;
                    }
                    return false;
                }
                // Reached only for a null receiver; true exactly when the argument is also null.
                return !(obj != null);
            }

            [DebuggerNonUserCode]
            public bool Equals(PathOp obj)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        int tag = _tag;
                        int tag2 = obj._tag;
                        return tag == tag2;
                    }
                    return false;
                }
                return !(obj != null);
            }

            /// <summary>
            /// The as-cast maps null and foreign types to false before the typed comparison.
            /// </summary>
            [DebuggerNonUserCode]
            public sealed override bool Equals(object obj)
            {
                PathOp pathOp = obj as PathOp;
                if (pathOp != null)
                {
                    return Equals(pathOp);
                }
                return false;
            }
        }
    }
}
