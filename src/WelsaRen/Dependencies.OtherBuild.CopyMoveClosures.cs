/*
 * Builds, as chains of F# async steps, a file copy between two paths of a VFS and the
 * stream-then-delete part of a file move. For a copy, ResolveSourceForCopy runs the VFS path
 * resolver on pathFrom and then ResolveTargetForCopy runs it on pathTo. CopyBetweenFileSystems
 * then looks up a file system for each path: it calls CopyFile when both paths share one, and
 * otherwise opens the source, opens the target and streams from one to the other, ending with bvy.
 * A move starts from an already open source stream: OpenTargetForMove opens the target,
 * CopyThenDelete streams into it, DeleteSource removes the source and FinishMove returns unit.
 * Each step object carries the values that later steps need, and each Bind class pairs one async
 * with the continuation that takes its result, so the steps run strictly in order and a failing
 * step stops the ones after it.
 */
namespace WelsaRen
{
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Module)]
    public static partial class Dependencies
    {
        internal sealed partial class bvy : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit>>
        {
            /// <summary>
            /// Ignores its unit argument and wraps bvx.dnq as an async. CopyToTarget binds it after
            /// the stream copy, so it runs only once the copy has completed.
            /// </summary>
            public override global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit>
            Invoke(global::Microsoft.FSharp.Core.Unit unitArg)
            {
                return global::Microsoft.FSharp.Control.AsyncPrimitives.MakeAsync<global::Microsoft.FSharp.Core.Unit>(global::WelsaRen.Dependencies.bvx.dnq);
            }

            /// <summary>
            /// Shared single instance, which works because the class holds no per-call state;
            /// CopyToTarget reuses it rather than allocating a new continuation for each copy.
            /// </summary>
            internal static readonly global::WelsaRen.Dependencies.bvy Instance = new global::WelsaRen.Dependencies.bvy();
        }

        /// <summary>
        /// Async body that runs the stream copy built in CopyToTarget and, once that copy succeeds,
        /// passes its unit result to the binder, which is bvy.Instance in the shown code.
        /// </summary>
        [global::System.Serializable]
        internal sealed class BindCopyThenFinish : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Control.AsyncActivation<global::Microsoft.FSharp.Core.Unit>, global::Microsoft.FSharp.Control.AsyncReturn>
        {
            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit> computation;
            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit>> binder;
            [global::System.Diagnostics.DebuggerNonUserCode]
            internal BindCopyThenFinish(global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit> computation, global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit>> binder)
            {
                this.computation = computation;
                this.binder = binder;
            }

            public override global::Microsoft.FSharp.Control.AsyncReturn
            Invoke(global::Microsoft.FSharp.Control.AsyncActivation<global::Microsoft.FSharp.Core.Unit> ctxt)
            {
                // AsyncPrimitives.Bind starts computation on the given activation and calls binder
                // with its result only if it succeeds, so an exception from the copy reaches the
                // caller's error path and the finishing step never runs.
                return global::Microsoft.FSharp.Control.AsyncPrimitives.Bind<global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Core.Unit>(ctxt, computation, binder);
            }
        }

        /// <summary>
        /// Last step of a copy between two different file systems: it is called with the open
        /// target stream and already holds the source stream captured by OpenTargetForCopy.
        /// </summary>
        [global::System.Serializable]
        internal sealed class CopyToTarget : global::Microsoft.FSharp.Core.FSharpFunc<global::Streams.IStream, global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit>>
        {
            /// <summary>
            /// Source stream opened in CopyBetweenFileSystems and passed through OpenTargetForCopy.
            /// It must already be open when Invoke runs, because it is read from directly.
            /// </summary>
            public global::Streams.IStream f1;
            [global::System.Diagnostics.DebuggerNonUserCode]
            internal CopyToTarget(global::Streams.IStream f1)
            {
                this.f1 = f1;
            }

            public override global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit>
            Invoke(global::Streams.IStream f2)
            {
                // Copies from the source stream (f1) into the target stream (f2), with all five
                // remaining arguments passed as null.
                global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit> copy = f1.CopyToAsync(f2, null, null, null, null, null);
                global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit>> next = WelsaRen.Dependencies.bvy.Instance;
                // Wrapping in MakeAsync only describes the work: no bytes move until the returned
                // async is run by whatever bound it.
                return global::Microsoft.FSharp.Control.AsyncPrimitives.MakeAsync<global::Microsoft.FSharp.Core.Unit>(new WelsaRen.Dependencies.BindCopyThenFinish(copy, next));
            }
        }

        /// <summary>
        /// Async body that runs the open call on the target path and feeds the resulting stream to
        /// CopyToTarget.
        /// </summary>
        [global::System.Serializable]
        internal sealed class BindOpenTargetForCopy : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Control.AsyncActivation<global::Microsoft.FSharp.Core.Unit>, global::Microsoft.FSharp.Control.AsyncReturn>
        {
            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public global::Microsoft.FSharp.Control.FSharpAsync<global::Streams.IStream> computation;
            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public global::Microsoft.FSharp.Core.FSharpFunc<global::Streams.IStream, global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit>> binder;
            [global::System.Diagnostics.DebuggerNonUserCode]
            internal BindOpenTargetForCopy(global::Microsoft.FSharp.Control.FSharpAsync<global::Streams.IStream> computation, global::Microsoft.FSharp.Core.FSharpFunc<global::Streams.IStream, global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit>> binder)
            {
                this.computation = computation;
                this.binder = binder;
            }

            public override global::Microsoft.FSharp.Control.AsyncReturn
            Invoke(global::Microsoft.FSharp.Control.AsyncActivation<global::Microsoft.FSharp.Core.Unit> ctxt)
            {
                // The type arguments say the whole step yields unit while the inner computation
                // yields an IStream, which is why this class cannot be shared with the
                // unit-to-unit Bind classes.
                return global::Microsoft.FSharp.Control.AsyncPrimitives.Bind<global::Microsoft.FSharp.Core.Unit, global::Streams.IStream>(ctxt, computation, binder);
            }
        }

        /// <summary>
        /// Middle step of a copy across file systems: it receives the open source stream and opens
        /// the target on the file system chosen for pathTo.
        /// </summary>
        [global::System.Serializable]
        internal sealed class OpenTargetForCopy : global::Microsoft.FSharp.Core.FSharpFunc<global::Streams.IStream, global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit>>
        {
            /// <summary>
            /// Destination path, opened on fs2 and not on the source's file system.
            /// </summary>
            public global::System.String pathTo;
            /// <summary>
            /// File system that CopyBetweenFileSystems looked up for pathTo; in this branch it
            /// differs from the source's file system under F# generic equality.
            /// </summary>
            public global::WelsaRen.Dependencies.IFileSystem fs2;
            [global::System.Diagnostics.DebuggerNonUserCode]
            internal OpenTargetForCopy(global::System.String pathTo, global::WelsaRen.Dependencies.IFileSystem fs2)
            {
                this.pathTo = pathTo;
                this.fs2 = fs2;
            }

            public override global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit>
            Invoke(global::Streams.IStream f1)
            {
                // The target is opened only after the source stream has been opened, because this
                // step is the continuation of the source open.
                global::Microsoft.FSharp.Control.FSharpAsync<global::Streams.IStream> openTarget = fs2.OpenFile(pathTo);
                // The source stream is captured in the next closure because the copy needs both
                // streams and the target stream arrives only as the result of the open.
                global::Microsoft.FSharp.Core.FSharpFunc<global::Streams.IStream, global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit>> next = new WelsaRen.Dependencies.CopyToTarget(f1);
                return global::Microsoft.FSharp.Control.AsyncPrimitives.MakeAsync<global::Microsoft.FSharp.Core.Unit>(new WelsaRen.Dependencies.BindOpenTargetForCopy(openTarget, next));
            }
        }

        /// <summary>
        /// Async body that opens the source file and hands its stream to OpenTargetForCopy, making
        /// the source the first stream opened in a copy across file systems.
        /// </summary>
        [global::System.Serializable]
        internal sealed class BindOpenSourceForCopy : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Control.AsyncActivation<global::Microsoft.FSharp.Core.Unit>, global::Microsoft.FSharp.Control.AsyncReturn>
        {
            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public global::Microsoft.FSharp.Control.FSharpAsync<global::Streams.IStream> computation;
            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public global::Microsoft.FSharp.Core.FSharpFunc<global::Streams.IStream, global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit>> binder;
            [global::System.Diagnostics.DebuggerNonUserCode]
            internal BindOpenSourceForCopy(global::Microsoft.FSharp.Control.FSharpAsync<global::Streams.IStream> computation, global::Microsoft.FSharp.Core.FSharpFunc<global::Streams.IStream, global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit>> binder)
            {
                this.computation = computation;
                this.binder = binder;
            }

            public override global::Microsoft.FSharp.Control.AsyncReturn
            Invoke(global::Microsoft.FSharp.Control.AsyncActivation<global::Microsoft.FSharp.Core.Unit> ctxt)
            {
                // Bind calls binder with the source stream only once OpenFile on the source path
                // has succeeded; if that open fails, no target is ever opened.
                return global::Microsoft.FSharp.Control.AsyncPrimitives.Bind<global::Microsoft.FSharp.Core.Unit, global::Streams.IStream>(ctxt, computation, binder);
            }
        }

        /// <summary>
        /// Final decision step of a copy, run after both paths have been resolved. It picks a copy
        /// done by a single file system or a stream copy between two, and throws when either path
        /// has no file system.
        /// </summary>
        [global::System.Serializable]
        internal sealed class CopyBetweenFileSystems : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit>>
        {
            /// <summary>
            /// VFS whose getFS and pathResolver this chain of steps uses; the same instance is
            /// passed unchanged from ResolveSourceForCopy through ResolveTargetForCopy to this
            /// step.
            /// </summary>
            public global::WelsaRen.Dependencies.VFS @this;
            public global::System.String pathFrom;
            public global::System.String pathTo;
            public override global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit>
            Invoke(global::Microsoft.FSharp.Core.Unit unitArg)
            {
                // Both lookups happen before either result is checked, so getFS is always called
                // for both paths, even when the first one finds nothing.
                global::Microsoft.FSharp.Core.FSharpOption<global::WelsaRen.Dependencies.IFileSystem> sourceFs = @this.getFS(pathFrom);
                global::Microsoft.FSharp.Core.FSharpOption<global::WelsaRen.Dependencies.IFileSystem> targetFs = @this.getFS(pathTo);
                // An F# option that is None is held as null, so a null here means that getFS found
                // no file system for pathFrom.
                if (sourceFs != null)
                {
                    global::Microsoft.FSharp.Core.FSharpOption<global::WelsaRen.Dependencies.IFileSystem> someSource = sourceFs;
                    // Same check for pathTo. When either lookup fails, control falls out of both
                    // ifs to the throw below.
                    if (targetFs != null)
                    {
                        global::Microsoft.FSharp.Core.FSharpOption<global::WelsaRen.Dependencies.IFileSystem> someTarget = targetFs;
                        global::WelsaRen.Dependencies.IFileSystem targetFileSystem;
                        global::WelsaRen.Dependencies.IFileSystem sourceFileSystem;
                        // Compares the two file systems with F# generic equality, which for
                        // ordinary objects comes down to their Equals. Example: if both paths map
                        // to one instance, the copy is a single CopyFile call; if they map to two
                        // different instances A and B, the file is opened on A and streamed into a
                        // file opened on B.
                        if (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityIntrinsic<global::WelsaRen.Dependencies.IFileSystem>(someSource.Value, someTarget.Value))
                        {
                            targetFileSystem = someTarget.Value;
                            sourceFileSystem = someSource.Value;
                            // With one shared file system, the copy is handed to it whole with
                            // both original paths, and no streams are opened here.
                            global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit> copy = sourceFileSystem.CopyFile(pathFrom, pathTo);
                            return copy;
                        }
                        else
                        {
                            targetFileSystem = someTarget.Value;
                            sourceFileSystem = someSource.Value;
                            // Across two file systems, the source is opened on its own system, and
                            // the open of the target is chained after it through
                            // OpenTargetForCopy.
                            global::Microsoft.FSharp.Control.FSharpAsync<global::Streams.IStream> openSource = sourceFileSystem.OpenFile(pathFrom);
                            global::Microsoft.FSharp.Core.FSharpFunc<global::Streams.IStream, global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit>> next = new WelsaRen.Dependencies.OpenTargetForCopy(pathTo, targetFileSystem);
                            return global::Microsoft.FSharp.Control.AsyncPrimitives.MakeAsync<global::Microsoft.FSharp.Core.Unit>(new WelsaRen.Dependencies.BindOpenSourceForCopy(openSource, next));
                        }
                    }
                }
                // Reached when either lookup returned None. The exception is raised from Invoke,
                // after both path resolutions have already run, and the message does not say which
                // path failed.
                throw new global::System.Exception("One or more FS do not exist");
            }
        }

        /// <summary>
        /// Async body that runs the resolver on pathTo and then moves on to CopyBetweenFileSystems.
        /// </summary>
        [global::System.Serializable]
        internal sealed class BindResolveTargetForCopy : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Control.AsyncActivation<global::Microsoft.FSharp.Core.Unit>, global::Microsoft.FSharp.Control.AsyncReturn>
        {
            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit> computation;
            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit>> binder;
            [global::System.Diagnostics.DebuggerNonUserCode]
            internal BindResolveTargetForCopy(global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit> computation, global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit>> binder)
            {
                this.computation = computation;
                this.binder = binder;
            }

            public override global::Microsoft.FSharp.Control.AsyncReturn
            Invoke(global::Microsoft.FSharp.Control.AsyncActivation<global::Microsoft.FSharp.Core.Unit> ctxt)
            {
                // The resolver's unit result is passed to the binder, which ignores it; the Bind
                // only enforces that the target resolves before the file systems are looked up.
                return global::Microsoft.FSharp.Control.AsyncPrimitives.Bind<global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Core.Unit>(ctxt, computation, binder);
            }
        }

        /// <summary>
        /// Second step of a copy: it resolves the destination path, then continues with the file
        /// system lookup and the copy itself.
        /// </summary>
        [global::System.Serializable]
        internal sealed class ResolveTargetForCopy : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit>>
        {
            /// <summary>
            /// Same VFS instance that ResolveSourceForCopy held; it is copied into the next step
            /// together with both paths.
            /// </summary>
            public global::WelsaRen.Dependencies.VFS @this;
            public global::System.String pathFrom;
            public global::System.String pathTo;
            public override global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit>
            Invoke(global::Microsoft.FSharp.Core.Unit unitArg)
            {
                // Applies the VFS's curried pathResolver to three arguments in one call: the VFS
                // itself, pathTo and false. The same flag is passed when the source path is
                // resolved.
                global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit> resolveTarget = global::Microsoft.FSharp.Core.FSharpFunc<global::WelsaRen.Dependencies.VFS, global::System.String>.InvokeFast<global::System.Boolean, global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit>>(@this.pathResolver, @this, pathTo, false);
                // Both paths are passed on because the lookup step needs pathFrom and pathTo
                // again, even though this step resolved only pathTo.
                global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit>> next = new WelsaRen.Dependencies.CopyBetweenFileSystems { @this = @this, pathFrom = pathFrom, pathTo = pathTo };
                return global::Microsoft.FSharp.Control.AsyncPrimitives.MakeAsync<global::Microsoft.FSharp.Core.Unit>(new WelsaRen.Dependencies.BindResolveTargetForCopy(resolveTarget, next));
            }
        }

        /// <summary>
        /// Async body that runs the resolver on pathFrom and then chains into ResolveTargetForCopy.
        /// </summary>
        [global::System.Serializable]
        internal sealed class BindResolveSourceForCopy : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Control.AsyncActivation<global::Microsoft.FSharp.Core.Unit>, global::Microsoft.FSharp.Control.AsyncReturn>
        {
            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit> computation;
            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit>> binder;
            [global::System.Diagnostics.DebuggerNonUserCode]
            internal BindResolveSourceForCopy(global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit> computation, global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit>> binder)
            {
                this.computation = computation;
                this.binder = binder;
            }

            public override global::Microsoft.FSharp.Control.AsyncReturn
            Invoke(global::Microsoft.FSharp.Control.AsyncActivation<global::Microsoft.FSharp.Core.Unit> ctxt)
            {
                // Resolution of the source path must finish before resolution of the target path
                // starts, because the second resolver call is built only inside the binder.
                return global::Microsoft.FSharp.Control.AsyncPrimitives.Bind<global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Core.Unit>(ctxt, computation, binder);
            }
        }

        /// <summary>
        /// First step of a copy: called with unit, it starts the chain resolve source, resolve
        /// target, look up file systems, copy.
        /// </summary>
        [global::System.Serializable]
        internal sealed class ResolveSourceForCopy : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit>>
        {
            /// <summary>
            /// VFS that owns pathResolver and getFS; all later copy steps reuse this reference.
            /// </summary>
            public global::WelsaRen.Dependencies.VFS @this;
            public global::System.String pathFrom;
            public global::System.String pathTo;
            public override global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit>
            Invoke(global::Microsoft.FSharp.Core.Unit unitVar)
            {
                // Resolves pathFrom with the same three arguments as the target step: this VFS,
                // the path and false.
                global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit> resolveSource = global::Microsoft.FSharp.Core.FSharpFunc<global::WelsaRen.Dependencies.VFS, global::System.String>.InvokeFast<global::System.Boolean, global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit>>(@this.pathResolver, @this, pathFrom, false);
                // The next step is built now but does nothing until the resolver's async has
                // completed and Bind invokes it.
                global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit>> next = new WelsaRen.Dependencies.ResolveTargetForCopy { @this = @this, pathFrom = pathFrom, pathTo = pathTo };
                return global::Microsoft.FSharp.Control.AsyncPrimitives.MakeAsync<global::Microsoft.FSharp.Core.Unit>(new WelsaRen.Dependencies.BindResolveSourceForCopy(resolveSource, next));
            }
        }

        /// <summary>
        /// Async body that finishes at once with a unit result on the given activation, which ends
        /// the move chain.
        /// </summary>
        [global::System.Serializable]
        internal sealed class ReturnUnit : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Control.AsyncActivation<global::Microsoft.FSharp.Core.Unit>, global::Microsoft.FSharp.Control.AsyncReturn>
        {
            [global::System.Diagnostics.DebuggerNonUserCode]
            internal ReturnUnit()
            {
            }

            public override global::Microsoft.FSharp.Control.AsyncReturn
            Invoke(global::Microsoft.FSharp.Control.AsyncActivation<global::Microsoft.FSharp.Core.Unit> ctxt)
            {
                // F# represents unit as null, so null is the unit value passed as the result.
                global::Microsoft.FSharp.Core.Unit u = null;
                return global::Microsoft.FSharp.Control.AsyncActivation<global::Microsoft.FSharp.Core.Unit>.Success(ctxt, u);
            }

            /// <summary>
            /// Stateless, so one shared instance serves every move that reaches FinishMove.
            /// </summary>
            internal static readonly global::WelsaRen.Dependencies.ReturnUnit Instance = new global::WelsaRen.Dependencies.ReturnUnit();
        }

        /// <summary>
        /// Last step of a move: it runs after the source has been deleted and returns an async that
        /// just completes with unit.
        /// </summary>
        [global::System.Serializable]
        internal sealed class FinishMove : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit>>
        {
            [global::System.Diagnostics.DebuggerNonUserCode]
            internal FinishMove()
            {
            }

            public override global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit>
            Invoke(global::Microsoft.FSharp.Core.Unit unitArg)
            {
                // Returns the shared ReturnUnit body wrapped as an async rather than building a
                // new one for each move.
                return global::Microsoft.FSharp.Control.AsyncPrimitives.MakeAsync<global::Microsoft.FSharp.Core.Unit>(global::WelsaRen.Dependencies.ReturnUnit.Instance);
            }

            /// <summary>
            /// Single shared instance, used by DeleteSource as the continuation after DeleteFile.
            /// </summary>
            internal static readonly global::WelsaRen.Dependencies.FinishMove Instance = new global::WelsaRen.Dependencies.FinishMove();
        }

        /// <summary>
        /// Async body that runs the delete of the source path and then passes its unit result on to
        /// FinishMove.
        /// </summary>
        [global::System.Serializable]
        internal sealed class BindDeleteSource : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Control.AsyncActivation<global::Microsoft.FSharp.Core.Unit>, global::Microsoft.FSharp.Control.AsyncReturn>
        {
            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit> computation;
            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit>> binder;
            [global::System.Diagnostics.DebuggerNonUserCode]
            internal BindDeleteSource(global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit> computation, global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit>> binder)
            {
                this.computation = computation;
                this.binder = binder;
            }

            public override global::Microsoft.FSharp.Control.AsyncReturn
            Invoke(global::Microsoft.FSharp.Control.AsyncActivation<global::Microsoft.FSharp.Core.Unit> ctxt)
            {
                // FinishMove runs only if DeleteFile succeeds, so a failing delete surfaces as the
                // error of the whole move.
                return global::Microsoft.FSharp.Control.AsyncPrimitives.Bind<global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Core.Unit>(ctxt, computation, binder);
            }
        }

        /// <summary>
        /// Step of a move that removes the source file after its contents have been streamed to the
        /// target.
        /// </summary>
        [global::System.Serializable]
        internal sealed class DeleteSource : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit>>
        {
            /// <summary>
            /// Source path deleted by this step; it is the same path given to OpenTargetForMove.
            /// </summary>
            public global::System.String pathFrom;
            /// <summary>
            /// File system that holds the source file; DeleteFile is called on this one, not on the
            /// target's file system.
            /// </summary>
            public global::WelsaRen.Dependencies.IFileSystem fs1;
            [global::System.Diagnostics.DebuggerNonUserCode]
            internal DeleteSource(global::System.String pathFrom, global::WelsaRen.Dependencies.IFileSystem fs1)
            {
                this.pathFrom = pathFrom;
                this.fs1 = fs1;
            }

            public override global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit>
            Invoke(global::Microsoft.FSharp.Core.Unit unitArg)
            {
                // Deleting is chained after the stream copy by BindCopyThenDelete, so the source
                // is removed only once the copy has completed without an exception.
                global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit> delete = fs1.DeleteFile(pathFrom);
                global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit>> next = WelsaRen.Dependencies.FinishMove.Instance;
                return global::Microsoft.FSharp.Control.AsyncPrimitives.MakeAsync<global::Microsoft.FSharp.Core.Unit>(new WelsaRen.Dependencies.BindDeleteSource(delete, next));
            }
        }

        /// <summary>
        /// Async body that runs the stream copy of a move and only then continues into
        /// DeleteSource.
        /// </summary>
        [global::System.Serializable]
        internal sealed class BindCopyThenDelete : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Control.AsyncActivation<global::Microsoft.FSharp.Core.Unit>, global::Microsoft.FSharp.Control.AsyncReturn>
        {
            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit> computation;
            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit>> binder;
            [global::System.Diagnostics.DebuggerNonUserCode]
            internal BindCopyThenDelete(global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit> computation, global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit>> binder)
            {
                this.computation = computation;
                this.binder = binder;
            }

            public override global::Microsoft.FSharp.Control.AsyncReturn
            Invoke(global::Microsoft.FSharp.Control.AsyncActivation<global::Microsoft.FSharp.Core.Unit> ctxt)
            {
                // If the copy fails, Bind never calls the binder, so the source file is left in
                // place rather than being deleted after a partial copy.
                return global::Microsoft.FSharp.Control.AsyncPrimitives.Bind<global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Core.Unit>(ctxt, computation, binder);
            }
        }

        /// <summary>
        /// Streaming step of a move: it receives the open target stream and keeps the source
        /// stream, path and file system that the later delete needs.
        /// </summary>
        [global::System.Serializable]
        internal sealed class CopyThenDelete : global::Microsoft.FSharp.Core.FSharpFunc<global::Streams.IStream, global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit>>
        {
            public global::System.String pathFrom;
            public global::WelsaRen.Dependencies.IFileSystem fs1;
            /// <summary>
            /// Source stream opened before OpenTargetForMove runs; it is the stream read from here.
            /// </summary>
            public global::Streams.IStream f1;
            [global::System.Diagnostics.DebuggerNonUserCode]
            internal CopyThenDelete(global::System.String pathFrom, global::WelsaRen.Dependencies.IFileSystem fs1, global::Streams.IStream f1)
            {
                this.pathFrom = pathFrom;
                this.fs1 = fs1;
                this.f1 = f1;
            }

            public override global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit>
            Invoke(global::Streams.IStream f2)
            {
                // Same stream copy as in CopyToTarget, f1 into f2 with the remaining five
                // arguments passed as null, but this time followed by a delete instead of bvy.
                global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit> copy = f1.CopyToAsync(f2, null, null, null, null, null);
                // pathFrom and fs1 are captured here only so that the delete step can run after
                // the copy.
                global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit>> next = new WelsaRen.Dependencies.DeleteSource(pathFrom, fs1);
                return global::Microsoft.FSharp.Control.AsyncPrimitives.MakeAsync<global::Microsoft.FSharp.Core.Unit>(new WelsaRen.Dependencies.BindCopyThenDelete(copy, next));
            }
        }

        /// <summary>
        /// Async body that opens the target of a move and passes its stream to CopyThenDelete.
        /// </summary>
        [global::System.Serializable]
        internal sealed class BindOpenTargetForMove : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Control.AsyncActivation<global::Microsoft.FSharp.Core.Unit>, global::Microsoft.FSharp.Control.AsyncReturn>
        {
            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public global::Microsoft.FSharp.Control.FSharpAsync<global::Streams.IStream> computation;
            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public global::Microsoft.FSharp.Core.FSharpFunc<global::Streams.IStream, global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit>> binder;
            [global::System.Diagnostics.DebuggerNonUserCode]
            internal BindOpenTargetForMove(global::Microsoft.FSharp.Control.FSharpAsync<global::Streams.IStream> computation, global::Microsoft.FSharp.Core.FSharpFunc<global::Streams.IStream, global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit>> binder)
            {
                this.computation = computation;
                this.binder = binder;
            }

            public override global::Microsoft.FSharp.Control.AsyncReturn
            Invoke(global::Microsoft.FSharp.Control.AsyncActivation<global::Microsoft.FSharp.Core.Unit> ctxt)
            {
                // Bind hands the opened target stream to the binder; if the open fails, no copy or
                // delete happens and the source file stays where it is.
                return global::Microsoft.FSharp.Control.AsyncPrimitives.Bind<global::Microsoft.FSharp.Core.Unit, global::Streams.IStream>(ctxt, computation, binder);
            }
        }

        /// <summary>
        /// Entry step of a move as shown: it is called with an open source stream and carries both
        /// paths and both file systems through the rest of the chain.
        /// </summary>
        [global::System.Serializable]
        internal sealed class OpenTargetForMove : global::Microsoft.FSharp.Core.FSharpFunc<global::Streams.IStream, global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit>>
        {
            public global::System.String pathFrom;
            /// <summary>
            /// Destination path, opened on fs2.
            /// </summary>
            public global::System.String pathTo;
            /// <summary>
            /// File system on which the target is opened.
            /// </summary>
            public global::WelsaRen.Dependencies.IFileSystem fs2;
            /// <summary>
            /// File system of the source, kept only for the delete at the end of the move.
            /// </summary>
            public global::WelsaRen.Dependencies.IFileSystem fs1;
            [global::System.Diagnostics.DebuggerNonUserCode]
            internal OpenTargetForMove(global::System.String pathFrom, global::System.String pathTo, global::WelsaRen.Dependencies.IFileSystem fs2, global::WelsaRen.Dependencies.IFileSystem fs1)
            {
                this.pathFrom = pathFrom;
                this.pathTo = pathTo;
                this.fs2 = fs2;
                this.fs1 = fs1;
            }

            public override global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit>
            Invoke(global::Streams.IStream f1)
            {
                // Opens the target on fs2, which may be a different file system from the one
                // holding the source, since the bytes are streamed.
                global::Microsoft.FSharp.Control.FSharpAsync<global::Streams.IStream> openTarget = fs2.OpenFile(pathTo);
                // The source stream, source path and source file system are packed into the next
                // step together, because the copy and then the delete need all three after the
                // target has been opened.
                global::Microsoft.FSharp.Core.FSharpFunc<global::Streams.IStream, global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit>> next = new WelsaRen.Dependencies.CopyThenDelete(pathFrom, fs1, f1);
                return global::Microsoft.FSharp.Control.AsyncPrimitives.MakeAsync<global::Microsoft.FSharp.Core.Unit>(new WelsaRen.Dependencies.BindOpenTargetForMove(openTarget, next));
            }
        }

        [global::System.Serializable]
        internal sealed partial class bwr : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Control.AsyncActivation<global::Microsoft.FSharp.Core.Unit>, global::Microsoft.FSharp.Control.AsyncReturn>
        {
            /// <summary>
            /// Async whose result is a stream, run before binder is called.
            /// </summary>
            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public global::Microsoft.FSharp.Control.FSharpAsync<global::Streams.IStream> computation;
            /// <summary>
            /// Continuation that receives the stream produced by computation and returns a unit
            /// async to run next.
            /// </summary>
            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public global::Microsoft.FSharp.Core.FSharpFunc<global::Streams.IStream, global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit>> binder;
        }
    }
}
