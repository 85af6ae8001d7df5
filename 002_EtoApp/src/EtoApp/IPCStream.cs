using System;
using System.Collections.Concurrent;
using Cloudtoid.Interprocess;
using WelsaRen.Streams;
using Handlers;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;

namespace EtoApp;

/// <summary>
/// Each async operation is only built here; Delay defers the body until the returned async is
/// started, so calling a method alone moves no bytes.
/// </summary>
[Serializable]
public class IPCStream : IStream
{
    internal ISubscriber? sStreamServer;
    internal IPublisher? pStreamClient;


    /// <summary>
    /// Every call yields a fresh, cold async; running the same result twice runs the body twice.
    /// </summary>
    public override FSharpAsync<Unit> FlushAsync()
    {
        return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>(new IPCStreamBodies.FlushAsyncBody(this));
    }

    public override FSharpAsync<Unit> SetLengthAsync(long v)
    {
        return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>(new IPCStreamBodies.SetLengthAsyncBody(this, v));
    }

    public override FSharpAsync<int> ReadAsync(Memory<byte> buffer)
    {
        return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<int>(new IPCStreamBodies.ReadAsyncBody(this, buffer));
    }

    public override FSharpAsync<Unit> WriteAsync(ReadOnlyMemory<byte> buffer)
    {
        return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>(new IPCStreamBodies.WriteAsyncBody(this, buffer));
    }
}
