/*
 * Keeps process-wide static state, an optional selected name and an integer revision, both hidden
 * from debugger views.
 */
using System.Diagnostics;
using Microsoft.FSharp.Core;
namespace AsyncInterop {
    internal static class GlobalState {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static FSharpOption<string> SelectedName;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static int Revision;
        static GlobalState() {
            // F# represents None as null, so the name starts unselected.
            SelectedName = null;
        }
    }
}
