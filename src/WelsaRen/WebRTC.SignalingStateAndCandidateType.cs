/*
 * Models WebRTC ICE candidate types and signaling states as union cases numbered by an integer
 * tag, plus an ICE candidate record that holds a candidate string, an optional media id and an
 * optional m-line index. Each union case is reached through a static property that returns a
 * stored instance, and the Is* properties test the tag. Equality, hashing and ordering of the two
 * unions all reduce to comparing tags, so values sort in case-number order. The record compares
 * its fields one after another in declaration order and folds them into one hash. Text output for
 * all three types goes through F# structured printing.
 */
#pragma warning disable 1182

namespace WelsaRen
{
    using System;
    using Microsoft.FSharp.Core;
    using Microsoft.FSharp.Collections;


    public static partial class WebRTC
    {
        public sealed partial class RTCIceCandidateType : IEquatable<WebRTC.RTCIceCandidateType>, global::System.Collections.IStructuralEquatable, IComparable<WebRTC.RTCIceCandidateType>, IComparable, global::System.Collections.IStructuralComparable
        {
            /// <summary>
            /// Tests only the tag: true for tag 0. The other cases of this type carry tags 1 to 3
            /// in their CompilationMapping attributes, and each Is* property compares against a
            /// different constant, so at most one of them is true for any value.
            /// </summary>
            [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            [global::System.Diagnostics.DebuggerNonUserCode]
            public bool IsHost
            {
                [global::System.Diagnostics.DebuggerNonUserCode]
                get
                {
                    return this._tag == 0;
                }
            }

            /// <summary>
            /// Hands back the value held in _unique_Srflx instead of building a new object. Two
            /// reads therefore give the same reference while that field is unchanged, which lets
            /// CompareTo and Equals return on their first reference check.
            /// </summary>
            [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            [global::System.Diagnostics.DebuggerNonUserCode]
            public static RTCIceCandidateType Srflx
            {
                // The case number in this attribute (1) is the same tag that IsSrflx tests. Keep
                // the two in step if cases are reordered.
                [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
                [global::System.Diagnostics.DebuggerNonUserCode]
                get
                {
                    return WebRTC.RTCIceCandidateType._unique_Srflx;
                }
            }

            [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            [global::System.Diagnostics.DebuggerNonUserCode]
            public bool IsSrflx
            {
                [global::System.Diagnostics.DebuggerNonUserCode]
                get
                {
                    // Srflx sits between Host (0) and Prflx (2), so ordering puts it after Host
                    // and before Prflx.
                    return this._tag == 1;
                }
            }

            [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            [global::System.Diagnostics.DebuggerNonUserCode]
            public static RTCIceCandidateType Prflx
            {
                [CompilationMapping(SourceConstructFlags.UnionCase, 2)]
                [global::System.Diagnostics.DebuggerNonUserCode]
                get
                {
                    // Same pattern as Srflx: the getter reads a stored case object keyed to tag 2.
                    return WebRTC.RTCIceCandidateType._unique_Prflx;
                }
            }

            [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            [global::System.Diagnostics.DebuggerNonUserCode]
            public bool IsPrflx
            {
                [global::System.Diagnostics.DebuggerNonUserCode]
                get
                {
                    return this._tag == 2;
                }
            }

            /// <summary>
            /// Relay has the highest tag, 3, so it sorts after every other candidate type.
            /// </summary>
            [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            [global::System.Diagnostics.DebuggerNonUserCode]
            public static RTCIceCandidateType Relay
            {
                [CompilationMapping(SourceConstructFlags.UnionCase, 3)]
                [global::System.Diagnostics.DebuggerNonUserCode]
                get
                {
                    return WebRTC.RTCIceCandidateType._unique_Relay;
                }
            }

            [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            [global::System.Diagnostics.DebuggerNonUserCode]
            public bool IsRelay
            {
                [global::System.Diagnostics.DebuggerNonUserCode]
                get
                {
                    return this._tag == 3;
                }
            }

            /// <summary>
            /// Raw case number, 0 to 3 for this type. It is useful for switching, and it is the
            /// only value that equality, hashing and ordering look at.
            /// </summary>
            [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            [global::System.Diagnostics.DebuggerNonUserCode]
            public int Tag
            {
                [global::System.Diagnostics.DebuggerNonUserCode]
                get
                {
                    return this._tag;
                }
            }

            /// <summary>
            /// Formats this value with the "%+0.8A" structured-print pattern. SpecialName and
            /// DebuggerNonUserCode keep it out of normal member lists and out of step-through
            /// debugging.
            /// </summary>
            [global::System.Runtime.CompilerServices.SpecialName]
            [global::System.Diagnostics.DebuggerNonUserCode]
            internal object __DebugDisplay()
            {
                return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<RTCIceCandidateType, string>>(new PrintfFormat<FSharpFunc<RTCIceCandidateType, string>, Unit, string, string, string>("%+0.8A")).Invoke(this);
            }

            /// <summary>
            /// "%+A" prints a fieldless case by its case name, so Relay.ToString() gives "Relay".
            /// The text comes from the F# printer, not from the tag.
            /// </summary>
            public override string ToString()
            {
                return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<RTCIceCandidateType, string>>(new PrintfFormat<FSharpFunc<RTCIceCandidateType, string>, Unit, string, string, RTCIceCandidateType>("%+A")).Invoke(this);
            }

            /// <summary>
            /// Same reference gives 0, a null receiver sorts first (-1) and a null argument sorts
            /// last (1). Otherwise the result is the tag difference. For example, Srflx (1) against
            /// Relay (3) gives 1 - 3 = -2, so Srflx comes first. Tags are small, so the subtraction
            /// cannot overflow.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCode]
            public int CompareTo(RTCIceCandidateType obj)
            {
                if (object.ReferenceEquals(this, obj))
                {
                    return 0;
                }
                else
                {
                    if (object.ReferenceEquals(this, null))
                    {
                        return -1;
                    }
                    else
                    {
                        if (object.ReferenceEquals(obj, null))
                        {
                            return 1;
                        }
                        else
                        {
                            // Only the tags matter here: two distinct objects with the same tag
                            // compare as 0.
                            int num = this._tag;
                            int i = obj._tag;
                            return num != i ? num - i : 0;
                        }
                    }
                }
            }

            /// <summary>
            /// Casts, then uses the typed overload. A non-null object of another type throws
            /// InvalidCastException at the cast, while null casts to null and yields 1.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCode]
            public int CompareTo(object obj)
            {
                return this.CompareTo((RTCIceCandidateType)obj);
            }

            /// <summary>
            /// The comparer argument is not used. The cast runs before any check, so a wrong type
            /// throws even when the same object is passed; after that the steps match the typed
            /// CompareTo.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCode]
            public int CompareTo(object obj, global::System.Collections.IComparer comp)
            {
                RTCIceCandidateType rTCIceCandidateType = (RTCIceCandidateType)obj;
                if (object.ReferenceEquals(this, obj))
                {
                    return 0;
                }
                else
                {
                    if (object.ReferenceEquals(this, null))
                    {
                        return -1;
                    }
                    else
                    {
                        if (object.ReferenceEquals(obj, null))
                        {
                            return 1;
                        }
                        else
                        {
                            int num = this._tag;
                            int i = rTCIceCandidateType._tag;
                            return num != i ? num - i : 0;
                        }
                    }
                }
            }

            /// <summary>
            /// The hash is the tag itself, for example Prflx hashes to 2, and comp is ignored.
            /// Equal values share a tag, so they always share a hash.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCode]
            public int GetHashCode(global::System.Collections.IEqualityComparer comp)
            {
                if (this != null)
                {
                    return this._tag;
                }
                else
                {
                    return 0;
                }
            }

            /// <summary>
            /// Passes F#'s generic equality comparer to the overload above, which ignores it, so
            /// the result is still the tag.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCode]
            public sealed override int GetHashCode()
            {
                return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// Checks run in this order: reference, null receiver, null argument, type test, then
            /// tag. Any object that is not an RTCIceCandidateType gives false rather than throwing,
            /// unlike the CompareTo overloads.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCode]
            public bool Equals(object obj, global::System.Collections.IEqualityComparer comp)
            {
                if (object.ReferenceEquals(this, obj))
                {
                    return true;
                }
                else
                {
                    if (object.ReferenceEquals(this, null))
                    {
                        return false;
                    }
                    else
                    {
                        if (object.ReferenceEquals(obj, null))
                        {
                            return false;
                        }
                        else
                        {
                            if (!(obj is RTCIceCandidateType))
                            {
                                return false;
                            }
                            else
                            {
                                RTCIceCandidateType rTCIceCandidateType = (RTCIceCandidateType)obj;
                                return this._tag != rTCIceCandidateType._tag ? false : true;
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// The typed form skips the type test: a null argument is false, and otherwise equality
            /// means equal tags.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCode]
            public bool Equals(RTCIceCandidateType obj)
            {
                if (object.ReferenceEquals(this, obj))
                {
                    return true;
                }
                else
                {
                    if (object.ReferenceEquals(this, null))
                    {
                        return false;
                    }
                    else
                    {
                        if (object.ReferenceEquals(obj, null))
                        {
                            return false;
                        }
                        else
                        {
                            return this._tag != obj._tag ? false : true;
                        }
                    }
                }
            }

            /// <summary>
            /// The is-test also rejects null, so Equals(null) is false before the typed overload
            /// runs.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCode]
            public sealed override bool Equals(object obj)
            {
                if (!(obj is RTCIceCandidateType))
                {
                    return false;
                }
                else
                {
                    RTCIceCandidateType rTCIceCandidateType = (RTCIceCandidateType)obj;
                    return this.Equals(rTCIceCandidateType);
                }
            }
        }

        /// <summary>
        /// DebuggerDisplay shows __DebugDisplay() with nq, so the debugger lists the case name
        /// without quotes. SumType marks the class as a union, and Serializable lets the single tag
        /// field be serialized.
        /// </summary>
        [Serializable]
        [global::System.Diagnostics.DebuggerDisplayAttribute("{__DebugDisplay(),nq}")]
        [CompilationMapping(SourceConstructFlags.SumType)]
        public sealed class RTCSignalingState : IEquatable<WebRTC.RTCSignalingState>, global::System.Collections.IStructuralEquatable, IComparable<WebRTC.RTCSignalingState>, IComparable, global::System.Collections.IStructuralComparable
        {
            /// <summary>
            /// The case number, 0 to 5, set only in the constructor. Every Is* property, Tag,
            /// CompareTo, Equals and GetHashCode read this one field.
            /// </summary>
            [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            internal readonly int _tag;

            /// <summary>
            /// One instance per case is built when the type initializes. The static case properties
            /// return these, so every Stable read through the property is the same object.
            /// </summary>
            [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            internal static readonly RTCSignalingState _unique_Stable = new RTCSignalingState(0);

            [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            internal static readonly RTCSignalingState _unique_HaveLocalOffer = new RTCSignalingState(1);

            [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            internal static readonly RTCSignalingState _unique_HaveRemoteOffer = new RTCSignalingState(2);

            [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            internal static readonly RTCSignalingState _unique_HaveLocalPRAnswer = new RTCSignalingState(3);

            [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            internal static readonly RTCSignalingState _unique_HaveRemotePRAnswer = new RTCSignalingState(4);

            /// <summary>
            /// Closed has the largest tag, 5, so it sorts after every other signaling state.
            /// </summary>
            [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            internal static readonly RTCSignalingState _unique_Closed = new RTCSignalingState(5);

            /// <summary>
            /// Stores the tag with no range check. A tag outside 0 to 5 would give a value for
            /// which every Is* property is false, yet it would still compare, hash and print
            /// through the same tag-based paths.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCode]
            internal RTCSignalingState(int _tag)
            {
                this._tag = _tag;
            }

            /// <summary>
            /// Returns the shared tag-0 instance. Callers should get cases through these properties
            /// rather than the internal constructor, so that reference checks succeed.
            /// </summary>
            [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            [global::System.Diagnostics.DebuggerNonUserCode]
            public static RTCSignalingState Stable
            {
                [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
                [global::System.Diagnostics.DebuggerNonUserCode]
                get
                {
                    return WebRTC.RTCSignalingState._unique_Stable;
                }
            }

            [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            [global::System.Diagnostics.DebuggerNonUserCode]
            public bool IsStable
            {
                [global::System.Diagnostics.DebuggerNonUserCode]
                get
                {
                    // Tag 0 is the lowest, so Stable sorts before every other state.
                    return this._tag == 0;
                }
            }

            [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            [global::System.Diagnostics.DebuggerNonUserCode]
            public static RTCSignalingState HaveLocalOffer
            {
                // The case number 1 here must match the argument given to _unique_HaveLocalOffer
                // and the constant in IsHaveLocalOffer.
                [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
                [global::System.Diagnostics.DebuggerNonUserCode]
                get
                {
                    return WebRTC.RTCSignalingState._unique_HaveLocalOffer;
                }
            }

            [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            [global::System.Diagnostics.DebuggerNonUserCode]
            public bool IsHaveLocalOffer
            {
                [global::System.Diagnostics.DebuggerNonUserCode]
                get
                {
                    return this._tag == 1;
                }
            }

            [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            [global::System.Diagnostics.DebuggerNonUserCode]
            public static RTCSignalingState HaveRemoteOffer
            {
                [CompilationMapping(SourceConstructFlags.UnionCase, 2)]
                [global::System.Diagnostics.DebuggerNonUserCode]
                get
                {
                    return WebRTC.RTCSignalingState._unique_HaveRemoteOffer;
                }
            }

            [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            [global::System.Diagnostics.DebuggerNonUserCode]
            public bool IsHaveRemoteOffer
            {
                [global::System.Diagnostics.DebuggerNonUserCode]
                get
                {
                    return this._tag == 2;
                }
            }

            [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            [global::System.Diagnostics.DebuggerNonUserCode]
            public static RTCSignalingState HaveLocalPRAnswer
            {
                // The two provisional-answer states take tags 3 and 4, after both offer states and
                // before Closed.
                [CompilationMapping(SourceConstructFlags.UnionCase, 3)]
                [global::System.Diagnostics.DebuggerNonUserCode]
                get
                {
                    return WebRTC.RTCSignalingState._unique_HaveLocalPRAnswer;
                }
            }

            [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            [global::System.Diagnostics.DebuggerNonUserCode]
            public bool IsHaveLocalPRAnswer
            {
                [global::System.Diagnostics.DebuggerNonUserCode]
                get
                {
                    return this._tag == 3;
                }
            }

            [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            [global::System.Diagnostics.DebuggerNonUserCode]
            public static RTCSignalingState HaveRemotePRAnswer
            {
                [CompilationMapping(SourceConstructFlags.UnionCase, 4)]
                [global::System.Diagnostics.DebuggerNonUserCode]
                get
                {
                    return WebRTC.RTCSignalingState._unique_HaveRemotePRAnswer;
                }
            }

            [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            [global::System.Diagnostics.DebuggerNonUserCode]
            public bool IsHaveRemotePRAnswer
            {
                [global::System.Diagnostics.DebuggerNonUserCode]
                get
                {
                    return this._tag == 4;
                }
            }

            [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            [global::System.Diagnostics.DebuggerNonUserCode]
            public static RTCSignalingState Closed
            {
                // Closed is case 5, the last, matching _unique_Closed and IsClosed.
                [CompilationMapping(SourceConstructFlags.UnionCase, 5)]
                [global::System.Diagnostics.DebuggerNonUserCode]
                get
                {
                    return WebRTC.RTCSignalingState._unique_Closed;
                }
            }

            [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            [global::System.Diagnostics.DebuggerNonUserCode]
            public bool IsClosed
            {
                [global::System.Diagnostics.DebuggerNonUserCode]
                get
                {
                    return this._tag == 5;
                }
            }

            /// <summary>
            /// Raw case number 0 to 5. It is the single input to ordering and hashing, so Tag order
            /// is sort order.
            /// </summary>
            [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            [global::System.Diagnostics.DebuggerNonUserCode]
            public int Tag
            {
                [global::System.Diagnostics.DebuggerNonUserCode]
                get
                {
                    return this._tag;
                }
            }

            /// <summary>
            /// Target of the DebuggerDisplay attribute on this class. It prints through the
            /// "%+0.8A" structured-print pattern and returns the string as object.
            /// </summary>
            [global::System.Runtime.CompilerServices.SpecialName]
            [global::System.Diagnostics.DebuggerNonUserCode]
            internal object __DebugDisplay()
            {
                return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<RTCSignalingState, string>>(new PrintfFormat<FSharpFunc<RTCSignalingState, string>, Unit, string, string, string>("%+0.8A")).Invoke(this);
            }

            /// <summary>
            /// Prints the case name, for example "HaveRemoteOffer", through the "%+A" pattern.
            /// </summary>
            public override string ToString()
            {
                return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<RTCSignalingState, string>>(new PrintfFormat<FSharpFunc<RTCSignalingState, string>, Unit, string, string, RTCSignalingState>("%+A")).Invoke(this);
            }

            /// <summary>
            /// Same scheme as the candidate-type comparison. For example, HaveLocalOffer (1)
            /// against Closed (5) gives -4, so HaveLocalOffer comes first; Closed against Stable
            /// gives 5 - 0 = 5.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCode]
            public int CompareTo(RTCSignalingState obj)
            {
                if (object.ReferenceEquals(this, obj))
                {
                    return 0;
                }
                else
                {
                    if (object.ReferenceEquals(this, null))
                    {
                        return -1;
                    }
                    else
                    {
                        if (object.ReferenceEquals(obj, null))
                        {
                            return 1;
                        }
                        else
                        {
                            int num = this._tag;
                            int i = obj._tag;
                            return num != i ? num - i : 0;
                        }
                    }
                }
            }

            /// <summary>
            /// The cast throws InvalidCastException for a non-null object of another type, and null
            /// yields 1 through the typed overload.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCode]
            public int CompareTo(object obj)
            {
                return this.CompareTo((RTCSignalingState)obj);
            }

            /// <summary>
            /// comp is not used. The cast happens before the reference check, so a wrong-typed
            /// argument throws instead of returning.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCode]
            public int CompareTo(object obj, global::System.Collections.IComparer comp)
            {
                RTCSignalingState rTCSignalingState = (RTCSignalingState)obj;
                if (object.ReferenceEquals(this, obj))
                {
                    return 0;
                }
                else
                {
                    if (object.ReferenceEquals(this, null))
                    {
                        return -1;
                    }
                    else
                    {
                        if (object.ReferenceEquals(obj, null))
                        {
                            return 1;
                        }
                        else
                        {
                            int num = this._tag;
                            int i = rTCSignalingState._tag;
                            return num != i ? num - i : 0;
                        }
                    }
                }
            }

            /// <summary>
            /// Returns the tag, so Stable hashes to 0 and Closed to 5. Because hash values match
            /// tags one to one, distinct states never collide.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCode]
            public int GetHashCode(global::System.Collections.IEqualityComparer comp)
            {
                if (this != null)
                {
                    return this._tag;
                }
                else
                {
                    return 0;
                }
            }

            /// <summary>
            /// Uses the overload above, which ignores the comparer it is handed.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCode]
            public sealed override int GetHashCode()
            {
                return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// Returns false, without throwing, for null or foreign types, and otherwise compares
            /// tags.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCode]
            public bool Equals(object obj, global::System.Collections.IEqualityComparer comp)
            {
                if (object.ReferenceEquals(this, obj))
                {
                    return true;
                }
                else
                {
                    if (object.ReferenceEquals(this, null))
                    {
                        return false;
                    }
                    else
                    {
                        if (object.ReferenceEquals(obj, null))
                        {
                            return false;
                        }
                        else
                        {
                            if (!(obj is RTCSignalingState))
                            {
                                return false;
                            }
                            else
                            {
                                RTCSignalingState rTCSignalingState = (RTCSignalingState)obj;
                                return this._tag != rTCSignalingState._tag ? false : true;
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// A null argument gives false. Two distinct instances with the same tag, such as one
            /// built through the internal constructor, are still equal.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCode]
            public bool Equals(RTCSignalingState obj)
            {
                if (object.ReferenceEquals(this, obj))
                {
                    return true;
                }
                else
                {
                    if (object.ReferenceEquals(this, null))
                    {
                        return false;
                    }
                    else
                    {
                        if (object.ReferenceEquals(obj, null))
                        {
                            return false;
                        }
                        else
                        {
                            return this._tag != obj._tag ? false : true;
                        }
                    }
                }
            }

            /// <summary>
            /// The is-test filters out null and other types before the typed comparison.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCode]
            public sealed override bool Equals(object obj)
            {
                if (!(obj is RTCSignalingState))
                {
                    return false;
                }
                else
                {
                    RTCSignalingState rTCSignalingState = (RTCSignalingState)obj;
                    return this.Equals(rTCSignalingState);
                }
            }
        }

        [Serializable]
        [CompilationMapping(SourceConstructFlags.RecordType)]
        public sealed partial class RTCIceCandidate : IEquatable<WebRTC.RTCIceCandidate>, global::System.Collections.IStructuralEquatable, IComparable<WebRTC.RTCIceCandidate>, IComparable, global::System.Collections.IStructuralComparable
        {
            /// <summary>
            /// The candidate text. It is stored as given, and null is allowed: the hash treats it
            /// as 0, and ordinal comparison puts null first.
            /// </summary>
            [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            internal string _candidate;

            /// <summary>
            /// An optional media id. In F#, None is represented as null, so this field can be null
            /// while the option is still valid.
            /// </summary>
            [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            internal FSharpOption<string> _sdpMid;

            /// <summary>
            /// An optional unsigned m-line index. Unsigned means it cannot hold a negative index.
            /// </summary>
            [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            internal FSharpOption<uint> _sdpMLineIndex;

            /// <summary>
            /// Field position 0 makes this the first key in ordering: two candidates with different
            /// text are ordered by text alone.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.Field, 0)]
            public string candidate
            {
                [global::System.Diagnostics.DebuggerNonUserCode]
                get
                {
                    return this._candidate;
                }
            }

            /// <summary>
            /// Position 1: consulted in ordering only when the candidate strings compare equal.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.Field, 1)]
            public FSharpOption<string> sdpMid
            {
                [global::System.Diagnostics.DebuggerNonUserCode]
                get
                {
                    return this._sdpMid;
                }
            }

            /// <summary>
            /// Position 2, the last key in ordering, but the first value mixed into the hash.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.Field, 2)]
            public FSharpOption<uint> sdpMLineIndex
            {
                [global::System.Diagnostics.DebuggerNonUserCode]
                get
                {
                    return this._sdpMLineIndex;
                }
            }

            /// <summary>
            /// Stores all three arguments unchanged, with no null, format or range checks.
            /// </summary>
            public RTCIceCandidate(string candidate, FSharpOption<string> sdpMid, FSharpOption<uint> sdpMLineIndex)
            {
                this._candidate = candidate;
                this._sdpMid = sdpMid;
                this._sdpMLineIndex = sdpMLineIndex;
            }

            /// <summary>
            /// "%+A" prints the record with its field names and values, so option fields appear as
            /// Some or None.
            /// </summary>
            public override string ToString()
            {
                return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<RTCIceCandidate, string>>(new PrintfFormat<FSharpFunc<RTCIceCandidate, string>, Unit, string, string, RTCIceCandidate>("%+A")).Invoke(this);
            }

            /// <summary>
            /// Orders records field by field and returns the first non-zero result. For example,
            /// candidates "a" and "b" differ at the first key, so the result is negative whatever
            /// sdpMid and sdpMLineIndex hold. Null handling on the receiver and argument matches
            /// the union types.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCode]
            public int CompareTo(RTCIceCandidate obj)
            {
                if (object.ReferenceEquals(this, obj))
                {
                    return 0;
                }
                else
                {
                    if (object.ReferenceEquals(this, null))
                    {
                        return -1;
                    }
                    else
                    {
                        if (object.ReferenceEquals(obj, null))
                        {
                            return 1;
                        }
                        else
                        {
                            int num = 0;
                            // Ordinal comparison on UTF-16 code units, culture-independent. It may
                            // return any magnitude, so callers should rely only on the sign. Two
                            // null strings compare equal, and null sorts before any string.
                            num = string.CompareOrdinal(this._candidate, obj._candidate);
                            if (num < 0)
                            {
                                return num;
                            }
                            else
                            {
                                if (num > 0)
                                {
                                    return num;
                                }
                                else
                                {
                                    // Options go through F# generic comparison, where None orders
                                    // before any Some and two Some values compare by their
                                    // contents.
                                    num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpOption<string>>(LanguagePrimitives.GenericComparer, this._sdpMid, obj._sdpMid);
                                    if (num < 0)
                                    {
                                        return num;
                                    }
                                    else
                                    {
                                        if (num > 0)
                                        {
                                            return num;
                                        }
                                        else
                                        {
                                            // The final field's result is returned directly, so
                                            // records with all three fields equal compare as 0.
                                            return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpOption<uint>>(LanguagePrimitives.GenericComparer, this._sdpMLineIndex, obj._sdpMLineIndex);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// A non-null object of another type throws InvalidCastException at the cast, and null
            /// returns 1.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCode]
            public int CompareTo(object obj)
            {
                return this.CompareTo((RTCIceCandidate)obj);
            }

            /// <summary>
            /// Like the typed CompareTo, except that the option fields use the supplied comparer.
            /// The candidate string still uses ordinal comparison, and the cast runs before the
            /// reference check.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCode]
            public int CompareTo(object obj, global::System.Collections.IComparer comp)
            {
                RTCIceCandidate rTCIceCandidate = (RTCIceCandidate)obj;
                if (object.ReferenceEquals(this, obj))
                {
                    return 0;
                }
                else
                {
                    if (object.ReferenceEquals(this, null))
                    {
                        return -1;
                    }
                    else
                    {
                        if (object.ReferenceEquals(obj, null))
                        {
                            return 1;
                        }
                        else
                        {
                            int num = 0;
                            num = string.CompareOrdinal(this._candidate, rTCIceCandidate._candidate);
                            if (num < 0)
                            {
                                return num;
                            }
                            else
                            {
                                if (num > 0)
                                {
                                    return num;
                                }
                                else
                                {
                                    // Passing comp here lets callers decide how the optional media
                                    // ids order.
                                    num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpOption<string>>(comp, this._sdpMid, rTCIceCandidate._sdpMid);
                                    if (num < 0)
                                    {
                                        return num;
                                    }
                                    else
                                    {
                                        if (num > 0)
                                        {
                                            return num;
                                        }
                                        else
                                        {
                                            return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpOption<uint>>(comp, this._sdpMLineIndex, rTCIceCandidate._sdpMLineIndex);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Folds the fields into one hash in reverse order: index, then media id, then
            /// candidate text. Each step adds a fixed constant and the field hash to the running
            /// value shifted left by 6 and right by 2, and the int arithmetic wraps on overflow.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCode]
            public int GetHashCode(global::System.Collections.IEqualityComparer comp)
            {
                if (this != null)
                {
                    int num = 0;
                    // num starts at 0, so both shift terms vanish here and num becomes -1640531527
                    // plus the index hash. With index None (null) and a zero option hash, num is
                    // just -1640531527.
                    num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharpOption<uint>>(comp, this._sdpMLineIndex) + ((num << 6) + (num >> 2)));
                    num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharpOption<string>>(comp, this._sdpMid) + ((num << 6) + (num >> 2)));
                    // The candidate uses string.GetHashCode rather than comp, and null contributes
                    // 0. Equal candidate strings therefore hash alike whatever comparer is passed.
                    return -1640531527 + ((this._candidate == null ? 0 : this._candidate.GetHashCode()) + ((num << 6) + (num >> 2)));
                }
                else
                {
                    return 0;
                }
            }
        }
    }
}

#pragma warning restore 1182
