/*
 * Reads an entire IStream into a new byte array as a deferred F# async computation. AsBytes sizes
 * the array from the stream's length and rewinds to the start. ReadAll then fills the array
 * through a memory view of it, and the array is returned once reading stops.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;

namespace WelsaRen
{
    public static partial class Streams
    {
        public static FSharpAsync<byte[]> AsBytes(IStream stream)
        {
            var builder = ExtraTopLevelOperators.DefaultAsyncBuilder;
            // Delay defers reading Length and Position until the async is started, not when
            // AsBytes is called.
            return builder.Delay(FSharpFunc<Unit, FSharpAsync<byte[]>>.FromConverter(_ =>
            {
                byte[] bytes = new byte[(int)stream.Length];
                Memory<byte> memory = new Memory<byte>(bytes);
                stream.Position = 0L;
                // ReadAsync is repeated until the buffer is full or the stream reports no more bytes.
                FSharpAsync<Unit> read = ReadAll(stream, memory);
                // If the stream ends before the buffer fills, the trailing bytes keep their zero
                // default.
                return builder.Bind(read, FSharpFunc<Unit, FSharpAsync<byte[]>>.FromConverter(__ => builder.Return(bytes)));
            }));
        }

        private static FSharpAsync<Unit> ReadAll(IStream stream, Memory<byte> memory)
        {
            var builder = ExtraTopLevelOperators.DefaultAsyncBuilder;
            if (memory.Length == 0)
            {
                return builder.Zero();
            }
            return builder.Bind(stream.ReadAsync(memory), FSharpFunc<int, FSharpAsync<Unit>>.FromConverter(n =>
                n <= 0 ? builder.Zero() : ReadAll(stream, memory.Slice(n))));
        }
    }
}
