using Fabulous;
using FSharp.Control;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Shared;
using Streams;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using static Shared.Operation;
using static Microsoft.FSharp.Core.ExtraTopLevelOperators;
using System.IO;
namespace WelsaRen
{
    public static partial class CoreTypes
    {
        /// <summary>
        /// A stream that carries file bytes over a WebRTC data channel. It keeps its own position
        /// and declared size, and writes never send past that size.
        /// </summary>
        [Serializable]
        [CompilationMapping(SourceConstructFlags.ObjectType)]
        public class NetworkStream: IStream
        {
            internal TransferRequest transferRequest;
            internal bool sendRequests;
            internal Peer peer;
            internal WebRTC.RTCDataChannelBase dc;
            internal FSharpFunc<ReadOnlyMemory<byte>, FSharpAsync<Unit>> send;
            internal long position;
            internal long size;
            internal long writtenSoFar;
            internal FSharpEvent<OpRequest> onMessageEvent;
            internal FSharpEvent<Tuple<FSharpFunc<Unit, Unit>, ReadOnlyMemory<byte>>> onBinMessageEvent;
            internal Memory<byte> writingBuffer;

            public IEvent<FSharpHandler<NetworkEvent>, NetworkEvent> Events { get; }

            public override FSharpAsync<Unit> FlushAsync()
            {
                return DefaultAsyncBuilder.Delay<Unit>(FuncConvert.FromFunc<Unit, FSharpAsync<Unit>>(_arg2 =>
                {
                    // Flushing does not push data anywhere. It only resets the running count that
                    // WriteAsync checks against Length, so later writes are counted from zero
                    // again.
                    writtenSoFar = 0L;
                    return DefaultAsyncBuilder.Zero();
                }));
            }
            public override long Length
            {
                get
                {
                    return size;
                }
            }

            public override FSharpAsync<Unit> SetLengthAsync(long v)
            {
                return DefaultAsyncBuilder.Delay(FuncConvert.FromFunc<Unit, FSharpAsync<Unit>>(_arg3 =>
                {
                    // Only the recorded size changes here. Position is left as it is, so after
                    // shrinking, Position may sit beyond Length, and reads and writes then act as
                    // if the stream is at its end.
                    size = v;
                    return DefaultAsyncBuilder.Zero();
                }));
            }

            public override long Position
            {
                get
                {
                    return position;
                }
                set
                {
                    // The value is not checked against Length. Reads and writes clamp any
                    // overshoot instead.
                    this.position = value;
                }
            }

            public override FSharpAsync<int> ReadAsync(Memory<byte> buffer)
            {
                return DefaultAsyncBuilder.Delay(FuncConvert.FromFunc<Unit, FSharpAsync<int>>(__ =>
                {
                    base.check_closed();
                    // Bytes still available before the declared size; this can be negative when
                    // Position was set past Length, which is why the slice below clamps it at
                    // zero.
                    long length = this.size - this.position;

                    bool buffer_slice_smaller = length < buffer.Length;
                    // The read never goes past the declared size. A 4096-byte buffer with 1000
                    // bytes left is cut to 1000, and once Position reaches or passes Length the
                    // slice is empty.
                    Span<byte> buffer_slice = buffer_slice_smaller ? buffer.Span.Slice(0, (int)Math.Max(0L, length)) : buffer.Span;
                    // Reads go to the peer's byte map at the current position rather than the data
                    // channel. The position then advances only by the count actually copied, which
                    // may be fewer than requested.
                    int actual = peer.bytesMap.TryRead(buffer_slice, this.position);
                    this.position += actual;
                    return FSharpAsync.AwaitTask(Task.FromResult(actual));
                }));
            }

            public override FSharpAsync<Unit> WriteAsync(ReadOnlyMemory<byte> buffer)
            {
                return DefaultAsyncBuilder.Delay(FuncConvert.FromFunc<Unit, FSharpAsync<Unit>>(_arg6 =>
                {
                    base.check_closed();
                    ReadOnlyMemory<byte> memory = buffer;
                    // Room left before the declared size. A write is capped so the stream never
                    // sends past Length.
                    long num = size - position;
                    bool flag2 = num < buffer.Length;
                    ReadOnlyMemory<byte> lhs;
                    if (flag2)
                    {
                        // Clamping at zero makes a write at or past the end send nothing and
                        // finish quietly.
                        lhs = memory.Slice(0, (int)Math.Max(0L, num));
                    }
                    else
                    {
                        lhs = memory;
                    }
                    // An empty capped slice skips the send, so a zero-length buffer, or a write
                    // once the stream is full, completes without touching the channel.
                    bool flag = lhs.Length > 0;
                    if (flag)
                    {
                        ReadOnlyMemory<byte> memory2 = buffer.Slice(0, lhs.Length);

                        // The counters below are updated only after the send finishes, so a failed
                        // send leaves position and writtenSoFar unchanged.
                        return DefaultAsyncBuilder.Bind(send.Invoke(buffer.Slice(0, lhs.Length)), FuncConvert.FromFunc<Unit, FSharpAsync<Unit>>(_arg7 =>
                        {
                            writtenSoFar += lhs.Length;
                            // writtenSoFar counts bytes sent since the last FlushAsync and must
                            // never exceed Length. Because FlushAsync resets it to zero, this
                            // check covers only the bytes sent since the most recent flush.
                            bool flag3 = writtenSoFar > size;
                            if (flag3)
                            {
                                throw new InvalidDataException("Peer sent more bytes than it was supposed to");
                            }
                            position = position + memory2.Length;
                            // When the buffer was cut short, the rest is passed back into
                            // WriteAsync. With the capacity now used up, that call sees no room
                            // left and sends nothing, so the tail beyond Length is dropped rather
                            // than queued.
                            bool flag4 = lhs.Length == memory.Length;
                            if (!flag4)
                            {
                                ReadOnlyMemory<byte> buffer2 = memory.Slice(lhs.Length);
                                return WriteAsync(buffer2);
                            }
                            return DefaultAsyncBuilder.Zero();
                        }));
                    }
                    return DefaultAsyncBuilder.Zero();
                }));
            }

            public override void Close()
            {
                // Only a stream created to send requests does anything on close. Otherwise Close
                // returns without any effect.
                bool flag = sendRequests;
                if (flag)
                {
                    // The transfer request goes to the peer before the marker byte below is
                    // written.
                    transferRequest.send(peer);
                    // Sets the first byte of the writing buffer to the marker value 11, then
                    // writes the whole buffer through WriteAsync, so it is subject to the same
                    // Length cap as any other write.
                    writingBuffer.Span[0] = 11;
                    // Close does not wait for this write. StartImmediate runs it on the caller's
                    // thread up to its first suspension point, so a send failure is not reported
                    // to the caller of Close.
                    FSharpAsync.StartImmediate(WriteAsync(writingBuffer), null);
                    return;
                }
            }

        }

        public sealed partial class OpRequest : IEquatable<OpRequest>, IStructuralEquatable, IComparable<OpRequest>, IComparable, IStructuralComparable
        {
            [DebuggerNonUserCode]
            public int CompareTo(object obj)
            {

                // The plain cast throws InvalidCastException when given a different type.
                return this.CompareTo((OpRequest)(object)obj);
            }
            [DebuggerNonUserCode]
            public int CompareTo(object obj, IComparer comp)
            {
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
                        // The ordering goes field by field: dck first, then dcl, then dcm. The
                        // first field that differs decides the result, and null counts as smaller
                        // than any instance.
                        PathOp y = dck;
                        PathOp y2 = opRequest.dck;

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
                                long x = dcl;
                                long x2 = opRequest.dcl;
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
                                        int value = dcm;
                                        int value2 = opRequest.dcm;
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
                    int num = 0;
                    // This hash combines dcm, then dcl, then dck, in the reverse of the comparison
                    // order. The constant -1640531527 is the golden-ratio mixing constant, and
                    // each step folds in the previous value shifted left by 6 and right by 2.
                    num = -1640531527 + (dcm + ((num << 6) + (num >> 2)));
                    // The 64-bit dcl is folded into 32 bits by XOR-ing its low and high halves, so
                    // values that differ only in the upper half still hash differently.
                    num = -1640531527 + (((int)dcl ^ (int)(dcl >> 32)) + ((num << 6) + (num >> 2)));
                    num = -1640531527 + (dck.GetHashCode(comp) + ((num << 6) + (num >> 2)));
                    result = num;
                }
                return result;
            }



            [DebuggerNonUserCode]
            public sealed override int GetHashCode()
            {
                // The override goes through the structural hash with the generic comparer, so it
                // matches Equals, which also compares all three fields.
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
                    bool flag2 = obj is OpRequest;
                    if (flag2)
                    {
                        OpRequest opRequest = (OpRequest)obj;
                        PathOp y = this.dck;
                        PathOp y2 = opRequest.dck;
                        // Equality needs dck, dcl and dcm all to match, the same fields the
                        // ordering uses, so equal requests compare as 0.
                        bool flag3 = y.Equals(y2, comp);
                        if (flag3)
                        {
                            bool flag4 = this.dcl == opRequest.dcl;
                            if (flag4)
                            {
                                bool flag5 = this.dcm == opRequest.dcm;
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
                        PathOp y = this.dck;
                        PathOp y2 = opRequest.dck;
                        // Here dck is compared with its own Equals rather than through a supplied
                        // comparer.
                        bool flag4 = y.Equals(y2);
                        if (flag4)
                        {
                            bool flag5 = this.dcl == opRequest.dcl;
                            if (flag5)
                            {
                                bool flag6 = this.dcm == opRequest.dcm;
                                result = flag6;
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
                // Any object that is not an OpRequest, including null, is unequal rather than
                // causing an exception.
                return obj is OpRequest && this.Equals((OpRequest)obj);
            }
        }



        /// <summary>
        /// A union with a single case, Transfer, that wraps a TransferRequest. Because there is
        /// only one case, Tag is always 0, and equality, ordering and hashing all go straight to
        /// the wrapped request.
        /// </summary>
        [Serializable]
        [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
        [DebuggerDisplay("{__DebugDisplay(),nq}")]
        [CompilationMapping(SourceConstructFlags.SumType)]
        public sealed class PeerDataChannelMsg : IEquatable<PeerDataChannelMsg>, IStructuralEquatable, IComparable<PeerDataChannelMsg>, IComparable, IStructuralComparable
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly TransferRequest item;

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
                    return 0;
                }
            }

            [SpecialName, DebuggerNonUserCodeAttribute]
            internal object __DebugDisplay()
            {
                return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<PeerDataChannelMsg, string>>(new PrintfFormat<FSharpFunc<PeerDataChannelMsg, string>, Unit, string, string, string>("%+0.8A")).Invoke(this);
            }



            public override string ToString()
            {
                return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<PeerDataChannelMsg, string>>(new PrintfFormat<FSharpFunc<PeerDataChannelMsg, string>, Unit, string, string, PeerDataChannelMsg>("%+A")).Invoke(this);
            }


            [DebuggerNonUserCodeAttribute]
            public int CompareTo(PeerDataChannelMsg obj)
            {
                bool flag = this == null;
                int result;
                if (flag)
                {
                    // A null message sorts before any non-null one, and two nulls compare as
                    // equal.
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
                        // This overload uses the generic comparer. The overload that takes a
                        // comparer passes the caller's comparer on to the wrapped request instead.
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
                return this.CompareTo((PeerDataChannelMsg)obj);
            }
            [DebuggerNonUserCodeAttribute]
            public int CompareTo(object obj, IComparer comp)
            {
                // A plain cast, so an argument of another type throws here instead of being
                // ordered.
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
                    // With a single case there is no tag to mix into the hash, so the hash is the
                    // wrapped request's hash passed once through the same golden-ratio step.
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
                        // When both messages are non-null, equality depends entirely on the
                        // wrapped TransferRequest.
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

                return obj is PeerDataChannelMsg && this.Equals((PeerDataChannelMsg)obj);
            }

        }
    }
}
