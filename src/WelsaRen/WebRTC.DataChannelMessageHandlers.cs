/*
 * Turns a data channel's incoming binary messages, incoming string messages, close handling and
 * string sends into F# async functions. An incoming binary message becomes a deferred async that
 * first waits on the channel's waitBinaryAsyncEvent and then passes the bytes to OnBinaryMessage.
 * A background loop, started through StartWaitUntilReady, releases that wait: it sleeps in 100 ms
 * steps while BinaryHandlerUnsetFunc returns true, then triggers the event. The other classes are
 * small continuations. They chain two steps with AsyncPrimitives.Bind, finish with unit, or run
 * the close handler, processor disposal and Destroy in a fixed order.
 */
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Control;
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace WelsaRen {
    public static partial class WebRTC {

internal sealed partial class bpc
  : FSharpFunc<Microsoft.FSharp.Control.AsyncActivation<Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Control.AsyncReturn> {
  
  /// <summary>
  /// Reports unit success to the activation's continuation. The async built from it therefore
  /// completes at once and does no work.
  /// </summary>
  public override Microsoft.FSharp.Control.AsyncReturn Invoke(Microsoft.FSharp.Control.AsyncActivation<Microsoft.FSharp.Core.Unit> ctxt) {
    return Microsoft.FSharp.Control.AsyncActivation<Microsoft.FSharp.Core.Unit>.Success(ctxt, null);
  }

  /// <summary>
  /// The class holds no state, so one shared instance serves every caller.
  /// </summary>
  internal static readonly WebRTC.bpc Instance = new WebRTC.bpc();
}
      

/// <summary>
/// Continuation that runs after the 100 ms sleep. It ignores the unit result and returns an async
/// that only succeeds, so the sleep is the only effect of each loop iteration.
/// </summary>
[Serializable]
internal sealed class AfterSleep
  : FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>> {
  
  [System.Diagnostics.DebuggerNonUserCodeAttribute()]
  internal AfterSleep() {
  }
  
  public override Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> Invoke(Microsoft.FSharp.Core.Unit _arg1) {
    return Microsoft.FSharp.Control.AsyncPrimitives.MakeAsync<Microsoft.FSharp.Core.Unit>(WebRTC.bpc.Instance);
  }
  
  internal static readonly WebRTC.AfterSleep Instance = new WebRTC.AfterSleep();
}
      

/// <summary>
/// Runs computation first, then passes its unit result to binder, which produces the next async to
/// run.
/// </summary>
[Serializable]
internal sealed class SleepBind
  : FSharpFunc<Microsoft.FSharp.Control.AsyncActivation<Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Control.AsyncReturn> {
  [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
  public readonly FSharpAsync<Microsoft.FSharp.Core.Unit> computation;
  
  [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
  public readonly FSharpFunc<Microsoft.FSharp.Core.Unit, FSharpAsync<Microsoft.FSharp.Core.Unit>> binder;
  
  [System.Diagnostics.DebuggerNonUserCodeAttribute()]
  internal SleepBind(FSharpAsync<Microsoft.FSharp.Core.Unit> computation, FSharpFunc<Microsoft.FSharp.Core.Unit, FSharpAsync<Microsoft.FSharp.Core.Unit>> binder) {
    this.computation = computation;
    this.binder = binder;
  }
  
  /// <summary>
  /// Both stages run under ctxt, so the caller's continuation receives the binder's result. An
  /// exception in either stage goes to ctxt instead.
  /// </summary>
  public override Microsoft.FSharp.Control.AsyncReturn Invoke(Microsoft.FSharp.Control.AsyncActivation<Microsoft.FSharp.Core.Unit> ctxt) {
    return Microsoft.FSharp.Control.AsyncPrimitives.Bind<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>(ctxt, computation, binder);
  }
}
      

/// <summary>
/// One iteration of the readiness loop body: a pause that completes with unit.
/// </summary>
[Serializable]
internal sealed class PollDelay
  : FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>> {
  
  [System.Diagnostics.DebuggerNonUserCodeAttribute()]
  internal PollDelay() {
  }
  
  public override Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> Invoke(Microsoft.FSharp.Core.Unit unitVar) {
    // Sleep takes milliseconds, so the loop condition is checked again about every 100 ms. A
    // condition that turns false is noticed up to roughly 100 ms late.
    var sleeperAsync = Microsoft.FSharp.Control.FSharpAsync.Sleep(100);
    var continuation = WebRTC.AfterSleep.Instance;
    return Microsoft.FSharp.Control.AsyncPrimitives.MakeAsync<Microsoft.FSharp.Core.Unit>(new WebRTC.SleepBind(sleeperAsync, continuation));
  }
  
  internal static readonly WebRTC.PollDelay Instance = new WebRTC.PollDelay();
}
      

/// <summary>
/// Last step of the readiness loop. It fires the channel's waitBinaryAsyncEvent, which releases the
/// wait built in WaitThenHandleBinaryMessage.
/// </summary>
[Serializable]
internal sealed class SignalBinaryReady
  : FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>> {
  [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
  public readonly WebRTC.RTCDataChannelBase @this;
  
  [System.Diagnostics.DebuggerNonUserCodeAttribute()]
  internal SignalBinaryReady(WebRTC.RTCDataChannelBase @this) {
    this.@this = @this;
  }
  
  public override Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> Invoke(Microsoft.FSharp.Core.Unit unitVar) {
    // The event carries unit, so null is the payload. The trigger happens when the delayed async
    // runs, not when this object is built.
    this.@this.waitBinaryAsyncEvent.Trigger(null);      
    // Zero returns an async that completes with unit straight away.
    return Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
  }
}
      

/// <summary>
/// Ignores the unit from the finished loop and returns the prebuilt, delayed signal step. Because
/// that step is delayed, the trigger fires only when Bind runs it.
/// </summary>
[Serializable]
internal sealed class ThenSignal
  : FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>> {
  [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
  public readonly FSharpAsync<Microsoft.FSharp.Core.Unit> computation2;
  
  [System.Diagnostics.DebuggerNonUserCodeAttribute()]
  internal ThenSignal(FSharpAsync<Microsoft.FSharp.Core.Unit> computation2) {
    this.computation2 = computation2;
  }
  
  public override Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> Invoke(Microsoft.FSharp.Core.Unit unitVar0) {
    return computation2;
  }
}
      

/// <summary>
/// Puts the loop and the signal in order: computation1 must finish before part2 is called with its
/// result.
/// </summary>
[Serializable]
internal sealed class PollThenSignalBind
  : FSharpFunc<Microsoft.FSharp.Control.AsyncActivation<Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Control.AsyncReturn> {
  [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
  public readonly FSharpAsync<Microsoft.FSharp.Core.Unit> computation1;
  
  [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
  public readonly FSharpFunc<Microsoft.FSharp.Core.Unit, FSharpAsync<Microsoft.FSharp.Core.Unit>> part2;
  
  [System.Diagnostics.DebuggerNonUserCodeAttribute()]
  internal PollThenSignalBind(FSharpAsync<Microsoft.FSharp.Core.Unit> computation1, FSharpFunc<Microsoft.FSharp.Core.Unit, FSharpAsync<Microsoft.FSharp.Core.Unit>> part2) {
    this.computation1 = computation1;
    this.part2 = part2;
  }
  
  public override Microsoft.FSharp.Control.AsyncReturn Invoke(Microsoft.FSharp.Control.AsyncActivation<Microsoft.FSharp.Core.Unit> ctxt) {
    return Microsoft.FSharp.Control.AsyncPrimitives.Bind<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>(ctxt, computation1, part2);
  }
}
      

/// <summary>
/// Builds the background readiness check: poll while BinaryHandlerUnsetFunc returns true, then
/// trigger the event.
/// </summary>
[Serializable]
internal sealed class WaitUntilReady
  : FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>> {
  [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
  public readonly WebRTC.RTCDataChannelBase @this;
  
  [System.Diagnostics.DebuggerNonUserCodeAttribute()]
  internal WaitUntilReady(WebRTC.RTCDataChannelBase @this) {
    this.@this = @this;
  }
  
  public override Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> Invoke(Microsoft.FSharp.Core.Unit unitVar) {
    // While evaluates BinaryHandlerUnsetFunc before each iteration and runs the delayed PollDelay
    // body while it returns true. If the check is false on the first evaluation, the body never
    // runs and the signal follows at once.
    var whileAsync = Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.While(new WebRTC.BinaryHandlerUnsetFunc(this.@this), Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Microsoft.FSharp.Core.Unit>(WebRTC.PollDelay.Instance));
    // The signal is wrapped in Delay so that building it here does not trigger the event. It fires
    // only when the bind reaches it.
    var computation2 = Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Microsoft.FSharp.Core.Unit>(new WebRTC.SignalBinaryReady(this.@this));
    var continuation = new WebRTC.ThenSignal(computation2);
    // The bind through ThenSignal fixes the order: the event is triggered only after the loop
    // exits.
    return Microsoft.FSharp.Control.AsyncPrimitives.MakeAsync<Microsoft.FSharp.Core.Unit>(new WebRTC.PollThenSignalBind(whileAsync, continuation));
  }
}
      

/// <summary>
/// Starts the readiness loop without waiting for it to finish. It is passed to
/// Event.waitWithTimeout alongside the event being waited on.
/// </summary>
[Serializable]
internal sealed class StartWaitUntilReady
  : FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit> {
  [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
  public readonly WebRTC.RTCDataChannelBase @this;
  
  [System.Diagnostics.DebuggerNonUserCodeAttribute()]
  internal StartWaitUntilReady(WebRTC.RTCDataChannelBase @this) {
    this.@this = @this;
  }
  
  public override Microsoft.FSharp.Core.Unit Invoke(Microsoft.FSharp.Core.Unit unitVar0) {
    // Delay means the WaitUntilReady body is built only when the started async actually runs.
    var spawnedAsync = Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Microsoft.FSharp.Core.Unit>(new WebRTC.WaitUntilReady(this.@this));
    // Null stands for no cancellation token, so Start uses the default token and the loop does not
    // depend on the message that started it. Each call starts a separate loop, and the call
    // returns before that loop does any work.
    Microsoft.FSharp.Control.FSharpAsync.Start(spawnedAsync, null);
    return null;
  }
}
      

/// <summary>
/// Completes the binary message path with unit once OnBinaryMessage's async has finished.
/// </summary>
[Serializable]
internal sealed class AfterMessageReturn
  : FSharpFunc<Microsoft.FSharp.Control.AsyncActivation<Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Control.AsyncReturn> {
  
  [System.Diagnostics.DebuggerNonUserCodeAttribute()]
  internal AfterMessageReturn() {
  }
  
  public override Microsoft.FSharp.Control.AsyncReturn Invoke(Microsoft.FSharp.Control.AsyncActivation<Microsoft.FSharp.Core.Unit> ctxt) {
    return Microsoft.FSharp.Control.AsyncActivation<Microsoft.FSharp.Core.Unit>.Success(ctxt, null);
  }

  internal static readonly WebRTC.AfterMessageReturn Instance = new WebRTC.AfterMessageReturn();
}
      

/// <summary>
/// Binder that follows the handler's async. It discards the unit result and finishes through
/// AfterMessageReturn.
/// </summary>
[Serializable]
internal sealed class AfterMessage
  : FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>> {
  
  [System.Diagnostics.DebuggerNonUserCodeAttribute()]
  internal AfterMessage() {
  }
  
  public override Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> Invoke(Microsoft.FSharp.Core.Unit _arg3) {
    return Microsoft.FSharp.Control.AsyncPrimitives.MakeAsync<Microsoft.FSharp.Core.Unit>(WebRTC.AfterMessageReturn.Instance);
  }
  
  internal static readonly WebRTC.AfterMessage Instance = new WebRTC.AfterMessage();
}
      

/// <summary>
/// Runs the async returned by OnBinaryMessage, then AfterMessage, under the same activation
/// context.
/// </summary>
[Serializable]
internal sealed class MessageBind
  : FSharpFunc<Microsoft.FSharp.Control.AsyncActivation<Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Control.AsyncReturn> {
  [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
  public readonly FSharpAsync<Microsoft.FSharp.Core.Unit> computation;
  
  [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
  public readonly FSharpFunc<Microsoft.FSharp.Core.Unit, FSharpAsync<Microsoft.FSharp.Core.Unit>> binder;
  
  [System.Diagnostics.DebuggerNonUserCodeAttribute()]
  internal MessageBind(FSharpAsync<Microsoft.FSharp.Core.Unit> computation, FSharpFunc<Microsoft.FSharp.Core.Unit, FSharpAsync<Microsoft.FSharp.Core.Unit>> binder) {
    this.computation = computation;
    this.binder = binder;
  }
  
  /// <summary>
  /// If the handler's async fails, the exception goes to ctxt and the binder is not called.
  /// </summary>
  public override Microsoft.FSharp.Control.AsyncReturn Invoke(Microsoft.FSharp.Control.AsyncActivation<Microsoft.FSharp.Core.Unit> ctxt) {
    return Microsoft.FSharp.Control.AsyncPrimitives.Bind<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>(ctxt, computation, binder);
  }
}
      

/// <summary>
/// Second stage of the binary path, run after the ready wait completes. It passes the captured
/// bytes to the channel's OnBinaryMessage.
/// </summary>
[Serializable]
internal sealed class HandleBinaryMessage
  : FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>> {
  /// <summary>
  /// The channel is read from the cell's contents when Invoke runs, not when this object is
  /// constructed.
  /// </summary>
  public readonly FSharpRef<WebRTC.RTCDataChannelBase> thisRef;
  
  /// <summary>
  /// Bytes of one incoming message. ReadOnlyMemory is a view over an existing buffer, so the
  /// handler sees that buffer rather than a copy.
  /// </summary>
  public readonly ReadOnlyMemory<byte> message;
  
  [System.Diagnostics.DebuggerNonUserCodeAttribute()]
  internal HandleBinaryMessage(FSharpRef<WebRTC.RTCDataChannelBase> thisRef, ReadOnlyMemory<byte> message) {
    this.thisRef = thisRef; this.message = message;
  }
  
  public override Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> Invoke(Microsoft.FSharp.Core.Unit _arg2) {
    // CheckThis fails when the cell's contents are still null. Otherwise OnBinaryMessage turns the
    // message into the async that handles it.
    var computation = Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.CheckThis<WebRTC.RTCDataChannelBase>(thisRef.contents).OnBinaryMessage.Invoke(message);
    var binder = WebRTC.AfterMessage.Instance;
    return Microsoft.FSharp.Control.AsyncPrimitives.MakeAsync<Microsoft.FSharp.Core.Unit>(new WebRTC.MessageBind(computation, binder));
  }
}
      

/// <summary>
/// Runs the ready wait, then passes its unit result to HandleBinaryMessage.
/// </summary>
[Serializable]
internal sealed class WaitThenHandleBind
  : FSharpFunc<Microsoft.FSharp.Control.AsyncActivation<Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Control.AsyncReturn> {
  [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
  public readonly FSharpAsync<Microsoft.FSharp.Core.Unit> computation;
  
  [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
  public readonly FSharpFunc<Microsoft.FSharp.Core.Unit, FSharpAsync<Microsoft.FSharp.Core.Unit>> binder;
  
  [System.Diagnostics.DebuggerNonUserCodeAttribute()]
  internal WaitThenHandleBind(FSharpAsync<Microsoft.FSharp.Core.Unit> computation, FSharpFunc<Microsoft.FSharp.Core.Unit, FSharpAsync<Microsoft.FSharp.Core.Unit>> binder) {
    this.computation = computation;
    this.binder = binder;
  }
  
  public override Microsoft.FSharp.Control.AsyncReturn Invoke(Microsoft.FSharp.Control.AsyncActivation<Microsoft.FSharp.Core.Unit> ctxt) {
    return Microsoft.FSharp.Control.AsyncPrimitives.Bind<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>(ctxt, computation, binder);
  }
}
      

/// <summary>
/// First stage of the binary path: wait for the ready signal, then hand off to the handler stage.
/// </summary>
[Serializable]
internal sealed class WaitThenHandleBinaryMessage
  : FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>> {
  /// <summary>
  /// Supplies both the event that is waited on and the channel that the readiness loop polls.
  /// </summary>
  [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
  public readonly WebRTC.RTCDataChannelBase @this;
  
  /// <summary>
  /// Passed on unchanged to HandleBinaryMessage, which reads the channel from it when the handler
  /// is called.
  /// </summary>
  public readonly FSharpRef<WebRTC.RTCDataChannelBase> thisRef;
  
  public readonly ReadOnlyMemory<byte> message;
  
  [System.Diagnostics.DebuggerNonUserCodeAttribute()]
  internal WaitThenHandleBinaryMessage(WebRTC.RTCDataChannelBase @this, FSharpRef<WebRTC.RTCDataChannelBase> thisRef, ReadOnlyMemory<byte> message) {
    this.@this = @this; this.thisRef = thisRef; this.message = message;
  }
  
  public override Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> Invoke(Microsoft.FSharp.Core.Unit unitVar) {
    // Builds the wait on waitBinaryAsyncEvent.Publish and passes StartWaitUntilReady with it. The
    // loop that fires the event is therefore started as part of the wait rather than separately.
    var computation1 = Event.waitWithTimeout<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>(WebRTC.SomeUnitFunc.Instance, -1, this.@this.waitBinaryAsyncEvent.Publish, new WebRTC.StartWaitUntilReady(this.@this));
    // The handler stage is created here, but OnBinaryMessage is not called until the wait
    // completes.
    var part2 = new WebRTC.HandleBinaryMessage(thisRef, message);
    // The message is held until the ready signal arrives, and only then goes to the handler.
    return Microsoft.FSharp.Control.AsyncPrimitives.MakeAsync<Microsoft.FSharp.Core.Unit>(new WebRTC.WaitThenHandleBind(computation1, part2));
  }
}
      

/// <summary>
/// Entry point for incoming binary messages. It maps each message to a deferred async that waits
/// and then handles the message.
/// </summary>
[Serializable]
internal sealed class BinaryMessageHandler
  : FSharpFunc<ReadOnlyMemory<byte>, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>> {
  [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
  public readonly WebRTC.RTCDataChannelBase @this;
  
  public readonly FSharpRef<WebRTC.RTCDataChannelBase> thisRef;
  
  [System.Diagnostics.DebuggerNonUserCodeAttribute()]
  internal BinaryMessageHandler(WebRTC.RTCDataChannelBase @this, FSharpRef<WebRTC.RTCDataChannelBase> thisRef) {
    this.@this = @this; this.thisRef = thisRef;
  }
  
  /// <summary>
  /// Nothing runs until the caller starts the returned async. Each run repeats the wait and starts
  /// its own readiness loop.
  /// </summary>
  public override Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> Invoke(ReadOnlyMemory<byte> message) {
    return Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Microsoft.FSharp.Core.Unit>(new WebRTC.WaitThenHandleBinaryMessage(this.@this, thisRef, message));
  }
}
      

/// <summary>
/// Close callback that destroys the channel held in the reference cell. Unlike CloseAndDestroy, it
/// calls no close handler and disposes no processor.
/// </summary>
[Serializable]
internal sealed class DestroyOnClose
  : FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit> {
  public readonly FSharpRef<WebRTC.RTCDataChannelBase> thisRef;
  
  [System.Diagnostics.DebuggerNonUserCodeAttribute()]
  internal DestroyOnClose(FSharpRef<WebRTC.RTCDataChannelBase> thisRef) {
    this.thisRef = thisRef;
  }
  
  public override Microsoft.FSharp.Core.Unit Invoke(Microsoft.FSharp.Core.Unit _arg1) {
    // CheckThis fails if the cell still holds null when the close callback fires.
    Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.CheckThis<WebRTC.RTCDataChannelBase>(thisRef.contents).Destroy();
    return null;
  }
}
      

/// <summary>
/// Error callback that discards the exception and returns unit, so a failure passed to it has no
/// further effect.
/// </summary>
[Serializable]
internal sealed class IgnoreError
  : FSharpFunc<Exception, Microsoft.FSharp.Core.Unit> {
  
  [System.Diagnostics.DebuggerNonUserCodeAttribute()]
  internal IgnoreError() {
  }
  
  public override Microsoft.FSharp.Core.Unit Invoke(Exception _arg1) {
    return null;
  }

  internal static readonly WebRTC.IgnoreError Instance = new WebRTC.IgnoreError();
}
      

/// <summary>
/// Accepts unit and does nothing; the shared instance fills a unit callback slot with no action.
/// </summary>
[Serializable]
internal sealed class IgnoreUnit
  : FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit> {
  
  [System.Diagnostics.DebuggerNonUserCodeAttribute()]
  internal IgnoreUnit() {
  }
  
  public override Microsoft.FSharp.Core.Unit Invoke(Microsoft.FSharp.Core.Unit _arg1) {
    return null;
  }

  internal static readonly WebRTC.IgnoreUnit Instance = new WebRTC.IgnoreUnit();
}
      

/// <summary>
/// Close sequence for a channel: the supplied close handler, then processor disposal, then Destroy.
/// </summary>
[Serializable]
internal sealed class CloseAndDestroy
  : FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit> {
  public readonly WebRTC.RTCDataChannelBase @this;
  
  public readonly FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit> closeHandler;
  
  [System.Diagnostics.DebuggerNonUserCodeAttribute()]
  internal CloseAndDestroy(WebRTC.RTCDataChannelBase @this, FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit> closeHandler) {
    this.@this = @this; this.closeHandler = closeHandler;
  }
  
  public override Microsoft.FSharp.Core.Unit Invoke(Microsoft.FSharp.Core.Unit unitVar0) {
    // The handler runs first, while the processor is still undisposed and the channel is not yet
    // destroyed. If the handler throws, the two later steps are skipped.
    this.closeHandler.Invoke(null);
    ((IDisposable)this.@this.processor).Dispose();
    // Destroy runs last, after the processor has been disposed.
    this.@this.Destroy();
    return null;
  }
}
      

/// <summary>
/// Holds a channel and forwards each incoming string message to that channel's onStringMessage
/// callback.
/// </summary>
[CompilationMapping(SourceConstructFlags.Closure)]
[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto), Serializable]
[SpecialName]
internal sealed class StringMessageForwarder
  {
    /// <summary>
    /// A mutable field assigned after construction. Invoke reads it at call time, so it has to be
    /// set before the first message arrives.
    /// </summary>
    public WebRTC.RTCDataChannelBase @this;

    internal void Invoke(string message) { this.@this.onStringMessage.Invoke(message); }
  }


/// <summary>
/// Completes the send path with unit.
/// </summary>
[Serializable]
internal sealed class AfterSendReturn
  : FSharpFunc<Microsoft.FSharp.Control.AsyncActivation<Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Control.AsyncReturn> {
  
  [System.Diagnostics.DebuggerNonUserCodeAttribute()]
  internal AfterSendReturn() {
  }
  
  public override Microsoft.FSharp.Control.AsyncReturn Invoke(Microsoft.FSharp.Control.AsyncActivation<Microsoft.FSharp.Core.Unit> ctxt) {
    return Microsoft.FSharp.Control.AsyncActivation<Microsoft.FSharp.Core.Unit>.Success(ctxt, null);
  }

  internal static readonly WebRTC.AfterSendReturn Instance = new WebRTC.AfterSendReturn();
}
      

/// <summary>
/// Binder that runs after SendAsync. It ignores the unit result and finishes through
/// AfterSendReturn.
/// </summary>
[Serializable]
internal sealed class AfterSendString
  : FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>> {
  
  [System.Diagnostics.DebuggerNonUserCodeAttribute()]
  internal AfterSendString() {
  }
  
  public override Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> Invoke(Microsoft.FSharp.Core.Unit _arg4) {
    return Microsoft.FSharp.Control.AsyncPrimitives.MakeAsync<Microsoft.FSharp.Core.Unit>(WebRTC.AfterSendReturn.Instance);
  }

  internal static readonly WebRTC.AfterSendString Instance = new WebRTC.AfterSendString();
}


  /// <summary>
  /// Runs the send's async, then the AfterSendString binder. A failed send goes to ctxt and skips
  /// the binder.
  /// </summary>
  [Serializable]
  internal sealed class SendBind
    : FSharpFunc<Microsoft.FSharp.Control.AsyncActivation<Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Control.AsyncReturn> {
    [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
    public readonly FSharpAsync<Microsoft.FSharp.Core.Unit> computation;
    
    [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
    public readonly FSharpFunc<Microsoft.FSharp.Core.Unit, FSharpAsync<Microsoft.FSharp.Core.Unit>> binder;
    
    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal SendBind(FSharpAsync<Microsoft.FSharp.Core.Unit> computation, FSharpFunc<Microsoft.FSharp.Core.Unit, FSharpAsync<Microsoft.FSharp.Core.Unit>> binder) {
      this.computation = computation;
      this.binder = binder;
    }
    
    public override Microsoft.FSharp.Control.AsyncReturn Invoke(Microsoft.FSharp.Control.AsyncActivation<Microsoft.FSharp.Core.Unit> ctxt) {
      return Microsoft.FSharp.Control.AsyncPrimitives.Bind<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>(ctxt, computation, binder);
    }
  }


  /// <summary>
  /// Deferred send of one string: SendAsync is called only when this body is invoked, and the
  /// resulting async finishes with unit once the send completes.
  /// </summary>
  [Serializable]
  internal sealed class SendString
    : FSharpFunc<Microsoft.FSharp.Core.Unit, FSharpAsync<Microsoft.FSharp.Core.Unit>> {
    public readonly WebRTC.RTCDataChannelBase @this;
    
    public readonly string msg;
    
    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal SendString(WebRTC.RTCDataChannelBase @this, string msg) {
      this.@this = @this; this.msg = msg;
    }
    
    public override FSharpAsync<Microsoft.FSharp.Core.Unit> Invoke(Microsoft.FSharp.Core.Unit unitVar) {
      // SendAsync(msg) returns the async for the send. The binder after it adds no work beyond
      // returning unit.
      var computation = this.@this.SendAsync(msg);
      var binder = WebRTC.AfterSendString.Instance;
      return Microsoft.FSharp.Control.AsyncPrimitives.MakeAsync<Microsoft.FSharp.Core.Unit>(new WebRTC.SendBind(computation, binder));
    }
  }
    }
}
