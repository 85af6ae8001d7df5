/*
 * Gives two F#-style union types value semantics: a network status whose Stopped case carries a
 * failed flag, and network events that are a received chunk (byte count and time), a status change
 * wrapping a NetworkStatus, or a zipping step (file name and percentage). Each type orders values
 * first by case tag and then field by field, hashes by folding the tag and the fields through one
 * mixing formula, and tests equality case by case. Event comparison, hashing and equality for
 * status changes call into the NetworkStatus members, so the two types' rules must stay in step.
 */
using System;
using System.Collections;
using Microsoft.FSharp.Core;

namespace WelsaRen
{
    // the program's core types
    public static partial class CoreTypes
    {
        /// Describes whether a network is active.
        public partial class NetworkStatus : IEquatable<NetworkStatus>, IStructuralEquatable, IComparable<NetworkStatus>, IComparable, IStructuralComparable
        {
            /// <summary>
            /// Tag number of the Stopped case; the comparison, hash and equality members check for
            /// it to know when the failed flag must be looked at.
            /// </summary>
            private const int StoppedTag = 3;

            public override string ToString()
            {
                // Formats through F#'s "%+A" structured printing, so the text shows the case and
                // its fields.
                return ExtraTopLevelOperators.PrintFormatToString(
                    new PrintfFormat<FSharpFunc<NetworkStatus, string>, Unit, string, string, NetworkStatus>("%+A")).Invoke(this);
            }

            /// <summary>
            /// A null argument sorts below any instance. Differing tags return their difference, so
            /// the lower tag sorts first. Only Stopped values go further, comparing failed flags
            /// where false sorts before true; other cases with equal tags count as equal.
            /// </summary>
            public int CompareTo(NetworkStatus obj)
            {
                if (obj is null)
                {
                    return 1;
                }
                if (_tag != obj._tag)
                {
                    return _tag - obj._tag;
                }
                if (Tag == StoppedTag)
                {
                    return ((Stopped)this)._failed.CompareTo(((Stopped)obj)._failed);
                }
                return 0;
            }

            public int CompareTo(object obj)
            {
                // A null argument casts to null and yields 1; an object of another type throws
                // InvalidCastException.
                return CompareTo((NetworkStatus)obj);
            }

            public int CompareTo(object obj, IComparer comp)
            {
                // The comparer argument is not used, so ordering matches the typed overload.
                return CompareTo((NetworkStatus)obj);
            }

            public int GetHashCode(IEqualityComparer comp)
            {
                // For Stopped the tag 3 is mixed as (3 << 6) + (3 >> 2) = 192 and the flag is
                // added: failed true gives -1640531527 + 1 + 192 = -1640531334, false gives
                // -1640531335. Other cases hash to their bare tag.
                if (Tag == StoppedTag)
                {
                    int hash = StoppedTag;
                    return -1640531527 + ((((Stopped)this)._failed ? 1 : 0) + ((hash << 6) + (hash >> 2)));
                }
                return _tag;
            }

            public sealed override int GetHashCode()
            {
                return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            public bool Equals(object obj, IEqualityComparer comp)
            {
                // The comparer is ignored; equality falls to the typed overload.
                return obj is NetworkStatus other && Equals(other);
            }

            public bool Equals(NetworkStatus obj)
            {
                if (obj is null)
                {
                    return false;
                }
                if (_tag != obj._tag)
                {
                    return false;
                }
                // Equal tags settle equality except for Stopped, whose failed flags must also
                // match.
                if (Tag == StoppedTag)
                {
                    return ((Stopped)this)._failed == ((Stopped)obj)._failed;
                }
                return true;
            }

            public sealed override bool Equals(object obj)
            {
                return obj is NetworkStatus other && Equals(other);
            }

            [Serializable]
            public class Stopped : NetworkStatus
            {
                /// <summary>
                /// Whether the stop came from a failure; the only field that separates Stopped
                /// values in ordering, hashing and equality.
                /// </summary>
                internal readonly bool _failed;

                internal Stopped(bool _failed) : base(StoppedTag)
                {
                    this._failed = _failed;
                }

                public bool failed
                {
                    get { return _failed; }
                }
            }
        }

        /// Describes an event that may occur on a network.
        [Serializable]
        public abstract partial class NetworkEvent : IEquatable<NetworkEvent>, IStructuralEquatable, IComparable<NetworkEvent>, IComparable, IStructuralComparable
        {
            /// <summary>
            /// Internal constructor keeps subclasses inside this assembly, so outside code builds
            /// events through the New... factories below.
            /// </summary>
            internal NetworkEvent()
            {
            }

            public static NetworkEvent NewChunkReceived(int _bytes, DateTime _time)
            {
                return new ChunkReceived(_bytes, _time);
            }

            public bool IsChunkReceived
            {
                get { return this is ChunkReceived; }
            }

            public static NetworkEvent NewStatusChange(NetworkStatus item)
            {
                return new StatusChange(item);
            }

            public bool IsStatusChange
            {
                get { return this is StatusChange; }
            }

            public static NetworkEvent NewZipping(string _file, double _per)
            {
                return new Zipping(_file, _per);
            }

            public bool IsZipping
            {
                get { return this is Zipping; }
            }

            /// <summary>
            /// Derives the case number from the runtime type: Zipping 2, StatusChange 1, anything
            /// else 0. The members below treat tag 0 as ChunkReceived and cast to it, so a new
            /// subclass would also need a tag here.
            /// </summary>
            public int Tag
            {
                get
                {
                    if (this is Zipping)
                    {
                        return 2;
                    }
                    if (this is StatusChange)
                    {
                        return 1;
                    }
                    return 0;
                }
            }

            public override string ToString()
            {
                return ExtraTopLevelOperators.PrintFormatToString(
                    new PrintfFormat<FSharpFunc<NetworkEvent, string>, Unit, string, string, NetworkEvent>("%+A")).Invoke(this);
            }

            public int CompareTo(NetworkEvent obj)
            {
                return CompareWith(obj, LanguagePrimitives.GenericComparer);
            }

            public int CompareTo(object obj)
            {
                return CompareTo((NetworkEvent)obj);
            }

            public int CompareTo(object obj, IComparer comp)
            {
                return CompareWith((NetworkEvent)obj, comp);
            }

            /// <summary>
            /// Null sorts below any event. Differing tags return their difference, e.g. a Zipping
            /// (2) against a ChunkReceived (0) gives 2, so events group by case. Same-case events
            /// then compare their fields in order.
            /// </summary>
            private int CompareWith(NetworkEvent other, IComparer comp)
            {
                if (other is null)
                {
                    return 1;
                }
                int thisTag = Tag;
                int otherTag = other.Tag;
                if (thisTag != otherTag)
                {
                    return thisTag - otherTag;
                }
                switch (this)
                {
                    case StatusChange status:
                        // The comparer is passed on, though the NetworkStatus overload ignores it.
                        return status.item.CompareTo((object)((StatusChange)other).item, comp);
                    case Zipping zipping:
                    {
                        Zipping otherZipping = (Zipping)other;
                        // File names compare ordinally, by character code, before the percentage
                        // is consulted.
                        int result = string.CompareOrdinal(zipping._file, otherZipping._file);
                        if (result != 0)
                        {
                            return result;
                        }
                        return CompareDoubles(zipping._per, otherZipping._per, comp);
                    }
                    default:
                    {
                        ChunkReceived chunk = (ChunkReceived)this;
                        ChunkReceived otherChunk = (ChunkReceived)other;
                        // Byte counts decide first; the time only breaks ties.
                        int result = chunk._bytes.CompareTo(otherChunk._bytes);
                        if (result != 0)
                        {
                            return result;
                        }
                        return DateTime.Compare(chunk._time, otherChunk._time);
                    }
                }
            }

            /// <summary>
            /// Ordinary doubles resolve through &lt;, &gt; and ==; only when a NaN makes all three
            /// false does the F# generic comparison with the given comparer decide.
            /// </summary>
            private static int CompareDoubles(double left, double right, IComparer comp)
            {
                if (left < right)
                {
                    return -1;
                }
                if (left > right)
                {
                    return 1;
                }
                if (left == right)
                {
                    return 0;
                }
                return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, left, right);
            }

            /// <summary>
            /// Mixing step for event hashes: the value plus the shifted previous hash plus a fixed
            /// constant. E.g. CombineHash(1, 5) = -1640531527 + 5 + 64 + 0 = -1640531458.
            /// </summary>
            private static int CombineHash(int hash, int value)
            {
                return -1640531527 + (value + ((hash << 6) + (hash >> 2)));
            }

            public int GetHashCode(IEqualityComparer comp)
            {
                switch (this)
                {
                    case StatusChange status:
                        // The tag seeds the hash, then the status's own hash is mixed in.
                        return CombineHash(1, status.item.GetHashCode(comp));
                    case Zipping zipping:
                    {
                        // Tag 2 seeds the hash, the percentage is mixed in first, then the file
                        // name, with a null name counting as 0.
                        int hash = CombineHash(2, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, zipping._per));
                        string file = zipping._file;
                        return CombineHash(hash, file == null ? 0 : file.GetHashCode());
                    }
                    default:
                    {
                        ChunkReceived chunk = (ChunkReceived)this;
                        // Time is mixed in before byte count, the reverse of the comparison order;
                        // the order only changes the hash value, not which events collide by rule.
                        int hash = CombineHash(0, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, chunk._time));
                        return CombineHash(hash, chunk._bytes);
                    }
                }
            }

            public sealed override int GetHashCode()
            {
                return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            public bool Equals(object obj, IEqualityComparer comp)
            {
                NetworkEvent other = obj as NetworkEvent;
                if (other is null)
                {
                    return false;
                }
                // The tag check comes first so the casts below always match the actual case.
                if (Tag != other.Tag)
                {
                    return false;
                }
                switch (this)
                {
                    case StatusChange status:
                        return status.item.Equals((object)((StatusChange)other).item, comp);
                    case Zipping zipping:
                    {
                        Zipping otherZipping = (Zipping)other;
                        // Percentages compare with ==, so two NaN values do not match in this
                        // overload, unlike the typed Equals below.
                        return string.Equals(zipping._file, otherZipping._file) && zipping._per == otherZipping._per;
                    }
                    default:
                    {
                        ChunkReceived chunk = (ChunkReceived)this;
                        ChunkReceived otherChunk = (ChunkReceived)other;
                        return chunk._bytes == otherChunk._bytes && DateTime.Equals(chunk._time, otherChunk._time);
                    }
                }
            }

            public bool Equals(NetworkEvent obj)
            {
                if (obj is null)
                {
                    return false;
                }
                if (Tag != obj.Tag)
                {
                    return false;
                }
                switch (this)
                {
                    case StatusChange status:
                        return status.item.Equals(((StatusChange)obj).item);
                    case Zipping zipping:
                    {
                        Zipping otherZipping = (Zipping)obj;
                        if (!string.Equals(zipping._file, otherZipping._file))
                        {
                            return false;
                        }
                        double left = zipping._per;
                        double right = otherZipping._per;
                        if (left == right)
                        {
                            return true;
                        }
                        // Identical percentages match, and so do two NaNs, which == alone would
                        // reject; this keeps a Zipping event with a NaN percentage equal to
                        // itself.
                        return double.IsNaN(left) && double.IsNaN(right);
                    }
                    default:
                    {
                        ChunkReceived chunk = (ChunkReceived)this;
                        ChunkReceived otherChunk = (ChunkReceived)obj;
                        // Both byte count and time must match; the same rule as the
                        // comparer-taking overload.
                        return chunk._bytes == otherChunk._bytes && DateTime.Equals(chunk._time, otherChunk._time);
                    }
                }
            }

            public sealed override bool Equals(object obj)
            {
                return obj is NetworkEvent other && Equals(other);
            }
        }
    }
}
