/*
 * Builds the asynchronous steps of a login that uses a device registration. Each step is a
 * function object that the F# async primitives bind, guard or complete. The device path first
 * checks model.ddf.PublicStr: when it is set, a registration is generated and sent with the
 * credentials to API.Login; when it is not, the step sleeps and hands over to a retry. Guarded
 * logins catch every exception and recover, either by waiting and retrying or by probing the
 * server through API.Ticks. Recovery ends in AsyncUpdate messages whose model updates set one
 * CoreModel flag to false and, on retry, queue a fresh LoginAttempt. The onSuccess, onFail and
 * loginModel values are passed along unchanged by each object that holds them.
 */
using System;
using System.Diagnostics;
using System.IO;
using static WelsaRen.CoreTypes;
using Fabulous;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Shared;

namespace WelsaRen;

public static partial class CoreState
{
    internal sealed partial class LoginWithDevice : FSharpFunc<DeviceRegistration, FSharpAsync<CoreMsg>>
    {
        /// <summary>
        /// Runs once device generation has produced a registration, pairing it with the stored
        /// credentials.
        /// </summary>
        public override FSharpAsync<CoreMsg> Invoke(DeviceRegistration device)
        {
            // Login receives the user's credentials together with the device registration, and the
            // result is bound through LoginResultReceived, which holds the same model and callbacks.
            var computation = API.Login.Invoke(new Tuple<LoginModel, DeviceRegistration>(loginModel, device));
            var binder = new LoginResultReceived(model, onSuccess, onFail);
            // The bind runs only when the returned async is started, and an exception from the
            // Login computation skips LoginResultReceived and reaches whatever TryWith encloses
            // this async.
            return AsyncPrimitives.MakeAsync(new BindLoginResult(computation, binder));
        }
    }

    /// <summary>
    /// Async body that runs the device-generation computation and then hands the resulting
    /// DeviceRegistration to the binder. With a LoginWithDevice binder, generation and login become
    /// one async.
    /// </summary>
    [Serializable]
    internal sealed class BindDeviceLogin : FSharpFunc<AsyncActivation<CoreMsg>, AsyncReturn>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpAsync<DeviceRegistration> computation;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpFunc<DeviceRegistration, FSharpAsync<CoreMsg>> binder;

        [DebuggerNonUserCode]
        internal BindDeviceLogin(FSharpAsync<DeviceRegistration> computation, FSharpFunc<DeviceRegistration, FSharpAsync<CoreMsg>> binder)
        {
            this.computation = computation;
            this.binder = binder;
        }

        public override AsyncReturn Invoke(AsyncActivation<CoreMsg> ctxt)
        {
            // Bind continues on the same activation context, so the outer async's exception and
            // cancellation continuations also cover the binder's async.
            return AsyncPrimitives.Bind(ctxt, this.computation, this.binder);
        }
    }

    /// <summary>
    /// Entry step of the device login, invoked with unit. It chooses one of two chains from the
    /// model snapshot captured when the step was built.
    /// </summary>
    [Serializable]
    internal sealed class DeviceLoginStep : FSharpFunc<Unit, FSharpAsync<CoreMsg>>
    {
        /// <summary>
        /// Snapshot used both for the PublicStr check and for device generation; changes made to
        /// the model after construction are not seen by this step.
        /// </summary>
        public CoreModel model;

        public FSharpFunc<string, Unit> onSuccess;

        public FSharpFunc<Unit, Unit> onFail;

        public LoginModel loginModel;

        [DebuggerNonUserCode]
        internal DeviceLoginStep(CoreModel model, FSharpFunc<string, Unit> onSuccess, FSharpFunc<Unit, Unit> onFail, LoginModel loginModel)
        {
            this.model = model;
            this.onSuccess = onSuccess;
            this.onFail = onFail;
            this.loginModel = loginModel;
        }

        public override FSharpAsync<CoreMsg> Invoke(Unit unit)
        {
            FSharpAsync<Unit> computation;
            FSharpFunc<Unit, FSharpAsync<CoreMsg>> binder;
            // An empty or null PublicStr means the device keys are not ready yet, so this branch
            // waits 500 ms and hands off to RetryLoginWithoutKeys instead of logging in; the other branch generates
            // the device registration first and then logs in with it.
            if (string.IsNullOrEmpty(model.ddf.PublicStr))
            {
                computation = FSharpAsync.Sleep(500);
                binder = new RetryLoginWithoutKeys(onSuccess, onFail, loginModel);
                return AsyncPrimitives.MakeAsync(new BindKeysWait(computation, binder));
            }

            // generateDevice receives the same captured model, so it works from the snapshot whose
            // PublicStr was just found non-empty.
            var generateDevice = CoreState.generateDevice(model);
            var binderDevice = new LoginWithDevice(model, onSuccess, onFail, loginModel);
            return AsyncPrimitives.MakeAsync(new BindDeviceLogin(generateDevice, binderDevice));
        }
    }

    /// <summary>
    /// Wrapper that forwards a string to the stored callback and returns its Unit result unchanged,
    /// adding no behaviour of its own.
    /// </summary>
    [Serializable]
    internal sealed class StringCallback : FSharpFunc<string, Unit>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpFunc<string, Unit> callback;

        [DebuggerNonUserCode]
        internal StringCallback(FSharpFunc<string, Unit> callback)
        {
            this.callback = callback;
        }

        public override Unit Invoke(string text)
        {
            return callback.Invoke(text);
        }
    }

    /// <summary>
    /// Partially applies a curried two-string function: Invoke takes the first string and returns a
    /// one-string function. For example, Invoke("a") yields a StringCallback that, called with "b",
    /// runs curried("a")("b").
    /// </summary>
    [Serializable]
    internal sealed class CurriedStringCallback : FSharpFunc<string, FSharpFunc<string, Unit>>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpFunc<string, FSharpFunc<string, Unit>> curried;

        [DebuggerNonUserCode]
        internal CurriedStringCallback(FSharpFunc<string, FSharpFunc<string, Unit>> curried)
        {
            this.curried = curried;
        }

        public override FSharpFunc<string, Unit> Invoke(string first)
        {
            var callback = this.curried.Invoke(first);
            return new StringCallback(callback);
        }
    }

    /// <summary>
    /// Model update used after a failed server check. It rebuilds CoreModel, copying every field
    /// except the argument between dds and ddu, which it sets to false. It returns an empty command
    /// list, so no further message follows.
    /// </summary>
    [Serializable]
    internal sealed class ClearFlagUpdate : FSharpFunc<CoreModel, Tuple<CoreModel, FSharpList<FSharpFunc<FSharpFunc<CoreMsg, Unit>, Unit>>>>
    {
        /// <summary>
        /// Holds no state, so this one shared instance serves every failure message.
        /// </summary>
        internal static readonly ClearFlagUpdate Instance = new ClearFlagUpdate();

        [DebuggerNonUserCode]
        internal ClearFlagUpdate()
        {
        }

        public override Tuple<CoreModel, FSharpList<FSharpFunc<FSharpFunc<CoreMsg, Unit>, Unit>>> Invoke(CoreModel model)
        {
            return new Tuple<CoreModel, FSharpList<FSharpFunc<FSharpFunc<CoreMsg, Unit>, Unit>>>(new CoreModel(model.ddf, model.ddg, model.ddh, model.ddi, model.ddj, model.ddk, model.ddl, model.ddm, model.ddn, model.ddo, model.ddp, model.ddq, model.ddr, model.dds, false, model.ddu, model.ddv, model.ddw), FSharpList<FSharpFunc<FSharpFunc<CoreMsg, Unit>, Unit>>.Empty);
        }
    }

    /// <summary>
    /// Async body that completes at once with a preset message and awaits nothing.
    /// </summary>
    [Serializable]
    internal sealed class ReturnFailMsg : FSharpFunc<AsyncActivation<CoreMsg>, AsyncReturn>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public CoreMsg value;

        [DebuggerNonUserCode]
        internal ReturnFailMsg(CoreMsg value)
        {
            this.value = value;
        }

        public override AsyncReturn Invoke(AsyncActivation<CoreMsg> ctxt)
        {
            return AsyncActivation<CoreMsg>.Success(ctxt, value);
        }
    }

    /// <summary>
    /// Continuation after the server probe. It runs whatever the probe returned, because that
    /// result was discarded before binding.
    /// </summary>
    [Serializable]
    internal sealed class ServerCheckFailed : FSharpFunc<Unit, FSharpAsync<CoreMsg>>
    {
        public FSharpFunc<Unit, Unit> onFail;

        [DebuggerNonUserCode]
        internal ServerCheckFailed(FSharpFunc<Unit, Unit> onFail)
        {
            this.onFail = onFail;
        }

        public override FSharpAsync<CoreMsg> Invoke(Unit unit)
        {
            // The failure callback fires while this async runs. The model flag is cleared only
            // later, when the returned AsyncUpdate message is processed.
            onFail.Invoke(null);
            var value = CoreMsg.NewAsyncUpdate(ClearFlagUpdate.Instance);
            return AsyncPrimitives.MakeAsync(new ReturnFailMsg(value));
        }
    }

    /// <summary>
    /// Sequences the discarded Ticks call before ServerCheckFailed. If Ticks throws, the binder
    /// never runs and the exception goes to the enclosing handler.
    /// </summary>
    [Serializable]
    internal sealed class BindServerCheck : FSharpFunc<AsyncActivation<CoreMsg>, AsyncReturn>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpAsync<Unit> computation;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpFunc<Unit, FSharpAsync<CoreMsg>> binder;

        [DebuggerNonUserCode]
        internal BindServerCheck(FSharpAsync<Unit> computation, FSharpFunc<Unit, FSharpAsync<CoreMsg>> binder)
        {
            this.computation = computation;
            this.binder = binder;
        }

        public override AsyncReturn Invoke(AsyncActivation<CoreMsg> ctxt)
        {
            return AsyncPrimitives.Bind(ctxt, this.computation, this.binder);
        }
    }

    /// <summary>
    /// Probes the server after a login error and always reports failure once the probe completes.
    /// </summary>
    [Serializable]
    internal sealed class CheckServerStep : FSharpFunc<Unit, FSharpAsync<CoreMsg>>
    {
        public FSharpFunc<Unit, Unit> onFail;

        [DebuggerNonUserCode]
        internal CheckServerStep(FSharpFunc<Unit, Unit> onFail)
        {
            this.onFail = onFail;
        }

        public override FSharpAsync<CoreMsg> Invoke(Unit unit)
        {
            // Writes the fixed trace line "Check server" to standard output before probing.
            var printfFormat = new PrintfFormat<Unit, TextWriter, Unit, Unit, Unit>("Check server");
            PrintfModule.PrintFormatLineToTextWriter(Console.Out, printfFormat);
            // Ignore discards the Ticks value, so all that matters here is whether the call
            // completes.
            var computation = FSharpAsync.Ignore(API.Ticks.Invoke(null));
            var binder = new ServerCheckFailed(onFail);
            return AsyncPrimitives.MakeAsync(new BindServerCheck(computation, binder));
        }
    }

    /// <summary>
    /// Model update for a retry. It clears the same flag as ClearFlagUpdate and queues one
    /// LoginAttempt message carrying the original credentials and callbacks, so the login restarts
    /// through the normal message loop.
    /// </summary>
    [Serializable]
    internal sealed class RetryLoginUpdate : FSharpFunc<CoreModel, Tuple<CoreModel, FSharpList<FSharpFunc<FSharpFunc<CoreMsg, Unit>, Unit>>>>
    {
        public FSharpFunc<string, Unit> onSuccess;

        public FSharpFunc<Unit, Unit> onFail;

        public LoginModel loginModel;

        [DebuggerNonUserCode]
        internal RetryLoginUpdate(FSharpFunc<string, Unit> onSuccess, FSharpFunc<Unit, Unit> onFail, LoginModel loginModel)
        {
            this.onSuccess = onSuccess;
            this.onFail = onFail;
            this.loginModel = loginModel;
        }

        public override Tuple<CoreModel, FSharpList<FSharpFunc<FSharpFunc<CoreMsg, Unit>, Unit>>> Invoke(CoreModel model)
        {
            // LoginAttempt takes onFail before onSuccess, the reverse of the order in which the
            // fields are stored. The arguments must keep this order, or the outcomes reach the
            // wrong callbacks.
            return new Tuple<CoreModel, FSharpList<FSharpFunc<FSharpFunc<CoreMsg, Unit>, Unit>>>(new CoreModel(model.ddf, model.ddg, model.ddh, model.ddi, model.ddj, model.ddk, model.ddl, model.ddm, model.ddn, model.ddo, model.ddp, model.ddq, model.ddr, model.dds, false, model.ddu, model.ddv, model.ddw), Cmd.ofMsg(CoreMsg.NewLoginAttempt(loginModel, onFail, onSuccess)));
        }
    }

    /// <summary>
    /// Completes immediately with the retry message; it has the same shape as ReturnFailMsg but is
    /// a separate type.
    /// </summary>
    [Serializable]
    internal sealed class ReturnRetryMsg : FSharpFunc<AsyncActivation<CoreMsg>, AsyncReturn>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public CoreMsg value;

        [DebuggerNonUserCode]
        internal ReturnRetryMsg(CoreMsg value)
        {
            this.value = value;
        }

        public override AsyncReturn Invoke(AsyncActivation<CoreMsg> ctxt)
        {
            return AsyncActivation<CoreMsg>.Success(ctxt, value);
        }
    }

    /// <summary>
    /// Continuation that produces the retry message. It does not call Login itself, leaving that to
    /// whatever handles LoginAttempt.
    /// </summary>
    [Serializable]
    internal sealed class RetryLoginStep : FSharpFunc<Unit, FSharpAsync<CoreMsg>>
    {
        public FSharpFunc<string, Unit> onSuccess;

        public FSharpFunc<Unit, Unit> onFail;

        public LoginModel loginModel;

        [DebuggerNonUserCode]
        internal RetryLoginStep(FSharpFunc<string, Unit> onSuccess, FSharpFunc<Unit, Unit> onFail, LoginModel loginModel)
        {
            this.onSuccess = onSuccess;
            this.onFail = onFail;
            this.loginModel = loginModel;
        }

        public override FSharpAsync<CoreMsg> Invoke(Unit unit)
        {
            // The retry is expressed as a model update rather than a direct call, so it also
            // clears the flag before the new attempt is dispatched.
            var value = CoreMsg.NewAsyncUpdate(new RetryLoginUpdate(onSuccess, onFail, loginModel));
            return AsyncPrimitives.MakeAsync(new ReturnRetryMsg(value));
        }
    }

    /// <summary>
    /// A unit-then-continue bind with the same shape as BindServerCheck. An exception from the
    /// computation skips the binder.
    /// </summary>
    [Serializable]
    internal sealed class BindRetryWait : FSharpFunc<AsyncActivation<CoreMsg>, AsyncReturn>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpAsync<Unit> computation;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpFunc<Unit, FSharpAsync<CoreMsg>> binder;

        [DebuggerNonUserCode]
        internal BindRetryWait(FSharpAsync<Unit> computation, FSharpFunc<Unit, FSharpAsync<CoreMsg>> binder)
        {
            this.computation = computation;
            this.binder = binder;
        }

        public override AsyncReturn Invoke(AsyncActivation<CoreMsg> ctxt)
        {
            return AsyncPrimitives.Bind(ctxt, this.computation, this.binder);
        }
    }

    /// <summary>
    /// Exception handler for a guarded device login, holding the values needed to build the retry.
    /// </summary>
    [Serializable]
    internal sealed class DeviceLoginFailureHandler : FSharpFunc<Exception, FSharpOption<FSharpAsync<CoreMsg>>>
    {
        public FSharpFunc<string, Unit> onSuccess;

        public FSharpFunc<Unit, Unit> onFail;

        public LoginModel loginModel;

        [DebuggerNonUserCode]
        internal DeviceLoginFailureHandler(FSharpFunc<string, Unit> onSuccess, FSharpFunc<Unit, Unit> onFail, LoginModel loginModel)
        {
            this.onSuccess = onSuccess;
            this.onFail = onFail;
            this.loginModel = loginModel;
        }

        public override FSharpOption<FSharpAsync<CoreMsg>> Invoke(Exception exn)
        {
            // Always returns Some, so every exception becomes a recovery async built by retryLoginAfterWait.
            return FSharpOption<FSharpAsync<CoreMsg>>.Some(CoreState.retryLoginAfterWait(onSuccess, onFail, loginModel, exn));
        }
    }

    /// <summary>
    /// Runs the stored computation under TryWith, so any exception it raises is replaced by the
    /// retry-after-wait async rather than failing the outer async.
    /// </summary>
    [Serializable]
    internal sealed class TryLoginActivation : FSharpFunc<AsyncActivation<CoreMsg>, AsyncReturn>
    {
        public FSharpFunc<string, Unit> onSuccess;

        public FSharpFunc<Unit, Unit> onFail;

        public LoginModel loginModel;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpAsync<CoreMsg> computation;

        [DebuggerNonUserCode]
        internal TryLoginActivation(FSharpFunc<string, Unit> onSuccess, FSharpFunc<Unit, Unit> onFail, LoginModel loginModel, FSharpAsync<CoreMsg> computation)
        {
            this.onSuccess = onSuccess;
            this.onFail = onFail;
            this.loginModel = loginModel;
            this.computation = computation;
        }

        public override AsyncReturn Invoke(AsyncActivation<CoreMsg> ctxt)
        {
            // Each activation builds a new handler that carries the captured callbacks and
            // credentials.
            return AsyncPrimitives.TryWith(ctxt, this.computation, new DeviceLoginFailureHandler(onSuccess, onFail, loginModel));
        }
    }

    /// <summary>
    /// Handler whose recovery probes the server rather than waiting and retrying, passing the
    /// exception on to checkServerAfterLoginError.
    /// </summary>
    [Serializable]
    internal sealed class RetryFailureHandler : FSharpFunc<Exception, FSharpOption<FSharpAsync<CoreMsg>>>
    {
        public FSharpFunc<string, Unit> onSuccess;

        public FSharpFunc<Unit, Unit> onFail;

        public LoginModel loginModel;

        [DebuggerNonUserCode]
        internal RetryFailureHandler(FSharpFunc<string, Unit> onSuccess, FSharpFunc<Unit, Unit> onFail, LoginModel loginModel)
        {
            this.onSuccess = onSuccess;
            this.onFail = onFail;
            this.loginModel = loginModel;
        }

        public override FSharpOption<FSharpAsync<CoreMsg>> Invoke(Exception exn)
        {
            // Always returns Some, so every exception is routed to checkServerAfterLoginError instead of escaping.
            return FSharpOption<FSharpAsync<CoreMsg>>.Some(CoreState.checkServerAfterLoginError(onSuccess, onFail, loginModel, exn));
        }
    }

    [Serializable]
    internal sealed partial class TryLoginWithRetry : FSharpFunc<AsyncActivation<CoreMsg>, AsyncReturn>
    {
        /// <summary>
        /// Callbacks and credentials kept alongside the guarded computation, matching the fields of
        /// TryLoginActivation.
        /// </summary>
        public FSharpFunc<string, Unit> onSuccess;

        public FSharpFunc<Unit, Unit> onFail;

        public LoginModel loginModel;

        /// <summary>
        /// The async to be run under guard; the constructor only stores it and does not start it.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpAsync<CoreMsg> computation;

        [DebuggerNonUserCode]
        internal TryLoginWithRetry(FSharpFunc<string, Unit> onSuccess, FSharpFunc<Unit, Unit> onFail, LoginModel loginModel, FSharpAsync<CoreMsg> computation)
        {
            this.onSuccess = onSuccess;
            this.onFail = onFail;
            this.loginModel = loginModel;
            this.computation = computation;
        }
    }
}
