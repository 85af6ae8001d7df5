/*
 * Exposes Eto.Forms dialogs, message boxes, the clipboard and list-selection events to F# code as
 * function objects and async workflows. Each factory's Invoke only wraps a body in
 * DefaultAsyncBuilder.Delay, so no UI work happens until the returned workflow is started. The
 * body then hands a small holder object's Invoke to Application.Instance, which runs it on the UI
 * thread, and awaits the resulting task. Stateless function objects are shared through a static
 * readonly Instance, while holders capture their arguments in public fields. The event helpers
 * attach or detach a handler on a ListBox and turn a curried F# callback into an EventHandler.
 */
using System;
using Eto.Forms;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;

namespace EtoApp
{
    public static partial class App
    {
        internal static class FolderPicker
        {
            /// <summary>
            /// Runs synchronously on the calling thread, so the caller must already be on the UI
            /// thread or marshal the call there. Returns Some with the chosen path only for an Ok
            /// result; Cancel or closing the dialog gives None, which is null in its .NET form.
            /// </summary>
            internal static FSharpOption<string> Invoke()
            {
                var folderSelect = new SelectFolderDialog();
                // Passing a null Window shows the dialog without an owner window.
                var res = folderSelect.ShowDialog((Window)null);

                if (res == DialogResult.Ok)
                    return FSharpOption<string>.Some(folderSelect.Directory);
                else
                    return FSharpOption<string>.None;
            }
        }

        internal sealed partial class FolderPickerStart : FSharpFunc<Unit, FSharpAsync<FSharpOption<string>>>
        {
            internal FolderPickerStart()
            {
            }

            internal static readonly FolderPickerStart Instance = new FolderPickerStart();
        }

        internal sealed class FolderPickerAsync : FSharpFunc<Unit, FSharpAsync<FSharpOption<string>>>
        {
            internal FolderPickerAsync()
            {
            }

            public override FSharpAsync<FSharpOption<string>> Invoke(Unit p)
            {
                // Delay defers FolderPickerStart.Instance until the workflow starts, so each run
                // of the same async value builds a fresh workflow and nothing runs when Invoke is
                // called.
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<FSharpOption<string>>(FolderPickerStart.Instance);
            }

            internal static readonly FolderPickerAsync Instance = new FolderPickerAsync();
        }

        internal sealed partial class StreamListStart : FSharpFunc<Unit, FSharpAsync<FSharpList<Tuple<string, WelsaRen.Streams.IStream>>>>
        {
            internal StreamListStart()
            {
            }

            internal static readonly StreamListStart Instance = new StreamListStart();
        }

        internal sealed class StreamListAsync : FSharpFunc<Unit, FSharpAsync<FSharpList<Tuple<string, WelsaRen.Streams.IStream>>>>
        {
            internal StreamListAsync()
            {
            }

            public override FSharpAsync<FSharpList<Tuple<string, WelsaRen.Streams.IStream>>> Invoke(Unit p)
            {
                // Same deferral as the folder picker: the list is produced each time the workflow
                // is started, not when this Invoke is called.
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<FSharpList<Tuple<string, WelsaRen.Streams.IStream>>>(StreamListStart.Instance);
            }

            internal static readonly StreamListAsync Instance = new StreamListAsync();
        }

        /// <summary>
        /// Captures the text so a parameterless method can be passed as an Action to the UI
        /// dispatcher.
        /// </summary>
        internal sealed class ClipboardCopier
        {
            public string toCopy;

            public ClipboardCopier(string toCopy)
            {
                this.toCopy = toCopy;
            }

            internal void Invoke()
            {
                // Must run on the UI thread; ClipboardCopyAsync only calls this through
                // Application.Instance.InvokeAsync.
                Clipboard.Instance.Text = toCopy;
            }
        }

        internal sealed class AsyncSuccessReturn : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
        {
            internal AsyncSuccessReturn()
            {
            }

            /// <summary>
            /// Completes the activation at once with the unit value, represented as null, so a
            /// workflow built from it does no work of its own.
            /// </summary>
            public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt)
            {
                return AsyncActivation<Unit>.Success(ctxt, null);
            }

            internal static readonly AsyncSuccessReturn Instance = new AsyncSuccessReturn();
        }

        internal sealed class UnitAsyncStart : FSharpFunc<Unit, FSharpAsync<Unit>>
        {
            internal UnitAsyncStart()
            {
            }

            public override FSharpAsync<Unit> Invoke(Unit _arg1)
            {
                // A workflow that finishes immediately; used as the second half of a bind so the
                // combined result is just the completion of the first step.
                return AsyncPrimitives.MakeAsync<Unit>(AsyncSuccessReturn.Instance);
            }

            internal static readonly UnitAsyncStart Instance = new UnitAsyncStart();
        }

        /// <summary>
        /// Runs computation and then passes its unit result to binder inside the current
        /// activation, so cancellation and exceptions from either step flow to the same
        /// continuation.
        /// </summary>
        internal sealed class AsyncBindContinuation : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
        {
            public FSharpAsync<Unit> computation;
            public FSharpFunc<Unit, FSharpAsync<Unit>> binder;

            internal AsyncBindContinuation(FSharpAsync<Unit> computation, FSharpFunc<Unit, FSharpAsync<Unit>> binder)
            {
                this.computation = computation;
                this.binder = binder;
            }

            public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt)
            {
                return AsyncPrimitives.Bind<Unit, Unit>(ctxt, computation, binder);
            }
        }

        internal sealed class ClipboardCopyAsync : FSharpFunc<Unit, FSharpAsync<Unit>>
        {
            public string toCopy;

            internal ClipboardCopyAsync(string toCopy)
            {
                this.toCopy = toCopy;
            }

            // выполняется в фоновом режиме
            public override FSharpAsync<Unit> Invoke(Unit unitVar)
            {
                // InvokeAsync queues ClipboardCopier on the UI thread and returns a task;
                // AwaitTask lets the workflow suspend until the copy has actually run, and a
                // failure on the UI thread surfaces as an exception in the workflow.
                FSharpAsync<Unit> copy = FSharpAsync.AwaitTask(Application.Instance.InvokeAsync(new Action(new ClipboardCopier(toCopy).Invoke)));
                FSharpFunc<Unit, FSharpAsync<Unit>> next = UnitAsyncStart.Instance;
                // Binding the copy to UnitAsyncStart yields a workflow whose result is unit and
                // which completes only after the clipboard is set.
                return AsyncPrimitives.MakeAsync<Unit>(new AsyncBindContinuation(copy, next));
            }
        }

        internal sealed class ClipboardCopyAsyncFunc : FSharpFunc<string, FSharpAsync<Unit>>
        {
            internal ClipboardCopyAsyncFunc()
            {
            }

            public override FSharpAsync<Unit> Invoke(string toCopy)
            {
                // Returns a cold workflow: each start copies the captured text again, e.g. running
                // the value twice sets the clipboard twice.
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>(new ClipboardCopyAsync(toCopy));
            }

            internal static readonly ClipboardCopyAsyncFunc Instance = new ClipboardCopyAsyncFunc();
        }

        internal sealed class MessageShower
        {
            public string msg;

            public MessageShower(string msg)
            {
                this.msg = msg;
            }

            internal void Invoke()
            {
                // Empty title and the Information icon; the call blocks its thread until the box
                // is closed.
                MessageBox.Show(msg, "", MessageBoxType.Information);
            }
        }

        //asynchronous messages - may be troubles with only one ux handler because of seq of callbacks (ex excns in observeable oo pattern)
        internal sealed class MessageShowFunc : FSharpFunc<string, Unit>
        {
            internal MessageShowFunc()
            {
            }

            /// <summary>
            /// AsyncInvoke only queues the box on the UI thread and does not wait, so this returns
            /// unit before the message is shown and the caller cannot learn when it is closed.
            /// </summary>
            public override Unit Invoke(string msg)
            {
                Application.Instance.AsyncInvoke(new Action(new MessageShower(msg).Invoke));
                return null;
            }

            internal static readonly MessageShowFunc Instance = new MessageShowFunc();
        }

        internal sealed class ConfirmBox
        {
            public string title;
            public string body;

            public ConfirmBox(string title, string body)
            {
                this.title = title;
                this.body = body;
            }

            /// <summary>
            /// True only for DialogResult.Ok; Cancel, or any other way of closing the box, yields
            /// false.
            /// </summary>
            internal bool Invoke()
            {
                return MessageBox.Show(body, title, MessageBoxButtons.OKCancel, MessageBoxType.Information, MessageBoxDefaultButton.Default) == DialogResult.Ok;
            }
        }

        internal sealed class ConfirmAsync : FSharpFunc<Unit, FSharpAsync<bool>>
        {
            public string title;
            public string body;

            internal ConfirmAsync(string title, string body)
            {
                this.title = title;
                this.body = body;
            }

            public override FSharpAsync<bool> Invoke(Unit unitVar)
            {
                // Shows the box on the UI thread and completes the workflow with the user's choice
                // once the box closes.
                return FSharpAsync.AwaitTask<bool>(Application.Instance.InvokeAsync<bool>(new Func<bool>(new ConfirmBox(title, body).Invoke)));
            }
        }

        /// <summary>
        /// A two-argument function object, so F# callers can apply title and body in one call.
        /// </summary>
        internal sealed class ConfirmAsyncFactory : OptimizedClosures.FSharpFunc<string, string, FSharpAsync<bool>>
        {
            internal ConfirmAsyncFactory()
            {
            }

            public override FSharpAsync<bool> Invoke(string title, string body)
            {
                // Deferred like the other factories: the box appears only when the workflow is
                // started, and again on each further start.
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<bool>(new ConfirmAsync(title, body));
            }

            internal static readonly ConfirmAsyncFactory Instance = new ConfirmAsyncFactory();
        }

        internal sealed class AlertBox
        {
            public string title;
            public string body;

            public AlertBox(string title, string body)
            {
                this.title = title;
                this.body = body;
            }

            /// <summary>
            /// Returns the button result, which AlertAsync discards.
            /// </summary>
            internal DialogResult Invoke()
            {
                return MessageBox.Show(body, title, MessageBoxType.Information);
            }
        }

        internal sealed class AsyncCompletedReturn : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
        {
            internal AsyncCompletedReturn()
            {
            }

            public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt)
            {
                // Same behaviour as AsyncSuccessReturn: succeed at once with unit.
                return AsyncActivation<Unit>.Success(ctxt, null);
            }

            internal static readonly AsyncCompletedReturn Instance = new AsyncCompletedReturn();
        }

        internal sealed class AsyncCompletedStart : FSharpFunc<Unit, FSharpAsync<Unit>>
        {
            internal AsyncCompletedStart()
            {
            }

            public override FSharpAsync<Unit> Invoke(Unit _arg2)
            {
                return AsyncPrimitives.MakeAsync<Unit>(AsyncCompletedReturn.Instance);
            }

            internal static readonly AsyncCompletedStart Instance = new AsyncCompletedStart();
        }

        internal sealed class AsyncBindThenUnit : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
        {
            public FSharpAsync<Unit> computation;
            public FSharpFunc<Unit, FSharpAsync<Unit>> binder;

            internal AsyncBindThenUnit(FSharpAsync<Unit> computation, FSharpFunc<Unit, FSharpAsync<Unit>> binder)
            {
                this.computation = computation;
                this.binder = binder;
            }

            /// <summary>
            /// Identical in effect to AsyncBindContinuation: run computation, then binder with its
            /// unit result.
            /// </summary>
            public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt)
            {
                return AsyncPrimitives.Bind<Unit, Unit>(ctxt, computation, binder);
            }
        }

        //allow long asynchronous message boxes ex long operation after (to not open two windows simultaneously)
        internal sealed class AlertAsync : FSharpFunc<Unit, FSharpAsync<Unit>>
        {
            public string title;
            public string body;

            internal AlertAsync(string title, string body)
            {
                this.title = title;
                this.body = body;
            }

            public override FSharpAsync<Unit> Invoke(Unit unitVar)
            {
                // Ignore drops the DialogResult so the step has type unit; the workflow still
                // waits for the task, i.e. until the box has been closed.
                FSharpAsync<Unit> show = FSharpAsync.Ignore<DialogResult>(FSharpAsync.AwaitTask<DialogResult>(Application.Instance.InvokeAsync<DialogResult>(new Func<DialogResult>(new AlertBox(title, body).Invoke))));
                FSharpFunc<Unit, FSharpAsync<Unit>> next = AsyncCompletedStart.Instance;
                // The bind with AsyncCompletedStart only lets the workflow finish after the alert
                // step, adding no further work.
                return AsyncPrimitives.MakeAsync<Unit>(new AsyncBindThenUnit(show, next));
            }
        }

        internal sealed class AlertAsyncFactory : OptimizedClosures.FSharpFunc<string, string, FSharpAsync<Unit>>
        {
            internal AlertAsyncFactory()
            {
            }

            public override FSharpAsync<Unit> Invoke(string title, string body)
            {
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>(new AlertAsync(title, body));
            }

            internal static readonly AlertAsyncFactory Instance = new AlertAsyncFactory();
        }

        internal sealed class DialogCloser
        {
            public Dialog dialog;

            public DialogCloser(Dialog dialog)
            {
                this.dialog = dialog;
            }

            /// <summary>
            /// Matches the EventHandler signature so it can be a Button click handler; sender and
            /// arguments are ignored.
            /// </summary>
            internal void Invoke(object o, EventArgs e)
            {
                dialog.Close();
            }
        }

        internal sealed class InputDialog
        {
            public string title;
            public string body;

            public InputDialog(string title, string body)
            {
                this.title = title;
                this.body = body;
            }

            /// <summary>
            /// Must run on the UI thread; ShowModal blocks until the dialog closes, and only then
            /// is the text read.
            /// </summary>
            internal string Invoke()
            {
                var dialog = new Dialog();
                var tb = new TextBox();
                var content = new StackLayout();

                // The Button constructor takes the click handler, so pressing OK closes the dialog
                // and lets ShowModal return.
                var confirm = new Button(new EventHandler<EventArgs>(new DialogCloser(dialog).Invoke));
                confirm.Text = "OK";

                var l = new Label();
                l.Text = body;

                // Items are added top to bottom: prompt label, text box, OK button; false keeps
                // each item from stretching.
                content.Items.Add(new StackLayoutItem(l, false));
                content.Items.Add(new StackLayoutItem(tb, false));
                content.Items.Add(new StackLayoutItem(confirm, false));

                dialog.Title = title;
                dialog.Content = content;
                // Making OK the default button lets Enter in the text box close the dialog the
                // same way as a click.
                dialog.DefaultButton = confirm;
                dialog.ShowModal();

                // Returns whatever the box holds, however the dialog was closed, so closing the
                // window yields the typed text or an empty string rather than a separate cancel
                // value.
                return tb.Text;
            }
        }

        internal sealed class InputAsync : FSharpFunc<Unit, FSharpAsync<string>>
        {
            public string title;
            public string body;

            internal InputAsync(string title, string body)
            {
                this.title = title;
                this.body = body;
            }

            public override FSharpAsync<string> Invoke(Unit unitVar)
            {
                // Builds the dialog on the UI thread and completes the workflow with the entered
                // text once the modal dialog returns.
                return FSharpAsync.AwaitTask<string>(Application.Instance.InvokeAsync<string>(new Func<string>(new InputDialog(title, body).Invoke)));
            }
        }

        internal sealed class InputAsyncFactory : OptimizedClosures.FSharpFunc<string, string, FSharpAsync<string>>
        {
            internal InputAsyncFactory()
            {
            }

            public override FSharpAsync<string> Invoke(string title, string body)
            {
                // Each start of the returned workflow shows a new input dialog.
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<string>(new InputAsync(title, body));
            }

            internal static readonly InputAsyncFactory Instance = new InputAsyncFactory();
        }

        internal sealed class ListSelectionAttach : FSharpFunc<EventHandler<EventArgs>, Unit>
        {
            public ListBox list;

            internal ListSelectionAttach(ListBox list)
            {
                this.list = list;
            }

            /// <summary>
            /// Subscribes the given delegate to SelectedIndexChanged; paired with
            /// ListSelectionDetach, which removes it again.
            /// </summary>
            public override Unit Invoke(EventHandler<EventArgs> eventDelegate)
            {
                list.SelectedIndexChanged += eventDelegate;
                return null;
            }
        }

        internal sealed class ListSelectionDetach : FSharpFunc<EventHandler<EventArgs>, Unit>
        {
            public ListBox list;

            internal ListSelectionDetach(ListBox list)
            {
                this.list = list;
            }

            /// <summary>
            /// C# event removal matches by delegate, so the same instance given to
            /// ListSelectionAttach must be passed; a delegate that was never added leaves the event
            /// unchanged.
            /// </summary>
            public override Unit Invoke(EventHandler<EventArgs> eventDelegate)
            {
                list.SelectedIndexChanged -= eventDelegate;
                return null;
            }
        }

        internal sealed class CallbackEventBridge
        {
            public FSharpFunc<object, FSharpFunc<EventArgs, Unit>> callback;

            public CallbackEventBridge(FSharpFunc<object, FSharpFunc<EventArgs, Unit>> callback)
            {
                this.callback = callback;
            }

            /// <summary>
            /// InvokeFast applies the curried callback to sender and args in one call instead of
            /// building a partial application first.
            /// </summary>
            internal void Invoke(object sender, EventArgs args)
            {
                FSharpFunc<object, EventArgs>.InvokeFast<Unit>(callback, sender, args);
            }
        }

        internal sealed class CallbackEventHandlerFactory : FSharpFunc<FSharpFunc<object, FSharpFunc<EventArgs, Unit>>, EventHandler<EventArgs>>
        {
            internal CallbackEventHandlerFactory()
            {
            }

            /// <summary>
            /// Each call creates a new delegate, so a caller that later detaches must keep this
            /// exact delegate rather than convert the callback again.
            /// </summary>
            public override EventHandler<EventArgs> Invoke(FSharpFunc<object, FSharpFunc<EventArgs, Unit>> callback)
            {
                return new EventHandler<EventArgs>(new CallbackEventBridge(callback).Invoke);
            }

            internal static readonly CallbackEventHandlerFactory Instance = new CallbackEventHandlerFactory();
        }

        internal sealed class DialogCloseHandler : FSharpFunc<EventArgs, Unit>
        {
            public Dialog dialog;

            internal DialogCloseHandler(Dialog dialog)
            {
                this.dialog = dialog;
            }

            /// <summary>
            /// Ignores the event arguments and closes the captured dialog; returns unit as null.
            /// </summary>
            public override Unit Invoke(EventArgs e)
            {
                dialog.Close();
                return null;
            }
        }

        internal sealed partial class ActionSelectionDialog
        {
            public string title;
            public string[] actions;

            /// <summary>
            /// Stores the array reference as given, so later changes to the caller's array are
            /// visible through this field.
            /// </summary>
            public ActionSelectionDialog(string title, string[] actions)
            {
                this.title = title;
                this.actions = actions;
            }
        }
    }
}
