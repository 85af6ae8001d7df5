using System.Text;
using System.Threading.Channels;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using WelsaRen;
using Xunit;
using static WelsaRen.WebRTC;

namespace EtoApp.Tests;

/// <summary>
/// Two peer connections of this machine, each a back end of the app (the stand-ins in stubs/
/// carry the data), signalled directly to each other as the hub would.
/// </summary>
public class WebRTCTests
{
    static readonly TimeSpan Wait = TimeSpan.FromSeconds(15);

    static T Run<T>(FSharpAsync<T> work) => FSharpAsync.RunSynchronously(work, null, null);

    static TaskCompletionSource<T> Completion<T>() => new(TaskCreationOptions.RunContinuationsAsynchronously);

    /// <summary>One side: its connection and the channels the other side opened on it.</summary>
    sealed class Side
    {
        public readonly IRTCPeerConnection Connection;
        public readonly Channel<RTCDataChannelBase> Received = Channel.CreateUnbounded<RTCDataChannelBase>();
        public readonly TaskCompletionSource<string> Candidate = Completion<string>();

        public Side(IRTCPeerConnection connection)
        {
            Connection = connection;
            connection.OnDataChannel = FSharpFunc<RTCDataChannelBase, Unit>.FromConverter(dc => { Received.Writer.TryWrite(dc); return null; });
        }

        public async Task<RTCDataChannelBase> NextChannel() => await Received.Reader.ReadAsync().AsTask().WaitAsync(Wait);

        /// <summary>Candidates go to the other side, as the hub passes them on.</summary>
        public void SendCandidatesTo(Side other) =>
            Connection.OnIceCandidate = FSharpFunc<RTCPeerConnectionIceEvent, Unit>.FromConverter(e =>
            {
                var c = e.Candidate.Value;
                Run(other.Connection.AddIceCandidate(c.candidate, c.sdpMid.Value, (int)c.sdpMLineIndex.Value, null));
                Candidate.TrySetResult(c.candidate);
                return null;
            });
    }

    static async Task WaitOpen(RTCDataChannelBase dc)
    {
        var open = Completion<bool>();
        dc.OnOpen = FSharpFunc<Unit, Unit>.FromConverter(_ => { open.TrySetResult(true); return null; });
        if (dc.ReadyState.Equals(RTCDataChannelState.Open)) open.TrySetResult(true);
        await open.Task.WaitAsync(Wait);
    }

    /// <summary>
    /// a makes a channel with label, offers, b answers, the candidates cross; returns a's channel
    /// and the one b got, both open.
    /// </summary>
    static async Task<(RTCDataChannelBase, RTCDataChannelBase)> Connect(Side a, Side b, string label)
    {
        a.SendCandidatesTo(b);
        b.SendCandidatesTo(a);
        var mine = Run(a.Connection.CreateDataChannel(label, true));
        var offer = Run(a.Connection.CreateOffer());
        Assert.True(offer.Type.IsOffer);
        Run(a.Connection.SetLocalDescription(offer));
        Run(b.Connection.SetRemoteDescription(offer));
        var answer = Run(b.Connection.CreateAnswer());
        Assert.True(answer.Type.IsAnswer);
        Run(b.Connection.SetLocalDescription(answer));
        Run(a.Connection.SetRemoteDescription(answer));
        Assert.Contains("typ host", await a.Candidate.Task.WaitAsync(Wait));
        Assert.Contains("typ host", await b.Candidate.Task.WaitAsync(Wait));

        var theirs = await b.NextChannel();
        Assert.Equal(label, theirs.Label);
        await WaitOpen(mine);
        await WaitOpen(theirs);
        return (mine, theirs);
    }

    static async Task<string> SendText(RTCDataChannelBase from, RTCDataChannelBase to, string text)
    {
        var got = Completion<string>();
        to.OnStringMessage = FSharpFunc<string, Unit>.FromConverter(m => { got.TrySetResult(m); return null; });
        Run(from.SendMsg(text));
        return await got.Task.WaitAsync(Wait);
    }

    static async Task<byte[]> SendBytes(RTCDataChannelBase from, RTCDataChannelBase to, byte[] bytes)
    {
        var got = Completion<byte[]>();
        to.OnBinaryMessage = FSharpFunc<ReadOnlyMemory<byte>, FSharpAsync<Unit>>.FromConverter(m =>
        {
            got.TrySetResult(m.ToArray());
            return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
        });
        Run(from.SendAsync(new ReadOnlyMemory<byte>(bytes)));
        return await got.Task.WaitAsync(Wait);
    }

    static async Task MainCarriesTextAndBytesBothWays(Func<IRTCPeerConnection> create)
    {
        var a = new Side(create());
        var b = new Side(create());
        try
        {
            var (mainA, mainB) = await Connect(a, b, "main");

            Assert.Equal("{\"Hello\":\"from a\"}", await SendText(mainA, mainB, "{\"Hello\":\"from a\"}"));
            Assert.Equal("ünïcode from b", await SendText(mainB, mainA, "ünïcode from b"));
            var bytes = new byte[5000];
            new Random(3).NextBytes(bytes);
            Assert.Equal(bytes, await SendBytes(mainA, mainB, bytes));
            Assert.Equal(bytes.Reverse().ToArray(), await SendBytes(mainB, mainA, bytes.Reverse().ToArray()));
        }
        finally
        {
            a.Connection.Dispose();
            b.Connection.Dispose();
        }
    }

    [Fact]
    public Task ManagedBackEndCarriesMainBothWays() =>
        MainCarriesTextAndBytesBothWays(() => new WebRTCImplementation.DRTCPeerConnection());

    [Fact]
    public Task NativeBackEndCarriesMainBothWays() =>
        MainCarriesTextAndBytesBothWays(() => CoreTypes.createNativePeerConnection.Invoke(null));

    /// <summary>
    /// What arrives before the app sets its handlers is kept: text is queued and handed over in
    /// order when the string handler is set, bytes wait for the binary handler.
    /// </summary>
    [Fact]
    public async Task MessagesBeforeTheHandlersAreSetAreHandedOverOnceTheyAre()
    {
        var a = new Side(new WebRTCImplementation.DRTCPeerConnection());
        var b = new Side(new WebRTCImplementation.DRTCPeerConnection());
        var (mainA, mainB) = await Connect(a, b, "main");
        Run(mainA.SendMsg("first"));
        Run(mainA.SendMsg("second"));
        Run(mainA.SendAsync(new ReadOnlyMemory<byte>(new byte[] { 1, 2, 3 })));
        await Task.Delay(300);

        var texts = new List<string>();
        mainB.OnStringMessage = FSharpFunc<string, Unit>.FromConverter(m => { lock (texts) texts.Add(m); return null; });
        Assert.Equal(new[] { "first", "second" }, texts);
        var bytes = Completion<byte[]>();
        mainB.OnBinaryMessage = FSharpFunc<ReadOnlyMemory<byte>, FSharpAsync<Unit>>.FromConverter(m =>
        {
            bytes.TrySetResult(m.ToArray());
            return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
        });
        Assert.Equal(new byte[] { 1, 2, 3 }, await bytes.Task.WaitAsync(Wait));
    }

    /// <summary>
    /// Each side makes one aux channel: its own is the manager's way out, the other's the way in.
    /// A virtual channel opened on a's manager appears on b's, even when asked for before b's manager
    /// is made, carries a message and, closed by a, is gone from both.
    /// </summary>
    [Fact]
    public async Task VirtualChannelOverAnAuxPairCarriesAMessageAndIsRemoved()
    {
        var a = new Side(new WebRTCImplementation.DRTCPeerConnection());
        var b = new Side(new WebRTCImplementation.DRTCPeerConnection());
        var (auxA, auxAatB) = await Connect(a, b, "aux");
        var auxB = Run(b.Connection.CreateDataChannel("aux", true));
        var auxBatA = await a.NextChannel();
        await WaitOpen(auxB);
        await WaitOpen(auxBatA);

        var managerA = new VirtualDataChannelManager(auxBatA, auxA);
        managerA.OnDataChannel = FSharpFunc<RTCDataChannelBase, Unit>.FromConverter(dc => null);
        // a asks for its channel before b's manager is made; b's handler is set after it, as the core does.
        var virtualA = Run(managerA.CreateVirtualDataChannel("{\"Transfer\":1}"));
        for (var asked = DateTime.Now; auxAatB.messageStringList.Count == 0; await Task.Delay(10)) Assert.True(DateTime.Now - asked < Wait);
        var managerB = new VirtualDataChannelManager(auxAatB, auxB);
        var opened = Channel.CreateUnbounded<RTCDataChannelBase>();
        managerB.OnDataChannel = FSharpFunc<RTCDataChannelBase, Unit>.FromConverter(dc => { opened.Writer.TryWrite(dc); return null; });

        await WaitOpen(virtualA);
        var virtualB = await opened.Reader.ReadAsync().AsTask().WaitAsync(Wait);
        Assert.Equal("{\"Transfer\":1}", virtualB.Label);
        Assert.Equal(RTCDataChannelState.Open, virtualB.ReadyState);

        Assert.Equal("!{\"Op\":\"Read\"}", await SendText(virtualA, virtualB, "!{\"Op\":\"Read\"}"));

        var closed = Completion<bool>();
        virtualB.OnClose = FSharpFunc<Unit, Unit>.FromConverter(_ => { closed.TrySetResult(true); return null; });
        virtualA.Close();
        await closed.Task.WaitAsync(Wait);
        Assert.Equal(RTCDataChannelState.Closed, virtualA.ReadyState);
        Assert.Equal(RTCDataChannelState.Closed, virtualB.ReadyState);
        Assert.Empty(managerA.dataChannels);
        Assert.Empty(managerB.dataChannels);
    }
}
