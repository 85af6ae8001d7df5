using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using FSharp.Control;
using Shared;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using Thoth.Json.Net;
using static Shared.Client;
using static WelsaRen.CoreTypes;
using static WelsaRen.Streams;
using Microsoft.FSharp.Control;

namespace WelsaRen
{
    [CompilationMapping(SourceConstructFlags.Module)]
    public static partial class CoreClient
    {
        [DebuggerNonUserCode]
        internal static void dispatchSub<Msg>(FSharpMailboxProcessor<Msg> inbox, FSharpFunc<FSharpFunc<Msg, Unit>, Unit> sub)
        {
            sub.Invoke(new InitCommandDispatch<Msg>(inbox));
        }

        [DebuggerNonUserCode]
        internal static void dispatchSubAlt<Msg>(FSharpMailboxProcessor<Msg> inbox, FSharpFunc<FSharpFunc<Msg, Unit>, Unit> sub)
        {
            sub.Invoke(new UpdateCommandDispatch<Msg>(inbox));
        }

        [CompilationArgumentCounts(new int[] { 1, 1, 1, 1 })]
        public static ICoreClient<Model, Msg> createCoreClient<T, Model, Msg>(T arg, FSharpFunc<T, Tuple<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>>> init, FSharpFunc<Msg, FSharpFunc<Model, Tuple<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>>>> update, FSharpFunc<Model, Unit> dispose)
        {
            FSharpEvent<Tuple<Model, Model, Msg>> scanner = new FSharpEvent<Tuple<Model, Model, Msg>>();
            FSharpEvent<Tuple<Model, Exception>> error = new FSharpEvent<Tuple<Model, Exception>>();
            // init runs once, on the caller's thread, before the mailbox loop starts.
            Tuple<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>> tupledArg = init.Invoke(arg);
            Model initialModel = tupledArg.Item1;
            FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>> subs = tupledArg.Item2;
            // The current model is held in a shared cell so the loop and the returned client see
            // the same state.
            FSharpRef<Model> currModel = new FSharpRef<Model>(initialModel);
            FSharpFunc<FSharpMailboxProcessor<Msg>, FSharpAsync<Unit>> loop = new StartLoop<Model, Msg>(update, scanner, error, subs, currModel);
            // The mailbox starts right away, so messages posted after this call are handled in
            // order by one loop.
            FSharpMailboxProcessor<Msg> msg = FSharpMailboxProcessor<Msg>.Start(loop, null);
            return new CoreClientInstance<Model, Msg>(dispose, scanner, error, currModel, msg);
        }

#if OTHER_VERSION // the other build's client proxy (createCoreClientProxy below, its IPCStream, CoreClient.OtherBuild.Proxy*) stays out: another version of EtoApp's App.createCoreClientProxy, and its answer handler (.9 ReceivedDataHandler) is missing
        [DebuggerNonUserCode]
        internal static long getLength(IPCStream @this, Unit unit)
        {
            bool t;
            // Request code 5 asks for the length; the reply is read as an 8-byte
            // little-endian-or-native Int64 by BitConverter.
            FSharpAsync<bool> computation = @this.handler.Send(new byte[]
            {
                5
            });
            t = FSharpAsync.RunSynchronously(computation, null, null);
            ReadOnlyMemory<byte> val;
            FSharpAsync<ReadOnlyMemory<byte>> receiveComputation = @this.handler.Receive(CancellationToken.None);
            val = FSharpAsync.RunSynchronously(receiveComputation, null, null);
            // BitConverter throws if the reply holds fewer than 8 bytes.
            return BitConverter.ToInt64(val.Span);
        }

        [DebuggerNonUserCode]
        internal static long getPosition(IPCStream @this, Unit unit)
        {
            bool t;
            // Request code 6 asks for the position; the reply is decoded the same way as the
            // length.
            FSharpAsync<bool> computation = @this.handler.Send(new byte[]
            {
                6
            });
            t = FSharpAsync.RunSynchronously(computation, null, null);
            ReadOnlyMemory<byte> val;
            FSharpAsync<ReadOnlyMemory<byte>> receiveComputation = @this.handler.Receive(CancellationToken.None);
            val = FSharpAsync.RunSynchronously(receiveComputation, null, null);
            return BitConverter.ToInt64(val.Span);
        }

        [DebuggerNonUserCode]
        internal static void closeStream(IPCStream @this, Unit unit)
        {
            bool t;
            // Request code 4 closes the stream on the backend side, and it is sent before the
            // local handler is disposed so the message can still go out.
            FSharpAsync<bool> computation = @this.handler.Send(new byte[]
            {
                4
            });
            t = FSharpAsync.RunSynchronously(computation, null, null);
            @this.handler.Dispose();
        }
#endif

        [DebuggerNonUserCode]
        internal static void registerCallback<R>(Dictionary<Guid, Tuple<FSharpFunc<object, Unit>, FSharpFunc<Exception, Unit>>> callbackDictionary, Guid callBackId, FSharpFunc<R, Unit> s, FSharpFunc<Exception, Unit> e, Unit unitVar0)
        {
            // Add throws if the id is already pending, so each call needs a fresh id.
            callbackDictionary.Add(callBackId, new Tuple<FSharpFunc<object, Unit>, FSharpFunc<Exception, Unit>>(new DecodeCallback<R>(s, e), e));
        }

        internal static FSharpAsync<R> callShared<A, R>(IPCHandler handler, Dictionary<Guid, Tuple<FSharpFunc<object, Unit>, FSharpFunc<Exception, Unit>>> callbackDictionary, Guid callBackId, string propertyName, string funcName, A arg)
        {
            return FSharpAsync.FromContinuations<R>(new CallSharedBody<A, R>(handler, callbackDictionary, callBackId, propertyName, funcName, arg));
        }

        internal static FSharp.Control.IAsyncEnumerable<Tuple<string, EntryMetadata>> listEntries(IPCHandler handler, Dictionary<Guid, Tuple<FSharpFunc<object, Unit>, FSharpFunc<Exception, Unit>>> callbackDictionary, FSharpOption<string> sortby, FSharpOption<bool> recursive, string path, FSharpOption<int> pageSize, FSharpOption<bool> isAsc, FSharpOption<string> filter, Guid contextId, int currentPage)
        {
            return EnumerateEntries(handler, callbackDictionary, sortby, recursive, path, pageSize, isAsc, filter, contextId, currentPage);
        }

        internal static TResult callStorage<TArg, TResult>(IPCHandler handler, Dictionary<Guid, Tuple<FSharpFunc<object, Unit>, FSharpFunc<Exception, Unit>>> callbackDictionary, string name, TArg arg)
        {
            // Each storage call gets a new id, so calls running at the same time never share a
            // callback entry.
            FSharpAsync<TResult> computation = callShared<TArg, TResult>(handler, callbackDictionary, Guid.NewGuid(), "Storage", name, arg);
            // This blocks the calling thread until the backend replies or rejects the call.
            return FSharpAsync.RunSynchronously(computation, null, null);
        }

#if OTHER_VERSION // left out with the other build's client proxy (see getLength above)
        internal static FSharpFunc<TArg, FSharpAsync<TResult>> peerCall<TArg, TResult>(IPCHandler handler, Dictionary<Guid, Tuple<FSharpFunc<object, Unit>, FSharpFunc<Exception, Unit>>> callbackDictionary, PeerId peerId, string name)
        {
            return new im<TArg, TResult>(handler, callbackDictionary, peerId, name);
        }
#endif

        [DebuggerNonUserCode]
        internal static void resolveCallback(Dictionary<Guid, Tuple<FSharpFunc<object, Unit>, FSharpFunc<Exception, Unit>>> callbackDictionary, string res, Guid callBackId, Unit unitVar0)
        {
            Tuple<FSharpFunc<object, Unit>, FSharpFunc<Exception, Unit>> callback;
            // A reply whose id is not pending is dropped silently.
            if (callbackDictionary.TryGetValue(callBackId, out callback))
            {
                FSharpFunc<object, Unit> r = callback.Item1;
                // The entry is removed before the callback runs, so a reply is delivered at most
                // once and a duplicate reply with the same id is ignored.
                callbackDictionary.Remove(callBackId);
                r.Invoke(res);
            }
        }

#if OTHER_VERSION // left out with the other build's client proxy (see getLength above)
        [DebuggerNonUserCode]
        internal static void resolveStreamCallback(FSharpFunc<Guid, IPCHandler> streamHandlerCreator, Dictionary<Guid, Tuple<FSharpFunc<object, Unit>, FSharpFunc<Exception, Unit>>> callbackDictionary, Guid id, Guid callBackId, Unit unitVar0)
        {
            Tuple<FSharpFunc<object, Unit>, FSharpFunc<Exception, Unit>> callback;
            if (callbackDictionary.TryGetValue(callBackId, out callback))
            {
                FSharpFunc<object, Unit> s = callback.Item1;
                callbackDictionary.Remove(callBackId);
                // The stream wraps a handler made for the stream id sent by the backend, which is
                // separate from the id used to match the call.
                IStream stream = new IPCStream(streamHandlerCreator.Invoke(id));
                s.Invoke(stream);
            }
        }
#endif

        [DebuggerNonUserCode]
        internal static void rejectCallback(Dictionary<Guid, Tuple<FSharpFunc<object, Unit>, FSharpFunc<Exception, Unit>>> callbackDictionary, string err, Guid callBackId, Unit unitVar0)
        {
            Tuple<FSharpFunc<object, Unit>, FSharpFunc<Exception, Unit>> callback;
            if (callbackDictionary.TryGetValue(callBackId, out callback))
            {
                FSharpFunc<Exception, Unit> e = callback.Item2;
                callbackDictionary.Remove(callBackId);
                // Only the error text crosses the channel, so the caller gets a plain exception
                // carrying that message.
                e.Invoke(new Exception(err));
            }
        }

        [DebuggerNonUserCode]
        internal static FSharpAsync<Unit> logInitError(Exception ex)
        {
            FSharpFunc<EventType, Unit> logEvent = CoreState.logEvent;
            // The init error message text is logged along with its stack trace.
            EventType eventType = EventType.NewError(PrintfModule.PrintFormatToStringThen<FSharpFunc<string, string>>(new PrintfFormat<FSharpFunc<string, string>, Unit, string, string, string>("Error Initializing Model %s")).Invoke(ex.Message), ex.StackTrace);
            logEvent.Invoke(eventType);
            return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
        }

#if OTHER_VERSION // left out with the other build's client proxy (see getLength above)
        public static ICoreClient<CoreModel, CoreMsg> createCoreClientProxy(FSharpFunc<CoreTypes.StringStorage, CoreTypes.Dependencies> depencdencyBuilder, IPCHandler handler, FSharpFunc<Guid, IPCHandler> streamHandlerCreator)
        {
            // JSON checking is turned on before any message is decoded in this client.
            Event.checkJSON = true;
            FSharpEvent<Tuple<CoreModel, CoreModel, CoreMsg>> scanner = new FSharpEvent<Tuple<CoreModel, CoreModel, CoreMsg>>();
            FSharpEvent<Tuple<CoreModel, Exception>> error = new FSharpEvent<Tuple<CoreModel, Exception>>();
            Dictionary<Guid, Tuple<FSharpFunc<object, Unit>, FSharpFunc<Exception, Unit>>> callbackDictionary = new Dictionary<Guid, Tuple<FSharpFunc<object, Unit>, FSharpFunc<Exception, Unit>>>();
            // This starts as null on purpose; the wait loop below treats null as "no state
            // received yet".
            FSharpRef<CoreModel> currModel = new FSharpRef<CoreModel>(null);
            Dependencies.IMountableFileSystem VFS = new Dependencies.VFS("AlbeVex", ev.cnd);
            Dependencies.IMountableFileSystem fs = new ih(handler, callbackDictionary, VFS);
            FSharpTypeFunc storageCall = new ii(handler, callbackDictionary);
            // Storage "Get" and "Clear" go through the generic storage call, with their argument
            // and result types fixed here.
            CoreTypes.Dependencies deps = depencdencyBuilder.Invoke(new CoreTypes.StringStorage(((FSharpFunc<string, FSharpFunc<string, string>>)((FSharpTypeFunc)storageCall.Specialize<string>()).Specialize<string>()).Invoke("Get"), new il(handler, callbackDictionary), ((FSharpFunc<string, FSharpFunc<Unit, Unit>>)((FSharpTypeFunc)storageCall.Specialize<Unit>()).Specialize<Unit>()).Invoke("Clear")));
            FSharpFunc<PeerId, IPeerAPI> fp = new io(handler, callbackDictionary);
            FSharpAsync<Unit> computation = FSharpAsync.FromContinuations<Unit>(new jb(handler, streamHandlerCreator, scanner, callbackDictionary, currModel, fs, deps, fp));
            // The connection runs in the background while this thread polls for the first model.
            FSharpAsync.Start(computation, null);
            TimeSpan timeout = TimeSpan.FromSeconds(10.00);
            DateTime startTime = DateTime.Now;
            int pollingFrequencyMs = 16;
            // Block until the background connection sets the first model; a null model means the
            // backend has not yet sent its initial state.
            while (LanguagePrimitives.HashCompare.GenericEqualityIntrinsic<object>((object)currModel.contents, (object)null))
            {
                // The deadline is measured from the start of the wait, so with a 10 s timeout the
                // loop throws "Timeout" once 10 s have passed without a model.
                bool timedOut = LanguagePrimitives.HashCompare.GenericGreaterOrEqualIntrinsic<TimeSpan>(DateTime.Now - startTime, timeout);
                if (timedOut)
                {
                    throw new Exception("Timeout");
                }
                Thread.Sleep(pollingFrequencyMs);
                // The poll interval doubles each round but is capped at the time left before the
                // deadline, e.g. 16, 32, 64 ms up to whatever of the 10 s remains.
                int num = pollingFrequencyMs * 2;
                TimeSpan timeSpan = timeout - (DateTime.Now - startTime);
                pollingFrequencyMs = Math.Min(num, (int)Math.Abs(timeSpan.TotalMilliseconds));
            }
            // The proxy is only built once a model exists, so callers never see a null current
            // model.
            ICoreClient<CoreModel, CoreMsg> clientProxy = new ji(handler, scanner, error, callbackDictionary, currModel);
            // Events logged after this point go through the proxy, so logging must not be used for
            // this client before the wait above ends.
            CoreState.logEvent = new jk(clientProxy);
            return clientProxy;
        }
#endif

        internal static T decodeArgs<T>(string args, string msg)
        {
            FSharpOption<CaseStrategy> caseStrategy = null;
            FSharpOption<ExtraCoders> extra = FSharpOption<ExtraCoders>.Some(Config.extra);
            // Decoding uses the shared extra coders, so types that need custom coders decode the
            // same way everywhere.
            FSharpResult<T, string> result = Decode.fromString<T>(Decode.Auto.generateDecoder<T>(caseStrategy, extra), args);
            if (result.IsOk)
            {
                return result.ResultValue;
            }
            // A decode failure throws, so callers never get a default value; the message gives no
            // detail about what failed.
            return PrintfModule.PrintFormatToStringThenFail<T, T>(new PrintfFormat<T, Unit, string, T, Unit>("Error"));
        }

        [DebuggerNonUserCode]
        internal static FSharpAsync<Unit> abortFlush(IPCHandler streamHandler, Exception exception)
        {
            // Code 1 tells the backend to abort the stream; the result of the send is ignored.
            FSharpAsync<Unit> computation = FSharpAsync.Ignore<bool>(streamHandler.Send(new byte[]
            {
                1
            }));
            return AsyncPrimitives.MakeAsync<Unit>(new AbortFlushBindSend(computation, AbortFlushAfterSend.Instance));
        }

        [DebuggerNonUserCode]
        internal static FSharpAsync<Unit> abortSetLength(IPCHandler streamHandler, Exception exception)
        {
            FSharpAsync<Unit> computation = FSharpAsync.Ignore<bool>(streamHandler.Send(new byte[]
            {
                1
            }));
            return AsyncPrimitives.MakeAsync<Unit>(new AbortSetLengthBindSend(computation, AbortSetLengthAfterSend.Instance));
        }

        [DebuggerNonUserCode]
        internal static FSharpAsync<Unit> abortWrite(IPCHandler streamHandler, Exception exception)
        {
            FSharpAsync<Unit> computation = FSharpAsync.Ignore<bool>(streamHandler.Send(new byte[]
            {
                1
            }));
            return AsyncPrimitives.MakeAsync<Unit>(new AbortWriteBindSend(computation, AbortWriteAfterSend.Instance));
        }

        [DebuggerNonUserCode]
        internal static FSharpAsync<Unit> reportReadError(IPCHandler streamHandler, Exception e)
        {
            PrintfFormat<FSharpFunc<Exception, Unit>, TextWriter, Unit, Unit, Exception> format = new PrintfFormat<FSharpFunc<Exception, Unit>, TextWriter, Unit, Unit, Exception>("Error Reading %A");
            // The error is written to standard output before the abort code is sent, so it is
            // logged even if the send fails.
            PrintfModule.PrintFormatLineToTextWriter<FSharpFunc<Exception, Unit>>(Console.Out, format).Invoke(e);
            FSharpAsync<Unit> computation = FSharpAsync.Ignore<bool>(streamHandler.Send(new byte[]
            {
                1
            }));
            return AsyncPrimitives.MakeAsync<Unit>(new ReadErrorBindSend(computation, ReadErrorAfterSend.Instance));
        }

        [DebuggerNonUserCode]
        internal static FSharpAsync<Unit> logReturnError(Exception e)
        {
            FSharpFunc<EventType, Unit> logEvent = CoreState.logEvent;
            // The error is sent to the shared event log and also printed to standard output.
            EventType eventType = EventType.NewError(e.Message, e.StackTrace);
            logEvent.Invoke(eventType);
            PrintfFormat<FSharpFunc<string, Unit>, TextWriter, Unit, Unit, string> format = new PrintfFormat<FSharpFunc<string, Unit>, TextWriter, Unit, Unit, string>("Error returning func %s");
            PrintfModule.PrintFormatLineToTextWriter<FSharpFunc<string, Unit>>(Console.Out, format).Invoke(e.Message);
            return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
        }
    }
}
