/*
 * Builds the asynchronous steps behind two stream wrappers and a stream factory. Each step is a
 * small function object, and F# async primitives bind these objects together. A MultiStream write
 * captures the current position and cuts the buffer into one slice per underlying stream. It
 * writes all slices in parallel, and only then advances the shared position and grows the recorded
 * size. BufferedStream keeps its own position and a fixed byte buffer over an inner stream, and it
 * picks a buffered or a direct read by request size. Its background read-ahead adds bytes to that
 * buffer and then sets a completion flag. MakeCachedStream turns a Guid into a CachedStream over
 * two streams fetched for that same Guid.
 */
namespace WelsaRen
{
    public static partial class Streams
    {
        /// <summary>
        /// Async step that runs one slice write and then passes its unit result to the binder.
        /// </summary>
        [System.Serializable()]
        internal class WritePartBind : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Control.AsyncActivation<Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Control.AsyncReturn>
        {
            [System.Diagnostics.DebuggerNonUserCode()]
            internal WritePartBind(Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> computation, Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>> binder) : base()
            {
                this.computation = computation;
                this.binder = binder;
            }

            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> computation;
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>> binder;

            public override Microsoft.FSharp.Control.AsyncReturn Invoke(Microsoft.FSharp.Control.AsyncActivation<Microsoft.FSharp.Core.Unit> ctxt)
            {
                return Microsoft.FSharp.Control.AsyncPrimitives.Bind<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>(ctxt, this.computation, this.binder);
            }
        }

        /// <summary>
        /// Async step that finishes at once with unit. It is used for a stream whose slice is
        /// empty, so that stream is neither repositioned nor written.
        /// </summary>
        [System.Serializable()]
        internal class WritePartSkip : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Control.AsyncActivation<Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Control.AsyncReturn>
        {
            [System.Diagnostics.DebuggerNonUserCode()]
            internal WritePartSkip() : base()
            {
            }

            public override Microsoft.FSharp.Control.AsyncReturn Invoke(Microsoft.FSharp.Control.AsyncActivation<Microsoft.FSharp.Core.Unit> ctxt)
            {
                return Microsoft.FSharp.Control.AsyncActivation<Microsoft.FSharp.Core.Unit>.Success(ctxt, (Microsoft.FSharp.Core.Unit)null);
            }

            /// <summary>
            /// One shared instance is enough because the step holds no state.
            /// </summary>
            internal static readonly WritePartSkip Instance = new WritePartSkip();
        }

        /// <summary>
        /// Delayed body that writes one underlying stream's slice of the caller's buffer.
        /// </summary>
        [System.Serializable()]
        internal class WritePart : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>>
        {
            [System.Diagnostics.DebuggerNonUserCode()]
            internal WritePart(System.ReadOnlyMemory<byte> buffer, long lockedPosition, Streams.IStream stream, int start, int toRead) : base()
            {
                this.buffer = buffer;
                this.lockedPosition = lockedPosition;
                this.stream = stream;
                this.start = start;
                this.toRead = toRead;
            }

            /// <summary>
            /// The whole caller buffer. Only the bytes from start up to start + toRead are written
            /// by this part.
            /// </summary>
            public System.ReadOnlyMemory<byte> buffer;
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public long lockedPosition;
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public Streams.IStream stream;
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public int start;
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public int toRead;

            public override Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> Invoke(Microsoft.FSharp.Core.Unit unitVar)
            {
                // toRead is zero for every stream but the last when the buffer is shorter than one
                // aligned slice per stream. Skipping that case avoids a seek and an empty write.
                if (this.toRead > 0)
                {
                    // The seek happens when the delayed body runs, not when it is built, so each
                    // part moves its own stream right before writing. For example, lockedPosition
                    // 100 and start 4 give position 104.
                    this.stream.Position = this.lockedPosition + this.start;
                    // Slice throws if start + toRead passes the buffer's end. WritePartForStream's
                    // arithmetic makes the last slice end exactly at the buffer's length.
                    Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> tupledArg = Streams.writeFunc(this.stream).Invoke(this.buffer.Slice(this.start, this.toRead));
                    Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>> binder = Streams.WriteBinder.Instance;
                    // Chains the slice write to WriteBinder.Instance, so this part finishes with
                    // that binder's result.
                    return Microsoft.FSharp.Control.AsyncPrimitives.MakeAsync<Microsoft.FSharp.Core.Unit>(new Streams.WritePartBind(tupledArg, binder));
                }
                else
                {
                    return Microsoft.FSharp.Control.AsyncPrimitives.MakeAsync<Microsoft.FSharp.Core.Unit>(Streams.WritePartSkip.Instance);
                }
            }
        }

        /// <summary>
        /// Called with each stream's index and the stream itself. It works out that stream's slice,
        /// and the last stream takes whatever remains.
        /// </summary>
        [System.Serializable()]
        internal class WritePartForStream : Microsoft.FSharp.Core.OptimizedClosures.FSharpFunc<int, Streams.IStream, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>>
        {
            [System.Diagnostics.DebuggerNonUserCode()]
            internal WritePartForStream(Streams.MultiStream @this, System.ReadOnlyMemory<byte> buffer, long lockedPosition, int length, int streamRead) : base()
            {
                this.@this = @this;
                this.buffer = buffer;
                this.lockedPosition = lockedPosition;
                this.length = length;
                this.streamRead = streamRead;
            }

            public Streams.MultiStream @this;
            public System.ReadOnlyMemory<byte> buffer;
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public long lockedPosition;
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public int length;
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public int streamRead;

            public override Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> Invoke(int i, Streams.IStream stream)
            {
                // Slices lie back to back. With streamRead 2, streams 0, 1 and 2 start at 0, 2 and
                // 4.
                int start = this.streamRead * i;
                int toRead;
                // The last index takes everything from its start to the end, so no byte is lost to
                // rounding. With length 10 and starts 0, 2, 4, the last stream writes 10 - 4 = 6
                // bytes and the others write 2 each.
                if (i == this.@this.streams.Length - 1)
                {
                    toRead = this.length - start;
                }
                else
                {
                    toRead = this.streamRead;
                }
                // Delay keeps the stream untouched until Async.Parallel actually starts this
                // workflow.
                return Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Microsoft.FSharp.Core.Unit>(new Streams.WritePart(this.buffer, this.lockedPosition, stream, start, toRead));
            }
        }

        /// <summary>
        /// Delayed body that plans and launches the parallel slice writes for one MultiStream
        /// write.
        /// </summary>
        [System.Serializable()]
        internal class WriteAllParts : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit[]>>
        {
            [System.Diagnostics.DebuggerNonUserCode()]
            internal WriteAllParts(Streams.MultiStream @this, System.ReadOnlyMemory<byte> buffer, int alignTo) : base()
            {
                this.@this = @this;
                this.buffer = buffer;
                this.alignTo = alignTo;
            }

            public Streams.MultiStream @this;
            public System.ReadOnlyMemory<byte> buffer;
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public int alignTo;

            public override Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit[]> Invoke(Microsoft.FSharp.Core.Unit unitVar)
            {
                // Read here once, before any part starts. The parts run concurrently and the
                // position moves only afterwards, so every part sees the same base.
                long lockedPosition = this.@this.Position;
                int length = this.buffer.Length;
                // Each stream's share is rounded down to a multiple of alignTo. For length 10, 3
                // streams and alignTo 2: 10/3 = 3, then 3/2 = 1, then 1*2 = 2. If the buffer is
                // shorter than streams × alignTo, streamRead becomes 0 and the last stream writes
                // everything. An alignTo of zero or an empty streams array throws
                // DivideByZeroException here.
                int streamRead = this.alignTo * (length / this.@this.streams.Length / this.alignTo);
                // MapIndexed calls WritePartForStream with each index and stream in array order,
                // giving one workflow per stream.
                Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>[] workflows = Microsoft.FSharp.Collections.ArrayModule.MapIndexed<Streams.IStream, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>>(new Streams.WritePartForStream(this.@this, this.buffer, lockedPosition, length, streamRead), this.@this.streams);
                System.Collections.Generic.IEnumerable<Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>> workflowSequence = workflows;
                // A null max degree lets all part writes run at once. If any part fails, the
                // parallel workflow fails with that exception.
                return Microsoft.FSharp.Control.FSharpAsync.Parallel<Microsoft.FSharp.Core.Unit>(workflowSequence, (Microsoft.FSharp.Core.FSharpOption<int>)null);
            }
        }

        /// <summary>
        /// Continuation that runs after every part has been written. It moves the MultiStream
        /// forward by the buffer length and extends the recorded size when needed.
        /// </summary>
        [System.Serializable()]
        internal class AdvanceWritePosition : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>>
        {
            [System.Diagnostics.DebuggerNonUserCode()]
            internal AdvanceWritePosition(Streams.MultiStream @this, System.ReadOnlyMemory<byte> buffer) : base()
            {
                this.@this = @this;
                this.buffer = buffer;
            }

            public Streams.MultiStream @this;
            public System.ReadOnlyMemory<byte> buffer;

            public override Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> Invoke(Microsoft.FSharp.Core.Unit _arg5)
            {
                // Updates the position field directly, adding the full buffer length even when
                // some parts wrote nothing.
                this.@this.position = this.@this.position + this.buffer.Length;
                // Size only ever grows. Position 195, size 200 and a buffer of 10 give position
                // 205 and size 205. Position 50 with the same size and buffer gives 60 and leaves
                // size at 200.
                if (this.@this.size < this.@this.position)
                {
                    this.@this.size = this.@this.position;
                    return Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
                }
                else
                {
                    return Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
                }
            }
        }

        /// <summary>
        /// Binds the parallel write, with its result ignored, to AdvanceWritePosition.
        /// </summary>
        [System.Serializable()]
        internal class WriteAllPartsBind : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Control.AsyncActivation<Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Control.AsyncReturn>
        {
            [System.Diagnostics.DebuggerNonUserCode()]
            internal WriteAllPartsBind(Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> computation, Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>> binder) : base()
            {
                this.computation = computation;
                this.binder = binder;
            }

            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> computation;
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>> binder;

            public override Microsoft.FSharp.Control.AsyncReturn Invoke(Microsoft.FSharp.Control.AsyncActivation<Microsoft.FSharp.Core.Unit> ctxt)
            {
                return Microsoft.FSharp.Control.AsyncPrimitives.Bind<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>(ctxt, this.computation, this.binder);
            }
        }

        /// <summary>
        /// Body of a MultiStream write: write every slice, then advance.
        /// </summary>
        [System.Serializable()]
        internal class WriteAllPartsThenAdvance : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>>
        {
            [System.Diagnostics.DebuggerNonUserCode()]
            internal WriteAllPartsThenAdvance(Streams.MultiStream @this, System.ReadOnlyMemory<byte> buffer) : base()
            {
                this.@this = @this;
                this.buffer = buffer;
            }

            public Streams.MultiStream @this;
            public System.ReadOnlyMemory<byte> buffer;

            public override Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> Invoke(Microsoft.FSharp.Core.Unit unitVar)
            {
                // The stream's blockSize serves as the alignment for slice sizes. Ignore drops the
                // unit array that Async.Parallel returns.
                Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> tupledArg = Microsoft.FSharp.Control.FSharpAsync.Ignore<Microsoft.FSharp.Core.Unit[]>(Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Microsoft.FSharp.Core.Unit[]>(new Streams.WriteAllParts(this.@this, this.buffer, this.@this.blockSize)));
                Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>> binder = new Streams.AdvanceWritePosition(this.@this, this.buffer);
                // The advance is the bind continuation, so it runs only after all parallel writes
                // succeed. A failed part leaves position and size unchanged.
                return Microsoft.FSharp.Control.AsyncPrimitives.MakeAsync<Microsoft.FSharp.Core.Unit>(new Streams.WriteAllPartsBind(tupledArg, binder));
            }
        }

        /// <summary>
        /// Factory function that turns a Guid into a CachedStream.
        /// </summary>
        [System.Serializable()]
        internal class MakeCachedStream<TCacheStream, TStreamToCache> : Microsoft.FSharp.Core.FSharpFunc<System.Guid, Streams.IStream> where TCacheStream : Streams.IStream where TStreamToCache : Streams.IStream
        {
            [System.Diagnostics.DebuggerNonUserCode()]
            internal MakeCachedStream(Microsoft.FSharp.Core.FSharpFunc<System.Guid, TCacheStream> cacheStreamAccessor, Microsoft.FSharp.Core.FSharpFunc<System.Guid, TStreamToCache> streamToCacheAccessor, System.Collections.Generic.List<System.Tuple<long, long>> sortedDownloadedRanges) : base()
            {
                this.cacheStreamAccessor = cacheStreamAccessor;
                this.streamToCacheAccessor = streamToCacheAccessor;
                this.sortedDownloadedRanges = sortedDownloadedRanges;
            }

            public Microsoft.FSharp.Core.FSharpFunc<System.Guid, TCacheStream> cacheStreamAccessor;
            public Microsoft.FSharp.Core.FSharpFunc<System.Guid, TStreamToCache> streamToCacheAccessor;
            /// <summary>
            /// This same list instance is handed to every CachedStream the function builds.
            /// </summary>
            public System.Collections.Generic.List<System.Tuple<long, long>> sortedDownloadedRanges;

            public override Streams.IStream Invoke(System.Guid guid)
            {
                // Both accessors receive the same guid, so each cache stream is paired with the
                // stream to cache for that Guid. The cache accessor is called first.
                TCacheStream cacheStream = this.cacheStreamAccessor.Invoke(guid);
                TStreamToCache streamToCache = this.streamToCacheAccessor.Invoke(guid);
                return new Streams.CachedStream(this.sortedDownloadedRanges, cacheStream, streamToCache);
            }
        }

        /// <summary>
        /// Wraps an IStream with its own position, a fixed-size buffer and an optional background
        /// read-ahead. Reads smaller than the buffer go through BufferedReadBody, larger ones
        /// through DirectReadBody, and writes go through WriteToStream.
        /// </summary>
        [System.Serializable()]
        [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
        public class BufferedStream : Streams.IStream
        {
            /// <summary>
            /// bufferSize is the size of the internal buffer. useCaching (the background
            /// read-ahead) defaults to true.
            /// </summary>
            public BufferedStream(int bufferSize, Streams.IStream stream, Microsoft.FSharp.Core.FSharpOption<bool> useCaching) : base()
            {
                this.stream = stream;
                // bufferSize also sets the threshold in ReadAsync: a request of bufferSize bytes
                // or more skips the buffer. With a bufferSize of 0, every read is direct.
                this._buffer = new System.Memory<byte>(new byte[bufferSize]);
                this.useCaching = Microsoft.FSharp.Core.Operators.DefaultArg<bool>(useCaching, true);
                // No background read is running yet: the task is an empty one, and it counts as
                // completed.
                this.currentBackgroundReadTask = global::Shared.Async.Cache<Microsoft.FSharp.Core.Unit>(Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Microsoft.FSharp.Core.Unit>(Streams.NoBackgroundRead.Instance));
                // bufCount 0 means the buffer holds no bytes yet. backgroundCompleted true makes
                // Close dispose the inner stream directly until a read-ahead is pending.
                this.bufPos = 0L;
                this.bufCount = 0;
                this.backgroundCompleted = true;
                this.position = 0L;
            }

            /// <summary>
            /// Asked of the inner stream on every call, so ReadAsync sees length changes made
            /// through it.
            /// </summary>
            public override long Length
            {
                get
                {
                    return this.stream.Length;
                }
            }

            /// <summary>
            /// Reads and writes only this wrapper's field. The inner stream's position is set
            /// separately, right before an inner access, as in BackgroundReadAhead.
            /// </summary>
            public override long Position
            {
                get
                {
                    return this.position;
                }
                set
                {
                    this.position = value;
                }
            }

            public override Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> SetLengthAsync(long v)
            {
                return this.stream.SetLengthAsync(v);
            }

            public override Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> FlushAsync()
            {
                return this.stream.FlushAsync();
            }

            public override Microsoft.FSharp.Control.FSharpAsync<int> ReadAsync(System.Memory<byte> buffer)
            {
                // Bytes left between this wrapper's position and the end of the inner stream.
                long totalbytesleft = this.stream.Length - this.position;
                int toRead;
                // Takes the smaller of the request and the bytes left. With length 1000, position
                // 990 and a 64-byte buffer, toRead is 10. The int cast cannot overflow, because
                // that branch runs only when the remainder is at most buffer.Length.
                if (buffer.Length < totalbytesleft)
                {
                    toRead = buffer.Length;
                }
                else
                {
                    toRead = (int)totalbytesleft;
                }
                // The choice uses toRead, not the caller's buffer size. With a 4096-byte internal
                // buffer, a 10-byte tail read goes buffered even from a large caller buffer, while
                // a read of 4096 or more goes direct.
                if (toRead < this._buffer.Length)
                {
                    return Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<int>(new Streams.BufferedReadBody(this, buffer, toRead));
                }
                else
                {
                    return Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<int>(new Streams.DirectReadBody(this, buffer, toRead));
                }
            }

            public override Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> WriteAsync(System.ReadOnlyMemory<byte> buffer)
            {
                // Delayed, so nothing is written until the returned async runs.
                return Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Microsoft.FSharp.Core.Unit>(new Streams.WriteToStream(this, buffer));
            }

            /// <summary>
            /// Close does not wait for background work. With caching on and a read-ahead
            /// unfinished, it starts CloseBody on its own, with no cancellation token, and returns
            /// at once. Otherwise it disposes the inner stream synchronously.
            /// </summary>
            public override void Close()
            {
                if (this.useCaching)
                {
                    // MarkBackgroundCompleted sets this flag once a read-ahead has finished its
                    // read step.
                    if (!this.backgroundCompleted)
                    {
                        Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> asyncPart = Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Microsoft.FSharp.Core.Unit>(new Streams.CloseBody(this));
                        Microsoft.FSharp.Control.FSharpAsync.Start(asyncPart, (Microsoft.FSharp.Core.FSharpOption<System.Threading.CancellationToken>)null);
                    }
                    else
                    {
                        ((global::System.IDisposable)this.stream).Dispose();
                    }
                }
                else
                {
                    ((global::System.IDisposable)this.stream).Dispose();
                }
            }

            /// <summary>
            /// The wrapped stream. Length, SetLengthAsync and FlushAsync pass straight through to
            /// it.
            /// </summary>
            internal Streams.IStream stream;
            /// <summary>
            /// Fixed-size byte store whose first bufCount bytes are filled.
            /// </summary>
            internal System.Memory<byte> _buffer;
            internal bool useCaching;
            /// <summary>
            /// Holds the current read-ahead task. The constructor sets it to a placeholder that
            /// does nothing.
            /// </summary>
            internal Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> currentBackgroundReadTask;
            internal long bufPos;
            /// <summary>
            /// Count of filled bytes at the front of _buffer. BackgroundReadAhead reads into the
            /// space after them, and AddReadCount grows the count by each read's result.
            /// </summary>
            internal int bufCount;
            /// <summary>
            /// Set to true by MarkBackgroundCompleted. Close checks it to choose between disposing
            /// now and starting CloseBody.
            /// </summary>
            internal bool backgroundCompleted;
            /// <summary>
            /// Logical read position of this wrapper, kept apart from the inner stream's own
            /// position.
            /// </summary>
            internal long position;
        }

        /// <summary>
        /// Body of the placeholder background task: it finishes with unit and does nothing.
        /// </summary>
        [System.Serializable()]
        internal class NoBackgroundRead : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>>
        {
            [System.Diagnostics.DebuggerNonUserCode()]
            internal NoBackgroundRead() : base()
            {
            }

            public override Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> Invoke(Microsoft.FSharp.Core.Unit unitVar)
            {
                return Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
            }

            internal static readonly NoBackgroundRead Instance = new NoBackgroundRead();
        }

        /// <summary>
        /// Async step that finishes at once with unit.
        /// </summary>
        [System.Serializable()]
        internal class CompletedStep : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Control.AsyncActivation<Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Control.AsyncReturn>
        {
            [System.Diagnostics.DebuggerNonUserCode()]
            internal CompletedStep() : base()
            {
            }

            public override Microsoft.FSharp.Control.AsyncReturn Invoke(Microsoft.FSharp.Control.AsyncActivation<Microsoft.FSharp.Core.Unit> ctxt)
            {
                return Microsoft.FSharp.Control.AsyncActivation<Microsoft.FSharp.Core.Unit>.Success(ctxt, (Microsoft.FSharp.Core.Unit)null);
            }

            internal static readonly CompletedStep Instance = new CompletedStep();
        }

        /// <summary>
        /// Continuation that ignores its unit input and returns an async that completes at once.
        /// </summary>
        [System.Serializable()]
        internal class AfterBackgroundRead : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>>
        {
            [System.Diagnostics.DebuggerNonUserCode()]
            internal AfterBackgroundRead() : base()
            {
            }

            public override Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> Invoke(Microsoft.FSharp.Core.Unit _arg1)
            {
                return Microsoft.FSharp.Control.AsyncPrimitives.MakeAsync<Microsoft.FSharp.Core.Unit>(Streams.CompletedStep.Instance);
            }

            internal static readonly AfterBackgroundRead Instance = new AfterBackgroundRead();
        }

        /// <summary>
        /// Async step that runs a unit computation, then passes its result to the binder.
        /// </summary>
        [System.Serializable()]
        internal class AwaitBackgroundRead : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Control.AsyncActivation<Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Control.AsyncReturn>
        {
            [System.Diagnostics.DebuggerNonUserCode()]
            internal AwaitBackgroundRead(Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> computation, Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>> binder) : base()
            {
                this.computation = computation;
                this.binder = binder;
            }

            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> computation;
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>> binder;

            public override Microsoft.FSharp.Control.AsyncReturn Invoke(Microsoft.FSharp.Control.AsyncActivation<Microsoft.FSharp.Core.Unit> ctxt)
            {
                return Microsoft.FSharp.Control.AsyncPrimitives.Bind<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>(ctxt, this.computation, this.binder);
            }
        }

        /// <summary>
        /// Receives the count a read actually returned, which may be less than requested, and adds
        /// it to bufCount.
        /// </summary>
        [System.Serializable()]
        internal class AddReadCount : Microsoft.FSharp.Core.FSharpFunc<int, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>>
        {
            [System.Diagnostics.DebuggerNonUserCode()]
            internal AddReadCount(Streams.BufferedStream @this) : base()
            {
                this.@this = @this;
            }

            public Streams.BufferedStream @this;

            public override Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> Invoke(int read)
            {
                // bufCount 100 and a read returning 30 of 50 requested bytes give 130. The next
                // read-ahead then writes from offset 130.
                this.@this.bufCount = this.@this.bufCount + read;
                return Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
            }
        }

        /// <summary>
        /// Runs the int-producing read, then hands its byte count to the binder, here AddReadCount.
        /// </summary>
        [System.Serializable()]
        internal class BackgroundReadBind : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Control.AsyncActivation<Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Control.AsyncReturn>
        {
            [System.Diagnostics.DebuggerNonUserCode()]
            internal BackgroundReadBind(Microsoft.FSharp.Control.FSharpAsync<int> computation, Microsoft.FSharp.Core.FSharpFunc<int, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>> binder) : base()
            {
                this.computation = computation;
                this.binder = binder;
            }

            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public Microsoft.FSharp.Control.FSharpAsync<int> computation;
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public Microsoft.FSharp.Core.FSharpFunc<int, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>> binder;

            public override Microsoft.FSharp.Control.AsyncReturn Invoke(Microsoft.FSharp.Control.AsyncActivation<Microsoft.FSharp.Core.Unit> ctxt)
            {
                return Microsoft.FSharp.Control.AsyncPrimitives.Bind<Microsoft.FSharp.Core.Unit, int>(ctxt, this.computation, this.binder);
            }
        }

        /// <summary>
        /// Final step of a read-ahead, which records that no background read is outstanding.
        /// </summary>
        [System.Serializable()]
        internal class MarkBackgroundCompleted : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>>
        {
            [System.Diagnostics.DebuggerNonUserCode()]
            internal MarkBackgroundCompleted(Streams.BufferedStream @this) : base()
            {
                this.@this = @this;
            }

            public Streams.BufferedStream @this;

            public override Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> Invoke(Microsoft.FSharp.Core.Unit unitVar)
            {
                this.@this.backgroundCompleted = true;
                return Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
            }
        }

        /// <summary>
        /// Returns the same prepared async on every call, ignoring its unit argument.
        /// </summary>
        [System.Serializable()]
        internal class BackgroundCompletionStep : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>>
        {
            [System.Diagnostics.DebuggerNonUserCode()]
            internal BackgroundCompletionStep(Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> computation2) : base()
            {
                this.computation2 = computation2;
            }

            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> computation2;

            public override Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> Invoke(Microsoft.FSharp.Core.Unit unitVar0)
            {
                return this.computation2;
            }
        }

        /// <summary>
        /// Runs computation1, then part2. This orders the read before the completion mark.
        /// </summary>
        [System.Serializable()]
        internal class BackgroundReadSequence : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Control.AsyncActivation<Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Control.AsyncReturn>
        {
            [System.Diagnostics.DebuggerNonUserCode()]
            internal BackgroundReadSequence(Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> computation1, Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>> part2) : base()
            {
                this.computation1 = computation1;
                this.part2 = part2;
            }

            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> computation1;
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>> part2;

            public override Microsoft.FSharp.Control.AsyncReturn Invoke(Microsoft.FSharp.Control.AsyncActivation<Microsoft.FSharp.Core.Unit> ctxt)
            {
                return Microsoft.FSharp.Control.AsyncPrimitives.Bind<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>(ctxt, this.computation1, this.part2);
            }
        }

        /// <summary>
        /// Delayed body of one background read-ahead into BufferedStream's buffer.
        /// </summary>
        [System.Serializable()]
        internal class BackgroundReadAhead : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>>
        {
            [System.Diagnostics.DebuggerNonUserCode()]
            internal BackgroundReadAhead(Streams.BufferedStream @this, long streamPosition, int toRead) : base()
            {
                this.@this = @this;
                this.streamPosition = streamPosition;
                this.toRead = toRead;
            }

            public Streams.BufferedStream @this;
            public long streamPosition;
            public int toRead;

            public override Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> Invoke(Microsoft.FSharp.Core.Unit unitVar)
            {
                // Seeks the inner stream when the body runs, to the position the caller supplied.
                // BufferedStream's own position never moves the inner stream.
                this.@this.stream.Position = this.streamPosition;
                Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> computation1;
                // When toRead is 0, the read is skipped, but completion is still marked.
                if (this.toRead > 0)
                {
                    // bufCount is read when this body runs, so the read lands after the bytes
                    // already held. Slice throws if bufCount + toRead is larger than the buffer.
                    Microsoft.FSharp.Control.FSharpAsync<int> readComputation = this.@this.stream.ReadAsync(this.@this._buffer.Slice(this.@this.bufCount, this.toRead));
                    Microsoft.FSharp.Core.FSharpFunc<int, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>> binder = new Streams.AddReadCount(this.@this);
                    computation1 = Microsoft.FSharp.Control.AsyncPrimitives.MakeAsync<Microsoft.FSharp.Core.Unit>(new Streams.BackgroundReadBind(readComputation, binder));
                }
                else
                {
                    computation1 = Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
                }
                // The completion flag is set only after the read step. If the read throws, Bind
                // skips this step and the flag keeps its earlier value.
                Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> computation2 = Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Microsoft.FSharp.Core.Unit>(new Streams.MarkBackgroundCompleted(this.@this));
                Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>> part2 = new Streams.BackgroundCompletionStep(computation2);
                // Sequences the read and count update before the completion mark.
                return Microsoft.FSharp.Control.AsyncPrimitives.MakeAsync<Microsoft.FSharp.Core.Unit>(new Streams.BackgroundReadSequence(computation1, part2));
            }
        }
    }
}
