/*
 * Implements a stream over a ReadOnlyMemory<byte>, and each operation returns an F# async built
 * from a small closure class. Reads copy from the current buffer starting at Position and then
 * advance it, while writes and flushes complete without any effect. A length change allocates a
 * zero-filled copy of the buffer and then swaps it in. The closures hold the stream itself and use
 * its position and _Buffer fields when the async runs, so they see the values current at that
 * moment, not those at creation. Two generic searchers walk through buffered and cached wrapper
 * streams to find an inner stream of a requested type.
 */
using System;
using System.Diagnostics;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Collections;

namespace WelsaRen{

        public static partial class Streams {
        [Serializable]
        [CompilationMapping(SourceConstructFlags.ObjectType)]
        public class SimpleReadOnlyMemoryStream : IStream {
            /// <summary>
            /// Read offset into _Buffer, advanced by ReadOnlyRead by the number of bytes it copies.
            /// A resize leaves it as it is.
            /// </summary>
            internal long position;

            public override long Position {
                get {
                    return this.position;
                }

                // No range check: any value, including one past Length, is stored as given.
                set {
                    this.position = value;
                }
            }

            /// <summary>
            /// Nothing to release, because the stream owns only a memory reference.
            /// </summary>
            public override void Close() {
            }
            /// <summary>
            /// Backing memory; ReadOnlySwapBuffer replaces it when the length changes.
            /// </summary>
            internal ReadOnlyMemory<byte> _Buffer;
            public ReadOnlyMemory<byte> Buffer {
                [DebuggerNonUserCode]
                get {
                    return this._Buffer;
                }

                [DebuggerNonUserCode]
                set {
                    this._Buffer = value;
                }
            }

            /// <summary>
            /// Always the current buffer's length, so it follows any completed SetLengthAsync.
            /// </summary>
            public override long Length {
                get {
                    return this._Buffer.Length;
                }
            }

            /// <summary>
            /// Resizing works through ReadOnlySetLength even though writes are ignored, so Length can still be
            /// changed.
            /// </summary>
            public override FSharpAsync<Unit> SetLengthAsync(long v) {
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>(new ReadOnlySetLength(this, v));
            }

            /// <summary>
            /// Completes with unit and leaves both the buffer and Position untouched, so written
            /// data is dropped.
            /// </summary>
            public override FSharpAsync<Unit> WriteAsync(ReadOnlyMemory<byte> buffer) {
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>(ReadOnlyIgnoreWrite.Instance);
            }

            /// <summary>
            /// Delayed, so the byte count and the copy are worked out only when the async is
            /// started, using Position at that moment.
            /// </summary>
            public override FSharpAsync<int> ReadAsync(Memory<byte> buffer) {
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<int>(new ReadOnlyRead(this, buffer));
            }

            public override FSharpAsync<Unit> FlushAsync() {
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>(ReadOnlyFlush.Instance);
            }
        }

        [Serializable]
        internal sealed partial class ReadOnlySwapBuffer : FSharpFunc<Unit, FSharpAsync<Unit>> {
            public SimpleReadOnlyMemoryStream @this;

            public Memory<byte> tmpBuffer;

            [DebuggerNonUserCode]
            internal ReadOnlySwapBuffer(SimpleReadOnlyMemoryStream @this, Memory<byte> tmpBuffer) {
                this.@this = @this;
                this.tmpBuffer = tmpBuffer;
            }

            /// <summary>
            /// Replaces the stream's buffer with the already-filled new memory. The memory is
            /// stored as ReadOnlyMemory from here on.
            /// </summary>
            public override FSharpAsync<Unit> Invoke(Unit unitVar) {
                this.@this._Buffer = this.tmpBuffer;

                return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
            }
        }

        /// <summary>
        /// Continuation for the bind: it ignores the unit result of the first step and hands back
        /// the delayed swap.
        /// </summary>
        [Serializable]
        internal sealed class ReadOnlySwapStep : FSharpFunc<Unit, FSharpAsync<Unit>> {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpAsync<Unit> computation2;

            [DebuggerNonUserCode]
            internal ReadOnlySwapStep(FSharpAsync<Unit> computation2) {
                this.computation2 = computation2;
            }

            public override FSharpAsync<Unit> Invoke(Unit unitVar0) {
                return this.computation2;
            }
        }

        /// <summary>
        /// Primitive async that sequences computation1 and then part2. The swap can only start
        /// after the first step has succeeded.
        /// </summary>
        [Serializable]
        internal sealed class ReadOnlyResizeBind : FSharpFunc<AsyncActivation<Unit>, AsyncReturn> {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpAsync<Unit> computation1;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<Unit, FSharpAsync<Unit>> part2;

            [DebuggerNonUserCode]
            internal ReadOnlyResizeBind(FSharpAsync<Unit> computation1, FSharpFunc<Unit, FSharpAsync<Unit>> part2) {
                this.computation1 = computation1;
                this.part2 = part2;
            }

            /// <summary>
            /// Runs the copy into the new buffer before the swap in ReadOnlySwapBuffer.
            /// </summary>
            public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt) {
                return AsyncPrimitives.Bind<Unit, Unit>(ctxt, this.computation1, this.part2);
            }
        }

        [Serializable]
        internal sealed partial class ReadOnlySetLength : FSharpFunc<Unit, FSharpAsync<Unit>> {
            public SimpleReadOnlyMemoryStream @this;

            public long v;

            [DebuggerNonUserCode]
            internal ReadOnlySetLength(SimpleReadOnlyMemoryStream @this, long v) {
                this.@this = @this;
                this.v = v;
            }

            /// <summary>
            /// Same resize rule as SimpleMemoryStream.SetLengthAsync, for the read-only stream. An equal length is a no-op, and v
            /// must fit in an int.
            /// </summary>
            public override FSharpAsync<Unit> Invoke(Unit unitVar) {
                // Example: with a 4-byte buffer, a call with v = 4 skips everything and returns a
                // completed async.
                if (this.v != this.@this._Buffer.Length) {
                    FSharpAsync<Unit> computation1;

                    // Fresh zero-filled array of v bytes. A negative v makes this allocation throw
                    // when the async runs.
                    Memory<byte> tmpBuffer = new Memory<byte>(ArrayModule.ZeroCreate<byte>((int)this.v));
                    // Growing case. For example, 4 bytes grown to 6 copies all 4 bytes and leaves
                    // the last 2 as zero.
                    if (this.@this._Buffer.Length < tmpBuffer.Length) {
                        this.@this._Buffer.CopyTo(tmpBuffer);

                        computation1 = ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
                    }
                    else {
                        // Shrinking case. For example, 6 bytes cut to 2 copies only the first 2
                        // bytes, so the tail is lost.
                        this.@this._Buffer.Slice(0, tmpBuffer.Length).CopyTo(tmpBuffer);

                        computation1 = ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
                    }

                    // The copy has already happened by this point. Only the swap is deferred, so
                    // the stream keeps its old buffer until the bind reaches this step.
                    FSharpAsync<Unit> computation2 = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>(new ReadOnlySwapBuffer(this.@this, tmpBuffer));

                    // The copy runs before ReadOnlySwapBuffer swaps the new memory in.
                    return AsyncPrimitives.MakeAsync<Unit>(new ReadOnlyResizeBind(computation1, new ReadOnlySwapStep(computation2)));
                }

                // Equal length: no allocation and no swap.
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
            }
        }

        /// <summary>
        /// Shared stateless body for WriteAsync that yields a completed unit async.
        /// </summary>
        [Serializable]
        internal sealed class ReadOnlyIgnoreWrite : FSharpFunc<Unit, FSharpAsync<Unit>> {
            [DebuggerNonUserCode]
            internal ReadOnlyIgnoreWrite() {
            }

            public override FSharpAsync<Unit> Invoke(Unit unitVar) {
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
            }

            internal static readonly ReadOnlyIgnoreWrite Instance = new ReadOnlyIgnoreWrite();
        }

        /// <summary>
        /// Primitive async that completes its activation at once with a count fixed at
        /// construction.
        /// </summary>
        [Serializable]
        internal sealed class ReadOnlyReadResult : FSharpFunc<AsyncActivation<int>, AsyncReturn> {
            public int count;

            [DebuggerNonUserCode]
            internal ReadOnlyReadResult(int count) {
                this.count = count;
            }

            public override AsyncReturn Invoke(AsyncActivation<int> ctxt) {
                return AsyncActivation<int>.Success(ctxt, this.count);
            }
        }

        [Serializable]
        internal sealed partial class ReadOnlyRead : FSharpFunc<Unit, FSharpAsync<int>> {
            public SimpleReadOnlyMemoryStream @this;

            public Memory<byte> buffer;

            [DebuggerNonUserCode]
            internal ReadOnlyRead(SimpleReadOnlyMemoryStream @this, Memory<byte> buffer) {
                this.@this = @this;
                this.buffer = buffer;
            }

            public override FSharpAsync<int> Invoke(Unit unitVar) {
                // The byte count is capped both by the caller's buffer and by the bytes left after
                // Position. For example, with Length 10, position 7 and a 5-byte buffer, num =
                // min(5, 3) = 3. At the end of the data num is 0.
                int num = (int)Math.Min((long)this.buffer.Length, this.@this.Length - this.@this.position);

                // Uses the Buffer property, which reads _Buffer, so a swap that has completed is
                // seen here.
                ReadOnlyMemory<byte> memory = this.@this.Buffer.Slice((int)this.@this.position, num);

                memory.CopyTo(this.buffer);

                // Position moves by the bytes actually copied. In the example it goes from 7 to
                // 10, and the async yields 3.
                this.@this.position += num;

                return AsyncPrimitives.MakeAsync<int>(new ReadOnlyReadResult(num));
            }
        }

        /// <summary>
        /// Shared stateless body for FlushAsync. There is no pending data to push.
        /// </summary>
        [Serializable]
        internal sealed class ReadOnlyFlush : FSharpFunc<Unit, FSharpAsync<Unit>> {
            [DebuggerNonUserCode]
            internal ReadOnlyFlush() {
            }

            public override FSharpAsync<Unit> Invoke(Unit unitVar) {
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
            }

            internal static readonly ReadOnlyFlush Instance = new ReadOnlyFlush();
        }

        /// <summary>
        /// Searches a wrapper chain for a stream of type T. Some is returned on a match, and null,
        /// which is F# None, is returned otherwise.
        /// </summary>
        [Serializable]
        internal sealed class FindWrappedStream<T> : FSharpFunc<IStream, FSharpOption<T>> where T : IStream {
            [DebuggerNonUserCode]
            internal FindWrappedStream() {
            }

            public override FSharpOption<T> Invoke(IStream stream) {
                while (true) {
                    // The type test comes before unwrapping, so a wrapper that is itself a T is
                    // returned rather than searched into.
                    if (LanguagePrimitives.IntrinsicFunctions.TypeTestGeneric<T>(stream)) {
                        T val = (T)stream;
                        return FSharpOption<T>.Some(val);
                    }

                    if (stream is CachedStream) {
                        CachedStream cachedStream = (CachedStream)stream;

                        // Both branches are searched eagerly, source first and then cache. OrElse
                        // returns this source result when it is Some and falls back to the cache
                        // result only when it is None.
                        FSharpOption<T> part2 = this.Invoke(cachedStream.StreamToCache);
                        
                        return OptionModule.OrElse<T>(this.Invoke(cachedStream.CacheStream), part2);
                    }

                    // Any stream that is neither a T nor one of the two wrapper kinds ends the
                    // search with None.
                    if (!(stream is BufferedStream)) {
                        break;
                    }

                    BufferedStream bufferedStream = (BufferedStream)stream;
                    
                    // Buffered wrappers are unwrapped in the loop rather than by recursion, one
                    // layer per pass.
                    stream = bufferedStream.stream;
                }

                return null;
            }

            /// <summary>
            /// Stateless, so one instance per T is shared.
            /// </summary>
            internal static readonly FindWrappedStream<T> Instance = new FindWrappedStream<T>();
        }

        [Serializable]
        internal sealed class ciw<T> : FSharpFunc<IStream, FSharpOption<T>> where T : IStream {
            [DebuggerNonUserCode]
            internal ciw() {
            }

            /// <summary>
            /// Same search as FindWrappedStream: the stream itself first, then a cached stream's cache before its
            /// source, and buffered streams unwrapped one layer at a time.
            /// </summary>
            public override FSharpOption<T> Invoke(IStream stream) {
                while (true) {
                    if (LanguagePrimitives.IntrinsicFunctions.TypeTestGeneric<T>(stream)) {
                        return FSharpOption<T>.Some((T)stream);
                    }

                    if (stream is CachedStream) {
                        CachedStream cachedStream = (CachedStream)stream;

                        // As in FindWrappedStream, both sides are evaluated. The result from
                        // StreamToCache wins whenever it is Some, and the cache result is used
                        // only when it is None.
                        FSharpOption<T> part2 = this.Invoke(cachedStream.StreamToCache);
                        
                        return OptionModule.OrElse<T>(this.Invoke(cachedStream.CacheStream), part2);
                    }

                    if (!(stream is BufferedStream)) {
                        break;
                    }

                    BufferedStream bufferedStream = (BufferedStream)stream;

                    stream = bufferedStream.stream;
                }

                return null;
            }

            /// <summary>
            /// Shared stateless instance per T.
            /// </summary>
            internal static readonly ciw<T> dqp = new ciw<T>();
        }
    }
}
