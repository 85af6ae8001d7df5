/*
 * Runs a blocking server loop on a Cloudtoid.Interprocess queue and supplies the F# function
 * objects around it. ServerRunner first forwards core client events to the service, then treats
 * each 16-byte queue message as a new client's Guid and starts a handler task for it. A separate
 * async chain (ResultHandlerAsync, then AsyncBinder, then ResultPrinter) awaits a result
 * computation, prints it and continues with a delayed step that carries the queue factory, server
 * publisher, stream table and callback id. Event adapters turn a curried F# callback into an
 * EventHandler and add or remove it on AppDomain.ProcessExit, while the stopping, cancel and
 * unmount handlers dispose the core client or file service. Timer helpers keep a timer reachable
 * inside an async and run two unit computations in order.
 */
using System;
using Microsoft.FSharp.Core;
namespace AsyncInterop {
  internal static partial class AsyncHelpers {
    internal sealed partial class ResultPrinter : global::Microsoft.FSharp.Core.FSharpFunc<object, global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit>> {
      /// <summary>
      /// Called by the bind in AsyncBinder once the awaited result exists, so the print happens as
      /// soon as the result arrives. It then returns a new async whose body is the delayed
      /// ResultContinuation, built from the same captured factory, server publisher, stream table
      /// and callback id plus this result. None of that continuation runs here; it starts only when
      /// the returned async is run by the bind.
      /// </summary>
      public override global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit> Invoke(object res) {
        // The format has a single %A slot, F#'s structural formatter, so the printer below yields
        // a function that takes the result object.
        global::Microsoft.FSharp.Core.PrintfFormat<global::Microsoft.FSharp.Core.FSharpFunc<object, global::Microsoft.FSharp.Core.Unit>, global::System.IO.TextWriter, global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Core.Unit> clo = new global::Microsoft.FSharp.Core.PrintfFormat<global::Microsoft.FSharp.Core.FSharpFunc<object, global::Microsoft.FSharp.Core.Unit>, global::System.IO.TextWriter, global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Core.Unit, object>("FuncRes: %A");
        global::Microsoft.FSharp.Core.PrintfModule.PrintFormatLineToTextWriter<global::Microsoft.FSharp.Core.FSharpFunc<object, global::Microsoft.FSharp.Core.Unit>>(global::System.Console.Out, clo).Invoke(res);
        // Delay wraps ResultContinuation so that its async body is produced only when the
        // computation is run, not at this point.
        global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit> clo93 = global::Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<global::Microsoft.FSharp.Core.Unit>(new ResultContinuation(factory, pServer, streamIds, callBackId, res));
        // The returned computation hands its activation context to ContinuationStarter, which
        // holds the delayed continuation built above.
        return global::Microsoft.FSharp.Control.AsyncPrimitives.MakeAsync<global::Microsoft.FSharp.Core.Unit>(new ContinuationStarter(clo93));
      }
    }
    /// <summary>
    /// Async body that, once activated, runs asyncRes and feeds its object result to binder within
    /// the same activation context. By F# async rules, if asyncRes fails or is cancelled, that
    /// outcome goes to the context and binder is never called.
    /// </summary>
    [global::System.Serializable]
    internal sealed class AsyncBinder : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Control.AsyncActivation<global::Microsoft.FSharp.Core.Unit>, global::Microsoft.FSharp.Control.AsyncReturn> {
      /// <summary>
      /// The computation that is awaited first; its result becomes binder's argument.
      /// </summary>
      public global::Microsoft.FSharp.Control.FSharpAsync<object> asyncRes;
      /// <summary>
      /// Called with the result of asyncRes; the async it returns continues the chain under the
      /// same context.
      /// </summary>
      [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      public global::Microsoft.FSharp.Core.FSharpFunc<object, global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit>> binder;
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      internal AsyncBinder(global::Microsoft.FSharp.Control.FSharpAsync<object> asyncRes, global::Microsoft.FSharp.Core.FSharpFunc<object, global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit>> binder) {
        this.asyncRes = asyncRes;
        this.binder = binder;
      }
      public override global::Microsoft.FSharp.Control.AsyncReturn Invoke(global::Microsoft.FSharp.Control.AsyncActivation<global::Microsoft.FSharp.Core.Unit> ctxt) {
        // Bind starts asyncRes under ctxt and, on success, calls binder and runs the async it
        // returns with that same ctxt, so cancellation and error handling stay those of the
        // caller.
        return global::Microsoft.FSharp.Control.AsyncPrimitives.Bind<global::Microsoft.FSharp.Core.Unit, object>(ctxt, this.asyncRes, this.binder);
      }
    }
    /// <summary>
    /// Delayed body of an async that awaits asyncRes, prints its value and continues with the
    /// follow-up step. Each Invoke builds a fresh ResultPrinter and AsyncBinder, so running the
    /// same computation twice awaits asyncRes again instead of reusing an earlier result.
    /// </summary>
    [global::System.Serializable]
    internal sealed class ResultHandlerAsync : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit>> {
      /// <summary>
      /// Queue factory passed through unchanged to the follow-up step.
      /// </summary>
      public global::Cloudtoid.Interprocess.QueueFactory factory;
      /// <summary>
      /// Server-side publisher passed through unchanged to the follow-up step.
      /// </summary>
      public global::Cloudtoid.Interprocess.IPublisher pServer;
      /// <summary>
      /// Maps a stream Guid to a pair of lazily created publisher and subscriber. The dictionary is
      /// handed on by reference, so entries added or removed by any holder are seen by all of them.
      /// </summary>
      public global::System.Collections.Generic.Dictionary<global::System.Guid, global::System.Tuple<global::System.Lazy<global::Cloudtoid.Interprocess.IPublisher>, global::System.Lazy<global::Cloudtoid.Interprocess.ISubscriber>>> streamIds;
      /// <summary>
      /// Guid passed through with the result to ResultContinuation.
      /// </summary>
      public global::System.Guid callBackId;
      /// <summary>
      /// The result computation that is awaited before anything is printed.
      /// </summary>
      public global::Microsoft.FSharp.Control.FSharpAsync<object> asyncRes;
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      internal ResultHandlerAsync(global::Cloudtoid.Interprocess.QueueFactory factory, global::Cloudtoid.Interprocess.IPublisher pServer, global::System.Collections.Generic.Dictionary<global::System.Guid, global::System.Tuple<global::System.Lazy<global::Cloudtoid.Interprocess.IPublisher>, global::System.Lazy<global::Cloudtoid.Interprocess.ISubscriber>>> streamIds, global::System.Guid callBackId, global::Microsoft.FSharp.Control.FSharpAsync<object> asyncRes) {
        this.factory = factory;
        this.pServer = pServer;
        this.streamIds = streamIds;
        this.callBackId = callBackId;
        this.asyncRes = asyncRes;
      }
      public override global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit> Invoke(global::Microsoft.FSharp.Core.Unit unitVar) {
        // The printer captures the same four values, so the continuation it starts sees them
        // together with the awaited result.
        global::Microsoft.FSharp.Core.FSharpFunc<object, global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit>> clo74 = new ResultPrinter(factory, pServer, streamIds, callBackId);
        // The bind runs only when this async is started; building it here performs no work.
        return global::Microsoft.FSharp.Control.AsyncPrimitives.MakeAsync<global::Microsoft.FSharp.Core.Unit>(new AsyncBinder(asyncRes, clo74));
      }
    }
    /// <summary>
    /// Stateless function, shared through Instance, that disposes both ends of one stream table
    /// entry. Reading Value on a Lazy that was never forced creates the object first, so a side
    /// that was never used is built just to be disposed. If creating or disposing the publisher
    /// throws, the subscriber is left undisposed. Both values are cast to IDisposable, which throws
    /// InvalidCastException if an implementation does not support it.
    /// </summary>
    [global::System.Serializable]
    internal sealed class LazyStreamDisposer : global::Microsoft.FSharp.Core.FSharpFunc<global::System.Tuple<global::System.Lazy<global::Cloudtoid.Interprocess.IPublisher>, global::System.Lazy<global::Cloudtoid.Interprocess.ISubscriber>>, global::Microsoft.FSharp.Core.Unit> {
      internal static readonly LazyStreamDisposer Instance = new LazyStreamDisposer();
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      internal LazyStreamDisposer() {
      }
      public override global::Microsoft.FSharp.Core.Unit Invoke(global::System.Tuple<global::System.Lazy<global::Cloudtoid.Interprocess.IPublisher>, global::System.Lazy<global::Cloudtoid.Interprocess.ISubscriber>> tupledArg) {
        global::System.Lazy<global::Cloudtoid.Interprocess.IPublisher> pubClient = tupledArg.Item1;
        global::System.Lazy<global::Cloudtoid.Interprocess.ISubscriber> subClient = tupledArg.Item2;
        ((global::System.IDisposable)pubClient.Value).Dispose();
        ((global::System.IDisposable)subClient.Value).Dispose();
        // Null is how F# represents unit, the result of a callback with nothing to return.
        return null;
      }
    }
    [global::System.Serializable]
    [global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Auto, CharSet=global::System.Runtime.InteropServices.CharSet.Auto)]
    [global::System.Runtime.CompilerServices.SpecialName]
    [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Closure)]
    internal sealed partial class ClientHandlerState {
      /// <summary>
      /// The same service and core client instances are given to every client handler that the
      /// server loop starts.
      /// </summary>
      public global::Service.WelsaRenService service;
      public global::WelsaRen.CoreTypes.ICoreClient<global::WelsaRen.CoreTypes.CoreModel, global::WelsaRen.CoreTypes.CoreMsg> coreClient;
      /// <summary>
      /// The single factory created in ServerRunner.Invoke, shared by all client handlers.
      /// </summary>
      public global::Cloudtoid.Interprocess.QueueFactory factory;
      /// <summary>
      /// Guid read from the 16-byte queue message that caused this handler to be started.
      /// </summary>
      public global::System.Guid newClientId;
      public ClientHandlerState(global::Service.WelsaRenService service, global::WelsaRen.CoreTypes.ICoreClient<global::WelsaRen.CoreTypes.CoreModel, global::WelsaRen.CoreTypes.CoreMsg> coreClient, global::Cloudtoid.Interprocess.QueueFactory factory, global::System.Guid newClientId) {
        this.service = service;
        this.coreClient = coreClient;
        this.factory = factory;
        this.newClientId = newClientId;
      }
    }
    /// <summary>
    /// Holds the service and core client for the blocking loop in Invoke.
    /// </summary>
    [global::System.Serializable]
    [global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Auto, CharSet=global::System.Runtime.InteropServices.CharSet.Auto)]
    [global::System.Runtime.CompilerServices.SpecialName]
    [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Closure)]
    internal sealed class ServerRunner {
      public global::Service.WelsaRenService service;
      public global::WelsaRen.CoreTypes.ICoreClient<global::WelsaRen.CoreTypes.CoreModel, global::WelsaRen.CoreTypes.CoreMsg> coreClient;
      public ServerRunner(global::Service.WelsaRenService service, global::WelsaRen.CoreTypes.ICoreClient<global::WelsaRen.CoreTypes.CoreModel, global::WelsaRen.CoreTypes.CoreMsg> coreClient) {
        this.service = service;
        this.coreClient = coreClient;
      }
      /// <summary>
      /// Never returns normally. The loop waits on Dequeue until something throws, then logs the
      /// error and returns, so after an error the queue is no longer read. Each call to Invoke adds
      /// one more subscription to coreClient.Events.
      /// </summary>
      internal void Invoke() {
        // Subscribed before the queue is opened, so core events reach the service even before any
        // client connects. The call returns no handle, so the subscription cannot be removed from
        // here.
        global::Microsoft.FSharp.Control.CommonExtensions.AddToObservable<global::System.Tuple<global::WelsaRen.CoreTypes.CoreModel, global::WelsaRen.CoreTypes.CoreModel, global::WelsaRen.CoreTypes.CoreMsg>>(this.coreClient.Events, new BroadcastEventsClosure(this.service));
        // A single factory serves the whole loop, and the same instance is passed to every client
        // handler.
        global::Cloudtoid.Interprocess.QueueFactory factory = new global::Cloudtoid.Interprocess.QueueFactory();
        global::Microsoft.FSharp.Core.PrintfFormat<global::Microsoft.FSharp.Core.Unit, global::System.IO.TextWriter, global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Core.Unit> clo265 = new global::Microsoft.FSharp.Core.PrintfFormat<global::Microsoft.FSharp.Core.Unit, global::System.IO.TextWriter, global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Core.Unit>("Starting server");
        global::Microsoft.FSharp.Core.PrintfModule.PrintFormatLineToTextWriter<global::Microsoft.FSharp.Core.Unit>(global::System.Console.Out, clo265);
        // Listens on the queue named "tmsl" with a capacity of 1048576 bytes (1024 × 1024, one
        // MiB). A client must use the same queue name to reach this loop.
        global::Cloudtoid.Interprocess.QueueOptions queueOptions = new global::Cloudtoid.Interprocess.QueueOptions("tmsl", 1048576L);
        try {
          // The subscriber is created inside the try, so a failure to open the queue is logged
          // like any other error instead of escaping the method.
          global::Cloudtoid.Interprocess.ISubscriber subscriber = factory.CreateSubscriber(queueOptions);
          global::Microsoft.FSharp.Core.PrintfFormat<global::Microsoft.FSharp.Core.Unit, global::System.IO.TextWriter, global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Core.Unit> clo266 = new global::Microsoft.FSharp.Core.PrintfFormat<global::Microsoft.FSharp.Core.Unit, global::System.IO.TextWriter, global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Core.Unit>("Server listening");
          global::Microsoft.FSharp.Core.PrintfModule.PrintFormatLineToTextWriter<global::Microsoft.FSharp.Core.Unit>(global::System.Console.Out, clo266);
          while (true) {
            // With CancellationToken.None the call waits without limit until a message arrives, so
            // the loop can end only through an exception.
            global::System.ReadOnlyMemory<byte> buf = subscriber.Dequeue(global::System.Threading.CancellationToken.None);
            // Each dequeued message is read as a Guid, so it must hold exactly 16 bytes; a message
            // of any other length is skipped so accepting continues.
            if (buf.Length != 16) {
              continue;
            }
            // The Guid constructor reads the 16 bytes in .NET's Guid byte order, so a sender must
            // write the id in that same layout, as Guid.ToByteArray does, or the id will not
            // match.
            global::System.Guid newClientId = new global::System.Guid(buf.Span);
            // Each client is served on a thread-pool task, so the loop can return to Dequeue at
            // once. The task is neither awaited nor kept, so an exception inside a client handler
            // never reaches the catch below.
            global::System.Threading.Tasks.Task clientTask = global::System.Threading.Tasks.Task.Run(new global::System.Action(new ClientHandlerState(this.service, coreClient, factory, newClientId).Invoke));
          }
        }
        catch (global::System.Exception obj) {
          // An object thrown that is not an Exception arrives wrapped in RuntimeWrappedException,
          // so the inner object is used for logging when present.
          object copyOfStruct = obj is global::System.Runtime.CompilerServices.RuntimeWrappedException ? ((global::System.Runtime.CompilerServices.RuntimeWrappedException)obj).WrappedException : obj;
          global::System.Exception ex = (global::System.Exception)copyOfStruct;
          // The core's logEvent records both the message and the stack trace, while the console
          // gets only the message.
          global::WelsaRen.CoreState.logEvent.Invoke(global::Shared.EventType.NewError(ex.Message, ex.StackTrace));
          global::Microsoft.FSharp.Core.PrintfFormat<global::Microsoft.FSharp.Core.FSharpFunc<string, global::Microsoft.FSharp.Core.Unit>, global::System.IO.TextWriter, global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Core.Unit> clo267 = new global::Microsoft.FSharp.Core.PrintfFormat<global::Microsoft.FSharp.Core.FSharpFunc<string, global::Microsoft.FSharp.Core.Unit>, global::System.IO.TextWriter, global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Core.Unit, string>("Error %s");
          global::Microsoft.FSharp.Core.PrintfModule.PrintFormatLineToTextWriter<global::Microsoft.FSharp.Core.FSharpFunc<string, global::Microsoft.FSharp.Core.Unit>>(global::System.Console.Out, clo267).Invoke(ex.Message);
        }
      }
    }
    /// <summary>
    /// Unit callback that prints "Cancelled" and then disposes the core client. The disposal goes
    /// through an IDisposable cast, so a client type that does not implement it makes the cast
    /// throw InvalidCastException.
    /// </summary>
    [global::System.Serializable]
    internal sealed class CancelledHandler : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Core.Unit> {
      public global::WelsaRen.CoreTypes.ICoreClient<global::WelsaRen.CoreTypes.CoreModel, global::WelsaRen.CoreTypes.CoreMsg> coreClient;
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      internal CancelledHandler(global::WelsaRen.CoreTypes.ICoreClient<global::WelsaRen.CoreTypes.CoreModel, global::WelsaRen.CoreTypes.CoreMsg> coreClient) {
        this.coreClient = coreClient;
      }
      public override global::Microsoft.FSharp.Core.Unit Invoke(global::Microsoft.FSharp.Core.Unit unitVar0) {
        global::Microsoft.FSharp.Core.PrintfFormat<global::Microsoft.FSharp.Core.Unit, global::System.IO.TextWriter, global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Core.Unit> clo280 = new global::Microsoft.FSharp.Core.PrintfFormat<global::Microsoft.FSharp.Core.Unit, global::System.IO.TextWriter, global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Core.Unit>("Cancelled");
        global::Microsoft.FSharp.Core.PrintfModule.PrintFormatLineToTextWriter<global::Microsoft.FSharp.Core.Unit>(global::System.Console.Out, clo280);
        ((global::System.IDisposable)this.coreClient).Dispose();
        return null;
      }
    }
    /// <summary>
    /// Adds a handler to the captured domain's ProcessExit event, and ProcessExitRemover undoes it.
    /// Together they let that event be attached and detached as an F# event. Removal only succeeds
    /// when it is given a delegate equal to the one that was added, so the delegate made by
    /// EventHandlerFactory has to be kept for the remove.
    /// </summary>
    [global::System.Serializable]
    internal sealed class ProcessExitAdder : global::Microsoft.FSharp.Core.FSharpFunc<global::System.EventHandler, global::Microsoft.FSharp.Core.Unit> {
      [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      public global::System.AppDomain eventTarget;
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      internal ProcessExitAdder(global::System.AppDomain eventTarget) {
        this.eventTarget = eventTarget;
      }
      public override global::Microsoft.FSharp.Core.Unit Invoke(global::System.EventHandler eventDelegate) {
        this.eventTarget.ProcessExit += eventDelegate;
        return null;
      }
    }
    /// <summary>
    /// Removes a handler from the captured domain's ProcessExit event. Removing a delegate that was
    /// never added leaves the event unchanged.
    /// </summary>
    [global::System.Serializable]
    internal sealed class ProcessExitRemover : global::Microsoft.FSharp.Core.FSharpFunc<global::System.EventHandler, global::Microsoft.FSharp.Core.Unit> {
      [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      public global::System.AppDomain eventTarget;
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      internal ProcessExitRemover(global::System.AppDomain eventTarget) {
        this.eventTarget = eventTarget;
      }
      public override global::Microsoft.FSharp.Core.Unit Invoke(global::System.EventHandler eventDelegate) {
        this.eventTarget.ProcessExit -= eventDelegate;
        return null;
      }
    }
    /// <summary>
    /// Gives a curried F# callback, which takes the sender and then the args, the two-argument
    /// shape that an EventHandler delegate needs.
    /// </summary>
    [global::System.Serializable]
    [global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Auto, CharSet=global::System.Runtime.InteropServices.CharSet.Auto)]
    [global::System.Runtime.CompilerServices.SpecialName]
    [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Closure)]
    internal sealed class EventCallbackWrapper {
      [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      public global::Microsoft.FSharp.Core.FSharpFunc<object, global::Microsoft.FSharp.Core.FSharpFunc<global::System.EventArgs, global::Microsoft.FSharp.Core.Unit>> callback;
      public EventCallbackWrapper(global::Microsoft.FSharp.Core.FSharpFunc<object, global::Microsoft.FSharp.Core.FSharpFunc<global::System.EventArgs, global::Microsoft.FSharp.Core.Unit>> callback) {
        this.callback = callback;
      }
      internal void Invoke(object delegateArg0, global::System.EventArgs delegateArg1) {
        // InvokeFast applies both arguments in one call when the callback supports that, instead
        // of first building a partially applied function.
        global::Microsoft.FSharp.Core.FSharpFunc<object, global::System.EventArgs>.InvokeFast<global::Microsoft.FSharp.Core.Unit>(this.callback, delegateArg0, delegateArg1);
      }
    }
    /// <summary>
    /// Shared converter from a curried callback to a new EventHandler. Each call wraps the callback
    /// in a fresh EventCallbackWrapper, so two calls with the same callback give delegates that are
    /// not equal and cannot remove each other.
    /// </summary>
    [global::System.Serializable]
    internal sealed class EventHandlerFactory : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.FSharpFunc<object, global::Microsoft.FSharp.Core.FSharpFunc<global::System.EventArgs, global::Microsoft.FSharp.Core.Unit>>, global::System.EventHandler> {
      internal static readonly EventHandlerFactory Instance = new EventHandlerFactory();
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      internal EventHandlerFactory() {
      }
      public override global::System.EventHandler Invoke(global::Microsoft.FSharp.Core.FSharpFunc<object, global::Microsoft.FSharp.Core.FSharpFunc<global::System.EventArgs, global::Microsoft.FSharp.Core.Unit>> callback) {
        return new global::System.EventHandler(new EventCallbackWrapper(callback).Invoke);
      }
    }
    /// <summary>
    /// Event callback that ignores its EventArgs, prints "Stopping Core", disposes the core client
    /// and prints "Stopped". If Dispose throws, "Stopped" is never printed.
    /// </summary>
    [global::System.Serializable]
    internal sealed class StoppingHandler : global::Microsoft.FSharp.Core.FSharpFunc<global::System.EventArgs, global::Microsoft.FSharp.Core.Unit> {
      public global::WelsaRen.CoreTypes.ICoreClient<global::WelsaRen.CoreTypes.CoreModel, global::WelsaRen.CoreTypes.CoreMsg> coreClient;
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      internal StoppingHandler(global::WelsaRen.CoreTypes.ICoreClient<global::WelsaRen.CoreTypes.CoreModel, global::WelsaRen.CoreTypes.CoreMsg> coreClient) {
        this.coreClient = coreClient;
      }
      public override global::Microsoft.FSharp.Core.Unit Invoke(global::System.EventArgs _arg5) {
        global::Microsoft.FSharp.Core.PrintfFormat<global::Microsoft.FSharp.Core.Unit, global::System.IO.TextWriter, global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Core.Unit> clo315 = new global::Microsoft.FSharp.Core.PrintfFormat<global::Microsoft.FSharp.Core.Unit, global::System.IO.TextWriter, global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Core.Unit>("Stopping Core");
        global::Microsoft.FSharp.Core.PrintfModule.PrintFormatLineToTextWriter<global::Microsoft.FSharp.Core.Unit>(global::System.Console.Out, clo315);
        ((global::System.IDisposable)this.coreClient).Dispose();
        global::Microsoft.FSharp.Core.PrintfFormat<global::Microsoft.FSharp.Core.Unit, global::System.IO.TextWriter, global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Core.Unit> clo319 = new global::Microsoft.FSharp.Core.PrintfFormat<global::Microsoft.FSharp.Core.Unit, global::System.IO.TextWriter, global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Core.Unit>("Stopped");
        // The unit result of the last print is the callback's return value.
        return global::Microsoft.FSharp.Core.PrintfModule.PrintFormatLineToTextWriter<global::Microsoft.FSharp.Core.Unit>(global::System.Console.Out, clo319);
      }
    }
    /// <summary>
    /// Adds to ProcessExit exactly as ProcessExitAdder does, but on its own captured domain and
    /// separate from that adder and remover pair.
    /// </summary>
    [global::System.Serializable]
    internal sealed class ProcessExitAttacher : global::Microsoft.FSharp.Core.FSharpFunc<global::System.EventHandler, global::Microsoft.FSharp.Core.Unit> {
      [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      public global::System.AppDomain eventTarget;
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      internal ProcessExitAttacher(global::System.AppDomain eventTarget) {
        this.eventTarget = eventTarget;
      }
      public override global::Microsoft.FSharp.Core.Unit Invoke(global::System.EventHandler eventDelegate) {
        this.eventTarget.ProcessExit += eventDelegate;
        return null;
      }
    }
    /// <summary>
    /// Removes from ProcessExit exactly as ProcessExitRemover does, as the partner of
    /// ProcessExitAttacher.
    /// </summary>
    [global::System.Serializable]
    internal sealed class ProcessExitDetacher : global::Microsoft.FSharp.Core.FSharpFunc<global::System.EventHandler, global::Microsoft.FSharp.Core.Unit> {
      [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      public global::System.AppDomain eventTarget;
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      internal ProcessExitDetacher(global::System.AppDomain eventTarget) {
        this.eventTarget = eventTarget;
      }
      public override global::Microsoft.FSharp.Core.Unit Invoke(global::System.EventHandler eventDelegate) {
        this.eventTarget.ProcessExit -= eventDelegate;
        return null;
      }
    }
    /// <summary>
    /// Same two-argument adapter as EventCallbackWrapper, used by ExitEventHandlerFactory.
    /// </summary>
    [global::System.Serializable]
    [global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Auto, CharSet=global::System.Runtime.InteropServices.CharSet.Auto)]
    [global::System.Runtime.CompilerServices.SpecialName]
    [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Closure)]
    internal sealed class ExitCallbackWrapper {
      [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      public global::Microsoft.FSharp.Core.FSharpFunc<object, global::Microsoft.FSharp.Core.FSharpFunc<global::System.EventArgs, global::Microsoft.FSharp.Core.Unit>> callback;
      public ExitCallbackWrapper(global::Microsoft.FSharp.Core.FSharpFunc<object, global::Microsoft.FSharp.Core.FSharpFunc<global::System.EventArgs, global::Microsoft.FSharp.Core.Unit>> callback) {
        this.callback = callback;
      }
      internal void Invoke(object delegateArg0, global::System.EventArgs delegateArg1) {
        global::Microsoft.FSharp.Core.FSharpFunc<object, global::System.EventArgs>.InvokeFast<global::Microsoft.FSharp.Core.Unit>(this.callback, delegateArg0, delegateArg1);
      }
    }
    /// <summary>
    /// Shared converter like EventHandlerFactory. Each call produces a new delegate around a fresh
    /// ExitCallbackWrapper.
    /// </summary>
    [global::System.Serializable]
    internal sealed class ExitEventHandlerFactory : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.FSharpFunc<object, global::Microsoft.FSharp.Core.FSharpFunc<global::System.EventArgs, global::Microsoft.FSharp.Core.Unit>>, global::System.EventHandler> {
      internal static readonly ExitEventHandlerFactory Instance = new ExitEventHandlerFactory();
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      internal ExitEventHandlerFactory() {
      }
      public override global::System.EventHandler Invoke(global::Microsoft.FSharp.Core.FSharpFunc<object, global::Microsoft.FSharp.Core.FSharpFunc<global::System.EventArgs, global::Microsoft.FSharp.Core.Unit>> callback) {
        return new global::System.EventHandler(new ExitCallbackWrapper(callback).Invoke);
      }
    }
    /// <summary>
    /// Event callback that prints "Unmounting", disposes the file service and prints "Unmounted".
    /// If Dispose throws, the second line is skipped. The IDisposable cast throws
    /// InvalidCastException if the service does not implement it.
    /// </summary>
    [global::System.Serializable]
    internal sealed class UnmountHandler : global::Microsoft.FSharp.Core.FSharpFunc<global::System.EventArgs, global::Microsoft.FSharp.Core.Unit> {
      public global::Service.QuickFileService quickFileService;
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      internal UnmountHandler(global::Service.QuickFileService quickFileService) {
        this.quickFileService = quickFileService;
      }
      public override global::Microsoft.FSharp.Core.Unit Invoke(global::System.EventArgs _arg6) {
        global::Microsoft.FSharp.Core.PrintfFormat<global::Microsoft.FSharp.Core.Unit, global::System.IO.TextWriter, global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Core.Unit> clo330 = new global::Microsoft.FSharp.Core.PrintfFormat<global::Microsoft.FSharp.Core.Unit, global::System.IO.TextWriter, global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Core.Unit>("Unmounting");
        global::Microsoft.FSharp.Core.PrintfModule.PrintFormatLineToTextWriter<global::Microsoft.FSharp.Core.Unit>(global::System.Console.Out, clo330);
        ((global::System.IDisposable)this.quickFileService).Dispose();
        global::Microsoft.FSharp.Core.PrintfFormat<global::Microsoft.FSharp.Core.Unit, global::System.IO.TextWriter, global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Core.Unit> clo334 = new global::Microsoft.FSharp.Core.PrintfFormat<global::Microsoft.FSharp.Core.Unit, global::System.IO.TextWriter, global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Core.Unit>("Unmounted");
        return global::Microsoft.FSharp.Core.PrintfModule.PrintFormatLineToTextWriter<global::Microsoft.FSharp.Core.Unit>(global::System.Console.Out, clo334);
      }
    }
    /// <summary>
    /// GC.KeepAlive marks the timer now in the cell as in use at this point, so the timer cannot be
    /// collected before the async reaches this step. Zero then finishes the step with unit and no
    /// further work.
    /// </summary>
    [global::System.Serializable]
    internal sealed class TimerKeepAliveComputation : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit>> {
      /// <summary>
      /// A mutable cell that is read when Invoke runs, not when the closure is built, so the timer
      /// kept alive is whichever one the cell holds at that moment.
      /// </summary>
      public global::Microsoft.FSharp.Core.FSharpRef<global::System.Timers.Timer> timer;
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      internal TimerKeepAliveComputation(global::Microsoft.FSharp.Core.FSharpRef<global::System.Timers.Timer> timer) {
        this.timer = timer;
      }
      public override global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit> Invoke(global::Microsoft.FSharp.Core.Unit _arg25) {
        global::System.GC.KeepAlive(this.timer.contents);
        return global::Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
      }
    }
    /// <summary>
    /// Async body that runs computation and then passes its unit result to binder, running the
    /// async that binder returns under the same activation context.
    /// </summary>
    [global::System.Serializable]
    internal sealed class BindComputation : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Control.AsyncActivation<global::Microsoft.FSharp.Core.Unit>, global::Microsoft.FSharp.Control.AsyncReturn> {
      [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      public global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit> computation;
      [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      public global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit>> binder;
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      internal BindComputation(global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit> computation, global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit>> binder) {
        this.computation = computation;
        this.binder = binder;
      }
      public override global::Microsoft.FSharp.Control.AsyncReturn Invoke(global::Microsoft.FSharp.Control.AsyncActivation<global::Microsoft.FSharp.Core.Unit> ctxt) {
        // If computation fails or is cancelled, binder is not called and the outcome goes to ctxt.
        return global::Microsoft.FSharp.Control.AsyncPrimitives.Bind<global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Core.Unit>(ctxt, this.computation, this.binder);
      }
    }
    [global::System.Serializable]
    internal sealed partial class TimerLoopComputation : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit>> {
      /// <summary>
      /// Cancellation token captured for this computation's body.
      /// </summary>
      public global::System.Threading.CancellationToken ct;
      /// <summary>
      /// Mutable timer cell captured by reference, so updates made through it are seen by every
      /// holder of the same cell.
      /// </summary>
      public global::Microsoft.FSharp.Core.FSharpRef<global::System.Timers.Timer> timer;
      /// <summary>
      /// Core client captured together with the token and timer cell.
      /// </summary>
      public global::WelsaRen.CoreTypes.ICoreClient<global::WelsaRen.CoreTypes.CoreModel, global::WelsaRen.CoreTypes.CoreMsg> coreClient;
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      internal TimerLoopComputation(global::System.Threading.CancellationToken ct, global::Microsoft.FSharp.Core.FSharpRef<global::System.Timers.Timer> timer, global::WelsaRen.CoreTypes.ICoreClient<global::WelsaRen.CoreTypes.CoreModel, global::WelsaRen.CoreTypes.CoreMsg> coreClient) {
        this.ct = ct;
        this.timer = timer;
        this.coreClient = coreClient;
      }
    }
  }
}
