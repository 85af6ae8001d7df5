/*
 * Builds, out of F# closure classes, an async self-test that creates a file, checks that it
 * exists, opens it and hands the stream to WriteAndReadBackTestFile. All steps share one
 * FSharpRef<TestPosition>, and each step sets it before its storage call runs. When any step
 * throws, TryTestFile's handler reads the ref at that moment and passes it to testStepError. The
 * large-file closures fill in a path of the form "%s/%s-large-par-%i.bin", run runTestFile on it
 * and store the result in slot i of an array they share. The remaining classes only forward
 * curried printf arguments and TestPosition callbacks.
 */
using System;
using System.Diagnostics;
using static WelsaRen.CoreTypes;
using static WelsaRen.Streams;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;

namespace WelsaRen
{
  public static partial class CoreState
  {
    /// <summary>
    /// Async step that runs the OpenFile computation and passes the opened stream to binder. The
    /// result of the whole step is whatever async the binder returns.
    /// </summary>
    [Serializable]
    internal sealed class BindOpenedTestFile : FSharpFunc<AsyncActivation<TestPosition>, AsyncReturn>
    {
      /// <summary>
      /// The OpenFile async built in OpenTestFileIfExists. It has not run yet when it is stored
      /// here.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpAsync<IStream> computation;
      /// <summary>
      /// The WriteAndReadBackTestFile closure that receives the opened IStream.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<IStream, FSharpAsync<TestPosition>> binder;

      [DebuggerNonUserCode]
      internal BindOpenedTestFile(FSharpAsync<IStream> computation, FSharpFunc<IStream, FSharpAsync<TestPosition>> binder)
      {
        this.computation = computation;
        this.binder = binder;
      }

      /// <summary>
      /// Called by the async runtime when the wrapping async starts. Bind runs computation under
      /// ctxt and then the binder. An exception from either step flows to the enclosing TryWith
      /// instead of being caught here.
      /// </summary>
      public override AsyncReturn Invoke(AsyncActivation<TestPosition> ctxt)
      {
        return AsyncPrimitives.Bind<TestPosition, IStream>(ctxt, this.computation, this.binder);
      }
    }

    /// <summary>
    /// Async that completes at once with a TestPosition fixed at construction. The missing-file
    /// branch uses it to end the chain without any further storage call.
    /// </summary>
    [Serializable]
    internal sealed class ReturnTestPosition : FSharpFunc<AsyncActivation<TestPosition>, AsyncReturn>
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public TestPosition value;

      [DebuggerNonUserCode]
      internal ReturnTestPosition(TestPosition value)
      {
        // Holds a copy of the position taken when the closure was built, so later writes to the
        // shared ref do not change the result.
        this.value = value;
      }

      public override AsyncReturn Invoke(AsyncActivation<TestPosition> ctxt)
      {
        return AsyncActivation<TestPosition>.Success(ctxt, this.value);
      }
    }

    /// <summary>
    /// Continuation run after the existence check, choosing between opening the file and finishing
    /// early.
    /// </summary>
    [Serializable]
    internal sealed class OpenTestFileIfExists : FSharpFunc<bool, FSharpAsync<TestPosition>>
    {
      /// <summary>
      /// The bytes to write, passed through unchanged to WriteAndReadBackTestFile.
      /// </summary>
      public byte[] fileData;
      public string filePath;
      /// <summary>
      /// Shared ref cell that every step and the failure handler read or write.
      /// </summary>
      public FSharpRef<TestPosition> currentPosition;

      [DebuggerNonUserCode]
      internal OpenTestFileIfExists(byte[] fileData, string filePath, FSharpRef<TestPosition> currentPosition)
      {
        this.fileData = fileData;
        this.filePath = filePath;
        this.currentPosition = currentPosition;
      }

      /// <summary>
      /// When the file is missing, nothing is opened and the position is returned as it stands,
      /// which is FileExists after CheckTestFileExists. That means a missing file ends normally instead of raising
      /// an error.
      /// </summary>
      public override FSharpAsync<TestPosition> Invoke(bool fExists)
      {
        if (fExists)
        {
          // Records OpeningFile before OpenFile so that a failure while opening, or while writing
          // through WriteAndReadBackTestFile, is reported at or after this step.
          this.currentPosition.contents = CoreTypes.TestPosition.OpeningFile;
          FSharpAsync<IStream> openStream = CoreState.coreClientProxy.Model.dds.OpenFile(this.filePath);
          // WriteAndReadBackTestFile gets the same currentPosition reference, so any position it records while writing
          // is also seen by the error handler.
          FSharpFunc<IStream, FSharpAsync<TestPosition>> useStream = new CoreState.WriteAndReadBackTestFile(this.fileData, this.currentPosition);
          return AsyncPrimitives.MakeAsync<TestPosition>((FSharpFunc<AsyncActivation<TestPosition>, AsyncReturn>) new CoreState.BindOpenedTestFile(openStream, useStream));
        }
        // Read once here and passed by value, so the returned async reports the step that was
        // current when the check came back.
        TestPosition reached = this.currentPosition.contents;
        return AsyncPrimitives.MakeAsync<TestPosition>((FSharpFunc<AsyncActivation<TestPosition>, AsyncReturn>) new CoreState.ReturnTestPosition(reached));
      }
    }

    /// <summary>
    /// Runs the existence check and passes its bool result to OpenTestFileIfExists.
    /// </summary>
    [Serializable]
    internal sealed class BindTestFileExists : FSharpFunc<AsyncActivation<TestPosition>, AsyncReturn>
    {
      /// <summary>
      /// The FileExists async from CheckTestFileExists.
      /// </summary>
      [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
      public FSharpAsync<bool> computation;
      /// <summary>
      /// The OpenTestFileIfExists closure that receives the bool.
      /// </summary>
      [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
      public FSharpFunc<bool, FSharpAsync<TestPosition>> binder;

      [DebuggerNonUserCodeAttribute]
      internal BindTestFileExists(FSharpAsync<bool> computation, FSharpFunc<bool, FSharpAsync<TestPosition>> binder)
      {
        this.computation = computation;
        this.binder = binder;
      }

      public override AsyncReturn Invoke(AsyncActivation<TestPosition> ctxt)
      {
        // Runs the check and then calls OpenTestFileIfExists.Invoke with its result, all under the
        // same ctxt.
        return AsyncPrimitives.Bind<TestPosition, bool>(ctxt, this.computation, this.binder);
      }
    }

    /// <summary>
    /// Second step: records its position, asks storage whether the file exists, and continues in
    /// OpenTestFileIfExists.
    /// </summary>
    [Serializable]
    internal sealed class CheckTestFileExists : FSharpFunc<Unit, FSharpAsync<TestPosition>>
    {
      public byte[] fileData;
      public string filePath;
      public FSharpRef<TestPosition> currentPosition;

      [DebuggerNonUserCodeAttribute]
      internal CheckTestFileExists(byte[] fileData, string filePath, FSharpRef<TestPosition> currentPosition)
      {
        this.fileData = fileData;
        this.filePath = filePath;
        this.currentPosition = currentPosition;
      }

      public override FSharpAsync<TestPosition> Invoke(Unit _arg17)
      {
        // Set before the check is built, so a throw from FileExists is reported as this step. It
        // is also the value a missing file ends with.
        this.currentPosition.contents = CoreTypes.TestPosition.FileExists;
        // Only builds the async. It runs when BindTestFileExists is invoked by the runtime.
        FSharpAsync<bool> checkExists = CoreState.coreClientProxy.Model.dds.FileExists(this.filePath);
        FSharpFunc<bool, FSharpAsync<TestPosition>> onChecked = new CoreState.OpenTestFileIfExists(this.fileData, this.filePath, this.currentPosition);
        return AsyncPrimitives.MakeAsync<TestPosition>((FSharpFunc<AsyncActivation<TestPosition>, AsyncReturn>) new CoreState.BindTestFileExists(checkExists, onChecked));
      }
    }

    /// <summary>
    /// Runs CreateFile and passes the Unit result on to CheckTestFileExists.
    /// </summary>
    [Serializable]
    internal sealed class BindTestFileCreated : FSharpFunc<AsyncActivation<TestPosition>, AsyncReturn>
    {
      /// <summary>
      /// The CreateFile async from CreateTestFile.
      /// </summary>
      [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
      public FSharpAsync<Unit> computation;
      /// <summary>
      /// The CheckTestFileExists closure that runs after creation.
      /// </summary>
      [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
      public FSharpFunc<Unit, FSharpAsync<TestPosition>> binder;

      [DebuggerNonUserCodeAttribute]
      internal BindTestFileCreated(FSharpAsync<Unit> computation, FSharpFunc<Unit, FSharpAsync<TestPosition>> binder)
      {
        this.computation = computation;
        this.binder = binder;
      }

      public override AsyncReturn Invoke(AsyncActivation<TestPosition> ctxt)
      {
        // Runs CreateFile under ctxt and then invokes the binder with its Unit result. A throw
        // skips the rest of the chain.
        return AsyncPrimitives.Bind<TestPosition, Unit>(ctxt, this.computation, this.binder);
      }
    }

    /// <summary>
    /// First step: creates the file, then continues with CheckTestFileExists. currentPosition is not changed here,
    /// so a failure in CreateFile is reported with the value it held before the step.
    /// </summary>
    [Serializable]
    internal sealed class CreateTestFile : FSharpFunc<Unit, FSharpAsync<TestPosition>>
    {
      /// <summary>
      /// The same three values are copied into every later step so that all of them share one ref
      /// and one byte array.
      /// </summary>
      public byte[] fileData;
      public string filePath;
      public FSharpRef<TestPosition> currentPosition;

      [DebuggerNonUserCodeAttribute]
      internal CreateTestFile(byte[] fileData, string filePath, FSharpRef<TestPosition> currentPosition)
      {
        this.fileData = fileData;
        this.filePath = filePath;
        this.currentPosition = currentPosition;
      }

      public override FSharpAsync<TestPosition> Invoke(Unit unitVar)
      {
        // Builds the create call without running it. BindTestFileCreated starts it.
        FSharpAsync<Unit> createFile = CoreState.coreClientProxy.Model.dds.CreateFile(this.filePath);
        FSharpFunc<Unit, FSharpAsync<TestPosition>> onCreated = new CoreState.CheckTestFileExists(this.fileData, this.filePath, this.currentPosition);
        return AsyncPrimitives.MakeAsync<TestPosition>((FSharpFunc<AsyncActivation<TestPosition>, AsyncReturn>) new CoreState.BindTestFileCreated(createFile, onCreated));
      }
    }

    /// <summary>
    /// Same shape as ReturnTestPosition: an async that succeeds at once with the TestPosition
    /// captured when it was built.
    /// </summary>
    [Serializable]
    internal sealed class ReturnTestResult : FSharpFunc<AsyncActivation<TestPosition>, AsyncReturn>
    {
      [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
      public TestPosition value;

      [DebuggerNonUserCodeAttribute]
      internal ReturnTestResult(TestPosition value)
      {
        this.value = value;
      }
        public override AsyncReturn Invoke(AsyncActivation<TestPosition> ctxt)
        {
            return AsyncActivation<TestPosition>.Success(ctxt, value);
        }
    }

    /// <summary>
    /// Handler passed to TryWith. It turns any exception from the file test into an async
    /// TestPosition result.
    /// </summary>
    [Serializable]
    internal sealed class TestFileFailureHandler : FSharpFunc<Exception, FSharpOption<FSharpAsync<TestPosition>>>
    {
      /// <summary>
      /// The same ref the steps write, read only when an exception arrives, so it holds the last
      /// step that began.
      /// </summary>
      public FSharpRef<TestPosition> currentPosition;

      [DebuggerNonUserCodeAttribute]
      internal TestFileFailureHandler(FSharpRef<TestPosition> currentPosition)
      {
        this.currentPosition = currentPosition;
      }

      /// <summary>
      /// This always returns Some, so every exception is handled here and none is passed on. The
      /// caller then gets the result of testStepError for the recorded position instead of a fault.
      /// </summary>
      public override FSharpOption<FSharpAsync<TestPosition>> Invoke(Exception exn)
      {
        // testStepError receives the ref cell itself, not its current contents, together with the
        // exception.
        return FSharpOption<FSharpAsync<TestPosition>>.Some(CoreState.testStepError(this.currentPosition, exn));
      }
    }

    /// <summary>
    /// Wraps the whole delayed file-test body in a try/with whose handler shares the steps'
    /// position ref.
    /// </summary>
    [Serializable]
    internal sealed class TryTestFile : FSharpFunc<AsyncActivation<TestPosition>, AsyncReturn>
    {
      public FSharpRef<TestPosition> currentPosition;
      [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
      public FSharpAsync<TestPosition> computation;

      [DebuggerNonUserCodeAttribute]
      internal TryTestFile(FSharpRef<TestPosition> currentPosition, FSharpAsync<TestPosition> computation)
      {
        this.currentPosition = currentPosition;
        this.computation = computation;
      }

      public override AsyncReturn Invoke(AsyncActivation<TestPosition> ctxt)
      {
        // The handler is created on every start, but it always points at the same ref that the
        // body updates.
        return AsyncPrimitives.TryWith<TestPosition>(ctxt, this.computation, (FSharpFunc<Exception, FSharpOption<FSharpAsync<TestPosition>>>) new CoreState.TestFileFailureHandler(this.currentPosition));
      }
    }

    /// <summary>
    /// Entry closure that turns file bytes and a path into the guarded create, check, open and
    /// write async.
    /// </summary>
    [Serializable]
    internal sealed class TestFileWorkflow : FSharpFunc<Unit, FSharpAsync<TestPosition>>
    {
      public byte[] fileData;
      public string filePath;
      /// <summary>
      /// Created outside this closure and shared with every step and the handler, so its final
      /// contents also show the last step reached.
      /// </summary>
      public FSharpRef<TestPosition> currentPosition;

      [DebuggerNonUserCodeAttribute]
      internal TestFileWorkflow(byte[] fileData, string filePath, FSharpRef<TestPosition> currentPosition)
      {
        this.fileData = fileData;
        this.filePath = filePath;
        this.currentPosition = currentPosition;
      }

      /// <summary>
      /// Builds the whole create, check, open and write sequence for one file. Nothing runs until
      /// the returned async is started, because CreateTestFile is wrapped in Delay, so each start creates the
      /// file again from the beginning.
      /// </summary>
      public override FSharpAsync<TestPosition> Invoke(Unit unitVar)
      {
        FSharpAsync<TestPosition> body = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<TestPosition>((FSharpFunc<Unit, FSharpAsync<TestPosition>>) new CoreState.CreateTestFile(this.fileData, this.filePath, this.currentPosition));
        // The body runs inside the try/with from TryTestFile, so an exception thrown at any step is
        // handled using whatever currentPosition holds at that moment.
        return AsyncPrimitives.MakeAsync<TestPosition>((FSharpFunc<AsyncActivation<TestPosition>, AsyncReturn>) new CoreState.TryTestFile(this.currentPosition, body));
      }
    }

    /// <summary>
    /// Last stage of the curried path formatter, forwarding the index argument to the printf
    /// closure.
    /// </summary>
    [Serializable]
    internal sealed class LargeFileIndexArg : FSharpFunc<int, string>
    {
      [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
      public FSharpFunc<int, string> clo3;

      [DebuggerNonUserCodeAttribute]
      internal LargeFileIndexArg(FSharpFunc<int, string> clo3)
      {
        this.clo3 = clo3;
      }

      /// <summary>
      /// Returns the finished path string from the underlying formatter.
      /// </summary>
      public override string Invoke(int arg30)
      {
        return this.clo3.Invoke(arg30);
      }
    }

    /// <summary>
    /// Middle stage of the curried path formatter. It applies the file id and wraps the next stage.
    /// </summary>
    [Serializable]
    internal sealed class LargeFileIdArg : FSharpFunc<string, FSharpFunc<int, string>>
    {
      [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
      public FSharpFunc<string, FSharpFunc<int, string>> clo2;

      [DebuggerNonUserCodeAttribute]
      internal LargeFileIdArg(FSharpFunc<string, FSharpFunc<int, string>> clo2)
      {
        this.clo2 = clo2;
      }

      public override FSharpFunc<int, string> Invoke(string arg20)
      {
        FSharpFunc<int, string> next = this.clo2.Invoke(arg20);
        return new CoreState.LargeFileIndexArg(next);
      }
    }

    /// <summary>
    /// First stage of the curried path formatter. It applies the directory string and wraps the
    /// next stage, so that InvokeFast can pass all three arguments through the chain.
    /// </summary>
    [Serializable]
    internal sealed class LargeFilePathFormat : FSharpFunc<string, FSharpFunc<string, FSharpFunc<int, string>>>
    {
      [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
      public FSharpFunc<string, FSharpFunc<string, FSharpFunc<int, string>>> clo1;

      [DebuggerNonUserCodeAttribute]
      internal LargeFilePathFormat(FSharpFunc<string, FSharpFunc<string, FSharpFunc<int, string>>> clo1)
      {
        this.clo1 = clo1;
      }

      public override FSharpFunc<string, FSharpFunc<int, string>> Invoke(string arg10)
      {
        FSharpFunc<string, FSharpFunc<int, string>> next = this.clo1.Invoke(arg10);
        return new CoreState.LargeFileIdArg(next);
      }
    }

    /// <summary>
    /// Continuation that stores one runTestFile result in its slot of the shared results array.
    /// </summary>
    [Serializable]
    internal sealed class StoreLargeFileResult : FSharpFunc<TestPosition, FSharpAsync<Unit>>
    {
      /// <summary>
      /// The array is shared by all SaveLargeFile closures built from one SaveLargeFileAt, and each
      /// writes only its own index.
      /// </summary>
      public TestPosition[] largeParResults;
      public int i;

      [DebuggerNonUserCodeAttribute]
      internal StoreLargeFileResult(TestPosition[] largeParResults, int i)
      {
        this.largeParResults = largeParResults;
        this.i = i;
      }

      public override FSharpAsync<Unit> Invoke(TestPosition res)
      {
        // Overwrites slot i. For i = 2 only largeParResults[2] changes. An index outside the array
        // throws IndexOutOfRangeException here.
        this.largeParResults[this.i] = res;
        // A Unit async that completes at once, since only the side effect above matters.
        return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
      }
    }

    /// <summary>
    /// Async step that runs runTestFile and then hands its TestPosition to StoreLargeFileResult.
    /// </summary>
    [Serializable]
    internal sealed class BindLargeFileSave : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
    {
      [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
      public FSharpAsync<TestPosition> computation;
      [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
      public FSharpFunc<TestPosition, FSharpAsync<Unit>> binder;

      [DebuggerNonUserCodeAttribute]
      internal BindLargeFileSave(FSharpAsync<TestPosition> computation, FSharpFunc<TestPosition, FSharpAsync<Unit>> binder)
      {
        this.computation = computation;
        this.binder = binder;
      }

      public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt)
      {
        // Bind runs the file test under ctxt and then the store continuation, and the step
        // completes with Unit.
        return AsyncPrimitives.Bind<Unit, TestPosition>(ctxt, this.computation, this.binder);
      }
    }

    /// <summary>
    /// Delayed body for one indexed large file. It formats the file's path, runs the file test on
    /// it and records the result.
    /// </summary>
    [Serializable]
    internal sealed class SaveLargeFile : FSharpFunc<Unit, FSharpAsync<Unit>>
    {
      /// <summary>
      /// Directory prefix, used as the first %s of the path format.
      /// </summary>
      public string path;
      /// <summary>
      /// Identifier used as the second %s, which keeps paths from different runs apart when the ids
      /// differ.
      /// </summary>
      public string fileId;
      public TestPosition[] largeParResults;
      /// <summary>
      /// Index used both in the file name (%i) and as the slot in largeParResults.
      /// </summary>
      public int i;
      public byte[] file;

      [DebuggerNonUserCodeAttribute]
      internal SaveLargeFile(string path, string fileId, TestPosition[] largeParResults, int i, byte[] file)
      {
        this.path = path;
        this.fileId = fileId;
        this.largeParResults = largeParResults;
        this.i = i;
        this.file = file;
      }

      public override FSharpAsync<Unit> Invoke(Unit unitVar)
      {
        // Format that yields names like "tmp/abc-large-par-3.bin" for path "tmp", fileId "abc" and
        // i = 3.
        FSharpFunc<string, FSharpFunc<string, FSharpFunc<int, string>>> format = PrintfModule.PrintFormatToStringThen<FSharpFunc<string, FSharpFunc<string, FSharpFunc<int, string>>>>(new PrintfFormat<FSharpFunc<string, FSharpFunc<string, FSharpFunc<int, string>>>, Unit, string, string, Tuple<string, string, int>>("%s/%s-large-par-%i.bin"));
        // InvokeFast applies the directory, id and index through the LargeFilePathFormat chain in
        // a single call.
        string parPath = FSharpFunc<string, string>.InvokeFast<int, string>((FSharpFunc<string, FSharpFunc<string, FSharpFunc<int, string>>>) new CoreState.LargeFilePathFormat(format), this.path, this.fileId, this.i);
        // Runs the same guarded create, check, open and write test as the small-file case, on this
        // file's bytes and indexed path.
        FSharpAsync<TestPosition> save = CoreState.runTestFile(this.file, parPath);
        // The result is written only after runTestFile has finished. If runTestFile throws, slot i stays at its
        // previous value.
        FSharpFunc<TestPosition, FSharpAsync<Unit>> storeResult = new CoreState.StoreLargeFileResult(this.largeParResults, this.i);
        return AsyncPrimitives.MakeAsync<Unit>((FSharpFunc<AsyncActivation<Unit>, AsyncReturn>) new CoreState.BindLargeFileSave(save, storeResult));
      }
    }

    /// <summary>
    /// Two-argument closure mapping an index and its bytes to a delayed save. Deriving from
    /// OptimizedClosures lets callers pass both arguments in one call.
    /// </summary>
    [Serializable]
    internal sealed class SaveLargeFileAt : OptimizedClosures.FSharpFunc<int, byte[], FSharpAsync<Unit>>
    {
      public string path;
      public string fileId;
      /// <summary>
      /// Passed unchanged into every SaveLargeFile, so all saves from this closure write into the
      /// same array.
      /// </summary>
      public TestPosition[] largeParResults;

      [DebuggerNonUserCodeAttribute]
      internal SaveLargeFileAt(string path, string fileId, TestPosition[] largeParResults)
      {
        this.path = path;
        this.fileId = fileId;
        this.largeParResults = largeParResults;
      }

      public override FSharpAsync<Unit> Invoke(int i, byte[] file)
      {
        // Delay means nothing runs until the async is started. Each start formats the path, runs
        // the test and stores the result again.
        return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>((FSharpFunc<Unit, FSharpAsync<Unit>>) new CoreState.SaveLargeFile(this.path, this.fileId, this.largeParResults, i, file));
      }
    }

    /// <summary>
    /// Last stage of a curried printf closure over three doubles, forwarding the third value.
    /// </summary>
    [Serializable]
    internal sealed class DoubleFormatArg3 : FSharpFunc<double, Unit>
    {
      [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
      public FSharpFunc<double, Unit> clo3;

      [DebuggerNonUserCodeAttribute]
      internal DoubleFormatArg3(FSharpFunc<double, Unit> clo3)
      {
        this.clo3 = clo3;
      }

      public override Unit Invoke(double arg30)
      {
        // Returns Unit, so the formatter is used only for its side effect.
        return this.clo3.Invoke(arg30);
      }
    }

    /// <summary>
    /// Middle stage: applies the second double and wraps the next stage.
    /// </summary>
    [Serializable]
    internal sealed class DoubleFormatArg2 : FSharpFunc<double, FSharpFunc<double, Unit>>
    {
      [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
      public FSharpFunc<double, FSharpFunc<double, Unit>> clo2;

      [DebuggerNonUserCodeAttribute]
      internal DoubleFormatArg2(FSharpFunc<double, FSharpFunc<double, Unit>> clo2)
      {
        this.clo2 = clo2;
      }

      public override FSharpFunc<double, Unit> Invoke(double arg20)
      {
        FSharpFunc<double, Unit> next = this.clo2.Invoke(arg20);
        return new CoreState.DoubleFormatArg3(next);
      }
    }

    /// <summary>
    /// First stage: applies the first double and wraps the next stage, keeping the three-argument
    /// chain intact.
    /// </summary>
    [Serializable]
    internal sealed class DoubleFormatArg1 : FSharpFunc<double, FSharpFunc<double, FSharpFunc<double, Unit>>>
    {
      [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
      public FSharpFunc<double, FSharpFunc<double, FSharpFunc<double, Unit>>> clo1;

      [DebuggerNonUserCodeAttribute]
      internal DoubleFormatArg1(FSharpFunc<double, FSharpFunc<double, FSharpFunc<double, Unit>>> clo1)
      {
        this.clo1 = clo1;
      }

      public override FSharpFunc<double, FSharpFunc<double, Unit>> Invoke(double arg10)
      {
        FSharpFunc<double, FSharpFunc<double, Unit>> next = this.clo1.Invoke(arg10);
        return new CoreState.DoubleFormatArg2(next);
      }
    }


    [Serializable]
    internal sealed partial class TestPositionCallback : FSharpFunc<TestPosition, Unit>
    {
      /// <summary>
      /// The wrapped callback that every TestPosition is forwarded to.
      /// </summary>
      [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
      public FSharpFunc<TestPosition, Unit> clo2;
        [DebuggerNonUserCodeAttribute]
        internal TestPositionCallback(FSharpFunc<TestPosition, Unit> clo2)
        {
          this.clo2 = clo2;
        }

        public override Unit Invoke(TestPosition arg20)
        {
          // Passes the position straight through with no change or filtering.
          return this.clo2.Invoke(arg20);
        }
    }
  }
}
