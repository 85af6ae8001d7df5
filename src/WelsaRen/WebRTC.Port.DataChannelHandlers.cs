/*
 * Handles a data channel's incoming messages and its closing. A binary message is passed to
 * OnBinaryMessage only after waitBinaryAsyncEvent fires, and a watcher raises that event once the
 * binary message channel's reader has completed. String messages go straight to onStringMessage,
 * and closing runs the given handler, disposes processor, then calls Destroy.
 */
using System;
using System.Threading.Tasks;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;

namespace WelsaRen
{
    public static partial class WebRTC
    {
        public partial class RTCDataChannelBase
        {
            private async Task WaitUntilBinaryReadyAsync()
            {
                // Checks the reader's completion every 100 ms, so the event fires up to one
                // interval late and is never triggered if the reader never completes.
                while (!onBinaryMessageChannel.Reader.Completion.IsCompleted)
                {
                    await Task.Delay(100);
                }

                waitBinaryAsyncEvent.Trigger(null);
            }

            private void StartBinaryReadyWatcher()
            {
                // Runs the polling loop on the thread pool without awaiting it, so the caller
                // returns at once.
                Task.Run(() => WaitUntilBinaryReadyAsync());
            }

            private async Task HandleBinaryMessageAsync(ReadOnlyMemory<byte> message)
            {
                // The identity function hands the event's Unit value back as the wait's result,
                // and StartBinaryReadyWatcher is given as the action that goes with the wait.
                await FSharpAsync.StartAsTask(
                    Event.waitWithTimeout<Unit, Unit>(
                        FuncConvert.FromFunc<Unit, Unit>(value => value),
                        -1,
                        waitBinaryAsyncEvent.Publish,
                        FuncConvert.FromAction(StartBinaryReadyWatcher)),
                    null,
                    null);

                await FSharpAsync.StartAsTask(OnBinaryMessage.Invoke(message), null, null);
            }

            private void HandleStringMessage(string message)
            {
                onStringMessage.Invoke(message);
            }

            private void OnChannelClosed()
            {
                Destroy();
            }

            private void HandleClose(Action closeHandler)
            {
                // The caller's handler runs before processor is disposed and the channel is
                // destroyed.
                closeHandler();
                ((IDisposable)processor).Dispose();
                Destroy();
            }

            private async Task SendMessageAsync(string msg)
            {
                await SendAsync(msg);
            }

            private static void IgnoreError(Exception error)
            {
            }

            private static void IgnoreCompletion()
            {
            }
        }
    }
}
