using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using WelsaRen;
using Xunit;

namespace EtoApp.Tests;

public class CoreTypesTests
{
    [Fact]
    public void SettingsWrittenToAFileAreReadBackByANewStorageAndClearEmptiesIt()
    {
        string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString(), "settings.json");
        var storage = CoreTypes.createFileStringStorage(file);

        FSharpFunc<string, string>.InvokeFast(storage.Set, "Name", "laptop");
        FSharpFunc<string, string>.InvokeFast(storage.Set, "Theme", "Dark");
        FSharpFunc<string, string>.InvokeFast(storage.Set, "Name", "desk");

        var reopened = CoreTypes.createFileStringStorage(file);
        Assert.Equal("desk", reopened.Get.Invoke("Name"));
        Assert.Equal(CoreTypes.Theme.Dark, reopened.GetTheme());
        Assert.Null(reopened.Get.Invoke("DeviceId"));

        reopened.Clear.Invoke(null);
        Assert.Null(CoreTypes.createFileStringStorage(file).Get.Invoke("Name"));
        Assert.Equal(CoreTypes.Theme.Light, reopened.GetTheme());
    }

    [Fact]
    public void AStoredPrivateKeyIsKeptAndABadOneReplaced()
    {
        var storage = CoreTypes.createFileStringStorage(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json"));

        byte[] key = storage.CreateOrGetPrivateKey();
        Assert.Equal(32, key.Length);
        Assert.Equal(key, storage.CreateOrGetPrivateKey());

        FSharpFunc<string, string>.InvokeFast(storage.Set, "PrivateKey", Shared.Security.ToURIBase64(new byte[5]));
        byte[] replaced = storage.CreateOrGetPrivateKey();
        Assert.Equal(32, replaced.Length);
        Assert.NotEqual(key, replaced);
    }

    /// <summary>A transfer's channel whose other end answers a flush while the length is still being sent.</summary>
    sealed class AnswersFlushAtOnce : WebRTC.RTCDataChannelBase
    {
        public AnswersFlushAtOnce() : base(null) { }

        public override FSharpAsync<Unit> SendAsync(ReadOnlyMemory<byte> length) =>
            ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(FSharpFunc<Unit, FSharpAsync<Unit>>.FromConverter(_ =>
            {
                OnStringMessage.Invoke("!" + Thoth.Json.Net.Encode.Auto.toString(0, new CoreTypes.OpRequest(CoreTypes.PathOp.Flush, BitConverter.ToInt64(length.Span), 0), null, FSharpOption<Thoth.Json.Net.ExtraCoders>.Some(Config.extra), null));
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
            }));

        public override FSharpAsync<Unit> SendAsync(string msg) => throw new NotSupportedException();
        public override void Close() { }
        public override WebRTC.RTCDataChannelState ReadyState => WebRTC.RTCDataChannelState.Open;
        public override string Label => "transfer";
        public override void Destroy() { }
    }

    [Fact]
    public async Task AFlushAnsweredInsideTheSendOfTheLengthEnds()
    {
        var stream = new CoreTypes.NetworkStream(null, new AnswersFlushAtOnce(), new CoreTypes.TransferRequest(Guid.NewGuid(), "/a.txt", CoreTypes.DownloadType.Binary, 4096),
            new Shared.FileMetaData("a.txt", 3, "text/plain", DateTime.Now), false, false, null, null);
        stream.writtenSoFar = 3;
        // Every pool thread is held while the flush starts, as on a loaded machine: the wait for
        // the answer, started as a child, is queued when the length is ready to go out.
        using var held = new ManualResetEventSlim();
        using var running = new CountdownEvent(ThreadPool.ThreadCount);
        for (int i = running.InitialCount; i > 0; i--)
            ThreadPool.QueueUserWorkItem(_ => { running.Signal(); held.Wait(); });
        running.Wait(TimeSpan.FromSeconds(10));
        var flushed = FSharpAsync.StartImmediateAsTask(stream.FlushAsync(), null);
        held.Set();

        await flushed.WaitAsync(TimeSpan.FromSeconds(10));
        Assert.Equal(0, stream.writtenSoFar);
    }
}
