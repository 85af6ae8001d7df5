/*
 * Runs two transfer loops as F# async workflows and provides a factory for an empty stream.
 * sendFile moves onto a new thread and then calls receiveChunk again and again. Its start, end and
 * running references are created once per run and shared by every pass. serveRequests takes
 * optional requests from a mailbox and copies the requested range of the file stream to the
 * network stream. A None message ends its loop. createStream wraps a NullStream in an async that
 * completes at once.
 */
namespace WelsaRen
{
    using System;
    using System.Buffers;
    using static WelsaRen.CoreTypes;
    using Microsoft.FSharp.Control;
    using Microsoft.FSharp.Core;
    using static WelsaRen.Streams;
    using static WelsaRen.WebRTC;
    using static Microsoft.FSharp.Core.FSharpOption<Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>>;

    public static partial class CoreState
    {
        public static FSharpAsync<Unit> sendFile(RTCDataChannelBase dataChannel, FSharpRef<long> totalBytesRead, IStream writeFileStream, FSharpMailboxProcessor<Tuple<FSharpFunc<Unit, Unit>, FSharpValueOption<ReadOnlyMemory<byte>>>> inbox)
        {
            return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(FSharpFunc<Unit, FSharpAsync<Unit>>.FromConverter((unitVar) => {
                // Building this async does not switch threads yet. The switch happens only when it
                // is bound below, so the loop runs after the move to a new thread.
                FSharpAsync<Unit> _ = FSharpAsync.SwitchToNewThread();
                FSharpFunc<Unit, FSharpAsync<Unit>> binder = FSharpFunc<Unit, FSharpAsync<Unit>>.FromConverter((_arg8) => {
                    // These references live outside the while body, so receiveChunk sees values
                    // kept from earlier passes. They start at 0, long.MaxValue and true.
                    FSharpRef<long> st = new FSharpRef<long>(0L);
                    FSharpRef<long> en = new FSharpRef<long>(long.MaxValue);
                    FSharpRef<bool> running = new FSharpRef<bool>(true);

                    // The loop condition is read before each pass. It stops only after
                    // receiveChunk, the one callee given the running reference here, sets it to
                    // false.
                    return ExtraTopLevelOperators.DefaultAsyncBuilder.While(FSharpFunc<Unit, bool>.FromConverter((_arg17) => { return running.contents; }), ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(FSharpFunc<Unit, FSharpAsync<Unit>>.FromConverter((_arg9) => {
                        return receiveChunk(dataChannel, totalBytesRead, writeFileStream, inbox, st, en, running);
                    })));
                });

                return AsyncPrimitives.MakeAsync<Unit>(FSharpFunc<AsyncActivation<Unit>, AsyncReturn>.FromConverter((ctxt) => {
                    return AsyncPrimitives.Bind(ctxt, _, binder);
                }));
            }));
        }

        public static FSharpAsync<Unit> serveRequests(NetworkStream writeNetworkStream, IStream readFileStream, FSharpMailboxProcessor<FSharpOption<OpRequest>> inbox, Memory<byte>[] buffers)
        {
            return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(FSharpFunc<Unit, FSharpAsync<Unit>>.FromConverter((_arg18) => {
                FSharpRef<bool> running = new FSharpRef<bool>(true);

                return ExtraTopLevelOperators.DefaultAsyncBuilder.While(FSharpFunc<Unit, bool>.FromConverter((_arg17) => { return running.contents; }), ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(FSharpFunc<Unit, FSharpAsync<Unit>>.FromConverter((unitVar) => {
                    FSharpAsync<Unit> operation = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(FSharpFunc<Unit, FSharpAsync<Unit>>.FromConverter((_arg9) => {
                        FSharpAsync<FSharpOption<OpRequest>> asyncResponse = inbox.Receive(null);

                        FSharpFunc<FSharpOption<OpRequest>, FSharpAsync<Unit>> binder = FSharpFunc<FSharpOption<OpRequest>, FSharpAsync<Unit>>.FromConverter((_arg3) => {
                            // F# represents None as null, so a null message is the stop signal for
                            // the loop.
                            if (_arg3 != null) {
                                var response = _arg3.Value;
                                // Both streams are moved to the same offset so that the bytes read
                                // at Position land at the same Position on the network side. For
                                // example, Position 4096 with Count 1024 moves both streams to
                                // 4096 before the copy.
                                readFileStream.Position = response.Position;
                                ((IStream)writeNetworkStream).Position = response.Position;

                                // The request's Count and the caller's buffers are passed on to
                                // the copy.
                                FSharpAsync<Unit> _ = readFileStream.CopyToAsync(writeNetworkStream, null, FSharpOption<bool>.Some(false), FSharpOption<long>.Some(response.Count), null, FSharpOption<Memory<byte>[]>.Some(buffers));
                                FSharpFunc<Unit, FSharpAsync<Unit>> binder2 = FSharpFunc<Unit, FSharpAsync<Unit>>.FromConverter((_arg20) => { return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero(); });

                                return AsyncPrimitives.MakeAsync<Unit>(FSharpFunc<AsyncActivation<Unit>, AsyncReturn>.FromConverter((ctxt2) => {
                                    return AsyncPrimitives.Bind<Unit, Unit>(ctxt2, _, binder2);
                                }));
                            }
                            else {
                                // Clearing the flag lets the current pass finish normally, and the
                                // while condition then ends the loop.
                                running.contents = false;
                                return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
                            }
                        });

                        return AsyncPrimitives.MakeAsync<Unit>(FSharpFunc<AsyncActivation<Unit>, AsyncReturn>.FromConverter((ctxt5) => {
                            return AsyncPrimitives.Bind(ctxt5, asyncResponse, binder);
                        }));
                    }));

                    return AsyncPrimitives.MakeAsync<Unit>(FSharpFunc<AsyncActivation<Unit>, AsyncReturn>.FromConverter((ctxt) => {
                        // The try/with wraps one request at a time. After handleError runs,
                        // running is still true, so the loop goes on to the next message.
                        return AsyncPrimitives.TryWith(ctxt, operation, FSharpFunc<Exception, FSharpOption<FSharpAsync<Unit>>>.FromConverter((exn) => {
                            return FSharpOption<FSharpAsync<Unit>>.Some(handleError(exn));
                        }));
                    }));
                })));
            }));
        }

        public static FSharpAsync<IStream> createStream(Unit unitVar)
        {
            // A new NullStream is made on each call, before the async is started.
            IStream value = new NullStream();
            return AsyncPrimitives.MakeAsync<IStream>(FSharpFunc<AsyncActivation<IStream>, AsyncReturn>.FromConverter((ctxt) => {
                return AsyncActivation<IStream>.Success(ctxt, value);
            }));
        }

    }
}
