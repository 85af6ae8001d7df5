/*
 * Moves a file from pathFrom to pathTo as a chain of F# async steps, where each step is a function
 * object that builds the next step from its captured fields. The chain receives a bool for the
 * source, checks pathTo on localVFS, and then takes one of three routes. If both flags are true,
 * localVFS moves the file. If exactly one is true, @this streams the source into the target and
 * then deletes the source. If neither is true, the move is sent as a "VFS" "MoveFile" request
 * through the publisher. Paths, filesystems and streams are handed down by constructor arguments,
 * and the only mutable state the steps share is the callback dictionary reference.
 */
namespace EtoApp
{
    public static partial class App {
        internal sealed partial class UnitAsyncSupplier : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>> {
            /// <summary>
            /// Shared singleton continuation that runs after DeleteFile finishes, so every delete
            /// step reuses one instance instead of allocating a new one.
            /// </summary>
            internal static readonly UnitAsyncSupplier Instance = new UnitAsyncSupplier();
        }
        /// <summary>
        /// Runs the DeleteFile computation and then hands its unit result to the binder; MakeAsync
        /// wraps this object into an FSharpAsync.
        /// </summary>
        internal sealed class DeleteBindActivation : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Control.AsyncActivation<Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Control.AsyncReturn> {
            public Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> computation;
            public Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>> binder;
            internal DeleteBindActivation(Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> computation, Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>> binder) {
                this.computation = computation;
                this.binder = binder;
            }
            /// <summary>
            /// AsyncPrimitives.Bind starts the computation under ctxt, so cancellation and
            /// exception continuations flow from the enclosing workflow into the deletion.
            /// </summary>
            public override Microsoft.FSharp.Control.AsyncReturn Invoke(Microsoft.FSharp.Control.AsyncActivation<Microsoft.FSharp.Core.Unit> ctxt) {
                return Microsoft.FSharp.Control.AsyncPrimitives.Bind<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>(ctxt, computation, binder);
            }
        }
        internal sealed partial class DeleteSourceFileAsync : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>> {
            /// <summary>
            /// Captured filesystem and source path; both are set from the step that copied the
            /// data, so the file that gets deleted is the one that was read.
            /// </summary>
            public WelsaRen.Dependencies.IMountableFileSystem @this;public string pathFrom;
            /// <summary>
            /// The unit argument is ignored; it only marks the point in the chain after the copy
            /// has completed.
            /// </summary>
            public override Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> Invoke(Microsoft.FSharp.Core.Unit unitArg) {
                // DeleteFile goes to @this, not localVFS, which matches the filesystem that opened
                // the source in the copy route.
                Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> deletion = this.@this.DeleteFile(pathFrom);
                Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>> continuation = UnitAsyncSupplier.Instance;
                // If the deletion fails, Bind routes the exception to ctxt and never calls the
                // continuation.
                return Microsoft.FSharp.Control.AsyncPrimitives.MakeAsync<Microsoft.FSharp.Core.Unit>(new DeleteBindActivation(deletion, continuation));
            }
        }
        /// <summary>
        /// Same shape as the delete activation, but here the first computation is the stream copy
        /// and the binder is the delete step.
        /// </summary>
        internal sealed class CopyBindActivation : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Control.AsyncActivation<Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Control.AsyncReturn> {
            public Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> computation;
            public Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>> binder;
            internal CopyBindActivation(Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> computation, Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>> binder) {
                this.computation = computation;
                this.binder = binder;
            }
            public override Microsoft.FSharp.Control.AsyncReturn Invoke(Microsoft.FSharp.Control.AsyncActivation<Microsoft.FSharp.Core.Unit> ctxt) {
                return Microsoft.FSharp.Control.AsyncPrimitives.Bind<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>(ctxt, computation, binder);
            }
        }
        internal sealed partial class CopyStreamToAsync : Microsoft.FSharp.Core.FSharpFunc<WelsaRen.Streams.IStream, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>> {
            /// <summary>
            /// streamFrom is already open and owned by the outer Using in UsingSourceStream; this
            /// step only reads from it and never disposes it.
            /// </summary>
            public WelsaRen.Dependencies.IMountableFileSystem @this;public string pathFrom;public WelsaRen.Streams.IStream streamFrom;
            public override Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> Invoke(WelsaRen.Streams.IStream streamTo) {
                // The copy gets no values for its five remaining parameters, so whatever defaults
                // CopyToAsync applies to null arguments hold here.
                Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> copy = streamFrom.CopyToAsync(streamTo, null, null, null, null, null);
                // A new delete step is built for each copy, so a copy that throws never reaches
                // the deletion and the source file stays in place.
                Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>> deleteSource = new DeleteSourceFileAsync(this.@this, pathFrom);
                // Order enforced by the bind: the copy completes first, then the delete runs, all
                // still inside both Using scopes, so both streams are still open when DeleteFile
                // runs.
                return Microsoft.FSharp.Control.AsyncPrimitives.MakeAsync<Microsoft.FSharp.Core.Unit>(new CopyBindActivation(copy, deleteSource));
            }
        }
        internal sealed partial class UsingCopyStream : Microsoft.FSharp.Core.FSharpFunc<WelsaRen.Streams.IStream, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>> {
            /// <summary>
            /// Receives the opened destination stream; the captured source fields are passed
            /// through untouched to the copy step.
            /// </summary>
            public WelsaRen.Dependencies.IMountableFileSystem @this;public string pathFrom;public WelsaRen.Streams.IStream streamFrom;
            public override Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> Invoke(WelsaRen.Streams.IStream streamTo) {
                // Using disposes streamTo when the copy-and-delete body finishes, whether it
                // succeeds, throws or is cancelled.
                return Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Using<WelsaRen.Streams.IStream, Microsoft.FSharp.Core.Unit>(streamTo, new CopyStreamToAsync(this.@this, pathFrom, streamFrom));
            }
        }
        /// <summary>
        /// Bind wrapper whose computation yields an IStream instead of unit; it is used to open the
        /// destination and pass the open stream on to the Using step.
        /// </summary>
        internal sealed class OpenStreamBindActivation : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Control.AsyncActivation<Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Control.AsyncReturn> {
            public Microsoft.FSharp.Control.FSharpAsync<WelsaRen.Streams.IStream> computation;
            public Microsoft.FSharp.Core.FSharpFunc<WelsaRen.Streams.IStream, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>> binder;
            internal OpenStreamBindActivation(Microsoft.FSharp.Control.FSharpAsync<WelsaRen.Streams.IStream> computation, Microsoft.FSharp.Core.FSharpFunc<WelsaRen.Streams.IStream, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>> binder) {
                this.computation = computation;
                this.binder = binder;
            }
            /// <summary>
            /// The type arguments are result type unit and intermediate type IStream, so the binder
            /// receives the stream that OpenFile produced.
            /// </summary>
            public override Microsoft.FSharp.Control.AsyncReturn Invoke(Microsoft.FSharp.Control.AsyncActivation<Microsoft.FSharp.Core.Unit> ctxt) {
                return Microsoft.FSharp.Control.AsyncPrimitives.Bind<Microsoft.FSharp.Core.Unit, WelsaRen.Streams.IStream>(ctxt, computation, binder);
            }
        }
        internal sealed partial class OpenDestinationStream : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>> {
            /// <summary>
            /// Holds everything the rest of the chain needs, including streamFrom, which is opened
            /// earlier and stays open across this step.
            /// </summary>
            public WelsaRen.Dependencies.IMountableFileSystem @this;public string pathFrom;public string pathTo;public WelsaRen.Streams.IStream streamFrom;
            public override Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> Invoke(Microsoft.FSharp.Core.Unit unitArg) {
                // pathTo is opened only after the create-or-skip step has run, because this Invoke
                // is reached through Delay in EnsureDestinationExists.
                Microsoft.FSharp.Control.FSharpAsync<WelsaRen.Streams.IStream> openTarget = this.@this.OpenFile(pathTo);
                // The destination stream is not known yet, so the next step captures only the
                // source side and takes streamTo as its argument.
                Microsoft.FSharp.Core.FSharpFunc<WelsaRen.Streams.IStream, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>> copyInto = new UsingCopyStream(this.@this, pathFrom, streamFrom);
                return Microsoft.FSharp.Control.AsyncPrimitives.MakeAsync<Microsoft.FSharp.Core.Unit>(new OpenStreamBindActivation(openTarget, copyInto));
            }
        }
        /// <summary>
        /// Continuation that ignores its unit input and returns a computation built in advance; it
        /// sequences two unit computations without building a closure inline.
        /// </summary>
        internal sealed class ReturnComputation2 : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>> {
            public Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> computation2;
            internal ReturnComputation2(Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> computation2) {
                this.computation2 = computation2;
            }
            public override Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> Invoke(Microsoft.FSharp.Core.Unit unitArg) {
                // The same computation2 instance is returned on each call, so running it twice
                // runs the same delayed workflow twice.
                return computation2;
            }
        }
        /// <summary>
        /// Bind wrapper for a plain sequence: runs computation1 and, when it yields unit, asks
        /// part2 for the next computation.
        /// </summary>
        internal sealed class SequenceBindActivation : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Control.AsyncActivation<Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Control.AsyncReturn> {
            public Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> computation1;
            public Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>> part2;
            internal SequenceBindActivation(Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> computation1, Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>> part2) {
                this.computation1 = computation1;
                this.part2 = part2;
            }
            /// <summary>
            /// If computation1 throws, part2 is never invoked, so the copy never starts when
            /// creating the target fails.
            /// </summary>
            public override Microsoft.FSharp.Control.AsyncReturn Invoke(Microsoft.FSharp.Control.AsyncActivation<Microsoft.FSharp.Core.Unit> ctxt) {
                return Microsoft.FSharp.Control.AsyncPrimitives.Bind<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>(ctxt, computation1, part2);
            }
        }
        internal sealed partial class EnsureDestinationExists : Microsoft.FSharp.Core.FSharpFunc<bool, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>> {
            /// <summary>
            /// Carries the source stream forward so the copy can use it after the target file has
            /// been prepared.
            /// </summary>
            public WelsaRen.Dependencies.IMountableFileSystem @this;public string pathFrom;public string pathTo;public WelsaRen.Streams.IStream streamFrom;
            public override Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> Invoke(bool toExists) {
                Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> ensureTarget;
                if (toExists) {
                    // Zero is a unit computation that does nothing, so the sequence below runs the
                    // same way in both branches.
                    ensureTarget = Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
                } else {
                    // CreateFile is called only when @this reported that pathTo is missing.
                    // Example: toExists = false, so CreateFile(pathTo) runs and then the copy
                    // starts.
                    Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> create = this.@this.CreateFile(pathTo);
                    // The continuation after the create is a different singleton from the one used
                    // after delete; both take unit and return an async unit.
                    Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>> afterCreate = UnitAsyncProvider.Instance;
                    ensureTarget = Microsoft.FSharp.Control.AsyncPrimitives.MakeAsync<Microsoft.FSharp.Core.Unit>(new SequenceUnit(create, afterCreate));
                }
                // Delay defers the call to OpenDestinationStream.Invoke, and with it the call to
                // OpenFile(pathTo), until ensureTarget has finished, so the target is never opened
                // before it is created.
                Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> copy = Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Microsoft.FSharp.Core.Unit>(new OpenDestinationStream(this.@this, pathFrom, pathTo, streamFrom));
                // Wraps the delayed copy so it can serve as the second half of the sequence bind.
                Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>> thenCopy = new ReturnComputation2(copy);
                // The result runs create-or-skip first and the copy second, and an exception from
                // either ends the chain before the source is deleted.
                return Microsoft.FSharp.Control.AsyncPrimitives.MakeAsync<Microsoft.FSharp.Core.Unit>(new SequenceBindActivation(ensureTarget, thenCopy));
            }
        }
        /// <summary>
        /// Bind wrapper whose computation yields a bool; the binder decides whether pathTo has to
        /// be created.
        /// </summary>
        internal sealed class FileExistsBindActivation : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Control.AsyncActivation<Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Control.AsyncReturn> {
            public Microsoft.FSharp.Control.FSharpAsync<bool> computation;
            public Microsoft.FSharp.Core.FSharpFunc<bool, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>> binder;
            internal FileExistsBindActivation(Microsoft.FSharp.Control.FSharpAsync<bool> computation, Microsoft.FSharp.Core.FSharpFunc<bool, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>> binder) {
                this.computation = computation;
                this.binder = binder;
            }
            public override Microsoft.FSharp.Control.AsyncReturn Invoke(Microsoft.FSharp.Control.AsyncActivation<Microsoft.FSharp.Core.Unit> ctxt) {
                return Microsoft.FSharp.Control.AsyncPrimitives.Bind<Microsoft.FSharp.Core.Unit, bool>(ctxt, computation, binder);
            }
        }
        internal sealed partial class CheckDestinationExists : Microsoft.FSharp.Core.FSharpFunc<WelsaRen.Streams.IStream, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>> {
            /// <summary>
            /// Reached inside the source's Using scope, so the source stream is open for the whole
            /// target check, copy and delete.
            /// </summary>
            public WelsaRen.Dependencies.IMountableFileSystem @this;public string pathFrom;public string pathTo;
            public override Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> Invoke(WelsaRen.Streams.IStream streamFrom) {
                // This existence check uses this.@this, while the one in CheckMoveTargetExists uses
                // localVFS. The two can give different answers for the same path.
                Microsoft.FSharp.Control.FSharpAsync<bool> targetExists = this.@this.FileExists(pathTo);
                // The already open source stream is captured here, along with both paths, for the
                // later copy.
                Microsoft.FSharp.Core.FSharpFunc<bool, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>> ensureTarget = new EnsureDestinationExists(this.@this, pathFrom, pathTo, streamFrom);
                // Runs the existence check on @this first; its bool result is passed to
                // EnsureDestinationExists.Invoke.
                return Microsoft.FSharp.Control.AsyncPrimitives.MakeAsync<Microsoft.FSharp.Core.Unit>(new FileExistsBindActivation(targetExists, ensureTarget));
            }
        }
        internal sealed partial class UsingSourceStream : Microsoft.FSharp.Core.FSharpFunc<WelsaRen.Streams.IStream, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>> {
            /// <summary>
            /// Takes the open source stream as its argument and captures the paths needed for the
            /// rest of the copy route.
            /// </summary>
            public WelsaRen.Dependencies.IMountableFileSystem @this;public string pathFrom;public string pathTo;
            public override Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> Invoke(WelsaRen.Streams.IStream streamFrom) {
                // Using ties the lifetime of streamFrom to the whole nested chain, so it is
                // disposed only after the target check, copy and delete have finished or failed.
                return Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Using<WelsaRen.Streams.IStream, Microsoft.FSharp.Core.Unit>(streamFrom, new CheckDestinationExists(this.@this, pathFrom, pathTo));
            }
        }
        /// <summary>
        /// Bind wrapper that opens the source and hands the resulting stream to the Using step.
        /// </summary>
        internal sealed class OpenSourceBindActivation : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Control.AsyncActivation<Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Control.AsyncReturn> {
            public Microsoft.FSharp.Control.FSharpAsync<WelsaRen.Streams.IStream> computation;
            public Microsoft.FSharp.Core.FSharpFunc<WelsaRen.Streams.IStream, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>> binder;
            internal OpenSourceBindActivation(Microsoft.FSharp.Control.FSharpAsync<WelsaRen.Streams.IStream> computation, Microsoft.FSharp.Core.FSharpFunc<WelsaRen.Streams.IStream, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>> binder) {
                this.computation = computation;
                this.binder = binder;
            }
            public override Microsoft.FSharp.Control.AsyncReturn Invoke(Microsoft.FSharp.Control.AsyncActivation<Microsoft.FSharp.Core.Unit> ctxt) {
                return Microsoft.FSharp.Control.AsyncPrimitives.Bind<Microsoft.FSharp.Core.Unit, WelsaRen.Streams.IStream>(ctxt, computation, binder);
            }
        }
        internal sealed partial class MoveOrPublishFile : Microsoft.FSharp.Core.FSharpFunc<bool, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>> {
            /// <summary>
            /// Fields: the publisher and a dictionary keyed by Guid that holds a pair of functions,
            /// one taking an object and one taking an Exception; two filesystems; both paths; and
            /// the earlier bool for the source.
            /// </summary>
            public Cloudtoid.Interprocess.IPublisher pClient;public System.Collections.Generic.Dictionary<System.Guid,System.Tuple<Microsoft.FSharp.Core.FSharpFunc<object,Microsoft.FSharp.Core.Unit>,Microsoft.FSharp.Core.FSharpFunc<System.Exception,Microsoft.FSharp.Core.Unit>>> callbackDictionary;public WelsaRen.Dependencies.IMountableFileSystem localVFS;public WelsaRen.Dependencies.IMountableFileSystem @this;public string pathFrom;public string pathTo;public bool fFromExists;
            /// <summary>
            /// fToExists is localVFS's answer for pathTo, and fFromExists was captured from the
            /// previous step, so both flags are known here.
            /// </summary>
            public override Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> Invoke(bool fToExists) {
                // Both true: the move is left to localVFS as a single call, and no streams are
                // opened.
                if (fFromExists && fToExists) {
                    return localVFS.MoveFile(pathFrom, pathTo);
                }
                // Exactly one is true: both true was handled above, so this covers true/false and
                // false/true. Example: source true and target false, so @this streams the file
                // across.
                if (fToExists || fFromExists) {
                    // The source is opened through @this even when the only local match was
                    // pathTo.
                    Microsoft.FSharp.Control.FSharpAsync<WelsaRen.Streams.IStream> openSource = this.@this.OpenFile(pathFrom);
                    Microsoft.FSharp.Core.FSharpFunc<WelsaRen.Streams.IStream, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>> copyFromSource = new UsingSourceStream(this.@this, pathFrom, pathTo);
                    return Microsoft.FSharp.Control.AsyncPrimitives.MakeAsync<Microsoft.FSharp.Core.Unit>(new OpenSourceBindActivation(openSource, copyFromSource));
                }
                // Neither flag is true: the two paths are packed in source-then-target order as
                // the request payload.
                System.Tuple<string, string> paths = new System.Tuple<string, string>(pathFrom, pathTo);
                // A fresh Guid is generated for each request, so two moves in flight never share a
                // key in callbackDictionary.
                return InvokeRemoteAsync<System.Tuple<string, string>, Microsoft.FSharp.Core.Unit>(pClient, callbackDictionary, System.Guid.NewGuid(), "VFS", "MoveFile", paths);
            }
        }
        /// <summary>
        /// Bind wrapper for the target existence check; its binder is the three-way choice in
        /// MoveOrPublishFile.
        /// </summary>
        internal sealed class TargetExistsBindActivation : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Control.AsyncActivation<Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Control.AsyncReturn> {
            public Microsoft.FSharp.Control.FSharpAsync<bool> computation;
            public Microsoft.FSharp.Core.FSharpFunc<bool, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>> binder;
            internal TargetExistsBindActivation(Microsoft.FSharp.Control.FSharpAsync<bool> computation, Microsoft.FSharp.Core.FSharpFunc<bool, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>> binder) {
                this.computation = computation;
                this.binder = binder;
            }
            public override Microsoft.FSharp.Control.AsyncReturn Invoke(Microsoft.FSharp.Control.AsyncActivation<Microsoft.FSharp.Core.Unit> ctxt) {
                return Microsoft.FSharp.Control.AsyncPrimitives.Bind<Microsoft.FSharp.Core.Unit, bool>(ctxt, computation, binder);
            }
        }
        internal sealed partial class CheckMoveTargetExists : Microsoft.FSharp.Core.FSharpFunc<bool, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>> {
            /// <summary>
            /// Same captured set as the outer workflow; all of it is passed on to MoveOrPublishFile
            /// together with the incoming flag.
            /// </summary>
            public Cloudtoid.Interprocess.IPublisher pClient;public System.Collections.Generic.Dictionary<System.Guid,System.Tuple<Microsoft.FSharp.Core.FSharpFunc<object,Microsoft.FSharp.Core.Unit>,Microsoft.FSharp.Core.FSharpFunc<System.Exception,Microsoft.FSharp.Core.Unit>>> callbackDictionary;public WelsaRen.Dependencies.IMountableFileSystem localVFS;public WelsaRen.Dependencies.IMountableFileSystem @this;public string pathFrom;public string pathTo;
            /// <summary>
            /// fFromExists is stored in the next step so that the decision can use both flags at
            /// once.
            /// </summary>
            public override Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> Invoke(bool fFromExists) {
                // The target check goes to localVFS, the same filesystem that performs the direct
                // move when both flags are true.
                Microsoft.FSharp.Control.FSharpAsync<bool> targetExists = localVFS.FileExists(pathTo);
                Microsoft.FSharp.Core.FSharpFunc<bool, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>> moveOrPublish = new MoveOrPublishFile(pClient, callbackDictionary, localVFS, this.@this, pathFrom, pathTo, fFromExists);
                // The target check runs only after the source flag has arrived, so the checks
                // happen one after the other, not in parallel.
                return Microsoft.FSharp.Control.AsyncPrimitives.MakeAsync<Microsoft.FSharp.Core.Unit>(new TargetExistsBindActivation(targetExists, moveOrPublish));
            }
        }
        /// <summary>
        /// Outermost bind wrapper: the computation produces the source flag and the binder
        /// continues the chain.
        /// </summary>
        internal sealed class MoveFileBind : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Control.AsyncActivation<Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Control.AsyncReturn> {
            public Microsoft.FSharp.Control.FSharpAsync<bool> computation;
            public Microsoft.FSharp.Core.FSharpFunc<bool, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>> binder;
            internal MoveFileBind(Microsoft.FSharp.Control.FSharpAsync<bool> computation, Microsoft.FSharp.Core.FSharpFunc<bool, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>> binder) {
                this.computation = computation;
                this.binder = binder;
            }
            /// <summary>
            /// Binds the source's local-existence result to CheckMoveTargetExists, which starts the
            /// target check.
            /// </summary>
            public override Microsoft.FSharp.Control.AsyncReturn Invoke(Microsoft.FSharp.Control.AsyncActivation<Microsoft.FSharp.Core.Unit> ctxt) {
                return Microsoft.FSharp.Control.AsyncPrimitives.Bind<Microsoft.FSharp.Core.Unit, bool>(ctxt, computation, binder);
            }
        }
        internal sealed partial class MoveFileWorkflow : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>> {
            /// <summary>
            /// Captured inputs for the whole move; they are copied down the chain by constructor
            /// arguments, and the steps never write them back.
            /// </summary>
            public Cloudtoid.Interprocess.IPublisher pClient;public System.Collections.Generic.Dictionary<System.Guid,System.Tuple<Microsoft.FSharp.Core.FSharpFunc<object,Microsoft.FSharp.Core.Unit>,Microsoft.FSharp.Core.FSharpFunc<System.Exception,Microsoft.FSharp.Core.Unit>>> callbackDictionary;public WelsaRen.Dependencies.IMountableFileSystem localVFS;public WelsaRen.Dependencies.IMountableFileSystem @this;public string pathFrom;public string pathTo;
        }
    }
}
