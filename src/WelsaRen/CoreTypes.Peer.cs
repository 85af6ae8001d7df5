/*
 * Defines immutable record-style types for a peer link, plus one two-case union. IPeerAPI bundles
 * five asynchronous functions: entry listing, entry lookup, path operations, path sharing and
 * ping. MappedPermission pairs a path with a map from strings to longs. AuxConnection groups an
 * extra connection, two optional channels and a status, and Peer gathers an id, status, config,
 * connection, channel, API bundle, Guid set, AuxConnection array and manager array. The
 * constructors just store their arguments and the properties hand them back. Equality is
 * structural for MappedPermission and AuxConnection but by reference for Peer, and the ToString
 * overrides print through the F# "%+A" formatter.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Collections;


namespace WelsaRen
{
    public static partial class CoreTypes
    {
        public sealed partial class IPeerAPI
        {
            /// <summary>
            /// Ping returns the function the constructor received as ping, kept in unitOperation.
            /// Calling it with unit only builds an F# async, which does nothing until it is started
            /// or awaited.
            /// </summary>
            [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 4)]
            public FSharpFunc<Unit, FSharpAsync<Unit>> Ping => unitOperation;

            /// <summary>
            /// Each of the five functions is stored as given and none is called here, so a null
            /// argument is accepted without complaint. listEntries takes a seven-item tuple and
            /// yields pairs of a string and Shared.EntryMetadata. sharePath yields a string, a Guid
            /// and a list of Shared.ShareMember.
            /// </summary>
            public IPeerAPI(FSharpFunc<Tuple<int, int, string, string, string, bool, bool>, FSharpAsync<Tuple<string, Shared.EntryMetadata>[]>> listEntries, FSharpFunc<string, FSharpAsync<FSharpOption<Shared.EntryMetadata>>> getEntryInfo, FSharpFunc<global::WelsaRen.CoreTypes.PeerPathOperations, FSharpAsync<bool>> pathOperations, FSharpFunc<string, FSharpAsync<Tuple<string, Guid, FSharpList<Shared.ShareMember>>>> sharePath, FSharpFunc<Unit, FSharpAsync<Unit>> ping)
            {
                this.listEntries = listEntries;
                this.getEntryInfo = getEntryInfo;
                this.pathOperations = pathOperations;
                this.sharePath = sharePath;
                // The ping argument is stored under the name unitOperation, which is the field
                // Ping reads.
                this.unitOperation = ping;
            }

            /// <summary>
            /// The PrintfFormat object is built anew on every call, and the "%+A" printer renders
            /// the value structurally.
            /// </summary>
            public override string ToString() => ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<IPeerAPI, string>, Unit, string, string, IPeerAPI>("%+A")).Invoke(this);
        }

        /// <summary>
        /// An immutable record whose equality, hashing and ordering all look at both fields, the
        /// path first and the map second.
        /// </summary>
        [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.RecordType)]
        [Serializable]
        public sealed class MappedPermission : IEquatable<MappedPermission>, IStructuralEquatable, IComparable<MappedPermission>, IComparable, IStructuralComparable
        {
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal readonly string path;

            /// <summary>
            /// The map's equality and comparison depend on its key/value entries, not on the order
            /// in which they were added. Two MappedPermission values built from the same entries
            /// therefore compare equal.
            /// </summary>
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal readonly FSharpMap<string, long> permissionGroups;

            [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 0)]
            public string Path => path;

            [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 1)]
            public FSharpMap<string, long> PermissionGroups => permissionGroups;

            /// <summary>
            /// Neither argument is checked. A null path still works below, because it hashes as 0
            /// and String.Equals and CompareOrdinal both accept null.
            /// </summary>
            public MappedPermission(string path, FSharpMap<string, long> permissionGroups)
            {
                this.path = path;
                this.permissionGroups = permissionGroups;
            }

            public override string ToString() => ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<MappedPermission, string>, Unit, string, string, MappedPermission>("%+A")).Invoke(this);
            /// <summary>
            /// Orders by path using ordinal character codes, then by the map through F#'s generic
            /// comparer. A null argument returns 1, so a null sorts before any instance.
            /// </summary>
            [System.Diagnostics.DebuggerNonUserCode]
            public int CompareTo(MappedPermission obj)
            {
                if (this == null)
                {
                    return (obj != null) ? (-1) : 0;
                }
                else if (obj == null)
                {
                    return 1;
                }
                else
                {
                    // CompareOrdinal compares UTF-16 code units without culture rules. "B" (66)
                    // therefore sorts before "a" (97), and a null path sorts before any non-null
                    // path. Only when the paths match exactly does the map comparison decide the
                    // result.
                    int num = this == null ? 0 : global::System.String.CompareOrdinal(Path, obj.Path);
                    return (num != 0) ? num : LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(LanguagePrimitives.GenericComparer, PermissionGroups, obj.PermissionGroups);
                }
            }

            [System.Diagnostics.DebuggerNonUserCode]
            public int CompareTo(object obj)
            {
                CoreTypes.MappedPermission mappedPermission;
                // A direct cast, so an argument of any other type throws InvalidCastException. A
                // null passes through the cast and ends up returning 1.
                mappedPermission = (CoreTypes.MappedPermission)obj;

                return CompareTo(mappedPermission);
            }

            [System.Diagnostics.DebuggerNonUserCode]
            public int CompareTo(object obj, IComparer comp)
            {
                // The cast happens before the null test, so a foreign type throws here too. This
                // overload differs from the typed CompareTo only in passing comp down to the map
                // comparison, so callers can choose how nested values are ordered.
                CoreTypes.MappedPermission tupledArg = (CoreTypes.MappedPermission)obj;
                if (this == null)
                {
                    return (obj != null) ? (-1) : 0;
                }
                else if (obj == null)
                {
                    return 1;
                }
                else
                {
                    int num = this == null ? 0 : global::System.String.CompareOrdinal(Path, tupledArg.Path);
                    return (num != 0) ? num : LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, PermissionGroups, tupledArg.PermissionGroups);
                }
            }

            [System.Diagnostics.DebuggerNonUserCode]
            public int GetHashCode(IEqualityComparer comp)
            {
                if (this == null)
                {
                    return 0;
                }
                else
                {
                    // Hashes are folded one field at a time as C + (h + (num << 6) + (num >> 2)),
                    // where C is -1640531527. The map's hash goes in first and the path's hash
                    // second, so swapping them changes the result.
                    int num = 0;
                    // num starts at 0, so both shift terms are 0 on this step. If the map hash
                    // were 5, num would be -1640531527 + 5 = -1640531522. The sums may overflow
                    // and wrap in C#'s default unchecked context.
                    num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, PermissionGroups) + ((num << 6) + (num >> 2)));
                    // A null path contributes 0 to the hash. Equal paths and equal maps always
                    // feed the same inputs, which keeps the hash consistent with Equals.
                    return -1640531527 + ((this == null ? 0 : (Path == null ? 0 : Path.GetHashCode())) + ((num << 6) + (num >> 2)));
                }
            }

            /// <summary>
            /// Uses the same F# generic comparer as the default Equals path, so the parameterless
            /// hash agrees with equality.
            /// </summary>
            [System.Diagnostics.DebuggerNonUserCode]
            public sealed override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);

            [System.Diagnostics.DebuggerNonUserCode]
            public bool Equals(object obj, IEqualityComparer comp)
            {
                if (this == null)
                {
                    return obj == null;
                }
                else
                {
                    // An as-cast, so a null or an object of another type yields false rather than
                    // throwing. The path test is ordinal and case-sensitive, and the map is
                    // compared through comp.
                    CoreTypes.MappedPermission mappedPermission = obj as CoreTypes.MappedPermission;
                    return mappedPermission != null && global::System.String.Equals(Path, mappedPermission.Path) && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, PermissionGroups, mappedPermission.PermissionGroups);
                }
            }

            [System.Diagnostics.DebuggerNonUserCode]
            public bool Equals(CoreTypes.MappedPermission obj)
            {
                if (this == null)
                {
                    return obj == null;
                }
                else
                {
                    if (obj != null)
                    {
                        // Both fields must match. The map is compared with the
                        // equivalence-relation form of F# generic equality, which needs no
                        // comparer argument.
                        return global::System.String.Equals(Path, obj.Path) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(PermissionGroups, obj.PermissionGroups);
                    }
                    else
                    {
                        return false;
                    }
                }
            }

            [System.Diagnostics.DebuggerNonUserCode]
            public sealed override bool Equals(object obj)
            {
                // Forwards to the typed Equals, so all equality entry points give the same answer
                // for MappedPermission arguments and false for anything else.
                CoreTypes.MappedPermission mappedPermission = obj as CoreTypes.MappedPermission;
                if (mappedPermission != null)
                {
                    return Equals(mappedPermission);
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// A record with structural equality and hashing over its four fields. It implements no
        /// comparison interface, so it cannot be sorted through IComparable.
        /// </summary>
        [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.RecordType)]
        [Serializable]
        public sealed class AuxConnection : IEquatable<AuxConnection>, IStructuralEquatable
        {
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal readonly WebRTC.IRTCPeerConnection connection;

            /// <summary>
            /// F# represents a None option as null at runtime. Check this field with the option
            /// helpers before calling any member on it; the same holds for virtualDataChannel.
            /// </summary>
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal readonly FSharpOption<WebRTC.RTCDataChannelBase> dataChannel;

            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal readonly FSharpOption<WebRTC.RTCDataChannelBase> virtualDataChannel;

            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal readonly CoreTypes.ConnectionStatus connectionStatus;

            /// <summary>
            /// dbt, dbu, dbv and dbw return connection, dataChannel, virtualDataChannel and
            /// connectionStatus. The CompilationMapping index records each one's position in the
            /// record.
            /// </summary>
            [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 0)]
            public WebRTC.IRTCPeerConnection dbt => connection;

            [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 1)]
            public FSharpOption<WebRTC.RTCDataChannelBase> dbu => dataChannel;

            [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 2)]
            public FSharpOption<WebRTC.RTCDataChannelBase> dbv => virtualDataChannel;

            [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 3)]
            public CoreTypes.ConnectionStatus dbw => connectionStatus;

            /// <summary>
            /// All four values are stored as passed, with no checks.
            /// </summary>
            public AuxConnection(WebRTC.IRTCPeerConnection connection, FSharpOption<WebRTC.RTCDataChannelBase> dataChannel, FSharpOption<WebRTC.RTCDataChannelBase> virtualDataChannel, CoreTypes.ConnectionStatus connectionStatus)
            {
                this.connection = connection;
                this.dataChannel = dataChannel;
                this.virtualDataChannel = virtualDataChannel;
                this.connectionStatus = connectionStatus;
            }

            public override string ToString() => ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<AuxConnection, string>, Unit, string, string, AuxConnection>("%+A")).Invoke(this);

            [System.Diagnostics.DebuggerNonUserCode]
            public int GetHashCode(IEqualityComparer comp)
            {
                if (this == null)
                {
                    return 0;
                }
                else
                {
                    // This uses the same mixing step as MappedPermission, but folds the fields in
                    // reverse order: status, virtual channel, data channel, then connection.
                    // Reordering these lines changes every hash.
                    int num = 0;
                    // The status enters as its int value. With num at 0 and a status value of 2,
                    // num becomes -1640531527 + 2 = -1640531525.
                    num = -1640531527 + ((int)this.dbw + ((num << 6) + (num >> 2)));
                    num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, dbv) + ((num << 6) + (num >> 2)));
                    num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, dbu) + ((num << 6) + (num >> 2)));
                    return -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, dbt) + ((num << 6) + (num >> 2)));
                }
            }

            /// <summary>
            /// Delegates to the comparer-taking overload with F#'s generic equality comparer, so it
            /// agrees with Equals(object).
            /// </summary>
            [System.Diagnostics.DebuggerNonUserCode]
            public sealed override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);

            [System.Diagnostics.DebuggerNonUserCode]
            public bool Equals(object obj, IEqualityComparer comp)
            {
                if (this == null)
                {
                    return obj == null;
                }
                else
                {
                    // An as-cast, so null or another type returns false.
                    CoreTypes.AuxConnection auxConnection = obj as CoreTypes.AuxConnection;
                    if (auxConnection != null)
                    {
                        // Fields are tested in declaration order and the test stops at the first
                        // mismatch. For the connection and channel objects, F# generic equality
                        // falls back to each object's own Equals.
                        return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, dbt, auxConnection.dbt) && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, dbu, auxConnection.dbu) && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, dbv, auxConnection.dbv) && dbw == auxConnection.dbw;
                    }
                    else
                    {
                        return false;
                    }
                }
            }

            [System.Diagnostics.DebuggerNonUserCode]
            public bool Equals(CoreTypes.AuxConnection obj)
            {
                if (this == null)
                {
                    return obj == null;
                }
                else
                {
                    if (obj != null)
                    {
                        // This is the same field-by-field test as above, but it uses the
                        // equivalence-relation form of F# generic equality with no comparer.
                        return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(dbt, obj.dbt) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(dbu, obj.dbu) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(dbv, obj.dbv) && dbw == obj.dbw;
                    }
                    else
                    {
                        return false;
                    }
                }
            }

            [System.Diagnostics.DebuggerNonUserCode]
            public sealed override bool Equals(object obj)
            {
                // Forwards to the typed Equals, so null or a foreign type returns false.
                CoreTypes.AuxConnection auxConnection = obj as CoreTypes.AuxConnection;
                if (auxConnection != null)
                {
                    return Equals(auxConnection);
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Unlike the records above, Peer does not override Equals or GetHashCode and implements no
        /// equality interfaces. Two Peer values with identical fields are therefore unequal and
        /// hash by reference; match peers by a field such as dbx instead.
        /// </summary>
        [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.RecordType)]
        [Serializable]
        public sealed class Peer
        {
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal readonly Shared.Client.PeerId id;

            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal readonly CoreTypes.ConnectionStatus connectionStatus;

            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal readonly FSharpOption<WebRTC.PeerConfig> config;

            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal readonly WebRTC.IRTCPeerConnection connection;

            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal readonly FSharpOption<WebRTC.RTCDataChannelBase> dataChannel;

            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal readonly CoreTypes.IPeerAPI api;

            /// <summary>
            /// An immutable set of Guids. Changing it means building a new set and a new Peer
            /// around it.
            /// </summary>
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal readonly FSharpSet<Guid> permissions;

            /// <summary>
            /// readonly fixes only the array reference. Elements can still be replaced in place
            /// through dce, and every holder of this Peer sees the change.
            /// </summary>
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal readonly CoreTypes.AuxConnection[] auxConnections;

            /// <summary>
            /// An array of options in which a None entry is null at runtime. As with dce, the
            /// elements stay writable through dcf.
            /// </summary>
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal readonly FSharpOption<WebRTC.VirtualDataChannelManager>[] virtualDataChannelManagers;

            /// <summary>
            /// The nine properties dbx through dcf return the nine fields in declaration order,
            /// matching their CompilationMapping indexes 0 to 8.
            /// </summary>
            [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 0)]
            public Shared.Client.PeerId dbx => id;

            [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 1)]
            public CoreTypes.ConnectionStatus dby => connectionStatus;

            [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 2)]
            public FSharpOption<WebRTC.PeerConfig> dbz => config;

            [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 3)]
            public WebRTC.IRTCPeerConnection dca => connection;

            [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 4)]
            public FSharpOption<WebRTC.RTCDataChannelBase> dcb => dataChannel;

            [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 5)]
            public CoreTypes.IPeerAPI dcc => api;

            [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 6)]
            public FSharpSet<Guid> dcd => permissions;

            [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 7)]
            public CoreTypes.AuxConnection[] dce => auxConnections;

            [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 8)]
            public FSharpOption<WebRTC.VirtualDataChannelManager>[] dcf => virtualDataChannelManagers;

            /// <summary>
            /// Stores all nine values as given. Both arrays are kept by reference, so the caller's
            /// array and this Peer share the same elements.
            /// </summary>
            public Peer(Shared.Client.PeerId id, CoreTypes.ConnectionStatus connectionStatus, FSharpOption<WebRTC.PeerConfig> config, WebRTC.IRTCPeerConnection connection, FSharpOption<WebRTC.RTCDataChannelBase> dataChannel, CoreTypes.IPeerAPI api, FSharpSet<Guid> permissions, CoreTypes.AuxConnection[] auxConnections, FSharpOption<WebRTC.VirtualDataChannelManager>[] virtualDataChannelManagers)
            {
                this.id = id;
                this.connectionStatus = connectionStatus;
                this.config = config;
                this.connection = connection;
                this.dataChannel = dataChannel;
                this.api = api;
                this.permissions = permissions;
                this.auxConnections = auxConnections;
                this.virtualDataChannelManagers = virtualDataChannelManagers;
            }

            /// <summary>
            /// The "%+A" printer walks nested records and arrays, so the output grows with the aux
            /// connection and manager arrays.
            /// </summary>
            public override string ToString() => ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<Peer, string>, Unit, string, string, Peer>("%+A")).Invoke(this);
        }

        [Serializable]
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        [global::Microsoft.FSharp.Core.RequireQualifiedAccessAttribute]
        [System.Diagnostics.DebuggerDisplay("{__DebugDisplay(),nq}")]
        [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.SumType)]
        public sealed partial class DownloadType : IEquatable<DownloadType>, IStructuralEquatable, IComparable<DownloadType>, IComparable, IStructuralComparable
        {
            /// <summary>
            /// DownloadType is an F# union with two field-less cases. _tag is 0 for String and 1
            /// for Binary.
            /// </summary>
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal readonly int _tag;

            /// <summary>
            /// A single shared instance serves every use of the String case; _unique_Binary does
            /// the same for Binary.
            /// </summary>
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal static readonly CoreTypes.DownloadType _unique_String = new CoreTypes.DownloadType(0);

            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal static readonly CoreTypes.DownloadType _unique_Binary = new CoreTypes.DownloadType(1);

            /// <summary>
            /// Internal, so outside code reaches cases only through String and Binary. The tag must
            /// be 0 or 1, the only values IsString and IsBinary recognise.
            /// </summary>
            [System.Diagnostics.DebuggerNonUserCode]
            internal DownloadType(int _tag)
            {
                this._tag = _tag;
            }

            /// <summary>
            /// Repeated reads return the same _unique_String object, so a reference comparison
            /// between two String values also holds.
            /// </summary>
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            public static CoreTypes.DownloadType String
            {
                [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 0)]
                get
                {
                    return _unique_String;
                }
            }

            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            public bool IsString
            {
                [System.Diagnostics.DebuggerNonUserCode]
                get
                {
                    // The case is decided purely from the tag, with 0 meaning String.
                    return Tag == 0;
                }
            }

            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            public static CoreTypes.DownloadType Binary
            {
                [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 1)]
                get
                {
                    return _unique_Binary;
                }
            }

            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            public bool IsBinary
            {
                [System.Diagnostics.DebuggerNonUserCode]
                get
                {
                    // A tag of 1 means Binary.
                    return Tag == 1;
                }
            }

            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            public int Tag
            {
                [System.Diagnostics.DebuggerNonUserCode]
                get
                {
                    // Tag is the value to switch on when matching a case: 0 for String, 1 for
                    // Binary.
                    return _tag;
                }
            }
        }
    }
}
