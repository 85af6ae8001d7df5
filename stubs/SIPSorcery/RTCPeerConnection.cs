// Stand-in for SIPSorcery's RTCPeerConnection (namespace SIPSorcery.Net), with only the members
// the app calls. It is not WebRTC (no ICE, DTLS or SCTP): each peer connection listens on
// 127.0.0.1 at an ephemeral port, the offer/answer and the one announced host candidate carry
// that port, the answering side connects over loopback TCP, and all data channels of the
// connection share that one stream as frames tagged with a channel id.
//
// Wire format (big-endian), one frame = 12-byte header + payload:
//   u8 type, u8 flags (bit 0: the channel was created by the sender of this frame), u16 zero,
//   u32 channel id (numbered by the side that created the channel), u32 payload length.
//   types: 1 HELLO "<sender ufrag> <receiver ufrag>", 2 HELLO_OK "<sender ufrag>",
//          3 OPEN (u8 ordered + UTF-8 label), 4 OPEN_ACK, 5 TEXT, 6 BINARY, 7 CLOSE.
//
// Every event handler runs on a thread-pool thread, one at a time per peer connection, in the
// order the events happened; never inside the call that caused it.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace SIPSorcery.Net
{
    public class RTCPeerConnection
    {
        internal const byte F_HELLO = 1, F_HELLO_OK = 2, F_OPEN = 3, F_OPEN_ACK = 4, F_TEXT = 5, F_BINARY = 6, F_CLOSE = 7;
        private const int Header = 12;
        private const int MaxPayload = 256 * 1024 * 1024;

        private enum Role { None, Offerer, Answerer }

        internal readonly object Lock = new object();
        private readonly Socket _listener;
        private readonly int _port;
        private readonly string _ufrag;
        private readonly long _sessionId;
        private long _sdpVersion;

        private Role _role;
        private bool _localSet, _remoteSet, _candidateSent;
        private string _remoteUfrag;
        private int _remotePort;
        private RTCSignalingState _signalingState = RTCSignalingState.stable;
        private RTCIceGatheringState _iceGatheringState;
        private RTCPeerConnectionState _connectionState = RTCPeerConnectionState.@new;

        private Socket _socket;
        private NetworkStream _stream;
        private readonly Queue<byte[]> _out = new Queue<byte[]>();
        private bool _writing;

        private readonly Dictionary<(bool local, uint id), RTCDataChannel> _channels = new Dictionary<(bool, uint), RTCDataChannel>();
        private uint _nextId;

        private readonly Queue<Action> _events = new Queue<Action>();
        private bool _dispatching;

        public RTCPeerConnection(RTCConfiguration configuration = null)
        {
            _ufrag = Convert.ToHexString(RandomNumberGenerator.GetBytes(8)).ToLowerInvariant();
            _sessionId = BitConverter.ToInt64(RandomNumberGenerator.GetBytes(8)) & long.MaxValue;
            _listener = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            _listener.Bind(new IPEndPoint(IPAddress.Loopback, 0));
            _listener.Listen(4);
            _port = ((IPEndPoint)_listener.LocalEndPoint).Port;
            // The only candidate (the listening port) is known at once, so gathering is complete
            // from the start; the candidate itself is announced after setLocalDescription.
            _iceGatheringState = RTCIceGatheringState.complete;
            Post(() => onicegatheringstatechange?.Invoke(RTCIceGatheringState.gathering));
            Post(() => onicegatheringstatechange?.Invoke(RTCIceGatheringState.complete));
            _ = AcceptLoop();
        }

        public RTCSignalingState signalingState { get { lock (Lock) return _signalingState; } }

        public RTCIceGatheringState iceGatheringState { get { lock (Lock) return _iceGatheringState; } }

        public event Action<RTCIceGatheringState> onicegatheringstatechange;
        public event Action<RTCPeerConnectionState> onconnectionstatechange;
        public event Action<RTCDataChannel> ondatachannel;
        public event Action<RTCIceCandidate> onicecandidate;
#pragma warning disable CS0067 // never raised here: there is no candidate error and no renegotiation
        public event Action<RTCIceCandidate, string> onicecandidateerror;
        public event Action onnegotiationneeded;
#pragma warning restore CS0067

        /// <summary>The address argument is ignored: the description always names 127.0.0.1.</summary>
        public SDP CreateOffer(IPAddress connectionAddress = null)
        {
            lock (Lock)
            {
                if (_signalingState == RTCSignalingState.closed) throw new InvalidOperationException("The peer connection is closed.");
                return new SDP(MakeSdp(true));
            }
        }

        /// <summary>The address argument is ignored: the description always names 127.0.0.1.</summary>
        public SDP CreateAnswer(IPAddress connectionAddress = null)
        {
            lock (Lock)
            {
                if (_signalingState != RTCSignalingState.have_remote_offer)
                    throw new InvalidOperationException("The remote offer must be set before an answer can be created.");
                return new SDP(MakeSdp(false));
            }
        }

        /// <summary>
        /// The channel is returned in the connecting state; it opens (onopen) once the other side
        /// has it, and the other side gets ondatachannel with the same label. Either side may create
        /// channels, before or after the connection is up.
        /// </summary>
        public Task<RTCDataChannel> createDataChannel(string label, RTCDataChannelInit init = null)
        {
            lock (Lock)
            {
                if (!CanSend)
                    return Task.FromException<RTCDataChannel>(new InvalidOperationException("The peer connection is " + _connectionState + "."));
                label ??= "";
                var dc = new RTCDataChannel(this, true, _nextId++, label, init?.ordered ?? true, RTCDataChannelState.connecting);
                _channels[(true, dc.WireId)] = dc;
                var l = Encoding.UTF8.GetBytes(label);
                var payload = new byte[l.Length + 1];
                payload[0] = (byte)(dc.Ordered ? 1 : 0);
                l.CopyTo(payload, 1);
                Enqueue(Frame(F_OPEN, true, dc.WireId, payload, 0, payload.Length));
                return Task.FromResult(dc);
            }
        }

        public Task setLocalDescription(RTCSessionDescriptionInit init)
        {
            try
            {
                if (init == null || !ParseSdp(init.sdp, out var ufrag, out _) || ufrag != _ufrag)
                    throw new ArgumentException("Not a description made by this peer connection.");
                lock (Lock)
                {
                    if (init.type == RTCSdpType.offer)
                    {
                        if (_signalingState != RTCSignalingState.stable && _signalingState != RTCSignalingState.have_local_offer)
                            throw new InvalidOperationException("Cannot set a local offer in state " + _signalingState + ".");
                        if (_role == Role.None) _role = Role.Offerer;
                        _signalingState = RTCSignalingState.have_local_offer;
                    }
                    else
                    {
                        if (_signalingState != RTCSignalingState.have_remote_offer)
                            throw new InvalidOperationException("Cannot set a local answer in state " + _signalingState + ".");
                        _signalingState = RTCSignalingState.stable;
                    }
                    _localSet = true;
                    if (!_candidateSent)
                    {
                        _candidateSent = true;
                        var c = new RTCIceCandidate(CandidateString(), "0", 0);
                        Post(() => onicecandidate?.Invoke(c));
                    }
                    MaybeConnect();
                }
                return Task.CompletedTask;
            }
            catch (Exception e)
            {
                return Task.FromException(e);
            }
        }

        /// <summary>Error for a description it can't read or one that does not fit the
        /// signalling state.</summary>
        public SetDescriptionResultEnum setRemoteDescription(RTCSessionDescriptionInit init)
        {
            if (init == null || !ParseSdp(init.sdp, out var ufrag, out var port) || ufrag == _ufrag)
                return SetDescriptionResultEnum.Error;
            lock (Lock)
            {
                if (init.type == RTCSdpType.offer)
                {
                    if (_signalingState != RTCSignalingState.stable && _signalingState != RTCSignalingState.have_remote_offer)
                        return SetDescriptionResultEnum.Error;
                    if (_role == Role.None) _role = Role.Answerer;
                    _signalingState = RTCSignalingState.have_remote_offer;
                }
                else
                {
                    if (_signalingState != RTCSignalingState.have_local_offer)
                        return SetDescriptionResultEnum.Error;
                    _signalingState = RTCSignalingState.stable;
                }
                _remoteSet = true;
                if (_remoteUfrag == null || _connectionState == RTCPeerConnectionState.@new) _remoteUfrag = ufrag;
                if (port > 0 && _remotePort == 0) _remotePort = port;
                MaybeConnect();
            }
            return SetDescriptionResultEnum.OK;
        }

        /// <summary>Only loopback candidates are used; others are ignored.</summary>
        public void addIceCandidate(RTCIceCandidateInit candidateInit)
        {
            int port = CandidatePort(candidateInit?.candidate);
            lock (Lock)
            {
                if (port > 0 && _remotePort == 0) _remotePort = port;
                MaybeConnect();
            }
        }

        /// <summary>Closes the connection and its channels (their onclose fires); the other side
        /// sees its channels close and its connection become disconnected.</summary>
        public void close()
        {
            lock (Lock)
            {
                if (_signalingState == RTCSignalingState.closed) return;
                _signalingState = RTCSignalingState.closed;
                foreach (var dc in _channels.Values)
                    if (dc.State != RTCDataChannelState.closed) { dc.State = RTCDataChannelState.closed; PostChannel(dc, RTCDataChannel.Kind.Close); }
                _out.Clear();
                SetConnectionState(RTCPeerConnectionState.closed);
            }
            try { _listener.Close(); } catch { }
            try { _socket?.Shutdown(SocketShutdown.Both); } catch { }
            try { _socket?.Close(); } catch { }
        }

        // ---------- signalling helpers ----------

        private string CandidateString() => $"candidate:1 1 tcp 2130706431 127.0.0.1 {_port} typ host tcptype passive";

        private string MakeSdp(bool offer) =>
            "v=0\r\n" +
            $"o=- {_sessionId} {++_sdpVersion} IN IP4 127.0.0.1\r\n" +
            "s=-\r\n" +
            "t=0 0\r\n" +
            "a=group:BUNDLE 0\r\n" +
            $"m=application {_port} TCP/LOOPBACK webrtc-datachannel\r\n" +
            "c=IN IP4 127.0.0.1\r\n" +
            $"a=ice-ufrag:{_ufrag}\r\n" +
            $"a=setup:{(offer ? "actpass" : "active")}\r\n" +
            "a=mid:0\r\n";

        private static bool ParseSdp(string sdp, out string ufrag, out int port)
        {
            ufrag = null;
            port = 0;
            if (string.IsNullOrEmpty(sdp)) return false;
            var u = Regex.Match(sdp, @"^a=ice-ufrag:(\S+)", RegexOptions.Multiline);
            if (!u.Success) return false;
            ufrag = u.Groups[1].Value;
            var m = Regex.Match(sdp, @"^m=application (\d+)", RegexOptions.Multiline);
            var c = Regex.Match(sdp, @"^c=IN IP4 (\S+)", RegexOptions.Multiline);
            // 9 is the usual "no port yet" placeholder: the candidate brings the port then.
            if (m.Success && int.TryParse(m.Groups[1].Value, out var p) && p > 0 && p != 9 && p <= 65535 &&
                (!c.Success || c.Groups[1].Value == "127.0.0.1"))
                port = p;
            if (port == 0)
            {
                var a = Regex.Match(sdp, @"^a=(candidate:.*?)\r?$", RegexOptions.Multiline);
                if (a.Success) port = CandidatePort(a.Groups[1].Value);
            }
            return true;
        }

        /// <summary>"candidate:F C tcp PRIO 127.0.0.1 PORT typ host ..." (optionally "a=" first).</summary>
        private static int CandidatePort(string candidate)
        {
            if (string.IsNullOrEmpty(candidate)) return 0;
            var c = candidate.Trim();
            if (c.StartsWith("a=")) c = c.Substring(2);
            if (c.StartsWith("candidate:")) c = c.Substring(10);
            var t = c.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (t.Length < 6 || t[4] != "127.0.0.1" || !int.TryParse(t[5], out var port) || port <= 0 || port > 65535) return 0;
            return port;
        }

        /// <summary>The answering side connects once it has both descriptions and the port. (Lock held.)</summary>
        private void MaybeConnect()
        {
            if (_role == Role.Answerer && _localSet && _remoteSet && _remotePort > 0 && _connectionState == RTCPeerConnectionState.@new)
            {
                SetConnectionState(RTCPeerConnectionState.connecting);
                _ = ConnectLoop(_remotePort, _remoteUfrag);
            }
        }

        // ---------- connection ----------

        private async Task ConnectLoop(int port, string remoteUfrag)
        {
            for (int attempt = 0; attempt < 50; attempt++)
            {
                lock (Lock) if (_signalingState == RTCSignalingState.closed || _socket != null) return;
                var s = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                try
                {
                    await s.ConnectAsync(new IPEndPoint(IPAddress.Loopback, port)).ConfigureAwait(false);
                }
                catch (SocketException)
                {
                    s.Dispose();
                    await Task.Delay(100).ConfigureAwait(false);
                    continue;
                }
                try
                {
                    using var cts = new CancellationTokenSource(5000);
                    var ns = new NetworkStream(s, false);
                    var hello = Encoding.ASCII.GetBytes(_ufrag + " " + remoteUfrag);
                    await ns.WriteAsync(Frame(F_HELLO, false, 0, hello, 0, hello.Length), cts.Token).ConfigureAwait(false);
                    var reply = await ReadSmallFrame(ns, F_HELLO_OK, cts.Token).ConfigureAwait(false);
                    if (reply == remoteUfrag && Connected(s)) return;
                }
                catch (Exception) { }
                s.Dispose();
                break;
            }
            lock (Lock) if (_socket == null) ConnectionLost(RTCPeerConnectionState.failed);
        }

        private async Task AcceptLoop()
        {
            while (true)
            {
                Socket s;
                try { s = await _listener.AcceptAsync().ConfigureAwait(false); }
                catch (Exception) { return; }   // closed: connected, or the connection was closed
                try
                {
                    using var cts = new CancellationTokenSource(5000);
                    var ns = new NetworkStream(s, false);
                    var hello = await ReadSmallFrame(ns, F_HELLO, cts.Token).ConfigureAwait(false);
                    var parts = hello?.Split(' ');
                    if (parts != null && parts.Length == 2 && parts[1] == _ufrag)
                    {
                        var ok = Encoding.ASCII.GetBytes(_ufrag);
                        await ns.WriteAsync(Frame(F_HELLO_OK, false, 0, ok, 0, ok.Length), cts.Token).ConfigureAwait(false);
                        lock (Lock) _remoteUfrag ??= parts[0];
                        if (Connected(s)) return;
                    }
                }
                catch (Exception) { }
                s.Dispose();
                lock (Lock) if (_socket != null || _signalingState == RTCSignalingState.closed) return;
            }
        }

        private static async Task<string> ReadSmallFrame(NetworkStream ns, byte type, CancellationToken ct)
        {
            var h = new byte[Header];
            await ns.ReadExactlyAsync(h, ct).ConfigureAwait(false);
            int len = (int)ReadU32(h, 8);
            if (h[0] != type || len < 0 || len > 127) return null;
            var p = new byte[len];
            await ns.ReadExactlyAsync(p, ct).ConfigureAwait(false);
            return Encoding.ASCII.GetString(p);
        }

        private bool Connected(Socket s)
        {
            NetworkStream ns;
            lock (Lock)
            {
                if (_socket != null || !CanSend) return false;
                s.NoDelay = true;
                _socket = s;
                _stream = ns = new NetworkStream(s, false);
                SetConnectionState(RTCPeerConnectionState.connected);
                KickWriter();
            }
            try { _listener.Close(); } catch { }   // one connection per peer connection
            _ = ReadLoop(ns);
            return true;
        }

        private async Task ReadLoop(NetworkStream ns)
        {
            var h = new byte[Header];
            try
            {
                while (true)
                {
                    await ns.ReadExactlyAsync(h).ConfigureAwait(false);
                    uint len = ReadU32(h, 8);
                    if (len > MaxPayload) break;
                    var payload = new byte[len];
                    if (len > 0) await ns.ReadExactlyAsync(payload).ConfigureAwait(false);
                    lock (Lock)
                    {
                        if (_signalingState == RTCSignalingState.closed) return;
                        HandleFrame(h[0], (h[1] & 1) != 0, ReadU32(h, 4), payload);
                    }
                }
            }
            catch (Exception) { }
            lock (Lock) ConnectionLost(RTCPeerConnectionState.disconnected);
        }

        /// <summary>(Lock held.)</summary>
        private void HandleFrame(byte type, bool senderCreated, uint id, byte[] payload)
        {
            _channels.TryGetValue((!senderCreated, id), out var dc);
            switch (type)
            {
                case F_OPEN:
                    if (!senderCreated || dc != null || payload.Length < 1) return;
                    dc = new RTCDataChannel(this, false, id, Encoding.UTF8.GetString(payload, 1, payload.Length - 1), payload[0] != 0, RTCDataChannelState.open);
                    _channels[(false, id)] = dc;
                    var created = dc;
                    Post(() => ondatachannel?.Invoke(created));
                    PostChannel(dc, RTCDataChannel.Kind.Open);
                    Enqueue(Frame(F_OPEN_ACK, false, id, null, 0, 0));
                    return;
                case F_OPEN_ACK:
                    if (dc != null && dc.State == RTCDataChannelState.connecting)
                    {
                        dc.State = RTCDataChannelState.open;
                        PostChannel(dc, RTCDataChannel.Kind.Open);
                    }
                    return;
                case F_TEXT:
                case F_BINARY:
                    if (dc != null && dc.State == RTCDataChannelState.open)
                        PostChannel(dc, RTCDataChannel.Kind.Message, type == F_TEXT ? DataChannelPayloadProtocols.WebRTC_String : DataChannelPayloadProtocols.WebRTC_Binary, payload);
                    return;
                case F_CLOSE:
                    if (dc == null || dc.State == RTCDataChannelState.closed) return;
                    if (dc.State != RTCDataChannelState.closing) Enqueue(Frame(F_CLOSE, dc.Local, dc.WireId, null, 0, 0));
                    dc.State = RTCDataChannelState.closed;
                    PostChannel(dc, RTCDataChannel.Kind.Close);
                    return;
            }
        }

        /// <summary>The stream ended or could not be made: open channels get onerror, then all get
        /// onclose. (Lock held.)</summary>
        private void ConnectionLost(RTCPeerConnectionState state)
        {
            if (_connectionState != RTCPeerConnectionState.@new && _connectionState != RTCPeerConnectionState.connecting &&
                _connectionState != RTCPeerConnectionState.connected)
                return;
            foreach (var dc in _channels.Values)
            {
                if (dc.State == RTCDataChannelState.closed) continue;
                if (dc.State == RTCDataChannelState.open) PostChannel(dc, RTCDataChannel.Kind.Error, error: "The connection to the peer was lost.");
                dc.State = RTCDataChannelState.closed;
                PostChannel(dc, RTCDataChannel.Kind.Close);
            }
            _out.Clear();
            SetConnectionState(state);
            try { _socket?.Shutdown(SocketShutdown.Both); } catch { }
        }

        /// <summary>(Lock held.)</summary>
        private void SetConnectionState(RTCPeerConnectionState state)
        {
            if (_connectionState == state) return;
            _connectionState = state;
            Post(() => onconnectionstatechange?.Invoke(state));
        }

        // ---------- sending ----------

        /// <summary>new, connecting or connected (not closed, failed or disconnected). (Lock held.)</summary>
        internal bool CanSend => _connectionState >= RTCPeerConnectionState.@new;

        internal static byte[] Frame(byte type, bool senderCreated, uint id, byte[] payload, int offset, int count)
        {
            var f = new byte[Header + count];
            f[0] = type;
            f[1] = (byte)(senderCreated ? 1 : 0);
            WriteU32(f, 4, id);
            WriteU32(f, 8, (uint)count);
            if (count > 0) Buffer.BlockCopy(payload, offset, f, Header, count);
            return f;
        }

        /// <summary>Queues a frame; it is written once connected. (Lock held.)</summary>
        internal void Enqueue(byte[] frame)
        {
            _out.Enqueue(frame);
            KickWriter();
        }

        private void KickWriter()
        {
            if (_writing || _stream == null || _out.Count == 0) return;
            _writing = true;
            _ = WriteLoop();
        }

        private async Task WriteLoop()
        {
            await Task.Yield();
            while (true)
            {
                byte[] f;
                NetworkStream ns;
                lock (Lock)
                {
                    if (_out.Count == 0 || _stream == null || !CanSend) { _writing = false; return; }
                    f = _out.Dequeue();
                    ns = _stream;
                }
                try { await ns.WriteAsync(f).ConfigureAwait(false); }
                catch (Exception)
                {
                    lock (Lock) { _writing = false; ConnectionLost(RTCPeerConnectionState.disconnected); }
                    return;
                }
            }
        }

        // ---------- events ----------

        /// <summary>Runs handlers one at a time, in order, on the thread pool.</summary>
        internal void Post(Action a)
        {
            lock (Lock)
            {
                _events.Enqueue(a);
                if (_dispatching) return;
                _dispatching = true;
            }
            ThreadPool.UnsafeQueueUserWorkItem(_ => Drain(), null);
        }

        private void Drain()
        {
            while (true)
            {
                Action a;
                lock (Lock)
                {
                    if (_events.Count == 0) { _dispatching = false; return; }
                    a = _events.Dequeue();
                }
                try { a(); }
                catch (Exception e) { Console.Error.WriteLine("SIPSorcery stand-in: an event handler threw: " + e); }
            }
        }

        private void PostChannel(RTCDataChannel dc, RTCDataChannel.Kind kind, DataChannelPayloadProtocols proto = default, byte[] data = null, string error = null)
        {
            Post(() => dc.Raise(kind, proto, data, error));
        }

        private static uint ReadU32(byte[] b, int o) => (uint)(b[o] << 24 | b[o + 1] << 16 | b[o + 2] << 8 | b[o + 3]);

        private static void WriteU32(byte[] b, int o, uint v)
        {
            b[o] = (byte)(v >> 24); b[o + 1] = (byte)(v >> 16); b[o + 2] = (byte)(v >> 8); b[o + 3] = (byte)v;
        }
    }
}
