/*
 * Serves reads and writes through F# async closures. The buffered path serves reads from an
 * in-memory window over an inner stream. When caching is on, it moves unread bytes to the front
 * and refills the freed tail in the background. The direct read and write paths seek the inner
 * stream to a tracked position. Close waits for pending read-ahead before disposing. A null stream
 * is always empty and drops writes, and a combined stream splits reads and writes between two
 * inner streams. Each *Bind class chains a first async to a continuation through
 * AsyncPrimitives.Bind, and the buffered closures share BufferedStream's position, bufPos,
 * bufCount, _buffer, backgroundCompleted and currentBackgroundReadTask.
 */
using System;
using System.Diagnostics;
using System.IO;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Control;

namespace WelsaRen
{
  public static partial class Streams
  {
    [Serializable]
    internal sealed partial class BufferedReadBody : FSharpFunc<Unit, FSharpAsync<int>>
    {
      /// <summary>
      /// The stream whose state this read checks and moves; buffer is the caller's destination and
      /// count the number of bytes wanted.
      /// </summary>
      public Streams.BufferedStream @this;
      public Memory<byte> buffer;
      public int count;

      [DebuggerNonUserCode]
      internal BufferedReadBody(Streams.BufferedStream @this, Memory<byte> buffer, int count)
      {
        this.@this = @this;
        this.buffer = buffer;
        this.count = count;
      }

      /// <summary>
      /// Builds a two-step async: an optional wait for the read-ahead, then ReadFromBuffer, with
      /// the second step's byte count as the result.
      /// </summary>
      public override FSharpAsync<int> Invoke(Unit unitVar)
      {
        FSharpAsync<Unit> a;
        // A wait is needed only while a read-ahead may still be filling _buffer and the wanted
        // range is not already there, since a refill in ReadFromBuffer would overwrite _buffer
        // under the running read-ahead.
        if (this.@this.useCaching && !this.@this.backgroundCompleted)
        {
          // Same in-range test as ReadFromBuffer: with bufPos 100 and bufCount 8, a 2-byte read at
          // position 103 needs bytes 103 and 104, inside 100 to 107, so it skips the wait.
          if (this.@this.position >= this.@this.bufPos && this.@this.position + count <= this.@this.bufPos + this.@this.bufCount)
            a = ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
          else
          {
            // Awaiting the stored read-ahead and then BufferedAwaitDone drops its result and
            // finishes with unit once it has completed.
            FSharpAsync<Unit> fsharpAsync = this.@this.currentBackgroundReadTask;
            FSharpFunc<Unit, FSharpAsync<Unit>> awaitDone = Streams.BufferedAwaitDone.Instance;
            a = AsyncPrimitives.MakeAsync<Unit>(new Streams.BufferedAwaitBind(fsharpAsync, awaitDone));
          }
        }
        else
          a = ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
        FSharpAsync<Unit> computation1 = a;
        // Delay postpones ReadFromBuffer.Invoke until the wait is over, so its range check sees
        // position, bufPos and bufCount as the read-ahead left them rather than as they were when
        // the read was requested.
        FSharpAsync<int> fsharpAsync1 = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<int>(new Streams.ReadFromBuffer(this.@this, buffer, count));
        FSharpFunc<Unit, FSharpAsync<int>> part2 = new Streams.ContinueWithBufferRead(fsharpAsync1);
        return AsyncPrimitives.MakeAsync<int>(new Streams.BufferReadBind(computation1, part2));
      }
    }

    /// <summary>
    /// Continuation after the read-ahead wait that returns an async succeeding at once with unit;
    /// one shared Instance serves every read since it holds no state.
    /// </summary>
    [Serializable]
    internal sealed class BufferedAwaitDone : FSharpFunc<Unit, FSharpAsync<Unit>>
    {
      [DebuggerNonUserCode]
      internal BufferedAwaitDone()
      {
      }

      public override FSharpAsync<Unit> Invoke(Unit _arg5) => AsyncPrimitives.MakeAsync<Unit>(Streams.DirectAwaitSuccess.Instance);

      internal static readonly Streams.BufferedAwaitDone Instance = new Streams.BufferedAwaitDone();
    }

    /// <summary>
    /// Runs computation and feeds its unit result to binder inside the caller's activation context;
    /// here it puts the read-ahead wait in front of BufferedAwaitDone.
    /// </summary>
    [Serializable]
    internal sealed class BufferedAwaitBind : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpAsync<Unit> computation;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<Unit, FSharpAsync<Unit>> binder;

      [DebuggerNonUserCode]
      internal BufferedAwaitBind(FSharpAsync<Unit> computation, FSharpFunc<Unit, FSharpAsync<Unit>> binder)
      {
        this.computation = computation;
        this.binder = binder;
      }

      public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt) => AsyncPrimitives.Bind<Unit, Unit>(ctxt, this.computation, this.binder);
    }

    /// <summary>
    /// Serves a read of count bytes from the internal buffer when the whole range is in it, and
    /// otherwise refills the buffer from the stream at the position first. With useCaching, once
    /// more than half of a full buffer has been read, the unread rest moves to the front and a
    /// background read (BackgroundReadAhead) fills the space freed behind it.
    /// </summary>
    [Serializable]
    internal sealed class ReadFromBuffer : FSharpFunc<Unit, FSharpAsync<int>>
    {
      /// <summary>
      /// Same three values as BufferedReadBody, handed on unchanged.
      /// </summary>
      public Streams.BufferedStream @this;
      public Memory<byte> buffer;
      public int count;

      [DebuggerNonUserCode]
      internal ReadFromBuffer(Streams.BufferedStream @this, Memory<byte> buffer, int count)
      {
        this.@this = @this;
        this.buffer = buffer;
        this.count = count;
      }

      /// <summary>
      /// A hit returns exactly count and may start a read-ahead; a miss refills _buffer and returns
      /// at most count.
      /// </summary>
      public override FSharpAsync<int> Invoke(Unit unitVar)
      {
        if (this.@this.position >= this.@this.bufPos && this.@this.position + count <= this.@this.bufPos + this.@this.bufCount)
        {
          // Offset of position inside _buffer; the range check above keeps it between 0 and
          // bufCount - count, so the int cast cannot lose bits.
          int i = (int)(this.@this.position - this.@this.bufPos);
          this.@this._buffer.Slice(i, count).CopyTo(buffer);
          // Offset just past this read, so everything in _buffer before it is consumed: buffer
          // length 8, offset 3 and count 2 give read 5.
          int read = i + count;
          // Compaction needs caching, more than half consumed, a full buffer and no read-ahead
          // pending; with length 8, read 5 qualifies because 5 > 4, but read 4 does not.
          if (this.@this.useCaching && read > this.@this._buffer.Length / 2 && this.@this.bufCount == this.@this._buffer.Length && this.@this.backgroundCompleted)
          {
            // Cleared before the read-ahead starts, so a later out-of-range read in
            // BufferedReadBody waits for it.
            this.@this.backgroundCompleted = false;
            // The rest is copied out first, as it overlaps the front it moves to.
            Memory<byte> remaining = new Memory<byte>(this.@this._buffer.Slice(read).ToArray());
            remaining.CopyTo(this.@this._buffer);
            // Continuing the example with bufPos 100: the 3 unread bytes now sit at offset 0,
            // bufPos becomes 105 and bufCount 3.
            this.@this.bufPos = this.@this.bufPos + read;
            this.@this.bufCount = this.@this.bufCount - read;
            // The read-ahead starts right after the buffered data, at 108 in the example, and asks
            // for as many bytes as were freed, capped by what the stream still holds, so near the
            // end toRead can fall to 0.
            long streamPosition = this.@this.bufPos + this.@this.bufCount;
            int toRead = (int)Math.Min((long)read, this.@this.stream.Length - streamPosition);
            // StartAsTask launches the read-ahead immediately, so it overlaps with the caller's
            // next steps instead of starting only when awaited.
            System.Threading.Tasks.Task<Unit> backgroundRead = FSharpAsync.StartAsTask<Unit>(ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>(new Streams.BackgroundReadAhead(this.@this, streamPosition, toRead)), null, null);
            // The task is kept as an async so BufferedReadBody, DirectReadBody and CloseBody can
            // await it; AfterBackgroundRead runs once the task completes.
            this.@this.currentBackgroundReadTask = global::Shared.Async.Cache<Unit>(AsyncPrimitives.MakeAsync<Unit>(new Streams.AwaitBackgroundRead(FSharpAsync.AwaitTask<Unit>(backgroundRead), Streams.AfterBackgroundRead.Instance)));
          }
          // Position moves past the copied bytes; on this path it always advances by the full
          // count.
          this.@this.position = this.@this.position + count;
          return ExtraTopLevelOperators.DefaultAsyncBuilder.Return<int>(count);
        }
        // Miss path: seeks the inner stream to position and fills the whole _buffer from there,
        // discarding whatever it held.
        this.@this.stream.Position = this.@this.position;
        FSharpAsync<int> refill = this.@this.stream.ReadAsync(this.@this._buffer);
        return ExtraTopLevelOperators.DefaultAsyncBuilder.Bind<int, int>(refill, FSharpFunc<int, FSharpAsync<int>>.FromConverter(read =>
        {
          // The window now starts at the old position and holds read bytes, which is fewer than
          // _buffer.Length when the stream ends first.
          this.@this.bufCount = read;
          this.@this.bufPos = this.@this.position;
          // Returns fewer than count when the stream had fewer bytes or count exceeds
          // _buffer.Length, and 0 at the end of the stream, where position stays unchanged.
          int n = Math.Min(count, read);
          this.@this._buffer.Slice(0, n).CopyTo(buffer);
          this.@this.position = this.@this.position + n;
          return ExtraTopLevelOperators.DefaultAsyncBuilder.Return<int>(n);
        }));
      }
    }

    /// <summary>
    /// Ignores the unit from the wait step and returns the delayed buffered read, so that read runs
    /// only after the wait.
    /// </summary>
    [Serializable]
    internal sealed class ContinueWithBufferRead : FSharpFunc<Unit, FSharpAsync<int>>
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpAsync<int> computation2;

      [DebuggerNonUserCode]
      internal ContinueWithBufferRead(FSharpAsync<int> computation2) => this.computation2 = computation2;

      public override FSharpAsync<int> Invoke(Unit unitVar0) => this.computation2;
    }

    /// <summary>
    /// Runs the wait step, then the buffered read, completing with the read's byte count.
    /// </summary>
    [Serializable]
    internal sealed class BufferReadBind : FSharpFunc<AsyncActivation<int>, AsyncReturn>
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpAsync<Unit> computation1;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<Unit, FSharpAsync<int>> part2;

      [DebuggerNonUserCode]
      internal BufferReadBind(FSharpAsync<Unit> computation1, FSharpFunc<Unit, FSharpAsync<int>> part2)
      {
        this.computation1 = computation1;
        this.part2 = part2;
      }

      public override AsyncReturn Invoke(AsyncActivation<int> ctxt) => AsyncPrimitives.Bind<int, Unit>(ctxt, this.computation1, this.part2);
    }
    
    /// <summary>
    /// Succeeds at once with unit (null) and does no work; both wait continuations return it.
    /// </summary>
    [Serializable]
    internal sealed class DirectAwaitSuccess : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
    {
      [DebuggerNonUserCode]
      internal DirectAwaitSuccess()
      {
      }

      public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt) => AsyncActivation<Unit>.Success(ctxt, null);

      internal static readonly Streams.DirectAwaitSuccess Instance = new Streams.DirectAwaitSuccess();
    }

    /// <summary>
    /// Continuation for the direct read's wait, behaving like BufferedAwaitDone.
    /// </summary>
    [Serializable]
    internal sealed class DirectAwaitDone : FSharpFunc<Unit, FSharpAsync<Unit>>
    {
      [DebuggerNonUserCode]
      internal DirectAwaitDone()
      {
      }

      public override FSharpAsync<Unit> Invoke(Unit _arg7) => AsyncPrimitives.MakeAsync<Unit>(Streams.DirectAwaitSuccess.Instance);

      internal static readonly Streams.DirectAwaitDone Instance = new Streams.DirectAwaitDone();
    }

    /// <summary>
    /// Chains the direct read's wait on currentBackgroundReadTask to DirectAwaitDone.
    /// </summary>
    [Serializable]
    internal sealed class DirectAwaitBind : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpAsync<Unit> computation;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<Unit, FSharpAsync<Unit>> binder;

      [DebuggerNonUserCode]
      internal DirectAwaitBind(FSharpAsync<Unit> computation, FSharpFunc<Unit, FSharpAsync<Unit>> binder)
      {
        this.computation = computation;
        this.binder = binder;
      }

      public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt) => AsyncPrimitives.Bind<Unit, Unit>(ctxt, this.computation, this.binder);
    }

    /// <summary>
    /// Completes with the byte count captured when the inner read finished.
    /// </summary>
    [Serializable]
    internal sealed class ReturnReadCount : FSharpFunc<AsyncActivation<int>, AsyncReturn>
    {
      public int read;

      [DebuggerNonUserCode]
      internal ReturnReadCount(int read) => this.read = read;

      public override AsyncReturn Invoke(AsyncActivation<int> ctxt) => AsyncActivation<int>.Success(ctxt, read);
    }
    
    [Serializable]
    internal sealed partial class UpdatePositionAfterRead : FSharpFunc<int, FSharpAsync<int>>
    {
      public Streams.BufferedStream@this;

      [DebuggerNonUserCode]
      internal UpdatePositionAfterRead(Streams.BufferedStream @this) => this.@this = @this;

      /// <summary>
      /// Takes position from the inner stream after the read instead of adding read, so it matches
      /// wherever that read left the stream.
      /// </summary>
      public override FSharpAsync<int> Invoke(int read)
      {
        this.@this.position = this.@this.stream.Position;
        return AsyncPrimitives.MakeAsync<int>(new Streams.ReturnReadCount(read));
      }
    }

    /// <summary>
    /// Runs a read and feeds its byte count to binder; the direct read and CombinedStream's read
    /// both use it.
    /// </summary>
    [Serializable]
    internal sealed class ReadPositionBind : FSharpFunc<AsyncActivation<int>, AsyncReturn>
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpAsync<int> computation;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<int, FSharpAsync<int>> binder;

      [DebuggerNonUserCode]
      internal ReadPositionBind(FSharpAsync<int> computation, FSharpFunc<int, FSharpAsync<int>> binder)
      {
        this.computation = computation;
        this.binder = binder;
      }

      public override AsyncReturn Invoke(AsyncActivation<int> ctxt) => AsyncPrimitives.Bind<int, int>(ctxt, this.computation, this.binder);
    }

    
    [Serializable]
    internal sealed partial class ReadFromStream : FSharpFunc<Unit, FSharpAsync<int>>
    {
      public Streams.BufferedStream@this;
      public Memory<byte> buffer;
      public int count;

      [DebuggerNonUserCode]
      internal ReadFromStream(Streams.BufferedStream @this, Memory<byte> buffer, int count)
      {
        this.@this = @this;
        this.buffer = buffer;
        this.count = count;
      }

      /// <summary>
      /// Seeks first, since refills, direct reads and writes all move the same inner stream's
      /// Position.
      /// </summary>
      public override FSharpAsync<int> Invoke(Unit unitVar)
      {
        this.@this.stream.Position = this.@this.position;
        // Reads straight into the caller's buffer and bypasses _buffer, leaving bufPos and
        // bufCount as they were; count above buffer's length makes Slice throw
        // ArgumentOutOfRangeException.
        FSharpAsync<int> computation = this.@this.stream.ReadAsync(buffer.Slice(0, count));
        FSharpFunc<int, FSharpAsync<int>> binder = new Streams.UpdatePositionAfterRead(this.@this);
        return AsyncPrimitives.MakeAsync<int>(new Streams.ReadPositionBind(computation, binder));
      }
    }
    
    /// <summary>
    /// Ignores the wait step's unit and returns the delayed direct read.
    /// </summary>
    [Serializable]
    internal sealed class ContinueWithStreamRead : FSharpFunc<Unit, FSharpAsync<int>>
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpAsync<int> computation2;

      [DebuggerNonUserCode]
      internal ContinueWithStreamRead(FSharpAsync<int> computation2) => this.computation2 = computation2;

      public override FSharpAsync<int> Invoke(Unit unitVar0) => this.computation2;
    }
    
    /// <summary>
    /// Runs the wait step, then the direct read, completing with its byte count.
    /// </summary>
    [Serializable]
    internal sealed class StreamReadBind : FSharpFunc<AsyncActivation<int>, AsyncReturn>
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpAsync<Unit> computation1;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<Unit, FSharpAsync<int>> part2;

      [DebuggerNonUserCode]
      internal StreamReadBind(FSharpAsync<Unit> computation1, FSharpFunc<Unit, FSharpAsync<int>> part2)
      {
        this.computation1 = computation1;
        this.part2 = part2;
      }

      public override AsyncReturn Invoke(AsyncActivation<int> ctxt) => AsyncPrimitives.Bind<int, Unit>(ctxt, this.computation1, this.part2);
    }

    
    [Serializable]
    internal sealed partial class DirectReadBody : FSharpFunc<Unit, FSharpAsync<int>>
    {
      /// <summary>
      /// Same three values as ReadFromStream, which receives them unchanged.
      /// </summary>
      public BufferedStream@this;
      public Memory<byte> buffer;
      public int count;

      [DebuggerNonUserCode]
      internal DirectReadBody(BufferedStream @this, Memory<byte> buffer, int count)
      {
        this.@this = @this;
        this.buffer = buffer;
        this.count = count;
      }

      public override FSharpAsync<int> Invoke(Unit unitVar)
      {
        FSharpAsync<Unit> a;
        // With caching on, a direct read always awaits the stored read-ahead, with no range check,
        // so it starts only after that read-ahead has finished.
        if (this.@this.useCaching)
        {
          FSharpAsync<Unit> fsharpAsync = this.@this.currentBackgroundReadTask;
          FSharpFunc<Unit, FSharpAsync<Unit>> awaitDone = Streams.DirectAwaitDone.Instance;
          a = AsyncPrimitives.MakeAsync<Unit>(new Streams.DirectAwaitBind(fsharpAsync, awaitDone));
        }
        else
          a = ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
        FSharpAsync<Unit> computation1 = a;
        // Delay postpones the seek and read until after the wait.
        FSharpAsync<int> computation2 = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<int>(new Streams.ReadFromStream(this.@this, buffer, count));
        FSharpFunc<Unit, FSharpAsync<int>> part2 = new Streams.ContinueWithStreamRead(computation2);
        return AsyncPrimitives.MakeAsync<int>(new Streams.StreamReadBind(computation1, part2));
      }
    }

    
    [Serializable]
    internal sealed partial class UpdatePositionAfterWrite : FSharpFunc<Unit, FSharpAsync<Unit>>
    {
      public BufferedStream@this;

      [DebuggerNonUserCode]
      internal UpdatePositionAfterWrite(BufferedStream @this) => this.@this = @this;

      /// <summary>
      /// Resyncs position from the inner stream, which after the write sits just past the written
      /// bytes.
      /// </summary>
      public override FSharpAsync<Unit> Invoke(Unit _arg9)
      {
        this.@this.position = this.@this.stream.Position;
        return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
      }
    }
    
    [Serializable]
    internal sealed class WritePositionBind : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpAsync<Unit> computation;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<Unit, FSharpAsync<Unit>> binder;

      [DebuggerNonUserCode]
      internal WritePositionBind(FSharpAsync<Unit> computation, FSharpFunc<Unit, FSharpAsync<Unit>> binder)
      {
        this.computation = computation;
        this.binder = binder;
      }

      public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt) => AsyncPrimitives.Bind<Unit, Unit>(ctxt, this.computation, this.binder);
    }

    
    [Serializable]
    internal sealed partial class WriteToStream : FSharpFunc<Unit, FSharpAsync<Unit>>
    {
      /// <summary>
      /// Holds the stream to write through and the bytes to write.
      /// </summary>
      public Streams.BufferedStream@this;
      public ReadOnlyMemory<byte> buffer;

      [DebuggerNonUserCode]
      internal WriteToStream(Streams.BufferedStream @this, ReadOnlyMemory<byte> buffer)
      {
        this.@this = @this;
        this.buffer = buffer;
      }

      public override FSharpAsync<Unit> Invoke(Unit unitVar)
      {
        // Seeks to the tracked position before writing, as ReadFromStream does before reading.
        this.@this.stream.Position = this.@this.position;
        FSharpAsync<Unit> computation = this.@this.stream.WriteAsync(buffer);
        FSharpFunc<Unit, FSharpAsync<Unit>> binder = new Streams.UpdatePositionAfterWrite(this.@this);
        return AsyncPrimitives.MakeAsync<Unit>(new Streams.WritePositionBind(computation, binder));
      }
    }
    
    [Serializable]
    internal sealed partial class DisposeInnerStream : FSharpFunc<Unit, FSharpAsync<Unit>>
    {
      public BufferedStream@this;

      [DebuggerNonUserCode]
      internal DisposeInnerStream(BufferedStream @this) => this.@this = @this;

      /// <summary>
      /// Last step of CloseBody's chain; disposes the inner stream through IDisposable and
      /// completes with unit.
      /// </summary>
      public override FSharpAsync<Unit> Invoke(Unit _arg10)
      {
        ((IDisposable) this.@this.stream).Dispose();
        return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
      }
    }

    [Serializable]
    internal sealed class CloseBind : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpAsync<Unit> computation;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<Unit, FSharpAsync<Unit>> binder;

      [DebuggerNonUserCode]
      internal CloseBind(FSharpAsync<Unit> computation, FSharpFunc<Unit, FSharpAsync<Unit>> binder)
      {
        this.computation = computation;
        this.binder = binder;
      }

      public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt) => AsyncPrimitives.Bind<Unit, Unit>(ctxt, this.computation, this.binder);
    }

    [Serializable]
    internal sealed partial class CloseBody : FSharpFunc<Unit, FSharpAsync<Unit>>
    {
      public BufferedStream@this;

      [DebuggerNonUserCode]
      internal CloseBody(BufferedStream @this) => this.@this = @this;

      public override FSharpAsync<Unit> Invoke(Unit unitVar)
      {
        // Awaits the stored read-ahead before disposing, so disposal waits until that background
        // read has completed.
        FSharpAsync<Unit> fsharpAsync = this.@this.currentBackgroundReadTask;
        FSharpFunc<Unit, FSharpAsync<Unit>> part2 = new Streams.DisposeInnerStream(this.@this);
        return AsyncPrimitives.MakeAsync<Unit>(new Streams.CloseBind(fsharpAsync, part2));
      }
    }
    
    [Serializable]
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public partial class NullStream : Streams.IStream
    {
      /// <summary>
      /// Nothing is pending, so flushing completes with unit; the Null* closures are shared
      /// singletons because they carry no state.
      /// </summary>
      public override FSharpAsync<Unit> FlushAsync() => ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>(Streams.NullFlush.Instance);

      /// <summary>
      /// The stream is always empty and stays at position 0.
      /// </summary>
      public override long Length => 0L;

      /// <summary>
      /// Assignments are dropped, so Position always reads 0 to match Length.
      /// </summary>
      public override long Position
      {
        get => 0L;
        set { }
      }

      /// <summary>
      /// Nothing to release.
      /// </summary>
      public override void Close()
      {
      }

      /// <summary>
      /// The requested length is ignored and Length stays 0.
      /// </summary>
      public override FSharpAsync<Unit> SetLengthAsync(long v) => ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>(Streams.NullSetLength.Instance);

      public override FSharpAsync<int> ReadAsync(
        Memory<byte> buffer)
      {
        // Completes with 0 bytes and leaves buffer untouched, the same end-of-stream result that
        // ReadFromBuffer's refill returns.
        return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<int>(Streams.NullRead.Instance);
      }

      public override FSharpAsync<Unit> WriteAsync(
        ReadOnlyMemory<byte> buffer)
      {
        // Drops the bytes and completes with unit.
        return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>(Streams.NullWrite.Instance);
      }
    }

    [Serializable]
    internal sealed class NullFlush : FSharpFunc<Unit, FSharpAsync<Unit>>
    {
      [DebuggerNonUserCode]
      internal NullFlush()
      {
      }

      public override FSharpAsync<Unit> Invoke(Unit unitVar) => ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();

      internal static readonly Streams.NullFlush Instance = new Streams.NullFlush();
    }
    
    [Serializable]
    internal sealed class NullSetLength : FSharpFunc<Unit, FSharpAsync<Unit>>
    {
      [DebuggerNonUserCode]
      internal NullSetLength()
      {
      }

      public override FSharpAsync<Unit> Invoke(Unit unitVar) => ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();

      internal static readonly Streams.NullSetLength Instance = new Streams.NullSetLength();
    }

    [Serializable]
    internal sealed class NullReadSuccess : FSharpFunc<AsyncActivation<int>, AsyncReturn>
    {
      [DebuggerNonUserCode]
      internal NullReadSuccess()
      {
      }

      /// <summary>
      /// Returns 0 whatever the size of the caller's buffer.
      /// </summary>
      public override AsyncReturn Invoke(AsyncActivation<int> ctxt) => AsyncActivation<int>.Success(ctxt, 0);

      internal static readonly Streams.NullReadSuccess Instance = new Streams.NullReadSuccess();
    }
    
    [Serializable]
    internal sealed class NullRead : FSharpFunc<Unit, FSharpAsync<int>>
    {
      [DebuggerNonUserCode]
      internal NullRead()
      {
      }

      public override FSharpAsync<int> Invoke(Unit unitVar) => AsyncPrimitives.MakeAsync<int>(Streams.NullReadSuccess.Instance);

      internal static readonly Streams.NullRead Instance = new Streams.NullRead();
    }
    
    [Serializable]
    internal sealed class NullWrite : FSharpFunc<Unit, FSharpAsync<Unit>>
    {
      [DebuggerNonUserCode]
      internal NullWrite()
      {
      }

      public override FSharpAsync<Unit> Invoke(Unit unitVar) => ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();

      internal static readonly Streams.NullWrite Instance = new Streams.NullWrite();
    }
    
    [Serializable]
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public partial class CombinedStream : Streams.IStream
    {
      /// <summary>
      /// Takes writes, flushes and SetLengthAsync.
      /// </summary>
      internal Streams.IStream outputStream;
      /// <summary>
      /// Supplies reads and Length.
      /// </summary>
      internal Streams.IStream inputStream;
      /// <summary>
      /// Read counter kept apart from both inner streams' own positions.
      /// </summary>
      internal long position;

      /// <summary>
      /// Reads come from inputStream and everything else goes to outputStream.
      /// </summary>
      public CombinedStream(Streams.IStream outputStream, Streams.IStream inputStream)
      {
        this.outputStream = outputStream;
        this.inputStream = inputStream;
        this.position = 0L;
      }

      /// <summary>
      /// Reports only the input side, however much has been written to outputStream.
      /// </summary>
      public override long Length => this.inputStream.Length;

      public override long Position
      {
        get => this.position;
        // Only the counter changes; neither inner stream is sought, so the next read still starts
        // where inputStream stands.
        set => this.position = value;
      }

      public override FSharpAsync<Unit> SetLengthAsync(long v) => this.outputStream.SetLengthAsync(v);

      public override FSharpAsync<Unit> FlushAsync() => this.outputStream.FlushAsync();

      public override void Close()
      {
        // Closes the output side first, then the input side.
        this.outputStream.Close();
        this.inputStream.Close();
      }

      /// <summary>
      /// Delay defers the inner read until the returned async runs.
      /// </summary>
      public override FSharpAsync<int> ReadAsync(Memory<byte> buffer) => ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<int>(new Streams.CombinedReadBody(this, buffer));

      /// <summary>
      /// Writes leave position unchanged.
      /// </summary>
      public override FSharpAsync<Unit> WriteAsync(ReadOnlyMemory<byte> buffer) => ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>(new Streams.CombinedWriteBody(this, buffer));
    }

    [Serializable]
    internal sealed class ReturnCombinedReadCount : FSharpFunc<AsyncActivation<int>, AsyncReturn>
    {
      public int read;

      [DebuggerNonUserCode]
      internal ReturnCombinedReadCount(int read) => this.read = read;

      public override AsyncReturn Invoke(AsyncActivation<int> ctxt) => AsyncActivation<int>.Success(ctxt, read);
    }
    
    [Serializable]
    internal sealed partial class UpdateCombinedPositionAfterRead : FSharpFunc<int, FSharpAsync<int>>
    {
      public Streams.CombinedStream@this;

      [DebuggerNonUserCode]
      internal UpdateCombinedPositionAfterRead(Streams.CombinedStream @this) => this.@this = @this;

      public override FSharpAsync<int> Invoke(int read)
      {
        // Adds the byte count instead of asking a stream: position 10 and a 4-byte read give 14,
        // and a 0-byte read leaves it at 10.
        this.@this.position = this.@this.position + read;
        return AsyncPrimitives.MakeAsync<int>(new Streams.ReturnCombinedReadCount(read));
      }
    }

    [Serializable]
    internal sealed class CombinedReadBody : FSharpFunc<Unit, FSharpAsync<int>>
    {
      public Streams.CombinedStream @this;
      public Memory<byte> buffer;

      [DebuggerNonUserCode]
      internal CombinedReadBody(Streams.CombinedStream @this, Memory<byte> buffer)
      {
        this.@this = @this;
        this.buffer = buffer;
      }

      public override FSharpAsync<int> Invoke(Unit unitVar)
      {
        // Reads from inputStream at its own position and reuses ReadPositionBind to chain the
        // counter update.
        FSharpAsync<int> computation = this.@this.inputStream.ReadAsync(buffer);
        FSharpFunc<int, FSharpAsync<int>> binder = new Streams.UpdateCombinedPositionAfterRead(this.@this);
        return AsyncPrimitives.MakeAsync<int>(new Streams.ReadPositionBind(computation, binder));
      }
    }

    [Serializable]
    internal sealed class CombinedWriteBody : FSharpFunc<Unit, FSharpAsync<Unit>>
    {
      public Streams.CombinedStream @this;
      public ReadOnlyMemory<byte> buffer;

      [DebuggerNonUserCode]
      internal CombinedWriteBody(Streams.CombinedStream @this, ReadOnlyMemory<byte> buffer)
      {
        this.@this = @this;
        this.buffer = buffer;
      }

      /// <summary>
      /// Returns outputStream's write async directly, with no position update.
      /// </summary>
      public override FSharpAsync<Unit> Invoke(Unit unitVar) => this.@this.outputStream.WriteAsync(buffer);
    }
  }
}
