/*
 * Holds assembly-wide static state: a lock object, an integer counter, a shared object list and
 * another integer.
 */
using System.Collections.Generic;

namespace Library.Eto
{
    internal static class WebRTCImplementation
    {
        internal static readonly object lockObj = new object();

        internal static int openProcesses = 0;
        internal static readonly List<object> shared = new List<object>();

        internal static int seqr;
    }
}
