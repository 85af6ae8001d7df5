using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Thoth.Json.Net;
using WelsaRen;
using Xunit;

namespace EtoApp.Tests;

public class ConfigTests
{
    [Fact]
    public void CodersWriteAnInt64AsAStringAndReadItBack()
    {
        long big = long.MaxValue - 1;

        string json = Encode.Auto.toString(0, new Tuple<long, string>(big, "x"), null, Config.extra, null);
        var back = Decode.Auto.unsafeFromString<Tuple<long, string>>(json, null, Config.extra);

        Assert.Equal($"[\"{big}\",\"x\"]", json);
        Assert.Equal(big, back.Item1);
    }

    [Fact]
    public void TimeoutGivesTheFallbackWhenTheWorkIsSlowerOrFails()
    {
        var fallback = FuncConvert.FromFunc<Unit, int>(_ => -1);
        int Run(Task<int> work) =>
            FSharpAsync.RunSynchronously(Config.timeoutAsync(100, fallback, FSharpAsync.AwaitTask(work)), null, null);

        Assert.Equal(-1, Run(Task.Delay(5000).ContinueWith(_ => 1)));
        Assert.Equal(-1, Run(Task.FromException<int>(new IOException())));
        Assert.Equal(7, Run(Task.FromResult(7)));
    }
}
