/*
 * Defines several cases of the CoreMsg message union, along with the debugger views for those
 * cases. Each case is a subclass of CoreMsg. Its internal constructor passes a case number to the
 * CoreMsg constructor and stores the payload in readonly fields, which get-only properties expose.
 * CompilationMapping attributes tie each property to that same case number and to its field
 * position, so F# reflection and pattern matching see the fields in order. Each …DebugProxy class
 * is named by a DebuggerTypeProxy attribute; the debugger wraps a case instance in it and shows
 * its properties, which read the case's hidden fields directly.
 */
using System;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;

namespace WelsaRen
{
  public static partial class CoreTypes
  {
    public partial class CoreMsg
    {
      public partial class AsyncUpdate : global::WelsaRen.CoreTypes.CoreMsg
      {
        /// <summary>
        /// The attribute marks this property as field 0 of case 7. Its value has the shape of an
        /// update step: given the current CoreModel, it returns a new CoreModel and a list of
        /// functions. Each function in the list receives a CoreMsg -&gt; unit sender and returns
        /// unit.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 7, 0)]
        public FSharpFunc<global::WelsaRen.CoreTypes.CoreModel, global::System.Tuple<global::WelsaRen.CoreTypes.CoreModel, FSharpList<global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.FSharpFunc<global::WelsaRen.CoreTypes.CoreMsg, Unit>, Unit>>>> Item
        {
          // DebuggerNonUserCode lets the debugger step over this getter rather than into it.
          [global::System.Diagnostics.DebuggerNonUserCode] get
          {
            // Returns the stored function without calling it, so reading the property has no
            // effect on any model.
            return this.item;
          }
        }
      }

      /// <summary>
      /// Serializable opts the case into runtime serialization. The debugger shows NameDebugProxy
      /// for this case and uses the string returned by __DebugDisplay as the summary; the nq
      /// specifier drops the surrounding quotes.
      /// </summary>
      [Serializable]
      [global::System.Diagnostics.DebuggerTypeProxy(typeof (global::WelsaRen.CoreTypes.CoreMsg.NameDebugProxy))]
      [global::System.Diagnostics.DebuggerDisplay("{__DebugDisplay(),nq}")]
      [global::System.Runtime.CompilerServices.SpecialName]
      public class Name : global::WelsaRen.CoreTypes.CoreMsg
      {
        /// <summary>
        /// Hidden from the debugger's variable view, so the value appears once, through the proxy
        /// or the Item property, rather than twice.
        /// </summary>
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal readonly string item;

        /// <summary>
        /// The constructor is internal, so code outside this assembly cannot build a Name directly.
        /// The 8 passed to the base constructor must match the 8 in Item's CompilationMapping; if
        /// they differ, tag-based matching and reflection would disagree about which case this is.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        internal Name(string item) : base(8)
        {
          // The string is stored as given; no null or empty check is made here.
          this.item = item;
        }

        /// <summary>
        /// Field 0 of case 8: the case's single string payload.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 8, 0)]
        public string Item
        {
          [global::System.Diagnostics.DebuggerNonUserCode] get
          {
            return this.item;
          }
        }
      }

      /// <summary>
      /// A case with three payload fields: a Shared.LoginModel and two callbacks. Its debugger
      /// summary and proxy follow the same pattern as the other cases.
      /// </summary>
      [Serializable]
      [global::System.Diagnostics.DebuggerTypeProxy(typeof (global::WelsaRen.CoreTypes.CoreMsg.LoginAttemptDebugProxy))]
      [global::System.Diagnostics.DebuggerDisplay("{__DebugDisplay(),nq}")]
      [global::System.Runtime.CompilerServices.SpecialName]
      public class LoginAttempt : global::WelsaRen.CoreTypes.CoreMsg
      {
        /// <summary>
        /// The login data itself, as a Shared.LoginModel.
        /// </summary>
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal readonly global::Shared.LoginModel item1;
        /// <summary>
        /// A callback that takes and returns unit; nothing in this file ever calls it.
        /// </summary>
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal readonly FSharpFunc<Unit, Unit> _onFail;
        /// <summary>
        /// A callback that receives a string; nothing in this file calls it either, and it places
        /// no constraints on the string.
        /// </summary>
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal readonly FSharpFunc<string, Unit> _onSuccess;

        /// <summary>
        /// Worked trace: LoginAttempt(model, fail, ok) passes 9 to the base constructor and stores
        /// model, fail and ok. Reading the properties then gives Item1 = model at mapping (9,0),
        /// onFail = fail at (9,1), and onSuccess = ok at (9,2).
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        internal LoginAttempt(global::Shared.LoginModel item1, FSharpFunc<Unit, Unit> _onFail, FSharpFunc<string, Unit> _onSuccess) : base(9)
        {
          this.item1 = item1;
          this._onFail = _onFail;
          this._onSuccess = _onSuccess;
        }

        /// <summary>
        /// Field 0 of case 9. The mapping index fixes the order in which reflection lists the
        /// constructor's arguments.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 9, 0)]
        public global::Shared.LoginModel Item1
        {
          [global::System.Diagnostics.DebuggerNonUserCode] get
          {
            return this.item1;
          }
        }

        /// <summary>
        /// Field 1 of case 9. The property is named onFail and backed by _onFail, so the fields
        /// stay hidden while the property carries the readable name.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 9, 1)]
        public FSharpFunc<Unit, Unit> onFail
        {
          [global::System.Diagnostics.DebuggerNonUserCode] get
          {
            return this._onFail;
          }
        }

        /// <summary>
        /// Field 2 of case 9. It returns the same function instance that was given to the
        /// constructor.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 9, 2)]
        public FSharpFunc<string, Unit> onSuccess
        {
          [global::System.Diagnostics.DebuggerNonUserCode] get
          {
            return this._onSuccess;
          }
        }
      }

      /// <summary>
      /// A case whose only payload is a boolean; it uses case number 12.
      /// </summary>
      [Serializable]
      [global::System.Diagnostics.DebuggerTypeProxy(typeof (global::WelsaRen.CoreTypes.CoreMsg.ApiVersionIsCompatibleDebugProxy))]
      [global::System.Diagnostics.DebuggerDisplay("{__DebugDisplay(),nq}")]
      [global::System.Runtime.CompilerServices.SpecialName]
      public class ApiVersionIsCompatible : global::WelsaRen.CoreTypes.CoreMsg
      {
        /// <summary>
        /// The flag itself. Both true and false are valid values; nothing here treats either one
        /// specially.
        /// </summary>
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal readonly bool item;

        /// <summary>
        /// Case number 12 goes to the base constructor and must match the mapping on Item.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        internal ApiVersionIsCompatible(bool item) : base(12)
        {
          this.item = item;
        }

        /// <summary>
        /// Field 0 of case 12.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 12, 0)]
        public bool Item
        {
          [global::System.Diagnostics.DebuggerNonUserCode] get
          {
            return this.item;
          }
        }
      }

      /// <summary>
      /// A case with three payload fields: a Guid, a string, and an F# list of Shared.ShareMember
      /// values. It uses case number 13.
      /// </summary>
      [Serializable]
      [global::System.Diagnostics.DebuggerTypeProxy(typeof (global::WelsaRen.CoreTypes.CoreMsg.AddMappedPathDebugProxy))]
      [global::System.Diagnostics.DebuggerDisplay("{__DebugDisplay(),nq}")]
      [global::System.Runtime.CompilerServices.SpecialName]
      public class AddMappedPath : global::WelsaRen.CoreTypes.CoreMsg
      {
        /// <summary>
        /// Guid is a value type, so this field always holds a value. Guid.Empty is accepted like
        /// any other Guid.
        /// </summary>
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal readonly Guid item1;
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal readonly string item2;
        /// <summary>
        /// An immutable F# list. The constructor stores it as given and does not check whether it
        /// is empty.
        /// </summary>
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal readonly FSharpList<global::Shared.ShareMember> item3;

        /// <summary>
        /// Stores the three fields in argument order. Their mapping indexes 0, 1 and 2 on Item1 to
        /// Item3 follow that same order.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        internal AddMappedPath(Guid item1, string item2, FSharpList<global::Shared.ShareMember> item3) : base(13)
        {
          this.item1 = item1;
          this.item2 = item2;
          this.item3 = item3;
        }

        /// <summary>
        /// Field 0 of case 13.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 13, 0)]
        public Guid Item1
        {
          [global::System.Diagnostics.DebuggerNonUserCode] get
          {
            return this.item1;
          }
        }

        /// <summary>
        /// Field 1 of case 13, the string payload.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 13, 1)]
        public string Item2
        {
          [global::System.Diagnostics.DebuggerNonUserCode] get
          {
            return this.item2;
          }
        }

        /// <summary>
        /// Field 2 of case 13. It returns the stored list itself; no copy is made.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 13, 2)]
        public FSharpList<global::Shared.ShareMember> Item3
        {
          [global::System.Diagnostics.DebuggerNonUserCode] get
          {
            return this.item3;
          }
        }
      }

      /// <summary>
      /// A case carrying a single string named peer; it uses case number 15.
      /// </summary>
      [Serializable]
      [global::System.Diagnostics.DebuggerTypeProxy(typeof (global::WelsaRen.CoreTypes.CoreMsg.RunTestsDebugProxy))]
      [global::System.Diagnostics.DebuggerDisplay("{__DebugDisplay(),nq}")]
      [global::System.Runtime.CompilerServices.SpecialName]
      public class RunTests : global::WelsaRen.CoreTypes.CoreMsg
      {
        /// <summary>
        /// The peer string, stored as given.
        /// </summary>
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal readonly string _peer;

        /// <summary>
        /// Passes case number 15 to the base constructor, matching the mapping on peer.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        internal RunTests(string _peer) : base(15)
        {
          this._peer = _peer;
        }

        /// <summary>
        /// Field 0 of case 15. The property is lowercase peer, backed by _peer.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 15, 0)]
        public string peer
        {
          [global::System.Diagnostics.DebuggerNonUserCode] get
          {
            return this._peer;
          }
        }
      }

      /// <summary>
      /// A case carrying an int and a string; it uses case number 16.
      /// </summary>
      [Serializable]
      [global::System.Diagnostics.DebuggerTypeProxy(typeof (global::WelsaRen.CoreTypes.CoreMsg.AddVirtualManagerToPeerDebugProxy))]
      [global::System.Diagnostics.DebuggerDisplay("{__DebugDisplay(),nq}")]
      [global::System.Runtime.CompilerServices.SpecialName]
      public class AddVirtualManagerToPeer : global::WelsaRen.CoreTypes.CoreMsg
      {
        /// <summary>
        /// An int stored without any range check, so negative values are kept as they are.
        /// </summary>
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal readonly int _auxStartIndex;
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal readonly string _peerId;

        /// <summary>
        /// Passes case number 16 to the base constructor. The int is field 0 and the string is
        /// field 1, the same order the constructor takes them in.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        internal AddVirtualManagerToPeer(int _auxStartIndex, string _peerId) : base(16)
        {
          this._auxStartIndex = _auxStartIndex;
          this._peerId = _peerId;
        }

        /// <summary>
        /// Field 0 of case 16.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 16, 0)]
        public int auxStartIndex
        {
          [global::System.Diagnostics.DebuggerNonUserCode] get
          {
            return this._auxStartIndex;
          }
        }

        /// <summary>
        /// Field 1 of case 16.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 16, 1)]
        public string peerId
        {
          [global::System.Diagnostics.DebuggerNonUserCode] get
          {
            return this._peerId;
          }
        }
      }

      /// <summary>
      /// A case carrying a single Guid named shareId; it uses case number 17.
      /// </summary>
      [Serializable]
      [global::System.Diagnostics.DebuggerTypeProxy(typeof (global::WelsaRen.CoreTypes.CoreMsg.RemovePendingConnectionDebugProxy))]
      [global::System.Diagnostics.DebuggerDisplay("{__DebugDisplay(),nq}")]
      [global::System.Runtime.CompilerServices.SpecialName]
      public class RemovePendingConnection : global::WelsaRen.CoreTypes.CoreMsg
      {
        /// <summary>
        /// The Guid payload, held by value.
        /// </summary>
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal readonly Guid _shareId;

        /// <summary>
        /// Passes case number 17 to the base constructor, matching the mapping on shareId.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        internal RemovePendingConnection(Guid _shareId) : base(17)
        {
          this._shareId = _shareId;
        }

        /// <summary>
        /// Field 0 of case 17.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 17, 0)]
        public Guid shareId
        {
          [global::System.Diagnostics.DebuggerNonUserCode] get
          {
            return this._shareId;
          }
        }
      }

      /// <summary>
      /// The debugger's view of the BridgeMsg case, number 0. Like every proxy here, it wraps one
      /// case instance and shows that instance's fields through properties.
      /// </summary>
      [global::System.Runtime.CompilerServices.SpecialName]
      internal class BridgeMsgDebugProxy
      {
        /// <summary>
        /// The wrapped case, hidden so that the view lists only the case's fields.
        /// </summary>
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal global::WelsaRen.CoreTypes.CoreMsg.BridgeMsg _obj;

        /// <summary>
        /// DebuggerTypeProxy needs a public constructor that takes the target type; the debugger
        /// calls it with the instance it is inspecting.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        public BridgeMsgDebugProxy(global::WelsaRen.CoreTypes.CoreMsg.BridgeMsg obj)
        {
          this._obj = obj;
        }

        /// <summary>
        /// The UnionCase mapping (0, 0) names field 0 of case 0. It reads the case's item field, a
        /// Shared.BridgeMessages.ClientBridgeMsg.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 0, 0)]
        public global::Shared.BridgeMessages.ClientBridgeMsg Item
        {
          [global::System.Diagnostics.DebuggerNonUserCode] get
          {
            return this._obj.item;
          }
        }
      }

      /// <summary>
      /// The debugger view of the RegisterHub case, number 1.
      /// </summary>
      [global::System.Runtime.CompilerServices.SpecialName]
      internal class RegisterHubDebugProxy
      {
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal global::WelsaRen.CoreTypes.CoreMsg.RegisterHub _obj;

        [global::System.Diagnostics.DebuggerNonUserCode]
        public RegisterHubDebugProxy(global::WelsaRen.CoreTypes.CoreMsg.RegisterHub obj)
        {
          this._obj = obj;
        }

        /// <summary>
        /// Shows the case's hub, whose type takes ServerBridgeMsg and ClientBridgeMsg as type
        /// arguments.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 1, 0)]
        public global::Fable.SignalR.Elmish.Elmish.Hub<global::Shared.BridgeMessages.ServerBridgeMsg, global::Shared.BridgeMessages.ClientBridgeMsg> Item
        {
          [global::System.Diagnostics.DebuggerNonUserCode] get
          {
            return this._obj.item;
          }
        }
      }

      /// <summary>
      /// The debugger view of the CoreMsg.RTCConfigMsg case, number 2.
      /// </summary>
      [global::System.Runtime.CompilerServices.SpecialName]
      internal class RTCConfigMsgDebugProxy
      {
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal global::WelsaRen.CoreTypes.CoreMsg.RTCConfigMsg _obj;

        [global::System.Diagnostics.DebuggerNonUserCode]
        public RTCConfigMsgDebugProxy(global::WelsaRen.CoreTypes.CoreMsg.RTCConfigMsg obj)
        {
          this._obj = obj;
        }

        /// <summary>
        /// This property's type is CoreTypes.RTCConfigMsg, which is a different type from the
        /// nested case class of the same name it is read from.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 2, 0)]
        public global::WelsaRen.CoreTypes.RTCConfigMsg Item
        {
          [global::System.Diagnostics.DebuggerNonUserCode] get
          {
            return this._obj.item;
          }
        }
      }

      /// <summary>
      /// The debugger view of the PeerDataChannelMsg case, number 3, which has three fields.
      /// </summary>
      [global::System.Runtime.CompilerServices.SpecialName]
      internal class PeerDataChannelMsgDebugProxy
      {
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal global::WelsaRen.CoreTypes.CoreMsg.PeerDataChannelMsg _obj;

        [global::System.Diagnostics.DebuggerNonUserCode]
        public PeerDataChannelMsgDebugProxy(global::WelsaRen.CoreTypes.CoreMsg.PeerDataChannelMsg obj)
        {
          this._obj = obj;
        }

        /// <summary>
        /// Field 0: the Shared.Client.PeerId.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 3, 0)]
        public global::Shared.Client.PeerId Item1
        {
          [global::System.Diagnostics.DebuggerNonUserCode] get
          {
            return this._obj.item1;
          }
        }

        /// <summary>
        /// Field 1: a WelsaRen.WebRTC.RTCDataChannelBase.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 3, 1)]
        public global::WelsaRen.WebRTC.RTCDataChannelBase Item2
        {
          [global::System.Diagnostics.DebuggerNonUserCode] get
          {
            return this._obj.item2;
          }
        }

        /// <summary>
        /// Field 2 has type CoreTypes.PeerDataChannelMsg, not the case class
        /// CoreMsg.PeerDataChannelMsg that contains it.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 3, 2)]
        public global::WelsaRen.CoreTypes.PeerDataChannelMsg Item3
        {
          [global::System.Diagnostics.DebuggerNonUserCode] get
          {
            return this._obj.item3;
          }
        }
      }

      /// <summary>
      /// The debugger view of the PeerMsg case, number 4.
      /// </summary>
      [global::System.Runtime.CompilerServices.SpecialName]
      internal class PeerMsgDebugProxy
      {
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal global::WelsaRen.CoreTypes.CoreMsg.PeerMsg _obj;

        [global::System.Diagnostics.DebuggerNonUserCode]
        public PeerMsgDebugProxy(global::WelsaRen.CoreTypes.CoreMsg.PeerMsg obj)
        {
          this._obj = obj;
        }

        /// <summary>
        /// Field 0: the Shared.Client.PeerId.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 4, 0)]
        public global::Shared.Client.PeerId Item1
        {
          [global::System.Diagnostics.DebuggerNonUserCode] get
          {
            return this._obj.item1;
          }
        }

        /// <summary>
        /// Field 1 has type WelsaRen.WebRTC.PeerMsg, which is distinct from the CoreMsg.PeerMsg
        /// case being viewed.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 4, 1)]
        public global::WelsaRen.WebRTC.PeerMsg Item2
        {
          [global::System.Diagnostics.DebuggerNonUserCode] get
          {
            return this._obj.item2;
          }
        }
      }

      /// <summary>
      /// The debugger view of the AddCallBack case, number 5, which has four fields.
      /// </summary>
      [global::System.Runtime.CompilerServices.SpecialName]
      internal class AddCallBackDebugProxy
      {
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal global::WelsaRen.CoreTypes.CoreMsg.AddCallBack _obj;

        [global::System.Diagnostics.DebuggerNonUserCode]
        public AddCallBackDebugProxy(global::WelsaRen.CoreTypes.CoreMsg.AddCallBack obj)
        {
          this._obj = obj;
        }

        /// <summary>
        /// Field 0: a Guid.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 5, 0)]
        public Guid Item1
        {
          [global::System.Diagnostics.DebuggerNonUserCode] get
          {
            return this._obj.item1;
          }
        }

        /// <summary>
        /// Field 1: a System.Type value, which is shown as the Type object itself.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 5, 1)]
        public global::System.Type Item2
        {
          [global::System.Diagnostics.DebuggerNonUserCode] get
          {
            return this._obj.item2;
          }
        }

        /// <summary>
        /// Field 2: a function that takes object, so it accepts any value without a static type
        /// check.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 5, 2)]
        public FSharpFunc<object, Unit> Item3
        {
          [global::System.Diagnostics.DebuggerNonUserCode] get
          {
            return this._obj.item3;
          }
        }

        /// <summary>
        /// Field 3: a function that takes an Exception.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 5, 3)]
        public FSharpFunc<Exception, Unit> Item4
        {
          [global::System.Diagnostics.DebuggerNonUserCode] get
          {
            return this._obj.item4;
          }
        }
      }

      /// <summary>
      /// The debugger view of the BuildApi case, number 6.
      /// </summary>
      [global::System.Runtime.CompilerServices.SpecialName]
      internal class BuildApiDebugProxy
      {
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal global::WelsaRen.CoreTypes.CoreMsg.BuildApi _obj;

        [global::System.Diagnostics.DebuggerNonUserCode]
        public BuildApiDebugProxy(global::WelsaRen.CoreTypes.CoreMsg.BuildApi obj)
        {
          this._obj = obj;
        }

        /// <summary>
        /// Field 0: the Shared.Client.PeerId.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 6, 0)]
        public global::Shared.Client.PeerId Item1
        {
          [global::System.Diagnostics.DebuggerNonUserCode] get
          {
            return this._obj.item1;
          }
        }

        /// <summary>
        /// Field 1: an IPeerAPI. The debugger shows this interface value through whatever its
        /// runtime type provides.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 6, 1)]
        public global::WelsaRen.CoreTypes.IPeerAPI Item2
        {
          [global::System.Diagnostics.DebuggerNonUserCode] get
          {
            return this._obj.item2;
          }
        }
      }

      /// <summary>
      /// The debugger view of the AsyncUpdate case, number 7. It shows the update function stored
      /// in the case.
      /// </summary>
      [global::System.Runtime.CompilerServices.SpecialName]
      internal class AsyncUpdateDebugProxy
      {
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal global::WelsaRen.CoreTypes.CoreMsg.AsyncUpdate _obj;

        [global::System.Diagnostics.DebuggerNonUserCode]
        public AsyncUpdateDebugProxy(global::WelsaRen.CoreTypes.CoreMsg.AsyncUpdate obj)
        {
          this._obj = obj;
        }

        /// <summary>
        /// Reads the same stored function that AsyncUpdate.Item returns, without calling it, so the
        /// debugger cannot change the model just by showing this value.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 7, 0)]
        public FSharpFunc<global::WelsaRen.CoreTypes.CoreModel, global::System.Tuple<global::WelsaRen.CoreTypes.CoreModel, FSharpList<global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.FSharpFunc<global::WelsaRen.CoreTypes.CoreMsg, Unit>, Unit>>>> Item
        {
          [global::System.Diagnostics.DebuggerNonUserCode] get
          {
            return this._obj.item;
          }
        }
      }

      /// <summary>
      /// The debugger view of the Name case, number 8, which the DebuggerTypeProxy on Name points
      /// to.
      /// </summary>
      [global::System.Runtime.CompilerServices.SpecialName]
      internal class NameDebugProxy
      {
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal global::WelsaRen.CoreTypes.CoreMsg.Name _obj;

        [global::System.Diagnostics.DebuggerNonUserCode]
        public NameDebugProxy(global::WelsaRen.CoreTypes.CoreMsg.Name obj)
        {
          this._obj = obj;
        }

        /// <summary>
        /// Field 0 of case 8, read straight from the hidden item field.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 8, 0)]
        public string Item
        {
          [global::System.Diagnostics.DebuggerNonUserCode] get
          {
            return this._obj.item;
          }
        }
      }

      [global::System.Runtime.CompilerServices.SpecialName]
      internal partial class LoginAttemptDebugProxy
      {
        /// <summary>
        /// The LoginAttempt instance being viewed, hidden from the variable list.
        /// </summary>
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal global::WelsaRen.CoreTypes.CoreMsg.LoginAttempt _obj;

        /// <summary>
        /// The debugger calls this with the LoginAttempt it is displaying, as the DebuggerTypeProxy
        /// on LoginAttempt requests.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        public LoginAttemptDebugProxy(global::WelsaRen.CoreTypes.CoreMsg.LoginAttempt obj)
        {
          this._obj = obj;
        }
      }
    }
  }
}
