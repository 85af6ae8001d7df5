/*
 * Wraps three native WebRTC SDP operations (creating an offer, setting the local description and
 * setting the remote description) as F# async computations on an NDRTCPeerConnection. Each method
 * puts its work inside Delay, builds native callback delegates that forward to functions held in
 * mutable F# refs, and then uses FromContinuations to point those refs at the async's own success
 * and error continuations before making the native call. GCHandles keep the delegates reachable
 * while native code may call them, and the bind step that follows a successful callback frees
 * them. The refs start out holding placeholder functions that only write to the console, so a
 * callback that fires before the swap is logged rather than completing the async.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Shared.RTC;
using Unit = Microsoft.FSharp.Core.Unit;

namespace WelsaRen
{
    using static WebRTCImplementation.WebRTCNative;

    public static partial class WebRTCImplementation
    {
        /// <summary>
        /// Produces an RTCSessionDescription of type Offer whose SDP text is the string the native
        /// success callback points to.
        /// </summary>
        public static unsafe FSharpAsync<RTCSessionDescription> createOffer(this NDRTCPeerConnection self)
        {
            var builder = ExtraTopLevelOperators.DefaultAsyncBuilder;
            // Delay defers all setup until the async is started, so each run gets its own refs,
            // delegates and handles instead of sharing one set created when createOffer was
            // called.
            return builder.Delay(FuncConvert.FromFunc<Unit, FSharpAsync<RTCSessionDescription>>((unitVar) =>
            {
                // The native callbacks read these refs' contents at call time, so assigning new
                // contents inside FromContinuations later redirects them to the real
                // continuations.
                FSharpRef<FSharpFunc<RTCSessionDescription,Unit>> successRef = new FSharpRef<FSharpFunc<RTCSessionDescription, Unit>>(
                    FuncConvert.FromAction<RTCSessionDescription>(
                        (desc) =>
                            Console.WriteLine("Called before assigned")));
                FSharpRef<FSharpFunc<Exception, Unit>> errorRef = new FSharpRef<FSharpFunc<Exception, Unit>>(
                    FuncConvert.FromAction<Exception>(
                        (desc) => Console.WriteLine("Called error before assigned")));
                success_sdp successSdp = (desc) =>
                {
                    // PtrToStringAnsi copies the native ANSI string into a managed string when the
                    // callback runs, so the result does not depend on that native memory
                    // afterwards.
                    successRef.contents.Invoke(new RTCSessionDescription(Shared.RTC.RTCSdpType.Offer, Marshal.PtrToStringAnsi(desc)));
                };
                failure_sdp failureSdp = () =>
                {
                    // The native failure callback takes no arguments, so the error is a generic
                    // Exception with a fixed message and no native detail.
                    errorRef.contents.Invoke(new Exception("Something went wrong setting the local description"));
                };
                // Native code gets function pointers for these delegates, and those pointers stop
                // working if the delegates are collected; the normal GCHandles keep them reachable
                // until they are freed below.
                var successHandle = GCHandle.Alloc(successSdp);
                var failureHandle = GCHandle.Alloc(failureSdp);

                return builder.Bind(
                    FSharpAsync.FromContinuations<RTCSessionDescription>(
                        FuncConvert.FromAction<Tuple<FSharpFunc<RTCSessionDescription, Unit>, FSharpFunc<Exception, Unit>, FSharpFunc<OperationCanceledException, Unit>>>((innerTuple) =>
                        {
                            var innerSuccess = innerTuple.Item1;
                            var innerError = innerTuple.Item2;

                            // The refs must be swapped before the native call on the next line so
                            // that a callback raised during that call, even synchronously,
                            // completes this async and not the placeholders.
                            successRef.contents = innerSuccess;
                            errorRef.contents = innerError;

                            WebRTCNative.createOffer(self.pco, successSdp, failureSdp);
                        })),
                    FuncConvert.FromFunc<RTCSessionDescription, FSharpAsync<RTCSessionDescription>>((res) =>
                    {
                        // The KeepAlive calls keep the delegates and continuations reachable up to
                        // this point. This step runs after the success continuation has delivered
                        // the result, and then the handles are freed.
                        GC.KeepAlive(successSdp);
                        GC.KeepAlive(failureSdp);
                        GC.KeepAlive(successRef.contents);
                        GC.KeepAlive(errorRef.contents);
                        successHandle.Free();
                        failureHandle.Free();
                        return builder.Return(res);
                    }));
            }));
        }
        
        /// <summary>
        /// Sets the local description and completes with Unit; the native call gets a flag that is
        /// true only when the description type equals Offer, so any other type is passed as false,
        /// along with the raw SDP text.
        /// </summary>
        public static unsafe FSharpAsync<Unit> setLocalSdp(this NDRTCPeerConnection self,RTCSessionDescription arg1)
        {
            var builder = ExtraTopLevelOperators.DefaultAsyncBuilder;
            return builder.Delay(FuncConvert.FromFunc<Unit, FSharpAsync<Unit>>((unitVar) =>
            {
                FSharpRef<FSharpFunc<Unit,Unit>> successRef = new FSharpRef<FSharpFunc<Unit, Unit>>(
                    FuncConvert.FromAction<Unit>(
                        (desc) =>
                            Console.WriteLine("Called before assigned")));
                FSharpRef<FSharpFunc<Exception, Unit>> errorRef = new FSharpRef<FSharpFunc<Exception, Unit>>(
                    FuncConvert.FromAction<Exception>(
                        (desc) => Console.WriteLine("Called error before assigned")));
                success_set_sdp successSdp = () =>
                {
                    // F# represents the Unit value as null in .NET, so passing null completes the
                    // Unit-typed async.
                    successRef.contents.Invoke(null);
                };
                failure_set_sdp failureSdp = () =>
                {
                    errorRef.contents.Invoke(new Exception("Something went wrong setting the local description"));
                };
                var successHandle = GCHandle.Alloc(successSdp);
                var failureHandle = GCHandle.Alloc(failureSdp);

                return builder.Bind(
                    FSharpAsync.FromContinuations<Unit>(
                        FuncConvert.FromAction<Tuple<FSharpFunc<Unit, Unit>, FSharpFunc<Exception, Unit>, FSharpFunc<OperationCanceledException, Unit>>>((innerTuple) =>
                        {
                            var innerSuccess = innerTuple.Item1;
                            var innerError = innerTuple.Item2;

                            successRef.contents = innerSuccess;
                            errorRef.contents = innerError;

                            // Uses the same swap-then-call order as createOffer; the Equals check
                            // turns the SDP type into the single boolean the native function
                            // takes.
                            setLocalDescription(self.pco, arg1.Type.Equals(RTCSdpType.Offer), arg1.SDP, successSdp, failureSdp);
                        })),
                    FuncConvert.FromFunc<Unit, FSharpAsync<Unit>>((res) =>
                    {
                        GC.KeepAlive(successSdp);
                        GC.KeepAlive(failureSdp);
                        GC.KeepAlive(successRef.contents);
                        GC.KeepAlive(errorRef.contents);
                        successHandle.Free();
                        failureHandle.Free();
                        return builder.Return(res);
                    }));
            }));
        }
        
        /// <summary>
        /// Works the same way as setLocalSdp, but calls setRemoteDescription and gives its failure
        /// a message that names the remote description.
        /// </summary>
        public static unsafe FSharpAsync<Unit> setRemoteSdp(this NDRTCPeerConnection self,RTCSessionDescription arg1)
        {
            var builder = ExtraTopLevelOperators.DefaultAsyncBuilder;
            return builder.Delay(FuncConvert.FromFunc<Unit, FSharpAsync<Unit>>((unitVar) =>
            {
                FSharpRef<FSharpFunc<Unit,Unit>> successRef = new FSharpRef<FSharpFunc<Unit, Unit>>(
                    FuncConvert.FromAction<Unit>(
                        (desc) =>
                            Console.WriteLine("Called before assigned")));
                FSharpRef<FSharpFunc<Exception, Unit>> errorRef = new FSharpRef<FSharpFunc<Exception, Unit>>(
                    FuncConvert.FromAction<Exception>(
                        (desc) => Console.WriteLine("Called error before assigned")));
                success_set_sdp successSdp = () =>
                {
                    // As in setLocalSdp, null stands for the F# Unit value that completes the
                    // async.
                    successRef.contents.Invoke(null);
                };
                failure_set_sdp failureSdp = () =>
                {
                    errorRef.contents.Invoke(new Exception("Something went wrong setting the remote description"));
                };
                var successHandle = GCHandle.Alloc(successSdp);
                var failureHandle = GCHandle.Alloc(failureSdp);

                return builder.Bind(
                    FSharpAsync.FromContinuations<Unit>(
                        FuncConvert.FromAction<Tuple<FSharpFunc<Unit, Unit>, FSharpFunc<Exception, Unit>, FSharpFunc<OperationCanceledException, Unit>>>((innerTuple) =>
                        {
                            var innerSuccess = innerTuple.Item1;
                            var innerError = innerTuple.Item2;

                            successRef.contents = innerSuccess;
                            errorRef.contents = innerError;

                            // True is passed only for an Offer type; every other type, such as an
                            // answer, is sent as false with the SDP text.
                            setRemoteDescription(self.pco, arg1.Type.Equals(RTCSdpType.Offer), arg1.SDP, successSdp, failureSdp);
                        })),
                    FuncConvert.FromFunc<Unit, FSharpAsync<Unit>>((res) =>
                    {
                        GC.KeepAlive(successSdp);
                        GC.KeepAlive(failureSdp);
                        GC.KeepAlive(successRef.contents);
                        GC.KeepAlive(errorRef.contents);
                        // The handles are freed only after the success continuation has run,
                        // because native code may hold the delegates until then.
                        successHandle.Free();
                        failureHandle.Free();
                        return builder.Return(res);
                    }));
            }));
        }
    }
}
