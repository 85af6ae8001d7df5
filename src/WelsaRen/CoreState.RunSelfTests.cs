/*
 * Runs the core self-tests against a peer and routes messages that arrive on peer data channels,
 * all built as F# async closures. GuardedSelfTests wraps RunSelfTests in TryTestRun, so any
 * failure during a run goes to testRunError through TestRunFailureHandler. RunSelfTests prints a
 * start line and creates a fresh in-memory file system. It then uses BindLoggedInWait to poll once
 * a second until the NotLoggedIn guard clears, and only after that starts MountOwnTestFolder.
 * VirtualDataChannelReceived reads a channel's label as a JSON PeerDataChannelMsg and sends valid
 * ones to CoreState.dispatch.
 */
using System;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Control;
using Newtonsoft.Json;
using Thoth.Json.Net;

namespace WelsaRen
{
    public static partial class CoreState
    {
        internal sealed partial class BindLoggedInWait : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal BindLoggedInWait(FSharpAsync<Unit> computation1, FSharpFunc<Unit, FSharpAsync<Unit>> part2)
            {
                this.computation1 = computation1;
                this.part2 = part2;
            }

            public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt)
            {
                // Runs computation1 to completion before part2 gets its result, so the session
                // built in RunSelfTests starts only after the wait loop has ended.
                return AsyncPrimitives.Bind<Unit, Unit>(ctxt, computation1, part2);
            }
        }

        /// <summary>
        /// Holds the model and peer captured for one test run; Invoke only assembles the async
        /// pipeline, and nothing in it runs until the caller starts the returned async.
        /// </summary>
        [Serializable]
        internal sealed class RunSelfTests : FSharpFunc<Unit, FSharpAsync<Unit>>
        {
            public CoreTypes.CoreModel model;

            public string peer;

            [System.Diagnostics.DebuggerNonUserCode]
            internal RunSelfTests(CoreTypes.CoreModel model, string peer)
            {
                this.model = model;
                this.peer = peer;
            }

            public override FSharpAsync<Unit> Invoke(Unit unitVar)
            {
                // The mount step receives the peer without surrounding whitespace; for example "
                // alice " becomes "alice".
                string trimmedPeer = peer.Trim();
                PrintfFormat<Unit, System.IO.TextWriter, Unit, Unit, Unit> startFormat =
                    new PrintfFormat<Unit, System.IO.TextWriter, Unit, Unit, Unit>(
                        "Core Tests start");
                PrintfModule.PrintFormatLineToTextWriter<Unit>(Console.Out, startFormat);
                // Each Invoke makes its own file system, so separate runs never share files; only
                // this run's MountOwnTestFolder receives it.
                Dependencies.InMemoryFileSystem
                    fileSystem = new Dependencies.InMemoryFileSystem();
                // Repeats the delayed body while the NotLoggedIn.Instance guard holds; if the guard is false at
                // first, the body never runs and the session starts at once.
                FSharpAsync<Unit> waitLoop = ExtraTopLevelOperators.DefaultAsyncBuilder.While(
                    CoreState.NotLoggedIn.Instance,
                    ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>(
                        CoreState.SleepOneSecond.Instance));

                // Delay keeps MountOwnTestFolder from doing any work while the pipeline is being
                // built. The session is handed to ReturnMountOwnTestFolder, and BindLoggedInWait
                // invokes that only once the wait loop has finished.
                FSharpAsync<Unit> session =
                    ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>(
                        new CoreState.MountOwnTestFolder(model, trimmedPeer, fileSystem));
                FSharpFunc<Unit, FSharpAsync<Unit>> part =
                    new CoreState.ReturnMountOwnTestFolder(
                        session);
                // MakeAsync turns the bind into a startable async, so every call to Invoke
                // produces a new pipeline made of wait-then-session.
                return AsyncPrimitives.MakeAsync<Unit>(
                    new CoreState.BindLoggedInWait(
                        waitLoop, part));
            }
        }

        [Serializable]
        internal sealed class TestRunFailureHandler :
            FSharpFunc<System.Exception, FSharpOption<FSharpAsync<Unit>>>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal TestRunFailureHandler()
            {
            }

            public override FSharpOption<FSharpAsync<Unit>> Invoke(System.Exception exn)
            {
                // Always returns Some, so every exception that reaches this handler goes to testRunError
                // and none propagates past TryTestRun.
                return FSharpOption<FSharpAsync<Unit>>.Some(
                    CoreState.testRunError(exn));
            }

            /// <summary>
            /// The handler holds no state, so one shared instance serves every TryTestRun.
            /// </summary>
            internal static readonly CoreState.TestRunFailureHandler Instance = new CoreState.TestRunFailureHandler();
        }

        [Serializable]
        internal sealed class TryTestRun : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
        {
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            public FSharpAsync<Unit> computation;


            [System.Diagnostics.DebuggerNonUserCode]
            internal TryTestRun(FSharpAsync<Unit> computation)
            {
                this.computation = computation;
            }

            public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt)
            {
                // TryWith runs the computation and sends any exception it raises to the handler;
                // the async the handler returns then runs in place of the failed one.
                return AsyncPrimitives.TryWith<Unit>(ctxt, computation,
                    CoreState.TestRunFailureHandler.Instance);
            }
        }

        [Serializable]
        internal sealed class GuardedSelfTests :
            FSharpFunc<Unit, FSharpAsync<Unit>>
        {
            /// <summary>
            /// Captured here and passed unchanged to RunSelfTests when Invoke runs.
            /// </summary>
            public CoreTypes.CoreModel model;

            public string peer;

            [System.Diagnostics.DebuggerNonUserCode]
            internal GuardedSelfTests(CoreTypes.CoreModel model, string peer)
            {
                this.model = model;
                this.peer = peer;
            }

            public override FSharpAsync<Unit> Invoke(
                Unit unitVar)
            {
                // Delay defers trimming, printing and making the file system until the async
                // starts, which puts them inside TryTestRun's handler; a null peer failing on Trim is
                // caught there too.
                FSharpAsync<Unit> body = ExtraTopLevelOperators.
                    DefaultAsyncBuilder.Delay<Unit>(
                        new CoreState.RunSelfTests(
                            model, peer));
                // Each call builds a new guarded async around the delayed body; repeated starts
                // run the whole test sequence again.
                return AsyncPrimitives.MakeAsync<Unit>(
                    new CoreState.TryTestRun(
                        body));
            }
        }

        /// <summary>
        /// Handles a received data channel for one peer. The message is carried in the channel's
        /// label rather than in a payload.
        /// </summary>
        [Serializable]
        internal sealed class VirtualDataChannelReceived :
            FSharpFunc<WebRTC.RTCDataChannelBase, Unit>
        {
            public CoreTypes.Peer peer;

            [System.Diagnostics.DebuggerNonUserCode]
            internal VirtualDataChannelReceived(CoreTypes.Peer peer)
            {
                this.peer = peer;
            }

            public override Unit Invoke(WebRTC.RTCDataChannelBase dc)
            {
                FSharpResult<CoreTypes.PeerDataChannelMsg, string> match_value;
                string label = dc.Label;
                // A null option is F#'s None, so the auto decoder falls back to its default case
                // strategy.
                FSharpOption<CaseStrategy> caseStrategy = null;
                FSharpOption<ExtraCoders> extra =
                    FSharpOption<ExtraCoders>.Some(
                        Config.extra);
                // A decoder is generated each time a channel arrives, and the label is parsed as
                // JSON into a PeerDataChannelMsg.
                match_value =
                    Decode.fromString<WelsaRen.CoreTypes.PeerDataChannelMsg>(
                        Decode.Auto.generateDecoder<WelsaRen.CoreTypes.PeerDataChannelMsg>(caseStrategy, extra),
                        label);
                // If the label does not decode, the channel is ignored and nothing is dispatched.
                if (match_value.IsError)
                {
                }
                else
                {
                    CoreTypes.PeerDataChannelMsg msg = match_value.ResultValue;
                    // The message keeps the peer's dbx and the channel object, so the receiver of
                    // the dispatched message can reply on the same channel.
                    CoreTypes.CoreMsg dcMsg = CoreTypes.CoreMsg.NewPeerDataChannelMsg(peer.dbx, dc, msg);
                    FSharpFunc<CoreTypes.CoreMsg, Unit> msgFunc = CoreState.dispatch;
                    return msgFunc.Invoke(dcMsg);
                }

                // null is the compiled form of F#'s unit value, and it is returned on the
                // ignored-label path.
                return null;
            }
        }
    }
}
