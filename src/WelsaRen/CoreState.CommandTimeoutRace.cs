/*
 * Races a command computation against a five-second timer and reports whichever finishes first
 * through a success callback, falling back to a default message on timeout. RunWithTimeout is the
 * entry point: it creates two cancellation token sources shared by every closure below, starts the
 * timer chain (StartCommandTimeout, BindTimeout, CommandTimeoutElapsed) under one token, and
 * starts the request chain (StartRequest, TryRequest, RunCommandRequest, BindRequest,
 * CommandRequestCompleted) with none. The runner itself is built by RunCommandOnNewThread and
 * BindCommandOnNewThread, which move onto a fresh thread before running the command. Each side, on
 * finishing, first checks whether the other side has already cancelled its source, then cancels
 * the other side's source and calls success. Exceptions from the request chain go to cmdExn
 * through HandleRequestError.
 */
namespace WelsaRen
{
  public static partial class CoreState
  {
    /// <summary>
    /// Async body that runs computation (the thread switch) and then hands its unit result to
    /// binder, continuing under the caller's activation ctxt; MakeAsync in RunCommandOnNewThread
    /// wraps it into an FSharpAsync.
    /// </summary>
    [System.Serializable]
    internal sealed class BindCommandOnNewThread : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Control.AsyncActivation<CoreTypes.CoreMsg>, Microsoft.FSharp.Control.AsyncReturn>
    {
      [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
      public Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> computation;
      [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
      public Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit,Microsoft.FSharp.Control.FSharpAsync<CoreTypes.CoreMsg>> binder;
      [System.Diagnostics.DebuggerNonUserCode()]
      internal BindCommandOnNewThread(Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> computation, Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit,Microsoft.FSharp.Control.FSharpAsync<CoreTypes.CoreMsg>> binder) { this.computation = computation;this.binder = binder; return;  }
      public override Microsoft.FSharp.Control.AsyncReturn Invoke(Microsoft.FSharp.Control.AsyncActivation<CoreTypes.CoreMsg> ctxt) { return Microsoft.FSharp.Control.AsyncPrimitives.Bind<CoreTypes.CoreMsg,Microsoft.FSharp.Core.Unit>(ctxt, computation, binder); }
    }
    
    /// <summary>
    /// Delayed body of runner: it is invoked each time runner starts, so the thread switch and the
    /// command run happen per start rather than when RunWithTimeout builds the runner.
    /// </summary>
    [System.Serializable]
    internal sealed class RunCommandOnNewThread : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit,Microsoft.FSharp.Control.FSharpAsync<CoreTypes.CoreMsg>>
    {
      [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
      public CoreTypes.CoreMsg defaultCmd;
      [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
      public Microsoft.FSharp.Control.FSharpAsync<CoreTypes.CoreMsg> aCmd;
      [System.Diagnostics.DebuggerNonUserCode()]
      internal RunCommandOnNewThread(CoreTypes.CoreMsg defaultCmd, Microsoft.FSharp.Control.FSharpAsync<CoreTypes.CoreMsg> aCmd) { this.defaultCmd = defaultCmd;this.aCmd = aCmd; return;  }
      public override Microsoft.FSharp.Control.FSharpAsync<CoreTypes.CoreMsg> Invoke(Microsoft.FSharp.Core.Unit unitVar)
      {
        // SwitchToNewThread continues the rest of the computation on a newly created thread, so a
        // command that blocks does not hold the thread that started the request chain.
        Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> switchThread = Microsoft.FSharp.Control.FSharpAsync.SwitchToNewThread();
        // Runs after the switch with the same defaultCmd and aCmd and produces the CoreMsg that
        // runner yields.
        Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit,Microsoft.FSharp.Control.FSharpAsync<CoreTypes.CoreMsg>> runCommand = new WelsaRen.CoreState.RunCommandAfterSwitch(defaultCmd, aCmd);
        // Composes the switch first and runCommand second into one FSharpAsync of CoreMsg.
        return Microsoft.FSharp.Control.AsyncPrimitives.MakeAsync<CoreTypes.CoreMsg>(new WelsaRen.CoreState.BindCommandOnNewThread(switchThread, runCommand));
      }
    }
    
    /// <summary>
    /// Continuation run after the five-second sleep; it decides whether the timeout wins the race.
    /// </summary>
    [System.Serializable]
    internal sealed class CommandTimeoutElapsed : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit,Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>>
    {
      /// <summary>
      /// Fallback result reported when the timer wins.
      /// </summary>
      [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
      public CoreTypes.CoreMsg defaultCmd;
      [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
      public Microsoft.FSharp.Core.FSharpFunc<CoreTypes.CoreMsg,Microsoft.FSharp.Core.Unit> success;
      /// <summary>
      /// Shared with the request side, which cancels it on winning; read here to detect that.
      /// </summary>
      [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
      public System.Threading.CancellationTokenSource cancelTimeout;
      /// <summary>
      /// Shared with the request side; cancelling it tells CommandRequestCompleted to drop a late
      /// result.
      /// </summary>
      [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
      public System.Threading.CancellationTokenSource cancelRequest;
      [System.Diagnostics.DebuggerNonUserCode()]
      internal CommandTimeoutElapsed(CoreTypes.CoreMsg defaultCmd, Microsoft.FSharp.Core.FSharpFunc<CoreTypes.CoreMsg,Microsoft.FSharp.Core.Unit> success, System.Threading.CancellationTokenSource cancelTimeout, System.Threading.CancellationTokenSource cancelRequest) { this.defaultCmd = defaultCmd;this.success = success;this.cancelTimeout = cancelTimeout;this.cancelRequest = cancelRequest; return;  }
      public override Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> Invoke(Microsoft.FSharp.Core.Unit _arg3)
      {
        // If the request side already finished it cancelled cancelTimeout, so this branch does
        // nothing and the request's own result stands. Because the timer was started with
        // cancelTimeout's token, a cancellation during the sleep normally stops this continuation
        // from running at all; the check covers cancellation that lands after the sleep has ended.
        if (this.cancelTimeout.IsCancellationRequested)
          {}
        else
          {
            // Cancel cancelRequest before calling success so that a runner finishing later sees
            // the flag in CommandRequestCompleted and drops its result. Example: the command takes
            // 7 s; at 5 s this line runs and defaultCmd is reported, and at 7 s the completed
            // result is ignored.
            this.cancelRequest.Cancel();
            // Reports defaultCmd when the command has not produced a result within 5000 ms.
            this.success.Invoke(this.defaultCmd);
            return Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
          }
        return Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
      }
    }
    
    /// <summary>
    /// Async body that runs the sleep computation and then binder (CommandTimeoutElapsed) with its
    /// unit result, continuing under ctxt.
    /// </summary>
    [System.Serializable]
    internal sealed class BindTimeout : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Control.AsyncActivation<Microsoft.FSharp.Core.Unit>,Microsoft.FSharp.Control.AsyncReturn>
    {
      [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
      public Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> computation;
      [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
      public Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit,Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>> binder;
      [System.Diagnostics.DebuggerNonUserCode()]
      internal BindTimeout(Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> computation, Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit,Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>> binder) { this.computation = computation;this.binder = binder; return;  }
      public override Microsoft.FSharp.Control.AsyncReturn Invoke(Microsoft.FSharp.Control.AsyncActivation<Microsoft.FSharp.Core.Unit> ctxt) { return Microsoft.FSharp.Control.AsyncPrimitives.Bind<Microsoft.FSharp.Core.Unit,Microsoft.FSharp.Core.Unit>(ctxt, computation, binder); }
    }
    
    /// <summary>
    /// Delayed body of the timer chain; building the sleep inside Invoke means the 5000 ms count
    /// starts when RunWithTimeout starts the timer async, not when it is constructed.
    /// </summary>
    [System.Serializable]
    internal sealed class StartCommandTimeout : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit,Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>>
    {
      [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
      public CoreTypes.CoreMsg defaultCmd;
      [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
      public Microsoft.FSharp.Core.FSharpFunc<CoreTypes.CoreMsg,Microsoft.FSharp.Core.Unit> success;
      [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
      public System.Threading.CancellationTokenSource cancelTimeout;
      [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
      public System.Threading.CancellationTokenSource cancelRequest;
      [System.Diagnostics.DebuggerNonUserCode()]
      internal StartCommandTimeout(CoreTypes.CoreMsg defaultCmd, Microsoft.FSharp.Core.FSharpFunc<CoreTypes.CoreMsg,Microsoft.FSharp.Core.Unit> success, System.Threading.CancellationTokenSource cancelTimeout, System.Threading.CancellationTokenSource cancelRequest) { this.defaultCmd = defaultCmd;this.success = success;this.cancelTimeout = cancelTimeout;this.cancelRequest = cancelRequest; return;  }
      public override Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> Invoke(Microsoft.FSharp.Core.Unit unitVar)
      {
        // Async.Sleep takes milliseconds, so the timeout is 5 seconds; it observes the token the
        // timer was started with, so cancelling cancelTimeout ends the wait early without running
        // onTimeout.
        Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> sleep = Microsoft.FSharp.Control.FSharpAsync.Sleep(5000);
        // Carries the same default message, callback and both shared sources into the post-sleep
        // check.
        Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit,Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>> onTimeout = new WelsaRen.CoreState.CommandTimeoutElapsed(defaultCmd, success, cancelTimeout, cancelRequest);
        return Microsoft.FSharp.Control.AsyncPrimitives.MakeAsync<Microsoft.FSharp.Core.Unit>(new WelsaRen.CoreState.BindTimeout(sleep, onTimeout));
      }
    }
    
    /// <summary>
    /// Continuation receiving the runner's CoreMsg; it mirrors CommandTimeoutElapsed with the roles
    /// of the two sources swapped.
    /// </summary>
    [System.Serializable]
    internal sealed class CommandRequestCompleted : Microsoft.FSharp.Core.FSharpFunc<CoreTypes.CoreMsg,Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>>
    {
      [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
      public Microsoft.FSharp.Core.FSharpFunc<CoreTypes.CoreMsg,Microsoft.FSharp.Core.Unit> success;
      [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
      public System.Threading.CancellationTokenSource cancelTimeout;
      [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
      public System.Threading.CancellationTokenSource cancelRequest;
      [System.Diagnostics.DebuggerNonUserCode()]
      internal CommandRequestCompleted(Microsoft.FSharp.Core.FSharpFunc<CoreTypes.CoreMsg,Microsoft.FSharp.Core.Unit> success, System.Threading.CancellationTokenSource cancelTimeout, System.Threading.CancellationTokenSource cancelRequest) { this.success = success;this.cancelTimeout = cancelTimeout;this.cancelRequest = cancelRequest; return;  }
      public override Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> Invoke(CoreTypes.CoreMsg res)
      {
        // If the timeout already fired, it cancelled cancelRequest and reported defaultCmd, so a
        // late result is discarded here.
        if (this.cancelRequest.IsCancellationRequested)
          {}
        else
          {
            // Cancelling cancelTimeout before success stops the pending sleep and makes
            // CommandTimeoutElapsed skip its branch if it runs anyway. Example: the command
            // finishes at 2 s, res is reported, and the 5 s timer never reports defaultCmd.
            this.cancelTimeout.Cancel();
            // Reports the command's own result.
            this.success.Invoke(res);
            return Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
          }
        return Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
      }
    }
    
    /// <summary>
    /// Async body that awaits runner's CoreMsg and passes it to binder (CommandRequestCompleted),
    /// continuing under ctxt.
    /// </summary>
    [System.Serializable]
    internal sealed class BindRequest : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Control.AsyncActivation<Microsoft.FSharp.Core.Unit>,Microsoft.FSharp.Control.AsyncReturn>
    {
      [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
      public Microsoft.FSharp.Control.FSharpAsync<CoreTypes.CoreMsg> runner;
      [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
      public Microsoft.FSharp.Core.FSharpFunc<CoreTypes.CoreMsg,Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>> binder;
      [System.Diagnostics.DebuggerNonUserCode()]
      internal BindRequest(Microsoft.FSharp.Control.FSharpAsync<CoreTypes.CoreMsg> runner, Microsoft.FSharp.Core.FSharpFunc<CoreTypes.CoreMsg,Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>> binder) { this.runner = runner;this.binder = binder; return;  }
      public override Microsoft.FSharp.Control.AsyncReturn Invoke(Microsoft.FSharp.Control.AsyncActivation<Microsoft.FSharp.Core.Unit> ctxt) { return Microsoft.FSharp.Control.AsyncPrimitives.Bind<Microsoft.FSharp.Core.Unit,CoreTypes.CoreMsg>(ctxt, runner, binder); }
    }
    
    /// <summary>
    /// Delayed body of the request side; attaches the completion check to runner each time the
    /// request starts.
    /// </summary>
    [System.Serializable]
    internal sealed class RunCommandRequest : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit,Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>>
    {
      [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
      public Microsoft.FSharp.Core.FSharpFunc<CoreTypes.CoreMsg,Microsoft.FSharp.Core.Unit> success;
      [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
      public System.Threading.CancellationTokenSource cancelTimeout;
      [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
      public System.Threading.CancellationTokenSource cancelRequest;
      [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
      public Microsoft.FSharp.Control.FSharpAsync<CoreTypes.CoreMsg> runner;
      [System.Diagnostics.DebuggerNonUserCode()]
      internal RunCommandRequest(Microsoft.FSharp.Core.FSharpFunc<CoreTypes.CoreMsg,Microsoft.FSharp.Core.Unit> success, System.Threading.CancellationTokenSource cancelTimeout, System.Threading.CancellationTokenSource cancelRequest, Microsoft.FSharp.Control.FSharpAsync<CoreTypes.CoreMsg> runner) { this.success = success;this.cancelTimeout = cancelTimeout;this.cancelRequest = cancelRequest;this.runner = runner; return;  }
      public override Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> Invoke(Microsoft.FSharp.Core.Unit unitVar)
      {
        // Shares the callback and both sources with the timer side, so the completion check sees
        // that side's cancellation.
        Microsoft.FSharp.Core.FSharpFunc<CoreTypes.CoreMsg,Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>> onResult = new WelsaRen.CoreState.CommandRequestCompleted(success, cancelTimeout, cancelRequest);
        return Microsoft.FSharp.Control.AsyncPrimitives.MakeAsync<Microsoft.FSharp.Core.Unit>(new WelsaRen.CoreState.BindRequest(runner, onResult));
      }
    }
    
    /// <summary>
    /// Exception handler for TryRequest: it always returns Some, so every exception from the
    /// request is handled rather than rethrown, and the async to run instead comes from cmdExn with
    /// the same default message, callback and both shared sources.
    /// </summary>
    [System.Serializable]
    internal sealed class HandleRequestError : Microsoft.FSharp.Core.FSharpFunc<System.Exception,Microsoft.FSharp.Core.FSharpOption<Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>>>
    {
      [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
      public CoreTypes.CoreMsg defaultCmd;
      [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
      public Microsoft.FSharp.Core.FSharpFunc<CoreTypes.CoreMsg,Microsoft.FSharp.Core.Unit> success;
      [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
      public System.Threading.CancellationTokenSource cancelTimeout;
      [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
      public System.Threading.CancellationTokenSource cancelRequest;
      [System.Diagnostics.DebuggerNonUserCode()]
      internal HandleRequestError(CoreTypes.CoreMsg defaultCmd, Microsoft.FSharp.Core.FSharpFunc<CoreTypes.CoreMsg,Microsoft.FSharp.Core.Unit> success, System.Threading.CancellationTokenSource cancelTimeout, System.Threading.CancellationTokenSource cancelRequest) { this.defaultCmd = defaultCmd;this.success = success;this.cancelTimeout = cancelTimeout;this.cancelRequest = cancelRequest; return;  }
      public override Microsoft.FSharp.Core.FSharpOption<Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>> Invoke(System.Exception exn) { return Microsoft.FSharp.Core.FSharpOption<Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>>.Some(WelsaRen.CoreState.cmdExn(defaultCmd, success, cancelTimeout, cancelRequest, exn)); }
    }
    
    /// <summary>
    /// Async body wrapping the request computation in try/with; AsyncPrimitives.TryWith runs
    /// computation under ctxt and, on an exception, asks HandleRequestError for the async to run in
    /// its place.
    /// </summary>
    [System.Serializable]
    internal sealed class TryRequest : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Control.AsyncActivation<Microsoft.FSharp.Core.Unit>,Microsoft.FSharp.Control.AsyncReturn>
    {
      [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
      public CoreTypes.CoreMsg defaultCmd;
      [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
      public Microsoft.FSharp.Core.FSharpFunc<CoreTypes.CoreMsg,Microsoft.FSharp.Core.Unit> success;
      [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
      public System.Threading.CancellationTokenSource cancelTimeout;
      [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
      public System.Threading.CancellationTokenSource cancelRequest;
      [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
      public Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> computation;
      [System.Diagnostics.DebuggerNonUserCode()]
      internal TryRequest(CoreTypes.CoreMsg defaultCmd, Microsoft.FSharp.Core.FSharpFunc<CoreTypes.CoreMsg,Microsoft.FSharp.Core.Unit> success, System.Threading.CancellationTokenSource cancelTimeout, System.Threading.CancellationTokenSource cancelRequest, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> computation) { this.defaultCmd = defaultCmd;this.success = success;this.cancelTimeout = cancelTimeout;this.cancelRequest = cancelRequest;this.computation = computation; return;  }
      public override Microsoft.FSharp.Control.AsyncReturn Invoke(Microsoft.FSharp.Control.AsyncActivation<Microsoft.FSharp.Core.Unit> ctxt) { return Microsoft.FSharp.Control.AsyncPrimitives.TryWith<Microsoft.FSharp.Core.Unit>(ctxt, computation, new WelsaRen.CoreState.HandleRequestError(defaultCmd, success, cancelTimeout, cancelRequest)); }
    }
    
    /// <summary>
    /// Delayed body of the whole request chain as started by RunWithTimeout.
    /// </summary>
    [System.Serializable]
    internal sealed class StartRequest : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit,Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>>
    {
      [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
      public CoreTypes.CoreMsg defaultCmd;
      [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
      public Microsoft.FSharp.Core.FSharpFunc<CoreTypes.CoreMsg,Microsoft.FSharp.Core.Unit> success;
      [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
      public System.Threading.CancellationTokenSource cancelTimeout;
      [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
      public System.Threading.CancellationTokenSource cancelRequest;
      [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
      public Microsoft.FSharp.Control.FSharpAsync<CoreTypes.CoreMsg> runner;
      [System.Diagnostics.DebuggerNonUserCode()]
      internal StartRequest(CoreTypes.CoreMsg defaultCmd, Microsoft.FSharp.Core.FSharpFunc<CoreTypes.CoreMsg,Microsoft.FSharp.Core.Unit> success, System.Threading.CancellationTokenSource cancelTimeout, System.Threading.CancellationTokenSource cancelRequest, Microsoft.FSharp.Control.FSharpAsync<CoreTypes.CoreMsg> runner) { this.defaultCmd = defaultCmd;this.success = success;this.cancelTimeout = cancelTimeout;this.cancelRequest = cancelRequest;this.runner = runner; return;  }
      public override Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> Invoke(Microsoft.FSharp.Core.Unit unitVar)
      {
        // Delay makes the request body run only when TryWith executes it, so an exception raised
        // while binding runner or during the command falls inside the try/with built next.
        Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> request = Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Microsoft.FSharp.Core.Unit>(new WelsaRen.CoreState.RunCommandRequest(success, cancelTimeout, cancelRequest, runner));
        // Error handling is placed around the request only; the timer chain has no handler here.
        return Microsoft.FSharp.Control.AsyncPrimitives.MakeAsync<Microsoft.FSharp.Core.Unit>(new WelsaRen.CoreState.TryRequest(defaultCmd, success, cancelTimeout, cancelRequest, request));
      }
    }
    
    /// <summary>
    /// Function over a tuple of three callbacks: one for a CoreMsg, one for an exception and one
    /// for cancellation. It starts both racing sides and returns at once without waiting for
    /// either.
    /// </summary>
    [System.Serializable]
    internal sealed class RunWithTimeout : Microsoft.FSharp.Core.FSharpFunc<System.Tuple<Microsoft.FSharp.Core.FSharpFunc<CoreTypes.CoreMsg,Microsoft.FSharp.Core.Unit>,Microsoft.FSharp.Core.FSharpFunc<System.Exception,Microsoft.FSharp.Core.Unit>,Microsoft.FSharp.Core.FSharpFunc<System.OperationCanceledException,Microsoft.FSharp.Core.Unit>>,Microsoft.FSharp.Core.Unit>
    {
      [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
      public CoreTypes.CoreMsg defaultCmd;
      [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
      public Microsoft.FSharp.Control.FSharpAsync<CoreTypes.CoreMsg> aCmd;
      [System.Diagnostics.DebuggerNonUserCode()]
      internal RunWithTimeout(CoreTypes.CoreMsg defaultCmd, Microsoft.FSharp.Control.FSharpAsync<CoreTypes.CoreMsg> aCmd) { this.defaultCmd = defaultCmd;this.aCmd = aCmd; return;  }
      public override Microsoft.FSharp.Core.Unit Invoke(System.Tuple<Microsoft.FSharp.Core.FSharpFunc<CoreTypes.CoreMsg,Microsoft.FSharp.Core.Unit>,Microsoft.FSharp.Core.FSharpFunc<System.Exception,Microsoft.FSharp.Core.Unit>,Microsoft.FSharp.Core.FSharpFunc<System.OperationCanceledException,Microsoft.FSharp.Core.Unit>> tupledArg)
      {
        // Both racing sides report through this callback, with either the command's result or
        // defaultCmd.
        Microsoft.FSharp.Core.FSharpFunc<CoreTypes.CoreMsg,Microsoft.FSharp.Core.Unit> success = tupledArg.Item1;
        // Cancelled by the request side when it wins; its token is what the timer runs under.
        System.Threading.CancellationTokenSource cancelTimeout = new System.Threading.CancellationTokenSource();
        // Cancelled by the timer side when it wins; its token is not handed to Start in this
        // method, so cancelling it does not stop the running command, it only marks that a later
        // result must be dropped.
        System.Threading.CancellationTokenSource cancelRequest = new System.Threading.CancellationTokenSource();
        // Nothing runs yet; because of Delay, the new-thread switch and the command start only
        // when the request chain binds runner.
        Microsoft.FSharp.Control.FSharpAsync<CoreTypes.CoreMsg> runner = Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<CoreTypes.CoreMsg>(new WelsaRen.CoreState.RunCommandOnNewThread(defaultCmd, aCmd));
        Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> timeout = Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Microsoft.FSharp.Core.Unit>(new WelsaRen.CoreState.StartCommandTimeout(defaultCmd, success, cancelTimeout, cancelRequest));
        // The timer starts first, under cancelTimeout's token, so the request side can stop the
        // sleep by cancelling that source.
        Microsoft.FSharp.Control.FSharpAsync.Start(timeout, Microsoft.FSharp.Core.FSharpOption<System.Threading.CancellationToken>.Some(cancelTimeout.Token));
        // The request starts with no cancellation token (null is F#'s None), so it runs until the
        // command finishes or throws, whichever side wins.
        Microsoft.FSharp.Control.FSharpAsync.Start(Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Microsoft.FSharp.Core.Unit>(new WelsaRen.CoreState.StartRequest(defaultCmd, success, cancelTimeout, cancelRequest, runner)), null);
        // F# represents unit as null, so this is the unit return value; the result arrives later
        // through success.
        return null;
      }
    }
  }
}
