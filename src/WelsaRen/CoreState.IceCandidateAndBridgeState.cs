/*
 * Applies two incoming events to an immutable CoreModel and returns the updated model with a list
 * of commands, in the style of an Elm update function. For an ICE candidate, the peer is looked up
 * by id in model.ddg. If the peer is absent or its nonce differs, the candidate is stored per id
 * in model.ddv. Otherwise it is forwarded to the peer's connection asynchronously. For a bridge
 * state change, the new state is stored in model.ddj. Commands may be issued for an id message and
 * for each known peer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using static WelsaRen.CoreTypes;
using Fabulous;
using Shared;
using Shared.BridgeMessages;
using static Shared.Client;
using Newtonsoft.Json.Linq;

namespace WelsaRen
{
  public static partial class CoreState
  {
    /// <summary>
    /// Returns a rebuilt model only when the candidate is stored for later. When the candidate is
    /// handed to the peer, the model comes back unchanged, and every path issues no commands.
    /// </summary>
    [DebuggerNonUserCode]
    internal static Tuple<CoreModel, FSharpList<FSharpFunc<FSharpFunc<CoreMsg, Unit>, Unit>>> handleReceivedIceCandidate(ClientBridgeMsg msg, CoreModel model, Unit unitVar)
    {
      ClientBridgeMsg.ReceivedIceCandidate receivedIceCandidate = ((ClientBridgeMsg.ReceivedIceCandidate)msg);
      PeerId item1 = receivedIceCandidate.Item1;
      object item2 = receivedIceCandidate.Item2;
      // TryFind gives an F# option, which is null at runtime when the id has no entry, so the null
      // check below means "no such peer".
      FSharpOption<Peer> optPeer = model.ddg.TryFind(item1.Id);
      if (optPeer == null)
      {
        PrintfFormat<Unit, TextWriter, Unit, Unit, Unit> fmt1 = new PrintfFormat<Unit, TextWriter, Unit, Unit, Unit>("Peer not found for candidate. Scheduling");
        PrintfModule.PrintFormatLineToTextWriter<Unit>(Console.Out, fmt1);
        // Map.Change passes the current pending list for this id, or None, to the function and
        // stores whatever option it returns. The result is a new map placed into the ddv slot of a
        // copied model.
        FSharpMap<string, FSharpList<ClientBridgeMsg>> pendingCandidates = model.ddv.Change(item1.Id, (FSharpFunc<FSharpOption<FSharpList<ClientBridgeMsg>>, FSharpOption<FSharpList<ClientBridgeMsg>>>)new CoreState.AppendIceCandidate(item1, item2));
        return new Tuple<CoreModel, FSharpList<FSharpFunc<FSharpFunc<CoreMsg, Unit>, Unit>>>(new CoreModel(model.ddf, model.ddg, model.ddh, model.ddi, model.ddj, model.ddk, model.ddl, model.ddm, model.ddn, model.ddo, model.ddp, model.ddq, model.ddr, model.dds, model.ddt, model.ddu, pendingCandidates, model.ddw), FSharpList<FSharpFunc<FSharpFunc<CoreMsg, Unit>, Unit>>.Empty);
      }
      Peer peer = optPeer.Value;
      Guid nonce = peer.dbx.Nonce;
      Guid nonce2 = item1.Nonce;
      // The candidate is applied only when the peer's stored nonce equals the nonce carried in the
      // PeerId. A mismatch means the candidate is held back.
      if (!LanguagePrimitives.HashCompare.GenericEqualityIntrinsic<Guid>(nonce, nonce2))
      {
        PrintfFormat<Unit, TextWriter, Unit, Unit, Unit> fmt = new PrintfFormat<Unit, TextWriter, Unit, Unit, Unit>("Nonces do not match. Scheduling");
        PrintfModule.PrintFormatLineToTextWriter<Unit>(Console.Out, fmt);
        // This uses QueueIceCandidate, where the missing-peer branch uses AppendIceCandidate. Both
        // write into the same per-id map.
        FSharpMap<string, FSharpList<ClientBridgeMsg>> pendingCandidates2 = model.ddv.Change(item1.Id, (FSharpFunc<FSharpOption<FSharpList<ClientBridgeMsg>>, FSharpOption<FSharpList<ClientBridgeMsg>>>)new CoreState.QueueIceCandidate(item1, item2));
        return new Tuple<CoreModel, FSharpList<FSharpFunc<FSharpFunc<CoreMsg, Unit>, Unit>>>(new CoreModel(model.ddf, model.ddg, model.ddh, model.ddi, model.ddj, model.ddk, model.ddl, model.ddm, model.ddn, model.ddo, model.ddp, model.ddq, model.ddr, model.dds, model.ddt, model.ddu, pendingCandidates2, model.ddw), FSharpList<FSharpFunc<FSharpFunc<CoreMsg, Unit>, Unit>>.Empty);
      }
      // The payload must be a JObject, or the cast throws InvalidCastException.
      JObject candidatePayload = (JObject)item2;
      PrintfFormat<FSharpFunc<Tuple<string, string, string>, Unit>, TextWriter, Unit, Unit, Tuple<string, string, string>> printFmt = new PrintfFormat<FSharpFunc<Tuple<string, string, string>, Unit>, TextWriter, Unit, Unit, Tuple<string, string, string>>("Received Candidate from peer: %A");
      FSharpFunc<Tuple<string, string, string>, Unit> uPrint = PrintfModule.PrintFormatLineToTextWriter<FSharpFunc<Tuple<string, string, string>, Unit>>(Console.Out, printFmt);
      // GetValue returns null for a missing key, so a payload without any of these three keys
      // throws on ToString before anything is logged.
      string value = ((object)candidatePayload.GetValue("candidate")).ToString();
      string text = ((object)candidatePayload.GetValue("sdpMid")).ToString();
      string value2 = ((object)candidatePayload.GetValue("sdpMLineIndex")).ToString();
      uPrint.Invoke(new Tuple<string, string, string>(value, text, value2));
      string text2 = ((object)candidatePayload.GetValue("candidate")).ToString();
      string text3 = ((object)candidatePayload.GetValue("sdpMid")).ToString();
      // int.Parse throws FormatException on a non-integer value. For example, an sdpMLineIndex of
      // 0 becomes mLineIndex 0.
      int mLineIndex = int.Parse(((object)candidatePayload.GetValue("sdpMLineIndex")).ToString());
      FSharpAsync<Unit> asyncArg = peer.dca.AddIceCandidate(text2, text3, mLineIndex, null);
      // The async work is started without being awaited or given a cancellation token, so a
      // failure inside it does not reach this update.
      FSharpAsync.Start(asyncArg, null);
      return new Tuple<CoreModel, FSharpList<FSharpFunc<FSharpFunc<CoreMsg, Unit>, Unit>>>(model, FSharpList<FSharpFunc<FSharpFunc<CoreMsg, Unit>, Unit>>.Empty);
    }

    /// <summary>
    /// Stores the new state unconditionally and returns commands chosen from both the new state and
    /// the state held before the update.
    /// </summary>
    [DebuggerNonUserCode]
    internal static Tuple<CoreModel, FSharpList<FSharpFunc<FSharpFunc<CoreMsg, Unit>, Unit>>> bridgeConnectionChanged(CoreModel model, BridgeConnectionState connected, Unit unitVar)
    {
      FSharpList<FSharpFunc<FSharpFunc<CoreMsg, Unit>, Unit>> cmd;
      // SendId is queued only when the new state is neither BridgeDisconnected nor InGroup, and
      // the previous state in model.ddj is not InitialState. So the first transition out of
      // InitialState sends nothing.
      if (!BridgeConnectionState.BridgeDisconnected.Equals((object)connected, (IEqualityComparer)LanguagePrimitives.GenericEqualityComparer) && !BridgeConnectionState.InGroup.Equals((object)connected, (IEqualityComparer)LanguagePrimitives.GenericEqualityComparer) && !BridgeConnectionState.InitialState.Equals((object)model.ddj, (IEqualityComparer)LanguagePrimitives.GenericEqualityComparer))
      {
        cmd = Cmd.ofMsg<CoreMsg>(CoreMsg.NewBridgeMsg(ClientBridgeMsg.SendId));
      }
      else
      {
        cmd = FSharpList<FSharpFunc<FSharpFunc<CoreMsg, Unit>, Unit>>.Empty;
      }
      FSharpList<FSharpFunc<FSharpFunc<CoreMsg, Unit>, Unit>> cmd2 = cmd;
      CoreModel store;
      // Only the connection-state slot changes; every other field is copied from the old model.
      store = new CoreModel(model.ddf, model.ddg, model.ddh, model.ddi, connected, model.ddk, model.ddl, model.ddm, model.ddn, model.ddo, model.ddp, model.ddq, model.ddr, model.dds, model.ddt, model.ddu, model.ddv, model.ddw);
      FSharpList<FSharpFunc<FSharpFunc<CoreMsg, Unit>, Unit>> list;
      // On disconnect the SendId command comes first, followed by one command list per peer built
      // by PeerDisconnectedCmd, all batched together. With no peers, only the first list remains.
      if (connected.Equals((object)BridgeConnectionState.BridgeDisconnected, (IEqualityComparer)LanguagePrimitives.GenericEqualityComparer))
      {
        FSharpList<FSharpList<FSharpFunc<FSharpFunc<CoreMsg, Unit>, Unit>>> cmds = FSharpList<FSharpList<FSharpFunc<FSharpFunc<CoreMsg, Unit>, Unit>>>.Cons(cmd2, FSharpList<FSharpList<FSharpFunc<FSharpFunc<CoreMsg, Unit>, Unit>>>.Empty);
        CoreState.PeerDisconnectedCmd h = CoreState.PeerDisconnectedCmd.Instance;
        // Peers are taken from the peer map as key/value pairs, and PeerDisconnectedCmd is mapped
        // over each one to build one command list per peer.
        FSharpList<KeyValuePair<string, Peer>> y = SeqModule.ToList<KeyValuePair<string, Peer>>((IEnumerable<KeyValuePair<string, Peer>>)model.ddg);
        FSharpList<FSharpList<FSharpFunc<FSharpFunc<CoreMsg, Unit>, Unit>>> element = ListModule.Map<KeyValuePair<string, Peer>, FSharpList<FSharpFunc<FSharpFunc<CoreMsg, Unit>, Unit>>>((FSharpFunc<KeyValuePair<string, Peer>, FSharpList<FSharpFunc<FSharpFunc<CoreMsg, Unit>, Unit>>>)h, y);
        // cmd2 is empty in this branch, because the test above excludes BridgeDisconnected. So the
        // batch holds only the per-peer commands.
        list = Cmd.batch<FSharpList<FSharpList<FSharpFunc<FSharpFunc<CoreMsg, Unit>, Unit>>>, CoreMsg>(Operators.op_Append<FSharpList<FSharpFunc<FSharpFunc<CoreMsg, Unit>, Unit>>>(cmds, element));
      }
      else
      {
        list = cmd2;
      }
      // The model returned always carries the new state, whichever command list was chosen.
      return new Tuple<CoreModel, FSharpList<FSharpFunc<FSharpFunc<CoreMsg, Unit>, Unit>>>(store, list);
    }
  }
}
