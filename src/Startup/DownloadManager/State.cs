using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Microsoft.AspNetCore.Http.Connections.Client;
using Microsoft.AspNetCore.SignalR.Client;

namespace Startup.DownloadManager {
    /// <summary>
    /// Process-wide static state, shared by every caller; nothing here locks, so callers must
    /// coordinate concurrent access.
    /// </summary>
    static class State
    {
        /// <summary>
        /// Keyed by download Guid; a duplicate Guid makes Add throw, while the indexer overwrites
        /// silently.
        /// </summary>
        internal static readonly Dictionary<Guid, CancellationTokenSource> cancellationSources = new Dictionary<Guid, CancellationTokenSource>();
        internal static int counter;
    }
}
