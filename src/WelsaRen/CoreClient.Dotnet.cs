/*
 * Turns incoming IPC messages into actions on the core client and streams the results of remote
 * function calls back. receiveBytes decodes each message from JSON, then either forwards a
 * dispatch to the client or hands a call to messageEvaluator. messageEvaluator picks a handler by
 * property name: a peer, storage, the file system through reflection, or a login attempt. It
 * starts registerStreams without waiting; that waits for the result, logs it and passes it to
 * sendFunctionResult. Failures at either stage go to cleanUpIPCHandler with the call's callback
 * id, and the caller's stream and sequence dictionaries are passed through every step unchanged.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Reflection;

using Microsoft.FSharp.Core;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Reflection;

using Client = WelsaRen.CoreTypes.ICoreClient<WelsaRen.CoreTypes.CoreModel, WelsaRen.CoreTypes.CoreMsg>;
using IPCClientMessage = WelsaRen.CoreTypes.IPCTypes.IPCClientMessage;
using EntrySequence = FSharp.Control.IAsyncEnumerable<System.Tuple<string, Shared.EntryMetadata>>;
using SequenceCache = System.Collections.Generic.Dictionary<System.Guid, System.Tuple<int, FSharp.Control.IAsyncEnumerable<System.Tuple<string, Shared.EntryMetadata>>>>;

namespace WelsaRen 
{
    public static partial class CoreClient 
    {
        /// Waits for the evaluated result, logs it and hands it on to be streamed back.
        internal static FSharpAsync<Unit> registerStreams(FSharpFunc<Guid, IPCHandler> streamHandlerCreator, IPCHandler cHandler, Dictionary<Guid, IPCHandler> streamIds, Guid callBackId, FSharpAsync<object> asyncRes)
        {
            // The work is wrapped in Delay, so nothing runs until the returned async is started.
            var builder = ExtraTopLevelOperators.DefaultAsyncBuilder;
            return builder.Delay(FSharpFunc<Unit, FSharpAsync<Unit>>.FromConverter(unit =>
                builder.Bind(asyncRes, FSharpFunc<object, FSharpAsync<Unit>>.FromConverter(res =>
                {
                    // %A prints the boxed result in F#'s structured format, whatever its runtime
                    // type.
                    var format = new PrintfFormat<FSharpFunc<object, Unit>, TextWriter, Unit, Unit, object>("FuncRes: %A");
                    PrintfModule.PrintFormatLineToTextWriter(Console.Out, format).Invoke(res);
                    // The send is the last step, so an exception here reaches the TryWith that
                    // messageEvaluator wraps around this computation.
                    return sendFunctionResult(streamHandlerCreator, cHandler, streamIds, callBackId, res);
                }))));
        }

        /// <summary>
        /// Converts the JSON argument text into an object array that can be passed to
        /// MethodInfo.Invoke, shaped by the target method's parameters.
        /// </summary>
        private static object[] decodeArguments(ParameterInfo[] parameters, string args)
        {
            // With no parameters, the argument text is not read at all.
            if (parameters != null && parameters.Length == 0)
            {
                return Array.Empty<object>();
            }
            // A single parameter is decoded straight to its own type, not wrapped in a one-field
            // tuple.
            if (parameters != null && parameters.Length == 1)
            {
                var single = Thoth.Json.Net.Decode.AutoModule.LowLevel.fromString<object>(args, parameters[0].ParameterType, null, FSharpOption<Thoth.Json.Net.ExtraCoders>.Some(Config.extra));
                if (single.IsError)
                {
                    // The plain exception is caught by the caller's TryWith, which reports the
                    // failed call for its callback id.
                    throw new Exception("Error");
                }
                return new object[] { single.ResultValue };
            }
            // For two or more parameters the JSON is read as one F# tuple; for example (string,
            // int) gives Tuple<string,int>, and GetTupleFields then splits it into two objects in
            // parameter order.
            Type tupleType = FSharpType.MakeTupleType(Array.ConvertAll(parameters, p => p.ParameterType));
            var tuple = Thoth.Json.Net.Decode.AutoModule.LowLevel.fromString<object>(args, tupleType, null, FSharpOption<Thoth.Json.Net.ExtraCoders>.Some(Config.extra));
            if (tuple.IsError)
            {
                throw new Exception("Error");
            }
            return FSharpValue.GetTupleFields(tuple.ResultValue);
        }

        /// Evaluates a remote call on a peer, the storage, the virtual file system or a login attempt,
        /// then starts returning its result without waiting for it.
        internal static FSharpAsync<Unit> messageEvaluator(Client coreClient, FSharpFunc<Guid, IPCHandler> streamHandlerCreator, IPCHandler cHandler, SequenceCache sequenceIds, Dictionary<Guid, IPCHandler> streamIds, string propertyName, string funcName, Guid callBackId, string args)
        {
            // Exceptions thrown inside the delayed body, such as failed argument decoding, surface
            // when the async runs, so receiveBytes's TryWith can catch them.
            var builder = ExtraTopLevelOperators.DefaultAsyncBuilder;
            return builder.Delay(FSharpFunc<Unit, FSharpAsync<Unit>>.FromConverter(unit =>
            {
                FSharpAsync<object> res;
                // Any name with this prefix is a peer call; the full name is passed on, so
                // evaluatePeerCall can tell peers apart.
                if (propertyName.StartsWith("Peer:"))
                {
                    res = evaluatePeerCall(coreClient, propertyName, funcName, args);
                }
                else if (propertyName == "Storage")
                {
                    res = evaluateStorageCall(coreClient, funcName, args);
                }
                else if (propertyName == "VFS")
                {
                    Dependencies.IMountableFileSystem fileSystem = coreClient.Model.dds;
                    // Names containing "Mount" are looked up on the mountable interface and all
                    // others on the base file system interface; both are invoked on the same
                    // object.
                    Type fsType = funcName.Contains("Mount") ? typeof(Dependencies.IMountableFileSystem) : typeof(Dependencies.IFileSystem);
                    MethodInfo meth = fsType.GetMethod(funcName, BindingFlags.Instance | BindingFlags.Public);
                    object[] parameters = decodeArguments(meth.GetParameters(), args);

                    if (funcName == "EnumerateEntries")
                    {
                        int stIndex;
                        EntrySequence cachedResult;
                        // A callback id already in the cache continues an earlier enumeration from
                        // its saved index instead of starting a new one.
                        if (sequenceIds.TryGetValue(callBackId, out var cached))
                        {
                            stIndex = cached.Item1;
                            cachedResult = cached.Item2;
                        }
                        else
                        {
                            // AsyncSeq.cache keeps the items already produced, so later requests
                            // under the same id can read them without enumerating the source
                            // again.
                            cachedResult = FSharp.Control.AsyncSeq.cache((EntrySequence)meth.Invoke(fileSystem, parameters));
                            stIndex = 0;
                        }
                        res = enumerateEntriesResult(sequenceIds, callBackId, parameters, stIndex, cachedResult);
                    }
                    else
                    {
                        object result = meth.Invoke(fileSystem, parameters);
                        Type rType = result.GetType();
                        // An async result is boxed through AsyncBoxer.Box<T>, called by reflection
                        // because T is known only at runtime.
                        if (rType.IsGenericType && rType.GetGenericTypeDefinition() == typeof(FSharpAsync<>))
                        {
                            MethodInfo mi = typeof(AsyncBoxer).GetMethod("Box", BindingFlags.Static | BindingFlags.Public);
                            res = (FSharpAsync<object>)mi.MakeGenericMethod(result.GetType().GetGenericArguments()).Invoke(null, new object[] { result });
                        }
                        else
                        {
                            // Plain values are wrapped in an async, so every branch yields the
                            // same FSharpAsync<object> shape.
                            res = builder.Delay(FSharpFunc<Unit, FSharpAsync<object>>.FromConverter(_ => builder.Return(result)));
                        }
                    }
                }
                else if (propertyName == "LoginAttempt")
                {
                    // The login attempt is built from continuations, then boxed so it fits the
                    // common result type.
                    res = AsyncBoxer.Box<string>(FSharpAsync.FromContinuations<string>(loginAttemptContinuations(coreClient, args)));
                }
                else
                {
                    // Any other property name is rejected with an exception, which the caller
                    // reports for this callback id.
                    throw new MatchFailureException("C:\\Users\\devuser\\source\\repos\\SAFEWelsaRen\\src\\Library\\CoreClient.Dotnet.fs", 558, 46);
                }

                // StartImmediate begins on the current thread and does not wait, so this method
                // finishes before the result is sent; errors during the wait or the send are
                // reported through cleanUpIPCHandler.
                FSharpAsync.StartImmediate(builder.TryWith(registerStreams(streamHandlerCreator, cHandler, streamIds, callBackId, res), FSharpFunc<Exception, FSharpAsync<Unit>>.FromConverter(exn => FSharpAsync.AwaitTask(cleanUpIPCHandler(cHandler, callBackId, exn)))), null);
                return builder.Zero();
            }));
        }

        /// Waits for the computation and logs the exception as an error event.
        internal static FSharpAsync<Unit> logErrorAfter(Exception e, FSharpAsync<bool> computation)
        {
            // The boolean result of the computation is ignored; the error is logged only after the
            // computation finishes.
            var builder = ExtraTopLevelOperators.DefaultAsyncBuilder;
            return builder.Bind(computation, FSharpFunc<bool, FSharpAsync<Unit>>.FromConverter(_arg32 =>
            {
                CoreState.logEvent.Invoke(Shared.EventType.NewError(e.Message, e.StackTrace));
                return builder.Zero();
            }));
        }

        /// Decodes an incoming message; dispatches core messages and evaluates function calls,
        /// reporting a failed call back to the server.
        internal static FSharpAsync<Unit> receiveBytes(Client coreClient, FSharpFunc<Guid, IPCHandler> streamHandlerCreator, IPCHandler cHandler, SequenceCache sequenceIds, Dictionary<Guid, IPCHandler> streamIds, ReadOnlyMemory<byte> msgMem)
        {
            var builder = ExtraTopLevelOperators.DefaultAsyncBuilder;
            // The bytes are read with the platform's default encoding before being logged and
            // decoded.
            string str = System.Text.Encoding.Default.GetString(msgMem.Span);
            // The timestamp holds only minutes, seconds, fractional seconds and the UTC offset.
            Console.WriteLine("{0} Message Received: {1}", DateTime.Now.ToString("mm:ss.ffffzzz"), str);

            var decoded = Thoth.Json.Net.Decode.fromString<IPCClientMessage>(
                Thoth.Json.Net.Decode.Auto.generateDecoder<IPCClientMessage>(null, FSharpOption<Thoth.Json.Net.ExtraCoders>.Some(Config.extra)),
                str);
            // Messages that fail to decode are dropped without a reply, because no callback id is
            // known to answer to.
            if (decoded.IsError)
            {
                return builder.Zero();
            }

            IPCClientMessage ipcMsg = decoded.ResultValue;
            // Dispatch messages go straight to the client's update loop and produce no reply.
            if (ipcMsg.IsDispatch)
            {
                var dispatch = (IPCClientMessage.Dispatch)ipcMsg;
                coreClient.Dispatch(dispatch.Item);
                return builder.Zero();
            }
            if (ipcMsg.IsCallFunc)
            {
                var call = (IPCClientMessage.CallFunc)ipcMsg;
                Guid callBackId = call._callBackId;
                FSharpAsync<Unit> evaluation = messageEvaluator(coreClient, streamHandlerCreator, cHandler, sequenceIds, streamIds, call._propertyName, call._funcName, callBackId, call._args);
                // Wrapping the evaluation reports synchronous failures, such as an unknown method
                // or bad arguments, against this call's callback id.
                return builder.TryWith(evaluation, FSharpFunc<Exception, FSharpAsync<Unit>>.FromConverter(exn => FSharpAsync.AwaitTask(cleanUpIPCHandler(cHandler, callBackId, exn))));
            }
            // Any other message case is ignored.
            return builder.Zero();
        }
    }
}
