using System;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Shared.RTC;
using static Shared.Client;

namespace Shared.BridgeMessages
{
    [Serializable]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public class BridgeConnectionState : FSharpShape
    {
        public static class Tags
        {
            public const int InitialState = 0;
            public const int BridgeConnected = 1;
            public const int BridgeDisconnected = 2;
            public const int InGroup = 3;
        }

        internal BridgeConnectionState(int tag)
        {
            Tag = tag;
        }

        public int Tag { get; }

        [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
        public static BridgeConnectionState InitialState { get; } = new BridgeConnectionState(Tags.InitialState);

        [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
        public static BridgeConnectionState BridgeConnected { get; } = new BridgeConnectionState(Tags.BridgeConnected);

        [CompilationMapping(SourceConstructFlags.UnionCase, 2)]
        public static BridgeConnectionState BridgeDisconnected { get; } = new BridgeConnectionState(Tags.BridgeDisconnected);

        [CompilationMapping(SourceConstructFlags.UnionCase, 3)]
        public static BridgeConnectionState InGroup { get; } = new BridgeConnectionState(Tags.InGroup);
    }

    /// <summary>
    /// The signalling messages of a client: what the hub relays to it (Received*, NewPeer,
    /// PeerDisconnected, BridgeConnected) and what it asks its core to send (Send*,
    /// BeginConnectToDevice). A candidate travels as the JSON object of the browser's
    /// RTCIceCandidateInit (candidate, sdpMid, sdpMLineIndex).
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public class ClientBridgeMsg : FSharpShape
    {
        public static class Tags
        {
            public const int SendId = 0;
            public const int BridgeConnected = 1;
            public const int ReceivedDescription = 2;
            public const int ReceivedIceCandidate = 3;
            public const int SendDescription = 4;
            public const int SendCandidate = 5;
            public const int SendSignedMessage = 6;
            public const int NewPeer = 7;
            public const int PeerDisconnected = 8;
            public const int BeginConnectToDevice = 9;
        }

        internal ClientBridgeMsg(int tag)
        {
            Tag = tag;
        }

        public int Tag { get; }

        [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
        public static ClientBridgeMsg SendId { get; } = new ClientBridgeMsg(Tags.SendId);

        [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
        public static ClientBridgeMsg NewBridgeConnected(BridgeConnectionState item) => new BridgeConnected(item);

        [CompilationMapping(SourceConstructFlags.UnionCase, 2)]
        public static ClientBridgeMsg NewReceivedDescription(PeerId item1, RTCSessionDescription item2) => new ReceivedDescription(item1, item2);

        [CompilationMapping(SourceConstructFlags.UnionCase, 3)]
        public static ClientBridgeMsg NewReceivedIceCandidate(PeerId item1, object item2) => new ReceivedIceCandidate(item1, item2);

        [CompilationMapping(SourceConstructFlags.UnionCase, 4)]
        public static ClientBridgeMsg NewSendDescription(PeerId item1, RTCSessionDescription item2) => new SendDescription(item1, item2);

        [CompilationMapping(SourceConstructFlags.UnionCase, 5)]
        public static ClientBridgeMsg NewSendCandidate(PeerId item1, object item2) => new SendCandidate(item1, item2);

        [CompilationMapping(SourceConstructFlags.UnionCase, 6)]
        public static ClientBridgeMsg NewSendSignedMessage(Security.SignedMessage<ConnectionMsg> item) => new SendSignedMessage(item);

        [CompilationMapping(SourceConstructFlags.UnionCase, 7)]
        public static ClientBridgeMsg NewNewPeer(FSharpSet<Guid> item1, PeerId item2) => new NewPeer(item1, item2);

        [CompilationMapping(SourceConstructFlags.UnionCase, 8)]
        public static ClientBridgeMsg NewPeerDisconnected(PeerId item) => new PeerDisconnected(item);

        [CompilationMapping(SourceConstructFlags.UnionCase, 9)]
        public static ClientBridgeMsg NewBeginConnectToDevice(Guid item) => new BeginConnectToDevice(item);

        [Serializable]
        public sealed class BridgeConnected : ClientBridgeMsg
        {
            internal BridgeConnected(BridgeConnectionState item) : base(Tags.BridgeConnected) { Item = item; }

            [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
            public BridgeConnectionState Item { get; }
        }

        [Serializable]
        public sealed class ReceivedDescription : ClientBridgeMsg
        {
            internal ReceivedDescription(PeerId item1, RTCSessionDescription item2) : base(Tags.ReceivedDescription)
            {
                Item1 = item1;
                Item2 = item2;
            }

            [CompilationMapping(SourceConstructFlags.Field, 2, 0)]
            public PeerId Item1 { get; }

            [CompilationMapping(SourceConstructFlags.Field, 2, 1)]
            public RTCSessionDescription Item2 { get; }
        }

        [Serializable]
        public sealed class ReceivedIceCandidate : ClientBridgeMsg
        {
            internal ReceivedIceCandidate(PeerId item1, object item2) : base(Tags.ReceivedIceCandidate)
            {
                Item1 = item1;
                Item2 = item2;
            }

            [CompilationMapping(SourceConstructFlags.Field, 3, 0)]
            public PeerId Item1 { get; }

            [CompilationMapping(SourceConstructFlags.Field, 3, 1)]
            public object Item2 { get; }
        }

        [Serializable]
        public sealed class SendDescription : ClientBridgeMsg
        {
            internal SendDescription(PeerId item1, RTCSessionDescription item2) : base(Tags.SendDescription)
            {
                Item1 = item1;
                Item2 = item2;
            }

            [CompilationMapping(SourceConstructFlags.Field, 4, 0)]
            public PeerId Item1 { get; }

            [CompilationMapping(SourceConstructFlags.Field, 4, 1)]
            public RTCSessionDescription Item2 { get; }
        }

        [Serializable]
        public sealed class SendCandidate : ClientBridgeMsg
        {
            internal SendCandidate(PeerId item1, object item2) : base(Tags.SendCandidate)
            {
                Item1 = item1;
                Item2 = item2;
            }

            [CompilationMapping(SourceConstructFlags.Field, 5, 0)]
            public PeerId Item1 { get; }

            [CompilationMapping(SourceConstructFlags.Field, 5, 1)]
            public object Item2 { get; }
        }

        [Serializable]
        public sealed class SendSignedMessage : ClientBridgeMsg
        {
            internal SendSignedMessage(Security.SignedMessage<ConnectionMsg> item) : base(Tags.SendSignedMessage) { Item = item; }

            [CompilationMapping(SourceConstructFlags.Field, 6, 0)]
            public Security.SignedMessage<ConnectionMsg> Item { get; }
        }

        [Serializable]
        public sealed class NewPeer : ClientBridgeMsg
        {
            internal NewPeer(FSharpSet<Guid> item1, PeerId item2) : base(Tags.NewPeer)
            {
                Item1 = item1;
                Item2 = item2;
            }

            [CompilationMapping(SourceConstructFlags.Field, 7, 0)]
            public FSharpSet<Guid> Item1 { get; }

            [CompilationMapping(SourceConstructFlags.Field, 7, 1)]
            public PeerId Item2 { get; }
        }

        [Serializable]
        public sealed class PeerDisconnected : ClientBridgeMsg
        {
            internal PeerDisconnected(PeerId item) : base(Tags.PeerDisconnected) { Item = item; }

            [CompilationMapping(SourceConstructFlags.Field, 8, 0)]
            public PeerId Item { get; }
        }

        [Serializable]
        public sealed class BeginConnectToDevice : ClientBridgeMsg
        {
            internal BeginConnectToDevice(Guid item) : base(Tags.BeginConnectToDevice) { Item = item; }

            [CompilationMapping(SourceConstructFlags.Field, 9, 0)]
            public Guid Item { get; }
        }
    }

    /// <summary>What a client asks the hub to do: say who it is, pass a description or candidate to
    /// a peer, or connect it to the device that holds a share.</summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public class ServerBridgeMsg : FSharpShape
    {
        public static class Tags
        {
            public const int SignedMessage = 0;
            public const int Description = 1;
            public const int Candidate = 2;
            public const int ConnectToDevice = 3;
        }

        internal ServerBridgeMsg(int tag)
        {
            Tag = tag;
        }

        public int Tag { get; }

        [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
        public static ServerBridgeMsg NewSignedMessage(Security.SignedMessage<ConnectionMsg> item) => new SignedMessage(item);

        [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
        public static ServerBridgeMsg NewDescription(PeerId item1, RTCSessionDescription item2) => new Description(item1, item2);

        [CompilationMapping(SourceConstructFlags.UnionCase, 2)]
        public static ServerBridgeMsg NewCandidate(PeerId item1, object item2) => new Candidate(item1, item2);

        [CompilationMapping(SourceConstructFlags.UnionCase, 3)]
        public static ServerBridgeMsg NewConnectToDevice(Guid item) => new ConnectToDevice(item);

        [Serializable]
        public sealed class SignedMessage : ServerBridgeMsg
        {
            internal SignedMessage(Security.SignedMessage<ConnectionMsg> item) : base(Tags.SignedMessage) { Item = item; }

            [CompilationMapping(SourceConstructFlags.Field, 0, 0)]
            public Security.SignedMessage<ConnectionMsg> Item { get; }
        }

        [Serializable]
        public sealed class Description : ServerBridgeMsg
        {
            internal Description(PeerId item1, RTCSessionDescription item2) : base(Tags.Description)
            {
                Item1 = item1;
                Item2 = item2;
            }

            [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
            public PeerId Item1 { get; }

            [CompilationMapping(SourceConstructFlags.Field, 1, 1)]
            public RTCSessionDescription Item2 { get; }
        }

        [Serializable]
        public sealed class Candidate : ServerBridgeMsg
        {
            internal Candidate(PeerId item1, object item2) : base(Tags.Candidate)
            {
                Item1 = item1;
                Item2 = item2;
            }

            [CompilationMapping(SourceConstructFlags.Field, 2, 0)]
            public PeerId Item1 { get; }

            [CompilationMapping(SourceConstructFlags.Field, 2, 1)]
            public object Item2 { get; }
        }

        [Serializable]
        public sealed class ConnectToDevice : ServerBridgeMsg
        {
            internal ConnectToDevice(Guid item) : base(Tags.ConnectToDevice) { Item = item; }

            [CompilationMapping(SourceConstructFlags.Field, 3, 0)]
            public Guid Item { get; }
        }
    }
}
