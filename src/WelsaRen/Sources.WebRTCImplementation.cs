/*
 * Builds a mailbox agent that runs async jobs one at a time, plus callbacks that turn native
 * peer-connection events into managed events. AgentBody is given the inbox and starts AgentLoop,
 * which repeats ReceiveOrRecover without end. ReceiveOrRecover waits for a message through
 * ReceiveAndRun, and RunJob then runs the job and passes its outcome to ReplyToCaller. The three
 * callback classes hold a ref cell to the connection and read it only when the native side calls
 * them. DescriptionCallbacks keeps success and error handlers in ref cells, so they can be
 * replaced after the holder is made.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using static WelsaRen.WebRTC;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using JobResult = Microsoft.FSharp.Core.FSharpChoice<Microsoft.FSharp.Core.Unit, System.Exception>;
using JobMessage = System.Tuple<Microsoft.FSharp.Control.FSharpAsyncReplyChannel<Microsoft.FSharp.Core.FSharpChoice<Microsoft.FSharp.Core.Unit, System.Exception>>, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>>;

namespace WelsaRen {
  public static partial class WebRTCImplementation {

    internal sealed partial class ReplyToCaller : FSharpFunc<JobResult, FSharpAsync<Unit>> {
      /// <summary>
      /// The channel of the caller that posted the job; each message is answered on it exactly
      /// once.
      /// </summary>
      public FSharpAsyncReplyChannel<JobResult> reply;

      internal ReplyToCaller(FSharpAsyncReplyChannel<JobResult> reply) {
        this.reply = reply;
      }

      /// <summary>
      /// Answers the caller with the job's outcome, then finishes with an empty async so the loop
      /// can take the next message.
      /// </summary>
      public override FSharpAsync<Unit> Invoke(JobResult res) {
        reply.Reply(res);
        return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
      }
    }

    internal sealed class RunJob : FSharpFunc<JobMessage, FSharpAsync<Unit>> {
      internal RunJob() {
      }

      public override FSharpAsync<Unit> Invoke(JobMessage message) {
        FSharpAsync<Unit> job = message.Item2;
        FSharpAsyncReplyChannel<JobResult> reply = message.Item1;
        // Catch turns a failure in the job into the second choice case, so the caller gets the
        // exception as its reply and the surrounding try-with never sees it.
        FSharpAsync<JobResult> caught = FSharpAsync.Catch(job);
        return ExtraTopLevelOperators.DefaultAsyncBuilder.Bind(caught, new ReplyToCaller(reply));
      }

      /// <summary>
      /// Shared instance, since the class holds no state.
      /// </summary>
      internal static readonly RunJob Instance = new RunJob();
    }

    internal sealed class ReceiveAndRun : FSharpFunc<Unit, FSharpAsync<Unit>> {
      public FSharpMailboxProcessor<JobMessage> inbox;

      internal ReceiveAndRun(FSharpMailboxProcessor<JobMessage> inbox) {
        this.inbox = inbox;
      }

      public override FSharpAsync<Unit> Invoke(Unit unit) {
        // No timeout is passed, so this waits as long as it takes for the next message.
        FSharpAsync<JobMessage> received = inbox.Receive(FSharpOption<int>.None);
        return ExtraTopLevelOperators.DefaultAsyncBuilder.Bind(received, RunJob.Instance);
      }
    }

    internal sealed class AgentLoopError : FSharpFunc<Exception, FSharpAsync<Unit>> {
      internal AgentLoopError() {
      }

      /// <summary>
      /// Catches only failures outside the job itself, such as in receiving or replying.
      /// </summary>
      public override FSharpAsync<Unit> Invoke(Exception exn) {
        return handleAgentError(exn);
      }

      internal static readonly AgentLoopError Instance = new AgentLoopError();
    }

    /// <summary>
    /// The agent's error handler: the error is printed and the loop goes on.
    /// </summary>
    internal static FSharpAsync<Unit> handleAgentError(Exception exn) {
      // Writes the exception with the %A format, then returns an empty async so the while loop
      // keeps going.
      PrintfModule.PrintFormatLineToTextWriter<FSharpFunc<Exception, Unit>>(Console.Out, new PrintfFormat<FSharpFunc<Exception, Unit>, System.IO.TextWriter, Unit, Unit, Exception>("Error: %A")).Invoke(exn);
      return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
    }

    /// <summary>
    /// The agent loop's condition: it runs as long as the agent lives.
    /// </summary>
    internal sealed class KeepRunning : FSharpFunc<Unit, bool> {
      internal KeepRunning() {
      }

      /// <summary>
      /// Always true, so the loop only ends when the agent stops being run.
      /// </summary>
      public override bool Invoke(Unit unit) {
        return true;
      }

      internal static readonly KeepRunning Instance = new KeepRunning();
    }

    internal sealed class ReceiveOrRecover : FSharpFunc<Unit, FSharpAsync<Unit>> {
      public FSharpMailboxProcessor<JobMessage> inbox;

      internal ReceiveOrRecover(FSharpMailboxProcessor<JobMessage> inbox) {
        this.inbox = inbox;
      }

      public override FSharpAsync<Unit> Invoke(Unit unit) {
        FSharpAsync<Unit> body = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(new ReceiveAndRun(inbox));
        // The body is delayed so that each pass makes a fresh receive inside the try-with.
        return ExtraTopLevelOperators.DefaultAsyncBuilder.TryWith(body, AgentLoopError.Instance);
      }
    }

    internal sealed class AgentLoop : FSharpFunc<Unit, FSharpAsync<Unit>> {
      public FSharpMailboxProcessor<JobMessage> inbox;

      internal AgentLoop(FSharpMailboxProcessor<JobMessage> inbox) {
        this.inbox = inbox;
      }

      public override FSharpAsync<Unit> Invoke(Unit unit) {
        // Each pass takes one message, and a failure in one pass is printed before the next pass
        // begins.
        return ExtraTopLevelOperators.DefaultAsyncBuilder.While(KeepRunning.Instance, ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(new ReceiveOrRecover(inbox)));
      }
    }

    internal sealed class AgentBody : FSharpFunc<FSharpMailboxProcessor<JobMessage>, FSharpAsync<Unit>> {
      internal AgentBody() {
      }

      public override FSharpAsync<Unit> Invoke(FSharpMailboxProcessor<JobMessage> inbox) {
        return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(new AgentLoop(inbox));
      }

      internal static readonly AgentBody Instance = new AgentBody();
    }

    internal sealed class IceCandidateCallback {
      /// <summary>
      /// A ref cell, so the connection it holds is read when the event fires, not when the callback
      /// is made.
      /// </summary>
      public FSharpRef<NDRTCPeerConnection> selfRef;

      internal void Invoke(IntPtr sdpMidPtr, int sdpMidIndex, IntPtr candidatePtr) {
        try {
          // A zero pointer gives null here, and null is still wrapped in Some below.
          string sdpMid = Marshal.PtrToStringAnsi(sdpMidPtr);
          string candidate = Marshal.PtrToStringAnsi(candidatePtr);
          // The index is cast from int to uint, so a negative value wraps; for example, -1 becomes
          // 4294967295.
          RTCIceCandidate iceCandidate = new RTCIceCandidate(candidate, FSharpOption<string>.Some(sdpMid), FSharpOption<uint>.Some((uint)sdpMidIndex));
          ((IRTCPeerConnection)selfRef.contents).OnIceCandidate.Invoke(new RTCPeerConnectionIceEvent(FSharpOption<RTCIceCandidate>.Some(iceCandidate), null));
        } catch (Exception) {
        }
      }
    }

    internal sealed class ConnectionStateChangeCallback {
      public FSharpRef<NDRTCPeerConnection> selfRef;

      /// <summary>
      /// The handler gets null as its event argument, and any exception it throws is caught and
      /// dropped.
      /// </summary>
      internal void Invoke() {
        try {
          ((IRTCPeerConnection)selfRef.contents).OnConnectionStateChange.Invoke(null);
        } catch (Exception) {
        }
      }
    }

    internal sealed class DataChannelCallback {
      public NDRTCPeerConnection connection;
      public FSharpRef<NDRTCPeerConnection> selfRef;

      internal unsafe void Invoke(void* dcPtr) {
        try {
          // The shared counter is raised before the channel is built, so the channel gets the new
          // count; after two earlier channels, it gets 3.
          totalDataChannels = totalDataChannels + 1;
          // Uses the current connection from the ref cell as the owner, but takes the processor
          // from the connection field.
          NDRTCDataChannel channel = new NDRTCDataChannel(selfRef.contents, dcPtr, totalDataChannels, connection.processor);
          connection.totalDC = connection.totalDC + 1;
          connection.dcs.Add(channel);
          ((IRTCPeerConnection)selfRef.contents).OnDataChannel.Invoke(channel);
        } catch (Exception) {
        }
      }
    }

    internal sealed class AddIceCandidateAsync : FSharpFunc<Unit, FSharpAsync<Unit>> {
      public NDRTCPeerConnection connection;
      public string candidate;
      public string sdpMid;
      public int sdpMLineIndex;

      internal AddIceCandidateAsync(NDRTCPeerConnection connection, string candidate, string sdpMid, int sdpMLineIndex) {
        this.connection = connection;
        this.candidate = candidate;
        this.sdpMid = sdpMid;
        this.sdpMLineIndex = sdpMLineIndex;
      }

      /// <summary>
      /// The native call runs when this is invoked, and a completed empty async is returned after
      /// it.
      /// </summary>
      public override unsafe FSharpAsync<Unit> Invoke(Unit unit) {
        WebRTCNative.addIceCandidate(connection.pco, candidate, sdpMid, sdpMLineIndex);
        return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
      }
    }

    internal sealed class DefaultSuccess : FSharpFunc<Shared.RTC.RTCSessionDescription, Unit> {
      internal DefaultSuccess() {
      }

      public override Unit Invoke(Shared.RTC.RTCSessionDescription description) {
        Console.Out.WriteLine("Called before assigned");
        return null;
      }

      internal static readonly DefaultSuccess Instance = new DefaultSuccess();
    }

    internal sealed class DefaultError : FSharpFunc<Exception, Unit> {
      internal DefaultError() {
      }

      public override Unit Invoke(Exception error) {
        Console.Out.WriteLine("Called error before assigned");
        return null;
      }

      internal static readonly DefaultError Instance = new DefaultError();
    }

    [Serializable]
    internal sealed partial class DescriptionCallbacks {
      /// <summary>
      /// Ref cells let either handler be swapped in place while other code holding this object sees
      /// the current one.
      /// </summary>
      public FSharpRef<FSharpFunc<Shared.RTC.RTCSessionDescription, Unit>> success;
      public FSharpRef<FSharpFunc<Exception, Unit>> error;
    }
  }
}
