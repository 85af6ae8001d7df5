// Stand-in for the program's back end: the bridge hub that relays WebRTC signalling between devices.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.SignalR;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Shared;
using Shared.BridgeMessages;
using static Shared.Client;

namespace Server
{
    /// <summary>One identified hub connection: the peer it says it is and the signed-in device behind it.</summary>
    internal sealed class BridgeConnection
    {
        public string ConnectionId;
        public PeerId PeerId;
        public Guid UserId;
        public Guid DeviceId;
        public long Order;

        /// <summary>The connections this one was told about (NewPeer), and so may signal to.</summary>
        public readonly HashSet<string> Known = new HashSet<string>();
    }

    /// <summary>
    /// Who is connected, who may signal to whom, and what each bridge message makes the server
    /// send. Every method returns the messages to send, in order, as (connection id, message).
    /// A connection identifies with a signed ConnectionMsg whose token is valid (nothing else of
    /// the signature is checked) and is answered BridgeConnected InGroup. Two devices are paired
    /// by sending each one NewPeer about the other, the side with the higher public key first:
    /// the client itself makes the side with the lower key the offerer. A NewPeer carries the
    /// member ids the other peer stands for (its user and its device), which the receiver looks up
    /// in its shares' members for that peer's rights. A user's devices are paired when they
    /// identify; another user's device only through ConnectToDevice on a share it is a member of.
    /// Descriptions and candidates pass only between paired connections.
    /// </summary>
    internal sealed class Bridge
    {
        private readonly Store store;

        private readonly Dictionary<string, BridgeConnection> connections = new Dictionary<string, BridgeConnection>();

        private long order;

        public Bridge(Store store)
        {
            this.store = store;
            store.IsOnline = deviceId => connections.Values.Any(c => c.DeviceId == deviceId);
        }

        public List<Tuple<string, ClientBridgeMsg>> Receive(string connectionId, ServerBridgeMsg msg)
        {
            lock (store.Gate)
            {
                switch (msg)
                {
                    case ServerBridgeMsg.SignedMessage signed:
                        return Identify(connectionId, signed.Item.Message);
                    case ServerBridgeMsg.Description description:
                        return Relay(connectionId, description.Item1, sender => ClientBridgeMsg.NewReceivedDescription(sender, description.Item2));
                    case ServerBridgeMsg.Candidate candidate:
                        return Relay(connectionId, candidate.Item1, sender => ClientBridgeMsg.NewReceivedIceCandidate(sender, candidate.Item2));
                    case ServerBridgeMsg.ConnectToDevice connect:
                        return ConnectToDevice(connectionId, connect.Item);
                    default:
                        return new List<Tuple<string, ClientBridgeMsg>>();
                }
            }
        }

        private List<Tuple<string, ClientBridgeMsg>> Identify(string connectionId, ConnectionMsg message)
        {
            List<Tuple<string, ClientBridgeMsg>> outgoing = new List<Tuple<string, ClientBridgeMsg>>();
            Session session;
            try
            {
                session = store.Resolve(message.Token);
            }
            catch (UnknownTokenException)
            {
                session = null;
            }
            if (session == null)
            {
                Console.WriteLine("bridge: " + connectionId + " sent no valid token; not identified");
                return outgoing;
            }
            // Saying who it is again (a new nonce) ends the old peer for those who knew it.
            if (connections.TryGetValue(connectionId, out BridgeConnection previous))
            {
                outgoing.AddRange(Forget(previous));
            }
            BridgeConnection connection = new BridgeConnection
            {
                ConnectionId = connectionId,
                PeerId = message.PeerId,
                UserId = session.UserId,
                DeviceId = session.DeviceId,
                Order = ++order
            };
            connections[connectionId] = connection;
            Console.WriteLine("bridge: " + connectionId + " is device " + session.DeviceId);
            outgoing.Add(Tuple.Create(connectionId, ClientBridgeMsg.NewBridgeConnected(BridgeConnectionState.InGroup)));
            foreach (BridgeConnection other in connections.Values.OrderBy(c => c.Order).ToList())
            {
                if (other != connection && other.UserId == connection.UserId && other.PeerId.Id != connection.PeerId.Id)
                {
                    outgoing.AddRange(Pair(connection, other));
                }
            }
            return outgoing;
        }

        private static FSharpSet<Guid> StandsFor(BridgeConnection connection)
        {
            return SetModule.OfSeq(new[] { connection.UserId, connection.DeviceId });
        }

        private static List<Tuple<string, ClientBridgeMsg>> Pair(BridgeConnection a, BridgeConnection b)
        {
            a.Known.Add(b.ConnectionId);
            b.Known.Add(a.ConnectionId);
            BridgeConnection first = string.CompareOrdinal(a.PeerId.Id, b.PeerId.Id) > 0 ? a : b;
            BridgeConnection second = first == a ? b : a;
            return new List<Tuple<string, ClientBridgeMsg>>
            {
                Tuple.Create(first.ConnectionId, ClientBridgeMsg.NewNewPeer(StandsFor(second), second.PeerId)),
                Tuple.Create(second.ConnectionId, ClientBridgeMsg.NewNewPeer(StandsFor(first), first.PeerId))
            };
        }

        private List<Tuple<string, ClientBridgeMsg>> Relay(string connectionId, PeerId target, Func<PeerId, ClientBridgeMsg> make)
        {
            List<Tuple<string, ClientBridgeMsg>> outgoing = new List<Tuple<string, ClientBridgeMsg>>();
            if (!connections.TryGetValue(connectionId, out BridgeConnection sender))
            {
                Console.WriteLine("bridge: " + connectionId + " signals before identifying; dropped");
                return outgoing;
            }
            BridgeConnection receiver = sender.Known
                .Select(id => connections.TryGetValue(id, out BridgeConnection c) ? c : null)
                .FirstOrDefault(c => c != null && c.PeerId.Id == target.Id && c.PeerId.Nonce == target.Nonce);
            if (receiver == null)
            {
                Console.WriteLine("bridge: " + connectionId + " signals to a peer it was not paired with; dropped");
                return outgoing;
            }
            outgoing.Add(Tuple.Create(receiver.ConnectionId, make(sender.PeerId)));
            return outgoing;
        }

        private List<Tuple<string, ClientBridgeMsg>> ConnectToDevice(string connectionId, Guid shareId)
        {
            List<Tuple<string, ClientBridgeMsg>> outgoing = new List<Tuple<string, ClientBridgeMsg>>();
            ShareRecord share = store.FindShare(shareId);
            if (!connections.TryGetValue(connectionId, out BridgeConnection sender) || share == null)
            {
                Console.WriteLine("bridge: " + connectionId + " asks for share " + shareId + ", unknown or not identified; dropped");
                return outgoing;
            }
            if (share.OwnerId != sender.UserId && !Store.MemberPermissions(share, sender.UserId, sender.DeviceId).HasValue)
            {
                Console.WriteLine("bridge: " + connectionId + " is no member of share " + shareId + "; dropped");
                return outgoing;
            }
            BridgeConnection device = connections.Values.Where(c => c.DeviceId == share.DeviceId).OrderByDescending(c => c.Order).FirstOrDefault();
            if (device == null || device.PeerId.Id == sender.PeerId.Id)
            {
                Console.WriteLine("bridge: the device of share " + shareId + " is not online; dropped");
                return outgoing;
            }
            outgoing.AddRange(Pair(sender, device));
            return outgoing;
        }

        /// <summary>PeerDisconnected to every connection that knew this one; it knows none after.</summary>
        private List<Tuple<string, ClientBridgeMsg>> Forget(BridgeConnection connection)
        {
            List<Tuple<string, ClientBridgeMsg>> outgoing = new List<Tuple<string, ClientBridgeMsg>>();
            foreach (string id in connection.Known)
            {
                if (connections.TryGetValue(id, out BridgeConnection other))
                {
                    other.Known.Remove(connection.ConnectionId);
                    outgoing.Add(Tuple.Create(id, ClientBridgeMsg.NewPeerDisconnected(connection.PeerId)));
                }
            }
            connection.Known.Clear();
            return outgoing;
        }

        public List<Tuple<string, ClientBridgeMsg>> Disconnect(string connectionId)
        {
            lock (store.Gate)
            {
                if (!connections.Remove(connectionId, out BridgeConnection connection))
                {
                    return new List<Tuple<string, ClientBridgeMsg>>();
                }
                Console.WriteLine("bridge: " + connectionId + " left");
                return Forget(connection);
            }
        }
    }

    /// <summary>
    /// The hub at /socket/bridge: the client calls "Send" with the JSON of a ServerBridgeMsg, the
    /// server calls "Receive" with the JSON of a ClientBridgeMsg.
    /// </summary>
    internal sealed class BridgeHub : Hub
    {
        private readonly Bridge bridge;

        public BridgeHub(Bridge bridge)
        {
            this.bridge = bridge;
        }

        public async Task Send(string json)
        {
            FSharpResult<ServerBridgeMsg, string> msg = Json.Read<ServerBridgeMsg>(json);
            if (msg.IsError)
            {
                Console.WriteLine("bridge: " + Context.ConnectionId + " sent what does not read: " + msg.ErrorValue);
                return;
            }
            await Deliver(bridge.Receive(Context.ConnectionId, msg.ResultValue));
        }

        public override async Task OnDisconnectedAsync(Exception exception)
        {
            await Deliver(bridge.Disconnect(Context.ConnectionId));
            await base.OnDisconnectedAsync(exception);
        }

        private async Task Deliver(List<Tuple<string, ClientBridgeMsg>> outgoing)
        {
            foreach (Tuple<string, ClientBridgeMsg> item in outgoing)
            {
                await Clients.Client(item.Item1).SendAsync("Receive", Json.Write(item.Item2));
            }
        }
    }
}
