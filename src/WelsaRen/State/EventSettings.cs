/*
 * Holds the process-wide flag that Event.checkJSON reads and writes, off by default.
 */
using System.Diagnostics;

namespace WelsaRen.State
{
    internal static class EventSettings
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static bool checkJson = false;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static int reserved = 0;
    }
}
