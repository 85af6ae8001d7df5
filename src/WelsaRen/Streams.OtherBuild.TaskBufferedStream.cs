/*
 * Serves reads from a readable stream through a 2048-byte window, keeping its own logical position
 * apart from the stream's. A read inside the window is copied straight out. When a read passes the
 * midpoint of a full window, the unread tail moves to the front and a background task refills the
 * freed space. A read outside the window waits for that task when buffering is on, then seeks and
 * reloads the whole window.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;

namespace WelsaRen
{
    public static partial class Streams
    {
		// --- Async Cache

		public class BufferedStream
		{
			public BufferedStream(Stream stream, bool buffered)
			{
				if (!stream.CanRead) throw new ArgumentException("BufferedStream requires the stream to be readable.", nameof(stream));
				this.stream = stream;
				this.buffered = buffered;

				// Starts with a cached empty computation, so a miss before any refill has
				// something to await.
				currentBackgroundReadTask = Shared.Async.Cache(ExtraTopLevelOperators.DefaultAsyncBuilder.Zero());
			}

			internal Stream stream;
			internal bool buffered;

			internal Memory<byte> _buffer = new Memory<byte>(new byte[2048]);

			internal int bufCount; // How many valid bytes were in the buffer after last file read
			internal long bufPos; // Where in the file we read the buffer 
			internal long position;
			/// <summary>
			/// True while no refill is running; a new refill starts only when it is true.
			/// </summary>
			internal bool backgroundCompleted = true;
			internal FSharpAsync<Unit> currentBackgroundReadTask;


			private async Task BeginFrom(long streamPosition, int toRead)
			{
				try
				{
					stream.Position = streamPosition;
					int read = await stream.ReadAsync(_buffer.Slice(bufCount, toRead));
					bufCount += read;
					backgroundCompleted = true;
				}
				catch (Exception)
				{
				}
			}


			public FSharpAsync<int> Read(Memory<byte> buffer, int count)
			{
				return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(
					FuncConvert.FromFunc<Unit, FSharpAsync<int>>(_ => FSharpAsync.AwaitTask(ReadCore(buffer, count))));
			}

			private async Task<int> ReadCore(Memory<byte> buffer, int count)
			{
				// A hit requires the whole requested range to lie inside the valid window.
				if (position >= bufPos && position + count <= bufPos + bufCount)
				{
					int i = (int)(position - bufPos);
					_buffer.Slice(i, count).CopyTo(buffer);
					// Offset just past this read within the window; e.g. bufPos 0, position 1000,
					// count 100 gives 1100, past the 1024 midpoint.
					int read = i + count;

					if (buffered && read > _buffer.Length / 2 && bufCount == _buffer.Length && backgroundCompleted)
					{
						backgroundCompleted = false;
						Memory<byte> rest = _buffer.Slice(read);
						Memory<byte> remaining = new Memory<byte>(new byte[rest.Length]);
						rest.CopyTo(remaining);
						remaining.CopyTo(_buffer);
						// In that example 948 unread bytes sit at the front, bufPos becomes 1100,
						// and the refill reads up to 1100 bytes from stream offset 2048.
						bufPos += read;
						bufCount -= read;
						long newPos = bufPos + bufCount;
						int read2 = (int)Math.Min((long)read, stream.Length - newPos);
						Task bgTask = Task.Run(() => BeginFrom(newPos, read2));
						currentBackgroundReadTask = Shared.Async.Cache(FSharpAsync.AwaitTask(bgTask));
					}
				}
				else
				{
					if (_buffered())
					{
						await FSharpAsync.StartAsTask(currentBackgroundReadTask, null, null);
					}

					stream.Position = position;
					int read = await stream.ReadAsync(_buffer);
					bufCount = read;
					bufPos = position;
					// Near the end of the stream fewer bytes than asked may arrive, so only those
					// are copied and counted.
					count = Math.Min(count, read);

					_buffer.Slice(0, count).CopyTo(buffer);
				}

				position += count;
				return count;
			}

			private bool _buffered() => buffered;
		}
    } 
}
