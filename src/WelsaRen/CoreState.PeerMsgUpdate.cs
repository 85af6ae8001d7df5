/*
 * Handles messages from peers and a few related core tasks in an update style: each update returns
 * the model together with a list of commands, and each command is a function that takes a dispatch
 * function for CoreMsg. peerMsgUpdate branches on the message's union tag. Requests become a
 * PeerInvoke command, error replies resolve and remove a pending callback in ddi, and aux messages
 * go to peerAuxMessageUpdate. Tags 1 to 3 are ignored, and the rest go to dedicated update
 * functions. The login and registration helpers only build delayed async workflows. The remaining
 * helpers make random test payloads, compare buffers, run a file test under a timeout and pair aux
 * channels into virtual managers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Reflection;
using Shared;
using static Shared.Client;
using static WelsaRen.WebRTC;

namespace WelsaRen
{
    public static partial class CoreState
    {
        /// <summary>
        /// Within this method, only the error-reply branch builds a new model; every other branch
        /// returns the incoming model as given or hands it to another update function.
        /// </summary>
        public static Tuple<CoreTypes.CoreModel, FSharpList<FSharpFunc<FSharpFunc<CoreTypes.CoreMsg, Unit>, Unit>>> peerMsgUpdate(PeerId peerId, PeerMsg msg, CoreTypes.CoreModel model)
        {
            switch(msg.Tag)
            {
                // Tags 1, 2 and 3 are accepted but change nothing and produce no commands.
                case 1:
                    return Tuple.Create<CoreTypes.CoreModel, FSharpList<FSharpFunc<FSharpFunc<CoreTypes.CoreMsg, Unit>, Unit>>>(model, FSharpList<FSharpFunc<FSharpFunc<CoreTypes.CoreMsg, Unit>, Unit>>.Empty);

                case 2:
                    return Tuple.Create<CoreTypes.CoreModel, FSharpList<FSharpFunc<FSharpFunc<CoreTypes.CoreMsg, Unit>, Unit>>>(model, FSharpList<FSharpFunc<FSharpFunc<CoreTypes.CoreMsg, Unit>, Unit>>.Empty);

                case 3:
                    return Tuple.Create<CoreTypes.CoreModel, FSharpList<FSharpFunc<FSharpFunc<CoreTypes.CoreMsg, Unit>, Unit>>>(model, FSharpList<FSharpFunc<FSharpFunc<CoreTypes.CoreMsg, Unit>, Unit>>.Empty);

                case 4:
                    PeerMsg.Request request = (PeerMsg.Request)msg;
                    string requestName = request._requestName;
                    Guid callBackId = request._callBackId;
                    string args = request._args;
                    // The request is served only when the sender is in ddg, its dcb channel is
                    // present and that channel reports Open; if any check fails, control reaches
                    // the empty result below and no reply command is issued.
                    FSharpOption<CoreTypes.Peer> matchValue = model.ddg.TryFind(peerId.Id);
                    if (matchValue != null)
                    {
                        FSharpOption<CoreTypes.Peer> peerOption = matchValue;
                        if (peerOption.Value.dcb != null)
                        {
                            FSharpOption<RTCDataChannelBase> dataChannelOption = peerOption.Value.dcb;
                            if (dataChannelOption.Value.ReadyState.Equals(RTCDataChannelState.Open, LanguagePrimitives.GenericEqualityComparer))
                            {
                                CoreTypes.Peer peer = peerOption.Value;
                                RTCDataChannelBase dataChannel = dataChannelOption.Value;
                                // The target is the IPeerAPI record field that IsMethodNamed picks
                                // for requestName; Array.find throws KeyNotFoundException when no
                                // field matches, so an unknown name escapes this method as an
                                // exception.
                                PropertyInfo property = ArrayModule.Find<PropertyInfo>((FSharpFunc<PropertyInfo, bool>)new CoreState.IsMethodNamed(requestName), FSharpType.GetRecordFields(typeof(CoreTypes.IPeerAPI), (FSharpOption<BindingFlags>)null));
                                // The call is deferred into a single PeerInvoke command carrying
                                // the callback id, the raw args string, the peer, the open channel
                                // and the chosen field, so it runs when the command is executed,
                                // not during the update.
                                return Tuple.Create(model, FSharpList<FSharpFunc<FSharpFunc<CoreTypes.CoreMsg, Unit>, Unit>>.Cons((FSharpFunc<FSharpFunc<CoreTypes.CoreMsg, Unit>, Unit>)new CoreState.PeerInvoke(model, callBackId, args, peer, dataChannel, property), FSharpList<FSharpFunc<FSharpFunc<CoreTypes.CoreMsg, Unit>, Unit>>.Empty));
                            }
                        }
                    }

                    return Tuple.Create<CoreTypes.CoreModel, FSharpList<FSharpFunc<FSharpFunc<CoreTypes.CoreMsg, Unit>, Unit>>>(model, FSharpList<FSharpFunc<FSharpFunc<CoreTypes.CoreMsg, Unit>, Unit>>.Empty);

                case 5:
                    // null is the F# unit value, passed to the unit parameter.
                    return peerResponseUpdate(msg, model, null);

                case 6:
                    PeerMsg.ResponseError responseError = (PeerMsg.ResponseError)msg;
                    // requestName is reused here to hold the error text sent by the peer.
                    requestName = responseError._error;
                    callBackId = responseError._callBackId;
                    // ddi maps callback ids to a tuple whose third item is the error handler; an
                    // id that is unknown or already handled is ignored.
                    FSharpOption<Tuple<Type, FSharpFunc<object, Unit>, FSharpFunc<Exception, Unit>>> matchValue_3 = model.ddi.TryFind(callBackId);

                    if (matchValue_3 == null)
                    {
                        return Tuple.Create<CoreTypes.CoreModel, FSharpList<FSharpFunc<FSharpFunc<CoreTypes.CoreMsg, Unit>, Unit>>>(model, FSharpList<FSharpFunc<FSharpFunc<CoreTypes.CoreMsg, Unit>, Unit>>.Empty);
                    }

                    FSharpOption<Tuple<Type, FSharpFunc<object, Unit>, FSharpFunc<Exception, Unit>>> cb_4 = matchValue_3;
                    cb_4.Value.Item3.Invoke(new Exception(requestName));
                    // Removing the id after calling the error handler means a duplicate error or
                    // late response for the same id later finds nothing and is dropped. The model
                    // is rebuilt field by field because only ddi changes.
                    return Tuple.Create<CoreTypes.CoreModel, FSharpList<FSharpFunc<FSharpFunc<CoreTypes.CoreMsg, Unit>, Unit>>>(new CoreTypes.CoreModel(model.ddf, model.ddg, model.ddh, model.ddi.Remove(callBackId), model.ddj, model.ddk, model.ddl, model.ddm, model.ddn, model.ddo, model.ddp, model.ddq, model.ddr, model.dds, model.ddt, model.ddu, model.ddv, model.ddw), FSharpList<FSharpFunc<FSharpFunc<CoreTypes.CoreMsg, Unit>, Unit>>.Empty);

                case 7:
                    PeerMsg.AuxMessage auxMsg = (PeerMsg.AuxMessage)msg;
                    AuxMessage message = auxMsg.item2;
                    int auxId = auxMsg._auxId;
                    // An aux message from a peer not in ddg is dropped without any reply.
                    matchValue = model.ddg.TryFind(peerId.Id);
                    if (matchValue == null)
                    {
                        return Tuple.Create<CoreTypes.CoreModel, FSharpList<FSharpFunc<FSharpFunc<CoreTypes.CoreMsg, Unit>, Unit>>>(model, FSharpList<FSharpFunc<FSharpFunc<CoreTypes.CoreMsg, Unit>, Unit>>.Empty);
                    }

                    CoreTypes.Peer peer_2 = matchValue.Value;
                    // auxId is only checked against the upper bound; a negative index from the
                    // peer is not caught here and will fault on access inside peerAuxMessageUpdate.
                    if (peer_2.dce.Length > auxId)
                    {
                        return peerAuxMessageUpdate(peerId, model, message, auxId, peer_2, null);
                    }

                    // Example: with four entries in dce, auxId 4 lands here. The miss is printed,
                    // and the original message is handed to an AnswerPeerInvoke command instead of
                    // being applied.
                    PrintfFormat<Unit, TextWriter, Unit, Unit, Unit> format_2 = new PrintfFormat<Unit, TextWriter, Unit, Unit, Unit>("Aux index not available");
                    PrintfModule.PrintFormatLineToTextWriter<Unit>(Console.Out, format_2);
                    return Tuple.Create<CoreTypes.CoreModel, FSharpList<FSharpFunc<FSharpFunc<CoreTypes.CoreMsg, Unit>, Unit>>>(model, FSharpList<FSharpFunc<FSharpFunc<CoreTypes.CoreMsg, Unit>, Unit>>.Cons((FSharpFunc<FSharpFunc<CoreTypes.CoreMsg, Unit>, Unit>)new CoreState.AnswerPeerInvoke(peerId, msg), FSharpList<FSharpFunc<FSharpFunc<CoreTypes.CoreMsg, Unit>, Unit>>.Empty));
            }

            // Tags with no case of their own, including 0, fall through to peerHelloUpdate.
            return peerHelloUpdate(peerId, msg, model, null);
        }

        /// <summary>
        /// The event is logged and the text printed as soon as reportError is called. The returned
        /// async does nothing, which lets it fill a place that expects an async unit result.
        /// </summary>
        internal static FSharpAsync<Unit> reportError(Exception e)
        {
            logEvent.Invoke(EventType.NewError(e.Message, e.StackTrace));
            FSharpFunc<string, FSharpFunc<string, Unit>> arg00 = PrintfModule.PrintFormatLineToTextWriter<FSharpFunc<string, FSharpFunc<string, Unit>>>(Console.Out, new PrintfFormat<FSharpFunc<string, FSharpFunc<string, Unit>>, TextWriter, Unit, Unit, Tuple<string, string>>("Error: %s\n %s"));
            FSharpFunc<string, string>.InvokeFast<Unit>(arg00, e.Message, e.StackTrace);
            return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
        }

        public static Tuple<CoreTypes.CoreModel, FSharpList<FSharpFunc<FSharpFunc<a, Unit>, Unit>>> peerDataChannelMsgUpdate<a>(PeerId peerId, RTCDataChannelBase dataChannel, CoreTypes.PeerDataChannelMsg msg, CoreTypes.CoreModel model)
        {
            CoreTypes.TransferRequest request = msg.item;

            // Delay keeps the transfer from starting until StartImmediate. StartImmediate runs it
            // on the calling thread up to its first asynchronous wait and passes no cancellation
            // token. The update itself returns the model unchanged and no commands.
            FSharpAsync<Unit> asyncWorkflow = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>((FSharpFunc<Unit, FSharpAsync<Unit>>)new CoreState.TransferWorkflow(peerId, dataChannel, model, request));
            FSharpAsync.StartImmediate(asyncWorkflow, FSharpOption<CancellationToken>.None);
            return Tuple.Create<CoreTypes.CoreModel, FSharpList<FSharpFunc<FSharpFunc<a, Unit>, Unit>>>(model, FSharpList<FSharpFunc<FSharpFunc<a, Unit>, Unit>>.Empty);
        }

        internal static FSharpAsync<DeviceRegistration> generateDevice(CoreTypes.CoreModel model)
        {
            // Delay defers the RegistrationWorkflow body, so each start of the returned async runs
            // it afresh against the model captured here.
            return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<DeviceRegistration>((FSharpFunc<Unit, FSharpAsync<DeviceRegistration>>)new CoreState.RegistrationWorkflow(model));
        }

        internal static FSharpAsync<CoreTypes.CoreMsg> handleLoginToken(TokenResult token, CoreTypes.CoreModel model, FSharpFunc<string, Unit> onSuccess, FSharpFunc<Unit, Unit> onFail)
        {
            // The login body is deferred the same way: nothing touches token, model or the
            // callbacks until the async is started.
            return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<CoreTypes.CoreMsg>((FSharpFunc<Unit, FSharpAsync<CoreTypes.CoreMsg>>)new CoreState.LoginAsync(token, model, onSuccess, onFail));
        }

        internal static FSharpAsync<CoreTypes.CoreMsg> retryLoginAfterWait(FSharpFunc<string, Unit> onSuccess, FSharpFunc<Unit, Unit> onFail, LoginModel loginModel, Exception error)
        {
            // FSharpAsync.Sleep takes milliseconds, so the retry starts five seconds after the
            // async begins. BindRetryWait chains the sleep to RetryLoginStep, which holds the
            // callbacks and loginModel.
            FSharpAsync<Unit> asyncWorkflow = FSharpAsync.Sleep(5000);
            FSharpFunc<Unit, FSharpAsync<CoreTypes.CoreMsg>> continuation = new CoreState.RetryLoginStep(onSuccess, onFail, loginModel);
            return AsyncPrimitives.MakeAsync<CoreTypes.CoreMsg>((FSharpFunc<AsyncActivation<CoreTypes.CoreMsg>, AsyncReturn>)new CoreState.BindRetryWait(asyncWorkflow, continuation));
        }

        internal static FSharpAsync<CoreTypes.CoreMsg> checkServerAfterLoginError(FSharpFunc<string, Unit> onSuccess, FSharpFunc<Unit, Unit> onFail, LoginModel loginModel, Exception e)
        {
            // Logging and printing happen at the call itself, before the returned async runs.
            logEvent.Invoke(EventType.NewError(e.Message, e.StackTrace));
            FSharpFunc<string, FSharpFunc<string, Unit>> arg00 = PrintfModule.PrintFormatLineToTextWriter<FSharpFunc<string, FSharpFunc<string, Unit>>>(Console.Out, new PrintfFormat<FSharpFunc<string, FSharpFunc<string, Unit>>, TextWriter, Unit, Unit, Tuple<string, string>>("Try Error %s\n %s"));
            FSharpFunc<string, string>.InvokeFast<Unit>(arg00, e.Message, e.StackTrace);
            // failWorkflow is only built here and does nothing until started. It is handed to
            // TryLoginActivation together with the callbacks and loginModel.
            FSharpAsync<CoreTypes.CoreMsg> failWorkflow = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<CoreTypes.CoreMsg>((FSharpFunc<Unit, FSharpAsync<CoreTypes.CoreMsg>>)new CoreState.CheckServerStep(onFail));
            return AsyncPrimitives.MakeAsync<CoreTypes.CoreMsg>((FSharpFunc<AsyncActivation<CoreTypes.CoreMsg>, AsyncReturn>)new CoreState.TryLoginActivation(onSuccess, onFail, loginModel, failWorkflow));
        }

        internal static byte[] randomSmallTestData(Random random, int i)
        {
            // Random.Next(max) yields 0 to max minus one, so lengths run from zero to just under
            // two chunks. For example, with chunkSize 1000 the buffer has 0 to 1999 bytes, so both
            // empty and multi-chunk payloads occur.
            int count = random.Next(2 * (int)Config.chunkSize);
            if (count < 0)
            {
                throw new ArgumentException(string.Format("{0}\n{1} = {2}", LanguagePrimitives.ErrorStrings.InputMustBeNonNegativeString, "count", count), "count");
            }

            byte[] data = new byte[count];

            for (int index = 0; index < data.Length; index = index + 1)
            {
                // The cast keeps only the low eight bits of the non-negative random int.
                data[index] = (byte)random.Next();
            }

            return data;
        }

        internal static bool bytesEqual(Memory<byte> mem1, Memory<byte> mem2)
        {
            // Buffers of different lengths return false without printing anything.
            if (mem1.Length == mem2.Length)
            {
                bool equal = true;
                Span<byte> span1 = mem1.Span;
                Span<byte> span2 = mem2.Span;
                // Every byte is compared with no early exit, and the mismatch message is printed
                // at most once. Example: [1,2,3] against [1,9,3] clears equal at index 1, keeps
                // scanning, prints once and returns false.
                for (int i = 0; i <= mem1.Length - 1; i++)
                {
                    byte b1 = span1[i];
                    byte b2 = span2[i];
                    if (b1 != b2)
                    {
                        equal = false;
                    }
                }

                if (!equal)
                {
                    PrintfModule.PrintFormatLineToTextWriter<Unit>(Console.Out, new PrintfFormat<Unit, TextWriter, Unit, Unit, Unit>("Memory not the same"));
                }

                return equal;
            }
            else
            {
                return false;
            }
        }

        internal static FSharpAsync<CoreTypes.TestPosition> runTestFile(byte[] fileData, string filePath)
        {
            // The ref cell starts at CreatingFile, and the same instance goes to both
            // TimeoutAtCurrent and TestFileWorkflow. The timeout side therefore reads whatever
            // position has been written into it by the time it looks.
            FSharpRef<CoreTypes.TestPosition> position = new FSharpRef<CoreTypes.TestPosition>(CoreTypes.TestPosition.CreatingFile);

            return Config.timeoutAsync<CoreTypes.TestPosition>(DEFAULT_TIMEOUT, new CoreState.TimeoutAtCurrent(position), ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<CoreTypes.TestPosition>((FSharpFunc<Unit, FSharpAsync<CoreTypes.TestPosition>>)new CoreState.TestFileWorkflow(fileData, filePath, position)));
        }

        internal static byte[] randomLargeTestData(Random random, int i)
        {
            // Built the same way as randomSmallTestData but up to a thousand chunks long, e.g.
            // below 1,000,000 bytes for chunkSize 1000.
            int count = random.Next(1000 * (int)Config.chunkSize);
            if (count < 0)
            {
                throw new ArgumentException(string.Format("{0}\n{1} = {2}", LanguagePrimitives.ErrorStrings.InputMustBeNonNegativeString, "count", count), "count");
            }

            byte[] data = new byte[count];

            for (int index = 0; index < data.Length; index = index + 1)
            {
                data[index] = (byte)random.Next();
            }

            return data;
        }

        internal static Tuple<CoreTypes.CoreModel, FSharpList<FSharpFunc<FSharpFunc<CoreTypes.CoreMsg, Unit>, Unit>>> addVirtualManagerUpdate(CoreTypes.CoreMsg msg, CoreTypes.CoreModel model, Unit unitVar)
        {
            // The cast throws InvalidCastException if msg is any other case.
            CoreTypes.CoreMsg.AddVirtualManagerToPeer addVirtualManagerToPeer = (CoreTypes.CoreMsg.AddVirtualManagerToPeer)msg;
            string peerId = addVirtualManagerToPeer._peerId;
            int auxStartIndex = addVirtualManagerToPeer._auxStartIndex;
            // Aux channels are used in pairs, so channel auxStartIndex and the next one share
            // manager slot auxStartIndex / 2. For example, start 4 uses channels 4 and 5 and slot
            // 2.
            int index = auxStartIndex / 2;

            // model.ddg[peerId] throws KeyNotFoundException for an unknown peer. A slot that
            // already holds a manager is left as is, so a repeated message for the same pair
            // creates nothing new.
            if (model.ddg[peerId].dcf[index] == null)
            {
                CoreTypes.Peer peer = model.ddg[peerId];
                int localIndex;
                int remoteIndex;
                // Both sides compare the same two ids in F# generic order, which is ordinal for
                // strings, so they reach opposite results. With channels 4 and 5, one side gets
                // local 4 and remote 5, and the other gets local 5 and remote 4.
                if (LanguagePrimitives.HashCompare.GenericLessThanIntrinsic<string>(model.ddf.PublicStr, peer.dbx.Id))
                {
                    localIndex = auxStartIndex;
                    remoteIndex = auxStartIndex + 1;
                }
                else
                {
                    localIndex = auxStartIndex + 1;
                    remoteIndex = auxStartIndex;
                }

                // dbv.Value is read on both channels, so both must already hold a value when this
                // message arrives.
                VirtualDataChannelManager virtualDataChannelManager = new VirtualDataChannelManager(model.ddg[peerId].dce[localIndex].dbv.Value, model.ddg[peerId].dce[remoteIndex].dbv.Value);
                virtualDataChannelManager.OnDataChannel = new CoreState.VirtualDataChannelReceived(peer);
                // The manager is written into the dcf array in place. The returned model is the
                // same instance that came in, so the new manager is visible through it.
                model.ddg[peerId].dcf[index] = FSharpOption<VirtualDataChannelManager>.Some(virtualDataChannelManager);
                PrintfModule.PrintFormatLineToTextWriter<FSharpFunc<int, Unit>>(Console.Out, new PrintfFormat<FSharpFunc<int, Unit>, TextWriter, Unit, Unit, int>("Virtual DC %i Manager created")).Invoke(index);
                return Tuple.Create<CoreTypes.CoreModel, FSharpList<FSharpFunc<FSharpFunc<CoreTypes.CoreMsg, Unit>, Unit>>>(model, FSharpList<FSharpFunc<FSharpFunc<CoreTypes.CoreMsg, Unit>, Unit>>.Empty);
            }
            else
            {
                return Tuple.Create<CoreTypes.CoreModel, FSharpList<FSharpFunc<FSharpFunc<CoreTypes.CoreMsg, Unit>, Unit>>>(model, FSharpList<FSharpFunc<FSharpFunc<CoreTypes.CoreMsg, Unit>, Unit>>.Empty);
            }
        }
    }
}
