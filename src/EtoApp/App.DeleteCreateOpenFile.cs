/*
 * Routes file operations between a local mounted file system and a remote peer. Each workflow asks
 * the local IMountableFileSystem whether a path exists (for creation, the parent directory). A
 * continuation then either runs the operation locally or sends a named "VFS" request through
 * InvokeRemoteAsync, using the shared publisher and callback dictionary. The workflow builds the
 * existence-check async, pairs it with its continuation in a bind class and wraps that with
 * MakeAsync, so the bind and the branch choice happen only when the returned async runs. A
 * directory-existence continuation follows the same local-then-remote order and logs each answer
 * to the console.
 */
using System;
using System.IO;
using Cloudtoid.Interprocess;
using static WelsaRen.Dependencies;
using static WelsaRen.Streams;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using CallbackDictionary = System.Collections.Generic.Dictionary<System.Guid, System.Tuple<Microsoft.FSharp.Core.FSharpFunc<object, Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Core.FSharpFunc<System.Exception, Microsoft.FSharp.Core.Unit>>>;

namespace EtoApp
{
    public static partial class App
    {
        internal sealed partial class MoveFileWorkflow : FSharpFunc<Unit, FSharpAsync<Unit>>
        {
            public override FSharpAsync<Unit> Invoke(Unit unitVar)
            {
                // Only the source path is checked here; the resulting bool goes to
                // CheckMoveTargetExists, which is handed both paths.
                FSharpAsync<bool> sourceExists = localVFS.FileExists(pathFrom);
                FSharpFunc<bool, FSharpAsync<Unit>> continuation = new CheckMoveTargetExists(pClient, callbackDictionary, localVFS, this.@this, pathFrom, pathTo);
                // MoveFileBind follows the same shape as the bind classes below: it runs
                // sourceExists, then passes its result to the continuation.
                return AsyncPrimitives.MakeAsync<Unit>(new MoveFileBind(sourceExists, continuation));
            }
        }

        /// <summary>
        /// Receives the result of the local FileExists check and picks where the delete happens.
        /// </summary>
        internal sealed class DeleteFileContinuation : FSharpFunc<bool, FSharpAsync<Unit>>
        {
            public IPublisher pClient;
            public CallbackDictionary callbackDictionary;
            public IMountableFileSystem localVFS;
            public string path;

            internal DeleteFileContinuation(IPublisher pClient, CallbackDictionary callbackDictionary, IMountableFileSystem localVFS, string path)
            {
                this.pClient = pClient;
                this.callbackDictionary = callbackDictionary;
                this.localVFS = localVFS;
                this.path = path;
            }

            /// <summary>
            /// For example, if FileExists("/a/b.txt") yields false, the delete is sent to the
            /// remote side as VFS.DeleteFile with "/a/b.txt" as the only argument.
            /// </summary>
            public override FSharpAsync<Unit> Invoke(bool fExists)
            {
                if (fExists)
                {
                    return localVFS.DeleteFile(path);
                }
                // A fresh Guid is made for every remote call, so no two requests share a key in
                // callbackDictionary, whose entries pair a success callback with a failure
                // callback.
                return InvokeRemoteAsync<string, Unit>(pClient, callbackDictionary, Guid.NewGuid(),
                    "VFS",
                    "DeleteFile",
                    path);
            }
        }

        /// <summary>
        /// Glues the FileExists async to DeleteFileContinuation: Bind starts computation in the
        /// caller's activation context and, once it yields a bool, runs binder with it and
        /// continues with the async that binder returns.
        /// </summary>
        internal sealed class FileExistsBind2 : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
        {
            public FSharpAsync<bool> computation;
            public FSharpFunc<bool, FSharpAsync<Unit>> binder;

            internal FileExistsBind2(FSharpAsync<bool> computation, FSharpFunc<bool, FSharpAsync<Unit>> binder)
            {
                this.computation = computation;
                this.binder = binder;
            }

            public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt)
            {
                return AsyncPrimitives.Bind<Unit, bool>(ctxt, computation, binder);
            }
        }

        /// <summary>
        /// Entry point for deleting a file; invoking it with unit yields an async that deletes
        /// either locally or remotely.
        /// </summary>
        internal sealed class DeleteFileWorkflow : FSharpFunc<Unit, FSharpAsync<Unit>>
        {
            public IPublisher pClient;
            public CallbackDictionary callbackDictionary;
            public IMountableFileSystem localVFS;
            public string path;

            internal DeleteFileWorkflow(IPublisher pClient, CallbackDictionary callbackDictionary, IMountableFileSystem localVFS, string path)
            {
                this.pClient = pClient;
                this.callbackDictionary = callbackDictionary;
                this.localVFS = localVFS;
                this.path = path;
            }

            public override FSharpAsync<Unit> Invoke(Unit unitVar)
            {
                // The FileExists async value is obtained at once, but it is only awaited when the
                // bind inside the returned async runs.
                FSharpAsync<bool> fileExists = localVFS.FileExists(path);
                FSharpFunc<bool, FSharpAsync<Unit>> continuation = new DeleteFileContinuation(pClient, callbackDictionary, localVFS, path);
                return AsyncPrimitives.MakeAsync<Unit>(new FileExistsBind2(fileExists, continuation));
            }
        }

        /// <summary>
        /// Despite the parameter name, the bool reaching this continuation is the result of the
        /// parent-directory check made by CreateFileWorkflow, not a file check.
        /// </summary>
        internal sealed class CreateFileContinuation : FSharpFunc<bool, FSharpAsync<Unit>>
        {
            public IPublisher pClient;
            public CallbackDictionary callbackDictionary;
            public IMountableFileSystem localVFS;
            public string path;

            internal CreateFileContinuation(IPublisher pClient, CallbackDictionary callbackDictionary, IMountableFileSystem localVFS, string path)
            {
                this.pClient = pClient;
                this.callbackDictionary = callbackDictionary;
                this.localVFS = localVFS;
                this.path = path;
            }

            public override FSharpAsync<Unit> Invoke(bool fExists)
            {
                // A true result means the parent directory is present locally, so the file is
                // created on the local mount. Any other result sends the create to the remote
                // side.
                if (fExists)
                {
                    return localVFS.CreateFile(path);
                }
                return InvokeRemoteAsync<string, Unit>(pClient, callbackDictionary, Guid.NewGuid(),
                    "VFS",
                    "CreateFile",
                    path);
            }
        }

        /// <summary>
        /// Same pattern as FileExistsBind2: awaits the directory check, then hands the bool to
        /// CreateFileContinuation.
        /// </summary>
        internal sealed class CreateFileBind : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
        {
            public FSharpAsync<bool> computation;
            public FSharpFunc<bool, FSharpAsync<Unit>> binder;

            internal CreateFileBind(FSharpAsync<bool> computation, FSharpFunc<bool, FSharpAsync<Unit>> binder)
            {
                this.computation = computation;
                this.binder = binder;
            }

            public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt)
            {
                return AsyncPrimitives.Bind<Unit, bool>(ctxt, computation, binder);
            }
        }

        internal sealed class CreateFileWorkflow : FSharpFunc<Unit, FSharpAsync<Unit>>
        {
            public IPublisher pClient;
            public CallbackDictionary callbackDictionary;
            public IMountableFileSystem localVFS;
            public string path;

            internal CreateFileWorkflow(IPublisher pClient, CallbackDictionary callbackDictionary, IMountableFileSystem localVFS, string path)
            {
                this.pClient = pClient;
                this.callbackDictionary = callbackDictionary;
                this.localVFS = localVFS;
                this.path = path;
            }

            public override FSharpAsync<Unit> Invoke(Unit unitVar)
            {
                // The parent directory, not the file itself, decides the branch, because the file
                // is normally absent before it is created.
                FSharpAsync<bool> parentExists = localVFS.DirectoryExists(WelsaRen.Config.getParent(path));
                FSharpFunc<bool, FSharpAsync<Unit>> continuation = new CreateFileContinuation(pClient, callbackDictionary, localVFS, path);
                return AsyncPrimitives.MakeAsync<Unit>(new CreateFileBind(parentExists, continuation));
            }
        }

        /// <summary>
        /// Unlike the delete and create continuations, this one produces a stream: either the local
        /// mount's IStream or one returned by the remote OpenFile call.
        /// </summary>
        internal sealed class OpenFileContinuation : FSharpFunc<bool, FSharpAsync<IStream>>
        {
            public IPublisher pClient;
            public CallbackDictionary callbackDictionary;
            public IMountableFileSystem localVFS;
            public string path;

            internal OpenFileContinuation(IPublisher pClient, CallbackDictionary callbackDictionary, IMountableFileSystem localVFS, string path)
            {
                this.pClient = pClient;
                this.callbackDictionary = callbackDictionary;
                this.localVFS = localVFS;
                this.path = path;
            }

            public override FSharpAsync<IStream> Invoke(bool fExists)
            {
                if (fExists)
                {
                    return localVFS.OpenFile(path);
                }
                // The remote result is typed as IStream, so whatever the remote call delivers
                // through the callback dictionary is expected to be usable as a stream.
                return InvokeRemoteAsync<string, IStream>(pClient, callbackDictionary, Guid.NewGuid(),
                    "VFS",
                    "OpenFile",
                    path);
            }
        }

        /// <summary>
        /// Typed on IStream rather than Unit, so the stream from the continuation becomes the
        /// result of the whole open workflow.
        /// </summary>
        internal sealed class OpenFileBind : FSharpFunc<AsyncActivation<IStream>, AsyncReturn>
        {
            public FSharpAsync<bool> computation;
            public FSharpFunc<bool, FSharpAsync<IStream>> binder;

            internal OpenFileBind(FSharpAsync<bool> computation, FSharpFunc<bool, FSharpAsync<IStream>> binder)
            {
                this.computation = computation;
                this.binder = binder;
            }

            public override AsyncReturn Invoke(AsyncActivation<IStream> ctxt)
            {
                return AsyncPrimitives.Bind<IStream, bool>(ctxt, computation, binder);
            }
        }

        /// <summary>
        /// Opens a file, preferring the local mount when FileExists reports the path there.
        /// </summary>
        internal sealed class OpenFileWorkflow : FSharpFunc<Unit, FSharpAsync<IStream>>
        {
            public IPublisher pClient;
            public CallbackDictionary callbackDictionary;
            public IMountableFileSystem localVFS;
            public string path;

            internal OpenFileWorkflow(IPublisher pClient, CallbackDictionary callbackDictionary, IMountableFileSystem localVFS, string path)
            {
                this.pClient = pClient;
                this.callbackDictionary = callbackDictionary;
                this.localVFS = localVFS;
                this.path = path;
            }

            public override FSharpAsync<IStream> Invoke(Unit unitVar)
            {
                FSharpAsync<bool> fileExists = localVFS.FileExists(path);
                FSharpFunc<bool, FSharpAsync<IStream>> continuation = new OpenFileContinuation(pClient, callbackDictionary, localVFS, path);
                return AsyncPrimitives.MakeAsync<IStream>(new OpenFileBind(fileExists, continuation));
            }
        }

        /// <summary>
        /// Wraps a bool-taking printer so the result of CurriedBoolClosure is a separate FSharpFunc
        /// instance that forwards each call to Callback.
        /// </summary>
        internal sealed class BoolActionAdapter : FSharpFunc<bool, Unit>
        {
            public FSharpFunc<bool, Unit> Callback;

            internal BoolActionAdapter(FSharpFunc<bool, Unit> callback)
            {
                this.Callback = callback;
            }

            public override Unit Invoke(bool value)
            {
                return Callback.Invoke(value);
            }
        }

        /// <summary>
        /// Lets the two-argument "Directory %s exists: %b" printer be applied as a curried
        /// function: the string is given first, and the returned function takes the bool.
        /// </summary>
        internal sealed class CurriedBoolClosure : FSharpFunc<string, FSharpFunc<bool, Unit>>
        {
            public FSharpFunc<string, FSharpFunc<bool, Unit>> Formatter;

            internal CurriedBoolClosure(FSharpFunc<string, FSharpFunc<bool, Unit>> formatter)
            {
                this.Formatter = formatter;
            }

            public override FSharpFunc<bool, Unit> Invoke(string text)
            {
                FSharpFunc<bool, Unit> printer = Formatter.Invoke(text);
                return new BoolActionAdapter(printer);
            }
        }

        /// <summary>
        /// An async that completes at once with the captured bool. It is used to return the remote
        /// answer after it has been logged.
        /// </summary>
        internal sealed class RemoteExistsSuccess : FSharpFunc<AsyncActivation<bool>, AsyncReturn>
        {
            public bool dExists;

            internal RemoteExistsSuccess(bool dExists)
            {
                this.dExists = dExists;
            }

            public override AsyncReturn Invoke(AsyncActivation<bool> ctxt)
            {
                return AsyncActivation<bool>.Success(ctxt, dExists);
            }
        }

        /// <summary>
        /// Captures no state, so one shared Instance serves every remote directory check.
        /// </summary>
        internal sealed class LogRemoteExists : FSharpFunc<bool, FSharpAsync<bool>>
        {
            internal static readonly LogRemoteExists Instance = new LogRemoteExists();

            internal LogRemoteExists()
            {
            }

            /// <summary>
            /// Prints a line such as "Remote exists: false" to Console.Out, then passes the same
            /// value on unchanged as the async result.
            /// </summary>
            public override FSharpAsync<bool> Invoke(bool dExists)
            {
                var format = new PrintfFormat<FSharpFunc<bool, Unit>, TextWriter, Unit, Unit, bool>("Remote exists: %b");
                PrintfModule.PrintFormatLineToTextWriter<FSharpFunc<bool, Unit>>(Console.Out, format).Invoke(dExists);
                return AsyncPrimitives.MakeAsync<bool>(new RemoteExistsSuccess(dExists));
            }
        }

        /// <summary>
        /// Awaits the remote DirectoryExists answer and feeds it to LogRemoteExists.
        /// </summary>
        internal sealed class RemoteExistsBind : FSharpFunc<AsyncActivation<bool>, AsyncReturn>
        {
            public FSharpAsync<bool> computation;
            public FSharpFunc<bool, FSharpAsync<bool>> binder;

            internal RemoteExistsBind(FSharpAsync<bool> computation, FSharpFunc<bool, FSharpAsync<bool>> binder)
            {
                this.computation = computation;
                this.binder = binder;
            }

            public override AsyncReturn Invoke(AsyncActivation<bool> ctxt)
            {
                return AsyncPrimitives.Bind<bool, bool>(ctxt, computation, binder);
            }
        }

        /// <summary>
        /// Completes immediately with the local result, so no remote request is made when the
        /// directory is found locally.
        /// </summary>
        internal sealed class LocalExistsSuccess : FSharpFunc<AsyncActivation<bool>, AsyncReturn>
        {
            public bool fExists;

            internal LocalExistsSuccess(bool fExists)
            {
                this.fExists = fExists;
            }

            public override AsyncReturn Invoke(AsyncActivation<bool> ctxt)
            {
                return AsyncActivation<bool>.Success(ctxt, fExists);
            }
        }

        /// <summary>
        /// Unlike the other continuations, this one keeps no localVFS: it only logs the local
        /// answer and, when needed, asks the remote side.
        /// </summary>
        internal sealed class DirectoryExistsContinuation : FSharpFunc<bool, FSharpAsync<bool>>
        {
            public IPublisher pClient;
            public CallbackDictionary callbackDictionary;
            public string path;

            internal DirectoryExistsContinuation(IPublisher pClient, CallbackDictionary callbackDictionary, string path)
            {
                this.pClient = pClient;
                this.callbackDictionary = callbackDictionary;
                this.path = path;
            }

            public override FSharpAsync<bool> Invoke(bool fExists)
            {
                var format = new PrintfFormat<FSharpFunc<string, FSharpFunc<bool, Unit>>, TextWriter, Unit, Unit, Tuple<string, bool>>("Directory %s exists: %b");
                FSharpFunc<string, FSharpFunc<bool, Unit>> printer = PrintfModule.PrintFormatLineToTextWriter<FSharpFunc<string, FSharpFunc<bool, Unit>>>(Console.Out, format);
                // InvokeFast supplies path and then fExists to the curried printer, which writes a
                // line such as "Directory /docs exists: true".
                FSharpFunc<string, bool>.InvokeFast<Unit>(new CurriedBoolClosure(printer), path, fExists);

                // A true local answer ends the check. A false one is not final, because the
                // directory may still exist on the remote side.
                if (fExists)
                {
                    return AsyncPrimitives.MakeAsync<bool>(new LocalExistsSuccess(fExists));
                }
                FSharpAsync<bool> remoteExists = InvokeRemoteAsync<string, bool>(pClient, callbackDictionary, Guid.NewGuid(),
                    "VFS",
                    "DirectoryExists",
                    path);
                // The result of the whole check is then the remote bool, logged on the way by
                // LogRemoteExists.
                return AsyncPrimitives.MakeAsync<bool>(new RemoteExistsBind(remoteExists, LogRemoteExists.Instance));
            }
        }

        /// <summary>
        /// Binds an existence-check async to DirectoryExistsContinuation. With a bool result type,
        /// the final answer is whatever the continuation yields, local or remote.
        /// </summary>
        internal sealed class DirectoryExistsBind : FSharpFunc<AsyncActivation<bool>, AsyncReturn>
        {
            public FSharpAsync<bool> computation;
            public FSharpFunc<bool, FSharpAsync<bool>> binder;

            internal DirectoryExistsBind(FSharpAsync<bool> computation, FSharpFunc<bool, FSharpAsync<bool>> binder)
            {
                this.computation = computation;
                this.binder = binder;
            }

            public override AsyncReturn Invoke(AsyncActivation<bool> ctxt)
            {
                return AsyncPrimitives.Bind<bool, bool>(ctxt, computation, binder);
            }
        }
    }
}
