// Stand-in for Cloudtoid.Interprocess: the shared ring buffer behind its publishers and subscribers.
//
// A queue named N lives in the file /dev/shm/cloudtoid-interprocess/N.qu (the folder
// cloudtoid-interprocess under Path.GetTempPath() where there is no /dev/shm), mapped into every
// process that opens it. Characters other than letters, digits, '-', '_' and '.' in N become '_'.
// File layout (native byte order):
//   0  int  magic "CIQ1" (a file without it is (re)initialised: an empty queue)
//   4  int  opens: publishers and subscribers not yet disposed, in all processes
//   8  long head: bytes taken off the queue since it was made
//   16 long tail: bytes put on it since it was made
//   64      the ring, file length - 64 bytes; each message is a 4-byte length and its bytes,
//           written at tail modulo the ring size and wrapping round its end.
// Every change of head, tail or opens is made holding the machine-wide named mutex
// "Global\cloudtoid-interprocess.N" (kept by .NET under /tmp/.dotnet/shm). A message is written
// first and published by moving tail, so a process dying while it holds the mutex leaves the queue
// whole (the next holder gets the mutex as abandoned and goes on). A subscriber waits by polling.
// The last one to dispose removes the file when the queue is empty; otherwise it stays, with its
// messages, for the next opener.
using System;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Threading;

namespace Cloudtoid.Interprocess
{
    internal unsafe class SharedQueue : IDisposable
    {
        private const int Magic = 0x31514943;
        private const int HeaderSize = 64;
        private const int OpensOffset = 4;
        private const int HeadOffset = 8;
        private const int TailOffset = 16;
        private const int PrefixSize = 4;

        private static readonly string Folder = Path.Combine(
            Directory.Exists("/dev/shm") ? "/dev/shm" : Path.GetTempPath(), "cloudtoid-interprocess");

        /// <summary>Keeps the calls on this object, from any of this process's threads, one at a time.</summary>
        private readonly object gate = new object();
        private readonly string path;
        private readonly Mutex mutex;
        private readonly MemoryMappedFile file;
        private readonly MemoryMappedViewAccessor view;
        private readonly byte* header;
        private readonly byte* ring;
        private readonly long capacity;
        private bool disposed;

        internal SharedQueue(QueueOptions options)
        {
            char[] name = options.QueueName.ToCharArray();
            for (int i = 0; i < name.Length; i++)
            {
                if (!char.IsAsciiLetterOrDigit(name[i]) && name[i] != '-' && name[i] != '_' && name[i] != '.')
                    name[i] = '_';
            }
            path = Path.Combine(Folder, new string(name) + ".qu");
            mutex = new Mutex(false, @"Global\cloudtoid-interprocess." + new string(name));
            Lock();
            try
            {
                Directory.CreateDirectory(Folder);
                var stream = new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite | FileShare.Delete);
                if (stream.Length < HeaderSize)
                    stream.SetLength(HeaderSize + options.Capacity);
                capacity = stream.Length - HeaderSize;
                file = MemoryMappedFile.CreateFromFile(stream, null, 0, MemoryMappedFileAccess.ReadWrite, HandleInheritability.None, false);
                view = file.CreateViewAccessor(0, 0, MemoryMappedFileAccess.ReadWrite);
                byte* start = null;
                view.SafeMemoryMappedViewHandle.AcquirePointer(ref start);
                header = start + view.PointerOffset;
                ring = header + HeaderSize;
                if (*(int*)header != Magic)
                {
                    new Span<byte>(header, HeaderSize).Clear();
                    *(int*)header = Magic;
                }
                *(int*)(header + OpensOffset) += 1;
            }
            finally
            {
                mutex.ReleaseMutex();
            }
        }

        private ref long Head => ref *(long*)(header + HeadOffset);

        private ref long Tail => ref *(long*)(header + TailOffset);

        public bool TryEnqueue(ReadOnlySpan<byte> message)
        {
            lock (gate)
            {
                ObjectDisposedException.ThrowIf(disposed, this);
                Lock();
                try
                {
                    long tail = Tail;
                    long size = PrefixSize + (long)message.Length;
                    if (capacity - (tail - Head) < size)
                        return false;
                    int length = message.Length;
                    Write(tail, new ReadOnlySpan<byte>(&length, PrefixSize));
                    Write(tail + PrefixSize, message);
                    Volatile.Write(ref Tail, tail + size);
                    return true;
                }
                finally
                {
                    mutex.ReleaseMutex();
                }
            }
        }

        public ReadOnlyMemory<byte> Dequeue(CancellationToken cancellation)
        {
            // Spins briefly, then polls every millisecond for about a second, then every 10 ms.
            for (int idle = 0; ; idle++)
            {
                byte[] message = TryTake();
                if (message != null)
                    return message;
                cancellation.ThrowIfCancellationRequested();
                if (idle < 20)
                    Thread.Yield();
                else
                    cancellation.WaitHandle.WaitOne(idle < 1000 ? 1 : 10);
                cancellation.ThrowIfCancellationRequested();
            }
        }

        private byte[] TryTake()
        {
            lock (gate)
            {
                ObjectDisposedException.ThrowIf(disposed, this);
                if (Volatile.Read(ref Head) == Volatile.Read(ref Tail))
                    return null;
                Lock();
                try
                {
                    long head = Head;
                    if (head == Tail)
                        return null;
                    int length;
                    Read(head, new Span<byte>(&length, PrefixSize));
                    var message = new byte[length];
                    Read(head + PrefixSize, message);
                    Volatile.Write(ref Head, head + PrefixSize + length);
                    return message;
                }
                finally
                {
                    mutex.ReleaseMutex();
                }
            }
        }

        /// <summary>Writes bytes into the ring at a queue position, wrapping round its end.</summary>
        private void Write(long position, ReadOnlySpan<byte> from)
        {
            long offset = position % capacity;
            int first = (int)Math.Min(from.Length, capacity - offset);
            from.Slice(0, first).CopyTo(new Span<byte>(ring + offset, first));
            from.Slice(first).CopyTo(new Span<byte>(ring, from.Length - first));
        }

        /// <summary>Reads bytes out of the ring at a queue position, wrapping round its end.</summary>
        private void Read(long position, Span<byte> to)
        {
            long offset = position % capacity;
            int first = (int)Math.Min(to.Length, capacity - offset);
            new ReadOnlySpan<byte>(ring + offset, first).CopyTo(to);
            new ReadOnlySpan<byte>(ring, to.Length - first).CopyTo(to.Slice(first));
        }

        private void Lock()
        {
            try
            {
                mutex.WaitOne();
            }
            catch (AbandonedMutexException)
            {
                // The holder died; this thread now holds the mutex. What it left half-written was
                // never published (tail moves last), so the queue is whole.
            }
        }

        /// <summary>
        /// Unmaps the queue. A Dequeue waiting on this object on another thread then ends with
        /// ObjectDisposedException.
        /// </summary>
        public void Dispose()
        {
            lock (gate)
            {
                if (disposed)
                    return;
                disposed = true;
                Lock();
                try
                {
                    int opens = *(int*)(header + OpensOffset) -= 1;
                    if (opens <= 0 && Head == Tail)
                        File.Delete(path);
                }
                finally
                {
                    mutex.ReleaseMutex();
                }
                view.SafeMemoryMappedViewHandle.ReleasePointer();
                view.Dispose();
                file.Dispose();
                mutex.Dispose();
            }
        }
    }
}
