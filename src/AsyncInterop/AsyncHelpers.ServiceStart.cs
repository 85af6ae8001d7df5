/*
 * Builds the service's startup as a chain of F# async closures. StartService picks the working
 * directory and opens settings.json storage, then binds Service.waitForInternet to
 * CoreClientStart. CoreClientStart starts TimerStarter on the thread pool, assembles the core
 * Dependencies with a device-info string, creates the core client and, when requested, dispatches
 * a test run; it then sequences into a delayed ServiceRunner. ServiceRunner starts ServerRunner in
 * the background, registers a cancellation handler, and binds to TimerLoopComputation, which hooks
 * exit handlers, mounts QuickFileService and waits on the token. A timer ref cell created in
 * CoreClientStart is shared by TimerStarter, ServiceRunner and TimerLoopComputation, while
 * ExceptionHandler turns any exception into a reporting async.
 */
using Cloudtoid.Interprocess;
using WelsaRen;
using Microsoft.Extensions.Hosting;
using Service;
using Shared;
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;

namespace AsyncInterop;

internal static partial class AsyncHelpers
{
    internal sealed partial class TimerLoopComputation : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>>
    {
        /// <summary>
        /// Runs when the bind in ServiceRunner reaches it, after the cancellation handler is
        /// registered. The handler registrations and the mount happen eagerly inside Invoke; only
        /// the final wait is deferred into the returned async.
        /// </summary>
        public override Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> Invoke(Microsoft.FSharp.Core.Unit _arg24)
        {
            AppDomain currentDomain = System.AppDomain.CurrentDomain;
            // The StoppingHandler for coreClient is attached before QuickFileService is created,
            // so it is already registered if construction or Mount throws.
            Microsoft.FSharp.Control.CommonExtensions.AddToObservable<System.EventArgs>(
                Microsoft.FSharp.Core.CompilerServices.RuntimeHelpers.CreateEvent<System.EventHandler, System.EventArgs>(
                    new ProcessExitAdder(currentDomain),
                    new ProcessExitRemover(currentDomain),
                    EventHandlerFactory.Instance),
                new StoppingHandler(coreClient));
            QuickFileService quickFileService = new QuickFileService(coreClient);
            // Mount runs synchronously inside Invoke, and "Mounted" is printed only if it returns
            // without throwing.
            quickFileService.Mount();
            Microsoft.FSharp.Core.PrintfModule.PrintFormatLineToTextWriter<Microsoft.FSharp.Core.Unit>(System.Console.Out, new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.Unit, System.IO.TextWriter, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>("Mounted"));
            // The UnmountHandler is attached only after Mount has returned, so this code never
            // registers an unmount for a mount that threw.
            currentDomain = System.AppDomain.CurrentDomain;
            Microsoft.FSharp.Control.CommonExtensions.AddToObservable<System.EventArgs>(
                Microsoft.FSharp.Core.CompilerServices.RuntimeHelpers.CreateEvent<System.EventHandler, System.EventArgs>(
                    new ProcessExitAttacher(currentDomain),
                    new ProcessExitDetacher(currentDomain),
                    ExitEventHandlerFactory.Instance),
                new UnmountHandler(quickFileService));
            // Task.Delay with -1 has no timeout, so this wait ends only when ct is cancelled.
            // TimerKeepAliveComputation, which receives the shared timer ref, is bound as the step
            // after it.
            return Microsoft.FSharp.Control.AsyncPrimitives.MakeAsync<Microsoft.FSharp.Core.Unit>(new BindComputation(
                Microsoft.FSharp.Control.FSharpAsync.AwaitTask(Task.Delay(-1, ct)),
                new TimerKeepAliveComputation(timer)));
        }
    }

    /// <summary>
    /// Activation body used by ServiceRunner. AsyncPrimitives.Bind runs computation in the given
    /// context, hands its unit result to binder, and continues with the async that binder returns.
    /// </summary>
    [System.Serializable]
    internal sealed class BindAsyncStep : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Control.AsyncActivation<Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Control.AsyncReturn>
    {
        /// <summary>
        /// The async that runs first in the bind.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        public Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> computation;

        /// <summary>
        /// Produces the next async once computation has finished; ServiceRunner passes a
        /// TimerLoopComputation here.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        public Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>> binder;

        [DebuggerNonUserCode]
        internal BindAsyncStep(Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> computation, Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>> binder)
        {
            this.computation = computation;
            this.binder = binder;
        }

        public override Microsoft.FSharp.Control.AsyncReturn Invoke(Microsoft.FSharp.Control.AsyncActivation<Microsoft.FSharp.Core.Unit> ctxt)
        {
            return Microsoft.FSharp.Control.AsyncPrimitives.Bind<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>(ctxt, computation, binder);
        }
    }

    /// <summary>
    /// Delayed body created by CoreClientStart. It holds the service, token, shared timer ref and
    /// core client, and passes the last three on to TimerLoopComputation.
    /// </summary>
    [System.Serializable]
    internal sealed class ServiceRunner : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>>
    {
        public WelsaRenService Service;

        public System.Threading.CancellationToken Token;

        /// <summary>
        /// The same ref cell that CoreClientStart gave to TimerStarter, which runs concurrently on
        /// the thread pool.
        /// </summary>
        public Microsoft.FSharp.Core.FSharpRef<System.Timers.Timer> timer;

        public WelsaRen.CoreTypes.ICoreClient<WelsaRen.CoreTypes.CoreModel, WelsaRen.CoreTypes.CoreMsg> coreClient;

        [DebuggerNonUserCode]
        internal ServiceRunner(WelsaRenService service, System.Threading.CancellationToken token, Microsoft.FSharp.Core.FSharpRef<System.Timers.Timer> timer, WelsaRen.CoreTypes.ICoreClient<WelsaRen.CoreTypes.CoreModel, WelsaRen.CoreTypes.CoreMsg> coreClient)
        {
            this.Service = service;
            this.Token = token;
            this.timer = timer;
            this.coreClient = coreClient;
        }

        public override Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> Invoke(Microsoft.FSharp.Core.Unit unitVar)
        {
            // ServerRunner is started on the thread pool and the task is not awaited. The server
            // therefore runs alongside the rest of this workflow, and exceptions thrown inside it
            // are not observed here.
            Task task = Task.Run(new System.Action(new ServerRunner(Service, coreClient).Invoke));
            // Async.OnCancel registers CancelledHandler for coreClient against the workflow's
            // cancellation token. Ignore discards the IDisposable that would remove the
            // registration, so the handler stays attached for the rest of the workflow.
            Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> fsharpAsync = Microsoft.FSharp.Control.FSharpAsync.Ignore<System.IDisposable>(Microsoft.FSharp.Control.FSharpAsync.OnCancel(new CancelledHandler(coreClient)));

            // The registration is bound first, so the handler is in place before
            // TimerLoopComputation mounts and starts its wait.
            return Microsoft.FSharp.Control.AsyncPrimitives.MakeAsync<Microsoft.FSharp.Core.Unit>(new BindAsyncStep(
                fsharpAsync,
                new TimerLoopComputation(Token, timer, coreClient)));
        }
    }

    /// <summary>
    /// Binder that ignores its unit argument and returns a prebuilt async. CoreClientStart passes
    /// the Delay-ed ServiceRunner, so ServiceRunner.Invoke runs only when the sequence reaches this
    /// step, not when CoreClientStart builds it.
    /// </summary>
    [System.Serializable]
    internal sealed class ReturnComputation : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>>
    {
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        public Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> computation2;

        [DebuggerNonUserCode]
        internal ReturnComputation(Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> computation2)
        {
            this.computation2 = computation2;
        }

        public override Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> Invoke(Microsoft.FSharp.Core.Unit unitVar0)
        {
            return computation2;
        }
    }

    /// <summary>
    /// Same Bind shape as BindAsyncStep. CoreClientStart uses it to run the test-dispatch step,
    /// which is an empty Zero async, before the ServiceRunner step.
    /// </summary>
    [System.Serializable]
    internal sealed class SequenceAsync : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Control.AsyncActivation<Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Control.AsyncReturn>
    {
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        public Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> computation1;

        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        public Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>> part2;

        [DebuggerNonUserCode]
        internal SequenceAsync(Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> computation1, Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>> part2)
        {
            this.computation1 = computation1;
            this.part2 = part2;
        }

        public override Microsoft.FSharp.Control.AsyncReturn Invoke(Microsoft.FSharp.Control.AsyncActivation<Microsoft.FSharp.Core.Unit> ctxt)
        {
            return Microsoft.FSharp.Control.AsyncPrimitives.Bind<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>(ctxt, computation1, part2);
        }
    }

    /// <summary>
    /// Binder that runs after waitForInternet completes. It builds the core client from the
    /// settings storage and prepares the service run.
    /// </summary>
    [System.Serializable]
    internal sealed class CoreClientStart : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>>
    {
        public WelsaRenService Service;

        public System.Threading.CancellationToken Token;

        public WelsaRen.CoreTypes.StringStorage storage;

        [DebuggerNonUserCode]
        internal CoreClientStart(WelsaRenService service, System.Threading.CancellationToken token, WelsaRen.CoreTypes.StringStorage storage)
        {
            this.Service = service;
            this.Token = token;
            this.storage = storage;
        }

        public override Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> Invoke(Microsoft.FSharp.Core.Unit _arg11)
        {
            // Ref cell shared with TimerStarter and, through ServiceRunner, with
            // TimerLoopComputation; it starts out holding null.
            Microsoft.FSharp.Core.FSharpRef<System.Timers.Timer> timer = new(null);
            // The task is not awaited, so TimerStarter runs concurrently with the dependency
            // building below.
            Task task = Task.Run(new System.Action(new TimerStarter(Service, storage, timer).Invoke));
            WelsaRen.CoreTypes.Dependencies dependencies;
            Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, string> machineName = MachineNameProvider.Instance;
            Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.Unit> ignoreString = IgnoreString.Instance;
            Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, string> emptyString = EmptyStringProvider.Instance;
            Microsoft.FSharp.Core.FSharpFunc<string, bool> falsePredicate = FalsePredicate.Instance;
            // The notification processor is wrapped in NotificationPoster before it goes into
            // Dependencies.
            Microsoft.FSharp.Control.FSharpMailboxProcessor<WelsaRen.CoreTypes.Notification> wrappedProcessor = DependenciesImplementation.notificationProcessor<WelsaRen.CoreTypes.Notification>(IgnoreNotification.Instance, 3.0);
            NotificationPoster notificationPoster = new NotificationPoster(wrappedProcessor);
            FileSystemFactory fileSystemFactory = FileSystemFactory.Instance;
            DeviceType deviceType;
            // Platform checks run in the order Windows, macOS, Linux, and any other OS gets
            // DeviceType.Unknown.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                deviceType = DeviceType.Windows;
            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            {
                deviceType = DeviceType.MacOS;
            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                deviceType = DeviceType.Linux;
            }
            else
            {
                deviceType = DeviceType.Unknown;
            }

            // Curried formatter that takes five strings and joins them with ", ".
            // PartialStringApply wraps it so that InvokeFast can apply all five at once.
            Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, string>>>>> deviceInfoFormat = Microsoft.FSharp.Core.PrintfModule.PrintFormatToStringThen<Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, string>>>>>>(
                new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, string>>>>>, Microsoft.FSharp.Core.Unit, string, string, System.Tuple<string, string, string, string, string>>("%s, %s, %s, %s, %s"));
            PartialStringApply partialStringApply = new PartialStringApply(deviceInfoFormat);
            string frameworkDescription = RuntimeInformation.FrameworkDescription;
            Architecture oSArchitecture = RuntimeInformation.OSArchitecture;
            string osArchitectureText = oSArchitecture.ToString();
            // oSArchitecture is overwritten with the process architecture only after
            // osArchitectureText is taken, so both values reach the format. On an Arm64 OS running
            // an X64 process they print as "Arm64, X64".
            oSArchitecture = RuntimeInformation.ProcessArchitecture;
            // Device info lists, in order: framework description, OS architecture, process
            // architecture, runtime identifier and OS description.
            dependencies = new WelsaRen.CoreTypes.Dependencies(storage, machineName, notificationPoster, fileSystemFactory, emptyString, ignoreString, falsePredicate, deviceType,
                Microsoft.FSharp.Core.FSharpFunc<string, string>.InvokeFast<string, string, string, string>(partialStringApply, frameworkDescription, osArchitectureText, oSArchitecture.ToString(), RuntimeInformation.RuntimeIdentifier, RuntimeInformation.OSDescription));
            Microsoft.FSharp.Core.PrintfModule.PrintFormatLineToTextWriter<Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.Unit>>(System.Console.Out, new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.Unit>, System.IO.TextWriter, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, string>("%s")).Invoke(
                dependencies.DeviceInfo);
            // The core client is created from the Dependencies together with the init, update and
            // dispose closures.
            WelsaRen.CoreTypes.ICoreClient<WelsaRen.CoreTypes.CoreModel, WelsaRen.CoreTypes.CoreMsg> coreClient = WelsaRen.CoreClient.createCoreClient<WelsaRen.CoreTypes.Dependencies, WelsaRen.CoreTypes.CoreModel, WelsaRen.CoreTypes.CoreMsg>(dependencies, InitStateClosure.Instance, UpdateClosure.Instance, DisposeClosure.Instance);
            Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> fSharpAsync;
            // runTests is an F# option, which is null when None, so only Some dispatches a
            // RunTests message carrying its value. Both branches yield an empty Zero async, so the
            // sequence below has the same shape either way.
            if (ServiceHelper.runTests != null)
            {
                Microsoft.FSharp.Core.PrintfModule.PrintFormatLineToTextWriter<Microsoft.FSharp.Core.Unit>(System.Console.Out, new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.Unit, System.IO.TextWriter, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>("Dispatching tests"));
                coreClient.Dispatch(WelsaRen.CoreTypes.CoreMsg.NewRunTests(ServiceHelper.runTests.Value));
                fSharpAsync = Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
            }
            else
            {
                fSharpAsync = Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
            }
            // Delay keeps ServiceRunner.Invoke from running here; ReturnComputation later hands it
            // to the sequence.
            Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> computation = Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Microsoft.FSharp.Core.Unit>(new ServiceRunner(Service, Token, timer, coreClient));

            return Microsoft.FSharp.Control.AsyncPrimitives.MakeAsync<Microsoft.FSharp.Core.Unit>(new SequenceAsync(
                fSharpAsync,
                new ReturnComputation(computation)));
        }
    }

    /// <summary>
    /// Bind shape used by StartService: it runs waitForInternet first and then CoreClientStart.
    /// </summary>
    [System.Serializable]
    internal sealed class BindStartStep : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Control.AsyncActivation<Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Control.AsyncReturn>
    {
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        public Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> computation;

        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        public Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>> binder;

        [DebuggerNonUserCode]
        internal BindStartStep(Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> computation, Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>> binder)
        {
            this.computation = computation;
            this.binder = binder;
        }

        public override Microsoft.FSharp.Control.AsyncReturn Invoke(Microsoft.FSharp.Control.AsyncActivation<Microsoft.FSharp.Core.Unit> ctxt)
        {
            return Microsoft.FSharp.Control.AsyncPrimitives.Bind<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>(ctxt, computation, binder);
        }
    }

    /// <summary>
    /// Entry step of the chain. Invoke does its console output, directory choice and settings read
    /// synchronously, then returns the async that waits for internet and starts the core client.
    /// </summary>
    [System.Serializable]
    internal sealed class StartService : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>>
    {
        public WelsaRenService Service;

        public System.Threading.CancellationToken Token;

        [DebuggerNonUserCode]
        internal StartService(WelsaRenService service, System.Threading.CancellationToken token)
        {
            this.Service = service;
            this.Token = token;
        }

        public override Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> Invoke(Microsoft.FSharp.Core.Unit unitVar)
        {
            Microsoft.FSharp.Core.PrintfModule.PrintFormatLineToTextWriter<Microsoft.FSharp.Core.Unit>(System.Console.Out, new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.Unit, System.IO.TextWriter, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>("Starting"));
            string directory;
            // Linux uses the fixed directory "/etc/albevex/"; every other platform uses
            // DependenciesImplementation.getWorkingDirectory().
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                directory = "/etc/albevex/";
            }
            else
            {
                directory = DependenciesImplementation.getWorkingDirectory();
            }

            string workingDirectory = directory;
            Microsoft.FSharp.Core.PrintfModule.PrintFormatLineToTextWriter<Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.Unit>>(System.Console.Out, new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.Unit>, System.IO.TextWriter, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, string>("Working Dir: %s")).Invoke(workingDirectory);
            // Path.Combine does not double the trailing separator: "/etc/albevex/" with
            // "settings.json" gives "/etc/albevex/settings.json".
            WelsaRen.CoreTypes.StringStorage storage = WelsaRen.CoreTypes.createFileStringStorage(System.IO.Path.Combine(workingDirectory, "settings.json"));
            // The wait asks the server the core will use: DevSettingsServer when it is set, read
            // as CoreState.init reads it.
            string devSettingsServer = storage.Get.Invoke("DevSettingsServer");
            // Null, empty or whitespace values leave Config.server unchanged. The assignment
            // happens before Service.waitForInternet() is called below.
            if (!string.IsNullOrWhiteSpace(devSettingsServer))
            {
                Config.server = devSettingsServer;
            }
            // Service.waitForInternet() is called here while the bind is being built.
            // CoreClientStart receives the same storage instance, so both steps read one
            // settings.json store.
            return Microsoft.FSharp.Control.AsyncPrimitives.MakeAsync<Microsoft.FSharp.Core.Unit>(new BindStartStep(
                Service.waitForInternet(),
                new CoreClientStart(Service, Token, storage)));
        }
    }

    /// <summary>
    /// Forwards a one-string action to Inner; CurriedStringAction returns one of these after
    /// applying its first string.
    /// </summary>
    [System.Serializable]
    internal sealed class StringAction : Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.Unit>
    {
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        public Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.Unit> Inner;

        [DebuggerNonUserCode]
        internal StringAction(Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.Unit> inner)
        {
            this.Inner = inner;
        }

        public override Microsoft.FSharp.Core.Unit Invoke(string arg20)
        {
            return this.Inner.Invoke(arg20);
        }
    }

    /// <summary>
    /// Applies Function to the first string and wraps the resulting one-string action in
    /// StringAction, so the second string reaches it through Inner.Invoke.
    /// </summary>
    [System.Serializable]
    internal sealed class CurriedStringAction : Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.Unit>>
    {
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        public Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.Unit>> Function;

        [DebuggerNonUserCode]
        internal CurriedStringAction(Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.Unit>> function)
        {
            this.Function = function;
        }

        public override Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.Unit> Invoke(string arg10)
        {
            Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.Unit> fSharpFunc = this.Function.Invoke(arg10);
            return new StringAction(fSharpFunc);
        }
    }

    /// <summary>
    /// Singleton handler for a try-with. It returns Some for every exception, so each one is
    /// handled by the async from ReportErrorWithStackAsync rather than rethrown by this handler.
    /// </summary>
    [System.Serializable]
    internal sealed class ExceptionHandler : Microsoft.FSharp.Core.FSharpFunc<System.Exception, Microsoft.FSharp.Core.FSharpOption<Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>>>
    {
        internal static readonly ExceptionHandler Instance = new ExceptionHandler();

        [DebuggerNonUserCode]
        internal ExceptionHandler()
        {
        }
        public override Microsoft.FSharp.Core.FSharpOption<Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>> Invoke(Exception exn)
        {
            return Microsoft.FSharp.Core.FSharpOption<Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>>.Some(ReportErrorWithStackAsync(exn));
        }
    }

    [System.Serializable]
    internal sealed partial class AsyncHolder : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Control.AsyncActivation<Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Control.AsyncReturn>
    {
        /// <summary>
        /// The async computation carried by this activation closure.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        public Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> computation;
    }
}
