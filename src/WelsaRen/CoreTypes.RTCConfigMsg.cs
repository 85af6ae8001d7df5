/*
 * Defines the RTCConfigMsg message type as an abstract base with one nested subclass per case: a
 * peer's connection state change, a received data channel paired with its peer, and a data channel
 * opening. Each case is built through a static New… factory and tested with an Is… property. Tag
 * maps each case to 0, 1 or 2 by type test, and the equality and hashing members use it to reject
 * mismatched cases before casting to read fields. Debugger proxy classes expose the hidden fields,
 * and both the debugger display and ToString go through F# structured printf formatting. The same
 * file starts CoreMsg, which stores its case number in an integer _tag, keeps shared single
 * instances for field-less cases and offers factories for cases carrying bridge messages, hubs,
 * peer data and callbacks.
 */
using Microsoft.FSharp.Core;
using Shared.BridgeMessages;
using static Shared.Client;
using System;
using System.Collections;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace WelsaRen {

    public static partial class CoreTypes {
        public abstract partial class RTCConfigMsg : IEquatable<RTCConfigMsg>, IStructuralEquatable {
            /// <summary>
            /// Case 0 of the union, and the index in CompilationMapping matches the value Tag falls
            /// back to for ConnectionStateChanged. The subclass constructor is internal, so code
            /// outside the assembly builds this case only through this factory.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
            public static RTCConfigMsg NewConnectionStateChanged(PeerId item) {
                return new RTCConfigMsg.ConnectionStateChanged(item);
            }

            /// <summary>
            /// Tests the runtime type directly rather than comparing Tag, so it agrees with Tag
            /// returning 0 for this case.
            /// </summary>
            [DebuggerNonUserCode]
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public bool IsConnectionStateChanged => this is RTCConfigMsg.ConnectionStateChanged;

            /// <summary>
            /// Holds one PeerId. The field is hidden from the debugger and shown instead through
            /// ConnectionStateChangedDebugView, while DebuggerDisplay routes the summary line
            /// through the inherited __DebugDisplay.
            /// </summary>
            [Serializable]
            [SpecialName]
            [DebuggerDisplay("{__DebugDisplay(),nq}")]
            [DebuggerTypeProxy(typeof(ConnectionStateChangedDebugView))]
            public class ConnectionStateChanged : RTCConfigMsg {
                /// <summary>
                /// Read directly by GetHashCode and both Equals methods instead of through Item.
                /// </summary>
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly PeerId item;

                [DebuggerNonUserCode]
                internal ConnectionStateChanged(PeerId item) {
                    this.item = item;
                }

                [CompilationMapping(SourceConstructFlags.Field, 0, 0)]
                [DebuggerNonUserCode]
                public PeerId Item => item;
            }

            /// <summary>
            /// Case 1 pairs the peer with the data channel it delivered. Item1 is the peer and
            /// Item2 the channel, and equality compares them in that order.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
            public static RTCConfigMsg NewReceivedDataChannel(PeerId item1, WebRTC.RTCDataChannelBase item2) {
                return new RTCConfigMsg.ReceivedDataChannel(item1, item2);
            }

            [DebuggerNonUserCode]
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public bool IsReceivedDataChannel => this is RTCConfigMsg.ReceivedDataChannel;

            [Serializable]
            [SpecialName]
            [DebuggerDisplay("{__DebugDisplay(),nq}")]
            [DebuggerTypeProxy(typeof(ReceivedDataChannelDebugView))]
            public class ReceivedDataChannel : RTCConfigMsg {
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly PeerId item1;

                /// <summary>
                /// Unlike item1, this field is hashed and compared through F# generic equality
                /// helpers rather than through its own Equals or GetHashCode.
                /// </summary>
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly WebRTC.RTCDataChannelBase item2;

                [DebuggerNonUserCode]
                internal ReceivedDataChannel(PeerId item1, WebRTC.RTCDataChannelBase item2) {
                    this.item1 = item1;
                    this.item2 = item2;
                }

                [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
                [DebuggerNonUserCode]
                public PeerId Item1 => item1;

                [CompilationMapping(SourceConstructFlags.Field, 1, 1)]
                [DebuggerNonUserCode]
                public WebRTC.RTCDataChannelBase Item2 => item2;
            }

            /// <summary>
            /// Case 2 carries only the PeerId whose channel opened. Tag checks for this type first.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.UnionCase, 2)]
            public static RTCConfigMsg NewDataChannelOpened(PeerId item) {
                return new RTCConfigMsg.DataChannelOpened(item);
            }

            [DebuggerNonUserCode]
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public bool IsDataChannelOpened => this is RTCConfigMsg.DataChannelOpened;

            [Serializable]
            [SpecialName]
            [DebuggerDisplay("{__DebugDisplay(),nq}")]
            [DebuggerTypeProxy(typeof(DataChannelOpenedDebugView))]
            public class DataChannelOpened : RTCConfigMsg {
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly PeerId item;

                [DebuggerNonUserCode]
                internal DataChannelOpened(PeerId item) {
                    this.item = item;
                }

                [CompilationMapping(SourceConstructFlags.Field, 2, 0)]
                [DebuggerNonUserCode]
                public PeerId Item => item;
            }

            /// <summary>
            /// Debugger proxy named by the DebuggerTypeProxy attribute on ConnectionStateChanged.
            /// The debugger constructs it with the inspected instance and shows Item in place of
            /// the hidden field.
            /// </summary>
            [SpecialName]
            internal class ConnectionStateChangedDebugView {
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal ConnectionStateChanged _obj;

                [DebuggerNonUserCode]
                public ConnectionStateChangedDebugView(ConnectionStateChanged obj) {
                    _obj = obj;
                }

                [CompilationMapping(SourceConstructFlags.Field, 0, 0)]
                [DebuggerNonUserCode]
                public PeerId Item => _obj.item;
            }

            /// <summary>
            /// Proxy for ReceivedDataChannel that surfaces both hidden fields under their public
            /// names.
            /// </summary>
            [SpecialName]
            internal class ReceivedDataChannelDebugView {
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal ReceivedDataChannel _obj;

                [DebuggerNonUserCode]
                public ReceivedDataChannelDebugView(ReceivedDataChannel obj) {
                    _obj = obj;
                }

                [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
                [DebuggerNonUserCode]
                public PeerId Item1 => _obj.item1;

                [CompilationMapping(SourceConstructFlags.Field, 1, 1)]
                [DebuggerNonUserCode]
                public WebRTC.RTCDataChannelBase Item2 => _obj.item2;
            }

            /// <summary>
            /// Proxy for DataChannelOpened that surfaces its single hidden field as Item.
            /// </summary>
            [SpecialName]
            internal class DataChannelOpenedDebugView {
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal DataChannelOpened _obj;

                [DebuggerNonUserCode]
                public DataChannelOpenedDebugView(DataChannelOpened obj) {
                    _obj = obj;
                }

                [CompilationMapping(SourceConstructFlags.Field, 2, 0)]
                [DebuggerNonUserCode]
                public PeerId Item => _obj.item;
            }

            /// <summary>
            /// Maps the runtime case to its union index: DataChannelOpened gives 2,
            /// ReceivedDataChannel gives 1, and every other instance gives 0, which is the value
            /// ConnectionStateChanged produces. Equality compares Tag values before casting, so two
            /// instances with equal Tag are cast to the same case type.
            /// </summary>
            [DebuggerNonUserCode]
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public int Tag {
                [DebuggerNonUserCode]
                get {
                    if (this is RTCConfigMsg.DataChannelOpened) {
                        return 2;
                    } else if (this is RTCConfigMsg.ReceivedDataChannel) {
                        return 1;
                    } else {
                        return 0;
                    }
                }
            }

            [SpecialName]
            [DebuggerNonUserCode]
            internal object __DebugDisplay() {
                // Uses F# structured printf with the %+0.8A pattern. The DebuggerDisplay
                // attributes on the case types call this method with nq, so the result is shown
                // unquoted.
                return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<RTCConfigMsg, string>>(new PrintfFormat<FSharpFunc<RTCConfigMsg, string>, Unit, string, string, string>("%+0.8A"))
                    .Invoke(this);
            }

            public override string ToString() {
                // Formats with %+A, so ToString yields F#'s structured rendering of the case and
                // its fields rather than the type name.
                return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<RTCConfigMsg, string>>(new PrintfFormat<FSharpFunc<RTCConfigMsg, string>, Unit, string, string, RTCConfigMsg>("%+A"))
                    .Invoke(this);
            }

            /// <summary>
            /// The hash starts from the case index and folds in each field as h = -1640531527 +
            /// (fieldHash + (h &lt;&lt; 6) + (h &gt;&gt; 2)). For DataChannelOpened with an item
            /// hash of 5, h starts at 2 and becomes -1640531527 + (5 + 128 + 0) = -1640531394.
            /// </summary>
            [DebuggerNonUserCode]
            public int GetHashCode(IEqualityComparer comp) {
                if (this != null) {
                    int tag = 0;
                    if (this is ReceivedDataChannel receivedDataChannel) {
                        tag = 1;
                        // For ReceivedDataChannel, item2 is mixed in first and item1 second, so
                        // changing the fold order would change every hash of this case. item2 goes
                        // through the comparer-aware F# generic hash, and item1 goes through its
                        // own GetHashCode(comp).
                        tag = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, receivedDataChannel.item2) + (tag << 6) + (tag >> 2));
                        tag = -1640531527 + (receivedDataChannel.item1.GetHashCode(comp) + (tag << 6) + (tag >> 2));
                        return tag;
                    }
                    if (this is DataChannelOpened dataChannelOpened) {
                        tag = 2;
                        tag = -1640531527 + (dataChannelOpened.item.GetHashCode(comp) + (tag << 6) + (tag >> 2));
                        return tag;
                    }
                    // Any instance that is neither of the two types above is cast to
                    // ConnectionStateChanged. An instance of any other subclass would make this
                    // cast throw InvalidCastException.
                    ConnectionStateChanged connectionStateChanged = (ConnectionStateChanged)this;
                    tag = 0;
                    tag = -1640531527 + (connectionStateChanged.item.GetHashCode(comp) + (tag << 6) + (tag >> 2));
                    return tag;
                }
                return 0;
            }

            [DebuggerNonUserCode]
            public sealed override int GetHashCode() {
                // Delegates to the comparer-based overload with F#'s generic equality comparer, so
                // both hash paths run the same mixing steps.
                return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            [DebuggerNonUserCode]
            public bool Equals(object obj, IEqualityComparer comp) {
                if (this != null) {
                    // Values that are not RTCConfigMsg, null included, are unequal.
                    if (!(obj is RTCConfigMsg other)) {
                        return false;
                    }
                    // Comparing Tag first guarantees that both sides are the same case, which
                    // keeps the casts below from failing.
                    if (Tag != other.Tag) {
                        return false;
                    }
                    if (this is ReceivedDataChannel receivedDataChannel) {
                        ReceivedDataChannel receivedDataChannel2 = (ReceivedDataChannel)other;
                        // item1 is compared first, and a mismatch returns before item2 is
                        // examined.
                        if (!receivedDataChannel.item1.Equals(receivedDataChannel2.item1, comp)) {
                            return false;
                        }
                        return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, receivedDataChannel.item2, receivedDataChannel2.item2);
                    }
                    if (this is DataChannelOpened dataChannelOpened) {
                        DataChannelOpened dataChannelOpened2 = (DataChannelOpened)other;
                        return dataChannelOpened.item.Equals(dataChannelOpened2.item, comp);
                    }
                    ConnectionStateChanged connectionStateChanged = (ConnectionStateChanged)this;
                    ConnectionStateChanged connectionStateChanged2 = (ConnectionStateChanged)other;
                    return connectionStateChanged.item.Equals(connectionStateChanged2.item, comp);
                }
                return !(obj != null);
            }

            [DebuggerNonUserCode]
            public bool Equals(RTCConfigMsg obj) {
                if (this != null) {
                    if (obj != null) {
                        if (Tag != obj.Tag) {
                            return false;
                        }
                        if (this is ReceivedDataChannel receivedDataChannel) {
                            ReceivedDataChannel receivedDataChannel2 = (ReceivedDataChannel)obj;
                            if (!receivedDataChannel.item1.Equals(receivedDataChannel2.item1)) {
                                return false;
                            }
                            return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(receivedDataChannel.item2, receivedDataChannel2.item2);
                        }
                        if (this is DataChannelOpened dataChannelOpened) {
                            DataChannelOpened dataChannelOpened2 = (DataChannelOpened)obj;
                            return dataChannelOpened.item.Equals(dataChannelOpened2.item);
                        }
                        ConnectionStateChanged connectionStateChanged = (ConnectionStateChanged)this;
                        ConnectionStateChanged connectionStateChanged2 = (ConnectionStateChanged)obj;
                        return connectionStateChanged.item.Equals(connectionStateChanged2.item);
                    }
                    return false;
                }
                return !(obj != null);
            }

            [DebuggerNonUserCode]
            public sealed override bool Equals(object obj) {
                // Only RTCConfigMsg instances reach the typed Equals. Anything else, null
                // included, gives false.
                if (obj is RTCConfigMsg other) {
                    return Equals(other);
                }
                return false;
            }
        }

        [Serializable]
        [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
        [DebuggerDisplay("{__DebugDisplay(),nq}")]
        [CompilationMapping(SourceConstructFlags.SumType)]
        public partial class CoreMsg {
            /// <summary>
            /// CoreMsg keeps its case number in this integer. The Is… properties compare Tag
            /// against the same case numbers that the factories' CompilationMapping attributes
            /// declare.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly int _tag;

            [DebuggerNonUserCode]
            internal CoreMsg(int _tag) {
                this._tag = _tag;
            }

            /// <summary>
            /// Field-less cases are shared single instances built once with their case number, here
            /// 10 for Restart and 11 for UpdateMYFS. Every use of such a case therefore refers to
            /// the same object.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal static readonly CoreMsg _unique_Restart = new CoreMsg(10);

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal static readonly CoreMsg _unique_UpdateMYFS = new CoreMsg(11);

            /// <summary>
            /// Cases that carry data are created fresh by their New… factory, which hands the
            /// payload to the nested type of the same name.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
            public static CoreMsg NewBridgeMsg(ClientBridgeMsg item) {
                return new CoreMsg.BridgeMsg(item);
            }

            [DebuggerNonUserCode]
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public bool IsBridgeMsg => Tag == 0;

            [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
            public static CoreMsg NewRegisterHub(Fable.SignalR.Elmish.Elmish.Hub<ServerBridgeMsg, ClientBridgeMsg> item) {
                return new CoreMsg.RegisterHub(item);
            }

            [DebuggerNonUserCode]
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public bool IsRegisterHub => Tag == 1;

            [CompilationMapping(SourceConstructFlags.UnionCase, 2)]
            public static CoreMsg NewRTCConfigMsg(CoreTypes.RTCConfigMsg item) {
                return new CoreMsg.RTCConfigMsg(item);
            }

            [DebuggerNonUserCode]
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public bool IsRTCConfigMsg => Tag == 2;

            /// <summary>
            /// Shared instance for CheckHubStatus, built with case number 14.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal static readonly CoreMsg _unique_CheckHubStatus = new CoreMsg(14);

            /// <summary>
            /// Case 3 carries the peer, the data channel and the message received on it, in that
            /// order.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.UnionCase, 3)]
            public static CoreMsg NewPeerDataChannelMsg(PeerId item1, WebRTC.RTCDataChannelBase item2, CoreTypes.PeerDataChannelMsg item3) {
                return new CoreMsg.PeerDataChannelMsg(item1, item2, item3);
            }

            [DebuggerNonUserCode]
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public bool IsPeerDataChannelMsg => Tag == 3;

            [CompilationMapping(SourceConstructFlags.UnionCase, 4)]
            public static CoreMsg NewPeerMsg(PeerId item1, WebRTC.PeerMsg item2) {
                return new CoreMsg.PeerMsg(item1, item2);
            }

            [DebuggerNonUserCode]
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public bool IsPeerMsg => Tag == 4;

            /// <summary>
            /// Case 5 carries a Guid, a Type and two F# functions, one taking an object and one
            /// taking an Exception, both returning unit.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.UnionCase, 5)]
            public static CoreMsg NewAddCallBack(Guid item1, Type item2, FSharpFunc<object, Unit> item3, FSharpFunc<Exception, Unit> item4) {
                return new CoreMsg.AddCallBack(item1, item2, item3, item4);
            }

            [DebuggerNonUserCode]
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public bool IsAddCallBack => Tag == 5;

            /// <summary>
            /// Case 6 pairs a PeerId with an IPeerAPI value.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.UnionCase, 6)]
            public static CoreMsg NewBuildApi(PeerId item1, IPeerAPI item2) {
                return new CoreMsg.BuildApi(item1, item2);
            }

            [DebuggerNonUserCode]
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public bool IsBuildApi => Tag == 6;
        }
    }
}
