using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Shared;
using Cloudtoid.Interprocess;
using Thoth.Json.Net;
using static WelsaRen.CoreTypes;
using static WelsaRen.CoreTypes.IPCTypes;

namespace EtoApp
{
    public static partial class App
    {
        internal sealed partial class ClientRequestContinuation : FSharpFunc<Tuple<FSharpFunc<Unit, Unit>, FSharpFunc<Exception, Unit>, FSharpFunc<global::System.OperationCanceledException, Unit>>, Unit>
        {
            [global::System.Diagnostics.DebuggerNonUserCode]
            internal ClientRequestContinuation(FSharpEvent<Tuple<CoreModel, CoreModel, CoreMsg>> msgEvents, Cloudtoid.Interprocess.ISubscriber sServer, Cloudtoid.Interprocess.IPublisher pClient, Dictionary<Guid, Tuple<FSharpFunc<object, Unit>, FSharpFunc<Exception, Unit>>> callbackDictionary, FSharpRef<CoreModel> model, WelsaRen.Dependencies.IMountableFileSystem vfsProxy, WelsaRen.CoreTypes.Dependencies depenenciesProxy, FSharpFunc<Shared.Client.PeerId, IPeerAPI> peerProxy)
            {
                this.msgEvents = msgEvents;
                this.sServer = sServer;
                this.pClient = pClient;
                this.callbackDictionary = callbackDictionary;
                this.model = model;
                this.vfsProxy = vfsProxy;
                this.depenenciesProxy = depenenciesProxy;
                this.peerProxy = peerProxy;
            }

            /// <summary>
            /// The argument carries a success continuation, an error continuation and a
            /// cancellation continuation. Only the success continuation is passed on to the delayed
            /// computation.
            /// </summary>
            public override Unit Invoke(Tuple<FSharpFunc<Unit, Unit>, FSharpFunc<Exception, Unit>, FSharpFunc<global::System.OperationCanceledException, Unit>> tupledArg)
            {
                FSharpFunc<Unit, Unit> e = tupledArg.Item1;
                FSharpFunc<Exception, Unit> c = tupledArg.Item2;
                FSharpFunc<global::System.OperationCanceledException, Unit> k = tupledArg.Item3;
                FSharpAsync<Unit> computation = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>(new DelayedComputation(this.msgEvents, this.sServer, this.pClient, this.callbackDictionary, this.model, this.vfsProxy, this.depenenciesProxy, this.peerProxy, e));

                // Start runs the computation on the thread pool and returns at once. The caller is
                // therefore never blocked, and a null return stands for F# unit.
                FSharpAsync.Start(computation, (FSharpOption<global::System.Threading.CancellationToken>)null);
                return null;
            }
        }

        [Serializable]
        internal sealed class TokenContinuation : FSharpFunc<string, FSharpAsync<Unit>>
        {
            public FSharpFunc<string, Unit> onSuccess;

            public FSharpFunc<Unit, Unit> onFail;

            [global::System.Diagnostics.DebuggerNonUserCode]
            internal TokenContinuation(FSharpFunc<string, Unit> onSuccess, FSharpFunc<Unit, Unit> onFail)
            {
                this.onSuccess = onSuccess;
                this.onFail = onFail;
            }

            public override FSharpAsync<Unit> Invoke(string token)
            {
                // String.Equals with null is true only when the token is null, so any non-null
                // token counts as success, including an empty string. A null token from the remote
                // call takes the fail path.
                if (!String.Equals(token, null))
                {
                    onSuccess.Invoke(token);

                    // Both branches finish with an already completed async, so the bound login
                    // computation ends right after the matching callback has run.
                    return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
                }

                onFail.Invoke(null);

                return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
            }
        }

        [Serializable]
        internal sealed class TokenBindStep : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
        {
            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public FSharpAsync<string> computation;

            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public FSharpFunc<string, FSharpAsync<Unit>> binder;

            [global::System.Diagnostics.DebuggerNonUserCode]
            internal TokenBindStep(FSharpAsync<string> computation, FSharpFunc<string, FSharpAsync<Unit>> binder)
            {
                this.computation = computation;
                this.binder = binder;
            }

            public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt)
            {
                // Bind waits for the remote token computation and then hands its string result to
                // the binder, which is a TokenContinuation.
                return AsyncPrimitives.Bind(ctxt, computation, binder);
            }
        }

        [Serializable]
        internal sealed class LoginAttemptAsync : FSharpFunc<Unit, FSharpAsync<Unit>>
        {
            public Cloudtoid.Interprocess.IPublisher pClient;

            /// <summary>
            /// Shared lookup of pending remote requests keyed by request Guid. Each entry pairs a
            /// callback that takes the untyped result with a callback that takes an exception.
            /// </summary>
            public Dictionary<Guid, Tuple<FSharpFunc<object, Unit>, FSharpFunc<Exception, Unit>>> callbackDictionary;

            public FSharpFunc<string, Unit> onSuccess;

            public FSharpFunc<Unit, Unit> onFail;

            public LoginModel loginModel;

            [global::System.Diagnostics.DebuggerNonUserCode]
            internal LoginAttemptAsync(Cloudtoid.Interprocess.IPublisher pClient, Dictionary<Guid, Tuple<FSharpFunc<object, Unit>, FSharpFunc<Exception, Unit>>> callbackDictionary, FSharpFunc<string, Unit> onSuccess, FSharpFunc<Unit, Unit> onFail, LoginModel loginModel)
            {
                this.pClient = pClient;
                this.callbackDictionary = callbackDictionary;
                this.onSuccess = onSuccess;
                this.onFail = onFail;
                this.loginModel = loginModel;
            }

            public override FSharpAsync<Unit> Invoke(Unit unitVar)
            {
                // A fresh Guid is created for each attempt, so two login attempts in flight never
                // share a request key. The call passes the operation name "LoginAttempt", an empty
                // string and the login model.
                FSharpAsync<string> computation = App.InvokeRemoteAsync<LoginModel, string>(this.pClient, this.callbackDictionary, Guid.NewGuid(), "LoginAttempt", "", this.loginModel);

                FSharpFunc<string, FSharpAsync<Unit>> binder = new TokenContinuation(this.onSuccess, this.onFail);

                // Chains the remote call into the token check without running anything yet. The
                // work starts only when the returned async is started.
                return AsyncPrimitives.MakeAsync(new TokenBindStep(computation, binder));
            }
        }

        [Serializable]
        internal sealed class FailOnExceptionHandler : FSharpFunc<Exception, FSharpOption<FSharpAsync<Unit>>>
        {
            public FSharpFunc<Unit, Unit> onFail;

            [global::System.Diagnostics.DebuggerNonUserCode]
            internal FailOnExceptionHandler(FSharpFunc<Unit, Unit> onFail)
            {
                this.onFail = onFail;
            }

            public override FSharpOption<FSharpAsync<Unit>> Invoke(Exception exn)
            {
                // Every exception, whatever its type, is reported through the same argument-less
                // fail callback, so the caller cannot tell a network or decode failure from a null
                // token.
                onFail.Invoke(null);

                // Returning Some marks the exception as handled, so the async completes normally
                // instead of rethrowing. Returning None would let the exception escape to the code
                // that started it.
                return FSharpOption<FSharpAsync<Unit>>.Some(ExtraTopLevelOperators.DefaultAsyncBuilder.Zero());
            }
        }

        [Serializable]
        internal sealed class TryWithFailHandler : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
        {
            public FSharpFunc<Unit, Unit> onFail;

            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public FSharpAsync<Unit> computation;

            [global::System.Diagnostics.DebuggerNonUserCode]
            internal TryWithFailHandler(FSharpFunc<Unit, Unit> onFail, FSharpAsync<Unit> computation)
            {
                this.onFail = onFail;
                this.computation = computation;
            }

            public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt)
            {
                // TryWith covers the whole login computation, including exceptions raised by the
                // success or fail callbacks that TokenContinuation invokes.
                return AsyncPrimitives.TryWith(ctxt, computation, new FailOnExceptionHandler(onFail));
            }
        }

        [Serializable]
        internal sealed class LoginDispatchAsync : FSharpFunc<Unit, FSharpAsync<Unit>>
        {
            public Cloudtoid.Interprocess.IPublisher pClient;

            public Dictionary<Guid, Tuple<FSharpFunc<object, Unit>, FSharpFunc<Exception, Unit>>> callbackDictionary;

            public FSharpFunc<string, Unit> onSuccess;

            public FSharpFunc<Unit, Unit> onFail;

            public LoginModel loginModel;

            [global::System.Diagnostics.DebuggerNonUserCode]
            internal LoginDispatchAsync(Cloudtoid.Interprocess.IPublisher pClient, Dictionary<Guid, Tuple<FSharpFunc<object, Unit>, FSharpFunc<Exception, Unit>>> callbackDictionary, FSharpFunc<string, Unit> onSuccess, FSharpFunc<Unit, Unit> onFail, LoginModel loginModel)
            {
                this.pClient = pClient;
                this.callbackDictionary = callbackDictionary;
                this.onSuccess = onSuccess;
                this.onFail = onFail;
                this.loginModel = loginModel;
            }

            public override FSharpAsync<Unit> Invoke(Unit unitVar)
            {
                // Delay defers building the remote request until the async runs. An exception
                // thrown while the request is being set up is then still inside the try-with that
                // wraps it.
                FSharpAsync<Unit> computation = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>(new LoginAttemptAsync(this.pClient, this.callbackDictionary, this.onSuccess, this.onFail, this.loginModel));

                return AsyncPrimitives.MakeAsync(new TryWithFailHandler(this.onFail, computation));
            }
        }

        [Serializable]
        [global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Auto, CharSet = global::System.Runtime.InteropServices.CharSet.Auto)]
        [global::System.Runtime.CompilerServices.SpecialName]
        [CompilationMapping(SourceConstructFlags.Closure)]
        internal sealed class CoreClientProxy : ICoreClient<CoreModel, CoreMsg>
        {
            /// <summary>
            /// Raised with a tuple of two models and the message. The same event instance is shared
            /// with the request handling objects, which receive it from their constructors.
            /// </summary>
            public FSharpEvent<Tuple<CoreModel, CoreModel, CoreMsg>> msgEvents;

            public FSharpEvent<Tuple<CoreModel, Exception>> errorEvents;

            public Cloudtoid.Interprocess.ISubscriber sServer;

            public Cloudtoid.Interprocess.IPublisher pClient;

            public Dictionary<Guid, Tuple<FSharpFunc<object, Unit>, FSharpFunc<Exception, Unit>>> callbackDictionary;

            /// <summary>
            /// Mutable cell that holds the latest model. The proxy only reads it, so its contents
            /// change only where other holders of the same cell assign to it.
            /// </summary>
            public FSharpRef<CoreModel> model;

            internal CoreClientProxy(FSharpEvent<Tuple<CoreModel, CoreModel, CoreMsg>> msgEvents, FSharpEvent<Tuple<CoreModel, Exception>> errorEvents, Cloudtoid.Interprocess.ISubscriber sServer, Cloudtoid.Interprocess.IPublisher pClient, Dictionary<Guid, Tuple<FSharpFunc<object, Unit>, FSharpFunc<Exception, Unit>>> callbackDictionary, FSharpRef<CoreModel> model)
            {
                this.msgEvents = msgEvents;
                this.errorEvents = errorEvents;
                this.sServer = sServer;
                this.pClient = pClient;
                this.callbackDictionary = callbackDictionary;
                this.model = model;
            }

            /// <summary>
            /// Returns whatever the shared cell holds at the moment of the call. Two reads can
            /// therefore return different models if the cell is updated in between.
            /// </summary>
            CoreModel ICoreClient<CoreModel, CoreMsg>.Model => this.model.contents;

            IEvent<FSharpHandler<Tuple<CoreModel, CoreModel, CoreMsg>>, Tuple<CoreModel, CoreModel, CoreMsg>> ICoreClient<CoreModel, CoreMsg>.Events => this.msgEvents.Publish;

            IEvent<FSharpHandler<Tuple<CoreModel, Exception>>, Tuple<CoreModel, Exception>> ICoreClient<CoreModel, CoreMsg>.Error => this.errorEvents.Publish;

            void ICoreClient<CoreModel, CoreMsg>.Dispatch(CoreMsg msg)
            {
                // Tag 9 is the case that the next line casts to CoreMsg.LoginAttempt. That case
                // carries callbacks, which are handled inside this process, so it is turned into a
                // remote request rather than sent as a dispatch message.
                if (msg.Tag == 9)
                {
                    CoreMsg.LoginAttempt loginAttempt = (CoreMsg.LoginAttempt)(object)msg;

                    FSharpFunc<string, Unit> onSuccess = loginAttempt.onSuccess;

                    FSharpFunc<Unit, Unit> onFail = loginAttempt.onFail;

                    LoginModel item = loginAttempt.Item1;

                    FSharpAsync<Unit> computation = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>(new LoginDispatchAsync(this.pClient, this.callbackDictionary, onSuccess, onFail, item));

                    // StartImmediate runs the login computation on the calling thread until its
                    // first asynchronous wait. Dispatch returns after that point, and the
                    // callbacks fire later when the reply arrives.
                    FSharpAsync.StartImmediate(computation, (FSharpOption<global::System.Threading.CancellationToken>)null);

                    return;
                }

                var ipcClientMessage = IPCClientMessage.NewDispatch(msg);
                try
                {
                    // The message is encoded as JSON with an indent of 4 and the extra coders from
                    // WelsaRen.Config.extra, then turned into bytes with Encoding.Default, so
                    // the service must decode with the same coders and encoding. A false return
                    // from TryEnqueue, such as when the queue is full, is ignored and the message
                    // is dropped.
                    pClient.TryEnqueue(Encoding.Default.GetBytes(Encode.Auto.toString(4, ipcClientMessage, null, FSharpOption<ExtraCoders>.Some(WelsaRen.Config.extra), null)));
                }
                catch (Exception by)
                {
                    // A thrown object that is not an Exception arrives wrapped in
                    // RuntimeWrappedException, and unwrapping it gives the real value. Only the
                    // message that failed is printed, not the exception.
                    object @as = by is global::System.Runtime.CompilerServices.RuntimeWrappedException wrapped ? wrapped.WrappedException : by;
                    Exception ex = (Exception)@as;

                    PrintfModule.PrintFormatLineToTextWriter(Console.Out, new PrintfFormat<FSharpFunc<IPCClientMessage, Unit>, TextWriter, Unit, Unit, IPCClientMessage>("Failed to dispatch %A")).Invoke(ipcClientMessage);
                }
            }

            void global::System.IDisposable.Dispose()
            {
                // The subscriber is disposed before the publisher. Both instances are shared with
                // the other objects built from the same constructor arguments, so they cannot be
                // used anywhere else after this.
                sServer.Dispose();

                pClient.Dispose();
            }
        }

        [Serializable]
        internal sealed class TokenSelector : FSharpFunc<TokenResult, string>
        {
            [global::System.Diagnostics.DebuggerNonUserCode]
            internal TokenSelector()
            {
            }

            public override string Invoke(TokenResult l)
            {
                // Pulls the token string out of a TokenResult so that an optional TokenResult can
                // be mapped to an optional token.
                return l.Token;
            }

            /// <summary>
            /// One shared instance is reused for every mapping, because the selector holds no
            /// state.
            /// </summary>
            internal static readonly TokenSelector Selector = new TokenSelector();
        }

        [Serializable]
        internal sealed class EventLogger : FSharpFunc<EventType, Unit>
        {
            public ICoreClient<CoreModel, CoreMsg> coreClientProxy;

            [global::System.Diagnostics.DebuggerNonUserCode]
            internal EventLogger(ICoreClient<CoreModel, CoreMsg> coreClientProxy)
            {
                this.coreClientProxy = coreClientProxy;
            }

            public override Unit Invoke(EventType @event)
            {
                // The model is read through the interface rather than from a cell, so a logger
                // built around any ICoreClient sees that client's current model.
                object obj = coreClientProxy.Model;

                // While no model is present yet, the event is dropped silently and nothing is
                // sent.
                if (!LanguagePrimitives.HashCompare.GenericEqualityIntrinsic(obj, (object)null))
                { 
                    // The TokenResult option in ddo is mapped to its token string, so the API
                    // receives None when ddo is None. asResult turns a failure into a Result
                    // value, and Ignore then throws that Result away, so a failed event post never
                    // surfaces.
                    FSharpAsync<Unit> computation = FSharpAsync.Ignore<FSharpResult<Unit, Exception>>(WelsaRen.CoreTypes.asResult<Unit>(WelsaRen.CoreTypes.API.Event.Invoke(new Tuple<FSharpOption<string>, EventType>(OptionModule.Map<TokenResult, string>(TokenSelector.Selector, coreClientProxy.Model.ddo), @event))));

                    // Fire-and-forget on the thread pool, so logging an event never blocks or
                    // slows the caller.
                    FSharpAsync.Start(computation, (FSharpOption<global::System.Threading.CancellationToken>)null);

                    return null;
                }

                return null;
            }
        }

        [Serializable]
        internal sealed class ClientEventLoop : FSharpFunc<Unit, FSharpAsync<Unit>>
        {
            /// <summary>
            /// Shared cell through which the created proxy is published to other code that holds
            /// the same reference.
            /// </summary>
            public FSharpRef<ICoreClient<CoreModel, CoreMsg>> coreClient;

            public FSharpEvent<Tuple<CoreModel, CoreModel, CoreMsg>> msgEvents;

            public FSharpEvent<Tuple<CoreModel, Exception>> errorEvents;

            public Cloudtoid.Interprocess.ISubscriber sServer;

            public Cloudtoid.Interprocess.IPublisher pClient;

            public Dictionary<Guid, Tuple<FSharpFunc<object, Unit>, FSharpFunc<Exception, Unit>>> callbackDictionary;

            public FSharpRef<CoreModel> model;

            [global::System.Diagnostics.DebuggerNonUserCode]
            internal ClientEventLoop(FSharpRef<ICoreClient<CoreModel, CoreMsg>> coreClient, FSharpEvent<Tuple<CoreModel, CoreModel, CoreMsg>> msgEvents, FSharpEvent<Tuple<CoreModel, Exception>> errorEvents, Cloudtoid.Interprocess.ISubscriber sServer, Cloudtoid.Interprocess.IPublisher pClient, Dictionary<Guid, Tuple<FSharpFunc<object, Unit>, FSharpFunc<Exception, Unit>>> callbackDictionary, FSharpRef<CoreModel> model)
            {
                this.coreClient = coreClient;
                this.msgEvents = msgEvents;
                this.errorEvents = errorEvents;
                this.sServer = sServer;
                this.pClient = pClient;
                this.callbackDictionary = callbackDictionary;
                this.model = model;
            }

            public override FSharpAsync<Unit> Invoke(Unit _arg34)
            {
                ICoreClient<CoreModel, CoreMsg> implResult = new CoreClientProxy(this.msgEvents, this.errorEvents, this.sServer, this.pClient, this.callbackDictionary, this.model);
                // The logger is installed globally before the proxy is published in coreClient, so
                // events logged from this point on already go through this proxy's model.
                WelsaRen.CoreState.logEvent = new EventLogger(implResult);

                // Assigning the cell is what makes the proxy visible to other holders of the
                // reference. Until this runs, they still see the cell's earlier contents.
                this.coreClient.contents = implResult;
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
            }
        }

        [Serializable]
        internal sealed class AsyncStartWrapper : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
        {
            public FSharpAsync<Unit> initModelAsync;

            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public FSharpFunc<Unit, FSharpAsync<Unit>> binder;

            [global::System.Diagnostics.DebuggerNonUserCode]
            internal AsyncStartWrapper(FSharpAsync<Unit> initModelAsync, FSharpFunc<Unit, FSharpAsync<Unit>> binder)
            {
                this.initModelAsync = initModelAsync;
                this.binder = binder;
            }

            public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt)
            {
                // Runs initModelAsync first and calls the binder only when it completes
                // successfully. An exception from initModelAsync skips the binder.
                return AsyncPrimitives.Bind<Unit, Unit>(ctxt, this.initModelAsync, this.binder);
            }
        }
    }
}
