/*
 * Receives file chunks from a mailbox, writes each at the stream position carried in its header,
 * and flushes the stream once a byte count announced by the peer is reached. HandleBytesBody
 * creates the per-transfer refs and repeats LoopBody while running stays true. Each pass runs one
 * LoopStep under a handler that passes exceptions to receiveLoopError. A LoopStep either flushes
 * the stream and sends a "!"-prefixed JSON flush request over the data channel, or takes one
 * (reply, bytes) message from the inbox and hands it to HandleMessage, whose failures go to
 * receiveChunkError with that message's reply. The bytesWritten, flushAt and running refs are
 * shared by the closures of one transfer, so a change made while handling a message is seen by the
 * next LoopStep.
 */
namespace WelsaRen {
using System;
using System.Diagnostics;
using Microsoft.FSharp.Core;
using static WelsaRen.CoreTypes;
using static Config;
using static WelsaRen.WebRTC;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Thoth.Json.Net;

public static partial class CoreState
{
        /// <summary>
        /// Continuation that runs once the file flush has finished. It tells the peer how many
        /// bytes have been written so far, then hands on to ResetFlushCounters.
        /// </summary>
        [Serializable]
        internal sealed class SendFlushRequest : FSharpFunc<Unit, FSharpAsync<Unit>>
        {
            /// <summary>
            /// Channel the flush request goes out on once the stream flush has completed.
            /// </summary>
            public RTCDataChannelBase dataChannel;

            /// <summary>
            /// Shared counter advanced by CountBytes; its value when Invoke runs is the count
            /// reported to the peer.
            /// </summary>
            public FSharpRef<long> bytesWritten;

            /// <summary>
            /// Not read here; it is handed on to ResetFlushCounters so that the next LoopStep
            /// compares against whatever value it leaves.
            /// </summary>
            public FSharpRef<long> flushAt;

            [global::System.Diagnostics.DebuggerNonUserCode]
            internal SendFlushRequest(RTCDataChannelBase dataChannel, FSharpRef<long> bytesWritten, FSharpRef<long> flushAt)
            {
                this.dataChannel = dataChannel;
                this.bytesWritten = bytesWritten;
                this.flushAt = flushAt;
            }

            public override FSharpAsync<Unit> Invoke(Unit unitVar)
            {
                // Builds an OpRequest with PathOp.Flush, the current bytesWritten and 0, encoded
                // with four-space indentation and the extra coders from Config.extra.
                string json = Thoth.Json.Net.Encode.Auto.toString<OpRequest>(4, new OpRequest(PathOp.Flush, bytesWritten.contents, 0), (FSharpOption<CaseStrategy>)null, FSharpOption<ExtraCoders>.Some(Config.extra), (FSharpOption<bool>)null);
                // The "!" prefix is put on the JSON text before sending. ResetFlushCounters then runs only after
                // SendMsg has completed.
                FSharpAsync<Unit> send = dataChannel.SendMsg("!" + json);
                // ResetFlushCounters receives the same bytesWritten and flushAt refs. Unless it moves flushAt
                // past bytesWritten, the next LoopStep flushes again instead of receiving.
                FSharpFunc<Unit, FSharpAsync<Unit>> next = new ResetFlushCounters(bytesWritten, flushAt);
                return AsyncPrimitives.MakeAsync(new FlushBind(send, next));
            }
        }

        /// <summary>
        /// Runs computation and then passes its unit result to binder. It is used twice: flush then
        /// SendFlushRequest in LoopStep, and SendMsg then ResetFlushCounters in SendFlushRequest.
        /// If computation throws, binder never runs and the exception reaches the enclosing TryLoop
        /// handler.
        /// </summary>
        [Serializable]
        internal sealed class FlushBind : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpAsync<Unit> computation;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<Unit, FSharpAsync<Unit>> binder;

            [global::System.Diagnostics.DebuggerNonUserCode]
            internal FlushBind(FSharpAsync<Unit> computation, FSharpFunc<Unit, FSharpAsync<Unit>> binder)
            {
                this.computation = computation;
                this.binder = binder;
            }

            public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt)
            {
                return AsyncPrimitives.Bind(ctxt, computation, binder);
            }
        }

        /// <summary>
        /// Runs only after a chunk's data has been written. It adds the payload length, which is
        /// the message length minus the 8-byte position header, to both counters and answers the
        /// sender.
        /// </summary>
        [Serializable]
        internal sealed class CountBytes : FSharpFunc<Unit, FSharpAsync<Unit>>
        {
            /// <summary>
            /// Passed in from outside the loop and never reset here, so it keeps accumulating
            /// across every chunk of the transfer.
            /// </summary>
            public FSharpRef<long> totalBytesRead;

            public FSharpRef<long> bytesWritten;

            /// <summary>
            /// The callback of the message whose data was just written.
            /// </summary>
            public FSharpFunc<Unit, Unit> reply;

            /// <summary>
            /// The whole received message, header included; only its length is used here.
            /// </summary>
            public ReadOnlyMemory<byte> bytes;

            [global::System.Diagnostics.DebuggerNonUserCode]
            internal CountBytes(FSharpRef<long> totalBytesRead, FSharpRef<long> bytesWritten, FSharpFunc<Unit, Unit> reply, ReadOnlyMemory<byte> bytes)
            {
                this.totalBytesRead = totalBytesRead;
                this.bytesWritten = bytesWritten;
                this.reply = reply;
                this.bytes = bytes;
            }

            public override FSharpAsync<Unit> Invoke(Unit unitVar)
            {
                // The new count is computed before reply runs and stored after it. For example,
                // bytesWritten 1000 and a 4104-byte message (8 header bytes plus 4096 data) give
                // 5096.
                long bytesWritten = this.bytesWritten.contents + (bytes.Length - 8);
                totalBytesRead.contents += bytes.Length - 8;
                // When the sender is released, totalBytesRead already includes this chunk, but
                // bytesWritten still holds its old value until the next line.
                reply.Invoke(null);
                this.bytesWritten.contents = bytesWritten;
                // Completes at once; the next LoopStep then compares the updated bytesWritten with
                // flushAt.
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
            }
        }

        /// <summary>
        /// Same sequencing as FlushBind. Here it makes CountBytes wait for WriteAsync, so the
        /// counters and reply only follow a completed write. If the write throws, CountBytes is
        /// skipped and ReplyOnError answers instead.
        /// </summary>
        [Serializable]
        internal sealed class ContinueBind : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpAsync<Unit> computation;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<Unit, FSharpAsync<Unit>> binder;

            [global::System.Diagnostics.DebuggerNonUserCode]
            internal ContinueBind(FSharpAsync<Unit> computation, FSharpFunc<Unit, FSharpAsync<Unit>> binder)
            {
                this.computation = computation;
                this.binder = binder;
            }

            public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt)
            {
                return AsyncPrimitives.Bind(ctxt, computation, binder);
            }
        }

        [Serializable]
        internal sealed partial class HandleMessage : FSharpFunc<Unit, FSharpAsync<Unit>>
        {
            /// <summary>
            /// Handed through to CountBytes unchanged.
            /// </summary>
            public FSharpRef<long> totalBytesRead;

            /// <summary>
            /// Stream that every chunk is written to; its Position is set from each chunk's header
            /// before the write.
            /// </summary>
            public Streams.IStream writeFileStream;

            public FSharpRef<long> bytesWritten;

            /// <summary>
            /// Overwritten by flush announcements; LoopStep reads it before each receive.
            /// </summary>
            public FSharpRef<long> flushAt;

            /// <summary>
            /// Clearing this stops the While loop in HandleBytesBody after the current pass.
            /// </summary>
            public FSharpRef<bool> running;

            /// <summary>
            /// Every path that finishes without an exception invokes this once. On an exception,
            /// ReplyOnError passes it to receiveChunkError.
            /// </summary>
            public FSharpFunc<Unit, Unit> reply;

            /// <summary>
            /// ValueNone marks the end of the transfer rather than an empty chunk.
            /// </summary>
            public FSharpValueOption<ReadOnlyMemory<byte>> bytes;

            [global::System.Diagnostics.DebuggerNonUserCode]
            internal HandleMessage(FSharpRef<long> totalBytesRead, Streams.IStream writeFileStream, FSharpRef<long> bytesWritten, FSharpRef<long> flushAt, FSharpRef<bool> running, FSharpFunc<Unit, Unit> reply, FSharpValueOption<ReadOnlyMemory<byte>> bytes)
            {
                this.totalBytesRead = totalBytesRead;
                this.writeFileStream = writeFileStream;
                this.bytesWritten = bytesWritten;
                this.flushAt = flushAt;
                this.running = running;
                this.reply = reply;
                this.bytes = bytes;
            }
            public override FSharpAsync<Unit> Invoke(Unit unitVar)
            {
                // A message with bytes carries the file position in its first 8 bytes (least significant
                // first) and the data after them; a message without bytes ends the loop. A message of
                // the 8 bytes alone is the peer's flush: how many bytes it has written since the last
                // one, the count at which LoopStep flushes and answers.
                if (bytes.IsSome)
                {
                    ReadOnlyMemory<byte> data = bytes.Item;
                    // Exactly 8 bytes means a header with no data. It is taken as a flush
                    // announcement, not as a zero-length write. A message shorter than 8 bytes
                    // makes the slice or conversion below throw, and TryWithReply routes that to
                    // receiveChunkError.
                    if (data.Length == 8)
                    {
                        // Replaces any earlier flush point. If bytesWritten already reaches the
                        // new value, the next LoopStep flushes before receiving again.
                        flushAt.contents = BitConverter.ToInt64(data.Span);
                        reply.Invoke(null);
                        return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
                    }
                    // Seeking before every write lets chunks arrive in any order and still land at
                    // their own offsets.
                    writeFileStream.Position = BitConverter.ToInt64(data.Span.Slice(0, 8));
                    FSharpAsync<Unit> write = writeFileStream.WriteAsync(data.Slice(8));
                    // Counting and replying are chained after the write, so a failed write neither
                    // advances the counters nor replies through CountBytes.
                    return AsyncPrimitives.MakeAsync(new ContinueBind(write, new CountBytes(totalBytesRead, bytesWritten, reply, data)));
                }
                // Only the While guard reads this. The current pass still completes, and then the
                // loop exits.
                running.contents = false;
                reply.Invoke(null);
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
            }
        }

        /// <summary>
        /// Per-message error handler. It returns Some, so TryWith runs the replacement computation,
        /// and the loop continues after it instead of failing.
        /// </summary>
        [Serializable]
        internal sealed class ReplyOnError : FSharpFunc<Exception, FSharpOption<FSharpAsync<Unit>>>
        {
            public FSharpFunc<Unit, Unit> reply;

            [global::System.Diagnostics.DebuggerNonUserCode]
            internal ReplyOnError(FSharpFunc<Unit, Unit> reply)
            {
                this.reply = reply;
            }

            /// <summary>
            /// The exception is turned into a replacement computation, receiveChunkError, so it is not rethrown.
            /// The sender waiting on reply gets an answer even when handling fails.
            /// </summary>
            public override FSharpOption<FSharpAsync<Unit>> Invoke(Exception exn)
            {
                return FSharpOption<FSharpAsync<Unit>>.Some(CoreState.receiveChunkError(reply, exn));
            }
        }

        /// <summary>
        /// Wraps one message's handling so that an error stays tied to that message's reply rather
        /// than reaching the loop-wide OnLoopError.
        /// </summary>
        [Serializable]
        internal sealed class TryWithReply : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
        {
            public FSharpFunc<Unit, Unit> reply;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpAsync<Unit> computation;

            [global::System.Diagnostics.DebuggerNonUserCode]
            internal TryWithReply(FSharpFunc<Unit, Unit> reply, FSharpAsync<Unit> computation)
            {
                this.reply = reply;
                this.computation = computation;
            }

            public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt)
            {
                // A new ReplyOnError is made for each message because each one carries its own
                // reply.
                return AsyncPrimitives.TryWith(ctxt, computation, new ReplyOnError(reply));
            }
        }

        /// <summary>
        /// Handles one inbox message. The message is a reply callback paired with an optional
        /// payload. It builds the handler and wraps it so that a failure while handling goes to receiveChunkError
        /// together with that message's reply.
        /// </summary>
        [Serializable]
        internal sealed class OnReceived : FSharpFunc<Tuple<FSharpFunc<Unit, Unit>, FSharpValueOption<ReadOnlyMemory<byte>>>, FSharpAsync<Unit>>
        {
            /// <summary>
            /// The transfer's shared refs, copied into a new HandleMessage for every message
            /// received.
            /// </summary>
            public FSharpRef<long> totalBytesRead;

            public Streams.IStream writeFileStream;

            public FSharpRef<long> bytesWritten;

            public FSharpRef<long> flushAt;

            public FSharpRef<bool> running;

            [global::System.Diagnostics.DebuggerNonUserCode]
            internal OnReceived(FSharpRef<long> totalBytesRead, Streams.IStream writeFileStream, FSharpRef<long> bytesWritten, FSharpRef<long> flushAt, FSharpRef<bool> running)
            {
                this.totalBytesRead = totalBytesRead;
                this.writeFileStream = writeFileStream;
                this.bytesWritten = bytesWritten;
                this.flushAt = flushAt;
                this.running = running;
            }

            public override FSharpAsync<Unit> Invoke(Tuple<FSharpFunc<Unit, Unit>, FSharpValueOption<ReadOnlyMemory<byte>>> message)
            {
                FSharpFunc<Unit, Unit> reply = message.Item1;
                FSharpValueOption<ReadOnlyMemory<byte>> bytes1 = message.Item2;
                // Delay makes HandleMessage.Invoke run inside the TryWith below. Exceptions thrown
                // synchronously there, such as a failed Slice or Position set, are then caught
                // too.
                FSharpAsync<Unit> computation = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(new HandleMessage(totalBytesRead, writeFileStream, bytesWritten, flushAt, running, reply, bytes1));
                return AsyncPrimitives.MakeAsync(new TryWithReply(reply, computation));
            }
        }

        /// <summary>
        /// Waits for the next inbox message, then passes the (reply, bytes) pair to OnReceived.
        /// </summary>
        [Serializable]
        internal sealed class ReceiveBind : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpAsync<Tuple<FSharpFunc<Unit, Unit>, FSharpValueOption<ReadOnlyMemory<byte>>>> computation;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<Tuple<FSharpFunc<Unit, Unit>, FSharpValueOption<ReadOnlyMemory<byte>>>, FSharpAsync<Unit>> binder;

            [global::System.Diagnostics.DebuggerNonUserCode]
            internal ReceiveBind(FSharpAsync<Tuple<FSharpFunc<Unit, Unit>, FSharpValueOption<ReadOnlyMemory<byte>>>> computation, FSharpFunc<Tuple<FSharpFunc<Unit, Unit>, FSharpValueOption<ReadOnlyMemory<byte>>>, FSharpAsync<Unit>> binder)
            {
                this.computation = computation;
                this.binder = binder;
            }

            public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt)
            {
                return AsyncPrimitives.Bind(ctxt, computation, binder);
            }
        }

        /// <summary>
        /// One pass of the receive loop. Checking for a flush comes before receiving, so a reached
        /// flush point is dealt with before any further chunk is taken.
        /// </summary>
        [Serializable]
        internal sealed class LoopStep : FSharpFunc<Unit, FSharpAsync<Unit>>
        {
            public RTCDataChannelBase dataChannel;

            public FSharpRef<long> totalBytesRead;

            public Streams.IStream writeFileStream;

            /// <summary>
            /// Mailbox of (reply callback, optional payload) pairs. Receive is called with no
            /// explicit timeout, so the mailbox's default applies.
            /// </summary>
            public FSharpMailboxProcessor<Tuple<FSharpFunc<Unit, Unit>, FSharpValueOption<ReadOnlyMemory<byte>>>> inbox;

            public FSharpRef<long> bytesWritten;

            public FSharpRef<long> flushAt;

            public FSharpRef<bool> running;

            [global::System.Diagnostics.DebuggerNonUserCode]
            internal LoopStep(RTCDataChannelBase dataChannel, FSharpRef<long> totalBytesRead, Streams.IStream writeFileStream, FSharpMailboxProcessor<Tuple<FSharpFunc<Unit, Unit>, FSharpValueOption<ReadOnlyMemory<byte>>>> inbox, FSharpRef<long> bytesWritten, FSharpRef<long> flushAt, FSharpRef<bool> running)
            {
                this.dataChannel = dataChannel;
                this.totalBytesRead = totalBytesRead;
                this.writeFileStream = writeFileStream;
                this.inbox = inbox;
                this.bytesWritten = bytesWritten;
                this.flushAt = flushAt;
                this.running = running;
            }

            public override FSharpAsync<Unit> Invoke(Unit unitVar)
            {
                // For example, flushAt 8192 with bytesWritten 8192 flushes, while 8191 goes on to
                // receive. Before any announcement, flushAt is long.MaxValue, so this branch is
                // not taken.
                if (bytesWritten.contents >= flushAt.contents)
                {
                    // The flush must complete before SendFlushRequest reports bytesWritten, so the
                    // peer is told only about data already flushed.
                    FSharpAsync<Unit> computation = writeFileStream.FlushAsync();
                    FSharpFunc<Unit, FSharpAsync<Unit>> binder = new SendFlushRequest(dataChannel, bytesWritten, flushAt);
                    return AsyncPrimitives.MakeAsync(new FlushBind(computation, binder));
                }

                // Receiving a message blocks this pass until the sender posts one.
                FSharpAsync<Tuple<FSharpFunc<Unit, Unit>, FSharpValueOption<ReadOnlyMemory<byte>>>> computation1 = inbox.Receive(null);
                // A new OnReceived is built each pass, all holding the same ref objects.
                FSharpFunc<Tuple<FSharpFunc<Unit, Unit>, FSharpValueOption<ReadOnlyMemory<byte>>>, FSharpAsync<Unit>> binder1 = new OnReceived(totalBytesRead, writeFileStream, bytesWritten, flushAt, running);
                return AsyncPrimitives.MakeAsync(new ReceiveBind(computation1, binder1));
            }
        }

        /// <summary>
        /// Loop-wide error handler. Any exception in a LoopStep is passed to receiveLoopError and not rethrown.
        /// The shared instance is used because it holds no state.
        /// </summary>
        [Serializable]
        internal sealed class OnLoopError : FSharpFunc<Exception, FSharpOption<FSharpAsync<Unit>>>
        {
            [global::System.Diagnostics.DebuggerNonUserCode]
            internal OnLoopError()
            {
            }

            public override FSharpOption<FSharpAsync<Unit>> Invoke(Exception exn)
            {
                return FSharpOption<FSharpAsync<Unit>>.Some(CoreState.receiveLoopError(exn));
            }

            /// <summary>
            /// Only this shared instance is used, by every TryLoop.
            /// </summary>
            internal static readonly OnLoopError Instance = new OnLoopError();
        }

        /// <summary>
        /// Wraps one LoopStep in TryWith. Once receiveLoopError's replacement computation
        /// completes, the pass counts as finished and While checks running again.
        /// </summary>
        [Serializable]
        internal sealed class TryLoop : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpAsync<Unit> computation;

            [global::System.Diagnostics.DebuggerNonUserCode]
            internal TryLoop(FSharpAsync<Unit> computation)
            {
                this.computation = computation;
            }

            public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt)
            {
                return AsyncPrimitives.TryWith(ctxt, computation, OnLoopError.Instance);
            }
        }

        /// <summary>
        /// Body of one While iteration. It builds a new LoopStep each time from the same shared
        /// refs.
        /// </summary>
        [Serializable]
        internal sealed class LoopBody : FSharpFunc<Unit, FSharpAsync<Unit>>
        {
            public RTCDataChannelBase dataChannel;

            public FSharpRef<long> totalBytesRead;

            public Streams.IStream writeFileStream;

            public FSharpMailboxProcessor<Tuple<FSharpFunc<Unit, Unit>, FSharpValueOption<ReadOnlyMemory<byte>>>> inbox;

            public FSharpRef<long> bytesWritten;

            public FSharpRef<long> flushAt;

            public FSharpRef<bool> running;

            [global::System.Diagnostics.DebuggerNonUserCode]
            internal LoopBody(RTCDataChannelBase dataChannel, FSharpRef<long> totalBytesRead, Streams.IStream writeFileStream, FSharpMailboxProcessor<Tuple<FSharpFunc<Unit, Unit>, FSharpValueOption<ReadOnlyMemory<byte>>>> inbox, FSharpRef<long> bytesWritten, FSharpRef<long> flushAt, FSharpRef<bool> running)
            {
                this.dataChannel = dataChannel;
                this.totalBytesRead = totalBytesRead;
                this.writeFileStream = writeFileStream;
                this.inbox = inbox;
                this.bytesWritten = bytesWritten;
                this.flushAt = flushAt;
                this.running = running;
            }

            public override FSharpAsync<Unit> Invoke(Unit unitVar)
            {
                // Delay makes LoopStep.Invoke, including its flushAt comparison, run afresh on
                // each iteration and inside TryLoop's handler.
                FSharpAsync<Unit> computation = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(new LoopStep(dataChannel, totalBytesRead, writeFileStream, inbox, bytesWritten, flushAt, running));
                return AsyncPrimitives.MakeAsync(new TryLoop(computation));
            }
        }

        [Serializable]
        internal sealed partial class HandleBytesBody : FSharpFunc<Unit, FSharpAsync<Unit>>
        {
            public RTCDataChannelBase dataChannel;

            public FSharpRef<long> totalBytesRead;

            public Streams.IStream writeFileStream;

            public FSharpMailboxProcessor<Tuple<FSharpFunc<Unit, Unit>, FSharpValueOption<ReadOnlyMemory<byte>>>> inbox;

            [global::System.Diagnostics.DebuggerNonUserCode]
            internal HandleBytesBody(RTCDataChannelBase dataChannel, FSharpRef<long> totalBytesRead, Streams.IStream writeFileStream, FSharpMailboxProcessor<Tuple<FSharpFunc<Unit, Unit>, FSharpValueOption<ReadOnlyMemory<byte>>>> inbox)
            {
                this.dataChannel = dataChannel;
                this.totalBytesRead = totalBytesRead;
                this.writeFileStream = writeFileStream;
                this.inbox = inbox;
            }
            public override FSharpAsync<Unit> Invoke(Unit unitVar)
            {
                // The loop runs until a message without bytes clears running; nothing is flushed until a
                // flush point is set.
                FSharpRef<long> bytesWritten = new FSharpRef<long>(0L);
                // long.MaxValue cannot be reached by bytesWritten in practice. The first flush
                // therefore waits until an 8-byte message sets a real flushAt.
                FSharpRef<long> flushAt = new FSharpRef<long>(long.MaxValue);
                // HandleMessage clears this when a message without bytes arrives.
                FSharpRef<bool> running = new FSharpRef<bool>(true);
                // These refs are created per call of Invoke, so each run of the loop starts its
                // own counts. totalBytesRead comes from the caller instead.
                FSharpAsync<Unit> body = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(new LoopBody(dataChannel, totalBytesRead, writeFileStream, inbox, bytesWritten, flushAt, running));
                // While evaluates the guard built by isRunning from the running ref before each
                // pass, and stops once it is false.
                return ExtraTopLevelOperators.DefaultAsyncBuilder.While(isRunning(running), body);
            }
        }
    }
}
