/*
 * Turns an asynchronous command into a fire-and-forget step that reports a message through a
 * success callback while a timer runs beside it, and provides a ping whose result is a no-op model
 * update. TimedCommand creates two cancellation sources, starts the timer under one of them, and
 * then starts a guarded run that wraps the command in an async try/with. The success callback and
 * both sources are threaded unchanged through every helper that reports or handles the outcome.
 * GuardedCommand is a simpler variant that only swaps a failure for a message built from the
 * default. WaitForPings binds the peer's ping computation to PingSucceeded, which prints a line
 * and yields an AsyncUpdate carrying KeepModel.
 */
using System;
using System.IO;
using System.Threading;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;

namespace WelsaRen{
  public static partial class CoreState
  {
    internal sealed partial class BindCommandResult : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
    {
      /// <summary>
      /// Runs runner and, once it produces a CoreMsg, passes that message to binder to get the
      /// continuation; an exception in runner skips binder and propagates to the enclosing async
      /// context.
      /// </summary>
      public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt)
      {
        return AsyncPrimitives.Bind<Unit, CoreTypes.CoreMsg>(ctxt, runner, binder);
      }
        /// <summary>
        /// Set only by the constructor; Invoke reads them each time the async body is activated.
        /// </summary>
        public FSharpAsync<CoreTypes.CoreMsg> runner;
        public FSharpFunc<CoreTypes.CoreMsg, FSharpAsync<Unit>> binder;

        internal BindCommandResult(FSharpAsync<CoreTypes.CoreMsg> runner, FSharpFunc<CoreTypes.CoreMsg, FSharpAsync<Unit>> binder)
        {
          this.runner = runner;
          this.binder = binder;
        }
    }

    //runs the command, then hands its message on
    internal sealed class RunThenDispatch : FSharpFunc<Unit, FSharpAsync<Unit>>
    {
      /// <summary>
      /// success is the callback taken from TimedCommand's tuple; both cancellation sources are
      /// forwarded unchanged to ResultReceived.
      /// </summary>
      public FSharpFunc<CoreTypes.CoreMsg, Unit> success;
      public CancellationTokenSource cancelTimeout;
      public CancellationTokenSource cancelRequest;
      public FSharpAsync<CoreTypes.CoreMsg> runner;

      internal RunThenDispatch(FSharpFunc<CoreTypes.CoreMsg, Unit> success, CancellationTokenSource cancelTimeout, CancellationTokenSource cancelRequest, FSharpAsync<CoreTypes.CoreMsg> runner)
      {
        this.success = success;
        this.cancelTimeout = cancelTimeout;
        this.cancelRequest = cancelRequest;
        this.runner = runner;
      }

      /// <summary>
      /// Called through the Delay in GuardedRun, so a fresh ResultReceived binder is built each
      /// time the delayed body starts, not once at construction.
      /// </summary>
      public override FSharpAsync<Unit> Invoke(Unit unitVar)
      {
        FSharpFunc<CoreTypes.CoreMsg, FSharpAsync<Unit>> dispatchResult = new ResultReceived(success, cancelTimeout, cancelRequest);
        // Because of the bind, ResultReceived only sees a message that runner produced
        // successfully; failures go instead to the try/with set up by GuardedRun.
        return AsyncPrimitives.MakeAsync<Unit>(new BindCommandResult(runner, dispatchResult));
      }
    }

    /// <summary>
    /// It returns Some for every exception, so each failure of the run is handed to the computation
    /// built by cmdExn, which receives the default message, the callback, both cancellation sources
    /// and the exception.
    /// </summary>
    internal sealed class RunErrorHandler : FSharpFunc<Exception, FSharpOption<FSharpAsync<Unit>>>
    {
      public CoreTypes.CoreMsg defaultCmd;
      public FSharpFunc<CoreTypes.CoreMsg, Unit> success;
      public CancellationTokenSource cancelTimeout;
      public CancellationTokenSource cancelRequest;

      internal RunErrorHandler(CoreTypes.CoreMsg defaultCmd, FSharpFunc<CoreTypes.CoreMsg, Unit> success, CancellationTokenSource cancelTimeout, CancellationTokenSource cancelRequest)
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
    /// Wraps computation in an async try/with whose handler is a new RunErrorHandler carrying the
    /// same default message, callback and sources.
    /// </summary>
    internal sealed class RunTryWith : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
    {
      public CoreTypes.CoreMsg defaultCmd;
      public FSharpFunc<CoreTypes.CoreMsg, Unit> success;
      public CancellationTokenSource cancelTimeout;
      public CancellationTokenSource cancelRequest;
      public FSharpAsync<Unit> computation;

      internal RunTryWith(CoreTypes.CoreMsg defaultCmd, FSharpFunc<CoreTypes.CoreMsg, Unit> success, CancellationTokenSource cancelTimeout, CancellationTokenSource cancelRequest, FSharpAsync<Unit> computation)
      {
        this.defaultCmd = defaultCmd;
        this.success = success;
        this.cancelTimeout = cancelTimeout;
        this.cancelRequest = cancelRequest;
        this.computation = computation;
      }

      public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt)
      {
        return AsyncPrimitives.TryWith<Unit>(ctxt, computation, new RunErrorHandler(defaultCmd, success, cancelTimeout, cancelRequest));
      }
    }

    /// <summary>
    /// Body started by TimedCommand without a cancellation token; it nests RunThenDispatch inside
    /// RunTryWith so that both a result and a failure are routed with the same callback and
    /// cancellation sources.
    /// </summary>
    internal sealed class GuardedRun : FSharpFunc<Unit, FSharpAsync<Unit>>
    {
      public CoreTypes.CoreMsg defaultCmd;
      public FSharpFunc<CoreTypes.CoreMsg, Unit> success;
      public CancellationTokenSource cancelTimeout;
      public CancellationTokenSource cancelRequest;
      public FSharpAsync<CoreTypes.CoreMsg> runner;

      internal GuardedRun(CoreTypes.CoreMsg defaultCmd, FSharpFunc<CoreTypes.CoreMsg, Unit> success, CancellationTokenSource cancelTimeout, CancellationTokenSource cancelRequest, FSharpAsync<CoreTypes.CoreMsg> runner)
      {
        this.defaultCmd = defaultCmd;
        this.success = success;
        this.cancelTimeout = cancelTimeout;
        this.cancelRequest = cancelRequest;
        this.runner = runner;
      }

      public override FSharpAsync<Unit> Invoke(Unit unitVar)
      {
        // Delay defers RunThenDispatch.Invoke until the computation runs, so an exception raised
        // while building the bind is thrown inside the try/with below.
        FSharpAsync<Unit> run = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>(new RunThenDispatch(success, cancelTimeout, cancelRequest, runner));
        return AsyncPrimitives.MakeAsync<Unit>(new RunTryWith(defaultCmd, success, cancelTimeout, cancelRequest, run));
      }
    }

    //command with a timeout and a fallback message
    internal sealed class TimedCommand : FSharpFunc<Tuple<FSharpFunc<CoreTypes.CoreMsg, Unit>, FSharpFunc<Exception, Unit>, FSharpFunc<OperationCanceledException, Unit>>, Unit>
    {
      /// <summary>
      /// cmd is handed to RunOnNewThread together with defaultCmd; defaultCmd is also passed to
      /// TimerBody and to the error handlers.
      /// </summary>
      public FSharpAsync<CoreTypes.CoreMsg> cmd;
      public CoreTypes.CoreMsg defaultCmd;

      internal TimedCommand(FSharpAsync<CoreTypes.CoreMsg> cmd, CoreTypes.CoreMsg defaultCmd)
      {
        this.cmd = cmd;
        this.defaultCmd = defaultCmd;
      }

      /// <summary>
      /// Only Item1 of the tuple, the success callback, is read; the exception and cancellation
      /// callbacks are not used here.
      /// </summary>
      public override Unit Invoke(Tuple<FSharpFunc<CoreTypes.CoreMsg, Unit>, FSharpFunc<Exception, Unit>, FSharpFunc<OperationCanceledException, Unit>> tupledArg)
      {
        FSharpFunc<CoreTypes.CoreMsg, Unit> success = tupledArg.Item1;
        // cancelTimeout is the token given to the timer's Start below, so cancelling it affects
        // the timer; cancelRequest is attached to neither Start and reaches the helpers only as a
        // shared object.
        CancellationTokenSource cancelTimeout = new CancellationTokenSource();
        CancellationTokenSource cancelRequest = new CancellationTokenSource();
        FSharpAsync<CoreTypes.CoreMsg> runner = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<CoreTypes.CoreMsg>(new RunOnNewThread(cmd, defaultCmd));
        FSharpAsync<Unit> timeout = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>(new TimerBody(defaultCmd, success, cancelTimeout, cancelRequest));
        // The timer is scheduled before the command, so it is already under way when the guarded
        // run begins.
        FSharpAsync.Start(timeout, FSharpOption<CancellationToken>.Some(cancelTimeout.Token));
        // Passing null supplies no explicit token, so this run uses the default cancellation
        // token; cancelling cancelTimeout does not stop it.
        FSharpAsync.Start(ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>(new GuardedRun(defaultCmd, success, cancelTimeout, cancelRequest, runner)), null);
        // F# represents unit as null, so returning null ends the call at once; the outcome arrives
        // later only through success.
        return null;
      }
    }

    //leaves the model unchanged
    internal sealed class KeepModel : FSharpFunc<CoreTypes.CoreModel, Tuple<CoreTypes.CoreModel, FSharpList<FSharpFunc<FSharpFunc<CoreTypes.CoreMsg, Unit>, Unit>>>>
    {
      internal KeepModel()
      {
      }

      /// <summary>
      /// Returns the same model with an empty command list, so applying this update changes nothing
      /// and schedules no further work.
      /// </summary>
      public override Tuple<CoreTypes.CoreModel, FSharpList<FSharpFunc<FSharpFunc<CoreTypes.CoreMsg, Unit>, Unit>>> Invoke(CoreTypes.CoreModel model)
      {
        return new Tuple<CoreTypes.CoreModel, FSharpList<FSharpFunc<FSharpFunc<CoreTypes.CoreMsg, Unit>, Unit>>>(model, FSharpList<FSharpFunc<FSharpFunc<CoreTypes.CoreMsg, Unit>, Unit>>.Empty);
      }

      /// <summary>
      /// KeepModel holds no state, so one shared instance is reused.
      /// </summary>
      internal static readonly KeepModel Instance = new KeepModel();
    }

    /// <summary>
    /// Completes immediately with the stored message, with no waiting; PingSucceeded uses it as its
    /// async result.
    /// </summary>
    internal sealed class ReturnPingMsg : FSharpFunc<AsyncActivation<CoreTypes.CoreMsg>, AsyncReturn>
    {
      public CoreTypes.CoreMsg value;

      internal ReturnPingMsg(CoreTypes.CoreMsg value)
      {
        this.value = value;
      }

      public override AsyncReturn Invoke(AsyncActivation<CoreTypes.CoreMsg> ctxt)
      {
        return AsyncActivation<CoreTypes.CoreMsg>.Success(ctxt, value);
      }
    }

    internal sealed class PingSucceeded : FSharpFunc<Unit, FSharpAsync<CoreTypes.CoreMsg>>
    {
      internal PingSucceeded()
      {
      }

      /// <summary>
      /// Runs only after the ping computation completes, since BindPing uses this as the binder; an
      /// exception from the ping skips it, so the line is printed only on success.
      /// </summary>
      public override FSharpAsync<CoreTypes.CoreMsg> Invoke(Unit unitVar)
      {
        PrintfFormat<Unit, TextWriter, Unit, Unit> format = new PrintfFormat<Unit, TextWriter, Unit, Unit, Unit>("Ping success");
        PrintfModule.PrintFormatLineToTextWriter<Unit>(Console.Out, format);
        // AsyncUpdate wraps KeepModel, so the resulting message leaves the model as it is and
        // issues no commands.
        CoreTypes.CoreMsg msg = CoreTypes.CoreMsg.NewAsyncUpdate(KeepModel.Instance);
        return AsyncPrimitives.MakeAsync<CoreTypes.CoreMsg>(new ReturnPingMsg(msg));
      }

      internal static readonly PingSucceeded Instance = new PingSucceeded();
    }

    /// <summary>
    /// Sequences the unit-valued ping computation before the binder, turning it into a computation
    /// that yields a CoreMsg.
    /// </summary>
    internal sealed class BindPing : FSharpFunc<AsyncActivation<CoreTypes.CoreMsg>, AsyncReturn>
    {
      public FSharpAsync<Unit> computation;
      public FSharpFunc<Unit, FSharpAsync<CoreTypes.CoreMsg>> binder;

      internal BindPing(FSharpAsync<Unit> computation, FSharpFunc<Unit, FSharpAsync<CoreTypes.CoreMsg>> binder)
      {
        this.computation = computation;
        this.binder = binder;
      }

      public override AsyncReturn Invoke(AsyncActivation<CoreTypes.CoreMsg> ctxt)
      {
        return AsyncPrimitives.Bind<CoreTypes.CoreMsg, Unit>(ctxt, computation, binder);
      }
    }

    //waits for pings from the peer
    internal sealed class WaitForPings : FSharpFunc<Unit, FSharpAsync<CoreTypes.CoreMsg>>
    {
      public CoreTypes.Peer peer;

      internal WaitForPings(CoreTypes.Peer peer)
      {
        this.peer = peer;
      }

      /// <summary>
      /// peer.dcc.Ping is applied to unit (null) when this body runs, so each run gets the ping
      /// computation that Ping returns at that moment.
      /// </summary>
      public override FSharpAsync<CoreTypes.CoreMsg> Invoke(Unit unitVar)
      {
        FSharpAsync<Unit> pings = peer.dcc.Ping.Invoke(null);
        FSharpFunc<Unit, FSharpAsync<CoreTypes.CoreMsg>> onPing = PingSucceeded.Instance;
        return AsyncPrimitives.MakeAsync<CoreTypes.CoreMsg>(new BindPing(pings, onPing));
      }
    }

    /// <summary>
    /// Returns the wrapped computation unchanged; under Delay it lets GuardedCommand's try/with
    /// wrap aCmd as a deferred body.
    /// </summary>
    internal sealed class DelayedCommand : FSharpFunc<Unit, FSharpAsync<CoreTypes.CoreMsg>>
    {
      public FSharpAsync<CoreTypes.CoreMsg> aCmd;

      internal DelayedCommand(FSharpAsync<CoreTypes.CoreMsg> aCmd)
      {
        this.aCmd = aCmd;
      }

      public override FSharpAsync<CoreTypes.CoreMsg> Invoke(Unit unitVar)
      {
        return aCmd;
      }
    }

    /// <summary>
    /// Completes at once with defaultCmd as the result.
    /// </summary>
    internal sealed class DefaultCommand : FSharpFunc<AsyncActivation<CoreTypes.CoreMsg>, AsyncReturn>
    {
      public CoreTypes.CoreMsg defaultCmd;

      internal DefaultCommand(CoreTypes.CoreMsg defaultCmd)
      {
        this.defaultCmd = defaultCmd;
      }
        public override AsyncReturn Invoke(AsyncActivation<CoreTypes.CoreMsg> ctxt)
        {
            return AsyncActivation<CoreTypes.CoreMsg>.Success(ctxt, defaultCmd);
        }
    }

    /// <summary>
    /// Returns Some for every exception, replacing the failure with the computation from
    /// defaultError built from the default message and the exception.
    /// </summary>
    internal sealed class CommandErrorHandler : FSharpFunc<Exception, FSharpOption<FSharpAsync<CoreTypes.CoreMsg>>>
    {
      public CoreTypes.CoreMsg defaultCmd;

      internal CommandErrorHandler(CoreTypes.CoreMsg defaultCmd)
      {
        this.defaultCmd = defaultCmd;
      }

      public override FSharpOption<FSharpAsync<CoreTypes.CoreMsg>> Invoke(Exception exn)
      {
        return FSharpOption<FSharpAsync<CoreTypes.CoreMsg>>.Some(defaultError(defaultCmd, exn));
      }
    }

    /// <summary>
    /// Async try/with over computation: a normal result passes through unchanged, while an
    /// exception is routed to CommandErrorHandler.
    /// </summary>
    internal sealed class CommandTryWith : FSharpFunc<AsyncActivation<CoreTypes.CoreMsg>, AsyncReturn>
    {
      public CoreTypes.CoreMsg defaultCmd;
      public FSharpAsync<CoreTypes.CoreMsg> computation;

      internal CommandTryWith(CoreTypes.CoreMsg defaultCmd, FSharpAsync<CoreTypes.CoreMsg> computation)
      {
        this.defaultCmd = defaultCmd;
        this.computation = computation;
      }

      public override AsyncReturn Invoke(AsyncActivation<CoreTypes.CoreMsg> ctxt)
      {
        return AsyncPrimitives.TryWith<CoreTypes.CoreMsg>(ctxt, computation, new CommandErrorHandler(defaultCmd));
      }
    }

    //runs a command, falling back to the default message on error
    internal sealed class GuardedCommand : FSharpFunc<Unit, FSharpAsync<CoreTypes.CoreMsg>>
    {
      public CoreTypes.CoreMsg defaultCmd;
      public FSharpAsync<CoreTypes.CoreMsg> aCmd;

      internal GuardedCommand(CoreTypes.CoreMsg defaultCmd, FSharpAsync<CoreTypes.CoreMsg> aCmd)
      {
        this.defaultCmd = defaultCmd;
        this.aCmd = aCmd;
      }

      /// <summary>
      /// Unlike TimedCommand, this starts nothing and uses no timer or cancellation source; it only
      /// returns a computation for the caller to run.
      /// </summary>
      public override FSharpAsync<CoreTypes.CoreMsg> Invoke(Unit unitVar)
      {
        FSharpAsync<CoreTypes.CoreMsg> delayed = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<CoreTypes.CoreMsg>(new DelayedCommand(aCmd));
        return AsyncPrimitives.MakeAsync<CoreTypes.CoreMsg>(new CommandTryWith(defaultCmd, delayed));
      }
    }
  }
}
