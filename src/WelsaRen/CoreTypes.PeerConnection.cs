namespace WelsaRen
{
    using System;
    using System.Diagnostics;
    using Microsoft.FSharp.Core;

    public static partial class CoreTypes
    {
        /// <summary>
        /// Makes the peer connections of the core. It starts as PeerConnectionFactory.Instance
        /// (managed, SIPSorcery); CoreState.init puts createNativePeerConnection here when the
        /// setting UseNative is empty or "True".
        /// </summary>
        public static FSharpFunc<Unit, WebRTC.IRTCPeerConnection> createPeerConnection { get; set; } = PeerConnectionFactory.Instance;

        /// <summary>
        /// Makes a native peer connection (the WebRTC library through DllImport).
        /// </summary>
        public static FSharpFunc<Unit, WebRTC.IRTCPeerConnection> createNativePeerConnection => NativePeerConnectionFactory.Instance;

        /// <summary>
        /// A function object from unit to a peer connection. Each Invoke builds a new
        /// NDRTCPeerConnection.
        /// </summary>
        [Serializable]
        internal sealed class NativePeerConnectionFactory : FSharpFunc<Unit, WebRTC.IRTCPeerConnection>
        {
            [DebuggerNonUserCode]
            internal NativePeerConnectionFactory() { }

            public override WebRTC.IRTCPeerConnection Invoke(Unit unitVar0)
            {
                return new WebRTCImplementation.NDRTCPeerConnection();
            }

            internal static readonly CoreTypes.NativePeerConnectionFactory Instance = new CoreTypes.NativePeerConnectionFactory();
        }
    }
}
