using Microsoft.FSharp.Core;

namespace WelsaRen
{
    // TEMPORARY: CoreState.logEvent, read by the CoreClient files, until CoreState.cs comes into
    // the build (it holds the real one). Dropped at merge.
    public static partial class CoreState
    {
        public static FSharpFunc<Shared.EventType, Unit> logEvent { get; set; }
    }
}
