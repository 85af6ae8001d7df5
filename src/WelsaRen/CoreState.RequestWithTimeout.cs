/*
 * Races an asynchronous command that yields a CoreMsg against a timer, so the caller's success
 * callback gets either the command's message or defaultCmd. RequestWithTimeout.Invoke creates two
 * cancellation sources and starts two asyncs. The first is the timer: WaitForTimeout sleeps, then
 * TimeoutElapsed runs. The second is the request: RunRequest, AwaitRunner and ResultReceived, with
 * errors caught by CatchRequestError and RequestFailed. The runner comes from RunOnNewThread,
 * which moves to a new thread and runs the command under FallbackOnError. The branches share
 * cancelTimeout and cancelRequest: the one that finishes first cancels the other's source, and the
 * other checks that source before calling success.
 */
using System;
using System.Threading;
using static WelsaRen.CoreTypes;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;

namespace WelsaRen {

    [CompilationMapping(SourceConstructFlags.Module)]
    public static partial class CoreState {

        /// <summary>
        /// runs the command, falling back to the default message on error.
        /// </summary>
        internal sealed class FallbackOnError : FSharpFunc<AsyncActivation<CoreMsg>, AsyncReturn> {
            /// <summary>
            /// Handed to HandleDefaultError when the command throws; computation is the already
            /// delayed command.
            /// </summary>
            public CoreMsg defaultCmd;
            public FSharpAsync<CoreMsg> computation;

            internal FallbackOnError(CoreMsg defaultCmd, FSharpAsync<CoreMsg> computation) {
                this.defaultCmd = defaultCmd;
                this.computation = computation;
            }

            /// <summary>
            /// TryWith runs computation in ctxt and passes any exception to the handler: a Some
            /// result supplies the async that produces the message instead, while None lets the
            /// exception go on.
            /// </summary>
            public override AsyncReturn Invoke(AsyncActivation<CoreMsg> ctxt) {
                return AsyncPrimitives.TryWith<CoreMsg>(ctxt, computation, new HandleDefaultError(defaultCmd));
            }
        }

        /// <summary>
        /// delays the command and guards it with the default message.
        /// </summary>
        internal sealed class RunWithFallback : FSharpFunc<Unit, FSharpAsync<CoreMsg>> {
            public FSharpAsync<CoreMsg> cmd;
            public CoreMsg defaultCmd;

            internal RunWithFallback(FSharpAsync<CoreMsg> cmd, CoreMsg defaultCmd) {
                this.cmd = cmd;
                this.defaultCmd = defaultCmd;
            }

            public override FSharpAsync<CoreMsg> Invoke(Unit unitVar) {
                // Delay calls deferCommand(cmd) only when this async runs, after the thread
                // switch, so exceptions raised while building the command also fall inside the
                // TryWith below.
                FSharpAsync<CoreMsg> delayed = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<CoreMsg>(deferCommand(cmd));
                return AsyncPrimitives.MakeAsync<CoreMsg>(new FallbackOnError(defaultCmd, delayed));
            }
        }

        /// <summary>
        /// continues with the command once the thread has been switched.
        /// </summary>
        internal sealed class BindAfterThreadSwitch : FSharpFunc<AsyncActivation<CoreMsg>, AsyncReturn> {
            public FSharpAsync<Unit> computation;
            public FSharpFunc<Unit, FSharpAsync<CoreMsg>> binder;

            internal BindAfterThreadSwitch(FSharpAsync<Unit> computation, FSharpFunc<Unit, FSharpAsync<CoreMsg>> binder) {
                this.computation = computation;
                this.binder = binder;
            }

            /// <summary>
            /// Bind awaits computation, here the thread switch, then calls binder with its unit
            /// result and continues with the async that binder returns.
            /// </summary>
            public override AsyncReturn Invoke(AsyncActivation<CoreMsg> ctxt) {
                return AsyncPrimitives.Bind<CoreMsg, Unit>(ctxt, computation, binder);
            }
        }

        /// <summary>
        /// runs the command on a new thread.
        /// </summary>
        internal sealed class RunOnNewThread : FSharpFunc<Unit, FSharpAsync<CoreMsg>> {
            public FSharpAsync<CoreMsg> cmd;
            public CoreMsg defaultCmd;

            internal RunOnNewThread(FSharpAsync<CoreMsg> cmd, CoreMsg defaultCmd) {
                this.cmd = cmd;
                this.defaultCmd = defaultCmd;
            }

            public override FSharpAsync<CoreMsg> Invoke(Unit unitVar) {
                // After SwitchToNewThread completes, the rest of this async, including the
                // command, runs on a freshly created thread rather than on the caller's thread or
                // a pool thread.
                FSharpAsync<Unit> switchThread = FSharpAsync.SwitchToNewThread();
                FSharpFunc<Unit, FSharpAsync<CoreMsg>> next = new RunWithFallback(cmd, defaultCmd);
                return AsyncPrimitives.MakeAsync<CoreMsg>(new BindAfterThreadSwitch(switchThread, next));
            }
        }

        /// <summary>
        /// the timeout elapsed: cancels the request and sends the default message.
        /// </summary>
        internal sealed class TimeoutElapsed : FSharpFunc<Unit, FSharpAsync<Unit>> {
            public CoreMsg defaultCmd;
            public FSharpFunc<CoreMsg, Unit> success;
            /// <summary>
            /// cancelTimeout is this branch's own source; cancelRequest belongs to the request
            /// branch, and cancelling it makes ResultReceived drop a result that arrives late.
            /// </summary>
            public CancellationTokenSource cancelTimeout;
            public CancellationTokenSource cancelRequest;

            internal TimeoutElapsed(CoreMsg defaultCmd, FSharpFunc<CoreMsg, Unit> success, CancellationTokenSource cancelTimeout, CancellationTokenSource cancelRequest) {
                this.defaultCmd = defaultCmd;
                this.success = success;
                this.cancelTimeout = cancelTimeout;
                this.cancelRequest = cancelRequest;
            }

            public override FSharpAsync<Unit> Invoke(Unit unitVar) {
                // Reached after the sleep ends; the check also covers a result that cancelled
                // cancelTimeout just as the sleep finished, in which case nothing is sent.
                if (!cancelTimeout.IsCancellationRequested) {
                    // Cancel comes before the success call, so that a ResultReceived check running
                    // afterwards sees the request as lost and skips its own delivery.
                    cancelRequest.Cancel();
                    success.Invoke(defaultCmd);
                }
                // Zero is an async completing with unit, which ends the timer branch whether or
                // not defaultCmd was sent.
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
            }
        }

        /// <summary>
        /// continues once the sleep is over.
        /// </summary>
        internal sealed class BindAfterSleep : FSharpFunc<AsyncActivation<Unit>, AsyncReturn> {
            public FSharpAsync<Unit> computation;
            public FSharpFunc<Unit, FSharpAsync<Unit>> binder;

            internal BindAfterSleep(FSharpAsync<Unit> computation, FSharpFunc<Unit, FSharpAsync<Unit>> binder) {
                this.computation = computation;
                this.binder = binder;
            }

            public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt) {
                return AsyncPrimitives.Bind<Unit, Unit>(ctxt, computation, binder);
            }
        }

        /// <summary>
        /// waits for the default timeout.
        /// </summary>
        internal sealed class WaitForTimeout : FSharpFunc<Unit, FSharpAsync<Unit>> {
            public CoreMsg defaultCmd;
            public FSharpFunc<CoreMsg, Unit> success;
            public CancellationTokenSource cancelTimeout;
            public CancellationTokenSource cancelRequest;

            internal WaitForTimeout(CoreMsg defaultCmd, FSharpFunc<CoreMsg, Unit> success, CancellationTokenSource cancelTimeout, CancellationTokenSource cancelRequest) {
                this.defaultCmd = defaultCmd;
                this.success = success;
                this.cancelTimeout = cancelTimeout;
                this.cancelRequest = cancelRequest;
            }

            public override FSharpAsync<Unit> Invoke(Unit unitVar) {
                // The timer async is started with cancelTimeout.Token, so cancelling that source
                // cuts this sleep short and the bind to TimeoutElapsed does not run.
                FSharpAsync<Unit> sleep = FSharpAsync.Sleep(DEFAULT_TIMEOUT);
                FSharpFunc<Unit, FSharpAsync<Unit>> next = new TimeoutElapsed(defaultCmd, success, cancelTimeout, cancelRequest);
                return AsyncPrimitives.MakeAsync<Unit>(new BindAfterSleep(sleep, next));
            }
        }

        /// <summary>
        /// the request answered: cancels the timeout and sends the result.
        /// </summary>
        internal sealed class ResultReceived : FSharpFunc<CoreMsg, FSharpAsync<Unit>> {
            public FSharpFunc<CoreMsg, Unit> success;
            public CancellationTokenSource cancelTimeout;
            public CancellationTokenSource cancelRequest;

            internal ResultReceived(FSharpFunc<CoreMsg, Unit> success, CancellationTokenSource cancelTimeout, CancellationTokenSource cancelRequest) {
                this.success = success;
                this.cancelTimeout = cancelTimeout;
                this.cancelRequest = cancelRequest;
            }

            public override FSharpAsync<Unit> Invoke(CoreMsg res) {
                // Mirrors TimeoutElapsed: res counts only if the timer has not already cancelled
                // cancelRequest; otherwise defaultCmd has been delivered and res is dropped.
                if (!cancelRequest.IsCancellationRequested) {
                    // Cancelling cancelTimeout first stops the pending sleep. For example, a
                    // command that answers before DEFAULT_TIMEOUT elapses has its message sent
                    // here, and the timer branch then ends without sending defaultCmd.
                    cancelTimeout.Cancel();
                    success.Invoke(res);
                }
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
            }
        }

        /// <summary>
        /// continues with the result of the runner.
        /// </summary>
        internal sealed class BindRunnerResult : FSharpFunc<AsyncActivation<Unit>, AsyncReturn> {
            public FSharpAsync<CoreMsg> runner;
            public FSharpFunc<CoreMsg, FSharpAsync<Unit>> binder;

            internal BindRunnerResult(FSharpAsync<CoreMsg> runner, FSharpFunc<CoreMsg, FSharpAsync<Unit>> binder) {
                this.runner = runner;
                this.binder = binder;
            }

            public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt) {
                // Bind awaits runner, which yields the command's message or whatever
                // FallbackOnError's handler produced, then hands that message to binder, which is
                // ResultReceived.
                return AsyncPrimitives.Bind<Unit, CoreMsg>(ctxt, runner, binder);
            }
        }

        /// <summary>
        /// awaits the runner and hands its result on.
        /// </summary>
        internal sealed class AwaitRunner : FSharpFunc<Unit, FSharpAsync<Unit>> {
            public FSharpFunc<CoreMsg, Unit> success;
            public CancellationTokenSource cancelTimeout;
            public CancellationTokenSource cancelRequest;
            public FSharpAsync<CoreMsg> runner;

            internal AwaitRunner(FSharpFunc<CoreMsg, Unit> success, CancellationTokenSource cancelTimeout, CancellationTokenSource cancelRequest, FSharpAsync<CoreMsg> runner) {
                this.success = success;
                this.cancelTimeout = cancelTimeout;
                this.cancelRequest = cancelRequest;
                this.runner = runner;
            }

            public override FSharpAsync<Unit> Invoke(Unit unitVar) {
                // Builds the continuation with the shared sources, so the result check and the
                // timer's check test each other's sources.
                FSharpFunc<CoreMsg, FSharpAsync<Unit>> onResult = new ResultReceived(success, cancelTimeout, cancelRequest);
                return AsyncPrimitives.MakeAsync<Unit>(new BindRunnerResult(runner, onResult));
            }
        }

        /// <summary>
        /// handles an error raised by the request.
        /// </summary>
        internal sealed class RequestFailed : FSharpFunc<Exception, FSharpOption<FSharpAsync<Unit>>> {
            /// <summary>
            /// The fields are passed unchanged to cmdExn together with the caught exception.
            /// </summary>
            public CoreMsg defaultCmd;
            public FSharpFunc<CoreMsg, Unit> success;
            public CancellationTokenSource cancelTimeout;
            public CancellationTokenSource cancelRequest;

            internal RequestFailed(CoreMsg defaultCmd, FSharpFunc<CoreMsg, Unit> success, CancellationTokenSource cancelTimeout, CancellationTokenSource cancelRequest) {
                this.defaultCmd = defaultCmd;
                this.success = success;
                this.cancelTimeout = cancelTimeout;
                this.cancelRequest = cancelRequest;
            }

            public override FSharpOption<FSharpAsync<Unit>> Invoke(Exception exn) {
                // The handler always returns Some, so every exception reaching it is treated as
                // handled and is passed to cmdExn along with both token sources.
                return FSharpOption<FSharpAsync<Unit>>.Some(cmdExn(defaultCmd, success, cancelTimeout, cancelRequest, exn));
            }
        }

        /// <summary>
        /// runs the request, catching its errors.
        /// </summary>
        internal sealed class CatchRequestError : FSharpFunc<AsyncActivation<Unit>, AsyncReturn> {
            public CoreMsg defaultCmd;
            public FSharpFunc<CoreMsg, Unit> success;
            public CancellationTokenSource cancelTimeout;
            public CancellationTokenSource cancelRequest;
            public FSharpAsync<Unit> computation;

            internal CatchRequestError(CoreMsg defaultCmd, FSharpFunc<CoreMsg, Unit> success, CancellationTokenSource cancelTimeout, CancellationTokenSource cancelRequest, FSharpAsync<Unit> computation) {
                this.defaultCmd = defaultCmd;
                this.success = success;
                this.cancelTimeout = cancelTimeout;
                this.cancelRequest = cancelRequest;
                this.computation = computation;
            }

            public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt) {
                // Errors raised anywhere in computation reach RequestFailed: from running runner
                // or from calling success inside ResultReceived.
                return AsyncPrimitives.TryWith<Unit>(ctxt, computation, new RequestFailed(defaultCmd, success, cancelTimeout, cancelRequest));
            }
        }

        /// <summary>
        /// runs the request and reports its result or its error.
        /// </summary>
        internal sealed class RunRequest : FSharpFunc<Unit, FSharpAsync<Unit>> {
            public CoreMsg defaultCmd;
            public FSharpFunc<CoreMsg, Unit> success;
            public CancellationTokenSource cancelTimeout;
            public CancellationTokenSource cancelRequest;
            public FSharpAsync<CoreMsg> runner;

            internal RunRequest(CoreMsg defaultCmd, FSharpFunc<CoreMsg, Unit> success, CancellationTokenSource cancelTimeout, CancellationTokenSource cancelRequest, FSharpAsync<CoreMsg> runner) {
                this.defaultCmd = defaultCmd;
                this.success = success;
                this.cancelTimeout = cancelTimeout;
                this.cancelRequest = cancelRequest;
                this.runner = runner;
            }

            public override FSharpAsync<Unit> Invoke(Unit unitVar) {
                // Delay defers building the bind on runner until the request async actually
                // starts, keeping that work inside the TryWith that CatchRequestError sets up.
                FSharpAsync<Unit> request = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>(new AwaitRunner(success, cancelTimeout, cancelRequest, runner));
                return AsyncPrimitives.MakeAsync<Unit>(new CatchRequestError(defaultCmd, success, cancelTimeout, cancelRequest, request));
            }
        }

        /// <summary>
        /// races the command against the timeout.
        /// </summary>
        internal sealed partial class RequestWithTimeout : FSharpFunc<Tuple<FSharpFunc<CoreMsg, Unit>, FSharpFunc<Exception, Unit>, FSharpFunc<OperationCanceledException, Unit>>, Unit> {
            public FSharpAsync<CoreMsg> cmd;
            public CoreMsg defaultCmd;
            internal RequestWithTimeout(FSharpAsync<CoreMsg> cmd, CoreMsg defaultCmd) {
                this.cmd = cmd;
                this.defaultCmd = defaultCmd;
            }

            public override Unit Invoke(Tuple<FSharpFunc<CoreMsg, Unit>, FSharpFunc<Exception, Unit>, FSharpFunc<OperationCanceledException, Unit>> tupledArg) {
                // success is the only callback the two branches deliver to; the message it gets is
                // the command's result or defaultCmd.
                FSharpFunc<CoreMsg, Unit> success = tupledArg.Item1;
                // New sources per call, so each Invoke runs its own independent race; these two
                // sources are the only state the branches share.
                CancellationTokenSource cancelTimeout = new CancellationTokenSource();
                CancellationTokenSource cancelRequest = new CancellationTokenSource();
                // runner is only a description at this point; it starts when AwaitRunner's bind
                // runs it inside the request branch.
                FSharpAsync<CoreMsg> runner = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<CoreMsg>(new RunOnNewThread(cmd, defaultCmd));
                FSharpAsync<Unit> timeout = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>(new WaitForTimeout(defaultCmd, success, cancelTimeout, cancelRequest));
                // The timer starts first, on cancelTimeout.Token, so ResultReceived can stop its
                // sleep by cancelling that source.
                FSharpAsync.Start(timeout, FSharpOption<CancellationToken>.Some(cancelTimeout.Token));
                // A null option is F#'s None, so the request runs under the default cancellation
                // token; cancelRequest is passed to its handlers rather than used as its token.
                FSharpAsync.Start(ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>(new RunRequest(defaultCmd, success, cancelTimeout, cancelRequest, runner)), null);
                // Async.Start returns at once, so Invoke returns the unit value null while both
                // branches keep running in the background.
                return null;
            }
        }
    }
}
