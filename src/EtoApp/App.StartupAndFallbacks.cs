/*
 * Provides the function objects that App's startup wiring passes around in place of inline
 * lambdas. StartupWorkflow builds the client-queue setup lazily and wraps it in exception
 * handling, and it shares the getMountPoint function and the coreClient ref cell it was given.
 * DelayThenWarnFunc sleeps twenty seconds, then shows a connection-timeout message through
 * App.uiDependencies.Message. Init, update and dispose adapters expose CoreState to callers that
 * expect function values, and a family of stateless singletons return fixed values. The Args union
 * defines the command-line template used with Argu.
 */
using System;
using System.Collections;
using Argu;
using WelsaRen;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using static Argu.ArguAttributes;

namespace EtoApp;

public static partial class App
{
    /// <summary>
    /// Runs a wrapped computation under AsyncPrimitives.TryWith for the activation it is invoked
    /// with. Any exception the computation raises goes to ExceptionOptionMapper.Instance, which
    /// decides whether and how it is handled instead of failing the caller's continuation.
    /// </summary>
    internal sealed class AsyncTryWithClosure : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
    {
        public FSharpAsync<Unit> computation;

        internal AsyncTryWithClosure(FSharpAsync<Unit> computation)
        {
            this.computation = computation;
        }

        public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt)
        {
            return AsyncPrimitives.TryWith(ctxt, computation, ExceptionOptionMapper.Instance);
        }
    }

    /// <summary>
    /// Builds the guarded startup async. Each Invoke returns a new, unstarted async, so nothing
    /// runs until a caller starts or awaits the result.
    /// </summary>
    internal sealed class StartupWorkflow : FSharpFunc<Unit, FSharpAsync<Unit>>
    {
        public FSharpFunc<Unit, string> getMountPoint;
        /// <summary>
        /// A ref cell rather than a plain value, so a client placed in it or replaced is seen by
        /// every closure that holds the same cell.
        /// </summary>
        public FSharpRef<CoreTypes.ICoreClient<CoreTypes.CoreModel, CoreTypes.CoreMsg>> coreClient;

        internal StartupWorkflow(FSharpFunc<Unit, string> getMountPoint, FSharpRef<CoreTypes.ICoreClient<CoreTypes.CoreModel, CoreTypes.CoreMsg>> coreClient)
        {
            this.getMountPoint = getMountPoint;
            this.coreClient = coreClient;
        }

        public override FSharpAsync<Unit> Invoke(Unit unitVar)
        {
            // Delay keeps ClientQueueSetupAsync from being created or run until the outer async
            // starts, so the try/with built on the next line covers setup as well as the work it
            // does.
            FSharpAsync<Unit> setup = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(new ClientQueueSetupAsync(getMountPoint, coreClient));
            return AsyncPrimitives.MakeAsync(new AsyncTryWithClosure(setup));
        }
    }

    /// <summary>
    /// Returns the machine name. Formatting through "%s" with a string argument gives back that
    /// string unchanged, so a machine named BOX1 yields "BOX1".
    /// </summary>
    internal sealed class MachineNameProvider : FSharpFunc<Unit, string>
    {
        internal MachineNameProvider()
        {
        }

        public override string Invoke(Unit unitVar)
        {
            return PrintfModule.PrintFormatToStringThen(new PrintfFormat<FSharpFunc<string, string>, Unit, string, string, string>("%s")).Invoke(Environment.MachineName);
        }

        /// <summary>
        /// Holds no state, so one shared instance serves every caller; the same holds for the other
        /// Instance fields in this class.
        /// </summary>
        internal static readonly MachineNameProvider Instance = new MachineNameProvider();
    }

    /// <summary>
    /// Fallback sink that discards the string it gets. F# represents Unit as null, so returning
    /// null is the normal unit result.
    /// </summary>
    internal sealed class IgnoreStringFunc : FSharpFunc<string, Unit>
    {
        internal IgnoreStringFunc()
        {
        }

        public override Unit Invoke(string value)
        {
            return null;
        }

        internal static readonly IgnoreStringFunc Instance = new IgnoreStringFunc();
    }

    /// <summary>
    /// Fallback provider that returns an empty string on every call.
    /// </summary>
    internal sealed class EmptyStringProvider2 : FSharpFunc<Unit, string>
    {
        internal EmptyStringProvider2()
        {
        }

        public override string Invoke(Unit unitVar)
        {
            return "";
        }

        internal static readonly EmptyStringProvider2 Instance = new EmptyStringProvider2();
    }

    /// <summary>
    /// Fallback check that reports false for every path, including null or empty input.
    /// </summary>
    internal sealed class AlwaysFalsePathCheck : FSharpFunc<string, bool>
    {
        internal AlwaysFalsePathCheck()
        {
        }

        public override bool Invoke(string path)
        {
            return false;
        }

        internal static readonly AlwaysFalsePathCheck Instance = new AlwaysFalsePathCheck();
    }

    /// <summary>
    /// Fallback notification handler that drops every notification it receives.
    /// </summary>
    internal sealed class IgnoreNotificationFunc : FSharpFunc<CoreTypes.Notification, Unit>
    {
        internal IgnoreNotificationFunc()
        {
        }

        public override Unit Invoke(CoreTypes.Notification notification)
        {
            return null;
        }

        internal static readonly IgnoreNotificationFunc Instance = new IgnoreNotificationFunc();
    }

    /// <summary>
    /// Forwards each notification to a mailbox processor. Post queues the message and returns at
    /// once, so notifications are handled later on the mailbox's own loop, in the order they were
    /// posted.
    /// </summary>
    internal sealed class PostNotificationFunc : FSharpFunc<CoreTypes.Notification, Unit>
    {
        public FSharpMailboxProcessor<CoreTypes.Notification> mailbox;

        internal PostNotificationFunc(FSharpMailboxProcessor<CoreTypes.Notification> mailbox)
        {
            this.mailbox = mailbox;
        }

        public override Unit Invoke(CoreTypes.Notification notification)
        {
            mailbox.Post(notification);
            return null;
        }
    }

    internal sealed class IgnoreUnitFunc : FSharpFunc<Unit, Unit>
    {
        internal IgnoreUnitFunc()
        {
        }

        public override Unit Invoke(Unit unitVar)
        {
            return null;
        }

        internal static readonly IgnoreUnitFunc Instance = new IgnoreUnitFunc();
    }

    /// <summary>
    /// Wraps the result of FileSystem.FS for the given path in Some, so callers of this fallback
    /// never receive None. IgnoreUnitFunc is passed as the unit callback, so any call back into it
    /// does nothing.
    /// </summary>
    internal sealed class CreateFileSystemOption : FSharpFunc<string, FSharpOption<Dependencies.IFileSystem>>
    {
        internal CreateFileSystemOption()
        {
        }

        public override FSharpOption<Dependencies.IFileSystem> Invoke(string path)
        {
            return FSharpOption<Dependencies.IFileSystem>.Some(FileSystem.FS(path, IgnoreUnitFunc.Instance));
        }

        internal static readonly CreateFileSystemOption Instance = new CreateFileSystemOption();
    }

    /// <summary>
    /// Last step of the five-string curry chain: it applies the final argument to the fully applied
    /// inner function and returns that function's result unchanged.
    /// </summary>
    internal sealed class InvokeInnerStringFunc : FSharpFunc<string, string>
    {
        public FSharpFunc<string, string> innerFunction;

        internal InvokeInnerStringFunc(FSharpFunc<string, string> innerFunction)
        {
            this.innerFunction = innerFunction;
        }

        public override string Invoke(string value)
        {
            return innerFunction.Invoke(value);
        }
    }

    /// <summary>
    /// Applies one string and wraps the partially applied remainder, so the argument count drops by
    /// one at each layer.
    /// </summary>
    internal sealed class CurryStringFunc2 : FSharpFunc<string, FSharpFunc<string, string>>
    {
        public FSharpFunc<string, FSharpFunc<string, string>> innerFunction;

        internal CurryStringFunc2(FSharpFunc<string, FSharpFunc<string, string>> innerFunction)
        {
            this.innerFunction = innerFunction;
        }

        public override FSharpFunc<string, string> Invoke(string value)
        {
            return new InvokeInnerStringFunc(innerFunction.Invoke(value));
        }
    }

    /// <summary>
    /// Applies one string and hands the result to CurryStringFunc2 for the two remaining arguments.
    /// </summary>
    internal sealed class CurryStringFunc3 : FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, string>>>
    {
        public FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, string>>> innerFunction;

        internal CurryStringFunc3(FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, string>>> innerFunction)
        {
            this.innerFunction = innerFunction;
        }

        public override FSharpFunc<string, FSharpFunc<string, string>> Invoke(string value)
        {
            return new CurryStringFunc2(innerFunction.Invoke(value));
        }
    }

    /// <summary>
    /// Applies one string and hands the result to CurryStringFunc3 for the three remaining
    /// arguments.
    /// </summary>
    internal sealed class CurryStringFunc4 : FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, string>>>>
    {
        public FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, string>>>> innerFunction;

        internal CurryStringFunc4(FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, string>>>> innerFunction)
        {
            this.innerFunction = innerFunction;
        }

        public override FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, string>>> Invoke(string value)
        {
            return new CurryStringFunc3(innerFunction.Invoke(value));
        }
    }

    /// <summary>
    /// Entry point of the chain for a five-string function f. Invoking with a, b, c, d, e in turn
    /// builds CurryStringFunc4(f a), CurryStringFunc3(f a b), CurryStringFunc2(f a b c), then
    /// InvokeInnerStringFunc(f a b c d), which returns f a b c d e.
    /// </summary>
    internal sealed class CurryStringFunc5 : FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, string>>>>>
    {
        public FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, string>>>>> innerFunction;

        internal CurryStringFunc5(FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, string>>>>> innerFunction)
        {
            this.innerFunction = innerFunction;
        }

        public override FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, string>>>> Invoke(string value)
        {
            return new CurryStringFunc4(innerFunction.Invoke(value));
        }
    }

    /// <summary>
    /// Completes the activation at once with the unit value, without any asynchronous wait.
    /// </summary>
    internal sealed class CompletedAsyncReturn : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
    {
        internal CompletedAsyncReturn()
        {
        }

        public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt)
        {
            return AsyncActivation<Unit>.Success(ctxt, null);
        }

        internal static readonly CompletedAsyncReturn Instance = new CompletedAsyncReturn();
    }

    /// <summary>
    /// Produces an async that finishes immediately with unit. It is used as the trailing
    /// continuation so that a bind chain ends cleanly.
    /// </summary>
    internal sealed class EmptyAsyncFunc : FSharpFunc<Unit, FSharpAsync<Unit>>
    {
        internal EmptyAsyncFunc()
        {
        }

        public override FSharpAsync<Unit> Invoke(Unit unitVar)
        {
            return AsyncPrimitives.MakeAsync(CompletedAsyncReturn.Instance);
        }

        internal static readonly EmptyAsyncFunc Instance = new EmptyAsyncFunc();
    }

    /// <summary>
    /// Runs computation and, once it succeeds, passes its unit result to binder and continues with
    /// the async that binder returns.
    /// </summary>
    internal sealed class BindAsync2 : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
    {
        public FSharpAsync<Unit> computation;
        public FSharpFunc<Unit, FSharpAsync<Unit>> binder;

        internal BindAsync2(FSharpAsync<Unit> computation, FSharpFunc<Unit, FSharpAsync<Unit>> binder)
        {
            this.computation = computation;
            this.binder = binder;
        }

        public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt)
        {
            return AsyncPrimitives.Bind(ctxt, computation, binder);
        }
    }

    internal sealed class ShowConnectionWarningFunc : FSharpFunc<Unit, FSharpAsync<Unit>>
    {
        internal ShowConnectionWarningFunc()
        {
        }

        public override FSharpAsync<Unit> Invoke(Unit unitVar)
        {
            // Applies the title and body to the curried Message dependency in one call. The result
            // is an async, so nothing is shown until it runs.
            FSharpAsync<Unit> message = FSharpFunc<string, string>.InvokeFast(App.uiDependencies.Message,
                                                                              "Failed To Connect To Service",
                                                                              "The connection to the service timed out, running in compatability mode. Not all features may work as expected");
            // Binds the message async to EmptyAsyncFunc, so the returned workflow finishes once
            // the message workflow has finished.
            return AsyncPrimitives.MakeAsync(new BindAsync2(message, EmptyAsyncFunc.Instance));
        }

        internal static readonly ShowConnectionWarningFunc Instance = new ShowConnectionWarningFunc();
    }

    /// <summary>
    /// Same sequencing as BindAsync2: it runs computation first, then continues with the async that
    /// binder builds.
    /// </summary>
    internal sealed class BindAsyncChain : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
    {
        public FSharpAsync<Unit> computation;
        public FSharpFunc<Unit, FSharpAsync<Unit>> binder;

        internal BindAsyncChain(FSharpAsync<Unit> computation, FSharpFunc<Unit, FSharpAsync<Unit>> binder)
        {
            this.computation = computation;
            this.binder = binder;
        }

        public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt)
        {
            return AsyncPrimitives.Bind(ctxt, computation, binder);
        }
    }

    /// <summary>
    /// Waits 20000 ms, which is twenty seconds, then runs the connection warning. Sleep does not
    /// hold a thread while waiting, and cancelling the workflow during the wait means the warning
    /// never shows.
    /// </summary>
    internal sealed class DelayThenWarnFunc : FSharpFunc<Unit, FSharpAsync<Unit>>
    {
        internal DelayThenWarnFunc()
        {
        }

        public override FSharpAsync<Unit> Invoke(Unit unitVar)
        {
            FSharpAsync<Unit> delay = FSharpAsync.Sleep(20000);
            return AsyncPrimitives.MakeAsync(new BindAsyncChain(delay, ShowConnectionWarningFunc.Instance));
        }

        internal static readonly DelayThenWarnFunc Instance = new DelayThenWarnFunc();
    }

    /// <summary>
    /// Applies the second string to the already partially applied function and returns its result
    /// unchanged.
    /// </summary>
    internal sealed class InvokeInnerStringFuncAgain : FSharpFunc<string, string>
    {
        public FSharpFunc<string, string> innerFunction;

        internal InvokeInnerStringFuncAgain(FSharpFunc<string, string> innerFunction)
        {
            this.innerFunction = innerFunction;
        }

        public override string Invoke(string value)
        {
            return innerFunction.Invoke(value);
        }
    }

    /// <summary>
    /// Two-argument form of the curry chain: invoking with a and then b yields innerFunction a b.
    /// </summary>
    internal sealed class CurryStringFuncOuter : FSharpFunc<string, FSharpFunc<string, string>>
    {
        public FSharpFunc<string, FSharpFunc<string, string>> innerFunction;

        internal CurryStringFuncOuter(FSharpFunc<string, FSharpFunc<string, string>> innerFunction)
        {
            this.innerFunction = innerFunction;
        }

        public override FSharpFunc<string, string> Invoke(string value)
        {
            return new InvokeInnerStringFuncAgain(innerFunction.Invoke(value));
        }
    }

    /// <summary>
    /// Adapts CoreState.init to a function value. It returns the initial model together with a list
    /// of commands, and each command is given a dispatch function of CoreMsg.
    /// </summary>
    internal sealed class InitCoreStateFunc : FSharpFunc<CoreTypes.Dependencies, Tuple<CoreTypes.CoreModel, FSharpList<FSharpFunc<FSharpFunc<CoreTypes.CoreMsg, Unit>, Unit>>>>
    {
        internal InitCoreStateFunc()
        {
        }

        public override Tuple<CoreTypes.CoreModel, FSharpList<FSharpFunc<FSharpFunc<CoreTypes.CoreMsg, Unit>, Unit>>> Invoke(CoreTypes.Dependencies dependencies)
        {
            return CoreState.init(dependencies);
        }

        internal static readonly InitCoreStateFunc Instance = new InitCoreStateFunc();
    }

    /// <summary>
    /// Uses the two-argument optimized closure so callers can pass message and model in a single
    /// call without building an intermediate closure. The message comes first and the model second,
    /// matching CoreState.update.
    /// </summary>
    internal sealed class UpdateCoreStateFunc : OptimizedClosures.FSharpFunc<CoreTypes.CoreMsg, CoreTypes.CoreModel, Tuple<CoreTypes.CoreModel, FSharpList<FSharpFunc<FSharpFunc<CoreTypes.CoreMsg, Unit>, Unit>>>>
    {
        internal UpdateCoreStateFunc()
        {
        }

        public override Tuple<CoreTypes.CoreModel, FSharpList<FSharpFunc<FSharpFunc<CoreTypes.CoreMsg, Unit>, Unit>>> Invoke(CoreTypes.CoreMsg msg, CoreTypes.CoreModel model)
        {
            return CoreState.update(msg, model);
        }

        internal static readonly UpdateCoreStateFunc Instance = new UpdateCoreStateFunc();
    }

    /// <summary>
    /// Adapts CoreState.dispose so that a model can be released through a function value.
    /// </summary>
    internal sealed class DisposeCoreModelFunc : FSharpFunc<CoreTypes.CoreModel, Unit>
    {
        internal DisposeCoreModelFunc()
        {
        }

        public override Unit Invoke(CoreTypes.CoreModel model)
        {
            CoreState.dispose(model);
            return null;
        }

        internal static readonly DisposeCoreModelFunc Instance = new DisposeCoreModelFunc();
    }

    [Serializable]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public abstract partial class Args : IArgParserTemplate, IEquatable<Args>, IComparable<Args>, IComparable, IStructuralEquatable, IStructuralComparable
    {
        /// <summary>
        /// Base of the Argu command-line union. The internal constructor keeps derived cases inside
        /// this assembly.
        /// </summary>
        internal Args()
        {
        }

        /// <summary>
        /// Union case with tag 0, accepted on the command line as -d as well as under its main
        /// name.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
        [AltCommandLine(new[] { "-d" })]
        public static Args Daemon
        {
            [AltCommandLine(new[] { "-d" })]
            get { return Args._unique_Daemon; }
        }

        /// <summary>
        /// Daemon carries no fields, so one shared instance is created once and returned by every
        /// read of Args.Daemon.
        /// </summary>
        internal static readonly Args _unique_Daemon = new _Daemon();
    }
}
