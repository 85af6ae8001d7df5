/*
 * Turns a received remote description into a local answer on peer.dca, using chains of F# async
 * continuation objects. It also provides wrappers that run a command on a new thread, give it a
 * fallback message, and complete a request while a timeout is still uncancelled. Each step class
 * keeps its captured values in fields. When invoked, it starts one operation and pairs it with the
 * next step through a Bind class, so control runs AnswerWithErrorHandling, VerifyIceGatheredStep,
 * SetRemoteDescriptionStep, CreateAnswerStep, SetLocalAnswer and then AfterLocalAnswerSet.
 * Exceptions in the answer chain go to errorHandler with the peer, and exceptions in a guarded
 * command go to defaultError with the default message.
 */
namespace WelsaRen;

using Shared.RTC;
using System;
using System.Threading;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using static WelsaRen.CoreTypes;

public static partial class CoreState
{
  internal sealed partial class SetLocalAnswer : FSharpFunc<RTCSessionDescription, FSharpAsync<CoreMsg>>
  {
    /// <summary>
    /// Receives the description produced by CreateAnswer and applies it as the local description.
    /// Only after that completes are the peer and this same answer object passed to
    /// AfterLocalAnswerSet, so the next step sees exactly what was set.
    /// </summary>
    public override FSharpAsync<CoreMsg> Invoke(RTCSessionDescription answer) {
      var setLocal = peer.dca.SetLocalDescription(answer);
      var next = new AfterLocalAnswerSet(peer, answer);
      return AsyncPrimitives.MakeAsync<CoreMsg>(new BindLocalAnswerSet(setLocal, next));
    }
      public Peer peer;
      internal SetLocalAnswer(Peer peer)
      {
        this.peer = peer;
      }
  }

  /// <summary>
  /// Joins the CreateAnswer computation to SetLocalAnswer; the other Bind classes here have the
  /// same shape and differ only in result type and in the steps they connect.
  /// </summary>
  internal sealed class BindCreateAnswer : FSharpFunc<AsyncActivation<CoreMsg>, AsyncReturn>
  {
    public FSharpAsync<RTCSessionDescription> computation;
    public FSharpFunc<RTCSessionDescription, FSharpAsync<CoreMsg>> binder;
    internal BindCreateAnswer(FSharpAsync<RTCSessionDescription> computation, FSharpFunc<RTCSessionDescription, FSharpAsync<CoreMsg>> binder)
    {
      this.computation = computation;
      this.binder = binder;
    }
    /// <summary>
    /// Bind runs computation within ctxt, so its result goes to binder, while an exception or
    /// cancellation goes to the enclosing handler rather than to binder.
    /// </summary>
    public override AsyncReturn Invoke(AsyncActivation<CoreMsg> ctxt) {
      return AsyncPrimitives.Bind<CoreMsg, RTCSessionDescription>(ctxt, computation, binder);
    }
  }

  internal sealed class CreateAnswerStep : FSharpFunc<Microsoft.FSharp.Core.Unit, FSharpAsync<CoreMsg>>
  {
    public Peer peer;
    internal CreateAnswerStep(Peer peer)
    {
      this.peer = peer;
    }
    /// <summary>
    /// Runs only after the remote description has been applied, because WebRTC creates an answer
    /// against the remote offer; the resulting description flows into SetLocalAnswer.
    /// </summary>
    public override FSharpAsync<CoreMsg> Invoke(Microsoft.FSharp.Core.Unit _arg2) {
      var createAnswer = peer.dca.CreateAnswer();
      var next = new SetLocalAnswer(peer);
      return AsyncPrimitives.MakeAsync<CoreMsg>(new BindCreateAnswer(createAnswer, next));
    }
  }

  internal sealed class BindSetRemoteDescription : FSharpFunc<AsyncActivation<CoreMsg>, AsyncReturn>
  {
    public FSharpAsync<Microsoft.FSharp.Core.Unit> computation;
    public FSharpFunc<Microsoft.FSharp.Core.Unit, FSharpAsync<CoreMsg>> binder;
    internal BindSetRemoteDescription(FSharpAsync<Microsoft.FSharp.Core.Unit> computation, FSharpFunc<Microsoft.FSharp.Core.Unit, FSharpAsync<CoreMsg>> binder)
    {
      this.computation = computation;
      this.binder = binder;
    }
    public override AsyncReturn Invoke(AsyncActivation<CoreMsg> ctxt) {
      return AsyncPrimitives.Bind<CoreMsg, Microsoft.FSharp.Core.Unit>(ctxt, computation, binder);
    }
  }

  internal sealed class SetRemoteDescriptionStep : FSharpFunc<Microsoft.FSharp.Core.Unit, FSharpAsync<CoreMsg>>
  {
    public RTCSessionDescription description;
    public Peer peer;
    internal SetRemoteDescriptionStep(RTCSessionDescription description, Peer peer)
    {
      this.description = description;
      this.peer = peer;
    }
    /// <summary>
    /// This step is the binder after IceGathered, so the log line appears only once that
    /// computation has completed; it then applies the stored description as remote and continues
    /// with CreateAnswerStep.
    /// </summary>
    public override FSharpAsync<CoreMsg> Invoke(Microsoft.FSharp.Core.Unit _arg1) {
      Console.WriteLine($"Ice gathered verified");
      var setRemote = peer.dca.SetRemoteDescription(description);
      var next = new CreateAnswerStep(peer);
      return AsyncPrimitives.MakeAsync<CoreMsg>(new BindSetRemoteDescription(setRemote, next));
    }
  }

  internal sealed class BindIceGathered : FSharpFunc<AsyncActivation<CoreMsg>, AsyncReturn>
  {
    public FSharpAsync<Microsoft.FSharp.Core.Unit> computation;
    public FSharpFunc<Microsoft.FSharp.Core.Unit, FSharpAsync<CoreMsg>> binder;
    internal BindIceGathered(FSharpAsync<Microsoft.FSharp.Core.Unit> computation, FSharpFunc<Microsoft.FSharp.Core.Unit, FSharpAsync<CoreMsg>> binder)
    {
      this.computation = computation;
      this.binder = binder;
    }
    public override AsyncReturn Invoke(AsyncActivation<CoreMsg> ctxt) {
      return AsyncPrimitives.Bind<CoreMsg, Microsoft.FSharp.Core.Unit>(ctxt, computation, binder);
    }
  }

  internal sealed class VerifyIceGatheredStep : FSharpFunc<Microsoft.FSharp.Core.Unit, FSharpAsync<CoreMsg>>
  {
    public RTCSessionDescription description;
    public Peer peer;
    internal VerifyIceGatheredStep(RTCSessionDescription description, Peer peer)
    {
      this.description = description;
      this.peer = peer;
    }
    /// <summary>
    /// Waits on peer.dca.IceGathered before the remote description is touched, so setting it and
    /// creating the answer both follow that computation; if IceGathered never completes, the chain
    /// stays suspended here.
    /// </summary>
    public override FSharpAsync<CoreMsg> Invoke(Microsoft.FSharp.Core.Unit unitVar) {
      Console.WriteLine($"Verifying ice gathered");
      var iceGathered = peer.dca.IceGathered;
      var next = new SetRemoteDescriptionStep(description, peer);
      return AsyncPrimitives.MakeAsync<CoreMsg>(new BindIceGathered(iceGathered, next));
    }
  }

  internal sealed partial class ReturnAnswerMsg : FSharpFunc<AsyncActivation<CoreMsg>, AsyncReturn>
  {
    public CoreMsg value;
    internal ReturnAnswerMsg(CoreMsg value)
    {
      this.value = value;
    }
      /// <summary>
      /// Completes the activation at once with the stored message, the async form of returning a
      /// constant.
      /// </summary>
      public override AsyncReturn Invoke(AsyncActivation<CoreMsg> ctxt)
      {
          return AsyncActivation<CoreMsg>.Success(ctxt, value);
      }
  }

  internal sealed class HandlePeerError : FSharpFunc<Exception, FSharpOption<FSharpAsync<CoreMsg>>>
  {
    public Peer peer;
    internal HandlePeerError(Peer peer)
    {
      this.peer = peer;
    }
    /// <summary>
    /// Always returns Some, so TryWith treats every exception as handled and the chain yields
    /// whatever errorHandler builds for this peer instead of failing.
    /// </summary>
    public override FSharpOption<FSharpAsync<CoreMsg>> Invoke(Exception exn) {
      return FSharpOption<FSharpAsync<CoreMsg>>.Some(errorHandler(peer, exn));
    }
  }

  internal sealed class TryWithPeerError : FSharpFunc<AsyncActivation<CoreMsg>, AsyncReturn>
  {
    public Peer peer;
    public FSharpAsync<CoreMsg> computation;
    internal TryWithPeerError(Peer peer, FSharpAsync<CoreMsg> computation)
    {
      this.peer = peer;
      this.computation = computation;
    }
    /// <summary>
    /// Catches exceptions from any step of the answer chain, including those raised by Bind after
    /// an awaited operation fails.
    /// </summary>
    public override AsyncReturn Invoke(AsyncActivation<CoreMsg> ctxt) {
      return AsyncPrimitives.TryWith<CoreMsg>(ctxt, computation, new HandlePeerError(peer));
    }
  }

  internal sealed class AnswerWithErrorHandling : FSharpFunc<Microsoft.FSharp.Core.Unit, FSharpAsync<CoreMsg>>
  {
    public RTCSessionDescription description;
    public Peer peer;
    internal AnswerWithErrorHandling(RTCSessionDescription description, Peer peer)
    {
      this.description = description;
      this.peer = peer;
    }
    public override FSharpAsync<CoreMsg> Invoke(Microsoft.FSharp.Core.Unit unitVar) {
      // Delay defers building VerifyIceGatheredStep's work until the async starts, so an exception
      // thrown while preparing the first step, such as reading peer.dca, is raised inside
      // TryWithPeerError and handled.
      var delayed = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<CoreMsg>(new VerifyIceGatheredStep(description, peer));
      return AsyncPrimitives.MakeAsync<CoreMsg>(new TryWithPeerError(peer, delayed));
    }
  }

  internal sealed class ReturnCmd : FSharpFunc<Microsoft.FSharp.Core.Unit, FSharpAsync<CoreMsg>>
  {
    public FSharpAsync<CoreMsg> aCmd;
    internal ReturnCmd(FSharpAsync<CoreMsg> aCmd)
    {
      this.aCmd = aCmd;
    }
    /// <summary>
    /// Hands back the stored command unchanged; wrapping it in Delay lets it start inside the
    /// surrounding TryWith.
    /// </summary>
    public override FSharpAsync<CoreMsg> Invoke(Microsoft.FSharp.Core.Unit unitVar){
       return aCmd;
    }
  }

  internal sealed partial class ReturnDefaultCmd : FSharpFunc<AsyncActivation<CoreMsg>, AsyncReturn>
  {
    public CoreMsg defaultCmd;
    internal ReturnDefaultCmd(CoreMsg defaultCmd)
    {
      this.defaultCmd = defaultCmd;
    }
      /// <summary>
      /// Completes immediately with defaultCmd, the same pattern as ReturnAnswerMsg.
      /// </summary>
      public override AsyncReturn Invoke(AsyncActivation<CoreMsg> ctxt)
      {
          return AsyncActivation<CoreMsg>.Success(ctxt, defaultCmd);
      }
  }

  internal sealed class HandleDefaultError : FSharpFunc<Exception, FSharpOption<FSharpAsync<CoreMsg>>>
  {
    public CoreMsg defaultCmd;
    internal HandleDefaultError(CoreMsg defaultCmd)
    {
      this.defaultCmd = defaultCmd;
    }
    /// <summary>
    /// Like HandlePeerError, handles every exception; the replacement comes from defaultError with
    /// the default message, so a failing command still ends in a CoreMsg.
    /// </summary>
    public override FSharpOption<FSharpAsync<CoreMsg>> Invoke(Exception exn) {
      return FSharpOption<FSharpAsync<CoreMsg>>.Some(defaultError(defaultCmd, exn));
    }
  }

  internal sealed class TryWithDefault : FSharpFunc<AsyncActivation<CoreMsg>, AsyncReturn>
  {
    public CoreMsg defaultCmd;
    public FSharpAsync<CoreMsg> computation;
    internal TryWithDefault(CoreMsg defaultCmd, FSharpAsync<CoreMsg> computation)
    {
      this.defaultCmd = defaultCmd;
      this.computation = computation;
    }
    public override AsyncReturn Invoke(AsyncActivation<CoreMsg> ctxt) {
      return AsyncPrimitives.TryWith<CoreMsg>(ctxt, computation, new HandleDefaultError(defaultCmd));
    }
  }

  internal sealed class GuardedCmd : FSharpFunc<Microsoft.FSharp.Core.Unit, FSharpAsync<CoreMsg>>
  {
    public CoreMsg defaultCmd;
    public FSharpAsync<CoreMsg> aCmd;
    internal GuardedCmd(CoreMsg defaultCmd, FSharpAsync<CoreMsg> aCmd)
    {
      this.defaultCmd = defaultCmd;
      this.aCmd = aCmd;
    }
    public override FSharpAsync<CoreMsg> Invoke(Microsoft.FSharp.Core.Unit _arg1)
    {
      // aCmd starts only when the delayed ReturnCmd runs, inside TryWithDefault, so exceptions
      // from running it are turned into defaultError's message.
      var delayed = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<CoreMsg>(new ReturnCmd(aCmd));
      return AsyncPrimitives.MakeAsync<CoreMsg>(new TryWithDefault(defaultCmd, delayed));
    }
  }

  internal sealed class BindNewThread : FSharpFunc<AsyncActivation<CoreMsg>, AsyncReturn>
  {
    public FSharpAsync<Microsoft.FSharp.Core.Unit> computation;
    public FSharpFunc<Microsoft.FSharp.Core.Unit, FSharpAsync<CoreMsg>> binder;
    internal BindNewThread(FSharpAsync<Microsoft.FSharp.Core.Unit> computation, FSharpFunc<Microsoft.FSharp.Core.Unit, FSharpAsync<CoreMsg>> binder)
    {
      this.computation = computation;
      this.binder = binder;
    }
    public override AsyncReturn Invoke(AsyncActivation<CoreMsg> ctxt) {
      return AsyncPrimitives.Bind<CoreMsg, Microsoft.FSharp.Core.Unit>(ctxt, computation, binder);
    }
  }

  internal sealed class RunAnswerOnNewThread : FSharpFunc<Microsoft.FSharp.Core.Unit, FSharpAsync<CoreMsg>>
  {
    public CoreMsg defaultCmd;
    public FSharpAsync<CoreMsg> aCmd;
    internal RunAnswerOnNewThread(CoreMsg defaultCmd, FSharpAsync<CoreMsg> aCmd)
    {
      this.defaultCmd = defaultCmd;
      this.aCmd = aCmd;
    }
    public override FSharpAsync<CoreMsg> Invoke(Microsoft.FSharp.Core.Unit unitVar) {
      // The switch is bound first, so GuardedCmd, and with it aCmd, continues on a newly created
      // thread rather than on the thread that started this async.
      var switchThread = FSharpAsync.SwitchToNewThread();
      var next = new GuardedCmd(defaultCmd, aCmd);
      return AsyncPrimitives.MakeAsync<CoreMsg>(new BindNewThread(switchThread, next));
    }
  }

  internal sealed class CompleteIfNotTimedOut : FSharpFunc<Microsoft.FSharp.Core.Unit, FSharpAsync<Microsoft.FSharp.Core.Unit>>
  {
    public CoreMsg defaultCmd;
    public FSharpFunc<CoreMsg, Microsoft.FSharp.Core.Unit> success;
    public CancellationTokenSource cancelTimeout;
    public CancellationTokenSource cancelRequest;
    internal CompleteIfNotTimedOut(CoreMsg defaultCmd, FSharpFunc<CoreMsg, Microsoft.FSharp.Core.Unit> success, CancellationTokenSource cancelTimeout, CancellationTokenSource cancelRequest)
    {
      this.defaultCmd = defaultCmd;
      this.success = success;
      this.cancelTimeout = cancelTimeout;
      this.cancelRequest = cancelRequest;
    }
    /// <summary>
    /// Acts only while cancelTimeout has not been cancelled: it cancels cancelRequest and then
    /// reports defaultCmd through success. If cancelTimeout was already cancelled, for example
    /// because the other side finished first, nothing is reported. Either way it returns a
    /// completed unit async.
    /// </summary>
    public override FSharpAsync<Microsoft.FSharp.Core.Unit> Invoke(Microsoft.FSharp.Core.Unit _arg3) {
      if (!cancelTimeout.IsCancellationRequested)
      {
        // cancelRequest is cancelled before success is invoked, so the competing request is
        // signalled before the default result is delivered.
        cancelRequest.Cancel();
        success.Invoke(defaultCmd);
      }
      // Zero is a completed unit async, so callers can bind after this step whichever branch ran.
      return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
    }
  }

  internal sealed partial class BindAnswerUnitStep : FSharpFunc<AsyncActivation<Microsoft.FSharp.Core.Unit>, AsyncReturn>
  {
    public FSharpAsync<Microsoft.FSharp.Core.Unit> computation;
    public FSharpFunc<Microsoft.FSharp.Core.Unit, FSharpAsync<Microsoft.FSharp.Core.Unit>> binder;
      internal BindAnswerUnitStep(FSharpAsync<Microsoft.FSharp.Core.Unit> computation, FSharpFunc<Microsoft.FSharp.Core.Unit, FSharpAsync<Microsoft.FSharp.Core.Unit>> binder)
      {
          this.computation = computation;
          this.binder = binder;
      }
      /// <summary>
      /// Unit counterpart of the Bind classes: it runs a unit computation within ctxt and then a
      /// unit-returning binder such as CompleteIfNotTimedOut.
      /// </summary>
      public override AsyncReturn Invoke(AsyncActivation<Microsoft.FSharp.Core.Unit> ctxt)
      {
          return AsyncPrimitives.Bind(ctxt, computation, binder);
      }
  }
}
