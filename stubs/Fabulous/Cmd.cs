// Stand-in for Fabulous (the MVU library): Cmd, handed on to Elmish, whose Cmd type is the same
// (FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>).
using System.Collections.Generic;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;

namespace Fabulous
{
    public static class Cmd
    {
        public static FSharpList<FSharpFunc<FSharpFunc<TMsg, Unit>, Unit>> ofMsg<TMsg>(TMsg msg) =>
            Elmish.Cmd.ofMsg(msg);

        public static FSharpList<FSharpFunc<FSharpFunc<TMsg, Unit>, Unit>> batch<TSeq, TMsg>(TSeq cmds)
            where TSeq : IEnumerable<FSharpList<FSharpFunc<FSharpFunc<TMsg, Unit>, Unit>>> =>
            Elmish.Cmd.batch<TSeq, TMsg>(cmds);

        /// <summary>Runs the async on the thread pool and dispatches its result.</summary>
        public static FSharpList<FSharpFunc<FSharpFunc<TMsg, Unit>, Unit>> ofAsyncMsg<TMsg>(FSharpAsync<TMsg> work) =>
            Elmish.Cmd.OfAsync.result(work);
    }
}
