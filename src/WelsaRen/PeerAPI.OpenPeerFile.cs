using System;
using System.Diagnostics;
using static WelsaRen.CoreTypes;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Shared;
using static WelsaRen.Streams;
using Thoth.Json.Net;
using static WelsaRen.WebRTC;

namespace WelsaRen {
  public static partial class PeerAPI {
#if OTHER_VERSION // another version of this code, kept out of the build (README: files out of the build)
    internal sealed partial class AuxConnectionFilter : FSharpFunc<AuxConnection, bool> {
      internal static readonly PeerAPI.AuxConnectionFilter Instance = new PeerAPI.AuxConnectionFilter();
    }
#endif

    [System.Serializable]
    internal sealed class ConnectionIsMissing : FSharpFunc<FSharpOption<VirtualDataChannelManager>, bool> {
      internal static readonly PeerAPI.ConnectionIsMissing Instance = new PeerAPI.ConnectionIsMissing();

      public override bool Invoke(FSharpOption<VirtualDataChannelManager> option) {
        // FSharpOption None is represented as null, so a null option means the connection slot is
        // empty.
        return option == null;
      }
    }

    [System.Serializable]
    internal sealed class PeerHasNoConnections : FSharpFunc<Unit, bool> {
      public Peer peer;

      internal PeerHasNoConnections(Peer peer) {
        this.peer = peer;
      }

      public override bool Invoke(Unit unitVar) {
        // True also for an empty connections array, since ForAll holds vacuously.
        return ArrayModule.ForAll<FSharpOption<VirtualDataChannelManager>>(PeerAPI.ConnectionIsMissing.Instance, peer.dcf);
      }
    }

    [System.Serializable]
    internal sealed class ReturnUnit : FSharpFunc<AsyncActivation<Unit>, AsyncReturn> {
      internal static readonly PeerAPI.ReturnUnit Instance = new PeerAPI.ReturnUnit();

      /// <summary>
      /// Completes the async at once with unit, which F# represents as null.
      /// </summary>
      public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt) {
        return AsyncActivation<Unit>.Success(ctxt, null);
      }
    }

    [System.Serializable]
    internal sealed class UnitContinuation : FSharpFunc<Unit, FSharpAsync<Unit>> {
      internal static readonly PeerAPI.UnitContinuation Instance = new PeerAPI.UnitContinuation();

      public override FSharpAsync<Unit> Invoke(Unit _arg16) {
        return AsyncPrimitives.MakeAsync<Unit>(PeerAPI.ReturnUnit.Instance);
      }
    }

    [System.Serializable]
    internal sealed class BindUnit : FSharpFunc<AsyncActivation<Unit>, AsyncReturn> {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpAsync<Unit> computation;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<Unit, FSharpAsync<Unit>> binder;

      internal BindUnit(FSharpAsync<Unit> computation, FSharpFunc<Unit, FSharpAsync<Unit>> binder) {
        this.computation = computation;
        this.binder = binder;
      }

      /// <summary>
      /// Runs computation, then passes its unit result to binder; this is the body of an F# async
      /// let! or do! step.
      /// </summary>
      public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt) {
        return AsyncPrimitives.Bind<Unit, Unit>(ctxt, computation, binder);
      }
    }

    [System.Serializable]
    internal sealed class ShortSleep : FSharpFunc<Unit, FSharpAsync<Unit>> {
      internal static readonly PeerAPI.ShortSleep Instance = new PeerAPI.ShortSleep();

      public override FSharpAsync<Unit> Invoke(Unit unitVar) {
        // Sleeps 50 ms and then returns unit; used as one step of a polling delay.
        FSharpAsync<Unit> sleep = FSharpAsync.Sleep(50);
        FSharpFunc<Unit, FSharpAsync<Unit>> next = PeerAPI.UnitContinuation.Instance;
        return AsyncPrimitives.MakeAsync<Unit>(new PeerAPI.BindUnit(sleep, next));
      }
    }

    [System.Serializable]
    internal sealed class IdentityConnection : FSharpFunc<FSharpOption<VirtualDataChannelManager>, FSharpOption<VirtualDataChannelManager>> {
      internal static readonly PeerAPI.IdentityConnection Instance = new PeerAPI.IdentityConnection();

      public override FSharpOption<VirtualDataChannelManager> Invoke(FSharpOption<VirtualDataChannelManager> x) {
        return x;
      }
    }

    [System.Serializable]
    internal sealed class DataChannelOpenHandler : FSharpFunc<Unit, Unit> {
      public RTCDataChannelBase dc;
      public FSharpFunc<Unit, Unit> success;
      public FSharpRef<bool> successCalled;

      internal DataChannelOpenHandler(RTCDataChannelBase dc, FSharpFunc<Unit, Unit> success, FSharpRef<bool> successCalled) {
        this.dc = dc;
        this.success = success;
        this.successCalled = successCalled;
      }

      /// <summary>
      /// Forwards to onDataChannelOpen with the captured state; the successCalled flag is shared
      /// with the direct call in WaitForDataChannelOpen.
      /// </summary>
      public override Unit Invoke(Unit unitVar0) {
        PeerAPI.onDataChannelOpen(dc, success, successCalled, unitVar0);
        return null;
      }
    }

    [System.Serializable]
    internal sealed class WaitForDataChannelOpen : FSharpFunc<Tuple<FSharpFunc<Unit, Unit>, FSharpFunc<Exception, Unit>, FSharpFunc<OperationCanceledException, Unit>>, Unit> {
      public RTCDataChannelBase dc;

      internal WaitForDataChannelOpen(RTCDataChannelBase dc) {
        this.dc = dc;
      }

      public override Unit Invoke(Tuple<FSharpFunc<Unit, Unit>, FSharpFunc<Exception, Unit>, FSharpFunc<OperationCanceledException, Unit>> tupledArg) {
        FSharpFunc<Unit, Unit> success = tupledArg.Item1;
        FSharpRef<bool> successCalled = new FSharpRef<bool>(false);
        dc.OnOpen = new PeerAPI.DataChannelOpenHandler(dc, success, successCalled);
        // The handler is installed before the state check so an open that happens between the two
        // is not missed; successCalled keeps success from running twice when both paths fire.
        if (dc.ReadyState.Equals(RTCDataChannelState.Open, LanguagePrimitives.GenericEqualityComparer)) {
          PeerAPI.onDataChannelOpen(dc, success, successCalled, null);
        }
        return null;
      }
    }

    [System.Serializable]
    internal sealed class ReturnNetworkStream : FSharpFunc<AsyncActivation<IStream>, AsyncReturn> {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public IStream value;

      internal ReturnNetworkStream(IStream value) {
        this.value = value;
      }

      public override AsyncReturn Invoke(AsyncActivation<IStream> ctxt) {
        return AsyncActivation<IStream>.Success(ctxt, value);
      }
    }

    [System.Serializable]
    internal sealed class CreateNetworkStream : FSharpFunc<Unit, FSharpAsync<IStream>> {
      public Peer peer;
      public FileMetaData m;
      public TransferRequest request;
      public RTCDataChannelBase dc;

      internal CreateNetworkStream(Peer peer, FileMetaData m, TransferRequest request, RTCDataChannelBase dc) {
        this.peer = peer;
        this.m = m;
        this.request = request;
        this.dc = dc;
      }

      public override FSharpAsync<IStream> Invoke(Unit _arg18) {
        // One NetworkStream is made per channel, only after that channel has opened.
        IStream stream = new NetworkStream(peer, dc, request, m, true, false, null, null);
        return AsyncPrimitives.MakeAsync<IStream>(new PeerAPI.ReturnNetworkStream(stream));
      }
    }

    [System.Serializable]
    internal sealed class BindOpenThenStream : FSharpFunc<AsyncActivation<IStream>, AsyncReturn> {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpAsync<Unit> computation;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<Unit, FSharpAsync<IStream>> binder;

      internal BindOpenThenStream(FSharpAsync<Unit> computation, FSharpFunc<Unit, FSharpAsync<IStream>> binder) {
        this.computation = computation;
        this.binder = binder;
      }

      public override AsyncReturn Invoke(AsyncActivation<IStream> ctxt) {
        // Waits for the channel to open before building its stream, so reads never start on a
        // channel that is still connecting.
        return AsyncPrimitives.Bind<IStream, Unit>(ctxt, computation, binder);
      }
    }

    [System.Serializable]
    internal sealed class OpenChannelThenStream : FSharpFunc<RTCDataChannelBase, FSharpAsync<IStream>> {
      public Peer peer;
      public FileMetaData m;
      public TransferRequest request;

      internal OpenChannelThenStream(Peer peer, FileMetaData m, TransferRequest request) {
        this.peer = peer;
        this.m = m;
        this.request = request;
      }

      public override FSharpAsync<IStream> Invoke(RTCDataChannelBase dc) {
        // The continuation only ever calls success; the error and cancel continuations are never
        // used, so if the channel never opens this computation never completes.
        FSharpAsync<Unit> waitForOpen = FSharpAsync.FromContinuations<Unit>(new PeerAPI.WaitForDataChannelOpen(dc));
        FSharpFunc<Unit, FSharpAsync<IStream>> createStream = new PeerAPI.CreateNetworkStream(peer, m, request, dc);
        return AsyncPrimitives.MakeAsync<IStream>(new PeerAPI.BindOpenThenStream(waitForOpen, createStream));
      }
    }

    [System.Serializable]
    internal sealed class BindChannelThenStream : FSharpFunc<AsyncActivation<IStream>, AsyncReturn> {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpAsync<RTCDataChannelBase> computation;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<RTCDataChannelBase, FSharpAsync<IStream>> binder;

      internal BindChannelThenStream(FSharpAsync<RTCDataChannelBase> computation, FSharpFunc<RTCDataChannelBase, FSharpAsync<IStream>> binder) {
        this.computation = computation;
        this.binder = binder;
      }

      public override AsyncReturn Invoke(AsyncActivation<IStream> ctxt) {
        // Awaits channel creation, then hands the new channel on to wait for its open event.
        return AsyncPrimitives.Bind<IStream, RTCDataChannelBase>(ctxt, computation, binder);
      }
    }

    [System.Serializable]
    internal sealed class CreateChannelStream : FSharpFunc<Unit, FSharpAsync<IStream>> {
      public Peer peer;
      public FileMetaData m;
      public TransferRequest request;
      public VirtualDataChannelManager connection;

      internal CreateChannelStream(Peer peer, FileMetaData m, TransferRequest request, VirtualDataChannelManager connection) {
        this.peer = peer;
        this.m = m;
        this.request = request;
        this.connection = connection;
      }

      public override FSharpAsync<IStream> Invoke(Unit unitVar) {
        // The transfer request is sent with the channel creation, encoded as JSON with an indent
        // of 4 and the extra coders from Config, so the peer learns which transfer the channel
        // serves before any data flows.
        FSharpAsync<RTCDataChannelBase> channel = connection.CreateVirtualDataChannel(Encode.Auto.toString<PeerDataChannelMsg>(4, PeerDataChannelMsg.NewTransfer(request), null, FSharpOption<ExtraCoders>.Some(Config.extra), null));
        FSharpFunc<RTCDataChannelBase, FSharpAsync<IStream>> openThenStream = new PeerAPI.OpenChannelThenStream(peer, m, request);
        return AsyncPrimitives.MakeAsync<IStream>(new PeerAPI.BindChannelThenStream(channel, openThenStream));
      }
    }

    [System.Serializable]
    internal sealed class MakeConnectionStream : OptimizedClosures.FSharpFunc<int, VirtualDataChannelManager, IStream> {
      public Peer peer;
      public FileMetaData m;
      public TransferRequest request;

      internal MakeConnectionStream(Peer peer, FileMetaData m, TransferRequest request) {
        this.peer = peer;
        this.m = m;
        this.request = request;
      }

      public override IStream Invoke(int i, VirtualDataChannelManager connection) {
        // Delay defers channel creation until the lazy stream is first used, so no channel is
        // opened for a stream that is never read.
        FSharpAsync<IStream> lazyStream = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<IStream>(new PeerAPI.CreateChannelStream(peer, m, request, connection));
        // The file size is passed so the lazy stream can report its length before the channel
        // exists.
        return new AsyncLazyStream(lazyStream, m.Size);
      }
    }

    [System.Serializable]
    internal sealed class ReturnBufferedStream : FSharpFunc<AsyncActivation<IStream>, AsyncReturn> {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public IStream value;

      internal ReturnBufferedStream(IStream value) {
        this.value = value;
      }

      public override AsyncReturn Invoke(AsyncActivation<IStream> ctxt) {
        return AsyncActivation<IStream>.Success(ctxt, value);
      }
    }

    /// <summary>
    /// Builds the full read stream: one channel stream per live connection, merged when there are
    /// several, then buffered.
    /// </summary>
    [System.Serializable]
    internal sealed class CreateTransferStream : FSharpFunc<Unit, FSharpAsync<IStream>> {
      public Peer peer;
      public FileMetaData m;
      public TransferRequest request;

      internal CreateTransferStream(Peer peer, FileMetaData m, TransferRequest request) {
        this.peer = peer;
        this.m = m;
        this.request = request;
      }

      public override FSharpAsync<IStream> Invoke(Unit unitVar) {
        // Choose with the identity keeps only the Some entries, so empty connection slots are
        // dropped and indices in connections no longer match peer.connections.
        VirtualDataChannelManager[] connections = ArrayModule.Choose<FSharpOption<VirtualDataChannelManager>, VirtualDataChannelManager>(PeerAPI.IdentityConnection.Instance, peer.dcf);
        IStream[] streams = ArrayModule.MapIndexed<VirtualDataChannelManager, IStream>(new PeerAPI.MakeConnectionStream(peer, m, request), connections);
        IStream stream;
        // A single connection is used directly, skipping the MultiStream wrapper; with zero
        // connections an empty array goes to MultiStream.
        if (streams.Length == 1) {
          stream = streams[0];
        } else {
          // The chunk size comes from the request so the split across streams matches the size the
          // sender uses for each chunk.
          stream = new MultiStream(streams, FSharpOption<int>.Some(request.MaxChunkSize));
        }
        // The buffer holds 64 chunks of Config.chunkSize; the product is taken as a long and cast
        // to int, so a chunk size above about 32 MiB overflows the int.
        IStream buffered = new Streams.BufferedStream((int)(Config.chunkSize * 64L), stream, FSharpOption<bool>.Some(false));
        return AsyncPrimitives.MakeAsync<IStream>(new PeerAPI.ReturnBufferedStream(buffered));
      }
    }

    [System.Serializable]
    internal sealed class ReturnStreamComputation : FSharpFunc<Unit, FSharpAsync<IStream>> {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpAsync<IStream> computation2;

      internal ReturnStreamComputation(FSharpAsync<IStream> computation2) {
        this.computation2 = computation2;
      }

      /// <summary>
      /// Returns the stored computation unchanged, so it runs only when the surrounding bind
      /// reaches it.
      /// </summary>
      public override FSharpAsync<IStream> Invoke(Unit unitVar0) {
        return computation2;
      }
    }

    [System.Serializable]
    internal sealed class BindThenStream : FSharpFunc<AsyncActivation<IStream>, AsyncReturn> {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpAsync<Unit> computation1;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<Unit, FSharpAsync<IStream>> part2;

      internal BindThenStream(FSharpAsync<Unit> computation1, FSharpFunc<Unit, FSharpAsync<IStream>> part2) {
        this.computation1 = computation1;
        this.part2 = part2;
      }

      /// <summary>
      /// Runs computation1 to completion before part2 produces the stream.
      /// </summary>
      public override AsyncReturn Invoke(AsyncActivation<IStream> ctxt) {
        return AsyncPrimitives.Bind<IStream, Unit>(ctxt, computation1, part2);
      }
    }

    [System.Serializable]
    internal sealed class ReturnStream : FSharpFunc<AsyncActivation<IStream>, AsyncReturn> {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public IStream value;

      internal ReturnStream(IStream value) {
        this.value = value;
      }

      public override AsyncReturn Invoke(AsyncActivation<IStream> ctxt) {
        return AsyncActivation<IStream>.Success(ctxt, value);
      }
    }

    [System.Serializable]
    internal sealed partial class CreateStreamForEntry : FSharpFunc<FSharpOption<EntryMetadata>, FSharpAsync<IStream>> {
      public string path;
      public Peer peer;

      internal CreateStreamForEntry(string path, Peer peer) {
        this.path = path;
        this.peer = peer;
      }
    }
  }
}
