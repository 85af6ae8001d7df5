/*
 * Hand-built F# async closures that drive a login. LoginAttempt picks one outcome per call: report
 * an existing session, wait and retry while another login runs, fail on blank credentials, or
 * start device sign-in under a TryWith that routes exceptions to RetryFailureHandler.
 * RunLoginOnNewThread moves a login workflow onto a fresh thread and turns any exception into a
 * message via defaultError. RunLoginRequest and StartTimeout race a request against a 500-second
 * timer. They share one success callback and two CancellationTokenSources: each side cancels the
 * other's source before reporting, and a side whose own source is already cancelled stays silent.
 */
namespace WelsaRen {
using Newtonsoft.Json;
using SIPSorcery.Net;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Security.Cryptography;
using System.Threading;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Shared;

public static partial class CoreState {

    internal sealed partial class TryLoginWithRetry : FSharpFunc<AsyncActivation<CoreTypes.CoreMsg>, AsyncReturn> {
      /// <summary>
      /// Runs the stored sign-in computation. If it throws, RetryFailureHandler receives the
      /// exception along with the same onSuccess, onFail and loginModel, so a retry can still
      /// report through the original callbacks.
      /// </summary>
      public override AsyncReturn Invoke(AsyncActivation<CoreTypes.CoreMsg> ctxt) => AsyncPrimitives.TryWith<CoreTypes.CoreMsg>(ctxt, 
          this.computation, new RetryFailureHandler(this.onSuccess, this.onFail, this.loginModel));
    }

    /// <summary>
    /// Closure that is invoked with unit to produce the login workflow. The checks in Invoke run in
    /// a fixed order: an existing session wins over a login in progress, and both win over blank
    /// credentials.
    /// </summary>
    internal sealed class LoginAttempt : FSharpFunc<Unit, FSharpAsync<CoreTypes.CoreMsg>> {
      /// <summary>
      /// Invoke treats a non-null ddo as an existing session, whose Token goes to onSuccess, and a
      /// true ddt as a login already running.
      /// </summary>
      public CoreTypes.CoreModel model;
      
      /// <summary>
      /// Takes a token string. Invoke calls it directly only in the already-logged-in case;
      /// otherwise it is passed on to the later steps.
      /// </summary>
      public FSharpFunc<string, Unit> onSuccess;
      
      /// <summary>
      /// Invoke calls it directly only for blank credentials; otherwise it is passed on to
      /// LoginAgain, DeviceLoginStep and the retry handler.
      /// </summary>
      public FSharpFunc<Unit, Unit> onFail;
      
      public LoginModel loginModel;
      
      internal LoginAttempt(CoreTypes.CoreModel model, FSharpFunc<string, Unit> onSuccess, FSharpFunc<Unit, Unit> onFail, LoginModel loginModel) {
        this.model = model;
        this.onSuccess = onSuccess;
        this.onFail = onFail;
        this.loginModel = loginModel;
      }
      
      /// <summary>
      /// In the already-logged-in and blank-credential branches, the callback fires as soon as
      /// Invoke runs, before the returned workflow is started. The workflow then only yields the
      /// matching AsyncUpdate message.
      /// </summary>
      public override FSharpAsync<CoreTypes.CoreMsg> Invoke(Unit unitVar) {
        PrintfFormat<Unit, TextWriter, Unit, Unit, Unit> a;
        CoreTypes.CoreMsg b;
        // ddo is compared as an object because an empty F# option is represented as null. A
        // non-null value carries the session whose Token is handed back.
        if ((object)this.model.ddo != null) {
          a = new PrintfFormat<Unit, TextWriter, Unit, Unit, Unit>("Already logged in");
          PrintfModule.PrintFormatLineToTextWriter<Unit>(Console.Out, a);
          this.onSuccess.Invoke(this.model.ddo.Value.Token);
          b = CoreTypes.CoreMsg.NewAsyncUpdate(AlreadyLoggedInUpdate.Instance);
          return AsyncPrimitives.MakeAsync<CoreTypes.CoreMsg>(new ReturnAlreadyLoggedIn(b));
        }
        FSharpAsync<Unit> c;
        FSharpFunc<Unit, FSharpAsync<CoreTypes.CoreMsg>> d;
        // Another login is in progress; rather than start a second one, wait 500 ms and let LoginAgain
        // retry with the same callbacks and credentials.
        if (this.model.ddt) {
          a = new PrintfFormat<Unit, TextWriter, Unit, Unit, Unit>("Login process already happening, checking again after sleep");
          PrintfModule.PrintFormatLineToTextWriter<Unit>(Console.Out, a);
          c = FSharpAsync.Sleep(500);
          d = new LoginAgain(this.onSuccess, this.onFail, this.loginModel);
          return AsyncPrimitives.MakeAsync<CoreTypes.CoreMsg>(new BindLoginWait(c, d));
        }
        // Whitespace-only input counts as blank. For example, a Username of "  " fails here with
        // any Password, and no sign-in is attempted.
        if (String.IsNullOrWhiteSpace(this.loginModel.Username) || String.IsNullOrWhiteSpace(this.loginModel.Password)) {
          this.onFail.Invoke((Unit)null);
          b = CoreTypes.CoreMsg.NewAsyncUpdate(BlankCredentialsUpdate.Instance);
          return AsyncPrimitives.MakeAsync<CoreTypes.CoreMsg>(new ReturnBlankCredentials(b));
        }
        // Delay defers building the sign-in until the workflow starts, so DeviceLoginStep's work
        // and any exception it raises fall inside the TryWith below.
        var e = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<CoreTypes.CoreMsg>(new DeviceLoginStep(this.model, this.onSuccess, this.onFail, this.loginModel));
        // TryLoginWithRetry wraps the sign-in in TryWith, so an exception during sign-in is routed to RetryFailureHandler with
        // the same callbacks instead of escaping.
        return AsyncPrimitives.MakeAsync<CoreTypes.CoreMsg>(new TryLoginWithRetry(this.onSuccess, this.onFail, this.loginModel, e));
      }
    }

    /// <summary>
    /// Lets an already-built workflow be passed to Delay; each call simply hands back the stored
    /// loginAsync.
    /// </summary>
    internal sealed class ReturnLoginAsync : FSharpFunc<Unit, FSharpAsync<CoreTypes.CoreMsg>> {
      public FSharpAsync<CoreTypes.CoreMsg> loginAsync;
      internal ReturnLoginAsync(FSharpAsync<CoreTypes.CoreMsg> loginAsync) {
        this.loginAsync = loginAsync;
      }
      
      public override FSharpAsync<CoreTypes.CoreMsg> Invoke(Unit unitVar) => loginAsync;
    }

    /// <summary>
    /// Completes at once with the given message through the activation's success continuation,
    /// without starting any other work.
    /// </summary>
    internal sealed class DefaultCmdStep : FSharpFunc<AsyncActivation<CoreTypes.CoreMsg>, AsyncReturn> {
      public CoreTypes.CoreMsg defaultCmd;
      internal DefaultCmdStep(CoreTypes.CoreMsg defaultCmd) {
        this.defaultCmd = defaultCmd;
      }
        public override AsyncReturn Invoke(AsyncActivation<CoreTypes.CoreMsg> ctxt)
        {
            return AsyncActivation<CoreTypes.CoreMsg>.Success(ctxt, defaultCmd);
        }
    }

    /// <summary>
    /// Turns any exception from the wrapped request into a message built by defaultError from the default
    /// message, so the workflow always completes with a message.
    /// </summary>
    internal sealed class ShowErrorHandler : FSharpFunc<Exception, FSharpOption<FSharpAsync<CoreTypes.CoreMsg>>> {
      public CoreTypes.CoreMsg defaultCmd;
      internal ShowErrorHandler(CoreTypes.CoreMsg defaultCmd) {
        this.defaultCmd = defaultCmd;
      }
      
      public override FSharpOption<FSharpAsync<CoreTypes.CoreMsg>> Invoke(Exception exn) => FSharpOption<FSharpAsync<CoreTypes.CoreMsg>>.Some(CoreState.defaultError(this.defaultCmd, exn));
    }

    /// <summary>
    /// Runs computation so that any exception is caught by ShowErrorHandler and replaced with a
    /// message built from defaultCmd.
    /// </summary>
    internal sealed class TryLoginWithDefault : FSharpFunc<AsyncActivation<CoreTypes.CoreMsg>, AsyncReturn> {
      public CoreTypes.CoreMsg defaultCmd;
      
      public FSharpAsync<CoreTypes.CoreMsg> computation;
      internal TryLoginWithDefault(CoreTypes.CoreMsg defaultCmd, FSharpAsync<CoreTypes.CoreMsg> computation) {
        this.defaultCmd = defaultCmd;
        this.computation = computation;
      }
      
      public override AsyncReturn Invoke(AsyncActivation<CoreTypes.CoreMsg> ctxt) => AsyncPrimitives.TryWith<CoreTypes.CoreMsg>(ctxt, 
          this.computation, new ShowErrorHandler(this.defaultCmd));
    }

    /// <summary>
    /// Continuation that runs after the thread switch. It places loginAsync inside
    /// TryLoginWithDefault, so a failure on the new thread becomes an error message instead of
    /// escaping.
    /// </summary>
    internal sealed class AfterThreadSwitch : FSharpFunc<Unit, FSharpAsync<CoreTypes.CoreMsg>> {
      public FSharpAsync<CoreTypes.CoreMsg> loginAsync;
      
      public CoreTypes.CoreMsg defaultCmd;
      internal AfterThreadSwitch(FSharpAsync<CoreTypes.CoreMsg> loginAsync, CoreTypes.CoreMsg defaultCmd) {
        this.loginAsync = loginAsync;
        this.defaultCmd = defaultCmd;
      }
      
      public override FSharpAsync<CoreTypes.CoreMsg> Invoke(Unit _arg1) {
        // Delay makes the stored workflow start from within the TryWith rather than before it.
        var a = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<CoreTypes.CoreMsg>(new ReturnLoginAsync(this.loginAsync));
        return AsyncPrimitives.MakeAsync<CoreTypes.CoreMsg>(new TryLoginWithDefault(this.defaultCmd, a));
      }
    }

    /// <summary>
    /// Bind adapter: runs a unit workflow, then continues with binder to produce a CoreMsg.
    /// BindUnitToUnit does the same when the continuation returns unit.
    /// </summary>
    internal sealed class BindUnitToMsg : FSharpFunc<AsyncActivation<CoreTypes.CoreMsg>, AsyncReturn> {
      public FSharpAsync<Unit> computation;
      
      public FSharpFunc<Unit, FSharpAsync<CoreTypes.CoreMsg>> binder;
      internal BindUnitToMsg(FSharpAsync<Unit> computation, FSharpFunc<Unit, FSharpAsync<CoreTypes.CoreMsg>> binder) {
        this.computation = computation;
        this.binder = binder;
      }
      
      public override AsyncReturn Invoke(AsyncActivation<CoreTypes.CoreMsg> ctxt) => AsyncPrimitives.Bind<CoreTypes.CoreMsg, Unit>(ctxt, 
          this.computation, 
          this.binder);
    }

    /// <summary>
    /// Builds the sequence switch-to-new-thread, then AfterThreadSwitch, so the login and its error
    /// handling run off the caller's thread.
    /// </summary>
    internal sealed class RunLoginOnNewThread : FSharpFunc<Unit, FSharpAsync<CoreTypes.CoreMsg>> {
      public FSharpAsync<CoreTypes.CoreMsg> loginAsync;
      
      public CoreTypes.CoreMsg defaultCmd;
      internal RunLoginOnNewThread(FSharpAsync<CoreTypes.CoreMsg> loginAsync, CoreTypes.CoreMsg defaultCmd) {
        this.loginAsync = loginAsync;
        this.defaultCmd = defaultCmd;
      }
      
      public override FSharpAsync<CoreTypes.CoreMsg> Invoke(Unit unitVar) {
        var a = FSharpAsync.SwitchToNewThread();
        FSharpFunc<Unit, FSharpAsync<CoreTypes.CoreMsg>> b = new AfterThreadSwitch(this.loginAsync, this.defaultCmd);
        return AsyncPrimitives.MakeAsync<CoreTypes.CoreMsg>(new BindUnitToMsg(a, b));
      }
    }

    /// <summary>
    /// Runs when the timer's sleep ends. If the request side has already cancelled cancelTimeout,
    /// it does nothing. Otherwise it cancels the request and reports defaultCmd through success.
    /// </summary>
    internal sealed class LoginTimeoutElapsed : FSharpFunc<Unit, FSharpAsync<Unit>> {
      public CoreTypes.CoreMsg defaultCmd;
      
      public FSharpFunc<CoreTypes.CoreMsg, Unit> success;
      
      /// <summary>
      /// Cancelled by RequestCompleted when a result arrives. Checking it here keeps the timer
      /// silent once the request has won.
      /// </summary>
      public CancellationTokenSource cancelTimeout;
      
      /// <summary>
      /// Cancelled here on timeout, so RequestCompleted ignores a result that arrives later.
      /// </summary>
      public CancellationTokenSource cancelRequest;
      internal LoginTimeoutElapsed(CoreTypes.CoreMsg defaultCmd, FSharpFunc<CoreTypes.CoreMsg, Unit> success, CancellationTokenSource cancelTimeout, CancellationTokenSource cancelRequest) {
        this.defaultCmd = defaultCmd;
        this.success = success;
        this.cancelTimeout = cancelTimeout;
        this.cancelRequest = cancelRequest;
      }
      
      public override FSharpAsync<Unit> Invoke(Unit _arg3) {
        if (this.cancelTimeout.IsCancellationRequested) {
        } else {
          this.cancelRequest.Cancel();
          this.success.Invoke(this.defaultCmd);
          return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
        }
        return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
      }
    }

    internal sealed class BindUnitToUnit : FSharpFunc<AsyncActivation<Unit>, AsyncReturn> {
      public FSharpAsync<Unit> computation;
      
      public FSharpFunc<Unit, FSharpAsync<Unit>> binder;
      internal BindUnitToUnit(FSharpAsync<Unit> computation, FSharpFunc<Unit, FSharpAsync<Unit>> binder) {
        this.computation = computation;
        this.binder = binder;
      }
      
      public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt) => AsyncPrimitives.Bind<Unit, Unit>(ctxt, 
          this.computation, 
          this.binder);
    }

    /// <summary>
    /// Timer half of the race: sleeps, then hands the same callback and sources to
    /// LoginTimeoutElapsed.
    /// </summary>
    internal sealed class StartTimeout : FSharpFunc<Unit, FSharpAsync<Unit>> {
      public CoreTypes.CoreMsg defaultCmd;
      
      public FSharpFunc<CoreTypes.CoreMsg, Unit> success;
      
      public CancellationTokenSource cancelTimeout;
      
      public CancellationTokenSource cancelRequest;
      internal StartTimeout(CoreTypes.CoreMsg defaultCmd, FSharpFunc<CoreTypes.CoreMsg, Unit> success, CancellationTokenSource cancelTimeout, CancellationTokenSource cancelRequest) {
        this.defaultCmd = defaultCmd;
        this.success = success;
        this.cancelTimeout = cancelTimeout;
        this.cancelRequest = cancelRequest;
      }
      
      public override FSharpAsync<Unit> Invoke(Unit unitVar) {
        // 500000 ms is 500 seconds, so defaultCmd is reported after 8 minutes 20 seconds unless
        // the request finishes first.
        var a = FSharpAsync.Sleep(500000);
        FSharpFunc<Unit, FSharpAsync<Unit>> b = new LoginTimeoutElapsed(this.defaultCmd, this.success, this.cancelTimeout, this.cancelRequest);
        return AsyncPrimitives.MakeAsync<Unit>(new BindUnitToUnit(a, b));
      }
    }

    /// <summary>
    /// Receives the request's result. If the timeout has already cancelled cancelRequest, the
    /// result is dropped. Otherwise it cancels the timer's source and then passes res to success.
    /// </summary>
    internal sealed class RequestCompleted : FSharpFunc<CoreTypes.CoreMsg, FSharpAsync<Unit>> {
      public FSharpFunc<CoreTypes.CoreMsg, Unit> success;
      
      public CancellationTokenSource cancelTimeout;
      
      public CancellationTokenSource cancelRequest;
      internal RequestCompleted(FSharpFunc<CoreTypes.CoreMsg, Unit> success, CancellationTokenSource cancelTimeout, CancellationTokenSource cancelRequest) {
        this.success = success;
        this.cancelTimeout = cancelTimeout;
        this.cancelRequest = cancelRequest;
      }
      
      public override FSharpAsync<Unit> Invoke(CoreTypes.CoreMsg res) {
        if (this.cancelRequest.IsCancellationRequested) {
        } else {
          // Cancelling before calling success means a timer that wakes during or after the
          // callback sees the cancellation and does not report defaultCmd as well.
          this.cancelTimeout.Cancel();
          this.success.Invoke(res);
          return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
        }
        return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
      }
    }

    /// <summary>
    /// Binds the runner's CoreMsg result into a continuation that returns unit; here that
    /// continuation is RequestCompleted.
    /// </summary>
    internal sealed class BindLoginRunner : FSharpFunc<AsyncActivation<Unit>, AsyncReturn> {
      public FSharpAsync<CoreTypes.CoreMsg> runner;
      
      public FSharpFunc<CoreTypes.CoreMsg, FSharpAsync<Unit>> binder;
      internal BindLoginRunner(FSharpAsync<CoreTypes.CoreMsg> runner, FSharpFunc<CoreTypes.CoreMsg, FSharpAsync<Unit>> binder) {
        this.runner = runner;
        this.binder = binder;
      }
      
      public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt) => AsyncPrimitives.Bind<Unit, CoreTypes.CoreMsg>(ctxt, 
          this.runner, 
          this.binder);
    }

    /// <summary>
    /// Request half of the race: runs runner and passes its message to RequestCompleted. success
    /// and both sources must be the same instances given to StartTimeout, because each side learns
    /// of the other only through them.
    /// </summary>
    internal sealed class RunLoginRequest : FSharpFunc<Unit, FSharpAsync<Unit>> {
      public FSharpFunc<CoreTypes.CoreMsg, Unit> success;
      
      public CancellationTokenSource cancelTimeout;
      
      public CancellationTokenSource cancelRequest;
      
      public FSharpAsync<CoreTypes.CoreMsg> runner;
      internal RunLoginRequest(FSharpFunc<CoreTypes.CoreMsg, Unit> success, CancellationTokenSource cancelTimeout, CancellationTokenSource cancelRequest, FSharpAsync<CoreTypes.CoreMsg> runner) {
        this.success = success;
        this.cancelTimeout = cancelTimeout;
        this.cancelRequest = cancelRequest;
        this.runner = runner;
      }
      
      public override FSharpAsync<Unit> Invoke(Unit unitVar) {
        FSharpFunc<CoreTypes.CoreMsg, FSharpAsync<Unit>> a = new RequestCompleted(this.success, this.cancelTimeout, this.cancelRequest);
        return AsyncPrimitives.MakeAsync<Unit>(new BindLoginRunner(this.runner, a));
      }
    }
  }
}
