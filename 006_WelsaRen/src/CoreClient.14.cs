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
    internal sealed partial class mc : FSharpFunc<Unit, FSharpAsync<Unit>>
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
            new WelsaRen.CoreClient.ma(arrayPool, buffer);
          return AsyncPrimitives.MakeAsync<Unit>(
            new WelsaRen.CoreClient.mb(send, next));
        }
    }

    [Serializable]
    internal sealed class md : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpAsync<Unit> computation;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpFunc<Unit, FSharpAsync<Unit>> binder;
        [DebuggerNonUserCode]
        internal md(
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
    internal sealed class me : FSharpFunc<Unit, FSharpAsync<Unit>>
    {
        public WelsaRen.CoreClient.IPCHandler streamHandler;
        public ArrayPool<byte> arrayPool;
        public byte[] buffer;
        public int read;
        [DebuggerNonUserCode]
        internal me(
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
            new WelsaRen.CoreClient.mc(streamHandler, arrayPool, buffer);
          return AsyncPrimitives.MakeAsync<Unit>(
            new WelsaRen.CoreClient.md(send, next));
        }
    }

    [Serializable]
    internal sealed class mf : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpAsync<Unit> computation;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpFunc<Unit, FSharpAsync<Unit>> binder;
        [DebuggerNonUserCode]
        internal mf(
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
    internal sealed class mg : FSharpFunc<int, FSharpAsync<Unit>>
    {
        public WelsaRen.Streams.IStream stream;
        public WelsaRen.CoreClient.IPCHandler streamHandler;
        public ArrayPool<byte> arrayPool;
        public int length;
        public byte[] buffer;
        [DebuggerNonUserCode]
        internal mg(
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
            new WelsaRen.CoreClient.lz(format),
            read,
            this.stream.Position, length);
          FSharpAsync<Unit> send =
            FSharpAsync.Ignore<bool>(
              this.streamHandler.Send(new byte[1]));
          FSharpFunc<Unit, FSharpAsync<Unit>> binder =
            new WelsaRen.CoreClient.me(streamHandler, arrayPool, buffer, read);
          return AsyncPrimitives.MakeAsync<Unit>(
            new WelsaRen.CoreClient.mf(send, binder));
        }
    }

    [Serializable]
    internal sealed class mh : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpAsync<int> computation;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpFunc<int, FSharpAsync<Unit>> binder;
        [DebuggerNonUserCode]
        internal mh(FSharpAsync<int> computation, FSharpFunc<int, FSharpAsync<Unit>> binder)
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
    internal sealed class mi : FSharpFunc<Unit, FSharpAsync<Unit>>
    {
        public WelsaRen.Streams.IStream stream;
        public WelsaRen.CoreClient.IPCHandler streamHandler;
        public ArrayPool<byte> arrayPool;
        public ReadOnlyMemory<byte> msg;
        [DebuggerNonUserCode]
        internal mi(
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
            new WelsaRen.CoreClient.mg(stream, streamHandler, arrayPool, num, items);
          return AsyncPrimitives.MakeAsync<Unit>(
            new WelsaRen.CoreClient.mh(readAsync, binder));
        }
    }

    [Serializable]
    internal sealed class mj : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
    {
        [DebuggerNonUserCode]
        internal mj()
        {
        }

        public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt) => AsyncActivation<Unit>.Success(ctxt, (Unit) null);

        internal static readonly WelsaRen.CoreClient.mj cok =
          new WelsaRen.CoreClient.mj();
    }

    [Serializable]
    internal sealed class mk : FSharpFunc<Unit, FSharpAsync<Unit>>
    {
        [DebuggerNonUserCode]
        internal mk()
        {
        }

        public override FSharpAsync<Unit> Invoke(Unit _arg24) => AsyncPrimitives.MakeAsync<Unit>(WelsaRen.CoreClient.mj.cok);

        internal static readonly WelsaRen.CoreClient.mk col =
          new WelsaRen.CoreClient.mk();
    }

    [Serializable]
    internal sealed class ml : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpAsync<Unit> computation;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpFunc<Unit, FSharpAsync<Unit>> binder;
        [DebuggerNonUserCode]
        internal ml(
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
    internal sealed class mm : FSharpFunc<Exception, FSharpOption<FSharpAsync<Unit>>>
    {
        public WelsaRen.CoreClient.IPCHandler streamHandler;
        [DebuggerNonUserCode]
        internal mm(WelsaRen.CoreClient.IPCHandler streamHandler) => this.streamHandler = streamHandler;

        public override FSharpOption<FSharpAsync<Unit>> Invoke(Exception exn) => FSharpOption<FSharpAsync<Unit>>.Some(WelsaRen.CoreClient.reportReadError(streamHandler, exn));
    }

    [Serializable]
    internal sealed class mn : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
    {
        public WelsaRen.CoreClient.IPCHandler streamHandler;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpAsync<Unit> computation;
        [DebuggerNonUserCode]
        internal mn(WelsaRen.CoreClient.IPCHandler streamHandler, FSharpAsync<Unit> computation)
        {
          this.streamHandler = streamHandler;
          this.computation = computation;
        }

        public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt)
        {
          return AsyncPrimitives.TryWith<Unit>(ctxt, this.computation,
            (FSharpFunc<Exception, FSharpOption<FSharpAsync<Unit>>>) new WelsaRen.CoreClient.mm(streamHandler));
        }
    }

    [Serializable]
    internal sealed class mo : FSharpFunc<Unit, FSharpAsync<Unit>>
    {
        public WelsaRen.Streams.IStream stream;
        public WelsaRen.CoreClient.IPCHandler streamHandler;
        public ArrayPool<byte> arrayPool;
        public ReadOnlyMemory<byte> msg;
        [DebuggerNonUserCode]
        internal mo(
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
            (FSharpFunc<Unit, FSharpAsync<Unit>>) new WelsaRen.CoreClient.mi(
              stream, streamHandler, arrayPool, msg));
          return AsyncPrimitives.MakeAsync<Unit>(
            new WelsaRen.CoreClient.mn(streamHandler, body));
        }
    }

    [Serializable]
    internal sealed class mp : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
    {
        [DebuggerNonUserCode]
        internal mp()
        {
        }

        public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt) => AsyncActivation<Unit>.Success(ctxt, (Unit) null);

        internal static readonly WelsaRen.CoreClient.mp com =
          new WelsaRen.CoreClient.mp();
    }

    [Serializable]
    internal sealed class mq : FSharpFunc<Unit, FSharpAsync<Unit>>
    {
        [DebuggerNonUserCode]
        internal mq()
        {
        }

        public override FSharpAsync<Unit> Invoke(Unit _arg25) => AsyncPrimitives.MakeAsync<Unit>(WelsaRen.CoreClient.mp.com);

        internal static readonly WelsaRen.CoreClient.mq con =
          new WelsaRen.CoreClient.mq();
    }

    [Serializable]
    internal sealed class mr : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpAsync<Unit> computation;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpFunc<Unit, FSharpAsync<Unit>> binder;
        [DebuggerNonUserCode]
        internal mr(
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
    internal sealed class ms : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
    {
        [DebuggerNonUserCode]
        internal ms()
        {
        }

        public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt) => AsyncActivation<Unit>.Success(ctxt, (Unit) null);

        internal static readonly WelsaRen.CoreClient.ms coo =
          new WelsaRen.CoreClient.ms();
    }

    [Serializable]
    internal sealed class mt : FSharpFunc<Unit, FSharpAsync<Unit>>
    {
        [DebuggerNonUserCode]
        internal mt()
        {
        }

        public override FSharpAsync<Unit> Invoke(Unit _arg26) => AsyncPrimitives.MakeAsync<Unit>(WelsaRen.CoreClient.ms.coo);

        internal static readonly WelsaRen.CoreClient.mt cop =
          new WelsaRen.CoreClient.mt();
    }

    [Serializable]
    internal sealed partial class mu : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpAsync<Unit> computation;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpFunc<Unit, FSharpAsync<Unit>> binder;
    }
  }
}
