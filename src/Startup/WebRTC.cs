using System.Buffers;

namespace Startup
{
    using Microsoft.FSharp.Core;

    static class WebRTC {
        internal static readonly ArrayPool<byte> webRTCArrayPool = ArrayPool<byte>.Create();
        
        internal static int VirtaulMessageSelector = 0;
        
    }
}
