/*
 * Sends text and binary messages over a native data channel as F# async workflows, throttled by
 * the channel's currentLeft buffer level. Each send checks destroyed when the workflow starts,
 * waits before sending, pins the payload and passes its pointer and length to WebRTCNative.sendDC,
 * then waits again while the pin is still held. String sends wait on bufferChangedEvent until no
 * more than eight chunks are buffered. Byte sends poll every 10 ms until no more than one chunk
 * remains, and they increment sendCount.
 */
using System;
using System.Buffers;
using System.Text;

using Microsoft.FSharp.Core;
using Microsoft.FSharp.Control;

namespace WelsaRen
{
    public static partial class WebRTCImplementation
    {
        /// <summary>
        /// Encodes the string as UTF-8 each time the workflow runs and passes false as the second
        /// sendDC argument, where sendBytes passes true.
        /// </summary>
        public static unsafe FSharpAsync<Unit> sendStringWithKeepGoing(this NDRTCDataChannel @this, string message) =>
            ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(FSharpFunc<Unit, FSharpAsync<Unit>>.FromConverter(unitVar =>
            {
                // Because this check sits inside Delay, it runs when the workflow starts rather
                // than when it is built, so a channel destroyed in between is skipped without a
                // send.
                if (@this.destroyed)
                    return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();

                var computation1 = waitForBufferDrain(@this);
                var computation2 = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(FSharpFunc<Unit, FSharpAsync<Unit>>.FromConverter(_ =>
                {
                    var bMessage = new ReadOnlyMemory<byte>(Encoding.UTF8.GetBytes(message));
                    // Pinning keeps the array fixed for the raw pointer. Using releases the handle
                    // only after the trailing drain wait finishes.
                    return ExtraTopLevelOperators.DefaultAsyncBuilder.Using<MemoryHandle, Unit>(bMessage.Pin(),
                        FSharpFunc<MemoryHandle, FSharpAsync<Unit>>.FromConverter(handle =>
                        {
                            WebRTCNative.sendDC(@this.dcPtr, false, (IntPtr)handle.Pointer, (IntPtr)bMessage.Length);
                            return waitForBufferDrain(@this);
                        }));
                }));

                // Runs the pre-send drain first. computation2 is delayed, so encoding and pinning
                // happen only after that first wait completes.
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Bind(computation1,
                    FSharpFunc<Unit, FSharpAsync<Unit>>.FromConverter(_ => computation2));
            }));

        public static unsafe FSharpAsync<Unit> sendBytes(this NDRTCDataChannel @this, ReadOnlyMemory<byte> bMessage) =>
            ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(FSharpFunc<Unit, FSharpAsync<Unit>>.FromConverter(unitVar =>
            {
                if (@this.destroyed)
                    return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();

                var computation1 = waitWhileChunkPending(@this);
                var computation2 = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(FSharpFunc<Unit, FSharpAsync<Unit>>.FromConverter(_ =>
                    ExtraTopLevelOperators.DefaultAsyncBuilder.Using<MemoryHandle, Unit>(bMessage.Pin(),
                        FSharpFunc<MemoryHandle, FSharpAsync<Unit>>.FromConverter(handle =>
                        {
                            WebRTCNative.sendDC(@this.dcPtr, true, (IntPtr)handle.Pointer, (IntPtr)bMessage.Length);
                            // Only byte sends are counted, after sendDC returns and before the
                            // post-send wait.
                            @this.sendCount = @this.sendCount + (ulong)1;
                            return waitWhileChunkPending(@this);
                        }))));

                return ExtraTopLevelOperators.DefaultAsyncBuilder.Bind(computation1,
                    FSharpFunc<Unit, FSharpAsync<Unit>>.FromConverter(_ => computation2));
            }));

        /// <summary>
        /// Passes once at most eight chunks are left in the native buffer.
        /// </summary>
        private static FSharpFunc<ulong, FSharpOption<Unit>> bufferWaitHandler => BufferLowEnough.Instance;

        /// <summary>
        /// Completes at once unless more than eight chunks are buffered. For example, with
        /// chunkSize 16384 the limit is 131072, so currentLeft 131072 returns Zero and 131073 waits
        /// for the event to satisfy bufferWaitHandler.
        /// </summary>
        private static FSharpAsync<Unit> waitForBufferDrain(NDRTCDataChannel @this)
        {
            if (@this.currentLeft > (ulong)(8L * Config.chunkSize))
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Bind(
                    Event.waitWithTimeout<ulong, Unit>(bufferWaitHandler, -1, @this.bufferChangedEvent.Publish,
                        new RaiseCurrentBufferLevel { @this = @this }),
                    FSharpFunc<Unit, FSharpAsync<Unit>>.FromConverter(_ => ExtraTopLevelOperators.DefaultAsyncBuilder.Zero()));
            return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
        }

        /// <summary>
        /// Polls instead of waiting on the event. The condition is rechecked after each 10 ms
        /// sleep, and because the test is strict, currentLeft equal to chunkSize ends the loop.
        /// </summary>
        private static FSharpAsync<Unit> waitWhileChunkPending(NDRTCDataChannel @this) =>
            ExtraTopLevelOperators.DefaultAsyncBuilder.While(
                FSharpFunc<Unit, bool>.FromConverter(unitVar => @this.currentLeft > (ulong)Config.chunkSize),
                ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(FSharpFunc<Unit, FSharpAsync<Unit>>.FromConverter(unitVar =>
                    ExtraTopLevelOperators.DefaultAsyncBuilder.Bind(FSharpAsync.Sleep(10),
                        FSharpFunc<Unit, FSharpAsync<Unit>>.FromConverter(_ => ExtraTopLevelOperators.DefaultAsyncBuilder.Return<Unit>(null))))));
    }
}
