/*
 * Builds, as chained F# async closures, a background client loop that sends periodic pings through
 * an interprocess publisher while it repeatedly runs a message-handling step. DelayedComputation
 * wraps everything in a try-with whose handler logs the exception and ends the computation. Inside
 * that, SwitchToThreadAsync moves to a new thread and hands off to PingTimerStart. PingTimerStart
 * starts an auto-reset timer whose Elapsed events feed ElapsedPublisher, runs MessageLoopBody in
 * an endless while loop, and binds a step that keeps the timer referenced. Each closure copies the
 * same captured state into the next: message event, subscriber, publisher, callback dictionary,
 * model cell, proxies, peer lookup and continuation.
 */
using System;
using System.Collections.Generic;
using Microsoft.FSharp.Core;
using System.Timers;
using Microsoft.FSharp.Control;

namespace EtoApp
{
    public static partial class App
    {
        internal sealed partial class ElapsedPublisher : FSharpFunc<ElapsedEventArgs, Unit>
        {
            /// <summary>
            /// Runs once per timer tick. It serializes the Ping client message to JSON with Thoth's
            /// auto encoder and the configured extra coders, converts the text to bytes with
            /// Encoding.Default, and enqueues those bytes on the publisher. With the 10000 ms
            /// interval set in PingTimerStart, ticks arrive about 10 s, 20 s and 30 s after the
            /// timer is enabled. Each tick runs on a thread-pool thread separate from the message
            /// loop.
            /// </summary>
            public override Unit Invoke(ElapsedEventArgs _arg5)
            {
                // The message is fixed, so every tick sends an identical payload; it is kept in a
                // local so the catch block can print it.
                var message = WelsaRen.CoreTypes.IPCTypes.IPCClientMessage.Ping;
                // Any exception from encoding or enqueueing is caught here, so a failing tick does
                // not escape the timer callback; the timer stays enabled and the next tick tries
                // again.
                try
                {
                    // The 4 passed to Thoth is its indentation argument, and the two nulls leave
                    // the case strategy and null-field handling at their defaults; the byte array
                    // is wrapped in a span only for this call.
                    var result = pClient.TryEnqueue(
                        new ReadOnlySpan<byte>(System.Text.Encoding.Default.GetBytes(
                        Thoth.Json.Net.Encode.Auto.toString<WelsaRen.CoreTypes.IPCTypes.IPCClientMessage>(0x4, message, null, FSharpOption<Thoth.Json.Net.ExtraCoders>.Some(WelsaRen.Config.extra), null))));
                }
                catch (Exception e)
                {
                    // Prints "Failed to dispatch" followed by the Ping message in F# %A structural
                    // format to standard output; the exception object itself is not printed.
                    Microsoft.FSharp.Core.PrintfModule.PrintFormatLineToTextWriter<FSharpFunc<WelsaRen.CoreTypes.IPCTypes.IPCClientMessage, Unit>>(Console.Out, new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.FSharpFunc<WelsaRen.CoreTypes.IPCTypes.IPCClientMessage, Microsoft.FSharp.Core.Unit>, System.IO.TextWriter, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, WelsaRen.CoreTypes.IPCTypes.IPCClientMessage>("Failed to dispatch %A")).Invoke(message);
                }
                // Null is how the F# unit value is represented, so this simply signals completion.
                return null;
            }
        }
        /// <summary>
        /// Guard for the async While in PingTimerStart. Because it returns true on every check, the
        /// loop can only end through an exception, which the try-with around the whole computation
        /// then logs.
        /// </summary>
        internal sealed class AlwaysTrueGuard : FSharpFunc<Unit, bool>
        {
            [System.Diagnostics.DebuggerNonUserCode()]
            internal AlwaysTrueGuard() { }
            public override bool Invoke(Unit unitVar)
            {
                return true;
            }
            /// <summary>
            /// Shared singleton, so the guard is allocated once and reused by every loop that is
            /// built.
            /// </summary>
            internal static readonly AlwaysTrueGuard Instance = new EtoApp.App.AlwaysTrueGuard();
        }
    internal sealed partial class MessageLoopBody : FSharpFunc<Unit, FSharpAsync<Unit>>
        {
            /// <summary>
            /// Captured state for one pass of the endless loop. It holds the same values
            /// PingTimerStart holds except the publisher, which PingTimerStart gives only to the
            /// ping handler.
            /// </summary>
            public FSharpEvent<Tuple<WelsaRen.CoreTypes.CoreModel, WelsaRen.CoreTypes.CoreModel, WelsaRen.CoreTypes.CoreMsg>> msgEvents;
            public Cloudtoid.Interprocess.ISubscriber sServer;
            /// <summary>
            /// Maps a Guid to a pair of callbacks, one taking a result object and one taking an
            /// exception. The same dictionary instance is passed down through every closure, so all
            /// of them see the same entries.
            /// </summary>
            public System.Collections.Generic.Dictionary<Guid, Tuple<FSharpFunc<object, Unit>, FSharpFunc<Exception, Unit>>> callbackDictionary;
            /// <summary>
            /// A mutable reference cell, so every holder of this ref reads and replaces one shared
            /// model.
            /// </summary>
            public FSharpRef<WelsaRen.CoreTypes.CoreModel> model;
            public WelsaRen.Dependencies.IMountableFileSystem vfsProxy;
            public WelsaRen.CoreTypes.Dependencies depenenciesProxy;
            public FSharpFunc<Shared.Client.PeerId, WelsaRen.CoreTypes.IPeerAPI> peerProxy;
            /// <summary>
            /// Stores the constructor's s argument under this name.
            /// </summary>
            public FSharpFunc<Unit, Unit> Continuation;
            [System.Diagnostics.DebuggerNonUserCode()]
            internal MessageLoopBody(FSharpEvent<Tuple<WelsaRen.CoreTypes.CoreModel, WelsaRen.CoreTypes.CoreModel, WelsaRen.CoreTypes.CoreMsg>> msgEvents, Cloudtoid.Interprocess.ISubscriber sServer, Dictionary<Guid, Tuple<FSharpFunc<object, Unit>, FSharpFunc<Exception, Unit>>> callbackDictionary, FSharpRef<WelsaRen.CoreTypes.CoreModel> model, WelsaRen.Dependencies.IMountableFileSystem vfsProxy, WelsaRen.CoreTypes.Dependencies depenenciesProxy, FSharpFunc<Shared.Client.PeerId, WelsaRen.CoreTypes.IPeerAPI> peerProxy, FSharpFunc<Unit, Unit> s)
            {
                this.msgEvents = msgEvents;
                this.sServer = sServer;
                this.callbackDictionary = callbackDictionary;
                this.model = model;
                this.vfsProxy = vfsProxy;
                this.depenenciesProxy = depenenciesProxy;
                this.peerProxy = peerProxy;
                this.Continuation = s;
            }

        }
        /// <summary>
        /// Continuation bound after the while loop. Because it captures the timer and calls
        /// GC.KeepAlive on it, the timer stays reachable through this closure, and through the bind
        /// that holds it, for as long as the loop is pending.
        /// </summary>
        internal sealed class KeepTimerAlive : FSharpFunc<Unit, FSharpAsync<Unit>>
        {
            public System.Timers.Timer timer;
            [System.Diagnostics.DebuggerNonUserCode()]
            internal KeepTimerAlive(System.Timers.Timer timer)
            {
                this.timer = timer;
            }
            public override FSharpAsync<Unit> Invoke(Unit unitVar)
            {
                GC.KeepAlive((object)timer);
                // Zero is the async that completes at once with unit, so nothing else runs after
                // the keep-alive.
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
            }

        }
        /// <summary>
        /// Ignores its unit argument and returns the stored async, adapting a ready-made
        /// computation to the binder shape that Bind needs.
        /// </summary>
        internal sealed class ReturnComputation3 : FSharpFunc<Unit, FSharpAsync<Unit>>
        {
            [System.Diagnostics.DebuggerBrowsable((System.Diagnostics.DebuggerBrowsableState.Never))] public FSharpAsync<Unit> computation2;
            [System.Diagnostics.DebuggerNonUserCode()]
            internal ReturnComputation3(FSharpAsync<Unit> computation2)
            {
                this.computation2 = computation2;
            }
            public override FSharpAsync<Unit> Invoke(Unit unitVar0)
            {
                return computation2;
            }

        }
        /// <summary>
        /// Runs computation1, the endless loop, and passes its unit result to part2 only when it
        /// completes. An exception skips part2 and goes straight to the enclosing try-with.
        /// </summary>
        internal sealed class BindAsync : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
        {
            [System.Diagnostics.DebuggerBrowsable((System.Diagnostics.DebuggerBrowsableState.Never))] public FSharpAsync<Unit> computation1;
            [System.Diagnostics.DebuggerBrowsable((System.Diagnostics.DebuggerBrowsableState.Never))] public FSharpFunc<Unit, FSharpAsync<Unit>> part2;
            [System.Diagnostics.DebuggerNonUserCode()]
            internal BindAsync(FSharpAsync<Unit> computation1, FSharpFunc<Unit, FSharpAsync<Unit>> part2)
            {
                this.computation1 = computation1;
                this.part2 = part2;
            }
            public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt)
            {
                return AsyncPrimitives.Bind<Unit, Unit>(ctxt, this.computation1, this.part2);
            }

        }
        /// <summary>
        /// Runs on the new thread from SwitchToThreadAsync. It sets up and starts the ping timer,
        /// then returns the async made of the loop followed by the keep-alive step.
        /// </summary>
        internal sealed class PingTimerStart : FSharpFunc<Unit, FSharpAsync<Unit>>
        {
            public FSharpEvent<Tuple<WelsaRen.CoreTypes.CoreModel, WelsaRen.CoreTypes.CoreModel, WelsaRen.CoreTypes.CoreMsg>> msgEvents;
            public Cloudtoid.Interprocess.ISubscriber sServer;
            public Cloudtoid.Interprocess.IPublisher pClient;
            public System.Collections.Generic.Dictionary<System.Guid, Tuple<FSharpFunc<object, Unit>, FSharpFunc<Exception, Unit>>> callbackDictionary;
            public FSharpRef<WelsaRen.CoreTypes.CoreModel> model;
            public WelsaRen.Dependencies.IMountableFileSystem vfsProxy;
            public WelsaRen.CoreTypes.Dependencies depenenciesProxy;
            public FSharpFunc<Shared.Client.PeerId, WelsaRen.CoreTypes.IPeerAPI> peerProxy;
            public FSharpFunc<Unit, Unit> Continuation;
            [System.Diagnostics.DebuggerNonUserCode()]
            internal PingTimerStart(FSharpEvent<Tuple<WelsaRen.CoreTypes.CoreModel, WelsaRen.CoreTypes.CoreModel, WelsaRen.CoreTypes.CoreMsg>> msgEvents, Cloudtoid.Interprocess.ISubscriber sServer, Cloudtoid.Interprocess.IPublisher pClient, Dictionary<Guid, Tuple<FSharpFunc<object, Unit>, FSharpFunc<Exception, Unit>>> callbackDictionary, FSharpRef<WelsaRen.CoreTypes.CoreModel> model, WelsaRen.Dependencies.IMountableFileSystem vfsProxy, WelsaRen.CoreTypes.Dependencies depenenciesProxy, FSharpFunc<Shared.Client.PeerId, WelsaRen.CoreTypes.IPeerAPI> peerProxy, FSharpFunc<Unit, Unit> s)
            {
                this.msgEvents = msgEvents;
                this.sServer = sServer;
                this.pClient = pClient;
                this.callbackDictionary = callbackDictionary;
                this.model = model;
                this.vfsProxy = vfsProxy;
                this.depenenciesProxy = depenenciesProxy;
                this.peerProxy = peerProxy;
                this.Continuation = s;
            }
            public override FSharpAsync<Unit> Invoke(Unit _arg32)
            {
                System.Timers.Timer aggTimer = new System.Timers.Timer();
                // The interval is in milliseconds, so 10000.0 is 10 seconds; AutoReset true makes
                // the timer fire repeatedly rather than once.
                aggTimer.Interval = 10000.0;
                aggTimer.AutoReset = true;
                // Wraps the timer's Elapsed event as an F# event through the adder, remover and
                // handler factory, then subscribes an ElapsedPublisher built with the captured
                // publisher, so each tick sends a ping.
                Microsoft.FSharp.Control.CommonExtensions.AddToObservable<ElapsedEventArgs>(Microsoft.FSharp.Core.CompilerServices.RuntimeHelpers.CreateEvent<ElapsedEventHandler, ElapsedEventArgs>(new EtoApp.App.TimerElapsedAdder(aggTimer), new EtoApp.App.TimerElapsedRemover(aggTimer), EtoApp.App.ElapsedHandlerFactory.Factory), new EtoApp.App.ElapsedPublisher(pClient));
                // The timer is enabled only after the handler is attached, so no tick fires
                // without a subscriber.
                aggTimer.Enabled = true;
                // Delay rebuilds a fresh MessageLoopBody async on each pass from the same captured
                // state, and the always-true guard repeats it with no exit condition.
                FSharpAsync<Unit> repeat = ExtraTopLevelOperators.DefaultAsyncBuilder.While(App.AlwaysTrueGuard.Instance, ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(new App.MessageLoopBody(msgEvents, sServer, callbackDictionary, model, vfsProxy, depenenciesProxy, peerProxy, Continuation)));
                // Delayed so the keep-alive body runs only when the bind reaches it, not while
                // this method runs.
                FSharpAsync<Unit> keepTimerAlive = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(new App.KeepTimerAlive(aggTimer));
                FSharpFunc<Unit, FSharpAsync<Unit>> part2Continuation = new App.ReturnComputation3(keepTimerAlive);

                // The bind runs repeat first and then part2Continuation; if repeat throws, the
                // keep-alive step is skipped.
                return AsyncPrimitives.MakeAsync(new App.BindAsync(repeat, part2Continuation));
            }

        }
        /// <summary>
        /// Same shape as BindAsync: runs the computation, then the binder with its unit result.
        /// Here it puts the thread switch before PingTimerStart.
        /// </summary>
        internal sealed class BindComputation : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
        {
            [System.Diagnostics.DebuggerBrowsable((System.Diagnostics.DebuggerBrowsableState.Never))] public FSharpAsync<Unit> computation;
            [System.Diagnostics.DebuggerBrowsable((System.Diagnostics.DebuggerBrowsableState.Never))] public FSharpFunc<Unit, FSharpAsync<Unit>> binder;
            [System.Diagnostics.DebuggerNonUserCode()]
            internal BindComputation(FSharpAsync<Unit> computation, FSharpFunc<Unit, FSharpAsync<Unit>> binder)
            {
                this.computation = computation;
                this.binder = binder;
            }
            public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt)
            {
                return AsyncPrimitives.Bind<Unit, Unit>(ctxt, this.computation, this.binder);
            }

        }
        /// <summary>
        /// Builds an async that first moves to a new dedicated thread and then runs PingTimerStart
        /// there, so timer setup and the loop do not occupy the caller's thread.
        /// </summary>
        internal sealed class SwitchToThreadAsync : FSharpFunc<Unit, FSharpAsync<Unit>>
        {
            public FSharpEvent<Tuple<WelsaRen.CoreTypes.CoreModel, WelsaRen.CoreTypes.CoreModel, WelsaRen.CoreTypes.CoreMsg>> msgEvents;
            public Cloudtoid.Interprocess.ISubscriber sServer;
            public Cloudtoid.Interprocess.IPublisher pClient;
            public System.Collections.Generic.Dictionary<System.Guid, Tuple<FSharpFunc<object, Unit>, FSharpFunc<Exception, Unit>>> callbackDictionary;
            public FSharpRef<WelsaRen.CoreTypes.CoreModel> model;
            public WelsaRen.Dependencies.IMountableFileSystem vfsProxy;
            public WelsaRen.CoreTypes.Dependencies depenenciesProxy;
            public FSharpFunc<Shared.Client.PeerId, WelsaRen.CoreTypes.IPeerAPI> peerProxy;
            public FSharpFunc<Unit, Unit> Continuation;
            [System.Diagnostics.DebuggerNonUserCode()]
            internal SwitchToThreadAsync(FSharpEvent<Tuple<WelsaRen.CoreTypes.CoreModel, WelsaRen.CoreTypes.CoreModel, WelsaRen.CoreTypes.CoreMsg>> msgEvents, Cloudtoid.Interprocess.ISubscriber sServer, Cloudtoid.Interprocess.IPublisher pClient, Dictionary<Guid, Tuple<FSharpFunc<object, Unit>, FSharpFunc<Exception, Unit>>> callbackDictionary, FSharpRef<WelsaRen.CoreTypes.CoreModel> model, WelsaRen.Dependencies.IMountableFileSystem vfsProxy, WelsaRen.CoreTypes.Dependencies depenenciesProxy, FSharpFunc<Shared.Client.PeerId, WelsaRen.CoreTypes.IPeerAPI> peerProxy, FSharpFunc<Unit, Unit> s)
            {
                this.msgEvents = msgEvents;
                this.sServer = sServer;
                this.pClient = pClient;
                this.callbackDictionary = callbackDictionary;
                this.model = model;
                this.vfsProxy = vfsProxy;
                this.depenenciesProxy = depenenciesProxy;
                this.peerProxy = peerProxy;
                this.Continuation = s;
            }
            public override FSharpAsync<Unit> Invoke(Unit unitVar)
            {
                FSharpFunc<Unit, FSharpAsync<Unit>> body = new App.PingTimerStart(msgEvents, sServer, pClient, callbackDictionary, model, vfsProxy, depenenciesProxy, peerProxy, Continuation);
                return AsyncPrimitives.MakeAsync(new App.BindComputation(FSharpAsync.SwitchToNewThread(), body));
            }

        }
        /// <summary>
        /// Shared stateless handler; the exception is written to the console and then treated as handled.
        /// </summary>
        internal sealed class SwallowException : FSharpFunc<Exception, FSharpOption<FSharpAsync<Unit>>>
        {
            [System.Diagnostics.DebuggerNonUserCode()]
            internal SwallowException() { }
            public override FSharpOption<FSharpAsync<Unit>> Invoke(Exception exn)
            {
                // Exception.ToString includes the type, message and stack trace, and this line is
                // the only record left once the loop has ended.
                Console.WriteLine("Message loop stopped: " + exn);
                return FSharpOption<FSharpAsync<Unit>>.Some(ExtraTopLevelOperators.DefaultAsyncBuilder.Zero());
            }
            internal static readonly SwallowException Instance = new EtoApp.App.SwallowException();
        }
        internal sealed class TryWithComputation : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
        {
            [System.Diagnostics.DebuggerBrowsable((System.Diagnostics.DebuggerBrowsableState.Never))] public FSharpAsync<Unit> computation;
            [System.Diagnostics.DebuggerNonUserCode()]
            internal TryWithComputation(FSharpAsync<Unit> computation)
            {
                this.computation = computation;
            }
            public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt)
            {
                // Every exception from the bound body maps to Some(Zero), so any failure that
                // stops the loop, including a throw during timer setup, is written to the console
                // and ends the whole computation with no rethrow.
                return AsyncPrimitives.TryWith<Unit>(ctxt, this.computation, EtoApp.App.SwallowException.Instance);
            }

        }
        /// <summary>
        /// Entry point of the chain. Each Invoke builds a new try-with around a delayed thread
        /// switch, so nothing, not even the thread switch, happens until the returned async is
        /// started.
        /// </summary>
        internal sealed class DelayedComputation : FSharpFunc<Unit, FSharpAsync<Unit>>
        {
            public FSharpEvent<Tuple<WelsaRen.CoreTypes.CoreModel, WelsaRen.CoreTypes.CoreModel, WelsaRen.CoreTypes.CoreMsg>> msgEvents;
            public Cloudtoid.Interprocess.ISubscriber sServer;
            public Cloudtoid.Interprocess.IPublisher pClient;
            public System.Collections.Generic.Dictionary<System.Guid, Tuple<FSharpFunc<object, Unit>, FSharpFunc<Exception, Unit>>> callbackDictionary;
            public FSharpRef<WelsaRen.CoreTypes.CoreModel> model;
            public WelsaRen.Dependencies.IMountableFileSystem vfsProxy;
            public WelsaRen.CoreTypes.Dependencies depenenciesProxy;
            public FSharpFunc<Shared.Client.PeerId, WelsaRen.CoreTypes.IPeerAPI> peerProxy;
            public FSharpFunc<Unit, Unit> Continuation;
            [System.Diagnostics.DebuggerNonUserCode()]
            internal DelayedComputation(FSharpEvent<Tuple<WelsaRen.CoreTypes.CoreModel, WelsaRen.CoreTypes.CoreModel, WelsaRen.CoreTypes.CoreMsg>> msgEvents, Cloudtoid.Interprocess.ISubscriber sServer, Cloudtoid.Interprocess.IPublisher pClient, Dictionary<Guid, Tuple<FSharpFunc<object, Unit>, FSharpFunc<Exception, Unit>>> callbackDictionary, FSharpRef<WelsaRen.CoreTypes.CoreModel> model, WelsaRen.Dependencies.IMountableFileSystem vfsProxy, WelsaRen.CoreTypes.Dependencies depenenciesProxy, FSharpFunc<Shared.Client.PeerId, WelsaRen.CoreTypes.IPeerAPI> peerProxy, FSharpFunc<Unit, Unit> s)
            {
                this.msgEvents = msgEvents;
                this.sServer = sServer;
                this.pClient = pClient;
                this.callbackDictionary = callbackDictionary;
                this.model = model;
                this.vfsProxy = vfsProxy;
                this.depenenciesProxy = depenenciesProxy;
                this.peerProxy = peerProxy;
                this.Continuation = s;
            }
            public override FSharpAsync<Unit> Invoke(Unit unitVar)
            {
                // Delay makes the SwitchToThreadAsync closure run inside the try-with, so a
                // failure from the thread switch, the timer setup or the loop reaches
                // SwallowException.
                FSharpAsync<Unit> tryWithBody = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(new App.SwitchToThreadAsync(msgEvents, sServer, pClient, callbackDictionary, model, vfsProxy, depenenciesProxy, peerProxy, Continuation));
                return AsyncPrimitives.MakeAsync(new App.TryWithComputation(tryWithBody));
            }

        }
        [System.Serializable]
        internal sealed partial class ClientRequestContinuation : FSharpFunc<Tuple<FSharpFunc<Unit, Unit>, FSharpFunc<Exception, Unit>, FSharpFunc<OperationCanceledException, Unit>>, Unit>
        {
            /// <summary>
            /// Holds the full captured state, publisher included, for a closure whose argument is
            /// the triple of success, exception and cancellation continuations, the shape that
            /// Async.FromContinuations passes to its callback.
            /// </summary>
            public FSharpEvent<Tuple<WelsaRen.CoreTypes.CoreModel, WelsaRen.CoreTypes.CoreModel, WelsaRen.CoreTypes.CoreMsg>> msgEvents;
            public Cloudtoid.Interprocess.ISubscriber sServer;
            public Cloudtoid.Interprocess.IPublisher pClient;
            public System.Collections.Generic.Dictionary<System.Guid, Tuple<FSharpFunc<object, Unit>, FSharpFunc<Exception, Unit>>> callbackDictionary;
            public FSharpRef<WelsaRen.CoreTypes.CoreModel> model;
            public WelsaRen.Dependencies.IMountableFileSystem vfsProxy;
            public WelsaRen.CoreTypes.Dependencies depenenciesProxy;
            public FSharpFunc<Shared.Client.PeerId, WelsaRen.CoreTypes.IPeerAPI> peerProxy;
        }
    }
}
