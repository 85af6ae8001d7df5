using System;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Shared;

namespace WelsaRen
{
    public static partial class PeerAPI
    {
        /// <summary>
        /// Closure capturing one request: the peer, the client and the requested path. Its Invoke
        /// is the body passed to Delay, so the work runs only when the async is started, and again
        /// on each start.
        /// </summary>
        [global::System.Serializable]
        internal sealed class EntryMetadataLookup : FSharpFunc<Unit, FSharpAsync<FSharpOption<EntryMetadata>>>
        {
            public CoreTypes.Peer peer;

            public CoreTypes.ICoreClient<CoreTypes.CoreModel, CoreTypes.CoreMsg> coreClient;

            public string path;

            [global::System.Diagnostics.DebuggerNonUserCode]
            internal EntryMetadataLookup(CoreTypes.Peer peer, CoreTypes.ICoreClient<CoreTypes.CoreModel, CoreTypes.CoreMsg> coreClient, string path)
            {
                this.peer = peer;
                this.coreClient = coreClient;
                this.path = path;
            }

            public override FSharpAsync<FSharpOption<EntryMetadata>> Invoke(Unit unitVar)
            {
                // The mapping reads coreClient.Model when the async body runs, not when the lookup
                // was built. Because Delay wraps this object, a lookup started later sees the
                // model as it is then.
                FSharpOption<Tuple<Guid, long, string>> mapped = pathMapper(peer, coreClient.Model, path);
                if (mapped != null)
                {
                    // Item2 of the mapped tuple carries the flags and Item3 the local path; Item1,
                    // the Guid, is not used by this lookup.
                    long flags = mapped.Value.Item2;
                    string localPath = mapped.Value.Item3;
                    // Only bit 0 of the mapped flags is tested. Any other bits may be set or
                    // clear; an entry without bit 0 yields None even if the mapping itself
                    // succeeded.
                    if ((flags & 1L) == 1)
                    {
                        // The existence check runs against the local path from the mapping, not
                        // the requested path. Its result is bound before any metadata is built, so
                        // a directory that does not exist never reaches the continuation.
                        FSharpAsync<bool> exists = coreClient.Model.dds.DirectoryExists(localPath);
                        // The continuation receives the bool from the existence check and produces
                        // the optional metadata. It holds its own reference to coreClient and
                        // localPath, so the mapped path is fixed at this point.
                        FSharpFunc<bool, FSharpAsync<FSharpOption<EntryMetadata>>> continuation = new EntryMetadataAfterFolderCheck(coreClient, localPath);
                        // Running the check and the continuation as one async keeps the result
                        // lazy. Nothing past the mapping happens until the returned computation is
                        // started, and a fault in DirectoryExists surfaces through the async
                        // rather than being thrown here.
                        return AsyncPrimitives.MakeAsync(new FolderCheckBind(exists, continuation));
                    }
                    // A mapped entry without bit 0 gives None (null is the F# representation of
                    // None for options). It is still wrapped in an async so every branch has the
                    // same return shape.
                    FSharpOption<EntryMetadata> none = null;
                    return AsyncPrimitives.MakeAsync(new ReturnUnflaggedEntry(none));
                }
                // An unknown path, where the mapper returns None, also completes with None rather
                // than throwing. Callers must treat None as "no such entry" and cannot tell it
                // apart from the unflagged case above.
                FSharpOption<EntryMetadata> missing = null;
                return AsyncPrimitives.MakeAsync(new ReturnMissingEntry(missing));
            }
        }

        /// <summary>
        /// Entry point that turns a path into a delayed lookup. A new closure is created per path,
        /// so concurrent requests do not share the path field.
        /// </summary>
        [global::System.Serializable]
        internal sealed class EntryMetadataForPath : FSharpFunc<string, FSharpAsync<FSharpOption<EntryMetadata>>>
        {
            public CoreTypes.Peer peer;

            public CoreTypes.ICoreClient<CoreTypes.CoreModel, CoreTypes.CoreMsg> coreClient;

            [global::System.Diagnostics.DebuggerNonUserCode]
            internal EntryMetadataForPath(CoreTypes.Peer peer, CoreTypes.ICoreClient<CoreTypes.CoreModel, CoreTypes.CoreMsg> coreClient)
            {
                this.peer = peer;
                this.coreClient = coreClient;
            }

            public override FSharpAsync<FSharpOption<EntryMetadata>> Invoke(string path)
            {
                // Delay defers the mapping and the existence check until the caller starts the
                // async. Starting the same returned async twice repeats both steps.
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(new EntryMetadataLookup(peer, coreClient, path));
            }
        }

        [global::System.Serializable]
        internal sealed class ReturnUnit1 : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
        {
            public static readonly ReturnUnit1 Instance;

            [global::System.Diagnostics.DebuggerNonUserCode]
            internal ReturnUnit1()
            {
            }

            public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt)
            {
                // Completes immediately with unit, which is null in the F# runtime. No work is
                // scheduled before the continuation runs.
                return AsyncActivation<Unit>.Success(ctxt, (Unit)null);
            }

            static ReturnUnit1()
            {
                // The single instance is created by the static constructor before first use, so
                // Instance is never null when read.
                Instance = new ReturnUnit1();
            }
        }

        [global::System.Serializable]
        internal sealed class DelayReturnUnit1 : FSharpFunc<Unit, FSharpAsync<Unit>>
        {
            public static readonly DelayReturnUnit1 Instance;

            [global::System.Diagnostics.DebuggerNonUserCode]
            internal DelayReturnUnit1()
            {
            }

            public override FSharpAsync<Unit> Invoke(Unit unitVar)
            {
                // Builds a fresh async around the shared singleton on each call. The singleton
                // holds no state, so sharing it between callers is harmless.
                return AsyncPrimitives.MakeAsync(ReturnUnit1.Instance);
            }

            static DelayReturnUnit1()
            {
                Instance = new DelayReturnUnit1();
            }
        }

        [global::System.Serializable]
        internal sealed class BindUnit1 : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
        {
            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public FSharpAsync<Unit> computation;

            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public FSharpFunc<Unit, FSharpAsync<Unit>> binder;

            [global::System.Diagnostics.DebuggerNonUserCode]
            internal BindUnit1(FSharpAsync<Unit> computation, FSharpFunc<Unit, FSharpAsync<Unit>> binder)
            {
                this.computation = computation;
                this.binder = binder;
            }

            public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt)
            {
                // Sequences two unit computations: the binder is called only after computation
                // completes. If computation faults or is cancelled, the binder never runs.
                return AsyncPrimitives.Bind<Unit, Unit>(ctxt, computation, binder);
            }
        }

        [global::System.Serializable]
        internal sealed class ReturnUnit2 : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
        {
            public static readonly ReturnUnit2 Instance;

            [global::System.Diagnostics.DebuggerNonUserCode]
            internal ReturnUnit2()
            {
            }

            public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt)
            {
                return AsyncActivation<Unit>.Success(ctxt, (Unit)null);
            }

            static ReturnUnit2()
            {
                Instance = new ReturnUnit2();
            }
        }

        [global::System.Serializable]
        internal sealed class DelayReturnUnit2 : FSharpFunc<Unit, FSharpAsync<Unit>>
        {
            public static readonly DelayReturnUnit2 Instance;

            [global::System.Diagnostics.DebuggerNonUserCode]
            internal DelayReturnUnit2()
            {
            }

            public override FSharpAsync<Unit> Invoke(Unit unitVar)
            {
                // Returns a new async around the shared instance that completes with unit.
                return AsyncPrimitives.MakeAsync(ReturnUnit2.Instance);
            }

            static DelayReturnUnit2()
            {
                Instance = new DelayReturnUnit2();
            }
        }

        [global::System.Serializable]
        internal sealed class BindUnit2 : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
        {
            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public FSharpAsync<Unit> computation;

            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public FSharpFunc<Unit, FSharpAsync<Unit>> binder;

            [global::System.Diagnostics.DebuggerNonUserCode]
            internal BindUnit2(FSharpAsync<Unit> computation, FSharpFunc<Unit, FSharpAsync<Unit>> binder)
            {
                this.computation = computation;
                this.binder = binder;
            }

            public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt)
            {
                // Same sequencing as the other unit binds; the binder runs only after computation
                // completes successfully.
                return AsyncPrimitives.Bind<Unit, Unit>(ctxt, computation, binder);
            }
        }

        [global::System.Serializable]
        internal sealed class ReturnTrue1 : FSharpFunc<AsyncActivation<bool>, AsyncReturn>
        {
            public static readonly ReturnTrue1 Instance;

            [global::System.Diagnostics.DebuggerNonUserCode]
            internal ReturnTrue1()
            {
            }

            public override AsyncReturn Invoke(AsyncActivation<bool> ctxt)
            {
                // Completes at once with true, without awaiting anything.
                return AsyncActivation<bool>.Success(ctxt, true);
            }

            static ReturnTrue1()
            {
                Instance = new ReturnTrue1();
            }
        }

        [global::System.Serializable]
        internal sealed class DelayReturnTrue1 : FSharpFunc<Unit, FSharpAsync<bool>>
        {
            public static readonly DelayReturnTrue1 Instance;

            [global::System.Diagnostics.DebuggerNonUserCode]
            internal DelayReturnTrue1()
            {
            }

            public override FSharpAsync<bool> Invoke(Unit unitVar)
            {
                // Each call wraps the shared stateless instance in a new async that always yields
                // true.
                return AsyncPrimitives.MakeAsync(ReturnTrue1.Instance);
            }

            static DelayReturnTrue1()
            {
                Instance = new DelayReturnTrue1();
            }
        }

        [global::System.Serializable]
        internal sealed class DelayedComputation : FSharpFunc<Unit, FSharpAsync<bool>>
        {
            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public FSharpAsync<bool> computation2;

            [global::System.Diagnostics.DebuggerNonUserCode]
            internal DelayedComputation(FSharpAsync<bool> computation2)
            {
                this.computation2 = computation2;
            }

            public override FSharpAsync<bool> Invoke(Unit unitVar0)
            {
                // Returns the same stored async on every call rather than building a new one.
                // Starting the result twice starts that one computation object twice.
                return computation2;
            }
        }

        [global::System.Serializable]
        internal sealed class SequentialBool : FSharpFunc<AsyncActivation<bool>, AsyncReturn>
        {
            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public FSharpAsync<Unit> computation1;

            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public FSharpFunc<Unit, FSharpAsync<bool>> part2;

            [global::System.Diagnostics.DebuggerNonUserCode]
            internal SequentialBool(FSharpAsync<Unit> computation1, FSharpFunc<Unit, FSharpAsync<bool>> part2)
            {
                this.computation1 = computation1;
                this.part2 = part2;
            }

            public override AsyncReturn Invoke(AsyncActivation<bool> ctxt)
            {
                // Runs computation1 to completion first, then hands its unit result to part2. The
                // bool produced by part2 becomes the result of the whole step, so ordering between
                // the two is fixed.
                return AsyncPrimitives.Bind<bool, Unit>(ctxt, computation1, part2);
            }
        }

        [global::System.Serializable]
        internal sealed class ReturnFalse1 : FSharpFunc<AsyncActivation<bool>, AsyncReturn>
        {
            public static readonly ReturnFalse1 Instance;

            [global::System.Diagnostics.DebuggerNonUserCode]
            internal ReturnFalse1()
            {
            }

            public override AsyncReturn Invoke(AsyncActivation<bool> ctxt)
            {
                // Completes at once with false; no side effects.
                return AsyncActivation<bool>.Success(ctxt, false);
            }

            static ReturnFalse1()
            {
                Instance = new ReturnFalse1();
            }
        }

        [global::System.Serializable]
        internal sealed class ReturnFalse2 : FSharpFunc<AsyncActivation<bool>, AsyncReturn>
        {
            public static readonly ReturnFalse2 Instance;

            [global::System.Diagnostics.DebuggerNonUserCode]
            internal ReturnFalse2()
            {
            }

            public override AsyncReturn Invoke(AsyncActivation<bool> ctxt)
            {
                // Completes at once with false, the same behaviour as the other false steps.
                return AsyncActivation<bool>.Success(ctxt, false);
            }

            static ReturnFalse2()
            {
                Instance = new ReturnFalse2();
            }
        }

        [global::System.Serializable]
        internal sealed class ReturnTrue2 : FSharpFunc<AsyncActivation<bool>, AsyncReturn>
        {
            public static readonly ReturnTrue2 Instance;

            [global::System.Diagnostics.DebuggerNonUserCode]
            internal ReturnTrue2()
            {
            }

            public override AsyncReturn Invoke(AsyncActivation<bool> ctxt)
            {
                // Completes at once with true.
                return AsyncActivation<bool>.Success(ctxt, true);
            }

            static ReturnTrue2()
            {
                Instance = new ReturnTrue2();
            }
        }

        [global::System.Serializable]
        internal sealed class DelayReturnTrue2 : FSharpFunc<Unit, FSharpAsync<bool>>
        {
            public static readonly DelayReturnTrue2 Instance;

            [global::System.Diagnostics.DebuggerNonUserCode]
            internal DelayReturnTrue2()
            {
            }

            public override FSharpAsync<bool> Invoke(Unit unitVar)
            {
                // Each call returns a new async that always yields true.
                return AsyncPrimitives.MakeAsync(ReturnTrue2.Instance);
            }

            static DelayReturnTrue2()
            {
                Instance = new DelayReturnTrue2();
            }
        }

        [global::System.Serializable]
        internal sealed class BindBool : FSharpFunc<AsyncActivation<bool>, AsyncReturn>
        {
            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public FSharpAsync<Unit> computation;

            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public FSharpFunc<Unit, FSharpAsync<bool>> binder;

            [global::System.Diagnostics.DebuggerNonUserCode]
            internal BindBool(FSharpAsync<Unit> computation, FSharpFunc<Unit, FSharpAsync<bool>> binder)
            {
                this.computation = computation;
                this.binder = binder;
            }

            public override AsyncReturn Invoke(AsyncActivation<bool> ctxt)
            {
                // Sequences a unit step before a bool step. Only the binder's bool reaches the
                // caller; the first step contributes nothing but its ordering and any fault.
                return AsyncPrimitives.Bind<bool, Unit>(ctxt, computation, binder);
            }
        }

        [global::System.Serializable]
        internal sealed class ReturnFalse3 : FSharpFunc<AsyncActivation<bool>, AsyncReturn>
        {
            public static readonly ReturnFalse3 Instance;

            [global::System.Diagnostics.DebuggerNonUserCode]
            internal ReturnFalse3()
            {
            }

            public override AsyncReturn Invoke(AsyncActivation<bool> ctxt)
            {
                // Completes at once with false.
                return AsyncActivation<bool>.Success(ctxt, false);
            }

            static ReturnFalse3()
            {
                Instance = new ReturnFalse3();
            }
        }

        [global::System.Serializable]
        internal sealed class ReturnFalse4 : FSharpFunc<AsyncActivation<bool>, AsyncReturn>
        {
            public static readonly ReturnFalse4 Instance;

            [global::System.Diagnostics.DebuggerNonUserCode]
            internal ReturnFalse4()
            {
            }

            public override AsyncReturn Invoke(AsyncActivation<bool> ctxt)
            {
                // Completes at once with false.
                return AsyncActivation<bool>.Success(ctxt, false);
            }

            static ReturnFalse4()
            {
                Instance = new ReturnFalse4();
            }
        }

        [global::System.Serializable]
        internal sealed class ReturnUnit3 : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
        {
            public static readonly ReturnUnit3 Instance;

            [global::System.Diagnostics.DebuggerNonUserCode]
            internal ReturnUnit3()
            {
            }

            public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt)
            {
                // Completes at once with unit, represented as null.
                return AsyncActivation<Unit>.Success(ctxt, (Unit)null);
            }

            static ReturnUnit3()
            {
                Instance = new ReturnUnit3();
            }
        }

        [global::System.Serializable]
        internal sealed class DelayReturnUnit3 : FSharpFunc<Unit, FSharpAsync<Unit>>
        {
            public static readonly DelayReturnUnit3 Instance;

            [global::System.Diagnostics.DebuggerNonUserCode]
            internal DelayReturnUnit3()
            {
            }

            public override FSharpAsync<Unit> Invoke(Unit unitVar)
            {
                // Returns a new async that finishes with unit and does nothing else.
                return AsyncPrimitives.MakeAsync(ReturnUnit3.Instance);
            }

            static DelayReturnUnit3()
            {
                Instance = new DelayReturnUnit3();
            }
        }

        [global::System.Serializable]
        internal sealed class BindUnit3 : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
        {
            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public FSharpAsync<Unit> computation;

            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public FSharpFunc<Unit, FSharpAsync<Unit>> binder;

            [global::System.Diagnostics.DebuggerNonUserCode]
            internal BindUnit3(FSharpAsync<Unit> computation, FSharpFunc<Unit, FSharpAsync<Unit>> binder)
            {
                this.computation = computation;
                this.binder = binder;
            }

            public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt)
            {
                // The binder runs only after computation finishes; a failure in computation skips
                // it.
                return AsyncPrimitives.Bind<Unit, Unit>(ctxt, computation, binder);
            }
        }

        [global::System.Serializable]
        internal sealed class ReturnUnit4 : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
        {
            public static readonly ReturnUnit4 Instance;

            [global::System.Diagnostics.DebuggerNonUserCode]
            internal ReturnUnit4()
            {
            }

            public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt)
            {
                // Completes at once with unit.
                return AsyncActivation<Unit>.Success(ctxt, (Unit)null);
            }

            static ReturnUnit4()
            {
                Instance = new ReturnUnit4();
            }
        }

        [global::System.Serializable]
        internal sealed class DelayReturnUnit4 : FSharpFunc<Unit, FSharpAsync<Unit>>
        {
            public static readonly DelayReturnUnit4 Instance;

            [global::System.Diagnostics.DebuggerNonUserCode]
            internal DelayReturnUnit4()
            {
            }

            public override FSharpAsync<Unit> Invoke(Unit unitVar)
            {
                // Returns a new async that finishes with unit immediately.
                return AsyncPrimitives.MakeAsync(ReturnUnit4.Instance);
            }

            static DelayReturnUnit4()
            {
                Instance = new DelayReturnUnit4();
            }
        }

        [global::System.Serializable]
        internal sealed class BindUnit4 : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
        {
            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public FSharpAsync<Unit> computation;

            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public FSharpFunc<Unit, FSharpAsync<Unit>> binder;

            [global::System.Diagnostics.DebuggerNonUserCode]
            internal BindUnit4(FSharpAsync<Unit> computation, FSharpFunc<Unit, FSharpAsync<Unit>> binder)
            {
                this.computation = computation;
                this.binder = binder;
            }

            public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt)
            {
                // Runs computation, then the binder, with no value passed on except unit.
                return AsyncPrimitives.Bind<Unit, Unit>(ctxt, computation, binder);
            }
        }

        [global::System.Serializable]
        internal sealed class ReturnTrue3 : FSharpFunc<AsyncActivation<bool>, AsyncReturn>
        {
            public static readonly ReturnTrue3 Instance;

            [global::System.Diagnostics.DebuggerNonUserCode]
            internal ReturnTrue3()
            {
            }

            public override AsyncReturn Invoke(AsyncActivation<bool> ctxt)
            {
                // Completes at once with true.
                return AsyncActivation<bool>.Success(ctxt, true);
            }

            static ReturnTrue3()
            {
                Instance = new ReturnTrue3();
            }
        }

#if OTHER_VERSION // another version of this code, kept out of the build (README: files out of the build)
        [global::System.Serializable]
        internal sealed partial class avz : FSharpFunc<Unit, FSharpAsync<bool>>
        {
            [global::System.Diagnostics.DebuggerNonUserCode]
            internal avz()
            {
            }
        }
#endif
    }
}
