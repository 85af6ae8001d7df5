// Stand-in for the Fabulous binding for Eto.Forms: making a program and running it on an Eto
// Application (init and its commands, view to controls, messages to update, controls updated).
using System;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Forms = global::Eto.Forms;

namespace Fabulous.Eto
{
    public static class Program
    {
        public static Program<TArg, TModel, TMsg, TMarker> statefulWithCmd<TArg, TModel, TMsg, TMarker>(
            FSharpFunc<TArg, Tuple<TModel, FSharpList<FSharpFunc<FSharpFunc<TMsg, Unit>, Unit>>>> init,
            FSharpFunc<TMsg, FSharpFunc<TModel, Tuple<TModel, FSharpList<FSharpFunc<FSharpFunc<TMsg, Unit>, Unit>>>>> update,
            FSharpFunc<TModel, WidgetBuilder<TMsg, TMarker>> view) =>
            new Program<TArg, TModel, TMsg, TMarker>(init, update, view);

        /// <summary>The same as statefulWithCmd (the app calls it by both names).</summary>
        public static Program<TArg, TModel, TMsg, TMarker> statefulWithCmdMsg<TArg, TModel, TMsg, TMarker>(
            FSharpFunc<TArg, Tuple<TModel, FSharpList<FSharpFunc<FSharpFunc<TMsg, Unit>, Unit>>>> init,
            FSharpFunc<TMsg, FSharpFunc<TModel, Tuple<TModel, FSharpList<FSharpFunc<FSharpFunc<TMsg, Unit>, Unit>>>>> update,
            FSharpFunc<TModel, WidgetBuilder<TMsg, TMarker>> view) =>
            statefulWithCmd(init, update, view);

        /// <summary>
        /// Runs the program on the application and returns 0 once it quits. When the application
        /// has initialized: init(arg), the view (an Application widget whose MainForm is shown),
        /// then init's commands. Each message is handled on the UI thread (AsyncInvoke): update,
        /// the new view applied to the existing controls, then update's commands. Once the
        /// application quits, messages still sent (by commands or subscriptions running on) are
        /// dropped.
        /// </summary>
        public static int run<TArg, TModel, TMsg>(Program<TArg, TModel, TMsg, IApplication> program, TArg arg, Forms.Application application)
        {
            var runner = new Runner<TArg, TModel, TMsg>(program, application);
            application.Initialized += (sender, e) => runner.Start(arg);
            application.Run();
            runner.Stopped = true;
            return 0;
        }

        private sealed class Runner<TArg, TModel, TMsg>
        {
            private readonly Program<TArg, TModel, TMsg, IApplication> program;
            private readonly Forms.Application application;
            private readonly FSharpFunc<TMsg, Unit> dispatch;
            private TModel model;
            private ViewNode root;

            public volatile bool Stopped;

            public Runner(Program<TArg, TModel, TMsg, IApplication> program, Forms.Application application)
            {
                this.program = program;
                this.application = application;
                dispatch = FuncConvert.FromAction<TMsg>(Dispatch);
            }

            public void Start(TArg arg)
            {
                (TModel first, FSharpList<FSharpFunc<FSharpFunc<TMsg, Unit>, Unit>> cmd) = program.Init.Invoke(arg);
                model = first;
                Render();
                Execute(cmd);
            }

            /// <summary>Safe from any thread: the message is handled later on the UI thread.</summary>
            private void Dispatch(TMsg msg)
            {
                if (!Stopped)
                    application.AsyncInvoke(() => Handle(msg));
            }

            private void Handle(TMsg msg)
            {
                if (Stopped)
                    return;
                (TModel next, FSharpList<FSharpFunc<FSharpFunc<TMsg, Unit>, Unit>> cmd) = FSharpFunc<TMsg, TModel>.InvokeFast(program.Update, msg, model);
                model = next;
                Render();
                Execute(cmd);
            }

            private void Render()
            {
                Widget widget = program.View.Invoke(model).Compile();
                root = root == null
                    ? ViewNode.Create(widget, message => { if (message is TMsg msg) Dispatch(msg); })
                    : root.Update(widget, out _);
            }

            private void Execute(FSharpList<FSharpFunc<FSharpFunc<TMsg, Unit>, Unit>> cmd)
            {
                foreach (FSharpFunc<FSharpFunc<TMsg, Unit>, Unit> effect in cmd)
                    effect.Invoke(dispatch);
            }
        }
    }
}
