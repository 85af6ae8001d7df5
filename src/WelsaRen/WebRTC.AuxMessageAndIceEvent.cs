/*
 * Gives value semantics to WebRTC ICE data and defines a tagged message type. RTCIceCandidate gets
 * field-by-field equality. RTCPeerConnectionIceEvent pairs an optional candidate with an optional
 * URL and supports equality, ordering and hashing. AuxMessage is a closed set of five cases told
 * apart by an integer tag. Across these types, comparisons check fields in a fixed order and stop
 * at the first difference; AuxMessage compares tags first and looks at a payload only for the
 * Candidate and Description cases. The payload-free cases share one static instance each, and the
 * payload cases are subclasses built through NewCandidate and NewDescription.
 */
using System;

namespace WelsaRen
{
    public static partial class WebRTC
    {
        public sealed partial class RTCIceCandidate : IEquatable<RTCIceCandidate>, IComparable<RTCIceCandidate>, System.IComparable, System.Collections.IStructuralEquatable, System.Collections.IStructuralComparable {
            /// <summary>
            /// Hashes by delegating to the IEqualityComparer overload with F#'s default generic
            /// equality comparer, so the plain GetHashCode and the structural one follow the same
            /// rules.
            /// </summary>
            [System.Diagnostics.DebuggerNonUserCode]
            public override sealed int GetHashCode()
            {
                return GetHashCode(Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// Structural equality used when F# or IStructuralEquatable callers pass their own
            /// comparer; that comparer is applied to _sdpMid and _sdpMLineIndex, while _candidate
            /// is always compared as a plain string.
            /// </summary>
            [System.Diagnostics.DebuggerNonUserCode]
            public bool Equals(object obj, System.Collections.IEqualityComparer comp)
            {
                if (this != null)
                {
                    // The as cast yields null for any object that is not an RTCIceCandidate, so
                    // mixed-type comparisons fall into the false branch rather than throwing.
                    var other = obj as RTCIceCandidate;
                    if (other != null)
                    {
                        // Checks _candidate first with string.Equals, which treats two null
                        // strings as equal, then _sdpMid, then _sdpMLineIndex; the nested
                        // conditionals stop at the first mismatch, so later fields are never
                        // examined once an earlier one differs.
                        return string.Equals(_candidate, other._candidate) ? Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, _sdpMid, other._sdpMid) ? Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, _sdpMLineIndex, other._sdpMLineIndex) : false : false;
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
            /// Typed equality with the same field order as the comparer overload, but using F#'s
            /// equivalence-relation generic equality for the two non-string fields instead of a
            /// caller-supplied comparer.
            /// </summary>
            [System.Diagnostics.DebuggerNonUserCode]
            public bool Equals(RTCIceCandidate obj)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        return string.Equals(_candidate, obj._candidate) ? Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(_sdpMid, obj._sdpMid) ? Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(_sdpMLineIndex, obj._sdpMLineIndex) : false : false;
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
            /// A null or differently typed argument gives false; otherwise the typed Equals
            /// decides.
            /// </summary>
            [System.Diagnostics.DebuggerNonUserCode]
            public override sealed bool Equals(object obj)
            {
                var other = obj as RTCIceCandidate;
                return other != null && Equals(other);
            }
        }

        /// <summary>
        /// Record of the two values carried by an ICE event; the constructor assigns both fields
        /// and the properties expose them without setters.
        /// </summary>
        [System.Serializable]
        [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.RecordType)]
        public sealed class RTCPeerConnectionIceEvent : IEquatable<RTCPeerConnectionIceEvent>, IComparable<RTCPeerConnectionIceEvent>, System.IComparable, System.Collections.IStructuralEquatable, System.Collections.IStructuralComparable {
            /// <summary>
            /// Optional candidate; F# None is represented by null at runtime, so a null here means
            /// no candidate rather than an error.
            /// </summary>
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal Microsoft.FSharp.Core.FSharpOption<RTCIceCandidate> _candidate;

            /// <summary>
            /// Optional URL string, again None when absent.
            /// </summary>
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal Microsoft.FSharp.Core.FSharpOption<string> _url;

            /// <summary>
            /// Field index 0 tells F# reflection and %A printing that Candidate comes before Url;
            /// keep these indexes in step with the comparison and equality order below.
            /// </summary>
            [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 0)]
            public Microsoft.FSharp.Core.FSharpOption<RTCIceCandidate> Candidate { [System.Diagnostics.DebuggerNonUserCode] get { return _candidate; } }

            [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 1)]
            public Microsoft.FSharp.Core.FSharpOption<string> Url { [System.Diagnostics.DebuggerNonUserCode] get { return _url; } }

            /// <summary>
            /// Accepts either argument as None without validation; no other state is initialised.
            /// </summary>
            public RTCPeerConnectionIceEvent(Microsoft.FSharp.Core.FSharpOption<RTCIceCandidate> candidate, Microsoft.FSharp.Core.FSharpOption<string> url)
            {
                _candidate = candidate;
                _url = url;
            }

            /// <summary>
            /// Formats with %+A, the F# structured printer, which writes the record with its field
            /// names.
            /// </summary>
            public override string ToString()
            {
                return Microsoft.FSharp.Core.ExtraTopLevelOperators
                    .PrintFormatToString<Microsoft.FSharp.Core.FSharpFunc<RTCPeerConnectionIceEvent, string>>(
                        (Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.FSharpFunc<RTCPeerConnectionIceEvent, string>,
                            Microsoft.FSharp.Core.Unit,
                            string, string>)
                        new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.FSharpFunc<RTCPeerConnectionIceEvent, string>
                            , Microsoft.FSharp.Core.Unit, string, string, RTCPeerConnectionIceEvent>("%+A")).Invoke(this);
            }

            /// <summary>
            /// Orders lexicographically: candidates first, then URLs only when the candidates
            /// compare equal, both through F#'s default generic comparer.
            /// </summary>
            [System.Diagnostics.DebuggerNonUserCode]
            public int CompareTo(RTCPeerConnectionIceEvent obj)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        int result = Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(
                            Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer, _candidate, obj._candidate);
                        // A nonzero candidate result is final, so for two events the URL only
                        // breaks ties between equal candidates.
                        if (result < 0)
                        {
                            return result;
                        }
                        if (result > 0)
                        {
                            return result;
                        }
                        return Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(
                            Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer, _url, obj._url);
                    }
                    else
                    {
                        // A non-null event sorts after null.
                        return 1;
                    }
                }
                else
                {
                    return obj == null ? 0 : -1;
                }
            }

            /// <summary>
            /// The direct cast throws InvalidCastException for a value of another type; a null
            /// argument casts to null and so yields 1.
            /// </summary>
            [System.Diagnostics.DebuggerNonUserCode]
            public int CompareTo(object obj)
            {
                return CompareTo((RTCPeerConnectionIceEvent)obj);
            }

            /// <summary>
            /// Same lexicographic order as the typed CompareTo, but the caller's comparer is passed
            /// down to both field comparisons.
            /// </summary>
            [System.Diagnostics.DebuggerNonUserCode]
            public int CompareTo(object obj, System.Collections.IComparer comp)
            {
                var other = (RTCPeerConnectionIceEvent)obj;
                if (this != null)
                {
                    if (other != null)
                    {
                        int result = Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, _candidate, other._candidate);
                        if (result < 0)
                        {
                            return result;
                        }
                        if (result > 0)
                        {
                            return result;
                        }
                        return Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, _url, other._url);
                    }
                    else
                    {
                        return 1;
                    }
                }
                else
                {
                    return other == null ? 0 : -1;
                }
            }

            /// <summary>
            /// Combines field hashes in a fixed order, URL first and then candidate, each step
            /// adding a constant to the field hash plus the previous hash shifted left by six and
            /// right by two; the sums may overflow and wrap.
            /// </summary>
            [System.Diagnostics.DebuggerNonUserCode]
            public int GetHashCode(System.Collections.IEqualityComparer comp)
            {
                if (this != null)
                {
                    int hash = 0;
                    // With hash starting at 0 both shift terms are 0, so after this line hash is
                    // just -1640531527 plus the URL hash.
                    hash = -1640531527 + (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, _url) + ((hash << 6) + (hash >> 2)));
                    // Mixes the URL-based value into the candidate step, so the URL hash is spread
                    // by the shifts while the candidate hash is added as is; swapping the two
                    // fields' hashes generally changes the result.
                    hash = -1640531527 + (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, _candidate) + ((hash << 6) + (hash >> 2)));
                    return hash;
                }
                else
                {
                    return 0;
                }
            }

            /// <summary>
            /// Parameterless hash routed through the comparer overload with F#'s default comparer,
            /// matching what the plain Equals treats as equal.
            /// </summary>
            [System.Diagnostics.DebuggerNonUserCode]
            public override sealed int GetHashCode()
            {
                return GetHashCode(Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// Compares candidate and then URL with the caller's comparer, short-circuiting to
            /// false on the first mismatch; a non-event argument gives false.
            /// </summary>
            [System.Diagnostics.DebuggerNonUserCode]
            public bool Equals(object obj, System.Collections.IEqualityComparer comp)
            {
                if (this != null)
                {
                    var other = obj as RTCPeerConnectionIceEvent;
                    if (other != null)
                    {
                        return Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, _candidate, other._candidate)
                            ? Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, _url, other._url)
                            : false;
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
            /// Typed equality in the same field order, using equivalence-relation generic equality
            /// without a supplied comparer.
            /// </summary>
            [System.Diagnostics.DebuggerNonUserCode]
            public bool Equals(RTCPeerConnectionIceEvent obj)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        return Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(_candidate, obj._candidate)
                            ? Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(_url, obj._url)
                            : false;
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
            /// Null or a non-event object gives false; otherwise the typed Equals decides.
            /// </summary>
            [System.Diagnostics.DebuggerNonUserCode]
            public override sealed bool Equals(object obj)
            {
                var other = obj as RTCPeerConnectionIceEvent;
                return other != null && Equals(other);
            }
        }

        [System.Serializable]
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto,
            CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        [Microsoft.FSharp.Core.RequireQualifiedAccess]
        [System.Diagnostics.DebuggerDisplay("{__DebugDisplay(),nq}")]
        [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.SumType)]
        public partial class AuxMessage : IEquatable<AuxMessage>, IComparable<AuxMessage>, System.IComparable,
            System.Collections.IStructuralEquatable, System.Collections.IStructuralComparable {
                /// <summary>The case numbers of AuxMessage, in declaration order.</summary>
                public static class Tags
                {
                    /// <summary>
                    /// Tag values give declaration order; CompareTo subtracts them, so renumbering
                    /// changes how cases sort and how payload-free cases hash.
                    /// </summary>
                    public const int Candidate = 0;
                    public const int Description = 1;
                    public const int CreateConnections = 2;
                    public const int Connected = 3;
                    public const int Opened = 4;
                }

            /// <summary>
            /// Case discriminator set once by the constructor; the Is properties, comparison,
            /// equality and hashing all branch on it.
            /// </summary>
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal readonly int _tag;

            /// <summary>
            /// Payload-free cases are created once here and handed out by the static properties, so
            /// every CreateConnections access returns this same object.
            /// </summary>
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal static readonly AuxMessage _unique_CreateConnections = new AuxMessage(Tags.CreateConnections);

            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal static readonly AuxMessage _unique_Connected = new AuxMessage(Tags.Connected);

            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal static readonly AuxMessage _unique_Opened = new AuxMessage(Tags.Opened);

            /// <summary>
            /// Stores only the tag; payload cases pass their tag up from the Candidate and
            /// Description subclass constructors.
            /// </summary>
            [System.Diagnostics.DebuggerNonUserCode]
            internal AuxMessage(int _tag)
            {
                this._tag = _tag;
            }

            /// <summary>
            /// Builds a fresh Candidate each call without a null check; comparison, equality and
            /// hashing dereference the payload, so callers must pass a non-null candidate.
            /// </summary>
            [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 0)]
            public static AuxMessage NewCandidate(RTCIceCandidate _candidate)
            {
                return new Candidate(_candidate);
            }

            /// <summary>
            /// Reads Tag rather than testing the runtime type, so it depends on the subclass
            /// constructor having passed Tags.Candidate.
            /// </summary>
            [System.Diagnostics.DebuggerNonUserCode]
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            public bool IsCandidate
            {
                [System.Diagnostics.DebuggerNonUserCode]
                get
                {
                    return Tag == Tags.Candidate;
                }
            }

            /// <summary>
            /// Builds a fresh Description each call; the same non-null precondition applies, since
            /// the payload's own CompareTo, Equals and GetHashCode are called.
            /// </summary>
            [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 1)]
            public static AuxMessage NewDescription(Shared.RTC.RTCSessionDescription _description)
            {
                return new Description(_description);
            }

            [System.Diagnostics.DebuggerNonUserCode]
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            public bool IsDescription
            {
                [System.Diagnostics.DebuggerNonUserCode]
                get
                {
                    return Tag == Tags.Description;
                }
            }

            /// <summary>
            /// Returns the shared instance, so no allocation happens per access.
            /// </summary>
            [System.Diagnostics.DebuggerNonUserCode]
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            public static AuxMessage CreateConnections
            {
                [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 2)]
                get { return _unique_CreateConnections; }
            }

            [System.Diagnostics.DebuggerNonUserCode]
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            public bool IsCreateConnections
            {
                [System.Diagnostics.DebuggerNonUserCode]
                get
                {
                    return Tag == Tags.CreateConnections;
                }
            }

            /// <summary>
            /// Shared Connected instance, equal to itself and to any other message whose tag is
            /// Tags.Connected.
            /// </summary>
            [System.Diagnostics.DebuggerNonUserCode]
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            public static AuxMessage Connected
            {
                [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 3)]
                get { return _unique_Connected; }
            }

            [System.Diagnostics.DebuggerNonUserCode]
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            public bool IsConnected
            {
                [System.Diagnostics.DebuggerNonUserCode]
                get
                {
                    return Tag == Tags.Connected;
                }
            }

            /// <summary>
            /// Shared Opened instance with the highest tag, so it sorts after every other case.
            /// </summary>
            [System.Diagnostics.DebuggerNonUserCode]
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            public static AuxMessage Opened
            {
                [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 4)]
                get { return _unique_Opened; }
            }

            [System.Diagnostics.DebuggerNonUserCode]
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            public bool IsOpened
            {
                [System.Diagnostics.DebuggerNonUserCode]
                get
                {
                    return Tag == Tags.Opened;
                }
            }

            /// <summary>
            /// Public view of _tag, usable in a switch against the Tags constants.
            /// </summary>
            [System.Diagnostics.DebuggerNonUserCode]
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            public int Tag { [System.Diagnostics.DebuggerNonUserCode] get { return _tag; } }

            /// <summary>
            /// Called through the DebuggerDisplay attribute; the %+0.8A format prints the case with
            /// field names, with the 0.8 settings limiting how much nested content the F# printer
            /// shows.
            /// </summary>
            [System.Runtime.CompilerServices.SpecialName]
            [System.Diagnostics.DebuggerNonUserCode]
            internal object __DebugDisplay()
            {
                return Microsoft.FSharp.Core.ExtraTopLevelOperators
                    .PrintFormatToString<Microsoft.FSharp.Core.FSharpFunc<AuxMessage, string>>(
                        (Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.FSharpFunc<AuxMessage, string>,
                            Microsoft.FSharp.Core.Unit,
                            string, string>)
                        new Microsoft.FSharp.Core.PrintfFormat<
                            Microsoft.FSharp.Core.FSharpFunc<WebRTC.AuxMessage, string>, Microsoft.FSharp.Core.Unit,
                            string, string, string>("%+0.8A")).Invoke(this);
            }

            /// <summary>
            /// Formats with %+A so the case name and any payload field appear by name.
            /// </summary>
            public override string ToString()
            {
                return Microsoft.FSharp.Core.ExtraTopLevelOperators
                    .PrintFormatToString<Microsoft.FSharp.Core.FSharpFunc<AuxMessage, string>>(
                        (Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.FSharpFunc<AuxMessage, string>,
                            Microsoft.FSharp.Core.Unit,
                            string, string>)
                        new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.FSharpFunc<WebRTC.AuxMessage, string>
                            , Microsoft.FSharp.Core.Unit, string, string, WebRTC.AuxMessage>("%+A")).Invoke(this);
            }

            /// <summary>
            /// Orders first by tag, so cases sort in declaration order, then by payload for the two
            /// payload cases; e.g. Candidate (0) against Opened (4) returns 0 - 4 = -4, and two
            /// Connected values return 0 without further checks.
            /// </summary>
            [System.Diagnostics.DebuggerNonUserCode]
            public int CompareTo(AuxMessage obj)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        var tag = _tag;
                        var objTag = obj._tag;
                        // When tags match, the current tag picks the payload comparison: Candidate
                        // compares its RTCIceCandidate, Description its session description, and
                        // any other case has no payload and yields 0.
                        return tag == objTag ? Tag == Tags.Candidate ? ((Candidate)this)._candidate.CompareTo(
                            ((Candidate)obj)._candidate, Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer) :
                            Tag == Tags.Description ? ((Description)this)._description.CompareTo(((Description)obj)._description,
                                Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer) : 0 : tag - objTag;
                    }
                    else
                    {
                        // A non-null message sorts after null.
                        return 1;
                    }
                }
                else
                {
                    return obj == null ? 0 : -1;
                }
            }

            /// <summary>
            /// The cast throws for a non-AuxMessage argument; null becomes a null AuxMessage and
            /// yields 1.
            /// </summary>
            [System.Diagnostics.DebuggerNonUserCode]
            public int CompareTo(object obj)
            {
                return CompareTo((AuxMessage)obj);
            }

            /// <summary>
            /// Same tag-then-payload order as the typed CompareTo, with the caller's comparer
            /// passed to the payload comparison.
            /// </summary>
            [System.Diagnostics.DebuggerNonUserCode]
            public int CompareTo(object obj, System.Collections.IComparer comp)
            {
                var other = (AuxMessage)obj;
                if (this != null)
                {
                    if (other != null)
                    {
                        var tag = _tag;
                        var objTag = other._tag;
                        return tag == objTag ? Tag == Tags.Candidate ? ((Candidate)this)._candidate.CompareTo(
                            ((Candidate)other)._candidate, comp) :
                            Tag == Tags.Description ? ((Description)this)._description.CompareTo(((Description)other)._description,
                                comp) : 0 : tag - objTag;
                    }
                    else
                    {
                        return 1;
                    }
                }
                else
                {
                    return other == null ? 0 : -1;
                }
            }

            /// <summary>
            /// Hashes payload cases from a seed equal to their tag mixed with the payload hash;
            /// payload-free cases hash to their bare tag, so CreateConnections gives 2, Connected 3
            /// and Opened 4.
            /// </summary>
            [System.Diagnostics.DebuggerNonUserCode]
            public int GetHashCode(System.Collections.IEqualityComparer comp)
            {
                if (this != null)
                {
                    int hash = 0;
                    switch (Tag)
                    {
                        case Tags.Candidate:
                            var candidate = (Candidate)this;
                            // Seed 0 makes both shift terms 0, so the result is -1640531527 plus
                            // the candidate's hash; a payload hash of 10 gives -1640531517.
                            hash = 0;
                            hash = -1640531527 + (candidate._candidate.GetHashCode(comp) + ((hash << 6) + (hash >> 2)));
                            return hash;
                        case Tags.Description:
                            var description = (Description)this;
                            // Seed 1 adds (1 << 6) + (1 >> 2) = 64, so the same payload hash of 10
                            // gives -1640531453 here, keeping it apart from a Candidate with an
                            // equal payload hash.
                            hash = 1;
                            hash = -1640531527 + (description._description.GetHashCode(comp) + ((hash << 6) + (hash >> 2)));
                            return hash;
                        default:
                            // Payload-free cases have nothing else to hash, and equal tags already
                            // mean equal values.
                            return _tag;
                    }
                }
                else
                {
                    return 0;
                }
            }

            [System.Diagnostics.DebuggerNonUserCode]
            public override sealed int GetHashCode()
            {
                // Routes through the comparer overload with F#'s default comparer so plain hashing
                // agrees with plain Equals.
                return GetHashCode(Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// Unequal tags return false at once; equal tags compare the Candidate or Description
            /// payload with the caller's comparer, and payload-free cases are equal on tag alone.
            /// </summary>
            [System.Diagnostics.DebuggerNonUserCode]
            public bool Equals(object obj, System.Collections.IEqualityComparer comp)
            {
                if (this != null)
                {
                    var other = obj as AuxMessage;
                    if (other != null)
                    {
                        var tag = other._tag;
                        var ownTag = _tag;
                        return ownTag == tag
                            ? Tag == Tags.Candidate
                                ? ((Candidate)this)._candidate.Equals(((Candidate)other)._candidate, comp)
                                : Tag == Tags.Description ? ((Description)this)._description.Equals(((Description)other)._description,
                                              comp) :
                                true
                            : false;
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
            /// Same tag-then-payload check, using the payloads' own typed Equals without a
            /// comparer.
            /// </summary>
            [System.Diagnostics.DebuggerNonUserCode]
            public bool Equals(AuxMessage obj)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        var objTag = obj._tag;
                        var tag = _tag;
                        return tag == objTag
                            ? Tag == Tags.Candidate
                                ? ((Candidate)this)._candidate.Equals(((Candidate)obj)._candidate)
                                : Tag == Tags.Description
                                    ? ((Description)this)._description.Equals(((Description)obj)._description)
                                    : true
                            : false;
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
            /// Null or a non-AuxMessage argument gives false; otherwise the typed Equals decides.
            /// </summary>
            [System.Diagnostics.DebuggerNonUserCode]
            public override sealed bool Equals(object obj)
            {
                var other = obj as AuxMessage;
                return other != null && Equals(other);
            }

            /// <summary>
            /// Case subclass for messages that carry an ICE candidate; its tag is always
            /// Tags.Candidate because the constructor fixes it.
            /// </summary>
            [System.Serializable]
            [System.Runtime.CompilerServices.SpecialName]
            [System.Diagnostics.DebuggerTypeProxy(typeof(CandidateDebugTypeProxy))]
            [System.Diagnostics.DebuggerDisplay("{__DebugDisplay(),nq}")]
            public class Candidate : AuxMessage {
                [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
                internal readonly RTCIceCandidate _candidate;

                /// <summary>
                /// Internal so outside code goes through NewCandidate; the payload is stored
                /// without checks.
                /// </summary>
                [System.Diagnostics.DebuggerNonUserCode]
                internal Candidate(RTCIceCandidate _candidate)
                    : base(Tags.Candidate)
                {
                    this._candidate = _candidate;
                }

                /// <summary>
                /// Field mapping (1 field of case 0) lets F# reflection and printing read the
                /// payload; the property only exposes the stored reference.
                /// </summary>
                [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 0, 0)]
                [System.Diagnostics.DebuggerNonUserCode]
                public RTCIceCandidate candidate { [System.Diagnostics.DebuggerNonUserCode] get { return _candidate; } }
            }

            /// <summary>
            /// Case subclass for messages that carry a session description, tagged Tags.Description
            /// by its constructor.
            /// </summary>
            [System.Serializable]
            [System.Runtime.CompilerServices.SpecialName]
            [System.Diagnostics.DebuggerTypeProxy(typeof(DescriptionDebugTypeProxy))]
            [System.Diagnostics.DebuggerDisplay("{__DebugDisplay(),nq}")]
            public class Description : AuxMessage {
                [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
                internal readonly Shared.RTC.RTCSessionDescription _description;

                /// <summary>
                /// Internal so outside code goes through NewDescription; the payload is stored as
                /// given.
                /// </summary>
                [System.Diagnostics.DebuggerNonUserCode]
                internal Description(Shared.RTC.RTCSessionDescription _description)
                    : base(Tags.Description)
                {
                    this._description = _description;
                }

                /// <summary>
                /// Field mapping (field 0 of case 1) lets F# reflection and printing read the
                /// description payload.
                /// </summary>
                [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 1, 0)]
                [System.Diagnostics.DebuggerNonUserCode]
                public Shared.RTC.RTCSessionDescription description { [System.Diagnostics.DebuggerNonUserCode] get { return _description; } }
            }

            [System.Runtime.CompilerServices.SpecialName]
            internal partial class CandidateDebugTypeProxy {
                /// <summary>
                /// Message this debugger proxy presents in place of the Candidate instance itself;
                /// hidden from the debugger's own field list.
                /// </summary>
                [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
                internal Candidate _obj;
            }
        }
    }
}
