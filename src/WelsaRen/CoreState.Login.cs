/*
 * Builds the F# async workflows around logging in. Login starts a timeout and the login request
 * side by side, and both report through the same success continuation and share two cancellation
 * sources. AddShareMembers returns an updater that records one share's members in a TokenResult.
 * WaitForLogin and WaitForPeer poll the core client model once a second until a login result or a
 * matching online peer appears.
 */
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using System;
using System.Linq;
using System.Threading;
using Shared;

namespace WelsaRen
{
    public static partial class CoreState
    {
        public static FSharpAsync<CoreTypes.CoreMsg> Login(FSharpAsync<CoreTypes.CoreMsg> loginAsync, CoreTypes.CoreMsg defaultCmd)
        {
            var builder = ExtraTopLevelOperators.DefaultAsyncBuilder;

            // The result completes when StartTimeout, RunLoginRequest or cmdExn calls success,
            // since each of them receives it along with both cancellation sources.
            return FSharpAsync.FromContinuations<CoreTypes.CoreMsg>(FuncConvert.FromAction<Tuple<FSharpFunc<CoreTypes.CoreMsg, Unit>, FSharpFunc<Exception, Unit>, FSharpFunc<OperationCanceledException, Unit>>>(callbacks =>
            {
                var success = callbacks.Item1;
                var cancelTimeout = new System.Threading.CancellationTokenSource();
                var cancelRequest = new System.Threading.CancellationTokenSource();

                var runner = builder.Delay<CoreTypes.CoreMsg>(new RunLoginOnNewThread(loginAsync, defaultCmd));

                Func<Exception, FSharpAsync<Unit>> onException = exn => {
                    // A failed login is handed to cmdExn together with both cancellation sources and
                    // the fallback message rather than thrown to the caller.
                    return CoreState.cmdExn(defaultCmd, success, cancelTimeout, cancelRequest, exn);
                };

                // The timeout runs under cancelTimeout's token, so cancelling that source stops
                // it; the request below is started with no token.
                FSharpAsync.Start(builder.Delay<Unit>(new StartTimeout(defaultCmd, success, cancelTimeout, cancelRequest)), FSharpOption<CancellationToken>.Some(cancelTimeout.Token));
                // TryWith sends any exception from the request to onException, so it ends in
                // cmdExn instead of escaping the background start.
                FSharpAsync.Start(builder.Delay<Unit>(FuncConvert.FromFunc<Unit, FSharpAsync<Unit>>(_ =>
                    builder.TryWith<Unit>(builder.Delay<Unit>(new RunLoginRequest(success, cancelTimeout, cancelRequest, runner)), FuncConvert.FromFunc(onException)))), null);
            }));
        }

        internal static FSharpFunc<TokenResult, TokenResult> AddShareMembers(Guid shareId, FSharpList<ShareMember> members)
        {
            // Map.Add replaces an existing entry for shareId; if members repeats a member id,
            // OfList keeps the later one. Every other TokenResult field is copied unchanged.
            return FuncConvert.FromFunc<TokenResult, TokenResult>(l =>
                new TokenResult(l.Token, l.SharingWith.Add(shareId, MapModule.OfList(ListModule.Map(FuncConvert.FromFunc<ShareMember, Tuple<Guid, ShareMember>>(m => new Tuple<Guid, ShareMember>(m.Member.Id, m)), members))), l.DeviceId, l.IsEnabled, l.MyPermissions, l.BillingProfileAdded, l.TrialDaysLeft));
        }

        public static FSharpAsync<Unit> WaitForLogin() {
            var builder = ExtraTopLevelOperators.DefaultAsyncBuilder;
            return builder.Delay<Unit>(FuncConvert.FromFunc<Unit, FSharpAsync<Unit>>(_ =>
                builder.While(
                    FuncConvert.FromFunc<Unit, bool>(__ => coreClientProxy.Model.ddo == null),
                    builder.Delay<Unit>(FuncConvert.FromFunc<Unit, FSharpAsync<Unit>>(__ =>
                    {
                        // The ddo check runs before any sleep, so the workflow finishes at once if
                        // it is already set; otherwise it logs and sleeps 1000 ms per round with
                        // no limit.
                        Console.WriteLine($"Waiting to login");
                        return builder.Bind<Unit, Unit>(FSharpAsync.Sleep(1000), FuncConvert.FromFunc<Unit, FSharpAsync<Unit>>(___ => builder.Return<Unit>(null)));
                    })))));
        }
        public static FSharpAsync<Unit> WaitForPeer(string peer)
        {
            var builder = ExtraTopLevelOperators.DefaultAsyncBuilder;
            return builder.Delay<Unit>(FuncConvert.FromFunc<Unit, FSharpAsync<Unit>>(_ =>
            {
                // Delay creates this flag afresh on each start, so separate runs don't share it.
                var peerFound = false;
                return builder.While(
                    FuncConvert.FromFunc<Unit, bool>(__ => !peerFound),
                    builder.Delay<Unit>(FuncConvert.FromFunc<Unit, FSharpAsync<Unit>>(__ =>
                    {
                        var devices = coreClientProxy.Model.ddr;
                        // The key's text is lowercased and compared ordinally with peer as given;
                        // the device must also be online.
                        peerFound = devices.Any( kv =>  { return (String.Equals(kv.Key.ToString().ToLower(),peer) && kv.Value.IsOnline); });
                        if (!peerFound)
                        {
                            Console.WriteLine($"Waiting for peer");
                            return builder.Bind<Unit, Unit>(FSharpAsync.Sleep(1000), FuncConvert.FromFunc<Unit, FSharpAsync<Unit>>(___ => builder.Return<Unit>(null)));
                        }
                        // Zero ends this round without sleeping, and the loop then exits because
                        // peerFound is true.
                        return builder.Zero();
                    })));
            }));
        }

    }
}
