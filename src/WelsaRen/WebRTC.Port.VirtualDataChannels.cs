/*
 * Routes sends from several logical data channels over one outgoing data channel.
 * RTCDataChannelBase runs each send under a one-slot semaphore, captures any exception, logs it
 * and rethrows it to the awaiting caller. VirtualDataChannelManager creates VirtualDataChannel
 * instances under fresh Guids and keeps them in a dictionary. Each virtual channel forwards text
 * (as UTF-8) or binary payloads to the manager's managerOutDC, and Close removes the channel from
 * that dictionary on a thread-pool task.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace WelsaRen
{
    // <summary>
    // WebRTC helper.
    // </summary>
    public static partial class WebRTC
    {
        public abstract partial class RTCDataChannelBase
        {
            /// <summary>
            /// The single slot lets only one operation run at a time on a given channel instance,
            /// so concurrent sends on it run one after another rather than overlapping.
            /// </summary>
            private readonly SemaphoreSlim processor = new SemaphoreSlim(1, 1);

            /// <summary>
            /// Returns the exception from op instead of throwing it, or null on success. The
            /// finally block releases the slot even when op faults, so one failed send does not
            /// block later ones.
            /// </summary>
            private async Task<Exception> PostAndAsyncReply(Func<Task> op)
            {
                await processor.WaitAsync().ConfigureAwait(false);
                try
                {
                    await op().ConfigureAwait(false);
                    return null;
                }
                catch (Exception ex)
                {
                    return ex;
                }
                finally
                {
                    processor.Release();
                }
            }

            /// <summary>
            /// Sends the string data down the connection.
            /// </summary>
            /// <param name="message">The textual message to send.</param>
            public abstract Task SendAsync(string message);

            /// <summary>
            /// Sends data down the connection.
            /// </summary>
            /// <param name="bMessage">The ReadOnlyMemory binary message to send.</param>
            public abstract Task SendAsync(ReadOnlyMemory<byte> bMessage);

            /// <summary>
            /// Closes the data channel.
            /// </summary>
            public abstract void Close();

            /// <summary>
            /// Sends the buffer bytes down the connection as fire and forget.
            /// </summary>
            /// <param name="binary">The ReadOnlyMemory binary message to send.</param>
            public async Task SendAsFireAndForgetAsync(ReadOnlyMemory<byte> binary)
            {
                Func<Task> op = () => SendAsync(binary);

                var res = await PostAndAsyncReply(op).ConfigureAwait(false);

                // Despite the method's name, the caller still awaits the whole send and receives
                // any failure after it is logged.
                if (res != null)
                {
                    Console.WriteLine("Error sending: {0} {1} {2}", binary.Length, binary, res);
                    throw res;
                }
            }
        }

        public class VirtualDataChannelManager
        {
            internal RTCDataChannelBase managerOutDC;
            /// <summary>
            /// Entries are added by CreateVirtualDataChannel and removed by Close, keyed by the
            /// Guid each channel was created with.
            /// </summary>
            internal Dictionary<Guid, VirtualDataChannel> dataChannels = new Dictionary<Guid, VirtualDataChannel>();

            public Action<RTCDataChannelBase> OnDataChannel { get; set; } = _ => { };

            public RTCDataChannelBase InDC { get; }

            public RTCDataChannelBase OutDC { get; }

            public Task<RTCDataChannelBase> CreateVirtualDataChannel(string label)
            {
                var newId = Guid.NewGuid();

                var vdc =
                    new VirtualDataChannel(
                        this,
                        label,
                        newId
                    );
                // The channel is registered before it is returned; Task.FromResult hands it back
                // already completed.
                this.dataChannels[newId] = vdc;

                return Task.FromResult<RTCDataChannelBase>(vdc);
            }
        }

        public class VirtualDataChannel : RTCDataChannelBase
        {
            internal VirtualDataChannelManager virtualManager;
            internal string label;
            internal Guid dcId;

            public VirtualDataChannel(VirtualDataChannelManager vdcManager, string label, Guid uniqueId)
            {
                this.virtualManager = vdcManager;
                this.label = label;
                this.dcId = uniqueId;
            }

            public RTCDataChannelState InternalReadyState { get; set; } = RTCDataChannelState.Open;

            public override async Task SendAsync(string message)
            {
                // For example, "hé" encodes to 3 bytes. Every virtual channel of one manager sends
                // through the same managerOutDC, so they all share its send lock.
                await this.virtualManager.managerOutDC
                    .SendAsFireAndForgetAsync(
                        Encoding.UTF8.GetBytes(message).AsMemory()
                    );
            }

            public override async Task SendAsync(ReadOnlyMemory<byte> bMessage)
            {
                await this.virtualManager.managerOutDC
                    .SendAsFireAndForgetAsync(bMessage);
            }

            public override void Close()
            {
                // Removal runs on the thread pool, so Close returns before the channel has been
                // removed from the manager's dictionary.
                Task.Run(() =>
                {
                    this.virtualManager.dataChannels.Remove(this.dcId);
                });
            }
        }
    }
}
