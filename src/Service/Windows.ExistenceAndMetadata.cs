using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using DokanNet;
using static WelsaRen.CoreTypes;
using static WelsaRen.Dependencies;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Service;
using Shared;

namespace Service
{
    internal static partial class Windows
    {
        internal sealed partial class DirectoryRebindContinuation : FSharpFunc<AsyncActivation<Tuple<bool, bool>>, AsyncReturn>
        {
            /// <summary>
            /// Runs the stored computation and passes its bool to the stored binder within the same
            /// async context.
            /// </summary>
            public override AsyncReturn Invoke(AsyncActivation<Tuple<bool, bool>> ctxt)
            {
                return AsyncPrimitives.Bind<Tuple<bool, bool>, bool>(ctxt, computation, binder);
            }
        }

        /// <summary>
        /// Body of the existence check for one path. It runs under a Delay, so anything it throws,
        /// including from Split or EndsWith, reaches the TryWith handler.
        /// </summary>
        [Serializable]
        internal sealed class ExistenceCheckAsync : FSharpFunc<Unit, FSharpAsync<Tuple<bool, bool>>>
        {
            public QuickFileService @this;
            public string fileName;
            public ICacheEntry entry;

            public override FSharpAsync<Tuple<bool, bool>> Invoke(Unit unitVar)
            {
                // Set when the cache runs this factory. The entry then stays alive while it is
                // read at least every 15 seconds.
                entry.SlidingExpiration = TimeSpan.FromSeconds(15d);
                // Order matters: the first three checks short-circuit every name that Split would
                // reduce to an empty array, where Last would throw. "docs/report.pdf" is checked
                // as a file, while "docs/archive", "docs/" and "/" are checked as folders.
                bool looksLikeDirectory =
                    fileName.EndsWith('/')
                    || string.Equals(fileName, "")
                    || string.Equals(fileName, "/")
                    || !ArrayModule.Last(fileName.Split('/', StringSplitOptions.RemoveEmptyEntries)).Contains('.');
                // The guess only picks which store query runs first; its bool result is handed to
                // the binder, which builds the final pair.
                if (looksLikeDirectory)
                {
                    FSharpAsync<bool> directoryExists = ((IFileSystem)@this.coreClient.Model.dds).DirectoryExists(fileName);
                    FSharpFunc<bool, FSharpAsync<Tuple<bool, bool>>> directoryBinder = new CheckFileExistsOperation(@this, fileName);
                    return AsyncPrimitives.MakeAsync<Tuple<bool, bool>>(new ExistsRebindContinuation(directoryExists, directoryBinder));
                }
                FSharpAsync<bool> fileExists = ((IFileSystem)@this.coreClient.Model.dds).FileExists(fileName);
                FSharpFunc<bool, FSharpAsync<Tuple<bool, bool>>> fileBinder = new CheckDirectoryExistsOperation(@this, fileName);
                return AsyncPrimitives.MakeAsync<Tuple<bool, bool>>(new DirectoryRebindContinuation(fileExists, fileBinder));
            }
        }

        /// <summary>
        /// Completes an async step with a fixed pair and no further work.
        /// </summary>
        [Serializable]
        internal sealed class ReturnTupleResult : FSharpFunc<AsyncActivation<Tuple<bool, bool>>, AsyncReturn>
        {
            public Tuple<bool, bool> value;

            internal ReturnTupleResult(Tuple<bool, bool> value)
            {
                this.value = value;
            }

            public override AsyncReturn Invoke(AsyncActivation<Tuple<bool, bool>> ctxt)
            {
                return AsyncActivation<Tuple<bool, bool>>.Success(ctxt, value);
            }
        }

        [Serializable]
        internal sealed class ExceptionToFallback : FSharpFunc<Exception, FSharpOption<FSharpAsync<Tuple<bool, bool>>>>
        {
            public ICacheEntry entry;

            internal ExceptionToFallback(ICacheEntry entry)
            {
                this.entry = entry;
            }

            public override FSharpOption<FSharpAsync<Tuple<bool, bool>>> Invoke(Exception exn)
            {
                // Always returns Some, so TryWith never rethrows. Every failure becomes whatever
                // the fallback produces for this entry.
                return FSharpOption<FSharpAsync<Tuple<bool, bool>>>.Some(Windows.HandleEntryFailureAsync(entry, exn));
            }
        }

        [Serializable]
        internal sealed class TryWithTupleAsync : FSharpFunc<AsyncActivation<Tuple<bool, bool>>, AsyncReturn>
        {
            public ICacheEntry entry;
            public FSharpAsync<Tuple<bool, bool>> computation;

            internal TryWithTupleAsync(ICacheEntry entry, FSharpAsync<Tuple<bool, bool>> computation)
            {
                this.entry = entry;
                this.computation = computation;
            }

            public override AsyncReturn Invoke(AsyncActivation<Tuple<bool, bool>> ctxt)
            {
                return AsyncPrimitives.TryWith<Tuple<bool, bool>>(ctxt, computation, new ExceptionToFallback(entry));
            }
        }

        /// <summary>
        /// Wraps the existence check so that any failure goes to the fallback handler for this
        /// cache entry.
        /// </summary>
        [Serializable]
        internal sealed class DelayedExistenceCheck : FSharpFunc<Unit, FSharpAsync<Tuple<bool, bool>>>
        {
            public QuickFileService @this;
            public string fileName;
            public ICacheEntry entry;

            public override FSharpAsync<Tuple<bool, bool>> Invoke(Unit unitVar)
            {
                // Delay defers the body until the TryWith below starts it. Without it, a
                // synchronous throw would escape the handler.
                FSharpAsync<Tuple<bool, bool>> check = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Tuple<bool, bool>>(
                    new ExistenceCheckAsync { @this = @this, fileName = fileName, entry = entry });
                return AsyncPrimitives.MakeAsync<Tuple<bool, bool>>(new TryWithTupleAsync(entry, check));
            }
        }

        /// <summary>
        /// Cache factory for the existence pair. The ICacheEntry is threaded down so the check can
        /// set its expiration.
        /// </summary>
        [Serializable]
        internal sealed class ExistenceTaskFactory
        {
            public QuickFileService @this;
            public string fileName;

            internal ExistenceTaskFactory(QuickFileService @this, string fileName)
            {
                this.@this = @this;
                this.fileName = fileName;
            }

            internal Task<Tuple<bool, bool>> Invoke(ICacheEntry entry)
            {
                FSharpAsync<Tuple<bool, bool>> check = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Tuple<bool, bool>>(
                    new DelayedExistenceCheck { @this = @this, fileName = fileName, entry = entry });
                // StartImmediateAsTask runs on the calling thread up to the first real await. With
                // no token, the check cannot be cancelled from here.
                return FSharpAsync.StartImmediateAsTask<Tuple<bool, bool>>(check, FSharpOption<CancellationToken>.None);
            }
        }

        [Serializable]
        internal sealed class ReturnFileInfoOption : FSharpFunc<AsyncActivation<FSharpOption<FileInformation>>, AsyncReturn>
        {
            public FSharpOption<FileInformation> value;

            internal ReturnFileInfoOption(FSharpOption<FileInformation> value)
            {
                this.value = value;
            }

            public override AsyncReturn Invoke(AsyncActivation<FSharpOption<FileInformation>> ctxt)
            {
                return AsyncActivation<FSharpOption<FileInformation>>.Success(ctxt, value);
            }
        }

        [Serializable]
        internal sealed class ReturnMetadata : FSharpFunc<AsyncActivation<FileMetaData>, AsyncReturn>
        {
            public FileMetaData fInfo;

            internal ReturnMetadata(FileMetaData fInfo)
            {
                this.fInfo = fInfo;
            }

            public override AsyncReturn Invoke(AsyncActivation<FileMetaData> ctxt)
            {
                return AsyncActivation<FileMetaData>.Success(ctxt, fInfo);
            }
        }

        [Serializable]
        internal sealed class MetadataReturner : FSharpFunc<FileMetaData, FSharpAsync<FileMetaData>>
        {
            /// <summary>
            /// Stateless, so one shared instance serves every bind.
            /// </summary>
            internal static readonly MetadataReturner Instance = new MetadataReturner();

            internal MetadataReturner()
            {
            }

            /// <summary>
            /// Returns the metadata unchanged. The bind that uses it yields exactly what
            /// GetFileMetadata produced.
            /// </summary>
            public override FSharpAsync<FileMetaData> Invoke(FileMetaData fInfo)
            {
                return AsyncPrimitives.MakeAsync<FileMetaData>(new ReturnMetadata(fInfo));
            }
        }

        [Serializable]
        internal sealed class MetadataBindAsync : FSharpFunc<AsyncActivation<FileMetaData>, AsyncReturn>
        {
            public FSharpAsync<FileMetaData> computation;
            public FSharpFunc<FileMetaData, FSharpAsync<FileMetaData>> binder;

            internal MetadataBindAsync(FSharpAsync<FileMetaData> computation, FSharpFunc<FileMetaData, FSharpAsync<FileMetaData>> binder)
            {
                this.computation = computation;
                this.binder = binder;
            }

            public override AsyncReturn Invoke(AsyncActivation<FileMetaData> ctxt)
            {
                return AsyncPrimitives.Bind<FileMetaData, FileMetaData>(ctxt, computation, binder);
            }
        }

        /// <summary>
        /// Fetches metadata for one path. It runs inside TryWithMetadataAsync through
        /// DelayedMetadataFetch, so its failures reach the metadata fallback.
        /// </summary>
        [Serializable]
        internal sealed class FetchMetadataAsync : FSharpFunc<Unit, FSharpAsync<FileMetaData>>
        {
            public QuickFileService @this;
            public string fileName;
            public ICacheEntry entry;

            public override FSharpAsync<FileMetaData> Invoke(Unit unitVar)
            {
                // Shorter than the 15 seconds used for the existence pair, so sizes and times are
                // refreshed more often than the file/folder answer.
                entry.SlidingExpiration = TimeSpan.FromSeconds(10d);
                FSharpAsync<FileMetaData> metadata = ((IFileSystem)@this.coreClient.Model.dds).GetFileMetadata(fileName);
                FSharpFunc<FileMetaData, FSharpAsync<FileMetaData>> binder = MetadataReturner.Instance;
                return AsyncPrimitives.MakeAsync<FileMetaData>(new MetadataBindAsync(metadata, binder));
            }
        }

        [Serializable]
        internal sealed class ConstantMetadata : FSharpFunc<AsyncActivation<FileMetaData>, AsyncReturn>
        {
            public FileMetaData value;

            internal ConstantMetadata(FileMetaData value)
            {
                this.value = value;
            }

            public override AsyncReturn Invoke(AsyncActivation<FileMetaData> ctxt)
            {
                return AsyncActivation<FileMetaData>.Success(ctxt, value);
            }
        }

        [Serializable]
        internal sealed class MetadataFaultHandler : FSharpFunc<Exception, FSharpOption<FSharpAsync<FileMetaData>>>
        {
            public ICacheEntry entry;

            internal MetadataFaultHandler(ICacheEntry entry)
            {
                this.entry = entry;
            }

            public override FSharpOption<FSharpAsync<FileMetaData>> Invoke(Exception exn)
            {
                // Always Some, so no metadata error propagates; the fallback's result stands in
                // for the fetch.
                return FSharpOption<FSharpAsync<FileMetaData>>.Some(Windows.HandleMetadataErrorAsync(entry, exn));
            }
        }

        [Serializable]
        internal sealed class TryWithMetadataAsync : FSharpFunc<AsyncActivation<FileMetaData>, AsyncReturn>
        {
            public ICacheEntry entry;
            public FSharpAsync<FileMetaData> computation;

            internal TryWithMetadataAsync(ICacheEntry entry, FSharpAsync<FileMetaData> computation)
            {
                this.entry = entry;
                this.computation = computation;
            }

            public override AsyncReturn Invoke(AsyncActivation<FileMetaData> ctxt)
            {
                return AsyncPrimitives.TryWith<FileMetaData>(ctxt, computation, new MetadataFaultHandler(entry));
            }
        }

        [Serializable]
        internal sealed class DelayedMetadataFetch : FSharpFunc<Unit, FSharpAsync<FileMetaData>>
        {
            public QuickFileService @this;
            public string fileName;
            public ICacheEntry entry;

            public override FSharpAsync<FileMetaData> Invoke(Unit unitVar)
            {
                // Delay again keeps the setup in FetchMetadataAsync, including the cast and the
                // VFS call, under the handler.
                FSharpAsync<FileMetaData> fetch = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<FileMetaData>(
                    new FetchMetadataAsync { @this = @this, fileName = fileName, entry = entry });
                return AsyncPrimitives.MakeAsync<FileMetaData>(new TryWithMetadataAsync(entry, fetch));
            }
        }

        /// <summary>
        /// Cache factory for file metadata, mirroring ExistenceTaskFactory.
        /// </summary>
        [Serializable]
        internal sealed class MetadataTaskFactory
        {
            public QuickFileService @this;
            public string fileName;

            internal MetadataTaskFactory(QuickFileService @this, string fileName)
            {
                this.@this = @this;
                this.fileName = fileName;
            }

            internal Task<FileMetaData> Invoke(ICacheEntry entry)
            {
                FSharpAsync<FileMetaData> fetch = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<FileMetaData>(
                    new DelayedMetadataFetch { @this = @this, fileName = fileName, entry = entry });
                // Starts on the calling thread with no cancellation token, as for the existence
                // pair.
                return FSharpAsync.StartImmediateAsTask<FileMetaData>(fetch, FSharpOption<CancellationToken>.None);
            }
        }

        [Serializable]
        internal sealed class EmptyFileInfoResult : FSharpFunc<AsyncActivation<FSharpOption<FileInformation>>, AsyncReturn>
        {
            public FSharpOption<FileInformation> value;

            internal EmptyFileInfoResult(FSharpOption<FileInformation> value)
            {
                this.value = value;
            }

            public override AsyncReturn Invoke(AsyncActivation<FSharpOption<FileInformation>> ctxt)
            {
                return AsyncActivation<FSharpOption<FileInformation>>.Success(ctxt, value);
            }
        }

        [Serializable]
        internal sealed class FileInfoResult : FSharpFunc<AsyncActivation<FSharpOption<FileInformation>>, AsyncReturn>
        {
            public FSharpOption<FileInformation> value;

            internal FileInfoResult(FSharpOption<FileInformation> value)
            {
                this.value = value;
            }

            public override AsyncReturn Invoke(AsyncActivation<FSharpOption<FileInformation>> ctxt)
            {
                return AsyncActivation<FSharpOption<FileInformation>>.Success(ctxt, value);
            }
        }

        /// <summary>
        /// Turns cached metadata into the details Dokan shows for a file. A null metadata means no
        /// details.
        /// </summary>
        [Serializable]
        internal sealed class FileInfoBuilder : FSharpFunc<FileMetaData, FSharpAsync<FSharpOption<FileInformation>>>
        {
            public QuickFileService @this;
            public IDokanFileInfo info;
            public string fileName;

            internal FileInfoBuilder(QuickFileService @this, IDokanFileInfo info, string fileName)
            {
                this.@this = @this;
                this.info = info;
                this.fileName = fileName;
            }

            public override FSharpAsync<FSharpOption<FileInformation>> Invoke(FileMetaData fInfo)
            {
                // Returns None before touching info, so a null result leaves the Dokan context as
                // it was.
                if (fInfo is null)
                {
                    return AsyncPrimitives.MakeAsync<FSharpOption<FileInformation>>(
                        new EmptyFileInfoResult(FSharpOption<FileInformation>.None));
                }
                // This path only ever describes files; folders are not built here.
                info.IsDirectory = false;
                CoreModel model = @this.coreClient.Model;
                FileInformation fileInformation = default(FileInformation);
                // The display name comes from the mount-normalized path rather than the raw path
                // Dokan passed in.
                fileInformation.FileName = WelsaRen.Config.nameFromPath(model.dds.GetMountNormalizedPath(fileName));
                // No Directory or ReadOnly flag is set.
                fileInformation.Attributes = FileAttributes.NotContentIndexed | FileAttributes.Archive;
                // Local time of this call, so it changes on every lookup and is not read from the
                // store.
                fileInformation.LastAccessTime = DateTime.Now;
                // Creation and last-write time both reuse LastModified.
                fileInformation.CreationTime = fInfo.LastModified;
                // Length is taken from the metadata Size as given.
                fileInformation.Length = fInfo.Size;
                fileInformation.LastWriteTime = fInfo.LastModified;
                return AsyncPrimitives.MakeAsync<FSharpOption<FileInformation>>(
                    new FileInfoResult(FSharpOption<FileInformation>.Some(fileInformation)));
            }
        }

        [Serializable]
        internal sealed class BindMetadataToFileInfo : FSharpFunc<AsyncActivation<FSharpOption<FileInformation>>, AsyncReturn>
        {
            public FSharpAsync<FileMetaData> computation;
            public FSharpFunc<FileMetaData, FSharpAsync<FSharpOption<FileInformation>>> binder;

            internal BindMetadataToFileInfo(FSharpAsync<FileMetaData> computation, FSharpFunc<FileMetaData, FSharpAsync<FSharpOption<FileInformation>>> binder)
            {
                this.computation = computation;
                this.binder = binder;
            }

            public override AsyncReturn Invoke(AsyncActivation<FSharpOption<FileInformation>> ctxt)
            {
                // Binds the metadata fetch to FileInfoBuilder, so a fetch failure never reaches
                // the builder.
                return AsyncPrimitives.Bind<FSharpOption<FileInformation>, FileMetaData>(ctxt, computation, binder);
            }
        }

        [Serializable]
        internal sealed class ReturnFileInfoOptionResult : FSharpFunc<AsyncActivation<FSharpOption<FileInformation>>, AsyncReturn>
        {
            public FSharpOption<FileInformation> value;

            internal ReturnFileInfoOptionResult(FSharpOption<FileInformation> value)
            {
                this.value = value;
            }

            public override AsyncReturn Invoke(AsyncActivation<FSharpOption<FileInformation>> ctxt)
            {
                return AsyncActivation<FSharpOption<FileInformation>>.Success(ctxt, value);
            }
        }

        [Serializable]
        internal sealed partial class ExistenceToFileInfoBinder : FSharpFunc<Tuple<bool, bool>, FSharpAsync<FSharpOption<FileInformation>>>
        {
            /// <summary>
            /// The existence pair is handed to this binder to produce the file details.
            /// </summary>
            public QuickFileService @this;
            public IDokanFileInfo info;
            public string fileName;

            internal ExistenceToFileInfoBinder(QuickFileService @this, IDokanFileInfo info, string fileName)
            {
                this.@this = @this;
                this.info = info;
                this.fileName = fileName;
            }
        }
    }
}
