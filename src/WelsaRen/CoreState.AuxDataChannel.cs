/*
 * Builds the async pipeline that negotiates an auxiliary data channel with a peer, with every step
 * written as an F# closure class. AfterIceGathered logs the aux index and creates an offer.
 * OfferCreated sets that offer as the connection's local description. AfterLocalDescriptionSet
 * then sends the offer to the peer, attaches the channel's handlers and finishes with
 * Some(dataChannel). Each Bind class pairs an awaited computation with the closure for the next
 * step through AsyncPrimitives.Bind, so a step runs only after the previous one completes, and a
 * failed step skips the rest. The shared context (model, peer, aux index, connection, callbacks,
 * channel) travels from step to step as constructor fields.
 */
using System;
using System.IO;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Shared.RTC;

namespace WelsaRen
{
    using static WelsaRen.CoreTypes;
    using AuxMessage = WebRTC.AuxMessage;
    using IRTCPeerConnection = WebRTC.IRTCPeerConnection;
    using PeerMsg = WebRTC.PeerMsg;
    using RTCDataChannelBase = WebRTC.RTCDataChannelBase;
    using RTCDataChannelState = WebRTC.RTCDataChannelState;

    public static partial class CoreState
    {
        /// <summary>
        /// Builds the body of the binary-message handler, which writes one fixed line to the
        /// console; it holds no state, so the single Instance is reused.
        /// </summary>
        [Serializable]
        internal sealed class AuxBinaryMessageLog : FSharpFunc<Unit, FSharpAsync<Unit>>
        {
            public override FSharpAsync<Unit> Invoke(Unit unitVar)
            {
                PrintfFormat<Unit, TextWriter, Unit, Unit> printfFormat =
                    new PrintfFormat<Unit, TextWriter, Unit, Unit, Unit>("Aux binary Message");
                PrintfModule.PrintFormatLineToTextWriter<Unit>(Console.Out, printfFormat);
                // Zero is an async that completes at once with unit, because the printing has
                // already happened by this point.
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
            }

            internal static readonly AuxBinaryMessageLog Instance = new AuxBinaryMessageLog();
        }

        /// <summary>
        /// Binary-message handler attached to the aux channel, which ignores the payload entirely.
        /// </summary>
        [Serializable]
        internal sealed class AuxBinaryMessageHandler : FSharpFunc<ReadOnlyMemory<byte>, FSharpAsync<Unit>>
        {
            public override FSharpAsync<Unit> Invoke(ReadOnlyMemory<byte> _arg1)
            {
                // Delay defers AuxBinaryMessageLog until the returned async is run, so nothing is
                // printed merely by calling Invoke.
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>(AuxBinaryMessageLog.Instance);
            }

            internal static readonly AuxBinaryMessageHandler Instance = new AuxBinaryMessageHandler();
        }

        /// <summary>
        /// Close handler that writes a fixed "Aux closed" line; it is stateless and shared through
        /// Instance.
        /// </summary>
        [Serializable]
        internal sealed class AuxClosedHandler : FSharpFunc<Unit, Unit>
        {
            public override Unit Invoke(Unit _arg2)
            {
                PrintfFormat<Unit, TextWriter, Unit, Unit> printfFormat =
                    new PrintfFormat<Unit, TextWriter, Unit, Unit, Unit>("Aux closed");
                return PrintfModule.PrintFormatLineToTextWriter<Unit>(Console.Out, printfFormat);
            }

            internal static readonly AuxClosedHandler Instance = new AuxClosedHandler();
        }

        /// <summary>
        /// Error handler that writes a fixed line to the console; the exception itself is neither
        /// printed nor rethrown.
        /// </summary>
        [Serializable]
        internal sealed class AuxErrorHandler : FSharpFunc<Exception, Unit>
        {
            public override Unit Invoke(Exception _arg3)
            {
                PrintfFormat<Unit, TextWriter, Unit, Unit> printfFormat =
                    new PrintfFormat<Unit, TextWriter, Unit, Unit, Unit>("Aux error");
                return PrintfModule.PrintFormatLineToTextWriter<Unit>(Console.Out, printfFormat);
            }

            internal static readonly AuxErrorHandler Instance = new AuxErrorHandler();
        }

        /// <summary>
        /// Final async step, which completes the activation successfully with the captured option
        /// value.
        /// </summary>
        [Serializable]
        internal sealed class ReturnChannelStep : FSharpFunc<AsyncActivation<FSharpOption<RTCDataChannelBase>>, AsyncReturn>
        {
            internal ReturnChannelStep(FSharpOption<RTCDataChannelBase> value)
            {
                this.value = value;
            }

            public override AsyncReturn
                Invoke(AsyncActivation<FSharpOption<RTCDataChannelBase>> ctxt)
            {
                // Success hands the value straight to the continuation held by ctxt, with no
                // further awaiting.
                return AsyncActivation<FSharpOption<RTCDataChannelBase>>.Success(ctxt, this.value);
            }

            public FSharpOption<RTCDataChannelBase> value;
        }

        /// <summary>
        /// Delayed body that wraps the data channel in Some and turns it into an async through
        /// ReturnChannelStep, so the pipeline's result is the channel itself.
        /// </summary>
        [Serializable]
        internal sealed class ReturnChannelDelay : FSharpFunc<Unit, FSharpAsync<FSharpOption<RTCDataChannelBase>>>
        {
            internal ReturnChannelDelay(RTCDataChannelBase dataChannel)
            {
                this.dataChannel = dataChannel;
            }

            public override FSharpAsync<FSharpOption<RTCDataChannelBase>> Invoke(Unit unitVar)
            {
                FSharpOption<RTCDataChannelBase> value =
                    FSharpOption<RTCDataChannelBase>.Some(this.dataChannel);
                return AsyncPrimitives.MakeAsync<FSharpOption<RTCDataChannelBase>>(new ReturnChannelStep(value));
            }

            public RTCDataChannelBase dataChannel;
        }

        /// <summary>
        /// Continuation that ignores its unit input and returns a prebuilt computation; it lets an
        /// already constructed async serve as the second half of a Bind.
        /// </summary>
        [Serializable]
        internal sealed class ReturnChannelContinuation : FSharpFunc<Unit, FSharpAsync<FSharpOption<RTCDataChannelBase>>>
        {
            internal ReturnChannelContinuation(FSharpAsync<FSharpOption<RTCDataChannelBase>> computation2)
            {
                this.computation2 = computation2;
            }

            public override FSharpAsync<FSharpOption<RTCDataChannelBase>>
                Invoke(Unit unitVar0)
            {
                return this.computation2;
            }

            public FSharpAsync<FSharpOption<RTCDataChannelBase>> computation2;
        }

        /// <summary>
        /// Runs computation1 (the open-check step) and then part2, whose result becomes the result
        /// of the whole step.
        /// </summary>
        [Serializable]
        internal sealed class OpenCheckBind : FSharpFunc<AsyncActivation<FSharpOption<RTCDataChannelBase>>, AsyncReturn>
        {
            internal OpenCheckBind(FSharpAsync<Unit> computation1,
                FSharpFunc<Unit, FSharpAsync<FSharpOption<RTCDataChannelBase>>> part2)
            {
                this.computation1 = computation1;
                this.part2 = part2;
            }

            public override AsyncReturn
                Invoke(AsyncActivation<FSharpOption<RTCDataChannelBase>> ctxt)
            {
                // Bind runs computation1 and passes its unit result to part2, while ctxt carries
                // on with the option that part2 produces.
                return AsyncPrimitives.Bind<FSharpOption<RTCDataChannelBase>, Unit>(ctxt,
                    this.computation1, this.part2);
            }

            public FSharpAsync<Unit> computation1;
            public FSharpFunc<Unit, FSharpAsync<FSharpOption<RTCDataChannelBase>>> part2;
        }

        /// <summary>
        /// Last negotiation step, which runs once SetLocalDescription has completed with the offer
        /// captured from OfferCreated.
        /// </summary>
        [Serializable]
        internal sealed class AfterLocalDescriptionSet : FSharpFunc<Unit, FSharpAsync<FSharpOption<RTCDataChannelBase>>>
        {
            internal AfterLocalDescriptionSet(CoreModel model, Peer peer, int auxIndex,
                FSharpFunc<Unit, Unit> onDataChannelOpen, FSharpFunc<string, Unit> onStrMessage,
                RTCDataChannelBase dataChannel, RTCSessionDescription offer)
            {
                this.model = model;
                this.peer = peer;
                this.auxIndex = auxIndex;
                this.onDataChannelOpen = onDataChannelOpen;
                this.onStrMessage = onStrMessage;
                this.dataChannel = dataChannel;
                this.offer = offer;
            }

            public override FSharpAsync<FSharpOption<RTCDataChannelBase>>
                Invoke(Unit _arg14)
            {
                Peer peer = this.peer;
                // Sends the offer to the peer as an aux Description message tagged with auxIndex,
                // through peer.dcb.Value and with model.ddf.Private as the first argument.
                peer.dcb.Value.SendPeerMsg(this.model.ddf.Private,
                    PeerMsg.NewAuxMessage(this.auxIndex,
                        AuxMessage.NewDescription(this.offer)));
                // Handlers are attached only after the offer has gone out; string messages and
                // open go to the caller's callbacks, and binary, close and error go to the logging
                // singletons.
                this.dataChannel.OnBinaryMessage = AuxBinaryMessageHandler.Instance;
                this.dataChannel.OnStringMessage = this.onStrMessage;
                this.dataChannel.OnOpen = this.onDataChannelOpen;
                this.dataChannel.OnClose = AuxClosedHandler.Instance;
                this.dataChannel.OnError = AuxErrorHandler.Instance;
                FSharpAsync<Unit> computation1;
                // Checks the state after OnOpen is assigned, so onDataChannelOpen still runs when
                // the channel reached Open before the handler was attached.
                if (this.dataChannel.ReadyState.Equals(RTCDataChannelState.Open,
                        LanguagePrimitives.GenericEqualityComparer))
                {
                    // Calls the handler through the property it was just given; null is the F#
                    // unit value.
                    this.dataChannel.OnOpen.Invoke(null);
                    // Both branches await the same immediate Zero, so the only difference between
                    // them is the synchronous open call above.
                    computation1 = ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
                }
                else
                {
                    computation1 = ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
                }

                // Prepares the async that will yield Some(dataChannel); with Delay it is built
                // only when the continuation runs.
                FSharpAsync<FSharpOption<RTCDataChannelBase>> computation2 =
                    ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(
                        new ReturnChannelDelay(this.dataChannel));
                FSharpFunc<Unit, FSharpAsync<FSharpOption<RTCDataChannelBase>>> part2 =
                    new ReturnChannelContinuation(computation2);
                // Returns the sequence of the open-check computation followed by the channel
                // result, so a caller awaiting this step gets Some(dataChannel).
                return AsyncPrimitives.MakeAsync<FSharpOption<RTCDataChannelBase>>(
                    new OpenCheckBind(computation1, part2));
            }

            public CoreModel model;
            public Peer peer;
            public int auxIndex;
            public FSharpFunc<Unit, Unit> onDataChannelOpen;
            public FSharpFunc<string, Unit> onStrMessage;
            public RTCDataChannelBase dataChannel;
            public RTCSessionDescription offer;
        }

        /// <summary>
        /// Awaits SetLocalDescription and then hands control to AfterLocalDescriptionSet.
        /// </summary>
        [Serializable]
        internal sealed class SetLocalDescriptionBind : FSharpFunc<AsyncActivation<FSharpOption<RTCDataChannelBase>>, AsyncReturn>
        {
            internal SetLocalDescriptionBind(FSharpAsync<Unit> computation,
                FSharpFunc<Unit, FSharpAsync<FSharpOption<RTCDataChannelBase>>> binder)
            {
                this.computation = computation;
                this.binder = binder;
            }

            public override AsyncReturn
                Invoke(AsyncActivation<FSharpOption<RTCDataChannelBase>> ctxt)
            {
                return AsyncPrimitives.Bind<FSharpOption<RTCDataChannelBase>, Unit>(ctxt,
                    this.computation, this.binder);
            }

            public FSharpAsync<Unit> computation;
            public FSharpFunc<Unit, FSharpAsync<FSharpOption<RTCDataChannelBase>>> binder;
        }

        /// <summary>
        /// Step that receives the offer produced by CreateOffer.
        /// </summary>
        [Serializable]
        internal sealed class OfferCreated : FSharpFunc<RTCSessionDescription, FSharpAsync<FSharpOption<RTCDataChannelBase>>>
        {
            internal OfferCreated(CoreModel model, Peer peer, int auxIndex, IRTCPeerConnection connection,
                FSharpFunc<Unit, Unit> onDataChannelOpen, FSharpFunc<string, Unit> onStrMessage,
                RTCDataChannelBase dataChannel)
            {
                this.model = model;
                this.peer = peer;
                this.auxIndex = auxIndex;
                this.connection = connection;
                this.onDataChannelOpen = onDataChannelOpen;
                this.onStrMessage = onStrMessage;
                this.dataChannel = dataChannel;
            }

            public override FSharpAsync<FSharpOption<RTCDataChannelBase>> Invoke(
                RTCSessionDescription offer)
            {
                // The offer must become the local description before it is sent, so sending
                // happens only in the binder that runs after this completes.
                FSharpAsync<Unit> computation =
                    this.connection.SetLocalDescription(offer);
                // The offer itself is passed on, because AfterLocalDescriptionSet puts it into the
                // peer message.
                FSharpFunc<Unit, FSharpAsync<FSharpOption<RTCDataChannelBase>>> binder =
                    new AfterLocalDescriptionSet(this.model,
                        this.peer, this.auxIndex, this.onDataChannelOpen, this.onStrMessage,
                        this.dataChannel, offer);
                return AsyncPrimitives.MakeAsync<FSharpOption<RTCDataChannelBase>>(
                    new SetLocalDescriptionBind(computation, binder));
            }

            public CoreModel model;
            public Peer peer;
            public int auxIndex;
            public IRTCPeerConnection connection;
            public FSharpFunc<Unit, Unit> onDataChannelOpen;
            public FSharpFunc<string, Unit> onStrMessage;
            public RTCDataChannelBase dataChannel;
        }

        /// <summary>
        /// Awaits CreateOffer and passes the resulting session description to OfferCreated.
        /// </summary>
        [Serializable]
        internal sealed class CreateOfferBind : FSharpFunc<AsyncActivation<FSharpOption<RTCDataChannelBase>>, AsyncReturn>
        {
            internal CreateOfferBind(FSharpAsync<RTCSessionDescription> computation,
                FSharpFunc<RTCSessionDescription, FSharpAsync<FSharpOption<RTCDataChannelBase>>> binder)
            {
                this.computation = computation;
                this.binder = binder;
            }

            public override AsyncReturn
                Invoke(AsyncActivation<FSharpOption<RTCDataChannelBase>> ctxt)
            {
                return AsyncPrimitives
                    .Bind<FSharpOption<RTCDataChannelBase>, RTCSessionDescription>(ctxt,
                        this.computation, this.binder);
            }

            public FSharpAsync<RTCSessionDescription> computation;

            public FSharpFunc<RTCSessionDescription, FSharpAsync<FSharpOption<RTCDataChannelBase>>>
                binder;
        }

        /// <summary>
        /// Step that runs after the awaited ICE-gathering computation; it carries the same context
        /// as AuxDataChannelCreated plus the created channel.
        /// </summary>
        [Serializable]
        internal sealed class
            AfterIceGathered : FSharpFunc<Unit, FSharpAsync<FSharpOption<RTCDataChannelBase>>>
        {
            internal AfterIceGathered(CoreModel model, Peer peer, int auxIndex, IRTCPeerConnection connection,
                FSharpFunc<Unit, Unit> onDataChannelOpen, FSharpFunc<string, Unit> onStrMessage,
                RTCDataChannelBase dataChannel)
            {
                this.model = model;
                this.peer = peer;
                this.auxIndex = auxIndex;
                this.connection = connection;
                this.onDataChannelOpen = onDataChannelOpen;
                this.onStrMessage = onStrMessage;
                this.dataChannel = dataChannel;
            }

            public override FSharpAsync<FSharpOption<RTCDataChannelBase>>
                Invoke(Unit _arg12)
            {
                // Two console lines, both tagged with auxIndex, mark this point: the gathering
                // check has passed and the offer is about to be created.
                PrintfFormat<FSharpFunc<int, Unit>, TextWriter, Unit, Unit> printfFormat =
                    new PrintfFormat<FSharpFunc<int, Unit>, TextWriter, Unit, Unit, int>(
                        "Ice gathered verified: %i");
                PrintfModule.PrintFormatLineToTextWriter<FSharpFunc<int, Unit>>(Console.Out,
                    printfFormat).Invoke(this.auxIndex);
                printfFormat =
                    new PrintfFormat<FSharpFunc<int, Unit>, TextWriter, Unit, Unit, int>(
                        "Creating offer: %i");
                PrintfModule.PrintFormatLineToTextWriter<FSharpFunc<int, Unit>>(Console.Out,
                    printfFormat).Invoke(this.auxIndex);
                // CreateOffer is only described here as an async; it runs when the Bind built
                // below is executed.
                FSharpAsync<RTCSessionDescription> computation =
                    this.connection.CreateOffer();
                // Copies every context field forward, since OfferCreated and the steps after it
                // cannot see this closure's fields.
                FSharpFunc<RTCSessionDescription, FSharpAsync<FSharpOption<RTCDataChannelBase>>> binder
                    =
                    new OfferCreated(this.model,
                        this.peer, this.auxIndex, this.connection, this.onDataChannelOpen,
                        this.onStrMessage, this.dataChannel);
                return AsyncPrimitives.MakeAsync<FSharpOption<RTCDataChannelBase>>(
                    new CreateOfferBind(computation, binder));
            }

            public CoreModel model;
            public Peer peer;
            public int auxIndex;
            public IRTCPeerConnection connection;
            public FSharpFunc<Unit, Unit> onDataChannelOpen;
            public FSharpFunc<string, Unit> onStrMessage;
            public RTCDataChannelBase dataChannel;
        }

        /// <summary>
        /// Awaits a unit computation (the ICE-gathering wait) and then continues with its binder.
        /// </summary>
        [Serializable]
        internal sealed class IceGatheredBind : FSharpFunc<AsyncActivation<FSharpOption<RTCDataChannelBase>>, AsyncReturn>
        {
            internal IceGatheredBind(FSharpAsync<Unit> computation,
                FSharpFunc<Unit, FSharpAsync<FSharpOption<RTCDataChannelBase>>> binder)
            {
                this.computation = computation;
                this.binder = binder;
            }

            public override AsyncReturn
                Invoke(AsyncActivation<FSharpOption<RTCDataChannelBase>> ctxt)
            {
                // If computation fails, Bind sends the exception to ctxt and the binder is never
                // invoked, so no offer is created.
                return AsyncPrimitives.Bind<FSharpOption<RTCDataChannelBase>, Unit>(ctxt,
                    this.computation, this.binder);
            }

            public FSharpAsync<Unit> computation;
            public FSharpFunc<Unit, FSharpAsync<FSharpOption<RTCDataChannelBase>>> binder;
        }

        [Serializable]
        internal sealed partial class AuxDataChannelCreated : FSharpFunc<RTCDataChannelBase, FSharpAsync<FSharpOption<RTCDataChannelBase>>>
        {
            /// <summary>
            /// Captures the context shared by the whole negotiation; as a function from a data
            /// channel to the async result, it receives the created channel separately from these
            /// fields.
            /// </summary>
            internal AuxDataChannelCreated(CoreModel model, Peer peer, int auxIndex, IRTCPeerConnection connection,
                FSharpFunc<Unit, Unit> onDataChannelOpen, FSharpFunc<string, Unit> onStrMessage)
            {
                this.model = model;
                this.peer = peer;
                this.auxIndex = auxIndex;
                this.connection = connection;
                this.onDataChannelOpen = onDataChannelOpen;
                this.onStrMessage = onStrMessage;
            }

            public CoreModel model;
            public Peer peer;
            public int auxIndex;
            public IRTCPeerConnection connection;
            public FSharpFunc<Unit, Unit> onDataChannelOpen;
            public FSharpFunc<string, Unit> onStrMessage;
        }
    }
}
