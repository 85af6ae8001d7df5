using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using WelsaRen;
using Xunit;

namespace EtoApp.Tests;

public class StreamsTests
{
    static T Run<T>(FSharpAsync<T> work) => FSharpAsync.RunSynchronously(work, null, null);

    /// <summary>
    /// Three handles on one in-memory file stand for the channels of a transfer: the MultiStream
    /// writes and reads each stripe through its own handle, and the BufferedStream reads it back
    /// in pieces that fit neither the stripes nor the buckets.
    /// </summary>
    [Theory]
    [InlineData(false, 20_000)]
    [InlineData(true, 20_000)]
    [InlineData(false, 0)]
    public void CopyThroughMultiStreamAndBufferedStreamGivesTheSameBytes(bool useCaching, int readChunk)
    {
        var data = new byte[300_001];
        new Random(5).NextBytes(data);
        var file = new List<Memory<byte>>();
        Streams.IStream[] Handles() => new Streams.IStream[]
        {
            new Streams.MemoryStream(5000, file), new Streams.MemoryStream(5000, file), new Streams.MemoryStream(5000, file)
        };

        var writer = new Streams.MultiStream(Handles(), FSharpOption<int>.Some(4096));
        Run(writer.SetLengthAsync(data.Length));
        var source = new Streams.SimpleMemoryStream(new Memory<byte>(data));
        Run(source.CopyToAsync(writer, null, null, null, FSharpOption<int>.Some(64_000), null));

        var reader = new Streams.BufferedStream(48_000, new Streams.MultiStream(Handles(), FSharpOption<int>.Some(4096)), FSharpOption<bool>.Some(useCaching));
        var target = new Streams.MemoryStream(7000, new List<Memory<byte>>());
        var chunk = readChunk > 0 ? FSharpOption<int>.Some(readChunk) : null;
        Run(reader.CopyToAsync(target, null, null, null, chunk, null));

        Assert.Equal(data.Length, target.Length);
        Assert.Equal(data, Run(Streams.streamToBytes(target)));
    }

    [Fact]
    public void MemoryStreamReadsNothingPastItsEndAfterShrinking()
    {
        var stream = new Streams.MemoryStream(4, new List<Memory<byte>>());
        Run(stream.WriteAsync(new byte[10]));
        Run(stream.SetLengthAsync(6));

        Assert.Equal(0, Run(stream.ReadAsync(new byte[3])));
        Assert.Equal(10, stream.Position);
    }

    [Fact]
    public void CopyEndsAtTheSourceEndWhenTheLimitRunsPastIt()
    {
        var data = new byte[40];
        new Random(7).NextBytes(data);
        var target = new Streams.MemoryStream(7000, new List<Memory<byte>>());
        var copy = new Streams.SimpleMemoryStream(new Memory<byte>(data)).CopyToAsync(target, null, null, FSharpOption<long>.Some(100), FSharpOption<int>.Some(16), null);
        Assert.True(FSharpAsync.StartAsTask(copy, null, null).Wait(TimeSpan.FromSeconds(10)));
        Assert.Equal(data, Run(Streams.streamToBytes(target)));
    }

    [Fact]
    public void CopyThroughOneSuppliedBufferCopiesEverything()
    {
        var data = new byte[40];
        new Random(9).NextBytes(data);
        var target = new Streams.MemoryStream(7000, new List<Memory<byte>>());
        var buffers = FSharpOption<Memory<byte>[]>.Some(new[] { new Memory<byte>(new byte[16]) });
        Run(new Streams.SimpleMemoryStream(new Memory<byte>(data)).CopyToAsync(target, null, null, null, null, buffers));
        Assert.Equal(data, Run(Streams.streamToBytes(target)));
    }
}
