/*
 * Builds the async steps that sign a peer message and send it over a data channel, plus a step
 * that runs an async operation on the channel's processor mailbox. Each class is one closure: the
 * Await classes bind a first computation to a binder, and small stateless singletons finish with a
 * unit result. The send path starts at SafeSignAndSend, which wraps SignAndSend in a try-with.
 * SignAndSend runs SignMessage, which encodes the message to JSON, hashes it with MD5, signs it
 * with Ed25519 and attaches a base64 signature, then runs SendSignedMessage, which encodes the
 * envelope and calls SendMsg. RunOnProcessor posts an operation to the processor and rethrows any
 * exception returned in the reply.
 */
using Fable.SignalR;
using Microsoft.FSharp.Control;
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Microsoft.FSharp.Core;
using Thoth.Json.Net;
using static Shared.Security;

namespace WelsaRen;

using static ExtraTopLevelOperators;

public static partial class WebRTC
{
    /// <summary>
    /// Message builder passed to PostAndAsyncReply: the mailbox supplies a reply channel, and
    /// Invoke pairs it with the stored operation. The processor can then run op and answer on that
    /// channel, with the reply type allowing either unit or an exception.
    /// </summary>
    [Serializable]
    internal sealed class ProcessorRequest : FSharpFunc<FSharpAsyncReplyChannel<FSharpChoice<Unit,Exception>>, Tuple<FSharpAsyncReplyChannel<FSharpChoice<Unit,Exception>>,FSharpAsync<Unit>>>
    {
        /// <summary>
        /// Operation to run; it is not started here, only handed to the processor.
        /// </summary>
        public FSharpAsync<Microsoft.FSharp.Core.Unit> op;
        [DebuggerNonUserCode]
        internal ProcessorRequest(FSharpAsync<Unit> op) =>
            this.op = op;
        public override Tuple<FSharpAsyncReplyChannel<FSharpChoice<Unit, Exception>>, FSharpAsync<Unit>> Invoke(FSharpAsyncReplyChannel<FSharpChoice<Unit, Exception>> reply) =>
            Tuple.Create(reply, op);
    }

    /// <summary>
    /// Completion step that ends an async with unit; F# unit is null in C#, hence (Unit)null. It
    /// holds no state, so one shared instance serves every use.
    /// </summary>
    [Serializable]
    internal sealed class ProcessorDone : FSharpFunc<AsyncActivation<Microsoft.FSharp.Core.Unit>, AsyncReturn>
    {
        [DebuggerNonUserCode]
        internal ProcessorDone() {
        }

        public override AsyncReturn Invoke(AsyncActivation<Microsoft.FSharp.Core.Unit> ctxt) =>
            AsyncActivation<Unit>.Success(ctxt, (Unit)null);

        internal static readonly ProcessorDone Instance = new WebRTC.ProcessorDone();
    }

    [Serializable]
    internal sealed class RethrowFailure : FSharpFunc<FSharpChoice<Unit,Exception>, FSharpAsync<Unit>>
    {
        [DebuggerNonUserCode]
        internal RethrowFailure() {
        }

        /// <summary>
        /// Turns the processor's reply back into async control flow: Choice1Of2 yields the
        /// builder's Zero, an async that completes with unit, while Choice2Of2 throws its exception
        /// inside the awaiting async so it surfaces where RunOnProcessor's result is awaited.
        /// </summary>
        public override FSharpAsync<Unit> Invoke(FSharpChoice<Unit, Exception> res) {
            FSharpChoice<Microsoft.FSharp.Core.Unit,System.Exception>.Choice2Of2 fsharpChoice2Of2 = res as FSharpChoice<Unit, Exception>.Choice2Of2;
            // A failed cast means the reply is Choice1Of2, the success case.
            if (fsharpChoice2Of2 == null)
                return global::Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
            System.Exception exception = fsharpChoice2Of2.Item;
            throw exception;
        }

        internal static readonly RethrowFailure Instance = new WebRTC.RethrowFailure();
    }

    /// <summary>
    /// Continuation step for RunOnProcessor: Bind runs computation (the pending reply) and feeds
    /// its result to binder; an exception in either goes to the activation's exception path.
    /// </summary>
    [Serializable]
    internal sealed class AwaitProcessorReply : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpAsync<FSharpChoice<Unit, Exception>> computation;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpFunc<FSharpChoice<Unit, Exception>, FSharpAsync<Unit>> binder;

        [DebuggerNonUserCode]
        internal AwaitProcessorReply(FSharpAsync<FSharpChoice<Unit, Exception>> computation, FSharpFunc<FSharpChoice<Unit, Exception>, FSharpAsync<Unit>> binder) {
            this.computation = computation;
            this.binder = binder;
        }

        public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt) =>
            Microsoft.FSharp.Control.AsyncPrimitives.Bind<Unit, FSharpChoice<Unit, Exception>>(ctxt, computation, binder);
    }

    [Serializable]
    internal sealed class RunOnProcessor : FSharpFunc<Microsoft.FSharp.Core.Unit, FSharpAsync<Unit>>
    {
        public RTCDataChannelBase @this;
        public FSharpAsync<Unit> op;

        public override FSharpAsync<Unit> Invoke(Unit unitVar) {
            // PostAndAsyncReply sends the request and yields an async that completes when the
            // processor replies; the null argument is None for the optional timeout.
            FSharpAsync<FSharpChoice<Unit, Exception>> fsharpAsync = this.@this.processor.PostAndAsyncReply<FSharpChoice<Unit, Exception>>(new WebRTC.ProcessorRequest(this.op), null);
            // Binding to RethrowFailure converts a Choice2Of2 reply into a thrown exception rather
            // than a returned value, so callers see either unit or an exception.
            FSharpFunc<FSharpChoice<Unit, Exception>, FSharpAsync<Unit>> next = WebRTC.RethrowFailure.Instance;
            return AsyncPrimitives.MakeAsync<Unit>(new WebRTC.AwaitProcessorReply(fsharpAsync, next));
        }
    }

    /// <summary>
    /// Final step of signing: completes the activation with the prepared SignedMessage.
    /// </summary>
    [Serializable]
    internal sealed class ReturnSignedMessage : FSharpFunc<AsyncActivation<SignedMessage<PeerMsg>>, AsyncReturn>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public SignedMessage<PeerMsg> value;

        [DebuggerNonUserCode]
        internal ReturnSignedMessage(SignedMessage<PeerMsg> value) {
            this.value = value;
        }

        public override AsyncReturn Invoke(AsyncActivation<SignedMessage<PeerMsg>> ctxt) {
            return AsyncActivation<SignedMessage<PeerMsg>>.Success(ctxt, this.value);
        }
    }

    /// <summary>
    /// Binder run after signing finishes; it pairs the original message with the signature bytes,
    /// converted by ToURIBase64 to a string so they fit the JSON payload.
    /// </summary>
    [Serializable]
    internal sealed class WrapSignature : FSharpFunc<byte[], FSharpAsync<SignedMessage<PeerMsg>>>
    {
        public PeerMsg msg;

        [DebuggerNonUserCode]
        internal WrapSignature(PeerMsg msg) {
            this.msg = msg;
        }

        public override FSharpAsync<SignedMessage<PeerMsg>> Invoke(byte[] mySignature) {
            var signedMessage = new SignedMessage<PeerMsg>(this.msg, ToURIBase64(mySignature));
            return AsyncPrimitives.MakeAsync<SignedMessage<PeerMsg>>(new WebRTC.ReturnSignedMessage(signedMessage));
        }
    }

    /// <summary>
    /// Bind step that waits for the Ed25519 signature and passes its bytes to WrapSignature.
    /// </summary>
    [Serializable]
    internal sealed class AwaitSignature : FSharpFunc<AsyncActivation<SignedMessage<PeerMsg>>, AsyncReturn>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpAsync<byte[]> computation;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpFunc<byte[], FSharpAsync<SignedMessage<PeerMsg>>> binder;

        [DebuggerNonUserCode]
        internal AwaitSignature(FSharpAsync<byte[]> computation, FSharpFunc<byte[], FSharpAsync<SignedMessage<PeerMsg>>> binder) {
            this.computation = computation;
            this.binder = binder;
        }

        public override AsyncReturn Invoke(AsyncActivation<SignedMessage<PeerMsg>> ctxt) =>
            Microsoft.FSharp.Control.AsyncPrimitives.Bind<SignedMessage<PeerMsg>, byte[]>(ctxt, computation, binder);
    }

    [Serializable]
    internal sealed class SignMessage : FSharpFunc<Microsoft.FSharp.Core.Unit, FSharpAsync<SignedMessage<PeerMsg>>>
    {
        /// <summary>
        /// Key bytes for Ed25519 signing, held by the closure until Invoke runs.
        /// </summary>
        public byte[] privateKey;
        public PeerMsg msg;

        [DebuggerNonUserCode]
        internal SignMessage(byte[] privateKey, PeerMsg msg) {
            this.privateKey = privateKey;
            this.msg = msg;
        }

        public override FSharpAsync<SignedMessage<PeerMsg>> Invoke(Unit unitVar) {
            
            // The signature covers this exact JSON text: the indentation of 4 and the Config.extra
            // coders decide the bytes that are hashed, so changing either changes the hash and
            // therefore the signature. Only the bare message is encoded here, because the
            // signature does not exist yet; the signed envelope is encoded later in
            // SendSignedMessage.
            var json = Encode.Auto.toString<PeerMsg>(4, msg, null, FSharpOption<ExtraCoders>.Some(Config.extra), null);
            // The MD5 digest, not the JSON itself, is what Ed25519 signs.
            var hash = DependenciesImplementation.md5.Hash(json);
            // Signing is asynchronous, and this is the only place privateKey is used.
            FSharpAsync<byte[]> fsharpAsync = DependenciesImplementation.ed25519.Sign(hash, privateKey);
            FSharpFunc<byte[], FSharpAsync<SignedMessage<PeerMsg>>> binder = new WebRTC.WrapSignature(this.msg);
            return AsyncPrimitives.MakeAsync<SignedMessage<PeerMsg>>(new WebRTC.AwaitSignature(fsharpAsync, binder));
        }
    }

    /// <summary>
    /// Ends the send path with unit once SendMsg has completed.
    /// </summary>
    [Serializable]
    internal sealed class SendDone : FSharpFunc<AsyncActivation<Microsoft.FSharp.Core.Unit>, AsyncReturn>
    {
        [DebuggerNonUserCode]
        internal SendDone() {
        }

        public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt) =>
            AsyncActivation<Unit>.Success(ctxt, (Unit)null);

        internal static readonly SendDone Instance = new WebRTC.SendDone();
    }

    /// <summary>
    /// Binder after SendMsg; it ignores the unit result and returns an async that finishes at once
    /// via SendDone.
    /// </summary>
    [Serializable]
    internal sealed class AfterSend : FSharpFunc<Unit, FSharpAsync<Microsoft.FSharp.Core.Unit>>
    {
        [DebuggerNonUserCode]
        internal AfterSend() {
        }

        public override FSharpAsync<Unit> Invoke(Unit unitVar) =>
            AsyncPrimitives.MakeAsync<Unit>(WebRTC.SendDone.Instance);

        internal static readonly AfterSend Instance = new WebRTC.AfterSend();
    }

    /// <summary>
    /// Bind step that waits for SendMsg's async and then runs AfterSend, so the send path completes
    /// only after SendMsg does.
    /// </summary>
    [Serializable]
    internal sealed class AwaitSend : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpAsync<Unit> computation;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpFunc<Unit, FSharpAsync<Unit>> binder;

        [DebuggerNonUserCode]
        internal AwaitSend(FSharpAsync<Unit> computation, FSharpFunc<Unit, FSharpAsync<Unit>> binder) {
            this.computation = computation;
            this.binder = binder;
        }

        public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt) =>
            Microsoft.FSharp.Control.AsyncPrimitives.Bind<Unit, Unit>(ctxt, computation, binder);
    }

    [Serializable]
    internal sealed class SendSignedMessage : FSharpFunc<SignedMessage<PeerMsg>, FSharpAsync<Unit>> {
        public RTCDataChannelBase @this;

        public override FSharpAsync<Unit> Invoke(SignedMessage<PeerMsg> signedMessage) {
            
            // The whole envelope, message plus signature, is encoded with the same indentation and
            // coders as the signed payload, giving the text sent over the channel.
            string json = Encode.Auto.toString<SignedMessage<PeerMsg>>(4, signedMessage, null, FSharpOption<ExtraCoders>.Some(Config.extra), null);
            // SendMsg receives the finished JSON string; AwaitSend then awaits its async.
            FSharpAsync<Unit> fsharpAsync = this.@this.SendMsg(json);
            FSharpFunc<Unit, FSharpAsync<Unit>> next = WebRTC.AfterSend.Instance;
            return AsyncPrimitives.MakeAsync<Unit>(new WebRTC.AwaitSend(fsharpAsync, next));
        }
    }

    /// <summary>
    /// Bind step linking the two halves of the send path: signing produces the SignedMessage, which
    /// binder then sends.
    /// </summary>
    [Serializable]
    internal sealed class AwaitSignedMessage : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpAsync<SignedMessage<PeerMsg>> computation;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpFunc<SignedMessage<PeerMsg>, FSharpAsync<Unit>> binder;

        [DebuggerNonUserCode]
        internal AwaitSignedMessage(FSharpAsync<SignedMessage<PeerMsg>> computation, FSharpFunc<SignedMessage<PeerMsg>, FSharpAsync<Unit>> binder) {
            this.computation = computation;
            this.binder = binder;
        }

        public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt) =>
            Microsoft.FSharp.Control.AsyncPrimitives.Bind<Unit, SignedMessage<PeerMsg>>(ctxt, computation, binder);
    }

    [Serializable]
    internal sealed class SignAndSend : FSharpFunc<Microsoft.FSharp.Core.Unit, FSharpAsync<Unit>>
    {
        public RTCDataChannelBase @this;
        public byte[] privateKey;
        public PeerMsg msg;

        public override FSharpAsync<Unit> Invoke(Unit unitVar) {
            // Delay defers SignMessage until this async runs. Encoding and hashing therefore
            // happen only when the send starts, and any exception they throw is raised inside the
            // async rather than while it is being built.
            FSharpAsync<SignedMessage<PeerMsg>> fsharpAsync = global::Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<SignedMessage<PeerMsg>>((FSharpFunc<Unit, FSharpAsync<SignedMessage<PeerMsg>>>)new WebRTC.SignMessage(this.privateKey, this.msg));
            FSharpFunc<SignedMessage<PeerMsg>, FSharpAsync<Unit>> binder = new WebRTC.SendSignedMessage(this.@this);
            return AsyncPrimitives.MakeAsync<Unit>(new WebRTC.AwaitSignedMessage(fsharpAsync, binder));
        }
    }

    [Serializable]
    internal sealed class HandleSendError : FSharpFunc<Exception, FSharpOption<FSharpAsync<Unit>>>
    {
        [DebuggerNonUserCode]
        internal HandleSendError() {
        }

        /// <summary>
        /// Handler for TryWith: returning Some means every exception is handled, and the async from
        /// dih replaces the failed send as the result; returning None would let the exception
        /// propagate.
        /// </summary>
        public override FSharpOption<FSharpAsync<Unit>> Invoke(Exception exn) =>
            new FSharpOption<FSharpAsync<Unit>>(WebRTC.dih(exn));

        internal static readonly HandleSendError Instance = new WebRTC.HandleSendError();
    }

    [Serializable]
    internal sealed class TrySignAndSend : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpAsync<Unit> computation;

        [DebuggerNonUserCode]
        internal TrySignAndSend(FSharpAsync<Unit> computation) {
            this.computation = computation;
        }

        /// <summary>
        /// TryWith runs computation and routes any exception it raises, whether from encoding,
        /// hashing, signing or sending, to HandleSendError instead of propagating it to the caller.
        /// </summary>
        public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt) =>
            AsyncPrimitives.TryWith<Unit>(ctxt, computation, WebRTC.HandleSendError.Instance);
    }

    [Serializable]
    internal sealed class SafeSignAndSend : FSharpFunc<Microsoft.FSharp.Core.Unit, FSharpAsync<Unit>>
    {
        public RTCDataChannelBase @this;
        public byte[] privateKey;
        public PeerMsg msg;

        public override FSharpAsync<Unit> Invoke(Unit unitVar) {
            // Delay matters here too: SignAndSend.Invoke runs only inside the try-with, so even
            // errors raised while it builds its steps reach HandleSendError.
            FSharpAsync<Unit> fsharpAsync = global::Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>((FSharpFunc<Unit, FSharpAsync<Unit>>)new WebRTC.SignAndSend(this.@this, this.privateKey, this.msg));
            return AsyncPrimitives.MakeAsync<Unit>(new WebRTC.TrySignAndSend(fsharpAsync));
        }
    }

    /// <summary>
    /// Completes with unit; it is stateless, so one shared instance serves every use.
    /// </summary>
    [Serializable]
    internal sealed class SafeSendDone : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
    {
        [DebuggerNonUserCode]
        internal SafeSendDone() {
        }

        public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt) =>
            AsyncActivation<Unit>.Success(ctxt, (Unit)null);

        internal static readonly SafeSendDone Instance = new WebRTC.SafeSendDone();
    }

    /// <summary>
    /// Binder that ignores its unit input and returns an async that finishes at once through
    /// SafeSendDone.
    /// </summary>
    [Serializable]
    internal sealed class AfterSafeSend : FSharpFunc<Unit, FSharpAsync<Unit>>
    {
        [DebuggerNonUserCode]
        internal AfterSafeSend() {
        }
        public override FSharpAsync<Unit> Invoke(Unit unitVar) =>
            AsyncPrimitives.MakeAsync<Unit>(WebRTC.SafeSendDone.Instance);

        internal static readonly AfterSafeSend Instance = new WebRTC.AfterSafeSend();
    }

    [Serializable]
    internal sealed partial class AwaitSafeSend : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
    {
        /// <summary>
        /// Computation awaited first; its unit result is handed to binder.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpAsync<Unit> computation;
        /// <summary>
        /// Continuation producing the async that finishes this step.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpFunc<Unit, FSharpAsync<Unit>> binder;

        [DebuggerNonUserCode]
        internal AwaitSafeSend(FSharpAsync<Unit> computation, FSharpFunc<Unit, FSharpAsync<Unit>> binder) {
            this.computation = computation;
            this.binder = binder;
        }
    }
    }
