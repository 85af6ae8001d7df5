using System;
using System.Diagnostics;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;

namespace WelsaRen
{
    public static partial class CoreClient
    {
        [Serializable]
        internal sealed partial class RunLoopStep<Model, Msg>
        {
            public FSharpFunc<Msg, FSharpFunc<Model, Tuple<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>>>> update;

            public FSharpEvent<Tuple<Model, Model, Msg>> msgEvents;

            public FSharpEvent<Tuple<Model, Exception>> errorEvents;

            public FSharpRef<Model> model;

            public FSharpMailboxProcessor<Msg> inbox;
        }

        /// <summary>
        /// The dispatch handed to init's commands: posts each message to the loop's inbox.
        /// </summary>
        [Serializable]
        internal sealed class InitCommandDispatch<Msg> : FSharpFunc<Msg, Unit>
        {
            public FSharpMailboxProcessor<Msg> inbox;

            [DebuggerNonUserCode]
            internal InitCommandDispatch(FSharpMailboxProcessor<Msg> inbox)
            {
                this.inbox = inbox;
            }

            public override Unit Invoke(Msg msg)
            {
                inbox.Post(msg);
                return null;
            }
        }

        /// <summary>
        /// The dispatch handed to the commands update returns: posts each message to the loop's
        /// inbox, behind the ones already waiting.
        /// </summary>
        [Serializable]
        internal sealed class UpdateCommandDispatch<Msg> : FSharpFunc<Msg, Unit>
        {
            public FSharpMailboxProcessor<Msg> inbox;

            [DebuggerNonUserCode]
            internal UpdateCommandDispatch(FSharpMailboxProcessor<Msg> inbox)
            {
                this.inbox = inbox;
            }

            public override Unit Invoke(Msg msg)
            {
                inbox.Post(msg);
                return null;
            }
        }

        /// <summary>
        /// The loop itself: takes the messages one at a time, in the order they were posted, runs
        /// update on each, keeps the new model, publishes (old model, new model, message) and runs
        /// the commands update returned. An exception is published with the model it happened on
        /// and the loop goes on with the next message.
        /// </summary>
        [Serializable]
        internal sealed class ReceiveUpdateLoop<Model, Msg> : FSharpFunc<Unit, FSharpAsync<Unit>>
        {
            public FSharpFunc<Msg, FSharpFunc<Model, Tuple<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>>>> update;

            public FSharpEvent<Tuple<Model, Model, Msg>> msgEvents;

            public FSharpEvent<Tuple<Model, Exception>> errorEvents;

            public FSharpRef<Model> model;

            public FSharpMailboxProcessor<Msg> inbox;

            [DebuggerNonUserCode]
            internal ReceiveUpdateLoop(FSharpFunc<Msg, FSharpFunc<Model, Tuple<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>>>> update, FSharpEvent<Tuple<Model, Model, Msg>> msgEvents, FSharpEvent<Tuple<Model, Exception>> errorEvents, FSharpRef<Model> model, FSharpMailboxProcessor<Msg> inbox)
            {
                this.update = update;
                this.msgEvents = msgEvents;
                this.errorEvents = errorEvents;
                this.model = model;
                this.inbox = inbox;
            }

            public override FSharpAsync<Unit> Invoke(Unit unitVar)
            {
                FSharpAsyncBuilder builder = ExtraTopLevelOperators.DefaultAsyncBuilder;
                return builder.While(AlwaysTrue.Instance, builder.Delay(FSharpFunc<Unit, FSharpAsync<Unit>>.FromConverter(_ =>
                    builder.Bind(inbox.Receive(null), FSharpFunc<Msg, FSharpAsync<Unit>>.FromConverter(msg =>
                    {
                        try
                        {
                            Tuple<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>> result = FSharpFunc<Msg, Model>.InvokeFast(update, msg, model.contents);
                            Model oldModel = model.contents;
                            model.contents = result.Item1;
                            msgEvents.Trigger(new Tuple<Model, Model, Msg>(oldModel, result.Item1, msg));
                            foreach (FSharpFunc<FSharpFunc<Msg, Unit>, Unit> sub in result.Item2)
                            {
                                dispatchSubAlt<Msg>(inbox, sub);
                            }
                        }
                        catch (Exception e)
                        {
                            errorEvents.Trigger(new Tuple<Model, Exception>(model.contents, e));
                        }
                        return builder.Zero();
                    })))));
            }
        }

        [Serializable]
        internal sealed class RunLoopBindStep : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpAsync<Unit> computation;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<Unit, FSharpAsync<Unit>> binder;

            [DebuggerNonUserCode]
            internal RunLoopBindStep(FSharpAsync<Unit> computation, FSharpFunc<Unit, FSharpAsync<Unit>> binder)
            {
                this.computation = computation;
                this.binder = binder;
            }

            public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt)
            {
                return AsyncPrimitives.Bind<Unit, Unit>(ctxt, computation, binder);
            }
        }
    }
}
