/*
 * Builds the F# async closures that a multi-part stream uses to spread one buffer across its part
 * streams and run the per-part work in parallel. A read or generic buffer operation first
 * snapshots the combined position. It then cuts the buffer into equal chunks rounded down to an
 * alignment unit, gives any remainder to the last part, and starts one async per part with
 * FSharpAsync.Parallel. After a read finishes, the per-part byte counts are summed into the owning
 * stream's position field. Flush runs every part's flush in parallel, and set-length resizes the
 * first part and then records the new size. The small Succeed, Binder and Bind classes are the
 * continuations that chain these steps through AsyncPrimitives.Bind.
 */
using WelsaRen;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;

namespace WelsaRen {
  public static partial class Streams {
    internal sealed partial class SlicedPartOperationMapper<M, T> : OptimizedClosures.FSharpFunc<int, Streams.IStream, FSharpAsync<T>> {
      /// <summary>
      /// Maps part index i to its chunk of the buffer. Chunk i starts at streamRead * i, every part
      /// but the last gets exactly streamRead bytes, and the last takes whatever remains up to
      /// length, so the chunks cover the whole buffer without gaps.
      /// </summary>
      public override FSharpAsync<T> Invoke(int i, Streams.IStream stream) {
        int num = this.streamRead * i;
        int num1;
        // Example: length 10000, three parts and streamRead 3072 give offsets 0, 3072 and 6144,
        // and the last part gets 10000 - 6144 = 3856 bytes.
        if (i == this.@this.streams.Length - 1)
          num1 = this.length - num;
        else
          num1 = this.streamRead;
        int num2 = num1;
        // Delay keeps the slice operation from starting until Parallel runs it.
        return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<T>(new SlicedPartOperation<M, T>(slice, get_Length, buffer, op, lockedPosition, stream, num, num2));
      }
    }

    /// <summary>
    /// Runs a caller-supplied operation on a slice of a buffer of any type M for every part stream
    /// at once. slice and get_Length let it cut M without knowing its type, and the results come
    /// back in part order.
    /// </summary>
    [Serializable]
    internal sealed class MapParallel<M, T> : FSharpFunc<Unit, FSharpAsync<T[]>> {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<M, FSharpFunc<int, FSharpFunc<int, M>>> slice;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<M, int> get_Length;
      public MultiStream @this;
      public M buffer;
      public FSharpFunc<Streams.IStream, FSharpFunc<M, FSharpAsync<T>>> op;
      public int alignTo;

      [DebuggerNonUserCode]
      internal MapParallel(FSharpFunc<M, FSharpFunc<int, FSharpFunc<int, M>>> slice, FSharpFunc<M, int> get_Length, MultiStream @this, M buffer, FSharpFunc<Streams.IStream, FSharpFunc<M, FSharpAsync<T>>> op, int alignTo) {
        this.slice = slice;
        this.get_Length = get_Length;
        this.@this = @this;
        this.buffer = buffer;
        this.op = op;
        this.alignTo = alignTo;
      }

      /// <summary>
      /// Snapshots the combined position before any part runs, so every part computes its target
      /// from the same base even while the parts move their own positions concurrently.
      /// </summary>
      public override FSharpAsync<T[]> Invoke(Unit unitVar) {
        long position = ((Streams.IStream)this.@this).Position;
        int length = get_Length.Invoke(buffer);
        unchecked {
          // The chunk size is the per-part share rounded down to a multiple of alignTo: 10000
          // bytes over three parts with alignTo 512 gives 10000 / 3 = 3333, then 3333 / 512 = 6,
          // so 6 * 512 = 3072. If the buffer is smaller than parts times alignTo, the chunk is 0
          // and the whole buffer falls to the last part. alignTo must not be zero because it is a
          // divisor.
          int alignTo = this.alignTo * (length / this.@this.streams.Length / this.alignTo);
          FSharpAsync<T>[] async = ArrayModule.MapIndexed<Streams.IStream, FSharpAsync<T>>(new SlicedPartOperationMapper<M, T>(slice, get_Length, this.@this, buffer, op, position, length, alignTo), this.@this.streams);
          // Parallel returns the per-part results in the order of the streams array, not in
          // completion order.
          return FSharpAsync.Parallel<T>((IEnumerable<FSharpAsync<T>>)async);
        }
      }
    }

    /// <summary>
    /// Continuation used after the parallel flush; it ignores its input and completes with unit. A
    /// single shared instance is reused.
    /// </summary>
    [Serializable]
    internal sealed class FlushBinder : FSharpFunc<Unit, FSharpAsync<Unit>> {
      [DebuggerNonUserCode]
      internal FlushBinder() {
      }

      public override FSharpAsync<Unit> Invoke(Unit _arg2) {
        return AsyncPrimitives.MakeAsync<Unit>(SucceedUnit.Instance);
      }

      internal static readonly FSharpFunc<Unit, FSharpAsync<Unit>> Instance = new FlushBinder();
    }

    /// <summary>
    /// Runs the combined flush and then hands control to the binder through AsyncPrimitives.Bind,
    /// so a failure from the flush propagates instead of reaching the binder.
    /// </summary>
    [Serializable]
    internal sealed class FlushBind : FSharpFunc<AsyncActivation<Unit>, AsyncReturn> {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpAsync<Unit> computation;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<Unit, FSharpAsync<Unit>> binder;

      [DebuggerNonUserCode]
      internal FlushBind(FSharpAsync<Unit> computation, FSharpFunc<Unit, FSharpAsync<Unit>> binder) {
        this.computation = computation;
        this.binder = binder;
      }

      public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt) {
        return AsyncPrimitives.Bind<Unit, Unit>(ctxt, computation, binder);
      }
    }

    [Serializable]
    internal sealed class FlushAll : FSharpFunc<Unit, FSharpAsync<Unit>> {
      public MultiStream @this;

      [DebuggerNonUserCode]
      internal FlushAll(MultiStream @this) {
        this.@this = @this;
      }

      /// <summary>
      /// Starts every part's flush together and completes only after all have finished; the
      /// per-part unit results are discarded with Ignore.
      /// </summary>
      public override FSharpAsync<Unit> Invoke(Unit unitVar) {
        FSharpAsync<Unit> async;
        FSharpAsync<Unit>[] fSharpAsyncArray;
        Streams.IStream[] streams = this.@this.streams;
        // A null streams array throws ArgumentNullException naming "array"; an empty array gives
        // an empty Parallel that completes at once.
        if (streams != null) {
          FSharpAsync<Unit>[] array = new FSharpAsync<Unit>[streams.Length];
          int num = 0;
          while (num < array.Length) {
            array[num] = streams[num].FlushAsync();
            num = num + 1;
          }
          fSharpAsyncArray = array;
        } else
          throw new ArgumentNullException("array");
        IEnumerable<FSharpAsync<Unit>> async1 = (IEnumerable<FSharpAsync<Unit>>)fSharpAsyncArray;
        // Passing null as the option argument puts no limit on how many flushes run at the same
        // time.
        async = FSharpAsync.Ignore<Unit[]>(FSharpAsync.Parallel<Unit>(async1, (FSharpOption<int>)null));
        FSharpFunc<Unit, FSharpAsync<Unit>> binder = FlushBinder.Instance;
        return AsyncPrimitives.MakeAsync<Unit>(
          new FlushBind(async, binder)
        );
      }
    }

    [Serializable]
    internal sealed partial class StoreSize : FSharpFunc<Unit, FSharpAsync<Unit>> {
      public MultiStream @this;
      public long v;

      [DebuggerNonUserCode]
      internal StoreSize(MultiStream @this, long v) {
        this.@this = @this;
        this.v = v;
      }

      /// <summary>
      /// Runs only after the part's length change has completed, so the owning stream's size field
      /// is updated only when the resize did not fail.
      /// </summary>
      public override FSharpAsync<Unit> Invoke(Unit _arg3) {
        this.@this.size = this.v;
        return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
      }
    }

    [Serializable]
    internal sealed class SetLengthBind : FSharpFunc<AsyncActivation<Unit>, AsyncReturn> {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpAsync<Unit> computation;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<Unit, FSharpAsync<Unit>> binder;

      [DebuggerNonUserCode]
      internal SetLengthBind(FSharpAsync<Unit> computation, FSharpFunc<Unit, FSharpAsync<Unit>> binder) {
        this.computation = computation;
        this.binder = binder;
      }

      public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt) {
        return AsyncPrimitives.Bind<Unit, Unit>(ctxt, computation, binder);
      }
    }

    /// <summary>
    /// Sets the length of the combined stream by resizing only the first part stream, then records
    /// v as the combined size through StoreSize.
    /// </summary>
    [Serializable]
    internal sealed class SetLength : FSharpFunc<Unit, FSharpAsync<Unit>> {
      public MultiStream @this;
      public long v;

      [DebuggerNonUserCode]
      internal SetLength(MultiStream @this, long v) {
        this.@this = @this;
        this.v = v;
      }

      public override FSharpAsync<Unit> Invoke(Unit unitVar) {
        FSharpAsync<Unit> async;
        FSharpFunc<Unit, FSharpAsync<Unit>> binder;
        // Other parts are not resized here; streams must have at least one element or the index
        // throws.
        async = this.@this.streams[0].SetLengthAsync(this.v);
        binder = new StoreSize(this.@this, this.v);
        return AsyncPrimitives.MakeAsync<Unit>(
          new SetLengthBind(async, binder)
        );
      }
    }

    [Serializable]
    internal sealed partial class ReadMemory : FSharpFunc<Memory<byte>, FSharpAsync<int>> {
      public IStream stream;

      [DebuggerNonUserCode]
      internal ReadMemory(IStream stream) {
        this.stream = stream;
      }

      /// <summary>
      /// Adapts a part stream's ReadAsync to an F# function over Memory so it can be called as a
      /// function value.
      /// </summary>
      public override FSharpAsync<int> Invoke(Memory<byte> buffer) {
        return this.stream.ReadAsync(buffer);
      }
    }

    /// <summary>
    /// Final continuation of a segment read: completes the async with the byte count res unchanged.
    /// </summary>
    [Serializable]
    internal sealed class SucceedRead : FSharpFunc<AsyncActivation<int>, AsyncReturn> {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public int res;

      [DebuggerNonUserCode]
      internal SucceedRead(int res) {
        this.res = res;
      }

      public override AsyncReturn Invoke(AsyncActivation<int> ctxt) {
        return AsyncActivation<int>.Success(ctxt, this.res);
      }
    }

    /// <summary>
    /// Binder applied to a part's read count. It only re-wraps the count, so a segment's result is
    /// exactly what the part stream reported. A single shared instance is reused.
    /// </summary>
    [Serializable]
    internal sealed class ReadBinder : FSharpFunc<int, FSharpAsync<int>> {
      [DebuggerNonUserCode]
      internal ReadBinder() {
      }

      public override FSharpAsync<int> Invoke(int res) {
        return AsyncPrimitives.MakeAsync<int>(
          new SucceedRead(res)
        );
      }

      internal static readonly FSharpFunc<int, FSharpAsync<int>> Instance = new ReadBinder();
    }

    [Serializable]
    internal sealed class ReadBind : FSharpFunc<AsyncActivation<int>, AsyncReturn> {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpAsync<int> computation;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<int, FSharpAsync<int>> binder;

      [DebuggerNonUserCode]
      internal ReadBind(FSharpAsync<int> computation, FSharpFunc<int, FSharpAsync<int>> binder) {
        this.computation = computation;
        this.binder = binder;
      }

      public override AsyncReturn Invoke(AsyncActivation<int> ctxt) {
        return AsyncPrimitives.Bind<int, int>(ctxt, computation, binder);
      }
    }

    /// <summary>
    /// Completes with a fixed int; used when a segment has nothing to read.
    /// </summary>
    [Serializable]
    internal sealed class SucceedValue : FSharpFunc<AsyncActivation<int>, AsyncReturn> {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public int value;

      [DebuggerNonUserCode]
      internal SucceedValue(int value) {
        this.value = value;
      }

      public override AsyncReturn Invoke(AsyncActivation<int> ctxt) {
        return AsyncActivation<int>.Success(ctxt, this.value);
      }
    }

    /// <summary>
    /// Reads one chunk of the caller's buffer from one part stream.
    /// </summary>
    [Serializable]
    internal sealed class ReadSegment : FSharpFunc<Unit, FSharpAsync<int>> {
      public Memory<byte> buffer;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public long lockedPosition;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public IStream stream;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public int start;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public int toRead;

      [DebuggerNonUserCode]
      internal ReadSegment(Memory<byte> buffer, long lockedPosition, IStream stream, int start, int toRead) {
        this.buffer = buffer;
        this.lockedPosition = lockedPosition;
        this.stream = stream;
        this.start = start;
        this.toRead = toRead;
      }

      public override FSharpAsync<int> Invoke(Unit unitVar) {
        FSharpAsync<int> async;
        FSharpFunc<int, FSharpAsync<int>> binder;
        // A zero-length chunk, such as an early part when the chunk size rounds to 0, completes
        // with 0 without touching that stream's position.
        if (this.toRead > 0) {
          // Each part is positioned at the snapshot position plus the chunk's offset in the
          // buffer, so the part serving bytes 3072 onward of a read at position 8192 is set to
          // 11264. The seek must come before the read, or the read would start wherever the part
          // was left.
          this.stream.Position = this.lockedPosition + (long)this.start;
          // The read function gets only this chunk's slice, so a part never writes outside its own
          // range of the buffer.
          async = Streams.readFunc(this.stream).Invoke(this.buffer.Slice(this.start, this.toRead));
          binder = ReadBinder.Instance;
          return AsyncPrimitives.MakeAsync<int>(
            new ReadBind(async, binder)
          );
        }
        int value = 0;
        return AsyncPrimitives.MakeAsync<int>(
          new SucceedValue(value)
        );
      }
    }

    [Serializable]
    internal sealed partial class ReadSegmentAt : OptimizedClosures.FSharpFunc<int, Streams.IStream, FSharpAsync<int>> {
      public MultiStream @this;
      public Memory<byte> buffer;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public long lockedPosition;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public int length;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public int streamRead;

      [DebuggerNonUserCode]
      internal ReadSegmentAt(MultiStream @this, Memory<byte> buffer, long lockedPosition, int length, int streamRead) {
        this.@this = @this;
        this.buffer = buffer;
        this.lockedPosition = lockedPosition;
        this.length = length;
        this.streamRead = streamRead;
      }

      /// <summary>
      /// Uses the same index-to-chunk split as the generic mapper: offset streamRead * i, a full
      /// chunk for every part but the last, and the remainder for the last.
      /// </summary>
      public override FSharpAsync<int> Invoke(int i, Streams.IStream stream) {
        int num = this.streamRead * i;
        int num1;
        if (i == this.@this.streams.Length - 1)
          num1 = this.length - num;
        else
          num1 = this.streamRead;
        int num2 = num1;
        return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<int>(
          new ReadSegment(this.buffer, this.lockedPosition, stream, num, num2)
        );
      }
    }

    [Serializable]
    internal sealed partial class ReadAllSegments : FSharpFunc<Unit, FSharpAsync<int[]>> {
      public MultiStream @this;
      public Memory<byte> buffer;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public int alignTo;

      [DebuggerNonUserCode]
      internal ReadAllSegments(MultiStream @this, Memory<byte> buffer, int alignTo) {
        this.@this = @this;
        this.buffer = buffer;
        this.alignTo = alignTo;
      }

      /// <summary>
      /// Splits the clamped read buffer across all parts and reads them in parallel, returning each
      /// part's byte count in streams order.
      /// </summary>
      public override FSharpAsync<int[]> Invoke(Unit unitVar) {
        // Position is snapshotted once here and passed to every segment, so all parts agree on the
        // base offset.
        long position = ((Streams.IStream)this.@this).Position;
        int length = this.buffer.Length;
        unchecked {
          // With blockSize as alignTo, a 4096-byte buffer over 4 parts with block size 512 gives
          // 4096 / 4 / 512 * 512 = 1024, so each part reads 1024 bytes.
          int alignTo = this.alignTo * (length / this.@this.streams.Length / this.alignTo);
          FSharpFunc<int, FSharpFunc<Streams.IStream, FSharpAsync<int>>> mapping = new ReadSegmentAt(this.@this, this.buffer, position, length, alignTo);
          FSharpAsync<int>[] fSharpAsyncArray = ArrayModule.MapIndexed<Streams.IStream, FSharpAsync<int>>(mapping, this.@this.streams);
          IEnumerable<FSharpAsync<int>> async = (IEnumerable<FSharpAsync<int>>)fSharpAsyncArray;
          return FSharpAsync.Parallel<int>(async, (FSharpOption<int>)null);
        }
      }
    }

    /// <summary>
    /// Completes a read with the length of the clamped buffer.
    /// </summary>
    [Serializable]
    internal sealed class SucceedLength : FSharpFunc<AsyncActivation<int>, AsyncReturn> {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public int value;

      [DebuggerNonUserCode]
      internal SucceedLength(int value) {
        this.value = value;
      }

      public override AsyncReturn Invoke(AsyncActivation<int> ctxt) {
        return AsyncActivation<int>.Success(ctxt, this.value);
      }
    }

    [Serializable]
    internal sealed partial class AdvancePosition : FSharpFunc<int[], FSharpAsync<int>> {
      public MultiStream @this;
      public Memory<byte> buffer;

      [DebuggerNonUserCode]
      internal AdvancePosition(MultiStream @this, Memory<byte> buffer) {
        this.@this = @this;
        this.buffer = buffer;
      }

      /// <summary>
      /// Sums the per-part counts and advances the owning stream's position field by that total.
      /// </summary>
      public override FSharpAsync<int> Invoke(int[] read) {
        int num;
        // A null count array throws ArgumentNullException naming "array".
        if (read != null) {
          int num1 = 0;
          int num2 = 0;
          while (num2 < read.Length) {
            // The sum is checked, so an overflow throws OverflowException instead of wrapping.
            num1 = checked(num1 + read[num2]);
            num2 = num2 + 1;
          }
          num = num1;
        } else
          throw new ArgumentNullException("array");
        // Position advances by the total the parts reported, while the value returned below is the
        // clamped buffer's length; the two are equal only when every part filled its whole chunk.
        this.@this.position = this.@this.position + num;
        int value = this.buffer.Length;
        return AsyncPrimitives.MakeAsync<int>(
          new SucceedLength(value)
        );
      }
    }

    /// <summary>
    /// Runs the parallel segment reads and passes the count array to AdvancePosition, so position
    /// does not move if any segment read fails.
    /// </summary>
    [Serializable]
    internal sealed class AdvanceBind : FSharpFunc<AsyncActivation<int>, AsyncReturn> {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpAsync<int[]> computation;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<int[], FSharpAsync<int>> binder;

      [DebuggerNonUserCode]
      internal AdvanceBind(FSharpAsync<int[]> computation, FSharpFunc<int[], FSharpAsync<int>> binder) {
        this.computation = computation;
        this.binder = binder;
      }

      public override AsyncReturn Invoke(AsyncActivation<int> ctxt) {
        return AsyncPrimitives.Bind<int, int[]>(ctxt, computation, binder);
      }
    }

    /// <summary>
    /// Completes a read with 0; used at or past the end of the combined stream. A single shared
    /// instance is reused.
    /// </summary>
    [Serializable]
    internal sealed class SucceedZero : FSharpFunc<AsyncActivation<int>, AsyncReturn> {
      [DebuggerNonUserCode]
      internal SucceedZero() {
      }

      public override AsyncReturn Invoke(AsyncActivation<int> ctxt) {
        int value = 0;
        return AsyncActivation<int>.Success(ctxt, value);
      }

      internal static readonly FSharpFunc<AsyncActivation<int>, AsyncReturn> Instance = new SucceedZero();
    }

    /// <summary>
    /// Top-level read for the combined stream: clamps the request to the bytes left, reads all
    /// parts in parallel, then advances position.
    /// </summary>
    [Serializable]
    internal sealed class ReadBuffer : FSharpFunc<Unit, FSharpAsync<int>> {
      public MultiStream @this;
      public Memory<byte> buffer;

      [DebuggerNonUserCode]
      internal ReadBuffer(MultiStream @this, Memory<byte> buffer) {
        this.@this = @this;
        this.buffer = buffer;
      }

      public override FSharpAsync<int> Invoke(Unit unitVar) {
        // Bytes left is Length - Position; zero or negative means end of stream, so the read
        // returns 0 without starting any part.
        long num = ((Streams.IStream)this.@this).Length - ((Streams.IStream)this.@this).Position;
        if (num <= 0L)
          return AsyncPrimitives.MakeAsync<int>(SucceedZero.Instance);
        // Clamps the buffer to what is left: with Length 1000, Position 900 and a 4096-byte
        // buffer, only the first 100 bytes are used. The cast to int happens only when num is
        // below buffer.Length, so the value fits.
        Memory<byte> memory = num >= this.buffer.Length ? this.buffer : this.buffer.Slice(0, (int)num);
        // blockSize is passed as the alignment unit for splitting the buffer across the parts.
        FSharpAsync<int[]> async = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<int[]>(new ReadAllSegments(this.@this, memory, this.@this.blockSize));
        // AdvancePosition gets the clamped memory, so the count it returns is at most the bytes
        // left rather than the caller's full buffer length.
        FSharpFunc<int[], FSharpAsync<int>> binder = new AdvancePosition(this.@this, memory);
        return AsyncPrimitives.MakeAsync<int>(
          new AdvanceBind(async, binder)
        );
      }
    }

    [Serializable]
    internal sealed partial class WriteMemory : FSharpFunc<ReadOnlyMemory<byte>, FSharpAsync<Unit>> {
      public IStream stream;

      [DebuggerNonUserCode]
      internal WriteMemory(IStream stream) {
        this.stream = stream;
      }

      /// <summary>
      /// Adapts a part stream's WriteAsync to an F# function over ReadOnlyMemory; this is the write
      /// counterpart of ReadMemory.
      /// </summary>
      public override FSharpAsync<Unit> Invoke(ReadOnlyMemory<byte> buffer) {
        return this.stream.WriteAsync(buffer);
      }
    }

    /// <summary>
    /// Completes a write with the unit result passed on by WriteBinder.
    /// </summary>
    [Serializable]
    internal sealed class SucceedWrite : FSharpFunc<AsyncActivation<Unit>, AsyncReturn> {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public Unit res;

      [DebuggerNonUserCode]
      internal SucceedWrite(Unit res) {
        this.res = res;
      }

      public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt) {
        return AsyncActivation<Unit>.Success(ctxt, this.res);
      }
    }

    /// <summary>
    /// Binder applied after a part's write; it only passes the unit result on. A single shared
    /// instance is reused.
    /// </summary>
    [Serializable]
    internal sealed class WriteBinder : FSharpFunc<Unit, FSharpAsync<Unit>> {
      [DebuggerNonUserCode]
      internal WriteBinder() {
      }

      public override FSharpAsync<Unit> Invoke(Unit res) {
        return AsyncPrimitives.MakeAsync<Unit>(
          new SucceedWrite(res)
        );
      }

      internal static readonly FSharpFunc<Unit, FSharpAsync<Unit>> Instance = new WriteBinder();
    }
  }
}
