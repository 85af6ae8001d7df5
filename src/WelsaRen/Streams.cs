/*
 * Tracks which byte ranges of a cached stream have been downloaded, implements reads and writes
 * for a memory stream split into fixed-size buckets, and copies one async stream into another with
 * a pair of buffers. For the cache, downloadedRangesFor and markDownloaded read and update the
 * CachedStream's sortedDownloadedRanges list, a sorted list of start/end pairs, for the span from
 * its position up to an end offset. The memory-stream helpers turn a position into a bucket number
 * and an offset inside that bucket, copy the part in the first bucket, and hand the rest to a loop
 * that works one whole bucket at a time. The copy is a chain of F# async steps: copyChunk defers a
 * CopyChunkStep, which writes one buffer while reading into the other. BindCopyStep then passes
 * control to ContinueCopy, which reports progress, swaps buffers through a shared index ref and
 * calls copyChunk again until a read yields no bytes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Core.CompilerServices;

namespace WelsaRen
{
    [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Module)]
    public static partial class Streams
    {
        /// <summary>
        /// read is the number of bytes already in buffers[index.contents], waiting to be written to
        /// s. Delay postpones building the step until the async runs, so CopyChunkStep reads the
        /// source Position when the step starts, not when copyChunk is called.
        /// </summary>
        internal static FSharpAsync<Unit> copyChunk(global::WelsaRen.Streams.IStream @this, global::WelsaRen.Streams.IStream s, global::Microsoft.FSharp.Core.FSharpFunc<long, global::Microsoft.FSharp.Core.Unit> onCopy, int bufferLength, global::System.Int64 endPosition, global::System.Int64 startPosition, global::System.Memory<byte>[] buffers, global::Microsoft.FSharp.Core.FSharpRef<int> index, int read) =>
            global::Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<global::Microsoft.FSharp.Core.Unit>(new global::WelsaRen.Streams.CopyChunkStep(@this, s, onCopy, bufferLength, endPosition, startPosition, buffers, index, read));

        /// <summary>
        /// Returns the comparer that downloadedRangesFor passes to BinarySearch;
        /// RangeOverlapComparer decides which stored range counts as a match for the requested
        /// span.
        /// </summary>
        internal static global::System.Collections.Generic.IComparer<global::System.Tuple<a, a>> rangeComparer<a>() => new global::WelsaRen.Streams.RangeOverlapComparer<a>();

        /// <summary>
        /// Starting from the index acc, steps by toAdd (-1 or 1) toward compareIndex while the next
        /// range still overlaps the span from position to endL. It returns the last overlapping
        /// index it reached, and stops at once if acc already equals compareIndex.
        /// </summary>
        internal static int findRangeBound(global::WelsaRen.Streams.CachedStream @this, global::System.Int64 endL, int acc, int compareIndex, int toAdd)
        {
            while (true)
            {
                if (acc != compareIndex)
                {
                    int num = acc + toAdd;
                    global::System.Tuple<long, long> tuple = @this.sortedDownloadedRanges[num];
                    var rangeS = tuple.Item1;
                    var rangeE = tuple.Item2;
                    // A half-open overlap test: a range ending exactly at position, or starting
                    // exactly at endL, does not count. For example, with position 10 the range
                    // (0,10) fails because 10 < 10 is false.
                    if (@this.position < rangeE && rangeS < endL)
                    {
                        acc = num;
                        continue;
                    }
                }
                break;
            }
            return acc;
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal static global::System.Tuple<long, long>[] downloadedRangesFor(global::WelsaRen.Streams.CachedStream @this, global::System.Int64 endL, global::Microsoft.FSharp.Core.Unit unitVar0)
        {
            // The wanted span runs from the stream's current position up to endL.
            var startEnd = new global::System.Tuple<long, long>(@this.position, endL);
            var cmp = rangeComparer<long>();
            // BinarySearch only works if sortedDownloadedRanges is kept in sorted order, which
            // markDownloaded maintains. A negative result means no stored range compares equal
            // under the comparer.
            int num = @this.sortedDownloadedRanges.BinarySearch(startEnd, cmp);
            if (num < 0)
            {
                return global::System.Array.Empty<global::System.Tuple<long, long>>();
            }
            // Widens the match in both directions so the result covers every neighbouring range
            // that overlaps, not just the one BinarySearch landed on. With ranges
            // (0,10),(20,30),(40,50), position 25, endL 45 and a hit at index 1, the left walk
            // stops at once and the right walk reaches index 2.
            int prevIndex = findRangeBound(@this, endL, num, 0, -1);
            int nextIndex = findRangeBound(@this, endL, num, @this.sortedDownloadedRanges.Count - 1, 1);
            // The bounds are inclusive, so the count is nextIndex - prevIndex + 1. In the example
            // above that is 2 - 1 + 1 = 2, giving (20,30),(40,50) as a copied array, so callers do
            // not share the list.
            return @this.sortedDownloadedRanges.GetRange(prevIndex, nextIndex - prevIndex + 1).ToArray();
        }

        /// <summary>
        /// Returns the comparer that markDownloaded passes to BinarySearch; OverlapComparer decides
        /// what counts as a match there.
        /// </summary>
        internal static global::System.Collections.Generic.IComparer<global::System.Tuple<a, a>> mergeComparer<a>() => new global::WelsaRen.Streams.OverlapComparer<a>();

        /// <summary>
        /// Uses the same walk and the same half-open overlap test as findRangeBound. Ranges that
        /// only touch the new span are not picked up here; markDownloaded joins them afterwards.
        /// </summary>
        internal static int findMergeBound(global::WelsaRen.Streams.CachedStream @this, global::System.Int64 endL, int acc, int compareIndex, int toAdd)
        {
            while (true)
            {
                if (acc != compareIndex)
                {
                    int num = acc + toAdd;
                    global::System.Tuple<long, long> tuple = @this.sortedDownloadedRanges[num];
                    var rangeS = tuple.Item1;
                    var rangeE = tuple.Item2;
                    if (@this.position < rangeE && rangeS < endL)
                    {
                        acc = num;
                        continue;
                    }
                }
                break;
            }
            return acc;
        }

        /// <summary>
        /// Records the span from position to endL as downloaded. It either widens and merges the
        /// overlapping ranges or inserts a new range, so the list stays sorted with no overlapping
        /// entries. With (0,10),(15,25),(30,40), position 18 and endL 32, the two right ranges
        /// collapse into (15,40).
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal static void markDownloaded(global::WelsaRen.Streams.CachedStream @this, global::System.Int64 endL, global::Microsoft.FSharp.Core.Unit unitVar0)
        {
            var startEnd = new global::System.Tuple<long, long>(@this.position, endL);
            var cmp = mergeComparer<long>();
            // On a miss, the pair (0,0) and an empty array serve as the result, and the empty
            // array sends control to the insertion branch below.
            global::System.Tuple<int, int, global::System.Tuple<long, long>[]> tuple2 = default;
            int num = @this.sortedDownloadedRanges.BinarySearch(startEnd, cmp);
            if (num < 0)
            {
                tuple2 = new global::System.Tuple<int, int, global::System.Tuple<long, long>[]>(0, 0, global::System.Array.Empty<global::System.Tuple<long, long>>());
            }
            else
            {
                var prevIndex = findMergeBound(@this, endL, num, 0, -1);
                var nextIndex = findMergeBound(@this, endL, num, @this.sortedDownloadedRanges.Count - 1, 1);
                tuple2 = new global::System.Tuple<int, int, global::System.Tuple<long, long>[]>(prevIndex, nextIndex, @this.sortedDownloadedRanges.GetRange(prevIndex, nextIndex - prevIndex + 1).ToArray());
            }
            global::System.Tuple<int, int, global::System.Tuple<long, long>[]> tuple = tuple2;
            num = tuple.Item1;
            var nextIndex1 = tuple.Item2;
            global::System.Tuple<long, long>[] res1 = tuple.Item3;
            // res1 is non-empty only when BinarySearch found a match, because the found index
            // itself is always in the slice.
            if (res1.Length != 0)
            {
                var startL = @this.sortedDownloadedRanges[num].Item1;
                var endLL = @this.sortedDownloadedRanges[nextIndex1].Item2;
                // The merged range is the union of the run found and the new span. In the example,
                // min(15,18)=15 and max(40,32)=40.
                var newStartL = Math.Min(startL, @this.position);
                var newEndLL = Math.Max(endLL, endL);
                // When a single stored range already covers the span, nothing changes and the list
                // is left as it is.
                if ((nextIndex1 != num) || (newStartL != startL) || (newEndLL != endLL))
                {
                    // The whole overlapping run is replaced by one merged range at the same index,
                    // which keeps the order.
                    @this.sortedDownloadedRanges.RemoveRange(num, nextIndex1 - num + 1);
                    @this.sortedDownloadedRanges.Insert(num, Tuple.Create(newStartL, newEndLL));
                    var prevIndex = num - 1;
                    int nextIndex;
                    // The left neighbour was skipped by the strict overlap test. If it ends at or
                    // after the merged start, for example (0,15) before (15,40), it absorbs the
                    // merged range: touching ranges join here because the test is >=.
                    if (prevIndex >= 0 && @this.sortedDownloadedRanges[prevIndex].Item2 >= @this.sortedDownloadedRanges[num].Item1)
                    {
                        @this.sortedDownloadedRanges[prevIndex] = Tuple.Create(@this.sortedDownloadedRanges[prevIndex].Item1, @this.sortedDownloadedRanges[num].Item2);
                        @this.sortedDownloadedRanges.RemoveAt(num);
                        nextIndex = prevIndex;
                    }
                    else
                    {
                        nextIndex = num;
                    }
                    // After any left merge, nextIndex points at the merged range, and the
                    // neighbour to check next sits just after it.
                    var rightIndex = (nextIndex + 1);
                    // A right neighbour that starts at or before the merged end, for example
                    // (40,50) after (15,40), is folded in so touching ranges become one.
                    if (rightIndex < @this.sortedDownloadedRanges.Count && (@this.sortedDownloadedRanges[rightIndex].Item1 <= @this.sortedDownloadedRanges[nextIndex].Item2))
                    {
                        @this.sortedDownloadedRanges[nextIndex] = Tuple.Create(@this.sortedDownloadedRanges[nextIndex].Item1, @this.sortedDownloadedRanges[rightIndex].Item2);
                        @this.sortedDownloadedRanges.RemoveAt(rightIndex);
                        return;
                    }
                    return;
                }
                else
                {
                    return;
                }
            }
            else
            {
                // No stored range matched the span, so the new range is placed next to its
                // neighbours instead.
                if (@this.sortedDownloadedRanges.Count != 0)
                {
                    // Finds the last range that the IsRangeBeforePosition predicate accepts for
                    // this stream; the new span goes directly after it.
                    var rightIndex = @this.sortedDownloadedRanges.FindLastIndex(new global::System.Predicate<global::System.Tuple<long, long>>(new global::WelsaRen.Streams.IsRangeBeforePosition(@this).Invoke));
                    if (rightIndex >= 0)
                    {
                        var prev = @this.sortedDownloadedRanges[rightIndex];
                        var prevStartL = prev.Item1;
                        var prevEndL = prev.Item2;
                        // A range ending exactly at position is extended instead of adding a new
                        // entry. For example, (0,10) with position 10 and endL 15 becomes (0,15).
                        if (prevEndL == @this.position)
                        {
                            @this.sortedDownloadedRanges[rightIndex] = Tuple.Create(prevStartL, endL);
                            return;
                        }
                        else
                        {
                            @this.sortedDownloadedRanges.Insert(rightIndex + 1, Tuple.Create(@this.position, endL));
                            return;
                        }
                    }
                    else
                    {
                        // When the predicate accepts no range, the span is placed at the front.
                        @this.sortedDownloadedRanges.Insert(0, Tuple.Create(@this.position, endL));
                        return;
                    }
                }
                else
                {
                    // The first range recorded in an empty list is simply appended.
                    @this.sortedDownloadedRanges.Add(new global::System.Tuple<long, long>(@this.position, endL));
                    return;
                }
            }
        }

        /// <summary>
        /// Wraps the stream as a function value from a memory buffer to an async byte count, using
        /// ReadMemory.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal static global::Microsoft.FSharp.Core.FSharpFunc<global::System.Memory<byte>, global::Microsoft.FSharp.Control.FSharpAsync<int>> readFunc(global::WelsaRen.Streams.IStream stream) => new global::WelsaRen.Streams.ReadMemory(stream);

        /// <summary>
        /// Wraps the stream as a function value from a read-only buffer to an async unit, using
        /// WriteMemory.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal static global::Microsoft.FSharp.Core.FSharpFunc<global::System.ReadOnlyMemory<byte>, global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit>> writeFunc(global::WelsaRen.Streams.IStream stream) => new global::WelsaRen.Streams.WriteMemory(stream);

        /// <summary>
        /// Returns a function from Guid to IStream, built as a MakeCachedStream from the two
        /// accessor functions. Each call creates a fresh, empty list of pairs for it.
        /// </summary>
        [global::Microsoft.FSharp.Core.CompilationArgumentCountsAttribute(new int[] { 1, 1 })]
        public static global::Microsoft.FSharp.Core.FSharpFunc<global::System.Guid, global::WelsaRen.Streams.IStream> cachedStreamAccessor<a, b>(FSharpFunc<Guid, a> cacheStreamAccessor, FSharpFunc<Guid, b> streamToCacheAccessor) where a : Streams.IStream where b : global::WelsaRen.Streams.IStream
        {
            var accessors = new System.Collections.Generic.List<System.Tuple<long, long>>();
            return new global::WelsaRen.Streams.MakeCachedStream<a, b>(cacheStreamAccessor, streamToCacheAccessor, accessors);
        }

        /// <summary>
        /// Appends zero-filled buckets to cover lengthLeft bytes: full buckets of bucketSize, then
        /// one last bucket holding the remainder. With bucketSize 4, a lengthLeft of 10 adds
        /// buckets of 4, 4 and 2 bytes; a lengthLeft of 8 adds two buckets of 4. A lengthLeft of
        /// zero adds one empty bucket.
        /// </summary>
        internal static void AppendBuckets(WelsaRen.Streams.MemoryStream @this, long lengthLeft)
        {
            while (true)
            {
                if (lengthLeft <= @this.bucketSizeL)
                {
                    @this.buckets.Add(new Memory<byte>(global::Microsoft.FSharp.Collections.ArrayModule.ZeroCreate<byte>((int)lengthLeft)));
                    return;
                }
                else
                {
                    @this.buckets.Add(new Memory<byte>(global::Microsoft.FSharp.Collections.ArrayModule.ZeroCreate<byte>(@this.bucketSize)));
                    lengthLeft = lengthLeft - @this.bucketSizeL;
                }
            }
        }

        /// <summary>
        /// Continues a read whose currentPosition falls on a bucket boundary, copying from the
        /// start of each bucket into buffer at currentTarget. With bucketSize 4, target 2, count 7
        /// and position 4, it copies all of bucket 1, then the first 3 bytes of bucket 2.
        /// </summary>
        internal static void readFromBuckets(WelsaRen.Streams.MemoryStream @this, global::System.Memory<byte> buffer, int currentTarget, int currentCount, long currentPosition)
        {
            while (true)
            {
                var index = (int)(currentPosition / @this.bucketSizeL);
                // The last piece of a read takes only currentCount bytes from the start of its
                // bucket.
                if (currentCount <= @this.bucketSize)
                {
                    global::System.Memory<byte> bucket = @this.buckets[index];
                    global::System.Memory<byte> part = bucket.Slice(0, currentCount);
                    part.CopyTo(buffer.Slice(currentTarget));
                    return;
                }
                else
                {
                    global::System.Memory<byte> bucket2 = @this.buckets[index];
                    // A middle bucket is copied whole; the loop then moves the position, the
                    // remaining count and the target forward by one bucket.
                    bucket2.CopyTo(buffer.Slice(currentTarget));
                    currentPosition = currentPosition + @this.bucketSizeL;
                    currentCount = currentCount - @this.bucketSize;
                    currentTarget = currentTarget + @this.bucketSize;
                }
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal static int readMemory(WelsaRen.Streams.MemoryStream @this, global::System.Memory<byte> buffer, global::Microsoft.FSharp.Core.Unit unitVar0)
        {
            // len is the number of bytes left before the end, capped by the buffer length and
            // floored at 0. For example, length 10, position 8 and a 5-byte buffer give 2; a
            // position past the end gives 0.
            int len = (int)global::System.Math.Max(0L, global::System.Math.Min(@this.GetLength() - @this.position, (long)buffer.Length));
            if (len != 0)
            {
                // Splits the position into a bucket number and an offset in that bucket. With
                // bucketSize 4 and position 2, that is bucket 0, offset 2, with remnLen 2 bytes
                // left in the bucket.
                var index = (int)(@this.position / @this.bucketSizeL);
                var index1 = (int)(@this.position % @this.bucketSizeL);
                var remnLen = @this.bucketSize - index1;
                if (len <= remnLen)
                {
                    global::System.Memory<byte> bucket = @this.buckets[index];
                    global::System.Memory<byte> part = bucket.Slice(index1, len);
                    part.CopyTo(buffer);
                }
                else
                {
                    global::System.Memory<byte> bucket2 = @this.buckets[index];
                    global::System.Memory<byte> part2 = bucket2.Slice(index1);
                    part2.CopyTo(buffer);
                    // Fills the buffer from offset remnLen onward. The next source position is
                    // bucket-aligned, which is what readFromBuckets expects. For example, position
                    // 2 plus remnLen 2 gives 4.
                    readFromBuckets(@this, buffer, remnLen, len - remnLen, @this.position + (long)remnLen);
                }
                // Position moves forward only by the number of bytes actually copied.
                @this.position = @this.position + (long)len;
                return len;
            }
            else
            {
                // An empty buffer, or a position at or past the end, returns 0 and leaves the
                // position unchanged.
                return len;
            }
        }

        /// <summary>
        /// Mirror of readFromBuckets: it writes from buffer at currentSource into whole buckets,
        /// starting at a bucket-aligned currentPosition. The last piece fills only the first
        /// currentCount bytes of its bucket.
        /// </summary>
        internal static void writeToBuckets(WelsaRen.Streams.MemoryStream @this, global::System.ReadOnlyMemory<byte> buffer, int currentSource, int currentCount, long currentPosition)
        {
            while (true)
            {
                var index = (int)(currentPosition / @this.bucketSizeL);
                if (currentCount <= @this.bucketSize)
                {
                    global::System.ReadOnlyMemory<byte> part = buffer.Slice(currentSource, currentCount);
                    part.CopyTo(@this.buckets[index]);
                    return;
                }
                else
                {
                    global::System.ReadOnlyMemory<byte> part2 = buffer.Slice(currentSource, @this.bucketSize);
                    part2.CopyTo(@this.buckets[index]);
                    currentPosition = currentPosition + @this.bucketSizeL;
                    currentCount = currentCount - @this.bucketSize;
                    currentSource = currentSource + @this.bucketSize;
                }
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal static void writeMemory(WelsaRen.Streams.MemoryStream @this, global::System.ReadOnlyMemory<byte> buffer, global::Microsoft.FSharp.Core.Unit unitVar0)
        {
            // A write that would run past the end first raises the length to endPosition, before
            // any byte is copied into the buckets.
            var endPosition = @this.position + (long)buffer.Length;
            if (endPosition > @this.GetLength())
            {
                @this.SetLength(endPosition);
            }
            // An empty buffer can still pass through the length check above, but it copies nothing
            // and leaves the position where it was.
            if (buffer.Length != 0)
            {
                var index = (int)(@this.position / @this.bucketSizeL);
                var index1 = (int)(@this.position % @this.bucketSizeL);
                var remnLen = @this.bucketSize - index1;
                // Data that fits in the rest of the current bucket is copied at the bucket offset
                // in one step.
                if (buffer.Length <= remnLen)
                {
                    global::System.Memory<byte> bucket = @this.buckets[index];
                    buffer.CopyTo(bucket.Slice(index1));
                }
                else
                {
                    global::System.ReadOnlyMemory<byte> part = buffer.Slice(0, remnLen);
                    global::System.Memory<byte> bucket2 = @this.buckets[index];
                    part.CopyTo(bucket2.Slice(index1));
                    // The rest of the data, beyond the first remnLen bytes, starts at the next
                    // bucket boundary and is written there bucket by bucket.
                    writeToBuckets(@this, buffer, remnLen, buffer.Length - remnLen, @this.position + (long)remnLen);
                }
                // Position advances by the full buffer length, matching the bytes copied.
                @this.position = @this.position + (long)buffer.Length;
                return;
            }
        }

        /// <summary>
        /// The stream, or the first one it wraps (through cached and buffered streams), of type T; else None.
        /// </summary>
        public static global::Microsoft.FSharp.Core.FSharpOption<T> tryStream<T>(global::WelsaRen.Streams.IStream stream) where T : Streams.IStream
        {
            global::Microsoft.FSharp.Core.FSharpFunc<global::WelsaRen.Streams.IStream, global::Microsoft.FSharp.Core.FSharpOption<T>> cast = global::WelsaRen.Streams.FindWrappedStream<T>.Instance;
            return cast.Invoke(stream);
        }

        /// <summary>
        /// Passes the stream to the function held in ciw&lt;a&gt;.dqp and returns the option it
        /// yields.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static FSharpOption<a> dok<a>(global::WelsaRen.Streams.IStream stream) where a : global::WelsaRen.Streams.IStream
        {
            global::Microsoft.FSharp.Core.FSharpFunc<global::WelsaRen.Streams.IStream, global::Microsoft.FSharp.Core.FSharpOption<a>> cast = global::WelsaRen.Streams.ciw<a>.dqp;
            return cast.Invoke(stream);
        }

        /// <summary>
        /// Delay defers StreamToBytesBody, so the stream's length and position are read only when
        /// the returned async runs.
        /// </summary>
        public static global::Microsoft.FSharp.Control.FSharpAsync<byte[]> streamToBytes(global::WelsaRen.Streams.IStream stream) => global::Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<byte[]>(new global::WelsaRen.Streams.StreamToBytesBody(stream));

        [global::System.Serializable]
        [global::Microsoft.FSharp.Core.AbstractClassAttribute]
        [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
        public abstract partial class IStream : global::System.IDisposable
        {
            internal Guid context = default;
            public abstract long Length { get; }
            public abstract long Position { get; set; }

            public abstract Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit> SetLengthAsync(long length);

            public abstract Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit> WriteAsync(global::System.ReadOnlyMemory<byte> p0);

            /// <summary>
            /// Returns the number of bytes read; the copy loop treats 0 as the end of the source.
            /// </summary>
            public abstract Microsoft.FSharp.Control.FSharpAsync<int> ReadAsync(global::System.Memory<byte> p0);
            public abstract Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit> FlushAsync();

            public abstract void Close();

            /// <summary>
            /// Disposing an IStream closes it.
            /// </summary>
            public void Dispose() => this.Close();

            /// <summary>
            /// Readable and writable by default; subclasses override these to restrict access.
            /// </summary>
            public virtual bool CanRead => true;

            public virtual bool CanWrite => true;

            /// <summary>
            /// Builds a deferred CopyToBody from the given options. Nothing is read or written
            /// until the returned async runs.
            /// </summary>
            public global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit> CopyToAsync(global::WelsaRen.Streams.IStream s, [global::Microsoft.FSharp.Core.OptionalArgumentAttribute] global::Microsoft.FSharp.Core.FSharpOption<global::Microsoft.FSharp.Core.FSharpFunc<long, global::Microsoft.FSharp.Core.Unit>> onCopy, [global::Microsoft.FSharp.Core.OptionalArgumentAttribute] global::Microsoft.FSharp.Core.FSharpOption<bool> flush, [global::Microsoft.FSharp.Core.OptionalArgumentAttribute] global::Microsoft.FSharp.Core.FSharpOption<long> copyLimit, [global::Microsoft.FSharp.Core.OptionalArgumentAttribute] global::Microsoft.FSharp.Core.FSharpOption<int> bufferLength, [global::Microsoft.FSharp.Core.OptionalArgumentAttribute] global::Microsoft.FSharp.Core.FSharpOption<global::System.Memory<byte>[]> buffers)
            {
                return global::Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<global::Microsoft.FSharp.Core.Unit>(new global::WelsaRen.Streams.CopyToBody(this, s, onCopy, flush, copyLimit, bufferLength, buffers));
            }
        }

        /// <summary>
        /// A progress callback that ignores every count, shared through its single Instance.
        /// </summary>
        [global::System.Serializable]
        internal sealed class IgnoreCopyProgress : global::Microsoft.FSharp.Core.FSharpFunc<long, global::Microsoft.FSharp.Core.Unit>
        {
            internal static readonly global::WelsaRen.Streams.IgnoreCopyProgress Instance = new global::WelsaRen.Streams.IgnoreCopyProgress();

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal IgnoreCopyProgress()
            {
            }

            /// <summary>
            /// Returning null is how an F# unit value is represented here.
            /// </summary>
            public override Microsoft.FSharp.Core.Unit Invoke(global::System.Int64 _arg1) => null;
        }

        /// <summary>
        /// A step that returns an empty async. CopyChunkStep uses it in place of a read when there
        /// is nothing left to read.
        /// </summary>
        [global::System.Serializable]
        internal sealed class ZeroStep : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit>>
        {
            internal static readonly global::WelsaRen.Streams.ZeroStep Instance = new global::WelsaRen.Streams.ZeroStep();

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal ZeroStep()
            {
            }

            public override Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit> Invoke(global::Microsoft.FSharp.Core.Unit unitVar) => global::Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
        }

        [global::System.Serializable]
        internal sealed partial class ContinueCopy : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit>>
        {
            public global::WelsaRen.Streams.IStream @this;
            public global::WelsaRen.Streams.IStream s;
            public global::Microsoft.FSharp.Core.FSharpFunc<long, global::Microsoft.FSharp.Core.Unit> onCopy;
            public global::System.Int32 bufferLength;
            public global::System.Int64 endPosition;
            public global::System.Int64 startPosition;
            public global::System.Memory<byte>[] buffers;
            public global::Microsoft.FSharp.Core.FSharpRef<int> index;
            /// <summary>
            /// Holds the same copy state as CopyChunkStep. nextRead is the byte count the read just
            /// finished produced, and it becomes the amount to write in the next step.
            /// </summary>
            public global::System.Int32 nextRead;

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal ContinueCopy(global::WelsaRen.Streams.IStream @this, global::WelsaRen.Streams.IStream s, global::Microsoft.FSharp.Core.FSharpFunc<long, global::Microsoft.FSharp.Core.Unit> onCopy, int bufferLength, long endPosition, long startPosition, global::System.Memory<byte>[] buffers, global::Microsoft.FSharp.Core.FSharpRef<int> index, int nextRead)
            {
                this.@this = @this;
                this.s = s;
                this.onCopy = onCopy;
                this.bufferLength = bufferLength;
                this.endPosition = endPosition;
                this.startPosition = startPosition;
                this.buffers = buffers;
                this.index = index;
                this.nextRead = nextRead;
            }

            /// <summary>
            /// Runs after both the write and the read of a step have finished.
            /// </summary>
            public override Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit> Invoke(global::Microsoft.FSharp.Core.Unit _arg2)
            {
                // Reports progress as the bytes read from the source since startPosition. This
                // count includes the chunk read in this step, even though it is not written yet.
                this.onCopy.Invoke(this.@this.Position - this.startPosition);
                // A zero or negative nextRead means the limit or the source end was reached and the
                // final chunk has been written, so the copy ends.
                if (this.nextRead > 0)
                {
                    // Flipping the index swaps the roles of the two buffers, so the one just read
                    // into becomes the next one written from; a single buffer keeps index 0.
                    this.index.contents = (this.index.contents ^ 1) % this.buffers.Length;//minimise realocation as its a ring buffer
                    // The next step writes the nextRead bytes that now sit in the buffer the new
                    // index points to.
                    return global::WelsaRen.Streams.copyChunk(this.@this, this.s, this.onCopy, this.bufferLength, this.endPosition, this.startPosition, this.buffers, this.index, this.nextRead);
                }
                else
                {
                    return global::Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
                }
            }
        }

        /// <summary>
        /// Joins an async with its continuation through AsyncPrimitives.Bind: it runs computation,
        /// then hands its unit result to binder.
        /// </summary>
        [global::System.Serializable]
        internal sealed class BindCopyStep : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Control.AsyncActivation<global::Microsoft.FSharp.Core.Unit>, global::Microsoft.FSharp.Control.AsyncReturn>
        {
            [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit> computation;
            [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit>> binder;

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal BindCopyStep(global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit> computation, global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit>> binder)
            {
                this.computation = computation;
                this.binder = binder;
            }

            public override global::Microsoft.FSharp.Control.AsyncReturn Invoke(global::Microsoft.FSharp.Control.AsyncActivation<global::Microsoft.FSharp.Core.Unit> ctxt) => global::Microsoft.FSharp.Control.AsyncPrimitives.Bind<global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Core.Unit>(ctxt, this.computation, this.binder);
        }

        [global::System.Serializable]
        internal sealed partial class CopyChunkStep : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit>>
        {
            public global::WelsaRen.Streams.IStream @this;
            public global::WelsaRen.Streams.IStream s;
            public global::Microsoft.FSharp.Core.FSharpFunc<long, global::Microsoft.FSharp.Core.Unit> onCopy;
            public global::System.Int32 bufferLength;
            public global::System.Int64 endPosition;
            public global::System.Int64 startPosition;
            public global::System.Memory<byte>[] buffers;
            /// <summary>
            /// A ref cell shared by every step of one copy. CopyChunkStep reads it and ContinueCopy
            /// flips it, so all steps agree on which buffer holds the pending data.
            /// </summary>
            public global::Microsoft.FSharp.Core.FSharpRef<int> index;
            /// <summary>
            /// read is the byte count waiting in buffers[index.contents], to be written in this
            /// step.
            /// </summary>
            public global::System.Int32 read;

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal CopyChunkStep(global::WelsaRen.Streams.IStream @this, global::WelsaRen.Streams.IStream s, global::Microsoft.FSharp.Core.FSharpFunc<long, global::Microsoft.FSharp.Core.Unit> onCopy, int bufferLength, long endPosition, long startPosition, global::System.Memory<byte>[] buffers, global::Microsoft.FSharp.Core.FSharpRef<int> index, int read)
            {
                this.@this = @this;
                this.s = s;
                this.onCopy = onCopy;
                this.bufferLength = bufferLength;
                this.endPosition = endPosition;
                this.startPosition = startPosition;
                this.buffers = buffers;
                this.index = index;
                this.read = read;
            }

            /// <summary>
            /// Performs one copy step: write the pending bytes, read the next chunk, then hand both
            /// results to ContinueCopy.
            /// </summary>
            public override Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit> Invoke(global::Microsoft.FSharp.Core.Unit unitVar)
            {
                // The read size is the smaller of the bytes left before endPosition and one
                // buffer. For example, endPosition 100, Position 90 and bufferLength 32 give 10. A
                // Position at or past endPosition gives 0 or less, so no read happens.
                int len = (int)global::System.Math.Min(this.endPosition - this.@this.Position, (long)this.bufferLength);
                global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit> firstTask;
                var blank = default(ArrayCollector<FSharpAsync<Unit>>);
                // readCount stays 0 when the read is skipped, so ContinueCopy then sees a nextRead
                // of 0 and ends the copy.
                var readCount = new FSharpRef<int>(0);
                // Writes the chunk already read into the current buffer while the next chunk is
                // read into the other buffer, so the read and the write never share memory. With
                // only one buffer, the read goes into that buffer after the write.
                blank.Add(this.s.WriteAsync(this.buffers[this.index.contents].Slice(0, this.read)));
                // With nothing left to read, the read is skipped and a no-op takes its place, so
                // the pair still has two members.
                if (len > 0)
                    blank.Add(ExtraTopLevelOperators.DefaultAsyncBuilder.Bind<int, Unit>(this.@this.ReadAsync(this.buffers[(this.index.contents ^ 1) % this.buffers.Length].Slice(0, len)), FSharpFunc<int, FSharpAsync<Unit>>.FromConverter(n => { readCount.contents = n; return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero(); })));
                else
                    blank.Add(ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>(global::WelsaRen.Streams.ZeroStep.Instance));
                // Close turns the collected operations, always one write and one read or no-op,
                // into the sequence passed to Parallel.
                IEnumerable<FSharpAsync<Unit>> tasks = blank.Close();
                // Both operations must finish before ContinueCopy swaps buffers. Otherwise the
                // next read could overwrite data the write is still using. One buffer runs them
                // one at a time, the write first.
                firstTask = FSharpAsync.Ignore<Unit[]>(FSharpAsync.Parallel<Unit>(tasks, this.buffers.Length > 1 ? null : FSharpOption<int>.Some(1)));
                // The number of bytes ReadAsync returned is passed as the byte count for the next
                // write, so a short read writes only the bytes actually read.
                FSharpFunc<Unit, FSharpAsync<Unit>> secTask = FSharpFunc<Unit, FSharpAsync<Unit>>.FromConverter(u => new global::WelsaRen.Streams.ContinueCopy(this.@this, this.s, this.onCopy, this.bufferLength, this.endPosition, this.startPosition, this.buffers, this.index, readCount.contents).Invoke(u));
                // The resulting async runs the write and the read together, then hands control to
                // ContinueCopy.
                return global::Microsoft.FSharp.Control.AsyncPrimitives.MakeAsync<Unit>(new global::WelsaRen.Streams.BindCopyStep(firstTask, secTask));
            }
        }

        [global::System.Serializable]
        internal sealed partial class CopyAfterRead : global::Microsoft.FSharp.Core.FSharpFunc<global::System.Int32, global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit>>
        {
            public global::WelsaRen.Streams.IStream @this;
            public global::WelsaRen.Streams.IStream s;
            public global::Microsoft.FSharp.Core.FSharpFunc<long, global::Microsoft.FSharp.Core.Unit> onCopy;
            public global::System.Int32 bufferLength;
            public global::System.Int64 endPosition;
            public global::System.Int64 startPosition;
            public global::Microsoft.FSharp.Core.FSharpRef<int> index;
            public global::System.Memory<byte>[] buffers;

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal CopyAfterRead(global::WelsaRen.Streams.IStream @this, global::WelsaRen.Streams.IStream s, global::Microsoft.FSharp.Core.FSharpFunc<long, global::Microsoft.FSharp.Core.Unit> onCopy, int bufferLength, long endPosition, long startPosition, global::Microsoft.FSharp.Core.FSharpRef<int> index, global::System.Memory<byte>[] buffers)
            {
                this.@this = @this;
                this.s = s;
                this.onCopy = onCopy;
                this.bufferLength = bufferLength;
                this.endPosition = endPosition;
                this.startPosition = startPosition;
                this.index = index;
                this.buffers = buffers;
            }

            /// <summary>
            /// Takes a byte count produced by an earlier read and starts copyChunk with it, as the
            /// amount already sitting in buffers[index.contents].
            /// </summary>
            public override Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit> Invoke(global::System.Int32 _arg1) => global::WelsaRen.Streams.copyChunk(this.@this, this.s, this.onCopy, this.bufferLength, this.endPosition, this.startPosition, this.buffers, this.index, _arg1);
        }

        /// <summary>
        /// Binds an async int, such as a read's byte count, to a continuation that returns an async
        /// unit.
        /// </summary>
        [global::System.Serializable]
        internal sealed class BindRead : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Control.AsyncActivation<global::Microsoft.FSharp.Core.Unit>, global::Microsoft.FSharp.Control.AsyncReturn>
        {
            [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public global::Microsoft.FSharp.Control.FSharpAsync<int> computation;
            [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public global::Microsoft.FSharp.Core.FSharpFunc<global::System.Int32, global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit>> binder;

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal BindRead(global::Microsoft.FSharp.Control.FSharpAsync<int> computation, global::Microsoft.FSharp.Core.FSharpFunc<global::System.Int32, global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit>> binder)
            {
                this.computation = computation;
                this.binder = binder;
            }

            public override global::Microsoft.FSharp.Control.AsyncReturn Invoke(global::Microsoft.FSharp.Control.AsyncActivation<global::Microsoft.FSharp.Core.Unit> ctxt) => global::Microsoft.FSharp.Control.AsyncPrimitives.Bind<global::Microsoft.FSharp.Core.Unit, int>(ctxt, this.computation, this.binder);
        }

        /// <summary>
        /// Completes the async activation at once with a unit result; it is shared through
        /// Instance.
        /// </summary>
        [global::System.Serializable]
        internal sealed class SucceedUnit : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Control.AsyncActivation<global::Microsoft.FSharp.Core.Unit>, global::Microsoft.FSharp.Control.AsyncReturn>
        {
            internal static readonly global::WelsaRen.Streams.SucceedUnit Instance = new global::WelsaRen.Streams.SucceedUnit();

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal SucceedUnit()
            {
            }

            public override global::Microsoft.FSharp.Control.AsyncReturn Invoke(global::Microsoft.FSharp.Control.AsyncActivation<global::Microsoft.FSharp.Core.Unit> ctxt) => global::Microsoft.FSharp.Control.AsyncActivation<global::Microsoft.FSharp.Core.Unit>.Success(ctxt, null);
        }

        /// <summary>
        /// A continuation that ignores its unit input and returns an async that succeeds
        /// immediately.
        /// </summary>
        [global::System.Serializable]
        internal sealed class ReturnUnitStep : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit>>
        {
            internal static readonly global::WelsaRen.Streams.ReturnUnitStep Instance = new global::WelsaRen.Streams.ReturnUnitStep();

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal ReturnUnitStep()
            {
            }

            public override global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit> Invoke(global::Microsoft.FSharp.Core.Unit _arg3) => global::Microsoft.FSharp.Control.AsyncPrimitives.MakeAsync<global::Microsoft.FSharp.Core.Unit>(global::WelsaRen.Streams.SucceedUnit.Instance);
        }

        /// <summary>
        /// Binds a unit async to a unit continuation through AsyncPrimitives.Bind.
        /// </summary>
        [global::System.Serializable]
        internal sealed class BindFlush : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Control.AsyncActivation<global::Microsoft.FSharp.Core.Unit>, global::Microsoft.FSharp.Control.AsyncReturn>
        {
            [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public global::Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> computation;
            [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public global::Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>> binder;

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal BindFlush(global::Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> computation, global::Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>> binder)
            {
                this.computation = computation;
                this.binder = binder;
            }

            public override Microsoft.FSharp.Control.AsyncReturn Invoke(global::Microsoft.FSharp.Control.AsyncActivation<global::Microsoft.FSharp.Core.Unit> ctxt) => global::Microsoft.FSharp.Control.AsyncPrimitives.Bind<global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Core.Unit>(ctxt, this.computation, this.binder);
        }

        [global::System.Serializable]
        internal sealed partial class FlushAfterCopy : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit>>
        {
            /// <summary>
            /// Keeps the destination stream and the boolean flush option it was given.
            /// </summary>
            public global::WelsaRen.Streams.IStream s;
            public bool flush;

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal FlushAfterCopy(global::WelsaRen.Streams.IStream s, bool flush)
            {
                this.s = s;
                this.flush = flush;
            }
        }

        /// <summary>
        /// Body of streamToBytes: reads the whole stream from its start into a new array.
        /// </summary>
        [global::System.Serializable]
        internal sealed class StreamToBytesBody : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Control.FSharpAsync<byte[]>>
        {
            /// <summary>
            /// The source stream whose whole content is read.
            /// </summary>
            public global::WelsaRen.Streams.IStream stream;

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal StreamToBytesBody(global::WelsaRen.Streams.IStream stream)
            {
                this.stream = stream;
            }

            public override global::Microsoft.FSharp.Control.FSharpAsync<byte[]> Invoke(global::Microsoft.FSharp.Core.Unit unitVar)
            {
                // The array is sized from Length cast to int, so this only works for streams whose
                // length fits in a single array.
                byte[] bytes = new byte[(int)this.stream.Length];
                // Rewinding to 0 means the whole content is read, wherever the stream's position
                // was before.
                this.stream.Position = 0L;
                // ReadAll is given the memory of the new array to fill from the stream.
                global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit> read = ReadAll(this.stream, new global::System.Memory<byte>(bytes));
                // Once the read completes, the same array is returned as the result.
                return global::Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Bind<global::Microsoft.FSharp.Core.Unit, byte[]>(read, global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Control.FSharpAsync<byte[]>>.FromConverter(_ => global::Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Return<byte[]>(bytes)));
            }
        }
    }
}
