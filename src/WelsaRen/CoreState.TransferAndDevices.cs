/*
 * Builds three asynchronous workflows as chains of FSharpFunc objects: sending a transfer request
 * over a WebRTC data channel, building this device's registration record, and fetching the user's
 * device map. In each workflow class, Invoke wraps a delayed body in a TryWith step. That step's
 * handler turns any exception into a fallback computation from transferError,
 * deviceRegistrationError or devicesError. Inside the bodies, Bind steps hold a first computation
 * and the function that receives its result, and return steps complete an activation with a value
 * captured at construction. The model, peer, channel, request and token are passed from each outer
 * workflow to its inner steps through constructor fields, so every step works on the values given
 * when the workflow was built.
 */
namespace WelsaRen
{
  using System;
  using System.Runtime.CompilerServices;
  using System.Diagnostics;
  
  using Microsoft.FSharp.Core;
  using Microsoft.FSharp.Collections;
  using static WelsaRen.CoreTypes;
  using static WelsaRen.WebRTC;
  
  using Microsoft.FSharp.Control;
  using Microsoft.FSharp.Core;
  using Microsoft.FSharp.Collections;
  using Fabulous;
  
  public static partial class CoreState
  {
    /// <summary>
    /// Runs after the switch to a new thread. It starts a child computation that waits on
    /// dataChannel through WaitForChannelOpen, then binds that child to TransferWhenOpen, which
    /// receives the same peer, channel, model and request. Passing None to StartChild gives the
    /// wait no timeout, so the workflow stays suspended until the FromContinuations callback is
    /// invoked.
    /// </summary>
    [Serializable]
    internal sealed class WaitForChannelThenTransfer : FSharpFunc<Unit, FSharpAsync<Unit>>
    {
      [DebuggerNonUserCode]
      internal WaitForChannelThenTransfer(Shared.Client.PeerId peerId, WebRTC.RTCDataChannelBase dataChannel, CoreTypes.CoreModel model, CoreTypes.TransferRequest transferRequest)
      {
        this.peerId =  peerId;
        this.dataChannel =  dataChannel;
        this.model =  model;
        this.transferRequest =  transferRequest;
      }
      public override FSharpAsync<Unit> Invoke(Unit unit)
      {
        // StartChild only describes the child here; the wait begins when BindChannelOpen runs this
        // computation, and the bound result is a handle that can then be awaited for the wait's
        // outcome.
        FSharpAsync<FSharpAsync<Unit>> channelOpen = FSharpAsync.StartChild(FSharpAsync.FromContinuations<Unit>(new WaitForChannelOpen(dataChannel)), FSharpOption<int>.None);
        BindChannelOpen step = new BindChannelOpen(channelOpen, new TransferWhenOpen(peerId, dataChannel, model, transferRequest));
        return AsyncPrimitives.MakeAsync(step);
      }
      /// <summary>
      /// These four fields are handed unchanged to TransferWhenOpen, so the transfer uses exactly
      /// the values captured when the workflow was created.
      /// </summary>
      public Shared.Client.PeerId peerId;
      public WebRTC.RTCDataChannelBase dataChannel;
      public CoreTypes.CoreModel model;
      public CoreTypes.TransferRequest transferRequest;
    }
    
    /// <summary>
    /// Bind step for unit-valued computations. When activated, it runs computation, passes its unit
    /// result to binder and continues on the same activation, so the binder's computation supplies
    /// this step's result. It is used here to put the thread switch ahead of the channel wait.
    /// </summary>
    [Serializable]
    internal sealed class BindUnitStep : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
    {
      [DebuggerNonUserCode]
      internal BindUnitStep(FSharpAsync<Unit> computation, FSharpFunc<Unit, FSharpAsync<Unit>> binder)
      {
        this.computation =  computation;
        this.binder =  binder;
      }
      public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt)
      {
        return AsyncPrimitives.Bind<Unit, Unit>(ctxt, computation, binder);
      }
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpAsync<Unit> computation;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<Unit, FSharpAsync<Unit>> binder;
    }
    
    /// <summary>
    /// Moves the rest of the transfer onto a newly created thread before the channel wait starts.
    /// The wait and the transfer therefore do not occupy the thread that started the workflow.
    /// </summary>
    [Serializable]
    internal sealed class TransferOnNewThread : FSharpFunc<Unit, FSharpAsync<Unit>>
    {
      [DebuggerNonUserCode]
      internal TransferOnNewThread(Shared.Client.PeerId peerId, WebRTC.RTCDataChannelBase dataChannel, CoreTypes.CoreModel model, CoreTypes.TransferRequest transferRequest)
      {
        this.peerId =  peerId;
        this.dataChannel =  dataChannel;
        this.model =  model;
        this.transferRequest =  transferRequest;
      }
      public override FSharpAsync<Unit> Invoke(Unit unit)
      {
        FSharpAsync<Unit> switchThread = FSharpAsync.SwitchToNewThread();
        // The order matters: SwitchToNewThread completes first, and only then is
        // WaitForChannelThenTransfer invoked, so every later step runs on the new thread.
        BindUnitStep step = new BindUnitStep(switchThread, new WaitForChannelThenTransfer(peerId, dataChannel, model, transferRequest));
        return AsyncPrimitives.MakeAsync(step);
      }
      public Shared.Client.PeerId peerId;
      public WebRTC.RTCDataChannelBase dataChannel;
      public CoreTypes.CoreModel model;
      public CoreTypes.TransferRequest transferRequest;
    }
    
    /// <summary>
    /// Captures nothing, so a single shared Instance serves every transfer. It always returns Some,
    /// so TryWith never rethrows, and any transfer failure is replaced by the computation
    /// transferError builds for that exception.
    /// </summary>
    [Serializable]
    internal sealed class TransferErrorHandler : FSharpFunc<Exception, FSharpOption<FSharpAsync<Unit>>>
    {
      internal static readonly TransferErrorHandler Instance =  new TransferErrorHandler();
      
      [DebuggerNonUserCode]
      internal TransferErrorHandler()
      {
      }
      public override FSharpOption<FSharpAsync<Unit>> Invoke(Exception exn)
      {
        return FSharpOption<FSharpAsync<Unit>>.Some(CoreState.transferError(exn));
      }
    }
    
    /// <summary>
    /// Runs the whole transfer body under TryWith with the shared handler. Exceptions from the
    /// thread switch, the channel wait or TransferWhenOpen all end in transferError.
    /// </summary>
    [Serializable]
    internal sealed class TryTransferStep : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
    {
      [DebuggerNonUserCode]
      internal TryTransferStep(FSharpAsync<Unit> computation)
      {
        this.computation =  computation;
      }
      public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt)
      {
        return AsyncPrimitives.TryWith(ctxt, computation, TransferErrorHandler.Instance);
      }
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpAsync<Unit> computation;
    }
    
    /// <summary>
    /// Entry workflow for sending transferRequest to peerId over dataChannel. Its result is unit,
    /// so the caller learns of failures only through whatever transferError does.
    /// </summary>
    [Serializable]
    internal sealed class TransferWorkflow : FSharpFunc<Unit, FSharpAsync<Unit>>
    {
      [DebuggerNonUserCode]
      internal TransferWorkflow(Shared.Client.PeerId peerId, WebRTC.RTCDataChannelBase dataChannel, CoreTypes.CoreModel model, CoreTypes.TransferRequest transferRequest)
      {
        this.peerId =  peerId;
        this.dataChannel =  dataChannel;
        this.model =  model;
        this.transferRequest =  transferRequest;
      }
      public override FSharpAsync<Unit> Invoke(Unit unit)
      {
        // Delay defers invoking TransferOnNewThread until the workflow runs. An exception thrown
        // while building the inner steps therefore also happens inside the TryWith and reaches the
        // handler.
        FSharpAsync<Unit> body = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>(new TransferOnNewThread(peerId, dataChannel, model, transferRequest));
        TryTransferStep step = new TryTransferStep(body);
        return AsyncPrimitives.MakeAsync(step);
      }
      public Shared.Client.PeerId peerId;
      public WebRTC.RTCDataChannelBase dataChannel;
      public CoreTypes.CoreModel model;
      public CoreTypes.TransferRequest transferRequest;
    }
    
    /// <summary>
    /// Completes an activation directly with the captured token option, with no further async work.
    /// </summary>
    [Serializable]
    internal sealed class ReturnFcmToken : FSharpFunc<AsyncActivation<FSharpOption<string>>, AsyncReturn>
    {
      [DebuggerNonUserCode]
      internal ReturnFcmToken(FSharpOption<string> value)
      {
        this.value =  value;
      }
      public override AsyncReturn Invoke(AsyncActivation<FSharpOption<string>> ctxt)
      {
        return AsyncActivation<FSharpOption<string>>.Success(ctxt, value);
      }
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpOption<string> value;
    }
    
    /// <summary>
    /// Token source for registration. It captures nothing and is shared through Instance, and it
    /// always yields None, so every registration built by this workflow carries no token.
    /// </summary>
    [Serializable]
    internal sealed class NoFcmToken : FSharpFunc<Unit, FSharpAsync<FSharpOption<string>>>
    {
      internal static readonly NoFcmToken Instance =  new NoFcmToken();
      
      [DebuggerNonUserCode]
      internal NoFcmToken()
      {
      }
      public override FSharpAsync<FSharpOption<string>> Invoke(Unit unit)
      {
        // F# represents None as a null FSharpOption, so this value is the empty token and not a
        // missing object.
        FSharpOption<string> value = (FSharpOption<string>)null;
        ReturnFcmToken step = new ReturnFcmToken(value);
        return AsyncPrimitives.MakeAsync(step);
      }
    }
    
    /// <summary>
    /// Completes an activation with the registration record built by BuildRegistration.
    /// </summary>
    [Serializable]
    internal sealed class ReturnRegistration : FSharpFunc<AsyncActivation<Shared.DeviceRegistration>, AsyncReturn>
    {
      [DebuggerNonUserCode]
      internal ReturnRegistration(Shared.DeviceRegistration device)
      {
        this.device =  device;
      }
      public override AsyncReturn Invoke(AsyncActivation<Shared.DeviceRegistration> ctxt)
      {
        return AsyncActivation<Shared.DeviceRegistration>.Success(ctxt, device);
      }
      public Shared.DeviceRegistration device;
    }
    
    /// <summary>
    /// Binder that receives the token from the preceding step and assembles the DeviceRegistration
    /// from model values and that token.
    /// </summary>
    [Serializable]
    internal sealed class BuildRegistration : FSharpFunc<FSharpOption<string>, FSharpAsync<Shared.DeviceRegistration>>
    {
      [DebuggerNonUserCode]
      internal BuildRegistration(CoreTypes.CoreModel model)
      {
        this.model =  model;
      }
      public override FSharpAsync<Shared.DeviceRegistration> Invoke(FSharpOption<string> fcmToken)
      {
        // Arguments are positional: model.ddf.PublicStr, the token, model.ddl.DeviceType and
        // model.ddl.DeviceInfo, model.ddm, then a fixed string literal. Any reordering must match
        // the DeviceRegistration constructor.
        Shared.DeviceRegistration device = new Shared.DeviceRegistration(model.ddf.PublicStr, fcmToken, model.ddl.DeviceType, model.ddl.DeviceInfo, model.ddm, "1.1.20231002");
        ReturnRegistration step = new ReturnRegistration(device);
        return AsyncPrimitives.MakeAsync(step);
      }
      public CoreTypes.CoreModel model;
    }
    
    /// <summary>
    /// Runs the token computation first, then hands its option to the binder. The binder's
    /// DeviceRegistration becomes this step's result.
    /// </summary>
    [Serializable]
    internal sealed class BindFcmTokenStep : FSharpFunc<AsyncActivation<Shared.DeviceRegistration>, AsyncReturn>
    {
      [DebuggerNonUserCode]
      internal BindFcmTokenStep(FSharpAsync<FSharpOption<string>> computation, FSharpFunc<FSharpOption<string>, FSharpAsync<Shared.DeviceRegistration>> binder)
      {
        this.computation =  computation;
        this.binder =  binder;
      }
      public override AsyncReturn Invoke(AsyncActivation<Shared.DeviceRegistration> ctxt)
      {
        return AsyncPrimitives.Bind<Shared.DeviceRegistration, FSharpOption<string>>(ctxt, computation, binder);
      }
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpAsync<FSharpOption<string>> computation;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<FSharpOption<string>, FSharpAsync<Shared.DeviceRegistration>> binder;
    }
    
    /// <summary>
    /// Body of the registration workflow: a delayed NoFcmToken computation followed by
    /// BuildRegistration. The model is read only after the token step has finished.
    /// </summary>
    [Serializable]
    internal sealed class RegistrationBody : FSharpFunc<Unit, FSharpAsync<Shared.DeviceRegistration>>
    {
      [DebuggerNonUserCode]
      internal RegistrationBody(CoreTypes.CoreModel model)
      {
        this.model =  model;
      }
      public override FSharpAsync<Shared.DeviceRegistration> Invoke(Unit unit)
      {
        FSharpAsync<FSharpOption<string>> fcmToken = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<FSharpOption<string>>(NoFcmToken.Instance);
        BuildRegistration build = new BuildRegistration(model);
        BindFcmTokenStep step = new BindFcmTokenStep(fcmToken, build);
        return AsyncPrimitives.MakeAsync(step);
      }
      public CoreTypes.CoreModel model;
    }
    
    /// <summary>
    /// Completes an activation with a prebuilt registration, in the same way ReturnRegistration
    /// does.
    /// </summary>
    [Serializable]
    internal sealed class RegistrationResult : FSharpFunc<AsyncActivation<Shared.DeviceRegistration>, AsyncReturn>
    {
      [DebuggerNonUserCode]
      internal RegistrationResult(Shared.DeviceRegistration device)
      {
        this.device =  device;
      }
      public Shared.DeviceRegistration device;
        public override AsyncReturn Invoke(AsyncActivation<Shared.DeviceRegistration> ctxt)
        {
            return AsyncActivation<Shared.DeviceRegistration>.Success(ctxt, device);
        }
    }
    
    /// <summary>
    /// Always returns Some. A failing registration body therefore yields the computation
    /// deviceRegistrationError builds from the model and the exception, and the exception does not
    /// propagate.
    /// </summary>
    [Serializable]
    internal sealed class RegistrationErrorHandler : FSharpFunc<Exception, FSharpOption<FSharpAsync<Shared.DeviceRegistration>>>
    {
      [DebuggerNonUserCode]
      internal RegistrationErrorHandler(CoreTypes.CoreModel model)
      {
        this.model =  model;
      }
      public override FSharpOption<FSharpAsync<Shared.DeviceRegistration>> Invoke(Exception exn)
      {
        return FSharpOption<FSharpAsync<Shared.DeviceRegistration>>.Some(CoreState.deviceRegistrationError(model, exn));
      }
      public CoreTypes.CoreModel model;
    }
    
    /// <summary>
    /// Creates a fresh RegistrationErrorHandler on every run, bound to the same model the body
    /// reads, so the fallback works from the same state.
    /// </summary>
    [Serializable]
    internal sealed class TryRegistrationStep : FSharpFunc<AsyncActivation<Shared.DeviceRegistration>, AsyncReturn>
    {
      [DebuggerNonUserCode]
      internal TryRegistrationStep(CoreTypes.CoreModel model, FSharpAsync<Shared.DeviceRegistration> computation)
      {
        this.model =  model;
        this.computation =  computation;
      }
      public override AsyncReturn Invoke(AsyncActivation<Shared.DeviceRegistration> ctxt)
      {
        return AsyncPrimitives.TryWith(ctxt, computation, new RegistrationErrorHandler(model));
      }
      public CoreTypes.CoreModel model;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpAsync<Shared.DeviceRegistration> computation;
    }
    
    /// <summary>
    /// This is the top-level registration workflow. It builds the registration from the model and
    /// falls back to deviceRegistrationError on any exception.
    /// </summary>
    [Serializable]
    internal sealed class RegistrationWorkflow : FSharpFunc<Unit, FSharpAsync<Shared.DeviceRegistration>>
    {
      [DebuggerNonUserCode]
      internal RegistrationWorkflow(CoreTypes.CoreModel model)
      {
        this.model =  model;
      }
      public override FSharpAsync<Shared.DeviceRegistration> Invoke(Unit unit)
      {
        // Delay keeps RegistrationBody from building its steps until the TryWith is in place, so
        // exceptions raised while constructing or running those steps reach the handler.
        FSharpAsync<Shared.DeviceRegistration> body = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Shared.DeviceRegistration>(new RegistrationBody(model));
        TryRegistrationStep step = new TryRegistrationStep(model, body);
        return AsyncPrimitives.MakeAsync(step);
      }
      public CoreTypes.CoreModel model;
    }
    
    /// <summary>
    /// Calls API.GetDevicesForUser with the token string, a None Guid option and an empty Guid
    /// list, and returns that computation unchanged. The result is a map keyed by Guid.
    /// </summary>
    [Serializable]
    internal sealed class FetchDevices : FSharpFunc<Unit, FSharpAsync<FSharpMap<Guid, Shared.Device>>>
    {
      [DebuggerNonUserCode]
      internal FetchDevices(Shared.TokenResult token)
      {
        this.token =  token;
      }
      public override FSharpAsync<FSharpMap<Guid, Shared.Device>> Invoke(Unit unit)
      {
        return API.GetDevicesForUser.Invoke(new Tuple<string, FSharpOption<Guid>, FSharpList<Guid>>(token.Token, (FSharpOption<Guid>)null, FSharpList<Guid>.Empty));
      }
      public Shared.TokenResult token;
    }
    
    /// <summary>
    /// Completes an activation with the captured device map.
    /// </summary>
    [Serializable]
    internal sealed class ReturnDevices : FSharpFunc<AsyncActivation<FSharpMap<Guid, Shared.Device>>, AsyncReturn>
    {
      [DebuggerNonUserCode]
      internal ReturnDevices(FSharpMap<Guid, Shared.Device> value)
      {
        this.value =  value;
      }
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpMap<Guid, Shared.Device> value;
        public override AsyncReturn Invoke(AsyncActivation<FSharpMap<Guid, Shared.Device>> ctxt)
        {
            return AsyncActivation<FSharpMap<Guid, Shared.Device>>.Success(ctxt, value);
        }
    }
    
    /// <summary>
    /// Holds the model so that devicesError can build its fallback from the same model the workflow
    /// was given.
    /// </summary>
    [Serializable]
    internal sealed class DevicesErrorHandler : FSharpFunc<Exception, FSharpOption<FSharpAsync<FSharpMap<Guid, Shared.Device>>>>
    {
      [DebuggerNonUserCode]
      internal DevicesErrorHandler(CoreTypes.CoreModel model)
      {
        this.model =  model;
      }
      public override FSharpOption<FSharpAsync<FSharpMap<Guid, Shared.Device>>> Invoke(Exception exn)
      {
        // This always returns Some, so a failed device fetch yields whatever devicesError produces instead
        // of an exception.
        return FSharpOption<FSharpAsync<FSharpMap<Guid, Shared.Device>>>.Some(CoreState.devicesError(model, exn));
      }
      public CoreTypes.CoreModel model;
    }
    
    /// <summary>
    /// Runs the delayed device fetch under TryWith. The fetch and the fallback both rely on the
    /// model passed to DevicesWorkflow.
    /// </summary>
    [Serializable]
    internal sealed class TryDevicesStep : FSharpFunc<AsyncActivation<FSharpMap<Guid, Shared.Device>>, AsyncReturn>
    {
      [DebuggerNonUserCode]
      internal TryDevicesStep(CoreTypes.CoreModel model, FSharpAsync<FSharpMap<Guid, Shared.Device>> computation)
      {
        this.model =  model;
        this.computation =  computation;
      }
      public override AsyncReturn Invoke(AsyncActivation<FSharpMap<Guid, Shared.Device>> ctxt)
      {
        // A new handler is created per run, capturing this step's model for devicesError.
        return AsyncPrimitives.TryWith(ctxt, computation, new DevicesErrorHandler(model));
      }
      public CoreTypes.CoreModel model;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpAsync<FSharpMap<Guid, Shared.Device>> computation;
    }
    
    /// <summary>
    /// This is the top-level device fetch for the token's user. Any exception falls back to devicesError.
    /// </summary>
    [Serializable]
    internal sealed class DevicesWorkflow : FSharpFunc<Unit, FSharpAsync<FSharpMap<Guid, Shared.Device>>>
    {
      [DebuggerNonUserCode]
      internal DevicesWorkflow(Shared.TokenResult token, CoreTypes.CoreModel model)
      {
        this.token =  token;
        this.model =  model;
      }
      public override FSharpAsync<FSharpMap<Guid, Shared.Device>> Invoke(Unit unit)
      {
        // Because of Delay, the API call is made only when this async runs, and it runs inside the
        // TryWith. A failure while starting the request also falls back to devicesError.
        FSharpAsync<FSharpMap<Guid, Shared.Device>> body = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<FSharpMap<Guid, Shared.Device>>(new FetchDevices(token));
        TryDevicesStep step = new TryDevicesStep(model, body);
        return AsyncPrimitives.MakeAsync(step);
      }
      public Shared.TokenResult token;
      public CoreTypes.CoreModel model;
    }
    
    [Serializable]
    internal sealed partial class ApplyDevices : FSharpFunc<CoreTypes.CoreModel, Tuple<CoreTypes.CoreModel, FSharpList<FSharpFunc<FSharpFunc<CoreTypes.CoreMsg, Unit>, Unit>>>>
    {
      /// <summary>
      /// Stores the token, the new device map and a map of strings keyed by device Guid. These
      /// values are used by a function that takes a CoreModel and returns the next model together
      /// with a list of commands, each of which receives a CoreMsg dispatcher.
      /// </summary>
      [DebuggerNonUserCode]
      internal ApplyDevices(Shared.TokenResult token, FSharpMap<Guid, Shared.Device> newDevices, FSharpMap<Guid, string> mappedPaths)
      {
        this.token =  token;
        this.newDevices =  newDevices;
        this.mappedPaths =  mappedPaths;
      }
      public Shared.TokenResult token;
      /// <summary>
      /// Keyed by device Guid, the same key type that GetDevicesForUser returns.
      /// </summary>
      public FSharpMap<Guid, Shared.Device> newDevices;
      public FSharpMap<Guid, string> mappedPaths;
    }
  }
}
