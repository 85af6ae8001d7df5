/*
 * Keeps stream contents in memory, either as a list of byte buckets (MemoryStream) or as one
 * contiguous buffer (SimpleMemoryStream), behind the async IStream operations. The bucketed
 * stream's length arithmetic assumes every bucket except the last holds exactly bucketSize bytes,
 * and SetLength keeps that shape when it grows or shrinks. Its reads and writes go to readMemory
 * and writeMemory under a lock on the bucket list, which SetLengthAsync also takes. Each operation
 * is wrapped in Delay, so its work runs only when the returned computation is started.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using FSharp.Control;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Collections;
namespace WelsaRen
{
    public static partial class Streams
    {
        [Serializable]
        public partial class MemoryStream : IStream
        {
            /// <summary>
            /// Expected shape: full bucketSize entries followed by one last entry that may be
            /// shorter; the list object also serves as the lock for reads, writes and resizes.
            /// </summary>
            internal List<Memory<byte>> buckets;
            internal int bucketSize;
            /// <summary>
            /// A long copy of bucketSize, so offsets such as bucketSize times a bucket count are
            /// computed in 64 bits rather than int.
            /// </summary>
            internal long bucketSizeL;
            /// <summary>
            /// Stored as given by the Position setter; nothing here clamps it to Length.
            /// </summary>
            internal long position;
            public MemoryStream(int bucketSize, List<Memory<byte>> buckets)
            {
                this.buckets = buckets;
                this.bucketSize = bucketSize;
                this.bucketSizeL = (long)bucketSize;
                this.position = 0L;
            }
            public override long Length => this.GetLength();
            public override long Position { get => this.position; set => this.position = value; }
            public override FSharpAsync<int> ReadAsync(Memory<byte> buffer)
            {
                // Streams opened on one file share its buckets, and a write may replace one: the
                // buckets are read, written and resized one stream at a time.
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<int>(FSharpFunc<Unit, FSharpAsync<int>>.FromConverter((unitVar) => { lock (buckets) { return ExtraTopLevelOperators.DefaultAsyncBuilder.Return<int>(readMemory(this, buffer, null)); } }));
            }
            public override FSharpAsync<Unit> WriteAsync(ReadOnlyMemory<byte> buffer)
            {
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>(FSharpFunc<Unit, FSharpAsync<Unit>>.FromConverter((unitVar) => { lock (buckets) { writeMemory(this, buffer, null); } return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero(); }));
            }
            /// <summary>
            /// The buckets belong to the store that handed them out, so closing keeps them.
            /// </summary>
            public override void Close()
            {
            }
            /// <summary>
            /// Relies on the bucket shape rather than summing every bucket: with bucketSize 4 and
            /// three buckets whose last holds 2 bytes, the length is 4 * 2 + 2 = 10.
            /// </summary>
            internal long GetLength()
            {
                if (buckets.Count == 0) return 0L;
                if (buckets.Count == 1) { var buffer = buckets[0]; return (long)buffer.Length; }
                else { var buffer = buckets[buckets.Count - 1]; return (this.bucketSizeL * (long)(buckets.Count - 1)) + (long)buffer.Length; }
            }
            /// <summary>
            /// Grows by zero-filling and shrinks by dropping whole buckets then trimming the last
            /// one; it does not lock, so callers hold the bucket lock as SetLengthAsync does.
            /// </summary>
            internal void SetLength(long v)
            {
                var length = this.GetLength();
                if (v == length) return;
                else if (v > length)
                {
                    // With no data there is no partial bucket to top up, so all v bytes go to AppendBuckets.
                    if (length == 0L || buckets.Count == 0)
                        AppendBuckets(this, v);
                    else
                    {
                        var buffer_ = buckets[buckets.Count - 1];
                        // Bytes used in the last bucket: bucketSize 4 and length 6 give idx 2;
                        // length 8 gives idx 0, which currIdx turns into a full 4.
                        var idx = (int)(length % this.bucketSizeL);
                        var currIdx = (length != 0L && idx == 0) ? this.bucketSize : idx;
                        var toAdd = (v - length);
                        // Free room left in the last bucket before a new one is needed; 0 when it
                        // is full.
                        var empty = this.bucketSize - currIdx;
                        // Example: bucketSize 4, length 6, v 7 gives toAdd 1 and empty 2, so the
                        // last bucket is just widened to 3 bytes.
                        if (toAdd <= empty)
                        {
                            // A Memory cannot be resized, so a larger zeroed array replaces the
                            // last bucket after the old bytes are copied in.
                            var tmp = new Memory<byte>(ArrayModule.ZeroCreate<byte>(currIdx + (int)toAdd));
                            buffer_.CopyTo(tmp);
                            buckets[buckets.Count - 1] = tmp;
                        }
                        else
                        {
                            // The last bucket is padded to a full bucketSize first, so the
                            // invariant in GetLength holds before AppendBuckets is given the bytes that did
                            // not fit.
                            if (buffer_.Length != this.bucketSize)
                            {
                                var tmp = new Memory<byte>(ArrayModule.ZeroCreate<byte>(this.bucketSize));
                                buffer_.CopyTo(tmp);
                                buckets[buckets.Count - 1] = tmp;
                            }
                            // Continuing the example with v 12: toAdd 6 and empty 2, so the last
                            // bucket is padded to 4 and 4 further bytes are appended.
                            AppendBuckets(this, toAdd - empty);
                        }
                    }
                }
                else
                {
                    if (v == 0L)
                        buckets.Clear();
                    else
                    {
                        // Ceiling of v / bucketSize, the bucket count the new length needs:
                        // bucketSize 4 and v 5 give 2 buckets, v 8 also gives 2.
                        var num = (int)((v + (this.bucketSizeL - 1L)) / this.bucketSizeL);
                        var idx = (int)(v % this.bucketSizeL);
                        // Length the last bucket must end up with: v 5 gives 1, while v 8 gives 0,
                        // which means the last bucket stays full at 4.
                        var idx_ = (idx != 0) ? idx : this.bucketSize;
                        if (buckets.Count > num) buckets.RemoveRange(num, buckets.Count - num);
                        var buffer_ = buckets[buckets.Count - 1];
                        if (buffer_.Length != idx_)
                        {
                            var tmp = new Memory<byte>(ArrayModule.ZeroCreate<byte>(idx_));
                            // Only the bytes that exist are copied, so a last bucket shorter than
                            // idx_ is zero-padded instead of over-read.
                            var ref0 = buffer_.Slice(0, Math.Min(buffer_.Length, idx_));
                            ref0.CopyTo(tmp);
                            buckets[buckets.Count - 1] = tmp;
                        }
                    }
                }
            }
            /// <summary>
            /// Returns the live list, so changes made through it are seen by this stream and by any
            /// other holder of the same list.
            /// </summary>
            public List<Memory<byte>> Buckets
            {
                [DebuggerNonUserCode]
                get { return this.buckets; }
            }
            /// <summary>
            /// All data already lives in memory, so flushing completes at once.
            /// </summary>
            public override FSharpAsync<Unit> FlushAsync()
            {
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>(FSharpFunc<Unit, FSharpAsync<Unit>>.FromConverter((unitVar) => ExtraTopLevelOperators.DefaultAsyncBuilder.Zero()));
            }
            public override FSharpAsync<Unit> SetLengthAsync(long v)
            {
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>(FSharpFunc<Unit, FSharpAsync<Unit>>.FromConverter((unitVar) => { lock (buckets) { SetLength(v); } return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero(); }));
            }
        }
        [Serializable]
        public partial class SimpleMemoryStream : IStream
        {
            /// <summary>
            /// Setting it replaces the contents wholesale; the position is left as it was.
            /// </summary>
            public Memory<byte> Buffer { [DebuggerNonUserCode] get; [DebuggerNonUserCode] set; }
            public override long Length => this.Buffer.Length;
            internal long position;
            public SimpleMemoryStream(Memory<byte> buffer)
            {
                this.Buffer = buffer;
                this.position = 0L;
            }
            public override long Position { get => this.position; set => this.position = value; }
            public override void Close()
            {
            }
            public override FSharpAsync<Unit> SetLengthAsync(long v)
            {
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>(FSharpFunc<Unit, FSharpAsync<Unit>>.FromConverter((unitVar) =>
                {
                    var preLength = this.Buffer.Length;
                    if (v < preLength)
                        this.Buffer = this.Buffer.Slice(0, (int)v).ToArray();
                    else if (v > preLength)
                    {
                        // New bytes beyond the old length come from a fresh zeroed array.
                        var tmpBuffer = new Memory<byte>(new byte[v]);
                        this.Buffer.CopyTo(tmpBuffer);
                        this.Buffer = tmpBuffer;
                    }
                    return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
                }));
            }
            /// <summary>
            /// Inserts rather than overwrites: with Buffer "ABCD", position 1 and input "xy", the
            /// buffer becomes "AxyBCD" and position moves to 3.
            /// </summary>
            public override FSharpAsync<Unit> WriteAsync(ReadOnlyMemory<byte> buffer)
            {
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>(FSharpFunc<Unit, FSharpAsync<Unit>>.FromConverter((unitVar) =>
                {
                    // Grows the buffer by the input length first, so the shifted tail has room; in
                    // the example "ABCD" becomes "ABCD" plus two zeros.
                    var computation1 = this.SetLengthAsync((long)(int)(((long)this.Buffer.Length) + ((long)buffer.Length)));
                    FSharpFunc<Unit, FSharpAsync<Unit>> binder = FSharpFunc<Unit, FSharpAsync<Unit>>.FromConverter((unitVar0) =>
                    {
                        // Snapshot of everything from the position on, taken before any byte is
                        // moved so the shift cannot overwrite its own source.
                        var tmpBuffer = new Memory<byte>(new byte[this.Buffer.Length - ((int)this.position)]);
                        this.Buffer.Slice((int)this.position).CopyTo(tmpBuffer);
                        // Moves the old tail right by the input length, dropping the zero padding
                        // just added: "BCD" lands at offset 3, giving "ABCBCD".
                        tmpBuffer.Slice(0, tmpBuffer.Length - buffer.Length).CopyTo(this.Buffer.Slice(((int)this.position) + buffer.Length));
                        // Writing the input last fills the gap opened at the position, giving
                        // "AxyBCD".
                        buffer.CopyTo(this.Buffer.Slice((int)this.position));
                        this.position += buffer.Length;
                        return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
                    });
                    return ExtraTopLevelOperators.DefaultAsyncBuilder.Bind(computation1, binder);
                }));
            }
            public override FSharpAsync<int> ReadAsync(Memory<byte> buffer)
            {
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<int>(FSharpFunc<Unit, FSharpAsync<int>>.FromConverter((unitVar) =>
                {
                    // Bytes to copy, clamped to what remains after the position and to the
                    // caller's buffer; a position at or past the end yields 0.
                    var delta = Math.Max(0, Math.Min(this.Buffer.Length - ((int)this.position), buffer.Length));
                    if (delta > 0)
                        this.Buffer.Slice((int)this.position, delta).CopyTo(buffer);
                    // A zero-length read leaves the position unchanged, and the 0 return tells the
                    // caller the end was reached.
                    this.position += delta;
                    return ExtraTopLevelOperators.DefaultAsyncBuilder.Return<int>(delta);
                }));
            }
            /// <summary>
            /// Nothing is buffered apart from Buffer itself, so there is nothing to flush.
            /// </summary>
            public override FSharpAsync<Unit> FlushAsync()
            {
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>(FSharpFunc<Unit, FSharpAsync<Unit>>.FromConverter((unitVar) => ExtraTopLevelOperators.DefaultAsyncBuilder.Zero()));
            }
        }
    }
}
