namespace Service;

using System;
using DokanNet;
using static WelsaRen.Dependencies;
using static WelsaRen.Streams;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Service;

internal static partial class Windows {
    /// <summary>
    /// Runs binder after computation finishes, through the F# async builder, so a C# lambda can be
    /// the continuation.
    /// </summary>
    private static FSharpAsync<TResult> Chain<T, TResult>(FSharpAsync<T> computation, Func<T, FSharpAsync<TResult>> binder) =>
        ExtraTopLevelOperators.DefaultAsyncBuilder.Bind(
            computation,
            FSharpFunc<T, FSharpAsync<TResult>>.FromConverter(new Converter<T, FSharpAsync<TResult>>(binder)));

    [Serializable]
    internal sealed class OpenOrRentStreamStep : FSharpFunc<Unit, FSharpAsync<bool>> {
        public QuickFileService @this;
        public string fileName;
        public byte[] buffer;
        public long offset;
        public IDokanFileInfo info;
        public FSharpRef<FSharpOption<IStream>> rentedStream;

        internal OpenOrRentStreamStep(QuickFileService @this, string fileName, byte[] buffer, long offset, IDokanFileInfo info, FSharpRef<FSharpOption<IStream>> rentedStream) {
            this.@this = @this;
            this.fileName = fileName;
            this.buffer = buffer;
            this.offset = offset;
            this.info = info;
            this.rentedStream = rentedStream;
        }

        public override FSharpAsync<bool> Invoke(Unit unitVar) {
            string cleanedName = ServiceHelper.fileNameCleaner(@this.coreClient.Model, fileName);
            if (info.Context is ServiceHelper.Context context) {
                return Chain(context.RentStreamAsync(), rStream => {
                    // Stored in the shared ref so ReleaseAndRemoveFile, which gets the same ref,
                    // can find the rented stream.
                    rentedStream.contents = FSharpOption<IStream>.Some(rStream);
                    return Chain(rentedStream.contents.Value.FlushAsync(), _ => {
                        // The flush finishes before Position moves, so the write starts at offset.
                        rStream.Position = offset;
                        return Chain(rStream.WriteAsync(buffer), __ =>
                            Chain(context.ReturnStreamAsync(rentedStream.contents.Value), ___ =>
                                new ReleaseAndRemoveFile(@this, rentedStream, cleanedName).Invoke(null)));
                    });
                });
            }
            // With no held context, the file is opened here and disposed after the write. This
            // branch always yields true.
            return Chain(((IFileSystem)@this.coreClient.Model.dds).OpenFile(cleanedName), stream => {
                stream.Position = offset;
                return Chain(stream.WriteAsync(buffer), _ => {
                    stream.Dispose();
                    @this.removeAndParent(cleanedName);
                    return ExtraTopLevelOperators.DefaultAsyncBuilder.Return(true);
                });
            });
        }
    }
}
