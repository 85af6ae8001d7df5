using System;
using System.Diagnostics;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Collections;

namespace WelsaRen{

        public static partial class Streams {
        internal sealed partial class cic : FSharpFunc<Unit, FSharpAsync<Unit>> {
            /// <summary>
            /// Resizes the writable stream's buffer to v bytes. A length equal to the current one
            /// does nothing. Otherwise v is cast to int, so it must fit in an int.
            /// </summary>
            public override FSharpAsync<Unit> Invoke(Unit unitVar) {
                if (this.v != ((ReadOnlyMemory<byte>)this.@this._Buffer).Length) {
                    FSharpAsync<Unit> computation1;
                    FSharpFunc<Unit, FSharpAsync<Unit>> part2;

                    // A fresh zero-filled array means that bytes past the old length read back as
                    // zero after growing.
                    Memory<byte> memory = new Memory<byte>(ArrayModule.ZeroCreate<byte>((int)this.v));
                    // When growing, the whole old buffer fits at the front of the new one. When
                    // shrinking, only the first v bytes are kept. For example, 10 bytes cut to 4
                    // keeps bytes 0 to 3.
                    if (((ReadOnlyMemory<byte>)this.@this._Buffer).Length < ((ReadOnlyMemory<byte>)memory).Length) {
                        this.@this._Buffer.CopyTo(memory);

                        computation1 = ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
                    }
                    else {
                        this.@this._Buffer.Slice(0, ((ReadOnlyMemory<byte>)memory).Length).CopyTo(memory);

                        computation1 = ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
                    }

                    // The buffer is swapped in only after the copy step has run, so the old
                    // contents are read before they are replaced.
                    FSharpAsync<Unit> computation2 = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>(new chz(this.@this, memory));
                    part2 = new cia(computation2);

                    // Runs the copy step first, then the delayed step that takes the new memory.
                    return AsyncPrimitives.MakeAsync<Unit>(new cib(computation1, part2));
                }
                
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
            }
        }

        [Serializable]
        internal sealed class cid : FSharpFunc<AsyncActivation<Unit>, AsyncReturn> {
            [DebuggerNonUserCode]
            internal cid() {
            }

            /// <summary>
            /// Completes at once with unit. It ends a resize step whose own result is not needed.
            /// </summary>
            public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt) {
                return AsyncActivation<Unit>.Success(ctxt, null);
            }

            internal static readonly cid Instance = new cid();
        }

        [Serializable]
        internal sealed class cie : FSharpFunc<Unit, FSharpAsync<Unit>> {
            [DebuggerNonUserCode]
            internal cie() {
            }

            /// <summary>
            /// Used as the step after a resize in cij, so a write waits for the resize but keeps no
            /// value from it.
            /// </summary>
            public override FSharpAsync<Unit> Invoke(Unit _arg1) {
                return AsyncPrimitives.MakeAsync<Unit>(cid.Instance);
            }

            internal static readonly cie Instance = new cie();
        }

        [Serializable]
        internal sealed class cif : FSharpFunc<AsyncActivation<Unit>, AsyncReturn> {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpAsync<Unit> computation;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<Unit, FSharpAsync<Unit>> binder;

            [DebuggerNonUserCode]
            internal cif(FSharpAsync<Unit> computation, FSharpFunc<Unit, FSharpAsync<Unit>> binder) {
                this.computation = computation;
                this.binder = binder;
            }

            /// <summary>
            /// Runs computation, then passes its unit result to binder, which keeps the two steps
            /// in order.
            /// </summary>
            public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt) {
                return AsyncPrimitives.Bind<Unit, Unit>(ctxt, this.computation, this.binder);
            }
        }

        [Serializable]
        internal sealed partial class cig : FSharpFunc<Unit, FSharpAsync<Unit>> {
            public SimpleMemoryStream @this;

            public ReadOnlyMemory<byte> buffer;

            /// <summary>
            /// Copies the caller's bytes at the current position. This relies on the resize step in
            /// cij having made room for position + buffer length.
            /// </summary>
            public override FSharpAsync<Unit> Invoke(Unit unitVar) {
                ReadOnlyMemory<byte> memory = this.buffer;
                
                Memory<byte> source = this.@this._Buffer;
                
                ReadOnlyMemory<byte> readOnlyMemory = memory;
                
                readOnlyMemory.CopyTo(source.Slice((int)this.@this.position));

                // Position moves by the full buffer length, because a write is never partial.
                this.@this.position += ((ReadOnlyMemory<byte>)this.buffer).Length;
                
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
            }
        }

        [Serializable]
        internal sealed class cih : FSharpFunc<Unit, FSharpAsync<Unit>> {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpAsync<Unit> computation2;

            [DebuggerNonUserCode]
            internal cih(FSharpAsync<Unit> computation2) {
                this.computation2 = computation2;
            }

            public override FSharpAsync<Unit> Invoke(Unit unitVar0) {
                return this.computation2;
            }
        }

        [Serializable]
        internal sealed class cii : FSharpFunc<AsyncActivation<Unit>, AsyncReturn> {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpAsync<Unit> computation1;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<Unit, FSharpAsync<Unit>> part2;

            [DebuggerNonUserCode]
            internal cii(FSharpAsync<Unit> computation1, FSharpFunc<Unit, FSharpAsync<Unit>> part2) {
                this.computation1 = computation1;
                this.part2 = part2;
            }

            /// <summary>
            /// Runs the optional resize before the write's copy step.
            /// </summary>
            public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt) {
                return AsyncPrimitives.Bind<Unit, Unit>(ctxt, this.computation1, this.part2);
            }
        }

        [Serializable]
        internal sealed partial class cij : FSharpFunc<Unit, FSharpAsync<Unit>> {
            public SimpleMemoryStream @this;

            public ReadOnlyMemory<byte> buffer;

            /// <summary>
            /// Write step. The buffer grows first when the write reaches or passes the current end,
            /// and the bytes are copied afterwards. This order is needed because the copy goes into
            /// a slice of the buffer and cannot extend it.
            /// </summary>
            public override FSharpAsync<Unit> Invoke(Unit unitVar) {
                FSharpAsync<Unit> computation1;

                // Example: length 10, position 8, a 4-byte write. 8 + 4 = 12 >= 10, so the length
                // becomes 12, the bytes land at 8 to 11, and position ends at 12.
                if (this.@this.position + ((ReadOnlyMemory<byte>)this.buffer).Length >= this.@this.Length) {
                    FSharpAsync<Unit> setLength = this.@this.SetLengthAsync(this.@this.position + ((ReadOnlyMemory<byte>)this.buffer).Length);
                    // The resize result is discarded through cie, so the copy only starts after
                    // the resize has finished.
                    computation1 = AsyncPrimitives.MakeAsync<Unit>(new cif(setLength, cie.Instance));
                } else {
                    computation1 = ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
                }

                FSharpAsync<Unit> computation2 = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>(new cig(this.@this, this.buffer));

                return AsyncPrimitives.MakeAsync<Unit>(new cii(computation1, new cih(computation2)));
            }
        }
            
        [Serializable]
        internal sealed class cik : FSharpFunc<AsyncActivation<int>, AsyncReturn> {
            public int count;

            [DebuggerNonUserCode]
            internal cik(int count) {
                this.count = count;
            }

            /// <summary>
            /// Hands back the byte count worked out by cil as the read's result.
            /// </summary>
            public override AsyncReturn Invoke(AsyncActivation<int> ctxt) {
                return AsyncActivation<int>.Success(ctxt, this.count);
            }
        }

        [Serializable]
        internal sealed partial class cil : FSharpFunc<Unit, FSharpAsync<int>> {
            public SimpleMemoryStream @this;

            public Memory<byte> buffer;

            /// <summary>
            /// Read step. It reads at most the bytes left between position and Length. At the end
            /// of the data it returns 0 and position does not move.
            /// </summary>
            public override FSharpAsync<int> Invoke(Unit unitVar) {
                // Example: length 10, position 7, a 5-byte buffer gives min(5, 3) = 3 bytes read.
                int num = (int)Math.Min((long)this.buffer.Length, this.@this.Length - this.@this.position);

                Memory<byte> memory = this.@this._Buffer.Slice((int)this.@this.position, num);

                memory.CopyTo(this.buffer);

                // Position moves only by the bytes actually copied, so the next read continues
                // exactly after them.
                this.@this.position += num;

                return AsyncPrimitives.MakeAsync<int>(new cik(num));
            }
        }

        [Serializable]
        internal sealed class cim : FSharpFunc<Unit, FSharpAsync<Unit>> {
            [DebuggerNonUserCode]
            internal cim() {
            }

            public override FSharpAsync<Unit> Invoke(Unit unitVar) {
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
            }

            internal static readonly cim dqk = new cim();
        }

        [Serializable]
        [CompilationMapping(SourceConstructFlags.ObjectType)]
        public class SimpleReadOnlyMemoryStream : IStream {
            internal long position;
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
            /// Length always follows the held buffer, so it changes as soon as a resize swaps the
            /// buffer.
            /// </summary>
            public override long Length {
                get {
                    return this._Buffer.Length;
                }
            }

            /// <summary>
            /// Resizing works through ciq even though writes are ignored, so Length can still be
            /// changed.
            /// </summary>
            public override FSharpAsync<Unit> SetLengthAsync(long v) {
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>(new ciq(this, v));
            }

            /// <summary>
            /// The written bytes are dropped, and position and buffer stay untouched.
            /// </summary>
            public override FSharpAsync<Unit> WriteAsync(ReadOnlyMemory<byte> buffer) {
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>(cir.Instance);
            }

            public override FSharpAsync<int> ReadAsync(Memory<byte> buffer) {
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<int>(new cit(this, buffer));
            }

            /// <summary>
            /// Nothing is held back between calls, so flushing has nothing to do.
            /// </summary>
            public override FSharpAsync<Unit> FlushAsync() {
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>(ciu.Instance);
            }
        }

        [Serializable]
        internal sealed partial class cin : FSharpFunc<Unit, FSharpAsync<Unit>> {
            public SimpleReadOnlyMemoryStream @this;

            public Memory<byte> tmpBuffer;

            /// <summary>
            /// Replaces the held buffer with the resized copy. Position is not changed here.
            /// </summary>
            public override FSharpAsync<Unit> Invoke(Unit unitVar) {
                this.@this._Buffer = this.tmpBuffer;

                return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
            }
        }

        [Serializable]
        internal sealed class cio : FSharpFunc<Unit, FSharpAsync<Unit>> {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpAsync<Unit> computation2;

            [DebuggerNonUserCode]
            internal cio(FSharpAsync<Unit> computation2) {
                this.computation2 = computation2;
            }

            public override FSharpAsync<Unit> Invoke(Unit unitVar0) {
                return this.computation2;
            }
        }

        [Serializable]
        internal sealed class cip : FSharpFunc<AsyncActivation<Unit>, AsyncReturn> {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpAsync<Unit> computation1;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<Unit, FSharpAsync<Unit>> part2;

            [DebuggerNonUserCode]
            internal cip(FSharpAsync<Unit> computation1, FSharpFunc<Unit, FSharpAsync<Unit>> part2) {
                this.computation1 = computation1;
                this.part2 = part2;
            }

            /// <summary>
            /// Runs the copy into the new buffer before the swap in cin.
            /// </summary>
            public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt) {
                return AsyncPrimitives.Bind<Unit, Unit>(ctxt, this.computation1, this.part2);
            }
        }

        [Serializable]
        internal sealed partial class ciq : FSharpFunc<Unit, FSharpAsync<Unit>> {
            public SimpleReadOnlyMemoryStream @this;

            public long v;

            /// <summary>
            /// Same resize rule as cic, for the read-only stream. An equal length is a no-op, and v
            /// must fit in an int.
            /// </summary>
            public override FSharpAsync<Unit> Invoke(Unit unitVar) {
                if (this.v != this.@this._Buffer.Length) {
                    FSharpAsync<Unit> computation1;

                    // Zero-filled, so growing pads the data with zero bytes.
                    Memory<byte> tmpBuffer = new Memory<byte>(ArrayModule.ZeroCreate<byte>((int)this.v));
                    // Growing copies the whole old buffer. Shrinking keeps only the first v bytes.
                    if (this.@this._Buffer.Length < tmpBuffer.Length) {
                        this.@this._Buffer.CopyTo(tmpBuffer);

                        computation1 = ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
                    }
                    else {
                        this.@this._Buffer.Slice(0, tmpBuffer.Length).CopyTo(tmpBuffer);

                        computation1 = ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
                    }

                    FSharpAsync<Unit> computation2 = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>(new cin(this.@this, tmpBuffer));

                    // The copy runs before cin swaps the new memory in.
                    return AsyncPrimitives.MakeAsync<Unit>(new cip(computation1, new cio(computation2)));
                }

                return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
            }
        }

        [Serializable]
        internal sealed class cir : FSharpFunc<Unit, FSharpAsync<Unit>> {
            [DebuggerNonUserCode]
            internal cir() {
            }

            public override FSharpAsync<Unit> Invoke(Unit unitVar) {
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
            }

            internal static readonly cir Instance = new cir();
        }

        [Serializable]
        internal sealed class cis : FSharpFunc<AsyncActivation<int>, AsyncReturn> {
            public int count;

            [DebuggerNonUserCode]
            internal cis(int count) {
                this.count = count;
            }

            public override AsyncReturn Invoke(AsyncActivation<int> ctxt) {
                return AsyncActivation<int>.Success(ctxt, this.count);
            }
        }

        [Serializable]
        internal sealed partial class cit : FSharpFunc<Unit, FSharpAsync<int>> {
            public SimpleReadOnlyMemoryStream @this;

            public Memory<byte> buffer;

            /// <summary>
            /// Reads at most the bytes left after position. At the end of the data it reads 0 bytes
            /// and reports 0.
            /// </summary>
            public override FSharpAsync<int> Invoke(Unit unitVar) {
                // Example: length 6, position 4, an 8-byte buffer gives min(8, 2) = 2.
                int num = (int)Math.Min((long)this.buffer.Length, this.@this.Length - this.@this.position);

                ReadOnlyMemory<byte> memory = this.@this.Buffer.Slice((int)this.@this.position, num);

                memory.CopyTo(this.buffer);

                // Position moves by the bytes actually copied, never by the caller's buffer size.
                this.@this.position += num;

                return AsyncPrimitives.MakeAsync<int>(new cis(num));
            }
        }

        [Serializable]
        internal sealed class ciu : FSharpFunc<Unit, FSharpAsync<Unit>> {
            [DebuggerNonUserCode]
            internal ciu() {
            }

            public override FSharpAsync<Unit> Invoke(Unit unitVar) {
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
            }

            internal static readonly ciu Instance = new ciu();
        }

        [Serializable]
        internal sealed class civ<T> : FSharpFunc<IStream, FSharpOption<T>> where T : IStream {
            [DebuggerNonUserCode]
            internal civ() {
            }

            /// <summary>
            /// Searches a stream and the streams it wraps for one of type T, and returns the first
            /// match or None.
            /// </summary>
            public override FSharpOption<T> Invoke(IStream stream) {
                while (true) {
                    // The stream itself is tested first, so an outer match wins over anything it
                    // wraps.
                    if (LanguagePrimitives.IntrinsicFunctions.TypeTestGeneric<T>(stream)) {
                        T val = (T)stream;
                        return FSharpOption<T>.Some(val);
                    }

                    // For a cached stream, the cache side is searched before the stream being
                    // cached. That stream is only used when the cache side finds nothing.
                    if (stream is CachedStream) {
                        CachedStream cachedStream = (CachedStream)stream;

                        FSharpOption<T> part2 = this.Invoke(cachedStream.StreamToCache);
                        
                        return OptionModule.OrElse<T>(this.Invoke(cachedStream.CacheStream), part2);
                    }

                    // A buffered stream is unwrapped in the loop. Any other type that is not T
                    // ends the search.
                    if (!(stream is BufferedStream)) {
                        break;
                    }

                    BufferedStream bufferedStream = (BufferedStream)stream;
                    
                    stream = bufferedStream.StreamToBuffer;
                }

                // null is the F# None value here, meaning no wrapped stream of type T was found.
                return null;
            }

            internal static readonly civ<T> dqo = new civ<T>();
        }

        [Serializable]
        internal sealed class ciw<T> : FSharpFunc<IStream, FSharpOption<T>> where T : IStream {
            [DebuggerNonUserCode]
            internal ciw() {
            }

            /// <summary>
            /// Same search as civ: the stream itself first, then a cached stream's cache before its
            /// source, and buffered streams unwrapped one layer at a time.
            /// </summary>
            public override FSharpOption<T> Invoke(IStream stream) {
                while (true) {
                    if (LanguagePrimitives.IntrinsicFunctions.TypeTestGeneric<T>(stream)) {
                        return FSharpOption<T>.Some((T)stream);
                    }

                    if (stream is CachedStream) {
                        CachedStream cachedStream = (CachedStream)stream;

                        FSharpOption<T> part2 = this.Invoke(cachedStream.StreamToCache);
                        
                        // The cache side takes precedence over the stream it caches.
                        return OptionModule.OrElse<T>(this.Invoke(cachedStream.CacheStream), part2);
                    }

                    if (!(stream is BufferedStream)) {
                        break;
                    }

                    BufferedStream bufferedStream = (BufferedStream)stream;

                    stream = bufferedStream.StreamToBuffer;
                }

                // null stands for None when nothing in the chain matches T.
                return null;
            }

            internal static readonly ciw<T> dqp = new ciw<T>();
        }
    }
}
