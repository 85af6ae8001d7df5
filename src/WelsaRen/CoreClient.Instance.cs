using System;
using System.Collections.Generic;
using System.Diagnostics;
using static WelsaRen.Dependencies;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using static Microsoft.FSharp.Core.OptimizedClosures;
using Shared;
using static WelsaRen.Streams;
using Thoth.Json.Net;

namespace WelsaRen
{
	public static partial class CoreClient
	{
		internal sealed partial class RunLoopStep<Model, Msg> : FSharpFunc<Unit, FSharpAsync<Unit>>
		{
			[DebuggerNonUserCode]
			internal RunLoopStep(FSharpFunc<Msg, FSharpFunc<Model, Tuple<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>>>> update, FSharpEvent<Tuple<Model, Model, Msg>> msgEvents, FSharpEvent<Tuple<Model, Exception>> errorEvents, FSharpRef<Model> model, FSharpMailboxProcessor<Msg> inbox)
			{
				this.update = update;
				this.msgEvents = msgEvents;
				this.errorEvents = errorEvents;
				this.model = model;
				this.inbox = inbox;
			}

			public override FSharpAsync<Unit> Invoke(Unit unitVar)
			{
				// Moves the loop onto a dedicated thread before the first step, so a long update
				// or a blocking follow-up command never holds the caller's thread or the mailbox's
				// default thread.
				FSharpAsync<Unit> fSharpAsync = FSharpAsync.SwitchToNewThread();
				FSharpFunc<Unit, FSharpAsync<Unit>> binder = new ReceiveUpdateLoop<Model, Msg>(update, msgEvents, errorEvents, model, inbox);
				return AsyncPrimitives.MakeAsync<Unit>(new RunLoopBindStep(fSharpAsync, binder));
			}
		}

		[Serializable]
		internal sealed class StartLoop<Model, Msg> : FSharpFunc<FSharpMailboxProcessor<Msg>, FSharpAsync<Unit>>
		{
			public FSharpFunc<Msg, FSharpFunc<Model, Tuple<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>>>> update;

			public FSharpEvent<Tuple<Model, Model, Msg>> msgEvents;

			public FSharpEvent<Tuple<Model, Exception>> errorEvents;

			public FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>> cmd;

			public FSharpRef<Model> model;

			[DebuggerNonUserCode]
			internal StartLoop(FSharpFunc<Msg, FSharpFunc<Model, Tuple<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>>>> update, FSharpEvent<Tuple<Model, Model, Msg>> msgEvents, FSharpEvent<Tuple<Model, Exception>> errorEvents, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>> cmd, FSharpRef<Model> model)
			{
				this.update = update;
				this.msgEvents = msgEvents;
				this.errorEvents = errorEvents;
				this.cmd = cmd;
				this.model = model;
			}

			/// <summary>
			/// Runs the startup commands before the loop starts, each given the inbox as its
			/// dispatcher. Messages they post are queued in the mailbox and handled only once the
			/// loop step reads them.
			/// </summary>
			public override FSharpAsync<Unit> Invoke(FSharpMailboxProcessor<Msg> inbox)
			{
				FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>> fSharpList = cmd;
				// Walks the F# list by its tail: a node whose tail is null is the empty list, so
				// an empty command list runs nothing.
				for (FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>> tailOrNull = fSharpList.TailOrNull; tailOrNull != null; tailOrNull = fSharpList.TailOrNull)
				{
					FSharpFunc<FSharpFunc<Msg, Unit>, Unit> headOrDefault = fSharpList.HeadOrDefault;
					dispatchSub<Msg>(inbox, headOrDefault);
					fSharpList = tailOrNull;
				}
				// The step is delayed, so nothing in the loop runs until the mailbox starts this
				// computation.
				return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>(new RunLoopStep<Model, Msg>(update, msgEvents, errorEvents, model, inbox));
			}
		}

		[Serializable]
		internal sealed class CoreClientInstance<Model, Msg> : CoreTypes.ICoreClient<Model, Msg>
		{
			public FSharpFunc<Model, Unit> dispose;

			public FSharpEvent<Tuple<Model, Model, Msg>> msgEvents;

			public FSharpEvent<Tuple<Model, Exception>> errorEvents;

			public FSharpRef<Model> model;

			public FSharpMailboxProcessor<Msg> inbox;

			[DebuggerNonUserCode]
			internal CoreClientInstance(FSharpFunc<Model, Unit> dispose, FSharpEvent<Tuple<Model, Model, Msg>> msgEvents, FSharpEvent<Tuple<Model, Exception>> errorEvents, FSharpRef<Model> model, FSharpMailboxProcessor<Msg> inbox)
			{
				this.dispose = dispose;
				this.msgEvents = msgEvents;
				this.errorEvents = errorEvents;
				this.model = model;
				this.inbox = inbox;
			}

			Model CoreTypes.ICoreClient<Model, Msg>.Model
			{
				get
				{
					return model.contents;
				}
			}

			IEvent<FSharpHandler<Tuple<Model, Model, Msg>>, Tuple<Model, Model, Msg>> CoreTypes.ICoreClient<Model, Msg>.Events
			{
				get
				{
					return msgEvents.Publish;
				}
			}

			IEvent<FSharpHandler<Tuple<Model, Exception>>, Tuple<Model, Exception>> CoreTypes.ICoreClient<Model, Msg>.Error
			{
				get
				{
					return errorEvents.Publish;
				}
			}

			/// <summary>
			/// Posting only queues the message. The model changes later on the loop thread, so
			/// Model may still show the old state right after Dispatch returns.
			/// </summary>
			void CoreTypes.ICoreClient<Model, Msg>.Dispatch(Msg msg)
			{
				inbox.Post(msg);
			}

			/// <summary>
			/// The dispose callback gets the current model before the inbox is disposed, so it can
			/// still see the last state. Messages still waiting in the inbox are not processed
			/// after this.
			/// </summary>
			void IDisposable.Dispose()
			{
				dispose.Invoke(model.contents);
				((IDisposable)inbox).Dispose();
			}
		}

#if OTHER_VERSION // the other build's client proxy's stream, left out with the proxy (see CoreClient.cs getLength)
		/// <summary>
		/// Stream whose operations are carried out over inter-process calls through the handler.
		/// Each operation is wrapped in Delay, so no call is made until the returned async is run,
		/// and running it again makes the call again.
		/// </summary>
		[Serializable]
		public class IPCStream : IStream
		{
			internal IPCHandler handler;

			public override FSharpAsync<Unit> FlushAsync()
			{
				return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>((FSharpFunc<Unit, FSharpAsync<Unit>>)new en(this));
			}

			public override FSharpAsync<Unit> SetLengthAsync(long v)
			{
				return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>((FSharpFunc<Unit, FSharpAsync<Unit>>)new eo(this, v));
			}

			public override FSharpAsync<int> ReadAsync(Memory<byte> buffer)
			{
				return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<int>((FSharpFunc<Unit, FSharpAsync<int>>)new eq(this, buffer));
			}

			public override FSharpAsync<Unit> WriteAsync(ReadOnlyMemory<byte> buffer)
			{
				return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>((FSharpFunc<Unit, FSharpAsync<Unit>>)new er(this, buffer));
			}
		}
#endif

		[Serializable]
		internal sealed class ReturnInt : FSharpFunc<AsyncActivation<int>, AsyncReturn>
		{
			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			public int value;

			[DebuggerNonUserCode]
			internal ReturnInt(int value)
			{
				this.value = value;
			}

			public override AsyncReturn Invoke(AsyncActivation<int> ctxt)
			{
				return AsyncActivation<int>.Success(ctxt, value);
			}
		}

		/// <summary>
		/// Turns a raw inter-process reply into R. A string is taken as JSON and decoded with the
		/// shared extra coders. Any other value is cast directly, so a reply of the wrong type
		/// throws InvalidCastException here and is not passed to the error callback.
		/// </summary>
		[Serializable]
		internal sealed class DecodeCallback<R> : FSharpFunc<object, Unit>
		{
			public FSharpFunc<R, Unit> s;

			public FSharpFunc<Exception, Unit> e;

			[DebuggerNonUserCode]
			internal DecodeCallback(FSharpFunc<R, Unit> s, FSharpFunc<Exception, Unit> e)
			{
				this.s = s;
				this.e = e;
			}

			public override Unit Invoke(object a)
			{
				if (a is string)
				{
					string dataString = (string)a;
					FSharpResult<R, string> fSharpResult = Decode.fromString<R>(Decode.Auto.generateDecoder<R>(null, FSharpOption<ExtraCoders>.Some(Config.extra)), dataString);
					// A decode failure reaches the caller only as a generic "Error parsing"
					// exception. The decoder's own message is dropped.
					if (fSharpResult.IsError)
					{
						return e.Invoke(new Exception("Error parsing"));
					}
					return s.Invoke(fSharpResult.ResultValue);
				}
				return s.Invoke((R)a);
			}
		}

		/// <summary>
		/// Holds what one remote call needs. The Guid keys the success and error callbacks in the
		/// shared dictionary, so each call must use a fresh id or it will collide with a pending
		/// one.
		/// </summary>
		[Serializable]
		internal sealed class CallSharedBody<A, R> : FSharpFunc<Tuple<FSharpFunc<R, Unit>, FSharpFunc<Exception, Unit>, FSharpFunc<OperationCanceledException, Unit>>, Unit>
		{
			public IPCHandler handler;

			public Dictionary<Guid, Tuple<FSharpFunc<object, Unit>, FSharpFunc<Exception, Unit>>> callbackDictionary;

			public Guid callBackId;

			public string propertyName;

			public string funcName;

			public A arg;

			[DebuggerNonUserCode]
			internal CallSharedBody(IPCHandler handler, Dictionary<Guid, Tuple<FSharpFunc<object, Unit>, FSharpFunc<Exception, Unit>>> callbackDictionary, Guid callBackId, string propertyName, string funcName, A arg)
			{
				this.handler = handler;
				this.callbackDictionary = callbackDictionary;
				this.callBackId = callBackId;
				this.propertyName = propertyName;
				this.funcName = funcName;
				this.arg = arg;
			}

			/// <summary>
			/// Registers the callbacks under the call's id, then sends the call (its argument as
			/// JSON) without waiting; the answer reaches the callbacks when it is received.
			/// </summary>
			public override Unit Invoke(Tuple<FSharpFunc<R, Unit>, FSharpFunc<Exception, Unit>, FSharpFunc<OperationCanceledException, Unit>> tupledArg)
			{
				registerCallback<R>(callbackDictionary, callBackId, tupledArg.Item1, tupledArg.Item2, null);
				string args = Encode.Auto.toString<A>(4, arg, null, FSharpOption<ExtraCoders>.Some(Config.extra), null);
				CoreTypes.IPCTypes.IPCClientMessage call = CoreTypes.IPCTypes.IPCClientMessage.NewCallFunc(propertyName, funcName, args, callBackId);
				byte[] data = System.Text.Encoding.Default.GetBytes(Encode.Auto.toString<CoreTypes.IPCTypes.IPCClientMessage>(4, call, null, FSharpOption<ExtraCoders>.Some(Config.extra), null));
				FSharpAsync.Start(FSharpAsync.Ignore<bool>(handler.Send(data)), null);
				return null;
			}
		}

		[Serializable]
		internal sealed class EmptyAsyncBody : FSharpFunc<Unit, FSharpAsync<Unit>>
		{
			internal static readonly EmptyAsyncBody Instance = new EmptyAsyncBody();

			[DebuggerNonUserCode]
			internal EmptyAsyncBody()
			{
			}

			public override FSharpAsync<Unit> Invoke(Unit unitVar)
			{
				return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
			}
		}

		/// <summary>
		/// Change handler that ignores every change notification and finishes at once.
		/// </summary>
		[Serializable]
		internal sealed class IgnoreVfsChange : FSharpFunc<VFS, string, bool, FSharpAsync<Unit>>
		{
			internal static readonly IgnoreVfsChange Instance = new IgnoreVfsChange();

			[DebuggerNonUserCode]
			internal IgnoreVfsChange()
			{
			}

			public override FSharpAsync<Unit> Invoke(VFS _arg11, string _arg10, bool _arg9)
			{
				return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>(EmptyAsyncBody.Instance);
			}
		}

		[Serializable]
		internal sealed class ReturnBool : FSharpFunc<AsyncActivation<bool>, AsyncReturn>
		{
			public bool fExists;

			[DebuggerNonUserCode]
			internal ReturnBool(bool fExists)
			{
				this.fExists = fExists;
			}

			public override AsyncReturn Invoke(AsyncActivation<bool> ctxt)
			{
				return AsyncActivation<bool>.Success(ctxt, fExists);
			}
		}

		/// <summary>
		/// Runs after the local existence check. A local hit is returned as is, and the host
		/// process is asked only when the local file system reports the file missing.
		/// </summary>
		[Serializable]
		internal sealed class FileExistsFallback : FSharpFunc<bool, FSharpAsync<bool>>
		{
			public IPCHandler handler;

			public Dictionary<Guid, Tuple<FSharpFunc<object, Unit>, FSharpFunc<Exception, Unit>>> callbackDictionary;

			public string path;

			[DebuggerNonUserCode]
			internal FileExistsFallback(IPCHandler handler, Dictionary<Guid, Tuple<FSharpFunc<object, Unit>, FSharpFunc<Exception, Unit>>> callbackDictionary, string path)
			{
				this.handler = handler;
				this.callbackDictionary = callbackDictionary;
				this.path = path;
			}

			public override FSharpAsync<bool> Invoke(bool fExists)
			{
				if (!fExists)
				{
					// Each fallback call uses a new Guid, so concurrent lookups never share a
					// callback slot.
					return callShared<string, bool>(handler, callbackDictionary, Guid.NewGuid(), "VFS", "FileExists", path);
				}
				return AsyncPrimitives.MakeAsync<bool>(new ReturnBool(fExists));
			}
		}

		[Serializable]
		internal sealed class BindFileExists : FSharpFunc<AsyncActivation<bool>, AsyncReturn>
		{
			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			public FSharpAsync<bool> computation;

			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			public FSharpFunc<bool, FSharpAsync<bool>> binder;

			[DebuggerNonUserCode]
			internal BindFileExists(FSharpAsync<bool> computation, FSharpFunc<bool, FSharpAsync<bool>> binder)
			{
				this.computation = computation;
				this.binder = binder;
			}

			public override AsyncReturn Invoke(AsyncActivation<bool> ctxt)
			{
				return AsyncPrimitives.Bind<bool, bool>(ctxt, computation, binder);
			}
		}

		[Serializable]
		internal sealed class FileExistsBody : FSharpFunc<Unit, FSharpAsync<bool>>
		{
			public IPCHandler handler;

			public Dictionary<Guid, Tuple<FSharpFunc<object, Unit>, FSharpFunc<Exception, Unit>>> callbackDictionary;

			public IMountableFileSystem localVFS;

			public string path;

			[DebuggerNonUserCode]
			internal FileExistsBody(IPCHandler handler, Dictionary<Guid, Tuple<FSharpFunc<object, Unit>, FSharpFunc<Exception, Unit>>> callbackDictionary, IMountableFileSystem localVFS, string path)
			{
				this.handler = handler;
				this.callbackDictionary = callbackDictionary;
				this.localVFS = localVFS;
				this.path = path;
			}

			/// <summary>
			/// The local check always runs first. A path missing both locally and on the host
			/// yields whatever the host's FileExists returns.
			/// </summary>
			public override FSharpAsync<bool> Invoke(Unit unitVar)
			{
				FSharpAsync<bool> fSharpAsync = localVFS.FileExists(path);
				FSharpFunc<bool, FSharpAsync<bool>> binder = new FileExistsFallback(handler, callbackDictionary, path);
				return AsyncPrimitives.MakeAsync<bool>(new BindFileExists(fSharpAsync, binder));
			}
		}

		[Serializable]
		internal sealed class MetadataFallback : FSharpFunc<bool, FSharpAsync<FileMetaData>>
		{
			public IPCHandler handler;

			public Dictionary<Guid, Tuple<FSharpFunc<object, Unit>, FSharpFunc<Exception, Unit>>> callbackDictionary;

			public IMountableFileSystem localVFS;

			public string path;

			[DebuggerNonUserCode]
			internal MetadataFallback(IPCHandler handler, Dictionary<Guid, Tuple<FSharpFunc<object, Unit>, FSharpFunc<Exception, Unit>>> callbackDictionary, IMountableFileSystem localVFS, string path)
			{
				this.handler = handler;
				this.callbackDictionary = callbackDictionary;
				this.localVFS = localVFS;
				this.path = path;
			}

			/// <summary>
			/// Details come from the host only when the file is missing locally. Otherwise they are
			/// read from the local file system, so a file present in both places always reports the
			/// local details.
			/// </summary>
			public override FSharpAsync<FileMetaData> Invoke(bool fExists)
			{
				if (!fExists)
				{
					return callShared<string, FileMetaData>(handler, callbackDictionary, Guid.NewGuid(), "VFS", "GetFileMetadata", path);
				}
				return localVFS.GetFileMetadata(path);
			}
		}

		[Serializable]
		internal sealed class BindMetadata : FSharpFunc<AsyncActivation<FileMetaData>, AsyncReturn>
		{
			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			public FSharpAsync<bool> computation;

			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			public FSharpFunc<bool, FSharpAsync<FileMetaData>> binder;

			[DebuggerNonUserCode]
			internal BindMetadata(FSharpAsync<bool> computation, FSharpFunc<bool, FSharpAsync<FileMetaData>> binder)
			{
				this.computation = computation;
				this.binder = binder;
			}

			public override AsyncReturn Invoke(AsyncActivation<FileMetaData> ctxt)
			{
				return AsyncPrimitives.Bind<FileMetaData, bool>(ctxt, computation, binder);
			}
		}

		[Serializable]
		internal sealed class MetadataBody : FSharpFunc<Unit, FSharpAsync<FileMetaData>>
		{
			public IPCHandler handler;

			public Dictionary<Guid, Tuple<FSharpFunc<object, Unit>, FSharpFunc<Exception, Unit>>> callbackDictionary;

			public IMountableFileSystem localVFS;

			public string path;

			[DebuggerNonUserCode]
			internal MetadataBody(IPCHandler handler, Dictionary<Guid, Tuple<FSharpFunc<object, Unit>, FSharpFunc<Exception, Unit>>> callbackDictionary, IMountableFileSystem localVFS, string path)
			{
				this.handler = handler;
				this.callbackDictionary = callbackDictionary;
				this.localVFS = localVFS;
				this.path = path;
			}

			/// <summary>
			/// Uses the same local-then-host order as the existence check. It checks existence
			/// first so that a missing local file is never read through localVFS.
			/// </summary>
			public override FSharpAsync<FileMetaData> Invoke(Unit unitVar)
			{
				FSharpAsync<bool> fSharpAsync = localVFS.FileExists(path);
				FSharpFunc<bool, FSharpAsync<FileMetaData>> binder = new MetadataFallback(handler, callbackDictionary, localVFS, path);
				return AsyncPrimitives.MakeAsync<FileMetaData>(new BindMetadata(fSharpAsync, binder));
			}
		}

		[Serializable]
		internal sealed class ReturnUnit : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
		{
			internal static readonly ReturnUnit Instance = new ReturnUnit();

			[DebuggerNonUserCode]
			internal ReturnUnit()
			{
			}

			public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt)
			{
				// Unit is represented by null in F#, so this is a completed Unit result, not a
				// missing value.
				return AsyncActivation<Unit>.Success(ctxt, null);
			}
		}

		[Serializable]
		internal sealed class UnitAsyncBody : FSharpFunc<Unit, FSharpAsync<Unit>>
		{
			internal static readonly UnitAsyncBody Instance = new UnitAsyncBody();

			[DebuggerNonUserCode]
			internal UnitAsyncBody()
			{
			}

			public override FSharpAsync<Unit> Invoke(Unit _arg8)
			{
				return AsyncPrimitives.MakeAsync<Unit>(ReturnUnit.Instance);
			}
		}

#if OTHER_VERSION // the rest of BindUnit is CoreClient.OtherBuild.ProxyCopyMove's fg, out of the build with the other build's client proxy's file system
		[Serializable]
		internal sealed partial class BindUnit : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
		{
			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			public FSharpAsync<Unit> computation;

			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			public FSharpFunc<Unit, FSharpAsync<Unit>> binder;
		}
#endif
	}
}
