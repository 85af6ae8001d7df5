/*
 * Bridges C# code to F# async and event types: it decodes JSON with Thoth's auto-decoder, reports
 * errors as completed asyncs, and schedules periodic update checks on a timer. The error reporters
 * return DefaultAsyncBuilder.Zero(), so they can end an async chain after logging.
 * DelayedAsyncBinder, AsyncBinder2, AsyncReturnBoxer and AsyncValueReturner chain together to turn
 * an FSharpAsync<T> into an FSharpAsync<object>. TimerStarter builds an hourly timer, exposes its
 * Elapsed event as an IObservable through the adder, remover and handler-factory closures, and
 * subscribes CheckUpdateOnElapsed. The remaining classes are small FSharpFunc closures, many
 * shared as static singletons.
 */
using System;
using System.Timers;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Thoth.Json.Net;

namespace AsyncInterop {

  internal static partial class AsyncHelpers {

    internal static T DecodeOrFail<T>(string args, string msg) {
      FSharpOption<ExtraCoders> extra = FSharpOption<ExtraCoders>.Some(WelsaRen.Config.extra);
      FSharpResult<T, string> result = Decode.fromString<T>(Decode.Auto.generateDecoder<T>(null, extra), args);
      // In FSharpResult, tag 0 is Ok and tag 1 is Error; an Error case is raised as an Exception
      // with the fixed text "Error", so the decoder's message is not part of the exception.
      if (result.Tag == 1) {
        throw new Exception("Error");
      }
      return result.ResultValue;
    }

    /// <summary>
    /// Records the error through logEvent with its message and stack trace, writes only the message
    /// to the console, and returns an async that completes with unit.
    /// </summary>
    internal static FSharpAsync<Unit> ReportErrorAsync(Exception e) {
      WelsaRen.CoreState.logEvent.Invoke(Shared.EventType.NewError(e.Message, e.StackTrace));
      Console.Out.WriteLine($"Error returning func {e.Message}");
      return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
    }

    /// <summary>
    /// Same as ReportErrorAsync, except the console line also carries the stack trace.
    /// </summary>
    internal static FSharpAsync<Unit> ReportErrorWithStackAsync(Exception e) {
      WelsaRen.CoreState.logEvent.Invoke(Shared.EventType.NewError(e.Message, e.StackTrace));
      Console.Out.WriteLine($"Error: {e.Message}\n{e.StackTrace}");
      return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
    }

    /// <summary>
    /// Only builds the async and does not wait: the ten-second pause runs when the returned async
    /// is started, and then WaitForInternetAgain is called with unit to produce the async that
    /// continues.
    /// </summary>
    internal static FSharpAsync<Unit> WaitForConnectionAsync(Service.WelsaRenService service, Exception error) {
      Console.Out.WriteLine("Waiting for internet connection...");
      // FSharpAsync.Sleep takes milliseconds: 10000 = ten seconds of non-blocking delay before
      // continuing with the service through WaitForInternetAgain.
      FSharpAsync<Unit> pause = FSharpAsync.Sleep(10000);
      return ExtraTopLevelOperators.DefaultAsyncBuilder.Bind(pause, new WaitForInternetAgain(service));
    }

    /// <summary>
    /// Prints the whole exception, not just its message, and does not go through logEvent.
    /// </summary>
    internal static FSharpAsync<Unit> ReportDeleteUpdateErrorAsync(Exception e) {
      Console.Out.WriteLine($"Error deleting last update: {e}");
      return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
    }

    internal static FSharpAsync<Unit> ReportErrorMessageAsync(Exception e) {
      Console.Out.WriteLine($"Error: {e.Message}");
      return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
    }

    /// <summary>
    /// Final step of the boxing chain: on activation it completes the async successfully with the
    /// stored value.
    /// </summary>
    internal sealed class AsyncValueReturner : FSharpFunc<AsyncActivation<object>, AsyncReturn> {
      public object value;

      internal AsyncValueReturner(object value) {
        this.value = value;
      }

      public override AsyncReturn Invoke(AsyncActivation<object> ctxt) {
        return AsyncActivation<object>.Success(ctxt, value);
      }
    }

    /// <summary>
    /// One shared instance per T; Invoke stores the result as an object, boxing value types, and
    /// wraps it in an async that returns it at once.
    /// </summary>
    internal sealed class AsyncReturnBoxer<T> : FSharpFunc<T, FSharpAsync<object>> {
      internal static readonly AsyncReturnBoxer<T> Instance = new AsyncReturnBoxer<T>();

      internal AsyncReturnBoxer() {
      }

      public override FSharpAsync<object> Invoke(T res) {
        return AsyncPrimitives.MakeAsync<object>(new AsyncValueReturner(res));
      }
    }

    /// <summary>
    /// When run, starts source under the given activation and passes its result to binder, so the
    /// activation ends with whatever object the binder's async produces.
    /// </summary>
    internal sealed class AsyncBinder2<T> : FSharpFunc<AsyncActivation<object>, AsyncReturn> {
      public FSharpAsync<T> source;
      public FSharpFunc<T, FSharpAsync<object>> binder;

      internal AsyncBinder2(FSharpAsync<T> source, FSharpFunc<T, FSharpAsync<object>> binder) {
        this.source = source;
        this.binder = binder;
      }

      public override AsyncReturn Invoke(AsyncActivation<object> ctxt) {
        return AsyncPrimitives.Bind<object, T>(ctxt, source, binder);
      }
    }

    /// <summary>
    /// A Unit-to-async function, so the source runs only when the async built by Invoke is started.
    /// Example: a source yielding 5 goes through AsyncBinder2 to AsyncReturnBoxer, and
    /// AsyncValueReturner completes with the boxed 5.
    /// </summary>
    internal sealed class DelayedAsyncBinder<T> : FSharpFunc<Unit, FSharpAsync<object>> {
      public FSharpAsync<T> source;

      internal DelayedAsyncBinder(FSharpAsync<T> source) {
        this.source = source;
      }

      public override FSharpAsync<object> Invoke(Unit unitVar) {
        return AsyncPrimitives.MakeAsync<object>(new AsyncBinder2<T>(source, AsyncReturnBoxer<T>.Instance));
      }
    }

    /// <summary>
    /// CreateEvent calls this when an observer subscribes, attaching the delegate to the captured
    /// timer's Elapsed event; F# unit is returned as null.
    /// </summary>
    internal sealed class TimerElapsedAdder : FSharpFunc<ElapsedEventHandler, Unit> {
      public Timer eventTarget;

      internal TimerElapsedAdder(Timer eventTarget) {
        this.eventTarget = eventTarget;
      }

      public override Unit Invoke(ElapsedEventHandler eventDelegate) {
        eventTarget.Elapsed += eventDelegate;
        return null;
      }
    }

    /// <summary>
    /// Counterpart of TimerElapsedAdder, detaching the delegate from the same timer when an
    /// observer unsubscribes.
    /// </summary>
    internal sealed class TimerElapsedRemover : FSharpFunc<ElapsedEventHandler, Unit> {
      public Timer eventTarget;

      internal TimerElapsedRemover(Timer eventTarget) {
        this.eventTarget = eventTarget;
      }

      public override Unit Invoke(ElapsedEventHandler eventDelegate) {
        eventTarget.Elapsed -= eventDelegate;
        return null;
      }
    }

    /// <summary>
    /// Adapts a curried F# callback (sender, then args) to the two-parameter Elapsed delegate
    /// signature; InvokeFast applies both arguments in one call.
    /// </summary>
    internal sealed class ElapsedCallbackAdapter {
      public FSharpFunc<object, FSharpFunc<ElapsedEventArgs, Unit>> callback;

      public ElapsedCallbackAdapter(FSharpFunc<object, FSharpFunc<ElapsedEventArgs, Unit>> callback) {
        this.callback = callback;
      }

      internal void Invoke(object sender, ElapsedEventArgs args) {
        FSharpFunc<object, ElapsedEventArgs>.InvokeFast<Unit>(callback, sender, args);
      }
    }

    /// <summary>
    /// Handler factory given to CreateEvent, wrapping each curried callback in a new
    /// ElapsedEventHandler.
    /// </summary>
    internal sealed class ElapsedHandlerFactory : FSharpFunc<FSharpFunc<object, FSharpFunc<ElapsedEventArgs, Unit>>, ElapsedEventHandler> {
      internal static readonly ElapsedHandlerFactory Instance = new ElapsedHandlerFactory();

      internal ElapsedHandlerFactory() {
      }

      public override ElapsedEventHandler Invoke(FSharpFunc<object, FSharpFunc<ElapsedEventArgs, Unit>> callback) {
        return new ElapsedEventHandler(new ElapsedCallbackAdapter(callback).Invoke);
      }
    }

    /// <summary>
    /// Observer attached to the timer's Elapsed stream; each tick runs checkForUpdate on the
    /// captured owner with the captured storage.
    /// </summary>
    internal sealed class CheckUpdateOnElapsed : FSharpFunc<ElapsedEventArgs, Unit> {
      public Service.WelsaRenService owner;
      public WelsaRen.CoreTypes.StringStorage storage;

      internal CheckUpdateOnElapsed(Service.WelsaRenService owner, WelsaRen.CoreTypes.StringStorage storage) {
        this.owner = owner;
        this.storage = storage;
      }

      public override Unit Invoke(ElapsedEventArgs args) {
        owner.checkForUpdate(storage);
        return null;
      }
    }

    /// <summary>
    /// The timer is written into a shared FSharpRef, so code holding the same ref sees the timer
    /// created here; each Invoke stores a new Timer there.
    /// </summary>
    internal sealed class TimerStarter {
      public Service.WelsaRenService owner;
      public WelsaRen.CoreTypes.StringStorage storage;
      public FSharpRef<Timer> timer;

      public TimerStarter(Service.WelsaRenService owner, WelsaRen.CoreTypes.StringStorage storage, FSharpRef<Timer> timer) {
        this.owner = owner;
        this.storage = storage;
        this.timer = timer;
      }

      internal void Invoke() {
        timer.contents = new Timer();
        // The interval is in milliseconds: 3,600,000 ms is 60 minutes, and AutoReset true makes it
        // fire every hour, not just once.
        timer.contents.Interval = 3.6e+06;
        timer.contents.AutoReset = true;
        Timer current = timer.contents;
        // The add and remove closures capture this exact timer, so subscribing and unsubscribing
        // always act on it, even if timer.contents is later replaced.
        IObservable<ElapsedEventArgs> elapsed =
          Microsoft.FSharp.Core.CompilerServices.RuntimeHelpers.CreateEvent<ElapsedEventHandler, ElapsedEventArgs>(
            new TimerElapsedAdder(current), new TimerElapsedRemover(current), ElapsedHandlerFactory.Instance);
        CommonExtensions.AddToObservable<ElapsedEventArgs>(elapsed, new CheckUpdateOnElapsed(owner, storage));
        // The timer is enabled only after the observer is attached, so its first tick already has
        // a handler.
        timer.contents.Enabled = true;
        // Blocks the calling thread for 30 seconds. The timer's first tick comes 60 minutes after
        // enabling, so this direct call gives a first check at about 30 seconds, followed by
        // checks at about 60 and 120 minutes.
        System.Threading.Thread.Sleep(30000);
        owner.checkForUpdate(storage);
      }
    }

    /// <summary>
    /// Shared instance that reads Environment.MachineName on every call, not once.
    /// </summary>
    internal sealed class MachineNameProvider : FSharpFunc<Unit, string> {
      internal static readonly MachineNameProvider Instance = new MachineNameProvider();

      internal MachineNameProvider() {
      }

      public override string Invoke(Unit unitVar) {
        return Environment.MachineName;
      }
    }

    /// <summary>
    /// Shared no-op that takes a string and returns unit.
    /// </summary>
    internal sealed class IgnoreString : FSharpFunc<string, Unit> {
      internal static readonly IgnoreString Instance = new IgnoreString();

      internal IgnoreString() {
      }

      public override Unit Invoke(string value) {
        return null;
      }
    }

    /// <summary>
    /// Shared instance that always returns the empty string.
    /// </summary>
    internal sealed class EmptyStringProvider : FSharpFunc<Unit, string> {
      internal static readonly EmptyStringProvider Instance = new EmptyStringProvider();

      internal EmptyStringProvider() {
      }

      public override string Invoke(Unit unitVar) {
        return "";
      }
    }

    /// <summary>
    /// Shared predicate that returns false for every string, null included.
    /// </summary>
    internal sealed class FalsePredicate : FSharpFunc<string, bool> {
      internal static readonly FalsePredicate Instance = new FalsePredicate();

      internal FalsePredicate() {
      }

      public override bool Invoke(string value) {
        return false;
      }
    }

    /// <summary>
    /// Shared no-op that drops any notification.
    /// </summary>
    internal sealed class IgnoreNotification : FSharpFunc<WelsaRen.CoreTypes.Notification, Unit> {
      internal static readonly IgnoreNotification Instance = new IgnoreNotification();

      internal IgnoreNotification() {
      }

      public override Unit Invoke(WelsaRen.CoreTypes.Notification notification) {
        return null;
      }
    }

    /// <summary>
    /// Post queues the notification to the mailbox and returns without waiting for it to be
    /// processed.
    /// </summary>
    internal sealed class NotificationPoster : FSharpFunc<WelsaRen.CoreTypes.Notification, Unit> {
      public FSharpMailboxProcessor<WelsaRen.CoreTypes.Notification> mailbox;

      internal NotificationPoster(FSharpMailboxProcessor<WelsaRen.CoreTypes.Notification> mailbox) {
        this.mailbox = mailbox;
      }

      public override Unit Invoke(WelsaRen.CoreTypes.Notification notification) {
        mailbox.Post(notification);
        return null;
      }
    }

    /// <summary>
    /// Shared no-op from unit to unit; FileSystemFactory passes it to FS.
    /// </summary>
    internal sealed class IgnoreUnit : FSharpFunc<Unit, Unit> {
      internal static readonly IgnoreUnit Instance = new IgnoreUnit();

      internal IgnoreUnit() {
      }

      public override Unit Invoke(Unit value) {
        return null;
      }
    }

    /// <summary>
    /// Always returns Some, with an FS built for the given path and IgnoreUnit as its second
    /// argument.
    /// </summary>
    internal sealed class FileSystemFactory : FSharpFunc<string, FSharpOption<WelsaRen.Dependencies.IFileSystem>> {
      internal static readonly FileSystemFactory Instance = new FileSystemFactory();

      internal FileSystemFactory() {
      }

      public override FSharpOption<WelsaRen.Dependencies.IFileSystem> Invoke(string path) {
        return FSharpOption<WelsaRen.Dependencies.IFileSystem>.Some(WelsaRen.FileSystem.FS(path, IgnoreUnit.Instance));
      }
    }

    /// <summary>
    /// Innermost layer of the curry chain: it applies the last string argument and returns the
    /// inner function's result.
    /// </summary>
    internal sealed class StringFunctionWrapper : FSharpFunc<string, string> {
      public FSharpFunc<string, string> innerFunction;

      internal StringFunctionWrapper(FSharpFunc<string, string> innerFunction) {
        this.innerFunction = innerFunction;
      }

      public override string Invoke(string value) {
        return innerFunction.Invoke(value);
      }
    }

    /// <summary>
    /// Applies one string and wraps the remaining one-argument function in StringFunctionWrapper.
    /// </summary>
    internal sealed class StringCurry2Closure : FSharpFunc<string, FSharpFunc<string, string>> {
      public FSharpFunc<string, FSharpFunc<string, string>> innerFunction;

      internal StringCurry2Closure(FSharpFunc<string, FSharpFunc<string, string>> innerFunction) {
        this.innerFunction = innerFunction;
      }

      public override FSharpFunc<string, string> Invoke(string value) {
        return new StringFunctionWrapper(innerFunction.Invoke(value));
      }
    }

    /// <summary>
    /// Applies one string and hands the rest to StringCurry2Closure.
    /// </summary>
    internal sealed class StringCurry3Closure : FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, string>>> {
      public FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, string>>> innerFunction;

      internal StringCurry3Closure(FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, string>>> innerFunction) {
        this.innerFunction = innerFunction;
      }

      public override FSharpFunc<string, FSharpFunc<string, string>> Invoke(string value) {
        return new StringCurry2Closure(innerFunction.Invoke(value));
      }
    }

    /// <summary>
    /// Entry of the four-argument chain. Example: for f a b c d, Invoke(a) gives
    /// StringCurry3Closure(f a), then Invoke(b) gives StringCurry2Closure(f a b), then Invoke(c)
    /// gives StringFunctionWrapper(f a b c), and Invoke(d) returns f a b c d.
    /// </summary>
    internal sealed class StringCurry4Closure : FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, string>>>> {
      public FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, string>>>> innerFunction;

      internal StringCurry4Closure(FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, string>>>> innerFunction) {
        this.innerFunction = innerFunction;
      }

      public override FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, string>>> Invoke(string value) {
        return new StringCurry3Closure(innerFunction.Invoke(value));
      }
    }

    internal sealed partial class PartialStringApply : FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, string>>>>> {
      /// <summary>
      /// Holds a curried function that takes five strings, one at a time, and returns a string.
      /// </summary>
      public FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, string>>>>> innerFunction;

      internal PartialStringApply(FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, string>>>>> innerFunction) {
        this.innerFunction = innerFunction;
      }
    }
  }
}
