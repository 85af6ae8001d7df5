/*
 * Gives debugger views to three PeerMsg cases, defines a four-case state value for data channels
 * whose equality, hashing and ordering all use only an integer tag, and defines the abstract base
 * every data channel builds on. A new base channel starts with default handlers and a shared
 * mutable reference to itself that those handlers capture. The reference is filled at the end of
 * construction. Assigning OnBinaryMessage for the first time fires waitBinaryAsyncEvent once,
 * guarded by an atomic exchange on successBinaryCalled. The send helpers only build delayed
 * asyncs, and the single exception is SendPeerMsg, which starts its work at once.
 */
using System;
using System.Buffers;
using System.Buffers.Binary;
using System.Collections;
using System.Diagnostics;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Reflection;
using SIPSorcery.Net;

namespace WelsaRen

{
  public static partial class WebRTC
  {
    public abstract partial class PeerMsg
    {
      internal partial class RequestDebugView
      {
        /// <summary>
        /// The mapping attribute records union case 4 and field position 0, which lets F#
        /// reflection line this property up with the field of the Request case.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.Field, 4, 0), DebuggerNonUserCode]
        public Guid callBackId { [DebuggerNonUserCode] get { return this._obj._callBackId;} }
        [CompilationMapping(SourceConstructFlags.Field, 4, 1), DebuggerNonUserCode]
        public string requestName { [DebuggerNonUserCode] get { return this._obj._requestName;} }
        [CompilationMapping(SourceConstructFlags.Field, 4, 2), DebuggerNonUserCode]
        public string args { [DebuggerNonUserCode] get { return this._obj._args;} }
      }
      /// <summary>
      /// Debugger view for a Response value that shows its two fields by name, read from the
      /// wrapped object on each access; its mapping attributes mark union case 5.
      /// </summary>
      [SpecialName]
      internal class ResponseProxy
      {
        /// <summary>
        /// Hidden so that the debugger shows only the named properties and not the wrapped value a
        /// second time.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal WebRTC.PeerMsg.Response _obj;
        [DebuggerNonUserCode]
        public ResponseProxy(WebRTC.PeerMsg.Response obj) { this._obj = obj; }
        [CompilationMapping(SourceConstructFlags.Field, 5, 0), DebuggerNonUserCode]
        public Guid callBackId { [DebuggerNonUserCode] get { return this._obj._callBackId;} }
        [CompilationMapping(SourceConstructFlags.Field, 5, 1), DebuggerNonUserCode]
        public string result { [DebuggerNonUserCode] get { return this._obj._result;} }
      }
      /// <summary>
      /// Debugger view for a ResponseError value, laid out like ResponseProxy but for union case 6.
      /// </summary>
      [SpecialName]
      internal class ResponseErrorProxy
      {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal WebRTC.PeerMsg.ResponseError _obj;
        [DebuggerNonUserCode]
        public ResponseErrorProxy(WebRTC.PeerMsg.ResponseError obj) { this._obj = obj; }
        [CompilationMapping(SourceConstructFlags.Field, 6, 0), DebuggerNonUserCode]
        public Guid callBackId { [DebuggerNonUserCode] get { return this._obj._callBackId;} }
        [CompilationMapping(SourceConstructFlags.Field, 6, 1), DebuggerNonUserCode]
        public string error { [DebuggerNonUserCode] get { return this._obj._error;} }
      }
      /// <summary>
      /// Debugger view for an AuxMessage value, union case 7, whose second field has no name and so
      /// appears as Item2.
      /// </summary>
      [SpecialName]
      internal class AuxMessageProxy
      {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal WebRTC.PeerMsg.AuxMessage _obj;
        [DebuggerNonUserCode]
        public AuxMessageProxy(WebRTC.PeerMsg.AuxMessage obj) { this._obj = obj; }
        [CompilationMapping(SourceConstructFlags.Field, 7, 0), DebuggerNonUserCode]
        public int auxId { [DebuggerNonUserCode] get { return this._obj._auxId;} }
        [CompilationMapping(SourceConstructFlags.Field, 7, 1), DebuggerNonUserCode]
        public WebRTC.AuxMessage Item2 { [DebuggerNonUserCode] get { return this._obj.item2;} }
      }
    }
    /// <summary>
    /// Four-case value in which each case is one shared instance. Open has tag 0, Closed 1,
    /// Connecting 2 and Closing 3. Two values are equal exactly when their tags match, so even a
    /// separately constructed instance with tag 2 equals Connecting.
    /// </summary>
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    [CompilationMapping(SourceConstructFlags.SumType)]
    [Serializable]
    public sealed class RTCDataChannelState : IEquatable<RTCDataChannelState>, IStructuralEquatable, IComparable<RTCDataChannelState>, IComparable, IStructuralComparable
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly int _tag;
      /// <summary>
      /// One preallocated instance per case; the static case properties return these, so reference
      /// comparison also works for values obtained through them.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal static readonly RTCDataChannelState _unique_Open = new RTCDataChannelState(0);
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal static readonly RTCDataChannelState _unique_Closed = new RTCDataChannelState(1);
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal static readonly RTCDataChannelState _unique_Connecting = new RTCDataChannelState(2);
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal static readonly RTCDataChannelState _unique_Closing = new RTCDataChannelState(3);
      /// <summary>
      /// Internal, so code outside the assembly can only reach the four shared instances.
      /// </summary>
      [DebuggerNonUserCode]
      internal RTCDataChannelState(int _tag) { this._tag = _tag; }
      [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
      [DebuggerNonUserCode]
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public static RTCDataChannelState Open => _unique_Open;
      [DebuggerNonUserCode]
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public bool IsOpen => Tag == 0;
      [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
      [DebuggerNonUserCode]
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public static RTCDataChannelState Closed => _unique_Closed;
      [DebuggerNonUserCode]
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public bool IsClosed => Tag == 1;
      [CompilationMapping(SourceConstructFlags.UnionCase, 2)]
      [DebuggerNonUserCode]
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public static RTCDataChannelState Connecting => _unique_Connecting;
      [DebuggerNonUserCode]
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public bool IsConnecting => Tag == 2;
      [CompilationMapping(SourceConstructFlags.UnionCase, 3)]
      [DebuggerNonUserCode]
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public static RTCDataChannelState Closing => _unique_Closing;
      [DebuggerNonUserCode]
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public bool IsClosing => Tag == 3;
      [DebuggerNonUserCode]
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public int Tag => _tag;
      /// <summary>
      /// Used by the DebuggerDisplay attribute on the type, which formats the value with the F#
      /// structured format "%+0.8A".
      /// </summary>
      [SpecialName]
      [DebuggerNonUserCode]
      internal string __DebugDisplay() { return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<RTCDataChannelState, string>, Unit, string, string>("%+0.8A")).Invoke(this); }
      public override string ToString() { return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<RTCDataChannelState, string>, Unit, string, string, RTCDataChannelState>("%+A")).Invoke(this); }
      /// <summary>
      /// Orders by tag, with null placed before any value. Comparing Open (0) with Closing (3)
      /// returns a negative number, so ordering follows the tag numbers rather than the order in
      /// which a channel moves through its states.
      /// </summary>
      [DebuggerNonUserCode]
      public int CompareTo(RTCDataChannelState obj) { return this == null ? (obj == null ? 0 : -1) : obj == null ? 1 : this._tag.CompareTo(obj._tag); }
      [DebuggerNonUserCode]
      public int CompareTo(object obj) { return CompareTo((RTCDataChannelState)obj); }
      /// <summary>
      /// The explicit cast throws InvalidCastException when obj is a non-null object of another
      /// type.
      /// </summary>
      [DebuggerNonUserCode]
      public int CompareTo(object obj, IComparer comp) { RTCDataChannelState obj2 = (RTCDataChannelState)obj; return this == null ? (obj == null ? 0 : -1) : obj == null ? 1 : Operators.Compare(this._tag, obj2._tag); }
      /// <summary>
      /// The hash is the tag itself, so it is always between 0 and 3 and ignores comp.
      /// </summary>
      [DebuggerNonUserCode]
      public int GetHashCode(IEqualityComparer comp) { return this == null ? 0 : this._tag; }
      [DebuggerNonUserCode]
      public sealed override int GetHashCode() { return GetHashCode(LanguagePrimitives.GenericEqualityComparer); }
      /// <summary>
      /// Returns false for any object that is not a channel state and, like the typed overload,
      /// compares only tags.
      /// </summary>
      [DebuggerNonUserCode]
      public bool Equals(object obj, IEqualityComparer comp) { return this == null ? obj == null : obj is RTCDataChannelState ? this._tag == ((RTCDataChannelState)obj)._tag : false; }
      [DebuggerNonUserCode]
      public bool Equals(RTCDataChannelState obj) { return this == null ? obj == null : obj == null ? false : this._tag == obj._tag; }
      [DebuggerNonUserCode]
      public sealed override bool Equals(object obj) { return obj is RTCDataChannelState ? Equals((RTCDataChannelState)obj) : false; }
    }
    [AbstractClass]
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    [Serializable]
    public abstract class RTCDataChannelBase
    {
      /// <summary>
      /// Queue that the send helpers wrap their work for. Each queued item pairs a reply channel,
      /// which reports success or an exception, with the async to run.
      /// </summary>
      internal FSharpMailboxProcessor<Tuple<FSharpAsyncReplyChannel<FSharpChoice<Unit,Exception>>,FSharpAsync<Unit>>> processor;
      /// <summary>
      /// Holds text that arrived while the default string handler was in place.
      /// </summary>
      internal List<string> messageStringList;
      internal bool messageStringListCleared;
      /// <summary>
      /// Set from 0 to 1 the first time OnBinaryMessage is assigned, and never set back in this
      /// code. BinaryHandlerUnsetFunc reads it as "no binary handler yet".
      /// </summary>
      internal int successBinaryCalled;
      internal int unresolved;
      /// <summary>
      /// Triggered exactly once, on the first assignment of OnBinaryMessage.
      /// </summary>
      internal FSharpEvent<Unit> waitBinaryAsyncEvent;
      /// <summary>
      /// The channel's operations are queued on processor (its peer connection's queue). Until
      /// handlers are set, text is queued, binary messages wait for a binary handler, a close
      /// destroys the channel, and errors and opens are ignored.
      /// </summary>
      protected RTCDataChannelBase(FSharpMailboxProcessor<Tuple<FSharpAsyncReplyChannel<FSharpChoice<Unit,Exception>>,FSharpAsync<Unit>>> processor)
      {
        // The default handlers built below capture this reference before it points at the channel.
        // It is filled only at the end of the constructor, so a handler that ran before then would
        // see null through it.
        FSharpRef<RTCDataChannelBase> @this = new FSharpRef<RTCDataChannelBase>(null);
        this.processor = processor;
        this.messageStringList = new List<string>();
        this.messageStringListCleared = false;
        this.successBinaryCalled = 0;
        this.waitBinaryAsyncEvent = new FSharpEvent<Unit>();
        this.onStringMessage = new QueueStringMessage(@this, this);
        this.onBinaryMessage = new BinaryMessageHandler(this, @this);
        this.onClose = new DestroyOnClose(@this);
        // The same queue object is also kept in mailbox, and the Processor property returns this
        // copy.
        this.mailbox = processor;
        this.onError = IgnoreError.Instance;
        this.onOpen = IgnoreUnit.Instance;
        @this.contents = this;
        this.initCount = 1;
      }
      public abstract FSharpAsync<Unit> SendAsync(ReadOnlyMemory<byte> p0);
      public abstract FSharpAsync<Unit> SendAsync(string msg);
      public abstract void Close();
      public abstract RTCDataChannelState ReadyState { get; }
      public abstract string Label { get; }
      public abstract void Destroy();
      /// <summary>
      /// Returns mailbox, which the constructor set to the queue it was given.
      /// </summary>
      public FSharpMailboxProcessor<Tuple<FSharpAsyncReplyChannel<FSharpChoice<Unit,Exception>>,FSharpAsync<Unit>>> Processor { [DebuggerNonUserCode] get { return this.mailbox; } }
      internal FSharpFunc<string, Unit> onStringMessage;
      internal FSharpFunc<ReadOnlyMemory<byte>, FSharpAsync<Unit>> onBinaryMessage;
      internal FSharpFunc<Unit, Unit> onClose;
      internal FSharpMailboxProcessor<Tuple<FSharpAsyncReplyChannel<FSharpChoice<Unit,Exception>>,FSharpAsync<Unit>>> mailbox;
      internal FSharpFunc<Exception, Unit> onError;
      internal FSharpFunc<Unit, Unit> onOpen;
      public FSharpFunc<Exception,Unit> OnError { [DebuggerNonUserCode] get { return this.onError; } [DebuggerNonUserCode] set { this.onError = value; } }
      public FSharpFunc<Unit,Unit> OnClose {
        get { return this.onClose; }
        // The getter does not return the value that was set. The setter stores the handler wrapped
        // in CloseAndDestroy together with this channel, so OnClose afterwards gives back the wrapper.
        set { this.onClose = new CloseAndDestroy(this, value); } }
      /// <summary>
      /// Text that arrived before a handler was set is queued; setting a handler hands it the
      /// queued messages first, in arrival order.
      /// </summary>
      public FSharpFunc<string, Unit> OnStringMessage {
        set { WebRTC.SetStringMessageHandler(this, value); }
        get { return this.onStringMessage; } }
      /// <summary>
      /// The handler is stored before the event fires, so anything woken by waitBinaryAsyncEvent
      /// already sees it. Interlocked.Exchange returns 0 only for the first assignment, so later
      /// assignments replace the handler without firing the event again.
      /// </summary>
      public FSharpFunc<ReadOnlyMemory<byte>, FSharpAsync<Unit>> OnBinaryMessage { get { return this.onBinaryMessage; } set { this.onBinaryMessage = value; if (Interlocked.Exchange(ref successBinaryCalled, 1) == 0) { this.waitBinaryAsyncEvent.Trigger(null); } } }
      internal int initCount;
      public FSharpFunc<Unit,Unit> OnOpen { [DebuggerNonUserCode] get { return this.onOpen; } [DebuggerNonUserCode] set { this.onOpen = value; } }
      /// <summary>
      /// Neither delayed step runs until the returned async is started. Delay calls its function
      /// each time the async is started, so starting the result twice builds and runs the send
      /// twice.
      /// </summary>
      public FSharpAsync<Unit> SendMsg(string msg)
      {
        FSharpAsync<Unit> action1 = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>(new SendString(this, msg));
        return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>(new RunOnProcessor(this, action1));
      }
      /// <summary>
      /// Unlike the other send helpers, this one starts the work at once with no cancellation token
      /// and does not return anything the caller can await. Because of that, the caller cannot
      /// observe when the send finishes or whether it failed.
      /// </summary>
      public void SendPeerMsg(byte[] privateKey, PeerMsg msg)
      {
        FSharpAsync<Unit> action = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>(new SafeSignAndSend(this, privateKey, msg));
        FSharpAsync.Start(action, null);
      }
      /// <summary>
      /// Nothing is sent until the returned async is started. The delayed inner workflow sendBinary is
      /// passed to the outer step together with the buffer, so both see the same ReadOnlyMemory,
      /// and the bytes it refers to must stay unchanged until the send finishes.
      /// </summary>
      public FSharpAsync<Unit> SendPeerBinary(ReadOnlyMemory<byte> binary)
      {
        FSharpAsync<Unit> sendBinary = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>(new SendBinary(this, binary));
        return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>(new RunBinaryOnProcessor(this, binary, sendBinary));
      }
    }
    /// <summary>
    /// Returns Some(unit) for any input; the one shared Instance serves every caller.
    /// </summary>
    [Serializable]
    internal sealed class SomeUnitFunc : FSharpFunc<Unit, FSharpOption<Unit>>
    {
      [DebuggerNonUserCode]
      internal SomeUnitFunc() { }
      public override FSharpOption<Unit> Invoke(Unit unitVar0) { return FSharpOption<Unit>.Some(null); }
      internal static readonly SomeUnitFunc Instance = new SomeUnitFunc();
    }
    /// <summary>
    /// Answers true while successBinaryCalled is still 0, that is, until OnBinaryMessage has been
    /// assigned at least once.
    /// </summary>
    [Serializable]
    internal sealed class BinaryHandlerUnsetFunc : FSharpFunc<Unit, bool>
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public RTCDataChannelBase @this;
      [DebuggerNonUserCode]
      internal BinaryHandlerUnsetFunc(RTCDataChannelBase @this) { this.@this = @this; }
      public override bool Invoke(Unit unitVar) { return this.@this.successBinaryCalled == 0; }
    }
    /// <summary>
    /// The string handler a channel starts with: it queues text until a handler is set.
    /// </summary>
    [Serializable]
    internal sealed class QueueStringMessage : FSharpFunc<string, Unit>
    {
      /// <summary>
      /// The shared reference from the channel constructor, kept alongside the channel object
      /// itself; it holds null until that constructor finishes.
      /// </summary>
      public FSharpRef<RTCDataChannelBase> self;
      public RTCDataChannelBase channel;
      [DebuggerNonUserCode]
      internal QueueStringMessage(FSharpRef<RTCDataChannelBase> self, RTCDataChannelBase channel) { this.self = self; this.channel = channel; }
      /// <summary>
      /// Passes both the reference and the channel to ReceiveStringMessage, then returns null,
      /// which is how F# unit is represented.
      /// </summary>
      public override Unit Invoke(string message) { WebRTC.ReceiveStringMessage(this.self, this.channel, message); return null; }
    }
    [Serializable]
    internal sealed partial class bpc : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
    {
      [DebuggerNonUserCode]
      internal bpc() { }
    }
  }
}
