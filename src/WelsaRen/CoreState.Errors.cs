using System;
using System.Threading;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Shared;
using Shared.BridgeMessages;
using static WelsaRen.CoreTypes;

namespace WelsaRen
{
    /// <summary>
    /// The bodies of the "with e ->" branches the closures of the other CoreState files hand their
    /// exceptions to: each logs the error and gives the workflow its fallback.
    /// </summary>
    public static partial class CoreState
    {
        private static void logError(string where, Exception e)
        {
            Console.WriteLine($"Error ({where}): {e.Message}");
            logEvent.Invoke(EventType.NewError(e.Message, e.StackTrace));
        }

        /// <summary>
        /// A timed command failed: unless the timeout already answered, the timer is stopped and
        /// the default message goes to success.
        /// </summary>
        internal static FSharpAsync<Unit> cmdExn(CoreMsg defaultCmd, FSharpFunc<CoreMsg, Unit> success, CancellationTokenSource cancelTimeout, CancellationTokenSource cancelRequest, Exception exn)
        {
            logError("command", exn);
            if (!cancelRequest.IsCancellationRequested)
            {
                cancelTimeout.Cancel();
                success.Invoke(defaultCmd);
            }
            return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
        }

        /// <summary>A guarded command failed: it answers its default message.</summary>
        internal static FSharpAsync<CoreMsg> defaultError(CoreMsg defaultCmd, Exception exn)
        {
            logError("command", exn);
            return ExtraTopLevelOperators.DefaultAsyncBuilder.Return(defaultCmd);
        }

        /// <summary>
        /// The offer/answer handshake with a peer failed: the peer is dropped as disconnected.
        /// </summary>
        internal static FSharpAsync<CoreMsg> errorHandler(Peer peer, Exception exn)
        {
            logError("peer " + peer.dbx.Id, exn);
            return ExtraTopLevelOperators.DefaultAsyncBuilder.Return(CoreMsg.NewBridgeMsg(ClientBridgeMsg.NewPeerDisconnected(peer.dbx)));
        }

        /// <summary>
        /// Handling one received chunk failed: the sender waiting for its answer is still
        /// answered, so it is not left waiting.
        /// </summary>
        internal static FSharpAsync<Unit> receiveChunkError(FSharpFunc<Unit, Unit> reply, Exception exn)
        {
            logError("receive chunk", exn);
            reply.Invoke(null);
            return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
        }

        /// <summary>The receive loop failed.</summary>
        internal static FSharpAsync<Unit> receiveLoopError(Exception exn)
        {
            logError("receive", exn);
            return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
        }

        /// <summary>A transfer over a data channel failed.</summary>
        internal static FSharpAsync<Unit> transferError(Exception exn)
        {
            logError("transfer", exn);
            return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
        }

        /// <summary>
        /// Building the device registration failed: there is nothing to register with, so the
        /// error goes on to the login's own handler.
        /// </summary>
        internal static FSharpAsync<DeviceRegistration> deviceRegistrationError(CoreModel model, Exception exn)
        {
            logError("device registration", exn);
            return dai<DeviceRegistration>(exn);
        }

        /// <summary>Fetching the user's devices failed: the devices already known stay.</summary>
        internal static FSharpAsync<FSharpMap<Guid, Device>> devicesError(CoreModel model, Exception exn)
        {
            logError("devices", exn);
            return ExtraTopLevelOperators.DefaultAsyncBuilder.Return(model.ddr);
        }

        /// <summary>The login chain failed: onFail runs and the login-in-progress flag is cleared.</summary>
        internal static FSharpAsync<CoreMsg> loginError(FSharpFunc<Unit, Unit> onFail, Exception exn)
        {
            logError("login", exn);
            onFail.Invoke(null);
            return ExtraTopLevelOperators.DefaultAsyncBuilder.Return(CoreMsg.NewAsyncUpdate(ClearLoginFlag.Instance));
        }

        /// <summary>A self-test step failed: the result says where.</summary>
        internal static FSharpAsync<TestPosition> testStepError(FSharpRef<TestPosition> currentPosition, Exception exn)
        {
            logError("test", exn);
            return ExtraTopLevelOperators.DefaultAsyncBuilder.Return(TestPosition.NewErrorAt(exn, currentPosition.contents));
        }

        /// <summary>A self-test run failed.</summary>
        internal static FSharpAsync<Unit> testRunError(Exception exn)
        {
            logError("test run", exn);
            return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
        }
    }
}
