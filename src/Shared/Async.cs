/*
 * Wraps an async computation so that it runs at most once and every later await gets the same
 * outcome. A mailbox processor owns the cached state and handles requests one at a time. On the
 * first request it runs the wrapped computation, stores the success or exception as a result,
 * replies, and then hands off to Loop, which answers every later request from that stored result.
 * Requests that arrive while the first run is still going wait in the mailbox until it finishes.
 */
using System;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using static Microsoft.FSharp.Core.ExtraTopLevelOperators;

namespace Shared
{
  [CompilationMapping(SourceConstructFlags.Module)]
  public static class Async
  {
    /// <summary>
    /// Turns a C# delegate into the F# function type that the async builder and mailbox methods
    /// take.
    /// </summary>
    private static FSharpFunc<T, TResult> Fun<T, TResult>(Converter<T, TResult> f)
    {
      return FSharpFunc<T, TResult>.FromConverter(f);
    }

    /// <summary>
    /// Answers every request with the same stored result v and then recurses, so the agent never
    /// runs the computation again. Delay builds each step only when it is run.
    /// </summary>
    internal static FSharpAsync<Unit> Loop<TInput>(
      FSharpMailboxProcessor<FSharpAsyncReplyChannel<FSharpResult<TInput, Exception>>> inbox,
      FSharpResult<TInput, Exception> v)
    {
      return DefaultAsyncBuilder.Delay(Fun<Unit, FSharpAsync<Unit>>(unitVar =>
      {
        FSharpAsync<FSharpAsyncReplyChannel<FSharpResult<TInput, Exception>>> receive = inbox.Receive(null);
        FSharpFunc<FSharpAsyncReplyChannel<FSharpResult<TInput, Exception>>, FSharpAsync<Unit>> next =
          Fun<FSharpAsyncReplyChannel<FSharpResult<TInput, Exception>>, FSharpAsync<Unit>>(reply =>
          {
            reply.Reply(v);
            return Loop(inbox, v);
          });
        return DefaultAsyncBuilder.Bind(receive, next);
      }));
    }

    public static FSharpAsync<TInput> Cache<TInput>(FSharpAsync<TInput> asyncTask)
    {
      // The agent starts as soon as Cache is called, but asyncTask only runs once the first
      // request is posted.
      var processor = FSharpMailboxProcessor<FSharpAsyncReplyChannel<FSharpResult<TInput, Exception>>>.Start(
        Fun<FSharpMailboxProcessor<FSharpAsyncReplyChannel<FSharpResult<TInput, Exception>>>, FSharpAsync<Unit>>(inbox =>
          DefaultAsyncBuilder.Delay(Fun<Unit, FSharpAsync<Unit>>(unitVar =>
          {
            FSharpAsync<FSharpAsyncReplyChannel<FSharpResult<TInput, Exception>>> receiver = inbox.Receive(null);
            FSharpFunc<FSharpAsyncReplyChannel<FSharpResult<TInput, Exception>>, FSharpAsync<Unit>> next =
              Fun<FSharpAsyncReplyChannel<FSharpResult<TInput, Exception>>, FSharpAsync<Unit>>(reply =>
              {
                FSharpFunc<TInput, FSharpAsync<FSharpResult<TInput, Exception>>> CalculateValue =
                  Fun<TInput, FSharpAsync<FSharpResult<TInput, Exception>>>(res =>
                    DefaultAsyncBuilder.Return(FSharpResult<TInput, Exception>.NewOk(res)));

                // TryWith turns a thrown exception into an Error value, so a failure is cached and
                // replayed like a success.
                FSharpAsync<FSharpResult<TInput, Exception>> computation = DefaultAsyncBuilder.TryWith(
                  DefaultAsyncBuilder.Delay(Fun<Unit, FSharpAsync<FSharpResult<TInput, Exception>>>(innerUnit =>
                    DefaultAsyncBuilder.Bind(asyncTask, CalculateValue))),
                  Fun<Exception, FSharpAsync<FSharpResult<TInput, Exception>>>(e =>
                    DefaultAsyncBuilder.Return(FSharpResult<TInput, Exception>.NewError(e))));

                FSharpFunc<FSharpResult<TInput, Exception>, FSharpAsync<Unit>> setter =
                  Fun<FSharpResult<TInput, Exception>, FSharpAsync<Unit>>(v =>
                  {
                    reply.Reply(v);
                    return Loop(inbox, v);
                  });

                return DefaultAsyncBuilder.Bind(computation, setter);
              });
            return DefaultAsyncBuilder.Bind(receiver, next);
          }))), null);

      // Delay makes each run of the returned async post a new request rather than reuse an earlier
      // reply.
      return DefaultAsyncBuilder.Delay(Fun<Unit, FSharpAsync<TInput>>(unitVar =>
      {
        FSharpAsync<FSharpResult<TInput, Exception>> result = processor.PostAndAsyncReply(
          Fun<FSharpAsyncReplyChannel<FSharpResult<TInput, Exception>>, FSharpAsyncReplyChannel<FSharpResult<TInput, Exception>>>(r => r),
          null);
        FSharpFunc<FSharpResult<TInput, Exception>, FSharpAsync<TInput>> binder =
          Fun<FSharpResult<TInput, Exception>, FSharpAsync<TInput>>(res =>
          {
            // A cached failure rethrows the same exception object to every caller.
            if (res.IsError)
            {
              throw res.ErrorValue;
            }

            return DefaultAsyncBuilder.Return(res.ResultValue);
          });
        return DefaultAsyncBuilder.Bind(result, binder);
      }));
    }
  }
}
