/*
 * Turns a path into a share for a peer, and supplies the small async pieces used to wait for the
 * hub and to connect to a shared device, written out as F# closure classes. ShareForPath delays
 * ShareForPathBody, which resolves the path through pathMapper and then either fetches a known
 * share or checks the directory and creates one. The wait pieces share one FSharpRef<int> counter:
 * WaitStep sleeps and AddWaitedTime adds to it, and WaitLoopBody checks it against a limit. The
 * message filters match CoreMsg tuples for a given device, and BeginConnect, TakeConnectedPeer and
 * the Return* classes start, finish and return the peer connection.
 */
using System;
using System.IO;
using System.Diagnostics;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Collections;
using Shared;
using static WelsaRen.CoreTypes;
using BridgeMessages = Shared.BridgeMessages;

namespace WelsaRen
{
    public static partial class PeerAPI
    {
        internal sealed partial class ShareForPathBody : FSharpFunc<Unit, FSharpAsync<Tuple<string, Guid, FSharpList<ShareMember>>>>
        {
            /// <summary>
            /// Runs the body of the share lookup, returning an async that yields a name, a share
            /// Guid and the share members. It throws "Not found" right away when pathMapper gives
            /// None or the peer lacks the needed permission bit, so those failures happen before
            /// any async work begins.
            /// </summary>
            public override FSharpAsync<Tuple<string, Guid, FSharpList<ShareMember>>> Invoke(Unit unitVar)
            {
                FSharpOption<Tuple<Guid, long, string>> fSharpOption = PeerAPI.pathMapper(this.peer, this.coreClient.Model, this.initialPath);
                if ((object)fSharpOption == null)
                {
                }
                else
                {
                    FSharpOption<Tuple<Guid, long, string>> fSharpOption2 = fSharpOption;
                    // Item2 of the mapped tuple is the peer's permission bit mask (printed below),
                    // and Item3 is the mapped path used for every later lookup.
                    long item = fSharpOption2.Value.Item2;
                    string item2 = fSharpOption2.Value.Item3;
                    PrintfFormat<FSharpFunc<long, Unit>, TextWriter, Unit, Unit, long> arg = new PrintfFormat<FSharpFunc<long, Unit>, TextWriter, Unit, Unit, long>("Peer Permissions: %i");
                    PrintfModule.PrintFormatLineToTextWriter<FSharpFunc<long, Unit>>(Console.Out, arg).Invoke(item);
                    // Permission bit 16 must be set. For example, a mask of 17 gives 17 & 16 = 16
                    // and goes on, while 15 gives 0 and falls through to the "Not found" throw.
                    if ((item & 16L) == 16L)
                    {
                        // ddq maps the mapped path to a share Guid, and a hit means a share
                        // already exists for this path.
                        FSharpOption<Guid> fSharpOption3 = this.coreClient.Model.ddq.TryFind(item2);
                        FSharpOption<Guid> fSharpOption4;
                        if ((object)fSharpOption3 == null)
                        {
                        }
                        else
                        {
                            fSharpOption4 = fSharpOption3;
                            Guid value = fSharpOption4.Value;
                            // Fetches the known share using the token held in ddo together with
                            // the found Guid. ddo.Value assumes the option is Some at this point.
                            // MapKnownShare then receives the fetched result plus the path and
                            // Guid.
                            FSharpAsync<Tuple<string, FSharpList<ShareMember>>> tupledArg = API.GetShare.Invoke(new Tuple<string, Guid>(this.coreClient.Model.ddo.Value.Token, value));
                            FSharpFunc<Tuple<string, FSharpList<ShareMember>>, FSharpAsync<Tuple<string, Guid, FSharpList<ShareMember>>>> binder = new PeerAPI.MapKnownShare(this.coreClient, item2, value);
                            return AsyncPrimitives.MakeAsync<Tuple<string, Guid, FSharpList<ShareMember>>>(new PeerAPI.KnownShareBind(tupledArg, binder));
                        }
                        // No share is known for the path yet, so a name is derived from the path.
                        // A directory-exists check then runs asynchronously, and
                        // CreateShareForPath takes its boolean result.
                        string item3 = Config.nameFromPath(item2);
                        FSharpAsync<bool> tupledArg2 = this.coreClient.Model.dds.DirectoryExists(item2);
                        FSharpFunc<bool, FSharpAsync<Tuple<string, Guid, FSharpList<ShareMember>>>> binder2 = new PeerAPI.CreateShareForPath(this.coreClient, item2, item3);
                        return AsyncPrimitives.MakeAsync<Tuple<string, Guid, FSharpList<ShareMember>>>(new PeerAPI.NewShareBind(tupledArg2, binder2));
                    }
                    // Reached when bit 16 is clear.
                    throw new Exception("Not found");
                }
                // Reached when pathMapper found no mapping for the path.
                throw new Exception("Not found");
            }
        }

        /// <summary>
        /// Curried entry point that captures the peer and core client, then builds the share lookup
        /// for any path handed to Invoke.
        /// </summary>
        [Serializable]
        internal sealed class ShareForPath : FSharpFunc<string, FSharpAsync<Tuple<string, Guid, FSharpList<ShareMember>>>>
        {
            /// <summary>
            /// Peer whose permissions pathMapper checks for the requested path.
            /// </summary>
            public Peer peer;

            /// <summary>
            /// Core client whose Model supplies ddq, ddo and dds to the body.
            /// </summary>
            public ICoreClient<CoreModel, CoreMsg> coreClient;

            [DebuggerNonUserCode]
            internal ShareForPath(Peer peer, ICoreClient<CoreModel, CoreMsg> coreClient)
            {
                this.peer = peer;
                this.coreClient = coreClient;
            }
            /// <summary>
            /// Wraps the body in Delay, so pathMapper and the permission check run each time the
            /// returned async starts rather than when Invoke is called. The "Not found" exceptions
            /// therefore surface as async failures.
            /// </summary>
            public override FSharpAsync<Tuple<string, Guid, FSharpList<ShareMember>>> Invoke(string initialPath)
            {
                FSharpFunc<Unit, FSharpAsync<Tuple<string, Guid, FSharpList<ShareMember>>>> binder = new PeerAPI.ShareForPathBody(peer, coreClient, initialPath);
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Tuple<string, Guid, FSharpList<ShareMember>>>(binder);
            }
        }

        /// <summary>
        /// Stateless body that yields a completed unit async, kept as the shared Instance.
        /// </summary>
        [Serializable]
        internal sealed class EmptyAsyncBody : FSharpFunc<Unit, FSharpAsync<Unit>>
        {
            [DebuggerNonUserCode]
            internal EmptyAsyncBody()
            {
            }
            public override FSharpAsync<Unit> Invoke(Unit unitVar)
            {
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
            }
            internal static readonly EmptyAsyncBody Instance = new EmptyAsyncBody();
        }

        /// <summary>
        /// Wraps EmptyAsyncBody in Delay, giving an async that does nothing and completes with unit
        /// each time it is started.
        /// </summary>
        [Serializable]
        internal sealed class EmptyAsync : FSharpFunc<Unit, FSharpAsync<Unit>>
        {
            [DebuggerNonUserCode]
            internal EmptyAsync()
            {
            }
            public override FSharpAsync<Unit> Invoke(Unit unitVar0)
            {
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>(EmptyAsyncBody.Instance);
            }
            internal static readonly EmptyAsync Instance = new EmptyAsync();
        }

        /// <summary>
        /// Projection from a TokenResult to its Token string, kept as one shared stateless
        /// instance.
        /// </summary>
        [Serializable]
        internal sealed class TokenOf : FSharpFunc<TokenResult, string>
        {
            [DebuggerNonUserCode]
            internal TokenOf()
            {
            }
            public override string Invoke(TokenResult l)
            {
                return l.Token;
            }
            internal static readonly TokenOf Instance = new TokenOf();
        }

        /// <summary>
        /// Condition closure that reports true while the model's ddw flag is false.
        /// </summary>
        [Serializable]
        internal sealed class HubNotReady : FSharpFunc<Unit, bool>
        {
            public ICoreClient<CoreModel, CoreMsg> coreClient;

            [DebuggerNonUserCode]
            internal HubNotReady(ICoreClient<CoreModel, CoreMsg> coreClient)
            {
                this.coreClient = coreClient;
            }
            public override bool Invoke(Unit unitVar)
            {
                // The flag is read from the current Model on every call, so a caller sees changes
                // made since the previous call.
                return !this.coreClient.Model.ddw;
            }
        }

        /// <summary>
        /// Continuation that runs after a sleep and adds to the shared waited counter.
        /// </summary>
        [Serializable]
        internal sealed class AddWaitedTime : FSharpFunc<Unit, FSharpAsync<Unit>>
        {
            public FSharpRef<int> waitedMS;

            [DebuggerNonUserCode]
            internal AddWaitedTime(FSharpRef<int> waitedMS)
            {
                this.waitedMS = waitedMS;
            }
            public override FSharpAsync<Unit> Invoke(Unit _arg1)
            {
                FSharpRef<int> fSharpRef = this.waitedMS;
                // Adds a fixed 100 to match the 100 ms sleep in WaitStep. The counter therefore
                // counts completed sleeps times 100, not measured elapsed time.
                fSharpRef.contents += 100;
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
            }
        }

        /// <summary>
        /// Async body that runs the stored computation, then hands its unit result to the binder
        /// within the same activation context.
        /// </summary>
        [Serializable]
        internal sealed class BindSleep : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpAsync<Unit> computation;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<Unit, FSharpAsync<Unit>> binder;

            [DebuggerNonUserCode]
            internal BindSleep(FSharpAsync<Unit> computation, FSharpFunc<Unit, FSharpAsync<Unit>> binder)
            {
                this.computation = computation;
                this.binder = binder;
            }
            public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt)
            {
                FSharpAsync<Unit> computation = this.computation;
                FSharpFunc<Unit, FSharpAsync<Unit>> binder = this.binder;
                return AsyncPrimitives.Bind(ctxt, computation, binder);
            }
        }

        /// <summary>
        /// One wait step: logs a line, sleeps, then updates the shared counter through
        /// AddWaitedTime.
        /// </summary>
        [Serializable]
        internal sealed class WaitStep : FSharpFunc<Unit, FSharpAsync<Unit>>
        {
            public FSharpRef<int> waitedMS;

            [DebuggerNonUserCode]
            internal WaitStep(FSharpRef<int> waitedMS)
            {
                this.waitedMS = waitedMS;
            }
            public override FSharpAsync<Unit> Invoke(Unit unitVar)
            {
                PrintfFormat<Unit, TextWriter, Unit, Unit> arg = new PrintfFormat<Unit, TextWriter, Unit, Unit, Unit>("Waiting for hub connection");
                PrintfModule.PrintFormatLineToTextWriter<Unit>(Console.Out, arg);
                // A 100 ms non-blocking sleep. Only after it completes does AddWaitedTime run, so
                // the counter lags until the sleep ends.
                FSharpAsync<Unit> computation = FSharpAsync.Sleep(100);
                FSharpFunc<Unit, FSharpAsync<Unit>> binder = new PeerAPI.AddWaitedTime(this.waitedMS);
                return AsyncPrimitives.MakeAsync<Unit>(new PeerAPI.BindSleep(computation, binder));
            }
        }

        /// <summary>
        /// Binder that ignores its unit argument and returns the computation it was built with, so
        /// two asyncs can be run one after the other.
        /// </summary>
        [Serializable]
        internal sealed class ReturnComputation : FSharpFunc<Unit, FSharpAsync<Unit>>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpAsync<Unit> computation2;

            [DebuggerNonUserCode]
            internal ReturnComputation(FSharpAsync<Unit> computation2)
            {
                this.computation2 = computation2;
            }
            public override FSharpAsync<Unit> Invoke(Unit unitVar0)
            {
                return this.computation2;
            }
        }

        /// <summary>
        /// Async body that runs computation1 first and then the async part2 returns, giving a
        /// sequence of two steps.
        /// </summary>
        [Serializable]
        internal sealed class CombineSteps : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpAsync<Unit> computation1;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<Unit, FSharpAsync<Unit>> part2;

            [DebuggerNonUserCode]
            internal CombineSteps(FSharpAsync<Unit> computation1, FSharpFunc<Unit, FSharpAsync<Unit>> part2)
            {
                this.computation1 = computation1;
                this.part2 = part2;
            }
            public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt)
            {
                FSharpAsync<Unit> computation = this.computation1;
                FSharpFunc<Unit, FSharpAsync<Unit>> binder = this.part2;
                return AsyncPrimitives.Bind(ctxt, computation, binder);
            }
        }

        /// <summary>
        /// Body of one wait iteration. It checks the shared counter against the limit, then runs a
        /// delayed WaitStep that shares the same counter.
        /// </summary>
        [Serializable]
        internal sealed class WaitLoopBody : FSharpFunc<Unit, FSharpAsync<Unit>>
        {
            public FSharpRef<int> waitedMS;

            [DebuggerNonUserCode]
            internal WaitLoopBody(FSharpRef<int> waitedMS)
            {
                this.waitedMS = waitedMS;
            }
            public override FSharpAsync<Unit> Invoke(Unit unitVar)
            {
                FSharpAsync<Unit> fSharpAsync;
                // The limit is exceeded only once the counter passes 15000. At 15000 one more step
                // runs and brings it to 15100, so the next call fails after 151 sleeps of 100 ms.
                if (this.waitedMS.contents > 15000)
                {
                    // The failing printf raises an exception with the message "Timeout" as soon as
                    // it runs, which is during Invoke, before any further step is built.
                    PrintfModule.PrintFormatToStringThenFail<Unit, Unit>(new PrintfFormat<Unit, Unit, string, Unit, Unit>("Timeout"));
                    fSharpAsync = ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
                }
                else
                {
                    fSharpAsync = ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
                }
                FSharpAsync<Unit> computation = fSharpAsync;
                // WaitStep is delayed, so its log line and sleep happen only when CombineSteps
                // reaches it, after the check above.
                FSharpAsync<Unit> tupledArg = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>(new PeerAPI.WaitStep(this.waitedMS));
                FSharpFunc<Unit, FSharpAsync<Unit>> binder = new PeerAPI.ReturnComputation(tupledArg);
                return AsyncPrimitives.MakeAsync<Unit>(new PeerAPI.CombineSteps(computation, binder));
            }
        }

        /// <summary>
        /// Chooser over (old model, new model, message) tuples that picks out the message
        /// signalling this device is connected, and records a connect event when it does.
        /// </summary>
        [Serializable]
        internal sealed class LogDeviceConnected : FSharpFunc<Tuple<CoreModel, CoreModel, CoreMsg>, FSharpOption<Unit>>
        {
            public ICoreClient<CoreModel, CoreMsg> coreClient;

            public Device device;

            public DateTime beginOn;

            [DebuggerNonUserCode]
            internal LogDeviceConnected(ICoreClient<CoreModel, CoreMsg> coreClient, Device device, DateTime beginOn)
            {
                this.coreClient = coreClient;
                this.device = device;
                this.beginOn = beginOn;
            }
            public override FSharpOption<Unit> Invoke(Tuple<CoreModel, CoreModel, CoreMsg> tupledArg)
            {
                CoreMsg item = tupledArg.Item3;
                // Tag 4 is the PeerMsg case, and its item2 tag 0 together with an ordinal Id match
                // against the device's public key selects this device's event.
                if (item.Tag == 4)
                {
                    CoreMsg.PeerMsg peerMsg = (CoreMsg.PeerMsg)(object)item;
                    if (peerMsg.item2.Tag == 0 && string.Equals(peerMsg.item1.Id, this.device.PublicKey))
                    {
                        // Logs the connect event with the start time captured at construction and
                        // the local time now as its end, so the pair spans the connect.
                        PeerAPI.addEvent(this.coreClient, EventType.NewConnectToDevice(this.device, this.beginOn, FSharpOption<DateTime>.Some(DateTime.Now)));
                        // Some(()) is Some(null) from C#, since F# unit is null here, and it marks
                        // the match. Each matching message logs its own event.
                        return FSharpOption<Unit>.Some(null);
                    }
                }
                // None is null from C#, meaning the message is not a match.
                return null;
            }
        }

        /// <summary>
        /// Identity function on unit, kept as one shared instance.
        /// </summary>
        [Serializable]
        internal sealed class Identity : FSharpFunc<Unit, Unit>
        {
            [DebuggerNonUserCode]
            internal Identity()
            {
            }
            public override Unit Invoke(Unit x)
            {
                return x;
            }
            internal static readonly Identity Instance = new Identity();
        }

        /// <summary>
        /// Async body that completes right away with the peer it was given.
        /// </summary>
        [Serializable]
        internal sealed class ReturnPeer : FSharpFunc<AsyncActivation<Peer>, AsyncReturn>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public Peer value;

            [DebuggerNonUserCode]
            internal ReturnPeer(Peer value)
            {
                this.value = value;
            }
            public override AsyncReturn Invoke(AsyncActivation<Peer> ctxt)
            {
                return AsyncActivation<Peer>.Success(ctxt, this.value);
            }
        }

        /// <summary>
        /// Continuation run once the device is connected. It clears the pending connection for the
        /// share and returns the device's peer from the model.
        /// </summary>
        [Serializable]
        internal sealed class TakeConnectedPeer : FSharpFunc<Unit, FSharpAsync<Peer>>
        {
            public ICoreClient<CoreModel, CoreMsg> coreClient;

            public SharedWithMe share;

            public Device device;

            [DebuggerNonUserCode]
            internal TakeConnectedPeer(ICoreClient<CoreModel, CoreMsg> coreClient, SharedWithMe share, Device device)
            {
                this.coreClient = coreClient;
                this.share = share;
                this.device = device;
            }
            public override FSharpAsync<Peer> Invoke(Unit _arg2)
            {
                // Dispatches removal of the pending entry keyed by ShareId before the peer is read
                // from the model.
                this.coreClient.Dispatch(CoreMsg.NewRemovePendingConnection(this.share.ShareId));
                // ddg is indexed by the device's public key, the same key the filters match on.
                Peer value = this.coreClient.Model.ddg[this.device.PublicKey];
                return AsyncPrimitives.MakeAsync<Peer>(new PeerAPI.ReturnPeer(value));
            }
        }

        /// <summary>
        /// Async body that runs a unit computation, then the binder that produces the Peer, in the
        /// given activation context.
        /// </summary>
        [Serializable]
        internal sealed class BindThenPeer : FSharpFunc<AsyncActivation<Peer>, AsyncReturn>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpAsync<Unit> computation;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<Unit, FSharpAsync<Peer>> binder;

            [DebuggerNonUserCode]
            internal BindThenPeer(FSharpAsync<Unit> computation, FSharpFunc<Unit, FSharpAsync<Peer>> binder)
            {
                this.computation = computation;
                this.binder = binder;
            }
            public override AsyncReturn Invoke(AsyncActivation<Peer> ctxt)
            {
                FSharpAsync<Unit> computation = this.computation;
                FSharpFunc<Unit, FSharpAsync<Peer>> binder = this.binder;
                return AsyncPrimitives.Bind(ctxt, computation, binder);
            }
        }

        /// <summary>
        /// Async body that completes with a peer that was already available.
        /// </summary>
        [Serializable]
        internal sealed class ReturnExistingPeer : FSharpFunc<AsyncActivation<Peer>, AsyncReturn>
        {
            public Peer p;

            [DebuggerNonUserCode]
            internal ReturnExistingPeer(Peer p)
            {
                this.p = p;
            }
            public override AsyncReturn Invoke(AsyncActivation<Peer> ctxt)
            {
                return AsyncActivation<Peer>.Success(ctxt, this.p);
            }
        }

        /// <summary>
        /// Same match as LogDeviceConnected, tag 4 with inner tag 0 and an ordinal Id equal to the
        /// public key, but with no side effect. The two models in the tuple are read but not used.
        /// </summary>
        [Serializable]
        internal sealed class DeviceConnectedFilter : FSharpFunc<Tuple<CoreModel, CoreModel, CoreMsg>, FSharpOption<Unit>>
        {
            public Device device;

            [DebuggerNonUserCode]
            internal DeviceConnectedFilter(Device device)
            {
                this.device = device;
            }
            public override FSharpOption<Unit> Invoke(Tuple<CoreModel, CoreModel, CoreMsg> tupledArg)
            {
                CoreModel item = tupledArg.Item1;
                CoreModel item2 = tupledArg.Item2;
                CoreMsg item3 = tupledArg.Item3;
                if (item3.Tag == 4)
                {
                    CoreMsg.PeerMsg peerMsg = (CoreMsg.PeerMsg)(object)item3;
                    if (peerMsg.item2.Tag == 0 && string.Equals(peerMsg.item1.Id, this.device.PublicKey))
                    {
                        return FSharpOption<Unit>.Some(null);
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Side-effect closure that asks the bridge to start connecting to the device behind a
        /// share.
        /// </summary>
        [Serializable]
        internal sealed class BeginConnect : FSharpFunc<Unit, Unit>
        {
            public ICoreClient<CoreModel, CoreMsg> coreClient;

            public SharedWithMe share;

            [DebuggerNonUserCode]
            internal BeginConnect(ICoreClient<CoreModel, CoreMsg> coreClient, SharedWithMe share)
            {
                this.coreClient = coreClient;
                this.share = share;
            }
            public override Unit Invoke(Unit unitVar0)
            {
                // The bridge request carries only the share's ShareId. The null return is F# unit.
                this.coreClient.Dispatch(CoreMsg.NewBridgeMsg(BridgeMessages.ClientBridgeMsg.NewBeginConnectToDevice(this.share.ShareId)));
                return null;
            }
        }

        /// <summary>
        /// Async body that completes right away with the connected peer it was built with.
        /// </summary>
        [Serializable]
        internal sealed class ReturnConnectedPeer : FSharpFunc<AsyncActivation<Peer>, AsyncReturn>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public Peer value;

            [DebuggerNonUserCode]
            internal ReturnConnectedPeer(Peer value)
            {
                this.value = value;
            }
            public override AsyncReturn Invoke(AsyncActivation<Peer> ctxt)
            {
                return AsyncActivation<Peer>.Success(ctxt, this.value);
            }
        }
    }
}
