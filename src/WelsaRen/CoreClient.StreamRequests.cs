using System;
using System.Buffers;

using Microsoft.FSharp.Core;
using Microsoft.FSharp.Control;

namespace WelsaRen
{
    public static partial class CoreClient
    {
        private static FSharpFunc<T, TResult> fn<T, TResult>(Func<T, TResult> f) =>
            FSharpFunc<T, TResult>.FromConverter(new Converter<T, TResult>(f));

        // Sets the stream's length to the Int64 after the tag byte, passing any failure to abortSetLength.
        internal static FSharpAsync<Unit> setStreamLength(Streams.IStream stream, IPCHandler streamHandler, ReadOnlyMemory<byte> msg)
        {
            var builder = ExtraTopLevelOperators.DefaultAsyncBuilder;
            var body = builder.Delay(new SetStreamLengthBody(stream, streamHandler, msg));
            return builder.TryWith(body, fn<Exception, FSharpAsync<Unit>>(exn => abortSetLength(streamHandler, exn)));
        }

        // Writes the payload (without its tag byte) to the stream, then acknowledges with a single zero byte.
        internal static FSharpAsync<Unit> forwardToStream(Streams.IStream stream, IPCHandler streamHandler, ReadOnlyMemory<byte> msg)
        {
            var builder = ExtraTopLevelOperators.DefaultAsyncBuilder;
            // Delay defers the write until the async runs, so an exception from WriteAsync or Send
            // is caught by the TryWith below rather than thrown when the workflow is built.
            var body = builder.Delay(fn<Unit, FSharpAsync<Unit>>(_ =>
                builder.Bind(stream.WriteAsync(msg.Slice(1)), fn<Unit, FSharpAsync<Unit>>(_written =>
                    builder.Bind(FSharpAsync.Ignore(streamHandler.Send(new byte[] { 0 })), fn<Unit, FSharpAsync<Unit>>(_sent =>
                        builder.Zero()))))));
            return builder.TryWith(body, fn<Exception, FSharpAsync<Unit>>(exn => abortWrite(streamHandler, exn)));
        }

        // Called once a buffer has been sent.
        internal static FSharpAsync<Unit> releaseBuffer(ArrayPool<byte> arrayPool, byte[] buffer)
        {
            Console.WriteLine("Sent Buffer");
            // Passing false returns the buffer to the pool without clearing its contents.
            arrayPool.Return(buffer, false);
            return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
        }
    }
}
