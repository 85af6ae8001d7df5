using System;
using System.Threading;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using static WelsaRen.CoreTypes;
using static WelsaRen.Streams;

/// <summary>
/// The drive's helpers: the handle context that lends one open stream to a handle's reads and
/// writes, the cleaning of the names the driver passes, and the peer the service is told to test.
/// </summary>
[CompilationMapping(SourceConstructFlags.Module)]
internal static class ServiceHelper
{
    /// <summary>
    /// None: the service runs no tests at start.
    /// </summary>
    internal static FSharpOption<string> runTests = null;

    /// <summary>
    /// A driver name ("\" for the root, "\docs\a.txt") as the virtual file system names it: "/"
    /// separated, "/" for the root, then from its normalized form to its mount path.
    /// </summary>
    internal static string fileNameCleaner(CoreModel model, string fileName)
    {
        string name = fileName.Replace('\\', '/');
        return model.dds.GetMountPathFromNormalizedPath(name == "" ? "/" : name);
    }

    /// <summary>
    /// The context of one open file handle. Its stream is opened on the first rent and kept until
    /// the handle is closed; a rent waits until the stream is returned, so one step at a time moves
    /// the stream's position.
    /// </summary>
    [Serializable]
    internal sealed class Context : IDisposable
    {
        public string FileName;
        public FSharpFunc<Unit, FSharpAsync<IStream>> openStream;
        public SemaphoreSlim gate = new SemaphoreSlim(1, 1);
        public IStream stream;

        internal Context(string fileName, FSharpFunc<Unit, FSharpAsync<IStream>> openStream)
        {
            this.FileName = fileName;
            this.openStream = openStream;
        }

        internal FSharpAsync<IStream> RentStreamAsync()
        {
            FSharpAsyncBuilder builder = ExtraTopLevelOperators.DefaultAsyncBuilder;
            return builder.Bind(FSharpAsync.AwaitTask(gate.WaitAsync()), FSharpFunc<Unit, FSharpAsync<IStream>>.FromConverter(_ =>
            {
                if (stream != null)
                {
                    return builder.Return(stream);
                }
                return builder.Bind(openStream.Invoke(null), FSharpFunc<IStream, FSharpAsync<IStream>>.FromConverter(opened =>
                {
                    stream = opened;
                    return builder.Return(opened);
                }));
            }));
        }

        internal FSharpAsync<Unit> ReturnStreamAsync(IStream rented)
        {
            return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(FSharpFunc<Unit, FSharpAsync<Unit>>.FromConverter(_ =>
            {
                gate.Release();
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
            }));
        }

        void IDisposable.Dispose()
        {
            if (stream != null)
            {
                stream.Dispose();
                stream = null;
            }
        }
    }
}
