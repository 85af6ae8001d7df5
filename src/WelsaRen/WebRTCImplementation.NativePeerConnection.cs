/*
 * Implements the peer-connection interface over a native WebRTC connection and holds the closures
 * that native data-channel events feed into. Each interface member first checks that construction
 * has finished. It then reads or replaces a stored handler, or returns a deferred async whose
 * closure calls into the connection only when that async runs. Binary messages are copied into
 * arrays rented from a shared pool and handed to the channel's handler on a started async; the
 * array goes back to the pool once that handler's async completes. Text messages are decoded and
 * delivered at once, and buffered-amount updates are stored on the channel and raised as an event
 * that small predicate closures test against a threshold of eight chunks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Diagnostics;
using System.IO;
using System.Buffers;
using Shared.RTC;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using static Microsoft.FSharp.Core.LanguagePrimitives;
namespace WelsaRen
{
    public static partial class WebRTCImplementation
    {
        public partial class NDRTCPeerConnection : WebRTC.IRTCPeerConnection
        {
            /// <summary>
            /// Only captures the arguments in a closure; no candidate reaches the connection until
            /// the returned async is run.
            /// </summary>
            FSharpAsync<Unit> WebRTC.IRTCPeerConnection.AddIceCandidate(string candidate, string sdpMid, int sdpMLineIndex, FSharpOption<string> usernameFragment)
            {
                // Every member first checks initState and calls FailInit when initState is below 1.
                if (Volatile.Read(ref initState) < 1)
                {
                    // FailInit throws, so the return below is reached only once initState is at
                    // least 1. The volatile read keeps the check from using a stale cached value
                    // of the field.
                    IntrinsicFunctions.FailInit();
                }
                else
                {
                }

                // Delay defers building the real work, so calling this method has no effect on the
                // connection by itself.
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>(new AddIceCandidateAsync(this, candidate, sdpMid, sdpMLineIndex));
            }

            FSharpAsync<RTCSessionDescription> WebRTC.IRTCPeerConnection.CreateAnswer()
            {
                if (Volatile.Read(ref initState) < 1)
                {
                    IntrinsicFunctions.FailInit();
                }
                else
                {
                }

                // The answer is produced by the connection's own CreateAnswer, called only when
                // this async starts, not when the interface method is called.
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<RTCSessionDescription>(new NativeCreateAnswer(this));
            }

            FSharpAsync<WebRTC.RTCDataChannelBase> WebRTC.IRTCPeerConnection.CreateDataChannel(string label, bool ordered)
            {
                if (Volatile.Read(ref initState) < 1)
                {
                    IntrinsicFunctions.FailInit();
                }
                else
                {
                }

                // The channel is created when the async runs, not here; the label and ordered flag
                // are captured in the closure until then.
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<WebRTC.RTCDataChannelBase>(new NativeCreateDataChannel(this, label, ordered));
            }

            FSharpAsync<RTCSessionDescription> WebRTC.IRTCPeerConnection.CreateOffer()
            {
                if (Volatile.Read(ref initState) < 1)
                {
                    IntrinsicFunctions.FailInit();
                }
                else
                {
                }

                // As with CreateAnswer, the connection's CreateOffer runs only once the returned
                // async is started.
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<RTCSessionDescription>(new NativeCreateOffer(this));
            }

            FSharpFunc<Unit, Unit> WebRTC.IRTCPeerConnection.OnConnectionStateChange
            {
                [System.Diagnostics.DebuggerNonUserCode]
                get
                {
                    if (Volatile.Read(ref initState) < 1)
                    {
                        IntrinsicFunctions.FailInit();
                    }
                    else
                    {
                    }

                    // Returns whatever handler was last stored in the field, with no wrapping.
                    return connectionStateHandler;
                }
                [System.Diagnostics.DebuggerNonUserCode]
                set
                {
                    if (Volatile.Read(ref initState) < 1)
                    {
                        IntrinsicFunctions.FailInit();
                    }
                    else
                    {
                    }

                    // The setter replaces the stored handler outright; a previously assigned
                    // handler is dropped rather than combined with the new one.
                    connectionStateHandler = value;
                }
            }

            FSharpFunc<WebRTC.RTCDataChannelBase, Unit> WebRTC.IRTCPeerConnection.OnDataChannel
            {
                [System.Diagnostics.DebuggerNonUserCode]
                get
                {
                    if (Volatile.Read(ref initState) < 1)
                    {
                        IntrinsicFunctions.FailInit();
                    }
                    else
                    {
                    }

                    return dataChannelHandler;
                }
                [System.Diagnostics.DebuggerNonUserCode]
                set
                {
                    if (Volatile.Read(ref initState) < 1)
                    {
                        IntrinsicFunctions.FailInit();
                    }
                    else
                    {
                    }

                    // Replaces the stored data-channel handler; only the latest assignment is
                    // kept.
                    dataChannelHandler = value;
                }
            }

            FSharpFunc<WebRTC.RTCPeerConnectionIceEvent, Unit> WebRTC.IRTCPeerConnection.OnIceCandidate
            {
                [System.Diagnostics.DebuggerNonUserCode]
                get
                {
                    if (Volatile.Read(ref initState) < 1)
                    {
                        IntrinsicFunctions.FailInit();
                    }
                    else
                    {
                    }

                    return iceCandidateHandler;
                }
                [System.Diagnostics.DebuggerNonUserCode]
                set
                {
                    if (Volatile.Read(ref initState) < 1)
                    {
                        IntrinsicFunctions.FailInit();
                    }
                    else
                    {
                    }

                    // Replaces the stored ICE-candidate handler; only the latest assignment is
                    // kept.
                    iceCandidateHandler = value;
                }
            }

            FSharpAsync<Unit> WebRTC.IRTCPeerConnection.SetLocalDescription(RTCSessionDescription arg1)
            {
                if (Volatile.Read(ref initState) < 1)
                {
                    IntrinsicFunctions.FailInit();
                }
                else
                {
                }

                // Deferred like the other async members; the description is captured and applied
                // only when the async runs.
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>(new NativeSetDescriptionClosure(this, arg1));
            }

            FSharpAsync<Unit> WebRTC.IRTCPeerConnection.SetRemoteDescription(RTCSessionDescription arg1)
            {
                if (Volatile.Read(ref initState) < 1)
                {
                    IntrinsicFunctions.FailInit();
                }
                else
                {
                }

                // The remote description is applied through setRemoteSdp when the returned async
                // runs.
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>(new NativeSetRemoteDescription(this, arg1));
            }

            FSharpAsync<Unit> WebRTC.IRTCPeerConnection.IceGathered
            {
                [System.Diagnostics.DebuggerNonUserCode]
                get
                {
                    if (Volatile.Read(ref initState) < 1)
                    {
                        IntrinsicFunctions.FailInit();
                    }
                    else
                    {
                    }

                    // Hands back the stored async object itself rather than a new computation on
                    // each read.
                    return iceGathered;
                }
            }

            WebRTC.RTCSignalingState WebRTC.IRTCPeerConnection.SignalingState
            {
                get
                {
                    if (Volatile.Read(ref initState) < 1)
                    {
                        IntrinsicFunctions.FailInit();
                    }
                    else
                    {
                    }

                    return WebRTC.RTCSignalingState.Stable;
                }
            }

            /// <summary>
            /// Order matters here: channel handlers are silenced and channels closed before the
            /// native connection is deleted, and the callback fields are kept reachable until after
            /// that deletion.
            /// </summary>
            void IDisposable.Dispose()
            {
                if (Volatile.Read(ref initState) < 1)
                {
                    IntrinsicFunctions.FailInit();
                }
                else
                {
                }

                try
                {
                    PrintfFormat<Unit, TextWriter, Unit, Unit> format = new PrintfFormat<Unit, TextWriter, Unit, Unit, Unit>("Destroying the data channels");
                    PrintfModule.PrintFormatLineToTextWriter<Unit>(Console.Out, format);
                    NDRTCDataChannel[] array;
                    List<NDRTCDataChannel> list = this.dcs;
                    // Iterates over an array copy of dcs, so the loop does not depend on the list
                    // staying unchanged while channels are closed.
                    array = SeqModule.ToArray<NDRTCDataChannel>(list);
                    int i = 0;
                    while (i < array.Length)
                    {
                        NDRTCDataChannel curr = array[i];
                        // Each handler is swapped for a no-op before Close, so any message, open,
                        // close or error event raised during or after closing reaches no user
                        // code.
                        curr.OnBinaryMessage = IgnoreBinaryMessage.Instance;
                        curr.OnStringMessage = IgnoreStringMessage.Instance;
                        curr.OnClose = IgnoreClose.Instance;
                        curr.OnOpen = IgnoreOpen.Instance;
                        curr.OnError = IgnoreError.Instance;
                        ((WebRTC.RTCDataChannelBase)curr).Close();
                        i++;
                    }

                    format = new PrintfFormat<Unit, TextWriter, Unit, Unit, Unit>("Destroying the peer connection");
                    PrintfModule.PrintFormatLineToTextWriter<Unit>(Console.Out, format);
                    // The native connection closes with its channels and calls back no more.
                    unsafe { WebRTCNative.deletePC(this.pco); }
                    // These calls keep the callback objects reachable until after deletePC
                    // returns, so the garbage collector cannot reclaim them while the native side
                    // might still invoke them.
                    GC.KeepAlive(this.onIceCandidate);
                    GC.KeepAlive(this.onConnectionState);
                    GC.KeepAlive(this.onDatachannel);
                    ((IDisposable)this.processor).Dispose();
                }
                catch (Exception ex)
                {
                    // Any exception after the init check is printed and swallowed, so Dispose
                    // itself does not throw once initialization has completed. The init check sits
                    // outside the try block.
                    Exception ex2 = ex;
                    PrintfFormat<FSharpFunc<Exception, Unit>, TextWriter, Unit, Unit> errorFormat = new PrintfFormat<FSharpFunc<Exception, Unit>, TextWriter, Unit, Unit, Exception>("Error: %A");
                    PrintfModule.PrintFormatLineToTextWriter<FSharpFunc<Exception, Unit>>(Console.Out, errorFormat).Invoke(ex2);
                }
            }
        }

        /// <summary>
        /// Closure passed to Delay by the interface's CreateAnswer; it holds only the connection.
        /// </summary>
        [Serializable]
        internal sealed class NativeCreateAnswer : FSharpFunc<Unit, FSharpAsync<RTCSessionDescription>>
        {
            public NDRTCPeerConnection @this;

            [DebuggerNonUserCode]
            internal NativeCreateAnswer(NDRTCPeerConnection @this)
            {
                this.@this = @this;
            }

            public override FSharpAsync<RTCSessionDescription> Invoke(Unit unitVar)
            {
                // Runs on the async's start and delegates entirely to the instance method.
                return this.@this.CreateAnswer();
            }
        }

        /// <summary>
        /// Closure that carries the channel parameters from CreateDataChannel until the deferred
        /// async runs.
        /// </summary>
        [Serializable]
        internal sealed class NativeCreateDataChannel : FSharpFunc<Unit, FSharpAsync<WebRTC.RTCDataChannelBase>>
        {
            public NDRTCPeerConnection @this;
            public string label;
            public bool ordered;

            [DebuggerNonUserCode]
            internal NativeCreateDataChannel(NDRTCPeerConnection @this, string label, bool ordered)
            {
                this.@this = @this;
                this.label = label;
                this.ordered = ordered;
            }

            public override FSharpAsync<WebRTC.RTCDataChannelBase> Invoke(Unit unitVar)
            {
                // createDataChannel runs synchronously inside Invoke, and its result is wrapped
                // with Return, so the async completes as soon as the channel object exists.
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Return<WebRTC.RTCDataChannelBase>(createDataChannel(this.@this, this.label, this.ordered));
            }
        }

        /// <summary>
        /// Closure passed to Delay by the interface's CreateOffer; it holds only the connection.
        /// </summary>
        [Serializable]
        internal sealed class NativeCreateOffer : FSharpFunc<Unit, FSharpAsync<RTCSessionDescription>>
        {
            public NDRTCPeerConnection @this;

            [DebuggerNonUserCode]
            internal NativeCreateOffer(NDRTCPeerConnection @this)
            {
                this.@this = @this;
            }

            public override FSharpAsync<RTCSessionDescription> Invoke(Unit unitVar)
            {
                return this.@this.CreateOffer();
            }
        }

        /// <summary>
        /// Closure that keeps the description until the deferred async runs.
        /// </summary>
        [Serializable]
        internal sealed class NativeSetRemoteDescription : FSharpFunc<Unit, FSharpAsync<Unit>>
        {
            public NDRTCPeerConnection @this;
            public RTCSessionDescription arg1;

            [DebuggerNonUserCode]
            internal NativeSetRemoteDescription(NDRTCPeerConnection @this, RTCSessionDescription arg1)
            {
                this.@this = @this;
                this.arg1 = arg1;
            }

            public override FSharpAsync<Unit> Invoke(Unit unitVar)
            {
                return this.@this.setRemoteSdp(this.arg1);
            }
        }

        /// <summary>
        /// Receives native channel state codes and maps them to the channel's open and close
        /// handlers.
        /// </summary>
        [Serializable]
        [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
        [CompilationMapping(SourceConstructFlags.Closure)]
        [SpecialName]
        internal sealed class NativeChannelStateChanged
        {
            public FSharpRef<NDRTCDataChannel> @this;
            internal void Invoke(int state)
            {
                NDRTCDataChannel contents;
                // Only two codes act: state 1 gives state - 1 = 0 and calls OnOpen, and state 3
                // reaches the default branch with state - 3 = 0 and calls OnClose. Any other
                // value, for example 2 or 0, falls through and does nothing.
                switch (state - 1)
                {
                    case 0:
                        // The channel is read from the ref cell at each call, so the closure uses
                        // whatever channel the cell holds at that moment.
                        contents = this.@this.contents;
                        IntrinsicFunctions.CheckThis<NDRTCDataChannel>(contents).OnOpen.Invoke(null);
                        return;

                    default:
                        if (state - 3 == 0)
                        {
                            contents = this.@this.contents;
                            IntrinsicFunctions.CheckThis<NDRTCDataChannel>(contents).OnClose.Invoke(null);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Binder that runs after a binary handler finishes and gives its rented buffer back to the
        /// shared pool.
        /// </summary>
        [Serializable]
        internal sealed class ReturnPooledArray : FSharpFunc<Unit, FSharpAsync<Unit>>
        {
            public byte[] arr;

            [DebuggerNonUserCode]
            internal ReturnPooledArray(byte[] arr)
            {
                this.arr = arr;
            }

            public override FSharpAsync<Unit> Invoke(Unit _arg1)
            {
                // Passing false means the array is not cleared, so the next renter may see bytes
                // from this message beyond the length it asks for.
                WebRTC.webRTCArrayPool.Return(this.arr, false);
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
            }
        }

        /// <summary>
        /// Wraps a bind of the handler's async to the array-returning binder. The binder runs only
        /// after the handler's computation completes successfully.
        /// </summary>
        [Serializable]
        internal sealed class ReturnArrayAfterHandlerBind : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpAsync<Unit> computation;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<Unit, FSharpAsync<Unit>> binder;

            [DebuggerNonUserCode]
            internal ReturnArrayAfterHandlerBind(FSharpAsync<Unit> computation, FSharpFunc<Unit, FSharpAsync<Unit>> binder)
            {
                this.computation = computation;
                this.binder = binder;
            }

            public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt)
            {
                return AsyncPrimitives.Bind<Unit, Unit>(ctxt, this.computation, this.binder);
            }
        }

        /// <summary>
        /// Deferred body of one binary message: it calls the channel's handler and then releases
        /// the rented array.
        /// </summary>
        [Serializable]
        internal sealed class HandlePooledBinaryMessage : FSharpFunc<Unit, FSharpAsync<Unit>>
        {
            public FSharpRef<NDRTCDataChannel> @this;
            public byte[] arr;
            public Memory<byte> mem;

            [DebuggerNonUserCode]
            internal HandlePooledBinaryMessage(FSharpRef<NDRTCDataChannel> @this, byte[] arr, Memory<byte> mem)
            {
                this.@this = @this;
                this.arr = arr;
                this.mem = mem;
            }
            public override FSharpAsync<Unit> Invoke(Unit unitVar)
            {
                NDRTCDataChannel contents = this.@this.contents;
                // The handler receives mem, which is sliced to the exact message length. It must
                // not keep mem past the end of its async, because the underlying array returns to
                // the pool right after.
                FSharpAsync<Unit> computation = IntrinsicFunctions.CheckThis<NDRTCDataChannel>(contents).OnBinaryMessage.Invoke(this.mem);
                FSharpFunc<Unit, FSharpAsync<Unit>> binder = new ReturnPooledArray(this.arr);
                return AsyncPrimitives.MakeAsync<Unit>(new ReturnArrayAfterHandlerBind(computation, binder));
            }
        }

        /// <summary>
        /// Callback for each native message, holding the channel directly and through a ref cell.
        /// </summary>
        [Serializable]
        [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
        [CompilationMapping(SourceConstructFlags.Closure)]
        [SpecialName]
        internal sealed class NativeChannelMessage
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public NDRTCDataChannel @this;

            public FSharpRef<NDRTCDataChannel> this0;
            internal unsafe void Invoke(bool isBinary, IntPtr ptr, IntPtr size)
            {
                ulong num = this.@this.receivedCount;
                try
                {
                    // The received counter goes up for every message, binary or text, before any
                    // decoding.
                    this.@this.receivedCount = this.@this.receivedCount + 1uL;
                    // The native size arrives as a pointer-sized integer and is narrowed to int
                    // for the pool and span APIs.
                    int num2 = (int)size;
                    if (isBinary)
                    {
                        // The pool may return an array longer than requested; for example, asking
                        // for 1000 bytes can yield a larger array, so the true length is carried
                        // by mem, not by arr.Length.
                        byte[] arr = WebRTC.webRTCArrayPool.Rent(num2);
                        Memory<byte> mem = new Memory<byte>(arr, 0, num2);
                        // The bytes are copied out of native memory here, so the handler, which
                        // runs later on a separate async, reads only managed memory and never ptr.
                        new ReadOnlySpan<byte>(ptr.ToPointer(), num2).CopyTo(mem.Span);
                        FSharpAsync<Unit> computation = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>(new HandlePooledBinaryMessage(this.this0, arr, mem));
                        // Start runs the handler without waiting, so this callback returns to the
                        // native side immediately. Binary messages may therefore be handled
                        // concurrently and complete out of order.
                        FSharpAsync.Start(computation, null);
                    }
                    else
                    {
                        // Decodes exactly num2 bytes as UTF-8. Text handlers run synchronously on
                        // the callback's own thread, unlike binary ones.
                        string contents = Marshal.PtrToStringUTF8(ptr, num2);
                        NDRTCDataChannel contents2 = this.this0.contents;
                        IntrinsicFunctions.CheckThis<NDRTCDataChannel>(contents2).OnStringMessage.Invoke(contents);
                    }
                }
                catch (Exception ex)
                {
                    // Errors from decoding, renting or a synchronous handler are printed here
                    // instead of propagating back into the native caller.
                    Exception ex2 = ex;
                    PrintfFormat<FSharpFunc<Exception, Unit>, TextWriter, Unit, Unit> errorFormat = new PrintfFormat<FSharpFunc<Exception, Unit>, TextWriter, Unit, Unit, Exception>("Error on message %A");
                    PrintfModule.PrintFormatLineToTextWriter<FSharpFunc<Exception, Unit>>(Console.Out, errorFormat).Invoke(ex2);
                }
            }
        }

        /// <summary>
        /// Receives buffered-amount updates from the native channel.
        /// </summary>
        [Serializable]
        [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
        [CompilationMapping(SourceConstructFlags.Closure)]
        [SpecialName]
        internal sealed class NativeBufferedAmountChanged
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public NDRTCDataChannel @this;

            internal void Invoke(ulong left, ulong sent)
            {
                // The level is stored before the event fires, so any subscriber reading
                // currentLeft during the event sees the same value it was passed. The sent
                // argument is ignored.
                this.@this.currentLeft = left;
                this.@this.bufferChangedEvent.Trigger(left);
            }
        }

        /// <summary>
        /// Predicate over buffered amounts: it yields Some () when the level is low enough and None
        /// otherwise.
        /// </summary>
        [Serializable]
        internal sealed class BufferLowEnough : FSharpFunc<ulong, FSharpOption<Unit>>
        {
            [DebuggerNonUserCode]
            internal BufferLowEnough()
            {
            }

            public override FSharpOption<Unit> Invoke(ulong left)
            {
                // The threshold is eight chunks; for example, with a chunkSize of 1000 the limit
                // is 8000, so left = 8000 yields Some and left = 8001 yields None.
                if (left <= (ulong)(8L * Config.chunkSize))
                {
                    return new FSharpOption<Unit>(null);
                }

                return null;
            }

            internal static readonly BufferLowEnough Instance = new BufferLowEnough();
        }

        /// <summary>
        /// Re-raises the buffer event with the last stored level, without a new native update.
        /// </summary>
        [Serializable]
        internal sealed class RaiseCurrentBufferLevel : FSharpFunc<Unit, Unit>
        {
            public NDRTCDataChannel @this;
            public override Unit Invoke(Unit unitVar0)
            {
                // Uses the cached currentLeft, so the value is whatever the latest
                // NativeBufferedAmountChanged call wrote.
                this.@this.bufferChangedEvent.Trigger(this.@this.currentLeft);
                return null;
            }
        }

        /// <summary>
        /// Async body that completes at once with unit, shared through the single static instance.
        /// </summary>
        [Serializable]
        internal sealed class bji : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
        {
            [DebuggerNonUserCode]
            internal bji()
            {
            }

            public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt)
            {
                return AsyncActivation<Unit>.Success(ctxt, null);
            }

            internal static readonly bji dfw = new bji();
        }

        /// <summary>
        /// Binder that ignores its input and continues with the immediately completing async from
        /// bji.
        /// </summary>
        [Serializable]
        internal sealed class bjj : FSharpFunc<Unit, FSharpAsync<Unit>>
        {
            [DebuggerNonUserCode]
            internal bjj()
            {
            }

            public override FSharpAsync<Unit> Invoke(Unit _arg2)
            {
                return AsyncPrimitives.MakeAsync<Unit>(bji.dfw);
            }

            internal static readonly bjj dfx = new bjj();
        }

        /// <summary>
        /// Binds a computation to a continuation, in the same shape as ReturnArrayAfterHandlerBind.
        /// </summary>
        [Serializable]
        internal sealed class bjk : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpAsync<Unit> computation;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<Unit, FSharpAsync<Unit>> binder;

            [DebuggerNonUserCode]
            internal bjk(FSharpAsync<Unit> computation, FSharpFunc<Unit, FSharpAsync<Unit>> binder)
            {
                this.computation = computation;
                this.binder = binder;
            }

            public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt)
            {
                return AsyncPrimitives.Bind<Unit, Unit>(ctxt, this.computation, this.binder);
            }
        }

        /// <summary>
        /// Same eight-chunk test as BufferLowEnough: Some () when left is at most 8 * chunkSize,
        /// None above it.
        /// </summary>
        [Serializable]
        internal sealed class bjl : FSharpFunc<ulong, FSharpOption<Unit>>
        {
            [DebuggerNonUserCode]
            internal bjl()
            {
            }

            public override FSharpOption<Unit> Invoke(ulong left)
            {
                if (left <= (ulong)(8L * Config.chunkSize))
                {
                    return new FSharpOption<Unit>(null);
                }

                return null;
            }

            internal static readonly bjl dfy = new bjl();
        }

        /// <summary>
        /// Same behaviour as RaiseCurrentBufferLevel: it triggers the buffer event with the cached
        /// currentLeft.
        /// </summary>
        [Serializable]
        internal sealed class bjm : FSharpFunc<Unit, Unit>
        {
            public NDRTCDataChannel @this;
            public override Unit Invoke(Unit unitVar0)
            {
                this.@this.bufferChangedEvent.Trigger(this.@this.currentLeft);
                return null;
            }
        }

        /// <summary>
        /// Async body that succeeds immediately with unit, identical in effect to bji.
        /// </summary>
        [Serializable]
        internal sealed class bjn : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
        {
            [DebuggerNonUserCode]
            internal bjn()
            {
            }

            public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt)
            {
                return AsyncActivation<Unit>.Success(ctxt, null);
            }

            internal static readonly bjn dfz = new bjn();
        }

        /// <summary>
        /// Binder that discards its argument and continues with bjn's immediately completing async.
        /// </summary>
        [Serializable]
        internal sealed class bjo : FSharpFunc<Unit, FSharpAsync<Unit>>
        {
            [DebuggerNonUserCode]
            internal bjo()
            {
            }

            public override FSharpAsync<Unit> Invoke(Unit _arg4)
            {
                return AsyncPrimitives.MakeAsync<Unit>(bjn.dfz);
            }

            internal static readonly bjo dga = new bjo();
        }

    }
}
