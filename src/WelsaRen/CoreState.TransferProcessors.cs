/*
 * Builds, as hand-written F# async closures, the pipeline that runs over a read file stream. It
 * starts a read mailbox processor whose body moves to a new thread and passes the file stream, a
 * write network stream, its inbox and two chunk buffers to ResolveRead. It then opens a
 * NetworkStream on the data channel: Read op requests go to that processor, and written chunks go
 * to a separate write processor. After waitForClose completes, it closes the read inbox and waits
 * for the write processor to acknowledge a flush marker. Nested Using blocks then dispose the
 * NetworkStream first and the read processor last.
 */
using System;
using System.Buffers;
using static WelsaRen.Streams;
using static WelsaRen.WebRTC;
using static Shared.Client;
using Shared;
using FSharp.Control;
using static WelsaRen.CoreTypes;
using SIPSorcery.Net;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;

namespace WelsaRen
{
  public static partial class CoreState
  {
    internal sealed partial class SwitchThreadBind : FSharpFunc<
      AsyncActivation<Unit>,
      AsyncReturn>
    {
      /// <summary>
      /// Stores an async and the continuation to run after it, so that Invoke can execute the two
      /// as one bind. WaitForClose1 uses this to hop to a new thread before ResolveRead starts.
      /// </summary>
      internal SwitchThreadBind
      (
        FSharpAsync<Unit> computation,
        FSharpFunc<Unit, FSharpAsync<Unit>> binder
      )
      {
        this.computation = computation;
        this.binder = binder;
      }
      public
      override AsyncReturn Invoke
      (
        AsyncActivation<Unit> ctxt
      )
      {
        // Runs computation under the caller's activation, then the async that binder returns. Both
        // therefore share the caller's cancellation token and continuations.
        return AsyncPrimitives.Bind<Unit, Unit>(ctxt, computation, binder);
      }
        public FSharpAsync<Unit> computation;
        public FSharpFunc<Unit, FSharpAsync<Unit>> binder;
    }
    /// <summary>
    /// The delayed body of the read processor. It captures everything ResolveRead needs, and each
    /// run first switches to a fresh thread.
    /// </summary>
    [Serializable]
    internal sealed class WaitForClose1 : FSharpFunc<
      Unit,
      FSharpAsync<Unit>
    >
    {
      public CoreTypes.NetworkStream writeNetworkStream;
      public Streams.IStream readFileStream;
      public FSharpMailboxProcessor<FSharpOption<OpRequest>> inbox;
      /// <summary>
      /// Two separate chunk buffers, each transferRequest.MaxChunkSize bytes long. They are created
      /// in WaitForClose and passed unchanged to ResolveRead.
      /// </summary>
      public Memory<byte>[] buffers;
      internal WaitForClose1
      (
        CoreTypes.NetworkStream writeNetworkStream,
        Streams.IStream readFileStream,
        FSharpMailboxProcessor<FSharpOption<OpRequest>> inbox,
        Memory<byte>[] buffers
      )
      {
        this.writeNetworkStream = writeNetworkStream;
        this.readFileStream = readFileStream;
        this.inbox = inbox;
        this.buffers = buffers;
      }
      public
      override FSharpAsync<Unit> Invoke
      (
        Unit unitVar
      )
      {
        // SwitchToNewThread continues on a newly created thread. ResolveRead is bound after it, so
        // ResolveRead starts on that thread rather than on the thread that started the processor.
        FSharpAsync<Unit> b = FSharpAsync.SwitchToNewThread();
        FSharpFunc<Unit, FSharpAsync<Unit>> next =
          new ResolveRead(
            writeNetworkStream,
            readFileStream,
            inbox,
            buffers
          );
        return AsyncPrimitives.MakeAsync<Unit>
        (
          new SwitchThreadBind
          (
            b,
            next
          )
        );
      }
    }
    /// <summary>
    /// The mailbox body for the read processor started in UseReadFileStream. Its inbox receives
    /// Some request for each Read op and null (None) when FinishWriteProcessor closes the read
    /// side.
    /// </summary>
    [Serializable]
    internal sealed class WaitForClose : FSharpFunc<
      FSharpMailboxProcessor<FSharpOption<CoreTypes.OpRequest>>,
      FSharpAsync<Unit>>
    {
      public CoreTypes.TransferRequest transferRequest;
      public CoreTypes.NetworkStream writeNetworkStream;
      public Streams.IStream readFileStream;

      internal WaitForClose
      (
        CoreTypes.TransferRequest transferRequest,
        CoreTypes.NetworkStream writeNetworkStream,
        Streams.IStream readFileStream
      )
      {
        this.transferRequest = transferRequest;
        this.writeNetworkStream = writeNetworkStream;
        this.readFileStream = readFileStream;
      }
      public
      override FSharpAsync<Unit> Invoke
      (
          FSharpMailboxProcessor<FSharpOption<CoreTypes.OpRequest>> inbox
        )
      {

        // Delay postpones WaitForClose1 until this async runs. The buffers, however, are allocated
        // here, when Invoke receives the inbox. For example, a MaxChunkSize of 16384 gives two
        // zero-filled arrays of 16384 bytes, and a negative size makes ZeroCreate throw before any
        // reading starts.
        return ExtraTopLevelOperators.DefaultAsyncBuilder
          .Delay<Unit>
          (
            new WaitForClose1
            (
              writeNetworkStream,
              readFileStream,
              inbox,
              new Memory<byte>[2]
              {
                  new Memory<byte>
                  (
                    ArrayModule.ZeroCreate<byte>
                    (
                      transferRequest.MaxChunkSize)),
                    new Memory<byte>
                    (
                      ArrayModule.ZeroCreate<byte>
                      (
                        transferRequest.MaxChunkSize)
                    )
              }
            )
          );
      }
    }
    /// <summary>
    /// The op-request callback handed to the NetworkStream. It forwards a request to the read
    /// processor, wrapped in Some, only when its Op equals PathOp.Read under F# structural
    /// equality. Any other op is dropped.
    /// </summary>
    [Serializable]
    internal sealed class WriteReadQueue : FSharpFunc<CoreTypes.OpRequest, Unit>
    {
      public FSharpMailboxProcessor<FSharpOption<CoreTypes.OpRequest>> readProcessor;
      internal WriteReadQueue
      (
        FSharpMailboxProcessor<FSharpOption<CoreTypes.OpRequest>> readProcessor
      )
      {
        this.readProcessor = readProcessor;
      }
      public
      override Unit Invoke
      (
        CoreTypes.OpRequest e
      )
      {
        CoreTypes.PathOp pathOp = e.Op;
        CoreTypes.PathOp pathOp2 = CoreTypes.PathOp.Read;

        bool flag = pathOp.Equals
        (
          pathOp2,
          LanguagePrimitives.GenericEqualityComparer
        );
        if (flag)
        {
          readProcessor.Post(FSharpOption<CoreTypes.OpRequest>.Some(e));
          // null is the F# unit value. Both branches return it, so the caller never learns whether
          // the request was forwarded.
          return null;
        }
        return null;
      }
    }
    /// <summary>
    /// The write callback handed to the NetworkStream. It posts the completion function and data to
    /// the write processor and returns without waiting for the write to happen.
    /// </summary>
    [Serializable]
    internal sealed class ResolveWriteProcessorQueue : FSharpFunc<
      Tuple<FSharpFunc<Unit, Unit>, ReadOnlyMemory<byte>>,
      Unit>
    {
      public FSharpMailboxProcessor<
        Tuple<FSharpFunc<Unit, Unit>, FSharpValueOption<ReadOnlyMemory<byte>>>
      > writeProcessor;
      internal ResolveWriteProcessorQueue
      (
        FSharpMailboxProcessor<
          Tuple<FSharpFunc<Unit, Unit>, FSharpValueOption<ReadOnlyMemory<byte>>>
        > writeProcessor
      )
      {
        this.writeProcessor = writeProcessor;
      }
      public
      override Unit Invoke
      (
        Tuple<FSharpFunc<Unit, Unit>, ReadOnlyMemory<byte>> tupledArg
      )
      {
        FSharpFunc<Unit, Unit> item = tupledArg.Item1;
        ReadOnlyMemory<byte> item2 = tupledArg.Item2;
        // ValueSome marks a real data chunk. ValueNone is used only by HandleReadOp_InitStream as
        // a flush marker, so the write processor can tell the two apart.
        writeProcessor.Post(new Tuple<
          FSharpFunc<Unit, Unit>,
          FSharpValueOption<ReadOnlyMemory<byte>>
        >(item, FSharpValueOption<ReadOnlyMemory<byte>>.NewValueSome(item2)));
        return null;
      }
    }
    /// <summary>
    /// The callback for FSharpAsync.FromContinuations. It receives the success, error and cancel
    /// continuations and posts only the success one to the write processor, paired with ValueNone.
    /// The async built from it resumes only when the write processor's handler calls that function.
    /// The error and cancel continuations are discarded.
    /// </summary>
    [Serializable]
    internal sealed class HandleReadOp_InitStream : FSharpFunc<
      Tuple<
      FSharpFunc<Unit, Unit>,
      FSharpFunc<Exception, Unit>,
      FSharpFunc<OperationCanceledException, Unit>
      >,
      Unit>
    {
      public FSharpMailboxProcessor<
        Tuple<FSharpFunc<Unit, Unit>, FSharpValueOption<ReadOnlyMemory<byte>>>
      > writeProcessor;
      internal HandleReadOp_InitStream
      (
        FSharpMailboxProcessor<
          Tuple<FSharpFunc<Unit, Unit>, FSharpValueOption<ReadOnlyMemory<byte>>>
        > writeProcessor
      )
      {
        this.writeProcessor = writeProcessor;
      }
      public
      override Unit Invoke
      (
        Tuple<
          FSharpFunc<Unit, Unit>,
          FSharpFunc<Exception, Unit>,
          FSharpFunc<OperationCanceledException, Unit>
        > tupledArg
      )
      {
        FSharpFunc<Unit, Unit> item = tupledArg.Item1;
        writeProcessor.Post(new Tuple<
        FSharpFunc<Unit, Unit>,
        FSharpValueOption<ReadOnlyMemory<byte>>
        >(item, FSharpValueOption<ReadOnlyMemory<byte>>.ValueNone));
        return null;
      }
    }
    /// <summary>
    /// An async body that succeeds at once with unit. It holds no state, so a single shared
    /// Instance serves every use.
    /// </summary>
    [Serializable]
    internal sealed class CompleteUnit : FSharpFunc<
      AsyncActivation<Unit>,
      AsyncReturn>
    {
      internal CompleteUnit()
      {
      }
      public
      override AsyncReturn Invoke
      (
        AsyncActivation<Unit> ctxt
      )
      {
        return AsyncActivation<Unit>.Success(ctxt, null);
      }
      internal static readonly CompleteUnit Instance = new CompleteUnit();
    }
    /// <summary>
    /// A continuation that ignores its argument and returns the immediately completing async. It
    /// ends the FinishWriteProcessor chain with unit.
    /// </summary>
    [Serializable]
    internal sealed class CompleteUnitBinder : FSharpFunc<
      Unit,
      FSharpAsync<Unit>>
    {
      internal CompleteUnitBinder()
      {
      }
      public
      override FSharpAsync<Unit> Invoke
      (
        Unit _arg25
      )
      {
        return AsyncPrimitives.MakeAsync<Unit>(CompleteUnit.Instance);
      }
      internal static readonly CompleteUnitBinder Instance = new CompleteUnitBinder();
    }
    /// <summary>
    /// The same bind shape as SwitchThreadBind. Here it chains the flush wait in
    /// FinishWriteProcessor to CompleteUnitBinder.
    /// </summary>
    [Serializable]
    internal sealed class FinishWriteBind : FSharpFunc<
      AsyncActivation<Unit>,
      AsyncReturn>
    {
      public FSharpAsync<Unit> computation;
      public FSharpFunc<Unit, FSharpAsync<Unit>> binder;
      internal FinishWriteBind
      (
        FSharpAsync<Unit> computation,
        FSharpFunc<Unit, FSharpAsync<Unit>> binder
      )
      {
        this.computation = computation;
        this.binder = binder;
      }
      public
      override AsyncReturn Invoke
      (
        AsyncActivation<Unit> ctxt
      )
      {
        return AsyncPrimitives.Bind<Unit, Unit>(ctxt, computation, binder);
      }
    }
    /// <summary>
    /// The shutdown step that runs after waitForClose. It closes the read side first, then waits
    /// for the write processor to acknowledge the flush marker.
    /// </summary>
    [Serializable]
    internal sealed class FinishWriteProcessor : FSharpFunc<
      Unit,
      FSharpAsync<Unit>>
    {
      public FSharpMailboxProcessor<
        Tuple<FSharpFunc<Unit, Unit>, FSharpValueOption<ReadOnlyMemory<byte>>>
      > writeProcessor;
      public FSharpMailboxProcessor<FSharpOption<CoreTypes.OpRequest>> readProcessor;
      internal FinishWriteProcessor
      (
        FSharpMailboxProcessor<
          Tuple<FSharpFunc<Unit, Unit>, FSharpValueOption<ReadOnlyMemory<byte>>>
        > writeProcessor,
        FSharpMailboxProcessor<FSharpOption<CoreTypes.OpRequest>> readProcessor
      )
      {
        this.writeProcessor = writeProcessor;
        this.readProcessor = readProcessor;
      }
      public
      override FSharpAsync<Unit> Invoke
      (
        Unit _arg24
      )
      {
        // null is the compiled form of F# None for FSharpOption. The read processor receives it
        // after any Read requests already queued in its inbox.
        readProcessor.Post(null);

        // FromContinuations invokes HandleReadOp_InitStream only when this async is started by the
        // bind below. The flush marker is therefore posted after the None above, never before it.
        FSharpAsync<Unit> flushed =
          FSharpAsync.FromContinuations<Unit>
          (
            new HandleReadOp_InitStream(writeProcessor)
          );
        return AsyncPrimitives.MakeAsync<Unit>
        (
          new FinishWriteBind
          (
            flushed,
            CompleteUnitBinder.Instance
          )
        );

      }
    }
    /// <summary>
    /// Binds waitForClose to the next step. Everything in the binder waits until the transfer's
    /// close signal completes.
    /// </summary>
    [Serializable]
    internal sealed class WaitForCloseBind : FSharpFunc<
      AsyncActivation<Unit>,
      AsyncReturn>
    {
      public FSharpAsync<Unit> waitForClose;
      public FSharpFunc<Unit, FSharpAsync<Unit>> binder;
      internal WaitForCloseBind
      (
        FSharpAsync<Unit> waitForClose,
        FSharpFunc<Unit, FSharpAsync<Unit>> binder
      )
      {
        this.waitForClose = waitForClose;
        this.binder = binder;
      }
      public
      override AsyncReturn Invoke
      (
        AsyncActivation<Unit> ctxt
      )
      {
        return AsyncPrimitives.Bind<Unit, Unit>(ctxt, waitForClose, binder);
      }
    }
    /// <summary>
    /// The body of the Using block that owns the NetworkStream. The stream argument is unused; what
    /// matters is its lifetime. The stream stays open until waitForClose and FinishWriteProcessor
    /// have both completed, and then Using disposes it.
    /// </summary>
    [Serializable]
    internal sealed class UseWriteNetworkStream : FSharpFunc<
      CoreTypes.NetworkStream,
      FSharpAsync<Unit>>
    {
      public FSharpAsync<Unit> waitForClose;
      public FSharpMailboxProcessor<
        Tuple<FSharpFunc<Unit, Unit>, FSharpValueOption<ReadOnlyMemory<byte>>>
      > writeProcessor;
      public FSharpMailboxProcessor<FSharpOption<CoreTypes.OpRequest>> readProcessor;
      internal UseWriteNetworkStream
      (
        FSharpAsync<Unit> waitForClose,
        FSharpMailboxProcessor<
          Tuple<FSharpFunc<Unit, Unit>, FSharpValueOption<ReadOnlyMemory<byte>>>
        > writeProcessor,
        FSharpMailboxProcessor<FSharpOption<CoreTypes.OpRequest>> readProcessor
      )
      {
        this.waitForClose = waitForClose;
        this.writeProcessor = writeProcessor;
        this.readProcessor = readProcessor;
      }
      public
      override FSharpAsync<Unit> Invoke
      (
        CoreTypes.NetworkStream _arg23
      )
      {
        // Building the next step here does not post anything. FinishWriteProcessor only posts to
        // the two processors when waitForClose completes and the bind invokes it.
        FSharpFunc<Unit, FSharpAsync<Unit>> next =
          new FinishWriteProcessor(writeProcessor, readProcessor);
        return AsyncPrimitives.MakeAsync<Unit>
        (
          new WaitForCloseBind
          (
            waitForClose,
            next
          )
        );
      }
    }
    /// <summary>
    /// Receives the started read processor and wires it, together with the write processor, into a
    /// NetworkStream on the data channel.
    /// </summary>
    [Serializable]
    internal sealed class UseReadProcessor : FSharpFunc<
      FSharpMailboxProcessor<FSharpOption<CoreTypes.OpRequest>>,
      FSharpAsync<Unit>>
    {
      public Shared.Client.PeerId peerId;
      public WebRTC.RTCDataChannelBase dataChannel;
      public CoreTypes.CoreModel model;
      public CoreTypes.TransferRequest transferRequest;
      public FSharpAsync<Unit> waitForClose;
      public Shared.FileMetaData metadata;
      public FSharpMailboxProcessor<
        Tuple<FSharpFunc<Unit, Unit>, FSharpValueOption<ReadOnlyMemory<byte>>>
      > writeProcessor;
      internal UseReadProcessor
      (
        Shared.Client.PeerId peerId,
        WebRTC.RTCDataChannelBase dataChannel,
        CoreTypes.CoreModel model,
        CoreTypes.TransferRequest transferRequest,
        FSharpAsync<Unit> waitForClose,
        Shared.FileMetaData metadata,
        FSharpMailboxProcessor<
          Tuple<FSharpFunc<Unit, Unit>, FSharpValueOption<ReadOnlyMemory<byte>>>
        > writeProcessor
      )
      {
        this.peerId = peerId;
        this.dataChannel = dataChannel;
        this.model = model;
        this.transferRequest = transferRequest;
        this.waitForClose = waitForClose;
        this.metadata = metadata;
        this.writeProcessor = writeProcessor;
      }
      public
      override FSharpAsync<Unit> Invoke
      (
        FSharpMailboxProcessor<FSharpOption<CoreTypes.OpRequest>> readProcessor
      )
      {
        // Both callbacks capture mailboxes rather than streams. Read requests travel to
        // readProcessor, and written chunks travel to writeProcessor.
        FSharpFunc<CoreTypes.OpRequest, Unit> onOpRequest =
          new WriteReadQueue(readProcessor);
        FSharpFunc<
          Tuple<FSharpFunc<Unit, Unit>, ReadOnlyMemory<byte>>,
          Unit
        > onWrite = new ResolveWriteProcessorQueue(writeProcessor);
        // The NetworkStream gets a copy of metadata whose size is replaced with long.MaxValue,
        // while the name, MIME type and last-modified value are kept. The two boolean flags are
        // passed as false. Using disposes the stream when UseWriteNetworkStream's async ends or
        // fails.
        return ExtraTopLevelOperators.DefaultAsyncBuilder.Using
        <CoreTypes.NetworkStream, Unit>
        (
          new CoreTypes.NetworkStream
          (
            model.ddg.TryFind(peerId.Id).Value,
            dataChannel,
            transferRequest,
            new Shared.FileMetaData
            (
              metadata.Name,
              long.MaxValue,
              metadata.MimeType,
              metadata.LastModified
            ),
            false,
            false,
            FSharpOption<FSharpFunc<CoreTypes.OpRequest, Unit>>.Some
            (
              onOpRequest
            ),
            FSharpOption<FSharpFunc<
              Tuple<
                FSharpFunc<Unit, Unit>,
                ReadOnlyMemory<byte>
              >, Unit
            >>.Some
            (
              onWrite
            )
          ),
          new UseWriteNetworkStream
          (
            waitForClose,
            writeProcessor,
            readProcessor
          )
        );
      }
    }
    /// <summary>
    /// Receives the read file stream and starts the read processor over it. It then nests
    /// UseReadProcessor inside a Using that owns the processor.
    /// </summary>
    [Serializable]
    internal sealed class UseReadFileStream : FSharpFunc<
      Streams.IStream,
      FSharpAsync<Unit>>
    {
      public Shared.Client.PeerId peerId;
      public WebRTC.RTCDataChannelBase dataChannel;
      public CoreTypes.CoreModel model;
      public CoreTypes.TransferRequest transferRequest;
      public FSharpAsync<Unit> waitForClose;
      public Shared.FileMetaData metadata;
      public CoreTypes.NetworkStream writeNetworkStream;
      public FSharpMailboxProcessor<
        Tuple<FSharpFunc<Unit, Unit>, FSharpValueOption<ReadOnlyMemory<byte>>>
      > writeProcessor;
      internal UseReadFileStream
      (
        Shared.Client.PeerId peerId,
        WebRTC.RTCDataChannelBase dataChannel,
        CoreTypes.CoreModel model,
        CoreTypes.TransferRequest transferRequest,
        FSharpAsync<Unit> waitForClose,
        Shared.FileMetaData metadata,
        CoreTypes.NetworkStream writeNetworkStream,
        FSharpMailboxProcessor<
          Tuple<FSharpFunc<Unit, Unit>, FSharpValueOption<ReadOnlyMemory<byte>>>
        > writeProcessor
      )
      {
        this.peerId = peerId;
        this.dataChannel = dataChannel;
        this.model = model;
        this.transferRequest = transferRequest;
        this.waitForClose = waitForClose;
        this.metadata = metadata;
        this.writeNetworkStream = writeNetworkStream;
        this.writeProcessor = writeProcessor;
      }
      public
      override FSharpAsync<Unit> Invoke(Streams.IStream readFileStream)
      {
        // Start runs WaitForClose at once with the new inbox. The null cancellation token means
        // the default token is used. Because the processor's Using is the outer one, the processor
        // is disposed only after UseReadProcessor's inner Using has disposed the NetworkStream.
        return ExtraTopLevelOperators.DefaultAsyncBuilder.Using
        <FSharpMailboxProcessor<FSharpOption<CoreTypes.OpRequest>>, Unit>
        (
            FSharpMailboxProcessor<FSharpOption<CoreTypes.OpRequest>>
            .Start
            (
              new WaitForClose
              (
                transferRequest,
                writeNetworkStream,
                readFileStream
              ),
              null
            ),
            new UseReadProcessor
            (
              peerId,
              dataChannel,
              model,
              transferRequest,
              waitForClose,
              metadata,
              writeProcessor
            )
        );
      }
    }
    [Serializable]
    internal sealed partial class StartReadFileStream : FSharpFunc<
      Streams.IStream,
      FSharpAsync<Unit>>
    {
      /// <summary>
      /// Holds the same captured values as UseReadFileStream and passes them through unchanged.
      /// </summary>
      public Shared.Client.PeerId peerId;
      public WebRTC.RTCDataChannelBase dataChannel;
      public CoreTypes.CoreModel model;
      public CoreTypes.TransferRequest transferRequest;
      public FSharpAsync<Unit> waitForClose;
      public Shared.FileMetaData metadata;
      public CoreTypes.NetworkStream writeNetworkStream;
      public FSharpMailboxProcessor<
        Tuple<FSharpFunc<Unit, Unit>, FSharpValueOption<ReadOnlyMemory<byte>>>
      > writeProcessor;
        /// <summary>
        /// Builds a new UseReadFileStream from the fields on every call and invokes it. Each file
        /// stream therefore gets its own read processor and NetworkStream, while the write
        /// processor is shared.
        /// </summary>
        public override FSharpAsync<Unit> Invoke(Streams.IStream readFileStream)
        {
          return new UseReadFileStream(peerId, dataChannel, model, transferRequest, waitForClose, metadata, writeNetworkStream, writeProcessor).Invoke(readFileStream);
        }
    }
  }
}
