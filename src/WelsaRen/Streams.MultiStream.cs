/*
 * Presents an array of IStream objects as one stream and builds the F# async workflows that read,
 * write, flush and resize it. MultiStream keeps its own position, plus a size taken from the
 * longest inner stream when it is constructed. Every async member wraps a closure object in
 * DefaultAsyncBuilder.Delay, so its work, including reading Position, happens only when the
 * returned async is started. Mapper objects split a buffer into consecutive per-stream pieces, and
 * each non-empty piece moves its stream to a locked base position plus its offset. A second group
 * computes the gaps between given ranges, reads each gap in one chained async, and then hands both
 * range lists to GetBytesFromCache for the int result.
 */
using System;
using System.Diagnostics;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Core.CompilerServices;
using static Microsoft.FSharp.Core.ExtraTopLevelOperators;
namespace WelsaRen
{
    public static partial class Streams
    {
        /// <summary>
        /// Combines the inner streams behind one IStream; the cursor and length it reports are its
        /// own fields, not values read live from the inner streams.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.ObjectType)]
        [Serializable]
        public class MultiStream : IStream
        {
            /// <summary>
            /// Stored by reference in the constructor, so later changes the caller makes to this
            /// array's elements are seen here; index order decides which piece of a buffer each
            /// stream receives.
            /// </summary>
            internal IStream[] streams;
            
            /// <summary>
            /// Either the caller's value or Config.chunkSize cast to int; it is set once in the
            /// constructor.
            /// </summary>
            internal int blockSize;
            
            /// <summary>
            /// Logical cursor across all inner streams. Setting it does not move any inner stream;
            /// the part operations set each inner stream's Position themselves from a locked copy
            /// of this value.
            /// </summary>
            internal long position;
            
            /// <summary>
            /// Fixed at construction to the largest inner length; Length returns this cached value
            /// instead of asking the inner streams again.
            /// </summary>
            internal long size;

            /// <summary>
            /// blockSize defaults to Config.chunkSize. The length starts as the longest of the
            /// streams' lengths.
            /// </summary>
            public MultiStream(IStream[] streams, FSharpOption<int> blockSize)
            {
                // The array is kept, not copied, so the instance and the caller share it.
                this.streams = streams;
                // Some n gives n, and None falls back to Config.chunkSize narrowed to int.
                this.blockSize = Operators.DefaultArg<int>(blockSize, (int) Config.chunkSize);
                this.position = 0L;
                this.size = 0L;
                // Takes the maximum inner length, for example lengths 100, 250 and 80 give size
                // 250; an empty array leaves size at 0, and a null array makes foreach throw
                // NullReferenceException.
                foreach (IStream stream in streams)
                {
                    if (stream.Length > this.size)
                    { this.size = stream.Length; }
                }
            }
            
            /// <summary>
            /// Returns a deferred async, so PrepareReadWriteBody reads Position only when the async
            /// runs, not when this method is called; op is curried as stream first, then buffer.
            /// </summary>
            internal FSharpAsync<T[]> PrepareReadWrite<M, T>(M buffer, FSharpFunc<IStream, FSharpFunc<M, FSharpAsync<T>>> op, int alignTo)
            {
                return DefaultAsyncBuilder.Delay<T[]>(new Streams.PrepareReadWriteBody<M, T>(this, buffer, op, alignTo));
            }

            /// <summary>
            /// Same deferred shape as PrepareReadWrite, but the caller also supplies slice and
            /// get_Length for the buffer type M, so a generic buffer can be cut into per-stream
            /// sections.
            /// </summary>
            internal FSharpAsync<T[]> PrepareSlicedReadWrite<M, T>(FSharpFunc<M, FSharpFunc<int, FSharpFunc<int, M>>> slice, FSharpFunc<M, int> get_Length, M buffer, FSharpFunc<IStream, FSharpFunc<M, FSharpAsync<T>>> op, int alignTo)
            {
                return DefaultAsyncBuilder.Delay<T[]>(new Streams.MapParallel<M, T>(slice, get_Length, this, buffer, op, alignTo));
            }

            /// <summary>
            /// Nothing is flushed until the returned async is started; FlushAll receives this
            /// instance.
            /// </summary>
            public override FSharpAsync<Unit> FlushAsync()
            {
                return DefaultAsyncBuilder.Delay<Unit>(new Streams.FlushAll(this));
            }

            /// <summary>
            /// Returns the cached size, so a change in an inner stream's length is not reflected
            /// here unless size is updated.
            /// </summary>
            public override long Length
            {
                get
                {
                    return size;
                }
            }

            /// <summary>
            /// Deferred: the new length v reaches SetLength only when the async is started.
            /// </summary>
            public override FSharpAsync<Unit> SetLengthAsync(long v)
            {
                return DefaultAsyncBuilder.Delay<Unit>(new Streams.SetLength(this, v));
            }

            /// <summary>
            /// Plain field access with no range check; a negative or past-the-end value is stored
            /// as given.
            /// </summary>
            public override long Position
            {
                get
                {
                    return position;
                }
                set
                {
                    position = value;
                }
            }

            /// <summary>
            /// The Memory buffer is captured by ReadBuffer, and the int byte count it yields is
            /// produced only when the async runs.
            /// </summary>
            public override FSharpAsync<int> ReadAsync(Memory<byte> buffer)
            {
                return DefaultAsyncBuilder.Delay<int>(new Streams.ReadBuffer(this, buffer));
            }

            /// <summary>
            /// Deferred like ReadAsync; the ReadOnlyMemory is captured by WriteAllPartsThenAdvance
            /// until the async is started.
            /// </summary>
            public override FSharpAsync<Unit> WriteAsync(ReadOnlyMemory<byte> buffer)
            {
                return DefaultAsyncBuilder.Delay<Unit>(new Streams.WriteAllPartsThenAdvance(this, buffer));
            }

            /// <summary>
            /// Closes synchronously in array order. An exception from one inner stream's Close ends
            /// the loop, so the streams after it stay open.
            /// </summary>
            public override void Close()
            {
                IStream[] sArray = streams;
                // A null array raises ArgumentNullException named "array" before any stream is
                // touched.
                if (sArray == null)
                { throw new ArgumentNullException("array"); }
                
                int num = 0;
                while (num < sArray.Length)
                {
                    sArray[num].Close();
                    num += 1;
                }
            }
        }
        
        /// <summary>
        /// Async body that first runs computation and then passes its unit result to binder, whose
        /// int becomes the result; CachedReadRanges uses it to finish every gap read before the
        /// cache copy.
        /// </summary>
        [Serializable]
        internal sealed class ReadRangesBind : FSharpFunc<AsyncActivation<int>, AsyncReturn>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpAsync<Unit> computation;
            
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<Unit, FSharpAsync<int>> binder;
            
            [DebuggerNonUserCode]
            internal ReadRangesBind(FSharpAsync<Unit> computation, FSharpFunc<Unit, FSharpAsync<int>> binder)
            {
                this.computation = computation;
                this.binder = binder;
            }

            /// <summary>
            /// Bind threads success, exception and cancellation through ctxt, so a failing read
            /// skips binder and fails the whole async.
            /// </summary>
            public override AsyncReturn Invoke(AsyncActivation<int> ctxt)
            {
                return AsyncPrimitives.Bind<int, Unit>(ctxt, computation, binder);
            }
        }
        
        /// <summary>
        /// Unit continuation holding a CachedStream, the target buffer, the end offset endL and the
        /// array of (start, end) ranges. Invoking it builds the async that reads the gaps and then
        /// returns the byte count.
        /// </summary>
        [Serializable]
        internal sealed class CachedReadRanges : FSharpFunc<Unit, FSharpAsync<int>>
        {
            public CachedStream @this;
            
            public Memory<byte> buffer;
            
            public long endL;
            
            public Tuple<long, long>[] localRangesToRead;

            [DebuggerNonUserCode]
            internal CachedReadRanges(CachedStream @this, Memory<byte> buffer, long endL, Tuple<long, long>[] localRangesToRead)
            {
                this.@this = @this;
                this.buffer = buffer;
                this.endL = endL;
                this.localRangesToRead = localRangesToRead;
            }
            
            /// <summary>
            /// Chooses the ranges to read, turns each into a deferred read, chains those reads, and
            /// binds the chain to GetBytesFromCache.
            /// </summary>
            public override FSharpAsync<int> Invoke(Unit unitVar)
            {
                Tuple<long, int>[] ranges;
                if (localRangesToRead.Length == 0)
                {
                    // With no local ranges the whole span is one read: position 1000 and endL 5096
                    // give (1000, 4096). The span must fit in an int.
                    ranges = new[]{new Tuple<long,int>(@this.position, (int) (endL - @this.position))};
                }
                else
                {
                    // CollectGapFolder folds the ranges with an accumulator that starts at the
                    // current position and an empty list; only the list, Item2, is kept.
                    FSharpList<Tuple<long, long>> gaps = ArrayModule.Fold<Tuple<long, long>, Tuple<long, FSharpList<Tuple<long, long>>>>((FSharpFunc<Tuple<long, FSharpList<Tuple<long, long>>>, FSharpFunc<Tuple<long, long>, Tuple<long, FSharpList<Tuple<long, long>>>>>) Streams.CollectGapFolder.Instance, new Tuple<long, FSharpList<Tuple<long, long>>>(@this.position, FSharpList<Tuple<long, long>>.Empty), localRangesToRead).Item2;
                    ListCollector<Tuple<long, long>> tail = default(ListCollector<Tuple<long, long>>);
                    if (localRangesToRead == null)
                    { throw new ArgumentNullException("array"); }
                    if (localRangesToRead.Length == 0)
                    { throw new ArgumentException(LanguagePrimitives.ErrorStrings.InputArrayEmptyString, "array"); }
                    // Item2 of the last range is its end. If that end is before endL, the
                    // remainder becomes a tail range: a last range (2000, 3000) with endL 4096
                    // adds (3000, 4096), and an end at or past endL adds nothing.
                    long lastEnd = localRangesToRead[localRangesToRead.Length - 1].Item2;
                    if (lastEnd < endL)
                    {
                        tail.Add(new Tuple<long, long>(lastEnd, endL));
                    }
                    // The tail is put at the head of the list and the list is reversed, so after
                    // reversal the tail range comes last.
                    Tuple<long, long>[] bounds = ListModule.ToArray<Tuple<long, long>>(ListModule.Reverse<Tuple<long, long>>(ListModule.Append<Tuple<long, long>>(tail.Close(), gaps)));
                    if (bounds == null)
                    {
                        throw new ArgumentNullException("array");
                    }
                    // Converts each (start, end) into (start, count), for example (3000, 4096)
                    // becomes (3000, 1096); counts are narrowed to int.
                    Tuple<long,int>[] array = new Tuple<long,int>[bounds.Length];
                    for (int num = 0; num < array.Length; num += 1)
                    {
                        long start = bounds[num].Item1;
                        long end = bounds[num].Item2;
                        array[num] = new Tuple<long,int>(start, (int) (end - start));
                    }
                    ranges = array;
                }
                if (ranges == null)
                {
                    throw new ArgumentNullException("array");
                }
                FSharpAsync<Unit> fSharpAsync;
                // One deferred read per range; no I/O happens yet, and an empty ranges array
                // yields an empty reads array.
                FSharpAsync<Unit>[] reads = new FSharpAsync<Unit>[ranges.Length];
                int index = 0;
                while (index < reads.Length)
                {
                    long offset = ranges[index].Item1;
                    int count = ranges[index].Item2;
                    // ReadMissingRange receives the offset in the stream and the byte count for
                    // that range, along with the shared buffer.
                    reads[index] = DefaultAsyncBuilder.Delay<Unit>(new Streams.ReadMissingRange(@this, buffer, offset, count));
                    index += 1;
                }
                // SequenceTasksFolder combines the reads into one unit async, seeded by a delayed
                // ReturnZero; with no ranges only the seed runs.
                fSharpAsync = ArrayModule.Fold<FSharpAsync<Unit>, FSharpAsync<Unit>>(
                    (FSharpFunc<FSharpAsync<Unit>, FSharpFunc<FSharpAsync<Unit>, FSharpAsync<Unit>>>) Streams.SequenceTasksFolder.Instance,
                    DefaultAsyncBuilder.Delay<Unit>(Streams.ReturnZero.Instance),
                    reads);
                // Gets both the original local ranges and the computed read ranges, so the copy
                // step knows which bytes came from where.
                FSharpFunc<Unit, FSharpAsync<int>> part = new Streams.GetBytesFromCache(@this, buffer, endL, localRangesToRead, ranges);
                // Guarantees the cache copy starts only after the whole read chain has completed
                // successfully.
                return AsyncPrimitives.MakeAsync<int>(new Streams.ReadRangesBind(fSharpAsync, part));
            }
        }
        
        /// <summary>
        /// Same bind shape as ReadRangesBind: a unit async runs first, then part2 produces the int
        /// result.
        /// </summary>
        [Serializable]
        internal sealed class ReadCountBind : FSharpFunc<AsyncActivation<int>, AsyncReturn>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpAsync<Unit> computation1;
            
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<Unit, FSharpAsync<int>> part2;
            
            [DebuggerNonUserCode]
            internal ReadCountBind(FSharpAsync<Unit> computation1, FSharpFunc<Unit, FSharpAsync<int>> part2)
            {
                this.computation1 = computation1;
                this.part2 = part2;
            }

            public override AsyncReturn Invoke(AsyncActivation<int> ctxt)
            {
                return AsyncPrimitives.Bind<int, Unit>(ctxt, computation1, part2);
            }
        }
        
        /// <summary>
        /// Lets a ready-made int async follow a unit step in a bind; each call returns the same
        /// stored async instance.
        /// </summary>
        [Serializable]
        internal sealed class ReadCountContinuation : FSharpFunc<Unit, FSharpAsync<int>>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpAsync<int> computation2;
            
            [DebuggerNonUserCode]
            internal ReadCountContinuation(FSharpAsync<int> computation2)
            {
                this.computation2 = computation2;
            }

            public override FSharpAsync<int> Invoke(Unit unitVar0)
            {
                return computation2;
            }
        }
        
        /// <summary>
        /// Completes at once with the stored value, without scheduling further work.
        /// </summary>
        [Serializable]
        internal sealed class PartResult<T> : FSharpFunc<AsyncActivation<T>, AsyncReturn>
        {
            public T res;
            
            [DebuggerNonUserCode]
            internal PartResult(T res)
            {
                this.res = res;
            }

            public override AsyncReturn Invoke(AsyncActivation<T> ctxt)
            {
                return AsyncActivation<T>.Success(ctxt, res);
            }
        }
        
        /// <summary>
        /// Stateless continuation that wraps a value in an already-completed async; binding to it
        /// passes an operation's result through unchanged.
        /// </summary>
        [Serializable]
        internal sealed class PartResultContinuation<T> : FSharpFunc<T, FSharpAsync<T>>
        {
            [DebuggerNonUserCode]
            internal PartResultContinuation()
            {
            }

            
            public override FSharpAsync<T> Invoke(T res)
            {
                return AsyncPrimitives.MakeAsync<T>(new Streams.PartResult<T>(res));
            }
            
            /// <summary>
            /// One shared instance exists per closed type T, since the object carries no state.
            /// </summary>
            internal static readonly PartResultContinuation<T> Instance = new PartResultContinuation<T>();
            
        }
        
        /// <summary>
        /// Runs computation and feeds its T result to binder; with PartResultContinuation this is
        /// the identity bind.
        /// </summary>
        [Serializable]
        internal sealed class PartResultBind<T> : FSharpFunc<AsyncActivation<T>, AsyncReturn>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpAsync<T> computation;
            
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<T, FSharpAsync<T>> binder;
            
            [DebuggerNonUserCode]
            internal PartResultBind(FSharpAsync<T> computation, FSharpFunc<T, FSharpAsync<T>> binder)
            {
                this.computation = computation;
                this.binder = binder;
            }

            public override AsyncReturn Invoke(AsyncActivation<T> ctxt)
            {
                return AsyncPrimitives.Bind<T, T>(ctxt, computation, binder);
            }
        }
        
        /// <summary>
        /// Completes with a fixed value; used to give default(T) for a piece that has nothing to
        /// transfer.
        /// </summary>
        [Serializable]
        internal sealed class EmptyPartResult<T> : FSharpFunc<AsyncActivation<T>, AsyncReturn>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public T value;
            
            [DebuggerNonUserCode]
            internal EmptyPartResult(T value)
            {
                this.value = value;
            }

            public override AsyncReturn Invoke(AsyncActivation<T> ctxt)
            {
                return AsyncActivation<T>.Success(ctxt, value);
            }
        }
        
        /// <summary>
        /// One inner stream's share of an operation: the buffer, op, the base position captured
        /// when the operation started, the stream, this piece's offset into the buffer, and its
        /// byte count.
        /// </summary>
        [Serializable]
        internal sealed class PartOperation<M, T> : FSharpFunc<Unit, FSharpAsync<T>>
        {
            public M buffer;
            
            public FSharpFunc<IStream,FSharpFunc<M, FSharpAsync<T>>> op;
            
            public long lockedPosition;
            
            public IStream stream;
            
            public int start;
            
            public int toRead;
            
            [DebuggerNonUserCode]
            internal PartOperation(M buffer, FSharpFunc<IStream,FSharpFunc<M, FSharpAsync<T>>> op, long lockedPosition, IStream stream, int start, int toRead)
            {
                this.buffer = buffer;
                this.op = op;
                this.lockedPosition = lockedPosition;
                this.stream = stream;
                this.start = start;
                this.toRead = toRead;
            }

            
            public override FSharpAsync<T> Invoke(Unit unitVar)
            {
                if (toRead > 0)
                {
                        // Moves the inner stream to the matching logical offset: a locked position
                        // of 4096 and a start of 1000 give 5096.
                        stream.Position = lockedPosition + @start;
                        op.Invoke(stream);
                        throw new System.NotSupportedException("Dynamic invocation of Slice is not supported");
                }
                // When toRead is zero or negative the stream is left alone and the piece completes
                // with default(T).
                T item = default(T);
                return AsyncPrimitives.MakeAsync<T>(new EmptyPartResult<T>(item));
            }
        }
        
        /// <summary>
        /// Maps an (index, stream) pair to that stream's piece. Every stream gets streamRead bytes
        /// at offset streamRead * i, except the last, which takes whatever remains of length.
        /// </summary>
        [Serializable]
        internal sealed class PartOperationMapper<M, T> : OptimizedClosures.FSharpFunc<int, IStream, FSharpAsync<T>>
        {
            public MultiStream @this;
            
            public M buffer;
            
            public FSharpFunc<IStream,FSharpFunc<M, FSharpAsync<T>>> op;
            
            public long lockedPosition;
            
            public int length;
            
            public int streamRead;
            
            public override FSharpAsync<T> Invoke(int i, IStream stream)
            {
                // With streamRead 1000, three streams and length 2500: index 0 starts at 0, index
                // 1 at 1000, and index 2 at 2000.
                int start = streamRead * i;
                int toRead;
                // Only the last index is given the remainder, so in that example it gets 2500 -
                // 2000 = 500 bytes, while the others get exactly 1000.
                if (i == @this.streams.Length - 1)
                {
                    toRead = length - start;
                }
                else
                {
                    toRead = streamRead;
                }
                // Deferred, so the stream's Position is set only when this piece's async is run.
                return DefaultAsyncBuilder.Delay<T>(new PartOperation<M, T>(buffer, op, lockedPosition, stream, start, toRead));
            }
        }
        
        /// <summary>
        /// Holds the arguments of PrepareReadWrite until the delayed async is started.
        /// </summary>
        [Serializable]
        internal sealed class PrepareReadWriteBody<M, T> : FSharpFunc<Unit, FSharpAsync<T[]>>
        {
            public MultiStream @this;
            
            public M buffer;
            
            public FSharpFunc<IStream, FSharpFunc<M, FSharpAsync<T>>> op;
            
            public int alignTo;

            [DebuggerNonUserCode]
            internal PrepareReadWriteBody(MultiStream @this, M buffer, FSharpFunc<IStream, FSharpFunc<M, FSharpAsync<T>>> op, int alignTo)
            {
                this.@this = @this;
                this.buffer = buffer;
                this.op = op;
                this.alignTo = alignTo;
            }
            
            public override FSharpAsync<T[]> Invoke(Unit unitVar)
            {
                // Position is sampled at run time, so moves of the cursor made between the call
                // and the start are included.
                long position = ((IStream) @this).Position;
                throw new System.NotSupportedException("Dynamic invocation of get_Length is not supported");
            }
        }
        
        /// <summary>
        /// Completes immediately with the result of a sliced piece's operation.
        /// </summary>
        [Serializable]
        internal sealed class SlicedPartResult<T> : FSharpFunc<AsyncActivation<T>, AsyncReturn>
        {
            public T res;
            
            [DebuggerNonUserCode]
            internal SlicedPartResult(T res)
            {
                this.res = res;
            }

            public override AsyncReturn Invoke(AsyncActivation<T> ctxt)
            {
                return AsyncActivation<T>.Success(ctxt, res);
            }
        }
        
        /// <summary>
        /// Stateless pass-through continuation for sliced pieces; binding to it hands op's result
        /// on unchanged.
        /// </summary>
        [Serializable]
        internal sealed class SlicedPartResultContinuation<T> : FSharpFunc<T, FSharpAsync<T>>
        {
            [DebuggerNonUserCode]
            internal SlicedPartResultContinuation()
            {
            }

            
            public override FSharpAsync<T> Invoke(T res)
            {
                return AsyncPrimitives.MakeAsync<T>(new SlicedPartResult<T>(res));
            }
            
            /// <summary>
            /// One shared instance per closed type T.
            /// </summary>
            internal static readonly SlicedPartResultContinuation<T> Instance = new SlicedPartResultContinuation<T>();
            
        }
        
        /// <summary>
        /// Runs a sliced piece's computation and feeds its result to binder.
        /// </summary>
        [Serializable]
        internal sealed class SlicedPartResultBind<T> : FSharpFunc<AsyncActivation<T>, AsyncReturn>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpAsync<T> computation;
            
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<T, FSharpAsync<T>> binder;
            
            [DebuggerNonUserCode]
            internal SlicedPartResultBind(FSharpAsync<T> computation, FSharpFunc<T, FSharpAsync<T>> binder)
            {
                this.computation = computation;
                this.binder = binder;
            }

            public override AsyncReturn Invoke(AsyncActivation<T> ctxt)
            {
                return AsyncPrimitives.Bind<T, T>(ctxt, computation, binder);
            }
        }
        
        /// <summary>
        /// Completes with a fixed value, default(T), for a sliced piece with nothing to transfer.
        /// </summary>
        [Serializable]
        internal sealed class EmptySlicedPartResult<T> : FSharpFunc<AsyncActivation<T>, AsyncReturn>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public T value;
            
            [DebuggerNonUserCode]
            internal EmptySlicedPartResult(T value)
            {
                this.value = value;
            }

            public override AsyncReturn Invoke(AsyncActivation<T> ctxt)
            {
                return AsyncActivation<T>.Success(ctxt, value);
            }
        }
        
        /// <summary>
        /// Like PartOperation, but op receives only its own section of the buffer, cut by the
        /// caller's slice function.
        /// </summary>
        [Serializable]
        internal sealed class SlicedPartOperation<M, T> : FSharpFunc<Unit, FSharpAsync<T>>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<M, FSharpFunc<int, FSharpFunc<int, M>>> slice;
            
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<M, int> get_Length;
            
            public M buffer;
            
            public FSharpFunc<IStream, FSharpFunc<M, FSharpAsync<T>>> op;
            
            public long lockedPosition;
            
            public IStream stream;
            
            public int start;
            
            public int toRead;
            
            [DebuggerNonUserCode]
            internal SlicedPartOperation(FSharpFunc<M, FSharpFunc<int, FSharpFunc<int, M>>> slice, FSharpFunc<M, int> get_Length, M buffer, FSharpFunc<IStream, FSharpFunc<M, FSharpAsync<T>>> op, long lockedPosition, IStream stream, int start, int toRead)
            {
                this.slice = slice;
                this.get_Length = get_Length;
                this.buffer = buffer;
                this.op = op;
                this.lockedPosition = lockedPosition;
                this.stream = stream;
                this.start = start;
                this.toRead = toRead;
            }

            
            public override FSharpAsync<T> Invoke(Unit unitVar)
            {
                FSharpAsync<T> computation;
                FSharpFunc<T, FSharpAsync<T>> part;
                if (toRead > 0)
                {
                    stream.Position = lockedPosition + @start;
                    // InvokeFast calls the curried slice with buffer, start and toRead, and op
                    // applied to the stream then runs on that section: a start of 1000 with toRead
                    // 500 passes a slice built from 1000 and 500.
                    computation = op.Invoke(stream).Invoke(FSharpFunc<M, int>.InvokeFast<int, M>(slice, buffer, @start, toRead));
                    // Binding through the pass-through continuation makes op's result the piece's
                    // result, and any failure of op fails the piece.
                    part = SlicedPartResultContinuation<T>.Instance;
                    return AsyncPrimitives.MakeAsync<T>(new SlicedPartResultBind<T>(computation, part));
                }
                // A piece with no bytes neither slices the buffer nor moves the stream, and
                // completes with default(T).
                T value = default(T);
                return AsyncPrimitives.MakeAsync<T>(new EmptySlicedPartResult<T>(value));
            }
        }
        
        [Serializable]
        internal sealed partial class SlicedPartOperationMapper<M, T> : OptimizedClosures.FSharpFunc<int, IStream, FSharpAsync<T>>
        {
            /// <summary>
            /// Curried function taking a buffer, an offset and a count and returning a section of
            /// that buffer; it is passed on to each SlicedPartOperation.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<M, FSharpFunc<int, FSharpFunc<int, M>>> slice;
            
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<M, int> get_Length;
            
            public MultiStream @this;
            
            public M buffer;
            
            public FSharpFunc<IStream, FSharpFunc<M, FSharpAsync<T>>> op;
            
            public long lockedPosition;
            
            public int length;
            
            public int streamRead;

            /// <summary>
            /// Captures everything needed to turn each (index, stream) pair into a
            /// SlicedPartOperation: the total length, each stream's share streamRead, and the
            /// locked base position.
            /// </summary>
            [DebuggerNonUserCode]
            internal SlicedPartOperationMapper(FSharpFunc<M, FSharpFunc<int, FSharpFunc<int, M>>> slice, FSharpFunc<M, int> get_Length, MultiStream @this, M buffer, FSharpFunc<IStream, FSharpFunc<M, FSharpAsync<T>>> op, long lockedPosition, int length, int streamRead)
            {
                this.slice = slice;
                this.get_Length = get_Length;
                this.@this = @this;
                this.buffer = buffer;
                this.op = op;
                this.lockedPosition = lockedPosition;
                this.length = length;
                this.streamRead = streamRead;
            }
        }
    }
}
