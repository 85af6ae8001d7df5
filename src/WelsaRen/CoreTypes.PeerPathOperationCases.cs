/*
 * Defines a closed set of peer path operations (Move, Copy, Delete, Create, SetLength) as
 * subclasses of one abstract base, plus a record of asynchronous functions that act on peers. Each
 * subclass passes its own number (0 to 4) to the base constructor, and every equality check
 * compares that number before any field. Only the base's equality members decide which case is
 * compared, so the fields each case carries define what "same operation" means. A
 * PeerPathOperations value is the input to the record's pathOperations function, which produces an
 * asynchronous boolean.
 */
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using System;
using System.Collections;

namespace WelsaRen
{
    public static partial class CoreTypes
    {
        public abstract partial class PeerPathOperations : IEquatable<PeerPathOperations>, IStructuralEquatable, IComparable<PeerPathOperations>, IComparable, IStructuralComparable
        {
            /// <summary>
            /// Structural equality that takes a comparer. The comparer is used only for entry-type
            /// fields; strings go through string.Equals, which is ordinal, and lengths through ==.
            /// Example: Delete(t, "a") against Create(t, "a") has tags 2 and 3, so the method
            /// returns false before any field is read.
            /// </summary>
            public bool Equals(object obj, IEqualityComparer comp)
            {
                PeerPathOperations other = obj as PeerPathOperations;
                // This tag check must stay ahead of the switch. The casts below assume both
                // objects are the same case, and without the check casting other would throw
                // InvalidCastException.
                if (other == null || _tag != other._tag)
                {
                    return false;
                }
                // Cases are chosen by Tag. Move is built with tag 0 and is handled by the default
                // branch, so a new case needs its own explicit branch here.
                switch (Tag)
                {
                    case 1:
                    {
                        Copy self = (Copy)this;
                        Copy that = (Copy)other;
                        return string.Equals(self._pathFrom, that._pathFrom) && string.Equals(self._pathTo, that._pathTo);
                    }
                    case 2:
                    {
                        Delete self = (Delete)this;
                        Delete that = (Delete)other;
                        return self._entryType.Equals(that._entryType, comp) && string.Equals(self._path, that._path);
                    }
                    case 3:
                    {
                        Create self = (Create)this;
                        Create that = (Create)other;
                        return self._entryType.Equals(that._entryType, comp) && string.Equals(self._path, that._path);
                    }
                    case 4:
                    {
                        SetLength self = (SetLength)this;
                        SetLength that = (SetLength)other;
                        // Two SetLength values on the same path with lengths 10 and 20 are
                        // unequal, because both fields must match.
                        return string.Equals(self._path, that._path) && self._length == that._length;
                    }
                    default:
                    {
                        Move self = (Move)this;
                        Move that = (Move)other;
                        return self._entryType.Equals(that._entryType, comp) && string.Equals(self._pathFrom, that._pathFrom) && string.Equals(self._pathTo, that._pathTo);
                    }
                }
            }

            /// <summary>
            /// Typed equality with the same branches as the comparer overload. Here entry types are
            /// compared with their own Equals and no comparer, so both overloads must be edited
            /// together to stay consistent.
            /// </summary>
            public bool Equals(PeerPathOperations obj)
            {
                if (obj == null || _tag != obj._tag)
                {
                    return false;
                }
                switch (Tag)
                {
                    case 1:
                    {
                        Copy self = (Copy)this;
                        Copy that = (Copy)obj;
                        return string.Equals(self._pathFrom, that._pathFrom) && string.Equals(self._pathTo, that._pathTo);
                    }
                    case 2:
                    {
                        Delete self = (Delete)this;
                        Delete that = (Delete)obj;
                        return self._entryType.Equals(that._entryType) && string.Equals(self._path, that._path);
                    }
                    case 3:
                    {
                        Create self = (Create)this;
                        Create that = (Create)obj;
                        return self._entryType.Equals(that._entryType) && string.Equals(self._path, that._path);
                    }
                    case 4:
                    {
                        SetLength self = (SetLength)this;
                        SetLength that = (SetLength)obj;
                        return string.Equals(self._path, that._path) && self._length == that._length;
                    }
                    default:
                    {
                        Move self = (Move)this;
                        Move that = (Move)obj;
                        return self._entryType.Equals(that._entryType) && string.Equals(self._pathFrom, that._pathFrom) && string.Equals(self._pathTo, that._pathTo);
                    }
                }
            }

            /// <summary>
            /// Sealed, so no case can override it. Any non-PeerPathOperations argument, null
            /// included, yields false, and everything else goes to the typed Equals.
            /// </summary>
            public sealed override bool Equals(object obj)
            {
                PeerPathOperations other = obj as PeerPathOperations;
                if (other != null)
                {
                    return Equals(other);
                }
                return false;
            }

            /// <summary>
            /// Move is tag 0 and holds an entry type plus a source and a target path. Two Moves are
            /// equal only when all three fields match.
            /// </summary>
            [Serializable]
            public class Move : PeerPathOperations
            {
                internal readonly PeerEntryType _entryType;
                internal readonly string _pathFrom;
                internal readonly string _pathTo;

                /// <summary>
                /// The constructor is internal, so instances are built inside this assembly only.
                /// base(0) sets the tag that equality reads.
                /// </summary>
                internal Move(PeerEntryType _entryType, string _pathFrom, string _pathTo) : base(0)
                {
                    this._entryType = _entryType;
                    this._pathFrom = _pathFrom;
                    this._pathTo = _pathTo;
                }

                /// <summary>
                /// F# mapping attribute giving case index 0, field position 0. These indices must
                /// match the constructor's tag and the field order if cases or fields are
                /// reordered.
                /// </summary>
                [CompilationMapping(SourceConstructFlags.Field, 0, 0)]
                public PeerEntryType entryType
                {
                    get { return _entryType; }
                }

                [CompilationMapping(SourceConstructFlags.Field, 0, 1)]
                public string pathFrom
                {
                    get { return _pathFrom; }
                }

                [CompilationMapping(SourceConstructFlags.Field, 0, 2)]
                public string pathTo
                {
                    get { return _pathTo; }
                }
            }

            /// <summary>
            /// Copy is tag 1 and carries no entry type. Its equality compares only the two paths.
            /// </summary>
            [Serializable]
            public class Copy : PeerPathOperations
            {
                internal readonly string _pathFrom;
                internal readonly string _pathTo;

                /// <summary>
                /// base(1) ties this class to the case-1 branch of both Equals methods.
                /// </summary>
                internal Copy(string _pathFrom, string _pathTo) : base(1)
                {
                    this._pathFrom = _pathFrom;
                    this._pathTo = _pathTo;
                }

                [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
                public string pathFrom
                {
                    get { return _pathFrom; }
                }

                [CompilationMapping(SourceConstructFlags.Field, 1, 1)]
                public string pathTo
                {
                    get { return _pathTo; }
                }
            }

            /// <summary>
            /// Delete is tag 2 and has the same field shape as Create. Only the tag separates the
            /// two in equality.
            /// </summary>
            [Serializable]
            public class Delete : PeerPathOperations
            {
                internal readonly PeerEntryType _entryType;
                internal readonly string _path;

                /// <summary>
                /// base(2) selects the case-2 branch, which compares the entry type and then the
                /// path.
                /// </summary>
                internal Delete(PeerEntryType _entryType, string _path) : base(2)
                {
                    this._entryType = _entryType;
                    this._path = _path;
                }

                [CompilationMapping(SourceConstructFlags.Field, 2, 0)]
                public PeerEntryType entryType
                {
                    get { return _entryType; }
                }

                [CompilationMapping(SourceConstructFlags.Field, 2, 1)]
                public string path
                {
                    get { return _path; }
                }
            }

            /// <summary>
            /// Create is tag 3. It is compared by entry type and path, exactly like Delete.
            /// </summary>
            [Serializable]
            public class Create : PeerPathOperations
            {
                internal readonly PeerEntryType _entryType;
                internal readonly string _path;

                /// <summary>
                /// base(3) selects the case-3 branch of equality.
                /// </summary>
                internal Create(PeerEntryType _entryType, string _path) : base(3)
                {
                    this._entryType = _entryType;
                    this._path = _path;
                }

                [CompilationMapping(SourceConstructFlags.Field, 3, 0)]
                public PeerEntryType entryType
                {
                    get { return _entryType; }
                }

                [CompilationMapping(SourceConstructFlags.Field, 3, 1)]
                public string path
                {
                    get { return _path; }
                }
            }

            /// <summary>
            /// SetLength is tag 4 and holds a path and a 64-bit length. It has no entry type, so
            /// equality uses the path and the length only.
            /// </summary>
            [Serializable]
            public class SetLength : PeerPathOperations
            {
                internal readonly string _path;
                internal readonly long _length;

                /// <summary>
                /// base(4) selects the case-4 branch. Any long value is stored, including zero and
                /// negative lengths.
                /// </summary>
                internal SetLength(string _path, long _length) : base(4)
                {
                    this._path = _path;
                    this._length = _length;
                }

                [CompilationMapping(SourceConstructFlags.Field, 4, 0)]
                public string path
                {
                    get { return _path; }
                }

                [CompilationMapping(SourceConstructFlags.Field, 4, 1)]
                public long length
                {
                    get { return _length; }
                }
            }
        }

        [Serializable]
        [CompilationMapping(SourceConstructFlags.RecordType)]
        public sealed partial class IPeerAPI
        {
            /// <summary>
            /// Takes a positional seven-element tuple (two ints, three strings, two bools) and
            /// asynchronously yields an array of string and metadata pairs. Callers must keep the
            /// element order exactly.
            /// </summary>
            internal FSharpFunc<Tuple<int, int, string, string, string, bool, bool>, FSharpAsync<Tuple<string, Shared.EntryMetadata>[]>> listEntries;
            /// <summary>
            /// Yields an F# option, so callers must handle the None case rather than expect
            /// metadata every time.
            /// </summary>
            internal FSharpFunc<string, FSharpAsync<FSharpOption<Shared.EntryMetadata>>> getEntryInfo;
            /// <summary>
            /// Accepts any of the five operation cases and returns an asynchronous boolean. Callers
            /// must run the async to get the result.
            /// </summary>
            internal FSharpFunc<PeerPathOperations, FSharpAsync<bool>> pathOperations;
            /// <summary>
            /// Yields a tuple of a string, a Guid and an immutable F# list of share members.
            /// </summary>
            internal FSharpFunc<string, FSharpAsync<Tuple<string, Guid, FSharpList<Shared.ShareMember>>>> sharePath;
            /// <summary>
            /// Takes and returns unit, so it is run only for its effects.
            /// </summary>
            internal FSharpFunc<Unit, FSharpAsync<Unit>> unitOperation;

            /// <summary>
            /// Read-only property over the field. The Field index gives this member's position in
            /// the F# record (0 to 3 here), which must follow field order.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.Field, 0)]
            public FSharpFunc<Tuple<int, int, string, string, string, bool, bool>, FSharpAsync<Tuple<string, Shared.EntryMetadata>[]>> ListEntries
            {
                get { return listEntries; }
            }

            /// <summary>
            /// Index 1 of the record, exposing getEntryInfo unchanged.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.Field, 1)]
            public FSharpFunc<string, FSharpAsync<FSharpOption<Shared.EntryMetadata>>> GetEntryInfo
            {
                get { return getEntryInfo; }
            }

            /// <summary>
            /// Index 2 of the record, the entry point where PeerPathOperations values are consumed.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.Field, 2)]
            public FSharpFunc<PeerPathOperations, FSharpAsync<bool>> PathOperations
            {
                get { return pathOperations; }
            }

            /// <summary>
            /// Index 3 of the record. No setter exists, so the function is fixed once the record is
            /// built.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.Field, 3)]
            public FSharpFunc<string, FSharpAsync<Tuple<string, Guid, FSharpList<Shared.ShareMember>>>> SharePath
            {
                get { return sharePath; }
            }
        }
    }
}
