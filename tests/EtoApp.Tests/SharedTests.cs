using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Shared;
using Xunit;

namespace EtoApp.Tests;

public class SharedTests
{
    [Fact]
    public void KeyPairSurvivesTheUrlSafeBase64Form()
    {
        // Bytes whose standard Base64 holds '+', '/' and '=' show that the swap runs both ways.
        byte[] privateKey = { 0xfb, 0xff, 0xbf, 0x01 };
        byte[] publicKey = { 0xfe, 0xef, 0x10 };
        string privateText = Security.ToURIBase64(privateKey);
        Assert.DoesNotContain('+', privateText);
        Assert.DoesNotContain('/', privateText);
        Assert.DoesNotContain('=', privateText);

        var pair = new Client.StringKeyPair(privateText, Security.ToURIBase64(publicKey)).ToKeyPair();

        Assert.Equal(privateKey, pair.Private);
        Assert.Equal(publicKey, pair.Public);
        Assert.Equal(privateText, pair.PrivateStr);
    }

    [Fact]
    public void AKeyThatIsNotBase64BecomesEmptyBytes()
    {
        var pair = new Client.StringKeyPair("not*base64", "AQ--").ToKeyPair();

        Assert.Empty(pair.Private);
        Assert.Equal(new byte[] { 1 }, pair.Public);
    }

    [Fact]
    public void CacheRunsItsComputationOnceForEveryCaller()
    {
        int runs = 0;
        var cached = Async.Cache(FSharpAsync.FromContinuations<int>(FuncConvert.FromAction<Tuple<FSharpFunc<int, Unit>, FSharpFunc<Exception, Unit>, FSharpFunc<OperationCanceledException, Unit>>>(k =>
        {
            Interlocked.Increment(ref runs);
            Thread.Sleep(50);
            k.Item1.Invoke(42);
        })));

        var results = Enumerable.Range(0, 8)
            .Select(_ => FSharpAsync.StartAsTask(cached, null, null))
            .ToArray();

        Assert.All(results, t => Assert.Equal(42, t.Result));
        Assert.Equal(1, runs);
    }

    [Fact]
    public void CacheGivesEveryCallerTheSameFailure()
    {
        int runs = 0;
        var cached = Async.Cache(FSharpAsync.FromContinuations<int>(FuncConvert.FromAction<Tuple<FSharpFunc<int, Unit>, FSharpFunc<Exception, Unit>, FSharpFunc<OperationCanceledException, Unit>>>(k =>
        {
            runs++;
            k.Item2.Invoke(new InvalidOperationException("boom"));
        })));

        var first = Assert.Throws<AggregateException>(() => FSharpAsync.StartAsTask(cached, null, null).Wait());
        var second = Assert.Throws<AggregateException>(() => FSharpAsync.StartAsTask(cached, null, null).Wait());

        Assert.Same(first.InnerException, second.InnerException);
        Assert.Equal(1, runs);
    }

    private static TokenResult Token(string token, bool enabled = true, long permissions = 0, int trialDays = 0) =>
        new TokenResult(token, MapModule.Empty<Guid, FSharpMap<Guid, ShareMember>>(), Guid.Empty, enabled, permissions, false, trialDays);

    [Fact]
    public void TokenResultsOrderByTokenThenTheLaterFields()
    {
        Assert.True(Token("a").CompareTo(Token("b")) < 0);
        Assert.True(Token("b").CompareTo(Token("a")) > 0);
        Assert.True(Token("a", enabled: false).CompareTo(Token("a", enabled: true)) < 0);
        Assert.True(Token("a", permissions: 3).CompareTo(Token("a", permissions: 1)) > 0);
        Assert.True(Token("a", trialDays: 1).CompareTo(Token("a", trialDays: 2)) < 0);
        Assert.Equal(0, Token("a", permissions: 2).CompareTo(Token("a", permissions: 2)));
        Assert.Equal(Token("a", permissions: 2).GetHashCode(), Token("a", permissions: 2).GetHashCode());
    }
}
