/*
 * Copies the file at pathFrom to pathTo as a chain of F# async closures that picks one of three
 * routes. ga asks localVFS whether pathFrom exists, fy then asks whether pathTo exists, and fw
 * chooses the route. If both paths exist locally it calls localVFS.CopyFile. If exactly one exists
 * it streams the data through @this. If neither exists it sends a "VFS"/"CopyFile" request through
 * callShared. The stream route opens the source, makes sure the target exists on @this, opens it
 * and runs CopyToAsync, then disposes the target stream before the source stream.
 */
using System;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;

namespace WelsaRen
{
    public static partial class CoreClient
    {
        internal sealed partial class fg : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Control.AsyncActivation<Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Control.AsyncReturn>
        {
            /// <summary>
            /// Holds the CreateFile computation from fq together with its continuation ff.cnf, so
            /// that the two run as one async step.
            /// </summary>
            [System.Diagnostics.DebuggerNonUserCode]
            internal fg(Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> computation, Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>> binder)
            {
                this.computation = computation;
                this.binder = binder;
            }
            public override Microsoft.FSharp.Control.AsyncReturn Invoke(Microsoft.FSharp.Control.AsyncActivation<Microsoft.FSharp.Core.Unit> ctxt)
            {
                // Bind runs computation, hands its unit result to binder, and continues with
                // whatever async binder returns, all on ctxt's continuation, so failure or
                // cancellation in either half reaches ctxt.
                return Microsoft.FSharp.Control.AsyncPrimitives.Bind(ctxt, computation, this.binder);
            }
        }

        /// <summary>
        /// An async body that completes at once with unit. fi uses its single shared instance to
        /// end the copy step.
        /// </summary>
        [System.Serializable]
        internal sealed class fh : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Control.AsyncActivation<Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Control.AsyncReturn>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal fh()
            {
            }

            public override Microsoft.FSharp.Control.AsyncReturn Invoke(Microsoft.FSharp.Control.AsyncActivation<Microsoft.FSharp.Core.Unit> ctxt)
            {
                // The value null stands for F# unit, so this succeeds immediately without doing
                // any work.
                return Microsoft.FSharp.Control.AsyncActivation<Microsoft.FSharp.Core.Unit>.Success(ctxt, null);
            }

            /// <summary>
            /// The body is stateless, so one shared instance serves every call.
            /// </summary>
            internal static readonly WelsaRen.CoreClient.fh cng = new WelsaRen.CoreClient.fh();
        }

        /// <summary>
        /// Continuation used after CopyToAsync: it drops the unit result and returns an async that
        /// finishes immediately, so the copy step yields plain unit.
        /// </summary>
        [System.Serializable]
        internal sealed class fi : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal fi()
            {
            }

            public override Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> Invoke(
                Microsoft.FSharp.Core.Unit _arg11
            )
            {
                // Wraps fh.cng, so no new object is allocated per call.
                return Microsoft.FSharp.Control.AsyncPrimitives.MakeAsync(
                    WelsaRen.CoreClient.fh.cng);
            }

            /// <summary>
            /// Shared stateless instance that fk uses as its binder.
            /// </summary>
            internal static readonly WelsaRen.CoreClient.fi cnh = new WelsaRen.CoreClient.fi();
        }

        /// <summary>
        /// Sequences CopyToAsync with its continuation fi.cnh. fk builds one for each stream pair.
        /// </summary>
        [System.Serializable]
        internal sealed class fj : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Control.AsyncActivation<Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Control.AsyncReturn>
        {
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            public Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> computation;
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            public Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>> binder;
            [System.Diagnostics.DebuggerNonUserCode]
            internal fj(Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> computation, Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>> binder)
            {
                this.computation = computation;
                this.binder = binder;
            }
            public override Microsoft.FSharp.Control.AsyncReturn Invoke(Microsoft.FSharp.Control.AsyncActivation<Microsoft.FSharp.Core.Unit> ctxt)
            {
                // The copy runs to completion before binder is invoked, so the returned async does
                // not finish until all data has been written.
                return Microsoft.FSharp.Control.AsyncPrimitives.Bind(ctxt, computation, this.binder);
            }
        }

        /// <summary>
        /// Given the opened target stream, builds the actual data transfer from the captured source
        /// stream into it.
        /// </summary>
        [System.Serializable]
        internal sealed class fk : Microsoft.FSharp.Core.FSharpFunc<Streams.IStream, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>>
        {
            /// <summary>
            /// Source stream captured from ft/fq. It is owned and disposed by the Using in fu, not
            /// here.
            /// </summary>
            public Streams.IStream streamFrom;
            [System.Diagnostics.DebuggerNonUserCode]
            internal fk(Streams.IStream streamFrom)
            {
                this.streamFrom = streamFrom;
            }

            public override Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> Invoke(
                Streams.IStream streamTo
            )
            {
                Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> computation;
                // Every optional argument is None, so CopyToAsync applies its own defaults for the
                // progress callback, the two long values and the two int values.
                computation = this.streamFrom.CopyToAsync(
                    streamTo, FSharpOption<FSharpFunc<Tuple<long, long>, Unit>>.None,
                    FSharpOption<long>.None, FSharpOption<long>.None,
                    FSharpOption<int>.None, FSharpOption<int>.None
                );
                Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>> 
                    binder;
                // The trailing bind turns the copy into a plain unit-returning step, matching the
                // type the Using in fl expects.
                binder = WelsaRen.CoreClient.fi.cnh;
                return Microsoft.FSharp.Control.AsyncPrimitives.MakeAsync(
                    new WelsaRen.CoreClient.fj(computation, binder));
            }
        }

        /// <summary>
        /// Continuation after OpenFile(pathTo): it scopes the target stream so that it is disposed
        /// once the copy ends.
        /// </summary>
        [System.Serializable]
        internal sealed class fl : Microsoft.FSharp.Core.FSharpFunc<Streams.IStream, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>>
        {
            /// <summary>
            /// Source stream passed through unchanged to fk.
            /// </summary>
            public Streams.IStream streamFrom;
            [System.Diagnostics.DebuggerNonUserCode]
            internal fl(Streams.IStream streamFrom)
            {
                this.streamFrom = streamFrom;
            }

            public override Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> Invoke(
                Streams.IStream streamTo
            )
            {
                // The F# async Using disposes streamTo when fk's async completes, fails or is
                // cancelled. The target is therefore closed before control returns to fu, which
                // then closes the source.
                return Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Using<
                    Streams.IStream, Microsoft.FSharp.Core.Unit
                >(
                  streamTo, new WelsaRen.CoreClient.fk(this.streamFrom)
                );
            }
        }

        /// <summary>
        /// Binds OpenFile(pathTo) to fl, so that fl receives the opened target stream.
        /// </summary>
        [System.Serializable]
        internal sealed class fm : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Control.AsyncActivation<Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Control.AsyncReturn>
        {
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            public Microsoft.FSharp.Control.FSharpAsync<Streams.IStream> computation;
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            public Microsoft.FSharp.Core.FSharpFunc<Streams.IStream, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>> binder;
            [System.Diagnostics.DebuggerNonUserCode]
            internal fm(Microsoft.FSharp.Control.FSharpAsync<Streams.IStream> computation, Microsoft.FSharp.Core.FSharpFunc<Streams.IStream, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>> binder)
            {
                this.computation = computation;
                this.binder = binder;
            }
            public override Microsoft.FSharp.Control.AsyncReturn Invoke(Microsoft.FSharp.Control.AsyncActivation<Microsoft.FSharp.Core.Unit> ctxt)
            {
                return Microsoft.FSharp.Control.AsyncPrimitives.Bind(ctxt, computation, this.binder);
            }
        }

        [System.Serializable]
        internal sealed class fn : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>>
        {
            public Dependencies.IMountableFileSystem @this;
            public string pathTo;
            public Streams.IStream streamFrom;
            public override Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> Invoke(
                Microsoft.FSharp.Core.Unit unitVar
            )
            {
                Microsoft.FSharp.Control.FSharpAsync<Streams.IStream> computation;
                // Opening pathTo here relies on fq having already created the file when it was
                // missing.
                computation = this.@this.OpenFile(this.pathTo);
                FSharpFunc<Streams.IStream, FSharpAsync<Unit>> binder;
                binder = new WelsaRen.CoreClient.fl(this.streamFrom);
                // The stream returned by OpenFile flows into fl, which owns and disposes it.
                return Microsoft.FSharp.Control.AsyncPrimitives.MakeAsync(
                    new WelsaRen.CoreClient.fm(computation, binder));
            }
        }

        /// <summary>
        /// Ignores its unit argument and returns the prebuilt computation2, letting fp run the
        /// open-and-copy step after part1.
        /// </summary>
        [System.Serializable]
        internal sealed class fo : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>>
        {
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            public Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> computation2;
            [System.Diagnostics.DebuggerNonUserCode]
            internal fo(Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> computation2)
            {
                this.computation2 = computation2;
            }

            public override Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> Invoke(
                Microsoft.FSharp.Core.Unit unitVar0
            )
            {
                // Returns the same async object each time. Because it came from Delay, each run
                // calls fn.Invoke afresh.
                return this.computation2;
            }
        }

        /// <summary>
        /// Runs part1, which creates the target if needed, and then part2, which opens and copies.
        /// This fixes the order create, open, copy.
        /// </summary>
        [System.Serializable]
        internal sealed class fp : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Control.AsyncActivation<Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Control.AsyncReturn>
        {
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            public Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> computation1;
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            public Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>> part2;
            [System.Diagnostics.DebuggerNonUserCode]
            internal fp(Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> computation1, Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>> part2)
            {
                this.computation1 = computation1;
                this.part2 = part2;
            }
            public override Microsoft.FSharp.Control.AsyncReturn Invoke(Microsoft.FSharp.Control.AsyncActivation<Microsoft.FSharp.Core.Unit> ctxt)
            {
                // part2 is invoked only after computation1 succeeds. If CreateFile fails, the open
                // and copy never start.
                return Microsoft.FSharp.Control.AsyncPrimitives.Bind(ctxt, computation1, this.part2);
            }
        }

        [System.Serializable]
        internal sealed class fq : Microsoft.FSharp.Core.FSharpFunc<bool, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>>
        {
            public Dependencies.IMountableFileSystem @this;
            public string pathTo;
            public Streams.IStream streamFrom;
            public override Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> Invoke(bool toExists)
            {
                Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> part1;
                if (toExists)
                {
                    // The target already exists on @this, so the first step is an empty unit async
                    // and the copy goes straight into the existing file.
                    part1 = Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
                }
                else
                {
                    Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> computation1;
                    // Creates pathTo on @this so that the OpenFile call in fn has a file to open.
                    computation1 = this.@this.CreateFile(this.pathTo);
                    FSharpFunc<Unit, FSharpAsync<Unit>> binder;
                    // The unit result of CreateFile is handed to ff.cnf before the sequence
                    // continues.
                    binder = WelsaRen.CoreClient.ff.cnf;
                    part1 = Microsoft.FSharp.Control.AsyncPrimitives.MakeAsync(
                        new WelsaRen.CoreClient.fg(computation1, binder));
                }
                Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> computation2;
                // Delay wraps fn so that OpenFile(pathTo) is not called while this method builds
                // the chain. It runs only when part2 is reached, after creation.
                computation2 = Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Microsoft.FSharp.Core.Unit>(
                    new WelsaRen.CoreClient.fn(
                        this.@this, this.pathTo, this.streamFrom
                    )
                );
                Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>> part2;
                part2 = new WelsaRen.CoreClient.fo(computation2);
                // For example, if the target is missing the run is CreateFile, then ff.cnf, then
                // OpenFile, then CopyToAsync. If it exists, the run is Zero, then OpenFile, then
                // CopyToAsync.
                return Microsoft.FSharp.Control.AsyncPrimitives.MakeAsync(
                    new WelsaRen.CoreClient.fp(part1, part2));
            }
        }

        [System.Serializable]
        internal sealed class fr : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Control.AsyncActivation<Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Control.AsyncReturn>
        {
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            public Microsoft.FSharp.Control.FSharpAsync<bool> computation;
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            public Microsoft.FSharp.Core.FSharpFunc<bool, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>> binder;
            [System.Diagnostics.DebuggerNonUserCode]
            internal fr(Microsoft.FSharp.Control.FSharpAsync<bool> computation, Microsoft.FSharp.Core.FSharpFunc<bool, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>> binder)
            {
                this.computation = computation;
                this.binder = binder;
            }
            public override Microsoft.FSharp.Control.AsyncReturn Invoke(Microsoft.FSharp.Control.AsyncActivation<Microsoft.FSharp.Core.Unit> ctxt)
            {
                return Microsoft.FSharp.Control.AsyncPrimitives.Bind(ctxt, computation, this.binder);
            }
        }

        [System.Serializable]
        internal sealed class ft : Microsoft.FSharp.Core.FSharpFunc<Streams.IStream, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>>
        {
            public Dependencies.IMountableFileSystem @this;
            public string pathTo;
            public override Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> Invoke(
                Streams.IStream streamFrom
            )
            {
                Microsoft.FSharp.Control.FSharpAsync<bool> computation;
                // This existence check runs while the source stream is already open, so the source
                // is held open through target creation and the whole copy.
                computation = this.@this.FileExists(this.pathTo);
                FSharpFunc<bool, FSharpAsync<Unit>> binder;
                // The source stream moves into fq by field copy. Disposal stays with the Using in
                // fu.
                binder = new WelsaRen.CoreClient.fq(this.@this, this.pathTo, streamFrom);
                return Microsoft.FSharp.Control.AsyncPrimitives.MakeAsync(
                    new WelsaRen.CoreClient.fr(computation, binder));
            }
        }

        [System.Serializable]
        internal sealed class fu : Microsoft.FSharp.Core.FSharpFunc<Streams.IStream, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>>
        {
            public Dependencies.IMountableFileSystem @this;
            public string pathTo;
            public override Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> Invoke(
                Streams.IStream streamFrom
            )
            {
                // The source stream is disposed only after ft's entire chain (check, create, open,
                // copy) has finished or failed, so the stream stays readable throughout the copy.
                return Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Using<
                    Streams.IStream, Microsoft.FSharp.Core.Unit
                >(
                  streamFrom,
                  new WelsaRen.CoreClient.ft(
                      this.@this, this.pathTo
                  )
                );
            }
        }

        [System.Serializable]
        internal sealed class fv : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Control.AsyncActivation<Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Control.AsyncReturn>
        {
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            public Microsoft.FSharp.Control.FSharpAsync<Streams.IStream> computation;
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            public Microsoft.FSharp.Core.FSharpFunc<Streams.IStream, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>> binder;
            [System.Diagnostics.DebuggerNonUserCode]
            internal fv(Microsoft.FSharp.Control.FSharpAsync<Streams.IStream> computation, Microsoft.FSharp.Core.FSharpFunc<Streams.IStream, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>> binder)
            {
                this.computation = computation;
                this.binder = binder;
            }
            public override Microsoft.FSharp.Control.AsyncReturn Invoke(Microsoft.FSharp.Control.AsyncActivation<Microsoft.FSharp.Core.Unit> ctxt)
            {
                return Microsoft.FSharp.Control.AsyncPrimitives.Bind(ctxt, computation, this.binder);
            }
        }

        /// <summary>
        /// Chooses the copy route from the two localVFS existence flags: fFromExists is captured
        /// and fToExists arrives as the argument.
        /// </summary>
        [System.Serializable]
        internal sealed class fw : Microsoft.FSharp.Core.FSharpFunc<bool, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>>
        {
            /// <summary>
            /// IPC state that is used only by the callShared route, where neither path exists
            /// locally.
            /// </summary>
            public WelsaRen.CoreClient.IPCHandler handler;
            public System.Collections.Generic.Dictionary<
                System.Guid, Tuple<FSharpFunc<object, Unit>, FSharpFunc<Exception, Unit>>
            > callbackDictionary;
            /// <summary>
            /// File system queried by ga and fy for both existence flags. It performs the copy
            /// itself only when both paths are present there.
            /// </summary>
            public Dependencies.IMountableFileSystem localVFS;
            /// <summary>
            /// File system used by the stream route for open, exists and create.
            /// </summary>
            public Dependencies.IMountableFileSystem @this;
            public string pathFrom;
            public string pathTo;
            /// <summary>
            /// Result of localVFS.FileExists(pathFrom), captured by fy before pathTo is checked.
            /// </summary>
            public bool fFromExists;
            public override Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> Invoke(
                bool fToExists
            )
            {
                // Both ends are present in localVFS, so localVFS performs the copy directly
                // without opening any streams.
                if (this.fFromExists && fToExists)
                {
                    return this.localVFS.CopyFile(this.pathFrom, this.pathTo);
                }
                else
                {
                    // Reached only when at most one flag is true. For example, fFromExists = true
                    // and fToExists = false gives the stream route, and false and false falls to
                    // the else branch.
                    if (fToExists || this.fFromExists)
                    {
                        Microsoft.FSharp.Control.FSharpAsync<Streams.IStream> computation;
                        // The source is opened through @this, even in the case where only pathTo
                        // exists in localVFS.
                        computation = this.@this.OpenFile(this.pathFrom);
                        FSharpFunc<Streams.IStream, FSharpAsync<Unit>> binder;
                        // fu receives pathTo and @this so that it can check, create and open the
                        // target after the source stream is available.
                        binder = new WelsaRen.CoreClient.fu(this.@this, this.pathTo);
                        return Microsoft.FSharp.Control.AsyncPrimitives.MakeAsync(
                            new WelsaRen.CoreClient.fv(computation, binder));
                    }
                    else
                    {
                        Tuple<string, string> request;
                        request = new Tuple<string, string>(this.pathFrom, this.pathTo);
                        // Neither path exists in localVFS, so the pair (pathFrom, pathTo) is
                        // handed to callShared with handler, callbackDictionary and a Guid freshly
                        // generated for this call.
                        return WelsaRen.CoreClient.callShared<
                           Tuple<string, string>, Microsoft.FSharp.Core.Unit
                       >(
                          this.handler, this.callbackDictionary, System.Guid.NewGuid(),
                          "VFS", "CopyFile", request
                      );
                    }
                }
            }
        }

        /// <summary>
        /// Binds localVFS.FileExists(pathTo) to fw, so that fw receives fToExists.
        /// </summary>
        [System.Serializable]
        internal sealed class fx : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Control.AsyncActivation<Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Control.AsyncReturn>
        {
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            public Microsoft.FSharp.Control.FSharpAsync<bool> computation;
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            public Microsoft.FSharp.Core.FSharpFunc<bool, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>> binder;
            [System.Diagnostics.DebuggerNonUserCode]
            internal fx(Microsoft.FSharp.Control.FSharpAsync<bool> computation, Microsoft.FSharp.Core.FSharpFunc<bool, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>> binder)
            {
                this.computation = computation;
                this.binder = binder;
            }
            public override Microsoft.FSharp.Control.AsyncReturn Invoke(Microsoft.FSharp.Control.AsyncActivation<Microsoft.FSharp.Core.Unit> ctxt)
            {
                return Microsoft.FSharp.Control.AsyncPrimitives.Bind(ctxt, computation, this.binder);
            }
        }

        /// <summary>
        /// Second step of the chain: it receives whether pathFrom exists in localVFS and goes on to
        /// check pathTo.
        /// </summary>
        [System.Serializable]
        internal sealed class fy : Microsoft.FSharp.Core.FSharpFunc<bool, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>>
        {
            public WelsaRen.CoreClient.IPCHandler handler;
            public System.Collections.Generic.Dictionary<
                System.Guid, Tuple<FSharpFunc<object, Unit>, FSharpFunc<Exception, Unit>>
            > callbackDictionary;
            public Dependencies.IMountableFileSystem localVFS;
            public Dependencies.IMountableFileSystem @this;
            public string pathFrom;
            public string pathTo;
            public override Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> Invoke(
                bool fFromExists
            )
            {
                Microsoft.FSharp.Control.FSharpAsync<bool> computation;
                // The check on pathTo starts only after the check on pathFrom has finished, so the
                // two existence queries run one after the other.
                computation = this.localVFS.FileExists(this.pathTo);
                FSharpFunc<bool, FSharpAsync<Unit>> binder;
                // All captured state, plus the new fFromExists flag, is copied into fw so that fw
                // can decide the route with both flags.
                binder = new WelsaRen.CoreClient.fw(
                    this.handler, this.callbackDictionary,
                    this.localVFS,
                    this.@this, this.pathFrom,
                    this.pathTo, fFromExists
                );
                return Microsoft.FSharp.Control.AsyncPrimitives.MakeAsync(new WelsaRen.CoreClient.fx(computation, binder));
            }
        }

        /// <summary>
        /// Binds localVFS.FileExists(pathFrom) to fy, so that fy receives fFromExists.
        /// </summary>
        [System.Serializable]
        internal sealed class fz : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Control.AsyncActivation<Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Control.AsyncReturn>
        {
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            public Microsoft.FSharp.Control.FSharpAsync<bool> computation;
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            public Microsoft.FSharp.Core.FSharpFunc<bool, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>> binder;
            [System.Diagnostics.DebuggerNonUserCode]
            internal fz(Microsoft.FSharp.Control.FSharpAsync<bool> computation, Microsoft.FSharp.Core.FSharpFunc<bool, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>> binder)
            {
                this.computation = computation;
                this.binder = binder;
            }
            public override Microsoft.FSharp.Control.AsyncReturn Invoke(Microsoft.FSharp.Control.AsyncActivation<Microsoft.FSharp.Core.Unit> ctxt)
            {
                return Microsoft.FSharp.Control.AsyncPrimitives.Bind(ctxt, computation, this.binder);
            }
        }

        /// <summary>
        /// Entry closure of the copy chain. It ignores its unit argument and carries every input
        /// the later steps need.
        /// </summary>
        [System.Serializable]
        internal sealed class ga : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>>
        {
            public WelsaRen.CoreClient.IPCHandler handler;
            public System.Collections.Generic.Dictionary<
                System.Guid, Tuple<FSharpFunc<object, Unit>, FSharpFunc<Exception, Unit>>
            > callbackDictionary;
            public Dependencies.IMountableFileSystem localVFS;
            public Dependencies.IMountableFileSystem @this;
            public string pathFrom;
            public string pathTo;
            public override Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> Invoke(
                Microsoft.FSharp.Core.Unit unitVar
            )
            {
                Microsoft.FSharp.Control.FSharpAsync<bool> computation;
                // The first query checks pathFrom. Nothing is opened or created on either file
                // system until both existence flags are known.
                computation = this.localVFS.FileExists(this.pathFrom);
                FSharpFunc<bool, FSharpAsync<Unit>> binder;
                // fy takes the same state minus nothing, because every field is needed by fw at
                // the end of the chain.
                binder = new WelsaRen.CoreClient.fy(
                    this.handler, this.callbackDictionary,
                    this.localVFS,
                    this.@this, this.pathFrom,
                    this.pathTo
                );
                return Microsoft.FSharp.Control.AsyncPrimitives.MakeAsync(new WelsaRen.CoreClient.fz(computation, binder));
            }
        }

        /// <summary>
        /// Another stateless body that completes immediately with unit, exposed through the shared
        /// instance cni.
        /// </summary>
        [System.Serializable]
        internal sealed class gb : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Control.AsyncActivation<Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Control.AsyncReturn>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal gb()
            {
            }

            public override Microsoft.FSharp.Control.AsyncReturn Invoke(Microsoft.FSharp.Control.AsyncActivation<Microsoft.FSharp.Core.Unit> ctxt)
            {
                // Succeeds with null, which is F# unit, without touching ctxt's cancellation or
                // error paths.
                return Microsoft.FSharp.Control.AsyncActivation<Microsoft.FSharp.Core.Unit>.Success(ctxt, null);
            }

            /// <summary>
            /// Single shared instance, because the body has no state.
            /// </summary>
            internal static readonly WelsaRen.CoreClient.gb cni = new WelsaRen.CoreClient.gb();
        }

        [System.Serializable]
        internal sealed partial class gc : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>>
        {
            /// <summary>
            /// Parameterless constructor: gc captures no state in this declaration.
            /// </summary>
            [System.Diagnostics.DebuggerNonUserCode]
            internal gc() { }
        }
    }
}
