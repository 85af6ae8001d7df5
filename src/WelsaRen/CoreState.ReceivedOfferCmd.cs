/*
 * Runs an asynchronous command against a timeout, built from hand-written F# async closures.
 * CmdContinuations takes the success continuation, creates two cancellation sources and starts two
 * independent computations. The first is a timer that sleeps for DEFAULT_TIMEOUT and then hands
 * over to TimeoutElapsed. The second is a guarded runner that awaits the command built by
 * RunAnswerOnNewThread and passes its result to success, first cancelling the timer, unless
 * cancelRequest is already cancelled; any exception goes to cmdExn with the default command. The
 * remaining closures apply a peer's remote description after logging, and bind unit-returning
 * computations.
 */
using System;
using System.Threading;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using static Microsoft.FSharp.Core.ExtraTopLevelOperators;

namespace WelsaRen
{
    public static partial class CoreState
    {
        internal sealed partial class TimerBind : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
        {
            /// <summary>
            /// Stores the sleep and its continuation only; nothing runs until Invoke sequences them
            /// inside an async.
            /// </summary>
            internal TimerBind(FSharpAsync<Unit> computation, FSharpFunc<Unit, FSharpAsync<Unit>> binder)
            {
                this.computation = computation;
                this.binder = binder;
            }

            public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt)
            {
                // Bind runs computation first and calls binder with its unit result only if it
                // completes, so a sleep cancelled through cancelTimeout never reaches binder.
                return AsyncPrimitives.Bind<Unit, Unit>(ctxt, computation, binder);
            }
            public FSharpAsync<Unit> computation;
            public FSharpFunc<Unit, FSharpAsync<Unit>> binder;
        }

        /// <summary>
        /// Delayed body of the timer computation; it builds a fresh sleep on each invocation, so
        /// the timeout starts counting when the async starts, not when this closure is created.
        /// </summary>
        internal sealed class TimerBody : FSharpFunc<Unit, FSharpAsync<Unit>>
        {
            public CoreTypes.CoreMsg defaultCmd;
            public FSharpFunc<CoreTypes.CoreMsg, Unit> success;
            /// <summary>
            /// The timer is started under this source's token in CmdContinuations, and
            /// ResultHandler cancels it to stop the sleep.
            /// </summary>
            public CancellationTokenSource cancelTimeout;
            /// <summary>
            /// Shared with ResultHandler, which discards the command's result when this source is
            /// already cancelled.
            /// </summary>
            public CancellationTokenSource cancelRequest;

            internal TimerBody(CoreTypes.CoreMsg defaultCmd, FSharpFunc<CoreTypes.CoreMsg, Unit> success, CancellationTokenSource cancelTimeout, CancellationTokenSource cancelRequest)
            {
                this.defaultCmd = defaultCmd;
                this.success = success;
                this.cancelTimeout = cancelTimeout;
                this.cancelRequest = cancelRequest;
            }

            public override FSharpAsync<Unit> Invoke(Unit unitVar)
            {
                // The sleep observes the token the timer was started with, so cancelling
                // cancelTimeout ends it early and skips the continuation below.
                var sleep = FSharpAsync.Sleep(DEFAULT_TIMEOUT);
                // Continuation for a sleep that finishes without cancellation; it gets the same
                // default command, callback and both sources as the runner side.
                var onTimeout = new TimeoutElapsed(defaultCmd, success, cancelTimeout, cancelRequest);
                return AsyncPrimitives.MakeAsync<Unit>(new TimerBind(sleep, onTimeout));
            }
        }

        /// <summary>
        /// Binder that receives the command's result; the state of cancelRequest decides whether
        /// that result is still delivered.
        /// </summary>
        internal sealed class ResultHandler : FSharpFunc<CoreTypes.CoreMsg, FSharpAsync<Unit>>
        {
            public FSharpFunc<CoreTypes.CoreMsg, Unit> success;
            public CancellationTokenSource cancelTimeout;
            public CancellationTokenSource cancelRequest;

            internal ResultHandler(FSharpFunc<CoreTypes.CoreMsg, Unit> success, CancellationTokenSource cancelTimeout, CancellationTokenSource cancelRequest)
            {
                this.success = success;
                this.cancelTimeout = cancelTimeout;
                this.cancelRequest = cancelRequest;
            }

            public override FSharpAsync<Unit> Invoke(CoreTypes.CoreMsg res)
            {
                // When cancelRequest is already cancelled, the result is discarded: success is not
                // called and cancelTimeout is left untouched.
                if (cancelRequest.IsCancellationRequested)
                {
                    // Should have been cancelled. Some race condition?
                }
                else
                {
                    // The timer is cancelled before success runs, so once a result is delivered
                    // the sleep stops and its continuation is not reached.
                    cancelTimeout.Cancel();
                    // Hands the command's result to the success continuation that CmdContinuations
                    // took from its handler tuple.
                    success.Invoke(res);
                    return DefaultAsyncBuilder.Zero();
                }

                return DefaultAsyncBuilder.Zero();
            }
        }

        /// <summary>
        /// Sequences the command with ResultHandler; the binder only sees a value if the runner
        /// completes without throwing or being cancelled.
        /// </summary>
        internal sealed class RunnerBind : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
        {
            public FSharpAsync<CoreTypes.CoreMsg> runner;
            public FSharpFunc<CoreTypes.CoreMsg, FSharpAsync<Unit>> binder;

            internal RunnerBind(FSharpAsync<CoreTypes.CoreMsg> runner, FSharpFunc<CoreTypes.CoreMsg, FSharpAsync<Unit>> binder)
            {
                this.runner = runner;
                this.binder = binder;
            }

            public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt)
            {
                return AsyncPrimitives.Bind<Unit, CoreTypes.CoreMsg>(ctxt, runner, binder);
            }
        }

        /// <summary>
        /// Delayed so that a fresh ResultHandler and bind are created each time the guarded runner
        /// starts.
        /// </summary>
        internal sealed class RunnerBody : FSharpFunc<Unit, FSharpAsync<Unit>>
        {
            public FSharpFunc<CoreTypes.CoreMsg, Unit> success;
            public CancellationTokenSource cancelTimeout;
            public CancellationTokenSource cancelRequest;
            public FSharpAsync<CoreTypes.CoreMsg> runner;

            internal RunnerBody(FSharpFunc<CoreTypes.CoreMsg, Unit> success, CancellationTokenSource cancelTimeout, CancellationTokenSource cancelRequest, FSharpAsync<CoreTypes.CoreMsg> runner)
            {
                this.success = success;
                this.cancelTimeout = cancelTimeout;
                this.cancelRequest = cancelRequest;
                this.runner = runner;
            }

            public override FSharpAsync<Unit> Invoke(Unit unitVar)
            {
                var onResult = new ResultHandler(success, cancelTimeout, cancelRequest);
                return AsyncPrimitives.MakeAsync<Unit>(new RunnerBind(runner, onResult));
            }
        }

        /// <summary>
        /// Always returns Some, so TryWith treats every exception as handled and continues with the
        /// computation built by cmdExn instead of propagating the failure.
        /// </summary>
        internal sealed class ExceptionHandler : FSharpFunc<Exception, FSharpOption<FSharpAsync<Unit>>>
        {
            public CoreTypes.CoreMsg defaultCmd;
            public FSharpFunc<CoreTypes.CoreMsg, Unit> success;
            public CancellationTokenSource cancelTimeout;
            public CancellationTokenSource cancelRequest;

            internal ExceptionHandler(CoreTypes.CoreMsg defaultCmd, FSharpFunc<CoreTypes.CoreMsg, Unit> success, CancellationTokenSource cancelTimeout, CancellationTokenSource cancelRequest)
            {
                this.defaultCmd = defaultCmd;
                this.success = success;
                this.cancelTimeout = cancelTimeout;
                this.cancelRequest = cancelRequest;
            }

            public override FSharpOption<FSharpAsync<Unit>> Invoke(Exception exn)
            {
                return FSharpOption<FSharpAsync<Unit>>.Some(cmdExn(defaultCmd, success, cancelTimeout, cancelRequest, exn));
            }
        }

        /// <summary>
        /// Wraps the runner body in a try-with, so a throw from the command or from the success
        /// call inside ResultHandler reaches ExceptionHandler.
        /// </summary>
        internal sealed class RunnerTryWith : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
        {
            public CoreTypes.CoreMsg defaultCmd;
            public FSharpFunc<CoreTypes.CoreMsg, Unit> success;
            public CancellationTokenSource cancelTimeout;
            public CancellationTokenSource cancelRequest;
            public FSharpAsync<Unit> computation;

            internal RunnerTryWith(CoreTypes.CoreMsg defaultCmd, FSharpFunc<CoreTypes.CoreMsg, Unit> success, CancellationTokenSource cancelTimeout, CancellationTokenSource cancelRequest, FSharpAsync<Unit> computation)
            {
                this.defaultCmd = defaultCmd;
                this.success = success;
                this.cancelTimeout = cancelTimeout;
                this.cancelRequest = cancelRequest;
                this.computation = computation;
            }

            public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt)
            {
                var handler = new ExceptionHandler(defaultCmd, success, cancelTimeout, cancelRequest);
                return AsyncPrimitives.TryWith<Unit>(ctxt, computation, handler);
            }
        }

        /// <summary>
        /// Delayed body of the second computation started by CmdContinuations; it combines
        /// RunnerBody and RunnerTryWith into one guarded async.
        /// </summary>
        internal sealed class GuardedRunnerBody : FSharpFunc<Unit, FSharpAsync<Unit>>
        {
            public CoreTypes.CoreMsg defaultCmd;
            public FSharpFunc<CoreTypes.CoreMsg, Unit> success;
            public CancellationTokenSource cancelTimeout;
            public CancellationTokenSource cancelRequest;
            public FSharpAsync<CoreTypes.CoreMsg> runner;

            internal GuardedRunnerBody(CoreTypes.CoreMsg defaultCmd, FSharpFunc<CoreTypes.CoreMsg, Unit> success, CancellationTokenSource cancelTimeout, CancellationTokenSource cancelRequest, FSharpAsync<CoreTypes.CoreMsg> runner)
            {
                this.defaultCmd = defaultCmd;
                this.success = success;
                this.cancelTimeout = cancelTimeout;
                this.cancelRequest = cancelRequest;
                this.runner = runner;
            }

            public override FSharpAsync<Unit> Invoke(Unit unitVar)
            {
                // Delay means RunnerBody only runs when the try-with executes it, so errors raised
                // while building or running the bind fall inside the guarded region.
                var body = DefaultAsyncBuilder.Delay<Unit>(new RunnerBody(success, cancelTimeout, cancelRequest, runner));
                return AsyncPrimitives.MakeAsync<Unit>(new RunnerTryWith(defaultCmd, success, cancelTimeout, cancelRequest, body));
            }
        }

        /// <summary>
        /// Takes a tuple of success, exception and cancellation continuations; only the success one
        /// is used, and both the timer and the runner paths receive it.
        /// </summary>
        internal sealed class CmdContinuations : FSharpFunc<Tuple<FSharpFunc<CoreTypes.CoreMsg, Unit>, FSharpFunc<Exception, Unit>, FSharpFunc<OperationCanceledException, Unit>>, Unit>
        {
            public CoreTypes.CoreMsg defaultCmd;
            public FSharpAsync<CoreTypes.CoreMsg> aCmd;

            internal CmdContinuations(CoreTypes.CoreMsg defaultCmd, FSharpAsync<CoreTypes.CoreMsg> aCmd)
            {
                this.defaultCmd = defaultCmd;
                this.aCmd = aCmd;
            }

            public override Unit Invoke(Tuple<FSharpFunc<CoreTypes.CoreMsg, Unit>, FSharpFunc<Exception, Unit>, FSharpFunc<OperationCanceledException, Unit>> handlers)
            {
                // Try to run within the timeout or else the default
                var success = handlers.Item1;
                // Two separate sources: cancelTimeout stops the timer and cancelRequest is read by
                // ResultHandler; every closure receives both, so each path can see the other's
                // state.
                var cancelTimeout = new CancellationTokenSource();
                var cancelRequest = new CancellationTokenSource();

                // The command is wrapped together with the default command and is not started
                // until the guarded runner executes it.
                var runner = DefaultAsyncBuilder.Delay<CoreTypes.CoreMsg>(new RunAnswerOnNewThread(defaultCmd, aCmd));
                var timer = DefaultAsyncBuilder.Delay<Unit>(new TimerBody(defaultCmd, success, cancelTimeout, cancelRequest));

                // Only the timer runs under cancelTimeout's token; cancelling that source is how a
                // delivered result stops the timeout path.
                FSharpAsync.Start(timer, FSharpOption<CancellationToken>.Some(cancelTimeout.Token));
                // The runner is started with the default token, so neither source can cancel the
                // command itself; whether its result is used depends on cancelRequest.
                FSharpAsync.Start(DefaultAsyncBuilder.Delay<Unit>(new GuardedRunnerBody(defaultCmd, success, cancelTimeout, cancelRequest, runner)), null);
                // Null is the Unit value; success is reached later from the two started
                // computations, not before this returns.
                return null;
            }
        }

        /// <summary>
        /// Stateless async body that completes at once with the unit value, so a single shared
        /// instance ends bind chains.
        /// </summary>
        internal sealed class ReturnUnit : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
        {
            internal static readonly ReturnUnit Instance = new ReturnUnit();

            internal ReturnUnit()
            {
            }

            public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt)
            {
                // Unit is represented as null, so this reports immediate success with no value.
                return AsyncActivation<Unit>.Success(ctxt, null);
            }
        }

        /// <summary>
        /// Binder that ignores its input and returns an async that is already complete; shared as a
        /// singleton because it holds no state.
        /// </summary>
        internal sealed class ContinueWithUnit : FSharpFunc<Unit, FSharpAsync<Unit>>
        {
            internal static readonly ContinueWithUnit Instance = new ContinueWithUnit();

            internal ContinueWithUnit()
            {
            }

            public override FSharpAsync<Unit> Invoke(Unit _)
            {
                return AsyncPrimitives.MakeAsync<Unit>(ReturnUnit.Instance);
            }
        }

        /// <summary>
        /// Sequences applying the remote description with the unit continuation, so the outer async
        /// waits for that step.
        /// </summary>
        internal sealed class RemoteDescriptionBind : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
        {
            public FSharpAsync<Unit> computation;
            public FSharpFunc<Unit, FSharpAsync<Unit>> binder;

            internal RemoteDescriptionBind(FSharpAsync<Unit> computation, FSharpFunc<Unit, FSharpAsync<Unit>> binder)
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
        /// Body run inside an async: it logs, then applies the stored description to the peer's
        /// connection.
        /// </summary>
        internal sealed class IceGatheredBody : FSharpFunc<Unit, FSharpAsync<Unit>>
        {
            public Shared.RTC.RTCSessionDescription description;
            public CoreTypes.Peer peer;

            internal IceGatheredBody(Shared.RTC.RTCSessionDescription description, CoreTypes.Peer peer)
            {
                this.description = description;
                this.peer = peer;
            }

            public override FSharpAsync<Unit> Invoke(Unit _)
            {
                Console.WriteLine("Ice gathered verified");
                // SetRemoteDescription returns an async, and binding it to ContinueWithUnit makes
                // this body complete only after that async finishes; a failure there propagates to
                // whoever runs this body.
                var setRemote = peer.connection.SetRemoteDescription(description);
                return AsyncPrimitives.MakeAsync<Unit>(new RemoteDescriptionBind(setRemote, ContinueWithUnit.Instance));
            }
        }

        internal sealed partial class UnitBind : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
        {
            public FSharpAsync<Unit> computation;
            public FSharpFunc<Unit, FSharpAsync<Unit>> binder;
            /// <summary>
            /// General unit-to-unit bind with the same shape as TimerBind and
            /// RemoteDescriptionBind; here the type arguments to Bind are inferred rather than
            /// written out.
            /// </summary>
            internal UnitBind(FSharpAsync<Unit> computation, FSharpFunc<Unit, FSharpAsync<Unit>> binder)
            {
                this.computation = computation;
                this.binder = binder;
            }

            public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt)
            {
                return AsyncPrimitives.Bind(ctxt, computation, binder);
            }
        }
    }
}
