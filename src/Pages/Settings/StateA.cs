/*
 * Runs a command asynchronously through callbacks: Invoke unpacks completion, error and
 * cancellation callbacks, wraps the command in a delayed async request, then starts a workflow
 * given the completion callback, two fresh cancellation sources and that request.
 */
using System;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;

namespace Pages.Settings
{
    public static partial class State
    {
        internal sealed partial class CommandRunner : FSharpFunc<Tuple<FSharpFunc<Types.Msg, Unit>, FSharpFunc<Exception, Unit>, FSharpFunc<OperationCanceledException, Unit>>, Unit>
        {
            public override Unit Invoke(Tuple<FSharpFunc<Types.Msg, Unit>, FSharpFunc<Exception, Unit>, FSharpFunc<OperationCanceledException, Unit>> tupledArg)
            {
                FSharpFunc<Types.Msg, Unit> completed;
                FSharpFunc<Exception, Unit> error;
                FSharpFunc<OperationCanceledException, Unit> canceled;

                completed = tupledArg.Item1;
                error = tupledArg.Item2;
                canceled = tupledArg.Item3;
                System.Threading.CancellationTokenSource cancelTimeout = new System.Threading.CancellationTokenSource();
                System.Threading.CancellationTokenSource cancelRequest = new System.Threading.CancellationTokenSource();
                // Delay defers the request, so nothing runs until the workflow executes it.
                FSharpAsync<Types.Msg> request = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(new State.DeferredCmd(defaultCmd, aCmd));
                // Started without a cancellation token; Invoke returns before the workflow
                // finishes.
                FSharpAsync.Start(ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(new State.CmdWorkflow(defaultCmd, completed, cancelTimeout, cancelRequest, request)), FSharpOption<System.Threading.CancellationToken>.None);
                // F# represents the Unit result as null.
                return null;
            }
        }
    }
}
