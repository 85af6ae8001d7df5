/*
 * Turns an event into a one-shot async wait. A handler is subscribed, and each event argument is
 * passed to a chooser callback. The first Some result completes the async with its value. An
 * optional timeout starts a separate sleep that, if it ends first, unsubscribes the handler and
 * fails the wait with a "Timeout" exception. Two cancellation sources settle that race: one stops
 * the timer once a match arrives, and the other unsubscribes the handler and blocks success once
 * the timer wins. waitForMsgTimeout builds on this: it dispatches a message after subscribing and
 * waits until the event carries that same message back, compared by reference or, when checkJSON
 * is on, by JSON text.
 */
using System;
using Microsoft.FSharp.Core;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Diagnostics;
using Microsoft.FSharp.Control;
using System.Threading;
using System.Globalization;
using Newtonsoft.Json.Linq;

namespace WelsaRen
{
  [CompilationMapping(SourceConstructFlags.Module)]
  public static class Event
  {
    /// <summary>
    /// This is shared static state, so setting it changes message matching for every wait,
    /// including waits already subscribed, because MatchesMessage reads it again on each event.
    /// </summary>
    [CompilationMapping(SourceConstructFlags.Value)]
    public static bool checkJSON
    {
      get{ return WelsaRen.State.EventSettings.checkJson; }
      set{ WelsaRen.State.EventSettings.checkJson = value; }
    }

    /// <summary>
    /// The returned async does nothing until it is started, and each start subscribes a fresh
    /// handler. A timeout of zero or less starts no timer, so the wait ends only on a match.
    /// afterAdd runs after subscription, so any event it raises synchronously is already observed.
    /// </summary>
    [CompilationArgumentCounts(new int[]{1, 1, 1, 1})]
    public static FSharpAsync<b> waitWithTimeout<a, b>(FSharpFunc<a, FSharpOption<b>> callback, int timeout, IEvent<FSharpHandler<a>, a> @event, FSharpFunc<Unit, Unit> afterAdd)
    {
      return FSharpAsync.FromContinuations<b>(new WaitContinuations<a, b>(callback, timeout, @event, afterAdd));
    }

    /// <summary>
    /// Waits with no time limit by passing -1, which starts no timer.
    /// </summary>
    [CompilationArgumentCounts(new int[]{1, 1})]
    public static FSharpAsync<b> wait<a, b>(FSharpFunc<a, FSharpOption<b>> callback, IEvent<FSharpHandler<a>, a> @event)
    {
      return waitWithTimeout<a, b>(callback, -1, @event, NoAfterAdd.Instance);
    }

    /// <summary>
    /// Same as waitWithTimeout, with nothing run after subscribing.
    /// </summary>
    [CompilationArgumentCounts(new int[]{1, 1, 1})]
    public static FSharpAsync<b> waitTimeout<a, b>(FSharpFunc<a, FSharpOption<b>> callback, int timeout, IEvent<FSharpHandler<a>, a> @event)
    {
      return waitWithTimeout<a, b>(callback, timeout, @event, NoAfterAddTimeout.Instance);
    }

    /// <summary>
    /// Subscribes before dispatching, so a reply raised during dispatch cannot be missed. The wait
    /// completes with unit when an event's third tuple item matches msgToDispatch, or fails with a
    /// "Timeout" exception if the timer ends first.
    /// </summary>
    [CompilationArgumentCounts(new int[]{1, 1, 1, 1})]
    public static FSharpAsync<Unit> waitForMsgTimeout<a, b, c, d>(int timeout, FSharpFunc<a, Unit> dispatch, a msgToDispatch, IEvent<FSharpHandler<Tuple<b, c, d>>, Tuple<b, c, d>> @event)
    {
      return waitWithTimeout<Tuple<b, c, d>, Unit>(new MatchesMessage<a, b, c, d>(msgToDispatch), timeout, @event, new DispatchMessage<a>(dispatch, msgToDispatch));
    }


    /// <summary>
    /// Handler body for one wait. Its state objects are shared with the timer and with the
    /// unsubscribe registration of the same wait, so cancelling them here is seen there.
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    [SpecialName]
    [CompilationMapping(SourceConstructFlags.Closure)]
    internal sealed class ListenerClosure<a, b>
    {
      public FSharpFunc<a, FSharpOption<b>> callback;
      public IEvent<FSharpHandler<a>, a> @event;
      public FSharpFunc<b, Unit> success;
      public CancellationTokenSource cancelTimeout;
      public CancellationTokenSource cancelRequest;
      /// <summary>
      /// Set to 1 by the first successful match. Interlocked.Exchange lets success run at most
      /// once, even if the event fires on several threads at the same time.
      /// </summary>
      public StrongBox<int> successCalled;
      /// <summary>
      /// Lazy, so the handler can remove itself: it needs its own delegate instance, and that
      /// instance only exists after the handler has been created.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public System.Lazy<FSharpHandler<a>> listener;

      public ListenerClosure(FSharpFunc<a, FSharpOption<b>> callback, IEvent<FSharpHandler<a>, a> @event, FSharpFunc<b, Unit> success, CancellationTokenSource cancelTimeout, CancellationTokenSource cancelRequest, StrongBox<int> successCalled, System.Lazy<FSharpHandler<a>> listener)
      {
        this.callback = callback;
        this.@event = @event;
        this.success = success;
        this.cancelTimeout = cancelTimeout;
        this.cancelRequest = cancelRequest;
        this.successCalled = successCalled;
        this.listener = listener;
      }

      internal void Invoke(object _arg1, a args)
      {
        // Events for which the callback returns None are ignored, and the handler stays
        // subscribed.
        FSharpOption<b> result = this.callback.Invoke(args);
        if (result != null)
        {
        }
        else
        {
          return;
        }
        FSharpOption<b> fsharpOption = result;
        b found = fsharpOption.Value;
        ((IDelegateEvent<FSharpHandler<a>>)this.@event).RemoveHandler(this.listener.Value);
        // Stops the pending timer sleep, and makes OnTimeout skip the error path if it still runs.
        this.cancelTimeout.Cancel();
        // If the timer has already cancelled cancelRequest, the wait has failed, so success must
        // not run as well.
        if (!this.cancelRequest.IsCancellationRequested && Interlocked.Exchange(ref this.successCalled.Value, 1) == 0)
        {
          this.success.Invoke(found);
          return;
        }
      }
    }

    [Serializable]
    internal sealed class MakeListener<a, b> : FSharpFunc<Unit, FSharpHandler<a>>
    {
      public FSharpFunc<a, FSharpOption<b>> callback;
      public IEvent<FSharpHandler<a>, a> @event;
      public FSharpFunc<b, Unit> success;
      public CancellationTokenSource cancelTimeout;
      public CancellationTokenSource cancelRequest;
      public StrongBox<int> successCalled;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public System.Lazy<FSharpHandler<a>> listener;

      [DebuggerNonUserCode]
      internal MakeListener(FSharpFunc<a, FSharpOption<b>> callback, IEvent<FSharpHandler<a>, a> @event, FSharpFunc<b, Unit> success, CancellationTokenSource cancelTimeout, CancellationTokenSource cancelRequest, StrongBox<int> successCalled, System.Lazy<FSharpHandler<a>> listener)
      {
        this.callback = callback;
        this.@event = @event;
        this.success = success;
        this.cancelTimeout = cancelTimeout;
        this.cancelRequest = cancelRequest;
        this.successCalled = successCalled;
        this.listener = listener;
      }

      public override FSharpHandler<a> Invoke(Unit unitVar)
      {
        // Called once through the Lazy. The listener field must be set before this runs, or the
        // handler's own Lazy reference is null.
        return new FSharpHandler<a>(new ListenerClosure<a, b>(callback, @event, success, cancelTimeout, cancelRequest, successCalled, listener).Invoke);
      }
    }

    [Serializable]
    internal sealed class OnTimeout : FSharpFunc<Unit, FSharpAsync<Unit>>
    {
      public FSharpFunc<Exception, Unit> error;
      public CancellationTokenSource cancelTimeout;
      public CancellationTokenSource cancelRequest;

      [DebuggerNonUserCode]
      internal OnTimeout(FSharpFunc<Exception, Unit> error, CancellationTokenSource cancelTimeout, CancellationTokenSource cancelRequest)
      {
        this.error = error;
        this.cancelTimeout = cancelTimeout;
        this.cancelRequest = cancelRequest;
      }

      public override FSharpAsync<Unit> Invoke(Unit _arg1)
      {
        // A match has already cancelled cancelTimeout, so the sleep finished too late and nothing
        // is reported.
        if (this.cancelTimeout.IsCancellationRequested)
        {
        }
        else
        {
          // Cancelling cancelRequest runs the registered unsubscribe and makes any later match
          // skip success; this happens before the error continuation fires.
          this.cancelRequest.Cancel();
          this.error.Invoke(new Exception("Timeout"));
          return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
        }
        return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
      }
    }

    /// <summary>
    /// Runs the sleep and then OnTimeout in sequence as a single async.
    /// </summary>
    [Serializable]
    internal sealed class BindTimeout : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpAsync<Unit> computation;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<Unit, FSharpAsync<Unit>> binder;

      [DebuggerNonUserCode]
      internal BindTimeout(FSharpAsync<Unit> computation, FSharpFunc<Unit, FSharpAsync<Unit>> binder)
      {
        this.computation = computation;
        this.binder = binder;
      }

      public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt)
      {
        return AsyncPrimitives.Bind<Unit, Unit>(ctxt, this.computation, this.binder);
      }
    }

    [Serializable]
    internal sealed class StartTimeout : FSharpFunc<Unit, FSharpAsync<Unit>>
    {
      public int timeout;
      public FSharpFunc<Exception, Unit> error;
      public CancellationTokenSource cancelTimeout;
      public CancellationTokenSource cancelRequest;

      [DebuggerNonUserCode]
      internal StartTimeout(int timeout, FSharpFunc<Exception, Unit> error, CancellationTokenSource cancelTimeout, CancellationTokenSource cancelRequest)
      {
        this.timeout = timeout;
        this.error = error;
        this.cancelTimeout = cancelTimeout;
        this.cancelRequest = cancelRequest;
      }

      public override FSharpAsync<Unit> Invoke(Unit unitVar)
      {
        // The sleep length is in milliseconds. It is started with cancelTimeout's token, so a
        // match cuts it short.
        FSharpAsync<Unit> computation = FSharpAsync.Sleep(this.timeout);
        FSharpFunc<Unit, FSharpAsync<Unit>> binder = new OnTimeout(this.error, this.cancelTimeout, this.cancelRequest);
        return AsyncPrimitives.MakeAsync<Unit>(new BindTimeout(computation, binder));
      }
    }

    [Serializable]
    internal sealed class WaitContinuations<a, b> : FSharpFunc<Tuple<FSharpFunc<b, Unit>, FSharpFunc<Exception, Unit>, FSharpFunc<OperationCanceledException, Unit>>, Unit>
    {
      public FSharpFunc<a, FSharpOption<b>> callback;
      public int timeout;
      public IEvent<FSharpHandler<a>, a> @event;
      public FSharpFunc<Unit, Unit> afterAdd;

      [DebuggerNonUserCode]
      internal WaitContinuations(FSharpFunc<a, FSharpOption<b>> callback, int timeout, IEvent<FSharpHandler<a>, a> @event, FSharpFunc<Unit, Unit> afterAdd)
      {
        this.callback = callback;
        this.timeout = timeout;
        this.@event = @event;
        this.afterAdd = afterAdd;
      }

      public override Unit Invoke(Tuple<FSharpFunc<b, Unit>, FSharpFunc<Exception, Unit>, FSharpFunc<OperationCanceledException, Unit>> tupledArg)
      {
        FSharpFunc<b, Unit> success = tupledArg.Item1;
        FSharpFunc<Exception, Unit> error = tupledArg.Item2;
        // A match triggers cancelTimeout and the timer triggers cancelRequest; each side checks
        // the other's source to decide which one won.
        CancellationTokenSource cancelTimeout = new CancellationTokenSource();
        CancellationTokenSource cancelRequest = new CancellationTokenSource();
        StrongBox<int> successCalled = new StrongBox<int>(0);
        MakeListener<a, b> makeListener = new MakeListener<a, b>(callback, @event, success, cancelTimeout, cancelRequest, successCalled, null);
        System.Lazy<FSharpHandler<a>> listener = LazyExtensions.Create<FSharpHandler<a>>(makeListener);
        // Must be set before listener.Value forces creation. Otherwise the handler's copy of the
        // Lazy would be null and it could not unsubscribe itself.
        makeListener.listener = listener;
        FSharpHandler<a> handler = listener.Value;
        ((IDelegateEvent<FSharpHandler<a>>)this.@event).AddHandler(handler);
        IEvent<FSharpHandler<a>, a> source = this.@event;
        // Unsubscribes the handler when the timer wins.
        cancelRequest.Token.Register(() => ((IDelegateEvent<FSharpHandler<a>>)source).RemoveHandler(handler));
        // For example, wait passes -1, so no timer starts and cancelRequest is never cancelled
        // here.
        if (this.timeout <= 0)
        {
        }
        else
        {
          FSharpAsync<Unit> computation = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>(new StartTimeout(this.timeout, error, cancelTimeout, cancelRequest));
          // The timer runs on its own rather than inside the waiter's async, so it fires while the
          // caller is still awaiting.
          FSharpAsync.Start(computation, FSharpOption<CancellationToken>.Some(cancelTimeout.Token));
        }
        // Runs after the handler has been added and the timer started; for waitForMsgTimeout, this
        // is where the message is dispatched.
        return this.afterAdd.Invoke(null);
      }
    }

    /// <summary>
    /// A unit-returning no-op, used when nothing needs to run after subscribing.
    /// </summary>
    [Serializable]
    internal sealed class NoAfterAdd : FSharpFunc<Unit, Unit>
    {
      [DebuggerNonUserCode]
      internal NoAfterAdd()
      {
      }

      public override Unit Invoke(Unit x)
      {
        return x;
      }

      internal static readonly NoAfterAdd Instance = new NoAfterAdd();
    }

    [Serializable]
    internal sealed class NoAfterAddTimeout : FSharpFunc<Unit, Unit>
    {
      [DebuggerNonUserCode]
      internal NoAfterAddTimeout()
      {
      }

      public override Unit Invoke(Unit x)
      {
        return x;
      }

      internal static readonly NoAfterAddTimeout Instance = new NoAfterAddTimeout();
    }

    /// <summary>
    /// Encodes a long as decimal text in invariant culture, for example 42L becomes "42", so both
    /// sides of the JSON comparison render longs the same way.
    /// </summary>
    [Serializable]
    internal sealed class EncodeLong : FSharpFunc<long, JToken>
    {
      [DebuggerNonUserCode]
      internal EncodeLong()
      {
      }

      public override JToken Invoke(long value)
      {
        return new JValue(value.ToString(CultureInfo.InvariantCulture));
      }

      internal static readonly EncodeLong Instance = new EncodeLong();
    }

    [Serializable]
    internal sealed class EncodeDispatchedLong : FSharpFunc<long, JToken>
    {
      [DebuggerNonUserCode]
      internal EncodeDispatchedLong()
      {
      }

      public override JToken Invoke(long value)
      {
        return new JValue(value.ToString(CultureInfo.InvariantCulture));
      }

      internal static readonly EncodeDispatchedLong Instance = new EncodeDispatchedLong();
    }

    /// <summary>
    /// Chooser for waitForMsgTimeout. Only the message in the event tuple's third item is compared;
    /// the first two items are ignored.
    /// </summary>
    [Serializable]
    internal sealed class MatchesMessage<a, b, c, d> : FSharpFunc<Tuple<b, c, d>, FSharpOption<Unit>>
    {
      public a msgToDispatch;

      [DebuggerNonUserCode]
      internal MatchesMessage(a msgToDispatch)
      {
        this.msgToDispatch = msgToDispatch;
      }

      public override FSharpOption<Unit> Invoke(Tuple<b, c, d> tupledArg)
      {
        d message = tupledArg.Item3;
        // The same instance matches at once, without any encoding.
        if (!ReferenceEquals(message, this.msgToDispatch))
        {
          bool matches;
          // When the flag is off, a different instance never matches, even if its contents are
          // equal.
          if (checkJSON)
          {
            bool sameJson;
            // Both values are encoded with the same settings (indented by 4, longs as strings) and
            // compared as ordinal text. For example, two records with equal fields produce equal
            // strings and match.
            try
            {
              sameJson = string.Equals(Thoth.Json.Net.Encode.Auto.toString(4, message, null, FSharpOption<Thoth.Json.Net.ExtraCoders>.Some(new Thoth.Json.Net.ExtraCoders(Guid.NewGuid().ToString(), Thoth.Json.Net.Extra.empty.Coders.Add(typeof(long).FullName, new Tuple<Thoth.Json.Net.BoxedEncoder, Thoth.Json.Net.BoxedDecoder>(Thoth.Json.Net.Encode.boxEncoder<long>(EncodeLong.Instance), Thoth.Json.Net.Decode.boxDecoder<long>(Thoth.Json.Net.Decode.int64))))), null), Thoth.Json.Net.Encode.Auto.toString(4, this.msgToDispatch, null, FSharpOption<Thoth.Json.Net.ExtraCoders>.Some(new Thoth.Json.Net.ExtraCoders(Guid.NewGuid().ToString(), Thoth.Json.Net.Extra.empty.Coders.Add(typeof(long).FullName, new Tuple<Thoth.Json.Net.BoxedEncoder, Thoth.Json.Net.BoxedDecoder>(Thoth.Json.Net.Encode.boxEncoder<long>(EncodeDispatchedLong.Instance), Thoth.Json.Net.Decode.boxDecoder<long>(Thoth.Json.Net.Decode.int64))))), null));
            }
            catch (Exception)
            {
              // A value the encoder cannot handle counts as no match instead of failing the wait.
              sameJson = false;
            }
            matches = sameJson;
          }
          else
          {
            matches = false;
          }
          if (!matches)
          {
            // None keeps the handler waiting for a later event.
            return null;
          }
        }
        // Some(()) completes the wait with unit.
        return FSharpOption<Unit>.Some(null);
      }
    }

    /// <summary>
    /// Dispatches the stored message later; it is invoked as afterAdd once the handler is in place.
    /// </summary>
    [Serializable]
    internal sealed class DispatchMessage<a> : FSharpFunc<Unit, Unit>
    {
      public FSharpFunc<a, Unit> dispatch;
      public a msgToDispatch;

      [DebuggerNonUserCode]
      internal DispatchMessage(FSharpFunc<a, Unit> dispatch, a msgToDispatch)
      {
        this.dispatch = dispatch;
        this.msgToDispatch = msgToDispatch;
      }

      public override Unit Invoke(Unit _arg3)
      {
        return this.dispatch.Invoke(this.msgToDispatch);
      }
    }
  }
}
