/*
 * Builds the F# async steps a NetworkStream uses while receiving file data, as closure objects
 * chained with AsyncPrimitives.Bind and MakeAsync. A flush sends the count of bytes written so far
 * as an 8-byte length, waits for the matching response on onMessageEvent, and then continues with
 * DownloadAsyncNext. A set-length step asks the peer's path operations to resize the transfer's
 * path and records the new size only when that succeeds. A read subscribes a handler to
 * onBinMessageEvent, sends a JSON read request if sendRequests is set, and gives the handler
 * counters that are shared across calls. The closures that touch the stream hold it in @this, so
 * writtenSoFar, size and the event subscriptions all live on that stream.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Thoth.Json.Net;

namespace WelsaRen
{
	public static partial class CoreTypes
	{
		[Serializable]
		internal sealed partial class ReceiveFileDataAfterFlush : FSharpFunc<Unit, FSharpAsync<Unit>>
		{
			/// <summary>
			/// Stream whose next download step runs once the flush response has arrived; it is
			/// passed on to DownloadAsyncNext.
			/// </summary>
			public NetworkStream @this;
			/// <summary>
			/// Child handle from StartChild in ReceiveFileDataFlush, whose wait is already running,
			/// so awaiting it here does not start a second wait.
			/// </summary>
			public FSharpAsync<Unit> waitForFlushResponse;
			public override FSharpAsync<Unit> Invoke(Unit _arg2)
			{
				// Only completion matters, because the wait's unit result is discarded before the
				// download continues.
				FSharpAsync<Unit> result = FSharpAsync.Ignore<Unit>(this.waitForFlushResponse);
				FSharpFunc<Unit, FSharpAsync<Unit>> binder = new DownloadAsyncNext(this.@this);
				// Bind keeps the order: first the flush response, then DownloadAsyncNext for the
				// same stream.
				FSharpFunc<AsyncActivation<Unit>, AsyncReturn> invoker = new ReceiveFileDataBindDownload(result, binder);
				return AsyncPrimitives.MakeAsync<Unit>(invoker);
			}
		}

		/// <summary>
		/// Async body that runs the send of the length buffer and then calls the after-flush binder
		/// with its unit result; if the send throws, the binder is not reached.
		/// </summary>
		[Serializable]
		internal sealed class ReceiveFileDataBindSend : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
		{
			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			public FSharpAsync<Unit> computation;
			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			public FSharpFunc<Unit, FSharpAsync<Unit>> binder;
			[DebuggerNonUserCode]
			internal ReceiveFileDataBindSend(FSharpAsync<Unit> computation, FSharpFunc<Unit, FSharpAsync<Unit>> binder)
			{
				this.computation = computation;
				this.binder = binder;
			}
			public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt)
			{
				return AsyncPrimitives.Bind<Unit, Unit>(ctxt, this.computation, this.binder);
			}
		}

		[Serializable]
		internal sealed partial class ReceiveFileDataSendLength : FSharpFunc<FSharpAsync<Unit>, FSharpAsync<Unit>>
		{
			public NetworkStream @this;
			/// <summary>
			/// The eight-byte little-endian count of written bytes, built by ReceiveFileDataFlush.
			/// </summary>
			public byte[] tBuf;
			public override FSharpAsync<Unit> Invoke(FSharpAsync<Unit> waitForFlushResponse)
			{
				// Sends the 8-byte length buffer built in ReceiveFileDataFlush once the wait listens; the follow-up step
				// receives the already started wait for the flush response.
				FSharpAsync<Unit> computation = this.listening.Then(this.@this.send, new ReadOnlyMemory<byte>(tBuf));
				// The binder gets the running wait, so once the send is done it only has to await
				// the response.
				FSharpFunc<Unit, FSharpAsync<Unit>> binder = new ReceiveFileDataAfterFlush(this.@this, waitForFlushResponse);
				FSharpFunc<AsyncActivation<Unit>, AsyncReturn> invoker = new ReceiveFileDataBindSend(computation, binder);
				return AsyncPrimitives.MakeAsync<Unit>(invoker);
			}
		}

		/// <summary>
		/// Async body that starts the response wait as a child and passes the child's handle to
		/// ReceiveFileDataSendLength.
		/// </summary>
		[Serializable]
		internal sealed class ReceiveFileDataBindWait : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
		{
			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			public FSharpAsync<FSharpAsync<Unit>> computation;
			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			public FSharpFunc<FSharpAsync<Unit>, FSharpAsync<Unit>> binder;
			[DebuggerNonUserCode]
			internal ReceiveFileDataBindWait(FSharpAsync<FSharpAsync<Unit>> computation, FSharpFunc<FSharpAsync<Unit>, FSharpAsync<Unit>> binder)
			{
				this.computation = computation;
				this.binder = binder;
			}

			public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt)
			{
				return AsyncPrimitives.Bind<Unit, FSharpAsync<Unit>>(ctxt, this.computation, this.binder);
			}
		}

		[Serializable]
		internal sealed partial class ReceiveFileDataFlush : FSharpFunc<Unit, FSharpAsync<Unit>>
		{
			public NetworkStream @this;
			public override FSharpAsync<Unit> Invoke(Unit unitVar)
			{
				// With nothing written, the flush completes at once: no length is sent and no
				// response is awaited.
				if (this.@this.writtenSoFar > 0L)
				{
					// The count is stored least significant byte first; for writtenSoFar 300
					// (0x12C) the bytes are 44, 1, then six zeros.
					byte[] array = ArrayModule.ZeroCreate<byte>(8);
					array[0] = (byte)(this.@this.writtenSoFar & 255L);
					array[1] = (byte)(this.@this.writtenSoFar >> 8 & 255L);
					array[2] = (byte)(this.@this.writtenSoFar >> 16 & 255L);
					array[3] = (byte)(this.@this.writtenSoFar >> 24 & 255L);
					array[4] = (byte)(this.@this.writtenSoFar >> 32 & 255L);
					array[5] = (byte)(this.@this.writtenSoFar >> 40 & 255L);
					array[6] = (byte)(this.@this.writtenSoFar >> 48 & 255L);
					array[7] = (byte)(this.@this.writtenSoFar >> 56 & 255L);
					ReceiveFileDataIsFlushResponse listening = new ReceiveFileDataIsFlushResponse();
					// listening decides which OpRequest on onMessageEvent counts as the flush
					// response, and ReceiveFileDataIgnoreResponse maps the match to unit.
					FSharpAsync<Unit> waitForResponse = Event.waitWithTimeout<OpRequest, Unit>(ReceiveFileDataIgnoreResponse.Instance, -1, this.@this.onMessageEvent.Publish, listening);
					// The wait is started as a child, and the length is sent only once it listens
					// (listening, its afterAdd), so a flush response that arrives quickly is not missed.
					FSharpAsync<FSharpAsync<Unit>> computation = FSharpAsync.StartChild<Unit>(waitForResponse, null);
					// The length buffer and listening go to the send step together, so the send
					// can wait for the subscription to exist.
					FSharpFunc<FSharpAsync<Unit>, FSharpAsync<Unit>> invoker = new ReceiveFileDataSendLength(this.@this, array, listening);
					FSharpFunc<AsyncActivation<Unit>, AsyncReturn> invoker2 = new ReceiveFileDataBindWait(computation, invoker);
					return AsyncPrimitives.MakeAsync<Unit>(invoker2);
				}
				// Zero is an async that completes with unit and does nothing.
				return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
			}
		}

		[Serializable]
		internal sealed partial class ReceiveFileDataSetSize : FSharpFunc<bool, FSharpAsync<Unit>>
		{
			/// <summary>
			/// Stream whose size field is updated.
			/// </summary>
			public NetworkStream @this;
			/// <summary>
			/// Length to record; it is stored in size only after the path operation reports
			/// success.
			/// </summary>
			public long v;
			public override FSharpAsync<Unit> Invoke(bool setLength)
			{
				// A false result leaves size unchanged, so size does not record a length that the
				// path operation refused.
				if (setLength)
				{
					this.@this.size = this.v;
					return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
				}
				return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
			}
		}

		/// <summary>
		/// Async body that runs the SetLength path operation and hands its bool result to
		/// ReceiveFileDataSetSize.
		/// </summary>
		[Serializable]
		internal sealed class ReceiveFileDataBindSetLength : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
		{
			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			public FSharpAsync<bool> computation;
			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			public FSharpFunc<bool, FSharpAsync<Unit>> binder;
			[DebuggerNonUserCode]
			internal ReceiveFileDataBindSetLength(FSharpAsync<bool> computation, FSharpFunc<bool, FSharpAsync<Unit>> binder)
			{
				this.computation = computation;
				this.binder = binder;
			}
			public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt)
			{
				return AsyncPrimitives.Bind<Unit, bool>(ctxt, this.computation, this.binder);
			}
		}

		[Serializable]
		internal sealed partial class ReceiveFileDataSetLength : FSharpFunc<Unit, FSharpAsync<Unit>>
		{
			public NetworkStream @this;
			public long v;
			public override FSharpAsync<Unit> Invoke(Unit unitVar)
			{
				// Asks the peer's path operations to set the transfer path's length to v; the bool
				// result tells whether that worked.
				FSharpAsync<bool> computation =
					this.@this.peer.dcc.PathOperations.Invoke(PeerPathOperations.NewSetLength(this.@this.transferRequest.path, this.v));
				FSharpFunc<bool, FSharpAsync<Unit>> binder = new ReceiveFileDataSetSize(this.@this, v);
				FSharpFunc<AsyncActivation<Unit>, AsyncReturn> invoker = new ReceiveFileDataBindSetLength(computation, binder);
				return AsyncPrimitives.MakeAsync<Unit>(invoker);
			}
		}

		/// <summary>
		/// Innermost layer of a wrapper around a curried three-int function; it forwards the last
		/// argument to the function it holds.
		/// </summary>
		[Serializable]
		internal sealed class ReceiveFileDataCurried3 : FSharpFunc<int, Unit>
		{
			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			public FSharpFunc<int, Unit> clo3;
			[DebuggerNonUserCode]
			internal ReceiveFileDataCurried3(FSharpFunc<int, Unit> clo3)
			{
				this.clo3 = clo3;
			}
			public override Unit Invoke(int arg30)
			{
				return this.clo3.Invoke(arg30);
			}
		}

		/// <summary>
		/// Middle layer: it applies the second argument and wraps the resulting function in
		/// ReceiveFileDataCurried3.
		/// </summary>
		[Serializable]
		internal sealed class ReceiveFileDataCurried2 : FSharpFunc<int, FSharpFunc<int, Unit>>
		{
			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			public FSharpFunc<int, FSharpFunc<int, Unit>> clo2;
			[DebuggerNonUserCode]
			internal ReceiveFileDataCurried2(FSharpFunc<int, FSharpFunc<int, Unit>> clo2)
			{
				this.clo2 = clo2;
			}
			public override FSharpFunc<int, Unit> Invoke(int arg20)
			{
				FSharpFunc<int, Unit> clo3 = this.clo2.Invoke(arg20);
				return new ReceiveFileDataCurried3(clo3);
			}
		}

		/// <summary>
		/// Outer layer: it applies the first argument and wraps the result in
		/// ReceiveFileDataCurried2, so all three applications go through wrappers.
		/// </summary>
		[Serializable]
		internal sealed class ReceiveFileDataCurried1 : FSharpFunc<int, FSharpFunc<int, FSharpFunc<int, Unit>>>
		{
			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			public FSharpFunc<int, FSharpFunc<int, FSharpFunc<int, Unit>>> clo1;
			[DebuggerNonUserCode]
			internal ReceiveFileDataCurried1(FSharpFunc<int, FSharpFunc<int, FSharpFunc<int, Unit>>> clo1)
			{
				this.clo1 = clo1;
			}
			public override FSharpFunc<int, FSharpFunc<int, Unit>> Invoke(int arg10)
			{
				FSharpFunc<int, FSharpFunc<int, Unit>> clo2 = this.clo1.Invoke(arg10);
				return new ReceiveFileDataCurried2(clo2);
			}
		}

		[Serializable]
		internal sealed partial class ReadResponseHandler<T> : OptimizedClosures.FSharpFunc<T, Tuple<FSharpFunc<Unit, Unit>, ReadOnlyMemory<byte>>, Unit>
		{
			/// <summary>
			/// State for one read: the target buffer, the requested position and count, the success
			/// callback, the counters shared by every handler of the same read, and the action that
			/// unsubscribes it.
			/// </summary>
			public Memory<byte> buffer;
			public long lockedPosition;
			public int count;
			public FSharpFunc<Unit, Unit> success;
			public FSharpRef<int> totalDownloaded;
			public FSharpRef<int> successCalled;
			public FSharpFunc<Unit, Unit> removeHandler;
			[DebuggerNonUserCode]
			internal ReadResponseHandler(Memory<byte> buffer, long lockedPosition, int count, FSharpFunc<Unit, Unit> success, FSharpRef<int> totalDownloaded, FSharpRef<int> successCalled, FSharpFunc<Unit, Unit> removeHandler)
			{
				this.buffer = buffer;
				this.lockedPosition = lockedPosition;
				this.count = count;
				this.success = success;
				this.totalDownloaded = totalDownloaded;
				this.successCalled = successCalled;
				this.removeHandler = removeHandler;
			}
		}

		[Serializable]
		internal sealed partial class ReceiveFileDataRemoveHandler : FSharpFunc<Unit, Unit>
		{
			/// <summary>
			/// Stream whose onBinMessageEvent the handler is removed from.
			/// </summary>
			public NetworkStream @this;

			/// <summary>
			/// Lazy, so this closure can refer to the handler before the handler exists; Value
			/// gives the cached instance that was added, which is what RemoveHandler has to match.
			/// </summary>
			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			public Lazy<FSharpHandler<Tuple<FSharpFunc<Unit, Unit>, ReadOnlyMemory<byte>>>> handler;

			public override Unit Invoke(Unit unitVar0)
			{
				((IDelegateEvent<FSharpHandler<Tuple<FSharpFunc<Unit, Unit>, ReadOnlyMemory<byte>>>>)this.@this.onBinMessageEvent.Publish).RemoveHandler(handler.Value);
				// null is the unit value.
				return null;
			}
		}

		[Serializable]
		internal sealed partial class ReceiveFileDataReadHandler
		{
			/// <summary>
			/// Fields copied from ReceiveFileDataCreateHandler; the two FSharpRef counters are the
			/// same objects for every message of one read.
			/// </summary>
			public NetworkStream @this;

			public Memory<byte> buffer;
			public long lockedPosition;
			public int count;
			public FSharpFunc<Unit, Unit> success;
			public FSharpRef<int> totalDownloaded;
			public FSharpRef<int> successCalled;

			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			public Lazy<FSharpHandler<Tuple<FSharpFunc<Unit, Unit>, ReadOnlyMemory<byte>>>> handler;

			/// <summary>
			/// Runs for each binary message and builds the response closure from
			/// ReceiveReadResponse with the same shared counters, so progress adds up across
			/// messages; the remove action it gets can unsubscribe this very handler.
			/// </summary>
			internal void Invoke(object delegateArg0, Tuple<FSharpFunc<Unit, Unit>, ReadOnlyMemory<byte>> delegateArg1)
			{
				FSharpFunc<object, Tuple<FSharpFunc<Unit, Unit>, ReadOnlyMemory<byte>>>.InvokeFast<Unit>(CoreTypes.ReceiveReadResponse<object>(buffer, lockedPosition, count, success, totalDownloaded, successCalled, new ReceiveFileDataRemoveHandler(this.@this, handler)), delegateArg0, delegateArg1);
			}
		}

		[Serializable]
		internal sealed partial class ReceiveFileDataCreateHandler : FSharpFunc<Unit, FSharpHandler<Tuple<FSharpFunc<Unit, Unit>, ReadOnlyMemory<byte>>>>
		{
			public NetworkStream @this;

			public Memory<byte> buffer;
			public long lockedPosition;
			public int count;
			public FSharpFunc<Unit, Unit> success;
			public FSharpRef<int> totalDownloaded;
			public FSharpRef<int> successCalled;

			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			public Lazy<FSharpHandler<Tuple<FSharpFunc<Unit, Unit>, ReadOnlyMemory<byte>>>> handler;

			/// <summary>
			/// Called once by the Lazy; the delegate it returns captures that same Lazy, which ties
			/// the handler to its own removal.
			/// </summary>
			public override FSharpHandler<Tuple<FSharpFunc<Unit, Unit>, ReadOnlyMemory<byte>>> Invoke(Unit unitVar)
			{
				return new FSharpHandler<Tuple<FSharpFunc<Unit, Unit>, ReadOnlyMemory<byte>>>(new ReceiveFileDataReadHandler(this.@this, buffer, lockedPosition, count,
					success, totalDownloaded, successCalled, handler).Invoke);
			}
		}

		[Serializable]
		internal sealed partial class ReceiveFileDataRead : FSharpFunc<Tuple<FSharpFunc<Unit, Unit>, FSharpFunc<Exception, Unit>, FSharpFunc<OperationCanceledException, Unit>>, Unit>
		{
			public NetworkStream @this;

			public Memory<byte> buffer;
			public long lockedPosition;
			public int count;

			public override Unit Invoke(Tuple<FSharpFunc<Unit, Unit>, FSharpFunc<Exception, Unit>, FSharpFunc<OperationCanceledException, Unit>> tupledArg)
			{
				// Continuations for success, error and cancellation; success goes to the handler,
				// and the other two serve only the request send.
				FSharpFunc<Unit, Unit> item = tupledArg.Item1;
				FSharpFunc<Exception, Unit> item2 = tupledArg.Item2;
				FSharpFunc<OperationCanceledException, Unit> item3 = tupledArg.Item3;

				// Both counters start at zero and are passed by reference, so every handler call
				// sees the same values.
				FSharpRef<int> totalDownloaded = new FSharpRef<int>(0);
				FSharpRef<int> successCalled = new FSharpRef<int>(0);

				// Starts empty because the closure that creates the handler needs the Lazy that
				// holds it.
				Lazy<FSharpHandler<Tuple<FSharpFunc<Unit, Unit>, ReadOnlyMemory<byte>>>> handler = default;

				ReceiveFileDataCreateHandler clo6 =
					new ReceiveFileDataCreateHandler(this.@this, buffer, lockedPosition, count, item, totalDownloaded, successCalled, handler);

				handler =
					LazyExtensions.Create(clo6);

				// Puts the real Lazy into the closure; without this it keeps the empty default,
				// and removal would read Value from nothing.
				clo6.handler = handler;

				// Forcing Value creates the handler now, so the instance subscribed is the one
				// that is later removed.
				FSharpHandler<Tuple<FSharpFunc<Unit, Unit>, ReadOnlyMemory<byte>>> item4 = handler.Value;
				this.@this.onBinMessageEvent.Publish.AddHandler(item4);

				// When sendRequests is false, only the subscription is made and no request goes
				// out.
				if (this.@this.sendRequests)
				{
					// The read request is JSON for the locked position and count, prefixed with
					// "!"; it is started without being awaited, and a send failure unsubscribes the
					// handler and reaches the callbacks passed in.
					FSharpAsync<Unit> computation = this.@this.dc.SendMsg(string.Concat("!", Encode.Auto.toString<OpRequest>(4, new OpRequest(PathOp.Read, lockedPosition, count), null, FSharpOption<ExtraCoders>.Some(Config.extra), null)));
					// A remove action of its own, so a failed or cancelled send unsubscribes the
					// handler before the callback runs.
					FSharpFunc<Unit, Unit> removeHandler = new ReceiveFileDataRemoveHandler(this.@this, handler);
					FSharpAsync.StartWithContinuations(computation,
						FSharpFunc<Unit, Unit>.FromConverter(_ => null),
						FSharpFunc<Exception, Unit>.FromConverter(e => { removeHandler.Invoke(null); return item2.Invoke(e); }),
						FSharpFunc<OperationCanceledException, Unit>.FromConverter(c => { removeHandler.Invoke(null); return item3.Invoke(c); }),
						null);
				}
				// Returns at once; the outcome is reported through the callbacks, not through the
				// return value.
				return null;
			}
		}

		/// <summary>
		/// Shared async body that completes at once with unit.
		/// </summary>
		[Serializable]
		internal sealed class ReceiveFileDataDone : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
		{
			[DebuggerNonUserCode]
			internal ReceiveFileDataDone() { }

			public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt)
			{
				return AsyncActivation<Unit>.Success(ctxt, null);
			}

			internal static readonly ReceiveFileDataDone Instance = new ReceiveFileDataDone();
		}

		/// <summary>
		/// Shared binder that ignores its unit argument and returns the completed async from
		/// ReceiveFileDataDone.
		/// </summary>
		[Serializable]
		internal sealed class ReceiveFileDataReturn : FSharpFunc<Unit, FSharpAsync<Unit>>
		{
			[DebuggerNonUserCode]
			internal ReceiveFileDataReturn() { }

			public override FSharpAsync<Unit> Invoke(Unit _arg6)
			{
				return AsyncPrimitives.MakeAsync<Unit>(ReceiveFileDataDone.Instance);
			}

			internal static readonly ReceiveFileDataReturn Instance = new ReceiveFileDataReturn();
		}
	}
}
