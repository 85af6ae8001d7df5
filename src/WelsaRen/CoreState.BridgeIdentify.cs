using System;
using System.Threading;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using ConnectionMsg = Shared.Client.ConnectionMsg;
using PeerId = Shared.Client.PeerId;
using TokenResult = Shared.TokenResult;
using ClientBridgeMsg = Shared.BridgeMessages.ClientBridgeMsg;
using SignedConnectionMsg = Shared.Security.SignedMessage<Shared.Client.ConnectionMsg>;
using CoreMsg = WelsaRen.CoreTypes.CoreMsg;
using CoreModel = WelsaRen.CoreTypes.CoreModel;

namespace WelsaRen
{
    public static partial class CoreState
    {
        private const string ClientApiVersion = "1.0.20230719";

        private static FSharpAsync<T> DelayAsync<T>(Func<FSharpAsync<T>> body) =>
            ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(
                FSharpFunc<Unit, FSharpAsync<T>>.FromConverter(_ => body()));

        private static FSharpAsync<TResult> BindAsync<T, TResult>(FSharpAsync<T> computation, Func<T, FSharpAsync<TResult>> binder) =>
            ExtraTopLevelOperators.DefaultAsyncBuilder.Bind(
                computation,
                FSharpFunc<T, FSharpAsync<TResult>>.FromConverter(x => binder(x)));

        private static FSharpAsync<T> ReturnAsync<T>(T value) =>
            ExtraTopLevelOperators.DefaultAsyncBuilder.Return(value);

#if OTHER_VERSION // another version of this code, kept out of the build (README: files out of the build)
        // Runs the command and the default branch side by side; whichever finishes first resolves.
        private static void StartWithDefault(
            FSharpAsync<CoreMsg> cmd,
            CoreMsg defaultCmd,
            Tuple<FSharpFunc<CoreMsg, Unit>, FSharpFunc<Exception, Unit>, FSharpFunc<OperationCanceledException, Unit>> continuations)
        {
            FSharpFunc<CoreMsg, Unit> resolve = continuations.Item1;
            var defaultCancellation = new CancellationTokenSource();
            var commandCancellation = new CancellationTokenSource();
            FSharpAsync<CoreMsg> command = DelayAsync(() => RunCommand(cmd, defaultCmd));
            FSharpAsync<Unit> fallback = DelayAsync(() => ResolveWithDefault(defaultCmd, resolve, defaultCancellation, commandCancellation));
            FSharpAsync.Start(fallback, FSharpOption<CancellationToken>.Some(defaultCancellation.Token));
            FSharpAsync.Start(
                DelayAsync(() => ResolveWithCommand(defaultCmd, resolve, defaultCancellation, commandCancellation, command)),
                null);
        }

#endif
        private static int ReconnectDelay(int attempt) => 1000;

        private static FSharpAsync<SignedConnectionMsg> SignConnectionMessage(ConnectionMsg connectionMsg, byte[] privateKey) =>
            DelayAsync(() =>
            {
                string json = Thoth.Json.Net.Encode.Auto.toString<ConnectionMsg>(
                    4,
                    connectionMsg,
                    null,
                    FSharpOption<Thoth.Json.Net.ExtraCoders>.Some(Config.extra),
                    null);
                byte[] hash = DependenciesImplementation.md5.Hash(json);
                return BindAsync(
                    DependenciesImplementation.ed25519.Sign(hash, privateKey),
                    mySignature => ReturnAsync(new SignedConnectionMsg(connectionMsg, Shared.Security.ToURIBase64(mySignature))));
            });

        private static FSharpAsync<CoreMsg> SendConnectionMessage(CoreModel model) =>
            DelayAsync(() =>
                BindAsync(CoreTypes.API.Ticks.Invoke(null), ticks =>
                {
                    var connectionMsg = new ConnectionMsg(
                        new PeerId(
                            model.ddf.PublicStr,
                            Guid.NewGuid(),
                            OptionModule.Map(FSharpFunc<TokenResult, Guid>.FromConverter(l => l.DeviceId), model.ddo)),
                        ticks.ToString(),
                        OptionModule.Map(FSharpFunc<TokenResult, string>.FromConverter(t => t.Token), model.ddo));
                    Console.WriteLine("Nonce: " + connectionMsg.PeerId.Nonce.ToString());
                    FSharpAsync<SignedConnectionMsg> signed = SignConnectionMessage(connectionMsg, model.ddf.Private);
                    return BindAsync(signed, message =>
                        ReturnAsync(CoreMsg.NewBridgeMsg(ClientBridgeMsg.NewSendSignedMessage(message))));
                }));

        private static int RetryDelay(int attempt) => 1000;

        private static FSharpAsync<CoreMsg> CheckApiVersion() =>
            DelayAsync(() =>
                BindAsync(CoreTypes.API.ApiVersion.Invoke(null), serverApiVersion =>
                    ReturnAsync(CoreMsg.NewApiVersionIsCompatible(
                        Shared.ApiVersionModule.isVersionCompatible(ClientApiVersion, serverApiVersion)))));

        private static FSharpAsync<CoreMsg> SendIdAfter(FSharpAsync<Unit> computation) =>
            BindAsync(computation, _ => ReturnAsync(CoreMsg.NewBridgeMsg(ClientBridgeMsg.SendId)));
    }
}
