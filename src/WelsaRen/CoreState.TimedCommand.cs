/*
 * Runs an asynchronous command under an optional millisecond deadline and hands its outcome to a
 * success callback. TimedCommandStart starts the command on a new thread and, when timeout is
 * positive, also starts a separate sleeping timer. The two paths share two CancellationTokenSource
 * objects: whichever path finishes first cancels the other's source, and the later path checks
 * that source and returns without calling success. A normal result is reported as is, while a
 * timeout or a caught error reports defaultCmd instead. RetryAfterWait separately builds a step
 * that sleeps for a delay computed from the attempt number and then runs the retry command.
 */
using System;
using System.Diagnostics;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Core.CompilerServices;
using Microsoft.FSharp.Reflection;

namespace WelsaRen
{
  public static partial class CoreState
  {
    /// <summary>
    /// Closure that runs aCmd guarded by a handler built from defaultCmd; RunOnNewThreadWithDefault
    /// uses it as the binder that runs after the thread switch.
    /// </summary>
    [Serializable]
    internal sealed class RunWithDefault<a> : FSharpFunc<Unit, FSharpAsync<a>>
    {
      public a defaultCmd;

      public FSharpAsync<a> aCmd;

      [DebuggerNonUserCode]
      internal RunWithDefault(a defaultCmd, FSharpAsync<a> aCmd)
      {
        this.defaultCmd = defaultCmd;
        this.aCmd = aCmd;
      }

      /// <summary>
      /// Runs the command and, if it throws, yields defaultCmd instead; since CommandFailed is then never
      /// reached for command errors, an error and a timeout both end up reporting the default.
      /// </summary>
      public override FSharpAsync<a> Invoke(Unit _arg1)
      {
        // Wrapping in Delay defers building the inner computation until the try-with below runs
        // it, so anything thrown while building it falls under that handler.
        FSharpAsync<a> fSharpAsync = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<a>(new ReturnCommand<a>(aCmd));
        FSharpFunc<Exception, FSharpAsync<a>> fSharpFunc = new AnswerDefaultOnError<a>(defaultCmd);
        return AsyncPrimitives.MakeAsync(new TryWithDefaultHandler<a>(fSharpAsync, fSharpFunc));
      }
    }

    /// <summary>
    /// Sequences computation and then binder within one activation; here it makes RunWithDefault
    /// wait until the thread switch has completed.
    /// </summary>
    [Serializable]
    internal sealed class BindAfterNewThread<a> : FSharpFunc<AsyncActivation<a>, AsyncReturn>
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpAsync<Unit> computation;

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<Unit, FSharpAsync<a>> binder;

      [DebuggerNonUserCode]
      internal BindAfterNewThread(FSharpAsync<Unit> computation, FSharpFunc<Unit, FSharpAsync<a>> binder)
      {
        this.computation = computation;
        this.binder = binder;
      }

      public override AsyncReturn Invoke(AsyncActivation<a> ctxt)
      {
        return AsyncPrimitives.Bind(ctxt, computation, binder);
      }
    }

    /// <summary>
    /// Moves the guarded command onto a freshly created thread before running it, so a command that
    /// blocks does not tie up the thread that started the workflow.
    /// </summary>
    [Serializable]
    internal sealed class RunOnNewThreadWithDefault<a> : FSharpFunc<Unit, FSharpAsync<a>>
    {
      public a defaultCmd;

      public FSharpAsync<a> aCmd;

      [DebuggerNonUserCode]
      internal RunOnNewThreadWithDefault(a defaultCmd, FSharpAsync<a> aCmd)
      {
        this.defaultCmd = defaultCmd;
        this.aCmd = aCmd;
      }

      public override FSharpAsync<a> Invoke(Unit unitVar)
      {
        // The switch must complete before binder runs; in the other order the command would run on
        // whatever thread started the workflow.
        FSharpAsync<Unit> computation = FSharpAsync.SwitchToNewThread();
        FSharpFunc<Unit, FSharpAsync<a>> binder = new RunWithDefault<a>(defaultCmd, aCmd);
        return AsyncPrimitives.MakeAsync(new BindAfterNewThread<a>(computation, binder));
      }
    }

    /// <summary>
    /// Runs when the timer's sleep ends. A cancelled cancelTimeout means the command path already
    /// reported, so this does nothing; otherwise it claims the outcome by cancelling cancelRequest
    /// and then reports defaultCmd.
    /// </summary>
    [Serializable]
    internal sealed class TimeoutReached<a> : FSharpFunc<Unit, FSharpAsync<Unit>>
    {
      public a defaultCmd;

      public FSharpFunc<a, Unit> success;

      public System.Threading.CancellationTokenSource cancelTimeout;

      public System.Threading.CancellationTokenSource cancelRequest;

      [DebuggerNonUserCode]
      internal TimeoutReached(a defaultCmd, FSharpFunc<a, Unit> success, System.Threading.CancellationTokenSource cancelTimeout, System.Threading.CancellationTokenSource cancelRequest)
      {
        this.defaultCmd = defaultCmd;
        this.success = success;
        this.cancelTimeout = cancelTimeout;
        this.cancelRequest = cancelRequest;
      }

      public override FSharpAsync<Unit> Invoke(Unit _arg3)
      {
        // The sleep may already have ended by the time CommandFinished cancels cancelTimeout, so
        // the token alone cannot stop this step; this flag check is what makes the timer back off.
        if (cancelTimeout.IsCancellationRequested)
        {
          return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
        }
        else
        {
          // cancelRequest is cancelled before success is called, so a later CommandFinished or
          // CommandFailed sees it and drops its outcome. Example: with timeout 500 and a command
          // taking 800 ms, this reports defaultCmd at 500 ms, and at 800 ms CommandFinished
          // returns without calling success.
          cancelRequest.Cancel();
          success.Invoke(defaultCmd);
          return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
        }
      }
    }


    /// <summary>
    /// Sequences the timeout sleep and then TimeoutReached within one activation.
    /// </summary>
    [Serializable]
    internal sealed class BindTimeoutSleep : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpAsync<Unit> computation;

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<Unit, FSharpAsync<Unit>> binder;

      [DebuggerNonUserCode]
      internal BindTimeoutSleep(FSharpAsync<Unit> computation, FSharpFunc<Unit, FSharpAsync<Unit>> binder)
      {
        this.computation = computation;
        this.binder = binder;
      }

      public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt)
      {
        return AsyncPrimitives.Bind(ctxt, computation, binder);
      }
    }
    /// <summary>
    /// Timeout timer: sleep for timeout milliseconds, then hand over to TimeoutReached.
    /// </summary>
    [Serializable]
    internal sealed class TimeoutTimer<a> : FSharpFunc<Unit, FSharpAsync<Unit>>
    {
      public a defaultCmd;

      /// <summary>
      /// Milliseconds to sleep; TimedCommandStart builds a timer only when this value is above
      /// zero.
      /// </summary>
      public int timeout;

      public FSharpFunc<a, Unit> success;

      /// <summary>
      /// The timer is started with this source's token, so cancelling it abandons a sleep that is
      /// still pending.
      /// </summary>
      public System.Threading.CancellationTokenSource cancelTimeout;

      public System.Threading.CancellationTokenSource cancelRequest;

      [DebuggerNonUserCode]
      internal TimeoutTimer(a defaultCmd, int timeout, FSharpFunc<a, Unit> success, System.Threading.CancellationTokenSource cancelTimeout, System.Threading.CancellationTokenSource cancelRequest)
      {
        this.defaultCmd = defaultCmd;
        this.timeout = timeout;
        this.success = success;
        this.cancelTimeout = cancelTimeout;
        this.cancelRequest = cancelRequest;
      }

      public override FSharpAsync<Unit> Invoke(Unit unitVar)
      {
        FSharpAsync<Unit> computation = FSharpAsync.Sleep(timeout);
        FSharpFunc<Unit, FSharpAsync<Unit>> binder = new TimeoutReached<a>(defaultCmd, success, cancelTimeout, cancelRequest);
        return AsyncPrimitives.MakeAsync(new BindTimeoutSleep(computation, binder));
      }
    }

    /// <summary>
    /// Continuation for a command that returned normally; it applies TimeoutReached's rule with the
    /// roles of the two sources swapped.
    /// </summary>
    [Serializable]
    internal sealed class CommandFinished<a> : FSharpFunc<a, FSharpAsync<Unit>>
    {
      public FSharpFunc<a, Unit> success;

      public System.Threading.CancellationTokenSource cancelTimeout;

      public System.Threading.CancellationTokenSource cancelRequest;

      [DebuggerNonUserCode]
      internal CommandFinished(FSharpFunc<a, Unit> success, System.Threading.CancellationTokenSource cancelTimeout, System.Threading.CancellationTokenSource cancelRequest)
      {
        this.success = success;
        this.cancelTimeout = cancelTimeout;
        this.cancelRequest = cancelRequest;
      }

      public override FSharpAsync<Unit> Invoke(a res)
      {
        // cancelRequest is cancelled only in TimeoutReached, so a set flag means the deadline
        // already reported defaultCmd and the late result res is discarded.
        if (cancelRequest.IsCancellationRequested)
        {
          return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
        }
        else
        {
          // Stopping the timer before reporting makes a pending timer stand down instead of
          // reporting defaultCmd afterwards. Example: with timeout 500 and a command returning
          // after 200 ms, res is reported at 200 ms and the 500 ms sleep is cancelled.
          cancelTimeout.Cancel();
          success.Invoke(res);
          return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
        }
      }
    }
    /// <summary>
    /// Runs runner and feeds its value to CommandFinished within the same activation.
    /// </summary>
    [Serializable]
    internal sealed class BindCommandRun<a> : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
    {
      public FSharpAsync<a> runner;

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<a, FSharpAsync<Unit>> binder;

      [DebuggerNonUserCode]
      internal BindCommandRun(FSharpAsync<a> runner, FSharpFunc<a, FSharpAsync<Unit>> binder)
      {
        this.runner = runner;
        this.binder = binder;
      }

      public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt)
      {
        return AsyncPrimitives.Bind(ctxt, runner, binder);
      }
    }


    /// <summary>
    /// Runs the command and passes its result to CommandFinished.
    /// </summary>
    [Serializable]
    internal sealed class RunCommandThenReport<a> : FSharpFunc<Unit, FSharpAsync<Unit>>
    {
      public FSharpFunc<a, Unit> success;

      public System.Threading.CancellationTokenSource cancelTimeout;

      public System.Threading.CancellationTokenSource cancelRequest;

      public FSharpAsync<a> runner;

      [DebuggerNonUserCode]
      internal RunCommandThenReport(FSharpFunc<a, Unit> success, System.Threading.CancellationTokenSource cancelTimeout, System.Threading.CancellationTokenSource cancelRequest, FSharpAsync<a> runner)
      {
        this.success = success;
        this.cancelTimeout = cancelTimeout;
        this.cancelRequest = cancelRequest;
        this.runner = runner;
      }

      public override FSharpAsync<Unit> Invoke(Unit unitVar)
      {
        // CommandFinished receives the same two sources as the timer, which is how each path sees
        // whether the other has already reported.
        FSharpFunc<a, FSharpAsync<Unit>> binder = new CommandFinished<a>(success, cancelTimeout, cancelRequest);

        return AsyncPrimitives.MakeAsync(new BindCommandRun<a>(runner, binder));
      }
    }


    /// <summary>
    /// Handler for exceptions that escape the guarded command run. It follows CommandFinished's
    /// rule, but reports defaultCmd in place of a result, and it stays silent once the timeout has
    /// reported.
    /// </summary>
    [Serializable]
    internal sealed class CommandFailed<a> : FSharpFunc<Exception, FSharpAsync<Unit>>
    {
      public a defaultCmd;

      public FSharpFunc<a, Unit> success;

      public System.Threading.CancellationTokenSource cancelTimeout;

      public System.Threading.CancellationTokenSource cancelRequest;

      [DebuggerNonUserCode]
      internal CommandFailed(a defaultCmd, FSharpFunc<a, Unit> success, System.Threading.CancellationTokenSource cancelTimeout, System.Threading.CancellationTokenSource cancelRequest)
      {
        this.defaultCmd = defaultCmd;
        this.success = success;
        this.cancelTimeout = cancelTimeout;
        this.cancelRequest = cancelRequest;
      }

      public override FSharpAsync<Unit> Invoke(Exception _arg5)
      {
        if (cancelRequest.IsCancellationRequested)
        {
          return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
        }

        cancelTimeout.Cancel();
        success.Invoke(defaultCmd);
        return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
      }
    }

    /// <summary>
    /// Adapts a plain handler to the filter shape TryWith expects by always returning Some, so
    /// every exception is treated as handled and none is rethrown past GuardedCommandRun.
    /// </summary>
    [Serializable]
    internal sealed class AlwaysHandled : FSharpFunc<Exception, FSharpOption<FSharpAsync<Unit>>>
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<Exception, FSharpAsync<Unit>> catchHandler;

      [DebuggerNonUserCode]
      internal AlwaysHandled(FSharpFunc<Exception, FSharpAsync<Unit>> catchHandler)
      {
        this.catchHandler = catchHandler;
      }

      public override FSharpOption<FSharpAsync<Unit>> Invoke(Exception exn)
      {
        return FSharpOption<FSharpAsync<Unit>>.Some(catchHandler.Invoke(exn));
      }
    }

    /// <summary>
    /// Runs computation inside AsyncPrimitives.TryWith and routes any exception it raises to
    /// catchHandler through AlwaysHandled.
    /// </summary>
    [Serializable]
    internal sealed class TryCommandRun : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpAsync<Unit> computation;

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<Exception, FSharpAsync<Unit>> catchHandler;

      [DebuggerNonUserCode]
      internal TryCommandRun(FSharpAsync<Unit> computation, FSharpFunc<Exception, FSharpAsync<Unit>> catchHandler)
      {
        this.computation = computation;
        this.catchHandler = catchHandler;
      }

      public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt)
      {
        return AsyncPrimitives.TryWith(ctxt, computation, new AlwaysHandled(catchHandler));
      }
    }


    /// <summary>
    /// Top-level body of the command path. It delays RunCommandThenReport so that its construction
    /// happens inside the try-with, and it installs CommandFailed as the handler. As a result, an
    /// exception ends in a report or in silence rather than propagating out of the workflow started
    /// by FSharpAsync.Start.
    /// </summary>
    [Serializable]
    internal sealed class GuardedCommandRun<a> : FSharpFunc<Unit, FSharpAsync<Unit>>
    {
      public a defaultCmd;

      public FSharpFunc<a, Unit> success;

      public System.Threading.CancellationTokenSource cancelTimeout;

      public System.Threading.CancellationTokenSource cancelRequest;

      public FSharpAsync<a> runner;

      [DebuggerNonUserCode]
      internal GuardedCommandRun(a defaultCmd, FSharpFunc<a, Unit> success, System.Threading.CancellationTokenSource cancelTimeout, System.Threading.CancellationTokenSource cancelRequest, FSharpAsync<a> runner)
      {
        this.defaultCmd = defaultCmd;
        this.success = success;
        this.cancelTimeout = cancelTimeout;
        this.cancelRequest = cancelRequest;
        this.runner = runner;
      }

      public override FSharpAsync<Unit> Invoke(Unit unitVar)
      {
        FSharpAsync<Unit> computation = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>(
          new RunCommandThenReport<a>(success, cancelTimeout, cancelRequest, runner));
        FSharpFunc<Exception, FSharpAsync<Unit>> catchHandler = new CommandFailed<a>(defaultCmd, success, cancelTimeout, cancelRequest);
        return AsyncPrimitives.MakeAsync(new TryCommandRun(computation, catchHandler));
      }
    }

    /// <summary>
    /// Entry point. Its argument has the success, error and cancellation continuation shape that
    /// FSharpAsync.FromContinuations passes to its callback. Each call creates a fresh pair of
    /// sources, so separate runs never share cancellation state.
    /// </summary>
    [Serializable]
    internal sealed class TimedCommandStart<a> : FSharpFunc<Tuple<FSharpFunc<a, Unit>, FSharpFunc<Exception, Unit>, FSharpFunc<OperationCanceledException, Unit>>, Unit>
    {
      public a defaultCmd;

      /// <summary>
      /// Deadline in milliseconds; a value of zero or less disables the timer.
      /// </summary>
      public int timeout;

      public FSharpAsync<a> aCmd;
      
      [DebuggerNonUserCode]
      internal TimedCommandStart(a defaultCmd, int timeout, FSharpAsync<a> aCmd)
      {
        this.defaultCmd = defaultCmd;
        this.timeout = timeout;
        this.aCmd = aCmd;
      }

      public override Unit Invoke(Tuple<FSharpFunc<a, Unit>, FSharpFunc<Exception, Unit>, FSharpFunc<OperationCanceledException, Unit>> tupledArg)
      {
        // item is the success continuation, and both real results and defaultCmd reach the caller
        // through it.
        FSharpFunc<a, Unit> item = tupledArg.Item1;
        FSharpFunc<Exception, Unit> item2 = tupledArg.Item2;
        FSharpFunc<OperationCanceledException, Unit> item3 = tupledArg.Item3;
        // The command path cancels cancelTimeout to stop the timer, and the timer cancels
        // cancelRequest to mark that the deadline fired first. Neither token is passed to the
        // command, so a timed-out command keeps running and its late result is simply dropped.
        System.Threading.CancellationTokenSource cancelTimeout = new System.Threading.CancellationTokenSource();
        System.Threading.CancellationTokenSource cancelRequest = new System.Threading.CancellationTokenSource();
        // Delayed so that nothing from aCmd runs until the guarded run starts it on the new
        // thread.
        FSharpAsync<a> runner = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<a>(
          new RunOnNewThreadWithDefault<a>(defaultCmd, aCmd));
        // With a timeout of 0 or less no timer exists, cancelling cancelTimeout has nothing to
        // stop, and the caller waits as long as the command takes.
        if (timeout > 0)
        {
          FSharpAsync<Unit> computation = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>(
          new TimeoutTimer<a>(defaultCmd, timeout, item, cancelTimeout, cancelRequest));
          // Started before the command, so the deadline is counted from this point. Passing
          // cancelTimeout.Token lets CommandFinished or CommandFailed cancel the pending sleep.
          FSharpAsync.Start(computation, FSharpOption<System.Threading.CancellationToken>.Some(cancelTimeout.Token));
        }
        FSharpAsync<Unit> uc = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>(
         new GuardedCommandRun<a>(defaultCmd, item, cancelTimeout, cancelRequest, runner));

        // No cancellation token is passed here: the command path is never cancelled from outside
        // and ends through its own reporting logic.
        FSharpAsync.Start(uc, null);
        // F# represents unit as null, so this is the callback's normal return; results arrive
        // later through item.
        return null;
      }
    }


  /// <summary>
  /// Binder that supplies the retry command once the wait has elapsed. Returning cmd makes
  /// BindRetryWaitCmd run it next, so the retry's message becomes the result of the whole step.
  /// </summary>
  [Serializable]
    internal sealed class ReturnRetryCmd : FSharpFunc<Unit, FSharpAsync<CoreTypes.CoreMsg>>
    {
      public FSharpAsync<CoreTypes.CoreMsg> cmd;

      [DebuggerNonUserCode]
      internal ReturnRetryCmd(FSharpAsync<CoreTypes.CoreMsg> cmd)
      {
        this.cmd = cmd;
      }

      public override FSharpAsync<CoreTypes.CoreMsg> Invoke(Unit _arg1)
      {
        return cmd;
      }
    }

    /// <summary>
    /// Sequences the backoff sleep and then ReturnRetryCmd within one activation.
    /// </summary>
    [Serializable]
    internal sealed class BindRetryWaitCmd : FSharpFunc<AsyncActivation<CoreTypes.CoreMsg>, AsyncReturn>
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpAsync<Unit> computation;

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<Unit, FSharpAsync<CoreTypes.CoreMsg>> binder;

      [DebuggerNonUserCode]
      internal BindRetryWaitCmd(FSharpAsync<Unit> computation, FSharpFunc<Unit, FSharpAsync<CoreTypes.CoreMsg>> binder)
      {
        this.computation = computation;
        this.binder = binder;
      }

      public override AsyncReturn Invoke(AsyncActivation<CoreTypes.CoreMsg> ctxt)
      {
        return AsyncPrimitives.Bind(ctxt, computation, binder);
      }
    }

    /// <summary>
    /// Builds one retry step: sleep for wait(attemptNum) milliseconds, then run cmd and yield its
    /// message.
    /// </summary>
    [Serializable]
    internal sealed class RetryAfterWait : FSharpFunc<Unit, FSharpAsync<CoreTypes.CoreMsg>>
    {
      public FSharpFunc<int, int> wait;

      public FSharpAsync<CoreTypes.CoreMsg> cmd;

      /// <summary>
      /// Passed to wait so the delay can vary with the attempt. For example, if wait maps 3 to 400,
      /// attempt 3 sleeps 400 ms before cmd runs.
      /// </summary>
      public int attemptNum;

      [DebuggerNonUserCode]
      internal RetryAfterWait(FSharpFunc<int, int> wait, FSharpAsync<CoreTypes.CoreMsg> cmd, int attemptNum)
      {
        this.wait = wait;
        this.cmd = cmd;
        this.attemptNum = attemptNum;
      }

      public override FSharpAsync<CoreTypes.CoreMsg> Invoke(Unit unitVar)
      {
        // wait is called each time Invoke runs, and its result becomes the sleep length in
        // milliseconds.
        FSharpAsync<Unit> computation = FSharpAsync.Sleep(wait.Invoke(attemptNum));
        FSharpFunc<Unit, FSharpAsync<CoreTypes.CoreMsg>> binder = new ReturnRetryCmd(cmd);
        return AsyncPrimitives.MakeAsync(new BindRetryWaitCmd(computation, binder));
      }
    }
  }
}
