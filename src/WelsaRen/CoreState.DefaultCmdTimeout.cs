/*
 * Races a command against a fixed timeout and hands one CoreMsg to a success continuation, falling
 * back to `defaultCmd` when the command is too slow. The classes are closure objects of an async
 * workflow. DefaultCmdRunnerBody moves to a new thread and runs `aCmd` inside a try/with.
 * RequestBody runs a `runner` async and passes its result to OnRequestFinished, while TimeoutBody
 * sleeps and then calls OnTimeoutElapsed. The two sides share two CancellationTokenSources: each
 * reports only if the other has not cancelled its source, and cancels the other's source before
 * reporting.
 */
using static WelsaRen.CoreTypes;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using System;
using System.Threading;



namespace WelsaRen {
  public static partial class CoreState {
    // Wraps the command in a try/with; the handler turns an exception into a message based on `defaultCmd`
    internal sealed partial class GuardWithDefaultCmd : FSharpFunc<AsyncActivation<CoreMsg>, AsyncReturn> {
      /// <summary>
      /// `ctxt` carries the caller's continuations. TryWith runs `computation` under them and sends
      /// any exception to the handler instead of straight to the exception continuation.
      /// </summary>
      public override AsyncReturn Invoke(AsyncActivation<CoreMsg> ctxt) {
        return AsyncPrimitives.TryWith<CoreMsg>(ctxt, computation, new DefaultCmdHandler(defaultCmd));
      }
    }

    // Runs the command, guarded against exceptions, once the work has moved to a new thread
    internal sealed class RunCommandAfterSwitch : FSharpFunc<Unit, FSharpAsync<CoreMsg>> {
      /// <summary>
      /// Message passed on to the guard so its handler can build a result from it when `aCmd`
      /// throws.
      /// </summary>
      public CoreMsg defaultCmd;
      /// <summary>
      /// The command itself; it is not started here, only wrapped after the thread switch.
      /// </summary>
      public FSharpAsync<CoreMsg> aCmd;

      internal RunCommandAfterSwitch(CoreMsg defaultCmd, FSharpAsync<CoreMsg> aCmd) {
        this.defaultCmd = defaultCmd;
        this.aCmd = aCmd;
      }

      /// <summary>
      /// Called with unit once SwitchToNewThread completes, so everything built here runs on the
      /// new thread.
      /// </summary>
      public override FSharpAsync<CoreMsg> Invoke(Unit _arg1) {
        // Delay postpones running `aCmd` until after the switch, so any exception it throws on
        // start lands inside GuardWithDefaultCmd's try/with.
        FSharpAsync<CoreMsg> guarded = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<CoreMsg>(deferCommand(aCmd));
        // MakeAsync turns the guard closure into an async that runs with whatever activation the
        // enclosing Bind supplies.
        return AsyncPrimitives.MakeAsync<CoreMsg>(new GuardWithDefaultCmd(defaultCmd, guarded));
      }
    }

    /// <summary>
    /// Sequences the thread switch before the command: Bind starts `computation` and, when it
    /// yields unit, calls `binder` to get the next async.
    /// </summary>
    internal sealed class BindSwitchToNewThread : FSharpFunc<AsyncActivation<CoreMsg>, AsyncReturn> {
      public FSharpAsync<Unit> computation;
      public FSharpFunc<Unit, FSharpAsync<CoreMsg>> binder;

      internal BindSwitchToNewThread(FSharpAsync<Unit> computation, FSharpFunc<Unit, FSharpAsync<CoreMsg>> binder) {
        this.computation = computation;
        this.binder = binder;
      }

      /// <summary>
      /// Result and exception flow back through `ctxt`, so the caller sees the command's CoreMsg,
      /// not the switch's unit.
      /// </summary>
      public override AsyncReturn Invoke(AsyncActivation<CoreMsg> ctxt) {
        return AsyncPrimitives.Bind<CoreMsg, Unit>(ctxt, computation, binder);
      }
    }

    // The runner: switch to a new thread, then run the command
    internal sealed class DefaultCmdRunnerBody : FSharpFunc<Unit, FSharpAsync<CoreMsg>> {
      /// <summary>
      /// Fallback message, forwarded unchanged to RunCommandAfterSwitch.
      /// </summary>
      public CoreMsg defaultCmd;
      public FSharpAsync<CoreMsg> aCmd;

      internal DefaultCmdRunnerBody(CoreMsg defaultCmd, FSharpAsync<CoreMsg> aCmd) {
        this.defaultCmd = defaultCmd;
        this.aCmd = aCmd;
      }

      /// <summary>
      /// Builds a fresh async on each call; nothing runs until that async is started and bound.
      /// </summary>
      public override FSharpAsync<CoreMsg> Invoke(Unit unitVar) {
        // SwitchToNewThread makes a dedicated thread and continues on it, so a long or blocking
        // `aCmd` does not hold the starting thread.
        FSharpAsync<Unit> switchThread = FSharpAsync.SwitchToNewThread();
        FSharpFunc<Unit, FSharpAsync<CoreMsg>> next = new RunCommandAfterSwitch(defaultCmd, aCmd);
        return AsyncPrimitives.MakeAsync<CoreMsg>(new BindSwitchToNewThread(switchThread, next));
      }
    }

    /// <summary>
    /// Continuation after the sleep; it decides whether the timeout wins the race with the request.
    /// </summary>
    internal sealed class OnTimeoutElapsed : FSharpFunc<Unit, FSharpAsync<Unit>> {
      public CoreMsg defaultCmd;
      public FSharpFunc<CoreMsg, Unit> success;
      public CancellationTokenSource cancelTimeout;
      public CancellationTokenSource cancelRequest;

      internal OnTimeoutElapsed(CoreMsg defaultCmd, FSharpFunc<CoreMsg, Unit> success, CancellationTokenSource cancelTimeout, CancellationTokenSource cancelRequest) {
        this.defaultCmd = defaultCmd;
        this.success = success;
        this.cancelTimeout = cancelTimeout;
        this.cancelRequest = cancelRequest;
      }

      /// <summary>
      /// Cancelling `cancelRequest` before calling `success` makes OnRequestFinished's check fail
      /// if the request completes afterwards. If the request already cancelled `cancelTimeout`,
      /// nothing is reported, and Zero simply completes with unit.
      /// </summary>
      public override FSharpAsync<Unit> Invoke(Unit _arg3) {
        // The timeout has elapsed
        if (!cancelTimeout.IsCancellationRequested) {
          // Cancel request
          cancelRequest.Cancel();

          // Run `success` with a timeout result
          success.Invoke(defaultCmd);
        }

        // Return no computation 
        return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
      }
    }

    /// <summary>
    /// Same bind pattern as BindSwitchToNewThread, typed for the unit-returning timeout chain.
    /// </summary>
    internal sealed class BindSleepUnit : FSharpFunc<AsyncActivation<Unit>, AsyncReturn> {
      public FSharpAsync<Unit> computation;
      public FSharpFunc<Unit, FSharpAsync<Unit>> binder;

      internal BindSleepUnit(FSharpAsync<Unit> computation, FSharpFunc<Unit, FSharpAsync<Unit>> binder) {
        this.computation = computation;
        this.binder = binder;
      }

      public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt) {
        return AsyncPrimitives.Bind<Unit, Unit>(ctxt, computation, binder);
      }
    }

    // The timeout: sleep, then report the default result unless the request finished first
    internal sealed class TimeoutBody : FSharpFunc<Unit, FSharpAsync<Unit>> {
      public CoreMsg defaultCmd;
      public FSharpFunc<CoreMsg, Unit> success;
      public CancellationTokenSource cancelTimeout;
      public CancellationTokenSource cancelRequest;

      internal TimeoutBody(CoreMsg defaultCmd, FSharpFunc<CoreMsg, Unit> success, CancellationTokenSource cancelTimeout, CancellationTokenSource cancelRequest) {
        this.defaultCmd = defaultCmd;
        this.success = success;
        this.cancelTimeout = cancelTimeout;
        this.cancelRequest = cancelRequest;
      }

      /// <summary>
      /// Each call builds a new sleep-then-check chain sharing the same two token sources.
      /// </summary>
      public override FSharpAsync<Unit> Invoke(Unit unitVar) {
        // 100000 milliseconds is 100 seconds. Even if the sleep runs to the end, OnTimeoutElapsed
        // still checks `cancelTimeout` before reporting.
        FSharpAsync<Unit> sleep = FSharpAsync.Sleep(100000);
        FSharpFunc<Unit, FSharpAsync<Unit>> next = new OnTimeoutElapsed(defaultCmd, success, cancelTimeout, cancelRequest);
        return AsyncPrimitives.MakeAsync<Unit>(new BindSleepUnit(sleep, next));
      }
    }

    /// <summary>
    /// Continuation that receives the runner's CoreMsg; it is the request side's counterpart of
    /// OnTimeoutElapsed.
    /// </summary>
    internal sealed class OnRequestFinished : FSharpFunc<CoreMsg, FSharpAsync<Unit>> {
      public FSharpFunc<CoreMsg, Unit> success;
      public CancellationTokenSource cancelTimeout;
      public CancellationTokenSource cancelRequest;

      internal OnRequestFinished(FSharpFunc<CoreMsg, Unit> success, CancellationTokenSource cancelTimeout, CancellationTokenSource cancelRequest) {
        this.success = success;
        this.cancelTimeout = cancelTimeout;
        this.cancelRequest = cancelRequest;
      }

      /// <summary>
      /// Mirrors OnTimeoutElapsed with the roles swapped: cancelling `cancelTimeout` first makes a
      /// later timeout check skip `defaultCmd`. If the timeout already cancelled `cancelRequest`,
      /// the result `res` is dropped.
      /// </summary>
      public override FSharpAsync<Unit> Invoke(CoreMsg res) {
        // The request has finished before the timeout 
        if (!cancelRequest.IsCancellationRequested) {
          // Cancel timeout
          cancelTimeout.Cancel();

          // Run `success` with the `runner` result
          success.Invoke(res);
        }

        // Return no computation 
        return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
      }
    }

    /// <summary>
    /// Binds `runner`'s CoreMsg result to `binder`, producing the request side's unit async.
    /// </summary>
    internal sealed class BindRunner : FSharpFunc<AsyncActivation<Unit>, AsyncReturn> {
      public FSharpAsync<CoreMsg> runner;
      public FSharpFunc<CoreMsg, FSharpAsync<Unit>> binder;

      internal BindRunner(FSharpAsync<CoreMsg> runner, FSharpFunc<CoreMsg, FSharpAsync<Unit>> binder) {
        this.runner = runner;
        this.binder = binder;
      }

      public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt) {
        return AsyncPrimitives.Bind<Unit, CoreMsg>(ctxt, runner, binder);
      }
    }

    /// <summary>
    /// Body of the request's try block, built lazily through Delay so that building the bind
    /// happens inside the try/with.
    /// </summary>
    internal sealed class RequestTryBody : FSharpFunc<Unit, FSharpAsync<Unit>> {
      public FSharpFunc<CoreMsg, Unit> success;
      public CancellationTokenSource cancelTimeout;
      public CancellationTokenSource cancelRequest;
      public FSharpAsync<CoreMsg> runner;

      internal RequestTryBody(FSharpFunc<CoreMsg, Unit> success, CancellationTokenSource cancelTimeout, CancellationTokenSource cancelRequest, FSharpAsync<CoreMsg> runner) {
        this.success = success;
        this.cancelTimeout = cancelTimeout;
        this.cancelRequest = cancelRequest;
        this.runner = runner;
      }

      /// <summary>
      /// Any exception raised by `runner` or by `success` inside OnRequestFinished propagates to
      /// RequestExceptionHandler.
      /// </summary>
      public override FSharpAsync<Unit> Invoke(Unit unitVar) {
        FSharpFunc<CoreMsg, FSharpAsync<Unit>> onFinished = new OnRequestFinished(success, cancelTimeout, cancelRequest);
        return AsyncPrimitives.MakeAsync<Unit>(new BindRunner(runner, onFinished));
      }
    }

    /// <summary>
    /// The request side's `with` branch; it carries the same tokens so the exception path can take
    /// part in the same race.
    /// </summary>
    internal sealed class RequestExceptionHandler : FSharpFunc<Exception, FSharpOption<FSharpAsync<Unit>>> {
      public CoreMsg defaultCmd;
      public FSharpFunc<CoreMsg, Unit> success;
      public CancellationTokenSource cancelTimeout;
      public CancellationTokenSource cancelRequest;

      internal RequestExceptionHandler(CoreMsg defaultCmd, FSharpFunc<CoreMsg, Unit> success, CancellationTokenSource cancelTimeout, CancellationTokenSource cancelRequest) {
        this.defaultCmd = defaultCmd;
        this.success = success;
        this.cancelTimeout = cancelTimeout;
        this.cancelRequest = cancelRequest;
      }

      public override FSharpOption<FSharpAsync<Unit>> Invoke(Exception exn) {
        // Every exception is handled (the option is always Some), so the try/with never rethrows.
        // What gets reported is decided by `cmdExn`, which receives the same tokens and `defaultCmd`.
        return FSharpOption<FSharpAsync<Unit>>.Some(cmdExn(defaultCmd, success, cancelTimeout, cancelRequest, exn));
      }
    }

    /// <summary>
    /// Wraps the delayed request body with RequestExceptionHandler as its handler.
    /// </summary>
    internal sealed class RequestTryWith : FSharpFunc<AsyncActivation<Unit>, AsyncReturn> {
      public CoreMsg defaultCmd;
      public FSharpFunc<CoreMsg, Unit> success;
      public CancellationTokenSource cancelTimeout;
      public CancellationTokenSource cancelRequest;
      public FSharpAsync<Unit> computation;

      internal RequestTryWith(CoreMsg defaultCmd, FSharpFunc<CoreMsg, Unit> success, CancellationTokenSource cancelTimeout, CancellationTokenSource cancelRequest, FSharpAsync<Unit> computation) {
        this.defaultCmd = defaultCmd;
        this.success = success;
        this.cancelTimeout = cancelTimeout;
        this.cancelRequest = cancelRequest;
        this.computation = computation;
      }

      /// <summary>
      /// Because the handler always returns Some, this TryWith ends through the handler's async
      /// rather than the exception continuation.
      /// </summary>
      public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt) {
        return AsyncPrimitives.TryWith<Unit>(ctxt, computation, new RequestExceptionHandler(defaultCmd, success, cancelTimeout, cancelRequest));
      }
    }

    // The request: run the runner and report its result, handling any exception
    internal sealed class RequestBody : FSharpFunc<Unit, FSharpAsync<Unit>> {
      /// <summary>
      /// Forwarded only to the exception path; the normal path reports the runner's own result.
      /// </summary>
      public CoreMsg defaultCmd;
      public FSharpFunc<CoreMsg, Unit> success;
      public CancellationTokenSource cancelTimeout;
      public CancellationTokenSource cancelRequest;
      /// <summary>
      /// Async producing the command's CoreMsg; its exceptions are handled by RequestTryWith.
      /// </summary>
      public FSharpAsync<CoreMsg> runner;

      internal RequestBody(CoreMsg defaultCmd, FSharpFunc<CoreMsg, Unit> success, CancellationTokenSource cancelTimeout, CancellationTokenSource cancelRequest, FSharpAsync<CoreMsg> runner) {
        this.defaultCmd = defaultCmd;
        this.success = success;
        this.cancelTimeout = cancelTimeout;
        this.cancelRequest = cancelRequest;
        this.runner = runner;
      }

      /// <summary>
      /// Delay before the try/with: without it, an exception thrown while building the body would
      /// escape the handler.
      /// </summary>
      public override FSharpAsync<Unit> Invoke(Unit unitVar) {
        FSharpAsync<Unit> body = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>(new RequestTryBody(success, cancelTimeout, cancelRequest, runner));
        return AsyncPrimitives.MakeAsync<Unit>(new RequestTryWith(defaultCmd, success, cancelTimeout, cancelRequest, body));
      }
    }

    // Receives the continuations (success, exception, cancellation) of the timed command
    internal sealed partial class TimedDefaultCommand : FSharpFunc<Tuple<FSharpFunc<CoreMsg, Unit>, FSharpFunc<Exception, Unit>, FSharpFunc<OperationCanceledException, Unit>>, Unit> {
      /// <summary>
      /// Fallback result used by both the timeout path and the exception paths.
      /// </summary>
      public CoreMsg defaultCmd;
      /// <summary>
      /// Command whose result is reported when it finishes before the timeout.
      /// </summary>
      public FSharpAsync<CoreMsg> aCmd;

      internal TimedDefaultCommand(CoreMsg defaultCmd, FSharpAsync<CoreMsg> aCmd) {
        this.defaultCmd = defaultCmd;
        this.aCmd = aCmd;
      }
    }
  }
}
