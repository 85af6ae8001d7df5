/*
 * Defines small closed sets of ICE-related values as sealed classes: the component (RTP or RTCP),
 * the transport protocol, the TCP candidate type and the candidate type. Each case is a cached
 * static instance told apart only by an integer tag. Callers get cases from the static properties
 * and test them with the Is* properties or Tag; code outside the assembly cannot construct new
 * ones because the constructors are internal. Equality, hashing and ordering all reduce to
 * comparing tags, so the order in which cases are declared is also their sort order. ToString and
 * the debugger display format values through FSharp.Core's printf-style %A formatting.
 */
namespace WelsaRen
{
    using System;
    using System.Collections;
    using System.Diagnostics;
    using System.Runtime.CompilerServices;
    using Microsoft.FSharp.Core;

    public static partial class WebRTC
    {
        public sealed partial class RTCIceComponent : IEquatable<RTCIceComponent>, IStructuralEquatable, IComparable<RTCIceComponent>, IComparable, IStructuralComparable
        {
            /// <summary>
            /// Shared instance for tag 0. The RTP property hands out this object, so every RTP
            /// obtained through it is the same reference.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal static readonly RTCIceComponent _unique_RTP = new RTCIceComponent(0);

            /// <summary>
            /// Shared instance for tag 1, returned by the RTCP property.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal static readonly RTCIceComponent _unique_RTCP = new RTCIceComponent(1);

            /// <summary>
            /// The tag is stored as given, with no range check. An instance built with any tag
            /// other than 0 or 1 would answer false to both IsRTP and IsRTCP.
            /// </summary>
            [DebuggerNonUserCode]
            internal RTCIceComponent(int _tag)
            {
                this._tag = _tag;
            }

            [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            [DebuggerNonUserCode]
            public static RTCIceComponent RTP => _unique_RTP;

            /// <summary>
            /// Reads through Tag rather than the field; the result is the same because Tag returns
            /// the field unchanged.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            [DebuggerNonUserCode]
            public bool IsRTP => Tag == 0;

            [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            [DebuggerNonUserCode]
            public static RTCIceComponent RTCP => _unique_RTCP;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            [DebuggerNonUserCode]
            public bool IsRTCP => Tag == 1;

            /// <summary>
            /// The raw discriminator: 0 for RTP and 1 for RTCP. Switching on it avoids a chain of
            /// Is* checks.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            [DebuggerNonUserCode]
            public int Tag => _tag;

            /// <summary>
            /// Produces the text the debugger shows for this value. It uses a different format
            /// string from ToString, so the two texts need not match.
            /// </summary>
            [SpecialName]
            [DebuggerNonUserCode]
            internal object __DebugDisplay()
            {
                // Builds a formatter from the format string, applies it to this value and returns
                // the resulting string.
                return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<RTCIceComponent, string>, Unit, string, string, string>("%+0.8A")).Invoke(this);
            }

            public override string ToString()
            {
                // Formats this value with %A structured printing and the + flag, using a fresh
                // format object on each call.
                return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<RTCIceComponent, string>, Unit, string, string, RTCIceComponent>("%+A")).Invoke(this);
            }
            /// <summary>
            /// Orders by tag. For example, RTP.CompareTo(RTCP) gives 0 - 1 = -1. A null argument
            /// gives 1, so any instance sorts after null.
            /// </summary>
            [DebuggerNonUserCode]
            public int CompareTo(RTCIceComponent obj)
            {
                if (this != null)
                {
                    var obj2 = this;
                    if (obj != null)
                    {
                        var obj3 = obj;
                        int _tag = obj2._tag;
                        int _tag2 = obj3._tag;
                        if (_tag == _tag2)
                        {
                            return 0;
                        }

                        // With tags limited to 0 and 1, this difference is -1 or 1. Callers should
                        // still test only the sign.
                        return _tag - _tag2;
                    }

                    return 1;
                }

                if (obj != null)
                {
                    return -1;
                }

                return 0;
            }

            /// <summary>
            /// The cast throws InvalidCastException when obj is some other type. A null obj casts
            /// to null and returns 1 through the typed overload.
            /// </summary>
            [DebuggerNonUserCode]
            public int CompareTo(object obj)
            {
                return CompareTo((RTCIceComponent)obj);
            }

            /// <summary>
            /// The comparer argument is ignored. The result matches the typed CompareTo for the
            /// same pair.
            /// </summary>
            [DebuggerNonUserCode]
            public int CompareTo(object obj, IComparer comp)
            {
                // The cast runs before any null check, so an argument of the wrong type throws
                // before anything is compared.
                RTCIceComponent other = (RTCIceComponent)obj;
                if (this != null)
                {
                    if ((RTCIceComponent)obj != null)
                    {
                        var self = this;
                        int _tag = self._tag;
                        int _tag2 = other._tag;
                        if (_tag == _tag2)
                        {
                            return 0;
                        }

                        return _tag - _tag2;
                    }

                    return 1;
                }

                if ((RTCIceComponent)obj != null)
                {
                    return -1;
                }

                return 0;
            }

            /// <summary>
            /// The comparer is ignored and the hash is the tag itself: RTP hashes to 0 and RTCP to
            /// 1. Equal values therefore hash equally.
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
                // Passes FSharp.Core's generic equality comparer, which the overload above
                // ignores, so the hash always equals Tag.
                return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// Uses a type test rather than a cast, so an argument of another type returns false
            /// instead of throwing, unlike CompareTo(object, IComparer).
            /// </summary>
            [DebuggerNonUserCode]
            public bool Equals(object obj, IEqualityComparer comp)
            {
                if (this != null)
                {
                    var rTCIceComponent = obj as RTCIceComponent;
                    if (rTCIceComponent != null)
                    {
                        var obj2 = rTCIceComponent;
                        return _tag == obj2._tag;
                    }

                    return false;
                }

                return obj == null;
            }

            /// <summary>
            /// Compares tags, not references, so two instances with the same tag are equal even if
            /// they are different objects. A null argument returns false.
            /// </summary>
            [DebuggerNonUserCode]
            public bool Equals(RTCIceComponent obj)
            {
                if (this != null)
                {
                    var obj2 = this;
                    if (obj != null)
                    {
                        var obj3 = obj;
                        int _tag = obj2._tag;
                        int _tag2 = obj3._tag;
                        return _tag == _tag2;
                    }

                    return false;
                }

                return obj == null;
            }

            [DebuggerNonUserCode]
            public sealed override bool Equals(object obj)
            {
                // Null and objects of other types both fail the type test and give false. Only a
                // matching instance reaches the typed Equals.
                var rTCIceComponent = obj as RTCIceComponent;
                if (rTCIceComponent != null)
                {
                    return Equals(rTCIceComponent);
                }

                return false;
            }
        }

        /// <summary>Indicates the protocol used to transmit the candidate.</summary>
        [Serializable]
        [CompilationMapping(SourceConstructFlags.SumType)]
        [DebuggerDisplay("{__DebugDisplay(),nq}")]
        public sealed class RTCIceProtocol : IEquatable<RTCIceProtocol>, IStructuralEquatable, IComparable<RTCIceProtocol>, IComparable, IStructuralComparable
        {
            /// <summary>
            /// Case discriminator, fixed at construction: 0 for UDP and 1 for TCP. Every equality,
            /// hash and ordering member reads only this field.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly int _tag;

            /// <summary>
            /// Shared UDP instance (tag 0). Every access through the UDP property yields this same
            /// object.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal static readonly RTCIceProtocol _unique_UDP = new RTCIceProtocol(0);

            /// <summary>
            /// Shared TCP instance (tag 1). Every access through the TCP property yields this same
            /// object.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal static readonly RTCIceProtocol _unique_TCP = new RTCIceProtocol(1);

            /// <summary>
            /// Internal constructor that stores the tag unchecked. Only the two static fields above
            /// create instances here.
            /// </summary>
            [DebuggerNonUserCode]
            internal RTCIceProtocol(int _tag)
            {
                this._tag = _tag;
            }

            [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            [DebuggerNonUserCode]
            public static RTCIceProtocol UDP => _unique_UDP;

            /// <summary>
            /// True only for tag 0. Because the test is on the tag, an equal instance that is not
            /// the shared object also passes.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            [DebuggerNonUserCode]
            public bool IsUDP => Tag == 0;

            [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            [DebuggerNonUserCode]
            public static RTCIceProtocol TCP => _unique_TCP;

            /// <summary>
            /// True only for tag 1, the TCP case.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            [DebuggerNonUserCode]
            public bool IsTCP => Tag == 1;

            /// <summary>
            /// Exposes the discriminator: UDP is 0 and TCP is 1.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            [DebuggerNonUserCode]
            public int Tag => _tag;

            /// <summary>
            /// Called by the class's DebuggerDisplay attribute. Its nq option shows the returned
            /// text without surrounding quotes.
            /// </summary>
            [SpecialName]
            [DebuggerNonUserCode]
            internal object __DebugDisplay()
            {
                return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<RTCIceProtocol, string>, Unit, string, string, string>("%+0.8A")).Invoke(this);
            }

            public override string ToString()
            {
                // Builds a fresh %+A formatter on each call and applies it to this value.
                return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<RTCIceProtocol, string>, Unit, string, string, RTCIceProtocol>("%+A")).Invoke(this);
            }
            /// <summary>
            /// Tag order puts UDP before TCP. For example, TCP.CompareTo(UDP) gives 1 - 0 = 1, and
            /// any instance compared with null gives 1.
            /// </summary>
            [DebuggerNonUserCode]
            public int CompareTo(RTCIceProtocol obj)
            {
                if (this != null)
                {
                    var obj2 = this;
                    if (obj != null)
                    {
                        var obj3 = obj;
                        int _tag = obj2._tag;
                        int _tag2 = obj3._tag;
                        if (_tag == _tag2)
                        {
                            return 0;
                        }

                        return _tag - _tag2;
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
                // Non-generic entry point. It casts to RTCIceProtocol and throws for other types;
                // a null argument returns 1.
                return CompareTo((RTCIceProtocol)obj);
            }

            /// <summary>
            /// Gives the same ordering as the typed overload; the supplied comparer is never
            /// consulted.
            /// </summary>
            [DebuggerNonUserCode]
            public int CompareTo(object obj, IComparer comp)
            {
                RTCIceProtocol other = (RTCIceProtocol)obj;
                if (this != null)
                {
                    if ((RTCIceProtocol)obj != null)
                    {
                        var self = this;
                        int _tag = self._tag;
                        int _tag2 = other._tag;
                        if (_tag == _tag2)
                        {
                            return 0;
                        }

                        return _tag - _tag2;
                    }

                    return 1;
                }

                if ((RTCIceProtocol)obj != null)
                {
                    return -1;
                }

                return 0;
            }

            /// <summary>
            /// The hash is the tag, 0 or 1; the comparer plays no part.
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
                // Delegates to the structural overload, so GetHashCode() returns Tag.
                return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// A non-protocol argument yields false rather than an exception.
            /// </summary>
            [DebuggerNonUserCode]
            public bool Equals(object obj, IEqualityComparer comp)
            {
                if (this != null)
                {
                    var rTCIceProtocol = obj as RTCIceProtocol;
                    if (rTCIceProtocol != null)
                    {
                        var obj2 = rTCIceProtocol;
                        return _tag == obj2._tag;
                    }

                    return false;
                }

                return obj == null;
            }

            /// <summary>
            /// Equality is tag equality. For example, UDP.Equals(TCP) compares 0 with 1 and returns
            /// false.
            /// </summary>
            [DebuggerNonUserCode]
            public bool Equals(RTCIceProtocol obj)
            {
                if (this != null)
                {
                    var obj2 = this;
                    if (obj != null)
                    {
                        var obj3 = obj;
                        int _tag = obj2._tag;
                        int _tag2 = obj3._tag;
                        return _tag == _tag2;
                    }

                    return false;
                }

                return obj == null;
            }

            [DebuggerNonUserCode]
            public sealed override bool Equals(object obj)
            {
                // Filters by type first, so null or a foreign object gives false before the typed
                // comparison runs.
                var rTCIceProtocol = obj as RTCIceProtocol;
                if (rTCIceProtocol != null)
                {
                    return Equals(rTCIceProtocol);
                }

                return false;
            }
        }

        /// <summary>The type of candidate.</summary>
        [Serializable]
        [CompilationMapping(SourceConstructFlags.SumType)]
        [DebuggerDisplay("{__DebugDisplay(),nq}")]
        public sealed class RTCIceTcpCandidateType : IEquatable<RTCIceTcpCandidateType>, IStructuralEquatable, IComparable<RTCIceTcpCandidateType>, IComparable, IStructuralComparable
        {
            /// <summary>
            /// Case discriminator: 0 for Active, 1 for Passive and 2 for SO. It is the only state
            /// the comparison and hashing members read.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly int _tag;

            /// <summary>
            /// Shared Active instance, tag 0.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal static readonly RTCIceTcpCandidateType _unique_Active = new RTCIceTcpCandidateType(0);

            /// <summary>
            /// Shared Passive instance, tag 1.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal static readonly RTCIceTcpCandidateType _unique_Passive = new RTCIceTcpCandidateType(1);

            /// <summary>
            /// Shared SO instance, tag 2, the highest tag in this class.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal static readonly RTCIceTcpCandidateType _unique_SO = new RTCIceTcpCandidateType(2);

            /// <summary>
            /// Internal constructor with no range check. A tag outside 0 to 2 would match none of
            /// the Is* properties.
            /// </summary>
            [DebuggerNonUserCode]
            internal RTCIceTcpCandidateType(int _tag)
            {
                this._tag = _tag;
            }

            [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            [DebuggerNonUserCode]
            public static RTCIceTcpCandidateType Active => _unique_Active;

            /// <summary>
            /// True only when the tag is 0.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            [DebuggerNonUserCode]
            public bool IsActive => Tag == 0;

            [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            [DebuggerNonUserCode]
            public static RTCIceTcpCandidateType Passive => _unique_Passive;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            [DebuggerNonUserCode]
            public bool IsPassive => Tag == 1;

            [CompilationMapping(SourceConstructFlags.UnionCase, 2)]
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            [DebuggerNonUserCode]
            public static RTCIceTcpCandidateType SO => _unique_SO;

            /// <summary>
            /// True only when the tag is 2.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            [DebuggerNonUserCode]
            public bool IsSO => Tag == 2;

            /// <summary>
            /// Exposes the discriminator, 0 to 2, for callers that switch on it.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            [DebuggerNonUserCode]
            public int Tag => _tag;

            /// <summary>
            /// Debugger text for this class, computed on demand with the %+0.8A format.
            /// </summary>
            [SpecialName]
            [DebuggerNonUserCode]
            internal object __DebugDisplay()
            {
                return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<RTCIceTcpCandidateType, string>, Unit, string, string, string>("%+0.8A")).Invoke(this);
            }

            public override string ToString()
            {
                return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<RTCIceTcpCandidateType, string>, Unit, string, string, RTCIceTcpCandidateType>("%+A")).Invoke(this);
            }
            /// <summary>
            /// Orders by tag difference, so results are not limited to -1 and 1. For example,
            /// SO.CompareTo(Active) gives 2 - 0 = 2, and Active.CompareTo(SO) gives -2.
            /// </summary>
            [DebuggerNonUserCode]
            public int CompareTo(RTCIceTcpCandidateType obj)
            {
                if (this != null)
                {
                    var obj2 = this;
                    if (obj != null)
                    {
                        var obj3 = obj;
                        int _tag = obj2._tag;
                        int _tag2 = obj3._tag;
                        if (_tag == _tag2)
                        {
                            return 0;
                        }

                        // Callers must test the sign of this result; testing for equality with 1
                        // or -1 would miss the SO versus Active case.
                        return _tag - _tag2;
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
                // Throws InvalidCastException for arguments of other types. A null argument
                // returns 1.
                return CompareTo((RTCIceTcpCandidateType)obj);
            }

            [DebuggerNonUserCode]
            public int CompareTo(object obj, IComparer comp)
            {
                // The cast happens up front, so a wrong-typed argument throws even though the
                // comparer is unused.
                RTCIceTcpCandidateType other = (RTCIceTcpCandidateType)obj;
                if (this != null)
                {
                    if ((RTCIceTcpCandidateType)obj != null)
                    {
                        var self = this;
                        int _tag = self._tag;
                        int _tag2 = other._tag;
                        if (_tag == _tag2)
                        {
                            return 0;
                        }

                        return _tag - _tag2;
                    }

                    return 1;
                }

                if ((RTCIceTcpCandidateType)obj != null)
                {
                    return -1;
                }

                return 0;
            }

            /// <summary>
            /// Returns the tag: 0, 1 or 2 for Active, Passive and SO. The comparer is ignored.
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
            /// Returns false for null or for any object that is not an RTCIceTcpCandidateType.
            /// </summary>
            [DebuggerNonUserCode]
            public bool Equals(object obj, IEqualityComparer comp)
            {
                if (this != null)
                {
                    var rTCIceTcpCandidateType = obj as RTCIceTcpCandidateType;
                    if (rTCIceTcpCandidateType != null)
                    {
                        var obj2 = rTCIceTcpCandidateType;
                        return _tag == obj2._tag;
                    }

                    return false;
                }

                return obj == null;
            }

            /// <summary>
            /// True exactly when both tags match; the objects need not be the same reference.
            /// </summary>
            [DebuggerNonUserCode]
            public bool Equals(RTCIceTcpCandidateType obj)
            {
                if (this != null)
                {
                    var obj2 = this;
                    if (obj != null)
                    {
                        var obj3 = obj;
                        int _tag = obj2._tag;
                        int _tag2 = obj3._tag;
                        return _tag == _tag2;
                    }

                    return false;
                }

                return obj == null;
            }

            /// <summary>
            /// Routes matching instances to the typed Equals and rejects everything else with
            /// false.
            /// </summary>
            [DebuggerNonUserCode]
            public sealed override bool Equals(object obj)
            {
                var rTCIceTcpCandidateType = obj as RTCIceTcpCandidateType;
                if (rTCIceTcpCandidateType != null)
                {
                    return Equals(rTCIceTcpCandidateType);
                }

                return false;
            }
        }

        /// <summary>Indicates the type of candidate found.</summary>
        [Serializable]
        [CompilationMapping(SourceConstructFlags.SumType)]
        [DebuggerDisplay("{__DebugDisplay(),nq}")]
        public sealed partial class RTCIceCandidateType : IEquatable<RTCIceCandidateType>, IStructuralEquatable, IComparable<RTCIceCandidateType>, IComparable, IStructuralComparable
        {
            /// <summary>
            /// Case discriminator, set once at construction. The static fields below assign tags 0
            /// to 3 in declaration order.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly int _tag;

            /// <summary>
            /// Shared Host instance, tag 0.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal static readonly RTCIceCandidateType _unique_Host = new RTCIceCandidateType(0);

            /// <summary>
            /// Shared instance with tag 1, held in _unique_Srflx.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal static readonly RTCIceCandidateType _unique_Srflx = new RTCIceCandidateType(1);

            /// <summary>
            /// Shared instance with tag 2, held in _unique_Prflx.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal static readonly RTCIceCandidateType _unique_Prflx = new RTCIceCandidateType(2);

            /// <summary>
            /// Shared instance with tag 3, held in _unique_Relay.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal static readonly RTCIceCandidateType _unique_Relay = new RTCIceCandidateType(3);

            /// <summary>
            /// Internal constructor that stores the tag without validation. Instances come from the
            /// four static fields above.
            /// </summary>
            [DebuggerNonUserCode]
            internal RTCIceCandidateType(int _tag)
            {
                this._tag = _tag;
            }

            /// <summary>
            /// Returns the shared tag 0 instance, so repeated reads of Host give the same
            /// reference.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            [DebuggerNonUserCode]
            public static RTCIceCandidateType Host => _unique_Host;
        }
    }
}
