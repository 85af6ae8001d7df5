using WelsaRen;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Quotations;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Reflection;
using System;
using System.Buffers;
using System.Buffers.Binary;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
namespace WelsaRen
{
  public static partial class CoreClient
  {
    internal sealed partial class ReadRequestSendBuffer : FSharpFunc<Unit, FSharpAsync<Unit>>
    {
        public override FSharpAsync<Unit> Invoke(Unit _arg21)
        {
          PrintfFormat<Unit, TextWriter, Unit, Unit, Unit> format =
            new PrintfFormat<Unit, TextWriter, Unit, Unit, Unit>(
              "Sent Length");
          PrintfModule.PrintFormatLineToTextWriter<Unit>(Console.Out, format);
          FSharpAsync<Unit> send =
            FSharpAsync.Ignore<bool>(streamHandler.Send(this.buffer));
          FSharpFunc<Unit, FSharpAsync<Unit>> next =
            new WelsaRen.CoreClient.ReadRequestReleaseBuffer(arrayPool, buffer);
          return AsyncPrimitives.MakeAsync<Unit>(
            new WelsaRen.CoreClient.ReadRequestBindBuffer(send, next));
        }
    }

    [Serializable]
    internal sealed class ReadRequestBindCount : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpAsync<Unit> computation;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpFunc<Unit, FSharpAsync<Unit>> binder;
        [DebuggerNonUserCode]
        internal ReadRequestBindCount(
          FSharpAsync<Unit> computation,
          FSharpFunc<Unit, FSharpAsync<Unit>> binder)
        {
          this.computation = computation;
          this.binder = binder;
        }

        public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt)
        {
          return AsyncPrimitives.Bind(ctxt, this.computation, this.binder);
        }
    }

    [Serializable]
    internal sealed class ReadRequestSendCount : FSharpFunc<Unit, FSharpAsync<Unit>>
    {
        public WelsaRen.CoreClient.IPCHandler streamHandler;
        public ArrayPool<byte> arrayPool;
        public byte[] buffer;
        public int read;
        [DebuggerNonUserCode]
        internal ReadRequestSendCount(
          WelsaRen.CoreClient.IPCHandler streamHandler,
          ArrayPool<byte> arrayPool,
          byte[] buffer,
          int read)
        {
          this.streamHandler = streamHandler;
          this.arrayPool = arrayPool;
          this.buffer = buffer;
          this.read = read;
        }

        public override FSharpAsync<Unit> Invoke(Unit _arg20)
        {
          PrintfFormat<Unit, TextWriter, Unit, Unit, Unit> format =
            new PrintfFormat<Unit, TextWriter, Unit, Unit, Unit>("Sent Success");
          PrintfModule.PrintFormatLineToTextWriter<Unit>(Console.Out, format);
          FSharpAsync<Unit> send =
            FSharpAsync.Ignore<bool>(streamHandler.Send(BitConverter.GetBytes(read)));
          FSharpFunc<Unit, FSharpAsync<Unit>> next =
            new WelsaRen.CoreClient.ReadRequestSendBuffer(streamHandler, arrayPool, buffer);
          return AsyncPrimitives.MakeAsync<Unit>(
            new WelsaRen.CoreClient.ReadRequestBindCount(send, next));
        }
    }

    [Serializable]
    internal sealed class ReadRequestBindAck : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpAsync<Unit> computation;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpFunc<Unit, FSharpAsync<Unit>> binder;
        [DebuggerNonUserCode]
        internal ReadRequestBindAck(
          FSharpAsync<Unit> computation,
          FSharpFunc<Unit, FSharpAsync<Unit>> binder)
        {
          this.computation = computation;
          this.binder = binder;
        }

        public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt)
        {
          return AsyncPrimitives.Bind(ctxt, this.computation, this.binder);
        }
    }

    [Serializable]
    internal sealed class ReadRequestAfterRead : FSharpFunc<int, FSharpAsync<Unit>>
    {
        public WelsaRen.Streams.IStream stream;
        public WelsaRen.CoreClient.IPCHandler streamHandler;
        public ArrayPool<byte> arrayPool;
        public int length;
        public byte[] buffer;
        [DebuggerNonUserCode]
        internal ReadRequestAfterRead(
          WelsaRen.Streams.IStream stream,
          WelsaRen.CoreClient.IPCHandler streamHandler,
          ArrayPool<byte> arrayPool,
          int length,
          byte[] buffer)
        {
          this.stream = stream;
          this.streamHandler = streamHandler;
          this.arrayPool = arrayPool;
          this.length = length;
          this.buffer = buffer;
        }

        public override FSharpAsync<Unit> Invoke(int read)
        {
          PrintfFormat<FSharpFunc<int, FSharpFunc<long, FSharpFunc<int, Unit>>>, TextWriter, Unit, Unit, Tuple<int, long, int>> pattern =
            new PrintfFormat<FSharpFunc<int, FSharpFunc<long, FSharpFunc<int, Unit>>>, TextWriter, Unit, Unit, Tuple<int, long, int>>(
              "Read: %i from %i (expected: %i)");
          FSharpFunc<int, FSharpFunc<long, FSharpFunc<int, Unit>>> format =
            PrintfModule.PrintFormatLineToTextWriter<FSharpFunc<int, FSharpFunc<long, FSharpFunc<int, Unit>>>>(
              Console.Out,
              pattern);
          FSharpFunc<int, long>.InvokeFast<int, Unit>(
            new WelsaRen.CoreClient.ReadRequestPrintLine(format),
            read,
            this.stream.Position, length);
          FSharpAsync<Unit> send =
            FSharpAsync.Ignore<bool>(
              this.streamHandler.Send(new byte[1]));
          FSharpFunc<Unit, FSharpAsync<Unit>> binder =
            new WelsaRen.CoreClient.ReadRequestSendCount(streamHandler, arrayPool, buffer, read);
          return AsyncPrimitives.MakeAsync<Unit>(
            new WelsaRen.CoreClient.ReadRequestBindAck(send, binder));
        }
    }

    [Serializable]
    internal sealed class ReadRequestBindRead : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpAsync<int> computation;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpFunc<int, FSharpAsync<Unit>> binder;
        [DebuggerNonUserCode]
        internal ReadRequestBindRead(FSharpAsync<int> computation, FSharpFunc<int, FSharpAsync<Unit>> binder)
        {
          this.computation = computation;
          this.binder = binder;
        }

        public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt)
        {
          return AsyncPrimitives.Bind(ctxt, this.computation, this.binder);
        }
    }

    [Serializable]
    internal sealed class ReadRequestBody : FSharpFunc<Unit, FSharpAsync<Unit>>
    {
        public WelsaRen.Streams.IStream stream;
        public WelsaRen.CoreClient.IPCHandler streamHandler;
        public ArrayPool<byte> arrayPool;
        public ReadOnlyMemory<byte> msg;
        [DebuggerNonUserCode]
        internal ReadRequestBody(
          WelsaRen.Streams.IStream stream,
          WelsaRen.CoreClient.IPCHandler streamHandler,
          ArrayPool<byte> arrayPool,
          ReadOnlyMemory<byte> msg)
        {
          this.stream = stream;
          this.streamHandler = streamHandler;
          this.arrayPool = arrayPool;
          this.msg = msg;
        }

        public override FSharpAsync<Unit> Invoke(Unit unitVar)
        {
          PrintfFormat<Unit, TextWriter, Unit, Unit, Unit> format =
            new PrintfFormat<Unit, TextWriter, Unit, Unit, Unit>("Begin Read");
          PrintfModule.PrintFormatLineToTextWriter<Unit>(Console.Out, format);
          int num = BitConverter.ToInt32(this.msg.Span.Slice(1));
          byte[] items = this.arrayPool.Rent(num);
          FSharpAsync<int> readAsync =
            this.stream.ReadAsync(new Memory<byte>(items, 0, num));
          FSharpFunc<int, FSharpAsync<Unit>> binder =
            new WelsaRen.CoreClient.ReadRequestAfterRead(stream, streamHandler, arrayPool, num, items);
          return AsyncPrimitives.MakeAsync<Unit>(
            new WelsaRen.CoreClient.ReadRequestBindRead(readAsync, binder));
        }
    }

    [Serializable]
    internal sealed class ReadErrorReturnUnit : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
    {
        [DebuggerNonUserCode]
        internal ReadErrorReturnUnit()
        {
        }

        public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt) => AsyncActivation<Unit>.Success(ctxt, null);

        internal static readonly WelsaRen.CoreClient.ReadErrorReturnUnit Instance =
          new WelsaRen.CoreClient.ReadErrorReturnUnit();
    }

    [Serializable]
    internal sealed class ReadErrorAfterSend : FSharpFunc<Unit, FSharpAsync<Unit>>
    {
        [DebuggerNonUserCode]
        internal ReadErrorAfterSend()
        {
        }

        public override FSharpAsync<Unit> Invoke(Unit _arg24) => AsyncPrimitives.MakeAsync<Unit>(WelsaRen.CoreClient.ReadErrorReturnUnit.Instance);

        internal static readonly WelsaRen.CoreClient.ReadErrorAfterSend Instance =
          new WelsaRen.CoreClient.ReadErrorAfterSend();
    }

    [Serializable]
    internal sealed class ReadErrorBindSend : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpAsync<Unit> computation;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpFunc<Unit, FSharpAsync<Unit>> binder;
        [DebuggerNonUserCode]
        internal ReadErrorBindSend(
          FSharpAsync<Unit> computation,
          FSharpFunc<Unit, FSharpAsync<Unit>> binder)
        {
          this.computation = computation;
          this.binder = binder;
        }

        public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt)
        {
          return AsyncPrimitives.Bind(ctxt, this.computation, this.binder);
        }
    }

    [Serializable]
    internal sealed class ReadRequestOnError : FSharpFunc<Exception, FSharpOption<FSharpAsync<Unit>>>
    {
        public WelsaRen.CoreClient.IPCHandler streamHandler;
        [DebuggerNonUserCode]
        internal ReadRequestOnError(WelsaRen.CoreClient.IPCHandler streamHandler) => this.streamHandler = streamHandler;

        public override FSharpOption<FSharpAsync<Unit>> Invoke(Exception exn) => FSharpOption<FSharpAsync<Unit>>.Some(WelsaRen.CoreClient.reportReadError(streamHandler, exn));
    }

    [Serializable]
    internal sealed class ReadRequestTryWith : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
    {
        public WelsaRen.CoreClient.IPCHandler streamHandler;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpAsync<Unit> computation;
        [DebuggerNonUserCode]
        internal ReadRequestTryWith(WelsaRen.CoreClient.IPCHandler streamHandler, FSharpAsync<Unit> computation)
        {
          this.streamHandler = streamHandler;
          this.computation = computation;
        }

        public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt)
        {
          return AsyncPrimitives.TryWith<Unit>(ctxt, this.computation,
            new WelsaRen.CoreClient.ReadRequestOnError(streamHandler));
        }
    }

    [Serializable]
    internal sealed class ReadRequest : FSharpFunc<Unit, FSharpAsync<Unit>>
    {
        public WelsaRen.Streams.IStream stream;
        public WelsaRen.CoreClient.IPCHandler streamHandler;
        public ArrayPool<byte> arrayPool;
        public ReadOnlyMemory<byte> msg;
        [DebuggerNonUserCode]
        internal ReadRequest(
          WelsaRen.Streams.IStream stream,
          WelsaRen.CoreClient.IPCHandler streamHandler,
          ArrayPool<byte> arrayPool,
          ReadOnlyMemory<byte> msg)
        {
          this.stream = stream;
          this.streamHandler = streamHandler;
          this.arrayPool = arrayPool;
          this.msg = msg;
        }

        public override FSharpAsync<Unit> Invoke(Unit unitVar)
        {
          FSharpAsync<Unit> body = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(
            new WelsaRen.CoreClient.ReadRequestBody(
              stream, streamHandler, arrayPool, msg));
          return AsyncPrimitives.MakeAsync<Unit>(
            new WelsaRen.CoreClient.ReadRequestTryWith(streamHandler, body));
        }
    }

    [Serializable]
    internal sealed class LengthRequestReturnUnit : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
    {
        [DebuggerNonUserCode]
        internal LengthRequestReturnUnit()
        {
        }

        public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt) => AsyncActivation<Unit>.Success(ctxt, null);

        internal static readonly WelsaRen.CoreClient.LengthRequestReturnUnit Instance =
          new WelsaRen.CoreClient.LengthRequestReturnUnit();
    }

    [Serializable]
    internal sealed class LengthRequestAfterSend : FSharpFunc<Unit, FSharpAsync<Unit>>
    {
        [DebuggerNonUserCode]
        internal LengthRequestAfterSend()
        {
        }

        public override FSharpAsync<Unit> Invoke(Unit _arg25) => AsyncPrimitives.MakeAsync<Unit>(WelsaRen.CoreClient.LengthRequestReturnUnit.Instance);

        internal static readonly WelsaRen.CoreClient.LengthRequestAfterSend Instance =
          new WelsaRen.CoreClient.LengthRequestAfterSend();
    }

    [Serializable]
    internal sealed class LengthRequestBindSend : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpAsync<Unit> computation;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpFunc<Unit, FSharpAsync<Unit>> binder;
        [DebuggerNonUserCode]
        internal LengthRequestBindSend(
          FSharpAsync<Unit> computation,
          FSharpFunc<Unit, FSharpAsync<Unit>> binder)
        {
          this.computation = computation;
          this.binder = binder;
        }

        public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt)
        {
          return AsyncPrimitives.Bind(ctxt, this.computation, this.binder);
        }
    }

    [Serializable]
    internal sealed class PositionRequestReturnUnit : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
    {
        [DebuggerNonUserCode]
        internal PositionRequestReturnUnit()
        {
        }

        public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt) => AsyncActivation<Unit>.Success(ctxt, null);

        internal static readonly WelsaRen.CoreClient.PositionRequestReturnUnit Instance =
          new WelsaRen.CoreClient.PositionRequestReturnUnit();
    }

    [Serializable]
    internal sealed class PositionRequestAfterSend : FSharpFunc<Unit, FSharpAsync<Unit>>
    {
        [DebuggerNonUserCode]
        internal PositionRequestAfterSend()
        {
        }

        public override FSharpAsync<Unit> Invoke(Unit _arg26) => AsyncPrimitives.MakeAsync<Unit>(WelsaRen.CoreClient.PositionRequestReturnUnit.Instance);

        internal static readonly WelsaRen.CoreClient.PositionRequestAfterSend Instance =
          new WelsaRen.CoreClient.PositionRequestAfterSend();
    }

    [Serializable]
    internal sealed partial class PositionRequestBindSend : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpAsync<Unit> computation;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpFunc<Unit, FSharpAsync<Unit>> binder;
    }
  }
}
