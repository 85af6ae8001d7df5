/*
 * Runs a two-device self test as one chain of F# async steps, each written as a class.
 * MountOwnTestFolder mounts this device's "/<id>/Test" folder and checks that it exists.
 * OwnTestFolderChecked throws if the folder is absent; otherwise the chain polls until the peer
 * device is found, then polls until the peer's Test folder is found. StartTestFiles then splits
 * the roles by an ordinal comparison of device ids: one side writes test files after a short
 * delay, and the other waits a long time. The Bind* classes run one async and then a continuation,
 * and the Return* classes hand back an async they already hold, so each stage is built only when
 * the previous one finishes.
 */
using System;
using System.Diagnostics;
using System.IO;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Control;
namespace WelsaRen
{
    public static partial class CoreState
    {
        /// <summary>
        /// Async step that runs the start delay held in computation and then passes its unit result
        /// to binder, which builds the next stage.
        /// </summary>
        [Serializable]
        internal sealed class BindTestStartDelay : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpAsync<Unit> computation;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<Unit, FSharpAsync<Unit>> binder;
            [DebuggerNonUserCode]
            internal BindTestStartDelay(FSharpAsync<Unit> computation, FSharpFunc<Unit, FSharpAsync<Unit>> binder)
            {
                this.computation = computation;
                this.binder = binder;
            }

            /// <summary>
            /// AsyncPrimitives.Bind starts computation under ctxt and calls binder with its result,
            /// so binder's async is built only after the delay has completed.
            /// </summary>
            public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt)
            {
                return AsyncPrimitives.Bind<Unit, Unit>(ctxt, this.computation, this.binder);
            }
        }

        /// <summary>
        /// Final stage of the chain; peer is the peer's id string and path is the peer's Test
        /// folder path found by WaitForPeerFolder.
        /// </summary>
        [Serializable]
        internal sealed class StartTestFiles : FSharpFunc<Unit, FSharpAsync<Unit>>
        {
            public string peer;
            public string path;
            [DebuggerNonUserCode]
            internal StartTestFiles(string peer, string path)
            {
                this.peer = peer;
                this.path = path;
            }

            public override FSharpAsync<Unit> Invoke(Unit unitVar)
            {
                PrintfModule.PrintFormatLineToTextWriter<Unit>(Console.Out, new PrintfFormat<Unit, TextWriter, Unit, Unit, Unit>("Starting tests"));
                // The local device id is read again from the shared coreClientProxy model rather
                // than from a captured field.
                var id = coreClientProxy.Model.ddo.Value.DeviceId;
                // The strict ordinal less-than decides the role. If two devices each run this with
                // the other's id string, it holds on at most one side, and on neither side if the
                // strings are equal. Example: ids "a…" and "b…" make only the "a…" device write
                // files.
                if (string.CompareOrdinal(id.ToString(), this.peer) < 0)
                {
                    // A new Guid is made on each call, and its string form becomes the folder id
                    // passed to WriteTestFiles.
                    var devId = Guid.NewGuid();
                    var folderId = devId.ToString();
                    var rnd = new Random();
                    // There are 1000 blocks, indices 0 through 999, each filled by randomSmallTestData from the
                    // same Random instance.
                    var dataBlocks = new byte[1000][];
                    {
                        for (var i = 0; i <= dataBlocks.Length - 1; ++i)
                            dataBlocks[i] = randomSmallTestData(rnd, i);
                    };
                    // Printed only on the writing side, before the delayed start.
                    PrintfModule.PrintFormatLineToTextWriter<Unit>(Console.Out, new PrintfFormat<Unit, TextWriter, Unit, Unit, Unit>("Starting Seq"));
                    // The file run through WriteTestFiles starts after a fixed 3000 ms delay.
                    return AsyncPrimitives.MakeAsync<Unit>(new BindTestStartDelay(FSharpAsync.Sleep(3000), new WriteTestFiles(path, folderId, rnd)));
                }

                // The device that does not generate files stays idle for 1,000,000 ms (16 min 40
                // s) before continuing with NoTestFiles.Instance.
                return AsyncPrimitives.MakeAsync<Unit>(new BindTestStartDelay(FSharpAsync.Sleep(1000000), NoTestFiles.Instance));
            }
        }

        /// <summary>
        /// Continuation that ignores its unit input and returns computation2, the delayed
        /// StartTestFiles stage. This keeps that stage from starting until the folder wait has
        /// ended.
        /// </summary>
        [Serializable]
        internal sealed class ReturnTestStart : FSharpFunc<Unit, FSharpAsync<Unit>>
        {
            [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
            public FSharpAsync<Unit> computation2;
            [DebuggerNonUserCode]
            internal ReturnTestStart(FSharpAsync<Unit> computation2)
            {
                this.computation2 = computation2;
            }

            public override FSharpAsync<Unit> Invoke(Unit unitVar0)
            {
                return this.computation2;
            }
        }

        /// <summary>
        /// Async step that runs the peer-folder polling loop (computation1) to completion and then
        /// runs part2.
        /// </summary>
        [Serializable]
        internal sealed class BindPeerFolderWait : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
        {
            [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
            public FSharpAsync<Unit> computation1;

            [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
            public FSharpFunc<Unit, FSharpAsync<Unit>> part2;
            [DebuggerNonUserCode]
            internal BindPeerFolderWait(FSharpAsync<Unit> computation1, FSharpFunc<Unit, FSharpAsync<Unit>> part2)
            {
                this.computation1 = computation1;
                this.part2 = part2;
            }

            public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt)
            {
                return AsyncPrimitives.Bind<Unit, Unit>(ctxt, this.computation1, this.part2);
            }
        }

        /// <summary>
        /// Builds the peer's test path, polls until it is seen, then runs StartTestFiles with that path.
        /// </summary>
        [Serializable]
        internal sealed class WaitForPeerFolder : FSharpFunc<Unit, FSharpAsync<Unit>>
        {
            public CoreTypes.CoreModel model;
            public string peer;
            [DebuggerNonUserCode]
            internal WaitForPeerFolder(CoreTypes.CoreModel model, string peer)
            {
                this.model = model;
                this.peer = peer;
            }

            public override FSharpAsync<Unit> Invoke(Unit unitVar)
            {
                // The format takes two strings. For example, MY_DEVICES_PATH "D" and peer "p" give
                // "D/p/Test".
                var pathFormat = PrintfModule.PrintFormatToStringThen<FSharpFunc<string, FSharpFunc<string, string>>>(new PrintfFormat<FSharpFunc<string, FSharpFunc<string, string>>, Unit, string, string, Tuple<string, string>>("%s/%s/Test"));
                var aggregateName = FSharpFunc<string, string>.InvokeFast<string>(pathFormat, Config.MY_DEVICES_PATH, this.peer);
                // One ref cell is handed to both the loop condition and the loop body, so a change
                // made through it by one is seen by the other. The loop can only end through this
                // cell.
                var aggregateDone = new FSharpRef<bool>(false);
                // Delay makes LookForPeerFolder build a fresh body on each pass, instead of once
                // when this method runs.
                var waitForFolder = ExtraTopLevelOperators.DefaultAsyncBuilder.While(new PeerFolderNotFound(aggregateDone), ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>(new LookForPeerFolder(model, aggregateName, aggregateDone)));
                // Delay keeps StartTestFiles from printing or comparing ids while the chain is
                // being built; its Invoke runs only once this async is started.
                var runTests = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>(new StartTestFiles(peer, aggregateName));
                // The folder loop runs first, and only then is the delayed test start returned and
                // run.
                return AsyncPrimitives.MakeAsync<Unit>(new BindPeerFolderWait(waitForFolder, new ReturnTestStart(runTests)));
            }
        }

        /// <summary>
        /// Continuation that ignores its unit input and returns the delayed WaitForPeerFolder
        /// stage, so the folder wait begins only after the device wait.
        /// </summary>
        [Serializable]
        internal sealed class ReturnPeerFolderWait : FSharpFunc<Unit, FSharpAsync<Unit>>
        {
            [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
            public FSharpAsync<Unit> computation2;
            [DebuggerNonUserCode]
            internal ReturnPeerFolderWait(FSharpAsync<Unit> computation2)
            {
                this.computation2 = computation2;
            }

            public override FSharpAsync<Unit> Invoke(Unit unitVar0)
            {
                return this.computation2;
            }
        }

        /// <summary>
        /// Async step that runs the peer-device polling loop (computation1) and then continues with
        /// part2.
        /// </summary>
        [Serializable]
        internal sealed class BindPeerDeviceWait : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
        {
            [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
            public FSharpAsync<Unit> computation1;
            [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
            public FSharpFunc<Unit, FSharpAsync<Unit>> part2;
            [DebuggerNonUserCode]
            internal BindPeerDeviceWait(FSharpAsync<Unit> computation1, FSharpFunc<Unit, FSharpAsync<Unit>> part2)
            {
                this.computation1 = computation1;
                this.part2 = part2;
            }

            public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt)
            {
                return AsyncPrimitives.Bind<Unit, Unit>(ctxt, this.computation1, this.part2);
            }
        }

        /// <summary>
        /// First waits on jobDone for the peer, then moves on to the folder wait in WaitForPeerFolder.
        /// </summary>
        [Serializable]
        internal sealed class WaitForPeerDevice : FSharpFunc<Unit, FSharpAsync<Unit>>
        {
            public CoreTypes.CoreModel model;
            public string peer;
            [DebuggerNonUserCode]
            internal WaitForPeerDevice(CoreTypes.CoreModel model, string peer)
            {
                this.model = model;
                this.peer = peer;
            }

            public override FSharpAsync<Unit> Invoke(Unit unitVar)
            {
                // A fresh ref cell is made on each Invoke, so every run of this stage starts with
                // the device not yet found.
                var jobDone = new FSharpRef<bool>(false);
                // The loop re-runs LookForPeerDevice while PeerDeviceNotFound over jobDone allows it. Only after the loop ends
                // does the folder wait in WaitForPeerFolder begin.
                var waitLoop = ExtraTopLevelOperators.DefaultAsyncBuilder.While(new PeerDeviceNotFound(jobDone), ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>(new LookForPeerDevice(peer, jobDone)));
                // Delayed so that WaitForPeerFolder's paths and loop are built only after the
                // device loop has finished.
                var next = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>(new WaitForPeerFolder(model, peer));
                return AsyncPrimitives.MakeAsync<Unit>(new BindPeerDeviceWait(waitLoop, new ReturnPeerFolderWait(next)));
            }
        }

        /// <summary>
        /// Continuation that ignores its unit input and returns a stored async. Nothing in this
        /// code constructs it.
        /// </summary>
        [Serializable]
        internal sealed class ReturnPeerDeviceWait : FSharpFunc<Unit, FSharpAsync<Unit>>
        {
            [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
            public FSharpAsync<Unit> computation2;
            [DebuggerNonUserCode]
            internal ReturnPeerDeviceWait(FSharpAsync<Unit> computation2)
            {
                this.computation2 = computation2;
            }

            public override FSharpAsync<Unit> Invoke(Unit unitVar0)
            {
                return this.computation2;
            }
        }

        /// <summary>
        /// Async step that runs computation1 and then part2. OwnTestFolderChecked uses it to move
        /// from the completed check to the peer-device wait.
        /// </summary>
        [Serializable]
        internal sealed class BindOwnFolderChecked : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
        {
            [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
            public FSharpAsync<Unit> computation1;
            [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
            public FSharpFunc<Unit, FSharpAsync<Unit>> part2;
            [DebuggerNonUserCode]
            internal BindOwnFolderChecked(FSharpAsync<Unit> computation1, FSharpFunc<Unit, FSharpAsync<Unit>> part2)
            {
                this.computation1 = computation1;
                this.part2 = part2;
            }

            public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt)
            {
                return AsyncPrimitives.Bind<Unit, Unit>(ctxt, this.computation1, this.part2);
            }
        }

        /// <summary>
        /// Continuation that receives the result of the directory check. It throws on false and
        /// proceeds to WaitForPeerDevice on true.
        /// </summary>
        [Serializable]
        internal sealed class OwnTestFolderChecked : FSharpFunc<bool, FSharpAsync<Unit>>
        {
            public CoreTypes.CoreModel model;
            public string peer;
            [DebuggerNonUserCode]
            internal OwnTestFolderChecked(CoreTypes.CoreModel model, string peer)
            {
                this.model = model;
                this.peer = peer;
            }

            public override FSharpAsync<Unit> Invoke(bool testPathExists)
            {
                // A missing own Test folder stops the whole chain with an exception, and no peer
                // waiting is attempted.
                if (!testPathExists)
                {
                    throw new Exception(@"Not found, problem");
                }

                // Zero is an async that finishes at once with unit, so binding to it simply passes
                // control to the delayed WaitForPeerDevice stage.
                var checkDone = ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
                var next = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>(new WaitForPeerDevice(model, peer));
                return AsyncPrimitives.MakeAsync<Unit>(new BindOwnFolderChecked(checkDone, new ReturnPeerDeviceWait(next)));
            }
        }

        /// <summary>
        /// Async step that runs the bool-valued directory check and feeds its result to binder
        /// (OwnTestFolderChecked).
        /// </summary>
        [Serializable]
        internal sealed class BindOwnFolderExists : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
        {
            [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
            public FSharpAsync<bool> computation;
            [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
            public FSharpFunc<bool, FSharpAsync<Unit>> binder;
            [DebuggerNonUserCode]
            internal BindOwnFolderExists(FSharpAsync<bool> computation, FSharpFunc<bool, FSharpAsync<Unit>> binder)
            {
                this.computation = computation;
                this.binder = binder;
            }

            public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt)
            {
                // The type arguments are Bind<Unit, bool>: the check yields a bool, and the
                // continuation yields a unit async.
                return AsyncPrimitives.Bind<Unit, bool>(ctxt, this.computation, this.binder);
            }
        }

        /// <summary>
        /// First stage of the chain. memFS is the in-memory file system placed under this device's
        /// Test path, and model and peer are passed on to the later stages.
        /// </summary>
        [Serializable]
        internal sealed class MountOwnTestFolder : FSharpFunc<Unit, FSharpAsync<Unit>>
        {
            public CoreTypes.CoreModel model;

            public string peer;

            public Dependencies.InMemoryFileSystem memFS;
            [DebuggerNonUserCode]
            internal MountOwnTestFolder(CoreTypes.CoreModel model, string peer, Dependencies.InMemoryFileSystem memFS)
            {
                this.model = model;
                this.peer = peer;
                this.memFS = memFS;
            }

            public override FSharpAsync<Unit> Invoke(Unit unitVar)
            {
                // The format yields "/<id>/Test". For example, a device id "abc" gives
                // "/abc/Test".
                var getRemotePath = PrintfModule.PrintFormatToStringThen<FSharpFunc<string, string>>(new PrintfFormat<FSharpFunc<string, string>, Unit, string, string, string>("/%s/Test"));
                var writePath = getRemotePath.Invoke(coreClientProxy.Model.ddo.Value.DeviceId.ToString());
                PrintfModule.PrintFormatLineToTextWriter<FSharpFunc<string, Unit>>(Console.Out, new PrintfFormat<FSharpFunc<string, Unit>, TextWriter, Unit, Unit, string>("Me: %s")).Invoke(coreClientProxy.Model.ddo.Value.DeviceId.ToString());
                PrintfModule.PrintFormatLineToTextWriter<FSharpFunc<string, Unit>>(Console.Out, new PrintfFormat<FSharpFunc<string, Unit>, TextWriter, Unit, Unit, string>("Connecting To: %s")).Invoke(this.peer);
                // The wrapper built from memFS is mounted at writePath before the existence check,
                // so that check is made against the mounted path.
                var dirMounted = CoreState.coreClientProxy.Model.dds.Mount(writePath, Dependencies.createWrapperFS(writePath, this.memFS), null, null, null);
                // This call only builds the async check. It runs when BindOwnFolderExists binds
                // it.
                var testPathExists = CoreState.coreClientProxy.Model.dds.DirectoryExists(writePath);
                // The existence check is asynchronous. Its bool result decides in OwnTestFolderChecked whether the
                // chain goes on or throws.
                return AsyncPrimitives.MakeAsync<Unit>(new BindOwnFolderExists(testPathExists, new OwnTestFolderChecked(model, peer)));
            }
        }

        /// <summary>
        /// Continuation that ignores its unit input and returns a stored async. Nothing in this
        /// code constructs it.
        /// </summary>
        [Serializable]
        internal sealed class ReturnMountOwnTestFolder : FSharpFunc<Unit, FSharpAsync<Unit>>
        {
            [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
            public FSharpAsync<Unit> computation2;
            [DebuggerNonUserCode]
            internal ReturnMountOwnTestFolder(FSharpAsync<Unit> computation2)
            {
                this.computation2 = computation2;
            }

            public override FSharpAsync<Unit> Invoke(Unit unitVar0)
            {
                return this.computation2;
            }
        }

        [Serializable]
        internal sealed partial class BindLoggedInWait : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
        {
            /// <summary>
            /// Async run first by this bind step; in the sibling Bind classes, the first
            /// computation must complete before the second part runs.
            /// </summary>
            [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
            public FSharpAsync<Unit> computation1;

            /// <summary>
            /// Continuation that receives the unit result of computation1 and supplies the next
            /// async stage.
            /// </summary>
            [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
            public FSharpFunc<Unit, FSharpAsync<Unit>> part2;
        }
    }
}
