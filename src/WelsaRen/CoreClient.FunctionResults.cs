namespace WelsaRen
{
    using System;
    using System.Buffers;
    using System.Collections.Generic;
    using System.IO;
    using System.Threading;
    using static CoreTypes.IPCTypes;
    using Microsoft.FSharp.Control;
    using Microsoft.FSharp.Core;
    using static Streams;
    using Thoth.Json.Net;

    public static partial class CoreClient
    {
        internal static FSharpAsync<Unit> sendFunctionResult(
            FSharpFunc<Guid, IPCHandler> streamHandlerCreator,
            IPCHandler cHandler,
            Dictionary<Guid, IPCHandler> streamIds,
            Guid cbid,
            object res
            )
        {
            FSharpAsyncBuilder _async = ExtraTopLevelOperators.DefaultAsyncBuilder;
            return _async.Delay(FSharpFunc<Unit, FSharpAsync<Unit>>.FromConverter(unitVar =>
            {
                if (res is IStream)
                {
                    IStream stream = res as IStream;
                    Guid streamId = Guid.NewGuid();
                    IPCHandler streamHandler1 = streamHandlerCreator.Invoke(streamId);
                    // Registered before the receive loop starts so the chunk handler can look the
                    // stream up by id; a colliding id would throw here before anything is sent.
                    streamIds.Add(streamId, streamHandler1);
                    // Each stream gets its own buffer pool, handed to the loop for chunk buffers.
                    ArrayPool<byte> arrayPool1 = ArrayPool<byte>.Create();
                    // Runs detached with no cancellation token; the loop only ends when the chunk
                    // handler clears the opened flag.
                    FSharpAsync.Start(streamReceiveLoop(streamIds, stream, streamId, streamHandler1, arrayPool1), (FSharpOption<CancellationToken>)null);

                    // The server learns the stream id only after the loop has started, so no early
                    // data for it is missed.
                    FSharpAsync<Unit> streamSent = FSharpAsync.Ignore(cHandler.Send(System.Text.Encoding.Default.GetBytes(Encode.Auto.toString<IPCServerMessage>(4, IPCServerMessage.NewFuncSuccessStream(cbid, streamId), (FSharpOption<CaseStrategy>)null, FSharpOption<ExtraCoders>.Some(Config.extra), (FSharpOption<bool>)null))));

                    return _async.Bind(streamSent, FSharpFunc<Unit, FSharpAsync<Unit>>.FromConverter(_arg28 =>
                    {
                        PrintfModule.PrintFormatLineToTextWriter(Console.Out, new PrintfFormat<FSharpFunc<DateTime, FSharpFunc<Guid, Unit>>, TextWriter, Unit, Unit, Tuple<DateTime, Guid>>("Stream Sent: %A %A")).Invoke(DateTime.Now).Invoke(streamId);
                        return _async.Zero();
                    }));
                }
                // A null result is sent as the literal text "null"; otherwise the encoder is built
                // from the runtime type, so a declared type of object still encodes its fields.
                string v = res is null ? "null" : Encode.toString(4, Encode.AutoModule.LowLevel.generateEncoderCached<object>(res.GetType(), (FSharpOption<CaseStrategy>)null, FSharpOption<ExtraCoders>.Some(Config.extra), (FSharpOption<bool>)null).Invoke(res));

                FSharpAsync<Unit> resultSent = FSharpAsync.Ignore(cHandler.Send(System.Text.Encoding.Default.GetBytes(Encode.Auto.toString<IPCServerMessage>(4, IPCServerMessage.NewFuncSuccess(cbid, v), (FSharpOption<CaseStrategy>)null, FSharpOption<ExtraCoders>.Some(Config.extra), (FSharpOption<bool>)null))));

                return _async.Bind(resultSent, FSharpFunc<Unit, FSharpAsync<Unit>>.FromConverter(_arg29 => _async.Zero()));
            }));
        }

        internal static FSharpAsync<Unit> streamReceiveLoop(
            Dictionary<Guid, IPCHandler> streamIds,
            IStream stream,
            Guid streamId,
            IPCHandler streamHandler,
            ArrayPool<byte> arrayPool
            )
        {
            FSharpAsyncBuilder _async = ExtraTopLevelOperators.DefaultAsyncBuilder;
            return _async.Delay(FSharpFunc<Unit, FSharpAsync<Unit>>.FromConverter(unitVar =>
            {
                // Shared with the chunk handler, which sets it to false to stop the loop after the
                // current receive.
                FSharpRef<bool> opened = new FSharpRef<bool>(true);

                return _async.While(
                    FSharpFunc<Unit, bool>.FromConverter(loopVar => opened.Value),
                    _async.Delay(FSharpFunc<Unit, FSharpAsync<Unit>>.FromConverter(bodyVar =>
                        _async.Bind(
                            streamHandler.Receive(CancellationToken.None),
                            FSharpFunc<ReadOnlyMemory<byte>, FSharpAsync<Unit>>.FromConverter(memory =>
                                streamChunkReceived(streamIds, stream, streamId, streamHandler, arrayPool, opened, memory))))));
            }));
        }

        /// <summary>
        /// Any exception from the computation is passed to logReturnError in place of propagating.
        /// </summary>
        internal static FSharpAsync<Unit> reconnectOnFailure(FSharpAsync<Unit> computation) =>
            ExtraTopLevelOperators.DefaultAsyncBuilder.TryWith(computation, FSharpFunc<Exception, FSharpAsync<Unit>>.FromConverter(exn => logReturnError(exn)));
    }
}
