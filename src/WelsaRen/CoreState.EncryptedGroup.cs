using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using static WelsaRen.CoreTypes;
using System.Runtime.InteropServices;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;

namespace WelsaRen {
  public static partial class CoreState {

    private static readonly FSharpFunc<CoreModel, Tuple<CoreModel, FSharpList<FSharpFunc<FSharpFunc<CoreMsg, Unit>, Unit>>>> KeepModelUpdate =
        FuncConvert.FromFunc<CoreModel, Tuple<CoreModel, FSharpList<FSharpFunc<FSharpFunc<CoreMsg, Unit>, Unit>>>>(
            model => new Tuple<CoreModel, FSharpList<FSharpFunc<FSharpFunc<CoreMsg, Unit>, Unit>>>(model, FSharpList<FSharpFunc<FSharpFunc<CoreMsg, Unit>, Unit>>.Empty));

    /// <summary>
    /// Shows a join notification only for groups not in KnownGroups, but always passes the group on
    /// to HandleEncryptedGroup, known or not.
    /// </summary>
    public static FSharpFunc<FSharpFunc<CoreMsg, Unit>, Unit> ReceivedEncryptedGroup(CoreModel model, string encryptedGroup) {
      return FuncConvert.FromAction<FSharpFunc<CoreMsg, Unit>>(dispatch => {
        var work = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(FuncConvert.FromFunc<Unit, FSharpAsync<Unit>>(unitVar => {
          if (!model.ddn.Contains(encryptedGroup)) {
            // Emit notification saying we need to join this group. 
            var notification = new Notification(
                Guid.NewGuid(),
                NotificationType.NewLocalGroupReceived(encryptedGroup),
                NotificationStatus.Complete,
                $"Join local group: {encryptedGroup}",
                "A device on your local network wants you to join their group",
                Array.Empty<string>(),
                null,
                null,
                100.0);
            model.ddl.ShowNotification.Invoke(notification);
          }
          return new DispatchAddGroup(encryptedGroup, dispatch).Invoke(null);
        }));
        // Started fire-and-forget, so the returned command returns without waiting for the
        // notification or the group handling.
        FSharpAsync.Start(work, null);
      });
    }

    public static FSharpAsync<CoreMsg> GetCommand() {
      return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(FuncConvert.FromFunc<Unit, FSharpAsync<CoreMsg>>(unitVar => {
        // The update returns the model unchanged with no further commands, as defined by
        // KeepModel.
        var asyncUpdate = CoreMsg.NewAsyncUpdate(KeepModelUpdate);
        return ExtraTopLevelOperators.DefaultAsyncBuilder.Return(asyncUpdate);
      }));
    }

#if OTHER_VERSION // another version of this code, kept out of the build (README: files out of the build)
    public static FSharpAsync<CoreMsg> RunCommandDone(CoreMsg defaultCmd, FSharpAsync<CoreMsg> cmd) {
      var builder = ExtraTopLevelOperators.DefaultAsyncBuilder;
      // The command runs on a new thread, so a long synchronous part does not block the caller;
      // any exception is turned into a message by CheckCommandDoneException using defaultCmd.
      return builder.Delay(FuncConvert.FromFunc<Unit, FSharpAsync<CoreMsg>>(unitVar =>
        builder.Bind(FSharpAsync.SwitchToNewThread(), FuncConvert.FromFunc<Unit, FSharpAsync<CoreMsg>>(switched =>
          builder.TryWith(
              builder.Delay(FuncConvert.FromFunc<Unit, FSharpAsync<CoreMsg>>(delayed => cmd)),
              FuncConvert.FromFunc<Exception, FSharpAsync<CoreMsg>>(exn => CheckCommandDoneException(defaultCmd, exn)))))));
    }

    /// <summary>
    /// Waits 10 seconds. If the request has not answered by then, cancels it and invokes success with defaultCmd.
    /// </summary>
    public static FSharpAsync<Unit> PollCommandTimeout(CoreMsg defaultCmd, FSharpFunc<CoreMsg, Unit> success, CancellationTokenSource cancelTimeout, CancellationTokenSource cancelRequest) {
      var builder = ExtraTopLevelOperators.DefaultAsyncBuilder;
      return builder.Delay(FuncConvert.FromFunc<Unit, FSharpAsync<Unit>>(unitVar =>
        builder.Bind(FSharpAsync.Sleep(10000), FuncConvert.FromFunc<Unit, FSharpAsync<Unit>>(slept => {
          // The command finished first and cancelled this source, so the default message must not
          // be delivered a second time.
          if (cancelTimeout.IsCancellationRequested) {
            return builder.Zero();
          }
          else {
            // Cancel the request before delivering the default, so a late result is dropped by
            // OnCommandSuccess.
            cancelRequest.Cancel();
            success.Invoke(defaultCmd);
            return builder.Zero();
          }
        }))));
    }

    public static FSharpAsync<Unit> PollCommand(FSharpAsync<CoreMsg> runner, FSharpFunc<CoreMsg, Unit> success, CancellationTokenSource cancelTimeout, CancellationTokenSource cancelRequest) {
      return ExtraTopLevelOperators.DefaultAsyncBuilder.Bind(
          runner,
          FuncConvert.FromFunc<CoreMsg, FSharpAsync<Unit>>(res => OnCommandSuccess(success, cancelTimeout, cancelRequest, res)));
    }

    /// <summary>
    /// Runs when the command finishes; if the timeout already fired and cancelled the request, the
    /// result is dropped so success is invoked at most once per pair of sources.
    /// </summary>
    private static FSharpAsync<Unit> OnCommandSuccess(FSharpFunc<CoreMsg, Unit> success, CancellationTokenSource cancelTimeout, CancellationTokenSource cancelRequest, CoreMsg res) {
      if (cancelRequest.IsCancellationRequested) {
        return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
      }
      else {
        // Cancelling the timeout first stops PollCommandTimeout from also invoking success with
        // the default message.
        cancelTimeout.Cancel();
        success.Invoke(res);
        return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
      }
    }
#endif
  }
}
