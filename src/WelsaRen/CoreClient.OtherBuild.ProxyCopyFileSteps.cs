/*
 * Moves a file between paths as a chain of F# async continuations, each a small FSharpFunc holding
 * the file systems and paths it needs. _CopyFile0 receives a flag, asks localVFS whether pathTo
 * exists, and passes both flags to _CopyFile1. _CopyFile1 picks one of three routes: a local
 * MoveFile when both flags are true, a stream copy through @this when exactly one is true, or an
 * IPC "VFS"/"MoveFile" request when neither is. The stream route opens the source, checks and if
 * needed creates the destination, opens it, copies, then deletes the source. Each step only builds
 * an async, so nothing runs until the returned computation is started.
 */
using System;
using System.Collections.Generic;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Control;
using Library;
using static WelsaRen.CoreClient;

namespace WelsaRen
{
    public static partial class CoreClient
    {
        [Serializable]
        internal sealed partial class _AfterCreateFile : FSharpFunc<Unit, FSharpAsync<Unit>>
        {
            /// <summary>
            /// The closure carries no state, so one shared instance serves every bind.
            /// </summary>
            internal static readonly _AfterCreateFile Instance = new _AfterCreateFile();

            /// <summary>
            /// Continuation bound after CreateFile completes; it ignores its unit argument and
            /// yields an async built from gb.cni.
            /// </summary>
            public override FSharpAsync<Unit> Invoke(Unit _arg17)
            {
                return AsyncPrimitives.MakeAsync<Unit>(gb.cni);
            }
        }

        [Serializable]
        internal sealed class _AfterDeleteFile : FSharpFunc<Unit, FSharpAsync<Unit>>
        {
            internal static readonly _AfterDeleteFile Instance = new _AfterDeleteFile();

            internal _AfterDeleteFile()
            {
            }

            /// <summary>
            /// Ends the chain after DeleteFile by succeeding at once with the unit value (null), so
            /// the move completes with no further work.
            /// </summary>
            public override FSharpAsync<Unit> Invoke(Unit _arg21)
            {
                return FSharpHelpers.CreateAsync<Unit>((AsyncActivation<Unit> ctxt) => AsyncActivation<Unit>.Success(ctxt, null));
            }
        }

        [Serializable]
        internal sealed partial class _DeleteSource : FSharpFunc<Unit, FSharpAsync<Unit>>
        {
            public Dependencies.IMountableFileSystem @this;

            public string pathFrom;

            public override FSharpAsync<Unit> Invoke(Unit _arg20)
            {
                FSharpAsync<Unit> deleteAsync = @this.DeleteFile(pathFrom);
                FSharpFunc<Unit, FSharpAsync<Unit>> afterDelete = _AfterDeleteFile.Instance;
                return FSharpHelpers.CreateAsync<Unit>((AsyncActivation<Unit> ctxt) => AsyncPrimitives.Bind<Unit, Unit>(ctxt, deleteAsync, afterDelete));
            }
        }

        [Serializable]
        internal sealed partial class _CopyStream : FSharpFunc<Streams.IStream, FSharpAsync<Unit>>
        {
            public Dependencies.IMountableFileSystem @this;

            public string pathFrom;

            public Streams.IStream streamFrom;

            /// <summary>
            /// The source delete is bound as the continuation of the copy, so a failed copy skips
            /// it and pathFrom is kept.
            /// </summary>
            public override FSharpAsync<Unit> Invoke(Streams.IStream streamTo)
            {
                FSharpAsync<Unit> copyAsync = streamFrom.CopyToAsync(streamTo, null, null, null, null, null);
                FSharpFunc<Unit, FSharpAsync<Unit>> deleteSource = new _DeleteSource(@this, pathFrom);
                return FSharpHelpers.CreateAsync<Unit>((AsyncActivation<Unit> ctxt) => AsyncPrimitives.Bind<Unit, Unit>(ctxt, copyAsync, deleteSource));
            }
        }

        [Serializable]
        internal sealed partial class _UseDestinationStream : FSharpFunc<Streams.IStream, FSharpAsync<Unit>>
        {
            public Dependencies.IMountableFileSystem @this;

            public string pathFrom;

            public Streams.IStream streamFrom;

            /// <summary>
            /// Using disposes streamTo when the copy and delete finish or throw. This scope sits
            /// inside the source stream's Using, so the destination is released before the source.
            /// </summary>
            public override FSharpAsync<Unit> Invoke(Streams.IStream streamTo)
            {
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Using<Streams.IStream, Unit>(streamTo, new _CopyStream(@this, pathFrom, streamFrom));
            }
        }

        [Serializable]
        internal sealed partial class _OpenDestination : FSharpFunc<Unit, FSharpAsync<Unit>>
        {
            public Dependencies.IMountableFileSystem @this;

            public string pathFrom;

            public string pathTo;

            public Streams.IStream streamFrom;

            public override FSharpAsync<Unit> Invoke(Unit unitVar)
            {
                FSharpAsync<Streams.IStream> destStreamAsync = @this.OpenFile(pathTo);
                FSharpFunc<Streams.IStream, FSharpAsync<Unit>> useDestination = new _UseDestinationStream(@this, pathFrom, streamFrom);
                return FSharpHelpers.CreateAsync<Unit>((AsyncActivation<Unit> ctxt) => AsyncPrimitives.Bind<Unit, Streams.IStream>(ctxt, destStreamAsync, useDestination));
            }
        }

        /// <summary>
        /// Lets an async that was built beforehand be bound as the next step, by ignoring the unit
        /// argument and returning the stored computation.
        /// </summary>
        [Serializable]
        internal sealed class _ReturnComputation : FSharpFunc<Unit, FSharpAsync<Unit>>
        {
            public FSharpAsync<Unit> computation2;

            internal _ReturnComputation(FSharpAsync<Unit> computation2)
            {
                this.computation2 = computation2;
            }

            public override FSharpAsync<Unit> Invoke(Unit unitVar0)
            {
                return computation2;
            }
        }

        [Serializable]
        internal sealed partial class _EnsureDestination : FSharpFunc<bool, FSharpAsync<Unit>>
        {
            public Dependencies.IMountableFileSystem @this;

            public string pathFrom;

            public string pathTo;

            public Streams.IStream streamFrom;

            public override FSharpAsync<Unit> Invoke(bool toExists)
            {
                FSharpAsync<Unit> ensureExists;
                if (toExists)
                {
                    ensureExists = ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
                }
                else
                {
                    FSharpAsync<Unit> createAsync = @this.CreateFile(pathTo);
                    FSharpFunc<Unit, FSharpAsync<Unit>> afterCreate = _AfterCreateFile.Instance;
                    ensureExists = FSharpHelpers.CreateAsync<Unit>((AsyncActivation<Unit> ctxt) => AsyncPrimitives.Bind<Unit, Unit>(ctxt, createAsync, afterCreate));
                }

                // Delay defers invoking _OpenDestination until ensureExists has completed.
                // Invoking it directly would call OpenFile(pathTo) before the file had been
                // created.
                FSharpAsync<Unit> copyAsync = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>(new _OpenDestination(@this, pathFrom, pathTo, streamFrom));
                FSharpFunc<Unit, FSharpAsync<Unit>> thenCopy = new _ReturnComputation(copyAsync);
                return FSharpHelpers.CreateAsync<Unit>((AsyncActivation<Unit> ctxt) => AsyncPrimitives.Bind<Unit, Unit>(ctxt, ensureExists, thenCopy));
            }
        }

        [Serializable]
        internal sealed partial class _CheckDestination : FSharpFunc<Streams.IStream, FSharpAsync<Unit>>
        {
            public Dependencies.IMountableFileSystem @this;

            public string pathFrom;

            public string pathTo;

            public override FSharpAsync<Unit> Invoke(Streams.IStream streamFrom)
            {
                // Existence is checked on @this, the file system that will then open and write
                // pathTo.
                FSharpAsync<bool> toExist = @this.FileExists(pathTo);
                FSharpFunc<bool, FSharpAsync<Unit>> binder = new _EnsureDestination(@this, pathFrom, pathTo, streamFrom);
                return FSharpHelpers.CreateAsync<Unit>((AsyncActivation<Unit> ctxt) => AsyncPrimitives.Bind<Unit, bool>(ctxt, toExist, binder));
            }
        }

        [Serializable]
        internal sealed partial class _CopyFileToRemote : FSharpFunc<Streams.IStream, FSharpAsync<Unit>>
        {
            public Dependencies.IMountableFileSystem @this;

            public string pathFrom;

            public string pathTo;

            public override FSharpAsync<Unit> Invoke(Streams.IStream streamFrom)
            {
                // Using disposes streamFrom once the whole destination chain, including the source
                // delete, finishes or throws.
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Using<Streams.IStream, Unit>(streamFrom, new _CheckDestination(@this, pathFrom, pathTo));
            }
        }

        [Serializable]
        internal sealed partial class _CopyFile1 : FSharpFunc<bool, FSharpAsync<Unit>>
        {
            public IPCHandler handler;
            /// <summary>
            /// Entries are keyed by Guid, and each pairs a function taking an object result with
            /// one taking an Exception.
            /// </summary>
            public Dictionary<Guid, Tuple<FSharpFunc<object, Unit>, FSharpFunc<Exception, Unit>>> callbackDictionary;

            public Dependencies.IMountableFileSystem localVFS;

            public Dependencies.IMountableFileSystem @this;

            public string pathFrom;

            public string pathTo;

            /// <summary>
            /// The flag received by _CopyFile0, carried here for the route choice.
            /// </summary>
            public bool fFromExists;

            public override FSharpAsync<Unit> Invoke(bool fToExists)
            {
                if (fFromExists && fToExists)
                {
                    return localVFS.MoveFile(pathFrom, pathTo);
                }

                if (fToExists || fFromExists)
                {
                    FSharpAsync<Streams.IStream> srcStreamAsync = @this.OpenFile(pathFrom);
                    FSharpFunc<Streams.IStream, FSharpAsync<Unit>> destStreamAsync = new _CopyFileToRemote(@this, pathFrom, pathTo);
                    return FSharpHelpers.CreateAsync<Unit>((AsyncActivation<Unit> ctxt) => AsyncPrimitives.Bind<Unit, Streams.IStream>(ctxt, srcStreamAsync, destStreamAsync));
                }

                // Both paths travel as a single tuple argument to the remote "MoveFile".
                Tuple<string, string> functionArgument = new Tuple<string, string>(pathFrom, pathTo);

                // A new Guid is generated for each request and passed along with handler and
                // callbackDictionary.
                return CoreClient.callback<Tuple<string, string>, Unit>(handler, callbackDictionary, Guid.NewGuid(), "VFS", "MoveFile", functionArgument);
            }
        }

        [Serializable]
        internal sealed partial class _CopyFile0 : FSharpFunc<bool, FSharpAsync<Unit>>
        {
            public IPCHandler handler;
            public Dictionary<Guid, Tuple<FSharpFunc<object, Unit>, FSharpFunc<Exception, Unit>>> callbackDictionary;

            public Dependencies.IMountableFileSystem localVFS;

            public Dependencies.IMountableFileSystem @this;

            public string pathFrom;

            public string pathTo;

            public override FSharpAsync<Unit> Invoke(bool fFromExists)
            {
                FSharpAsync<bool> toExist = localVFS.FileExists(pathTo);
                FSharpFunc<bool, FSharpAsync<Unit>> binder = new _CopyFile1(handler, callbackDictionary, localVFS, @this, pathFrom, pathTo, fFromExists);
                return FSharpHelpers.CreateAsync<Unit>((AsyncActivation<Unit> ctxt) => AsyncPrimitives.Bind<Unit, bool>(ctxt, toExist, binder));
            }
        }
    }
}
