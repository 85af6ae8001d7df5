using System;
using System.Buffers;
using System.Collections.Generic;
using System.Diagnostics;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Client = WelsaRen.CoreTypes.ICoreClient<WelsaRen.CoreTypes.CoreModel, WelsaRen.CoreTypes.CoreMsg>;
using EntrySequence = FSharp.Control.IAsyncEnumerable<System.Tuple<string, Shared.EntryMetadata>>;
using SequenceCache = System.Collections.Generic.Dictionary<System.Guid, System.Tuple<int, FSharp.Control.IAsyncEnumerable<System.Tuple<string, Shared.EntryMetadata>>>>;

namespace WelsaRen
{
    // The service's side of the IPC calls a UI process makes: the evaluators messageEvaluator
    // calls, the receive closure of the server loop and the per-stream request handler.
    public static partial class CoreClient
    {
        /// <summary>"Peer:&lt;id&gt;": the named IPeerAPI function of that peer, its result boxed.</summary>
        internal static FSharpAsync<object> evaluatePeerCall(Client coreClient, string propertyName, string funcName, string args)
        {
            return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<object>(new CallPeerFunction(coreClient, propertyName, funcName, args));
        }

        /// <summary>"Storage": Get, Set or Clear on the core's settings storage.</summary>
        internal static FSharpAsync<object> evaluateStorageCall(Client coreClient, string funcName, string args)
        {
            return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<object>(new CallStorageFunction(coreClient, funcName, args));
        }

        /// <summary>
        /// The next page of a listing: the page stIndex of the (cached) entries, as many as the call's
        /// page size asks; the listing's place is kept under the call's id for the next call.
        /// </summary>
        internal static FSharpAsync<object> enumerateEntriesResult(SequenceCache sequenceIds, Guid callBackId, object[] args, int stIndex, EntrySequence cachedResult)
        {
            return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<object>(new FetchNextPage(sequenceIds, callBackId, args, new FSharpRef<int>(stIndex), new FSharpRef<EntrySequence>(cachedResult)));
        }

        /// <summary>"LoginAttempt": the login dispatched to the core, answered with the token or, on failure, null.</summary>
        internal static FSharpFunc<Tuple<FSharpFunc<string, Unit>, FSharpFunc<Exception, Unit>, FSharpFunc<OperationCanceledException, Unit>>, Unit> loginAttemptContinuations(Client coreClient, string args)
        {
            return new RpcContinuations(coreClient, args);
        }

        internal sealed partial class RpcContinuations
        {
            public override Unit Invoke(Tuple<FSharpFunc<string, Unit>, FSharpFunc<Exception, Unit>, FSharpFunc<OperationCanceledException, Unit>> tupledArg)
            {
                FSharpFunc<string, Unit> s = tupledArg.Item1;
                Shared.LoginModel loginModel = decodeArgs<Shared.LoginModel>(args, args);
                coreClient.Dispatch(CoreTypes.CoreMsg.NewLoginAttempt(loginModel, new InvokeWithoutToken(s), new ForwardToken(s)));
                return null;
            }
        }

        /// <summary>Each message received from a UI process goes to receiveBytes.</summary>
        [Serializable]
        internal sealed class ReceiveClientMessage : FSharpFunc<ReadOnlyMemory<byte>, FSharpAsync<Unit>>
        {
            public Client coreClient;
            public FSharpFunc<Guid, IPCHandler> streamHandlerCreator;
            public IPCHandler cHandler;
            public SequenceCache sequenceIds;
            public Dictionary<Guid, IPCHandler> streamIds;

            [DebuggerNonUserCode]
            internal ReceiveClientMessage(Client coreClient, FSharpFunc<Guid, IPCHandler> streamHandlerCreator, IPCHandler cHandler, SequenceCache sequenceIds, Dictionary<Guid, IPCHandler> streamIds)
            {
                this.coreClient = coreClient;
                this.streamHandlerCreator = streamHandlerCreator;
                this.cHandler = cHandler;
                this.sequenceIds = sequenceIds;
                this.streamIds = streamIds;
            }

            public override FSharpAsync<Unit> Invoke(ReadOnlyMemory<byte> msg)
            {
                return receiveBytes(coreClient, streamHandlerCreator, cHandler, sequenceIds, streamIds, msg);
            }
        }

        /// <summary>
        /// A request on a stream the service handed out (FuncSuccessStream), by its first byte:
        /// 2 set length (an Int64 follows), 3 read (an Int32 count follows), 4 close, 5 length,
        /// 6 position, 7 write (the bytes follow), 8 flush. Set length, write and flush are
        /// answered with a 0 byte; length and position with their Int64; a read with a 0 byte, the
        /// Int32 count read and the buffer. A failed request is answered with a 1 byte (abort).
        /// Other first bytes are ignored.
        /// </summary>
        internal static FSharpAsync<Unit> streamChunkReceived(Dictionary<Guid, IPCHandler> streamIds, Streams.IStream stream, Guid streamId, IPCHandler streamHandler, ArrayPool<byte> arrayPool, FSharpRef<bool> opened, ReadOnlyMemory<byte> msg)
        {
            FSharpAsyncBuilder builder = ExtraTopLevelOperators.DefaultAsyncBuilder;
            switch (msg.Span[0])
            {
                case 2:
                    return setStreamLength(stream, streamHandler, msg);
                case 3:
                    return builder.Delay(new ReadRequest(stream, streamHandler, arrayPool, msg));
                case 4:
                    // The loop stops after this request; the stream and its handler are closed.
                    opened.contents = false;
                    streamIds.Remove(streamId);
                    stream.Close();
                    streamHandler.Dispose();
                    return builder.Zero();
                case 5:
                    return AsyncPrimitives.MakeAsync(new LengthRequestBindSend(FSharpAsync.Ignore(streamHandler.Send(BitConverter.GetBytes(stream.Length))), LengthRequestAfterSend.Instance));
                case 6:
                    return AsyncPrimitives.MakeAsync(new PositionRequestBindSend(FSharpAsync.Ignore(streamHandler.Send(BitConverter.GetBytes(stream.Position))), PositionRequestAfterSend.Instance));
                case 7:
                    return forwardToStream(stream, streamHandler, msg);
                case 8:
                    FSharpAsync<Unit> flush = builder.Delay(FSharpFunc<Unit, FSharpAsync<Unit>>.FromConverter(_ =>
                        builder.Bind(stream.FlushAsync(), FSharpFunc<Unit, FSharpAsync<Unit>>.FromConverter(_flushed =>
                            FSharpAsync.Ignore(streamHandler.Send(new byte[] { 0 }))))));
                    return builder.TryWith(flush, FSharpFunc<Exception, FSharpAsync<Unit>>.FromConverter(exn => abortFlush(streamHandler, exn)));
                default:
                    return builder.Zero();
            }
        }

        /// <summary>Set length: the Int64 after the first byte, then a 0 byte back.</summary>
        [Serializable]
        internal sealed class SetStreamLengthBody : FSharpFunc<Unit, FSharpAsync<Unit>>
        {
            public Streams.IStream stream;
            public IPCHandler streamHandler;
            public ReadOnlyMemory<byte> msg;

            [DebuggerNonUserCode]
            internal SetStreamLengthBody(Streams.IStream stream, IPCHandler streamHandler, ReadOnlyMemory<byte> msg)
            {
                this.stream = stream;
                this.streamHandler = streamHandler;
                this.msg = msg;
            }

            public override FSharpAsync<Unit> Invoke(Unit unitVar)
            {
                FSharpAsyncBuilder builder = ExtraTopLevelOperators.DefaultAsyncBuilder;
                long length = BitConverter.ToInt64(msg.Span.Slice(1));
                return builder.Bind(stream.SetLengthAsync(length), FSharpFunc<Unit, FSharpAsync<Unit>>.FromConverter(_ =>
                    FSharpAsync.Ignore(streamHandler.Send(new byte[] { 0 }))));
            }
        }

        [Serializable]
        internal sealed class AbortFlushAfterSend : FSharpFunc<Unit, FSharpAsync<Unit>>
        {
            [DebuggerNonUserCode]
            internal AbortFlushAfterSend()
            {
            }

            public override FSharpAsync<Unit> Invoke(Unit _arg1) => ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();

            internal static readonly AbortFlushAfterSend Instance = new AbortFlushAfterSend();
        }

        [Serializable]
        internal sealed class AbortFlushBindSend : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpAsync<Unit> computation;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<Unit, FSharpAsync<Unit>> binder;

            [DebuggerNonUserCode]
            internal AbortFlushBindSend(FSharpAsync<Unit> computation, FSharpFunc<Unit, FSharpAsync<Unit>> binder)
            {
                this.computation = computation;
                this.binder = binder;
            }

            public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt) => AsyncPrimitives.Bind(ctxt, computation, binder);
        }

        [Serializable]
        internal sealed class AbortSetLengthAfterSend : FSharpFunc<Unit, FSharpAsync<Unit>>
        {
            [DebuggerNonUserCode]
            internal AbortSetLengthAfterSend()
            {
            }

            public override FSharpAsync<Unit> Invoke(Unit _arg1) => ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();

            internal static readonly AbortSetLengthAfterSend Instance = new AbortSetLengthAfterSend();
        }

        [Serializable]
        internal sealed class AbortSetLengthBindSend : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpAsync<Unit> computation;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<Unit, FSharpAsync<Unit>> binder;

            [DebuggerNonUserCode]
            internal AbortSetLengthBindSend(FSharpAsync<Unit> computation, FSharpFunc<Unit, FSharpAsync<Unit>> binder)
            {
                this.computation = computation;
                this.binder = binder;
            }

            public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt) => AsyncPrimitives.Bind(ctxt, computation, binder);
        }

        [Serializable]
        internal sealed class AbortWriteAfterSend : FSharpFunc<Unit, FSharpAsync<Unit>>
        {
            [DebuggerNonUserCode]
            internal AbortWriteAfterSend()
            {
            }

            public override FSharpAsync<Unit> Invoke(Unit _arg1) => ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();

            internal static readonly AbortWriteAfterSend Instance = new AbortWriteAfterSend();
        }

        [Serializable]
        internal sealed class AbortWriteBindSend : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpAsync<Unit> computation;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<Unit, FSharpAsync<Unit>> binder;

            [DebuggerNonUserCode]
            internal AbortWriteBindSend(FSharpAsync<Unit> computation, FSharpFunc<Unit, FSharpAsync<Unit>> binder)
            {
                this.computation = computation;
                this.binder = binder;
            }

            public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt) => AsyncPrimitives.Bind(ctxt, computation, binder);
        }

        /// <summary>The read's printf line, taking its three numbers one at a time.</summary>
        [Serializable]
        internal sealed class ReadRequestPrintLine : FSharpFunc<int, FSharpFunc<long, FSharpFunc<int, Unit>>>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<int, FSharpFunc<long, FSharpFunc<int, Unit>>> clo1;

            [DebuggerNonUserCode]
            internal ReadRequestPrintLine(FSharpFunc<int, FSharpFunc<long, FSharpFunc<int, Unit>>> clo1)
            {
                this.clo1 = clo1;
            }

            public override FSharpFunc<long, FSharpFunc<int, Unit>> Invoke(int arg10) => clo1.Invoke(arg10);
        }

        /// <summary>Once the read's buffer is sent, it goes back to the pool.</summary>
        [Serializable]
        internal sealed class ReadRequestReleaseBuffer : FSharpFunc<Unit, FSharpAsync<Unit>>
        {
            public ArrayPool<byte> arrayPool;
            public byte[] buffer;

            [DebuggerNonUserCode]
            internal ReadRequestReleaseBuffer(ArrayPool<byte> arrayPool, byte[] buffer)
            {
                this.arrayPool = arrayPool;
                this.buffer = buffer;
            }

            public override FSharpAsync<Unit> Invoke(Unit _arg22) => releaseBuffer(arrayPool, buffer);
        }

        [Serializable]
        internal sealed class ReadRequestBindBuffer : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpAsync<Unit> computation;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<Unit, FSharpAsync<Unit>> binder;

            [DebuggerNonUserCode]
            internal ReadRequestBindBuffer(FSharpAsync<Unit> computation, FSharpFunc<Unit, FSharpAsync<Unit>> binder)
            {
                this.computation = computation;
                this.binder = binder;
            }

            public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt) => AsyncPrimitives.Bind(ctxt, computation, binder);
        }

        [Serializable]
        internal sealed partial class ReadRequestSendBuffer
        {
            public IPCHandler streamHandler;
            public ArrayPool<byte> arrayPool;
            public byte[] buffer;

            [DebuggerNonUserCode]
            internal ReadRequestSendBuffer(IPCHandler streamHandler, ArrayPool<byte> arrayPool, byte[] buffer)
            {
                this.streamHandler = streamHandler;
                this.arrayPool = arrayPool;
                this.buffer = buffer;
            }
        }

        internal sealed partial class PositionRequestBindSend
        {
            [DebuggerNonUserCode]
            internal PositionRequestBindSend(FSharpAsync<Unit> computation, FSharpFunc<Unit, FSharpAsync<Unit>> binder)
            {
                this.computation = computation;
                this.binder = binder;
            }

            public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt) => AsyncPrimitives.Bind(ctxt, computation, binder);
        }
    }
}
