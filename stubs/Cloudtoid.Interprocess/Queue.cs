// Stand-in for Cloudtoid.Interprocess (namespace Cloudtoid.Interprocess), with only the members the
// app calls: QueueFactory, QueueOptions, IPublisher and ISubscriber. A queue is a named ring buffer
// in a memory-mapped file of this machine, so publishers and subscribers in different processes
// that open the same name share it; messages come out whole and in the order they went in.
using System;
using System.Threading;

namespace Cloudtoid.Interprocess
{
    /// <summary>
    /// Names a queue and sizes it: <c>capacity</c> bytes of ring, in which each message takes its
    /// length plus a 4-byte length prefix. The first process to open a name fixes the size.
    /// </summary>
    public sealed class QueueOptions
    {
        internal readonly string QueueName;
        internal readonly long Capacity;

        public QueueOptions(string queueName, long capacity)
        {
            QueueName = queueName;
            Capacity = capacity;
        }
    }

    /// <summary>Opens publishers and subscribers on named queues.</summary>
    public sealed class QueueFactory
    {
        public IPublisher CreatePublisher(QueueOptions options)
        {
            return new Publisher(options);
        }

        public ISubscriber CreateSubscriber(QueueOptions options)
        {
            return new Subscriber(options);
        }
    }

    /// <summary>Appends messages to a queue; any number of publishers may share one.</summary>
    public interface IPublisher : IDisposable
    {
        /// <summary>
        /// Appends the message and returns true, or returns false at once, leaving the queue as it
        /// was, when the free space left is too small for it (it never waits).
        /// </summary>
        bool TryEnqueue(ReadOnlySpan<byte> message);
    }

    /// <summary>Takes messages off a queue, the oldest first.</summary>
    public interface ISubscriber : IDisposable
    {
        /// <summary>
        /// Removes and returns the oldest message, waiting until there is one; a cancelled token
        /// ends the wait with OperationCanceledException.
        /// </summary>
        ReadOnlyMemory<byte> Dequeue(CancellationToken cancellation);
    }

    internal sealed class Publisher : SharedQueue, IPublisher
    {
        internal Publisher(QueueOptions options) : base(options)
        {
        }
    }

    internal sealed class Subscriber : SharedQueue, ISubscriber
    {
        internal Subscriber(QueueOptions options) : base(options)
        {
        }
    }
}
