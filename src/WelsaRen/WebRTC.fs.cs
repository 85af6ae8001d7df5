/*
 * Builds the asynchronous steps a data channel uses to send peer messages, as function objects
 * that each hold one step of an F# async workflow and chain to the next. A text message is encoded
 * to JSON, hashed, signed with an ed25519 private key, paired with its base64 signature, encoded
 * again and handed to SendMsg; when run through SafeSignAndSend, any exception in that chain is
 * printed and swallowed. Queued operations, including binary sends, go through the channel's
 * processor: each is posted together with a reply channel, the caller waits for the reply, and an
 * exception carried back in the reply is raised again in the caller. Constructors only store
 * values in fields, so building a step does no work; the work happens when the async machinery
 * calls Invoke.
 */
using FSharp.Control;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using SIPSorcery.Net;
using System;
using Thoth.Json.Net;

namespace WelsaRen {
  public static partial class WebRTC {
    /// <summary>
    /// Message factory given to the processor's PostAndAsyncReply: it receives the reply channel
    /// the mailbox creates and pairs it with the queued operation, so the processor gets both the
    /// work and the channel to answer on. The reply is a Choice whose second case carries an
    /// exception.
    /// </summary>
    [global::System.Serializable]
    internal sealed class RequestWithOp : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Control.FSharpAsyncReplyChannel<global::Microsoft.FSharp.Core.FSharpChoice<global::Microsoft.FSharp.Core.Unit, global::System.Exception>>, global::System.Tuple<global::Microsoft.FSharp.Control.FSharpAsyncReplyChannel<global::Microsoft.FSharp.Core.FSharpChoice<global::Microsoft.FSharp.Core.Unit, global::System.Exception>>, global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit>>> {
      /// <summary>
      /// The operation to queue; each call to Invoke puts this same op into a new tuple.
      /// </summary>
      public global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit> op;
      [global::System.Diagnostics.DebuggerNonUserCode]
      internal RequestWithOp(global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit> op) {
        this.op = op;
      }

      public override global::System.Tuple<global::Microsoft.FSharp.Control.FSharpAsyncReplyChannel<global::Microsoft.FSharp.Core.FSharpChoice<global::Microsoft.FSharp.Core.Unit, global::System.Exception>>, global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit>> Invoke(global::Microsoft.FSharp.Control.FSharpAsyncReplyChannel<global::Microsoft.FSharp.Core.FSharpChoice<global::Microsoft.FSharp.Core.Unit, global::System.Exception>> reply) {
        // A new tuple is built on each call, with the reply channel first and the operation
        // second, as the tuple type fixes.
        return new global::System.Tuple<global::Microsoft.FSharp.Control.FSharpAsyncReplyChannel<global::Microsoft.FSharp.Core.FSharpChoice<global::Microsoft.FSharp.Core.Unit, global::System.Exception>>, global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit>>(reply, op);
      }
    }

    /// <summary>
    /// Async body that completes at once with unit; it captures nothing, so one shared Instance is
    /// enough.
    /// </summary>
    [global::System.Serializable]
    internal sealed class ProcessorDone : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Control.AsyncActivation<global::Microsoft.FSharp.Core.Unit>, global::Microsoft.FSharp.Control.AsyncReturn> {
      [global::System.Diagnostics.DebuggerNonUserCode]
      internal ProcessorDone() {
      }

      public override global::Microsoft.FSharp.Control.AsyncReturn Invoke(global::Microsoft.FSharp.Control.AsyncActivation<global::Microsoft.FSharp.Core.Unit> ctxt) {
        // F# represents the unit value as null, so null here is the unit result, not a missing
        // value.
        return global::Microsoft.FSharp.Control.AsyncActivation<global::Microsoft.FSharp.Core.Unit>.Success(ctxt, (global::Microsoft.FSharp.Core.Unit)null);
      }

      internal static readonly global::WelsaRen.WebRTC.ProcessorDone Instance = new global::WelsaRen.WebRTC.ProcessorDone();
    }

    /// <summary>
    /// Turns a processor reply back into normal async flow: a Choice2Of2 reply throws its
    /// exception, and any other reply yields the empty workflow, which completes with unit. For
    /// example, a reply of Choice2Of2 carrying an InvalidOperationException surfaces as that
    /// exception where the caller awaits RunOnProcessor's workflow.
    /// </summary>
    [global::System.Serializable]
    internal sealed class RaiseOnError : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.FSharpChoice<global::Microsoft.FSharp.Core.Unit, global::System.Exception>, global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit>> {
      [global::System.Diagnostics.DebuggerNonUserCode]
      internal RaiseOnError() {
      }

      public override global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit> Invoke(global::Microsoft.FSharp.Core.FSharpChoice<global::Microsoft.FSharp.Core.Unit, global::System.Exception> res) {
        // The throw happens inside the binder that Bind invokes, so it reaches the awaiting
        // workflow's exception continuation, not the code that posted the request.
        if (res is global::Microsoft.FSharp.Core.FSharpChoice<global::Microsoft.FSharp.Core.Unit, global::System.Exception>.Choice2Of2 error) {
          throw error.Item;
        }
        // Zero is the async builder's empty workflow, the same value an if without else produces
        // in async code; it completes with unit.
        return global::Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
      }

      internal static readonly global::WelsaRen.WebRTC.RaiseOnError Instance = new global::WelsaRen.WebRTC.RaiseOnError();
    }

    /// <summary>
    /// Sequencing step: runs the reply-awaiting computation, passes the resulting Choice to binder,
    /// and continues with the workflow binder returns. RunOnProcessor pairs it with RaiseOnError
    /// and RunBinaryOnProcessor with ReportBinarySendError, so the binder decides whether a failure
    /// is printed before it is raised.
    /// </summary>
    [global::System.Serializable]
    internal sealed class BindReply : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Control.AsyncActivation<global::Microsoft.FSharp.Core.Unit>, global::Microsoft.FSharp.Control.AsyncReturn> {
      [global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
      public global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.FSharpChoice<global::Microsoft.FSharp.Core.Unit, global::System.Exception>> computation;
      [global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
      public global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.FSharpChoice<global::Microsoft.FSharp.Core.Unit, global::System.Exception>, global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit>> binder;
      [global::System.Diagnostics.DebuggerNonUserCode]
      internal BindReply(global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.FSharpChoice<global::Microsoft.FSharp.Core.Unit, global::System.Exception>> computation, global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.FSharpChoice<global::Microsoft.FSharp.Core.Unit, global::System.Exception>, global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit>> binder) {
        this.computation = computation;
        this.binder = binder;
      }

      /// <summary>
      /// Bind receives the current activation, so the caller's continuations and cancellation flow
      /// through computation and then into binder's workflow.
      /// </summary>
      public override global::Microsoft.FSharp.Control.AsyncReturn Invoke(global::Microsoft.FSharp.Control.AsyncActivation<global::Microsoft.FSharp.Core.Unit> ctxt) {
        return global::Microsoft.FSharp.Control.AsyncPrimitives.Bind<global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Core.FSharpChoice<global::Microsoft.FSharp.Core.Unit, global::System.Exception>>(ctxt, computation, binder);
      }
    }

    /// <summary>
    /// Queues op on this channel's processor and awaits the outcome. Each call builds a fresh
    /// RequestWithOp, so invoking it twice queues op twice. The caller resumes only once the
    /// processor has replied, and a failure reply is raised in the caller through RaiseOnError.
    /// </summary>
    [global::System.Serializable]
    internal sealed class RunOnProcessor : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit>> {
      /// <summary>
      /// The channel whose processor receives the request; the @ prefix lets the field be named
      /// this.
      /// </summary>
      public global::WelsaRen.WebRTC.RTCDataChannelBase @this;
      public global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit> op;
      [global::System.Diagnostics.DebuggerNonUserCode]
      internal RunOnProcessor(global::WelsaRen.WebRTC.RTCDataChannelBase @this, global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit> op) {
        this.@this = @this;
        this.op = op;
      }

      public override global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit> Invoke(global::Microsoft.FSharp.Core.Unit unitVar) {
        // A null timeout option makes PostAndAsyncReply wait without a time limit, so the caller
        // is suspended until the processor replies.
        global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.FSharpChoice<global::Microsoft.FSharp.Core.Unit, global::System.Exception>> computation = @this.processor.PostAndAsyncReply<global::Microsoft.FSharp.Core.FSharpChoice<global::Microsoft.FSharp.Core.Unit, global::System.Exception>>(new global::WelsaRen.WebRTC.RequestWithOp(op), (global::Microsoft.FSharp.Core.FSharpOption<int>)null);
        // RaiseOnError holds no state, so its single Instance serves every call.
        global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.FSharpChoice<global::Microsoft.FSharp.Core.Unit, global::System.Exception>, global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit>> binder = global::WelsaRen.WebRTC.RaiseOnError.Instance;
        // MakeAsync turns the bind step into an Async value that the caller awaits.
        return global::Microsoft.FSharp.Control.AsyncPrimitives.MakeAsync<global::Microsoft.FSharp.Core.Unit>(new global::WelsaRen.WebRTC.BindReply(computation, binder));
      }
    }

    /// <summary>
    /// Async body that completes at once with the already built signed message, letting
    /// WrapSignature return that value as an Async.
    /// </summary>
    [global::System.Serializable]
    internal sealed class ReturnSignedMessage : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Control.AsyncActivation<global::Shared.Security.SignedMessage<global::WelsaRen.WebRTC.PeerMsg>>, global::Microsoft.FSharp.Control.AsyncReturn> {
      [global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
      public global::Shared.Security.SignedMessage<global::WelsaRen.WebRTC.PeerMsg> value;
      [global::System.Diagnostics.DebuggerNonUserCode]
      internal ReturnSignedMessage(global::Shared.Security.SignedMessage<global::WelsaRen.WebRTC.PeerMsg> value) {
        this.value = value;
      }

      public override global::Microsoft.FSharp.Control.AsyncReturn Invoke(global::Microsoft.FSharp.Control.AsyncActivation<global::Shared.Security.SignedMessage<global::WelsaRen.WebRTC.PeerMsg>> ctxt) {
        return global::Microsoft.FSharp.Control.AsyncActivation<global::Shared.Security.SignedMessage<global::WelsaRen.WebRTC.PeerMsg>>.Success(ctxt, value);
      }
    }

    /// <summary>
    /// Second half of signing: receives the signature bytes from ed25519 and pairs them, passed
    /// through ToURIBase64, with the original msg. The msg stored is the same value whose JSON was
    /// hashed in SignMessage, so payload and signature stay matched.
    /// </summary>
    [global::System.Serializable]
    internal sealed class WrapSignature : global::Microsoft.FSharp.Core.FSharpFunc<byte[], global::Microsoft.FSharp.Control.FSharpAsync<global::Shared.Security.SignedMessage<global::WelsaRen.WebRTC.PeerMsg>>> {
      public global::WelsaRen.WebRTC.PeerMsg msg;
      [global::System.Diagnostics.DebuggerNonUserCode]
      internal WrapSignature(global::WelsaRen.WebRTC.PeerMsg msg) {
        this.msg = msg;
      }

      /// <summary>
      /// Called with the signature once the ed25519 computation bound in BindSignature has
      /// completed.
      /// </summary>
      public override global::Microsoft.FSharp.Control.FSharpAsync<global::Shared.Security.SignedMessage<global::WelsaRen.WebRTC.PeerMsg>> Invoke(byte[] mySignature) {
        // The signature is held as a string rather than raw bytes, so the whole SignedMessage can
        // be written into the JSON text that SendSignedPeerMsg produces.
        global::Shared.Security.SignedMessage<global::WelsaRen.WebRTC.PeerMsg> value = new global::Shared.Security.SignedMessage<global::WelsaRen.WebRTC.PeerMsg>(msg, global::Shared.Security.ToURIBase64(mySignature));
        return global::Microsoft.FSharp.Control.AsyncPrimitives.MakeAsync<global::Shared.Security.SignedMessage<global::WelsaRen.WebRTC.PeerMsg>>(new global::WelsaRen.WebRTC.ReturnSignedMessage(value));
      }
    }

    /// <summary>
    /// Runs the ed25519 sign computation and passes its byte array result to binder, which
    /// SignMessage sets to WrapSignature.
    /// </summary>
    [global::System.Serializable]
    internal sealed class BindSignature : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Control.AsyncActivation<global::Shared.Security.SignedMessage<global::WelsaRen.WebRTC.PeerMsg>>, global::Microsoft.FSharp.Control.AsyncReturn> {
      [global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
      public global::Microsoft.FSharp.Control.FSharpAsync<byte[]> computation;
      [global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
      public global::Microsoft.FSharp.Core.FSharpFunc<byte[], global::Microsoft.FSharp.Control.FSharpAsync<global::Shared.Security.SignedMessage<global::WelsaRen.WebRTC.PeerMsg>>> binder;
      [global::System.Diagnostics.DebuggerNonUserCode]
      internal BindSignature(global::Microsoft.FSharp.Control.FSharpAsync<byte[]> computation, global::Microsoft.FSharp.Core.FSharpFunc<byte[], global::Microsoft.FSharp.Control.FSharpAsync<global::Shared.Security.SignedMessage<global::WelsaRen.WebRTC.PeerMsg>>> binder) {
        this.computation = computation;
        this.binder = binder;
      }

      public override global::Microsoft.FSharp.Control.AsyncReturn Invoke(global::Microsoft.FSharp.Control.AsyncActivation<global::Shared.Security.SignedMessage<global::WelsaRen.WebRTC.PeerMsg>> ctxt) {
        return global::Microsoft.FSharp.Control.AsyncPrimitives.Bind<global::Shared.Security.SignedMessage<global::WelsaRen.WebRTC.PeerMsg>, byte[]>(ctxt, computation, binder);
      }
    }

    /// <summary>
    /// Builds the signed form of msg: the message is encoded to JSON, that string is hashed, and
    /// the hash, not the JSON itself, is signed with privateKey. Anyone checking the signature must
    /// rebuild exactly the same JSON, so changing the indentation, case strategy or Config.extra
    /// coders here changes every hash and stops signatures from matching a verifier that still
    /// encodes the old way.
    /// </summary>
    [global::System.Serializable]
    internal sealed class SignMessage : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Control.FSharpAsync<global::Shared.Security.SignedMessage<global::WelsaRen.WebRTC.PeerMsg>>> {
      /// <summary>
      /// Arrays are reference types, so this field holds the caller's own key array; changes the
      /// caller makes to that array are visible here.
      /// </summary>
      public byte[] privateKey;
      public global::WelsaRen.WebRTC.PeerMsg msg;
      [global::System.Diagnostics.DebuggerNonUserCode]
      internal SignMessage(byte[] privateKey, global::WelsaRen.WebRTC.PeerMsg msg) {
        this.privateKey = privateKey;
        this.msg = msg;
      }

      public override global::Microsoft.FSharp.Control.FSharpAsync<global::Shared.Security.SignedMessage<global::WelsaRen.WebRTC.PeerMsg>> Invoke(global::Microsoft.FSharp.Core.Unit unitVar) {
        // The first argument, 4, is the indentation width, so the hashed text is pretty-printed;
        // the null options leave case strategy and null-field handling at the Thoth defaults.
        string encoded_peerMsg = global::Thoth.Json.Net.Encode.Auto.toString<global::WelsaRen.WebRTC.PeerMsg>(4, msg, (global::Microsoft.FSharp.Core.FSharpOption<global::Thoth.Json.Net.CaseStrategy>)null, global::Microsoft.FSharp.Core.FSharpOption<global::Thoth.Json.Net.ExtraCoders>.Some(global::WelsaRen.Config.extra), (global::Microsoft.FSharp.Core.FSharpOption<bool>)null);
        // Hashing the encoded string ties the signature to this exact text: two encodings of the
        // same PeerMsg that differ only in whitespace give different hashes.
        byte[] hash = DependenciesImplementation.md5.Hash(encoded_peerMsg);
        // Sign yields an Async that BindSignature awaits before WrapSignature runs; the encoding
        // and hashing above have already run by the time Invoke returns.
        global::Microsoft.FSharp.Control.FSharpAsync<byte[]> computation = DependenciesImplementation.ed25519.Sign(hash, privateKey);
        global::Microsoft.FSharp.Core.FSharpFunc<byte[], global::Microsoft.FSharp.Control.FSharpAsync<global::Shared.Security.SignedMessage<global::WelsaRen.WebRTC.PeerMsg>>> binder = new global::WelsaRen.WebRTC.WrapSignature(msg);
        return global::Microsoft.FSharp.Control.AsyncPrimitives.MakeAsync<global::Shared.Security.SignedMessage<global::WelsaRen.WebRTC.PeerMsg>>(new global::WelsaRen.WebRTC.BindSignature(computation, binder));
      }
    }

    /// <summary>
    /// Completes at once with unit; AfterSend returns this shared Instance as its result workflow.
    /// </summary>
    [global::System.Serializable]
    internal sealed class ReturnUnit : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Control.AsyncActivation<global::Microsoft.FSharp.Core.Unit>, global::Microsoft.FSharp.Control.AsyncReturn> {
      [global::System.Diagnostics.DebuggerNonUserCode]
      internal ReturnUnit() {
      }

      public override global::Microsoft.FSharp.Control.AsyncReturn Invoke(global::Microsoft.FSharp.Control.AsyncActivation<global::Microsoft.FSharp.Core.Unit> ctxt) {
        return global::Microsoft.FSharp.Control.AsyncActivation<global::Microsoft.FSharp.Core.Unit>.Success(ctxt, (global::Microsoft.FSharp.Core.Unit)null);
      }

      internal static readonly global::WelsaRen.WebRTC.ReturnUnit Instance = new global::WelsaRen.WebRTC.ReturnUnit();
    }

    /// <summary>
    /// Continuation after SendMsg finishes: it ignores the unit result and returns an already
    /// complete workflow, so the send chain ends with unit.
    /// </summary>
    [global::System.Serializable]
    internal sealed class AfterSend : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit>> {
      [global::System.Diagnostics.DebuggerNonUserCode]
      internal AfterSend() {
      }

      public override global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit> Invoke(global::Microsoft.FSharp.Core.Unit unitVar) {
        return global::Microsoft.FSharp.Control.AsyncPrimitives.MakeAsync<global::Microsoft.FSharp.Core.Unit>(global::WelsaRen.WebRTC.ReturnUnit.Instance);
      }

      internal static readonly global::WelsaRen.WebRTC.AfterSend Instance = new global::WelsaRen.WebRTC.AfterSend();
    }

    /// <summary>
    /// Awaits SendMsg and then AfterSend; an exception from SendMsg skips AfterSend and passes to
    /// whatever try/with encloses the chain.
    /// </summary>
    [global::System.Serializable]
    internal sealed class BindSend : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Control.AsyncActivation<global::Microsoft.FSharp.Core.Unit>, global::Microsoft.FSharp.Control.AsyncReturn> {
      [global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
      public global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit> computation;
      [global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
      public global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit>> binder;
      [global::System.Diagnostics.DebuggerNonUserCode]
      internal BindSend(global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit> computation, global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit>> binder) {
        this.computation = computation;
        this.binder = binder;
      }

      public override global::Microsoft.FSharp.Control.AsyncReturn Invoke(global::Microsoft.FSharp.Control.AsyncActivation<global::Microsoft.FSharp.Core.Unit> ctxt) {
        return global::Microsoft.FSharp.Control.AsyncPrimitives.Bind<global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Core.Unit>(ctxt, computation, binder);
      }
    }

    /// <summary>
    /// Final stage of the text path: the signed message, holding both msg and its signature string,
    /// is encoded to JSON with the same 4-space width and Config.extra coders used for hashing,
    /// then handed to the channel's SendMsg.
    /// </summary>
    [global::System.Serializable]
    internal sealed class SendSignedPeerMsg : global::Microsoft.FSharp.Core.FSharpFunc<global::Shared.Security.SignedMessage<global::WelsaRen.WebRTC.PeerMsg>, global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit>> {
      public global::WelsaRen.WebRTC.RTCDataChannelBase @this;
      [global::System.Diagnostics.DebuggerNonUserCode]
      internal SendSignedPeerMsg(global::WelsaRen.WebRTC.RTCDataChannelBase @this) {
        this.@this = @this;
      }

      public override global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit> Invoke(global::Shared.Security.SignedMessage<global::WelsaRen.WebRTC.PeerMsg> signedMessage) {
        // The hashed string is not reused here; msg is encoded a second time as part of
        // SignedMessage, so the text sent differs from the text that was hashed.
        string json = global::Thoth.Json.Net.Encode.Auto.toString<global::Shared.Security.SignedMessage<global::WelsaRen.WebRTC.PeerMsg>>(4, signedMessage, (global::Microsoft.FSharp.Core.FSharpOption<global::Thoth.Json.Net.CaseStrategy>)null, global::Microsoft.FSharp.Core.FSharpOption<global::Thoth.Json.Net.ExtraCoders>.Some(global::WelsaRen.Config.extra), (global::Microsoft.FSharp.Core.FSharpOption<bool>)null);
        // SendMsg is called while Invoke runs and returns an Async that BindSend awaits.
        global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit> computation = @this.SendMsg(json);
        global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit>> binder = global::WelsaRen.WebRTC.AfterSend.Instance;
        return global::Microsoft.FSharp.Control.AsyncPrimitives.MakeAsync<global::Microsoft.FSharp.Core.Unit>(new global::WelsaRen.WebRTC.BindSend(computation, binder));
      }
    }

    /// <summary>
    /// Links signing to sending: only when the SignedMessage workflow completes is its result
    /// passed to SendSignedPeerMsg, so nothing reaches SendMsg unless signing succeeded.
    /// </summary>
    [global::System.Serializable]
    internal sealed class BindSigned : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Control.AsyncActivation<global::Microsoft.FSharp.Core.Unit>, global::Microsoft.FSharp.Control.AsyncReturn> {
      [global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
      public global::Microsoft.FSharp.Control.FSharpAsync<global::Shared.Security.SignedMessage<global::WelsaRen.WebRTC.PeerMsg>> computation;
      [global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
      public global::Microsoft.FSharp.Core.FSharpFunc<global::Shared.Security.SignedMessage<global::WelsaRen.WebRTC.PeerMsg>, global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit>> binder;
      [global::System.Diagnostics.DebuggerNonUserCode]
      internal BindSigned(global::Microsoft.FSharp.Control.FSharpAsync<global::Shared.Security.SignedMessage<global::WelsaRen.WebRTC.PeerMsg>> computation, global::Microsoft.FSharp.Core.FSharpFunc<global::Shared.Security.SignedMessage<global::WelsaRen.WebRTC.PeerMsg>, global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit>> binder) {
        this.computation = computation;
        this.binder = binder;
      }

      public override global::Microsoft.FSharp.Control.AsyncReturn Invoke(global::Microsoft.FSharp.Control.AsyncActivation<global::Microsoft.FSharp.Core.Unit> ctxt) {
        return global::Microsoft.FSharp.Control.AsyncPrimitives.Bind<global::Microsoft.FSharp.Core.Unit, global::Shared.Security.SignedMessage<global::WelsaRen.WebRTC.PeerMsg>>(ctxt, computation, binder);
      }
    }

    /// <summary>
    /// Composes the text path as sign, then send. SignMessage is wrapped in Delay, so its JSON
    /// encoding and hashing run only when this workflow runs; an exception from them is raised
    /// inside the async workflow, where an enclosing TryWith can catch it, not while the workflow
    /// is being built.
    /// </summary>
    [global::System.Serializable]
    internal sealed class SignAndSend : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit>> {
      public global::WelsaRen.WebRTC.RTCDataChannelBase @this;
      public byte[] privateKey;
      public global::WelsaRen.WebRTC.PeerMsg msg;
      [global::System.Diagnostics.DebuggerNonUserCode]
      internal SignAndSend(global::WelsaRen.WebRTC.RTCDataChannelBase @this, byte[] privateKey, global::WelsaRen.WebRTC.PeerMsg msg) {
        this.@this = @this;
        this.privateKey = privateKey;
        this.msg = msg;
      }

      public override global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit> Invoke(global::Microsoft.FSharp.Core.Unit unitVar) {
        global::Microsoft.FSharp.Control.FSharpAsync<global::Shared.Security.SignedMessage<global::WelsaRen.WebRTC.PeerMsg>> computation = global::Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<global::Shared.Security.SignedMessage<global::WelsaRen.WebRTC.PeerMsg>>(new global::WelsaRen.WebRTC.SignMessage(privateKey, msg));
        global::Microsoft.FSharp.Core.FSharpFunc<global::Shared.Security.SignedMessage<global::WelsaRen.WebRTC.PeerMsg>, global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit>> binder = new global::WelsaRen.WebRTC.SendSignedPeerMsg(@this);
        return global::Microsoft.FSharp.Control.AsyncPrimitives.MakeAsync<global::Microsoft.FSharp.Core.Unit>(new global::WelsaRen.WebRTC.BindSigned(computation, binder));
      }
    }

    /// <summary>
    /// Exception filter for the text path. TryWith treats Some as handled and None as rethrow, and
    /// this filter returns Some for every exception, so all failures continue with PrintSendError's
    /// workflow instead of propagating.
    /// </summary>
    [global::System.Serializable]
    internal sealed class HandleSendError : global::Microsoft.FSharp.Core.FSharpFunc<global::System.Exception, global::Microsoft.FSharp.Core.FSharpOption<global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit>>> {
      [global::System.Diagnostics.DebuggerNonUserCode]
      internal HandleSendError() {
      }

      public override global::Microsoft.FSharp.Core.FSharpOption<global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit>> Invoke(global::System.Exception exn) {
        return global::Microsoft.FSharp.Core.FSharpOption<global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit>>.Some(global::WelsaRen.WebRTC.PrintSendError(exn));
      }

      internal static readonly global::WelsaRen.WebRTC.HandleSendError Instance = new global::WelsaRen.WebRTC.HandleSendError();
    }

    /// <summary>
    /// Runs computation under a try/with whose handler is HandleSendError; because that handler
    /// accepts every exception, the resulting workflow completes with unit even when signing or
    /// sending throws.
    /// </summary>
    [global::System.Serializable]
    internal sealed class TryWithSend : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Control.AsyncActivation<global::Microsoft.FSharp.Core.Unit>, global::Microsoft.FSharp.Control.AsyncReturn> {
      [global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
      public global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit> computation;
      [global::System.Diagnostics.DebuggerNonUserCode]
      internal TryWithSend(global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit> computation) {
        this.computation = computation;
      }

      public override global::Microsoft.FSharp.Control.AsyncReturn Invoke(global::Microsoft.FSharp.Control.AsyncActivation<global::Microsoft.FSharp.Core.Unit> ctxt) {
        return global::Microsoft.FSharp.Control.AsyncPrimitives.TryWith<global::Microsoft.FSharp.Core.Unit>(ctxt, computation, global::WelsaRen.WebRTC.HandleSendError.Instance);
      }
    }

    /// <summary>
    /// Entry point of the text path: delays SignAndSend and wraps it in TryWithSend. A caller
    /// awaiting it sees unit whether the send succeeded or failed; failures show up only as console
    /// output from PrintSendError. Because of the Delay, each run of the returned workflow signs
    /// and sends again, building a fresh SignedMessage.
    /// </summary>
    [global::System.Serializable]
    internal sealed class SafeSignAndSend : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit>> {
      public global::WelsaRen.WebRTC.RTCDataChannelBase @this;
      public byte[] privateKey;
      public global::WelsaRen.WebRTC.PeerMsg msg;
      [global::System.Diagnostics.DebuggerNonUserCode]
      internal SafeSignAndSend(global::WelsaRen.WebRTC.RTCDataChannelBase @this, byte[] privateKey, global::WelsaRen.WebRTC.PeerMsg msg) {
        this.@this = @this;
        this.privateKey = privateKey;
        this.msg = msg;
      }

      public override global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit> Invoke(global::Microsoft.FSharp.Core.Unit unitVar) {
        global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit> computation = global::Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<global::Microsoft.FSharp.Core.Unit>(new global::WelsaRen.WebRTC.SignAndSend(@this, privateKey, msg));
        return global::Microsoft.FSharp.Control.AsyncPrimitives.MakeAsync<global::Microsoft.FSharp.Core.Unit>(new global::WelsaRen.WebRTC.TryWithSend(computation));
      }
    }

    /// <summary>
    /// Completes at once with unit; AfterBinarySend returns this shared Instance once the bytes
    /// have been sent.
    /// </summary>
    [global::System.Serializable]
    internal sealed class BinarySendDone : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Control.AsyncActivation<global::Microsoft.FSharp.Core.Unit>, global::Microsoft.FSharp.Control.AsyncReturn> {
      [global::System.Diagnostics.DebuggerNonUserCode]
      internal BinarySendDone() {
      }

      public override global::Microsoft.FSharp.Control.AsyncReturn Invoke(global::Microsoft.FSharp.Control.AsyncActivation<global::Microsoft.FSharp.Core.Unit> ctxt) {
        return global::Microsoft.FSharp.Control.AsyncActivation<global::Microsoft.FSharp.Core.Unit>.Success(ctxt, (global::Microsoft.FSharp.Core.Unit)null);
      }

      internal static readonly global::WelsaRen.WebRTC.BinarySendDone Instance = new global::WelsaRen.WebRTC.BinarySendDone();
    }

    /// <summary>
    /// Continuation of the binary send: it ignores the unit from SendAsync and ends the workflow
    /// with unit.
    /// </summary>
    [global::System.Serializable]
    internal sealed class AfterBinarySend : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit>> {
      [global::System.Diagnostics.DebuggerNonUserCode]
      internal AfterBinarySend() {
      }

      public override global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit> Invoke(global::Microsoft.FSharp.Core.Unit unitVar) {
        return global::Microsoft.FSharp.Control.AsyncPrimitives.MakeAsync<global::Microsoft.FSharp.Core.Unit>(global::WelsaRen.WebRTC.BinarySendDone.Instance);
      }

      internal static readonly global::WelsaRen.WebRTC.AfterBinarySend Instance = new global::WelsaRen.WebRTC.AfterBinarySend();
    }

    [global::System.Serializable]
    internal sealed partial class AwaitBinarySend : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Control.AsyncActivation<global::Microsoft.FSharp.Core.Unit>, global::Microsoft.FSharp.Control.AsyncReturn> {
      /// <summary>
      /// The SendAsync workflow for the bytes; binder runs only if it completes without an
      /// exception.
      /// </summary>
      [global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
      public global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit> computation;
      [global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
      public global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit>> binder;
      [global::System.Diagnostics.DebuggerNonUserCode]
      internal AwaitBinarySend(global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit> computation, global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit>> binder) {
        this.computation = computation;
        this.binder = binder;
      }

      /// <summary>
      /// Bind passes the caller's activation through, so an exception from SendAsync skips binder
      /// and propagates to whatever awaits this workflow.
      /// </summary>
      public override global::Microsoft.FSharp.Control.AsyncReturn Invoke(global::Microsoft.FSharp.Control.AsyncActivation<global::Microsoft.FSharp.Core.Unit> ctxt) {
        return global::Microsoft.FSharp.Control.AsyncPrimitives.Bind<global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Core.Unit>(ctxt, computation, binder);
      }
    }

    /// <summary>
    /// The inner step of SendPeerBinary: sends the bytes, then completes with unit.
    /// </summary>
    [global::System.Serializable]
    internal sealed class SendBinary : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit>> {
      /// <summary>
      /// The channel whose SendAsync transmits the bytes.
      /// </summary>
      public global::WelsaRen.WebRTC.RTCDataChannelBase @this;
      /// <summary>
      /// ReadOnlyMemory is a view over an existing buffer, not a copy, so the caller's buffer must
      /// stay unchanged until the send has run.
      /// </summary>
      public global::System.ReadOnlyMemory<byte> binary;
      [global::System.Diagnostics.DebuggerNonUserCode]
      internal SendBinary(global::WelsaRen.WebRTC.RTCDataChannelBase @this, global::System.ReadOnlyMemory<byte> binary) {
        this.@this = @this;
        this.binary = binary;
      }

      public override global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit> Invoke(global::Microsoft.FSharp.Core.Unit unitVar) {
        // SendAsync is called each time Invoke runs, so when this function is used through Delay,
        // every run of the delayed workflow starts a new send.
        global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit> computation = @this.SendAsync(binary);
        return global::Microsoft.FSharp.Control.AsyncPrimitives.MakeAsync<global::Microsoft.FSharp.Core.Unit>(new global::WelsaRen.WebRTC.AwaitBinarySend(computation, global::WelsaRen.WebRTC.AfterBinarySend.Instance));
      }
    }

    /// <summary>
    /// A failed binary send is printed with its length and bytes, then raised to the caller.
    /// </summary>
    [global::System.Serializable]
    internal sealed class ReportBinarySendError : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.FSharpChoice<global::Microsoft.FSharp.Core.Unit, global::System.Exception>, global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit>> {
      /// <summary>
      /// The bytes are kept only so the error line can show their length and contents.
      /// </summary>
      public global::System.ReadOnlyMemory<byte> binary;
      [global::System.Diagnostics.DebuggerNonUserCode]
      internal ReportBinarySendError(global::System.ReadOnlyMemory<byte> binary) {
        this.binary = binary;
      }

      public override global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit> Invoke(global::Microsoft.FSharp.Core.FSharpChoice<global::Microsoft.FSharp.Core.Unit, global::System.Exception> res) {
        if (res is global::Microsoft.FSharp.Core.FSharpChoice<global::Microsoft.FSharp.Core.Unit, global::System.Exception>.Choice2Of2 error) {
          // The length is printed with %i, and %A prints the bytes and the exception in F#
          // structured form; for a three-byte payload the line begins with "Error sending: 3".
          global::Microsoft.FSharp.Core.PrintfModule.PrintFormatLineToTextWriter<global::Microsoft.FSharp.Core.FSharpFunc<int, global::Microsoft.FSharp.Core.FSharpFunc<global::System.ReadOnlyMemory<byte>, global::Microsoft.FSharp.Core.FSharpFunc<global::System.Exception, global::Microsoft.FSharp.Core.Unit>>>>(global::System.Console.Out, new global::Microsoft.FSharp.Core.PrintfFormat<global::Microsoft.FSharp.Core.FSharpFunc<int, global::Microsoft.FSharp.Core.FSharpFunc<global::System.ReadOnlyMemory<byte>, global::Microsoft.FSharp.Core.FSharpFunc<global::System.Exception, global::Microsoft.FSharp.Core.Unit>>>, global::System.IO.TextWriter, global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Core.Unit>("Error sending: %i %A %A")).Invoke(binary.Length).Invoke(binary).Invoke(error.Item);
          // After printing, the exception is thrown again, so unlike the text path a failed binary
          // send reaches the caller.
          throw error.Item;
        }
        // A success reply prints nothing and completes with unit.
        return global::Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
      }
    }

    /// <summary>
    /// The outer step of SendPeerBinary: queues the send on the processor and waits for it.
    /// </summary>
    [global::System.Serializable]
    internal sealed class RunBinaryOnProcessor : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit>> {
      /// <summary>
      /// The channel whose processor queues the send.
      /// </summary>
      public global::WelsaRen.WebRTC.RTCDataChannelBase @this;
      public global::System.ReadOnlyMemory<byte> binary;
      /// <summary>
      /// The workflow posted to the processor; binary is stored separately only so
      /// ReportBinarySendError can print it.
      /// </summary>
      public global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit> sendBinary;
      [global::System.Diagnostics.DebuggerNonUserCode]
      internal RunBinaryOnProcessor(global::WelsaRen.WebRTC.RTCDataChannelBase @this, global::System.ReadOnlyMemory<byte> binary, global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit> sendBinary) {
        this.@this = @this;
        this.binary = binary;
        this.sendBinary = sendBinary;
      }

      public override global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit> Invoke(global::Microsoft.FSharp.Core.Unit unitVar) {
        // As in RunOnProcessor, no timeout is given, so the caller waits until the processor
        // replies.
        global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.FSharpChoice<global::Microsoft.FSharp.Core.Unit, global::System.Exception>> computation = @this.processor.PostAndAsyncReply<global::Microsoft.FSharp.Core.FSharpChoice<global::Microsoft.FSharp.Core.Unit, global::System.Exception>>(new global::WelsaRen.WebRTC.RequestWithOp(sendBinary), (global::Microsoft.FSharp.Core.FSharpOption<int>)null);
        // ReportBinarySendError takes the place of RaiseOnError here, so a failure is printed
        // together with the payload before it is raised in the caller.
        return global::Microsoft.FSharp.Control.AsyncPrimitives.MakeAsync<global::Microsoft.FSharp.Core.Unit>(new global::WelsaRen.WebRTC.BindReply(computation, new global::WelsaRen.WebRTC.ReportBinarySendError(binary)));
      }
    }

    /// <summary>
    /// Error printer of SendPeerMsg: a failed sign or send is printed and goes no further.
    /// </summary>
    internal static global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit> PrintSendError(global::System.Exception exn) {
      // Writes one line to Console.Out, with the exception formatted by %A.
      global::Microsoft.FSharp.Core.PrintfModule.PrintFormatLineToTextWriter<global::Microsoft.FSharp.Core.FSharpFunc<global::System.Exception, global::Microsoft.FSharp.Core.Unit>>(global::System.Console.Out, new global::Microsoft.FSharp.Core.PrintfFormat<global::Microsoft.FSharp.Core.FSharpFunc<global::System.Exception, global::Microsoft.FSharp.Core.Unit>, global::System.IO.TextWriter, global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Core.Unit, global::System.Exception>("Error sending the message: %A")).Invoke(exn);
      // Returns the empty workflow, so the TryWith that called HandleSendError completes with unit
      // and the failed send stops here.
      return global::Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
    }
  }
}
