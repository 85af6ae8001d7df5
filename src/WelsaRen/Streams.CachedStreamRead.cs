/*
 * Serves a read from the stream's current position up to endL out of a local cache stream, built
 * as a chain of F# async steps. GetBytesFromCache turns each cached range into a deferred read.
 * Each read seeks the shared cache stream and fills the matching slice of the caller's buffer, and
 * the reads are folded into one job that runs them in order. UpdateCache then writes the buffer
 * span back to the cache and flushes it, but only when there were download requests. CompleteRead
 * then marks the span downloaded, moves the position to endL and returns the byte count. The Bind,
 * Continue and Return classes link these stages, and OverlapComparer and IsRangeBeforePosition
 * work on half-open ranges.
 */
using System;
using System.Collections.Generic;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;

namespace WelsaRen
{
    public static partial class Streams
    {
        /// Reads one cached range into its place in the caller's buffer.
        internal sealed partial class ReadCachedRange : FSharpFunc<Unit, FSharpAsync<Unit>>
        {
            /// <summary>
            /// Seeks the shared cache stream to the range start and reads into the buffer at the
            /// range's offset from the stream position. With position 1000 and range (1100, 1200)
            /// it fills buffer bytes 100 to 199. Both happen only when the deferred job runs, so
            /// jobs must not run at the same time.
            /// </summary>
            public override FSharpAsync<Unit> Invoke(Unit unitVar)
            {
                @this.cacheStream.Position = lS;
                return FSharpAsync.Ignore<int>(@this.cacheStream.ReadAsync(buffer.Slice((int)(lS - @this.position), (int)(lE - lS))));
            }
        }

        /// <summary>
        /// Last step of a sequenced pair; completes with unit, which is null at runtime, once the
        /// next task has finished.
        /// </summary>
        internal sealed class ReturnUnitAfterNextTask : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
        {
            internal static readonly ReturnUnitAfterNextTask Instance = new ReturnUnitAfterNextTask();

            public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt)
            {
                return AsyncActivation<Unit>.Success(ctxt, null);
            }
        }

        internal sealed class ContinueAfterNextTask : FSharpFunc<Unit, FSharpAsync<Unit>>
        {
            internal static readonly ContinueAfterNextTask Instance = new ContinueAfterNextTask();

            public override FSharpAsync<Unit> Invoke(Unit result)
            {
                return AsyncPrimitives.MakeAsync<Unit>(ReturnUnitAfterNextTask.Instance);
            }
        }

        /// <summary>
        /// Runs after the current task finishes and binds the next task to ContinueAfterNextTask,
        /// so the pair completes only when both are done.
        /// </summary>
        internal sealed class RunNextTask : FSharpFunc<Unit, FSharpAsync<Unit>>
        {
            public FSharpAsync<Unit> nextTask;

            internal RunNextTask(FSharpAsync<Unit> nextTask)
            {
                this.nextTask = nextTask;
            }

            public override FSharpAsync<Unit> Invoke(Unit result)
            {
                FSharpFunc<Unit, FSharpAsync<Unit>> binder = ContinueAfterNextTask.Instance;
                return AsyncPrimitives.MakeAsync<Unit>(new BindNextTask(nextTask, binder));
            }
        }

        internal sealed class AssembleBody : FSharpFunc<Unit, FSharpAsync<Unit>>
        {
            public FSharpAsync<Unit> currentTask;
            public FSharpAsync<Unit> nextTask;

            internal AssembleBody(FSharpAsync<Unit> currentTask, FSharpAsync<Unit> nextTask)
            {
                this.currentTask = currentTask;
                this.nextTask = nextTask;
            }

            /// <summary>
            /// Binds the current task to RunNextTask, which gives the strict current-then-next
            /// order the folded read jobs rely on.
            /// </summary>
            public override FSharpAsync<Unit> Invoke(Unit unitVar)
            {
                FSharpFunc<Unit, FSharpAsync<Unit>> binder = new RunNextTask(nextTask);
                return AsyncPrimitives.MakeAsync<Unit>(new BindCurrentTask(currentTask, binder));
            }
        }

        /// Runs the current task and then the next one.
        internal sealed class Assemble : OptimizedClosures.FSharpFunc<FSharpAsync<Unit>, FSharpAsync<Unit>, FSharpAsync<Unit>>
        {
            internal static readonly Assemble Instance = new Assemble();

            /// <summary>
            /// Used as the fold step: folding jobs j0, j1, j2 from the empty task builds
            /// Assemble(Assemble(Assemble(empty, j0), j1), j2), so j0 runs first and each job
            /// starts after the previous one ends.
            /// </summary>
            public override FSharpAsync<Unit> Invoke(FSharpAsync<Unit> currentTask, FSharpAsync<Unit> nextTask)
            {
                // Delay keeps the pair from starting while the chain is only being built.
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>(new AssembleBody(currentTask, nextTask));
            }
        }

        /// <summary>
        /// Seed of the fold; with no cached ranges the whole read job is just this task, which
        /// completes at once.
        /// </summary>
        internal sealed class EmptyTask : FSharpFunc<Unit, FSharpAsync<Unit>>
        {
            internal static readonly EmptyTask Instance = new EmptyTask();

            public override FSharpAsync<Unit> Invoke(Unit unitVar)
            {
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
            }
        }

        internal sealed class ReturnUnitAfterFlush : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
        {
            internal static readonly ReturnUnitAfterFlush Instance = new ReturnUnitAfterFlush();

            public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt)
            {
                return AsyncActivation<Unit>.Success(ctxt, null);
            }
        }

        internal sealed class ContinueAfterFlush : FSharpFunc<Unit, FSharpAsync<Unit>>
        {
            internal static readonly ContinueAfterFlush Instance = new ContinueAfterFlush();

            /// <summary>
            /// Continuation of the cache flush; it ends the flush step with unit so the cache
            /// update can complete.
            /// </summary>
            public override FSharpAsync<Unit> Invoke(Unit result)
            {
                return AsyncPrimitives.MakeAsync<Unit>(ReturnUnitAfterFlush.Instance);
            }
        }

        /// Flushes the cache after the downloaded bytes have been written to it.
        internal sealed class FlushCache : FSharpFunc<Unit, FSharpAsync<Unit>>
        {
            public CachedStream @this;

            internal FlushCache(CachedStream @this)
            {
                this.@this = @this;
            }

            /// <summary>
            /// Bound after the cache write, so the flush starts only once the write has finished.
            /// </summary>
            public override FSharpAsync<Unit> Invoke(Unit result)
            {
                FSharpAsync<Unit> flush = @this.cacheStream.FlushAsync();
                FSharpFunc<Unit, FSharpAsync<Unit>> binder = ContinueAfterFlush.Instance;
                return AsyncPrimitives.MakeAsync<Unit>(new BindFlush(flush, binder));
            }
        }

        internal sealed class BindCacheWrite : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
        {
            public FSharpAsync<Unit> computation;
            public FSharpFunc<Unit, FSharpAsync<Unit>> binder;

            internal BindCacheWrite(FSharpAsync<Unit> computation, FSharpFunc<Unit, FSharpAsync<Unit>> binder)
            {
                this.computation = computation;
                this.binder = binder;
            }

            /// <summary>
            /// Runs the cache write and then hands its unit result to the flush step.
            /// </summary>
            public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt)
            {
                return AsyncPrimitives.Bind<Unit, Unit>(ctxt, computation, binder);
            }
        }

        /// Orders ranges, treating overlapping ranges as equal.
        internal sealed class OverlapComparer<T> : IComparer<Tuple<T, T>>
        {
            /// <summary>
            /// Ranges are half-open. (0, 10) and (5, 15) overlap and give 0. (10, 20) against (0,
            /// 10) gives 1, because the second ends at 10, the first's start. So ranges that only
            /// touch count as distinct, not equal.
            /// </summary>
            int IComparer<Tuple<T, T>>.Compare(Tuple<T, T> first, Tuple<T, T> second)
            {
                T firstStart = first.Item1;
                T firstEnd = first.Item2;
                T secondStart = second.Item1;
                T secondEnd = second.Item2;
                if (LanguagePrimitives.HashCompare.GenericLessThanIntrinsic<T>(firstStart, secondEnd) && LanguagePrimitives.HashCompare.GenericLessThanIntrinsic<T>(secondStart, firstEnd))
                {
                    return 0;
                }
                // Not overlapping and the second range ends at or before the first starts, so the
                // first sorts after it; every other non-overlapping case sorts it before.
                if (LanguagePrimitives.HashCompare.GenericLessOrEqualIntrinsic<T>(secondEnd, firstStart))
                {
                    return 1;
                }
                return -1;
            }
        }

        /// Tells whether a range ends at or before the current position.
        internal sealed class IsRangeBeforePosition
        {
            public CachedStream @this;

            internal IsRangeBeforePosition(CachedStream @this)
            {
                this.@this = @this;
            }

            /// <summary>
            /// The range end is exclusive. At position 100 the range (50, 100) counts as before the
            /// position, while (50, 101) does not.
            /// </summary>
            internal bool Invoke(Tuple<long, long> range)
            {
                long rangeEnd = range.Item2;
                return @this.position >= rangeEnd;
            }
        }

        internal sealed class ReturnReadBytes : FSharpFunc<AsyncActivation<int>, AsyncReturn>
        {
            public int readBytes;

            internal ReturnReadBytes(int readBytes)
            {
                this.readBytes = readBytes;
            }

            /// <summary>
            /// Completes the read with the byte count that CompleteRead worked out before moving
            /// the position.
            /// </summary>
            public override AsyncReturn Invoke(AsyncActivation<int> ctxt)
            {
                return AsyncActivation<int>.Success(ctxt, readBytes);
            }
        }

        internal sealed class ContinueWithResult : FSharpFunc<Unit, FSharpAsync<int>>
        {
            public FSharpAsync<int> computation2;

            internal ContinueWithResult(FSharpAsync<int> computation2)
            {
                this.computation2 = computation2;
            }

            /// <summary>
            /// Ignores the unit result of the cache update and continues with the completion job
            /// built beforehand.
            /// </summary>
            public override FSharpAsync<int> Invoke(Unit unitVar0)
            {
                return computation2;
            }
        }

        internal sealed class BindCacheUpdate : FSharpFunc<AsyncActivation<int>, AsyncReturn>
        {
            public FSharpAsync<Unit> computation1;
            public FSharpFunc<Unit, FSharpAsync<int>> part2;

            internal BindCacheUpdate(FSharpAsync<Unit> computation1, FSharpFunc<Unit, FSharpAsync<int>> part2)
            {
                this.computation1 = computation1;
                this.part2 = part2;
            }

            /// <summary>
            /// Runs the cache update first, so CompleteRead never runs before the write and flush
            /// have finished.
            /// </summary>
            public override AsyncReturn Invoke(AsyncActivation<int> ctxt)
            {
                return AsyncPrimitives.Bind<int, Unit>(ctxt, computation1, part2);
            }
        }

        /// Writes downloaded bytes back into the cache, then completes the read.
        internal sealed class UpdateCache : FSharpFunc<Unit, FSharpAsync<int>>
        {
            public CachedStream @this;
            public Memory<byte> buffer;
            public long endL;
            public Tuple<long, int>[] downloadRequests;

            internal UpdateCache(CachedStream @this, Memory<byte> buffer, long endL, Tuple<long, int>[] downloadRequests)
            {
                this.@this = @this;
                this.buffer = buffer;
                this.endL = endL;
                this.downloadRequests = downloadRequests;
            }

            public override FSharpAsync<int> Invoke(Unit result)
            {
                FSharpAsync<Unit> cacheUpdate;
                // With no download requests every byte came from the cache, so nothing is written
                // back and the update is an empty step.
                if (downloadRequests.Length > 0)
                {
                    @this.cacheStream.Position = @this.position;
                    // Writes the buffer from its start for endL minus position bytes at the same
                    // offset in the cache. With position 1000 and endL 1400, it writes 400 bytes
                    // at cache offset 1000. The length is taken now, before CompleteRead moves the
                    // position.
                    FSharpAsync<Unit> write = @this.cacheStream.WriteAsync(buffer.Slice(0, (int)(endL - @this.position)));
                    FSharpFunc<Unit, FSharpAsync<Unit>> flush = new FlushCache(@this);
                    cacheUpdate = AsyncPrimitives.MakeAsync<Unit>(new BindCacheWrite(write, flush));
                }
                else
                {
                    cacheUpdate = ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
                }
                // Delay defers CompleteRead; without it the position would move and the span would
                // be marked downloaded while the chain is still being built, before any cache
                // write.
                FSharpAsync<int> completion = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<int>(new CompleteRead(@this, endL));
                FSharpFunc<Unit, FSharpAsync<int>> continuation = new ContinueWithResult(completion);
                return AsyncPrimitives.MakeAsync<int>(new BindCacheUpdate(cacheUpdate, continuation));
            }
        }

        /// Ends a cached read: position..endL now counts as downloaded, the position moves to endL
        /// and the read reports the bytes between them.
        internal sealed class CompleteRead : FSharpFunc<Unit, FSharpAsync<int>>
        {
            public CachedStream @this;
            public long endL;

            internal CompleteRead(CachedStream @this, long endL)
            {
                this.@this = @this;
                this.endL = endL;
            }

            public override FSharpAsync<int> Invoke(Unit unitVar)
            {
                // Marks position..endL as downloaded before the position moves, while position
                // still holds the start of the span.
                markDownloaded(@this, endL, null);
                // Must be taken before the position is reassigned, or it would always be 0. With
                // position 100 and endL 160 the read reports 60.
                int read = (int)(endL - @this.position);
                @this.position = endL;
                return AsyncPrimitives.MakeAsync<int>(new ReturnReadBytes(read));
            }
        }

        internal sealed class BindReadJobs : FSharpFunc<AsyncActivation<int>, AsyncReturn>
        {
            public FSharpAsync<Unit> computation;
            public FSharpFunc<Unit, FSharpAsync<int>> binder;

            internal BindReadJobs(FSharpAsync<Unit> computation, FSharpFunc<Unit, FSharpAsync<int>> binder)
            {
                this.computation = computation;
                this.binder = binder;
            }

            public override AsyncReturn Invoke(AsyncActivation<int> ctxt)
            {
                return AsyncPrimitives.Bind<int, Unit>(ctxt, computation, binder);
            }
        }

        /// Gets the requested ranges from the cache (by chopping it up as needs be).
        internal sealed class GetBytesFromCache : FSharpFunc<Unit, FSharpAsync<int>>
        {
            public CachedStream @this;
            public Memory<byte> buffer;
            public long endL;
            public Tuple<long, long>[] localRangesToRead;
            public Tuple<long, int>[] downloadRequests;

            internal GetBytesFromCache(CachedStream @this, Memory<byte> buffer, long endL, Tuple<long, long>[] localRangesToRead, Tuple<long, int>[] downloadRequests)
            {
                this.@this = @this;
                this.buffer = buffer;
                this.endL = endL;
                this.localRangesToRead = localRangesToRead;
                this.downloadRequests = downloadRequests;
            }

            public override FSharpAsync<int> Invoke(Unit unitVar)
            {
                // A null range array is rejected with an ArgumentNullException naming "array".
                if (localRangesToRead == null)
                {
                    throw new ArgumentNullException("array");
                }
                // One deferred read job per cached range, in the array's order.
                FSharpAsync<Unit>[] readJobs = new FSharpAsync<Unit>[localRangesToRead.Length];
                for (int index = 0; index < readJobs.Length; index++)
                {
                    Tuple<long, long> range = localRangesToRead[index];
                    long localRangeReadStart = range.Item1;
                    long localRangeReadEnd = range.Item2;
                    // Delay keeps the seek and read from running until the folded job reaches this
                    // range.
                    readJobs[index] = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>(new ReadCachedRange(@this, buffer, localRangeReadStart, localRangeReadEnd));
                }
                // Folds the jobs into one sequential job, because every job moves the shared cache
                // stream's position and running them together could make their seeks and reads
                // interleave.
                FSharpAsync<Unit> readJob = ArrayModule.Fold<FSharpAsync<Unit>, FSharpAsync<Unit>>(Assemble.Instance, ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>(EmptyTask.Instance), readJobs);
                FSharpFunc<Unit, FSharpAsync<int>> cacheUpdate = new UpdateCache(@this, buffer, endL, downloadRequests);
                // After all cached ranges are read, UpdateCache writes back and flushes if needed
                // and then completes the read with its byte count.
                return AsyncPrimitives.MakeAsync<int>(new BindReadJobs(readJob, cacheUpdate));
            }
        }
    }
}
