using System;
using System.Runtime.InteropServices;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;

namespace WelsaRen
{
    public static partial class Streams
    {
        /// <summary>
        /// Delay makes the work run on each start of the returned async, not at call time, so
        /// Length and Position are read when it runs.
        /// </summary>
        public static FSharpAsync<byte[]> AsBytes(IStream stream)
        {
            var builder = ExtraTopLevelOperators.DefaultAsyncBuilder;
            return builder.Delay(FSharpFunc<Unit, FSharpAsync<byte[]>>.FromConverter(_ =>
            {
                // Length is cast to int, so a stream over int.MaxValue bytes does not fit.
                byte[] bytes = new byte[(int)stream.Length];
                Memory<byte> memory = new Memory<byte>(bytes);
                stream.Position = 0L;
                // Only one ReadAsync is awaited and its count is dropped, so the buffer may be
                // only partly filled.
                FSharpAsync<Unit> read = FSharpAsync.Ignore(stream.ReadAsync(memory));
                return builder.Bind(read, FSharpFunc<Unit, FSharpAsync<byte[]>>.FromConverter(__ => builder.Return(bytes)));
            }));
        }
    }
}
