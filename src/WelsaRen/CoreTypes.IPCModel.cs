/*
 * Defines the shapes the IPC server sends to its clients: a peer record (PeerIPC), a ten-field
 * model snapshot (CoreModelIPCData), and a five-case message union (IPCServerMessage) whose cases
 * carry a snapshot, a snapshot with a CoreMsg, or the outcome of a call keyed by a callback Guid.
 * Both record types compare, test equality and hash field by field through F# LanguagePrimitives
 * helpers, so nested maps, sets and options are treated structurally rather than by reference.
 * Comparison and equality visit fields in declared order and stop at the first difference, while
 * hashing folds the same fields in reverse order. ToString on all three uses F# "%+A" structured
 * printing.
 */
using Shared;
using static Shared.Client;
using System;
using System.Collections.Generic;
using static WelsaRen.WebRTC;

namespace WelsaRen
{
    public static partial class CoreTypes
    {
        public static partial class IPCTypes
        {
            /// <summary>
            /// Represents a Peer, with peerProxy omitted.
            /// </summary>
            public sealed partial class PeerIPC : IEquatable<PeerIPC>, System.Collections.IStructuralEquatable, IComparable<PeerIPC>, IComparable, System.Collections.IStructuralComparable
            {
                /// <summary>
                /// The mapping index 3 marks this as the fourth record field; it reads back the
                /// status stored in der by the constructor.
                /// </summary>
                [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 3)]
                public ConnectionStatus ConnectionStatus => der;

                /// <summary>
                /// Stores the four arguments into deo, dep, deq and der unchanged, with no
                /// validation; the comparison, equality and hash members below read these same four
                /// fields.
                /// </summary>
                public PeerIPC(PeerId id, Microsoft.FSharp.Core.FSharpOption<PeerConfig> config, Microsoft.FSharp.Collections.FSharpSet<Guid> permissions, ConnectionStatus connectionStatus)
                {
                    deo = id;
                    dep = config;
                    deq = permissions;
                    der = connectionStatus;
                }
            
                /// <summary>
                /// Builds an F# printf format "%+A" for this type and applies it to this instance,
                /// giving a structured text dump of the fields rather than the type name.
                /// </summary>
                public override string ToString() => Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString<Microsoft.FSharp.Core.FSharpFunc<PeerIPC, string>>(new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.FSharpFunc<PeerIPC, string>, Microsoft.FSharp.Core.Unit, string, string, PeerIPC>("%+A")).Invoke(this);

                /// <summary>
                /// A null argument returns 1, so any instance sorts after null; otherwise the work
                /// is done by the comparer overload using F#'s GenericComparer.
                /// </summary>
                public int CompareTo(PeerIPC obj)
                {
                    if (obj == null)
                        return 1;
                    return CompareTo((object)obj, Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer);
                }

                /// <summary>
                /// The cast throws InvalidCastException when obj is not a PeerIPC; a null obj
                /// passes the cast and is handled by the typed overload as greater-than.
                /// </summary>
                public int CompareTo(object obj) => CompareTo((PeerIPC)obj);

                /// <summary>
                /// Lexicographic order over id, config, permissions, then connection status: the
                /// first non-zero result decides and later fields are not examined.
                /// </summary>
                public int CompareTo(object obj, System.Collections.IComparer comp)
                {
                    // A direct cast, so a non-PeerIPC argument throws rather than returning a
                    // value.
                    var other = (PeerIPC)obj;
                    if (other == null)
                        return 1;

                    // The caller's comparer is passed through, so nested values such as the config
                    // option and permission set are compared with the same rules as the outer
                    // call.
                    int result = Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, deo, other.deo);
                    if (result != 0)
                        return result;
                    result = Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, dep, other.dep);
                    if (result != 0)
                        return result;
                    result = Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, deq, other.deq);
                    if (result != 0)
                        return result;
                    // The status is compared by its own CompareTo and does not use comp.
                    return der.CompareTo(other.der);
                }

                /// <summary>
                /// Folds the fields in reverse order (status, permissions, config, id); each step
                /// computes hash = -1640531527 + (fieldHash + (hash &lt;&lt; 6) + (hash &gt;&gt;
                /// 2)). For example, starting from 0 with a status whose integer value is 2, the
                /// first step gives -1640531527 + 2 = -1640531525. Integer overflow wraps in the
                /// default unchecked context. Any field added to Equals must be added here too so
                /// equal values keep equal hashes.
                /// </summary>
                public int GetHashCode(System.Collections.IEqualityComparer comp)
                {
                    int hash = 0;
                    // The status contributes its underlying integer value directly.
                    hash = -1640531527 + ((int)der + ((hash << 6) + (hash >> 2)));
                    hash = -1640531527 + (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, deq) + ((hash << 6) + (hash >> 2)));
                    hash = -1640531527 + (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, dep) + ((hash << 6) + (hash >> 2)));
                    // The id is hashed through its own comparer-aware GetHashCode so it stays
                    // consistent with deo.Equals(object, comp) below.
                    hash = -1640531527 + (deo.GetHashCode(comp) + ((hash << 6) + (hash >> 2)));
                    return hash;
                }

                /// <summary>
                /// The plain override routes through F#'s GenericEqualityComparer so nested
                /// collections hash by content.
                /// </summary>
                public override int GetHashCode() => GetHashCode(Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer);

                /// <summary>
                /// Returns false for null or for any object that is not a PeerIPC, then checks the
                /// four fields in order with short-circuiting.
                /// </summary>
                public bool Equals(object obj, System.Collections.IEqualityComparer comp)
                {
                    var other = obj as PeerIPC;
                    if (other == null)
                        return false;
                    return deo.Equals((object)other.deo, comp)
                        && Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, dep, other.dep)
                        && Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, deq, other.deq)
                        && der == other.der;
                }

                /// <summary>
                /// The ER variants used here treat floating NaN as equal to itself, keeping this
                /// overload reflexive for use as a dictionary or set key.
                /// </summary>
                public bool Equals(PeerIPC obj)
                {
                    if (obj == null)
                        return false;
                    return deo.Equals(obj.deo)
                        && Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(dep, obj.dep)
                        && Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(deq, obj.deq)
                        && der == obj.der;
                }

                /// <summary>
                /// Delegates to the typed Equals; null or another type yields false.
                /// </summary>
                public override bool Equals(object obj)
                {
                    var other = obj as PeerIPC;
                    if (other != null)
                        return Equals(other);
                    return false;
                }
            }

            /// <summary>
            /// Used by the IPC server to transform a CoreModel into suitable format for JSON serialization.
            /// </summary>
            [Serializable]
            [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.RecordType)]
            public sealed class CoreModelIPCData : IEquatable<CoreModelIPCData>, System.Collections.IStructuralEquatable, IComparable<CoreModelIPCData>, IComparable, System.Collections.IStructuralComparable
            {
                /// <summary>
                /// Index 0 gives this field's position in the record; comparison and equality visit
                /// the fields in ascending index order, hashing in descending order.
                /// </summary>
                [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 0)]
                public KeyPair Id { get; }
                [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 1)]
                public Microsoft.FSharp.Collections.FSharpMap<string, PeerIPC> Peers { get; }
                [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 2)]
                public Microsoft.FSharp.Collections.FSharpMap<Guid, DateTime> PendingConnections { get; }
                [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 3)]
                public Microsoft.FSharp.Core.FSharpOption<Shared.TokenResult> LoginToken { get; }
                [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 4)]
                public string DisplayName { get; }
                /// <summary>
                /// Being an option, this has three states: None, Some true and Some false; under F#
                /// comparison None sorts before any Some.
                /// </summary>
                [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 5)]
                public Microsoft.FSharp.Core.FSharpOption<bool> ApiVersionCompatible { get; }
                [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 6)]
                public Microsoft.FSharp.Collections.FSharpMap<Guid, Device> Devices { get; }
                [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 7)]
                public Microsoft.FSharp.Collections.FSharpMap<Guid, string> MappedPaths { get; }
                [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 8)]
                public Microsoft.FSharp.Collections.FSharpMap<string, Guid> MappedShares { get; }
                /// <summary>
                /// Last in comparison and equality, but the first value folded into the hash.
                /// </summary>
                [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 9)]
                public bool IdReceived { get; }

                /// <summary>
                /// Stores all ten arguments as given; DisplayName may be null, which the ordinal
                /// comparison, string.Equals and the hash below all accept.
                /// </summary>
                public CoreModelIPCData(KeyPair id, Microsoft.FSharp.Collections.FSharpMap<string, PeerIPC> peers, Microsoft.FSharp.Collections.FSharpMap<Guid, DateTime> pendingConnections, Microsoft.FSharp.Core.FSharpOption<Shared.TokenResult> loginToken, string displayName, Microsoft.FSharp.Core.FSharpOption<bool> apiVersionCompatible, Microsoft.FSharp.Collections.FSharpMap<Guid, Device> devices, Microsoft.FSharp.Collections.FSharpMap<Guid, string> mappedPaths, Microsoft.FSharp.Collections.FSharpMap<string, Guid> mappedShares, bool idReceived)
                {
                    Id = id;
                    Peers = peers;
                    PendingConnections = pendingConnections;
                    LoginToken = loginToken;
                    DisplayName = displayName;
                    ApiVersionCompatible = apiVersionCompatible;
                    Devices = devices;
                    MappedPaths = mappedPaths;
                    MappedShares = mappedShares;
                    IdReceived = idReceived;
                }

                /// <summary>
                /// Same "%+A" structured printing as PeerIPC, applied to this record.
                /// </summary>
                public override string ToString() => Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString<Microsoft.FSharp.Core.FSharpFunc<CoreModelIPCData, string>>(new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.FSharpFunc<CoreModelIPCData, string>, Microsoft.FSharp.Core.Unit, string, string, CoreModelIPCData>("%+A")).Invoke(this);

                /// <summary>
                /// Null sorts before any instance; otherwise defers to the comparer overload with
                /// F#'s GenericComparer.
                /// </summary>
                public int CompareTo(CoreModelIPCData obj)
                {
                    if (obj == null)
                        return 1;
                    return CompareTo((object)obj, Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer);
                }

                /// <summary>
                /// Throws InvalidCastException if obj is some other type; null is handled as
                /// greater-than by the typed overload.
                /// </summary>
                public int CompareTo(object obj) => CompareTo((CoreModelIPCData)obj);

                /// <summary>
                /// Compares the ten fields lexicographically in declared order and returns the
                /// first non-zero result.
                /// </summary>
                public int CompareTo(object obj, System.Collections.IComparer comp)
                {
                    var other = (CoreModelIPCData)obj;
                    if (other == null)
                        return 1;

                    // The id is compared through its own structural CompareTo, passing the
                    // caller's comparer on.
                    int result = Id.CompareTo((object)other.Id, comp);
                    if (result != 0)
                        return result;
                    result = Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, Peers, other.Peers);
                    if (result != 0)
                        return result;
                    result = Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, PendingConnections, other.PendingConnections);
                    if (result != 0)
                        return result;
                    result = Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, LoginToken, other.LoginToken);
                    if (result != 0)
                        return result;
                    // Ordinal comparison by UTF-16 code unit, independent of culture: "a" (97)
                    // against "B" (66) gives a positive result, so "B" sorts first; a null name
                    // sorts before any non-null name.
                    result = string.CompareOrdinal(DisplayName, other.DisplayName);
                    if (result != 0)
                        return result;
                    result = Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, ApiVersionCompatible, other.ApiVersionCompatible);
                    if (result != 0)
                        return result;
                    result = Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, Devices, other.Devices);
                    if (result != 0)
                        return result;
                    result = Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, MappedPaths, other.MappedPaths);
                    if (result != 0)
                        return result;
                    result = Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, MappedShares, other.MappedShares);
                    if (result != 0)
                        return result;
                    // Boolean order puts false before true.
                    return IdReceived.CompareTo(other.IdReceived);
                }

                /// <summary>
                /// Same mixing step as PeerIPC, folded from IdReceived back to Id; for example,
                /// with IdReceived true the first step gives -1640531527 + 1 = -1640531526.
                /// </summary>
                public int GetHashCode(System.Collections.IEqualityComparer comp)
                {
                    int hash = 0;
                    // A bool contributes 1 for true and 0 for false.
                    hash = -1640531527 + ((IdReceived ? 1 : 0) + ((hash << 6) + (hash >> 2)));
                    hash = -1640531527 + (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, MappedShares) + ((hash << 6) + (hash >> 2)));
                    hash = -1640531527 + (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, MappedPaths) + ((hash << 6) + (hash >> 2)));
                    hash = -1640531527 + (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, Devices) + ((hash << 6) + (hash >> 2)));
                    hash = -1640531527 + (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, ApiVersionCompatible) + ((hash << 6) + (hash >> 2)));
                    // DisplayName is hashed with string.GetHashCode rather than comp, with null
                    // contributing 0; this matches the ordinal string.Equals used by both Equals
                    // overloads.
                    hash = -1640531527 + ((DisplayName == null ? 0 : DisplayName.GetHashCode()) + ((hash << 6) + (hash >> 2)));
                    hash = -1640531527 + (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, LoginToken) + ((hash << 6) + (hash >> 2)));
                    hash = -1640531527 + (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, PendingConnections) + ((hash << 6) + (hash >> 2)));
                    hash = -1640531527 + (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, Peers) + ((hash << 6) + (hash >> 2)));
                    // The id is hashed through its comparer-aware GetHashCode, mirroring
                    // Id.Equals(object, comp) below.
                    hash = -1640531527 + (Id.GetHashCode(comp) + ((hash << 6) + (hash >> 2)));
                    return hash;
                }

                public override int GetHashCode() => GetHashCode(Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer);

                /// <summary>
                /// Returns false for null or a different type; fields are tested in declared order
                /// and the chain stops at the first mismatch.
                /// </summary>
                public bool Equals(object obj, System.Collections.IEqualityComparer comp)
                {
                    var other = obj as CoreModelIPCData;
                    if (other == null)
                        return false;
                    return Id.Equals((object)other.Id, comp)
                        && Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, Peers, other.Peers)
                        && Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, PendingConnections, other.PendingConnections)
                        && Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, LoginToken, other.LoginToken)
                        && string.Equals(DisplayName, other.DisplayName)
                        && Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, ApiVersionCompatible, other.ApiVersionCompatible)
                        && Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, Devices, other.Devices)
                        && Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, MappedPaths, other.MappedPaths)
                        && Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, MappedShares, other.MappedShares)
                        && IdReceived == other.IdReceived;
                }

                /// <summary>
                /// Uses the ER equality helpers, in which NaN equals NaN, so the typed overload
                /// stays reflexive.
                /// </summary>
                public bool Equals(CoreModelIPCData obj)
                {
                    if (obj == null)
                        return false;
                    return Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(Id, obj.Id)
                        && Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(Peers, obj.Peers)
                        && Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(PendingConnections, obj.PendingConnections)
                        && Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(LoginToken, obj.LoginToken)
                        && string.Equals(DisplayName, obj.DisplayName)
                        && Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(ApiVersionCompatible, obj.ApiVersionCompatible)
                        && Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(Devices, obj.Devices)
                        && Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(MappedPaths, obj.MappedPaths)
                        && Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(MappedShares, obj.MappedShares)
                        && IdReceived == obj.IdReceived;
                }

                /// <summary>
                /// Routes to the typed Equals; null or any other type returns false.
                /// </summary>
                public override bool Equals(object obj)
                {
                    var other = obj as CoreModelIPCData;
                    if (other != null)
                        return Equals(other);
                    return false;
                }
            }

            [Serializable]
            [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
            [System.Diagnostics.DebuggerDisplay("{__DebugDisplay(),nq}")]
            [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.SumType)]
            public abstract partial class IPCServerMessage
            {
                /// <summary>
                /// Constructs the InitialModel case, tag 0, carrying a complete model snapshot.
                /// </summary>
                [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 0)]
                public static IPCServerMessage NewInitialModel(CoreTypes.IPCTypes.CoreModelIPCData item) => new IPCServerMessage.InitialModel(item);

                /// <summary>
                /// True when the tag is 0; every Is property reads the tag set by the internal
                /// constructor.
                /// </summary>
                [System.Diagnostics.DebuggerNonUserCode]
                [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
                public bool IsInitialModel => Tag == 0;

                /// <summary>
                /// Constructs the Events case, tag 1, pairing a model snapshot with the CoreMsg it
                /// accompanies.
                /// </summary>
                [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 1)]
                public static IPCServerMessage NewEvents(CoreTypes.IPCTypes.CoreModelIPCData item1, CoreMsg item2) => new IPCServerMessage.Events(item1, item2);

                [System.Diagnostics.DebuggerNonUserCode]
                [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
                public bool IsEvents => Tag == 1;

                /// <summary>
                /// Constructs the FuncSuccess case, tag 2: the callback id links the reply to its
                /// request and the string carries the result.
                /// </summary>
                [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 2)]
                public static IPCServerMessage NewFuncSuccess(Guid _callBackId, string _res) => new IPCServerMessage.FuncSuccess(_callBackId, _res);

                [System.Diagnostics.DebuggerNonUserCode]
                [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
                public bool IsFuncSuccess => Tag == 2;

                /// <summary>
                /// Constructs the FuncSuccessStream case, tag 3, where the result is given as a
                /// stream id instead of a string.
                /// </summary>
                [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 3)]
                public static IPCServerMessage NewFuncSuccessStream(Guid _callBackId, Guid _streamId) => new IPCServerMessage.FuncSuccessStream(_callBackId, _streamId);

                [System.Diagnostics.DebuggerNonUserCode]
                [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
                public bool IsFuncSuccessStream => Tag == 3;

                /// <summary>
                /// Constructs the FuncError case, tag 4, carrying the callback id and an error
                /// text.
                /// </summary>
                [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 4)]
                public static IPCServerMessage NewFuncError(Guid _callBackId, string _err) => new IPCServerMessage.FuncError(_callBackId, _err);

                [System.Diagnostics.DebuggerNonUserCode]
                [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
                public bool IsFuncError => Tag == 4;

                /// <summary>
                /// Set once by the constructor and read by Tag and the Is properties; it identifies
                /// which case a value is.
                /// </summary>
                [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
                internal readonly int _tag;

                /// <summary>
                /// Case number 0 to 4 in the order of the New factory methods, usable in a switch
                /// in place of type tests.
                /// </summary>
                [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
                [System.Diagnostics.DebuggerNonUserCode]
                public int Tag => _tag;

                /// <summary>
                /// Supplies the text shown by the DebuggerDisplay attribute on this class, where nq
                /// drops the surrounding quotes.
                /// </summary>
                [System.Runtime.CompilerServices.SpecialName]
                [System.Diagnostics.DebuggerNonUserCode]
                internal object __DebugDisplay() => Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString<Microsoft.FSharp.Core.FSharpFunc<IPCServerMessage, string>>(new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.FSharpFunc<IPCServerMessage, string>, Microsoft.FSharp.Core.Unit, string, string, string>("%+0.8A")).Invoke(this);

                /// <summary>
                /// Internal, so code outside this assembly cannot create new cases; each case
                /// passes its own tag number.
                /// </summary>
                [System.Diagnostics.DebuggerNonUserCode]
                internal IPCServerMessage(int _tag)
                {
                    this._tag = _tag;
                }

                /// <summary>
                /// Prints the whole message, including its case and payload, with F# "%+A"
                /// structured formatting.
                /// </summary>
                public override string ToString() => Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString<Microsoft.FSharp.Core.FSharpFunc<IPCServerMessage, string>>(new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.FSharpFunc<IPCServerMessage, string>, Microsoft.FSharp.Core.Unit, string, string, IPCServerMessage>("%+A")).Invoke(this);
            }
        }
    }
}
