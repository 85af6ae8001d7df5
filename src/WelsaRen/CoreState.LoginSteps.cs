/*
 * Builds the closures that carry a login flow and its follow-up commands in an Elmish-style
 * model/message loop. Each message is wrapped in a small continuation class that completes an F#
 * async with it, and each wait-then-continue step is joined through AsyncPrimitives.Bind. State
 * updates come back as AsyncUpdate messages holding an update function from CoreModel to a new
 * model and command list. A failed login result calls the caller's failure callback and then
 * clears one model flag. A retry first clears that flag and then dispatches a fresh LoginAttempt.
 * TimedDefaultCommand starts two asyncs that share a pair of cancellation sources.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Fabulous;

namespace WelsaRen {
  public static partial class CoreState {
    internal sealed partial class TimedDefaultCommand : FSharpFunc<Tuple<FSharpFunc<CoreTypes.CoreMsg, Unit>, FSharpFunc<Exception, Unit>, FSharpFunc<OperationCanceledException, Unit>>, Unit> {
      /// <summary>
      /// The tuple holds dispatch, the error callback and the cancel callback, in that order; only
      /// dispatch is passed on here. The method starts both asyncs and then returns at once, so the
      /// command never blocks the caller's loop.
      /// </summary>
      public override Unit Invoke(Tuple<FSharpFunc<CoreTypes.CoreMsg, Unit>, FSharpFunc<Exception, Unit>, FSharpFunc<OperationCanceledException, Unit>> tupledArg) {
        var dispatch = tupledArg.Item1;
        var onError = tupledArg.Item2;
        var onCancel = tupledArg.Item3;
        // The outer source's token is the one the loop below runs under. Both sources go to the
        // loop body and to the request body, so either body can cancel the other side.
        CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
        CancellationTokenSource innerCancellationTokenSource = new CancellationTokenSource();
        // Delay defers the run of DefaultCmdRunnerBody until the request body awaits this async,
        // so building it here does no work yet.
        FSharpAsync<CoreTypes.CoreMsg> fSharpAsync = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<CoreTypes.CoreMsg>(new DefaultCmdRunnerBody(defaultCmd, aCmd));
        FSharpAsync<Unit> fSharpAsyncLoop = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>(new TimeoutBody(defaultCmd, dispatch, cancellationTokenSource, innerCancellationTokenSource));
        // The loop is started first and tied to the outer token, so cancelling that source stops
        // it.
        FSharpAsync.Start(fSharpAsyncLoop, FSharpOption<CancellationToken>.Some(cancellationTokenSource.Token));
        // A null option is F#'s None, so the request body runs under the default cancellation
        // token rather than the outer one. The deferred command async is passed in for it to run.
        FSharpAsync.Start(ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>(new RequestBody(defaultCmd, dispatch, cancellationTokenSource, innerCancellationTokenSource, fSharpAsync)), null);
        // Null is the runtime value of F# unit.
        return null;
      }
    }
    [Serializable]
    internal sealed class DataChannelOpenedCmd : FSharpFunc<KeyValuePair<string, CoreTypes.Peer>, FSharpList<FSharpFunc<FSharpFunc<CoreTypes.CoreMsg, Unit>, Unit>>> {
      [System.Diagnostics.DebuggerNonUserCodeAttribute]
      internal DataChannelOpenedCmd() {
      }
      /// <summary>
      /// The dictionary key is ignored. Only a value read from the peer is wrapped, first in
      /// DataChannelOpened and then in RTCConfigMsg, and issued as a one-message command.
      /// </summary>
      public override FSharpList<FSharpFunc<FSharpFunc<CoreTypes.CoreMsg, Unit>, Unit>> Invoke(KeyValuePair<string, CoreTypes.Peer> peer) {
        return Cmd.ofMsg<CoreTypes.CoreMsg>(CoreTypes.CoreMsg.NewRTCConfigMsg(CoreTypes.RTCConfigMsg.NewDataChannelOpened(peer.Value.dbx)));
      }

      /// <summary>
      /// The class holds no state, so one shared instance serves every call.
      /// </summary>
      internal static readonly DataChannelOpenedCmd Instance = new DataChannelOpenedCmd();
    }
    [Serializable]
    internal sealed class AlreadyLoggedInUpdate : FSharpFunc<CoreTypes.CoreModel, Tuple<CoreTypes.CoreModel, FSharpList<FSharpFunc<FSharpFunc<CoreTypes.CoreMsg, Unit>, Unit>>>> {
      [System.Diagnostics.DebuggerNonUserCodeAttribute]
      internal AlreadyLoggedInUpdate() {
      }
      /// <summary>
      /// Returns the model unchanged with an empty command list. Applying it through AsyncUpdate
      /// leaves the state and the message queue as they were.
      /// </summary>
      public override Tuple<CoreTypes.CoreModel, FSharpList<FSharpFunc<FSharpFunc<CoreTypes.CoreMsg, Unit>, Unit>>> Invoke(CoreTypes.CoreModel model) {
        return new Tuple<CoreTypes.CoreModel, FSharpList<FSharpFunc<FSharpFunc<CoreTypes.CoreMsg, Unit>, Unit>>>(model, FSharpList<FSharpFunc<FSharpFunc<CoreTypes.CoreMsg, Unit>, Unit>>.Empty);
      }

      internal static readonly AlreadyLoggedInUpdate Instance = new AlreadyLoggedInUpdate();
    }
    [Serializable]
    internal sealed class ReturnAlreadyLoggedIn : FSharpFunc<AsyncActivation<CoreTypes.CoreMsg>, AsyncReturn> {
      [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
      public CoreTypes.CoreMsg value;
      [System.Diagnostics.DebuggerNonUserCodeAttribute]
      internal ReturnAlreadyLoggedIn(CoreTypes.CoreMsg value) {
        this.value = value;
      }
      /// <summary>
      /// Completes the async at once through the activation's success continuation, handing on the
      /// message captured at construction. The other Return classes below work the same way and
      /// differ only in which message they carry.
      /// </summary>
      public override AsyncReturn Invoke(AsyncActivation<CoreTypes.CoreMsg> ctxt) {
        return AsyncActivation<CoreTypes.CoreMsg>.Success(ctxt, value);
      }
    }
    [Serializable]
    internal sealed class ReturnLoginAgain : FSharpFunc<AsyncActivation<CoreTypes.CoreMsg>, AsyncReturn> {
      [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
      public CoreTypes.CoreMsg value;
      [System.Diagnostics.DebuggerNonUserCodeAttribute]
      internal ReturnLoginAgain(CoreTypes.CoreMsg value) {
        this.value = value;
      }
      public override AsyncReturn Invoke(AsyncActivation<CoreTypes.CoreMsg> ctxt) {
        return AsyncActivation<CoreTypes.CoreMsg>.Success(ctxt, value);
      }
    }
    [Serializable]
    internal sealed class LoginAgain : FSharpFunc<Unit, FSharpAsync<CoreTypes.CoreMsg>> {
      public FSharpFunc<string, Unit> onSuccess;

      public FSharpFunc<Unit, Unit> onFail;

      public Shared.LoginModel loginModel;
      [System.Diagnostics.DebuggerNonUserCodeAttribute]
      internal LoginAgain(FSharpFunc<string, Unit> onSuccess, FSharpFunc<Unit, Unit> onFail, Shared.LoginModel loginModel) {
        this.onSuccess = onSuccess;
        this.onFail = onFail;
        this.loginModel = loginModel;
      }
      /// <summary>
      /// The unit argument comes from the awaited step before it. LoginAttempt takes its fields in
      /// the order model, failure callback, success callback, which is not the constructor's order,
      /// so keep that order if either signature changes.
      /// </summary>
      public override FSharpAsync<CoreTypes.CoreMsg> Invoke(Unit _arg2) {
        CoreTypes.CoreMsg value = CoreTypes.CoreMsg.NewLoginAttempt(loginModel, onFail, onSuccess);
        ReturnLoginAgain func = new ReturnLoginAgain(value);
        return AsyncPrimitives.MakeAsync<CoreTypes.CoreMsg>(func);
      }
    }
    [Serializable]
    internal sealed class BindLoginWait : FSharpFunc<AsyncActivation<CoreTypes.CoreMsg>, AsyncReturn> {
      [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
      public FSharpAsync<Unit> computation;

      [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
      public FSharpFunc<Unit, FSharpAsync<CoreTypes.CoreMsg>> binder;
      [System.Diagnostics.DebuggerNonUserCodeAttribute]
      internal BindLoginWait(FSharpAsync<Unit> computation, FSharpFunc<Unit, FSharpAsync<CoreTypes.CoreMsg>> binder) {
        this.computation = computation;
        this.binder = binder;
      }
      /// <summary>
      /// Runs the unit-returning computation first and passes its result to the binder. The
      /// binder's async then supplies the message this whole step completes with. If the
      /// computation fails or is cancelled, the binder is never called.
      /// </summary>
      public override AsyncReturn Invoke(AsyncActivation<CoreTypes.CoreMsg> ctxt) {
        return AsyncPrimitives.Bind<CoreTypes.CoreMsg, Unit>(ctxt, computation, binder);
      }
    }
    [Serializable]
    internal sealed class BlankCredentialsUpdate : FSharpFunc<CoreTypes.CoreModel, Tuple<CoreTypes.CoreModel, FSharpList<FSharpFunc<FSharpFunc<CoreTypes.CoreMsg, Unit>, Unit>>>> {
      [System.Diagnostics.DebuggerNonUserCodeAttribute]
      internal BlankCredentialsUpdate() {
      }
      /// <summary>
      /// Rebuilds the model field by field and passes false as the fifteenth constructor argument;
      /// every other field is copied as it stands. Any new CoreModel field has to be added to this
      /// call and to the two matching copies below.
      /// </summary>
      public override Tuple<CoreTypes.CoreModel, FSharpList<FSharpFunc<FSharpFunc<CoreTypes.CoreMsg, Unit>, Unit>>> Invoke(CoreTypes.CoreModel model) {
        return new Tuple<CoreTypes.CoreModel, FSharpList<FSharpFunc<FSharpFunc<CoreTypes.CoreMsg, Unit>, Unit>>>(new CoreTypes.CoreModel(model.ddf, model.ddg, model.ddh, model.ddi, model.ddj, model.ddk, model.ddl, model.ddm, model.ddn, model.ddo, model.ddp, model.ddq, model.ddr, model.dds, false, model.ddu, model.ddv, model.ddw), FSharpList<FSharpFunc<FSharpFunc<CoreTypes.CoreMsg, Unit>, Unit>>.Empty);
      }

      internal static readonly BlankCredentialsUpdate Instance = new BlankCredentialsUpdate();
    }
    [Serializable]
    internal sealed class ReturnBlankCredentials : FSharpFunc<AsyncActivation<CoreTypes.CoreMsg>, AsyncReturn> {
      [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
      public CoreTypes.CoreMsg value;
      [System.Diagnostics.DebuggerNonUserCodeAttribute]
      internal ReturnBlankCredentials(CoreTypes.CoreMsg value) {
        this.value = value;
      }
      public override AsyncReturn Invoke(AsyncActivation<CoreTypes.CoreMsg> ctxt) {
        return AsyncActivation<CoreTypes.CoreMsg>.Success(ctxt, value);
      }
    }
    [Serializable]
    internal sealed class ClearFlagAndLoginAgain : FSharpFunc<CoreTypes.CoreModel, Tuple<CoreTypes.CoreModel, FSharpList<FSharpFunc<FSharpFunc<CoreTypes.CoreMsg, Unit>, Unit>>>> {
      public FSharpFunc<string, Unit> onSuccess;

      public FSharpFunc<Unit, Unit> onFail;

      public Shared.LoginModel loginModel;
      [System.Diagnostics.DebuggerNonUserCodeAttribute]
      internal ClearFlagAndLoginAgain(FSharpFunc<string, Unit> onSuccess, FSharpFunc<Unit, Unit> onFail, Shared.LoginModel loginModel) {
        this.onSuccess = onSuccess;
        this.onFail = onFail;
        this.loginModel = loginModel;
      }
      /// <summary>
      /// Uses the same flag-clearing copy as the blank-credentials update, but also returns a
      /// command holding a new LoginAttempt. Because of that, the retry is only dispatched after
      /// the updated model is in place. The retry reuses the captured credentials and both
      /// callbacks unchanged.
      /// </summary>
      public override Tuple<CoreTypes.CoreModel, FSharpList<FSharpFunc<FSharpFunc<CoreTypes.CoreMsg, Unit>, Unit>>> Invoke(CoreTypes.CoreModel model) {
        return new Tuple<CoreTypes.CoreModel, FSharpList<FSharpFunc<FSharpFunc<CoreTypes.CoreMsg, Unit>, Unit>>>(new CoreTypes.CoreModel(model.ddf, model.ddg, model.ddh, model.ddi, model.ddj, model.ddk, model.ddl, model.ddm, model.ddn, model.ddo, model.ddp, model.ddq, model.ddr, model.dds, false, model.ddu, model.ddv, model.ddw), Cmd.ofMsg<CoreTypes.CoreMsg>(CoreTypes.CoreMsg.NewLoginAttempt(loginModel, onFail, onSuccess)));
      }
    }
    [Serializable]
    internal sealed class ReturnRetryWithoutKeys : FSharpFunc<AsyncActivation<CoreTypes.CoreMsg>, AsyncReturn> {
      [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
      public CoreTypes.CoreMsg value;
      [System.Diagnostics.DebuggerNonUserCodeAttribute]
      internal ReturnRetryWithoutKeys(CoreTypes.CoreMsg value) {
        this.value = value;
      }
      public override AsyncReturn Invoke(AsyncActivation<CoreTypes.CoreMsg> ctxt) {
        return AsyncActivation<CoreTypes.CoreMsg>.Success(ctxt, value);
      }
    }
    [Serializable]
    internal sealed class RetryLoginWithoutKeys : FSharpFunc<Unit, FSharpAsync<CoreTypes.CoreMsg>> {
      public FSharpFunc<string, Unit> onSuccess;

      public FSharpFunc<Unit, Unit> onFail;

      public Shared.LoginModel loginModel;
      [System.Diagnostics.DebuggerNonUserCodeAttribute]
      internal RetryLoginWithoutKeys(FSharpFunc<string, Unit> onSuccess, FSharpFunc<Unit, Unit> onFail, Shared.LoginModel loginModel) {
        this.onSuccess = onSuccess;
        this.onFail = onFail;
        this.loginModel = loginModel;
      }
      /// <summary>
      /// Does not dispatch LoginAttempt directly. It returns an AsyncUpdate that wraps
      /// ClearFlagAndLoginAgain, so the flag is cleared in the model before the new attempt message
      /// enters the loop.
      /// </summary>
      public override FSharpAsync<CoreTypes.CoreMsg> Invoke(Unit _arg3) {
        CoreTypes.CoreMsg value = CoreTypes.CoreMsg.NewAsyncUpdate(new ClearFlagAndLoginAgain(onSuccess, onFail, loginModel));
        ReturnRetryWithoutKeys func = new ReturnRetryWithoutKeys(value);
        return AsyncPrimitives.MakeAsync<CoreTypes.CoreMsg>(func);
      }
    }
    [Serializable]
    internal sealed class BindKeysWait : FSharpFunc<AsyncActivation<CoreTypes.CoreMsg>, AsyncReturn> {
      [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
      public FSharpAsync<Unit> computation;

      [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
      public FSharpFunc<Unit, FSharpAsync<CoreTypes.CoreMsg>> binder;
      [System.Diagnostics.DebuggerNonUserCodeAttribute]
      internal BindKeysWait(FSharpAsync<Unit> computation, FSharpFunc<Unit, FSharpAsync<CoreTypes.CoreMsg>> binder) {
        this.computation = computation;
        this.binder = binder;
      }
      /// <summary>
      /// Same bind shape as BindLoginWait. Here the binder is the keyless retry step, which runs
      /// only after the awaited computation completes normally.
      /// </summary>
      public override AsyncReturn Invoke(AsyncActivation<CoreTypes.CoreMsg> ctxt) {
        return AsyncPrimitives.Bind<CoreTypes.CoreMsg, Unit>(ctxt, computation, binder);
      }
    }
    /// <summary>
    /// Same field-clearing update as BlankCredentialsUpdate but kept as its own instance; it is used on the
    /// failed-login path.
    /// </summary>
    [Serializable]
    internal sealed class LoginRefusedUpdate : FSharpFunc<CoreTypes.CoreModel, Tuple<CoreTypes.CoreModel, FSharpList<FSharpFunc<FSharpFunc<CoreTypes.CoreMsg, Unit>, Unit>>>> {
      [System.Diagnostics.DebuggerNonUserCodeAttribute]
      internal LoginRefusedUpdate() {
      }
      /// <summary>
      /// Like the other flag-clearing updates, this returns no commands, so the refused path stops
      /// here with no further messages.
      /// </summary>
      public override Tuple<CoreTypes.CoreModel, FSharpList<FSharpFunc<FSharpFunc<CoreTypes.CoreMsg, Unit>, Unit>>> Invoke(CoreTypes.CoreModel model) {
        return new Tuple<CoreTypes.CoreModel, FSharpList<FSharpFunc<FSharpFunc<CoreTypes.CoreMsg, Unit>, Unit>>>(new CoreTypes.CoreModel(model.ddf, model.ddg, model.ddh, model.ddi, model.ddj, model.ddk, model.ddl, model.ddm, model.ddn, model.ddo, model.ddp, model.ddq, model.ddr, model.dds, false, model.ddu, model.ddv, model.ddw), FSharpList<FSharpFunc<FSharpFunc<CoreTypes.CoreMsg, Unit>, Unit>>.Empty);
      }

      /// <summary>
      /// The update holds no state, so one shared instance is reused for every refused login.
      /// </summary>
      internal static readonly LoginRefusedUpdate Instance = new LoginRefusedUpdate();
    }
    [Serializable]
    internal sealed class ReturnLoginRefused : FSharpFunc<AsyncActivation<CoreTypes.CoreMsg>, AsyncReturn> {
      [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
      public CoreTypes.CoreMsg value;
      [System.Diagnostics.DebuggerNonUserCodeAttribute]
      internal ReturnLoginRefused(CoreTypes.CoreMsg value) {
        this.value = value;
      }
      public override AsyncReturn Invoke(AsyncActivation<CoreTypes.CoreMsg> ctxt) {
        return AsyncActivation<CoreTypes.CoreMsg>.Success(ctxt, value);
      }
    }
    [Serializable]
    internal sealed class LoginResultReceived : FSharpFunc<FSharpResult<Shared.TokenResult, FSharpList<Shared.LoginError>>, FSharpAsync<CoreTypes.CoreMsg>> {
      /// <summary>
      /// This is the model captured when the request was built. The success path passes it to
      /// handleLoginToken, so it may be older than the model current when the result arrives.
      /// </summary>
      public CoreTypes.CoreModel model;

      public FSharpFunc<string, Unit> onSuccess;

      public FSharpFunc<Unit, Unit> onFail;
      [System.Diagnostics.DebuggerNonUserCodeAttribute]
      internal LoginResultReceived(CoreTypes.CoreModel model, FSharpFunc<string, Unit> onSuccess, FSharpFunc<Unit, Unit> onFail) {
        this.model = model;
        this.onSuccess = onSuccess;
        this.onFail = onFail;
      }
      /// <summary>
      /// An Ok result passes the token result, the captured model and both callbacks to
      /// handleLoginToken, and that function's async becomes this step's result.
      /// </summary>
      public override FSharpAsync<CoreTypes.CoreMsg> Invoke(FSharpResult<Shared.TokenResult, FSharpList<Shared.LoginError>> _arg5) {
        if (_arg5.IsOk) {
          return handleLoginToken(_arg5.ResultValue, model, onSuccess, onFail);
        }
        // On an Error result, the failure callback runs right away inside the async continuation,
        // before the flag-clearing update reaches the model. The list of login errors is not read.
        onFail.Invoke(null);
        // The refused path then completes with an AsyncUpdate message, so the flag is cleared
        // through the normal update loop rather than in place.
        CoreTypes.CoreMsg value = CoreTypes.CoreMsg.NewAsyncUpdate(LoginRefusedUpdate.Instance);
        ReturnLoginRefused func = new ReturnLoginRefused(value);
        return AsyncPrimitives.MakeAsync<CoreTypes.CoreMsg>(func);
      }
    }
    [Serializable]
    internal sealed class BindLoginResult : FSharpFunc<AsyncActivation<CoreTypes.CoreMsg>, AsyncReturn> {
      [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
      public FSharpAsync<FSharpResult<Shared.TokenResult, FSharpList<Shared.LoginError>>> computation;

      [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
      public FSharpFunc<FSharpResult<Shared.TokenResult, FSharpList<Shared.LoginError>>, FSharpAsync<CoreTypes.CoreMsg>> binder;
      [System.Diagnostics.DebuggerNonUserCodeAttribute]
      internal BindLoginResult(FSharpAsync<FSharpResult<Shared.TokenResult, FSharpList<Shared.LoginError>>> computation, FSharpFunc<FSharpResult<Shared.TokenResult, FSharpList<Shared.LoginError>>, FSharpAsync<CoreTypes.CoreMsg>> binder) {
        this.computation = computation;
        this.binder = binder;
      }
      /// <summary>
      /// Waits for the login request's Result and hands it to the binder, normally
      /// LoginResultReceived. An exception in the request skips the binder and goes to the
      /// activation's error path.
      /// </summary>
      public override AsyncReturn Invoke(AsyncActivation<CoreTypes.CoreMsg> ctxt) {
        return AsyncPrimitives.Bind<CoreTypes.CoreMsg, FSharpResult<Shared.TokenResult, FSharpList<Shared.LoginError>>>(ctxt, computation, binder);
      }
    }
    [Serializable]
    internal sealed partial class LoginWithDevice : FSharpFunc<Shared.DeviceRegistration, FSharpAsync<CoreTypes.CoreMsg>> {
      /// <summary>
      /// The model is captured when the closure is built and is not refreshed later.
      /// </summary>
      public CoreTypes.CoreModel model;

      public FSharpFunc<string, Unit> onSuccess;

      public FSharpFunc<Unit, Unit> onFail;

      /// <summary>
      /// These are the credentials used to build this step. They are kept so that later steps in
      /// the chain can send them again.
      /// </summary>
      public Shared.LoginModel loginModel;
      [System.Diagnostics.DebuggerNonUserCodeAttribute]
      internal LoginWithDevice(CoreTypes.CoreModel model, FSharpFunc<string, Unit> onSuccess, FSharpFunc<Unit, Unit> onFail, Shared.LoginModel loginModel) {
        this.model = model;
        this.onSuccess = onSuccess;
        this.onFail = onFail;
        this.loginModel = loginModel;
      }
    }
  }
}
