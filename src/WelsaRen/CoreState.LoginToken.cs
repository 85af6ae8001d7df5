/*
 * Builds the asynchronous login chain out of F# closure objects. LoginAsync wraps a delayed
 * StoreTokenAndLoadDevices in TryLogin, so an exception anywhere in the chain is routed to
 * LoginFailureHandler. When the chain runs, it writes the device id and token to
 * model.ddl.Storage, calls onSuccess, and runs DevicesWorkflow to get a device map. It then passes
 * that map to UpdateMappedPaths, which registers a "/<deviceId>" path and yields an AsyncUpdate
 * message carrying ApplyDevices. The other closures return a fixed message, swap a peer's API
 * inside an option, wait before a hub status check, or turn a failed command's exception into a
 * default message.
 */
using System;
using System.Diagnostics;
using static WelsaRen.Dependencies;
using Fabulous;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Shared;

namespace WelsaRen
{
    public static partial class CoreState
    {
        internal sealed partial class ApplyDevices : FSharpFunc<CoreTypes.CoreModel, Tuple<CoreTypes.CoreModel, FSharpList<FSharpFunc<FSharpFunc<CoreTypes.CoreMsg, Unit>, Unit>>>>
        {
            /// <summary>
            /// Takes the current model and returns a copied CoreModel plus one command. Every slot
            /// is carried over except four: the token (wrapped in Some), mappedPaths, newDevices,
            /// and the fifteenth argument, which is forced to false. These fields are not set in
            /// this part of the class; UpdateMappedPaths passes them in when it builds the
            /// AsyncUpdate message.
            /// </summary>
            public override Tuple<CoreTypes.CoreModel, FSharpList<FSharpFunc<FSharpFunc<CoreTypes.CoreMsg, Unit>, Unit>>> Invoke(
                CoreTypes.CoreModel model
                )
            {
                // Writes only to the console, so removing it does not change the model or the
                // commands.
                Console.WriteLine("Calling SendId from Login");
                // CoreModel is rebuilt rather than changed in place, so the model that was passed
                // in stays as it was. Cmd.ofMsg makes a single-message command, so the bridge
                // SendId message is dispatched only after this new model is returned.
                return new Tuple<CoreTypes.CoreModel, FSharpList<FSharpFunc<FSharpFunc<CoreTypes.CoreMsg, Unit>, Unit>>>(
                    new CoreTypes.CoreModel(model.ddf, 
                                model.ddg, 
                                model.ddh, 
                                model.ddi, 
                                model.ddj, 
                                model.ddk, 
                                model.ddl, 
                                model.ddm, 
                                model.ddn, 
                                FSharpOption<Shared.TokenResult>.Some(token), 
                                mappedPaths, 
                                model.ddq,
                                newDevices,
                                model.dds,
                                false,
                                model.ddu,
                                model.ddv,
                                model.ddw),
                    Cmd.ofMsg<CoreTypes.CoreMsg>(CoreTypes.CoreMsg.NewBridgeMsg(
                                Shared.BridgeMessages.ClientBridgeMsg.SendId
                            )
                        )
                    );
            }
        }

        /// <summary>
        /// Finishes an async computation straight away with the message it was built with;
        /// UpdateMappedPaths uses it to hand its AsyncUpdate message back to the chain.
        /// </summary>
        [Serializable]
        internal sealed class ReturnMsgAsync : FSharpFunc<AsyncActivation<CoreTypes.CoreMsg>, AsyncReturn>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public CoreTypes.CoreMsg value;

            [DebuggerNonUserCode]
            internal ReturnMsgAsync(CoreTypes.CoreMsg value)
            {
                this.value = value;
            }

            /// <summary>
            /// Success completes the activation with value at once; there is no waiting and no
            /// failure path.
            /// </summary>
            public override AsyncReturn Invoke(AsyncActivation<CoreTypes.CoreMsg> ctxt)
            {
                return AsyncActivation<CoreTypes.CoreMsg>.Success(ctxt, value);
            }
        }

        /// <summary>
        /// Binder that runs after the device map is loaded; it receives that map from
        /// BindDevicesMsg. Because it runs inside the computation guarded by TryLogin, a storage or
        /// mount call that throws here also ends in loginError.
        /// </summary>
        [Serializable]
        internal sealed class UpdateMappedPaths : FSharpFunc<FSharpMap<Guid, Device>, FSharpAsync<CoreTypes.CoreMsg>>
        {
            /// <summary>
            /// Both fields are captured when StoreTokenAndLoadDevices builds this binder, so the
            /// token is the one that was just stored.
            /// </summary>
            public Shared.TokenResult token;

            public CoreTypes.CoreModel model;

            [DebuggerNonUserCode]
            internal UpdateMappedPaths(Shared.TokenResult token, CoreTypes.CoreModel model)
            {
                this.token = token;
                this.model = model;
            }

            /// <summary>
            /// Reads the stored path map, adds this device, and writes the map back before touching
            /// dds. The map it built is also passed on to ApplyDevices, so storage and the model
            /// end up with the same entries.
            /// </summary>
            public override FSharpAsync<CoreTypes.CoreMsg> Invoke(FSharpMap<Guid, Device> newDevices)
            {
                var newMappedPaths = model.ddl.Storage.GetMappedPaths();
                var key = token.DeviceId;
                // The "/%s" format puts a slash in front of the id text; for example, the Guid
                // 1b4e28ba-2fa1-11d2-883f-0016d3cca427 becomes
                // "/1b4e28ba-2fa1-11d2-883f-0016d3cca427".
                var value = PrintfModule.PrintFormatToStringThen<FSharpFunc<string, string>>(new PrintfFormat<FSharpFunc<string, string>, Unit, string, string, string>("/%s")).Invoke(token.DeviceId.ToString());
                // FSharpMap.Add returns a new map and replaces any existing entry for the same
                // key, so logging in again with the same device id overwrites its path instead of
                // adding a duplicate.
                var updatedNewMappedPaths = newMappedPaths.Add(key, value);
                model.ddl.Storage.SetMappedPaths(updatedNewMappedPaths);
                // Builds the same "/<deviceId>" string as value, so the mount path and the stored
                // path match.
                string devicePath = PrintfModule.PrintFormatToStringThen<FSharpFunc<string, string>>(new PrintfFormat<FSharpFunc<string, string>, Unit, string, string, string>("/%s")).Invoke(token.DeviceId.ToString());
                // Links the device path to the display path "/This Device", which the same "/%s"
                // format produces from the literal "This Device".
                model.dds.AddMountNormalizedPath(devicePath, PrintfModule.PrintFormatToStringThen<FSharpFunc<string, string>>(new PrintfFormat<FSharpFunc<string, string>, Unit, string, string, string>("/%s")).Invoke("This Device"));
                // Gives the device path an icon taken from model.ddl.DeviceType; the second
                // IconOverrides argument is passed as null.
                model.dds.AddMountIconOverides(devicePath, new IconOverrides(FSharpOption<Shared.Icon>.Some(Shared.Icon.NewDevice(model.ddl.DeviceType)), null));
                // Sends the three values ApplyDevices needs through the message rather than
                // changing the model here, because this code only sees the model captured at login
                // time.
                CoreTypes.CoreMsg UpdatePeers = CoreTypes.CoreMsg.NewAsyncUpdate(new ApplyDevices(token, newDevices, updatedNewMappedPaths));
                // The message is wrapped as an async that succeeds at once, which matches the
                // FSharpAsync result a bind step must return.
                return AsyncPrimitives.MakeAsync<CoreTypes.CoreMsg>(
                    new ReturnMsgAsync(UpdatePeers)
                );
            }
        }

        /// <summary>
        /// Joins the device-loading computation to its binder: the binder gets the loaded map, and
        /// the binder's message becomes the result.
        /// </summary>
        [Serializable]
        internal sealed class BindDevicesMsg : FSharpFunc<AsyncActivation<CoreTypes.CoreMsg>, AsyncReturn>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpAsync<FSharpMap<Guid, Device>> computation;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<FSharpMap<Guid, Device>, FSharpAsync<CoreTypes.CoreMsg>> binder;

            [DebuggerNonUserCode]
            internal BindDevicesMsg(FSharpAsync<FSharpMap<Guid, Device>> computation, FSharpFunc<FSharpMap<Guid, Device>, FSharpAsync<CoreTypes.CoreMsg>> binder)
            {
                this.computation = computation;
                this.binder = binder;
            }

            public override AsyncReturn Invoke(AsyncActivation<CoreTypes.CoreMsg> ctxt)
            {
                // If computation fails, binder is never called and the exception goes to the
                // enclosing TryWith.
                return AsyncPrimitives.Bind<CoreTypes.CoreMsg, FSharpMap<Guid, Device>>(ctxt, computation, binder);
            }
        }

        /// <summary>
        /// Body of the delayed login step; it runs only when the async is started, not when
        /// LoginAsync builds it.
        /// </summary>
        [Serializable]
        internal sealed class StoreTokenAndLoadDevices : FSharpFunc<Unit, FSharpAsync<CoreTypes.CoreMsg>>
        {
            public Shared.TokenResult token;

            public CoreTypes.CoreModel model;

            public FSharpFunc<string, Unit> onSuccess;

            [DebuggerNonUserCode]
            internal StoreTokenAndLoadDevices(Shared.TokenResult token, CoreTypes.CoreModel model, FSharpFunc<string, Unit> onSuccess)
            {
                this.token = token;
                this.model = model;
                this.onSuccess = onSuccess;
            }

            /// <summary>
            /// The order matters here. Credentials are stored first, then onSuccess is called, then
            /// the device load is chained. If onSuccess throws, the credentials are already stored
            /// but no devices are loaded, and loginError handles the failure.
            /// </summary>
            public override FSharpAsync<CoreTypes.CoreMsg> Invoke(Unit unitVar)
            {
                // Storage.Set is a curried function of key and value; InvokeFast applies both
                // strings in one call.
                FSharpFunc<string, string>.InvokeFast<Unit>(model.ddl.Storage.Set, "DeviceId", token.DeviceId.ToString());
                // Stores the token text under the "Password" key, next to the device id stored
                // under "DeviceId".
                FSharpFunc<string, string>.InvokeFast<Unit>(model.ddl.Storage.Set, "Password", token.Token);
                onSuccess.Invoke(token.Token);
                // Delay means DevicesWorkflow does no work until the bind runs it, so its side
                // effects happen in order after the storage writes above.
                FSharpAsync<FSharpMap<Guid, Device>> loadDevices = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<FSharpMap<Guid, Device>>(new DevicesWorkflow(token, model));
                FSharpFunc<FSharpMap<Guid, Device>, FSharpAsync<CoreTypes.CoreMsg>> updatePaths = new UpdateMappedPaths(token, model);
                // Returns the bound computation; its final message is whatever UpdateMappedPaths
                // yields.
                return AsyncPrimitives.MakeAsync<CoreTypes.CoreMsg>(
                    new BindDevicesMsg(
                        loadDevices,
                        updatePaths)
                    );
            }
        }

        /// <summary>
        /// A model update that only sets the fifteenth CoreModel argument to false and issues no
        /// commands.
        /// </summary>
        [Serializable]
        internal sealed class ClearLoginFlag : FSharpFunc<CoreTypes.CoreModel, Tuple<CoreTypes.CoreModel, FSharpList<FSharpFunc<FSharpFunc<CoreTypes.CoreMsg, Unit>, Unit>>>>
        {
            [DebuggerNonUserCode]
            internal ClearLoginFlag()
            {
            }

            /// <summary>
            /// Copies every other slot unchanged; the same slot is the one ApplyDevices sets to
            /// false.
            /// </summary>
            public override Tuple<CoreTypes.CoreModel, FSharpList<FSharpFunc<FSharpFunc<CoreTypes.CoreMsg, Unit>, Unit>>> Invoke(CoreTypes.CoreModel model)
            {
                return new Tuple<CoreTypes.CoreModel, FSharpList<FSharpFunc<FSharpFunc<CoreTypes.CoreMsg, Unit>, Unit>>>(
                    new CoreTypes.CoreModel(
                        model.ddf, 
                        model.ddg, 
                        model.ddh, 
                        model.ddi, 
                        model.ddj, 
                        model.ddk, 
                        model.ddl, 
                        model.ddm, 
                        model.ddn, 
                        model.ddo, 
                        model.ddp, 
                        model.ddq, 
                        model.ddr,
                        model.dds,
                        false,
                        model.ddu,
                        model.ddv,
                        model.ddw),
                    FSharpList<FSharpFunc<FSharpFunc<CoreTypes.CoreMsg, Unit>, Unit>>.Empty
                    );
            }

            /// <summary>
            /// Holds no state, so one shared instance serves every use.
            /// </summary>
            internal static readonly ClearLoginFlag Instance = new ClearLoginFlag();
        }

        [Serializable]
        internal sealed partial class ReturnValue : FSharpFunc<AsyncActivation<CoreTypes.CoreMsg>, AsyncReturn>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public CoreTypes.CoreMsg value;

            [DebuggerNonUserCode]
            internal ReturnValue(CoreTypes.CoreMsg value)
            {
                this.value = value;
            }
            /// <summary>
            /// Completes immediately with the stored message, just like ReturnMsgAsync and
            /// ReturnStatusMsg.
            /// </summary>
            public override AsyncReturn Invoke(AsyncActivation<CoreTypes.CoreMsg> ctxt)
            {
                return AsyncActivation<CoreTypes.CoreMsg>.Success(ctxt, value);
            }
        }

        /// <summary>
        /// Turns any exception from the login chain into the message produced by loginError, after passing
        /// onFail. Because it always returns Some, no exception from that chain propagates to the
        /// caller.
        /// </summary>
        [Serializable]
        internal sealed class LoginFailureHandler : FSharpFunc<Exception, FSharpOption<FSharpAsync<CoreTypes.CoreMsg>>>
        {
            /// <summary>
            /// Passed to loginError together with the exception; this handler does not call it
            /// itself.
            /// </summary>
            public FSharpFunc<Unit, Unit> onFail;

            [DebuggerNonUserCode]
            internal LoginFailureHandler(FSharpFunc<Unit, Unit> onFail)
            {
                this.onFail = onFail;
            }

            /// <summary>
            /// Runs for each exception that reaches TryWith in TryLogin, including ones thrown by
            /// the storage writes, onSuccess, the device load and UpdateMappedPaths.
            /// </summary>
            public override FSharpOption<FSharpAsync<CoreTypes.CoreMsg>> Invoke(Exception exn)
            {
                return FSharpOption<FSharpAsync<CoreTypes.CoreMsg>>.Some(loginError(onFail, exn));
            }
        }

        /// <summary>
        /// Wraps the whole login computation in TryWith, so a failure ends in a message instead of
        /// failing the async.
        /// </summary>
        [Serializable]
        internal sealed class TryLogin : FSharpFunc<AsyncActivation<CoreTypes.CoreMsg>, AsyncReturn>
        {
            public FSharpFunc<Unit, Unit> onFail;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpAsync<CoreTypes.CoreMsg> computation;

            [DebuggerNonUserCode]
            internal TryLogin(FSharpFunc<Unit, Unit> onFail, 
                FSharpAsync<CoreTypes.CoreMsg> computation)
            {
                this.onFail = onFail;
                this.computation = computation;
            }

            public override AsyncReturn Invoke(AsyncActivation<CoreTypes.CoreMsg> ctxt)
            {
                // The handler is created fresh for each run and captures onFail.
                return AsyncPrimitives.TryWith<CoreTypes.CoreMsg>(ctxt, computation,
                    new LoginFailureHandler(onFail));
            }
        }

        /// <summary>
        /// Entry closure of the login chain; it captures everything the later steps need and only
        /// builds the computation when it is invoked.
        /// </summary>
        [Serializable]
        internal sealed class LoginAsync : FSharpFunc<Unit, FSharpAsync<CoreTypes.CoreMsg>>
        {
            public Shared.TokenResult token;

            public CoreTypes.CoreModel model;

            public FSharpFunc<string, Unit> onSuccess;

            public FSharpFunc<Unit, Unit> onFail;

            [DebuggerNonUserCode]
            internal LoginAsync(Shared.TokenResult token, CoreTypes.CoreModel model, FSharpFunc<string, Unit> onSuccess, FSharpFunc<Unit, Unit> onFail)
            {
                this.token = token;
                this.model = model;
                this.onSuccess = onSuccess;
                this.onFail = onFail;
            }

            /// <summary>
            /// Returns a computation that has not started; nothing is stored and onSuccess is not
            /// called until that computation runs.
            /// </summary>
            public override FSharpAsync<CoreTypes.CoreMsg> Invoke(Unit unitVar)
            {
                // Without Delay, StoreTokenAndLoadDevices would run right here, outside TryWith,
                // and its exceptions would escape LoginFailureHandler.
                FSharpAsync<CoreTypes.CoreMsg> storeToken = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<CoreTypes.CoreMsg>(new StoreTokenAndLoadDevices(token, model, onSuccess));
                return AsyncPrimitives.MakeAsync<CoreTypes.CoreMsg>(
                    new TryLogin(
                        onFail, 
                        storeToken
                        )
                    );
            }
        }

        /// <summary>
        /// Maps a peer to a copy whose sixth constructor argument is replaced by api; the other
        /// eight slots are copied as they are.
        /// </summary>
        [Serializable]
        internal sealed class SetPeerApi : FSharpFunc<CoreTypes.Peer, CoreTypes.Peer>
        {
            public CoreTypes.IPeerAPI api;

            [DebuggerNonUserCode]
            internal SetPeerApi(CoreTypes.IPeerAPI api)
            {
                this.api = api;
            }

            /// <summary>
            /// Builds a new Peer, so a peer that other code already holds keeps its old API.
            /// </summary>
            public override CoreTypes.Peer Invoke(CoreTypes.Peer peer)
            {
                return new CoreTypes.Peer(
                    peer.dbx,
                    peer.dby,
                    peer.dbz,
                    peer.dca,
                    peer.dcb,
                    api,
                    peer.dcd,
                    peer.dce,
                    peer.dcf
                );
            }
        }

        /// <summary>
        /// Lifts a peer mapping to an optional peer.
        /// </summary>
        [Serializable]
        internal sealed class MapPeerOption : FSharpFunc<FSharpOption<CoreTypes.Peer>, FSharpOption<CoreTypes.Peer>>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<CoreTypes.Peer, CoreTypes.Peer> mapping;

            [DebuggerNonUserCode]
            internal MapPeerOption(FSharpFunc<CoreTypes.Peer, CoreTypes.Peer> mapping)
            {
                this.mapping = mapping;
            }

            /// <summary>
            /// With OptionModule.Map, None stays None, and Some peer becomes Some of the mapped
            /// peer.
            /// </summary>
            public override FSharpOption<CoreTypes.Peer> Invoke(FSharpOption<CoreTypes.Peer> option)
            {
                return OptionModule.Map<CoreTypes.Peer, CoreTypes.Peer>(mapping, option);
            }
        }

        /// <summary>
        /// Completes immediately with the status message chosen by CheckHubStatusStep.
        /// </summary>
        [Serializable]
        internal sealed class ReturnStatusMsg : FSharpFunc<AsyncActivation<CoreTypes.CoreMsg>, AsyncReturn>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public CoreTypes.CoreMsg value;

            [DebuggerNonUserCode]
            internal ReturnStatusMsg(CoreTypes.CoreMsg value)
            {
                this.value = value;
            }

            public override AsyncReturn Invoke(AsyncActivation<CoreTypes.CoreMsg> ctxt)
            {
                return AsyncActivation<CoreTypes.CoreMsg>.Success(ctxt, value);
            }
        }

        /// <summary>
        /// Continuation run after the sleep in DelayedHubCheck; it produces a CheckHubStatus
        /// message.
        /// </summary>
        [Serializable]
        internal sealed class CheckHubStatusStep : FSharpFunc<Unit, FSharpAsync<CoreTypes.CoreMsg>>
        {
            [DebuggerNonUserCode]
            internal CheckHubStatusStep()
            {
            }

            public override FSharpAsync<CoreTypes.CoreMsg> Invoke(Unit _arg1)
            {
                // CheckHubStatus is a case without fields, so the same value is returned every
                // time.
                CoreTypes.CoreMsg newCheckHubStatus = CoreTypes.CoreMsg.CheckHubStatus;
                return AsyncPrimitives.MakeAsync<CoreTypes.CoreMsg>(new ReturnStatusMsg(newCheckHubStatus));
            }

            /// <summary>
            /// Holds no state, so DelayedHubCheck can reuse this one instance.
            /// </summary>
            internal static readonly CheckHubStatusStep Instance = new CheckHubStatusStep();
        }

        /// <summary>
        /// Sequences the sleep and the status-check continuation; the continuation starts only
        /// after the sleep has finished.
        /// </summary>
        [Serializable]
        internal sealed class BindSleep : FSharpFunc<AsyncActivation<CoreTypes.CoreMsg>, AsyncReturn>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpAsync<Unit> computation;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<Unit, FSharpAsync<CoreTypes.CoreMsg>> binder;

            [DebuggerNonUserCode]
            internal BindSleep(FSharpAsync<Unit> computation, FSharpFunc<Unit, FSharpAsync<CoreTypes.CoreMsg>> binder)
            {
                this.computation = computation;
                this.binder = binder;
            }

            public override AsyncReturn Invoke(AsyncActivation<CoreTypes.CoreMsg> ctxt)
            {
                // The Unit result of the sleep is passed to the binder, which ignores it.
                return AsyncPrimitives.Bind<CoreTypes.CoreMsg, Unit>(ctxt, computation, this.binder);
            }
        }

        /// <summary>
        /// Delayed body that waits and then yields CheckHubStatus, so each run of the async waits
        /// again in full.
        /// </summary>
        [Serializable]
        internal sealed class DelayedHubCheck : FSharpFunc<Unit, FSharpAsync<CoreTypes.CoreMsg>>
        {
            [DebuggerNonUserCode]
            internal DelayedHubCheck()
            {
            }

            public override FSharpAsync<CoreTypes.CoreMsg> Invoke(Unit unitVar)
            {
                // FSharpAsync.Sleep counts in milliseconds, so 30000 means 30 seconds; it waits
                // without blocking a thread.
                FSharpAsync<Unit> sleep = FSharpAsync.Sleep(30000);
                FSharpFunc<Unit, FSharpAsync<CoreTypes.CoreMsg>> checkStatus = CheckHubStatusStep.Instance;
                return AsyncPrimitives.MakeAsync<CoreTypes.CoreMsg>(
                    new BindSleep(sleep, checkStatus)
                    );
            }

            /// <summary>
            /// Shared stateless instance; the 30 second wait starts each time its computation runs,
            /// not when this instance is created.
            /// </summary>
            internal static readonly DelayedHubCheck Instance = new DelayedHubCheck();
        }

        /// <summary>
        /// Delay body that returns an async built earlier; the computation inside it starts only
        /// when the delayed async runs.
        /// </summary>
        [Serializable]
        internal sealed class DelayCmd : FSharpFunc<Unit, FSharpAsync<CoreTypes.CoreMsg>>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpAsync<CoreTypes.CoreMsg> aCmd;

            [DebuggerNonUserCode]
            internal DelayCmd(FSharpAsync<CoreTypes.CoreMsg> aCmd)
            {
                this.aCmd = aCmd;
            }

            /// <summary>
            /// Returns the same computation object each time; whether running it again repeats its
            /// effects depends on how aCmd was built.
            /// </summary>
            public override FSharpAsync<CoreTypes.CoreMsg> Invoke(Unit unitVar)
            {
                return aCmd;
            }
        }

        [Serializable]
        internal sealed partial class ReturnDefault : FSharpFunc<AsyncActivation<CoreTypes.CoreMsg>, AsyncReturn>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public CoreTypes.CoreMsg defaultCmd;

            [DebuggerNonUserCode]
            internal ReturnDefault(CoreTypes.CoreMsg defaultCmd)
            {
                this.defaultCmd = defaultCmd;
            }
            /// <summary>
            /// Succeeds with defaultCmd without running anything else.
            /// </summary>
            public override AsyncReturn Invoke(AsyncActivation<CoreTypes.CoreMsg> ctxt)
            {
                return AsyncActivation<CoreTypes.CoreMsg>.Success(ctxt, defaultCmd);
            }
        }

        /// <summary>
        /// The fallback for a command that fails: the exception is replaced with the message
        /// produced by defaultError from defaultCmd, so the update loop still receives a message.
        /// </summary>
        [Serializable]
        internal sealed class DefaultCmdHandler : FSharpFunc<Exception, FSharpOption<FSharpAsync<CoreTypes.CoreMsg>>>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public CoreTypes.CoreMsg defaultCmd;

            [DebuggerNonUserCode]
            internal DefaultCmdHandler(CoreTypes.CoreMsg defaultCmd)
            {
                this.defaultCmd = defaultCmd;
            }

            /// <summary>
            /// Every exception is mapped to Some, so the failed command still sends a message built
            /// by defaultError from defaultCmd and exn.
            /// </summary>
            public override FSharpOption<FSharpAsync<CoreTypes.CoreMsg>> Invoke(Exception exn)
            {
                return FSharpOption<FSharpAsync<CoreTypes.CoreMsg>>.Some(defaultError(defaultCmd, exn));
            }
        }

        [Serializable]
        internal sealed partial class GuardWithDefaultCmd : FSharpFunc<AsyncActivation<CoreTypes.CoreMsg>, AsyncReturn>
        {
            /// <summary>
            /// Message given to defaultError if computation throws.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public CoreTypes.CoreMsg defaultCmd;

            /// <summary>
            /// The command computation that is protected by the default message.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpAsync<CoreTypes.CoreMsg> computation;

            [DebuggerNonUserCode]
            internal GuardWithDefaultCmd(CoreTypes.CoreMsg defaultCmd, FSharpAsync<CoreTypes.CoreMsg> computation)
            {
                this.defaultCmd = defaultCmd;
                this.computation = computation;
            }
        }
    }
}
