/*
 * Adapts a SIPSorcery RTCPeerConnection to the WebRTC.IRTCPeerConnection interface and builds,
 * from F# closure classes, an async loop that runs queued connection work one request at a time.
 * MailboxLoop starts an endless While loop. Each pass receives a pair of reply channel and
 * computation, runs the computation under FSharpAsync.Catch and Config.timeoutAsync, and replies
 * with a Choice of unit or exception. An exception that still escapes a pass is printed by dfn,
 * and the loop continues with the next request. The handler classes at the end forward SIPSorcery
 * events (ICE gathering, connection state, incoming data channels, ICE candidates) to the
 * wrapper's F# callbacks.
 */
namespace WelsaRen
{
    using System;
    using SIPSorcery.Net;
    using System.Linq;
    using System.Threading;
    using Microsoft.FSharp.Core;
    using Microsoft.FSharp.Control;

    public static partial class WebRTCImplementation
    {
        /// <summary> This class wraps an RTCPeerConnection instance from the SIPSorcery library.
        /// </summary>
        public partial class DRTCPeerConnection : WebRTC.IRTCPeerConnection
        {
            /// <summary>
            /// Maps SIPSorcery's signaling state onto the WebRTC enum one to one for the five
            /// negotiation states; every other value, SIPSorcery's closed state included, becomes
            /// Closed.
            /// </summary>
            WebRTC.RTCSignalingState WebRTC.IRTCPeerConnection.SignalingState
            {
                get
                {
                    // Volatile.Read gives a fresh read of the initialized counter even when
                    // another thread ran construction; any value below 1 counts as not yet
                    // initialized.
                    if (Volatile.Read(ref initialized) < 1)
                    {
                        // FailInit throws, so the switch below never runs on a wrapper whose
                        // connection field may not be set yet.
                        LanguagePrimitives.IntrinsicFunctions.FailInit();
                    }

                    switch (connection.signalingState)
                    {
                        case SIPSorcery.Net.RTCSignalingState.stable:
                            return WebRTC.RTCSignalingState.Stable;
                        case SIPSorcery.Net.RTCSignalingState.have_local_offer:
                            return WebRTC.RTCSignalingState.HaveLocalOffer;
                        case SIPSorcery.Net.RTCSignalingState.have_remote_offer:
                            return WebRTC.RTCSignalingState.HaveRemoteOffer;
                        case SIPSorcery.Net.RTCSignalingState.have_local_pranswer:
                            return WebRTC.RTCSignalingState.HaveLocalPRAnswer;
                        case SIPSorcery.Net.RTCSignalingState.have_remote_pranswer:
                            return WebRTC.RTCSignalingState.HaveRemotePRAnswer;
                        // Any state without its own case lands here, so a value added to
                        // SIPSorcery's enum would also read as Closed rather than throw.
                        default:
                            return WebRTC.RTCSignalingState.Closed;
                    }
                }
            }

            /// <summary>
            /// Disposal only performs the initialization check: it throws on an uninitialized
            /// wrapper and otherwise does nothing to the underlying connection.
            /// </summary>
            void IDisposable.Dispose()
            {
                if (Volatile.Read(ref initialized) < 1)
                {
                    LanguagePrimitives.IntrinsicFunctions.FailInit();
                }
            }
        }

        /// <summary>
        /// Condition for the mailbox loop's While; since every check returns true, the loop never
        /// ends of its own accord.
        /// </summary>
        [Serializable]
        internal sealed class AlwaysTrue : FSharpFunc<Unit, bool>
        {
            [global::System.Diagnostics.DebuggerNonUserCode()]
            internal AlwaysTrue() { }

            public override bool Invoke(Unit unit)
            {
                return true;
            }

            /// <summary>
            /// One shared instance is enough because the closure holds no state; the same holds for
            /// every static Instance field in this class.
            /// </summary>
            internal static readonly WebRTCImplementation.AlwaysTrue Instance = new WebRTCImplementation.AlwaysTrue();
        }

        /// <summary>
        /// Fallback result for a request: a failure choice holding an exception with the message
        /// "Timeout", in the same success-or-exception shape the reply channel carries.
        /// </summary>
        [Serializable]
        internal sealed class TimeoutResult : FSharpFunc<Unit, FSharpChoice<Unit, Exception>>
        {
            [global::System.Diagnostics.DebuggerNonUserCode()]
            internal TimeoutResult() { }

            public override FSharpChoice<Unit, Exception> Invoke(Unit unit)
            {
                return FSharpChoice<Unit, Exception>.NewChoice2Of2(new Exception("Timeout"));
            }

            internal static readonly WebRTCImplementation.TimeoutResult Instance = new WebRTCImplementation.TimeoutResult();
        }

        /// <summary>
        /// Final step of a request: sends the outcome back on the caller's reply channel, then
        /// completes with unit so the loop can take the next message.
        /// </summary>
        [Serializable]
        internal sealed class ReplyWithResult : FSharpFunc<FSharpChoice<Unit, Exception>, FSharpAsync<Unit>>
        {
            /// <summary>
            /// Channel of the single sender waiting on this request; each received message gets its
            /// own ReplyWithResult.
            /// </summary>
            internal FSharpAsyncReplyChannel<FSharpChoice<Unit, Exception>> reply;

            [global::System.Diagnostics.DebuggerNonUserCode()]
            internal ReplyWithResult(FSharpAsyncReplyChannel<FSharpChoice<Unit, Exception>> reply)
            {
                this.reply = reply;
            }

            public override FSharpAsync<Unit> Invoke(FSharpChoice<Unit, Exception> res)
            {
                // The reply must come before the loop moves on; without it the sender waiting on
                // this channel would get no answer.
                reply.Reply(res);
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
            }
        }

        /// <summary>
        /// Sequences the timed request computation with ReplyWithResult, feeding the Choice
        /// produced by the first into the second within the activation context the async runtime
        /// supplies.
        /// </summary>
        [Serializable]
        internal sealed class BindResult : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
        {
            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            internal FSharpAsync<FSharpChoice<Unit, Exception>> computation;
            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            internal FSharpFunc<FSharpChoice<Unit, Exception>, FSharpAsync<Unit>> binder;

            [global::System.Diagnostics.DebuggerNonUserCode()]
            internal BindResult(FSharpAsync<FSharpChoice<Unit, Exception>> computation, FSharpFunc<FSharpChoice<Unit, Exception>, FSharpAsync<Unit>> binder)
            {
                this.computation = computation;
                this.binder = binder;
            }

            public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt)
            {
                return AsyncPrimitives.Bind(ctxt, this.computation, this.binder);
            }
        }

        /// <summary>
        /// Handles one dequeued message: the tuple holds the reply channel first and the
        /// computation to run second.
        /// </summary>
        [Serializable]
        internal sealed class RunRequest : FSharpFunc<Tuple<FSharpAsyncReplyChannel<FSharpChoice<Unit, Exception>>, FSharpAsync<Unit>>, FSharpAsync<Unit>>
        {
            [global::System.Diagnostics.DebuggerNonUserCode()]
            internal RunRequest() { }

            public override FSharpAsync<Unit> Invoke(Tuple<FSharpAsyncReplyChannel<FSharpChoice<Unit, Exception>>, FSharpAsync<Unit>> request)
            {
                var computation = request.Item2;
                FSharpAsyncReplyChannel<FSharpChoice<Unit, Exception>> reply = request.Item1;
                // Catch turns any exception from the computation into Choice2Of2 instead of
                // letting it escape, so errors reach the caller as a value; that result goes to
                // Config.timeoutAsync with 30000 and TimeoutResult, which shares its Choice type.
                // Example: a computation throwing InvalidOperationException replies Choice2Of2 of
                // that exception, while one finishing normally replies Choice1Of2 of unit.
                FSharpAsync<FSharpChoice<Unit, Exception>> computation1 = Config.timeoutAsync(30000, WebRTCImplementation.TimeoutResult.Instance, FSharpAsync.Catch(computation));
                FSharpFunc<FSharpChoice<Unit, Exception>, FSharpAsync<Unit>> binder = new WebRTCImplementation.ReplyWithResult(
                                                                                         reply);
                // MakeAsync only wraps the bind, so nothing runs until the loop executes the
                // returned async.
                return AsyncPrimitives.MakeAsync(new WebRTCImplementation.BindResult(computation1, binder)
                );
            }

            internal static readonly WebRTCImplementation.RunRequest Instance = new WebRTCImplementation.RunRequest();
        }

        /// <summary>
        /// Binds receiving the next message to RunRequest, so a request is processed only after it
        /// has been taken off the queue.
        /// </summary>
        [Serializable]
        internal sealed class BindRequest : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
        {
            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            internal FSharpAsync<Tuple<FSharpAsyncReplyChannel<FSharpChoice<Unit, Exception>>, FSharpAsync<Unit>>> computation;
            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            internal FSharpFunc<Tuple<FSharpAsyncReplyChannel<FSharpChoice<Unit, Exception>>, FSharpAsync<Unit>>, FSharpAsync<Unit>> binder;

            [global::System.Diagnostics.DebuggerNonUserCode()]
            internal BindRequest(FSharpAsync<Tuple<FSharpAsyncReplyChannel<FSharpChoice<Unit, Exception>>, FSharpAsync<Unit>>> computation, FSharpFunc<Tuple<FSharpAsyncReplyChannel<FSharpChoice<Unit, Exception>>, FSharpAsync<Unit>>, FSharpAsync<Unit>> binder)
            {
                this.computation = computation;
                this.binder = binder;
            }

            public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt)
            {
                return AsyncPrimitives.Bind(ctxt, this.computation, this.binder);
            }
        }

        /// <summary>
        /// Body of one loop pass before error handling: waits for the next message and hands it to
        /// RunRequest.
        /// </summary>
        [Serializable]
        internal sealed class ReceiveRequest : FSharpFunc<Unit, FSharpAsync<Unit>>
        {
            internal FSharpMailboxProcessor<Tuple<FSharpAsyncReplyChannel<FSharpChoice<Unit, Exception>>, FSharpAsync<Unit>>> inbox;

            [global::System.Diagnostics.DebuggerNonUserCode()]
            internal ReceiveRequest(FSharpMailboxProcessor<Tuple<FSharpAsyncReplyChannel<FSharpChoice<Unit, Exception>>, FSharpAsync<Unit>>> inbox)
            {
                this.inbox = inbox;
            }

            public override FSharpAsync<Unit> Invoke(Unit unit)
            {
                // A null timeout is the F# None option, so Receive waits for a message with no
                // time limit.
                FSharpAsync<Tuple<FSharpAsyncReplyChannel<FSharpChoice<Unit, Exception>>, FSharpAsync<Unit>>> computation = inbox.Receive(null);
                FSharpFunc<Tuple<FSharpAsyncReplyChannel<FSharpChoice<Unit, Exception>>, FSharpAsync<Unit>>, FSharpAsync<Unit>> binder = WebRTCImplementation.RunRequest.Instance;
                return AsyncPrimitives.MakeAsync(new WebRTCImplementation.BindRequest(computation, binder)
                );
            }
        }

        /// <summary>
        /// Exception filter for TryWith: returning Some marks every exception as handled and
        /// replaces the failed pass with dfn's print-and-continue computation.
        /// </summary>
        [Serializable]
        internal sealed class HandleLoopError : FSharpFunc<Exception, FSharpOption<FSharpAsync<Unit>>>
        {
            [global::System.Diagnostics.DebuggerNonUserCode()]
            internal HandleLoopError() { }

            public override FSharpOption<FSharpAsync<Unit>> Invoke(Exception exn)
            {
                return FSharpOption<FSharpAsync<Unit>>.Some(WebRTCImplementation.dfn(exn));
            }

            internal static readonly WebRTCImplementation.HandleLoopError Instance = new WebRTCImplementation.HandleLoopError();
        }

        /// <summary>
        /// Loop error handler of the peer connection's queue: the error is printed and the loop
        /// goes on with the next request.
        /// </summary>
        internal static FSharpAsync<Unit> dfn(Exception exn)
        {
            // Prints the exception to standard output using F#'s %A structured formatting,
            // followed by a newline.
            PrintfModule.PrintFormatLineToTextWriter<FSharpFunc<Exception, Unit>>(global::System.Console.Out, new PrintfFormat<FSharpFunc<Exception, Unit>, global::System.IO.TextWriter, Unit, Unit, Exception>("Error: %A")).Invoke(exn);
            // An empty completed async lets the enclosing While start the next pass.
            return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
        }

        /// <summary>
        /// Guards a loop pass so that exceptions escaping it, beyond those RunRequest already
        /// catches from the computation, go to HandleLoopError instead of ending the whole loop.
        /// </summary>
        [Serializable]
        internal sealed class TryReceive : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
        {
            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            internal FSharpAsync<Unit> computation;

            [global::System.Diagnostics.DebuggerNonUserCode()]
            internal TryReceive(FSharpAsync<Unit> computation)
            {
                this.computation = computation;
            }

            public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt)
            {
                return AsyncPrimitives.TryWith(ctxt, this.computation, WebRTCImplementation.HandleLoopError.Instance);
            }
        }

        /// <summary>
        /// Builds one pass of the loop: a delayed ReceiveRequest guarded by TryReceive; Delay makes
        /// each run of the pass start a fresh receive instead of reusing one built ahead of time.
        /// </summary>
        [Serializable]
        internal sealed class LoopIteration : FSharpFunc<Unit, FSharpAsync<Unit>>
        {
            internal FSharpMailboxProcessor<Tuple<FSharpAsyncReplyChannel<FSharpChoice<Unit, Exception>>, FSharpAsync<Unit>>> inbox;

            [global::System.Diagnostics.DebuggerNonUserCode()]
            internal LoopIteration(FSharpMailboxProcessor<Tuple<FSharpAsyncReplyChannel<FSharpChoice<Unit, Exception>>, FSharpAsync<Unit>>> inbox)
            {
                this.inbox = inbox;
            }

            public override FSharpAsync<Unit> Invoke(Unit unit)
            {
                FSharpAsync<Unit> computation = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(new WebRTCImplementation.ReceiveRequest(
                                                                                                   inbox));
                return AsyncPrimitives.MakeAsync(new WebRTCImplementation.TryReceive(computation)
                );
            }
        }

        /// <summary>
        /// Endless loop over passes: While checks AlwaysTrue before each pass, so passes run one
        /// after another and the next message is received only after the previous reply has been
        /// sent.
        /// </summary>
        [Serializable]
        internal sealed class LoopForever : FSharpFunc<Unit, FSharpAsync<Unit>>
        {
            internal FSharpMailboxProcessor<Tuple<FSharpAsyncReplyChannel<FSharpChoice<Unit, Exception>>, FSharpAsync<Unit>>> inbox;

            [global::System.Diagnostics.DebuggerNonUserCode()]
            internal LoopForever(FSharpMailboxProcessor<Tuple<FSharpAsyncReplyChannel<FSharpChoice<Unit, Exception>>, FSharpAsync<Unit>>> inbox)
            {
                this.inbox = inbox;
            }

            public override FSharpAsync<Unit> Invoke(Unit unit)
            {
                return ExtraTopLevelOperators.DefaultAsyncBuilder.While(WebRTCImplementation.AlwaysTrue.Instance,
                                                                        ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(new WebRTCImplementation.LoopIteration(inbox)));
            }
        }

        /// <summary>
        /// Body given to the mailbox processor; for an inbox it returns the delayed endless loop,
        /// so nothing runs until the processor starts that async.
        /// </summary>
        [Serializable]
        internal sealed class MailboxLoop : FSharpFunc<FSharpMailboxProcessor<Tuple<FSharpAsyncReplyChannel<FSharpChoice<Unit, Exception>>, FSharpAsync<Unit>>>, FSharpAsync<Unit>>
        {
            [global::System.Diagnostics.DebuggerNonUserCode()]
            internal MailboxLoop() { }

            public override FSharpAsync<Unit> Invoke(FSharpMailboxProcessor<Tuple<FSharpAsyncReplyChannel<FSharpChoice<Unit, Exception>>, FSharpAsync<Unit>>> inbox)
            {
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(new WebRTCImplementation.LoopForever(inbox));
            }

            internal static readonly WebRTCImplementation.MailboxLoop Instance = new WebRTCImplementation.MailboxLoop();
        }


        /// <summary>
        /// Event handler that resumes an ICE-gathering wait once SIPSorcery reports the gathering
        /// state as complete.
        /// </summary>
        [Serializable]
        internal sealed class IceGatheringCompleteHandler
        {
            public FSharpFunc<Unit, Unit> success;

            public IceGatheringCompleteHandler(FSharpFunc<Unit, Unit> success)
            {
                this.success = success;
            }

            internal void Invoke(SIPSorcery.Net.RTCIceGatheringState g)
            {
                // Intermediate states such as gathering are ignored; only complete triggers the
                // message and the continuation.
                bool flag = g == SIPSorcery.Net.RTCIceGatheringState.complete;
                if (flag)
                {
                    PrintfFormat<Unit, global::System.IO.TextWriter, Unit, Unit> format = new PrintfFormat<Unit, global::System.IO.TextWriter, Unit, Unit, Unit>(
                                                                                            "Ice gathered");
                    PrintfModule.PrintFormatLineToTextWriter(global::System.Console.Out, format);
                    // Resumes the waiting async with unit; the handler stays attached to the event
                    // after this call.
                    this.success.Invoke(null);
                }
            }
        }

        /// <summary>
        /// Continuation-based waiter: receives the success, exception and cancellation
        /// continuations as one tuple and calls success once ICE gathering of the wrapped
        /// connection is complete.
        /// </summary>
        [Serializable]
        internal sealed class AwaitIceGathering : FSharpFunc<Tuple<FSharpFunc<Unit, Unit>, FSharpFunc<Exception, Unit>, FSharpFunc<global::System.OperationCanceledException, Unit>>, Unit>
        {
            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public WebRTCImplementation.DRTCPeerConnection @this;

            public override Unit Invoke(Tuple<FSharpFunc<Unit, Unit>, FSharpFunc<Exception, Unit>, FSharpFunc<global::System.OperationCanceledException, Unit>> callbacks)
            {
                FSharpFunc<Unit, Unit> success = callbacks.Item1;
                FSharpFunc<Exception, Unit> failure = callbacks.Item2;
                FSharpFunc<global::System.OperationCanceledException, Unit> canceled = callbacks.Item3;
                // Checking the current state first covers gathering that has already finished;
                // relying only on the change event would then wait for an event that has already
                // fired.
                bool flag = (this.@this.connection.iceGatheringState == SIPSorcery.Net.RTCIceGatheringState.complete);
                Unit result;
                if (flag)
                {
                    result = success.Invoke(null);
                }
                else
                {
                    // Otherwise success is deferred to the state-change event, and this method
                    // returns unit at once without waiting.
                    this.@this.connection.onicegatheringstatechange +=
                            new IceGatheringCompleteHandler(
                                success
                                ).Invoke;
                    result = null;
                }

                return result;
            }
        }

        /// <summary>
        /// Forwards each SIPSorcery connection-state change to the wrapper's
        /// OnConnectionStateChange callback.
        /// </summary>
        [Serializable]
        internal sealed class ConnectionStateChangeHandler
        {
            public WebRTC.IRTCPeerConnection bThis;

            public ConnectionStateChangeHandler(WebRTC.IRTCPeerConnection bThis)
            {
                this.bThis = bThis;
            }

            internal void Invoke(SIPSorcery.Net.RTCPeerConnectionState state)
            {
                // The new state is dropped and unit (null) is passed, so listeners learn only that
                // a change happened and must read the state from the connection.
                this.bThis.OnConnectionStateChange.Invoke(null);
            }
        }

        /// <summary>
        /// State callback given to each DRTCDataChannel made for an incoming channel; it returns
        /// unit for any value.
        /// </summary>
        [Serializable]
        internal sealed class IgnoreState : FSharpFunc<object, Unit>
        {
            [global::System.Diagnostics.DebuggerNonUserCode()]
            internal IgnoreState() { }

            public override Unit Invoke(object value)
            {
                return null;
            }

            internal static readonly WebRTCImplementation.IgnoreState Instance = new WebRTCImplementation.IgnoreState();
        }

        /// <summary>
        /// Wraps each data channel that SIPSorcery reports and hands the wrapper to the
        /// OnDataChannel callback.
        /// </summary>
        [Serializable]
        internal sealed class DataChannelHandler
        {
            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public WebRTCImplementation.DRTCPeerConnection @this;
            public WebRTC.IRTCPeerConnection bThis;

            internal void Invoke(SIPSorcery.Net.RTCDataChannel dataChannel)
            {
                // The new DRTCDataChannel receives the same processor as this connection.
                this.bThis.OnDataChannel.Invoke(new WebRTCImplementation.DRTCDataChannel(
                                                    WebRTCImplementation.IgnoreState.Instance,
                                                    dataChannel, this.@this.processor));
            }
        }

        /// <summary>
        /// Converts each SIPSorcery ICE candidate into the WebRTC event type and passes it to
        /// OnIceCandidate.
        /// </summary>
        [Serializable]
        internal sealed class IceCandidateHandler
        {
            public WebRTC.IRTCPeerConnection bThis;

            public IceCandidateHandler(WebRTC.IRTCPeerConnection bThis)
            {
                this.bThis = bThis;
            }

            internal void Invoke(SIPSorcery.Net.RTCIceCandidate iceCandidate)
            {
                // The candidate string is copied as is, sdpMid is always wrapped in Some, and
                // sdpMLineIndex is widened to uint through Convert.ToUInt32, so an index of 1
                // becomes 1u.
                this.bThis.OnIceCandidate.Invoke(new WebRTC.RTCPeerConnectionIceEvent(FSharpOption<WebRTC.RTCIceCandidate>.Some(
                                                                                   new WebRTC.RTCIceCandidate(
                                                                                       iceCandidate.candidate, FSharpOption<string>.Some(iceCandidate.sdpMid),
                                                                                       FSharpOption<uint>.Some(Convert.ToUInt32(iceCandidate.sdpMLineIndex)))), null));
            }
        }

        [Serializable]
        internal sealed partial class StringCallbackClosure : FSharpFunc<string, Unit>
        {
            /// <summary>
            /// Forwards its string argument unchanged to the held callback and returns whatever
            /// unit that callback returns.
            /// </summary>
            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public FSharpFunc<string, Unit> callback;

            public override Unit Invoke(string value)
            {
                return this.callback.Invoke(value);
            }
        }
    }
}
