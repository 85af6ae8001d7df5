using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using Cloudtoid.Interprocess;
using static WelsaRen.Streams;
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

    /// <summary>The most bytes one read or write request carries: it and its answer fit the stream's 1 MiB queues.</summary>
    internal const int PieceLength = 262144;

    /// <summary>
    /// Sends a request of the service's stream protocol (CoreClient.streamChunkReceived) and takes
    /// its answers; one request at a time, as the answers carry no id. A 1 byte answers a failed request.
    /// </summary>
    internal ReadOnlyMemory<byte>[] Request(byte code, ReadOnlySpan<byte> data, int answers)
    {
        byte[] request = new byte[data.Length + 1];
        request[0] = code;
        data.CopyTo(request.AsSpan(1));
        lock (this)
        {
            if (!pStreamClient.TryEnqueue(request))
                throw new IOException("The stream's request does not fit its queue");
            var replies = new ReadOnlyMemory<byte>[answers];
            for (int i = 0; i < answers; i++)
            {
                replies[i] = sStreamServer.Dequeue(CancellationToken.None);
                if (i == 0 && replies[0].Length == 1 && replies[0].Span[0] == 1)
                    throw new IOException("The service failed the stream's request");
            }
            return replies;
        }
    }

    /// <summary>One read request of at most a piece: the bytes the service read into the buffer (0 at the end).</summary>
    internal int ReadPiece(Memory<byte> buffer)
    {
        ReadOnlyMemory<byte>[] replies = Request(3, BitConverter.GetBytes(Math.Min(buffer.Length, PieceLength)), 3);
        int read = BitConverter.ToInt32(replies[1].Span);
        replies[2].Slice(0, read).CopyTo(buffer);
        return read;
    }

    public override long Length => BitConverter.ToInt64(Request(5, default, 1)[0].Span);

    /// <summary>The service's stream has no seek: a position ahead of it is reached by reading up to it.</summary>
    public override long Position
    {
        get => BitConverter.ToInt64(Request(6, default, 1)[0].Span);
        set
        {
            long left = value - Position;
            byte[] skipped = new byte[Math.Clamp(left, 0, PieceLength)];
            while (left > 0)
            {
                int read = ReadPiece(skipped.AsMemory(0, (int)Math.Min(left, skipped.Length)));
                if (read == 0)
                    break;
                left -= read;
            }
        }
    }

    /// <summary>Asks the service to close its stream (no answer), then closes the queues; a second close does nothing.</summary>
    public override void Close()
    {
        lock (this)
        {
            if (pStreamClient == null)
                return;
            pStreamClient.TryEnqueue(new byte[] { 4 });
            pStreamClient.Dispose();
            sStreamServer.Dispose();
            pStreamClient = null;
        }
    }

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

/// <summary>The bodies of IPCStream's async operations, each one request (a read or a write one per piece).</summary>
internal static class IPCStreamBodies
{
    [Serializable]
    internal sealed class FlushAsyncBody : FSharpFunc<Unit, FSharpAsync<Unit>>
    {
        public IPCStream stream;

        internal FlushAsyncBody(IPCStream stream)
        {
            this.stream = stream;
        }

        public override FSharpAsync<Unit> Invoke(Unit unitVar)
        {
            stream.Request(8, default, 1);
            return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
        }
    }

    [Serializable]
    internal sealed class SetLengthAsyncBody : FSharpFunc<Unit, FSharpAsync<Unit>>
    {
        public IPCStream stream;
        public long v;

        internal SetLengthAsyncBody(IPCStream stream, long v)
        {
            this.stream = stream;
            this.v = v;
        }

        public override FSharpAsync<Unit> Invoke(Unit unitVar)
        {
            stream.Request(2, BitConverter.GetBytes(v), 1);
            return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
        }
    }

    /// <summary>Fills the buffer, a piece a request, up to the end of the stream; the count read.</summary>
    [Serializable]
    internal sealed class ReadAsyncBody : FSharpFunc<Unit, FSharpAsync<int>>
    {
        public IPCStream stream;
        public Memory<byte> buffer;

        internal ReadAsyncBody(IPCStream stream, Memory<byte> buffer)
        {
            this.stream = stream;
            this.buffer = buffer;
        }

        public override FSharpAsync<int> Invoke(Unit unitVar)
        {
            int total = 0, read = -1;
            while (total < buffer.Length && read != 0)
            {
                read = stream.ReadPiece(buffer.Slice(total));
                total += read;
            }
            return ExtraTopLevelOperators.DefaultAsyncBuilder.Return(total);
        }
    }

    [Serializable]
    internal sealed class WriteAsyncBody : FSharpFunc<Unit, FSharpAsync<Unit>>
    {
        public IPCStream stream;
        public ReadOnlyMemory<byte> buffer;

        internal WriteAsyncBody(IPCStream stream, ReadOnlyMemory<byte> buffer)
        {
            this.stream = stream;
            this.buffer = buffer;
        }

        public override FSharpAsync<Unit> Invoke(Unit unitVar)
        {
            for (int written = 0; written < buffer.Length; written += IPCStream.PieceLength)
                stream.Request(7, buffer.Span.Slice(written, Math.Min(IPCStream.PieceLength, buffer.Length - written)), 1);
            return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
        }
    }
}
