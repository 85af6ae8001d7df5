/*
 * Connects the program's WebRTC interfaces to two backends: SIPSorcery objects for managed peer
 * connections and data channels, and native callbacks for setting a local description. On the
 * native path, a per-run pair of refs holds the async continuations. Delegates wrap those refs and
 * are handed to native code, and GCHandles keep the delegates reachable until a release step frees
 * them. On the managed path, closure objects forward library events to the handlers set on the
 * wrapper. Most operations return delayed asyncs, so the work happens each time the async is run.
 * Wrapper members first check an initialized flag that the constructor sets last.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Shared.RTC;
using SIPSorcery.Net;
using static WelsaRen.WebRTC;
using static Microsoft.FSharp.Core.ExtraTopLevelOperators;
using static Microsoft.FSharp.Core.OptionModule;
using static WelsaRen.WebRTC.RTCDataChannelState;

namespace WelsaRen
{
    public static partial class WebRTCImplementation
    {
        internal sealed partial class NativeSetDescriptionBind : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Control.AsyncActivation<Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Control.AsyncReturn>
        {
            /// <summary>
            /// Async body that runs computation and, once it yields unit, continues into the async
            /// that binder returns for that unit.
            /// </summary>
            [System.Diagnostics.DebuggerNonUserCode]
            internal NativeSetDescriptionBind(Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> computation, Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>> binder)
            {
                this.computation = computation;
                this.binder = binder;
            }

            public override Microsoft.FSharp.Control.AsyncReturn Invoke(Microsoft.FSharp.Control.AsyncActivation<Microsoft.FSharp.Core.Unit> ctxt)
            {
                // AsyncPrimitives.Bind reaches binder only on success; an exception or
                // cancellation in computation goes to ctxt's other continuations and skips binder.
                return Microsoft.FSharp.Control.AsyncPrimitives.Bind<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>(ctxt, computation, binder);
            }
        }

        internal sealed partial class NativeSetDescriptionBind
        {
            /// <summary>
            /// Set once in the constructor and read only by Invoke.
            /// </summary>
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            public Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> computation;
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            public Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>> binder;
        }

        /// <summary>
        /// Success placeholder until the real continuation is stored; it only logs.
        /// </summary>
        [Serializable]
        internal sealed class PendingSuccess : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal PendingSuccess()
            {
            }

            public override Microsoft.FSharp.Core.Unit Invoke(Microsoft.FSharp.Core.Unit unitVar)
            {
                // Reaching this means a native callback fired before StartNativeSetDescription
                // stored the real continuation. The message is printed, but nothing completes the
                // waiting async.
                System.Console.Out.WriteLine("Called before assigned");
                // null is the F# unit value.
                return null;
            }

            /// <summary>
            /// The placeholder is stateless, so this one instance seeds the ref of every run.
            /// </summary>
            internal static readonly WebRTCImplementation.PendingSuccess Instance = new WebRTCImplementation.PendingSuccess();
        }

        /// <summary>
        /// Failure placeholder until the real continuation is stored; it only logs.
        /// </summary>
        [Serializable]
        internal sealed class PendingFailure : Microsoft.FSharp.Core.FSharpFunc<System.Exception, Microsoft.FSharp.Core.Unit>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal PendingFailure()
            {
            }

            public override Microsoft.FSharp.Core.Unit Invoke(System.Exception error)
            {
                // Same case as PendingSuccess, on the error path; the exception is dropped.
                System.Console.Out.WriteLine("Called error before assigned");
                return null;
            }

            /// <summary>
            /// Shared stateless instance used to seed each failure ref.
            /// </summary>
            internal static readonly WebRTCImplementation.PendingFailure Instance = new WebRTCImplementation.PendingFailure();
        }

        /// <summary>
        /// The native success callback: completes with whatever continuation the ref holds then.
        /// </summary>
        [Serializable]
        [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Closure)]
        internal sealed class NativeSetSdpSuccess
        {
            /// <summary>
            /// The ref is shared with StartNativeSetDescription. Reading contents at call time
            /// picks up the continuation stored there after this object was built.
            /// </summary>
            public Microsoft.FSharp.Core.FSharpRef<Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>> onSuccess;

            internal NativeSetSdpSuccess(Microsoft.FSharp.Core.FSharpRef<Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>> onSuccess)
            {
                this.onSuccess = onSuccess;
            }

            internal void Invoke()
            {
                // Passing null (unit) resumes the awaiting async. That then continues into
                // ReleaseSetDescriptionCallbacks through the bind.
                this.onSuccess.contents.Invoke(null);
            }
        }

        /// <summary>
        /// The native failure callback; the native side gives no detail, so the message is fixed.
        /// </summary>
        [Serializable]
        [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Closure)]
        internal sealed class NativeSetSdpFailure
        {
            /// <summary>
            /// The same ref object is held by StartNativeSetDescription and
            /// ReleaseSetDescriptionCallbacks.
            /// </summary>
            public Microsoft.FSharp.Core.FSharpRef<Microsoft.FSharp.Core.FSharpFunc<System.Exception, Microsoft.FSharp.Core.Unit>> onFailure;

            internal NativeSetSdpFailure(Microsoft.FSharp.Core.FSharpRef<Microsoft.FSharp.Core.FSharpFunc<System.Exception, Microsoft.FSharp.Core.Unit>> onFailure)
            {
                this.onFailure = onFailure;
            }

            internal void Invoke()
            {
                // The native callback carries no data, so every failure surfaces as an exception
                // with this one fixed message.
                this.onFailure.contents.Invoke(new System.Exception("Something went wrong setting the local description"));
            }
        }

        /// <summary>
        /// Stores the continuations in the refs, then asks the native side to set the local
        /// description (as an offer when its type is Offer).
        /// </summary>
        [Serializable]
        internal sealed class StartNativeSetDescription : Microsoft.FSharp.Core.FSharpFunc<System.Tuple<Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Core.FSharpFunc<System.Exception, Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Core.FSharpFunc<System.OperationCanceledException, Microsoft.FSharp.Core.Unit>>, Microsoft.FSharp.Core.Unit>
        {
            /// <summary>
            /// The target connection and the description to apply, captured when the outer closure
            /// runs.
            /// </summary>
            public WebRTCImplementation.NDRTCPeerConnection @this;
            public Shared.RTC.RTCSessionDescription arg1;
            /// <summary>
            /// Refs that the native delegates read from; Invoke fills them with the async's
            /// continuations.
            /// </summary>
            public Microsoft.FSharp.Core.FSharpRef<Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>> onSuccess;
            public Microsoft.FSharp.Core.FSharpRef<Microsoft.FSharp.Core.FSharpFunc<System.Exception, Microsoft.FSharp.Core.Unit>> onFailure;
            /// <summary>
            /// The delegate objects whose GCHandles were allocated by the caller; the same
            /// instances go to the native call.
            /// </summary>
            public WebRTCImplementation.WebRTCNative.success_set_sdp successCallback;
            public WebRTCImplementation.WebRTCNative.failure_set_sdp failureCallback;

            [System.Diagnostics.DebuggerNonUserCode]
            internal StartNativeSetDescription(WebRTCImplementation.NDRTCPeerConnection @this, Shared.RTC.RTCSessionDescription arg1, Microsoft.FSharp.Core.FSharpRef<Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>> onSuccess, Microsoft.FSharp.Core.FSharpRef<Microsoft.FSharp.Core.FSharpFunc<System.Exception, Microsoft.FSharp.Core.Unit>> onFailure, WebRTCImplementation.WebRTCNative.success_set_sdp successCallback, WebRTCImplementation.WebRTCNative.failure_set_sdp failureCallback)
            {
                this.@this = @this;
                this.arg1 = arg1;
                this.onSuccess = onSuccess;
                this.onFailure = onFailure;
                this.successCallback = successCallback;
                this.failureCallback = failureCallback;
            }

            public override unsafe Microsoft.FSharp.Core.Unit Invoke(System.Tuple<Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Core.FSharpFunc<System.Exception, Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Core.FSharpFunc<System.OperationCanceledException, Microsoft.FSharp.Core.Unit>> tupledArg)
            {
                // The continuations are stored before the native call is made. A callback fired at
                // any point after the call starts then finds the real continuation rather than the
                // Pending placeholder.
                this.onSuccess.contents = tupledArg.Item1;
                this.onFailure.contents = tupledArg.Item2;
                // The boolean is true only for the Offer tag; Answer or any other type passes
                // false. The connection is identified to native code by its pco field.
                WebRTCImplementation.WebRTCNative.setLocalDescription(this.@this.pco, this.arg1.Type.Tag == Shared.RTC.RTCSdpType.Tags.Offer, this.arg1.SDP, this.successCallback, this.failureCallback);
                // Returning unit ends the FromContinuations body; the async stays pending until a
                // native callback invokes a stored continuation.
                return null;
            }
        }

        /// <summary>
        /// Runs once the description is set: keeps the callbacks alive until then and releases
        /// their handles.
        /// </summary>
        [Serializable]
        internal sealed class ReleaseSetDescriptionCallbacks : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>>
        {
            /// <summary>
            /// Everything created for one run, kept here so it can be held alive and released after
            /// success.
            /// </summary>
            public Microsoft.FSharp.Core.FSharpRef<Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>> onSuccess;
            public Microsoft.FSharp.Core.FSharpRef<Microsoft.FSharp.Core.FSharpFunc<System.Exception, Microsoft.FSharp.Core.Unit>> onFailure;
            public WebRTCImplementation.WebRTCNative.success_set_sdp successCallback;
            public WebRTCImplementation.WebRTCNative.failure_set_sdp failureCallback;
            /// <summary>
            /// Handles allocated by NativeSetDescriptionClosure; each is freed exactly once per
            /// run, here.
            /// </summary>
            public System.Runtime.InteropServices.GCHandle successHandle;
            public System.Runtime.InteropServices.GCHandle failureHandle;

            [System.Diagnostics.DebuggerNonUserCode]
            internal ReleaseSetDescriptionCallbacks(Microsoft.FSharp.Core.FSharpRef<Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>> onSuccess, Microsoft.FSharp.Core.FSharpRef<Microsoft.FSharp.Core.FSharpFunc<System.Exception, Microsoft.FSharp.Core.Unit>> onFailure, WebRTCImplementation.WebRTCNative.success_set_sdp successCallback, WebRTCImplementation.WebRTCNative.failure_set_sdp failureCallback, System.Runtime.InteropServices.GCHandle successHandle, System.Runtime.InteropServices.GCHandle failureHandle)
            {
                this.onSuccess = onSuccess;
                this.onFailure = onFailure;
                this.successCallback = successCallback;
                this.failureCallback = failureCallback;
                this.successHandle = successHandle;
                this.failureHandle = failureHandle;
            }

            public override Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> Invoke(Microsoft.FSharp.Core.Unit unitVar)
            {
                // KeepAlive keeps the delegates and continuations reachable at least until this
                // point, after the native side has already called back.
                System.GC.KeepAlive(this.successCallback);
                System.GC.KeepAlive(this.failureCallback);
                System.GC.KeepAlive(this.onSuccess.contents);
                System.GC.KeepAlive(this.onFailure.contents);
                // Freeing makes the delegates collectable again; calling Free a second time on the
                // same handle would throw InvalidOperationException.
                this.successHandle.Free();
                this.failureHandle.Free();
                // Completes the run with unit.
                return Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
            }
        }

        /// <summary>
        /// Builds, for each run of the returned async, a fresh set of refs, delegates and handles.
        /// Two concurrent runs therefore never share continuations.
        /// </summary>
        [Serializable]
        internal sealed class NativeSetDescriptionClosure : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>>
        {
            public WebRTCImplementation.NDRTCPeerConnection @this;
            public Shared.RTC.RTCSessionDescription arg1;

            [System.Diagnostics.DebuggerNonUserCode]
            internal NativeSetDescriptionClosure(WebRTCImplementation.NDRTCPeerConnection @this, Shared.RTC.RTCSessionDescription arg1)
            {
                this.@this = @this;
                this.arg1 = arg1;
            }

            public override Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> Invoke(Microsoft.FSharp.Core.Unit unitVar)
            {
                // Each ref starts with a logging placeholder, so an early callback prints a
                // message instead of calling through a null reference.
                Microsoft.FSharp.Core.FSharpRef<Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>> onSuccess = new Microsoft.FSharp.Core.FSharpRef<Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>>(WebRTCImplementation.PendingSuccess.Instance);

                Microsoft.FSharp.Core.FSharpRef<Microsoft.FSharp.Core.FSharpFunc<System.Exception, Microsoft.FSharp.Core.Unit>> onFailure = new Microsoft.FSharp.Core.FSharpRef<Microsoft.FSharp.Core.FSharpFunc<System.Exception, Microsoft.FSharp.Core.Unit>>(WebRTCImplementation.PendingFailure.Instance);

                // The delegate is bound to the closure object's Invoke; the ref is captured inside
                // that object, not copied.
                WebRTCImplementation.WebRTCNative.success_set_sdp successCallback = new WebRTCImplementation.WebRTCNative.success_set_sdp(new WebRTCImplementation.NativeSetSdpSuccess(onSuccess).Invoke);

                WebRTCImplementation.WebRTCNative.failure_set_sdp failureCallback = new WebRTCImplementation.WebRTCNative.failure_set_sdp(new WebRTCImplementation.NativeSetSdpFailure(onFailure).Invoke);

                // Normal GCHandles keep the delegates from being collected while native code may
                // still call them. Without them, a managed delegate passed only to native code
                // could be collected mid-call.
                System.Runtime.InteropServices.GCHandle successHandle = System.Runtime.InteropServices.GCHandle.Alloc(successCallback);

                System.Runtime.InteropServices.GCHandle failureHandle = System.Runtime.InteropServices.GCHandle.Alloc(failureCallback);

                // FromContinuations defers the native call until this async is started.
                Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> setDescription = Microsoft.FSharp.Control.FSharpAsync.FromContinuations<Microsoft.FSharp.Core.Unit>(new WebRTCImplementation.StartNativeSetDescription(this.@this, arg1, onSuccess, onFailure, successCallback, failureCallback));

                // Runs after success to free the handles allocated above.
                Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>> release = new WebRTCImplementation.ReleaseSetDescriptionCallbacks(onSuccess, onFailure, successCallback, failureCallback, successHandle, failureHandle);

                // The result runs setDescription first and then release, as one async of unit.
                return Microsoft.FSharp.Control.AsyncPrimitives.MakeAsync<Microsoft.FSharp.Core.Unit>(new WebRTCImplementation.NativeSetDescriptionBind(setDescription, release));
            }
        }

        /// <summary>
        /// Factory that returns an async completing at once with unit.
        /// </summary>
        [Serializable]
        internal sealed class EmptyAsync : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal EmptyAsync()
            {
            }

            public override Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> Invoke(Microsoft.FSharp.Core.Unit unitVar)
            {
                // Zero is the empty async-builder result, the same as an async block that does
                // nothing.
                return Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
            }

            internal static readonly WebRTCImplementation.EmptyAsync Instance = new WebRTCImplementation.EmptyAsync();
        }

        /// <summary>
        /// Binary-message handler that accepts any payload and returns an async that does nothing.
        /// </summary>
        [Serializable]
        internal sealed class IgnoreBinaryMessage : Microsoft.FSharp.Core.FSharpFunc<System.ReadOnlyMemory<byte>, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal IgnoreBinaryMessage()
            {
            }

            public override Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> Invoke(System.ReadOnlyMemory<byte> message)
            {
                // Delay makes a fresh async per call; the message is not read.
                return Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Microsoft.FSharp.Core.Unit>(WebRTCImplementation.EmptyAsync.Instance);
            }

            internal static readonly WebRTCImplementation.IgnoreBinaryMessage Instance = new WebRTCImplementation.IgnoreBinaryMessage();
        }

        /// <summary>
        /// No-op string-message handler shared through Instance.
        /// </summary>
        [Serializable]
        internal sealed class IgnoreStringMessage : Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.Unit>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal IgnoreStringMessage()
            {
            }

            public override Microsoft.FSharp.Core.Unit Invoke(string message)
            {
                // Returns unit and drops the message.
                return null;
            }

            internal static readonly WebRTCImplementation.IgnoreStringMessage Instance = new WebRTCImplementation.IgnoreStringMessage();
        }

        /// <summary>
        /// No-op open handler shared through Instance.
        /// </summary>
        [Serializable]
        internal sealed class IgnoreOpen : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal IgnoreOpen()
            {
            }

            public override Microsoft.FSharp.Core.Unit Invoke(Microsoft.FSharp.Core.Unit unitVar)
            {
                return null;
            }

            internal static readonly WebRTCImplementation.IgnoreOpen Instance = new WebRTCImplementation.IgnoreOpen();
        }

        /// <summary>
        /// No-op close handler shared through Instance.
        /// </summary>
        [Serializable]
        internal sealed class IgnoreClose : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal IgnoreClose()
            {
            }

            public override Microsoft.FSharp.Core.Unit Invoke(Microsoft.FSharp.Core.Unit unitVar)
            {
                return null;
            }

            internal static readonly WebRTCImplementation.IgnoreClose Instance = new WebRTCImplementation.IgnoreClose();
        }

        /// <summary>
        /// No-op error handler; the exception is discarded.
        /// </summary>
        [Serializable]
        internal sealed class IgnoreError : Microsoft.FSharp.Core.FSharpFunc<System.Exception, Microsoft.FSharp.Core.Unit>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal IgnoreError()
            {
            }

            public override Microsoft.FSharp.Core.Unit Invoke(System.Exception error)
            {
                return null;
            }

            internal static readonly WebRTCImplementation.IgnoreError Instance = new WebRTCImplementation.IgnoreError();
        }

        /// <summary>
        /// Data-channel wrapper over a SIPSorcery channel, mapping its events, sends, state and
        /// label onto RTCDataChannelBase.
        /// </summary>
        [Serializable]
        [CompilationMapping(SourceConstructFlags.ObjectType)]
        public class DRTCDataChannel : WebRTC.RTCDataChannelBase
        {
            /// <summary>
            /// The wrapped channel; set once in the constructor and used by the send closures and
            /// every member.
            /// </summary>
            internal SIPSorcery.Net.RTCDataChannel dataChannel;
            /// <summary>
            /// 0 until the constructor finishes, then 1. Each member throws through FailInit while
            /// it is still 0, for example if the base constructor calls an override.
            /// </summary>
            internal int initialized;

            /// <summary>
            /// Wraps a library channel; its events reach this channel's handlers. Operations are
            /// queued on processor, the peer connection's queue. The first argument is not used.
            /// </summary>
            public DRTCDataChannel(FSharpFunc<object, Unit> _arg1, SIPSorcery.Net.RTCDataChannel dataChannel, FSharpMailboxProcessor<System.Tuple<FSharpAsyncReplyChannel<FSharpChoice<Unit, System.Exception>>, FSharpAsync<Unit>>> processor)
                : base(processor)
            {
                // The handlers capture this ref rather than the object; CheckThis in each handler
                // throws if it is still null.
                FSharpRef<WebRTCImplementation.DRTCDataChannel> @this = new FSharpRef<WebRTCImplementation.DRTCDataChannel>(null);
                this.dataChannel = dataChannel;
                // The ref is filled before any handler is subscribed, so an event raised after
                // subscription sees the wrapper.
                @this.contents = this;
                // Each library event gets its own closure object that routes to the matching
                // handler on this wrapper.
                dataChannel.onmessage += new MessageReceivedHandler { @this = @this }.Invoke;
                dataChannel.onopen += new OpenedHandler { @this = @this }.Invoke;
                dataChannel.onerror += new ErrorHandler { @this = @this }.Invoke;
                dataChannel.onclose += new ClosedHandler { @this = @this }.Invoke;
                // Written last with Volatile.Write, so a thread that reads 1 with Volatile.Read
                // also sees the fields assigned above.
                System.Threading.Volatile.Write(ref initialized, 1);
            }

            public override Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> SendAsync(System.ReadOnlyMemory<byte> bMessage)
            {
                if (System.Threading.Volatile.Read(ref initialized) < 1) { LanguagePrimitives.IntrinsicFunctions.FailInit(); } else { };
                // Nothing is sent until the async runs. Running the same async twice sends the
                // payload twice.
                return Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Microsoft.FSharp.Core.Unit>(new WebRTCImplementation.SendBinaryAsync(this, bMessage));
            }

            public override Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> SendAsync(string message)
            {
                if (System.Threading.Volatile.Read(ref initialized) < 1) { LanguagePrimitives.IntrinsicFunctions.FailInit(); } else { };
                // Same deferred behavior for text; the library send happens on each run.
                return Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Microsoft.FSharp.Core.Unit>(new WebRTCImplementation.SendStringAsync(this, message));
            }

            public override void Close()
            {
                if (System.Threading.Volatile.Read(ref initialized) < 1) { LanguagePrimitives.IntrinsicFunctions.FailInit(); } else { };
                // Closes at once, not through a returned async.
                dataChannel.close();
            }

            public override WebRTC.RTCDataChannelState ReadyState
            {
                get
                {
                    if (System.Threading.Volatile.Read(ref initialized) < 1) { LanguagePrimitives.IntrinsicFunctions.FailInit(); } else { };
                    // Maps each of the library's four states to the matching shared state.
                    switch (dataChannel.readyState)
                    {
                        case SIPSorcery.Net.RTCDataChannelState.connecting:
                            return WebRTC.RTCDataChannelState.Connecting;
                        case SIPSorcery.Net.RTCDataChannelState.open:
                            return WebRTC.RTCDataChannelState.Open;
                        case SIPSorcery.Net.RTCDataChannelState.closing:
                            return WebRTC.RTCDataChannelState.Closing;
                        case SIPSorcery.Net.RTCDataChannelState.closed:
                            return WebRTC.RTCDataChannelState.Closed;
                        default:
                            // Any other library value throws MatchFailureException.
                            throw new Microsoft.FSharp.Core.MatchFailureException("C:\\Users\\devuser\\source\\repos\\SAFEWelsaRen\\src\\Library\\WebRTC.Dotnet.fs", 536, 18);
                    }
                }
            }

            public override string Label
            {
                get
                {
                    if (System.Threading.Volatile.Read(ref initialized) < 1) { LanguagePrimitives.IntrinsicFunctions.FailInit(); } else { };
                    // Returns the library channel's label unchanged.
                    return dataChannel.label;
                }
            }

            public override void Destroy()
            {
                // Only the initialization check runs; the channel is not closed here.
                if (System.Threading.Volatile.Read(ref initialized) < 1) { LanguagePrimitives.IntrinsicFunctions.FailInit(); } else { };
            }
        }

        /// <summary>
        /// Forwards incoming messages to the wrapper's string or binary handler according to the
        /// payload protocol.
        /// </summary>
        [Serializable]
        [StructLayout(LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        [SpecialName]
        [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Closure)]
        internal sealed class MessageReceivedHandler
        {
            public Microsoft.FSharp.Core.FSharpRef<WebRTCImplementation.DRTCDataChannel> @this;

            /// <summary>
            /// The channel argument is not read; the wrapper is found through the captured ref.
            /// </summary>
            internal void Invoke(SIPSorcery.Net.RTCDataChannel channel, SIPSorcery.Net.DataChannelPayloadProtocols proto, byte[] message)
            {
                switch (proto)
                {
                    case SIPSorcery.Net.DataChannelPayloadProtocols.WebRTC_String:
                        // The bytes are decoded as UTF-8. Encoding.UTF8 replaces invalid sequences
                        // with U+FFFD rather than throwing.
                        Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.CheckThis<WebRTCImplementation.DRTCDataChannel>(this.@this.contents).OnStringMessage.Invoke(System.Text.Encoding.UTF8.GetString(message));
                        return;
                    case SIPSorcery.Net.DataChannelPayloadProtocols.WebRTC_Binary:
                        // The ReadOnlyMemory wraps the received array without copying it.
                        Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> receive = Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.CheckThis<WebRTCImplementation.DRTCDataChannel>(this.@this.contents).OnBinaryMessage.Invoke(new System.ReadOnlyMemory<byte>(message));

                        // Starts the handler's async without waiting, so the library's event
                        // thread returns at once. The None token means the default cancellation
                        // token is used.
                        Microsoft.FSharp.Control.FSharpAsync.Start(receive, (Microsoft.FSharp.Core.FSharpOption<System.Threading.CancellationToken>)null);
                        return;
                    default:
                        // Any protocol other than string or binary throws MatchFailureException
                        // from inside the library's event.
                        throw new Microsoft.FSharp.Core.MatchFailureException("C:\\Users\\devuser\\source\\repos\\SAFEWelsaRen\\src\\Library\\WebRTC.Dotnet.fs", 501, 18);
                }
            }
        }

        [Serializable]
        [StructLayout(LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        [SpecialName]
        [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Closure)]
        internal sealed class OpenedHandler
        {
            /// <summary>
            /// Forwards the library's open event to the wrapper's OnOpen.
            /// </summary>
            public Microsoft.FSharp.Core.FSharpRef<WebRTCImplementation.DRTCDataChannel> @this;

            internal void Invoke()
            {
                Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.CheckThis<WebRTCImplementation.DRTCDataChannel>(this.@this.contents).OnOpen.Invoke((Microsoft.FSharp.Core.Unit)null);
            }
        }

        [Serializable]
        [StructLayout(LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        [SpecialName]
        [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Closure)]
        internal sealed class ErrorHandler
        {
            /// <summary>
            /// Forwards library errors, which arrive as strings, to OnError.
            /// </summary>
            public Microsoft.FSharp.Core.FSharpRef<WebRTCImplementation.DRTCDataChannel> @this;

            internal void Invoke(string e)
            {
                // The text becomes the Message of a new Exception.
                Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.CheckThis<WebRTCImplementation.DRTCDataChannel>(this.@this.contents).OnError.Invoke(new System.Exception(e));
            }
        }

        [Serializable]
        [StructLayout(LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        [SpecialName]
        [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Closure)]
        internal sealed class ClosedHandler
        {
            /// <summary>
            /// Forwards the library's close event to OnClose.
            /// </summary>
            public Microsoft.FSharp.Core.FSharpRef<WebRTCImplementation.DRTCDataChannel> @this;

            internal void Invoke()
            {
                Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.CheckThis<WebRTCImplementation.DRTCDataChannel>(this.@this.contents).OnClose.Invoke((Microsoft.FSharp.Core.Unit)null);
            }
        }

        /// <summary>
        /// Deferred body of the binary SendAsync.
        /// </summary>
        [Serializable]
        internal sealed class SendBinaryAsync : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>>
        {
            public WebRTCImplementation.DRTCDataChannel @this;
            public System.ReadOnlyMemory<byte> bMessage;

            [System.Diagnostics.DebuggerNonUserCode]
            internal SendBinaryAsync(WebRTCImplementation.DRTCDataChannel @this, System.ReadOnlyMemory<byte> bMessage)
            {
                this.@this = @this;
                this.bMessage = bMessage;
            }

            public override Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> Invoke(Microsoft.FSharp.Core.Unit unitVar)
            {
                // ToArray copies the memory into a new array of exactly its length. For example, a
                // 4-byte slice of a 100-byte buffer sends 4 bytes.
                this.@this.dataChannel.send(bMessage.ToArray());
                // The send call returns before this async completes with unit.
                return Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
            }
        }

        /// <summary>
        /// Deferred body of the text SendAsync.
        /// </summary>
        [Serializable]
        internal sealed class SendStringAsync : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>>
        {
            public WebRTCImplementation.DRTCDataChannel @this;
            public string message;

            [System.Diagnostics.DebuggerNonUserCode]
            internal SendStringAsync(WebRTCImplementation.DRTCDataChannel @this, string message)
            {
                this.@this = @this;
                this.message = message;
            }

            public override Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> Invoke(Microsoft.FSharp.Core.Unit unitVar)
            {
                // The string goes straight to the library's text send.
                this.@this.dataChannel.send(message);
                return Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
            }
        }

        [Serializable]
        [CompilationMapping(SourceConstructFlags.ObjectType)]
        public partial class DRTCPeerConnection : IRTCPeerConnection
        {
            /// <summary>
            /// The library connection that receives every call and raises the events wired in the
            /// constructor.
            /// </summary>
            internal SIPSorcery.Net.RTCPeerConnection connection;
            /// <summary>
            /// Mailbox whose messages pair a reply channel with an async to run; it is started with
            /// MailboxLoop.Instance.
            /// </summary>
            internal FSharpMailboxProcessor<System.Tuple<FSharpAsyncReplyChannel<FSharpChoice<Unit, System.Exception>>, FSharpAsync<Unit>>> processor;
            /// <summary>
            /// Handlers for answer and offer results, exposed only through the internal
            /// AnswerSuccess and OfferSuccess properties.
            /// </summary>
            internal FSharpFunc<Shared.RTC.RTCSessionDescription, Unit> answerSuccess;
            internal FSharpFunc<Shared.RTC.RTCSessionDescription, Unit> offerSuccess;
            /// <summary>
            /// Handlers exposed through the interface; they start as shared singleton instances and
            /// are replaced by the setters.
            /// </summary>
            internal FSharpFunc<Unit, Unit> onConnectionStateChange;
            internal FSharpFunc<WebRTC.RTCDataChannelBase, Unit> onDataChannel;
            internal FSharpFunc<WebRTC.RTCPeerConnectionIceEvent, Unit> onIceCandidate;
            /// <summary>
            /// A cold async built once; FromContinuations runs its body afresh on every run.
            /// </summary>
            internal FSharpAsync<Unit> iceGathered;
            /// <summary>
            /// 0 during construction, 1 afterward; each guarded member throws through FailInit
            /// while it is 0.
            /// </summary>
            internal int initialized;

            /// <summary>
            /// A managed peer connection with the STUN servers from Config; its operations run one
            /// at a time on processor, and its events reach the handlers set on the interface.
            /// </summary>
            public DRTCPeerConnection()
            {
                SIPSorcery.Net.RTCConfiguration configuration = new SIPSorcery.Net.RTCConfiguration();
                // Starts with an empty list, so an empty Config.stunServers leaves the connection
                // with no ICE servers.
                configuration.iceServers = new System.Collections.Generic.List<SIPSorcery.Net.RTCIceServer>();
                foreach (string server in Config.stunServers)
                {
                    // Each entry is prefixed with the scheme. For example, "host:port" becomes
                    // "stun:host:port".
                    configuration.iceServers.Add(new SIPSorcery.Net.RTCIceServer { urls = "stun:" + server });
                }
                // The connection is created before the handlers below are subscribed to its
                // events.
                connection = new SIPSorcery.Net.RTCPeerConnection(configuration);
                // Starts the mailbox at once; the null option is None, so it runs without a
                // cancellation token.
                processor = FSharpMailboxProcessor<System.Tuple<FSharpAsyncReplyChannel<FSharpChoice<Unit, System.Exception>>, FSharpAsync<Unit>>>.Start(WebRTCImplementation.MailboxLoop.Instance, null);
                // The defaults are in place before any event is subscribed, so a forwarded event
                // never finds a null handler field.
                answerSuccess = WebRTCImplementation.IgnoreSessionDescription.Instance;
                offerSuccess = WebRTCImplementation.IgnoreOtherSessionDescription.Instance;
                onConnectionStateChange = WebRTCImplementation.UnitIdentity.Instance;
                onDataChannel = WebRTCImplementation.IgnoreDataChannel.Instance;
                onIceCandidate = WebRTCImplementation.IgnoreIceEvent.Instance;
                // AwaitIceGathering holds this wrapper, which lets each run reach the live
                // connection and its fields.
                iceGathered = FSharpAsync.FromContinuations(new WebRTCImplementation.AwaitIceGathering { @this = this });
                // These two handlers are static and shared by every instance.
                connection.onicecandidateerror += WebRTCImplementation.OnIceCandidateError.Invoke;
                connection.onnegotiationneeded += WebRTCImplementation.OnNegotiationNeeded.Invoke;
                // These instance handlers capture this and are subscribed before initialized is
                // set to 1.
                connection.onconnectionstatechange += new WebRTCImplementation.ConnectionStateChangeHandler(this).Invoke;
                connection.ondatachannel += new WebRTCImplementation.DataChannelHandler { @this = this, bThis = this }.Invoke;
                connection.onicecandidate += new WebRTCImplementation.IceCandidateHandler(this).Invoke;
                // Published last with Volatile.Write, pairing with the Volatile.Read in each
                // guarded member.
                System.Threading.Volatile.Write(ref initialized, 1);
            }

            /// <summary>
            /// Internal access to the answer handler, guarded by the same initialization check.
            /// </summary>
            internal FSharpFunc<Shared.RTC.RTCSessionDescription, Unit> AnswerSuccess
            {
                [DebuggerNonUserCode]
                get
                {
                    if (System.Threading.Volatile.Read(ref initialized) < 1) { LanguagePrimitives.IntrinsicFunctions.FailInit(); } else { };
                    return answerSuccess;
                }
                [DebuggerNonUserCode]
                set
                {
                    if (System.Threading.Volatile.Read(ref initialized) < 1) { LanguagePrimitives.IntrinsicFunctions.FailInit(); } else { };
                    answerSuccess = value;
                }
            }

            /// <summary>
            /// Internal access to the offer handler, guarded the same way.
            /// </summary>
            internal FSharpFunc<Shared.RTC.RTCSessionDescription, Unit> OfferSuccess
            {
                [DebuggerNonUserCode]
                get
                {
                    if (System.Threading.Volatile.Read(ref initialized) < 1) { LanguagePrimitives.IntrinsicFunctions.FailInit(); } else { };
                    return offerSuccess;
                }
                [DebuggerNonUserCode]
                set
                {
                    if (System.Threading.Volatile.Read(ref initialized) < 1) { LanguagePrimitives.IntrinsicFunctions.FailInit(); } else { };
                    offerSuccess = value;
                }
            }

            FSharpAsync<Unit> WebRTC.IRTCPeerConnection.AddIceCandidate(string candidate, string sdpMid, int sdpMLineIndex, FSharpOption<string> usernameFragment)
            {
                // Unlike the other operations, the candidate is added now, when this method is
                // called, not when the returned async runs.
                if (System.Threading.Volatile.Read(ref initialized) < 1) { LanguagePrimitives.IntrinsicFunctions.FailInit(); } else { };
                SIPSorcery.Net.RTCPeerConnection peer = connection;

                SIPSorcery.Net.RTCIceCandidateInit candidateInit = new SIPSorcery.Net.RTCIceCandidateInit();

                candidateInit.candidate = candidate;
                candidateInit.sdpMid = sdpMid;
                // The cast keeps the low 16 bits in an unchecked context. For example, -1 becomes
                // 65535 and 65536 becomes 0.
                candidateInit.sdpMLineIndex = (ushort)sdpMLineIndex;
                // ToObj turns None into null, so an absent fragment reaches the library as null.
                candidateInit.usernameFragment = ToObj(usernameFragment);
                peer.addIceCandidate(candidateInit);
                // The returned async does nothing and completes at once with unit.
                return Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Microsoft.FSharp.Core.Unit>(WebRTCImplementation.EmptyAsync.Instance);
            }

            FSharpAsync<Shared.RTC.RTCSessionDescription> WebRTC.IRTCPeerConnection.CreateAnswer()
            {
                if (System.Threading.Volatile.Read(ref initialized) < 1) { LanguagePrimitives.IntrinsicFunctions.FailInit(); } else { };
                // Deferred; CreateAnswerAsync runs each time the returned async is run.
                return Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Shared.RTC.RTCSessionDescription>(new WebRTCImplementation.CreateAnswerAsync(this));
            }

            FSharpAsync<WebRTC.RTCDataChannelBase> WebRTC.IRTCPeerConnection.CreateDataChannel(string label, bool ordered)
            {
                if (System.Threading.Volatile.Read(ref initialized) < 1) { LanguagePrimitives.IntrinsicFunctions.FailInit(); } else { };
                // Deferred; label and ordered are captured now and used when the async runs.
                return Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<WebRTC.RTCDataChannelBase>(new WebRTCImplementation.CreateDataChannelAsync(this, label, ordered));
            }

            FSharpAsync<Shared.RTC.RTCSessionDescription> WebRTC.IRTCPeerConnection.CreateOffer()
            {
                if (System.Threading.Volatile.Read(ref initialized) < 1) { LanguagePrimitives.IntrinsicFunctions.FailInit(); } else { };
                // Deferred; CreateOfferAsync runs on each run of the result.
                return Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Shared.RTC.RTCSessionDescription>(new WebRTCImplementation.CreateOfferAsync(this));
            }

            /// <summary>
            /// Plain guarded accessors; a new value replaces the handler for later events.
            /// </summary>
            FSharpFunc<Unit, Unit> WebRTC.IRTCPeerConnection.OnConnectionStateChange
            {
                [DebuggerNonUserCode]
                get
                {
                    if (System.Threading.Volatile.Read(ref initialized) < 1) { LanguagePrimitives.IntrinsicFunctions.FailInit(); } else { };
                    return onConnectionStateChange;
                }
                [DebuggerNonUserCode]
                set
                {
                    if (System.Threading.Volatile.Read(ref initialized) < 1) { LanguagePrimitives.IntrinsicFunctions.FailInit(); } else { };
                    onConnectionStateChange = value;
                }
            }

            /// <summary>
            /// Guarded accessors for the handler that receives data channels opened by the remote
            /// side.
            /// </summary>
            FSharpFunc<WebRTC.RTCDataChannelBase, Unit> WebRTC.IRTCPeerConnection.OnDataChannel
            {
                [DebuggerNonUserCode]
                get
                {
                    if (System.Threading.Volatile.Read(ref initialized) < 1) { LanguagePrimitives.IntrinsicFunctions.FailInit(); } else { };
                    return onDataChannel;
                }
                [DebuggerNonUserCode]
                set
                {
                    if (System.Threading.Volatile.Read(ref initialized) < 1) { LanguagePrimitives.IntrinsicFunctions.FailInit(); } else { };
                    onDataChannel = value;
                }
            }

            /// <summary>
            /// Guarded accessors for the handler that receives ICE candidate events.
            /// </summary>
            FSharpFunc<WebRTC.RTCPeerConnectionIceEvent, Unit> WebRTC.IRTCPeerConnection.OnIceCandidate
            {
                [DebuggerNonUserCode]
                get
                {
                    if (System.Threading.Volatile.Read(ref initialized) < 1) { LanguagePrimitives.IntrinsicFunctions.FailInit(); } else { };
                    return onIceCandidate;
                }
                [DebuggerNonUserCode]
                set
                {
                    if (System.Threading.Volatile.Read(ref initialized) < 1) { LanguagePrimitives.IntrinsicFunctions.FailInit(); } else { };
                    onIceCandidate = value;
                }
            }

            /// <summary>
            /// Returns the same cold async on every call; each run waits through a fresh
            /// FromContinuations body.
            /// </summary>
            FSharpAsync<Unit> WebRTC.IRTCPeerConnection.IceGathered
            {
                [DebuggerNonUserCode]
                get
                {
                    if (System.Threading.Volatile.Read(ref initialized) < 1) { LanguagePrimitives.IntrinsicFunctions.FailInit(); } else { };
                    return iceGathered;
                }
            }

            FSharpAsync<Unit> WebRTC.IRTCPeerConnection.SetLocalDescription(Shared.RTC.RTCSessionDescription arg1)
            {
                if (System.Threading.Volatile.Read(ref initialized) < 1) { LanguagePrimitives.IntrinsicFunctions.FailInit(); } else { };
                // Deferred; SetLocalDescriptionAsync captures arg1 and runs on each run of the
                // result.
                return Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>(new WebRTCImplementation.SetLocalDescriptionAsync(this, arg1));
            }

            FSharpAsync<Unit> WebRTC.IRTCPeerConnection.SetRemoteDescription(Shared.RTC.RTCSessionDescription arg1)
            {
                if (System.Threading.Volatile.Read(ref initialized) < 1) { LanguagePrimitives.IntrinsicFunctions.FailInit(); } else { };
                // Deferred; SetRemoteDescriptionAsync captures arg1 and runs on each run of the
                // result.
                return Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>(new WebRTCImplementation.SetRemoteDescriptionAsync(this, arg1));
            }
        }
    }
}
