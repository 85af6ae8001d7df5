/*
 * Builds a file-copy async workflow out of chained function objects, each holding the values the
 * next step needs. The entry step checks whether the source path exists on localVFS, then whether
 * the target path exists there. It then picks one of three routes: a direct localVFS.CopyFile, a
 * stream copy through @this, or a remote "VFS"/"CopyFile" request sent through pClient. The stream
 * route opens the source, checks and if needed creates the target, opens it and copies between the
 * two streams, with each stream disposed by its own Using scope. Each step starts only after
 * AsyncPrimitives.Bind has delivered the previous step's result.
 */
using System;
using System.Collections.Generic;
using Cloudtoid.Interprocess;
using static WelsaRen.Dependencies;
using static WelsaRen.Streams;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;

namespace EtoApp
{
    public static partial class App
    {
        internal sealed partial class StreamAsyncFunction : FSharpFunc<IStream, FSharpAsync<Unit>>
        {
            /// <summary>
            /// Starts streamFrom.CopyToAsync into streamTo and wraps the copy into a unit-returning
            /// async; streamTo's disposal is left to the Using scope set up in UsingStreamCopy.
            /// </summary>
            public override FSharpAsync<Unit> Invoke(IStream streamTo)
            {
                var copy = streamFrom.CopyToAsync(streamTo, null, null, null, null, null);
                return AsyncPrimitives.MakeAsync<Unit>(new UnitAsyncChain(copy, UnitAsyncReturn.Instance));
            }
        }

        /// <summary>
        /// Body run once the target stream is open: scopes streamTo with Using so it is disposed
        /// after the copy completes or fails, then copies from the held source stream.
        /// </summary>
        internal sealed class UsingStreamCopy : FSharpFunc<IStream, FSharpAsync<Unit>>
        {
            /// <summary>
            /// Source stream handed on from the earlier step; its disposal belongs to the outer
            /// Using in UsingStreamWriteTo, not to this scope.
            /// </summary>
            public IStream streamFrom;

            internal UsingStreamCopy(IStream streamFrom)
            {
                this.streamFrom = streamFrom;
            }

            public override FSharpAsync<Unit> Invoke(IStream streamTo)
            {
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Using<IStream, Unit>(streamTo, new StreamAsyncFunction(streamFrom));
            }
        }

        /// <summary>
        /// Async step that waits for the target file to open, then passes the resulting stream to
        /// binder, which is a UsingStreamCopy when built by CopyFromOpenedFile.
        /// </summary>
        internal sealed class BindOpenStream : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
        {
            public FSharpAsync<IStream> computation;
            public FSharpFunc<IStream, FSharpAsync<Unit>> binder;

            internal BindOpenStream(FSharpAsync<IStream> computation, FSharpFunc<IStream, FSharpAsync<Unit>> binder)
            {
                this.computation = computation;
                this.binder = binder;
            }

            public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt)
            {
                return AsyncPrimitives.Bind<Unit, IStream>(ctxt, computation, binder);
            }
        }

        internal sealed partial class CopyFromOpenedFile : FSharpFunc<Unit, FSharpAsync<Unit>>
        {
            public IMountableFileSystem @this;
            public string pathTo;
            public IStream streamFrom;

            /// <summary>
            /// This runs only when the delayed step is started, which CreateTargetIfMissing places
            /// after any CreateFile has finished, so OpenFile(pathTo) is never called before the
            /// create step completes.
            /// </summary>
            public override FSharpAsync<Unit> Invoke(Unit unitVar)
            {
                var openTarget = @this.OpenFile(pathTo);
                return AsyncPrimitives.MakeAsync<Unit>(new BindOpenStream(openTarget, new UsingStreamCopy(streamFrom)));
            }
        }

        /// <summary>
        /// Continuation that ignores its unit input and returns the already-built computation2,
        /// which lets SequenceTwo run one fixed async after another.
        /// </summary>
        internal sealed class ReturnComputation : FSharpFunc<Unit, FSharpAsync<Unit>>
        {
            public FSharpAsync<Unit> computation2;

            internal ReturnComputation(FSharpAsync<Unit> computation2)
            {
                this.computation2 = computation2;
            }

            public override FSharpAsync<Unit> Invoke(Unit unitVar)
            {
                return computation2;
            }
        }

        /// <summary>
        /// Runs computation1 to completion, then hands its unit result to part2; if computation1
        /// fails, Bind does not invoke part2.
        /// </summary>
        internal sealed class SequenceTwo : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
        {
            public FSharpAsync<Unit> computation1;
            public FSharpFunc<Unit, FSharpAsync<Unit>> part2;

            internal SequenceTwo(FSharpAsync<Unit> computation1, FSharpFunc<Unit, FSharpAsync<Unit>> part2)
            {
                this.computation1 = computation1;
                this.part2 = part2;
            }

            public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt)
            {
                return AsyncPrimitives.Bind<Unit, Unit>(ctxt, computation1, part2);
            }
        }

        internal sealed partial class CreateTargetIfMissing : FSharpFunc<bool, FSharpAsync<Unit>>
        {
            public IMountableFileSystem @this;
            public string pathTo;
            public IStream streamFrom;

            /// <summary>
            /// Example: toExists true gives Zero, a completed no-op, so the sequence goes straight
            /// to the copy; toExists false first runs CreateFile(pathTo), wrapped into a unit
            /// async, and only then copies.
            /// </summary>
            public override FSharpAsync<Unit> Invoke(bool toExists)
            {
                FSharpAsync<Unit> createIfMissing;
                if (toExists)
                {
                    createIfMissing = ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
                }
                else
                {
                    var create = @this.CreateFile(pathTo);
                    createIfMissing = AsyncPrimitives.MakeAsync<Unit>(new UnitAsyncBind(create, ReturnUnitAsync.Instance));
                }
                // Delay keeps the open-and-copy step from being built or started until the create
                // step ahead of it in SequenceTwo has finished.
                var copy = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>(new CopyFromOpenedFile(@this, pathTo, streamFrom));
                return AsyncPrimitives.MakeAsync<Unit>(new SequenceTwo(createIfMissing, new ReturnComputation(copy)));
            }
        }

        internal sealed class BindFileExists : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
        {
            public FSharpAsync<bool> computation;
            public FSharpFunc<bool, FSharpAsync<Unit>> binder;

            internal BindFileExists(FSharpAsync<bool> computation, FSharpFunc<bool, FSharpAsync<Unit>> binder)
            {
                this.computation = computation;
                this.binder = binder;
            }

            public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt)
            {
                return AsyncPrimitives.Bind<Unit, bool>(ctxt, computation, binder);
            }
        }

        internal sealed partial class CopyWhenSourceOpened : FSharpFunc<IStream, FSharpAsync<Unit>>
        {
            public IMountableFileSystem @this;
            public string pathTo;

            /// <summary>
            /// Runs inside the source stream's Using scope, so the source stays open through the
            /// existence check, any creation and the copy, and is disposed afterwards.
            /// </summary>
            public override FSharpAsync<Unit> Invoke(IStream streamFrom)
            {
                var targetExists = @this.FileExists(pathTo);
                return AsyncPrimitives.MakeAsync<Unit>(new BindFileExists(targetExists, new CreateTargetIfMissing(@this, pathTo, streamFrom)));
            }
        }

        internal sealed partial class UsingStreamWriteTo : FSharpFunc<IStream, FSharpAsync<Unit>>
        {
            public IMountableFileSystem @this;
            public string pathTo;

            /// <summary>
            /// Scopes the freshly opened source stream with Using so it is disposed once the whole
            /// target-side workflow finishes or fails.
            /// </summary>
            public override FSharpAsync<Unit> Invoke(IStream streamFrom)
            {
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Using<IStream, Unit>(streamFrom, new CopyWhenSourceOpened(@this, pathTo));
            }
        }

        internal sealed class BindOpenStreamCopy : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
        {
            public FSharpAsync<IStream> computation;
            public FSharpFunc<IStream, FSharpAsync<Unit>> binder;

            internal BindOpenStreamCopy(FSharpAsync<IStream> computation, FSharpFunc<IStream, FSharpAsync<Unit>> binder)
            {
                this.computation = computation;
                this.binder = binder;
            }

            public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt)
            {
                return AsyncPrimitives.Bind<Unit, IStream>(ctxt, computation, binder);
            }
        }

        internal sealed partial class CopyFileOrRemote : FSharpFunc<bool, FSharpAsync<Unit>>
        {
            public IPublisher pClient;
            /// <summary>
            /// Pending remote callbacks keyed by Guid, each pairing a handler for the result object
            /// with a handler for an exception.
            /// </summary>
            public Dictionary<Guid, Tuple<FSharpFunc<object, Unit>, FSharpFunc<Exception, Unit>>> callbackDictionary;
            public IMountableFileSystem localVFS;
            public IMountableFileSystem @this;
            public string pathFrom;
            public string pathTo;
            /// <summary>
            /// Whether pathFrom exists on localVFS, carried here because the binder only receives
            /// the target's bool.
            /// </summary>
            public bool fFromExists;

            public override FSharpAsync<Unit> Invoke(bool fToExists)
            {
                if (fFromExists && fToExists)
                {
                    return localVFS.CopyFile(pathFrom, pathTo);
                }
                if (fToExists || fFromExists)
                {
                    var openSource = @this.OpenFile(pathFrom);
                    return AsyncPrimitives.MakeAsync<Unit>(new BindOpenStreamCopy(openSource, new UsingStreamWriteTo(@this, pathTo)));
                }
                // Neither path exists on localVFS, so the pair is sent as a remote VFS CopyFile
                // call, with a fresh Guid passed for each call alongside callbackDictionary.
                var paths = new Tuple<string, string>(pathFrom, pathTo);
                return InvokeRemoteAsync<Tuple<string, string>, Unit>(pClient, callbackDictionary, Guid.NewGuid(), "VFS", "CopyFile", paths);
            }
        }

        /// <summary>
        /// Awaits the target-existence check built in CheckTargetExists and passes its bool to
        /// CopyFileOrRemote as fToExists.
        /// </summary>
        internal sealed class BindSourceExists : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
        {
            public FSharpAsync<bool> computation;
            public FSharpFunc<bool, FSharpAsync<Unit>> binder;

            internal BindSourceExists(FSharpAsync<bool> computation, FSharpFunc<bool, FSharpAsync<Unit>> binder)
            {
                this.computation = computation;
                this.binder = binder;
            }

            public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt)
            {
                return AsyncPrimitives.Bind<Unit, bool>(ctxt, computation, binder);
            }
        }

        internal sealed partial class CheckTargetExists : FSharpFunc<bool, FSharpAsync<Unit>>
        {
            public IPublisher pClient;
            public Dictionary<Guid, Tuple<FSharpFunc<object, Unit>, FSharpFunc<Exception, Unit>>> callbackDictionary;
            public IMountableFileSystem localVFS;
            public IMountableFileSystem @this;
            public string pathFrom;
            public string pathTo;

            /// <summary>
            /// Receives whether pathFrom exists on localVFS, then checks pathTo on localVFS; the
            /// source result is stored in CopyFileOrRemote because the next binder only receives
            /// the target bool.
            /// </summary>
            public override FSharpAsync<Unit> Invoke(bool fFromExists)
            {
                var targetExists = localVFS.FileExists(pathTo);
                var next = new CopyFileOrRemote(pClient, callbackDictionary, localVFS, @this, pathFrom, pathTo, fFromExists);
                return AsyncPrimitives.MakeAsync<Unit>(new BindSourceExists(targetExists, next));
            }
        }

        /// <summary>
        /// Awaits the source-existence check started in CopyFileWorkflow and passes the bool to
        /// CheckTargetExists as fFromExists.
        /// </summary>
        internal sealed class BindTargetExists : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
        {
            public FSharpAsync<bool> computation;
            public FSharpFunc<bool, FSharpAsync<Unit>> binder;

            internal BindTargetExists(FSharpAsync<bool> computation, FSharpFunc<bool, FSharpAsync<Unit>> binder)
            {
                this.computation = computation;
                this.binder = binder;
            }

            public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt)
            {
                return AsyncPrimitives.Bind<Unit, bool>(ctxt, computation, binder);
            }
        }

        internal sealed partial class CopyFileWorkflow : FSharpFunc<Unit, FSharpAsync<Unit>>
        {
            public IPublisher pClient;
            public Dictionary<Guid, Tuple<FSharpFunc<object, Unit>, FSharpFunc<Exception, Unit>>> callbackDictionary;
            public IMountableFileSystem localVFS;
            public IMountableFileSystem @this;
            public string pathFrom;
            public string pathTo;

            public override FSharpAsync<Unit> Invoke(Unit unitVar)
            {
                var sourceExists = localVFS.FileExists(pathFrom);
                var next = new CheckTargetExists(pClient, callbackDictionary, localVFS, @this, pathFrom, pathTo);
                return AsyncPrimitives.MakeAsync<Unit>(new BindTargetExists(sourceExists, next));
            }
        }

        /// <summary>
        /// Completes the activation at once with unit, which F# represents as null.
        /// </summary>
        internal sealed class ReturnUnitActivation : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
        {
            internal static readonly ReturnUnitActivation Instance = new ReturnUnitActivation();

            internal ReturnUnitActivation()
            {
            }

            public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt)
            {
                return AsyncActivation<Unit>.Success(ctxt, null);
            }
        }

        /// <summary>
        /// Supplies an async that finishes immediately with unit; the single static Instance is
        /// reused rather than constructing a new function object.
        /// </summary>
        internal sealed class UnitAsyncProvider : FSharpFunc<Unit, FSharpAsync<Unit>>
        {
            internal static readonly UnitAsyncProvider Instance = new UnitAsyncProvider();

            internal UnitAsyncProvider()
            {
            }

            public override FSharpAsync<Unit> Invoke(Unit unitVar)
            {
                return AsyncPrimitives.MakeAsync<Unit>(ReturnUnitActivation.Instance);
            }
        }

        /// <summary>
        /// Runs computation, then passes its unit result to binder to obtain and run the next
        /// async.
        /// </summary>
        internal sealed class SequenceUnit : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
        {
            public FSharpAsync<Unit> computation;
            public FSharpFunc<Unit, FSharpAsync<Unit>> binder;

            internal SequenceUnit(FSharpAsync<Unit> computation, FSharpFunc<Unit, FSharpAsync<Unit>> binder)
            {
                this.computation = computation;
                this.binder = binder;
            }

            public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt)
            {
                return AsyncPrimitives.Bind<Unit, Unit>(ctxt, computation, binder);
            }
        }

        /// <summary>
        /// Same behaviour as ReturnUnitActivation: succeeds at once with unit, passed as null.
        /// </summary>
        internal sealed class ReturnUnitActivationInstance : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
        {
            internal static readonly ReturnUnitActivationInstance Instance = new ReturnUnitActivationInstance();

            internal ReturnUnitActivationInstance()
            {
            }

            public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt)
            {
                return AsyncActivation<Unit>.Success(ctxt, null);
            }
        }

        internal sealed partial class UnitAsyncSupplier : FSharpFunc<Unit, FSharpAsync<Unit>>
        {
            internal UnitAsyncSupplier()
            {
            }

            /// <summary>
            /// Returns an async that completes immediately with unit through the shared
            /// ReturnUnitActivationInstance.
            /// </summary>
            public override FSharpAsync<Unit> Invoke(Unit unitVar)
            {
                return AsyncPrimitives.MakeAsync<Unit>(ReturnUnitActivationInstance.Instance);
            }
        }
    }
}
