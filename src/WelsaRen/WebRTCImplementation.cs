/*
 * Wraps a native WebRTC library so peer connections and data channels can be used through the
 * managed WebRTC interfaces. Each native object is created by a native call that receives managed
 * delegates as callbacks. A data channel pins its delegates with GCHandles before registering
 * them, and it unregisters them before freeing the handles. createDataChannel ties the two types
 * together: it numbers the new channel from a static counter, adds it to the connection's list,
 * and marks the connection as CreatedMain when the label is "main". Sends are returned as delayed
 * asyncs, and a channel shares its connection's mailbox processor.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Control;

namespace WelsaRen
{
    public static partial class WebRTCImplementation
    {
        /// <summary>
        /// A single instance shared by every caller of networkObj; nothing in this file reads it
        /// beyond returning it.
        /// </summary>
        private static readonly object networkObjValue = new object();
        /// <summary>
        /// Counts channels created by createDataChannel across all connections; each new channel
        /// receives the incremented value, so the first channel gets 1.
        /// </summary>
        private static int totalDataChannelsValue;
        /// <summary>
        /// Exposed through handles; nothing in this file adds to or reads from it.
        /// </summary>
        private static readonly List<object> handlesValue = new List<object>();

        public static object networkObj
        {
            get { return networkObjValue; }
        }

        public static int totalDataChannels
        {
            get { return totalDataChannelsValue; }
            set { totalDataChannelsValue = value; }
        }

        public static List<object> handles
        {
            get { return handlesValue; }
        }

        /// <summary>
        /// Returns an async that runs computation at most once, on the first run of the returned
        /// async; every later run awaits the same task. The outcome is shared by every awaiter: if
        /// computation fails or is cancelled, each awaiter sees that same exception or
        /// cancellation. Each call to cache has its own state and task, so two cache calls on one
        /// computation run it twice.
        /// </summary>
        public static FSharpAsync<a> cache<a>(FSharpAsync<a> computation)
        {
            var tcs = new TaskCompletionSource<a>();
            var state = 0;
            return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(
                FSharpFunc<Unit, FSharpAsync<a>>.FromConverter(unitVar =>
                {
                    // Moving state from 0 to 1 atomically means that when several runs start
                    // together, only the one that wins the exchange starts computation.
                    if (Interlocked.CompareExchange(ref state, 1, 0) == 0)
                    {
                        // The null last argument passes no cancellation token, so the default one
                        // applies; the three continuations settle tcs exactly once.
                        FSharpAsync.StartWithContinuations(
                            computation,
                            FSharpFunc<a, Unit>.FromConverter(result => { tcs.SetResult(result); return null; }),
                            FSharpFunc<Exception, Unit>.FromConverter(error => { tcs.SetException(error); return null; }),
                            FSharpFunc<OperationCanceledException, Unit>.FromConverter(cancelled => { tcs.SetCanceled(); return null; }),
                            null);
                    }
                    // The first run awaits the task too, so it gets its result the same way as
                    // every later run.
                    return FSharpAsync.AwaitTask(tcs.Task);
                }));
        }

        /// <summary>
        /// The order matters: native callbacks are unregistered first, so the native side no longer
        /// calls into the delegates by the time their handles are freed below.
        /// </summary>
        internal static unsafe void destroy(NDRTCDataChannel dc)
        {
            WebRTCNative.unRegisterDCCallbacks(dc.dcPtr, dc.cbPtr);
            dc.pc.DeleteDC(dc);
            // These keep the delegates reachable up to this point, after the unregister call, even
            // if the channel object itself is otherwise unreferenced.
            GC.KeepAlive(dc.onStateChange);
            GC.KeepAlive(dc.onMessage);
            GC.KeepAlive(dc.onBufferedAmountChange);
            dc.onStateChangeHandle.Free();
            dc.onMessageHandle.Free();
            dc.onBufferedAmountChangeHandle.Free();
            Console.Out.WriteLine("Destroyed");
        }

        /// <summary>
        /// Returns null when the native call returns null, and in that case neither counter changes
        /// and nothing is added to pc.dcs.
        /// </summary>
        internal static unsafe WebRTC.RTCDataChannelBase createDataChannel(NDRTCPeerConnection pc, string label, bool ordered)
        {
            void* dcPtr = WebRTCNative.createDataChannel(pc.pco, label, ordered);
            if (dcPtr != null)
            {
                // The counter goes up before the channel is built, so ids start at 1; for example,
                // the third channel created overall gets 3.
                totalDataChannels = totalDataChannels + 1;
                var dc = new NDRTCDataChannel(pc, dcPtr, totalDataChannels, pc.processor);
                // This is a per-connection count, separate from the static total; it is only
                // increased here.
                pc.totalDC = pc.totalDC + 1;
                // Label is read back from the native channel, not taken from the label argument;
                // string.Equals returns false for a null label.
                if (string.Equals(dc.Label, "main"))
                {
                    pc.main = MainCreator.CreatedMain;
                }
                pc.dcs.Add(dc);
                return dc;
            }
            return null;
        }

        /// <summary>
        /// A three-case tag type with one shared instance per case: NoMain (0), CreatedMain (1) and
        /// ReceivedMain (2). Comparison and equality use only the tag.
        /// </summary>
        [Serializable]
        public sealed class MainCreator : IEquatable<MainCreator>, System.Collections.IStructuralEquatable, IComparable<MainCreator>, IComparable, System.Collections.IStructuralComparable
        {
            internal readonly int _tag;

            /// <summary>
            /// The properties below return these instances, so reference comparison also works for
            /// values obtained through them.
            /// </summary>
            internal static readonly WebRTCImplementation.MainCreator _unique_NoMain = new WebRTCImplementation.MainCreator(0);
            internal static readonly WebRTCImplementation.MainCreator _unique_CreatedMain = new WebRTCImplementation.MainCreator(1);
            internal static readonly WebRTCImplementation.MainCreator _unique_ReceivedMain = new WebRTCImplementation.MainCreator(2);

            internal MainCreator(int tag)
            {
                this._tag = tag;
            }

            public static WebRTCImplementation.MainCreator NoMain
            {
                get { return _unique_NoMain; }
            }

            public bool IsNoMain
            {
                get { return this.Tag == 0; }
            }

            public static WebRTCImplementation.MainCreator CreatedMain
            {
                get { return _unique_CreatedMain; }
            }

            public bool IsCreatedMain
            {
                get { return this.Tag == 1; }
            }

            public static WebRTCImplementation.MainCreator ReceivedMain
            {
                get { return _unique_ReceivedMain; }
            }

            public bool IsReceivedMain
            {
                get { return this.Tag == 2; }
            }

            public int Tag
            {
                get { return _tag; }
            }

            /// <summary>
            /// %+A prints the case as structured text.
            /// </summary>
            public override string ToString()
            {
                return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<WebRTCImplementation.MainCreator, string>>(
                    new PrintfFormat<FSharpFunc<WebRTCImplementation.MainCreator, string>, Unit, string, string, WebRTCImplementation.MainCreator>("%+A")).Invoke(this);
            }

            public int CompareTo(WebRTCImplementation.MainCreator obj)
            {
                if (obj == null)
                {
                    return 1;
                }
                // The result is the difference between the tags; for example, CreatedMain compared
                // with ReceivedMain gives 1 - 2 = -1. A null argument sorts first, so the result
                // is 1.
                return this._tag == obj._tag ? 0 : this._tag - obj._tag;
            }

            public int CompareTo(object obj)
            {
                // A null argument reaches the null branch and returns 1; an object of another type
                // makes the cast throw InvalidCastException.
                return this.CompareTo((WebRTCImplementation.MainCreator)obj);
            }

            /// <summary>
            /// comp is ignored; the result matches the single-argument CompareTo.
            /// </summary>
            public int CompareTo(object obj, System.Collections.IComparer comp)
            {
                var other = (WebRTCImplementation.MainCreator)obj;
                if (other == null)
                {
                    return 1;
                }
                return this._tag == other._tag ? 0 : this._tag - other._tag;
            }

            /// <summary>
            /// The hash is the tag itself (0, 1 or 2), and comp is ignored.
            /// </summary>
            public int GetHashCode(System.Collections.IEqualityComparer comp)
            {
                return this._tag;
            }

            public sealed override int GetHashCode()
            {
                return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            public bool Equals(object obj, System.Collections.IEqualityComparer comp)
            {
                var other = obj as WebRTCImplementation.MainCreator;
                return other != null && this._tag == other._tag;
            }

            public bool Equals(WebRTCImplementation.MainCreator obj)
            {
                return obj != null && this._tag == obj._tag;
            }

            public sealed override bool Equals(object obj)
            {
                var other = obj as WebRTCImplementation.MainCreator;
                return other != null && this.Equals(other);
            }
        }

        [Serializable]
        public partial class NDRTCDataChannel : WebRTC.RTCDataChannelBase
        {
            internal NDRTCPeerConnection pc;
            /// <summary>
            /// The native channel pointer passed to every native call this class makes.
            /// </summary>
            internal unsafe void* dcPtr;
            /// <summary>
            /// Guards Destroy so the handles are freed at most once.
            /// </summary>
            internal bool destroyed;
            /// <summary>
            /// Guards Close so closeDC is called at most once.
            /// </summary>
            internal bool closed;

            internal WebRTCImplementation.WebRTCNative.dc_on_state_change onStateChange;

            internal ulong currentLeft;
            internal bool canCallBufferLow;
            internal ulong sendCount;
            internal ulong receivedCount;
            internal ulong bufferLowCalledCount;

            internal FSharpEvent<ulong> bufferChangedEvent;

            internal WebRTCImplementation.WebRTCNative.dc_on_message onMessage;
            internal WebRTCImplementation.WebRTCNative.dc_on_ba_change onBufferedAmountChange;

            /// <summary>
            /// Each handle keeps one delegate from being collected while native code holds a
            /// pointer to it; destroy frees all three.
            /// </summary>
            internal GCHandle onStateChangeHandle;
            internal GCHandle onMessageHandle;
            internal GCHandle onBufferedAmountChangeHandle;

            /// <summary>
            /// A token returned by registerDCCallbacks; destroy needs it to unregister.
            /// </summary>
            internal unsafe void* cbPtr;

            /// <summary>
            /// Wraps a native channel of pc and registers its callbacks; events the native side
            /// held until then arrive afterwards. id is not used.
            /// </summary>
            public unsafe NDRTCDataChannel(NDRTCPeerConnection pc, void* dcPtr, int id, FSharpMailboxProcessor<Tuple<FSharpAsyncReplyChannel<FSharpChoice<Microsoft.FSharp.Core.Unit, System.Exception>>, FSharpAsync<Microsoft.FSharp.Core.Unit>>> processor)
                : base(processor)
            {
                // The callback objects get this box before the constructor finishes, and the box
                // is filled just before registration.
                FSharpRef<NDRTCDataChannel> @this = new FSharpRef<NDRTCDataChannel>(null);
                this.pc = pc;
                this.dcPtr = dcPtr;
                destroyed = false;
                closed = false;
                onStateChange = new WebRTCImplementation.WebRTCNative.dc_on_state_change(new WebRTCImplementation.NativeChannelStateChanged { @this = @this }.Invoke);
                bufferChangedEvent = new FSharpEvent<ulong>();
                onMessage = new WebRTCImplementation.WebRTCNative.dc_on_message(new WebRTCImplementation.NativeChannelMessage { @this = this, this0 = @this }.Invoke);
                onBufferedAmountChange = new WebRTCImplementation.WebRTCNative.dc_on_ba_change(new WebRTCImplementation.NativeBufferedAmountChanged { @this = this }.Invoke);
                // The handles are allocated before registerDCCallbacks, so no callback can fire on
                // a delegate that is not pinned.
                onStateChangeHandle = GCHandle.Alloc(onStateChange);
                onMessageHandle = GCHandle.Alloc(onMessage);
                onBufferedAmountChangeHandle = GCHandle.Alloc(onBufferedAmountChange);
                // This must come before registration; a callback run during or right after
                // registerDCCallbacks then finds the channel in the box, not null.
                @this.contents = this;
                cbPtr = WebRTCImplementation.WebRTCNative.registerDCCallbacks(dcPtr, onStateChange, onMessage, onBufferedAmountChange);
            }

            /// <summary>
            /// Unregisters the native callbacks and frees their handles, once.
            /// </summary>
            public override void Destroy()
            {
                // Calling it a second time does nothing; Close also reaches this method, so a
                // Destroy after Close is skipped.
                if (!destroyed)
                {
                    destroyed = true;
                    WebRTCImplementation.destroy(this);
                }
            }

            public void Delete<a>(a pcPtr)
            {
            }

            /// <summary>
            /// Delay means nothing is sent when this method returns; each run of the returned async
            /// calls sendStringWithKeepGoing again with the same message.
            /// </summary>
            public override FSharpAsync<Microsoft.FSharp.Core.Unit> SendAsync(string message)
            {
                return Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(
                    new WebRTCImplementation.SendTextAsync(this, message));
            }

            /// <summary>
            /// As with text, the bytes are not sent until the async is run, and each run sends them
            /// again.
            /// </summary>
            public override FSharpAsync<Microsoft.FSharp.Core.Unit> SendAsync(ReadOnlyMemory<byte> bMessage)
            {
                return Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(
                    new WebRTCImplementation.SendBytesAsync(this, bMessage));
            }

            public override unsafe void Close()
            {
                if (!closed)
                {
                    // The flag is set before the native close, so a re-entrant Close returns at
                    // once.
                    closed = true;
                    WebRTCImplementation.WebRTCNative.closeDC(dcPtr);
                    Destroy();
                }
            }

            public override unsafe WebRTC.RTCDataChannelState ReadyState
            {
                get
                {
                    // The native codes 0 to 3 map in order to Connecting, Open, Closing and
                    // Closed.
                    switch (WebRTCImplementation.WebRTCNative.getDCReadyState(dcPtr))
                    {
                        case 0:
                            return WebRTC.RTCDataChannelState.Connecting;
                        case 1:
                            return WebRTC.RTCDataChannelState.Open;
                        case 2:
                            return WebRTC.RTCDataChannelState.Closing;
                        case 3:
                            return WebRTC.RTCDataChannelState.Closed;
                        default:
                            // Any code outside 0 to 3 is reported as Closed.
                            return WebRTC.RTCDataChannelState.Closed;
                    }
                }
            }

            public override unsafe string Label
            {
                // A new string is marshalled from the native ANSI label on every access.
                get { return Marshal.PtrToStringAnsi(WebRTCImplementation.WebRTCNative.getDCLabel(dcPtr)); }
            }
        }

        /// <summary>
        /// Sends text once the native buffer has room.
        /// </summary>
        [Serializable]
        internal sealed class SendTextAsync : FSharpFunc<Microsoft.FSharp.Core.Unit, FSharpAsync<Microsoft.FSharp.Core.Unit>>
        {
            public NDRTCDataChannel @this;
            public string message;

            internal SendTextAsync(NDRTCDataChannel @this, string message)
            {
                this.@this = @this;
                this.message = message;
            }

            /// <summary>
            /// Called on each run of the delayed async, so a re-run sends the message again.
            /// </summary>
            public override FSharpAsync<Microsoft.FSharp.Core.Unit> Invoke(Microsoft.FSharp.Core.Unit unitVar)
            {
                return this.@this.sendStringWithKeepGoing(message);
            }
        }

        /// <summary>
        /// Sends bytes once at most one chunk is pending.
        /// </summary>
        [Serializable]
        internal sealed class SendBytesAsync : FSharpFunc<Microsoft.FSharp.Core.Unit, FSharpAsync<Microsoft.FSharp.Core.Unit>>
        {
            public NDRTCDataChannel @this;
            public ReadOnlyMemory<byte> bMessage;

            internal SendBytesAsync(NDRTCDataChannel @this, ReadOnlyMemory<byte> bMessage)
            {
                this.@this = @this;
                this.bMessage = bMessage;
            }

            public override FSharpAsync<Microsoft.FSharp.Core.Unit> Invoke(Microsoft.FSharp.Core.Unit unitVar)
            {
                return this.@this.sendBytes(bMessage);
            }
        }

        [Serializable]
        public partial class NDRTCPeerConnection : WebRTC.IRTCPeerConnection
        {
            /// <summary>
            /// The number of channels created on this connection by createDataChannel; it is never
            /// decreased here.
            /// </summary>
            internal int totalDC;

            /// <summary>
            /// Channels are added by createDataChannel and removed through DeleteDC when destroyed.
            /// </summary>
            internal List<WebRTCImplementation.NDRTCDataChannel> dcs;

            internal FSharpMailboxProcessor<Tuple<FSharpAsyncReplyChannel<FSharpChoice<Microsoft.FSharp.Core.Unit, System.Exception>>, FSharpAsync<Microsoft.FSharp.Core.Unit>>> processor;

            /// <summary>
            /// Kept in fields so the delegates given to createPeerConnection stay reachable as long
            /// as this connection is; no GCHandles are taken for them.
            /// </summary>
            internal WebRTCImplementation.WebRTCNative.on_ice_candidate onIceCandidate;
            internal WebRTCImplementation.WebRTCNative.on_connection_state_change onConnectionState;
            internal WebRTCImplementation.WebRTCNative.on_datachannel onDatachannel;

            internal unsafe void* pco;

            /// <summary>
            /// Stays NoMain until a channel labelled "main" is created, which sets it to
            /// CreatedMain.
            /// </summary>
            internal WebRTCImplementation.MainCreator mainValue;

            internal FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit> connectionStateHandler;

            internal FSharpFunc<WebRTC.RTCDataChannelBase, Microsoft.FSharp.Core.Unit> dataChannelHandler;

            internal FSharpFunc<WebRTC.RTCPeerConnectionIceEvent, Microsoft.FSharp.Core.Unit> iceCandidateHandler;

            /// <summary>
            /// Built with cache, so it runs its computation at most once however many times it is
            /// awaited.
            /// </summary>
            internal FSharpAsync<Microsoft.FSharp.Core.Unit> iceGathered;

            /// <summary>
            /// Set to 1 with a volatile write as the last step of the constructor.
            /// </summary>
            internal int initState;

            /// <summary>
            /// A native peer connection; its callbacks reach the handlers set on the interface,
            /// and its operations run one at a time on processor.
            /// </summary>
            public unsafe NDRTCPeerConnection()
            {
                FSharpRef<NDRTCPeerConnection> @this = new FSharpRef<NDRTCPeerConnection>(null);
                totalDC = 0;
                dcs = new List<WebRTCImplementation.NDRTCDataChannel>();
                // The processor starts right away, and channels of this connection are given the
                // same instance.
                processor = FSharpMailboxProcessor<Tuple<FSharpAsyncReplyChannel<FSharpChoice<Microsoft.FSharp.Core.Unit, System.Exception>>, FSharpAsync<Microsoft.FSharp.Core.Unit>>>.Start(WebRTCImplementation.AgentBody.Instance, null);
                onIceCandidate = new WebRTCImplementation.WebRTCNative.on_ice_candidate(new WebRTCImplementation.IceCandidateCallback { selfRef = @this }.Invoke);
                onConnectionState = new WebRTCImplementation.WebRTCNative.on_connection_state_change(new WebRTCImplementation.ConnectionStateChangeCallback { selfRef = @this }.Invoke);
                onDatachannel = new WebRTCImplementation.WebRTCNative.on_datachannel(new WebRTCImplementation.DataChannelCallback { connection = this, selfRef = @this }.Invoke);
                // Only the first configured STUN server is used, with "stun:" prefixed to it.
                pco = WebRTCImplementation.WebRTCNative.createPeerConnection("stun:" + Config.stunServers[0], onIceCandidate, onConnectionState, onDatachannel);
                mainValue = WebRTCImplementation.MainCreator.NoMain;
                // These defaults do nothing with the callback data until a caller replaces them.
                connectionStateHandler = WebRTCImplementation.UnitIdentity.Instance;
                dataChannelHandler = WebRTCImplementation.IgnoreDataChannel.Instance;
                iceCandidateHandler = WebRTCImplementation.IgnoreIceEvent.Instance;
                iceGathered = WebRTCImplementation.cache(ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(WebRTCImplementation.EmptyAsync.Instance));
                // The box is filled only after createPeerConnection, so any native callback that
                // fires during that call sees an empty box.
                @this.contents = this;
                // The volatile write publishes 1 after every field above is set, so a thread that
                // reads 1 through a volatile read also sees those fields.
                Volatile.Write(ref initState, 1);
            }

            public WebRTCImplementation.MainCreator main
            {
                get { return mainValue; }
                set { mainValue = value; }
            }

            /// <summary>
            /// List.Remove removes the first matching entry and does nothing if dc is not in the
            /// list.
            /// </summary>
            public void DeleteDC(WebRTCImplementation.NDRTCDataChannel dc)
            {
                dcs.Remove(dc);
            }
        }
    }
}
