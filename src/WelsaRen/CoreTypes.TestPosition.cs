/*
 * Models the stages of a test run as a tagged sum type, TestPosition, alongside debugger views for
 * several CoreMsg message cases. Stages without data (creating, checking, opening a file, copying
 * in either direction, finishing) are shared single instances. MemoryDifferent carries two byte
 * arrays, and TimeoutAt and ErrorAt wrap the stage at which the run stopped, with ErrorAt also
 * holding the exception. Every instance carries an integer tag that the Is properties, hashing and
 * equality switch on. Hashing and equality recurse into wrapped stages, so two timeouts match only
 * when their inner stages match.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Shared;

namespace WelsaRen
{
    public static partial class CoreTypes
    {
        public partial class CoreMsg
        {
            internal partial class LoginAttemptDebugProxy
            {
                /// <summary>
                /// Each proxy property reads one field of the wrapped case; the CompilationMapping
                /// numbers give the union case index, 9 here, and the field's position within that
                /// case, so Item1, onFail and onSuccess are fields 0, 1 and 2.
                /// </summary>
                [CompilationMapping(SourceConstructFlags.Field, 9, 0)]
                [DebuggerNonUserCode]
                public LoginModel Item1
                {
                    [DebuggerNonUserCode]
                    get
                    {
                        return _obj.item1;
                    }
                }
                [CompilationMapping(SourceConstructFlags.Field, 9, 1)]
                [DebuggerNonUserCode]
                public FSharpFunc<Unit, Unit> onFail
                {
                    [DebuggerNonUserCode]
                    get
                    {
                        return _obj._onFail;
                    }
                }
                [CompilationMapping(SourceConstructFlags.Field, 9, 2)]
                [DebuggerNonUserCode]
                public FSharpFunc<string, Unit> onSuccess
                {
                    [DebuggerNonUserCode]
                    get
                    {
                        return _obj._onSuccess;
                    }
                }
            }

            /// <summary>
            /// Debugger view for the ApiVersionIsCompatible case, case 12, showing its single bool
            /// field in place of the raw object.
            /// </summary>
            internal class ApiVersionIsCompatibleDebugProxy
            {
                /// <summary>
                /// Hidden from the debugger so that only the case's own fields appear in the view,
                /// not the wrapped object itself.
                /// </summary>
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal CoreMsg.ApiVersionIsCompatible _obj;
                [DebuggerNonUserCode]
                public ApiVersionIsCompatibleDebugProxy(CoreMsg.ApiVersionIsCompatible obj)
                {
                    _obj = obj;
                }
                [CompilationMapping(SourceConstructFlags.Field, 12, 0)]
                [DebuggerNonUserCode]
                public bool Item
                {
                    [DebuggerNonUserCode]
                    get
                    {
                        return _obj.item;
                    }
                }
            }

            /// <summary>
            /// Shows the three fields of AddMappedPath as fields 0 to 2 of case 13: a Guid, a
            /// string and an F# list of ShareMember values.
            /// </summary>
            internal class AddMappedPathDebugProxy
            {
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal CoreMsg.AddMappedPath _obj;
                [DebuggerNonUserCode]
                public AddMappedPathDebugProxy(CoreMsg.AddMappedPath obj)
                {
                    _obj = obj;
                }
                [CompilationMapping(SourceConstructFlags.Field, 13, 0)]
                [DebuggerNonUserCode]
                public Guid Item1
                {
                    [DebuggerNonUserCode]
                    get
                    {
                        return _obj.item1;
                    }
                }
                [CompilationMapping(SourceConstructFlags.Field, 13, 1)]
                [DebuggerNonUserCode]
                public string Item2
                {
                    [DebuggerNonUserCode]
                    get
                    {
                        return _obj.item2;
                    }
                }
                [CompilationMapping(SourceConstructFlags.Field, 13, 2)]
                [DebuggerNonUserCode]
                public FSharpList<ShareMember> Item3
                {
                    [DebuggerNonUserCode]
                    get
                    {
                        return _obj.item3;
                    }
                }
            }

            /// <summary>
            /// Exposes the peer string of RunTests, the only field of case 15.
            /// </summary>
            internal class RunTestsDebugProxy
            {
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal CoreMsg.RunTests _obj;
                [DebuggerNonUserCode]
                public RunTestsDebugProxy(CoreMsg.RunTests obj)
                {
                    _obj = obj;
                }
                [CompilationMapping(SourceConstructFlags.Field, 15, 0)]
                [DebuggerNonUserCode]
                public string peer
                {
                    [DebuggerNonUserCode]
                    get
                    {
                        return _obj._peer;
                    }
                }
            }

            /// <summary>
            /// For AddVirtualManagerToPeer, case 16: auxStartIndex is field 0 and peerId is field
            /// 1, the order in which the case declares them.
            /// </summary>
            internal class AddVirtualManagerToPeerDebugProxy
            {
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal CoreMsg.AddVirtualManagerToPeer _obj;
                [DebuggerNonUserCode]
                public AddVirtualManagerToPeerDebugProxy(CoreMsg.AddVirtualManagerToPeer obj)
                {
                    _obj = obj;
                }
                [CompilationMapping(SourceConstructFlags.Field, 16, 0)]
                [DebuggerNonUserCode]
                public int auxStartIndex
                {
                    [DebuggerNonUserCode]
                    get
                    {
                        return _obj._auxStartIndex;
                    }
                }
                [CompilationMapping(SourceConstructFlags.Field, 16, 1)]
                [DebuggerNonUserCode]
                public string peerId
                {
                    [DebuggerNonUserCode]
                    get
                    {
                        return _obj._peerId;
                    }
                }
            }

            /// <summary>
            /// For RemovePendingConnection, case 17, showing its shareId Guid.
            /// </summary>
            internal class RemovePendingConnectionDebugProxy
            {
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal CoreMsg.RemovePendingConnection _obj;
                [DebuggerNonUserCode]
                public RemovePendingConnectionDebugProxy(CoreMsg.RemovePendingConnection obj)
                {
                    _obj = obj;
                }
                [CompilationMapping(SourceConstructFlags.Field, 17, 0)]
                [DebuggerNonUserCode]
                public Guid shareId
                {
                    [DebuggerNonUserCode]
                    get
                    {
                        return _obj._shareId;
                    }
                }
            }
        }

        [Serializable]
        [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
        [DebuggerDisplay("{__DebugDisplay(),nq}")]
        [CompilationMapping(SourceConstructFlags.SumType)]
        [RequireQualifiedAccess]
        public partial class TestPosition : IEquatable<TestPosition>, IStructuralEquatable
        {
            /// <summary>
            /// Case number from 0 to 8, fixed at construction; it never changes, so Tag and every
            /// Is property stay stable for the lifetime of an instance.
            /// </summary>
            internal readonly int _tag;

            /// <summary>
            /// One shared instance for each case without data; the static properties below return
            /// these, so CreatingFile is the same reference every time it is read.
            /// </summary>
            internal readonly static TestPosition _unique_CreatingFile = new TestPosition(0);
            internal readonly static TestPosition _unique_FileExists = new TestPosition(1);
            internal readonly static TestPosition _unique_OpeningFile = new TestPosition(2);
            internal readonly static TestPosition _unique_CopyDataToFile = new TestPosition(3);
            internal readonly static TestPosition _unique_CopyFileToData = new TestPosition(4);
            /// <summary>
            /// Finished takes tag 8 rather than 5 because tags 5 to 7 belong to the cases with
            /// data, which have no shared instance.
            /// </summary>
            internal readonly static TestPosition _unique_Finished = new TestPosition(8);

            /// <summary>
            /// Internal, so outside code gets values only through the static properties and the New
            /// factories, which keeps tags and subclasses paired.
            /// </summary>
            internal TestPosition(int _tag)
            {
                this._tag = _tag;
            }

            /// <summary>
            /// Constants matching the values Tag returns, for use in switch statements; they must
            /// stay in step with the numbers passed to the constructors and to the base calls in
            /// the subclasses.
            /// </summary>
            public static class Tags
            {
                public const int CreatingFile = 0;
                public const int FileExists = 1;
                public const int OpeningFile = 2;
                public const int CopyDataToFile = 3;
                public const int CopyFileToData = 4;
                public const int MemoryDifferent = 5;
                public const int TimeoutAt = 6;
                public const int ErrorAt = 7;
                public const int Finished = 8;
            }

            public static TestPosition CreatingFile => _unique_CreatingFile;

            public bool IsCreatingFile => Tag == 0;

            public static TestPosition FileExists => _unique_FileExists;

            public bool IsFileExists => Tag == 1;

            public static TestPosition OpeningFile => _unique_OpeningFile;

            public bool IsOpeningFile => Tag == 2;

            public static TestPosition CopyDataToFile => _unique_CopyDataToFile;

            public bool IsCopyDataToFile => Tag == 3;

            public static TestPosition CopyFileToData => _unique_CopyFileToData;

            public bool IsCopyFileToData => Tag == 4;

            /// <summary>
            /// Each call allocates a new MemoryDifferent; the arrays are stored as given, and
            /// equality later compares them element by element.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.UnionCase, 5)]
            public static TestPosition NewMemoryDifferent(byte[] item1, byte[] item2)
            {
                return new TestPosition.MemoryDifferent(item1, item2);
            }

            public bool IsMemoryDifferent => Tag == 5;

            /// <summary>
            /// Wraps the stage that was running when time ran out; nesting is allowed, so a
            /// TimeoutAt can hold another TimeoutAt or an ErrorAt.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.UnionCase, 6)]
            public static TestPosition NewTimeoutAt(TestPosition item)
            {
                return new TestPosition.TimeoutAt(item);
            }

            public bool IsTimeoutAt => Tag == 6;

            /// <summary>
            /// Pairs the caught exception with the stage where it was raised; item1 is the
            /// exception and item2 is the stage.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.UnionCase, 7)]
            public static TestPosition NewErrorAt(Exception item1, TestPosition item2)
            {
                return new TestPosition.ErrorAt(item1, item2);
            }

            public bool IsErrorAt => Tag == 7;

            public static TestPosition Finished => _unique_Finished;

            public bool IsFinished => Tag == 8;

            /// <summary>
            /// Read by the Is properties, GetHashCode and Equals; for example, a TimeoutAt reports
            /// 6 whatever stage it wraps.
            /// </summary>
            public int Tag => _tag;

            [DebuggerNonUserCode]
            internal object __DebugDisplay()
            {
                // Debugger display text built with F# structured %A printing plus extra format
                // flags; the nested subclasses reuse this method through their DebuggerDisplay
                // attributes.
                return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<TestPosition, string>>(new PrintfFormat<FSharpFunc<TestPosition, string>, Unit, string, string, string>("%+0.8A")).Invoke(this);
            }

            public override string ToString()
            {
                // Renders the value through the same %A printing, so ToString of
                // NewTimeoutAt(OpeningFile) shows both the case name and the wrapped stage.
                return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<TestPosition, string>>(new PrintfFormat<FSharpFunc<TestPosition, string>, Unit, string, string, TestPosition>("%+A")).Invoke(this);
            }

            [DebuggerNonUserCode]
            public int GetHashCode(IEqualityComparer comp)
            {
                if (this == null)
                    return 0;
                // Only the cases with data need a combined hash; the rest fall through and return
                // their tag.
                switch (Tag)
                {
                    case 5:
                        {
                            MemoryDifferent y = (MemoryDifferent)this;
                            // Seeds with the tag so that cases with the same field values still
                            // hash differently, then folds in item2 before item1.
                            var tupleHash = 5;
                            // Each step adds the constant, the field hash and the running value
                            // shifted left by 6 and right by 2; with a field hash of 0, the first
                            // step gives -1640531527 + 0 + 320 + 1 = -1640531206.
                            tupleHash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, y.item2) + ((tupleHash << 6) + (tupleHash >> 2)));
                            // Because each step mixes in the shifted running value, order matters:
                            // swapping item1 and item2 generally gives a different hash.
                            tupleHash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, y.item1) + ((tupleHash << 6) + (tupleHash >> 2)));
                            return tupleHash;
                        }
                    case 6:
                        {
                            TimeoutAt y = (TimeoutAt)this;
                            // A single field, the wrapped stage, hashed recursively with the same
                            // comparer so that nested stages feed into the result.
                            var tupleHash = 6;
                            tupleHash = -1640531527 + (y.item.GetHashCode(comp) + ((tupleHash << 6) + (tupleHash >> 2)));
                            return tupleHash;
                        }
                    case 7:
                        {
                            ErrorAt y = (ErrorAt)this;
                            // item2, the stage, is folded in first and the exception second, the
                            // same reversed field order used for MemoryDifferent.
                            var tupleHash = 7;
                            tupleHash = -1640531527 + (y.item2.GetHashCode(comp) + ((tupleHash << 6) + (tupleHash >> 2)));
                            tupleHash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, y.item1) + ((tupleHash << 6) + (tupleHash >> 2)));
                            return tupleHash;
                        }
                }
                // Cases without data hash to their tag; for example, FileExists gives 1 and
                // Finished gives 8.
                return _tag;
            }

            [DebuggerNonUserCode]
            public sealed override int GetHashCode()
            {
                // Uses the default F# generic comparer, so the byte arrays in MemoryDifferent hash
                // by content, consistent with how Equals compares them.
                return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            [DebuggerNonUserCode]
            public sealed override bool Equals(object obj)
            {
                // Anything that is not a TestPosition, including null, counts as unequal rather
                // than raising an error.
                TestPosition obj2 = obj as TestPosition;
                if (obj2 != null)
                {
                    return Equals(obj2);
                }
                return false;
            }

            /// <summary>
            /// Equal when the tags match and, for the cases with data, the fields do: the byte
            /// arrays by content, the nested positions structurally, the exception by the comparer.
            /// </summary>
            [DebuggerNonUserCode]
            public bool Equals(object obj, IEqualityComparer comp)
            {
                TestPosition other = obj as TestPosition;
                // The tag mismatch is checked first so the casts in the switch below cannot fail,
                // because both sides are then the same subclass.
                if (other == null || other.Tag != Tag)
                    return false;
                switch (Tag)
                {
                    case 5:
                        // Both arrays must match; item2 is compared only if item1 has already
                        // matched.
                        return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, ((MemoryDifferent)this).item1, ((MemoryDifferent)other).item1)
                            && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, ((MemoryDifferent)this).item2, ((MemoryDifferent)other).item2);
                    case 6:
                        return ((TimeoutAt)this).item.Equals(((TimeoutAt)other).item, comp);
                    case 7:
                        return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, ((ErrorAt)this).item1, ((ErrorAt)other).item1)
                            && ((ErrorAt)this).item2.Equals(((ErrorAt)other).item2, comp);
                }
                // Reached by the cases without data, where matching tags alone mean equal; for
                // example, CreatingFile equals any CreatingFile.
                return true;
            }

            /// <summary>
            /// Uses the ER comparer, while GetHashCode uses GenericEqualityComparer; the two differ
            /// in how they treat floating-point NaN, which none of these fields hold.
            /// </summary>
            [DebuggerNonUserCode]
            public bool Equals(TestPosition obj) => Equals(obj, LanguagePrimitives.GenericEqualityERComparer);

            /// <summary>
            /// Case 5 records two memory snapshots that did not match; it is built only through
            /// NewMemoryDifferent because the constructor is internal.
            /// </summary>
            [SpecialName]
            [Serializable]
            [DebuggerTypeProxy(typeof(TestPosition.MemoryDifferentDebugTypeProxy))]
            [DebuggerDisplay("{__DebugDisplay(),nq}")]
            public class MemoryDifferent : TestPosition
            {
                /// <summary>
                /// Held by reference, so later changes to the caller's array show up here and
                /// change equality and hash.
                /// </summary>
                internal readonly byte[] item1;
                internal readonly byte[] item2;
                [DebuggerNonUserCode]
                internal MemoryDifferent(byte[] item1, byte[] item2)
                    : base(5)
                {
                    this.item1 = item1;
                    this.item2 = item2;
                }
                [CompilationMapping(SourceConstructFlags.Field, 5, 0)]
                [DebuggerNonUserCode]
                public byte[] Item1
                {
                    [DebuggerNonUserCode]
                    get
                    {
                        return item1;
                    }
                }
                [CompilationMapping(SourceConstructFlags.Field, 5, 1)]
                [DebuggerNonUserCode]
                public byte[] Item2
                {
                    [DebuggerNonUserCode]
                    get
                    {
                        return item2;
                    }
                }
            }

            /// <summary>
            /// Case 6 calls base(6) so that Tag reports the timeout case while item keeps the stage
            /// that was reached.
            /// </summary>
            [SpecialName]
            [Serializable]
            [DebuggerTypeProxy(typeof(TestPosition.TimeoutAtDebugTypeProxy))]
            [DebuggerDisplay("{__DebugDisplay(),nq}")]
            public class TimeoutAt : TestPosition
            {
                /// <summary>
                /// Nested stage that equality and hashing recurse into.
                /// </summary>
                internal readonly TestPosition item;
                [DebuggerNonUserCode]
                internal TimeoutAt(TestPosition item)
                    : base(6)
                {
                    this.item = item;
                }
                [CompilationMapping(SourceConstructFlags.Field, 6, 0)]
                [DebuggerNonUserCode]
                public TestPosition Item
                {
                    [DebuggerNonUserCode]
                    get
                    {
                        return item;
                    }
                }
            }

            /// <summary>
            /// Case 7 is the only case holding an exception; item1 is compared through the generic
            /// comparer and item2 recursively.
            /// </summary>
            [SpecialName]
            [Serializable]
            [DebuggerTypeProxy(typeof(TestPosition.ErrorAtDebugTypeProxy))]
            [DebuggerDisplay("{__DebugDisplay(),nq}")]
            public class ErrorAt : TestPosition
            {
                internal readonly Exception item1;
                internal readonly TestPosition item2;
                [DebuggerNonUserCode]
                internal ErrorAt(Exception item1, TestPosition item2)
                    : base(7)
                {
                    this.item1 = item1;
                    this.item2 = item2;
                }
                [CompilationMapping(SourceConstructFlags.Field, 7, 0)]
                [DebuggerNonUserCode]
                public Exception Item1
                {
                    [DebuggerNonUserCode]
                    get
                    {
                        return item1;
                    }
                }
                [CompilationMapping(SourceConstructFlags.Field, 7, 1)]
                [DebuggerNonUserCode]
                public TestPosition Item2
                {
                    [DebuggerNonUserCode]
                    get
                    {
                        return item2;
                    }
                }
            }
        }
    }
}
