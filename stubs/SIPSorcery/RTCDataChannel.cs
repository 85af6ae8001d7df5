// Stand-in for SIPSorcery's RTCDataChannel (namespace SIPSorcery.Net), with only the members the
// app calls. Its messages travel as frames on the peer connection's loopback TCP stream (see
// RTCPeerConnection.cs); text and binary messages arrive whole and in order.
using System;
using System.Collections.Generic;
using System.Text;

namespace SIPSorcery.Net
{
    public class RTCDataChannel
    {
        internal enum Kind { Open, Message, Close, Error }

        /// <summary>
        /// An event that finds no handler within this long of the channel's creation is held until
        /// one is added, so a handler added just after createDataChannel's task completes (or after
        /// ondatachannel) still sees the channel open and its first messages.
        /// </summary>
        private static readonly TimeSpan HoldWindow = TimeSpan.FromSeconds(10);

        private readonly RTCPeerConnection _pc;
        private readonly DateTime _created = DateTime.UtcNow;
        private readonly List<(Kind kind, DataChannelPayloadProtocols proto, byte[] data, string error)> _held =
            new List<(Kind, DataChannelPayloadProtocols, byte[], string)>();
        private Action _onopen, _onclose;
        private Action<string> _onerror;
        private Action<RTCDataChannel, DataChannelPayloadProtocols, byte[]> _onmessage;

        internal readonly bool Local;
        internal readonly uint WireId;
        internal readonly bool Ordered;
        internal RTCDataChannelState State;   // guarded by the peer connection's Lock

        internal RTCDataChannel(RTCPeerConnection pc, bool local, uint wireId, string label, bool ordered, RTCDataChannelState state)
        {
            _pc = pc;
            Local = local;
            WireId = wireId;
            this.label = label;
            Ordered = ordered;
            State = state;
        }

        public string label { get; }

        /// <summary>The creating side's number for the channel (the same on both sides).</summary>
        public ushort? id => (ushort)WireId;

        public RTCDataChannelState readyState { get { lock (_pc.Lock) return State; } }

        public event Action onopen { add { Add(ref _onopen, value); } remove { lock (_pc.Lock) _onopen -= value; } }
        public event Action onclose { add { Add(ref _onclose, value); } remove { lock (_pc.Lock) _onclose -= value; } }
        public event Action<string> onerror { add { Add(ref _onerror, value); } remove { lock (_pc.Lock) _onerror -= value; } }
        public event Action<RTCDataChannel, DataChannelPayloadProtocols, byte[]> onmessage
        {
            add { Add(ref _onmessage, value); }
            remove { lock (_pc.Lock) _onmessage -= value; }
        }

        /// <summary>Sends UTF-8 text (arrives as WebRTC_String). Allowed while connecting (sent after
        /// the open) or open; throws once the channel is closing or closed.</summary>
        public void send(string message)
        {
            var b = Encoding.UTF8.GetBytes(message ?? "");
            Send(RTCPeerConnection.F_TEXT, b);
        }

        /// <summary>Sends bytes (arrive as WebRTC_Binary); same rules as send(string).</summary>
        public void send(byte[] data) => Send(RTCPeerConnection.F_BINARY, data ?? Array.Empty<byte>());

        /// <summary>Closes this channel on both sides: the other side gets onclose at once, this
        /// side once the other has answered (readyState is closing meanwhile).</summary>
        public void close()
        {
            lock (_pc.Lock)
            {
                if (State != RTCDataChannelState.connecting && State != RTCDataChannelState.open) return;
                if (_pc.CanSend)
                {
                    State = RTCDataChannelState.closing;
                    _pc.Enqueue(RTCPeerConnection.Frame(RTCPeerConnection.F_CLOSE, Local, WireId, null, 0, 0));
                }
                else
                {
                    State = RTCDataChannelState.closed;
                    _pc.Post(() => Raise(Kind.Close, default, null, null));
                }
            }
        }

        public override string ToString() => label;

        private void Send(byte type, byte[] data)
        {
            lock (_pc.Lock)
            {
                if ((State != RTCDataChannelState.open && State != RTCDataChannelState.connecting) || !_pc.CanSend)
                    throw new InvalidOperationException("The data channel '" + label + "' is " + State + ".");
                _pc.Enqueue(RTCPeerConnection.Frame(type, Local, WireId, data, 0, data.Length));
            }
        }

        private void Add<T>(ref T field, T value) where T : Delegate
        {
            lock (_pc.Lock) field = (T)Delegate.Combine(field, value);
            _pc.Post(Flush);
        }

        /// <summary>Called on the peer connection's event queue.</summary>
        internal void Raise(Kind kind, DataChannelPayloadProtocols proto, byte[] data, string error)
        {
            lock (_pc.Lock) _held.Add((kind, proto, data, error));
            Flush();
        }

        /// <summary>
        /// Delivers held events in order. An event whose handler is missing stays held (and so do the
        /// later ones of its kind) until a handler is added, or is dropped once the hold window is over.
        /// Runs on the peer connection's event queue only.
        /// </summary>
        private void Flush()
        {
            var blocked = new bool[4];
            int i = 0;
            while (true)
            {
                (Kind kind, DataChannelPayloadProtocols proto, byte[] data, string error) e;
                Delegate handler;
                lock (_pc.Lock)
                {
                    while (true)
                    {
                        if (i >= _held.Count) return;
                        e = _held[i];
                        if (blocked[(int)e.kind]) { i++; continue; }
                        handler = e.kind switch
                        {
                            Kind.Open => _onopen,
                            Kind.Close => _onclose,
                            Kind.Error => _onerror,
                            _ => _onmessage,
                        };
                        if (handler != null || DateTime.UtcNow - _created > HoldWindow) { _held.RemoveAt(i); break; }
                        blocked[(int)e.kind] = true;
                        i++;
                    }
                }
                try
                {
                    switch (handler)
                    {
                        case Action a: a(); break;
                        case Action<string> err: err(e.error); break;
                        case Action<RTCDataChannel, DataChannelPayloadProtocols, byte[]> msg: msg(this, e.proto, e.data); break;
                    }
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine("SIPSorcery stand-in: a data channel handler threw: " + ex);
                }
            }
        }
    }
}
