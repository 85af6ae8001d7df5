/*
 * Wraps F# async computations of any type in three ways: the result boxed to object, the result
 * wrapped in a Result with an Exception error, or the result kept as T with exceptions routed to a
 * handler. It also defines the NetworkStatus union. Each wrapper is a chain of F# function
 * objects. A Delay* object, invoked with unit, builds an async whose Bind* step runs the original
 * computation and hands its value to a shared Box/Wrap binder. That binder then makes an async
 * whose Return* step completes the activation with the new value. AsResult and Guarded put that
 * chain inside Delay and TryWith, so a failure goes to CatchToResult or CatchHandler, and both of
 * those always claim the exception.
 */
namespace WelsaRen
{
    using System;
    using System.Collections;
    using System.Diagnostics;
    using System.Net.NetworkInformation;
    using System.Runtime.InteropServices;
    using WelsaRen;
    using Microsoft.AspNetCore.SignalR.Client;
    using Microsoft.FSharp.Collections;
    using Microsoft.FSharp.Control;
    using Microsoft.FSharp.Core;

    #nullable restore
    public static partial class CoreTypes
    {
        /// <summary>
        /// Binder used by DelayBoxed: it takes the finished T and returns an Async&lt;object&gt;
        /// that completes with that value boxed. It holds no state, so the single Instance below
        /// serves every use for a given T.
        /// </summary>
        [global::System.Serializable]
        internal sealed class BoxResult<T> : FSharpFunc<T, FSharpAsync<object>>
        {
            [global::System.Diagnostics.DebuggerNonUserCode]
            internal BoxResult()
            {
            }

            public override FSharpAsync<object> Invoke(T res)
            {
                // Assigning a T to object boxes a value type, so an int 5 becomes a boxed 5. A
                // reference is passed on as the same reference, and a null T stays null.
                object res2 = res;
                // The returned async does nothing until it is run. The ReturnBoxed step then
                // completes the caller's activation with res2.
                return AsyncPrimitives.MakeAsync<object>(new ReturnBoxed(res2));
            }

            internal static readonly BoxResult<T> Instance = new BoxResult<T>();
        }

        /// <summary>
        /// Async step that runs asyncOp in the caller's activation. When asyncOp succeeds, its
        /// value goes to binder and execution continues with the async binder returns. If asyncOp
        /// fails or is cancelled, that outcome travels along the activation and binder is never
        /// called.
        /// </summary>
        [global::System.Serializable]
        internal sealed class BindBoxed<T> : FSharpFunc<AsyncActivation<object>, AsyncReturn>
        {
            [global::System.Diagnostics.DebuggerNonUserCode]
            internal BindBoxed(FSharpAsync<T> asyncOp, FSharpFunc<T, FSharpAsync<object>> binder)
            {
                this.asyncOp = asyncOp;
                this.binder = binder;
            }

            public override AsyncReturn Invoke(AsyncActivation<object> ctxt)
            {
                return AsyncPrimitives.Bind<object, T>(ctxt, asyncOp, binder);
            }

            public FSharpAsync<T> asyncOp;

            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public FSharpFunc<T, FSharpAsync<object>> binder;
        }

        /// <summary>
        /// Turns an Async&lt;T&gt; into an Async&lt;object&gt;. Invoking it with unit only builds
        /// the chain, asyncOp followed by BoxResult. asyncOp runs each time the returned async is
        /// started, not when Invoke is called.
        /// </summary>
        [global::System.Serializable]
        internal sealed class DelayBoxed<T> : FSharpFunc<Unit, FSharpAsync<object>>
        {
            [global::System.Diagnostics.DebuggerNonUserCode]
            internal DelayBoxed(FSharpAsync<T> asyncOp)
            {
                this.asyncOp = asyncOp;
            }

            public override FSharpAsync<object> Invoke(Unit unitVar)
            {
                // The binder is the shared stateless BoxResult instance, so building the chain
                // allocates only the BindBoxed step.
                FSharpFunc<T, FSharpAsync<object>> binder = BoxResult<T>.Instance;
                return AsyncPrimitives.MakeAsync<object>(new BindBoxed<T>(asyncOp, binder));
            }

            public FSharpAsync<T> asyncOp;
        }

        /// <summary>
        /// Final step of the Ok path: it completes the activation with the stored Result. WrapOk
        /// always stores an Ok here.
        /// </summary>
        [global::System.Serializable]
        internal sealed class ReturnOkResult<T> : FSharpFunc<AsyncActivation<FSharpResult<T, Exception>>, AsyncReturn>
        {
            [global::System.Diagnostics.DebuggerNonUserCode]
            internal ReturnOkResult(FSharpResult<T, Exception> value)
            {
                this.value = value;
            }

            public override AsyncReturn Invoke(AsyncActivation<FSharpResult<T, Exception>> ctxt)
            {
                return AsyncActivation<FSharpResult<T, Exception>>.Success(ctxt, value);
            }

            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public FSharpResult<T, Exception> value;
        }

        /// <summary>
        /// Binder for the success path of AsResult: it wraps the value in Ok. It never produces an
        /// Error; every non-Ok outcome comes from the exception handler wired in by TryWithResult.
        /// </summary>
        [global::System.Serializable]
        internal sealed class WrapOk<T> : FSharpFunc<T, FSharpAsync<FSharpResult<T, Exception>>>
        {
            [global::System.Diagnostics.DebuggerNonUserCode]
            internal WrapOk()
            {
            }

            public override FSharpAsync<FSharpResult<T, Exception>> Invoke(T res)
            {
                // For example, T = int and res = 5 gives Ok 5, which the async built on the next
                // line completes with.
                FSharpResult<T, Exception> res2 = FSharpResult<T, Exception>.NewOk(res);
                return AsyncPrimitives.MakeAsync<FSharpResult<T, Exception>>(new ReturnOkResult<T>(res2));
            }

            internal static readonly WrapOk<T> Instance = new WrapOk<T>();
        }

        /// <summary>
        /// Runs asyncOp and passes its T to the binder, here always WrapOk. The result type of the
        /// step is therefore Result&lt;T, Exception&gt;, while asyncOp itself produces a plain T.
        /// </summary>
        [global::System.Serializable]
        internal sealed class BindOk<T> : FSharpFunc<AsyncActivation<FSharpResult<T, Exception>>, AsyncReturn>
        {
            [global::System.Diagnostics.DebuggerNonUserCode]
            internal BindOk(FSharpAsync<T> asyncOp, FSharpFunc<T, FSharpAsync<FSharpResult<T, Exception>>> binder)
            {
                this.asyncOp = asyncOp;
                this.binder = binder;
            }

            public override AsyncReturn Invoke(AsyncActivation<FSharpResult<T, Exception>> ctxt)
            {
                // The type arguments are ordered as the final result type first and asyncOp's type
                // second. Swapping them would not type-check against the binder.
                return AsyncPrimitives.Bind<FSharpResult<T, Exception>, T>(ctxt, asyncOp, binder);
            }

            public FSharpAsync<T> asyncOp;

            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public FSharpFunc<T, FSharpAsync<FSharpResult<T, Exception>>> binder;
        }

        /// <summary>
        /// Builds the Ok-wrapping chain over asyncOp without starting it. It relies on the same
        /// lazy start as DelayBoxed, so nothing runs until the returned async is started.
        /// </summary>
        [global::System.Serializable]
        internal sealed class DelayOk<T> : FSharpFunc<Unit, FSharpAsync<FSharpResult<T, Exception>>>
        {
            [global::System.Diagnostics.DebuggerNonUserCode]
            internal DelayOk(FSharpAsync<T> asyncOp)
            {
                this.asyncOp = asyncOp;
            }

            public override FSharpAsync<FSharpResult<T, Exception>> Invoke(Unit unitVar)
            {
                FSharpFunc<T, FSharpAsync<FSharpResult<T, Exception>>> binder = WrapOk<T>.Instance;
                return AsyncPrimitives.MakeAsync<FSharpResult<T, Exception>>(new BindOk<T>(asyncOp, binder));
            }

            public FSharpAsync<T> asyncOp;
        }

        [global::System.Serializable]
        internal sealed partial class ResultValue<T> : FSharpFunc<AsyncActivation<FSharpResult<T, Exception>>, AsyncReturn>
        {
            [global::System.Diagnostics.DebuggerNonUserCode]
            internal ResultValue(FSharpResult<T, Exception> value)
            {
                this.value = value;
            }

            /// <summary>
            /// The Result this step carries. It is set once, in the constructor.
            /// </summary>
            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public FSharpResult<T, Exception> value;
        }

        /// <summary>
        /// Exception handler used by TryWithResult. It answers Some for every exception, so each
        /// failure is taken over by the async that dag returns for that exception and none is
        /// re-raised past this point.
        /// </summary>
        [global::System.Serializable]
        internal sealed class CatchToResult<T> : FSharpFunc<Exception, FSharpOption<FSharpAsync<FSharpResult<T, Exception>>>>
        {
            [global::System.Diagnostics.DebuggerNonUserCode]
            internal CatchToResult()
            {
            }

            public override FSharpOption<FSharpAsync<FSharpResult<T, Exception>>> Invoke(Exception exn)
            {
                // In AsyncPrimitives.TryWith, a None answer re-raises the exception while Some
                // continues with the given async. Returning Some unconditionally is what makes the
                // catch total.
                return FSharpOption<FSharpAsync<FSharpResult<T, Exception>>>.Some(CoreTypes.dag<T>(exn));
            }

            internal static readonly CatchToResult<T> Instance = new CatchToResult<T>();
        }

        /// <summary>
        /// Async step that runs computation under TryWith. A normal result passes through
        /// unchanged, and an exception is handed to CatchToResult.
        /// </summary>
        [global::System.Serializable]
        internal sealed class TryWithResult<T> : FSharpFunc<AsyncActivation<FSharpResult<T, Exception>>, AsyncReturn>
        {
            [global::System.Diagnostics.DebuggerNonUserCode]
            internal TryWithResult(FSharpAsync<FSharpResult<T, Exception>> computation)
            {
                this.computation = computation;
            }

            public override AsyncReturn Invoke(AsyncActivation<FSharpResult<T, Exception>> ctxt)
            {
                // The shared CatchToResult instance has no state, so one handler object serves
                // every run.
                return AsyncPrimitives.TryWith<FSharpResult<T, Exception>>(ctxt, computation, CatchToResult<T>.Instance);
            }

            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public FSharpAsync<FSharpResult<T, Exception>> computation;
        }

        /// <summary>
        /// Converts an Async&lt;T&gt; into an Async&lt;Result&lt;T, Exception&gt;&gt;. If asyncOp
        /// yields 5, the result is Ok 5. If asyncOp throws, the result is whatever dag produces for
        /// the exception.
        /// </summary>
        [global::System.Serializable]
        internal sealed class AsResult<T> : FSharpFunc<Unit, FSharpAsync<FSharpResult<T, Exception>>>
        {
            [global::System.Diagnostics.DebuggerNonUserCode]
            internal AsResult(FSharpAsync<T> asyncOp)
            {
                this.asyncOp = asyncOp;
            }

            public override FSharpAsync<FSharpResult<T, Exception>> Invoke(Unit unitVar)
            {
                // Delay postpones building the DelayOk chain until the async is started. An
                // exception thrown while building or starting asyncOp is therefore raised inside
                // the TryWith set up on the next line and is caught as well.
                FSharpAsync<FSharpResult<T, Exception>> builder_ = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<FSharpResult<T, Exception>>(new DelayOk<T>(asyncOp));
                // The try/with wraps the whole delayed chain, so an exception from asyncOp reaches
                // the handler.
                return AsyncPrimitives.MakeAsync<FSharpResult<T, Exception>>(new TryWithResult<T>(builder_));
            }

            public FSharpAsync<T> asyncOp;
        }

        /// <summary>
        /// Completes the activation with the stored T unchanged. This is the last step of the
        /// DelayValue chain.
        /// </summary>
        [global::System.Serializable]
        internal sealed class ReturnValue<T> : FSharpFunc<AsyncActivation<T>, AsyncReturn>
        {
            [global::System.Diagnostics.DebuggerNonUserCode]
            internal ReturnValue(T res)
            {
                this.res = res;
            }

            public override AsyncReturn Invoke(AsyncActivation<T> ctxt)
            {
                return AsyncActivation<T>.Success(ctxt, res);
            }

            public T res;
        }

        /// <summary>
        /// Binder that rewraps a value as an async returning that same value. It is shared through
        /// Instance because it holds no state.
        /// </summary>
        [global::System.Serializable]
        internal sealed class WrapValue<T> : FSharpFunc<T, FSharpAsync<T>>
        {
            [global::System.Diagnostics.DebuggerNonUserCode]
            internal WrapValue()
            {
            }

            public override FSharpAsync<T> Invoke(T res)
            {
                return AsyncPrimitives.MakeAsync<T>(new ReturnValue<T>(res));
            }

            internal static readonly WrapValue<T> Instance = new WrapValue<T>();
        }

        /// <summary>
        /// Same bind as BindBoxed but with T in and T out. With WrapValue as binder, the outcome
        /// equals asyncOp's own result.
        /// </summary>
        [global::System.Serializable]
        internal sealed class BindValue<T> : FSharpFunc<AsyncActivation<T>, AsyncReturn>
        {
            [global::System.Diagnostics.DebuggerNonUserCode]
            internal BindValue(FSharpAsync<T> asyncOp, FSharpFunc<T, FSharpAsync<T>> binder)
            {
                this.asyncOp = asyncOp;
                this.binder = binder;
            }

            public override AsyncReturn Invoke(AsyncActivation<T> ctxt)
            {
                // Both type arguments are T because the binder returns Async<T>.
                return AsyncPrimitives.Bind<T, T>(ctxt, asyncOp, binder);
            }

            public FSharpAsync<T> asyncOp;

            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public FSharpFunc<T, FSharpAsync<T>> binder;
        }

        /// <summary>
        /// Builds an async that runs asyncOp and returns its value unchanged. Guarded needs this
        /// form so the run can be deferred by Delay and placed inside TryWith.
        /// </summary>
        [global::System.Serializable]
        internal sealed class DelayValue<T> : FSharpFunc<Unit, FSharpAsync<T>>
        {
            [global::System.Diagnostics.DebuggerNonUserCode]
            internal DelayValue(FSharpAsync<T> asyncOp)
            {
                this.asyncOp = asyncOp;
            }

            public override FSharpAsync<T> Invoke(Unit unitVar)
            {
                FSharpFunc<T, FSharpAsync<T>> binder = WrapValue<T>.Instance;
                return AsyncPrimitives.MakeAsync<T>(new BindValue<T>(asyncOp, binder));
            }

            public FSharpAsync<T> asyncOp;
        }

        /// <summary>
        /// Holds the function left after the first string has been applied and forwards the second
        /// string to it.
        /// </summary>
        [global::System.Serializable]
        internal sealed class ApplySecond : FSharpFunc<string, Unit>
        {
            [global::System.Diagnostics.DebuggerNonUserCode]
            internal ApplySecond(FSharpFunc<string, Unit> clo2)
            {
                this.clo2 = clo2;
            }

            public override Unit Invoke(string arg20)
            {
                // Calls through unchanged. Any exception from clo2 propagates to the caller.
                return this.clo2.Invoke(arg20);
            }

            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public FSharpFunc<string, Unit> clo2;
        }

        /// <summary>
        /// Wraps a curried callback taking two strings.
        /// </summary>
        [global::System.Serializable]
        internal sealed class ApplyFirst : FSharpFunc<string, FSharpFunc<string, Unit>>
        {
            [global::System.Diagnostics.DebuggerNonUserCode]
            internal ApplyFirst(FSharpFunc<string, FSharpFunc<string, Unit>> clo1)
            {
                this.clo1 = clo1;
            }

            public override FSharpFunc<string, Unit> Invoke(string arg10)
            {
                // The first string is applied here, at partial application time; only the second
                // is deferred. For example, ApplyFirst(f).Invoke("a").Invoke("b") calls f with "a"
                // once, then calls the returned function with "b".
                FSharpFunc<string, Unit> clo2 = this.clo1.Invoke(arg10);
                return new ApplySecond(clo2);
            }

            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public FSharpFunc<string, FSharpFunc<string, Unit>> clo1;
        }

        [global::System.Serializable]
        [global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Auto, CharSet = global::System.Runtime.InteropServices.CharSet.Auto)]
        [global::Microsoft.FSharp.Core.RequireQualifiedAccess]
        [global::System.Diagnostics.DebuggerDisplay("{__DebugDisplay(),nq}")]
        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.SumType)]
        public partial class NetworkStatus : IEquatable<NetworkStatus>, IStructuralEquatable, IComparable<NetworkStatus>, IComparable, IStructuralComparable
        {
            /// <summary>
            /// Case number: 0 NotRunning, 1 Running, 2 Complete, 3 Stopped. Every Is* property
            /// tests this value, not the object's type.
            /// </summary>
            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            internal readonly int _tag;

            /// <summary>
            /// NotRunning, Running and Complete each have exactly one shared instance, created with
            /// tags 0, 1 and 2. The public static properties return these, so repeated reads give
            /// the same object.
            /// </summary>
            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            internal static readonly NetworkStatus _unique_NotRunning = new CoreTypes.NetworkStatus(0);

            [global::System.Diagnostics.DebuggerNonUserCode]
            internal NetworkStatus(int _tag)
            {
                this._tag = _tag;
            }

            [global::System.Diagnostics.DebuggerNonUserCode]
            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public static NetworkStatus NotRunning
            {
                [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 0)]
                get
                {
                    return _unique_NotRunning;
                }
            }

            [global::System.Diagnostics.DebuggerNonUserCode]
            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public bool IsNotRunning
            {
                [global::System.Diagnostics.DebuggerNonUserCode]
                get
                {
                    // A tag test rather than a reference test, so any instance built with tag 0
                    // counts as NotRunning.
                    return this.Tag == 0;
                }
            }

            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            internal static readonly NetworkStatus _unique_Running = new CoreTypes.NetworkStatus(1);

            [global::System.Diagnostics.DebuggerNonUserCode]
            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public static NetworkStatus Running
            {
                [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 1)]
                get
                {
                    return _unique_Running;
                }
            }

            [global::System.Diagnostics.DebuggerNonUserCode]
            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public bool IsRunning
            {
                [global::System.Diagnostics.DebuggerNonUserCode]
                get
                {
                    return this.Tag == 1;
                }
            }

            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            internal static readonly NetworkStatus _unique_Complete = new CoreTypes.NetworkStatus(2);

            [global::System.Diagnostics.DebuggerNonUserCode]
            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public static NetworkStatus Complete
            {
                [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 2)]
                get
                {
                    return _unique_Complete;
                }
            }

            [global::System.Diagnostics.DebuggerNonUserCode]
            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public bool IsComplete
            {
                [global::System.Diagnostics.DebuggerNonUserCode]
                get
                {
                    return this.Tag == 2;
                }
            }

            /// <summary>
            /// Stopped is the only case carrying data, the failed flag. Unlike the data-free cases,
            /// each call allocates a new object, so two Stopped values with the same flag are
            /// separate instances.
            /// </summary>
            [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 3)]
            public static NetworkStatus NewStopped(bool _failed)
            {
                return new CoreTypes.NetworkStatus.Stopped(_failed);
            }

            [global::System.Diagnostics.DebuggerNonUserCode]
            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public bool IsStopped
            {
                [global::System.Diagnostics.DebuggerNonUserCode]
                get
                {
                    // Tag 3 marks Stopped. The flag itself must be read from the Stopped instance.
                    return this.Tag == 3;
                }
            }

            /// <summary>
            /// Case number of this value. Code that switches on the case can compare it against 0
            /// to 3 instead of testing each Is* property.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCode]
            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public int Tag
            {
                [global::System.Diagnostics.DebuggerNonUserCode]
                get
                {
                    return _tag;
                }
            }
        }

        /// <summary>
        /// Completes the activation with the stored value, in the same way as ReturnValue.
        /// </summary>
        [global::System.Serializable]
        internal sealed class ReturnConstant<T> : FSharpFunc<AsyncActivation<T>, AsyncReturn>
        {
            [global::System.Diagnostics.DebuggerNonUserCode]
            internal ReturnConstant(T value)
            {
                this.value = value;
            }

            public override AsyncReturn Invoke(AsyncActivation<T> ctxt)
            {
                return AsyncActivation<T>.Success(ctxt, value);
            }

            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public T value;
        }

        /// <summary>
        /// Exception handler used by TryWithValue. It answers Some for every exception, so the
        /// async that dai returns for that exception replaces the failed run.
        /// </summary>
        [global::System.Serializable]
        internal sealed class CatchHandler<T> : FSharpFunc<Exception, FSharpOption<FSharpAsync<T>>>
        {
            [global::System.Diagnostics.DebuggerNonUserCode]
            internal CatchHandler()
            {
            }

            public override FSharpOption<FSharpAsync<T>> Invoke(Exception exn)
            {
                // Always Some, so TryWith never re-raises; whatever dai's async produces, or
                // throws, becomes the outcome.
                return FSharpOption<FSharpAsync<T>>.Some(CoreTypes.dai<T>(exn));
            }

            internal static readonly CatchHandler<T> Instance = new CatchHandler<T>();
        }

        /// <summary>
        /// Runs computation under TryWith with the shared CatchHandler. A normal result passes
        /// through untouched.
        /// </summary>
        [global::System.Serializable]
        internal sealed class TryWithValue<T> : FSharpFunc<AsyncActivation<T>, AsyncReturn>
        {
            [global::System.Diagnostics.DebuggerNonUserCode]
            internal TryWithValue(FSharpAsync<T> computation)
            {
                this.computation = computation;
            }

            public override AsyncReturn Invoke(AsyncActivation<T> ctxt)
            {
                return AsyncPrimitives.TryWith<T>(ctxt, computation, CatchHandler<T>.Instance);
            }

            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public FSharpAsync<T> computation;
        }

        /// <summary>
        /// Wraps an Async&lt;T&gt; so that its value is unchanged on success while any exception is
        /// handled by CatchHandler. For example, asyncOp returning 7 yields 7; asyncOp throwing
        /// yields the result of dai's async.
        /// </summary>
        [global::System.Serializable]
        internal sealed class Guarded<T> : FSharpFunc<Unit, FSharpAsync<T>>
        {
            [global::System.Diagnostics.DebuggerNonUserCode]
            internal Guarded(FSharpAsync<T> asyncOp)
            {
                this.asyncOp = asyncOp;
            }

            public override FSharpAsync<T> Invoke(Unit unitVar)
            {
                // Delay ensures asyncOp is started only inside the try/with built on the next
                // line, so exceptions raised while starting it are handled as well.
                FSharpAsync<T> builder_ = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<T>(new DelayValue<T>(asyncOp));
                // The result type stays T, unlike AsResult, so the handler's async must also
                // produce a T.
                return AsyncPrimitives.MakeAsync<T>(new TryWithValue<T>(builder_));
            }

            public FSharpAsync<T> asyncOp;
        }
    }
}
