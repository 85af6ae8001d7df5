/*
 * Two closed sets of cases, built on the F# core library, for reporting download state. Progress
 * has three cases: not loaded (tag 0), loading with a double value (tag 1) and complete (tag 2).
 * DownloadStoppedType has two cases: failed with an Exception (tag 0) and cancelled (tag 1). Every
 * equality, hashing and ordering member works the same way: it finds each side's case tag with
 * type tests, compares the tags, and looks at the payload only when both sides are the carrying
 * case. Cases without data are reached through static properties that hand back one stored
 * instance, so callers test cases with the Is properties or Tag rather than by reference.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.FSharp.Core;

namespace WelsaRen
{
    public static partial class CoreTypes
    {
        public abstract partial class Progress : IEquatable<Progress>, IStructuralEquatable, IComparable<Progress>, IComparable, IStructuralComparable
        {
            /// <summary>
            /// The only public way to build a Loading case, because the Loading constructor is
            /// internal; the double is stored as given, with no range check.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
            public static Progress NewLoading(double item)
            {
                return new Progress.Loading(item);
            }

            /// <summary>
            /// Case tests here use runtime type checks, so any _NotLoaded instance counts, not just
            /// one shared value.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            [DebuggerNonUserCode]
            public bool IsNotLoaded
            {
                [DebuggerNonUserCode] get
                {
                    return this is Progress._NotLoaded;
                }
            }

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            [DebuggerNonUserCode]
            public bool IsLoading
            {
                [DebuggerNonUserCode]
                get
                {
                    return this is Progress.Loading;
                }
            }

            /// <summary>
            /// No allocation happens here; every call returns whatever object _unique_Complete
            /// holds.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            [DebuggerNonUserCode]
            public static Progress Complete
            {
                [CompilationMapping(SourceConstructFlags.UnionCase, 2)] get
                {
                    return _unique_Complete;
                }
            }

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            [DebuggerNonUserCode]
            public bool IsComplete
            {
                [DebuggerNonUserCode]
                get
                {
                    return this is Progress._Complete;
                }
            }

            /// <summary>
            /// Tag gives the case's position in the declared order: NotLoaded 0, Loading 1,
            /// Complete 2. CompareTo and GetHashCode rely on this same numbering.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            [DebuggerNonUserCode]
            public int Tag
            {
                [DebuggerNonUserCode]
                get
                {
                    int obj;
                    // Complete is tested first and anything that is neither Complete nor Loading
                    // falls to 0, so NotLoaded needs no test of its own.
                    if (this is Progress._Complete)
                    {
                        obj = 2;
                    }
                    else if (this is Progress.Loading)
                    {
                        obj = 1;
                    }
                    else
                    {
                        obj = 0;
                    }
                    return obj;
                }
            }

            /// <summary>
            /// The DebuggerDisplay attributes on the case classes call this method by name, so
            /// renaming it breaks the debugger view.
            /// </summary>
            [SpecialName]
            [DebuggerNonUserCode]
            internal object __DebugDisplay()
            {
                // Uses the F# structured "%A" formatter with a width and precision bound so
                // debugger tooltips stay short.
                return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<Progress, string>>(new PrintfFormat<FSharpFunc<Progress, string>, Unit, string, string, string>("%+0.8A")).Invoke(this);
            }

            public override string ToString()
            {
                // Prints the value with F# structured formatting, for example the case name
                // followed by its payload for Loading, and just the case name for the other two.
                return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<Progress, string>>(new PrintfFormat<FSharpFunc<Progress, string>, Unit, string, string, Progress>("%+A")).Invoke(this);
            }

            /// <summary>
            /// Orders first by case tag and then, for two Loading values, by their doubles. For
            /// example, NotLoaded &lt; Loading(0.3) &lt; Loading(0.7) &lt; Complete.
            /// </summary>
            [DebuggerNonUserCode]
            public int CompareTo(Progress obj)
            {
                int result;
                // When the receiver is null, two nulls compare equal and a null sorts before any
                // value.
                if (this != null)
                {
                    if (obj != null)
                    {
                        Progress progress = this;
                        int num;
                        // The same tag mapping as the Tag property, written out inline so two
                        // plain ints are compared.
                        if (progress is Progress._Complete)
                        {
                            num = 2;
                        }
                        else if (progress is Progress.Loading)
                        {
                            num = 1;
                        }
                        else
                        {
                            num = 0;
                        }
                        Progress progress2 = obj;
                        int num2;
                        if (progress2 is Progress._Complete)
                        {
                            num2 = 2;
                        }
                        else if (progress2 is Progress.Loading)
                        {
                            num2 = 1;
                        }
                        else
                        {
                            num2 = 0;
                        }
                        // Only when both sides are the same case does the payload matter.
                        // NotLoaded and Complete carry nothing, so two of either are equal.
                        if (num == num2)
                        {
                            progress = this;
                            if (progress is Progress.Loading)
                            {
                                Progress.Loading loading = (Progress.Loading)this;
                                Progress.Loading loading2 = (Progress.Loading)obj;
                                IComparer genericComparer = LanguagePrimitives.GenericComparer;
                                double item = loading.item;
                                double item2 = loading2.item;
                                // Ordinary less-than and greater-than settle every pair of
                                // numbers. Control passes them only when the two are equal or at
                                // least one is NaN.
                                if (item < item2)
                                {
                                    return -1;
                                }
                                if (item > item2)
                                {
                                    return 1;
                                }
                                // Equal doubles give 0. Only a NaN on either side reaches the F#
                                // generic comparer for a result.
                                return item != item2 ? LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<double>(genericComparer, item, item2) : 0;
                            }
                            result = 0;
                        }
                        else
                        {
                            // A tag difference, not a fixed -1 or 1: Complete against NotLoaded
                            // gives 2 - 0 = 2, and Loading against Complete gives 1 - 2 = -1.
                            // Callers should test only the sign.
                            result = num - num2;
                        }
                    }
                    else
                    {
                        // A non-null value always sorts after null.
                        result = 1;
                    }
                }
                else
                {
                    result = (obj == null) ? 0 : (-1);
                }
                return result;
            }

            [DebuggerNonUserCode]
            public int CompareTo(object obj)
            {
                // The cast throws InvalidCastException for any non-Progress argument. A null
                // argument passes the cast and so compares as greater than this value.
                return this.CompareTo((Progress)obj);
            }

            [DebuggerNonUserCode]
            public int CompareTo(object obj, IComparer comp)
            {
                // The structural form used through IStructuralComparable. The cast has the same
                // rules as the nongeneric CompareTo.
                Progress other = (Progress)obj;
                int result;
                if (this != null)
                {
                    if (other != null)
                    {
                        // Reads Tag instead of inlining the type tests, so the tag ordering
                        // matches the other CompareTo exactly.
                        int num = this.Tag;
                        int num2 = other.Tag;
                        if (num == num2)
                        {
                            if (this is Progress.Loading)
                            {
                                double item = ((Progress.Loading)this).item;
                                double item2 = ((Progress.Loading)other).item;
                                if (item < item2)
                                {
                                    return -1;
                                }
                                if (item > item2)
                                {
                                    return 1;
                                }
                                // The supplied comparer is consulted only when neither operator
                                // ordered the doubles, that is, when a NaN is involved.
                                return item != item2 ? LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<double>(comp, item, item2) : 0;
                            }
                            result = 0;
                        }
                        else
                        {
                            // The same signed tag difference as in CompareTo(Progress), so both
                            // overloads agree when the cases differ.
                            result = num - num2;
                        }
                    }
                    else
                    {
                        result = 1;
                    }
                }
                else
                {
                    result = (other == null) ? 0 : (-1);
                }
                return result;
            }

            /// <summary>
            /// Loading mixes its double's hash into a constant. The dataless cases hash to their
            /// tag, so NotLoaded gives 0 and Complete gives 2.
            /// </summary>
            [DebuggerNonUserCode]
            public int GetHashCode(IEqualityComparer comp)
            {
                int result;
                if (this != null)
                {
                    int num = 0;
                    if (this is Progress.Loading)
                    {
                        Progress.Loading loading = (Progress.Loading)this;
                        num = 1;
                        // Worked: num starts at 1, so (1 << 6) + (1 >> 2) = 64, and the result is
                        // -1640531527 + itemHash + 64, computed with int wraparound.
                        num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<double>(comp, loading.item) + ((num << 6) + (num >> 2)));
                        result = num;
                    }
                    else
                    {
                        // Only NotLoaded or Complete can arrive here, so the Loading branch of
                        // this mapping is never taken.
                        Progress progress = this;
                        int num2;
                        if (progress is Progress._Complete)
                        {
                            num2 = 2;
                        }
                        else if (progress is Progress.Loading)
                        {
                            num2 = 1;
                        }
                        else
                        {
                            num2 = 0;
                        }
                        result = num2;
                    }
                }
                else
                {
                    // A null receiver hashes to 0.
                    result = 0;
                }
                return result;
            }

            [DebuggerNonUserCode]
            public sealed override int GetHashCode()
            {
                // Hashes the value with F#'s generic equality comparer, so it agrees with
                // Equals(object, IEqualityComparer) given that same comparer.
                return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// Structural equality used through IStructuralEquatable. A null or non-Progress
            /// argument gives false.
            /// </summary>
            [DebuggerNonUserCode]
            public bool Equals(object obj, IEqualityComparer comp)
            {
                bool result;
                if (this != null)
                {
                    // The "as" cast turns a wrong type into null, so it takes the same false
                    // branch as a null argument.
                    Progress progress = obj as Progress;
                    if (progress != null)
                    {
                        int num;
                        if (this is Progress._Complete)
                        {
                            num = 2;
                        }
                        else if (this is Progress.Loading)
                        {
                            num = 1;
                        }
                        else
                        {
                            num = 0;
                        }
                        int num2;
                        if (progress is Progress._Complete)
                        {
                            num2 = 2;
                        }
                        else if (progress is Progress.Loading)
                        {
                            num2 = 1;
                        }
                        else
                        {
                            num2 = 0;
                        }
                        // Different cases are never equal. The same dataless case is always equal.
                        if (num == num2)
                        {
                            if (this is Progress.Loading)
                            {
                                Progress.Loading loading = (Progress.Loading)this;
                                Progress.Loading loading2 = (Progress.Loading)progress;
                                // Plain == on the doubles, so here two Loading(NaN) values are not
                                // equal. Equals(Progress) below counts them as equal.
                                return loading.item == loading2.item;
                            }
                            result = true;
                        }
                        else
                        {
                            result = false;
                        }
                    }
                    else
                    {
                        result = false;
                    }
                }
                else
                {
                    result = (obj == null);
                }
                return result;
            }

            /// <summary>
            /// Typed equality behind IEquatable. It matches the structural form except for NaN,
            /// where it treats matching NaN payloads as equal.
            /// </summary>
            [DebuggerNonUserCode]
            public bool Equals(Progress obj)
            {
                bool result;
                if (this != null)
                {
                    if (obj != null)
                    {
                        Progress progress = this;
                        int num;
                        if (progress is Progress._Complete)
                        {
                            num = 2;
                        }
                        else if (progress is Progress.Loading)
                        {
                            num = 1;
                        }
                        else
                        {
                            num = 0;
                        }
                        Progress progress2 = obj;
                        int num2;
                        if (progress2 is Progress._Complete)
                        {
                            num2 = 2;
                        }
                        else if (progress2 is Progress.Loading)
                        {
                            num2 = 1;
                        }
                        else
                        {
                            num2 = 0;
                        }
                        if (num == num2)
                        {
                            if (this is Progress.Loading)
                            {
                                Progress.Loading loading = (Progress.Loading)this;
                                Progress.Loading loading2 = (Progress.Loading)obj;
                                double item = loading.item;
                                double item2 = loading2.item;
                                // The second part is true only when both doubles are NaN, because
                                // NaN is the one value not equal to itself. So Loading(NaN) equals
                                // Loading(NaN), while Loading(NaN) against Loading(0.5) is false.
                                return item == item2 || (item != item && item2 != item2);
                            }
                            result = true;
                        }
                        else
                        {
                            result = false;
                        }
                    }
                    else
                    {
                        // A null argument never equals a non-null receiver.
                        result = false;
                    }
                }
                else
                {
                    result = (obj == null);
                }
                return result;
            }

            /// <summary>
            /// Sealed, so subclasses cannot change equality. It forwards to the typed Equals, so it
            /// keeps the NaN-equal rule.
            /// </summary>
            [DebuggerNonUserCode]
            public sealed override bool Equals(object obj)
            {
                Progress progress = obj as Progress;
                // Null or any non-Progress object yields false before the typed comparison runs.
                return progress != null && this.Equals(progress);
            }

            /// <summary>
            /// Data-free case with tag 0. It is internal, so outside code tests for it with
            /// IsNotLoaded or Tag.
            /// </summary>
            [Serializable]
            [SpecialName]
            [DebuggerDisplay("{__DebugDisplay(),nq}")]
            [DebuggerTypeProxy(typeof(Progress.NotLoadedDebugView))]
            internal class _NotLoaded : Progress
            {
                [DebuggerNonUserCode]
                internal _NotLoaded()
                {
                }
            }

            /// <summary>
            /// The one public case class, so outside code can cast to it and read Item, but only
            /// NewLoading can build it.
            /// </summary>
            [Serializable]
            [SpecialName]
            [DebuggerDisplay("{__DebugDisplay(),nq}")]
            [DebuggerTypeProxy(typeof(Progress.LoadingDebugView))]
            public class Loading : Progress
            {
                /// <summary>
                /// Hidden from the debugger because the proxy and the Item property expose the same
                /// value.
                /// </summary>
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly double item;

                [DebuggerNonUserCode]
                internal Loading(double item)
                {
                    this.item = item;
                }

                [DebuggerNonUserCode]
                [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
                public double Item
                {
                    [DebuggerNonUserCode]
                    get
                    {
                        return this.item;
                    }
                }
            }

            /// <summary>
            /// Data-free case with tag 2, reached through the static Complete property.
            /// </summary>
            [Serializable]
            [SpecialName]
            [DebuggerDisplay("{__DebugDisplay(),nq}")]
            [DebuggerTypeProxy(typeof(Progress.CompleteDebugView))]
            internal class _Complete : Progress
            {
                [DebuggerNonUserCode]
                internal _Complete()
                {
                }
            }

            /// <summary>
            /// Debugger proxy for NotLoaded. It exposes no members, so the debugger shows no fields
            /// for this case.
            /// </summary>
            [SpecialName]
            internal class NotLoadedDebugView
            {
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal Progress._NotLoaded _obj;

                [DebuggerNonUserCode]
                public NotLoadedDebugView(Progress._NotLoaded obj)
                {
                    this._obj = obj;
                }
            }

            /// <summary>
            /// Debugger proxy for Loading that shows only the Item value.
            /// </summary>
            [SpecialName]
            internal class LoadingDebugView
            {
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal Progress.Loading _obj;

                [DebuggerNonUserCode]
                public LoadingDebugView(Progress.Loading obj)
                {
                    this._obj = obj;
                }

                /// <summary>
                /// Reads the internal field directly from the wrapped case.
                /// </summary>
                [DebuggerNonUserCode]
                [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
                public double Item
                {
                    [DebuggerNonUserCode]
                    get
                    {
                        return this._obj.item;
                    }
                }
            }

            /// <summary>
            /// Debugger proxy for Complete. Like the NotLoaded proxy, it exposes nothing.
            /// </summary>
            [SpecialName]
            internal class CompleteDebugView
            {
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal Progress._Complete _obj;

                [DebuggerNonUserCode]
                public CompleteDebugView(Progress._Complete obj)
                {
                    this._obj = obj;
                }
            }
        }

        /// <summary>
        /// Records why a download stopped: Failed holds the exception and Cancelled holds nothing.
        /// It supports equality and hashing but no ordering. RequireQualifiedAccess means F#
        /// callers must write the type name before each case.
        /// </summary>
        [Serializable]
        [StructLayout(global::System.Runtime.InteropServices.LayoutKind.Auto, CharSet = global::System.Runtime.InteropServices.CharSet.Auto)]
        [RequireQualifiedAccess]
        [DebuggerDisplay("{__DebugDisplay(),nq}")]
        [CompilationMapping(SourceConstructFlags.SumType)]
        public abstract class DownloadStoppedType : IEquatable<DownloadStoppedType>, IStructuralEquatable
        {
            /// <summary>
            /// The internal constructor keeps the set of cases closed to Failed and _Cancelled
            /// outside this assembly.
            /// </summary>
            [DebuggerNonUserCode]
            internal DownloadStoppedType()
            {
            }

            /// <summary>
            /// Built once when the type initializes. The Cancelled property hands out this same
            /// object on every call.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal static readonly DownloadStoppedType _unique_Cancelled = new _Cancelled();

            /// <summary>
            /// Stores the exception as given. No null check is made.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
            public static DownloadStoppedType NewFailed(Exception item)
            {
                return new DownloadStoppedType.Failed(item);
            }

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            [DebuggerNonUserCode]
            public bool IsFailed
            {
                [DebuggerNonUserCode]
                get
                {
                    return this is DownloadStoppedType.Failed;
                }
            }

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            [DebuggerNonUserCode]
            public static DownloadStoppedType Cancelled
            {
                [CompilationMapping(SourceConstructFlags.UnionCase, 1)] get
                {
                    return _unique_Cancelled;
                }
            }

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            [DebuggerNonUserCode]
            public bool IsCancelled
            {
                [DebuggerNonUserCode]
                get
                {
                    return this is DownloadStoppedType._Cancelled;
                }
            }

            /// <summary>
            /// Failed is 0 and Cancelled is 1. Anything that is not _Cancelled is treated as
            /// Failed.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            [DebuggerNonUserCode]
            public int Tag
            {
                [DebuggerNonUserCode]
                get
                {
                    int obj;
                    // Only the cancelled case is tested by type, which works because there are
                    // just two cases.
                    if (this is DownloadStoppedType._Cancelled)
                    {
                        obj = 1;
                    }
                    else
                    {
                        obj = 0;
                    }
                    return obj;
                }
            }

            /// <summary>
            /// Same role as Progress.__DebugDisplay: the DebuggerDisplay attributes call it by
            /// name.
            /// </summary>
            [SpecialName]
            [DebuggerNonUserCode]
            internal object __DebugDisplay()
            {
                return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<DownloadStoppedType, string>>(new PrintfFormat<FSharpFunc<DownloadStoppedType, string>, Unit, string, string, string>("%+0.8A")).Invoke(this);
            }

            /// <summary>
            /// Prints the value with F# structured formatting, which for Failed includes the
            /// exception's text.
            /// </summary>
            public override string ToString()
            {
                return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<DownloadStoppedType, string>>(new PrintfFormat<FSharpFunc<DownloadStoppedType, string>, Unit, string, string, DownloadStoppedType>("%+A")).Invoke(this);
            }

            /// <summary>
            /// Failed hashes its exception through the comparer. Cancelled hashes to its tag, 1.
            /// </summary>
            [DebuggerNonUserCode]
            public int GetHashCode(IEqualityComparer comp)
            {
                int result;
                if (this != null)
                {
                    int num = 0;
                    if (this is DownloadStoppedType.Failed)
                    {
                        DownloadStoppedType.Failed failed = (DownloadStoppedType.Failed)this;
                        num = 0;
                        // num is 0 here, so the shift term is 0 and the result is -1640531527 plus
                        // the exception's hash, with int wraparound.
                        num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Exception>(comp, failed.item) + ((num << 6) + (num >> 2)));
                        result = num;
                    }
                    else
                    {
                        // Only Cancelled reaches this branch, so the result here is always 1.
                        DownloadStoppedType downloadStoppedType = this;
                        int num2;
                        if (downloadStoppedType is DownloadStoppedType._Cancelled)
                        {
                            num2 = 1;
                        }
                        else
                        {
                            num2 = 0;
                        }
                        result = num2;
                    }
                }
                else
                {
                    result = 0;
                }
                return result;
            }

            /// <summary>
            /// Uses the F# generic equality comparer, matching Equals(object, IEqualityComparer)
            /// when given the same comparer.
            /// </summary>
            [DebuggerNonUserCode]
            public sealed override int GetHashCode()
            {
                return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// Structural equality. Two Cancelled values are always equal, and two Failed values
            /// are equal only if the comparer says their exceptions are equal.
            /// </summary>
            [DebuggerNonUserCode]
            public bool Equals(object obj, IEqualityComparer comp)
            {
                bool result;
                if (this != null)
                {
                    // A wrong type becomes null after the "as" cast and then falls to false.
                    DownloadStoppedType downloadStoppedType = obj as DownloadStoppedType;
                    if (downloadStoppedType != null)
                    {
                        int num;
                        if (this is DownloadStoppedType._Cancelled)
                        {
                            num = 1;
                        }
                        else
                        {
                            num = 0;
                        }
                        int num2;
                        if (downloadStoppedType is DownloadStoppedType._Cancelled)
                        {
                            num2 = 1;
                        }
                        else
                        {
                            num2 = 0;
                        }
                        // Mixed cases are never equal, so the exceptions are compared only when
                        // both sides are Failed.
                        if (num == num2)
                        {
                            if (this is DownloadStoppedType.Failed)
                            {
                                DownloadStoppedType.Failed failed = (DownloadStoppedType.Failed)this;
                                DownloadStoppedType.Failed failed2 = (DownloadStoppedType.Failed)downloadStoppedType;
                                // Equality of the two exceptions is left to the supplied comparer,
                                // which calls the exceptions' own Equals unless the comparer
                                // overrides it.
                                return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Exception>(comp, failed.item, failed2.item);
                            }
                            result = true;
                        }
                        else
                        {
                            result = false;
                        }
                    }
                    else
                    {
                        result = false;
                    }
                }
                else
                {
                    result = (obj == null);
                }
                return result;
            }

            /// <summary>
            /// Typed equality behind IEquatable. It follows the same case-then-payload order as the
            /// structural form above.
            /// </summary>
            [DebuggerNonUserCode]
            public bool Equals(DownloadStoppedType obj)
            {
                bool result;
                if (this != null)
                {
                    if (obj != null)
                    {
                        DownloadStoppedType downloadStoppedType = this;
                        int num;
                        if (downloadStoppedType is DownloadStoppedType._Cancelled)
                        {
                            num = 1;
                        }
                        else
                        {
                            num = 0;
                        }
                        DownloadStoppedType downloadStoppedType2 = obj;
                        int num2;
                        if (downloadStoppedType2 is DownloadStoppedType._Cancelled)
                        {
                            num2 = 1;
                        }
                        else
                        {
                            num2 = 0;
                        }
                        if (num == num2)
                        {
                            if (this is DownloadStoppedType.Failed)
                            {
                                DownloadStoppedType.Failed failed = (DownloadStoppedType.Failed)this;
                                DownloadStoppedType.Failed failed2 = (DownloadStoppedType.Failed)obj;
                                // Uses F# generic equality for the exceptions instead of a
                                // supplied comparer. For the base Exception type that means
                                // reference equality unless a subclass overrides Equals.
                                return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Exception>(failed.item, failed2.item);
                            }
                            result = true;
                        }
                        else
                        {
                            result = false;
                        }
                    }
                    else
                    {
                        result = false;
                    }
                }
                else
                {
                    result = (obj == null);
                }
                return result;
            }

            /// <summary>
            /// Sealed. Null or non-DownloadStoppedType arguments give false, and everything else
            /// goes to the typed Equals.
            /// </summary>
            [DebuggerNonUserCode]
            public sealed override bool Equals(object obj)
            {
                DownloadStoppedType downloadStoppedType = obj as DownloadStoppedType;
                return downloadStoppedType != null && this.Equals(downloadStoppedType);
            }

            /// <summary>
            /// Public so callers can cast a stopped value to it and read the exception, but only
            /// NewFailed can build it.
            /// </summary>
            [Serializable]
            [SpecialName]
            [DebuggerDisplay("{__DebugDisplay(),nq}")]
            [DebuggerTypeProxy(typeof(DownloadStoppedType.FailedDebugView))]
            public class Failed : DownloadStoppedType
            {
                /// <summary>
                /// Hidden in the debugger. The proxy's Item shows it instead.
                /// </summary>
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly Exception item;

                [DebuggerNonUserCode]
                internal Failed(Exception item)
                {
                    this.item = item;
                }

                [DebuggerNonUserCode]
                [CompilationMapping(SourceConstructFlags.Field, 0, 0)]
                public Exception Item
                {
                    [DebuggerNonUserCode]
                    get
                    {
                        return this.item;
                    }
                }
            }

            /// <summary>
            /// Data-free case with tag 1, reached through the static Cancelled property.
            /// </summary>
            [Serializable]
            [SpecialName]
            [DebuggerDisplay("{__DebugDisplay(),nq}")]
            [DebuggerTypeProxy(typeof(DownloadStoppedType.CancelledDebugView))]
            internal class _Cancelled : DownloadStoppedType
            {
                [DebuggerNonUserCode]
                internal _Cancelled()
                {
                }
            }

            /// <summary>
            /// Debugger proxy for Failed that shows only the stored exception.
            /// </summary>
            [SpecialName]
            internal class FailedDebugView
            {
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal DownloadStoppedType.Failed _obj;

                [DebuggerNonUserCode]
                public FailedDebugView(DownloadStoppedType.Failed obj)
                {
                    this._obj = obj;
                }

                [DebuggerNonUserCode]
                [CompilationMapping(SourceConstructFlags.Field, 0, 0)]
                public Exception Item
                {
                    [DebuggerNonUserCode]
                    get
                    {
                        return this._obj.item;
                    }
                }
            }

            /// <summary>
            /// Debugger proxy for Cancelled. It exposes no members, since the case carries no data.
            /// </summary>
            [SpecialName]
            internal class CancelledDebugView
            {
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal DownloadStoppedType._Cancelled _obj;

                [DebuggerNonUserCode]
                public CancelledDebugView(DownloadStoppedType._Cancelled obj)
                {
                    this._obj = obj;
                }
            }
        }
    }
}
