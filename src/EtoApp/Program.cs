/*
 * Closures for an Eto desktop window that works with a companion process through a
 * Cloudtoid.Interprocess publisher and a dictionary of callbacks keyed by Guid. The UI handlers
 * show a modal list of actions on the UI thread and return the choice as an F# async, open URLs in
 * an OpenWithDialog, and supply one shared icon. JsonResponseHandler turns a reply from the
 * companion process, raw JSON or an already typed value, into a call to a success or an error
 * callback. The file checks first ask the local mounted file system and, when the file is not
 * there, send a "VFS" request to the companion process through InvokeRemoteAsync. The remaining
 * classes are small async pieces that return unit or run one async and then pass its result to a
 * binder.
 */
using System;
using System.Collections.Generic;
using Eto.Forms;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Core.CompilerServices;
using Cloudtoid.Interprocess;
using Thoth.Json.Net;
using static WelsaRen.Dependencies;
using static WelsaRen.Streams;
using Shared;
using CallbackDictionary = System.Collections.Generic.Dictionary<System.Guid, System.Tuple<Microsoft.FSharp.Core.FSharpFunc<object, Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Core.FSharpFunc<System.Exception, Microsoft.FSharp.Core.Unit>>>;

namespace EtoApp;

public static partial class App
{
    // Region Handler

    internal sealed partial class ActionSelectionDialog
    {
        /// <summary>
        /// Fills the list in the same order as actions, so a list index is also an index into
        /// actions. ShowModal blocks until the dialog closes, and only then is the selection read.
        /// </summary>
        internal string Invoke()
        {
            var dialog = new Dialog();
            var listBox = new ListBox();
            foreach (var action in actions)
                listBox.Items.Add(action);
            dialog.Title = title;
            dialog.Content = listBox;

            // Builds an F# event from attach and detach handlers bound to this list box, so its
            // selection changes can be observed like any F# event.
            var selectionChanged = RuntimeHelpers.CreateEvent<EventHandler<EventArgs>, EventArgs>(
                new ListSelectionAttach(listBox),
                new ListSelectionDetach(listBox),
                CallbackEventHandlerFactory.Instance);
            // Subscribes a handler that is given the dialog, so that picking an item can end the
            // modal loop and let ShowModal return.
            CommonExtensions.AddToObservable<EventArgs>(selectionChanged, new DialogCloseHandler(dialog));

            dialog.ShowModal();
            // An index below zero means no item was picked, for example when the dialog is closed
            // without a choice, and the caller then gets null.
            if (listBox.SelectedIndex < 0)
                return null;
            return actions[listBox.SelectedIndex];
        }
    }

    /// <summary>
    /// Captures a title and an action list and, when it runs, shows the selection dialog once and
    /// yields the chosen action or null.
    /// </summary>
    internal sealed class AsyncActionSelection : FSharpFunc<Unit, FSharpAsync<string>>
    {
        public string title;
        public string[] actions;

        internal AsyncActionSelection(string title, string[] actions)
        {
            this.title = title;
            this.actions = actions;
        }

        public override FSharpAsync<string> Invoke(Unit unitVar)
        {
            // InvokeAsync runs the dialog on the Eto UI thread whatever thread the async is on.
            // AwaitTask turns the task into an async that completes when the dialog closes and
            // passes on any exception the dialog throws.
            var task = Application.Instance.InvokeAsync<string>(new ActionSelectionDialog(title, actions).Invoke);
            return FSharpAsync.AwaitTask(task);
        }
    }

    internal sealed class AsyncActionSelector : OptimizedClosures.FSharpFunc<string, string[], FSharpAsync<string>>
    {
        internal AsyncActionSelector()
        {
        }

        /// <summary>
        /// Delay means no dialog is queued when this is called. One appears each time the returned
        /// async is started, so starting it twice shows two dialogs.
        /// </summary>
        public override FSharpAsync<string> Invoke(string title, string[] actions)
        {
            return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(new AsyncActionSelection(title, actions));
        }

        /// <summary>
        /// Holds no state, so a single shared instance serves every call.
        /// </summary>
        internal static readonly AsyncActionSelector Instance = new AsyncActionSelector();
    }

    internal sealed class OpenDownloadsPage : FSharpFunc<Unit, Unit>
    {
        internal OpenDownloadsPage()
        {
        }

        public override Unit Invoke(Unit unitVar)
        {
            var dialog = new OpenWithDialog("https://www.product-site.example/downloads/");
            // A null owner shows the dialog without a parent window. The method returns null,
            // which is how F# unit is passed in C#.
            dialog.ShowDialog((Window)null);
            return null;
        }

        internal static readonly OpenDownloadsPage Instance = new OpenDownloadsPage();
    }

    internal sealed class IconProvider : OptimizedClosures.FSharpFunc<string, Shared.Icon, Eto.Drawing.Image>
    {
        internal IconProvider()
        {
        }

        /// <summary>
        /// Ignores the colour and the icon asked for and returns the same App.icon value for every
        /// pair.
        /// </summary>
        public override Eto.Drawing.Image Invoke(string hexColor, Shared.Icon _icon)
        {
            return App.icon.Value;
        }

        internal static readonly IconProvider Instance = new IconProvider();
    }

    internal sealed class OpenUrl : FSharpFunc<string, Unit>
    {
        internal OpenUrl()
        {
        }

        public override Unit Invoke(string url)
        {
            // Same as opening the downloads page, but the address comes from the caller.
            var dialog = new OpenWithDialog(url);
            dialog.ShowDialog((Window)null);
            return null;
        }

        internal static readonly OpenUrl Instance = new OpenUrl();
    }

    // Region Decoder

    internal sealed class JsonResponseHandler<R> : FSharpFunc<object, Unit>
    {
        /// <summary>
        /// Runs with the decoded or cast value and its result is returned from Invoke. For a JSON
        /// null it gets default(R).
        /// </summary>
        public FSharpFunc<R, Unit> successHandler;
        /// <summary>
        /// Gets a new exception only when the JSON fails to decode. Other failures, such as a
        /// failed cast, are thrown to the caller.
        /// </summary>
        public FSharpFunc<Exception, Unit> errorHandler;

        internal JsonResponseHandler(FSharpFunc<R, Unit> successHandler, FSharpFunc<Exception, Unit> errorHandler)
        {
            this.successHandler = successHandler;
            this.errorHandler = errorHandler;
        }

        public override Unit Invoke(object value)
        {
            // A string value is treated as raw JSON from the companion process and decoded into R;
            // any other value is assumed to already be an R and is cast directly. A value of
            // another type makes the cast throw InvalidCastException instead of reaching
            // errorHandler.
            // The JSON null (an unset setting, a unit) is the null value, which a string decoder
            // does not give.
            if (value is "null")
                return successHandler.Invoke(default(R));
            if (value is string json)
            {
                // The decoder is built with WelsaRen.Config.extra so that types needing custom
                // coders decode the same way the companion process encodes them.
                var decoder = Decode.Auto.generateDecoder<R>(
                    null,
                    FSharpOption<ExtraCoders>.Some(WelsaRen.Config.extra));
                // Decode.fromString returns a Result, and the decoder's own message is not kept.
                // The error callback only ever sees the generic "Error parsing" exception.
                var result = Decode.fromString<R>(decoder, json);
                if (result.IsOk)
                    return successHandler.Invoke(result.ResultValue);
                return errorHandler.Invoke(new Exception("Error parsing"));
            }
            return successHandler.Invoke((R)value);
        }
    }

    internal sealed partial class PublishRequest<A, R> : FSharpFunc<Tuple<FSharpFunc<R, Unit>, FSharpFunc<Exception, Unit>, FSharpFunc<OperationCanceledException, Unit>>, Unit>
    {
        /// <summary>
        /// The publisher through which the request for propertyName and funcName is sent to the
        /// companion process.
        /// </summary>
        public IPublisher pClient;
        /// <summary>
        /// Maps each request Guid to its success and error callbacks. The success callback takes
        /// object, which matches JsonResponseHandler's parameter type.
        /// </summary>
        public CallbackDictionary callbackDictionary;
        /// <summary>
        /// The key under which this request's callbacks sit in callbackDictionary. It must be
        /// unique among pending requests so replies reach the right caller.
        /// </summary>
        public Guid callBackId;
        /// <summary>
        /// Names the remote target together with funcName, as in the pair "VFS" and "FileExists"
        /// used by the file checks below.
        /// </summary>
        public string propertyName;
        public string funcName;
        public A arg;

        internal PublishRequest(IPublisher pClient, CallbackDictionary callbackDictionary, Guid callBackId, string propertyName, string funcName, A arg)
        {
            this.pClient = pClient;
            this.callbackDictionary = callbackDictionary;
            this.callBackId = callBackId;
            this.propertyName = propertyName;
            this.funcName = funcName;
            this.arg = arg;
        }
    }

    internal sealed class ZeroAsync : FSharpFunc<Unit, FSharpAsync<Unit>>
    {
        internal ZeroAsync()
        {
        }

        public override FSharpAsync<Unit> Invoke(Unit unitVar)
        {
            // Zero gives an async that does no work and completes with unit.
            return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
        }

        internal static readonly ZeroAsync Instance = new ZeroAsync();
    }

    internal sealed class NoOpFileAsync : OptimizedClosures.FSharpFunc<VFS, string, bool, FSharpAsync<Unit>>
    {
        internal NoOpFileAsync()
        {
        }

        /// <summary>
        /// Ignores the file system, path and flag. Wrapping Zero in Delay gives an async that
        /// completes with unit each time it is started.
        /// </summary>
        public override FSharpAsync<Unit> Invoke(VFS vfs, string path, bool flag)
        {
            return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(ZeroAsync.Instance);
        }

        internal static readonly NoOpFileAsync Instance = new NoOpFileAsync();
    }

    internal sealed class ReturnFileExists : FSharpFunc<AsyncActivation<bool>, AsyncReturn>
    {
        public bool fExists;

        internal ReturnFileExists(bool fExists)
        {
            this.fExists = fExists;
        }

        /// <summary>
        /// Completes the waiting async with the captured bool, turning a value already known into
        /// an async result without any extra work.
        /// </summary>
        public override AsyncReturn Invoke(AsyncActivation<bool> ctxt)
        {
            return AsyncActivation<bool>.Success(ctxt, fExists);
        }
    }

    internal sealed class FileExistsFallback : FSharpFunc<bool, FSharpAsync<bool>>
    {
        public IPublisher pClient;
        public CallbackDictionary callbackDictionary;
        public string path;

        internal FileExistsFallback(IPublisher pClient, CallbackDictionary callbackDictionary, string path)
        {
            this.pClient = pClient;
            this.callbackDictionary = callbackDictionary;
            this.path = path;
        }

        public override FSharpAsync<bool> Invoke(bool fExists)
        {
            // The file is not known locally, so the companion process is asked instead. A new Guid
            // is made for every request so each pending reply has its own slot in
            // callbackDictionary. For example, a path that exists only remotely returns false
            // locally and the remote answer is used.
            if (!fExists)
                return App.InvokeRemoteAsync<string, bool>(pClient, callbackDictionary, Guid.NewGuid(), "VFS", "FileExists", path);
            // The file was found locally, so true is returned at once without sending any message.
            return AsyncPrimitives.MakeAsync(new ReturnFileExists(fExists));
        }
    }

    internal sealed class FileExistsBind : FSharpFunc<AsyncActivation<bool>, AsyncReturn>
    {
        public FSharpAsync<bool> computation;
        public FSharpFunc<bool, FSharpAsync<bool>> binder;

        internal FileExistsBind(FSharpAsync<bool> computation, FSharpFunc<bool, FSharpAsync<bool>> binder)
        {
            this.computation = computation;
            this.binder = binder;
        }

        public override AsyncReturn Invoke(AsyncActivation<bool> ctxt)
        {
            // Runs computation, then passes its bool to binder and continues with the async that
            // binder returns.
            return AsyncPrimitives.Bind<bool, bool>(ctxt, computation, binder);
        }
    }

    internal sealed class LocalFileExistsCheck : FSharpFunc<Unit, FSharpAsync<bool>>
    {
        public IPublisher pClient;
        public CallbackDictionary callbackDictionary;
        public IMountableFileSystem localVFS;
        public string path;

        internal LocalFileExistsCheck(IPublisher pClient, CallbackDictionary callbackDictionary, IMountableFileSystem localVFS, string path)
        {
            this.pClient = pClient;
            this.callbackDictionary = callbackDictionary;
            this.localVFS = localVFS;
            this.path = path;
        }

        public override FSharpAsync<bool> Invoke(Unit unitVar)
        {
            // FileExists returns an async bool here. It is only run when the async built below is
            // started, through the bind.
            var fExists = ((IFileSystem)localVFS).FileExists(path);
            var fallback = new FileExistsFallback(pClient, callbackDictionary, path);
            return AsyncPrimitives.MakeAsync(new FileExistsBind(fExists, fallback));
        }
    }

    internal sealed class FileMetadataFallback : FSharpFunc<bool, FSharpAsync<FileMetaData>>
    {
        public IPublisher pClient;
        public CallbackDictionary callbackDictionary;
        public IMountableFileSystem localVFS;
        public string path;

        internal FileMetadataFallback(IPublisher pClient, CallbackDictionary callbackDictionary, IMountableFileSystem localVFS, string path)
        {
            this.pClient = pClient;
            this.callbackDictionary = callbackDictionary;
            this.localVFS = localVFS;
            this.path = path;
        }

        public override FSharpAsync<FileMetaData> Invoke(bool fExists)
        {
            // The file is missing locally, so the metadata comes from the companion process's
            // GetFileMetadata under a new Guid.
            if (!fExists)
                return App.InvokeRemoteAsync<string, FileMetaData>(pClient, callbackDictionary, Guid.NewGuid(), "VFS", "GetFileMetadata", path);
            // The file exists locally, so its metadata is read from the local file system and no
            // message is sent.
            return ((IFileSystem)localVFS).GetFileMetadata(path);
        }
    }

    internal sealed class FileMetadataBind : FSharpFunc<AsyncActivation<FileMetaData>, AsyncReturn>
    {
        public FSharpAsync<bool> computation;
        public FSharpFunc<bool, FSharpAsync<FileMetaData>> binder;

        internal FileMetadataBind(FSharpAsync<bool> computation, FSharpFunc<bool, FSharpAsync<FileMetaData>> binder)
        {
            this.computation = computation;
            this.binder = binder;
        }

        public override AsyncReturn Invoke(AsyncActivation<FileMetaData> ctxt)
        {
            return AsyncPrimitives.Bind<FileMetaData, bool>(ctxt, computation, binder);
        }
    }

    // We return a file with metadata in order to reduce the need of message send action
    internal sealed class FileMetadataCheck : FSharpFunc<Unit, FSharpAsync<FileMetaData>>
    {
        public IPublisher pClient;
        public CallbackDictionary callbackDictionary;
        public IMountableFileSystem localVFS;
        public string path;

        internal FileMetadataCheck(IPublisher pClient, CallbackDictionary callbackDictionary, IMountableFileSystem localVFS, string path)
        {
            this.pClient = pClient;
            this.callbackDictionary = callbackDictionary;
            this.localVFS = localVFS;
            this.path = path;
        }

        public override FSharpAsync<FileMetaData> Invoke(Unit unitVar)
        {
            // Existence is checked first, so local metadata is only read for files the local file
            // system reports as present.
            var fExists = ((IFileSystem)localVFS).FileExists(path);
            var fallback = new FileMetadataFallback(pClient, callbackDictionary, localVFS, path);
            return AsyncPrimitives.MakeAsync(new FileMetadataBind(fExists, fallback));
        }
    }

    internal sealed class UnitSuccess : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
    {
        internal UnitSuccess()
        {
        }

        public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt)
        {
            // Completes the async with null, which stands for unit.
            return AsyncActivation<Unit>.Success(ctxt, null);
        }

        internal static readonly UnitSuccess Instance = new UnitSuccess();
    }

    internal sealed class ReturnUnitAsync : FSharpFunc<Unit, FSharpAsync<Unit>>
    {
        internal ReturnUnitAsync()
        {
        }

        public override FSharpAsync<Unit> Invoke(Unit unitVar)
        {
            // Gives an async that completes with unit as soon as it is started.
            return AsyncPrimitives.MakeAsync(UnitSuccess.Instance);
        }

        internal static readonly ReturnUnitAsync Instance = new ReturnUnitAsync();
    }

    internal sealed class UnitAsyncBind : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
    {
        public FSharpAsync<Unit> computation;
        public FSharpFunc<Unit, FSharpAsync<Unit>> binder;

        internal UnitAsyncBind(FSharpAsync<Unit> computation, FSharpFunc<Unit, FSharpAsync<Unit>> binder)
        {
            this.computation = computation;
            this.binder = binder;
        }

        public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt)
        {
            // Runs computation, then continues with the async that binder returns, all in unit.
            return AsyncPrimitives.Bind<Unit, Unit>(ctxt, computation, binder);
        }
    }

    internal sealed class UnitSuccessActivation : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
    {
        internal UnitSuccessActivation()
        {
        }

        public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt)
        {
            // Behaves the same as UnitSuccess, completing the async with null as unit.
            return AsyncActivation<Unit>.Success(ctxt, null);
        }

        internal static readonly UnitSuccessActivation Instance = new UnitSuccessActivation();
    }

    internal sealed class UnitAsyncReturn : FSharpFunc<Unit, FSharpAsync<Unit>>
    {
        internal UnitAsyncReturn()
        {
        }

        public override FSharpAsync<Unit> Invoke(Unit unitVar)
        {
            // Gives an async that completes with unit at once, like ReturnUnitAsync.
            return AsyncPrimitives.MakeAsync(UnitSuccessActivation.Instance);
        }

        internal static readonly UnitAsyncReturn Instance = new UnitAsyncReturn();
    }

    internal sealed class UnitAsyncChain : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
    {
        public FSharpAsync<Unit> computation;
        public FSharpFunc<Unit, FSharpAsync<Unit>> binder;

        internal UnitAsyncChain(FSharpAsync<Unit> computation, FSharpFunc<Unit, FSharpAsync<Unit>> binder)
        {
            this.computation = computation;
            this.binder = binder;
        }

        public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt)
        {
            // Same sequencing as UnitAsyncBind: run computation, then the async from binder.
            return AsyncPrimitives.Bind<Unit, Unit>(ctxt, computation, binder);
        }
    }

    internal sealed partial class StreamAsyncFunction : FSharpFunc<IStream, FSharpAsync<Unit>>
    {
        /// <summary>
        /// The stream captured when the function is created. The function itself receives a second
        /// IStream as its argument.
        /// </summary>
        public IStream streamFrom;

        internal StreamAsyncFunction(IStream streamFrom)
        {
            this.streamFrom = streamFrom;
        }
    }
}
