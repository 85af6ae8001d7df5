/*
 * Adapts one WebRTC data channel to the IStream interface for a single file transfer, and gives
 * the request and message types that travel with it structural equality, ordering and hashing. The
 * NetworkStream constructor picks how chunks go out (raw bytes or Base64 text) and sizes its write
 * buffer to match. It then routes the channel's incoming messages into two events, whose optional
 * handlers the caller supplies. Read, write, flush, length change and close each return a deferred
 * async whose work is done by a separate body object that receives this stream. OpRequest compares
 * and hashes by op, position and count, while PeerDataChannelMsg wraps one TransferRequest and
 * passes every comparison, equality check and hash on to it.
 */
using Fabulous;
using FSharp.Control;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Shared;
using static WelsaRen.Streams;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using static Microsoft.FSharp.Core.ExtraTopLevelOperators;
using System.IO;
using Thoth.Json.Net;
namespace WelsaRen
{
    public static partial class CoreTypes
    {
        [Serializable]
        [CompilationMapping(SourceConstructFlags.ObjectType)]
        public class NetworkStream: IStream
        {
            /// <summary>
            /// Supplies the transfer type, which decides between binary and Base64 sending, and
            /// maxChunkSize, which sizes writingBuffer.
            /// </summary>
            internal TransferRequest transferRequest;
            internal bool sendRequests;
            internal Peer peer;
            /// <summary>
            /// The same channel is used for sending, through the closure stored in send, and for
            /// receiving, once the constructor installs its message handlers.
            /// </summary>
            internal WebRTC.RTCDataChannelBase dc;
            /// <summary>
            /// Chosen once in the constructor, so a caller writes a chunk through it without
            /// knowing whether it leaves as bytes or as Base64 text.
            /// </summary>
            internal FSharpFunc<ReadOnlyMemory<byte>, FSharpAsync<Unit>> send;
            /// <summary>
            /// Changed only through Position, and nothing in this class keeps it within size.
            /// </summary>
            internal long position;
            /// <summary>
            /// Taken from the file metadata at construction and returned unchanged by Length.
            /// </summary>
            internal long size;
            internal long writtenSoFar;
            /// <summary>
            /// Fired with each OpRequest decoded from a text message that begins with '!'; the
            /// optional onOpRequest handler is its subscriber.
            /// </summary>
            internal FSharpEvent<OpRequest> onMessageEvent;
            /// <summary>
            /// Fired with an acknowledgement function and the bytes of each data message; the async
            /// waiting on that message stays pending until a subscriber calls the function.
            /// </summary>
            internal FSharpEvent<Tuple<FSharpFunc<Unit, Unit>, ReadOnlyMemory<byte>>> onBinMessageEvent;
            /// <summary>
            /// Holds maxChunkSize bytes for Binary transfers and three quarters of that otherwise;
            /// with maxChunkSize 16384 that is 12288 bytes, whose Base64 text is exactly 16384
            /// characters.
            /// </summary>
            internal Memory<byte> writingBuffer;

            public IEvent<FSharpHandler<NetworkEvent>, NetworkEvent> Events { get; }

            /// <summary>
            /// A stream over one transfer's data channel. Text messages starting with "!" carry an
            /// OpRequest (a read or flush request, or a flush's answer); data travels as chunks
            /// whose first 8 bytes hold the chunk's file position, least significant byte first:
            /// binary messages for a Binary transfer, Base64 text for a String one, where a chunk
            /// holds 3/4 of the chunk size so that its text fits. A data message is passed on with
            /// the function that acknowledges it; the channel takes its next message only then.
            /// </summary>
            public NetworkStream(Peer peer, WebRTC.RTCDataChannelBase dc, TransferRequest transferRequest, FileMetaData metadata, bool sendRequests, bool serving,
                FSharpOption<FSharpFunc<OpRequest, Unit>> onOpRequest, FSharpOption<FSharpFunc<Tuple<FSharpFunc<Unit, Unit>, ReadOnlyMemory<byte>>, Unit>> onWrite)
            {
                this.peer = peer;
                this.dc = dc;
                this.transferRequest = transferRequest;
                this.sendRequests = sendRequests;
                this.size = metadata.Size;
                this.onMessageEvent = new FSharpEvent<OpRequest>();
                this.onBinMessageEvent = new FSharpEvent<Tuple<FSharpFunc<Unit, Unit>, ReadOnlyMemory<byte>>>();
                // An F# None option is represented as null, so these checks mean that no handler
                // was given; a given handler is subscribed to the event's published side, so every
                // Trigger reaches it.
                if (onOpRequest != null)
                {
                    ObservableModule.Add(onOpRequest.Value, this.onMessageEvent.Publish);
                }
                // onWrite is wired the same way and receives each data message together with the
                // function that acknowledges it.
                if (onWrite != null)
                {
                    ObservableModule.Add(onWrite.Value, this.onBinMessageEvent.Publish);
                }
                bool binary = transferRequest.type.IsBinary;
                // Multiplying before dividing keeps the rounding loss under one byte: maxChunkSize
                // 10 gives 30 / 4 = 7, where 10 / 4 * 3 would give 6.
                this.writingBuffer = new byte[binary ? transferRequest.maxChunkSize : transferRequest.maxChunkSize * 3 / 4];
                // Both closures capture dc, so the channel used for sending is fixed at
                // construction; the text form encodes the whole chunk before sending it as one
                // message.
                this.send = binary
                    ? FuncConvert.FromFunc<ReadOnlyMemory<byte>, FSharpAsync<Unit>>(chunk => dc.SendAsync(chunk))
                    : FuncConvert.FromFunc<ReadOnlyMemory<byte>, FSharpAsync<Unit>>(chunk => dc.SendMsg(Convert.ToBase64String(chunk.Span)));
                // A serving stream given no handlers only sends (the file's data to the peer):
                // it leaves the channel's messages to the stream that handles them.
                if (serving && onOpRequest == null && onWrite == null)
                {
                    return;
                }
                // Bytes decoded from a text message go through the same receiveData path as binary
                // messages, so subscribers see one format whatever the transfer type.
                dc.OnStringMessage = FuncConvert.FromAction<string>(msg =>
                {
                    if (msg.StartsWith("!"))
                    {
                        // Substring(1) drops the '!' before JSON decoding with the extra coders
                        // from Config; nothing here catches a decode failure, so it propagates out
                        // of the handler.
                        this.onMessageEvent.Trigger(Decode.Auto.unsafeFromString<OpRequest>(msg.Substring(1), null, FSharpOption<ExtraCoders>.Some(Config.extra)));
                    }
                    else
                    {
                        // A text handler cannot hand an async back, so the wait for
                        // acknowledgement is started here and left running, whereas the binary
                        // path below returns the pending async to the channel.
                        FSharpAsync.StartImmediate(receiveData(Convert.FromBase64String(msg)), null);
                    }
                });
                // receiveData already has the shape the binary handler needs, so it is assigned
                // directly; the async it returns completes once a subscriber acknowledges the
                // message.
                dc.OnBinaryMessage = FuncConvert.FromFunc<ReadOnlyMemory<byte>, FSharpAsync<Unit>>(receiveData);
            }

            /// <summary>Hands one data message on and completes when it is acknowledged.</summary>
            private FSharpAsync<Unit> receiveData(ReadOnlyMemory<byte> data) =>
                FSharpAsync.FromContinuations(FuncConvert.FromAction<Tuple<FSharpFunc<Unit, Unit>, FSharpFunc<Exception, Unit>, FSharpFunc<OperationCanceledException, Unit>>>(k =>
                    this.onBinMessageEvent.Trigger(new Tuple<FSharpFunc<Unit, Unit>, ReadOnlyMemory<byte>>(k.Item1, data))));

            /// <summary>
            /// Delay holds the flush back until the returned async is run; the work is done by
            /// ReceiveFileDataFlush, which is given this stream.
            /// </summary>
            public override FSharpAsync<Unit> FlushAsync() => DefaultAsyncBuilder.Delay(new ReceiveFileDataFlush(this));

            public override long Length
            {
                get
                {
                    return size;
                }
            }

            /// <summary>
            /// The same deferral applies to a length change; the body receives both this stream and
            /// the new length v, and size is not touched here.
            /// </summary>
            public override FSharpAsync<Unit> SetLengthAsync(long v) => DefaultAsyncBuilder.Delay(new ReceiveFileDataSetLength(this, v));

            public override long Position
            {
                get
                {
                    return position;
                }
                set
                {
                    // Any value is stored as it is, including negatives or values past Length.
                    this.position = value;
                }
            }

            /// <summary>
            /// Reads are deferred the same way; the body gets the caller's buffer and the async
            /// yields an int result.
            /// </summary>
            public override FSharpAsync<int> ReadAsync(Memory<byte> buffer) => DefaultAsyncBuilder.Delay(new ReadAsyncBody(this, buffer));

            /// <summary>
            /// Writes are deferred too; the body gets this stream, with its writingBuffer, send
            /// function and position, along with the caller's bytes.
            /// </summary>
            public override FSharpAsync<Unit> WriteAsync(ReadOnlyMemory<byte> buffer) => DefaultAsyncBuilder.Delay(new WriteAsyncBody(this, buffer));

            /// <summary>Flushes, then closes the channel; the caller does not wait for it.</summary>
            public override void Close()
            {
                // StartImmediate runs the close body on the calling thread up to its first
                // asynchronous wait and then returns without waiting for it to finish.
                FSharpAsync.StartImmediate(DefaultAsyncBuilder.Delay(new CloseAsyncBody(this)), null);
            }
        }

        public sealed partial class OpRequest : IEquatable<OpRequest>, IStructuralEquatable, IComparable<OpRequest>, IComparable, IStructuralComparable
        {
            [DebuggerNonUserCode]
            public int CompareTo(object obj)
            {

                // The cast lets null through as a null OpRequest but throws InvalidCastException
                // for an object of any other type.
                return this.CompareTo((OpRequest)(object)obj);
            }
            [DebuggerNonUserCode]
            public int CompareTo(object obj, IComparer comp)
            {
                // The same cast rule holds here: another type throws, and null goes on to the
                // checks below.
                OpRequest opRequest = (OpRequest)obj;
                bool flag = this == null;

                int result5;
                if (flag)
                {
                    bool flag2 = (OpRequest)obj == null;
                    if (flag2)
                    {
                        result5 = 0;
                    }
                    else
                    {
                        result5 = -1;
                    }
                }
                else
                {
                    bool flag3 = (OpRequest)obj == null;
                    if (flag3)
                    {
                        result5 = 1;
                    }
                    else
                    {
                        // The ordering goes field by field: op first, then position, then count. The
                        // first field that differs decides the result, and null counts as smaller
                        // than any instance.
                        PathOp y = op;
                        PathOp y2 = opRequest.op;

                        // The op difference comes from the supplied comparer and is returned
                        // unchanged, so it may be any negative or positive number, while the
                        // position and count steps give only -1, 0 or 1.
                        int difference = y.CompareTo(y2, comp);

                        bool flag4 = difference < 0;

                        if (flag4)
                        {
                            result5 = difference;
                        }
                        else
                        {
                            bool flag5 = difference > 0;
                            if (flag5)
                            {
                                result5 = difference;
                            }
                            else
                            {
                                int num8 = 0;
                                // For example, requests with equal op at positions 100 and 200
                                // give -1 here, and count is never looked at.
                                long x = position;
                                long x2 = opRequest.position;
                                bool flag6 = x < x2;
                                int num9;
                                if (flag6)
                                {
                                    num9 = -1;
                                }
                                else
                                {
                                    bool flag7 = x > x2;
                                    if (flag7)
                                    {
                                        num9 = 1;
                                    }
                                    else
                                    {
                                        num9 = 0;
                                    }
                                }
                                num8 = num9;
                                bool flag8 = num8 < 0;
                                if (flag8)
                                {
                                    result5 = num8;
                                }
                                else
                                {
                                    bool flag9 = num8 > 0;
                                    if (flag9)
                                    {
                                        result5 = num8;
                                    }
                                    else
                                    {
                                        // This step is reached only when op and position tie;
                                        // counts 5 and 3 give 1, and equal counts give 0.
                                        int value = count;
                                        int value2 = opRequest.count;
                                        bool flag10 = value < value2;
                                        if (flag10)
                                        {
                                            result5 = -1;
                                        }
                                        else
                                        {
                                            bool flag11 = value > value2;
                                            if (flag11)
                                            {
                                                result5 = 1;
                                            }
                                            else
                                            {
                                                result5 = 0;
                                            }
                                        }
                                    }
                                }
                            }
                        }

                    }
                }
                return result5;
            }
            [DebuggerNonUserCode]
            public int GetHashCode(IEqualityComparer comp)
            {
                bool flag = this == null;
                int result;
                if (flag)
                {
                    result = 0;
                }
                else
                {
                    // With a seed of 0, the first step reduces to the constant plus count, so
                    // count 5 gives -1640531522; later steps wrap around silently under C#'s
                    // default unchecked arithmetic.
                    int num = 0;
                    // This hash combines count, then position, then op, in the reverse of the comparison
                    // order. The constant -1640531527 is the golden-ratio mixing constant, and
                    // each step folds in the previous value shifted left by 6 and right by 2.
                    num = -1640531527 + (count + ((num << 6) + (num >> 2)));
                    // The 64-bit position is folded into 32 bits by XOR-ing its low and high halves, so
                    // values that differ only in the upper half still hash differently.
                    num = -1640531527 + (((int)position ^ (int)(position >> 32)) + ((num << 6) + (num >> 2)));
                    // op is hashed with the comparer passed in, matching Equals(object,
                    // IEqualityComparer), which compares op with that same comparer.
                    num = -1640531527 + (op.GetHashCode(comp) + ((num << 6) + (num >> 2)));
                    result = num;
                }
                return result;
            }



            [DebuggerNonUserCode]
            public sealed override int GetHashCode()
            {
                // Passing F#'s generic equality comparer makes plain hashing follow the same
                // structural rules as the comparer-taking Equals.
                return ((IStructuralEquatable)this).GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            [DebuggerNonUserCode]
            public bool Equals(object obj, IEqualityComparer comp)
            {
                bool flag = this == null;
                bool result;
                if (flag)
                {
                    result = (obj == null);
                }
                else
                {
                    // An object of another type counts as unequal rather than raising an error,
                    // unlike CompareTo, whose cast throws.
                    bool flag2 = obj is OpRequest;
                    if (flag2)
                    {
                        OpRequest opRequest = (OpRequest)obj;
                        PathOp y = this.op;
                        PathOp y2 = opRequest.op;
                        // Equality needs op, position and count all to match, the same fields the
                        // ordering uses, so equal requests compare as 0.
                        bool flag3 = y.Equals(y2, comp);
                        if (flag3)
                        {
                            bool flag4 = this.position == opRequest.position;
                            if (flag4)
                            {
                                bool flag5 = this.count == opRequest.count;
                                result = flag5;
                            }
                            else
                            {
                                result = false;
                            }
                        }
                        else
                        {
                            result = false;
                        }
                    }
                    else
                    {
                        result = false;
                    }
                }
                return result;
            }

            [DebuggerNonUserCode]
            public bool Equals(OpRequest obj)
            {
                bool flag = this == null;
                bool result;
                if (flag)
                {
                    bool flag2 = obj == null;
                    result = flag2;
                }
                else
                {
                    bool flag3 = obj != null;
                    if (flag3)
                    {
                        OpRequest opRequest = obj;
                        PathOp y = this.op;
                        PathOp y2 = opRequest.op;
                        // Here op is compared with its own Equals rather than through a supplied
                        // comparer.
                        bool flag4 = y.Equals(y2);
                        if (flag4)
                        {
                            bool flag5 = this.position == opRequest.position;
                            if (flag5)
                            {
                                bool flag6 = this.count == opRequest.count;
                                result = flag6;
                                // A match on all three fields returns here, and every mismatch
                                // falls through to the single false below.
                                return result;
                            }
                        }
                        result = false;
                    }
                    else
                    {
                        result = false;
                    }
                }
                return result;
            }

            [DebuggerNonUserCode]
            public sealed override bool Equals(object obj)
            {
                // The type test fails for null, so Equals(null) returns false without reaching the
                // typed overload.
                return obj is OpRequest && this.Equals((OpRequest)obj);
            }
        }



        [Serializable]
        [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
        [DebuggerDisplay("{__DebugDisplay(),nq}")]
        [CompilationMapping(SourceConstructFlags.SumType)]
        public sealed class PeerDataChannelMsg : IEquatable<PeerDataChannelMsg>, IStructuralEquatable, IComparable<PeerDataChannelMsg>, IComparable, IStructuralComparable
        {
            /// <summary>
            /// The only payload; Item exposes it, and every comparison, equality check and hash
            /// below passes it on to this request.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly TransferRequest item;

            /// <summary>
            /// The factory for the single case only wraps the request, so two messages are equal
            /// exactly when their requests are.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
            public static PeerDataChannelMsg NewTransfer(TransferRequest item)
            {
                return new PeerDataChannelMsg(item);
            }
            [DebuggerNonUserCodeAttribute]
            internal PeerDataChannelMsg(TransferRequest item)
            {
                this.item = item;
            }

            [CompilationMapping(SourceConstructFlags.Field, 0, 0)]
            [DebuggerNonUserCodeAttribute]
            public TransferRequest Item
            {
                [DebuggerNonUserCodeAttribute]
                get
                {
                    return this.item;
                }
            }
            [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCodeAttribute]
            public int Tag
            {
                [DebuggerNonUserCodeAttribute]
                get
                {
                    // The tag is fixed at 0 because Transfer is the only case.
                    return 0;
                }
            }

            [SpecialName, DebuggerNonUserCodeAttribute]
            internal object __DebugDisplay()
            {
                // Supplies the debugger display text through F#'s %A structured formatting of the
                // whole value.
                return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<PeerDataChannelMsg, string>>(new PrintfFormat<FSharpFunc<PeerDataChannelMsg, string>, Unit, string, string, string>("%+0.8A")).Invoke(this);
            }



            public override string ToString()
            {
                // Uses %A structured formatting too, so the text shows the wrapped request's
                // contents.
                return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<PeerDataChannelMsg, string>>(new PrintfFormat<FSharpFunc<PeerDataChannelMsg, string>, Unit, string, string, PeerDataChannelMsg>("%+A")).Invoke(this);
            }


            [DebuggerNonUserCodeAttribute]
            public int CompareTo(PeerDataChannelMsg obj)
            {
                // Null sorts before any instance; otherwise the request's own comparison decides,
                // using F#'s generic comparer, whereas the overload below uses the comparer it is
                // given.
                bool flag = this == null;
                int result;
                if (flag)
                {
                    result = obj == null ? 0 : -1;
                }
                else
                {
                    bool flag2 = obj == null;
                    if (flag2)
                    {
                        result = 1;
                    }
                    else
                    {
                        IComparer comp = LanguagePrimitives.GenericComparer;
                        TransferRequest item = this.item;
                        TransferRequest item2 = obj.item;
                        result = item.CompareTo(item2, comp);
                    }
                }
                return result;
            }
            [DebuggerNonUserCodeAttribute]
            public int CompareTo(object obj)
            {
                // The cast throws for another type, and null goes on to the typed overload, where
                // it sorts after any instance.
                return this.CompareTo((PeerDataChannelMsg)obj);
            }
            [DebuggerNonUserCodeAttribute]
            public int CompareTo(object obj, IComparer comp)
            {
                PeerDataChannelMsg peerDataChannelMsg = (PeerDataChannelMsg)obj;
                bool flag = this == null;
                int result;
                if (flag)
                {
                    bool flag2 = (PeerDataChannelMsg)obj == null;
                    if (flag2)
                    {
                        result = 0;
                    }
                    else
                    {
                        result = -1;
                    }
                }
                else
                {
                    bool flag3 = (PeerDataChannelMsg)obj == null;
                    if (flag3)
                    {
                        result = 1;
                    }
                    else
                    {
                        PeerDataChannelMsg peerDataChannelMsg2 = this;
                        PeerDataChannelMsg peerDataChannelMsg3 = peerDataChannelMsg;
                        TransferRequest item = peerDataChannelMsg2.item;
                        TransferRequest item2 = peerDataChannelMsg3.item;
                        result = item.CompareTo(item2, comp);
                    }
                }
                return result;
            }

            [DebuggerNonUserCodeAttribute]
            public int GetHashCode(IEqualityComparer comp)
            {
                bool flag = this == null;
                int result;
                if (flag)
                {
                    result = 0;
                }
                else
                {
                    int num = 0;
                    PeerDataChannelMsg peerDataChannelMsg = this;
                    num = 0;
                    // num was reset to 0 just above, so the hash reduces to the constant plus the
                    // request's hash; a request hashing to 10 gives -1640531517.
                    num = -1640531527 + (peerDataChannelMsg.item.GetHashCode(comp) + ((num << 6) + (num >> 2)));
                    result = num;
                }
                return result;
            }

            [DebuggerNonUserCodeAttribute]
            public sealed override int GetHashCode()
            {
                return ((IStructuralEquatable)this).GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }
            [DebuggerNonUserCodeAttribute]
            public bool Equals(object obj, IEqualityComparer comp)
            {
                bool flag = this == null;
                bool result;
                if (flag)
                {
                    result = (obj == null);
                }
                else
                {
                    // An object of another type counts as unequal instead of causing an error.
                    bool flag2 = obj is PeerDataChannelMsg;
                    if (flag2)
                    {
                        PeerDataChannelMsg other = (PeerDataChannelMsg)obj;
                        PeerDataChannelMsg obj2 = this;
                        PeerDataChannelMsg other2 = other;
                        TransferRequest item = obj2.item;
                        TransferRequest item2 = other2.item;
                        result = item.Equals(item2, comp);
                    }
                    else
                    {
                        result = false;
                    }
                }
                return result;
            }

            [DebuggerNonUserCodeAttribute]
            public bool Equals(PeerDataChannelMsg obj)
            {
                bool flag = this == null;
                bool result;
                if (flag)
                {
                    bool flag2 = obj == null;
                    result = flag2;
                }
                else
                {
                    bool flag3 = obj != null;
                    if (flag3)
                    {
                        PeerDataChannelMsg obj2 = this;
                        TransferRequest item = obj2.item;
                        // The typed overload compares the requests with their own Equals instead
                        // of a supplied comparer.
                        bool flag4 = item.Equals(obj.item);
                        result = flag4;
                    }
                    else
                    {
                        result = false;
                    }
                }
                return result;
            }

            [DebuggerNonUserCodeAttribute]
            public sealed override bool Equals(object obj)
            {

                // Null and other types fail the type test and give false.
                return obj is PeerDataChannelMsg && this.Equals((PeerDataChannelMsg)obj);
            }

        }
    }
}
