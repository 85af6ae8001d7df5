// Headless stand-in for the Eto Gtk platform: it is not a rebuilt renderer. This is the
// application loop: Run drains a queue of posted actions on the calling thread until Quit.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.ExceptionServices;
using System.Threading;
using Eto.Forms;

namespace Eto.GtkSharp
{
    internal static class MainLoop
    {
        private static readonly Queue<Action> Queue = new Queue<Action>(); // also the lock
        private static Thread loopThread;
        private static bool running, quit;

        /// <summary>Serves the methods of Application.IHandler.</summary>
        internal static void Handle(string name, object[] args, Application app, Application.ICallback callback)
        {
            switch (name)
            {
                case "Run": Run(app, callback); break;
                case "Quit": Quit(app, callback); break;
                case "Invoke": Invoke((Action)args[0]); break;
                case "AsyncInvoke": Post((Action)args[0]); break;
                case "RunIteration": RunPending(); break;
                case "Open": Console.WriteLine($"[open] {args[0]}"); break;
            }
        }

        private static void Run(Application app, Application.ICallback callback)
        {
            lock (Queue)
                (loopThread, running, quit) = (Thread.CurrentThread, true, false);
            SynchronizationContext previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(new LoopContext()); // "await" comes back here
            try
            {
                callback.OnInitialized(app, EventArgs.Empty);
                while (true)
                {
                    Action action;
                    lock (Queue)
                    {
                        while (Queue.Count == 0 && !quit)
                            Monitor.Wait(Queue);
                        if (quit)
                            break;
                        action = Queue.Dequeue();
                    }
                    action();
                }
            }
            finally
            {
                lock (Queue)
                    running = false;
                SynchronizationContext.SetSynchronizationContext(previous);
            }
            RunPending(); // what was posted before Quit still runs, so no Invoke caller is left waiting
        }

        private static void Quit(Application app, Application.ICallback callback)
        {
            if (running && Thread.CurrentThread != loopThread)
            {
                Invoke(() => Quit(app, callback));
                return;
            }
            var args = new CancelEventArgs();
            callback.OnTerminating(app, args);
            if (args.Cancel)
                return;
            app.MainForm?.Close();
            Stop();
        }

        internal static void Stop()
        {
            lock (Queue)
            {
                quit = true;
                Monitor.PulseAll(Queue);
            }
        }

        private static void Post(Action action)
        {
            lock (Queue)
            {
                Queue.Enqueue(action);
                Monitor.PulseAll(Queue);
            }
        }

        /// <summary>Runs the action on the loop thread and waits; inline when already there or no loop runs.</summary>
        private static void Invoke(Action action)
        {
            Exception error = null;
            using var done = new ManualResetEventSlim();
            bool inline;
            lock (Queue)
            {
                inline = !running || Thread.CurrentThread == loopThread;
                if (!inline)
                    Post(() =>
                    {
                        try { action(); }
                        catch (Exception e) { error = e; }
                        finally { done.Set(); }
                    });
            }
            if (inline)
                action();
            else
            {
                done.Wait(); // the loop ran it: pass on its exception
                if (error != null)
                    ExceptionDispatchInfo.Capture(error).Throw();
            }
        }

        private static void RunPending()
        {
            Action[] pending;
            lock (Queue)
            {
                pending = Queue.ToArray();
                Queue.Clear();
            }
            foreach (Action action in pending)
                action();
        }

        private class LoopContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => MainLoop.Post(() => d(state));
            public override void Send(SendOrPostCallback d, object state) => Invoke(() => d(state));
            public override SynchronizationContext CreateCopy() => this;
        }
    }
}
