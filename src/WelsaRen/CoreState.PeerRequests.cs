/*
 * Builds the closures that commands and async workflows use to talk to a connected peer over a
 * WebRTC data channel. A remote call from a peer arrives as a callback id, a JSON argument string
 * and the PropertyInfo of an IPeerAPI record field. PeerInvoke decodes the arguments,
 * HandleMethodInvoke calls the field's function by reflection, and SendResult encodes the outcome
 * and replies over the same channel under the same callback id. Other closures send the Hello
 * handshake, store a data channel in a Peer record, re-dispatch a peer message after half a
 * second, and set an auxiliary connection's local description before sending it. Each Bind* class
 * chains one async step to the next through AsyncPrimitives.Bind, so a binder runs only after its
 * computation finishes.
 */
using System;
using System.IO;
using System.Reflection;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Reflection;
using Newtonsoft.Json.Linq;
using Thoth.Json.Net;

namespace WelsaRen
{
  public static partial class CoreState
  {
    /// <summary>
    /// Turns a peer into a command list. When dbz is set it yields an async-message command; when
    /// dbz is null it returns the empty list, so nothing is scheduled.
    /// </summary>
    internal sealed class EstablishP2P : FSharpFunc<CoreTypes.Peer, FSharpList<FSharpFunc<FSharpFunc<CoreTypes.CoreMsg, Unit>, Unit>>>
    {
      /// <summary>
      /// Shared single instance, since the closure captures no state.
      /// </summary>
      internal static readonly EstablishP2P cur = new EstablishP2P();

      internal EstablishP2P() { }

      public override FSharpList<FSharpFunc<FSharpFunc<CoreTypes.CoreMsg, Unit>, Unit>> Invoke(CoreTypes.Peer peer) {
        if (peer.dbz != null)
        {
          PrintfFormat<Unit, TextWriter, Unit, Unit> fmtPing = new PrintfFormat<Unit, TextWriter, Unit, Unit, Unit>("Pinging peer");
          PrintfModule.PrintFormatLineToTextWriter<Unit>(Console.Out, fmtPing);
          // The disconnect message is built from peer.dbx. Both it and the retry async go to
          // CmdContinuations, whose continuation determines what the command finally dispatches.
          CoreTypes.CoreMsg reconnectMsg = CoreTypes.CoreMsg.NewBridgeMsg(Shared.BridgeMessages.ClientBridgeMsg.NewPeerDisconnected(peer.dbx));
          // Delay holds back the PingPeer work until the async is started, so building the command
          // runs nothing.
          FSharpAsync<CoreTypes.CoreMsg> retryMsg = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<CoreTypes.CoreMsg>(new CoreState.PingPeer(peer));
          return Fabulous.Cmd.ofAsyncMsg<CoreTypes.CoreMsg>(FSharpAsync.FromContinuations<CoreTypes.CoreMsg>(new CoreState.CmdContinuations(reconnectMsg, retryMsg))); }
        // Peers without dbz get no command at all.
        return FSharpList<FSharpFunc<FSharpFunc<CoreTypes.CoreMsg, Unit>, Unit>>.Empty; }
    }

    /// <summary>
    /// Rebuilds the immutable Peer record with its fifth field (dcb) set to Some channel and copies
    /// every other field unchanged. SendAuxDescription later reads this field through dcb.Value.
    /// </summary>
    internal sealed class SetDataChannel : FSharpFunc<CoreTypes.Peer, CoreTypes.Peer>
    {
      public WebRTC.RTCDataChannelBase dataChannel;

      internal SetDataChannel(WebRTC.RTCDataChannelBase dataChannel) {
        this.dataChannel = dataChannel; }

      public override CoreTypes.Peer Invoke(CoreTypes.Peer peer) {
        return new CoreTypes.Peer(peer.dbx, peer.dby, peer.dbz, peer.dca, FSharpOption<WebRTC.RTCDataChannelBase>.Some(dataChannel), peer.dcc, peer.dcd, peer.dce, peer.dcf); }
    }

    /// <summary>
    /// Lifts a Peer mapping over an optional peer. Some p becomes Some (mapping p) and None stays
    /// None, so a missing peer passes through untouched.
    /// </summary>
    internal sealed class SetPeerDataChannel : FSharpFunc<FSharpOption<CoreTypes.Peer>, FSharpOption<CoreTypes.Peer>>
    {
      public FSharpFunc<CoreTypes.Peer, CoreTypes.Peer> mapping;

      internal SetPeerDataChannel(FSharpFunc<CoreTypes.Peer, CoreTypes.Peer> mapping) {
        this.mapping = mapping; }

      public override FSharpOption<CoreTypes.Peer> Invoke(FSharpOption<CoreTypes.Peer> option) {
        return OptionModule.Map<CoreTypes.Peer, CoreTypes.Peer>(mapping, option); }
    }

    /// <summary>
    /// Sends the Hello handshake when the delayed async runs; constructing the object sends
    /// nothing.
    /// </summary>
    internal sealed class SendHello : FSharpFunc<Unit, FSharpAsync<Unit>>
    {
      public CoreTypes.CoreModel model;
      public WebRTC.RTCDataChannelBase dataChannel;

      internal SendHello(CoreTypes.CoreModel model, WebRTC.RTCDataChannelBase dataChannel) {
        this.model = model;
        this.dataChannel = dataChannel; }

      public override FSharpAsync<Unit> Invoke(Unit unitVar) {
        // The same capability set fills both capability slots, alongside the fixed version string
        // and the aux connection limit.
        WebRTC.PeerConfig peerConfig = new WebRTC.PeerConfig(model.ddm, model.ddl.DeviceType, "1.0.20230719", Config.SupportedCapabilities, Config.SupportedCapabilities, CoreState.maxAuxConnections);
        // model.ddf.Private goes with the message on every SendPeerMsg call in this file.
        dataChannel.SendPeerMsg(model.ddf.Private, WebRTC.PeerMsg.NewHello(peerConfig));
        // Zero is an already-finished async, so the step completes as soon as the send call
        // returns.
        return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero(); }
    }

    /// <summary>
    /// Predicate for picking the PropertyInfo with a given name. string.Equals here is ordinal and
    /// case-sensitive, so "Ping" and "ping" do not match.
    /// </summary>
    internal sealed class IsMethodNamed : FSharpFunc<PropertyInfo, bool>
    {
      public string name;

      internal IsMethodNamed(string name) {
        this.name = name; }

      public override bool Invoke(PropertyInfo field) {
        return string.Equals(field.Name, name); }
    }

    /// <summary>
    /// Second half of a remote call: it turns the call's Result into a single Response or
    /// ResponseError tagged with the caller's callbackId.
    /// </summary>
    internal sealed class SendResult : FSharpFunc<FSharpResult<object, Exception>, FSharpAsync<Unit>>
    {
      public CoreTypes.CoreModel model;
      public Guid callbackId;
      public WebRTC.RTCDataChannelBase dataChannel;
      public PropertyInfo propertyInfo;

      internal SendResult(CoreTypes.CoreModel model, Guid callbackId, WebRTC.RTCDataChannelBase dataChannel, PropertyInfo propertyInfo) {
        this.model = model;
        this.callbackId = callbackId;
        this.dataChannel = dataChannel;
        this.propertyInfo = propertyInfo; }

      public override FSharpAsync<Unit> Invoke(FSharpResult<object, Exception> _arg1) {
        if (_arg1.IsError)
        {
          // Only the exception's message crosses the channel; the type and stack trace stay local.
          Exception err = _arg1.ErrorValue;
          dataChannel.SendPeerMsg(model.ddf.Private, WebRTC.PeerMsg.NewResponseError(callbackId, err.Message));
          return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero(); }
        object value = _arg1.ResultValue;
        // Generic argument 1 of the field's function type is the async result type, and its
        // argument 0 is the payload type. For FSharpFunc<int, FSharpAsync<string>> this builds a
        // string encoder. Config.extra is the same coder set PeerInvoke uses for decoding.
        FSharpFunc<object, JToken> dynEncode = Encode.AutoModule.LowLevel.generateEncoderCached<object>(propertyInfo.PropertyType.GetGenericArguments()[1].GetGenericArguments()[0], null, FSharpOption<ExtraCoders>.Some(Config.extra), null);
        // The 4 makes Encode.toString indent the JSON by four spaces before it is sent as the
        // payload.
        string result = Encode.toString(4, dynEncode.Invoke(value));
        dataChannel.SendPeerMsg(model.ddf.Private, WebRTC.PeerMsg.NewResponse(callbackId, result));
        return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero(); }
    }

    /// <summary>
    /// Runs the Result-producing invocation and hands its value to SendResult within the same async
    /// context.
    /// </summary>
    internal sealed class BindInvokeResult : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
    {
      public FSharpAsync<FSharpResult<object, Exception>> computation;
      public FSharpFunc<FSharpResult<object, Exception>, FSharpAsync<Unit>> binder;

      internal BindInvokeResult(FSharpAsync<FSharpResult<object, Exception>> computation, FSharpFunc<FSharpResult<object, Exception>, FSharpAsync<Unit>> binder) {
        this.computation = computation;
        this.binder = binder; }

      public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt) {
        // Bind continues in ctxt, so cancellation and exceptions flow through the caller's async.
        return AsyncPrimitives.Bind<Unit, FSharpResult<object, Exception>>(ctxt, computation, binder); }
    }

    /// <summary>
    /// Performs the reflective call of the requested API member and chains the reply step after it.
    /// </summary>
    internal sealed class HandleMethodInvoke : FSharpFunc<Unit, FSharpAsync<Unit>>
    {
      public CoreTypes.CoreModel model;
      public Guid callbackId;
      public WebRTC.RTCDataChannelBase dataChannel;
      public PropertyInfo propertyInfo;
      public CoreTypes.IPeerAPI api;
      public object args;

      internal HandleMethodInvoke(CoreTypes.CoreModel model, Guid callbackId, WebRTC.RTCDataChannelBase dataChannel, PropertyInfo propertyInfo, CoreTypes.IPeerAPI api, object args) {
        this.model = model;
        this.callbackId = callbackId;
        this.dataChannel = dataChannel;
        this.propertyInfo = propertyInfo;
        this.api = api;
        this.args = args; }

      public override FSharpAsync<Unit> Invoke(Unit unitVar) {
        // api is an F# record whose fields are functions; GetRecordField fetches the one
        // propertyInfo names.
        object field = FSharpValue.GetRecordField(api, propertyInfo);
        MethodInfo method = field.GetType().GetMethod("Invoke");
        // Calling the function object's Invoke with the decoded argument returns the member's
        // FSharpAsync<T>, typed only as object.
        object invoked = method.Invoke(field, new object[] { args });
        Type resultType = propertyInfo.PropertyType.GetGenericArguments()[1].GetGenericArguments()[0];
        // T is known only at run time, so AsyncMethods.Unbox is closed over it by reflection to
        // obtain an FSharpAsync<object> that this non-generic code can bind.
        MethodInfo unbox = typeof(CoreTypes.AsyncMethods).GetMethod("Unbox", BindingFlags.Static | BindingFlags.Public).MakeGenericMethod(new Type[] { resultType });
        FSharpAsync<object> task = LanguagePrimitives.IntrinsicFunctions.UnboxGeneric<FSharpAsync<object>>(unbox.Invoke(null, new object[] { invoked }));
        // asResult yields a Result, and SendResult reports its Error branch as ResponseError.
        FSharpAsync<FSharpResult<object, Exception>> valueAsync = CoreTypes.asResult<object>(task);
        FSharpFunc<FSharpResult<object, Exception>, FSharpAsync<Unit>> binder = new SendResult(model, callbackId, dataChannel, propertyInfo);
        // Nothing runs until the returned async is started, which PeerInvoke does.
        return AsyncPrimitives.MakeAsync<Unit>(new BindInvokeResult(valueAsync, binder)); }
    }

    /// <summary>
    /// Command that receives the update loop's dispatch, decodes a peer's call arguments and starts
    /// the call in the background.
    /// </summary>
    internal sealed class PeerInvoke : FSharpFunc<FSharpFunc<CoreTypes.CoreMsg, Unit>, Unit>
    {
      public CoreTypes.CoreModel model;
      public Guid callbackId;
      public string args;
      public CoreTypes.Peer peer;
      public WebRTC.RTCDataChannelBase dataChannel;
      public PropertyInfo propertyInfo;

      internal PeerInvoke(CoreTypes.CoreModel model, Guid callbackId, string args, CoreTypes.Peer peer, WebRTC.RTCDataChannelBase dataChannel, PropertyInfo propertyInfo) {
        this.model = model;
        this.callbackId = callbackId;
        this.args = args;
        this.peer = peer;
        this.dataChannel = dataChannel;
        this.propertyInfo = propertyInfo; }

      public override Unit Invoke(FSharpFunc<CoreTypes.CoreMsg, Unit> dispatch) {
        // The API is built for each call with this dispatch, so members that dispatch CoreMsgs
        // feed the loop that ran this command.
        CoreTypes.IPeerAPI api = PeerAPI.buildApi<FSharpFunc<CoreTypes.CoreMsg, Unit>>(peer, CoreState.coreClientProxy, dispatch);
        // Generic argument 0 of the field's function type is its parameter type, so the JSON
        // decodes straight into that type.
        FSharpResult<object, string> decoded = Decode.AutoModule.LowLevel.fromString<object>(args, propertyInfo.PropertyType.GetGenericArguments()[0], null, FSharpOption<ExtraCoders>.Some(Config.extra));
        // On a decode failure the error is logged and answered with a ResponseError carrying the
        // decoder's message, so the callbackId still gets a reply and the member is never called.
        if (decoded.IsError)
        {
          string ex = decoded.ErrorValue;
          PrintfFormat<FSharpFunc<string, Unit>, TextWriter, Unit, Unit> fmt = new PrintfFormat<FSharpFunc<string, Unit>, TextWriter, Unit, Unit, string>("Error Decoding %s");
          PrintfModule.PrintFormatLineToTextWriter<FSharpFunc<string, Unit>>(Console.Out, fmt).Invoke(ex);
          dataChannel.SendPeerMsg(model.ddf.Private, WebRTC.PeerMsg.NewResponseError(callbackId, ex));
          // null is how F# unit is represented at run time.
          return null; }
        object decodedArgs = decoded.ResultValue;
        FSharpAsync<Unit> invocation = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>(new HandleMethodInvoke(model, callbackId, dataChannel, propertyInfo, api, decodedArgs));
        // Start runs the call on the thread pool with the default cancellation token and returns
        // at once, so the command does not wait for the member or its reply.
        FSharpAsync.Start(invocation, null);
        return null; }
    }

    /// <summary>
    /// Final step of the delayed re-dispatch: it feeds the stored message back into the loop as
    /// CoreMsg.PeerMsg.
    /// </summary>
    internal sealed class DispatchPeerMsg : FSharpFunc<Unit, FSharpAsync<Unit>>
    {
      public Shared.Client.PeerId peerId;
      public WebRTC.PeerMsg msg;
      public FSharpFunc<CoreTypes.CoreMsg, Unit> dispatch;

      internal DispatchPeerMsg(Shared.Client.PeerId peerId, WebRTC.PeerMsg msg, FSharpFunc<CoreTypes.CoreMsg, Unit> dispatch) {
        this.peerId = peerId;
        this.msg = msg;
        this.dispatch = dispatch; }

      public override FSharpAsync<Unit> Invoke(Unit _arg2) {
        dispatch.Invoke(CoreTypes.CoreMsg.NewPeerMsg(peerId, msg));
        return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero(); }
    }

    /// <summary>
    /// Joins the 500 ms sleep to DispatchPeerMsg, so the dispatch happens only after the sleep
    /// completes.
    /// </summary>
    internal sealed class BindAfterAuxSleep : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
    {
      public FSharpAsync<Unit> computation;
      public FSharpFunc<Unit, FSharpAsync<Unit>> binder;

      internal BindAfterAuxSleep(FSharpAsync<Unit> computation, FSharpFunc<Unit, FSharpAsync<Unit>> binder) {
        this.computation = computation;
        this.binder = binder; }

      public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt) {
        return AsyncPrimitives.Bind<Unit, Unit>(ctxt, computation, binder); }
    }

    internal sealed class DelayedDispatch : FSharpFunc<Unit, FSharpAsync<Unit>>
    {
      public Shared.Client.PeerId peerId;
      public WebRTC.PeerMsg msg;
      public FSharpFunc<CoreTypes.CoreMsg, Unit> dispatch;

      internal DelayedDispatch(Shared.Client.PeerId peerId, WebRTC.PeerMsg msg, FSharpFunc<CoreTypes.CoreMsg, Unit> dispatch) {
        this.peerId = peerId;
        this.msg = msg;
        this.dispatch = dispatch; }

      public override FSharpAsync<Unit> Invoke(Unit unitVar) {
        // Sleep takes milliseconds, so a message handled at time t re-enters the loop at about t +
        // 500 ms.
        FSharpAsync<Unit> sleep = FSharpAsync.Sleep(500);
        FSharpFunc<Unit, FSharpAsync<Unit>> binder = new DispatchPeerMsg(peerId, msg, dispatch);
        return AsyncPrimitives.MakeAsync<Unit>(new BindAfterAuxSleep(sleep, binder)); }
    }

    /// <summary>
    /// Command that re-queues a peer message instead of handling it now.
    /// </summary>
    internal sealed class AnswerPeerInvoke : FSharpFunc<FSharpFunc<CoreTypes.CoreMsg, Unit>, Unit>
    {
      public Shared.Client.PeerId peerId;
      public WebRTC.PeerMsg msg;

      internal AnswerPeerInvoke(Shared.Client.PeerId peerId, WebRTC.PeerMsg msg) {
        this.peerId = peerId;
        this.msg = msg; }

      public override Unit Invoke(FSharpFunc<CoreTypes.CoreMsg, Unit> dispatch) {
        FSharpAsync<Unit> delayed = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>(new DelayedDispatch(peerId, msg, dispatch));
        // Start returns immediately, so the current update finishes before the delayed dispatch
        // fires.
        FSharpAsync.Start(delayed, null);
        return null; }
    }

    /// <summary>
    /// Sends an auxiliary connection's session description to the peer over the main data channel,
    /// tagged with auxIndex.
    /// </summary>
    internal sealed class SendAuxDescription : FSharpFunc<Unit, FSharpAsync<Unit>>
    {
      public CoreTypes.CoreModel model;
      public int auxIndex;
      public CoreTypes.Peer peer;
      public Shared.RTC.RTCSessionDescription answer;

      internal SendAuxDescription(CoreTypes.CoreModel model, int auxIndex, CoreTypes.Peer peer, Shared.RTC.RTCSessionDescription answer) {
        this.model = model;
        this.auxIndex = auxIndex;
        this.peer = peer;
        this.answer = answer; }

      public override FSharpAsync<Unit> Invoke(Unit _arg6) {
        // dcb.Value requires the peer to already hold a data channel, as SetDataChannel stores;
        // with dcb unset, .Value throws when this step runs.
        peer.dcb.Value.SendPeerMsg(model.ddf.Private, WebRTC.PeerMsg.NewAuxMessage(auxIndex, WebRTC.AuxMessage.NewDescription(answer)));
        return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero(); }
    }

    /// <summary>
    /// Chains SetLocalDescription to SendAuxDescription.
    /// </summary>
    internal sealed class BindLocalDescription : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
    {
      public FSharpAsync<Unit> computation;
      public FSharpFunc<Unit, FSharpAsync<Unit>> binder;

      internal BindLocalDescription(FSharpAsync<Unit> computation, FSharpFunc<Unit, FSharpAsync<Unit>> binder) {
        this.computation = computation;
        this.binder = binder; }

      public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt) {
        return AsyncPrimitives.Bind<Unit, Unit>(ctxt, computation, binder); }
    }

    /// <summary>
    /// Takes the created answer, applies it as the local description of aux connection auxIndex,
    /// then sends it.
    /// </summary>
    internal sealed class SetLocalDesc : FSharpFunc<Shared.RTC.RTCSessionDescription, FSharpAsync<Unit>>
    {
      public CoreTypes.CoreModel model;
      public int auxIndex;
      public CoreTypes.Peer peer;

      internal SetLocalDesc(CoreTypes.CoreModel model, int auxIndex, CoreTypes.Peer peer) {
        this.model = model;
        this.auxIndex = auxIndex;
        this.peer = peer; }

      public override FSharpAsync<Unit> Invoke(Shared.RTC.RTCSessionDescription answer) {
        // auxIndex must be a valid index into peer.dce.
        FSharpAsync<Unit> setLocal = peer.dce[auxIndex].dbt.SetLocalDescription(answer);
        FSharpFunc<Unit, FSharpAsync<Unit>> sendDescription = new SendAuxDescription(model, auxIndex, peer, answer);
        // The description is sent only after SetLocalDescription completes. If that call throws,
        // the exception ends the async and nothing is sent.
        return AsyncPrimitives.MakeAsync<Unit>(new BindLocalDescription(setLocal, sendDescription)); }
    }

    internal sealed partial class CreatePeerDescription : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
    {
      /// <summary>
      /// computation yields the session description and binder, such as SetLocalDesc, consumes it.
      /// </summary>
      public FSharpAsync<Shared.RTC.RTCSessionDescription> computation;
      public FSharpFunc<Shared.RTC.RTCSessionDescription, FSharpAsync<Unit>> binder;

      internal CreatePeerDescription(FSharpAsync<Shared.RTC.RTCSessionDescription> computation, FSharpFunc<Shared.RTC.RTCSessionDescription, FSharpAsync<Unit>> binder) {
        this.computation = computation;
        this.binder = binder; }
        /// <summary>
        /// Runs computation and passes the resulting description to binder, continuing in ctxt.
        /// </summary>
        public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt) {
          return AsyncPrimitives.Bind<Unit, Shared.RTC.RTCSessionDescription>(ctxt, computation, binder); }
    }
  }
}
