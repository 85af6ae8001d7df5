using System;
using System.Diagnostics;
using System.Threading.Tasks;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Thoth.Json.Net;

namespace WelsaRen
{
    public static partial class CoreTypes
    {
        internal sealed partial class ReceiveFileDataAfterFlush
        {
            [DebuggerNonUserCode]
            internal ReceiveFileDataAfterFlush(NetworkStream @this, FSharpAsync<Unit> waitForFlushResponse)
            {
                this.@this = @this;
                this.waitForFlushResponse = waitForFlushResponse;
            }
        }

        internal sealed partial class ReceiveFileDataSendLength
        {
            public ReceiveFileDataIsFlushResponse listening;

            [DebuggerNonUserCode]
            internal ReceiveFileDataSendLength(NetworkStream @this, byte[] tBuf, ReceiveFileDataIsFlushResponse listening)
            {
                this.@this = @this;
                this.tBuf = tBuf;
                this.listening = listening;
            }
        }

        internal sealed partial class ReceiveFileDataFlush
        {
            [DebuggerNonUserCode]
            internal ReceiveFileDataFlush(NetworkStream @this)
            {
                this.@this = @this;
            }
        }

        internal sealed partial class ReceiveFileDataSetSize
        {
            [DebuggerNonUserCode]
            internal ReceiveFileDataSetSize(NetworkStream @this, long v)
            {
                this.@this = @this;
                this.v = v;
            }
        }

        internal sealed partial class ReceiveFileDataSetLength
        {
            [DebuggerNonUserCode]
            internal ReceiveFileDataSetLength(NetworkStream @this, long v)
            {
                this.@this = @this;
                this.v = v;
            }
        }

        internal sealed partial class ReceiveFileDataRemoveHandler
        {
            [DebuggerNonUserCode]
            internal ReceiveFileDataRemoveHandler(NetworkStream @this, Lazy<FSharpHandler<Tuple<FSharpFunc<Unit, Unit>, ReadOnlyMemory<byte>>>> handler)
            {
                this.@this = @this;
                this.handler = handler;
            }
        }

        internal sealed partial class ReceiveFileDataReadHandler
        {
            [DebuggerNonUserCode]
            internal ReceiveFileDataReadHandler(NetworkStream @this, Memory<byte> buffer, long lockedPosition, int count, FSharpFunc<Unit, Unit> success, FSharpRef<int> totalDownloaded, FSharpRef<int> successCalled, Lazy<FSharpHandler<Tuple<FSharpFunc<Unit, Unit>, ReadOnlyMemory<byte>>>> handler)
            {
                this.@this = @this;
                this.buffer = buffer;
                this.lockedPosition = lockedPosition;
                this.count = count;
                this.success = success;
                this.totalDownloaded = totalDownloaded;
                this.successCalled = successCalled;
                this.handler = handler;
            }
        }

        internal sealed partial class ReceiveFileDataCreateHandler
        {
            [DebuggerNonUserCode]
            internal ReceiveFileDataCreateHandler(NetworkStream @this, Memory<byte> buffer, long lockedPosition, int count, FSharpFunc<Unit, Unit> success, FSharpRef<int> totalDownloaded, FSharpRef<int> successCalled, Lazy<FSharpHandler<Tuple<FSharpFunc<Unit, Unit>, ReadOnlyMemory<byte>>>> handler)
            {
                this.@this = @this;
                this.buffer = buffer;
                this.lockedPosition = lockedPosition;
                this.count = count;
                this.success = success;
                this.totalDownloaded = totalDownloaded;
                this.successCalled = successCalled;
                this.handler = handler;
            }
        }

        internal sealed partial class ReceiveFileDataRead
        {
            [DebuggerNonUserCode]
            internal ReceiveFileDataRead(NetworkStream @this, Memory<byte> buffer, long lockedPosition, int count)
            {
                this.@this = @this;
                this.buffer = buffer;
                this.lockedPosition = lockedPosition;
                this.count = count;
            }
        }

        internal sealed partial class ReadFinish
        {
            [DebuggerNonUserCode]
            internal ReadFinish(NetworkStream @this, long endL, int count)
            {
                this.@this = @this;
                this.endL = endL;
                this.count = count;
            }
        }

        internal sealed partial class ReadAsyncBody
        {
            [DebuggerNonUserCode]
            internal ReadAsyncBody(NetworkStream @this, Memory<byte> buffer)
            {
                this.@this = @this;
                this.buffer = buffer;
            }
        }

        internal sealed partial class WriteChunkAdvance
        {
            [DebuggerNonUserCode]
            internal WriteChunkAdvance(NetworkStream @this, FSharpRef<long> uPos, Memory<byte> tBuf)
            {
                this.@this = @this;
                this.uPos = uPos;
                this.tBuf = tBuf;
            }
        }

        internal sealed partial class WriteChunkBody
        {
            [DebuggerNonUserCode]
            internal WriteChunkBody(NetworkStream @this, ReadOnlyMemory<byte> buffer, long lockedPosition, long endPosition, FSharpRef<long> uPos)
            {
                this.@this = @this;
                this.buffer = buffer;
                this.lockedPosition = lockedPosition;
                this.endPosition = endPosition;
                this.uPos = uPos;
            }
        }

        internal sealed partial class WriteLoopBody
        {
            [DebuggerNonUserCode]
            internal WriteLoopBody(NetworkStream @this, ReadOnlyMemory<byte> buffer, long lockedPosition, long endPosition)
            {
                this.@this = @this;
                this.buffer = buffer;
                this.lockedPosition = lockedPosition;
                this.endPosition = endPosition;
            }
        }

        internal sealed partial class WriteAdvancePosition
        {
            [DebuggerNonUserCode]
            internal WriteAdvancePosition(NetworkStream @this, ReadOnlyMemory<byte> buffer)
            {
                this.@this = @this;
                this.buffer = buffer;
            }
        }

        internal sealed partial class WriteAsyncBody
        {
            [DebuggerNonUserCode]
            internal WriteAsyncBody(NetworkStream @this, ReadOnlyMemory<byte> buffer)
            {
                this.@this = @this;
                this.buffer = buffer;
            }
        }

        internal sealed partial class CloseChannel
        {
            [DebuggerNonUserCode]
            internal CloseChannel(NetworkStream @this)
            {
                this.@this = @this;
            }
        }

        internal sealed partial class CloseAsyncBody
        {
            [DebuggerNonUserCode]
            internal CloseAsyncBody(NetworkStream @this)
            {
                this.@this = @this;
            }
        }

        /// <summary>Sends buffer as chunks from lockedPosition up to endPosition.</summary>
        internal static FSharpAsync<Unit> sendChunks(NetworkStream @this, ReadOnlyMemory<byte> buffer, long lockedPosition, long endPosition, Unit unitVar) =>
            ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(new WriteLoopBody(@this, buffer, lockedPosition, endPosition));

        /// <summary>Waits for the peer's answer to a flush: any Flush request, its fields ignored.</summary>
        [Serializable]
        internal sealed class ReceiveFileDataIgnoreResponse : FSharpFunc<OpRequest, FSharpOption<Unit>>
        {
            public override FSharpOption<Unit> Invoke(OpRequest response) => response.op.IsFlush ? FSharpOption<Unit>.Some(null) : null;

            internal static readonly ReceiveFileDataIgnoreResponse Instance = new ReceiveFileDataIgnoreResponse();
        }

        /// <summary>
        /// Runs once the wait for the flush answer listens; the length goes out only then, so an
        /// answer that comes at once is not missed.
        /// </summary>
        [Serializable]
        internal sealed class ReceiveFileDataIsFlushResponse : FSharpFunc<Unit, Unit>
        {
            internal readonly TaskCompletionSource<Unit> listens = new TaskCompletionSource<Unit>(TaskCreationOptions.RunContinuationsAsynchronously);

            public override Unit Invoke(Unit unitVar)
            {
                listens.TrySetResult(null);
                return null;
            }

            /// <summary>Sends buffer once the wait listens.</summary>
            internal FSharpAsync<Unit> Then(FSharpFunc<ReadOnlyMemory<byte>, FSharpAsync<Unit>> send, ReadOnlyMemory<byte> buffer) =>
                ExtraTopLevelOperators.DefaultAsyncBuilder.Bind(FSharpAsync.AwaitTask(listens.Task), FSharpFunc<Unit, FSharpAsync<Unit>>.FromConverter(_ => send.Invoke(buffer)));
        }

        /// <summary>After the peer confirmed a flush, the bytes written since count from zero again.</summary>
        [Serializable]
        internal sealed class DownloadAsyncNext : FSharpFunc<Unit, FSharpAsync<Unit>>
        {
            public NetworkStream @this;

            internal DownloadAsyncNext(NetworkStream @this)
            {
                this.@this = @this;
            }

            public override FSharpAsync<Unit> Invoke(Unit unitVar)
            {
                @this.writtenSoFar = 0L;
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
            }
        }

        [Serializable]
        internal sealed class ReceiveFileDataBindDownload : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
        {
            public FSharpAsync<Unit> computation;

            public FSharpFunc<Unit, FSharpAsync<Unit>> binder;

            internal ReceiveFileDataBindDownload(FSharpAsync<Unit> computation, FSharpFunc<Unit, FSharpAsync<Unit>> binder)
            {
                this.computation = computation;
                this.binder = binder;
            }

            public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt) => AsyncPrimitives.Bind(ctxt, computation, binder);
        }
    }
}
