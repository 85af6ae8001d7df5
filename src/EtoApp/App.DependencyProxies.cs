/*
 * Wraps interprocess calls and local helpers as F# function objects, so F# code can use them as
 * ordinary curried functions. Storage and peer requests go out through an IPublisher along with a
 * Guid-keyed table of success and failure continuations. Each proxy here gets that table by
 * reference and so shares it. The path handlers join a mount point to a slash-style relative path
 * converted to the platform separator, then either open a dialog on the UI thread or check that
 * the file exists. Stateless singletons give constant or do-nothing behaviour, and the timer
 * adapters turn curried callbacks into ElapsedEventHandler delegates and attach or detach them.
 */
using Cloudtoid.Interprocess;
using Eto.Forms;
using static WelsaRen.CoreTypes;
using Notification = WelsaRen.CoreTypes.Notification;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using System;
using System.Collections.Generic;
using System.IO;
using System.Timers;

namespace EtoApp
{
    public static partial class App
    {
        // ----- Utils
        internal sealed class RequestInvoker<T, TReturn> : Microsoft.FSharp.Core.OptimizedClosures.FSharpFunc<string, T, TReturn>
        {
            public IPublisher pClient;
            /// <summary>
            /// Guid-keyed table pairing a success continuation, which receives the reply as object,
            /// with a failure continuation, which receives an Exception. The caller passes in the
            /// instance, so every proxy built from the same dictionary reads and writes one shared
            /// table.
            /// </summary>
            public Dictionary<Guid, Tuple<FSharpFunc<object, Unit>, FSharpFunc<Exception, Unit>>> callbackDictionary;
            public GetStringFunc Context;
            /// <summary>
            /// Holds OuterFactory, whose publisher and callback table Invoke sends through.
            /// </summary>
            public NestedSpecializer<T> Source;

            internal RequestInvoker(IPublisher pClient, Dictionary<Guid, Tuple<FSharpFunc<object, Unit>, FSharpFunc<Exception, Unit>>> callbackDictionary, GetStringFunc context, NestedSpecializer<T> source)
            {
                this.pClient = pClient;
                this.callbackDictionary = callbackDictionary;
                Context = context;
                Source = source;
            }

            /// <summary>
            /// Two-argument form: the request name comes first, then the payload. OuterFactory is
            /// read from Source on every call, and the request is forwarded with that factory's
            /// pClient and callbackDictionary. Whatever CallStorageSync yields is returned
            /// directly.
            /// </summary>
            public override TReturn Invoke(string name, T arg)
            {
                GetStringFunc outer = Source.OuterFactory;
                return CallStorageSync<T, TReturn>(outer.pClient, outer.callbackDictionary, name, arg);
            }
        }

        /// <summary>
        /// Two-string function that packs both arguments into one tuple and sends them under the
        /// fixed request name "Set". For example, Invoke("k", "v") sends ("k", "v"), and the reply
        /// is taken as Unit.
        /// </summary>
        internal sealed class SetInvoker : Microsoft.FSharp.Core.OptimizedClosures.FSharpFunc<string, string, Unit>
        {
            public IPublisher pClient;
            public Dictionary<Guid, Tuple<FSharpFunc<object, Unit>, FSharpFunc<Exception, Unit>>> callbackDictionary;

            internal SetInvoker(IPublisher pClient, Dictionary<Guid, Tuple<FSharpFunc<object, Unit>, FSharpFunc<Exception, Unit>>> callbackDictionary)
            {
                this.pClient = pClient;
                this.callbackDictionary = callbackDictionary;
            }

            public override Unit Invoke(string a, string b) =>
                CallStorageSync<Tuple<string, string>, Unit>(pClient, callbackDictionary, "Set", Tuple.Create(a, b));
        }

        internal sealed class EmptyStringProvider : FSharpFunc<Unit, string>
        {
            /// <summary>
            /// The function keeps no state, so this single shared instance serves every caller.
            /// </summary>
            internal static readonly EmptyStringProvider Empty = new EmptyStringProvider();

            public override string Invoke(Unit unitVar0) => "";
        }

        internal sealed class NotificationPublisher : FSharpFunc<Notification, Unit>
        {
            internal static readonly NotificationPublisher Ignore = new NotificationPublisher();

            /// <summary>
            /// Drops the notification; returning null is how F# unit is represented, so callers
            /// just get "no value".
            /// </summary>
            public override Unit Invoke(Notification notification) => null;
        }

        internal sealed class NoOpUnitHandler : FSharpFunc<Unit, Unit>
        {
            /// <summary>
            /// Stateless do-nothing handler, shared as one instance and also passed into
            /// FileSystemLookup's file systems.
            /// </summary>
            internal static readonly NoOpUnitHandler NoOp = new NoOpUnitHandler();

            public override Unit Invoke(Unit unitVar0) => null;
        }

        internal sealed class FileSystemLookup : FSharpFunc<string, FSharpOption<WelsaRen.Dependencies.IFileSystem>>
        {
            internal static readonly FileSystemLookup Factory = new FileSystemLookup();

            /// <summary>
            /// Never yields None. Every path is wrapped in Some, around a file system built with
            /// the no-op handler.
            /// </summary>
            public override FSharpOption<WelsaRen.Dependencies.IFileSystem> Invoke(string path) =>
                FSharpOption<WelsaRen.Dependencies.IFileSystem>.Some(WelsaRen.FileSystem.FS(path, NoOpUnitHandler.NoOp));
        }

        internal sealed class ApplyFirstPath : FSharpFunc<string, string>
        {
            public FSharpFunc<string, string> Inner;

            internal ApplyFirstPath(FSharpFunc<string, string> inner)
            {
                Inner = inner;
            }

            /// <summary>
            /// Forwards the last remaining argument to the partly applied inner function.
            /// </summary>
            public override string Invoke(string arg) => Inner.Invoke(arg);
        }

        internal sealed class CurriedFirstPath : FSharpFunc<string, FSharpFunc<string, string>>
        {
            public FSharpFunc<string, FSharpFunc<string, string>> Inner;

            internal CurriedFirstPath(FSharpFunc<string, FSharpFunc<string, string>> inner)
            {
                Inner = inner;
            }

            /// <summary>
            /// Applies the first string and wraps the resulting one-argument function in
            /// ApplyFirstPath, so the pair acts as a curried two-string function that InvokeFast
            /// can drive.
            /// </summary>
            public override FSharpFunc<string, string> Invoke(string arg) => new ApplyFirstPath(Inner.Invoke(arg));
        }

        internal sealed class OpenFileAction
        {
            public string file;

            public OpenFileAction(string file)
            {
                this.file = file;
            }

            /// <summary>
            /// Runs through Application.InvokeAsync in FileOpenHandler, so the dialog is created
            /// and shown on the UI thread.
            /// </summary>
            internal void Invoke()
            {
                // Modal dialog with no owner window.
                new OpenWithDialog(file).ShowDialog((Window)null);
            }
        }

        internal sealed class FileOpenHandler : FSharpFunc<string, Unit>
        {
            /// <summary>
            /// Called with null, which stands for the F# unit argument.
            /// </summary>
            public FSharpFunc<Unit, string> getMountPoint;
            /// <summary>
            /// Read through contents on each call, so the handler uses whichever client is in the
            /// reference at that moment, not one fixed at construction.
            /// </summary>
            public FSharpRef<ICoreClient<CoreModel, CoreMsg>> coreClient;

            internal FileOpenHandler(FSharpFunc<Unit, string> getMountPoint, FSharpRef<ICoreClient<CoreModel, CoreMsg>> coreClient)
            {
                this.getMountPoint = getMountPoint;
                this.coreClient = coreClient;
            }

            public override Unit Invoke(string path)
            {
                // The mount point is fetched per call, so a change between calls is picked up.
                string mountPoint = getMountPoint.Invoke(null);
                // The incoming path is first normalized against the current model's mount before
                // it is joined.
                string normalizedPath = coreClient.contents.Model.dds.GetMountNormalizedPath(path);
                // "%s%s" concatenates the two strings with nothing in between, so any separator
                // has to be on the mount point or the path already.
                var format = PrintfModule.PrintFormatToStringThen(
                    new PrintfFormat<FSharpFunc<string, FSharpFunc<string, string>>, Unit, string, string, Tuple<string, string>>("%s%s"));
                // Only platforms whose separator isn't '/' need the rewrite. On Windows,
                // "docs/a.txt" becomes "docs\a.txt"; on Linux the string is used unchanged.
                string localPath = Path.DirectorySeparatorChar == '/'
                    ? normalizedPath
                    : normalizedPath.Replace('/', Path.DirectorySeparatorChar);
                // For example, mount point "/mnt/share" and local path "/docs/a.txt" give
                // "/mnt/share/docs/a.txt".
                string fullPath = FSharpFunc<string, string>.InvokeFast(new CurriedFirstPath(format), mountPoint, localPath);
                Console.WriteLine($"Opening: {fullPath}");
                // InvokeAsync posts the dialog to the UI thread and does not wait, so this handler
                // returns before the dialog appears.
                Application.Instance.InvokeAsync(new Action(new OpenFileAction(fullPath).Invoke));
                return null;
            }
        }

        internal sealed class ApplySecondPath : FSharpFunc<string, string>
        {
            public FSharpFunc<string, string> Inner;

            internal ApplySecondPath(FSharpFunc<string, string> inner)
            {
                Inner = inner;
            }

            public override string Invoke(string arg) => Inner.Invoke(arg);
        }

        internal sealed class CurriedSecondPath : FSharpFunc<string, FSharpFunc<string, string>>
        {
            public FSharpFunc<string, FSharpFunc<string, string>> Inner;

            internal CurriedSecondPath(FSharpFunc<string, FSharpFunc<string, string>> inner)
            {
                Inner = inner;
            }

            public override FSharpFunc<string, string> Invoke(string arg) => new ApplySecondPath(Inner.Invoke(arg));
        }

        internal sealed class MountPointExistsCheck : FSharpFunc<string, bool>
        {
            public FSharpFunc<Unit, string> getMountPoint;

            internal MountPointExistsCheck(FSharpFunc<Unit, string> getMountPoint)
            {
                this.getMountPoint = getMountPoint;
            }

            /// <summary>
            /// Unlike FileOpenHandler, the path is not normalized through the core model here. It
            /// is only separator-converted and then appended to the mount point.
            /// </summary>
            public override bool Invoke(string path)
            {
                string mountPoint = getMountPoint.Invoke(null);
                var format = PrintfModule.PrintFormatToStringThen(
                    new PrintfFormat<FSharpFunc<string, FSharpFunc<string, string>>, Unit, string, string, Tuple<string, string>>("%s%s"));
                string localPath = Path.DirectorySeparatorChar == '/'
                    ? path
                    : path.Replace('/', Path.DirectorySeparatorChar);
                // File.Exists returns false, rather than throwing, for a directory, a missing file
                // or a path it cannot use.
                return System.IO.File.Exists(FSharpFunc<string, string>.InvokeFast(new CurriedSecondPath(format), mountPoint, localPath));
            }
        }

        internal sealed class ApplyThirdPath : FSharpFunc<string, string>
        {
            public FSharpFunc<string, string> Inner;

            internal ApplyThirdPath(FSharpFunc<string, string> inner)
            {
                Inner = inner;
            }

            /// <summary>
            /// Last link of the five-level chain; it applies the final string.
            /// </summary>
            public override string Invoke(string arg) => Inner.Invoke(arg);
        }

        internal sealed class CurriedThirdPath : FSharpFunc<string, FSharpFunc<string, string>>
        {
            public FSharpFunc<string, FSharpFunc<string, string>> Inner;

            internal CurriedThirdPath(FSharpFunc<string, FSharpFunc<string, string>> inner)
            {
                Inner = inner;
            }

            /// <summary>
            /// Applies one string and wraps what is left, so two further strings are still
            /// expected.
            /// </summary>
            public override FSharpFunc<string, string> Invoke(string arg) => new ApplyThirdPath(Inner.Invoke(arg));
        }

        internal sealed class CurriedPathTriple : FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, string>>>
        {
            public FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, string>>> Inner;

            internal CurriedPathTriple(FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, string>>> inner)
            {
                Inner = inner;
            }

            /// <summary>
            /// Takes one string and hands the rest to CurriedThirdPath, leaving two more to apply
            /// after it.
            /// </summary>
            public override FSharpFunc<string, FSharpFunc<string, string>> Invoke(string arg) => new CurriedThirdPath(Inner.Invoke(arg));
        }

        internal sealed class CurriedPathQuad : FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, string>>>>
        {
            public FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, string>>>> Inner;

            internal CurriedPathQuad(FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, string>>>> inner)
            {
                Inner = inner;
            }

            /// <summary>
            /// Takes one string and returns a CurriedPathTriple for the remaining three.
            /// </summary>
            public override FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, string>>> Invoke(string arg) => new CurriedPathTriple(Inner.Invoke(arg));
        }

        internal sealed class CurriedPathQuint : FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, string>>>>>
        {
            public FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, string>>>>> Inner;

            internal CurriedPathQuint(FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, string>>>>> inner)
            {
                Inner = inner;
            }

            /// <summary>
            /// Outermost layer: each level applies one string and returns the next smaller wrapper,
            /// Quint → Quad → Triple → CurriedThirdPath → ApplyThirdPath. Applying a, b, c, d and e
            /// in turn therefore ends in Inner(a)(b)(c)(d)(e).
            /// </summary>
            public override FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, string>>>> Invoke(string arg) => new CurriedPathQuad(Inner.Invoke(arg));
        }

        // ---- Callback implementations
        internal sealed class PeerRequest<T, TReturn> : FSharpFunc<T, FSharpAsync<TReturn>>
        {
            public IPublisher pClient;
            public Dictionary<Guid, Tuple<FSharpFunc<object, Unit>, FSharpFunc<Exception, Unit>>> callbackDictionary;
            public Shared.Client.PeerId peerId;
            public string name;

            internal PeerRequest(IPublisher pClient, Dictionary<Guid, Tuple<FSharpFunc<object, Unit>, FSharpFunc<Exception, Unit>>> callbackDictionary, Shared.Client.PeerId peerId, string name)
            {
                this.pClient = pClient;
                this.callbackDictionary = callbackDictionary;
                this.peerId = peerId;
                this.name = name;
            }

            /// <summary>
            /// A new Guid is made for every call, so repeated or concurrent requests to the same
            /// peer carry distinct ids. The target string is "Peer:" followed by the peer's Id.
            /// </summary>
            public override FSharpAsync<TReturn> Invoke(T arg) =>
                InvokeRemoteAsync<T, TReturn>(pClient, callbackDictionary, Guid.NewGuid(), $"Peer:{peerId.Id}", name, arg);
        }

        internal sealed class PeerApiFactory : FSharpFunc<Shared.Client.PeerId, IPeerAPI>
        {
            public IPublisher pClient;
            public Dictionary<Guid, Tuple<FSharpFunc<object, Unit>, FSharpFunc<Exception, Unit>>> callbackDictionary;

            internal PeerApiFactory(IPublisher pClient, Dictionary<Guid, Tuple<FSharpFunc<object, Unit>, FSharpFunc<Exception, Unit>>> callbackDictionary)
            {
                this.pClient = pClient;
                this.callbackDictionary = callbackDictionary;
            }

            /// <summary>
            /// Builds a new IPeerAPI on every call. All five operations, ListEntries, GetEntryInfo,
            /// PathOperations, SharePath and Ping, are bound to the same publisher, callback table
            /// and peer.
            /// </summary>
            public override IPeerAPI Invoke(Shared.Client.PeerId peerId)
            {
                return new IPeerAPI(
                    CreateRemoteCall<Tuple<int, int, string, string, string, bool, bool>, Tuple<string, Shared.EntryMetadata>[]>(pClient, callbackDictionary, peerId, "ListEntries"),
                    CreateRemoteCall<string, FSharpOption<Shared.EntryMetadata>>(pClient, callbackDictionary, peerId, "GetEntryInfo"),
                    CreateRemoteCall<PeerPathOperations, bool>(pClient, callbackDictionary, peerId, "PathOperations"),
                    CreateRemoteCall<string, Tuple<string, Guid, FSharpList<Shared.ShareMember>>>(pClient, callbackDictionary, peerId, "SharePath"),
                    CreateRemoteCall<Unit, Unit>(pClient, callbackDictionary, peerId, "Ping")
                );
            }
        }

        internal sealed class TimerElapsedAdder : FSharpFunc<ElapsedEventHandler, Unit>
        {
            public Timer timer;

            internal TimerElapsedAdder(Timer timer)
            {
                this.timer = timer;
            }

            /// <summary>
            /// Subscribes the given delegate to the timer; TimerElapsedRemover below is its
            /// counterpart for taking it off.
            /// </summary>
            public override Unit Invoke(ElapsedEventHandler eventDelegate)
            {
                timer.Elapsed += eventDelegate;
                return null;
            }
        }

        internal sealed class TimerElapsedRemover : FSharpFunc<ElapsedEventHandler, Unit>
        {
            public Timer timer;

            internal TimerElapsedRemover(Timer timer)
            {
                this.timer = timer;
            }

            public override Unit Invoke(ElapsedEventHandler eventDelegate)
            {
                // Removal matches by delegate equality, so a handler is only detached when the
                // exact delegate that was added is passed back. A new one from
                // ElapsedHandlerFactory wraps a different adapter and would not match.
                timer.Elapsed -= eventDelegate;
                return null;
            }
        }

        internal sealed class ElapsedCallbackAdapter
        {
            public FSharpFunc<object, FSharpFunc<ElapsedEventArgs, Unit>> callback;

            public ElapsedCallbackAdapter(FSharpFunc<object, FSharpFunc<ElapsedEventArgs, Unit>> callback)
            {
                this.callback = callback;
            }

            internal void Invoke(object delegateArg0, ElapsedEventArgs delegateArg1)
            {
                // Bridges the two-parameter .NET event signature to the curried callback by
                // applying the sender first, then the event args.
                FSharpFunc<object, ElapsedEventArgs>.InvokeFast(callback, delegateArg0, delegateArg1);
            }
        }

        internal sealed class ElapsedHandlerFactory : FSharpFunc<FSharpFunc<object, FSharpFunc<ElapsedEventArgs, Unit>>, ElapsedEventHandler>
        {
            internal static readonly ElapsedHandlerFactory Factory = new ElapsedHandlerFactory();

            /// <summary>
            /// Each call allocates a new adapter and delegate, so handlers produced by separate
            /// calls are distinct objects.
            /// </summary>
            public override ElapsedEventHandler Invoke(FSharpFunc<object, FSharpFunc<ElapsedEventArgs, Unit>> callback) =>
                new ElapsedEventHandler(new ElapsedCallbackAdapter(callback).Invoke);
        }

        [Serializable]
        internal sealed partial class ElapsedPublisher : FSharpFunc<ElapsedEventArgs, Unit>
        {
            public IPublisher pClient;

            internal ElapsedPublisher(IPublisher pClient)
            {
                // Only the publisher is stored; the instance holds no timer or callback table.
                this.pClient = pClient;
            }
        }
    }
}
