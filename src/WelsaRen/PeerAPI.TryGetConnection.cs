/*
 * Resolves a usable peer for a share's device as a cold F# async and lets callers test a path on
 * that peer. tryGetConnection loops until the core client is ready, then looks the device up in
 * the model's ddg map by public key: an open, connected entry is returned at once, a connecting
 * one is awaited via core events, and anything else leads to a connection request and a wait.
 * Failures are logged as a connect event with the start time and rethrown.
 */
using System;
using static WelsaRen.CoreTypes;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Shared;

namespace WelsaRen;

public static partial class PeerAPI
{
    private static FSharpAsync<Peer> tryGetConnection(ICoreClient<CoreModel, CoreMsg> coreClient, SharedWithMe share,
        Device device)
    {
        // Because of Delay, beginOn is captured at run time rather than build time, and each run
        // of the returned async performs the full lookup again.
        return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(FuncConvert.FromFunc<Unit, FSharpAsync<Peer>>(start =>
        {
            var beginOn = DateTime.Now;
            var attempt = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(FuncConvert.FromFunc<Unit, FSharpAsync<Peer>>(run =>
            {
                // Fresh for each run; every pass of the readiness loop shares this counter through
                // waitStep.
                var attempts = new FSharpRef<int>(0);
                var waitForCore = ExtraTopLevelOperators.DefaultAsyncBuilder.While(keepWaiting(coreClient),
                    ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(waitStep(attempts)));
                var connect = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(FuncConvert.FromFunc<Unit, FSharpAsync<Peer>>(lookup =>
                {
                    var s = coreClient.Model.ddg.TryFind(device.PublicKey);
                    // A missing entry comes back as None, which is null in C#, so the code falls
                    // through to requesting a new connection.
                    if (s != null)
                    {
                        if (s.Value.dby == ConnectionStatus.Connecting)
                        {
                            Console.WriteLine("Peer in the process of connecting, waiting for config");
                            // wait until it is connected, with a certain timeout
                            return ExtraTopLevelOperators.DefaultAsyncBuilder.Bind(
                                Event.waitWithTimeout<Tuple<CoreModel, CoreModel, CoreMsg>, Unit>(
                                    connectingFinished(coreClient, device, beginOn), 15000, coreClient.Events, ignoreTimeout),
                                afterConnecting(coreClient, share, device));
                        }

                        // Requires dby to be Connected, dcb to be present and its channel to be
                        // Open; if any check fails, the peer is connected again from scratch.
                        if (s.Value.dby == ConnectionStatus.Connected && s.Value.dcb != null &&
                            s.Value.dcb.Value.ReadyState == WebRTC.RTCDataChannelState.Open)
                        {
                            return ExtraTopLevelOperators.DefaultAsyncBuilder.Return(s.Value);
                        }
                    }

                    Console.WriteLine("Peer not found, connecting");

                    return ExtraTopLevelOperators.DefaultAsyncBuilder.Bind(
                        Event.waitWithTimeout<Tuple<CoreModel, CoreModel, CoreMsg>, Unit>(
                            peerConnected(device), 15000, coreClient.Events, requestConnection(coreClient, share)),
                        FuncConvert.FromFunc<Unit, FSharpAsync<Peer>>(connected =>
                        {
                            Console.WriteLine("Peer connected");
                            // Removes this share's pending connection once the connected event has
                            // fired.
                            coreClient.Dispatch(CoreMsg.NewRemovePendingConnection(share.ShareId));
                            // Indexes ddg directly on the assumption that the entry now exists; an
                            // exception here goes to the handler below.
                            Peer peer = coreClient.Model.ddg[device.PublicKey];
                            return ExtraTopLevelOperators.DefaultAsyncBuilder.Return(peer);
                        }));
                }));
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Bind(waitForCore,
                    FuncConvert.FromFunc<Unit, FSharpAsync<Peer>>(ready => connect));
            }));
            return ExtraTopLevelOperators.DefaultAsyncBuilder.TryWith(attempt,
                FuncConvert.FromFunc<Exception, FSharpAsync<Peer>>(e =>
                    ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(FuncConvert.FromFunc<Unit, FSharpAsync<Peer>>(failed =>
                    {
                        // Records the failed attempt, using the original start time and null for
                        // the last field, before rethrowing to the caller.
                        addEvent(coreClient, EventType.NewConnectToDevice(device, beginOn, null));
                        throw e;
                    }))));
        }));
    }

    private static FSharpAsync<bool> isFileOnPeer(FSharpAsync<Peer> peerTask, string path)
    {
        // Returns true only for Some metadata marked as a file; None (null) or a non-file gives
        // false, and a failing peerTask propagates as is.
        return ExtraTopLevelOperators.DefaultAsyncBuilder.Bind(peerTask, FuncConvert.FromFunc<Peer, FSharpAsync<bool>>(peer =>
            ExtraTopLevelOperators.DefaultAsyncBuilder.Bind(peer.dcc.GetEntryInfo.Invoke(path),
                FuncConvert.FromFunc<FSharpOption<EntryMetadata>, FSharpAsync<bool>>(info =>
                    ExtraTopLevelOperators.DefaultAsyncBuilder.Return(info != null && info.Value.IsFile)))));
    }
}
