/*
 * Reads and writes a byte stream held as a position and a size, with each operation built from
 * small F# async steps that hand control to one another. A read clamps its length to the remaining
 * size, receives data into the caller's buffer only when there is something to read, then moves
 * the position and returns the byte count. A write splits the caller's data into chunks in the
 * stream's shared writing buffer, puts the file position in front of each chunk's payload, sends
 * the chunks one after another, and then advances the position and size. Closing flushes before it
 * closes the channel. PathState is a two-case union whose instances are ordered by their tag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using WelsaRen;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;

namespace WelsaRen
{
    public static partial class CoreTypes
    {
        /// <summary>
        /// Async step that runs computation and then passes its unit result to binder, continuing
        /// on the caller's activation. ReadAsyncBody uses it to follow the receive with
        /// ReceiveFileDataReturn.
        /// </summary>
        [Serializable]
        internal sealed class ReadBindStep : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpAsync<Unit> computation;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<Unit, FSharpAsync<Unit>> binder;

            [DebuggerNonUserCode]
            internal ReadBindStep(FSharpAsync<Unit> computation, FSharpFunc<Unit, FSharpAsync<Unit>> binder)
            {
                this.computation = computation;
                this.binder = binder;
            }

            public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt)
            {
                return AsyncPrimitives.Bind<Unit, Unit>(ctxt, computation, binder);
            }
        }

        /// <summary>
        /// Async step that completes at once with the stored value; ReadFinish uses it to return
        /// the number of bytes read.
        /// </summary>
        [Serializable]
        internal sealed class ReturnCount : FSharpFunc<AsyncActivation<int>, AsyncReturn>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public int value;

            [DebuggerNonUserCode]
            internal ReturnCount(int value)
            {
                this.value = value;
            }

            public override AsyncReturn Invoke(AsyncActivation<int> ctxt)
            {
                return AsyncActivation<int>.Success(ctxt, value);
            }
        }

        [Serializable]
        internal sealed partial class ReadFinish : FSharpFunc<Unit, FSharpAsync<int>>
        {
            public NetworkStream @this;

            /// <summary>
            /// Position where the read ends, already clamped to the stream size by ReadAsyncBody.
            /// </summary>
            public long endL;

            /// <summary>
            /// Can be negative when the position was already past the size, so Invoke clamps it
            /// before returning it.
            /// </summary>
            public int count;

            public override FSharpAsync<int> Invoke(Unit unitVar)
            {
                // This runs only after the request step has completed, so the position moves once
                // the data is in the buffer. For example, position 150 with size 130 gives an end
                // of 130, so the position is set back to 130 and 0 is returned.
                @this.position = endL;
                int bytesRead = Math.Max(0, count);
                return AsyncPrimitives.MakeAsync<int>(new ReturnCount(bytesRead));
            }
        }

        /// <summary>
        /// Ignores its unit argument and returns the prepared finish computation, so Bind can start
        /// that computation after the request completes.
        /// </summary>
        [Serializable]
        internal sealed class ReadContinuation : FSharpFunc<Unit, FSharpAsync<int>>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpAsync<int> computation2;

            [DebuggerNonUserCode]
            internal ReadContinuation(FSharpAsync<int> computation2)
            {
                this.computation2 = computation2;
            }

            public override FSharpAsync<int> Invoke(Unit unitVar0)
            {
                return computation2;
            }
        }

        /// <summary>
        /// Runs computation1 and then the computation returned by part2; the int result of the
        /// whole read comes from that second computation.
        /// </summary>
        [Serializable]
        internal sealed class ReadBindResult : FSharpFunc<AsyncActivation<int>, AsyncReturn>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpAsync<Unit> computation1;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<Unit, FSharpAsync<int>> part2;

            [DebuggerNonUserCode]
            internal ReadBindResult(FSharpAsync<Unit> computation1, FSharpFunc<Unit, FSharpAsync<int>> part2)
            {
                this.computation1 = computation1;
                this.part2 = part2;
            }

            public override AsyncReturn Invoke(AsyncActivation<int> ctxt)
            {
                return AsyncPrimitives.Bind<int, Unit>(ctxt, computation1, part2);
            }
        }

        [Serializable]
        internal sealed partial class ReadAsyncBody : FSharpFunc<Unit, FSharpAsync<int>>
        {
            public NetworkStream @this;

            public Memory<byte> buffer;

            public override FSharpAsync<int> Invoke(Unit unitVar)
            {
                long start = @this.position;
                // The end is limited to the size. For example, position 100, a 64-byte buffer and
                // size 130 give an end of 130 and a count of 30.
                long end = Math.Min(start + buffer.Length, @this.size);
                int count = (int)(end - start);

                FSharpAsync<Unit> request;
                // Only a positive count starts a receive; a zero or negative count skips the
                // transfer and still sets the position and returns.
                if (count > 0)
                {
                    FSharpAsync<Unit> receive = FSharpAsync.FromContinuations<Unit>(new ReceiveFileDataRead(@this, buffer, start, count));
                    request = AsyncPrimitives.MakeAsync<Unit>(new ReadBindStep(receive, ReceiveFileDataReturn.Instance));
                }
                else
                {
                    request = ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
                }

                // Delay keeps ReadFinish's change to the position from running now; it runs only
                // when the bind chain reaches it.
                FSharpAsync<int> finish = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<int>(new ReadFinish(@this, end, count));
                return AsyncPrimitives.MakeAsync<int>(new ReadBindResult(request, new ReadContinuation(finish)));
            }
        }

        /// <summary>
        /// Checked before each pass of the write loop. It shares the uPos reference with the chunk
        /// body and the advance step, so it sees the progress they make.
        /// </summary>
        [Serializable]
        internal sealed class WriteLoopCondition : FSharpFunc<Unit, bool>
        {
            public long endPosition;

            public FSharpRef<long> uPos;

            [DebuggerNonUserCode]
            internal WriteLoopCondition(long endPosition, FSharpRef<long> uPos)
            {
                this.endPosition = endPosition;
                this.uPos = uPos;
            }

            public override bool Invoke(Unit unitVar)
            {
                return uPos.contents < endPosition;
            }
        }

        [Serializable]
        internal sealed partial class WriteChunkAdvance : FSharpFunc<Unit, FSharpAsync<Unit>>
        {
            public NetworkStream @this;

            public FSharpRef<long> uPos;

            public Memory<byte> tBuf;

            public override FSharpAsync<Unit> Invoke(Unit _arg7)
            {
                // The first 8 bytes of the chunk hold the position header, so only the rest counts
                // as written data.
                int payloadLength = tBuf.Length - 8;
                // writtenSoFar counts payload bytes only, summed over every chunk this stream
                // sends.
                @this.writtenSoFar = @this.writtenSoFar + payloadLength;
                // Moving uPos here makes the next chunk start where this one ended and lets the
                // loop condition stop at endPosition.
                uPos.contents = uPos.contents + payloadLength;
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
            }
        }

        /// <summary>
        /// Binding the advance to the send makes the next chunk wait until this send has completed.
        /// That order matters because every chunk is a slice of the same writingBuffer, which the
        /// next pass overwrites.
        /// </summary>
        [Serializable]
        internal sealed class WriteChunkBindStep : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpAsync<Unit> computation;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<Unit, FSharpAsync<Unit>> binder;

            [DebuggerNonUserCode]
            internal WriteChunkBindStep(FSharpAsync<Unit> computation, FSharpFunc<Unit, FSharpAsync<Unit>> binder)
            {
                this.computation = computation;
                this.binder = binder;
            }

            public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt)
            {
                return AsyncPrimitives.Bind<Unit, Unit>(ctxt, computation, binder);
            }
        }

        [Serializable]
        internal sealed partial class WriteChunkBody : FSharpFunc<Unit, FSharpAsync<Unit>>
        {
            public NetworkStream @this;

            public ReadOnlyMemory<byte> buffer;

            public long lockedPosition;

            public long endPosition;

            public FSharpRef<long> uPos;

            public override FSharpAsync<Unit> Invoke(Unit unitVar)
            {
                // Each chunk holds the 8 header bytes plus the remaining payload, capped at the
                // writing buffer's length. For example, with lockedPosition 1000, endPosition 1300
                // and a 136-byte buffer, the chunks are 136, 136 and 52 bytes, carrying 128, 128
                // and 44 payload bytes.
                int chunkLength = Math.Min((int)(8L + endPosition - uPos.contents), @this.writingBuffer.Length);
                Memory<byte> chunk = @this.writingBuffer.Slice(0, chunkLength);
                // The offset into the caller's buffer is the distance already covered from
                // lockedPosition; in the example above the offsets are 0, 128 and 256.
                ReadOnlyMemory<byte> payload = buffer.Slice((int)(uPos.contents - lockedPosition), chunkLength - 8);
                payload.CopyTo(chunk.Slice(8));

                // The first 8 bytes carry the file position, least significant byte first.
                Span<byte> header = chunk.Span;
                for (int i = 0; i < 8; i++)
                {
                    header[i] = (byte)((uPos.contents >> (8 * i)) & 255L);
                }

                // The header and the payload are sent together as one chunk.
                FSharpAsync<Unit> sent = @this.send.Invoke((ReadOnlyMemory<byte>)chunk);
                FSharpFunc<Unit, FSharpAsync<Unit>> advance = new WriteChunkAdvance(@this, uPos, chunk);
                return AsyncPrimitives.MakeAsync<Unit>(new WriteChunkBindStep(sent, advance));
            }
        }

        [Serializable]
        internal sealed partial class WriteLoopBody : FSharpFunc<Unit, FSharpAsync<Unit>>
        {
            public NetworkStream @this;

            public ReadOnlyMemory<byte> buffer;

            public long lockedPosition;

            public long endPosition;

            public override FSharpAsync<Unit> Invoke(Unit unitVar)
            {
                // Each write gets its own position counter, starting at the locked position and
                // shared by the condition, the body and the advance step.
                FSharpRef<long> currentPosition = new FSharpRef<long>(lockedPosition);
                // Delay makes WriteChunkBody run again on each pass, so each chunk reads the
                // updated uPos. The loop only makes progress while writingBuffer is longer than
                // the 8 header bytes.
                return ExtraTopLevelOperators.DefaultAsyncBuilder.While(
                    new WriteLoopCondition(endPosition, currentPosition),
                    ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>(new WriteChunkBody(@this, buffer, lockedPosition, endPosition, currentPosition)));
            }
        }

        [Serializable]
        internal sealed partial class WriteAdvancePosition : FSharpFunc<Unit, FSharpAsync<Unit>>
        {
            public NetworkStream @this;

            public ReadOnlyMemory<byte> buffer;

            public override FSharpAsync<Unit> Invoke(Unit _arg8)
            {
                // Runs after every chunk has been sent. The size grows only when the write goes
                // past the old end; for example, position 120, size 130 and 40 bytes give position
                // 160 and size 160.
                @this.position = @this.position + buffer.Length;
                @this.size = Math.Max(@this.position, @this.size);
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
            }
        }

        [Serializable]
        internal sealed class WriteBindStep : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpAsync<Unit> computation;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<Unit, FSharpAsync<Unit>> binder;

            [DebuggerNonUserCode]
            internal WriteBindStep(FSharpAsync<Unit> computation, FSharpFunc<Unit, FSharpAsync<Unit>> binder)
            {
                this.computation = computation;
                this.binder = binder;
            }

            public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt)
            {
                return AsyncPrimitives.Bind<Unit, Unit>(ctxt, computation, binder);
            }
        }

        [Serializable]
        internal sealed partial class WriteAsyncBody : FSharpFunc<Unit, FSharpAsync<Unit>>
        {
            public NetworkStream @this;

            public ReadOnlyMemory<byte> buffer;

            public override FSharpAsync<Unit> Invoke(Unit unitVar)
            {
                long start = @this.position;
                // start and end bound the half-open range of file positions that this write
                // covers, and both are passed to sendChunks.
                long end = @this.position + buffer.Length;
                FSharpAsync<Unit> writeAll = sendChunks(@this, buffer, start, end, null);
                FSharpFunc<Unit, FSharpAsync<Unit>> advance = new WriteAdvancePosition(@this, buffer);
                // The position and size are updated only after the whole chunk sequence has
                // completed.
                return AsyncPrimitives.MakeAsync<Unit>(new WriteBindStep(writeAll, advance));
            }
        }

        [Serializable]
        internal sealed partial class CloseChannel : FSharpFunc<Unit, FSharpAsync<Unit>>
        {
            public NetworkStream @this;

            public override FSharpAsync<Unit> Invoke(Unit _arg9)
            {
                @this.dc.Close();
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
            }
        }

        [Serializable]
        internal sealed class CloseBindStep : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpAsync<Unit> computation;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<Unit, FSharpAsync<Unit>> binder;

            [DebuggerNonUserCode]
            internal CloseBindStep(FSharpAsync<Unit> computation, FSharpFunc<Unit, FSharpAsync<Unit>> binder)
            {
                this.computation = computation;
                this.binder = binder;
            }

            public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt)
            {
                return AsyncPrimitives.Bind<Unit, Unit>(ctxt, computation, binder);
            }
        }

        [Serializable]
        internal sealed partial class CloseAsyncBody : FSharpFunc<Unit, FSharpAsync<Unit>>
        {
            public NetworkStream @this;

            public override FSharpAsync<Unit> Invoke(Unit unitVar)
            {
                // The flush comes before the close, so buffered data goes out while the channel is
                // still open; CloseChannel runs only after the flush completes.
                FSharpAsync<Unit> flush = ((Streams.IStream)@this).FlushAsync();
                FSharpFunc<Unit, FSharpAsync<Unit>> close = new CloseChannel(@this);
                return AsyncPrimitives.MakeAsync<Unit>(new CloseBindStep(flush, close));
            }
        }

        [Serializable]
        [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
        [DebuggerDisplay("{__DebugDisplay(),nq}")]
        [CompilationMapping(SourceConstructFlags.SumType)]
        public sealed partial class PathState : IEquatable<PathState>, IStructuralEquatable, IComparable<PathState>, IComparable, IStructuralComparable
        {
            /// <summary>
            /// Tag 0 means Loading and tag 1 means PageLoaded; the Is properties and CompareTo read
            /// it.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly int _tag;

            /// <summary>
            /// Each case has one shared instance, which the static properties return.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal static readonly PathState _unique_Loading = new PathState(0);

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal static readonly PathState _unique_PageLoaded = new PathState(1);

            [DebuggerNonUserCode]
            internal PathState(int _tag)
            {
                this._tag = _tag;
            }

            [DebuggerNonUserCode]
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public static PathState Loading
            {
                [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
                get
                {
                    return _unique_Loading;
                }
            }

            [DebuggerNonUserCode]
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public bool IsLoading
            {
                [DebuggerNonUserCode]
                get
                {
                    return Tag == 0;
                }
            }

            [DebuggerNonUserCode]
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public static PathState PageLoaded
            {
                [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
                get
                {
                    return _unique_PageLoaded;
                }
            }

            [DebuggerNonUserCode]
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public bool IsPageLoaded
            {
                [DebuggerNonUserCode]
                get
                {
                    return Tag == 1;
                }
            }

            [DebuggerNonUserCode]
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public int Tag
            {
                [DebuggerNonUserCode]
                get
                {
                    return _tag;
                }
            }

            [SpecialName]
            [DebuggerNonUserCode]
            internal object __DebugDisplay()
            {
                // Debugger text uses the F# %+0.8A structured format, while ToString uses %+A.
                return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<PathState, string>, Unit, string, string>("%+0.8A")).Invoke(this);
            }

            public override string ToString()
            {
                return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<PathState, string>, Unit, string, string, PathState>("%+A")).Invoke(this);
            }

            /// <summary>
            /// Orders cases by tag, so Loading sorts before PageLoaded. For example,
            /// Loading.CompareTo(PageLoaded) returns 0 - 1 = -1, and any instance compared with
            /// null returns 1.
            /// </summary>
            [DebuggerNonUserCode]
            public int CompareTo(PathState obj)
            {
                if (obj != null)
                {
                    int num = _tag;
                    int num2 = obj._tag;
                    if (num == num2)
                    {
                        return 0;
                    }

                    int num3 = _tag;
                    int num4 = obj._tag;
                    return num3 - num4;
                }

                return 1;
            }

            [DebuggerNonUserCode]
            public int CompareTo(object obj)
            {
                // The cast throws InvalidCastException for a non-PathState object; a null object
                // becomes a null PathState and returns 1.
                return CompareTo((PathState)obj);
            }
        }
    }
}
