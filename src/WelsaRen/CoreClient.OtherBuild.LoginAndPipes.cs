/*
 * Bridges F# callback and async types into C# for two jobs: turning an argument string into a
 * login message for the core client, and picking a pipe handler from what a stream allows. The
 * write handler pairs a message function registered on the IPCHandler with a background loop,
 * started on creation, that flushes the shared stream and sends one-byte zero acknowledgements.
 */
using System;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Control;

namespace WelsaRen {

  public static partial class CoreClient {
    /// <summary>
    /// Nothing is dispatched until the returned function is called with its callback tuple; success
    /// and failure both report through the tuple's first callback, failure with null.
    /// </summary>
    public static FSharpFunc<Tuple<FSharpFunc<string, Unit>, FSharpFunc<Exception, Unit>, FSharpFunc<OperationCanceledException, Unit>>, Unit> login(CoreTypes.ICoreClient<CoreTypes.CoreModel,CoreTypes.CoreMsg> coreClient, string args) =>
  FuncConvert.FromFunc<Tuple<FSharpFunc<string, Unit>, FSharpFunc<Exception, Unit>, FSharpFunc<OperationCanceledException, Unit>>, Unit>(
    (callback) => {
        coreClient.Dispatch(CoreTypes.CoreMsg.NewLoginAttempt(
          fromArgs<Shared.LoginModel>(args, args), 
          FuncConvert.FromFunc<string, Unit>((username) => callback.Item1.Invoke(username)),
          FuncConvert.FromFunc<Exception, Unit>((exn) => callback.Item1.Invoke(null))
        ));

        // Null is the F# unit value here.
        return null;
    }
  );

    /// <summary>
    /// A stream that can both write and read gets the write handler.
    /// </summary>
    public static IPCHandler handlePipe(Streams.IStream stream) => stream.CanWrite
    ? handleWritePipe(stream)
    : stream.CanRead
    ? handleReadPipe(stream)
    : null;

    public static IPCHandler handleWritePipe(Streams.IStream stream) {
      IPCHandler streamHandler = new IPCHandler(3);
      var opened = new FSharpRef<bool>(true);
      FSharpAsyncBuilder builder = ExtraTopLevelOperators.DefaultAsyncBuilder;

      FSharpFunc<ReadOnlyMemory<byte>, FSharpAsync<Unit>> write = FuncConvert.FromFunc<ReadOnlyMemory<byte>, FSharpAsync<Unit>>((msg) => {
        // Tag byte 2 means resize: the next eight bytes hold the length in platform byte order, so
        // [2,16,0,0,0,0,0,0,0] gives 16 on little-endian. Other messages are written whole, tag
        // included. An empty message throws here, before any async work.
        if (msg.Span[0] == 2)
          return builder.Delay(FuncConvert.FromFunc<Unit, FSharpAsync<Unit>>((unitVar) => {
            long length = BitConverter.ToInt64(msg.Span.Slice(1));
            return builder.Bind(stream.SetLengthAsync(length), FuncConvert.FromFunc<Unit, FSharpAsync<Unit>>((_arg11) =>
              builder.Bind(FSharpAsync.Ignore(streamHandler.Send(new byte[] { 0 })),
                FuncConvert.FromFunc<Unit, FSharpAsync<Unit>>((_arg12) => builder.Return<Unit>(null)))));
          }));
        else
          return builder.Delay(FuncConvert.FromFunc<Unit, FSharpAsync<Unit>>((unitVar) =>
            builder.Bind(stream.WriteAsync(msg),
              FuncConvert.FromFunc<Unit, FSharpAsync<Unit>>((_arg14) => builder.Return<Unit>(null)))));
      });

      // Each pass flushes, then sends a zero byte; any exception is passed to handlePipeError.
      FSharpAsync<Unit> loop = builder.While(
        FuncConvert.FromFunc<Unit, bool>((unitVar) => opened.contents),
        builder.Delay(FuncConvert.FromFunc<Unit, FSharpAsync<Unit>>((unitVar) => {
          FSharpAsync<Unit> deferred = builder.Delay(FuncConvert.FromFunc<Unit, FSharpAsync<Unit>>((_unit) =>
            builder.Bind(stream.FlushAsync(), FuncConvert.FromFunc<Unit, FSharpAsync<Unit>>((_arg7) =>
              builder.Bind(FSharpAsync.Ignore(streamHandler.Send(new byte[] { 0 })),
                FuncConvert.FromFunc<Unit, FSharpAsync<Unit>>((_arg8) => builder.Return<Unit>(null)))))
          ));

          return builder.TryWith<Unit>(deferred,
            FuncConvert.FromFunc<Exception, FSharpAsync<Unit>>((ex) => handlePipeError(streamHandler, ex)));
        })));

      // The loop starts before write is registered, so flush acknowledgements can come before any
      // write.
      FSharpAsync.StartAsTask(loop, null, null);
      streamHandler.SetFunctions(write);
      return streamHandler;
    }
  }
}
