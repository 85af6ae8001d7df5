namespace WelsaRen
{
    using System;

    using Microsoft.FSharp.Control;
    using Microsoft.FSharp.Core;

    /// <summary>Provides lazy streams.</summary>
    public static partial class Streams
    {
        /// <summary>Provides a convenient API.</summary>
        /// <remarks>Can't resolve any potential underlying stream's length synchronously.</remarks>
        [Serializable]
        [CompilationMapping(SourceConstructFlags.ObjectType)]
        public class LazyStream<T> : IStream where T : IStream
        {
            /// <summary>
            /// Value creates the wrapped stream on first access. Every operation goes through it,
            /// so the stream is created by whichever workflow runs first.
            /// </summary>
            internal Lazy<T> lazyStream;

            public LazyStream(Lazy<T> lazyStream)
            {
                this.lazyStream = lazyStream;
            }

            /// <summary>Creates the wrapped stream if it does not exist yet.</summary>
            public override long Length => this.lazyStream.Value.Length;

            /// <summary>Creates the wrapped stream if it does not exist yet.</summary>
            public override long Position
            {
                get => this.lazyStream.Value.Position;
                set => this.lazyStream.Value.Position = value;
            }

            /// <summary>A stream that was never created has nothing to close.</summary>
            public override void Close()
            {
                if (this.lazyStream.IsValueCreated)
                {
                    this.lazyStream.Value.Close();
                }
            }

            /// <summary>Flushes the underlying stream.</summary>
            /// <returns>A workflow that does the flushing on resumption.</returns>
            public override FSharpAsync<Unit> FlushAsync()
            {
                // Delay defers reading lazyStream.Value until the workflow runs, so building the
                // workflow never opens the underlying stream. The same holds for every operation
                // below.
                return Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(FuncConvert.FromFunc(() =>
                    {return this.lazyStream.Value.FlushAsync();}));
            }

            /// <summary>
            /// The resize is applied when the workflow runs, not when it is created.
            /// </summary>
            public override FSharpAsync<Unit> SetLengthAsync(long v)
            {
                return Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(FuncConvert.FromFunc(() =>
                    {return this.lazyStream.Value.SetLengthAsync(v);}));
            }

            /// <summary>
            /// The buffer is captured now but filled only when the workflow runs.
            /// </summary>
            public override FSharpAsync<int> ReadAsync(System.Memory<byte> buffer)
            {
                return Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(FuncConvert.FromFunc(() =>
                    {return this.lazyStream.Value.ReadAsync(buffer);}));
            }

            /// <summary>
            /// The buffer is captured now and written only when the workflow runs.
            /// </summary>
            public override FSharpAsync<Unit> WriteAsync(System.ReadOnlyMemory<byte> buffer)
            {
                return Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(FuncConvert.FromFunc(() =>
                    {return this.lazyStream.Value.WriteAsync(buffer);}));
            }
        }

        /// <summary>Provides a counterpart to <see cref="LazyStream{T}" /> and only manifests a new stream when an operation is executed.</summary>
        /// <remarks>As right 'lazy' streams can be, but only to an extent much more daring; by way of resolving the actual stream to an
        /// an underlying manifested copy of it.</remarks>
        [Serializable]
        [CompilationMapping(SourceConstructFlags.ObjectType)]
        public class AsyncLazyStream : IStream
        {
            /// <summary>
            /// Reported by Length only while resolvedStream is None. After resolution, Length comes
            /// from the resolved stream instead.
            /// </summary>
            internal long initialLength;
            /// <summary>
            /// None until one of the resolving operations completes its bind.
            /// </summary>
            internal FSharpOption<IStream> resolvedStream;
            /// <summary>
            /// Held locally. Neither the getter nor the setter resolves the stream or reads the
            /// resolved one.
            /// </summary>
            internal long position;
            /// <summary>
            /// Run by the first read, write or resize that finds no resolved stream. Its result
            /// becomes resolvedStream.
            /// </summary>
            internal FSharpAsync<IStream> resolveStream;

            public AsyncLazyStream(FSharpAsync<IStream> resolveStream, long initialLength)
            {
                this.resolveStream = resolveStream;
                this.initialLength = initialLength;
                this.resolvedStream = null;
                this.position = 0L;
            }

            /// <summary>Flushes the underlying stream.</summary>
            /// <returns>A workflow that does the flushing on resumption.</returns>
            public override FSharpAsync<Unit> FlushAsync()
            {
                return Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(FuncConvert.FromFunc(() =>
                    {
                        // FSharpOption represents None as null, so this null test is the "not yet
                        // resolved" check. Flushing an unresolved stream never triggers
                        // resolution.
                        if (!(this.resolvedStream is null))
                        {
                            FSharpAsync<Unit> computation = this.resolvedStream.Value.FlushAsync();

                            // Binding and returning unit makes the workflow finish only after the
                            // inner flush has completed.
                            return Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Bind(computation, FuncConvert.FromFunc((Unit unitVar) => { return Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Return<Unit>(null); }));
                        }

                        // With nothing resolved there is nothing to flush, so the workflow
                        // completes immediately as a no-op.
                        return
                            Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
                    }));
            }

            /// <summary>Provides the length of the underlying stream.</summary>
            /// <value>The length of the underlying stream.</value>
            /// <remarks>Length is either the original stream's length or the manifested stream's.
            /// Streams will not be actually manifested by <see cref="Length" />.</remarks>
            public override long Length =>
                this.resolvedStream is null
                    ? this.initialLength
                    : this.resolvedStream.Value.Length;

            /// <summary>Sets the length of the underlying stream.</summary>
            /// <param name="v">The length to set.</param>
            /// <returns>A workflow that does the setting on resumption.</returns>
            public override FSharpAsync<Unit> SetLengthAsync(long v)
            {
                return Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(FuncConvert.FromFunc(() =>
                    {
                        // Without a resolved stream, resolveStream runs first and the resize is
                        // applied to its result. Otherwise the resize goes straight to the cached
                        // stream.
                        return
                            this.resolvedStream is null
                            ? Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Bind(this.resolveStream,
                                FuncConvert.FromFunc((IStream stream) =>
                                    {
                                        // Caching the resolved stream here means later operations,
                                        // Length and Close use it directly instead of running
                                        // resolveStream again. Resolution happens only on read,
                                        // write or resize.
                                        this.resolvedStream = FSharpOption<IStream>.Some(stream);
                                        stream.Position = this.position;

                                        return stream.SetLengthAsync(v);
                                    }))
                            : this.resolvedStream.Value.SetLengthAsync(v);
                    }));
            }

            /// <summary>Position as per an underlying stream.</summary>
            /// <value>The saved position of the stream.
            /// Streams will not be manifested by <see cref="Position" />.</value>
            /// <remarks>Returns our saved position.</remarks>
            public override long Position
            {
                // Reports the locally kept position until the stream is resolved, then the
                // resolved stream's.
                get => this.resolvedStream is null ? this.position : this.resolvedStream.Value.Position;
                // Kept locally, and moves the resolved stream when there is one; a stream resolved
                // later starts at the kept position.
                set { this.position = value; if (!(this.resolvedStream is null)) { this.resolvedStream.Value.Position = value; } }
            }

            /// <summary>Reads the underlying stream at its position up to the length of the input buffer.</summary>
            /// <param name="buffer">Memory used to read from the stream.</param>
            /// <remarks>Manifests an underlying resolved stream; invokes the inner stream's ReadAsync.</remarks>
            /// <returns>A workflow that reads from the underlying stream on resumption.</returns>
            public override FSharpAsync<int> ReadAsync(System.Memory<byte> buffer)
            {
                return Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(FuncConvert.FromFunc(() =>
                    {
                        // Reads take the same path as resizes: resolve and cache on first use,
                        // then delegate to the cached stream. The returned count is the inner
                        // stream's.
                        return this.resolvedStream is null
                            ? Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Bind(this.resolveStream,
                                FuncConvert.FromFunc((IStream stream) =>
                                    {
                                        this.resolvedStream = FSharpOption<IStream>.Some(stream);
                                        stream.Position = this.position;

                                        return stream.ReadAsync(buffer);
                                    }))
                            : this.resolvedStream.Value.ReadAsync(buffer);
                    }));
            }

            /// <summary>Writes the underlying stream at its position the length of the input buffer.</summary>
            /// <param name="buffer">Memory written to the stream.</param>
            /// <remarks>Manifests an underlying resolved stream; invokes the inner stream's WriteAsync.</remarks>
            /// <returns>A workflow that writes to the underlying stream on resumption.</returns>
            public override FSharpAsync<Unit> WriteAsync(System.ReadOnlyMemory<byte> buffer)
            {
                return Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(FuncConvert.FromFunc(() =>
                    {
                        // Writes resolve and cache in the same way as reads and resizes.
                        return this.resolvedStream is null
                            ? Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Bind(this.resolveStream,
                                FuncConvert.FromFunc((IStream stream) =>
                                    {
                                        this.resolvedStream = FSharpOption<IStream>.Some(stream);
                                        stream.Position = this.position;

                                        return stream.WriteAsync(buffer);
                                    }))
                            : this.resolvedStream.Value.WriteAsync(buffer);
                    }));
            }

            /// <summary>Just is what stream closes.</summary>
            /// <remarks>Invoke expicitly on underlying stream.</remarks>
            public override void Close()
            {
                // An unresolved stream has nothing open, so Close does nothing and does not run
                // resolveStream.
                if (!(this.resolvedStream is null))
                {
                    this.resolvedStream.Value.Close();

                    return;
                }
            }
        }
    }
}
