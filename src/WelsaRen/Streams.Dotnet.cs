using System;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Control;

namespace WelsaRen
{
  /// <summary>This module contains extensions for dotnet streams and default dotnet stream implementation</summary>
  public static class StreamExtensions
  {
    /// <summary>Implementation of our async stream interface using the dotnet System.IO.Stream object</summary>
    [Serializable]
    public class SystemStreamStream : Streams.IStream
    {
      internal System.IO.Stream stream;
      internal FSharpOption<string> path;
      internal long _position;

      /// <summary>Wraps a dotnet stream; path names the file behind it, if any</summary>
      public SystemStreamStream(System.IO.Stream stream, FSharpOption<string> path)
      {
        this.stream = stream;
        this.path = path;
        this._position = 0L;
      }

      /// <summary>Length of the underlying stream</summary>
      public override long Length => stream.Length;

      /// <summary>Position of the underlying stream, or the count of bytes moved when it cannot seek</summary>
      public override long Position
      {
        get => stream.CanSeek ? stream.Position : _position;
        set
        {
          if (stream.CanSeek) stream.Position = value;
          else _position = value;
        }
      }

      public override bool CanRead => stream.CanRead;

      public override bool CanWrite => stream.CanWrite;

      /// <summary>Close the underlying stream</summary>
      public override void Close() => stream.Close();

      /// <summary>Asynchronously set the length of the stream object</summary>
      /// <param name="v">New length to set the stream length to</param>
      public override FSharpAsync<Unit> SetLengthAsync(long v)
      {
        FSharpAsyncBuilder b = ExtraTopLevelOperators.DefaultAsyncBuilder;
        return b.Delay(FSharpFunc<Unit, FSharpAsync<Unit>>.FromConverter(unitVar =>
        {
          stream.SetLength(v);
          return b.Zero();
        }));
      }

      /// <summary>Write a buffer of data to the stream asynchronously</summary>
      /// <param name="buffer">Buffer of memory to write to the stream</param>
      public override FSharpAsync<Unit> WriteAsync(ReadOnlyMemory<byte> buffer)
      {
        FSharpAsyncBuilder b = ExtraTopLevelOperators.DefaultAsyncBuilder;
        return b.Delay(FSharpFunc<Unit, FSharpAsync<Unit>>.FromConverter(unitVar =>
          b.Bind(FSharpAsync.AwaitTask(stream.WriteAsync(buffer).AsTask()),
            FSharpFunc<Unit, FSharpAsync<Unit>>.FromConverter(_arg1 =>
            {
              if (!stream.CanSeek)
              {
                // On a stream that cannot seek, this counter is the only record of how far writing
                // has advanced, so it grows by every byte written, e.g. two 4096-byte writes leave
                // it at 8192.
                _position += buffer.Length;
              }
              // The flush is deferred and runs only when the configuration asks for it, after the
              // write task has completed, so data is never flushed before it is written.
              return b.Delay(FSharpFunc<Unit, FSharpAsync<Unit>>.FromConverter(_arg2 =>
                Config.FlushSystemStreams
                  ? b.Bind(FSharpAsync.AwaitTask(stream.FlushAsync()),
                      FSharpFunc<Unit, FSharpAsync<Unit>>.FromConverter(_arg3 => b.Zero()))
                  : b.Zero()));
            }))));
      }

      /// <summary>Read a block of data from the stream into a buffer of memory asynchronously</summary>
      /// <param name="buffer">Buffer of memory to read from the stream into</param>
      public override FSharpAsync<int> ReadAsync(Memory<byte> buffer)
      {
        FSharpAsyncBuilder b = ExtraTopLevelOperators.DefaultAsyncBuilder;
        return b.Delay(FSharpFunc<Unit, FSharpAsync<int>>.FromConverter(unitVar =>
          b.Bind(FSharpAsync.AwaitTask(stream.ReadAsync(buffer).AsTask()),
            FSharpFunc<int, FSharpAsync<int>>.FromConverter(read =>
            {
              if (!stream.CanSeek)
              {
                // Advances by the count actually read, not the buffer size, so a short read or a
                // zero at end of stream moves it only that far.
                _position += read;
              }
              return b.Return(read);
            }))));
      }

      /// <summary>Flush the stream data asynchronously</summary>
      public override FSharpAsync<Unit> FlushAsync()
      {
        FSharpAsyncBuilder b = ExtraTopLevelOperators.DefaultAsyncBuilder;
        // Honours the same configuration switch as writes; when it is off, flushing completes at
        // once without touching the underlying stream.
        return b.Delay(FSharpFunc<Unit, FSharpAsync<Unit>>.FromConverter(unitVar =>
          Config.FlushSystemStreams
            ? b.Bind(FSharpAsync.AwaitTask(stream.FlushAsync()),
                FSharpFunc<Unit, FSharpAsync<Unit>>.FromConverter(_arg1 => b.Zero()))
            : b.Zero()));
      }
    }

    [Serializable]
    public class IStreamWrapper : System.IO.Stream
    {
      internal Streams.IStream stream;
      internal bool _isDisposed = false;
      internal bool leaveOpen;

      /// <summary>Wraps an IStream; unless leaveOpen is true, disposing the wrapper closes it</summary>
      public IStreamWrapper(Streams.IStream stream, FSharpOption<bool> leaveOpen)
      {
        this.stream = stream;
        this.leaveOpen = Operators.DefaultArg(leaveOpen, false);
      }

      public override bool CanRead => stream.CanRead;
      public override bool CanSeek => true;
      public override bool CanWrite => stream.CanWrite;
      public override long Length => stream.Length;

      public override long Position
      {
        get => stream.Position;
        set => stream.Position = value;
      }

      public override int Read(byte[] buffer, int offset, int count) =>
        FSharpAsync.RunSynchronously(stream.ReadAsync(new Memory<byte>(buffer, offset, count)), null, null);

      public override void Write(byte[] buffer, int offset, int count) =>
        FSharpAsync.RunSynchronously(stream.WriteAsync(new ReadOnlyMemory<byte>(buffer, offset, count)), null, null);

      public override void Flush() => FSharpAsync.RunSynchronously(stream.FlushAsync(), null, null);

      public override void SetLength(long value) => FSharpAsync.RunSynchronously(stream.SetLengthAsync(value), null, null);

      protected override void Dispose(bool disposing)
      {
        if (!_isDisposed)
        {
          _isDisposed = true;
          if (disposing && !leaveOpen) stream.Close();
        }
        base.Dispose(disposing);
      }

      public override long Seek(long offset, System.IO.SeekOrigin origin)
      {
        if (origin == System.IO.SeekOrigin.Begin) {
          stream.Position = offset;
        } else if (origin == System.IO.SeekOrigin.Current) {
          stream.Position += offset;
        } else if (origin == System.IO.SeekOrigin.End) {
          // Offset is added to the length, so a negative offset counts back from the end, e.g.
          // length 100 and offset -10 gives position 90.
          stream.Position = stream.Length + offset;
        } else throw new MatchFailureException("C:\\Users\\Galvilin\\source\\repos\\SAFEWelsaRen\\src\\Library\\Streams.Dotnet.fs", 79, 14);
        // Returns the position read back from the wrapped stream after it was set, as Seek
        // requires.
        return stream.Position;
      }
    }
  }
}
