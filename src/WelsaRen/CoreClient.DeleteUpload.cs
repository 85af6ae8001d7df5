/*
 * Deletes or uploads entries in the model's dds storage through F# async workflows built by hand
 * with DefaultAsyncBuilder binds, and each workflow yields an empty string once it has finished.
 * deleteFile first asks whether the path is a directory and then picks directory or file deletion.
 * uploadFile makes sure the target exists, then copies a local file into it.
 */
using System.IO;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using static WelsaRen.CoreTypes;
using static Microsoft.FSharp.Core.ExtraTopLevelOperators;

namespace WelsaRen;

public static partial class CoreClient
{
    /// <summary>
    /// Awaits DirectoryExists(path): true runs DeleteDirectory and false runs DeleteFile, so any
    /// path that is not a directory goes to DeleteFile. The result is a cold FSharpAsync, so
    /// nothing is deleted until a caller starts or awaits it.
    /// </summary>
    public static FSharpAsync<string> deleteFile(ICoreClient<CoreModel,CoreMsg> coreClient, string path) =>
        DefaultAsyncBuilder.Bind(coreClient.Model.dds.DirectoryExists(path),
            FSharpFunc<bool, FSharpAsync<string>>.FromConverter(isFolder =>
                DefaultAsyncBuilder.Bind((isFolder
                        ? DefaultAsyncBuilder.Bind(coreClient.Model.dds.DeleteDirectory(path),
                            FSharpFunc<Unit, FSharpAsync<Unit>>.FromConverter(_arg12 =>
                                DefaultAsyncBuilder.Return<Unit>(null)))
                        : DefaultAsyncBuilder.Bind(coreClient.Model.dds.DeleteFile(path),
                            FSharpFunc<Unit, FSharpAsync<Unit>>.FromConverter(_arg16 =>
                                DefaultAsyncBuilder.Return<Unit>(null)))),
                    FSharpFunc<Unit, FSharpAsync<string>>.FromConverter(completion =>
                        DefaultAsyncBuilder.Delay(
                            FSharpFunc<Unit, FSharpAsync<string>>.FromConverter(unitVar =>
                                DefaultAsyncBuilder.Return("")))))));

    /// <summary>
    /// Awaits FileExists(ogpath) and calls CreateFile only when it returns false, otherwise using
    /// Zero as a no-op. Delay keeps File.OpenRead(pathFrom) from running until that step, so a
    /// missing source throws after the target may already have been created. Both Using scopes
    /// dispose their streams on success or failure, the target before the source.
    /// </summary>
    public static FSharpAsync<string> uploadFile(ICoreClient<CoreModel,CoreMsg> coreClient, string pathFrom, string ogpath) =>
        DefaultAsyncBuilder.Bind(coreClient.Model.dds.FileExists(ogpath),
            FSharpFunc<bool, FSharpAsync<string>>.FromConverter(fExists =>
                DefaultAsyncBuilder.Bind((!fExists
                        ? DefaultAsyncBuilder.Bind(coreClient.Model.dds.CreateFile(ogpath),
                            FSharpFunc<Unit, FSharpAsync<Unit>>.FromConverter(_arg12 =>
                                DefaultAsyncBuilder.Return<Unit>(null)))
                        : DefaultAsyncBuilder.Zero()),
                    FSharpFunc<Unit, FSharpAsync<string>>.FromConverter(completion =>
                        DefaultAsyncBuilder.Delay(
                            FSharpFunc<Unit, FSharpAsync<string>>.FromConverter(unitVar =>
                                DefaultAsyncBuilder.Using(new StreamExtensions.SystemStreamStream(File.OpenRead(pathFrom), null),
                                    FSharpFunc<StreamExtensions.SystemStreamStream, FSharpAsync<string>>.FromConverter(fromStream =>
                                        DefaultAsyncBuilder.Bind(coreClient.Model.dds.OpenFile(ogpath),
                                            FSharpFunc<Streams.IStream, FSharpAsync<string>>.FromConverter(toStream =>
                                                DefaultAsyncBuilder.Using(toStream,
                                                    FSharpFunc<Streams.IStream, FSharpAsync<string>>.FromConverter(openedStream =>
                                                        DefaultAsyncBuilder.Bind(fromStream.CopyToAsync(openedStream, null, null,
                                                                null, null,
                                                                null),
                                                            FSharpFunc<Unit, FSharpAsync<string>>.FromConverter(_arg16 =>
                                                                DefaultAsyncBuilder.Return("")))))))))))))));
}
