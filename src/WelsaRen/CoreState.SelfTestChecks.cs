/*
 * Builds the asynchronous steps of a self-test as function objects: a lookup of a peer among the
 * current user's devices, a check for a test folder, and a round trip that writes test data to a
 * file and reads it back. Each Bind class pairs an async computation with the function that
 * receives its result, and MakeAsync turns the pair into an FSharpAsync. Each step object keeps
 * its inputs in public fields and passes them to the next step it builds. In the round trip,
 * UseTestFile and UseDataStream open disposal scopes for the file and for a memory stream over
 * fileData. WriteDataToFile then copies the data into the file, AllocateReadBuffer and
 * ReadFileBack copy the file into a second buffer of equal length, and CompareReadBack yields
 * Finished or MemoryDifferent. The currentPosition cell travels down that chain and is overwritten
 * before each copy, so that TimeoutAtCurrent, given the same cell, can name the step that was
 * running.
 */
using System;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Shared;

namespace WelsaRen {

    public static partial class CoreState {

        internal sealed partial class DevicesBind : FSharpFunc<AsyncActivation<Unit>, AsyncReturn> {
            /// <summary>
            /// Runs computation and passes the device map it produces to binder. The combined
            /// result completes ctxt, so errors from either part reach ctxt's continuations and are
            /// not thrown here.
            /// </summary>
            public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt) {
                return AsyncPrimitives.Bind<Unit, FSharpMap<Guid, Device>>(ctxt, computation, binder);
            }
            public FSharpAsync<FSharpMap<Guid, Device>> computation;
            public FSharpFunc<FSharpMap<Guid, Device>, FSharpAsync<Unit>> binder;

            internal DevicesBind(FSharpAsync<FSharpMap<Guid, Device>> computation, FSharpFunc<FSharpMap<Guid, Device>, FSharpAsync<Unit>> binder) {
                this.computation = computation;
                this.binder = binder;
            }
        }

        /// <summary>
        ///     Loads the devices of the current user and checks them for the given peer.
        /// </summary>
        internal sealed class LookupPeer : FSharpFunc<Unit, FSharpAsync<Unit>> {
            public string peer;
            /// <summary>
            /// This cell is the only way the outcome of the lookup leaves this step, because the
            /// async that Invoke returns yields unit.
            /// </summary>
            public FSharpRef<bool> peerFound;

            internal LookupPeer(string peer, FSharpRef<bool> peerFound) {
                this.peer = peer;
                this.peerFound = peerFound;
            }

            public override FSharpAsync<Unit> Invoke(Unit unitVar) {
                // The token is read when Invoke runs, not when the returned async is started. The
                // second and third arguments are passed as None and an empty list.
                FSharpAsync<FSharpMap<Guid, Device>> devices = CoreTypes.API.GetDevicesForUser.Invoke(
                    new Tuple<string, FSharpOption<Guid>, FSharpList<Guid>>(
                        coreClientProxy.Model.ddo.Value.Token,
                        FSharpOption<Guid>.None,
                        FSharpList<Guid>.Empty));
                // CheckPeerInDevices receives the loaded map along with peer and the same
                // peerFound cell. DevicesBind defers the call until the device request has
                // produced its map.
                FSharpFunc<FSharpMap<Guid, Device>, FSharpAsync<Unit>> checkPeer = new CheckPeerInDevices(peer, peerFound);
                return AsyncPrimitives.MakeAsync<Unit>(new DevicesBind(devices, checkPeer));
            }
        }

        /// <summary>
        /// Holds the one-argument function that remains after a first string has been applied, so
        /// Invoke with the second string returns the final string.
        /// </summary>
        internal sealed class FormatSecondArg : FSharpFunc<string, string> {
            public FSharpFunc<string, string> format;

            internal FormatSecondArg(FSharpFunc<string, string> format) {
                this.format = format;
            }

            public override string Invoke(string second) {
                return format.Invoke(second);
            }
        }

        /// <summary>
        /// Applies a curried two-string formatter one argument at a time:
        /// FormatFirstArg(f).Invoke(a).Invoke(b) gives f.Invoke(a).Invoke(b).
        /// </summary>
        internal sealed class FormatFirstArg : FSharpFunc<string, FSharpFunc<string, string>> {
            public FSharpFunc<string, FSharpFunc<string, string>> format;

            internal FormatFirstArg(FSharpFunc<string, FSharpFunc<string, string>> format) {
                this.format = format;
            }

            /// <summary>
            /// The first argument is applied now, and only the second is deferred to the returned
            /// FormatSecondArg.
            /// </summary>
            public override FSharpFunc<string, string> Invoke(string first) {
                FSharpFunc<string, string> rest = format.Invoke(first);
                return new FormatSecondArg(rest);
            }
        }

        /// <summary>
        ///     True as long as the test folder has not been found.
        /// </summary>
        internal sealed class TestFolderMissing : FSharpFunc<Unit, bool> {
            public FSharpRef<bool> dExists;

            internal TestFolderMissing(FSharpRef<bool> dExists) {
                this.dExists = dExists;
            }

            /// <summary>
            /// Returns true while the cell holds false, for example after DirectoryExists has
            /// reported false. It returns false once true has been stored.
            /// </summary>
            public override bool Invoke(Unit unitVar) {
                return !dExists.contents;
            }
        }

        internal sealed class ReturnUnitStep : FSharpFunc<AsyncActivation<Unit>, AsyncReturn> {
            internal ReturnUnitStep() {
            }

            public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt) {
                // Completes at once with unit, which is represented by null.
                return AsyncActivation<Unit>.Success(ctxt, null);
            }

            /// <summary>
            /// One shared instance serves every use, because the object has no state.
            /// </summary>
            internal static readonly ReturnUnitStep Instance = new ReturnUnitStep();
        }

        internal sealed class AfterSleep : FSharpFunc<Unit, FSharpAsync<Unit>> {
            internal AfterSleep() {
            }

            /// <summary>
            /// Continues after the one-second sleep without adding work, so the waiting branch of
            /// OnTestFolderChecked ends with unit.
            /// </summary>
            public override FSharpAsync<Unit> Invoke(Unit unitVar) {
                return AsyncPrimitives.MakeAsync<Unit>(ReturnUnitStep.Instance);
            }

            internal static readonly AfterSleep Instance = new AfterSleep();
        }

        internal sealed class SleepBind : FSharpFunc<AsyncActivation<Unit>, AsyncReturn> {
            public FSharpAsync<Unit> computation;
            public FSharpFunc<Unit, FSharpAsync<Unit>> binder;

            internal SleepBind(FSharpAsync<Unit> computation, FSharpFunc<Unit, FSharpAsync<Unit>> binder) {
                this.computation = computation;
                this.binder = binder;
            }

            public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt) {
                // Runs the sleep and then hands control to binder through ctxt.
                return AsyncPrimitives.Bind<Unit, Unit>(ctxt, computation, binder);
            }
        }

        /// <summary>
        ///     Stores whether the test folder exists and waits a second if it does not.
        /// </summary>
        internal sealed class OnTestFolderChecked : FSharpFunc<bool, FSharpAsync<Unit>> {
            public FSharpRef<bool> dExists;

            internal OnTestFolderChecked(FSharpRef<bool> dExists) {
                this.dExists = dExists;
            }

            public override FSharpAsync<Unit> Invoke(bool res) {
                // The result is stored before the branch, so readers of the cell such as
                // TestFolderMissing see the latest check even while this step is still waiting.
                dExists.contents = res;
                if (!dExists.contents) {
                    Console.Out.WriteLine("Waiting for Test Folder");
                    // Waits 1000 ms before completing. When the folder is found, the step returns
                    // at once instead.
                    FSharpAsync<Unit> sleep = FSharpAsync.Sleep(1000);
                    return AsyncPrimitives.MakeAsync<Unit>(new SleepBind(sleep, AfterSleep.Instance));
                }
                // Zero is the async that completes with unit without waiting.
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
            }
        }

        internal sealed class DirectoryExistsBind : FSharpFunc<AsyncActivation<Unit>, AsyncReturn> {
            public FSharpAsync<bool> computation;
            public FSharpFunc<bool, FSharpAsync<Unit>> binder;

            internal DirectoryExistsBind(FSharpAsync<bool> computation, FSharpFunc<bool, FSharpAsync<Unit>> binder) {
                this.computation = computation;
                this.binder = binder;
            }

            public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt) {
                // Feeds the boolean from DirectoryExists to binder, which is OnTestFolderChecked
                // in CheckTestFolder.
                return AsyncPrimitives.Bind<Unit, bool>(ctxt, computation, binder);
            }
        }

        /// <summary>
        ///     Checks whether the test folder exists.
        /// </summary>
        internal sealed class CheckTestFolder : FSharpFunc<Unit, FSharpAsync<Unit>> {
            public CoreTypes.CoreModel model;
            public string path;
            public FSharpRef<bool> dExists;

            internal CheckTestFolder(CoreTypes.CoreModel model, string path, FSharpRef<bool> dExists) {
                this.model = model;
                this.path = path;
                this.dExists = dExists;
            }

            /// <summary>
            /// Each invocation makes one DirectoryExists call on model.dds for path and waits at
            /// most one second. It does not loop by itself.
            /// </summary>
            public override FSharpAsync<Unit> Invoke(Unit unitVar) {
                FSharpAsync<bool> exists = model.dds.DirectoryExists(path);
                FSharpFunc<bool, FSharpAsync<Unit>> onChecked = new OnTestFolderChecked(dExists);
                return AsyncPrimitives.MakeAsync<Unit>(new DirectoryExistsBind(exists, onChecked));
            }
        }

        /// <summary>
        ///     Reports a timeout at the position the test had reached.
        /// </summary>
        internal sealed class TimeoutAtCurrent : FSharpFunc<Unit, CoreTypes.TestPosition> {
            public FSharpRef<CoreTypes.TestPosition> currentPosition;

            internal TimeoutAtCurrent(FSharpRef<CoreTypes.TestPosition> currentPosition) {
                this.currentPosition = currentPosition;
            }

            /// <summary>
            /// Wraps whatever step the cell holds last, for example CopyDataToFile if the write was
            /// still running or CopyFileToData during the read-back.
            /// </summary>
            public override CoreTypes.TestPosition Invoke(Unit unitVar) {
                return CoreTypes.TestPosition.NewTimeoutAt(currentPosition.contents);
            }
        }

        /// <summary>
        /// Completes with the position computed in advance. ReturnMismatched behaves the same way
        /// and differs only in which branch of CompareReadBack builds it.
        /// </summary>
        internal sealed class ReturnMatched : FSharpFunc<AsyncActivation<CoreTypes.TestPosition>, AsyncReturn> {
            public CoreTypes.TestPosition value;

            internal ReturnMatched(CoreTypes.TestPosition value) {
                this.value = value;
            }

            public override AsyncReturn Invoke(AsyncActivation<CoreTypes.TestPosition> ctxt) {
                return AsyncActivation<CoreTypes.TestPosition>.Success(ctxt, value);
            }
        }

        internal sealed class ReturnMismatched : FSharpFunc<AsyncActivation<CoreTypes.TestPosition>, AsyncReturn> {
            public CoreTypes.TestPosition value;

            internal ReturnMismatched(CoreTypes.TestPosition value) {
                this.value = value;
            }

            public override AsyncReturn Invoke(AsyncActivation<CoreTypes.TestPosition> ctxt) {
                return AsyncActivation<CoreTypes.TestPosition>.Success(ctxt, value);
            }
        }

        /// <summary>
        ///     Compares the data read back from the file with the data written to it.
        /// </summary>
        internal sealed class CompareReadBack : FSharpFunc<Unit, FSharpAsync<CoreTypes.TestPosition>> {
            public byte[] fileData;
            public Streams.SimpleMemoryStream memStream1;
            /// <summary>
            /// This is the read-back buffer, and the comparison reads it directly rather than
            /// through memStream2.
            /// </summary>
            public Memory<byte> lMem;
            public Streams.SimpleMemoryStream memStream2;

            internal CompareReadBack(byte[] fileData, Streams.SimpleMemoryStream memStream1, Memory<byte> lMem, Streams.SimpleMemoryStream memStream2) {
                this.fileData = fileData;
                this.memStream1 = memStream1;
                this.lMem = lMem;
                this.memStream2 = memStream2;
            }

            public override FSharpAsync<CoreTypes.TestPosition> Invoke(Unit unitVar) {
                ((Streams.IStream)memStream1).Position = 0L;
                ((Streams.IStream)memStream2).Position = 0L;
                // The expected bytes are fileData, and the actual bytes are lMem, the buffer
                // memStream2 was built on and that the read-back copy targeted. Since lMem has
                // fileData.Length bytes, the two buffers always have equal length.
                if (bytesEqual(new Memory<byte>(fileData), lMem)) {
                    return AsyncPrimitives.MakeAsync<CoreTypes.TestPosition>(new ReturnMatched(CoreTypes.TestPosition.Finished));
                }
                // ToArray copies lMem, so the reported bytes are fixed when the result is built.
                // Both the expected and the actual array go into MemoryDifferent.
                CoreTypes.TestPosition different = CoreTypes.TestPosition.NewMemoryDifferent(fileData, lMem.ToArray());
                return AsyncPrimitives.MakeAsync<CoreTypes.TestPosition>(new ReturnMismatched(different));
            }
        }

        internal sealed class CompareBind : FSharpFunc<AsyncActivation<CoreTypes.TestPosition>, AsyncReturn> {
            public FSharpAsync<Unit> computation;
            public FSharpFunc<Unit, FSharpAsync<CoreTypes.TestPosition>> binder;

            internal CompareBind(FSharpAsync<Unit> computation, FSharpFunc<Unit, FSharpAsync<CoreTypes.TestPosition>> binder) {
                this.computation = computation;
                this.binder = binder;
            }

            public override AsyncReturn Invoke(AsyncActivation<CoreTypes.TestPosition> ctxt) {
                // Runs the read-back copy and then CompareReadBack, whose position completes ctxt.
                return AsyncPrimitives.Bind<CoreTypes.TestPosition, Unit>(ctxt, computation, binder);
            }
        }

        /// <summary>
        ///     Reads the test file back into memory.
        /// </summary>
        internal sealed class ReadFileBack : FSharpFunc<Streams.SimpleMemoryStream, FSharpAsync<CoreTypes.TestPosition>> {
            public byte[] fileData;
            public FSharpRef<CoreTypes.TestPosition> currentPosition;
            /// <summary>
            /// This is the test file stream from UseTestFile, and both the write and the read-back
            /// go through it.
            /// </summary>
            public Streams.IStream @file;
            public Streams.SimpleMemoryStream memStream1;
            public Memory<byte> lMem;

            internal ReadFileBack(byte[] fileData, FSharpRef<CoreTypes.TestPosition> currentPosition, Streams.IStream @file, Streams.SimpleMemoryStream memStream1, Memory<byte> lMem) {
                this.fileData = fileData;
                this.currentPosition = currentPosition;
                this.@file = @file;
                this.memStream1 = memStream1;
                this.lMem = lMem;
            }

            public override FSharpAsync<CoreTypes.TestPosition> Invoke(Streams.SimpleMemoryStream memStream2) {
                // The write left the file position after the data. Without this rewind, the copy
                // would start past everything that was written.
                @file.Position = 0L;
                // The step is recorded before the copy starts, so a timeout during the read-back
                // is reported as CopyFileToData.
                currentPosition.contents = CoreTypes.TestPosition.CopyFileToData;
                FSharpAsync<Unit> copy = @file.CopyToAsync(memStream2, null, null, null, null, null);
                // CompareReadBack runs only after the copy into memStream2, and so into lMem, has
                // completed.
                FSharpFunc<Unit, FSharpAsync<CoreTypes.TestPosition>> compare = new CompareReadBack(fileData, memStream1, lMem, memStream2);
                return AsyncPrimitives.MakeAsync<CoreTypes.TestPosition>(new CompareBind(copy, compare));
            }
        }

        /// <summary>
        ///     Allocates the buffer the test file is read back into.
        /// </summary>
        internal sealed class AllocateReadBuffer : FSharpFunc<Unit, FSharpAsync<CoreTypes.TestPosition>> {
            public byte[] fileData;
            public FSharpRef<CoreTypes.TestPosition> currentPosition;
            public Streams.IStream @file;
            public Streams.SimpleMemoryStream memStream1;

            internal AllocateReadBuffer(byte[] fileData, FSharpRef<CoreTypes.TestPosition> currentPosition, Streams.IStream @file, Streams.SimpleMemoryStream memStream1) {
                this.fileData = fileData;
                this.currentPosition = currentPosition;
                this.@file = @file;
                this.memStream1 = memStream1;
            }

            public override FSharpAsync<CoreTypes.TestPosition> Invoke(Unit unitVar) {
                // The buffer is sized to fileData.Length so that it matches the data written. An
                // empty fileData gives a zero-length buffer.
                Memory<byte> lMem = new Memory<byte>(new byte[fileData.Length]);
                // Using disposes the read-back stream when the read and comparison finish or fail.
                // This is its innermost scope, so it is disposed before memStream1 and the file.
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Using<Streams.SimpleMemoryStream, CoreTypes.TestPosition>(
                    new Streams.SimpleMemoryStream(lMem),
                    new ReadFileBack(fileData, currentPosition, @file, memStream1, lMem));
            }
        }

        internal sealed class WriteBind : FSharpFunc<AsyncActivation<CoreTypes.TestPosition>, AsyncReturn> {
            public FSharpAsync<Unit> computation;
            public FSharpFunc<Unit, FSharpAsync<CoreTypes.TestPosition>> binder;

            internal WriteBind(FSharpAsync<Unit> computation, FSharpFunc<Unit, FSharpAsync<CoreTypes.TestPosition>> binder) {
                this.computation = computation;
                this.binder = binder;
            }

            public override AsyncReturn Invoke(AsyncActivation<CoreTypes.TestPosition> ctxt) {
                return AsyncPrimitives.Bind<CoreTypes.TestPosition, Unit>(ctxt, computation, binder);
            }
        }

        /// <summary>
        ///     Writes the test data to the file.
        /// </summary>
        internal sealed class WriteDataToFile : FSharpFunc<Streams.SimpleMemoryStream, FSharpAsync<CoreTypes.TestPosition>> {
            public byte[] fileData;
            public FSharpRef<CoreTypes.TestPosition> currentPosition;
            public Streams.IStream @file;

            internal WriteDataToFile(byte[] fileData, FSharpRef<CoreTypes.TestPosition> currentPosition, Streams.IStream @file) {
                this.fileData = fileData;
                this.currentPosition = currentPosition;
                this.@file = @file;
            }

            public override FSharpAsync<CoreTypes.TestPosition> Invoke(Streams.SimpleMemoryStream memStream1) {
                // The step is recorded before the copy, so a timeout during the write is reported
                // as CopyDataToFile.
                currentPosition.contents = CoreTypes.TestPosition.CopyDataToFile;
                // Copies fileData through memStream1 into the test file. AllocateReadBuffer is
                // bound after it, so the read-back starts only once the write has completed.
                FSharpAsync<Unit> copy = memStream1.CopyToAsync(@file, null, null, null, null, null);
                FSharpFunc<Unit, FSharpAsync<CoreTypes.TestPosition>> readBack = new AllocateReadBuffer(fileData, currentPosition, @file, memStream1);
                return AsyncPrimitives.MakeAsync<CoreTypes.TestPosition>(new WriteBind(copy, readBack));
            }
        }

        internal sealed class UseDataStream : FSharpFunc<Streams.IStream, FSharpAsync<CoreTypes.TestPosition>> {
            public byte[] fileData;
            public FSharpRef<CoreTypes.TestPosition> currentPosition;

            internal UseDataStream(byte[] fileData, FSharpRef<CoreTypes.TestPosition> currentPosition) {
                this.fileData = fileData;
                this.currentPosition = currentPosition;
            }

            public override FSharpAsync<CoreTypes.TestPosition> Invoke(Streams.IStream @file) {
                // memStream1 reads from fileData. Its scope encloses the write, the read-back and
                // the comparison, so the stream is still open when CompareReadBack rewinds it.
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Using<Streams.SimpleMemoryStream, CoreTypes.TestPosition>(
                    new Streams.SimpleMemoryStream(new Memory<byte>(fileData)),
                    new WriteDataToFile(fileData, currentPosition, @file));
            }
        }

        internal sealed class UseTestFile : FSharpFunc<Streams.IStream, FSharpAsync<CoreTypes.TestPosition>> {
            public byte[] fileData;
            public FSharpRef<CoreTypes.TestPosition> currentPosition;

            internal UseTestFile(byte[] fileData, FSharpRef<CoreTypes.TestPosition> currentPosition) {
                this.fileData = fileData;
                this.currentPosition = currentPosition;
            }

            public override FSharpAsync<CoreTypes.TestPosition> Invoke(Streams.IStream @file) {
                // The file is the outermost scope. It is disposed only after the whole chain
                // inside completes or fails, so it stays open for both the write and the
                // read-back.
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Using<Streams.IStream, CoreTypes.TestPosition>(
                    @file,
                    new UseDataStream(fileData, currentPosition));
            }
        }
    }
}
