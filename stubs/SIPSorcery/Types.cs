// Stand-in for SIPSorcery (namespace SIPSorcery.Net): the enums and small data types the app uses.
// Only names the app's code uses are public, so `using SIPSorcery.Net;` adds no other names.
using System;

namespace SIPSorcery.Net
{
    public enum RTCSdpType { answer = 0, offer = 1 }

    public enum SetDescriptionResultEnum { OK, Error }

    public enum RTCSignalingState { stable, have_local_offer, have_remote_offer, have_local_pranswer, have_remote_pranswer, closed }

    public enum RTCIceGatheringState { @new, gathering, complete }

    public enum RTCPeerConnectionState { closed, failed, disconnected, @new, connecting, connected }

    public enum RTCDataChannelState { connecting, open, closing, closed }

    /// <summary>Payload kinds (the SCTP payload protocol ids of text and binary messages).</summary>
    public enum DataChannelPayloadProtocols { WebRTC_String = 51, WebRTC_Binary = 53 }

    /// <summary>A session description as made by CreateOffer/CreateAnswer.</summary>
    public class SDP
    {
        private readonly string _text;
        internal SDP(string text) { _text = text; }
        public string RawString() => _text;
        public override string ToString() => _text;
    }

    public class RTCSessionDescriptionInit
    {
        public RTCSdpType type { get; set; }
        public string sdp { get; set; }
    }

    /// <summary>ICE servers are of no use on the loopback interface; they are only kept.</summary>
    public class RTCConfiguration
    {
        public System.Collections.Generic.List<RTCIceServer> iceServers { get; set; }
    }

    public class RTCIceServer
    {
        public string urls { get; set; }
    }

    public class RTCDataChannelInit
    {
        /// <summary>Messages always arrive in order here (one TCP stream); the flag is only kept.</summary>
        public bool? ordered { get; set; }
    }

    public class RTCIceCandidateInit
    {
        public string candidate { get; set; }
        public string sdpMid { get; set; }
        public ushort sdpMLineIndex { get; set; }
        public string usernameFragment { get; set; }
    }

    /// <summary>The one host candidate a peer connection announces: its loopback listening port.</summary>
    public class RTCIceCandidate
    {
        internal RTCIceCandidate(string candidate, string sdpMid, ushort sdpMLineIndex)
        {
            this.candidate = candidate;
            this.sdpMid = sdpMid;
            this.sdpMLineIndex = sdpMLineIndex;
        }

        public string candidate { get; }
        public string sdpMid { get; }
        public ushort sdpMLineIndex { get; }
        public override string ToString() => candidate;
    }
}
