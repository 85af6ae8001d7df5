/*
 * Declares the async contract for a WebRTC peer connection, written against SIPSorcery
 * data-channel and ICE event types and the shared session-description type. It also defines four
 * string selector constants. Offers, answers and descriptions go through F# asyncs, while events
 * are delivered through settable F# function properties.
 */
namespace WelsaRen
{
    using System;
    using FSharp.Control;
    using Microsoft.FSharp.Control;
    using Microsoft.FSharp.Core;
    using SIPSorcery.Net;

    public static partial class WebRTC {
        
        [CompilationMapping(SourceConstructFlags.ObjectType)]
        public interface IRTCPeerConnection : IDisposable
        {
            FSharpAsync<RTCDataChannelBase> CreateDataChannel(string label, bool ordered);
            FSharpAsync<Unit> SetRemoteDescription(Shared.RTC.RTCSessionDescription remoteDescription);
            FSharpAsync<Unit> SetLocalDescription(Shared.RTC.RTCSessionDescription localDescription);
            FSharpAsync<Shared.RTC.RTCSessionDescription> CreateAnswer();
            FSharpAsync<Shared.RTC.RTCSessionDescription> CreateOffer();
            /// <summary>
            /// In C#, pass FSharpOption&lt;string&gt;.None when no username fragment is given.
            /// </summary>
            FSharpAsync<Unit> AddIceCandidate(string candidate, string sdpMid, int sdpMLineIndex, [OptionalArgument] FSharpOption<string> usernameFragment);

            /// <summary>
            /// Handlers are stored as single settable functions, so assigning one replaces whatever
            /// handler was set before.
            /// </summary>
            FSharpFunc<RTCDataChannelBase, Unit> OnDataChannel { get; set; }
            FSharpFunc<RTCPeerConnectionIceEvent, Unit> OnIceCandidate { get; set; }
            FSharpFunc<Unit, Unit> OnConnectionStateChange { get; set; }

            RTCSignalingState SignalingState { get; }
            /// <summary>
            /// IceGathered is a property returning an async rather than a method, so callers await
            /// the value it holds.
            /// </summary>
            FSharpAsync<Unit> IceGathered { get; }
        }

        /// <summary>
        /// The values are the single-character strings "0" to "3", each one noted against a
        /// VirtaulMessageSelector case, so any comparison must use these exact strings.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.Module)]
        public static class VirtaulMessageSelectorContstants {
            /// <summary>Maps to [VirtaulMessageSelector.Message]</summary>
            public const string Message = "0";

            /// <summary>Maps to [VirtaulMessageSelector.New]</summary>
            public const string New = "1";

            /// <summary>Maps to [VirtaulMessageSelector.Opened]</summary>
            public const string Opened = "2";

            /// <summary>Maps to [VirtaulMessageSelector.Closed]</summary>
            public const string Closed = "3";
        }
    }
}
