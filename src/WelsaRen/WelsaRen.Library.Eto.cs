/*
 * Turns a named request with string arguments into an F# async computation that yields a string.
 * rg wraps MethodDispatcher in a delayed computation guarded by TryWith, whose handler passes any
 * exception the request raises to CoreClient.cna. MethodDispatcher matches the method name against
 * a fixed set of names and cleans each remote path with fileNameCleaner and the current model. It
 * then starts the matching operation on coreClient.Model.dds and chains its result to a
 * continuation; unmatched names finish with an empty string. For PartialWrite the chain runs
 * OpenThenPartialWriteBind, PartialWriteToTempFile, ReadThenWriteBind and qx: open the remote
 * file, create a local temp file, read a byte range and write it at the same offset in the temp
 * file. IPCHandler declares a disposable contract for sending and receiving raw bytes.
 */
using System;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
namespace WelsaRen {
  public static partial class CoreClient {
    internal sealed partial class qx : global::Microsoft.FSharp.Core.FSharpFunc<int, global::Microsoft.FSharp.Control.FSharpAsync<string>> {
      /// <summary>
      /// Continuation for a partial write. It receives the byte count the source read returned and
      /// holds the offset, the already created temp file and the buffer that read filled.
      /// </summary>
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
      internal qx(long rLocation, global::System.IO.FileStream tempFile, byte[] data) {
        this.rLocation = rLocation;
        this.tempFile = tempFile;
        this.data = data;
      }
      /// <summary>
      /// _arg18 is the count actually read, so only data[0.._arg18) is written, not the whole
      /// buffer. A short read of 200 bytes into a 512-byte buffer writes 200 bytes. The write is
      /// given a default, non-cancellable token.
      /// </summary>
      public override global::Microsoft.FSharp.Control.FSharpAsync<string> Invoke(int _arg18) {
        global::System.Threading.CancellationToken cancellationToken = default;
        // Puts the bytes back at the offset they came from, so a range read from offset 4096 lands
        // at offset 4096 of the temp file. File.Create leaves the stream at 0, so without this
        // every range would start at the beginning.
        tempFile.Position = rLocation;
        // WriteAsync is called right here, so the write begins as soon as this continuation is
        // invoked. AsTask turns the returned ValueTask into the Task that AwaitTask waits on.
        global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit> write = global::Microsoft.FSharp.Control.FSharpAsync.AwaitTask(tempFile.WriteAsync(new global::System.ReadOnlyMemory<byte>(data, 0, _arg18), cancellationToken).AsTask());
        // afterWrite runs only once the write has completed and is handed the same tempFile
        // instance.
        global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Control.FSharpAsync<string>> afterWrite = new global::WelsaRen.CoreClient.qv(tempFile);
        return global::Microsoft.FSharp.Control.AsyncPrimitives.MakeAsync<string>(new global::WelsaRen.CoreClient.qw(write, afterWrite));
      }
    }
    /// <summary>
    /// Runs the stream read and feeds its byte count to qx within the caller's activation, so a
    /// result or exception from either step reaches the same continuations.
    /// </summary>
    [global::System.Serializable]
    internal sealed class ReadThenWriteBind : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Control.AsyncActivation<string>, global::Microsoft.FSharp.Control.AsyncReturn> {
      [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      public global::Microsoft.FSharp.Control.FSharpAsync<int> computation;
      [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      public global::Microsoft.FSharp.Core.FSharpFunc<int, global::Microsoft.FSharp.Control.FSharpAsync<string>> binder;
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
      internal ReadThenWriteBind(global::Microsoft.FSharp.Control.FSharpAsync<int> computation, global::Microsoft.FSharp.Core.FSharpFunc<int, global::Microsoft.FSharp.Control.FSharpAsync<string>> binder) {
        this.computation = computation;
        this.binder = binder;
      }
      public override global::Microsoft.FSharp.Control.AsyncReturn Invoke(global::Microsoft.FSharp.Control.AsyncActivation<string> ctxt) {
        // Bind starts computation and, when it succeeds, invokes binder with the int it produced.
        // If the read fails, binder never runs and nothing is written to the temp file.
        return global::Microsoft.FSharp.Control.AsyncPrimitives.Bind<string, int>(ctxt, computation, binder);
      }
    }
    /// <summary>
    /// Continuation run once the remote file is open. It copies the byte range starting at
    /// rLocation, at most rLength bytes long, from the opened stream into a local file at
    /// tempFilePath.
    /// </summary>
    [global::System.Serializable]
    internal sealed class PartialWriteToTempFile : global::Microsoft.FSharp.Core.FSharpFunc<global::WelsaRen.Streams.IStream, global::Microsoft.FSharp.Control.FSharpAsync<string>> {
      public long rLocation;
      public long rLength;
      public string tempFilePath;
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
      internal PartialWriteToTempFile(long rLocation, long rLength, string tempFilePath) {
        this.rLocation = rLocation;
        this.rLength = rLength;
        this.tempFilePath = tempFilePath;
      }
      public override global::Microsoft.FSharp.Control.FSharpAsync<string> Invoke(global::WelsaRen.Streams.IStream stream) {
        // The temp file is created or truncated before any byte is read, so a read that then fails
        // still leaves an empty file at tempFilePath.
        global::System.IO.FileStream tempFile = global::System.IO.File.Create(tempFilePath);
        // Seeking first makes ReadAsync fill the buffer from rLocation rather than from wherever
        // the stream was left.
        stream.Position = rLocation;
        // The buffer has the requested length, so an rLength of 512 allocates 512 bytes. The read
        // may fill fewer, and qx writes only the count it reports.
        byte[] data = new byte[(int)rLength];
        FSharpAsync<int> computation = stream.ReadAsync(new Memory<byte>(data));
        // qx gets the same offset, so the copied range keeps its position in the temp file.
        FSharpFunc<int, FSharpAsync<string>> binder = new CoreClient.qx(rLocation, tempFile, data);
        return AsyncPrimitives.MakeAsync(new CoreClient.ReadThenWriteBind(computation, binder));
      }
    }
    /// <summary>
    /// Binds the file-open computation to PartialWriteToTempFile, so the temp file is created only
    /// after OpenFile yields a stream. If the open fails, that step is skipped.
    /// </summary>
    [global::System.Serializable]
    internal sealed class OpenThenPartialWriteBind : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Control.AsyncActivation<string>, global::Microsoft.FSharp.Control.AsyncReturn> {
      [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      public global::Microsoft.FSharp.Control.FSharpAsync<global::WelsaRen.Streams.IStream> computation;
      [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      public global::Microsoft.FSharp.Core.FSharpFunc<global::WelsaRen.Streams.IStream, global::Microsoft.FSharp.Control.FSharpAsync<string>> binder;
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
      internal OpenThenPartialWriteBind(global::Microsoft.FSharp.Control.FSharpAsync<global::WelsaRen.Streams.IStream> computation, global::Microsoft.FSharp.Core.FSharpFunc<global::WelsaRen.Streams.IStream, global::Microsoft.FSharp.Control.FSharpAsync<string>> binder) {
        this.computation = computation;
        this.binder = binder;
      }
      public override global::Microsoft.FSharp.Control.AsyncReturn Invoke(global::Microsoft.FSharp.Control.AsyncActivation<string> ctxt) {
        return global::Microsoft.FSharp.Control.AsyncPrimitives.Bind<string, global::WelsaRen.Streams.IStream>(ctxt, computation, binder);
      }
    }
    /// <summary>
    /// Stateless computation that completes at once with an empty string. MethodDispatcher ends
    /// with its shared Instance for any method name it does not match.
    /// </summary>
    [global::System.Serializable]
    internal sealed class EmptyResult : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Control.AsyncActivation<string>, global::Microsoft.FSharp.Control.AsyncReturn> {
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
      internal EmptyResult() {
      }
      public override global::Microsoft.FSharp.Control.AsyncReturn Invoke(global::Microsoft.FSharp.Control.AsyncActivation<string> ctxt) {
        return global::Microsoft.FSharp.Control.AsyncActivation<string>.Success(ctxt, "");
      }
      internal static readonly global::WelsaRen.CoreClient.EmptyResult Instance = new global::WelsaRen.CoreClient.EmptyResult();
    }
    /// <summary>
    /// Body of one request: it picks the operation by method and reads operands from args by
    /// position. It runs inside rg's delayed TryWith, so a missing argument or an unparsable
    /// PartialWrite number is raised inside the guarded computation and passed to ExceptionHandler.
    /// </summary>
    [global::System.Serializable]
    internal sealed class MethodDispatcher : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Control.FSharpAsync<string>> {
      /// <summary>
      /// Curried: first applied to the model, then to a raw path, giving the cleaned path that is
      /// passed to dds.
      /// </summary>
      public global::Microsoft.FSharp.Core.FSharpFunc<global::WelsaRen.CoreTypes.CoreModel, global::Microsoft.FSharp.Core.FSharpFunc<string, string>> fileNameCleaner;
      public global::WelsaRen.CoreTypes.ICoreClient<global::WelsaRen.CoreTypes.CoreModel, global::WelsaRen.CoreTypes.CoreMsg> coreClient;
      public string method;
      public string[] args;
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
      internal MethodDispatcher(global::Microsoft.FSharp.Core.FSharpFunc<global::WelsaRen.CoreTypes.CoreModel, global::Microsoft.FSharp.Core.FSharpFunc<string, string>> fileNameCleaner, global::WelsaRen.CoreTypes.ICoreClient<global::WelsaRen.CoreTypes.CoreModel, global::WelsaRen.CoreTypes.CoreMsg> coreClient, string method, string[] args) {
        this.fileNameCleaner = fileNameCleaner;
        this.coreClient = coreClient;
        this.method = method;
        this.args = args;
      }
      public override global::Microsoft.FSharp.Control.FSharpAsync<string> Invoke(global::Microsoft.FSharp.Core.Unit unitVar) {
        // string.Equals(string, string) is ordinal and case-sensitive, so "ping" falls through to
        // the empty result. Ping reads no arguments.
        if (string.Equals(method, "Ping")) {
          return global::Microsoft.FSharp.Control.AsyncPrimitives.MakeAsync<string>(global::WelsaRen.CoreClient.of.cow);
        }
        if (string.Equals(method, "EnumerateEntries")) {
          global::System.Console.Out.WriteLine("To Enumerate: " + args[0]);
          // Every path-taking branch applies fileNameCleaner to coreClient.Model as it is when the
          // request runs, not when the dispatcher was built.
          string path = fileNameCleaner.Invoke(coreClient.Model).Invoke(args[0]);
          // The whole entry sequence is gathered into one array before the continuation sees it.
          // The five remaining parameters of EnumerateEntries are passed as null.
          global::Microsoft.FSharp.Control.FSharpAsync<global::System.Tuple<string, global::Shared.EntryMetadata>[]> entries = global::FSharp.Control.AsyncSeq.toArrayAsync<global::System.Tuple<string, global::Shared.EntryMetadata>>(coreClient.Model.dds.EnumerateEntries(path, null, null, null, null, null));
          global::Microsoft.FSharp.Core.FSharpFunc<global::System.Tuple<string, global::Shared.EntryMetadata>[], global::Microsoft.FSharp.Control.FSharpAsync<string>> onEntries = new global::WelsaRen.CoreClient.oo(coreClient);
          return global::Microsoft.FSharp.Control.AsyncPrimitives.MakeAsync<string>(new global::WelsaRen.CoreClient.oq(entries, onEntries));
        }
        if (string.Equals(method, "WriteToFile")) {
          // For WriteToFile args[0] is the remote path and args[1] the destination. WriteData
          // below takes its two arguments in the opposite order.
          string destination = args[1];
          string path = fileNameCleaner.Invoke(coreClient.Model).Invoke(args[0]);
          global::Microsoft.FSharp.Control.FSharpAsync<global::WelsaRen.Streams.IStream> openFile = coreClient.Model.dds.OpenFile(path);
          global::Microsoft.FSharp.Core.FSharpFunc<global::WelsaRen.Streams.IStream, global::Microsoft.FSharp.Control.FSharpAsync<string>> onOpen = new global::WelsaRen.CoreClient.ox(destination, path);
          return global::Microsoft.FSharp.Control.AsyncPrimitives.MakeAsync<string>(new global::WelsaRen.CoreClient.oy(openFile, onOpen));
        }
        if (string.Equals(method, "GetItem")) {
          global::System.Console.Out.WriteLine("GetItem: " + args[0]);
          string path = fileNameCleaner.Invoke(coreClient.Model).Invoke(args[0]);
          // GetItem starts by asking whether the cleaned path is a directory. The resulting bool
          // goes to the continuation together with coreClient and path.
          global::Microsoft.FSharp.Control.FSharpAsync<bool> exists = coreClient.Model.dds.DirectoryExists(path);
          global::Microsoft.FSharp.Core.FSharpFunc<bool, global::Microsoft.FSharp.Control.FSharpAsync<string>> onExists = new global::WelsaRen.CoreClient.po(coreClient, path);
          return global::Microsoft.FSharp.Control.AsyncPrimitives.MakeAsync<string>(new global::WelsaRen.CoreClient.pp(exists, onExists));
        }
        if (string.Equals(method, "CreateDirectory")) {
          string path = fileNameCleaner.Invoke(coreClient.Model).Invoke(args[0]);
          global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit> create = coreClient.Model.dds.CreateDirectory(path);
          global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Control.FSharpAsync<string>> onCreated = global::WelsaRen.CoreClient.pr.cpa;
          return global::Microsoft.FSharp.Control.AsyncPrimitives.MakeAsync<string>(new global::WelsaRen.CoreClient.ps(create, onCreated));
        }
        if (string.Equals(method, "DeleteItem")) {
          string path = fileNameCleaner.Invoke(coreClient.Model).Invoke(args[0]);
          // DeleteItem also starts from DirectoryExists, but with its own continuation.
          global::Microsoft.FSharp.Control.FSharpAsync<bool> exists = coreClient.Model.dds.DirectoryExists(path);
          global::Microsoft.FSharp.Core.FSharpFunc<bool, global::Microsoft.FSharp.Control.FSharpAsync<string>> onExists = new global::WelsaRen.CoreClient.qd(coreClient, path);
          return global::Microsoft.FSharp.Control.AsyncPrimitives.MakeAsync<string>(new global::WelsaRen.CoreClient.qe(exists, onExists));
        }
        if (string.Equals(method, "WriteData")) {
          // Here args[0] is the source and args[1] the remote path; only the remote path is
          // cleaned, and the check is FileExists rather than DirectoryExists.
          string source = args[0];
          string path = fileNameCleaner.Invoke(coreClient.Model).Invoke(args[1]);
          global::Microsoft.FSharp.Control.FSharpAsync<bool> exists = coreClient.Model.dds.FileExists(path);
          global::Microsoft.FSharp.Core.FSharpFunc<bool, global::Microsoft.FSharp.Control.FSharpAsync<string>> onExists = new global::WelsaRen.CoreClient.qs(coreClient, source, path);
          return global::Microsoft.FSharp.Control.AsyncPrimitives.MakeAsync<string>(new global::WelsaRen.CoreClient.qt(exists, onExists));
        }
        if (string.Equals(method, "PartialWrite")) {
          // Expects four arguments: remote path, offset, length and temp path. With ["docs/a.bin",
          // "4096", "512", "part.tmp"], up to 512 bytes from offset 4096 of the remote file are
          // written at offset 4096 of part.tmp.
          string remotePath = args[0];
          // long.Parse uses the current culture and throws FormatException or OverflowException on
          // bad input. Because of the Delay in rg, those throws happen inside the guarded
          // computation.
          long location = long.Parse(args[1]);
          long length = long.Parse(args[2]);
          // The temp path is used exactly as given; only the remote path goes through
          // fileNameCleaner.
          string tempFilePath = args[3];
          string path = fileNameCleaner.Invoke(coreClient.Model).Invoke(remotePath);
          global::Microsoft.FSharp.Control.FSharpAsync<global::WelsaRen.Streams.IStream> openFile = coreClient.Model.dds.OpenFile(path);
          global::Microsoft.FSharp.Core.FSharpFunc<global::WelsaRen.Streams.IStream, global::Microsoft.FSharp.Control.FSharpAsync<string>> onOpen = new global::WelsaRen.CoreClient.PartialWriteToTempFile(location, length, tempFilePath);
          return global::Microsoft.FSharp.Control.AsyncPrimitives.MakeAsync<string>(new global::WelsaRen.CoreClient.OpenThenPartialWriteBind(openFile, onOpen));
        }
        // Any other name, including null, ends with an empty string rather than an error.
        return global::Microsoft.FSharp.Control.AsyncPrimitives.MakeAsync<string>(global::WelsaRen.CoreClient.EmptyResult.Instance);
      }
    }
    /// <summary>
    /// Stateless computation that succeeds immediately with an empty string, shared through the cpn
    /// instance.
    /// </summary>
    [global::System.Serializable]
    internal sealed class rd : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Control.AsyncActivation<string>, global::Microsoft.FSharp.Control.AsyncReturn> {
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
      internal rd() {
      }
      public override global::Microsoft.FSharp.Control.AsyncReturn Invoke(global::Microsoft.FSharp.Control.AsyncActivation<string> ctxt) {
        return global::Microsoft.FSharp.Control.AsyncActivation<string>.Success(ctxt, "");
      }
      internal static readonly global::WelsaRen.CoreClient.rd cpn = new global::WelsaRen.CoreClient.rd();
    }
    /// <summary>
    /// Returns Some for every exception, so TryWith treats each failure as handled and continues
    /// with the computation CoreClient.cna builds from it.
    /// </summary>
    [global::System.Serializable]
    internal sealed class ExceptionHandler : global::Microsoft.FSharp.Core.FSharpFunc<global::System.Exception, global::Microsoft.FSharp.Core.FSharpOption<global::Microsoft.FSharp.Control.FSharpAsync<string>>> {
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
      internal ExceptionHandler() {
      }
      public override global::Microsoft.FSharp.Core.FSharpOption<global::Microsoft.FSharp.Control.FSharpAsync<string>> Invoke(global::System.Exception exn) {
        return global::Microsoft.FSharp.Core.FSharpOption<global::Microsoft.FSharp.Control.FSharpAsync<string>>.Some(CoreClient.cna(exn));
      }
      internal static readonly global::WelsaRen.CoreClient.ExceptionHandler Instance = new global::WelsaRen.CoreClient.ExceptionHandler();
    }
    /// <summary>
    /// Runs computation under TryWith in the caller's activation, with the shared ExceptionHandler
    /// as the filter.
    /// </summary>
    [global::System.Serializable]
    internal sealed class TryWithExceptionHandler : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Control.AsyncActivation<string>, global::Microsoft.FSharp.Control.AsyncReturn> {
      [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      public global::Microsoft.FSharp.Control.FSharpAsync<string> computation;
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
      internal TryWithExceptionHandler(global::Microsoft.FSharp.Control.FSharpAsync<string> computation) {
        this.computation = computation;
      }
      public override global::Microsoft.FSharp.Control.AsyncReturn Invoke(global::Microsoft.FSharp.Control.AsyncActivation<string> ctxt) {
        return global::Microsoft.FSharp.Control.AsyncPrimitives.TryWith<string>(ctxt, computation, CoreClient.ExceptionHandler.Instance);
      }
    }
    /// <summary>
    /// Builds the guarded computation for one request from the cleaner, client, method name and
    /// arguments it stores.
    /// </summary>
    [global::System.Serializable]
    internal sealed class rg : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Control.FSharpAsync<string>> {
      public global::Microsoft.FSharp.Core.FSharpFunc<global::WelsaRen.CoreTypes.CoreModel, global::Microsoft.FSharp.Core.FSharpFunc<string, string>> fileNameCleaner;
      public global::WelsaRen.CoreTypes.ICoreClient<global::WelsaRen.CoreTypes.CoreModel, global::WelsaRen.CoreTypes.CoreMsg> coreClient;
      public string method;
      public string[] args;
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
      internal rg(global::Microsoft.FSharp.Core.FSharpFunc<global::WelsaRen.CoreTypes.CoreModel, global::Microsoft.FSharp.Core.FSharpFunc<string, string>> fileNameCleaner, global::WelsaRen.CoreTypes.ICoreClient<global::WelsaRen.CoreTypes.CoreModel, global::WelsaRen.CoreTypes.CoreMsg> coreClient, string method, string[] args) {
        this.fileNameCleaner = fileNameCleaner;
        this.coreClient = coreClient;
        this.method = method;
        this.args = args;
      }
      public override global::Microsoft.FSharp.Control.FSharpAsync<string> Invoke(global::Microsoft.FSharp.Core.Unit unitVar) {
        // Delay defers MethodDispatcher.Invoke until the computation starts, which puts argument
        // indexing, parsing and branch setup inside TryWith. Building the dispatch eagerly would
        // let those exceptions escape the handler.
        FSharpAsync<string> computation = global::Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<string>(new CoreClient.MethodDispatcher(fileNameCleaner, coreClient, method, args));
        return AsyncPrimitives.MakeAsync(new CoreClient.TryWithExceptionHandler(computation));
      }
    }
    [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    public interface IPCHandler : IDisposable {
      /// <summary>
      /// ReadOnlySpan is a ref struct and cannot be captured by the returned async, so an
      /// implementation has to consume or copy data before Send returns.
      /// </summary>
      global::Microsoft.FSharp.Control.FSharpAsync<bool> Send(ReadOnlySpan<byte> data);
      /// <summary>
      /// The received bytes come back as ReadOnlyMemory, which, unlike a span, can cross the async
      /// boundary. The token is passed so a pending receive can be cancelled.
      /// </summary>
      global::Microsoft.FSharp.Control.FSharpAsync<System.ReadOnlyMemory<byte>> Receive(global::System.Threading.CancellationToken cancellationToken);
    }
  }
}
