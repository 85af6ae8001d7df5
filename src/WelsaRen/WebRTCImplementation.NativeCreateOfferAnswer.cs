/*
 * Wraps the native peer connection's callback-based offer and answer creation as F# async
 * workflows that yield an RTCSessionDescription. When a workflow runs, it builds two native
 * callback delegates that forward to mutable success and error continuation slots. It pins both
 * delegates with GCHandles and enters FSharpAsync.FromContinuations, which puts the real
 * continuations into those slots before calling WebRTCNative. When the native side delivers a
 * description, the bound continuation keeps everything reachable up to that point, frees both
 * handles and returns the result. CreateOffer and CreateAnswer follow the same steps and differ
 * only in the native call, the SDP type and the failure message.
 */
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Shared.RTC;
using System;
using System.Runtime.InteropServices;

namespace WelsaRen
{
    public static partial class WebRTCImplementation
    {
        partial class NDRTCPeerConnection
        {
            /// <summary>
            /// Delay defers all setup until the async runs, so each run gets its own delegates,
            /// handles and continuation slots rather than sharing them with other runs.
            /// </summary>
            public unsafe FSharpAsync<RTCSessionDescription> CreateOffer() =>
                ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(
                    FSharpFunc<Unit, FSharpAsync<RTCSessionDescription>>.FromConverter(
                        _ =>
                        {
                            // This placeholder only logs. The lambdas below capture this variable
                            // rather than its current value, so once FromContinuations overwrites
                            // it they call the real continuation. The placeholder runs only if
                            // native code calls back before that assignment.
                            var success =
                                FSharpFunc<RTCSessionDescription, Unit>.FromConverter(
                                    sdp =>
                                    {
                                        Console.Out.WriteLine("Called before assigned");
                                        return null;
                                    }
                                );
                            // This is the same kind of placeholder for the failure path. It is
                            // replaced by the async's exception continuation, after which any
                            // exception passed to it fails the workflow.
                            var error =
                                FSharpFunc<Exception, Unit>.FromConverter(
                                    ex =>
                                    {
                                        Console.Out.WriteLine("Called error before assigned");
                                        return null;
                                    }
                                );

                            // Native success callback: a non-null pointer is read as an ANSI
                            // string and wrapped as an Offer description. A null pointer falls
                            // through to the error continuation, and so does any exception thrown
                            // inside the try while building or delivering the description.
                            WebRTCNative.success_sdp successSdp = sdp =>
                            {
                                if (sdp != IntPtr.Zero)
                                {
                                    try
                                    {
                                        success.Invoke(
                                            new RTCSessionDescription(
                                                RTCSdpType.Offer,
                                                Marshal.PtrToStringAnsi(sdp)
                                            )
                                        );
                                        // Returning here skips the error call below, so a
                                        // successful delivery reaches only the success
                                        // continuation.
                                        return;
                                    }
                                    catch (Exception)
                                    {
                                    }
                                }
                                error.Invoke(new Exception("Null or error marshalling"));
                            };

                            // The native failure callback takes no arguments, so it reports a
                            // fixed message through whatever error continuation is current.
                            WebRTCNative.failure_sdp failureSdp = () =>
                            {
                                error.Invoke(
                                    new Exception(
                                        "Something went creating the offer"
                                    )
                                );
                            };

                            // Normal GCHandles keep both delegates reachable while native code may
                            // still hold them, whether or not managed code still refers to them.
                            var successHandle = GCHandle.Alloc(successSdp);
                            var failureHandle = GCHandle.Alloc(failureSdp);

                            var waitForOffer =
                                FSharpAsync.FromContinuations<RTCSessionDescription>(
                                    FSharpFunc<
                                        Tuple<
                                            FSharpFunc<RTCSessionDescription, Unit>,
                                            FSharpFunc<Exception, Unit>,
                                            FSharpFunc<OperationCanceledException, Unit>
                                        >,
                                        Unit
                                    >.FromConverter(
                                        continuations =>
                                        {
                                            // The continuations must be stored before calling into
                                            // native code. If createOffer invoked a callback
                                            // synchronously and the order were reversed, the
                                            // logging placeholders would run and the async would
                                            // never complete.
                                            success = continuations.Item1;
                                            error = continuations.Item2;
                                            WebRTCNative.createOffer(this.pco, successSdp, failureSdp);
                                            return null;
                                        }
                                    )
                                );

                            return ExtraTopLevelOperators.DefaultAsyncBuilder.Bind(
                                waitForOffer,
                                FSharpFunc<RTCSessionDescription, FSharpAsync<RTCSessionDescription>>
                                    .FromConverter(
                                        (res) =>
                                        {
                                            // necessary since failureSdp needs to live between creation and execution
                                            GC.KeepAlive(successSdp);
                                            GC.KeepAlive(failureSdp);
                                            // The continuation slot variables are also referenced
                                            // here, so the values the native callbacks forward to
                                            // stay reachable until the result arrives.
                                            GC.KeepAlive(success);
                                            GC.KeepAlive(error);
                                            // Freeing the handles lets the delegates be collected,
                                            // so native code must not call them after this point.
                                            successHandle.Free();
                                            failureHandle.Free();
                                            // The delivered description becomes the async result
                                            // unchanged.
                                            return ExtraTopLevelOperators.DefaultAsyncBuilder.Return(res);
                                        }
                                    )
                            );
                        }
                    )
                );

            /// <summary>
            /// This method mirrors CreateOffer step for step. Only the native call, the Answer SDP
            /// type and the failure message differ, so a change to one usually belongs in both.
            /// </summary>
            public unsafe FSharpAsync<RTCSessionDescription> CreateAnswer() =>
                ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(
                    FSharpFunc<Unit, FSharpAsync<RTCSessionDescription>>.FromConverter(
                        _ =>
                        {
                            var success =
                                FSharpFunc<RTCSessionDescription, Unit>.FromConverter(
                                    sdp =>
                                    {
                                        Console.Out.WriteLine("Called before assigned");
                                        return null;
                                    }
                                );
                            var error =
                                FSharpFunc<Exception, Unit>.FromConverter(
                                    ex =>
                                    {
                                        Console.Out.WriteLine("Called error before assigned");
                                        return null;
                                    }
                                );

                            // Same null check and fall-through to the error continuation as in the
                            // offer path, here tagging the description as Answer.
                            WebRTCNative.success_sdp successSdp = sdp =>
                            {
                                if (sdp != IntPtr.Zero)
                                {
                                    try
                                    {
                                        success.Invoke(
                                            new RTCSessionDescription(
                                                RTCSdpType.Answer,
                                                Marshal.PtrToStringAnsi(sdp)
                                            )
                                        );
                                        return;
                                    }
                                    catch (Exception)
                                    {
                                    }
                                }
                                error.Invoke(new Exception("Null or error marshalling"));
                            };

                            // The native failure callback passes no details, so a fixed, generic
                            // message is reported through the current error continuation.
                            WebRTCNative.failure_sdp failureSdp = () =>
                            {
                                error.Invoke(
                                    new Exception(
                                        "Something went wrong"
                                    )
                                );
                            };

                            // These handles pin the delegates for the same reason as in
                            // CreateOffer and are released only in the bound continuation below.
                            var successHandle = GCHandle.Alloc(successSdp);
                            var failureHandle = GCHandle.Alloc(failureSdp);

                            var waitForAnswer =
                                FSharpAsync.FromContinuations<RTCSessionDescription>(
                                    FSharpFunc<
                                        Tuple<
                                            FSharpFunc<RTCSessionDescription, Unit>,
                                            FSharpFunc<Exception, Unit>,
                                            FSharpFunc<OperationCanceledException, Unit>
                                        >,
                                        Unit
                                    >.FromConverter(
                                        continuations =>
                                        {
                                            // The same ordering rule applies: the continuations
                                            // are installed before createAnswer gets a chance to
                                            // call back.
                                            success = continuations.Item1;
                                            error = continuations.Item2;
                                            WebRTCNative.createAnswer(this.pco, successSdp, failureSdp);
                                            return null;
                                        }
                                    )
                                );

                            // Once the answer is delivered, this step keeps the closures alive,
                            // frees both handles and returns the answer as the workflow's result.
                            return ExtraTopLevelOperators.DefaultAsyncBuilder.Bind(
                                waitForAnswer,
                                FSharpFunc<RTCSessionDescription, FSharpAsync<RTCSessionDescription>>
                                    .FromConverter(
                                        (res) =>
                                        {
                                            // necessary since failureSdp needs to live between creation and execution
                                            GC.KeepAlive(successSdp);
                                            GC.KeepAlive(failureSdp);
                                            GC.KeepAlive(success);
                                            GC.KeepAlive(error);
                                            successHandle.Free();
                                            failureHandle.Free();
                                            return ExtraTopLevelOperators.DefaultAsyncBuilder.Return(res);
                                        }
                                    )
                            );
                        }
                    )
                );
        }
    }
}
