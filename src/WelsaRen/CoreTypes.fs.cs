/*
 * Defines the CoreMsg message type as a tagged union. Each case is a nested subclass that passes
 * its own integer tag to the base constructor and keeps its payload in readonly fields, and the
 * Is* properties test Tag against those same numbers. The New* factories and static properties are
 * how callers build cases: case classes have internal constructors, and Restart, UpdateMYFS and
 * CheckHubStatus hand back one shared instance each. AsyncUpdate lets a message carry its own
 * model-update function together with follow-up work that receives a dispatcher of CoreMsg.
 * Printing and debugger display both go through the F# %A formatter.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Shared;
using Shared.BridgeMessages;
using static WelsaRen.WebRTC;
using PeerId = Shared.Client.PeerId;

namespace WelsaRen
{
    public static partial class CoreTypes
    {
        public partial class CoreMsg
        {
            /// <summary>
            /// Each Is* property is true only when Tag equals the case number passed to that case's
            /// base constructor. For example, NewRemovePendingConnection builds an object with Tag
            /// 17, so IsRemovePendingConnection is true and every other Is* property here is false.
            /// If case numbers are renumbered, these comparisons, the constructor base calls and
            /// the CompilationMapping indices must all change together.
            /// </summary>
            [DebuggerNonUserCode]
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public bool IsAsyncUpdate
            {
                [DebuggerNonUserCode]
                get { return Tag == 7; }
            }

            [DebuggerNonUserCode]
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public bool IsName
            {
                [DebuggerNonUserCode]
                get { return Tag == 8; }
            }

            [DebuggerNonUserCode]
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public bool IsLoginAttempt
            {
                [DebuggerNonUserCode]
                get { return Tag == 9; }
            }

            [DebuggerNonUserCode]
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public bool IsRestart
            {
                [DebuggerNonUserCode]
                get { return Tag == 10; }
            }

            [DebuggerNonUserCode]
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public bool IsUpdateMYFS
            {
                [DebuggerNonUserCode]
                get { return Tag == 11; }
            }

            [DebuggerNonUserCode]
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public bool IsApiVersionIsCompatible
            {
                [DebuggerNonUserCode]
                get { return Tag == 12; }
            }

            [DebuggerNonUserCode]
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public bool IsAddMappedPath
            {
                [DebuggerNonUserCode]
                get { return Tag == 13; }
            }

            [DebuggerNonUserCode]
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public bool IsCheckHubStatus
            {
                [DebuggerNonUserCode]
                get { return Tag == 14; }
            }

            [DebuggerNonUserCode]
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public bool IsRunTests
            {
                [DebuggerNonUserCode]
                get { return Tag == 15; }
            }

            [DebuggerNonUserCode]
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public bool IsAddVirtualManagerToPeer
            {
                [DebuggerNonUserCode]
                get { return Tag == 16; }
            }

            [DebuggerNonUserCode]
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public bool IsRemovePendingConnection
            {
                [DebuggerNonUserCode]
                get { return Tag == 17; }
            }

            /// <summary>
            /// Tag is the case discriminator that every Is* check reads. It comes from the value
            /// each case class passes to the base constructor and is never changed afterwards, so
            /// it is a stable way to switch over cases.
            /// </summary>
            [DebuggerNonUserCode]
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public int Tag
            {
                [DebuggerNonUserCode]
                get { return _tag; }
            }

            /// <summary>
            /// Restart returns a shared instance rather than a new object, so every Restart message
            /// is the same reference. The same holds for UpdateMYFS and CheckHubStatus. These cases
            /// carry no data, which is why one instance can serve all callers; code should still
            /// test Tag or IsRestart rather than rely on reference equality.
            /// </summary>
            [DebuggerNonUserCode]
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public static CoreTypes.CoreMsg Restart
            {
                [CompilationMapping(SourceConstructFlags.UnionCase, 10)]
                get { return _unique_Restart; }
            }

            [DebuggerNonUserCode]
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public static CoreTypes.CoreMsg UpdateMYFS
            {
                [CompilationMapping(SourceConstructFlags.UnionCase, 11)]
                get { return _unique_UpdateMYFS; }
            }

            [DebuggerNonUserCode]
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public static CoreTypes.CoreMsg CheckHubStatus
            {
                [CompilationMapping(SourceConstructFlags.UnionCase, 14)]
                get { return _unique_CheckHubStatus; }
            }

            /// <summary>
            /// The AsyncUpdate payload maps the current CoreModel to a pair: the next CoreModel and
            /// a list of actions. Each action is given a function that dispatches further CoreMsg
            /// values, so the update can schedule more messages after it returns.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.UnionCase, 7)]
            public static CoreTypes.CoreMsg NewAsyncUpdate(
                FSharpFunc<CoreTypes.CoreModel,
                    Tuple<CoreTypes.CoreModel,
                        FSharpList<FSharpFunc<FSharpFunc<CoreTypes.CoreMsg, Unit>, Unit>>>> item)
            {
                return new CoreTypes.CoreMsg.AsyncUpdate(item);
            }

            [CompilationMapping(SourceConstructFlags.UnionCase, 8)]
            public static CoreTypes.CoreMsg NewName(string item) { return new CoreTypes.CoreMsg.Name(item); }

            /// <summary>
            /// LoginAttempt carries the login data plus two callbacks. One takes no argument and is
            /// meant for failure; the other receives a string and is meant for success. Which one
            /// runs depends on the code that handles this message.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.UnionCase, 9)]
            public static CoreTypes.CoreMsg NewLoginAttempt(LoginModel item1, FSharpFunc<Unit, Unit> _onFail, FSharpFunc<string, Unit> _onSuccess) { return new CoreTypes.CoreMsg.LoginAttempt(item1, _onFail, _onSuccess); }

            [CompilationMapping(SourceConstructFlags.UnionCase, 12)]
            public static CoreTypes.CoreMsg NewApiVersionIsCompatible(bool item) { return new CoreTypes.CoreMsg.ApiVersionIsCompatible(item); }

            [CompilationMapping(SourceConstructFlags.UnionCase, 13)]
            public static CoreTypes.CoreMsg NewAddMappedPath(Guid item1, string item2, FSharpList<ShareMember> item3)
            { return new CoreTypes.CoreMsg.AddMappedPath(item1, item2, item3); }

            [CompilationMapping(SourceConstructFlags.UnionCase, 15)]
            public static CoreTypes.CoreMsg NewRunTests(string _peer) { return new CoreTypes.CoreMsg.RunTests(_peer); }

            /// <summary>
            /// The factory takes the index before the peer id, matching the field order of the
            /// case; swapping the arguments would not compile, since the types differ.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.UnionCase, 16)]
            public static CoreTypes.CoreMsg NewAddVirtualManagerToPeer(int _auxStartIndex, string _peerId)
            { return new CoreTypes.CoreMsg.AddVirtualManagerToPeer(_auxStartIndex, _peerId); }

            /// <summary>
            /// Builds the case with Tag 17, keyed by the share's Guid.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.UnionCase, 17)]
            public static CoreTypes.CoreMsg NewRemovePendingConnection(Guid _shareId) { return new CoreTypes.CoreMsg.RemovePendingConnection(_shareId); }

            /// <summary>
            /// ToString renders the whole case with its fields through the %+A pattern, so the text
            /// depends on how the F# formatter prints each payload type. Payloads that are
            /// functions or hub objects will not print as readable values.
            /// </summary>
            public override string ToString() { return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<CoreTypes.CoreMsg, string>>(new PrintfFormat<FSharpFunc<CoreTypes.CoreMsg, string>, Unit, string, string, CoreTypes.CoreMsg>("%+A")).Invoke(this); }

            /// <summary>
            /// The debugger calls this through the DebuggerDisplay attribute on each case class.
            /// The %+0.8A pattern limits nesting depth and collection length, so large payloads
            /// stay short in a watch window; nq drops the surrounding quotes.
            /// </summary>
            [SpecialName]
            [DebuggerNonUserCode]
            internal object __DebugDisplay() { return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<CoreTypes.CoreMsg, string>>(new PrintfFormat<FSharpFunc<CoreTypes.CoreMsg, string>, Unit, string, string, string>("%+0.8A")).Invoke(this); }

            /// <summary>
            /// Tag 0 wraps one message of type ClientBridgeMsg.
            /// </summary>
            [Serializable]
            [SpecialName]
            [DebuggerDisplay("{__DebugDisplay(),nq}")]
            public class BridgeMsg : CoreTypes.CoreMsg
            {
                /// <summary>
                /// The field is hidden from debugger views; Item is its public read-only view. The
                /// CompilationMapping numbers on Item give the case tag and the field's position,
                /// which F# reflection reads to recover the layout.
                /// </summary>
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly ClientBridgeMsg item;

                [CompilationMapping(SourceConstructFlags.Field, 0, 0)]
                [DebuggerNonUserCode]
                public ClientBridgeMsg Item
                {
                    [DebuggerNonUserCode]
                    get { return item; }
                }

                [DebuggerNonUserCode]
                internal BridgeMsg(ClientBridgeMsg item) : base(0) { this.item = item; }
            }

            [Serializable]
            [SpecialName]
            [DebuggerDisplay("{__DebugDisplay(),nq}")]
            public class RegisterHub : CoreTypes.CoreMsg
            {
                /// <summary>
                /// Tag 1 holds a SignalR hub typed with ServerBridgeMsg and ClientBridgeMsg. The
                /// order of those two type arguments must match how the hub is created elsewhere,
                /// or the field type will not line up.
                /// </summary>
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly Fable.SignalR.Elmish.Elmish.Hub<ServerBridgeMsg, ClientBridgeMsg> item;

                [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
                [DebuggerNonUserCode]
                public Fable.SignalR.Elmish.Elmish.Hub<ServerBridgeMsg, ClientBridgeMsg> Item
                {
                    [DebuggerNonUserCode]
                    get { return item; }
                }

                [DebuggerNonUserCode]
                internal RegisterHub(Fable.SignalR.Elmish.Elmish.Hub<ServerBridgeMsg, ClientBridgeMsg> item) : base(1) { this.item = item; }
            }

            [Serializable]
            [SpecialName]
            [DebuggerDisplay("{__DebugDisplay(),nq}")]
            public class RTCConfigMsg : CoreTypes.CoreMsg
            {
                /// <summary>
                /// The nested case has the same name as the type it wraps, so the field type is
                /// qualified with CoreTypes to refer to the outer RTCConfigMsg and not to this
                /// class.
                /// </summary>
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly CoreTypes.RTCConfigMsg item;

                [CompilationMapping(SourceConstructFlags.Field, 2, 0)]
                [DebuggerNonUserCode]
                public CoreTypes.RTCConfigMsg Item
                {
                    [DebuggerNonUserCode]
                    get { return item; }
                }

                [DebuggerNonUserCode]
                internal RTCConfigMsg(CoreTypes.RTCConfigMsg item) : base(2) { this.item = item; }
            }

            [Serializable]
            [SpecialName]
            [DebuggerDisplay("{__DebugDisplay(),nq}")]
            public class PeerDataChannelMsg : CoreTypes.CoreMsg
            {
                /// <summary>
                /// PeerId here is the Shared.Client.PeerId alias imported at the top of the file,
                /// not a type declared in this namespace.
                /// </summary>
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly PeerId item1;
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly WebRTC.RTCDataChannelBase item2;
                /// <summary>
                /// As with RTCConfigMsg, CoreTypes qualifies the wrapped PeerDataChannelMsg so that
                /// it does not resolve to this nested case class.
                /// </summary>
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly CoreTypes.PeerDataChannelMsg item3;

                [CompilationMapping(SourceConstructFlags.Field, 3, 0)]
                [DebuggerNonUserCode]
                public PeerId Item1
                {
                    [DebuggerNonUserCode]
                    get { return item1; }
                }

                [CompilationMapping(SourceConstructFlags.Field, 3, 1)]
                [DebuggerNonUserCode]
                public WebRTC.RTCDataChannelBase Item2
                {
                    [DebuggerNonUserCode]
                    get { return item2; }
                }

                [CompilationMapping(SourceConstructFlags.Field, 3, 2)]
                [DebuggerNonUserCode]
                public CoreTypes.PeerDataChannelMsg Item3
                {
                    [DebuggerNonUserCode]
                    get { return item3; }
                }

                /// <summary>
                /// Tag 3 keeps the peer, the data channel and the channel-level message in the
                /// order of Item1, Item2 and Item3. The CompilationMapping field indices 0, 1 and 2
                /// must follow the same order.
                /// </summary>
                [DebuggerNonUserCode]
                internal PeerDataChannelMsg(PeerId item1, WebRTC.RTCDataChannelBase item2, CoreTypes.PeerDataChannelMsg item3) : base(3)
                {
                    this.item1 = item1;
                    this.item2 = item2;
                    this.item3 = item3;
                }
            }

            [Serializable]
            [SpecialName]
            [DebuggerDisplay("{__DebugDisplay(),nq}")]
            public class PeerMsg : CoreTypes.CoreMsg
            {
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly PeerId item1;
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly WebRTC.PeerMsg item2;

                [CompilationMapping(SourceConstructFlags.Field, 4, 0)]
                [DebuggerNonUserCode]
                public PeerId Item1
                {
                    [DebuggerNonUserCode]
                    get { return item1; }
                }

                [CompilationMapping(SourceConstructFlags.Field, 4, 1)]
                [DebuggerNonUserCode]
                public WebRTC.PeerMsg Item2
                {
                    [DebuggerNonUserCode]
                    get { return item2; }
                }

                [DebuggerNonUserCode]
                internal PeerMsg(PeerId item1, WebRTC.PeerMsg item2) : base(4)
                {
                    this.item1 = item1;
                    this.item2 = item2;
                }
            }

            [Serializable]
            [SpecialName]
            [DebuggerDisplay("{__DebugDisplay(),nq}")]
            public class AddCallBack : CoreTypes.CoreMsg
            {
                /// <summary>
                /// The Guid is stored as this case's key and the Type as a System.Type; neither is
                /// used inside this class.
                /// </summary>
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly Guid item1;
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly Type item2;
                /// <summary>
                /// Item3 accepts an untyped object, so whoever invokes it must supply a value the
                /// receiver can cast. Item4 takes an Exception for the failing path.
                /// </summary>
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly FSharpFunc<object, Unit> item3;
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly FSharpFunc<Exception, Unit> item4;

                [CompilationMapping(SourceConstructFlags.Field, 5, 0)]
                [DebuggerNonUserCode]
                public Guid Item1
                {
                    [DebuggerNonUserCode]
                    get { return item1; }
                }

                [CompilationMapping(SourceConstructFlags.Field, 5, 1)]
                [DebuggerNonUserCode]
                public Type Item2
                {
                    [DebuggerNonUserCode]
                    get { return item2; }
                }

                [CompilationMapping(SourceConstructFlags.Field, 5, 2)]
                [DebuggerNonUserCode]
                public FSharpFunc<object, Unit> Item3
                {
                    [DebuggerNonUserCode]
                    get { return item3; }
                }

                [CompilationMapping(SourceConstructFlags.Field, 5, 3)]
                [DebuggerNonUserCode]
                public FSharpFunc<Exception, Unit> Item4
                {
                    [DebuggerNonUserCode]
                    get { return item4; }
                }

                /// <summary>
                /// Tag 5. The arguments are stored as given, with no null checks, so a null
                /// callback will fail only when someone invokes it.
                /// </summary>
                [DebuggerNonUserCode]
                internal AddCallBack(Guid item1, Type item2, FSharpFunc<object, Unit> item3, FSharpFunc<Exception, Unit> item4) : base(5)
                {
                    this.item1 = item1;
                    this.item2 = item2;
                    this.item3 = item3;
                    this.item4 = item4;
                }
            }

            [Serializable]
            [SpecialName]
            [DebuggerDisplay("{__DebugDisplay(),nq}")]
            public class BuildApi : CoreTypes.CoreMsg
            {
                /// <summary>
                /// Tag 6 pairs a peer with the IPeerAPI object built for it.
                /// </summary>
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly PeerId item1;
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly CoreTypes.IPeerAPI item2;

                [CompilationMapping(SourceConstructFlags.Field, 6, 0)]
                [DebuggerNonUserCode]
                public PeerId Item1
                {
                    [DebuggerNonUserCode]
                    get { return item1; }
                }

                [CompilationMapping(SourceConstructFlags.Field, 6, 1)]
                [DebuggerNonUserCode]
                public CoreTypes.IPeerAPI Item2
                {
                    [DebuggerNonUserCode]
                    get { return item2; }
                }

                [DebuggerNonUserCode]
                internal BuildApi(PeerId item1, CoreTypes.IPeerAPI item2) : base(6)
                {
                    this.item1 = item1;
                    this.item2 = item2;
                }
            }

            [Serializable]
            [SpecialName]
            [DebuggerDisplay("{__DebugDisplay(),nq}")]
            public partial class AsyncUpdate : CoreTypes.CoreMsg
            {
                /// <summary>
                /// The stored function is run against the current model to get the new model and
                /// the list of dispatch-taking actions. The function itself is never invoked inside
                /// this class.
                /// </summary>
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly FSharpFunc<CoreTypes.CoreModel, Tuple<CoreTypes.CoreModel, FSharpList<FSharpFunc<FSharpFunc<CoreTypes.CoreMsg, Unit>, Unit>>>> item;

                /// <summary>
                /// Tag 7, matching IsAsyncUpdate and the factory NewAsyncUpdate.
                /// </summary>
                [DebuggerNonUserCode]
                internal AsyncUpdate(FSharpFunc<CoreTypes.CoreModel, Tuple<CoreTypes.CoreModel, FSharpList<FSharpFunc<FSharpFunc<CoreTypes.CoreMsg, Unit>, Unit>>>> item) : base(7) { this.item = item; }
            }
        }
    }
}
