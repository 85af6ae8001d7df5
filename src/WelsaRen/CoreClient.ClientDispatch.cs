using System;
using System.Collections.Generic;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Thoth.Json.Net;
using CoreModel = WelsaRen.CoreTypes.CoreModel;
using CoreMsg = WelsaRen.CoreTypes.CoreMsg;
using IPCTypes = WelsaRen.CoreTypes.IPCTypes;
using AsyncBuilder = Microsoft.FSharp.Control.FSharpAsyncBuilder;

namespace WelsaRen
{
    public static partial class CoreClient
    {
#if OTHER_VERSION // the rest of CoreClient.OtherBuild.ProxyCallsAndReceive's ContinuationRunner, left out with the other build's client proxy (see CoreClient.cs getLength)
        [Serializable]
        internal sealed partial class StartAction : FSharpFunc<Tuple<FSharpFunc<Unit, Unit>, FSharpFunc<Exception, Unit>, FSharpFunc<OperationCanceledException, Unit>>, Unit>
        {
            internal StartAction(IPCHandler handler, FSharpFunc<Guid, IPCHandler> streamHandlerCreator, FSharpEvent<Tuple<CoreModel, CoreModel, CoreMsg>> msgEvents, Dictionary<Guid, Tuple<FSharpFunc<object, Unit>, FSharpFunc<Exception, Unit>>> callbackDictionary, FSharpRef<CoreModel> model, Dependencies.IMountableFileSystem vfsProxy, CoreTypes.Dependencies depenenciesProxy, FSharpFunc<Shared.Client.PeerId, CoreTypes.IPeerAPI> peerProxy)
            {
                this.handler = handler;
                this.streamHandlerCreator = streamHandlerCreator;
                this.msgEvents = msgEvents;
                this.callbackDictionary = callbackDictionary;
                this.model = model;
                this.vfsProxy = vfsProxy;
                this.depenenciesProxy = depenenciesProxy;
                this.peerProxy = peerProxy;
            }

            public override Unit Invoke(Tuple<FSharpFunc<Unit, Unit>, FSharpFunc<Exception, Unit>, FSharpFunc<OperationCanceledException, Unit>> tupledArg)
            {
                FSharpFunc<Unit, Unit> onStart = tupledArg.Item1;
                FSharpFunc<Exception, Unit> onError = tupledArg.Item2;
                FSharpFunc<OperationCanceledException, Unit> onCancel = tupledArg.Item3;

                // The computation is only delayed here, so nothing in ja runs until it is started;
                // onStart is passed in, while onError and onCancel receive failure and cancellation.
                FSharpAsync<Unit> computation = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(new ja(handler, streamHandlerCreator, msgEvents, callbackDictionary, model, vfsProxy, depenenciesProxy, peerProxy, onStart));
                FSharpAsync<Unit> onPool = ExtraTopLevelOperators.DefaultAsyncBuilder.Bind(FSharpAsync.SwitchToThreadPool(), FuncConvert.FromFunc<Unit, FSharpAsync<Unit>>(_ => computation));
                // The work runs on the thread pool and Invoke returns at once, so the caller learns
                // of startup through onStart, onError or onCancel.
                FSharpAsync.StartWithContinuations(onPool, FuncConvert.FromFunc<Unit, Unit>(_ => null), onError, onCancel, null);
                return null;
            }
        }
#endif

        private static FSharpAsync<Unit> LogIn(this IPCHandler handler, Dictionary<Guid, Tuple<FSharpFunc<object, Unit>, FSharpFunc<Exception, Unit>>> callbackDictionary, FSharpFunc<string, Unit> onSuccess, FSharpFunc<Unit, Unit> onFail, Shared.LoginModel loginModel)
        {
            AsyncBuilder builder = ExtraTopLevelOperators.DefaultAsyncBuilder;
            FSharpAsync<Unit> attempt =
                builder.Delay(FuncConvert.FromFunc((Unit _) =>
                    builder.Bind(callShared<Shared.LoginModel, string>(handler, callbackDictionary, System.Guid.NewGuid(), "LoginAttempt", "", loginModel),
                        FuncConvert.FromFunc((string token) => {
                          // A null token from the service means the login was rejected, so onFail
                          // runs instead of onSuccess.
                          if (token != null) {
                              onSuccess.Invoke(token);
                              return builder.Zero();
                          } else {
                              onFail.Invoke(null);
                              return builder.Zero();
                          }
                        }))));
            // Any exception from the request or from a callback ends in onFail, so a failed login
            // never escapes to the caller; note that an exception thrown inside onSuccess also
            // triggers onFail.
            return builder.TryWith(attempt, FuncConvert.FromFunc((Exception exn) => {
                          onFail.Invoke(null);
                          return builder.Zero();
                        }));
        }

        [Serializable]
        internal sealed class ClientDispatch : CoreTypes.ICoreClient<CoreModel, CoreMsg>, IDisposable
        {
            public IPCHandler handler;
            public FSharpEvent<Tuple<CoreModel, CoreModel, CoreMsg>> msgEvents;
            public FSharpEvent<Tuple<CoreModel, Exception>> errorEvents;
            public Dictionary<Guid, Tuple<FSharpFunc<object, Unit>, FSharpFunc<Exception, Unit>>> callbackDictionary;
            public FSharpRef<CoreModel> model;

            CoreModel CoreTypes.ICoreClient<CoreModel, CoreMsg>.Model
            {
                get
                {
                    return this.model.contents;
                }
            }

            IEvent<FSharpHandler<Tuple<CoreModel, CoreModel, CoreMsg>>, Tuple<CoreModel, CoreModel, CoreMsg>> CoreTypes.ICoreClient<CoreModel, CoreMsg>.Events
            {
                get
                {
                    return this.msgEvents.Publish;
                }
            }

            IEvent<FSharpHandler<Tuple<CoreModel, Exception>>, Tuple<CoreModel, Exception>> CoreTypes.ICoreClient<CoreModel, CoreMsg>.Error
            {
                get
                {
                    return this.errorEvents.Publish;
                }
            }

            public ClientDispatch(IPCHandler handler, FSharpEvent<Tuple<CoreModel, CoreModel, CoreMsg>> msgEvents, FSharpEvent<Tuple<CoreModel, Exception>> errorEvents, Dictionary<Guid, Tuple<FSharpFunc<object, Unit>, FSharpFunc<Exception, Unit>>> callbackDictionary, FSharpRef<CoreModel> model)
            {
                this.handler = handler;
                this.msgEvents = msgEvents;
                this.errorEvents = errorEvents;
                this.callbackDictionary = callbackDictionary;
                this.model = model;
            }

            void CoreTypes.ICoreClient<CoreModel, CoreMsg>.Dispatch(CoreMsg msg)
            {
                // Tag 9 is the login case; it is handled locally rather than forwarded, because
                // its success and failure callbacks cannot travel as JSON to the service.
                if (msg.Tag == 9)
                {
                    var attempt = (CoreMsg.LoginAttempt) msg;
                    var onSuccess = attempt._onSuccess;
                    var onFail = attempt._onFail;
                    var loginModel = attempt.item1;

                    FSharpAsync<Unit> computation = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(FuncConvert.FromFunc((Unit _) => handler.LogIn(callbackDictionary, onSuccess, onFail, loginModel)));
                    // StartImmediate begins on the calling thread, so the login request is issued
                    // before Dispatch returns; the rest continues asynchronously.
                    FSharpAsync.StartImmediate(computation, null);
                    return;
                }

                var ipcMsg = IPCTypes.IPCClientMessage.NewDispatch(msg);
                // Only exceptions thrown while encoding or starting the send are caught here; a
                // failure inside the started async send is not seen by this catch.
                try
                {
                    // The message is encoded as JSON with 4-space indentation and the extra coders
                    // from Config.extra, then turned into bytes with the platform default
                    // encoding; the service side must decode with the same encoding.
                    FSharpAsync.Start(FSharpAsync.Ignore(handler.Send(System.Text.Encoding.Default.GetBytes(Encode.Auto.toString<IPCTypes.IPCClientMessage>(4, ipcMsg, null, FSharpOption<ExtraCoders>.Some(Config.extra), null)))), null);
                }
                catch (System.Exception ex)
                {
                    // A dispatch failure is only printed to standard output; errorEvents is not
                    // raised.
                    PrintfModule.PrintFormatLineToTextWriter<FSharpFunc<IPCTypes.IPCClientMessage, Unit>>(System.Console.Out, new PrintfFormat<FSharpFunc<IPCTypes.IPCClientMessage, Unit>, System.IO.TextWriter, Unit, Unit, IPCTypes.IPCClientMessage>("Failed to dispatch %A"))
                    .Invoke(ipcMsg);
                }
            }

            void IDisposable.Dispose()
            {
                // Disposing the client disposes the shared IPC handler, so other users of the same
                // handler lose their connection.
                this.handler.Dispose();
            }
        }

#if OTHER_VERSION // the other build's client proxy's event logger, left out with the proxy: it calls the server API (CoreTypes.API), not yet written
        [Serializable]
        internal sealed class EventSender : FSharpFunc<Shared.EventType, Unit>
        {
            public CoreTypes.ICoreClient<CoreModel, CoreMsg> coreClientProxy;

            internal EventSender(CoreTypes.ICoreClient<CoreModel, CoreMsg> coreClientProxy)
            {
                this.coreClientProxy = coreClientProxy;
            }

            public override Unit Invoke(Shared.EventType @event)
            {
                object currentModel = coreClientProxy.Model;
                // Events are sent only once a model exists; before that they are dropped.
                if (currentModel != null)
                {
                    // The token is taken from ddo when present; with no token the event is still
                    // sent with None.
                    FSharpOption<string> token = OptionModule.Map(FuncConvert.FromFunc((Shared.TokenResult result) => result.Token), coreClientProxy.Model.ddo);
                    FSharpAsync<Unit> send = FSharpAsync.Ignore(CoreTypes.asResult<Unit>(CoreTypes.API.Event.Invoke(new Tuple<FSharpOption<string>, Shared.EventType>(token, @event))));
                    // The event is sent fire-and-forget; the result is ignored and nothing reports
                    // a failure.
                    FSharpAsync.Start(send, null);
                    return null;
                }
                return null;
            }
        }
#endif

        [Serializable]
        public class AsyncBoxer
        {
            public static FSharpAsync<object> Box<a>(FSharpAsync<a> t)
            {
                AsyncBuilder builder = ExtraTopLevelOperators.DefaultAsyncBuilder;
                // Delay keeps t from starting until the boxed computation itself is run.
                return builder.Delay(FuncConvert.FromFunc((Unit _) => {
                    FSharpFunc<a, FSharpAsync<object>> binder = FuncConvert.FromFunc((a res) => builder.Return((object)res));
                    return builder.Bind(t, binder);
                }));
            }
        }

        [Serializable]
        internal sealed partial class OnMsgAction : FSharpFunc<Tuple<CoreModel, CoreModel, CoreMsg>, Unit>
        {
            public Dictionary<Guid, IPCHandler> clients;

            internal OnMsgAction(Dictionary<Guid, IPCHandler> clients)
            {
                this.clients = clients;
            }
        }
    }
}
