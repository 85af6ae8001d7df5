/*
 * Provides the async bodies behind a stream copy and behind CachedStream, a stream that mirrors
 * another stream into a cache stream and records which byte ranges the cache already holds. A copy
 * runs as CopyToBody: it resolves defaults and buffers, starts a first read that hands off to
 * CopyAfterRead, and binds FlushAfterCopy after it so the target is flushed once copying ends.
 * CachedStream keeps its own position and sets the inner streams' positions from it before each
 * use. Writes go to both streams, while CachedStreamRead plans reads from the recorded ranges,
 * with CollectGap locating gaps and SequenceTasksFolder chaining asyncs so they run one after
 * another. The many small FSharpFunc classes are the closures and bind steps of F# async
 * workflows, each capturing only what its step needs.
 */
using System;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;

namespace WelsaRen {
  public static partial class Streams {
    internal sealed partial class FlushAfterCopy : FSharpFunc<Unit, FSharpAsync<Unit>> {
      /// <summary>
      /// Runs after copying, because CopyToBody binds it there. It flushes the target only when
      /// flush is set, and otherwise completes at once with unit.
      /// </summary>
      public override FSharpAsync<Unit> Invoke(Unit unitVar) {
        if (flush) {
          var flushing = s.FlushAsync();
          FSharpFunc<Unit, FSharpAsync<Unit>> afterFlush = ReturnUnitStep.Instance;
          return AsyncPrimitives.MakeAsync<Unit>(new BindFlush(flushing, afterFlush));
        }
        return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
      }
    }

    /// <summary>
    /// Continuation for BindCopy: it ignores the copy's unit result and yields the prebuilt flush
    /// computation, so flushing only starts once copying has succeeded.
    /// </summary>
    [Serializable]
    internal sealed class CopyThenFlush : FSharpFunc<Unit, FSharpAsync<Unit>> {
      public FSharpAsync<Unit> computation2;

      internal CopyThenFlush(FSharpAsync<Unit> computation2) {
        this.computation2 = computation2;
      }

      public override FSharpAsync<Unit> Invoke(Unit unitVar0) => computation2;
    }

    /// <summary>
    /// Activation step that runs computation1 and feeds its unit result to part2 on the same
    /// context, so an exception or cancellation in the copy means part2 never runs.
    /// </summary>
    [Serializable]
    internal sealed class BindCopy : FSharpFunc<AsyncActivation<Unit>, AsyncReturn> {
      public FSharpAsync<Unit> computation1;
      public FSharpFunc<Unit, FSharpAsync<Unit>> part2;

      internal BindCopy(FSharpAsync<Unit> computation1, FSharpFunc<Unit, FSharpAsync<Unit>> part2) {
        this.computation1 = computation1;
        this.part2 = part2;
      }

      public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt) =>
        AsyncPrimitives.Bind<Unit, Unit>(ctxt, computation1, part2);
    }

    [Serializable]
    internal sealed class CopyToBody : FSharpFunc<Unit, FSharpAsync<Unit>> {
      public IStream @this;
      public IStream s;
      public FSharpOption<FSharpFunc<long, Unit>> onCopy;
      public FSharpOption<bool> flush;
      public FSharpOption<long> copyLimit;
      public FSharpOption<int> bufferLength;
      public FSharpOption<Memory<byte>[]> buffers;

      internal CopyToBody(IStream @this, IStream s, FSharpOption<FSharpFunc<long, Unit>> onCopy, FSharpOption<bool> flush, FSharpOption<long> copyLimit, FSharpOption<int> bufferLength, FSharpOption<Memory<byte>[]> buffers) {
        this.@this = @this;
        this.s = s;
        this.onCopy = onCopy;
        this.flush = flush;
        this.copyLimit = copyLimit;
        this.bufferLength = bufferLength;
        this.buffers = buffers;
      }

      public override FSharpAsync<Unit> Invoke(Unit unitVar) {
        // Without a callback, progress goes to IgnoreCopyProgress, and without a flush flag the
        // target is flushed.
        var onCopyCallback = Operators.DefaultArg<FSharpFunc<long, Unit>>(onCopy, IgnoreCopyProgress.Instance);
        var shouldFlush = Operators.DefaultArg(flush, true);
        // With no limit the copy takes everything from the current position to the end; for
        // example, Length 1000 at Position 200 gives a limit of 800.
        var limit = Operators.DefaultArg(copyLimit, @this.Length - @this.Position);
        // The default chunk is 640 times Config.chunkSize, cast to int.
        var defaultBufferLength = Operators.DefaultArg(bufferLength, (int) (640L * Config.chunkSize));
        // When the caller supplies buffers, the chunk length is that of the first one, and
        // DefaultArg below puts them ahead of the buffers allocated here.
        var chunkLength = buffers != null ? buffers.Value[0].Length : defaultBufferLength;
        var endPosition = @this.Position + limit;
        var startPosition = @this.Position;
        // A mutable cell starting at buffer 0, shared with CopyAfterRead together with the
        // buffers.
        var bufferIndex = new FSharpRef<int>(0);
        // The first read covers at most one chunk. With chunkLength 1000, a limit of 2500 reads
        // 1000 first, and a limit of 300 reads 300.
        var firstReadLength = (int) Math.Min(endPosition - @this.Position, (long) chunkLength);

        Memory<byte>[] allocatedBuffers;
        // A copy that fits in one chunk gets a single buffer sized exactly to it. A longer copy
        // gets two full-chunk buffers, chosen between by bufferIndex.
        if (endPosition - @this.Position <= chunkLength) {
          allocatedBuffers = new Memory<byte>[1];
          for (var index = 0; index < allocatedBuffers.Length; index++)
            allocatedBuffers[index] = new Memory<byte>(ArrayModule.ZeroCreate<byte>(firstReadLength));
        } else {
          allocatedBuffers = new Memory<byte>[2];
          for (var index = 0; index < allocatedBuffers.Length; index++)
            allocatedBuffers[index] = new Memory<byte>(ArrayModule.ZeroCreate<byte>(chunkLength));
        }
        var copyBuffers = Operators.DefaultArg(buffers, allocatedBuffers);

        FSharpAsync<Unit> copying;
        // A zero limit, or a position already at endPosition, skips reading entirely, but the
        // flush step below still runs.
        if (firstReadLength > 0) {
          // Fills the current buffer from index 0. CopyAfterRead receives the byte count plus the
          // stream, bounds and buffer state it needs to go on.
          var firstRead = @this.ReadAsync(copyBuffers[bufferIndex.contents].Slice(0, firstReadLength));
          FSharpFunc<int, FSharpAsync<Unit>> afterRead = new CopyAfterRead(@this, s, onCopyCallback, chunkLength, endPosition, startPosition, bufferIndex, copyBuffers);
          copying = AsyncPrimitives.MakeAsync<Unit>(new BindRead(firstRead, afterRead));
        } else {
          copying = ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
        }

        // Wrapped in Delay so FlushAsync is not called until the bind below reaches it, which
        // happens after copying completes.
        var flushing = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>(new FlushAfterCopy(s, shouldFlush));
        FSharpFunc<Unit, FSharpAsync<Unit>> thenFlush = new CopyThenFlush(flushing);
        return AsyncPrimitives.MakeAsync<Unit>(new BindCopy(copying, thenFlush));
      }
    }

    [Serializable]
    public partial class CachedStream : IStream {
      /// <summary>
      /// The working fields, used by every operation. The matching *Value fields hold the same
      /// references from the constructor and back the public getters.
      /// </summary>
      internal IStream streamToCache { get; set; }
      internal System.Collections.Generic.List<Tuple<long, long>> sortedDownloadedRanges { get; set; }
      internal IStream cacheStream { get; set; }
      /// <summary>
      /// The stream's own position, independent of both inner streams, starting at 0.
      /// </summary>
      internal long position { get; set; }
      internal System.Collections.Generic.List<Tuple<long, long>> sortedDownloadedRangesValue { get; set; }
      internal IStream cacheStreamValue { get; set; }
      internal IStream streamToCacheValue { get; set; }
      public System.Collections.Generic.List<Tuple<long, long>> SortedDownloadedRanges => sortedDownloadedRangesValue;
      public IStream CacheStream => cacheStreamValue;
      public IStream StreamToCache => streamToCacheValue;

      /// <summary>
      /// The ranges list is stored by reference, so the caller's list and this stream see the same
      /// contents.
      /// </summary>
      public CachedStream(System.Collections.Generic.List<Tuple<long, long>> sortedDownloadedRanges, IStream cacheStream, IStream streamToCache) {
        this.sortedDownloadedRanges = sortedDownloadedRanges;
        this.cacheStream = cacheStream;
        this.streamToCache = streamToCache;
        this.sortedDownloadedRangesValue = sortedDownloadedRanges;
        this.cacheStreamValue = cacheStream;
        this.streamToCacheValue = streamToCache;
        this.position = 0L;
      }

      /// <summary>
      /// Length always comes from the stream being cached, never from the cache.
      /// </summary>
      public override long Length => streamToCache.Length;

      public override long Position {
        get => position;
        set => position = value;
      }

      /// <summary>
      /// Resizes the cached stream first and the cache second. If the first call fails, the bind
      /// never reaches the cache.
      /// </summary>
      public override FSharpAsync<Unit> SetLengthAsync(long v) {
        var b = ExtraTopLevelOperators.DefaultAsyncBuilder;
        return b.Delay(FSharpFunc<Unit, FSharpAsync<Unit>>.FromConverter(unitVar =>
          b.Bind(streamToCache.SetLengthAsync(v), FSharpFunc<Unit, FSharpAsync<Unit>>.FromConverter(_ => cacheStream.SetLengthAsync(v)))));
      }

      /// <summary>
      /// Writes go through to the cached stream and into the cache; the written span then counts
      /// as downloaded.
      /// </summary>
      public override FSharpAsync<Unit> WriteAsync(ReadOnlyMemory<byte> buffer) {
        var b = ExtraTopLevelOperators.DefaultAsyncBuilder;
        // The delayed body reads position when the write runs. Each inner stream is positioned
        // just before its own write, because reads and writes elsewhere move them.
        return b.Delay(FSharpFunc<Unit, FSharpAsync<Unit>>.FromConverter(unitVar => {
          streamToCache.Position = position;
          return b.Bind(streamToCache.WriteAsync(buffer), FSharpFunc<Unit, FSharpAsync<Unit>>.FromConverter(_ => {
            cacheStream.Position = position;
            return b.Bind(cacheStream.WriteAsync(buffer), FSharpFunc<Unit, FSharpAsync<Unit>>.FromConverter(__ => {
              // Gets the end of the written span, for example position 100 plus 50 bytes gives
              // 150, and runs before position advances.
              markDownloaded(this, position + buffer.Length, null);
              position = position + buffer.Length;
              return b.Zero();
            }));
          }));
        }));
      }

      /// <summary>
      /// Flushes the cached stream, then the cache, in sequence.
      /// </summary>
      public override FSharpAsync<Unit> FlushAsync() {
        var b = ExtraTopLevelOperators.DefaultAsyncBuilder;
        return b.Delay(FSharpFunc<Unit, FSharpAsync<Unit>>.FromConverter(unitVar =>
          b.Bind(streamToCache.FlushAsync(), FSharpFunc<Unit, FSharpAsync<Unit>>.FromConverter(_ => cacheStream.FlushAsync()))));
      }

      /// <summary>
      /// Closes the cache first. If that throws, streamToCache.Close is not reached.
      /// </summary>
      public override void Close() {
        cacheStream.Close();
        streamToCache.Close();
      }

      /// <summary>
      /// Planning is delayed, so the read uses position and the recorded ranges as they are when
      /// the async starts.
      /// </summary>
      public override FSharpAsync<int> ReadAsync(Memory<byte> buffer) {
        return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<int>(new CachedStreamRead(this, buffer));
      }
    }

    /// <summary>
    /// Orders half-open ranges (start, end), but any two ranges that overlap compare equal. A
    /// binary search over sorted, non-overlapping ranges with this comparer therefore stops at a
    /// range that overlaps the probe.
    /// </summary>
    [Serializable]
    internal sealed class RangeOverlapComparer<T> : System.Collections.Generic.IComparer<Tuple<T, T>> {
      int System.Collections.Generic.IComparer<Tuple<T, T>>.Compare(Tuple<T, T> left, Tuple<T, T> right) {
        var leftStart = left.Item1;
        var leftEnd = left.Item2;
        var rightStart = right.Item1;
        var rightEnd = right.Item2;
        // Overlap needs each start below the other's end; for example, (5,10) against (8,12) gives
        // 0, while ranges that only touch, like (5,10) and (10,15), do not overlap.
        if (LanguagePrimitives.HashCompare.GenericLessThanIntrinsic(leftStart, rightEnd) && LanguagePrimitives.HashCompare.GenericLessThanIntrinsic(rightStart, leftEnd))
          return 0;
        // The left range lies at or after the right's end, for example (10,15) against (5,10)
        // gives 1. Any other non-overlap returns -1.
        if (LanguagePrimitives.HashCompare.GenericLessOrEqualIntrinsic(rightEnd, leftStart))
          return 1;
        return -1;
      }
    }

    /// <summary>
    /// Clips the last range to the read's end endL. It indexes the last element, so the array must
    /// be non-empty, and CachedStreamRead builds it only in that case.
    /// </summary>
    [Serializable]
    internal sealed class TrimLastRange : FSharpFunc<Unit, FSharpAsync<Unit>> {
      public long endL;
      public Tuple<long, long>[] localRangesToRead;

      internal TrimLastRange(long endL, Tuple<long, long>[] localRangesToRead) {
        this.endL = endL;
        this.localRangesToRead = localRangesToRead;
      }

      public override FSharpAsync<Unit> Invoke(Unit unitVar) {
        var lastRange = localRangesToRead[localRangesToRead.Length - 1];
        var lastRangeStart = lastRange.Item1;
        var lastRangeEnd = lastRange.Item2;
        // For example, with endL 120 a last range (100,150) becomes (100,120), while (100,110)
        // stays as it is.
        if (lastRangeEnd > endL) {
          localRangesToRead[localRangesToRead.Length - 1] = new Tuple<long, long>(lastRangeStart, endL);
          return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
        }
        return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
      }
    }

    /// <summary>
    /// Continuation that ignores unit and returns the prebuilt computation2, so that together with
    /// BindReadRanges two steps run in order.
    /// </summary>
    [Serializable]
    internal sealed class ReadRangesContinuation : FSharpFunc<Unit, FSharpAsync<Unit>> {
      public FSharpAsync<Unit> computation2;

      internal ReadRangesContinuation(FSharpAsync<Unit> computation2) {
        this.computation2 = computation2;
      }

      public override FSharpAsync<Unit> Invoke(Unit unitVar0) => computation2;
    }

    /// <summary>
    /// Runs computation1 and then part2 on the same activation context.
    /// </summary>
    [Serializable]
    internal sealed class BindReadRanges : FSharpFunc<AsyncActivation<Unit>, AsyncReturn> {
      public FSharpAsync<Unit> computation1;
      public FSharpFunc<Unit, FSharpAsync<Unit>> part2;

      internal BindReadRanges(FSharpAsync<Unit> computation1, FSharpFunc<Unit, FSharpAsync<Unit>> part2) {
        this.computation1 = computation1;
        this.part2 = part2;
      }

      public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt) =>
        AsyncPrimitives.Bind<Unit, Unit>(ctxt, computation1, part2);
    }

    /// <summary>
    /// One fold step over sorted ranges. The state is the offset reached so far plus the gaps
    /// found, each gap being a span before the next range that is not covered.
    /// </summary>
    [Serializable]
    internal sealed class CollectGap : FSharpFunc<Tuple<long, long>, Tuple<long, FSharpList<Tuple<long, long>>>> {
      public long currentOffset;
      public FSharpList<Tuple<long, long>> ranges;

      internal CollectGap(long currentOffset, FSharpList<Tuple<long, long>> ranges) {
        this.currentOffset = currentOffset;
        this.ranges = ranges;
      }

      public override Tuple<long, FSharpList<Tuple<long, long>>> Invoke(Tuple<long, long> thisRange) {
        var thisRangeStart = thisRange.Item1;
        var thisRangeEnd = thisRange.Item2;
        // From offset 0 over (10,20) then (30,40), this adds gap (0,10) and moves to 20, then adds
        // (20,30) and moves to 40. Cons prepends, so the gap list comes out newest first, and no
        // gap after the last range is added here.
        if (currentOffset < thisRangeStart)
          return new Tuple<long, FSharpList<Tuple<long, long>>>(thisRangeEnd,
            FSharpList<Tuple<long, long>>.Cons(new Tuple<long, long>(currentOffset, thisRangeStart), ranges));
        return new Tuple<long, FSharpList<Tuple<long, long>>>(thisRangeEnd, ranges);
      }
    }

    /// <summary>
    /// Curried folder: given the fold state it returns the CollectGap step for the next range, and
    /// it holds no state, so one shared Instance serves.
    /// </summary>
    [Serializable]
    internal sealed class CollectGapFolder : FSharpFunc<Tuple<long, FSharpList<Tuple<long, long>>>, FSharpFunc<Tuple<long, long>, Tuple<long, FSharpList<Tuple<long, long>>>>> {
      internal CollectGapFolder() {
      }

      public override FSharpFunc<Tuple<long, long>, Tuple<long, FSharpList<Tuple<long, long>>>> Invoke(Tuple<long, FSharpList<Tuple<long, long>>> localData) {
        var localCurrentOffset = localData.Item1;
        var ranges = localData.Item2;
        return new CollectGap(localCurrentOffset, ranges);
      }

      internal static readonly CollectGapFolder Instance = new CollectGapFolder();
    }

    /// <summary>
    /// Fills one gap of a read directly from the stream being cached.
    /// </summary>
    [Serializable]
    internal sealed class ReadMissingRange : FSharpFunc<Unit, FSharpAsync<Unit>> {
      public CachedStream @this;
      public Memory<byte> buffer;
      public long dOffset;
      public int dCount;

      internal ReadMissingRange(CachedStream @this, Memory<byte> buffer, long dOffset, int dCount) {
        this.@this = @this;
        this.buffer = buffer;
        this.dOffset = dOffset;
        this.dCount = dCount;
      }

      public override FSharpAsync<Unit> Invoke(Unit unitVar) {
        this.@this.streamToCache.Position = dOffset;
        // Buffer index 0 stands for @this.position, so position 100 with dOffset 130 and dCount 20
        // fills buffer[30..50). The byte count returned by ReadAsync is discarded.
        return FSharpAsync.Ignore(this.@this.streamToCache.ReadAsync(buffer.Slice((int) (dOffset - this.@this.position), dCount)));
      }
    }

    /// <summary>
    /// Activation step that succeeds at once with unit. It has no state, so one Instance is shared.
    /// </summary>
    [Serializable]
    internal sealed class CompleteUnit : FSharpFunc<AsyncActivation<Unit>, AsyncReturn> {
      internal CompleteUnit() {
      }

      public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt) =>
        AsyncActivation<Unit>.Success(ctxt, null);

      internal static readonly CompleteUnit Instance = new CompleteUnit();
    }

    /// <summary>
    /// Returns the CompleteUnit async; it ends the chain after nextTask.
    /// </summary>
    [Serializable]
    internal sealed class ReturnCompleted : FSharpFunc<Unit, FSharpAsync<Unit>> {
      internal ReturnCompleted() {
      }

      public override FSharpAsync<Unit> Invoke(Unit _arg4) =>
        AsyncPrimitives.MakeAsync<Unit>(CompleteUnit.Instance);

      internal static readonly ReturnCompleted Instance = new ReturnCompleted();
    }

    /// <summary>
    /// Runs nextTask and then passes its unit to binder.
    /// </summary>
    [Serializable]
    internal sealed class BindNextTask : FSharpFunc<AsyncActivation<Unit>, AsyncReturn> {
      public FSharpAsync<Unit> nextTask;
      public FSharpFunc<Unit, FSharpAsync<Unit>> binder;

      internal BindNextTask(FSharpAsync<Unit> nextTask, FSharpFunc<Unit, FSharpAsync<Unit>> binder) {
        this.nextTask = nextTask;
        this.binder = binder;
      }

      public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt) =>
        AsyncPrimitives.Bind<Unit, Unit>(ctxt, nextTask, binder);
    }

    /// <summary>
    /// Runs after currentTask finishes: it starts nextTask and then completes via ReturnCompleted.
    /// </summary>
    [Serializable]
    internal sealed class ThenNextTask : FSharpFunc<Unit, FSharpAsync<Unit>> {
      public FSharpAsync<Unit> nextTask;

      internal ThenNextTask(FSharpAsync<Unit> nextTask) {
        this.nextTask = nextTask;
      }

      public override FSharpAsync<Unit> Invoke(Unit _arg3) {
        FSharpFunc<Unit, FSharpAsync<Unit>> binder = ReturnCompleted.Instance;
        return AsyncPrimitives.MakeAsync<Unit>(new BindNextTask(nextTask, binder));
      }
    }

    /// <summary>
    /// Runs currentTask and then passes its unit to binder, which is the ThenNextTask that starts
    /// nextTask.
    /// </summary>
    [Serializable]
    internal sealed class BindCurrentTask : FSharpFunc<AsyncActivation<Unit>, AsyncReturn> {
      public FSharpAsync<Unit> currentTask;
      public FSharpFunc<Unit, FSharpAsync<Unit>> binder;

      internal BindCurrentTask(FSharpAsync<Unit> currentTask, FSharpFunc<Unit, FSharpAsync<Unit>> binder) {
        this.currentTask = currentTask;
        this.binder = binder;
      }

      public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt) =>
        AsyncPrimitives.Bind<Unit, Unit>(ctxt, currentTask, binder);
    }

    /// <summary>
    /// Builds "currentTask, then nextTask" through BindCurrentTask and ThenNextTask. Nothing starts
    /// until the delayed body runs.
    /// </summary>
    [Serializable]
    internal sealed class SequenceTasks : FSharpFunc<Unit, FSharpAsync<Unit>> {
      public FSharpAsync<Unit> currentTask;
      public FSharpAsync<Unit> nextTask;

      internal SequenceTasks(FSharpAsync<Unit> currentTask, FSharpAsync<Unit> nextTask) {
        this.currentTask = currentTask;
        this.nextTask = nextTask;
      }

      public override FSharpAsync<Unit> Invoke(Unit unitVar) {
        FSharpFunc<Unit, FSharpAsync<Unit>> binder = new ThenNextTask(nextTask);
        return AsyncPrimitives.MakeAsync<Unit>(new BindCurrentTask(currentTask, binder));
      }
    }

    /// <summary>
    /// Two-argument folder that combines two asyncs into one running them strictly in order.
    /// Folding a list of reads with it yields a single sequential async.
    /// </summary>
    [Serializable]
    internal sealed class SequenceTasksFolder : OptimizedClosures.FSharpFunc<FSharpAsync<Unit>, FSharpAsync<Unit>, FSharpAsync<Unit>> {
      internal SequenceTasksFolder() {
      }

      public override FSharpAsync<Unit> Invoke(FSharpAsync<Unit> currentTask, FSharpAsync<Unit> nextTask) =>
        ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>(new SequenceTasks(currentTask, nextTask));

      internal static readonly SequenceTasksFolder Instance = new SequenceTasksFolder();
    }

    /// <summary>
    /// Stateless function returning an empty async, shared through Instance.
    /// </summary>
    [Serializable]
    internal sealed class ReturnZero : FSharpFunc<Unit, FSharpAsync<Unit>> {
      internal ReturnZero() {
      }

      public override FSharpAsync<Unit> Invoke(Unit unitVar) =>
        ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();

      internal static readonly ReturnZero Instance = new ReturnZero();
    }

    [Serializable]
    internal sealed partial class ReadCachedRange : FSharpFunc<Unit, FSharpAsync<Unit>> {
      public CachedStream @this;
      public Memory<byte> buffer;
      public long lS;
      public long lE;

      internal ReadCachedRange(CachedStream @this, Memory<byte> buffer, long lS, long lE) {
        this.@this = @this;
        this.buffer = buffer;
        this.lS = lS;
        this.lE = lE;
      }
    }

    /// <summary>
    /// Body of CachedStream.ReadAsync: finds the cached ranges inside position..endL, trims them to
    /// that span, then reads the gaps from the cached stream and the rest from the cache.
    /// </summary>
    [Serializable]
    internal sealed class CachedStreamRead : FSharpFunc<Unit, FSharpAsync<int>> {
      public CachedStream @this;
      public Memory<byte> buffer;

      internal CachedStreamRead(CachedStream @this, Memory<byte> buffer) {
        this.@this = @this;
        this.buffer = buffer;
      }

      public override FSharpAsync<int> Invoke(Unit unitVar) {
        // The read stops at whichever comes first, the buffer's end or the stream's end. For
        // example, position 90, buffer 20 and Length 100 give endL 100.
        long endL = Math.Min(@this.position + buffer.Length, @this.Length);
        // At or past the end of the stream, or with an empty buffer, the read returns 0 without
        // touching either inner stream.
        if (endL <= @this.position)
          return ExtraTopLevelOperators.DefaultAsyncBuilder.Return<int>(0);
        // The recorded ranges that fall inside position..endL.
        Tuple<long, long>[] localRangesToRead = downloadedRangesFor(@this, endL, null);
        FSharpAsync<Unit> trim;
        if (localRangesToRead.Length > 0) {
          // The first range may start before the position; it is read from the position on.
          var firstRange = localRangesToRead[0];
          if (firstRange.Item1 < @this.position)
            localRangesToRead[0] = new Tuple<long, long>(@this.position, firstRange.Item2);
          // The last range is clipped later, when the delayed trim runs. The same array goes to
          // CachedReadRanges, so the trim must finish before the read uses it, and ReadCountBind
          // below ensures that order.
          trim = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>(new TrimLastRange(endL, localRangesToRead));
        } else {
          trim = ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
        }
        FSharpAsync<int> read = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<int>(new CachedReadRanges(@this, buffer, endL, localRangesToRead));
        // Runs the trim step first and the read second, and the result is the read's byte count.
        return AsyncPrimitives.MakeAsync<int>(new ReadCountBind(trim, new ReadCountContinuation(read)));
      }
    }
  }
}
