/*
 * Routes file operations to the storage backend that getFS picks for each path, wrapping every
 * call in F# async workflows. Most operations first run the asynchronous pathResolver step for the
 * path and only then bind to the chosen backend's operation. MoveFileVFS resolves both paths
 * before comparing their backends. The directory listing, size and loop-flag queries skip the
 * resolver step.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Control;
using Streams;
using IUtils;
using static IUtils.Logging;
using static Microsoft.FSharp.Core.OptionModule;

namespace WelsaRen;

public static partial class Dependencies
{
    public partial class VFS
    {
        /// <summary>
        /// Calls the curried pathResolver function with this instance, the path and false, yielding
        /// an async of unit to chain later steps on.
        /// </summary>
        private FSharpAsync<Unit> PathResolver(string path) => FSharpFunc<VFS, string>.InvokeFast(pathResolver, this, path, false);

        public FSharpAsync<IStream> OpenFileReadVFS(string path) => PathResolver(path).Bind(_ => GetValue(getFS(path)).OpenFile(path));
        public FSharpAsync<FSharpOption<IStream>> GetFileChunkVFS(string path, long start, long end)
        {
            // Logs the requested byte range before the async chain starts, so it is logged even if
            // the returned async never runs.
            Logger.Singleton.Info($"{path} {start} {end}");
            return PathResolver(path).Bind(_ => GetValue(getFS(path)).GetFileChunk(path, start, end));
        }

        public FSharpAsync<bool> CreateDirectoryVFS(string path) => PathResolver(path).Bind(_ => GetValue(getFS(path)).CreateDirectory(path));
        public FSharpAsync<Unit> WriteFileVFS(string path, IStream data) => PathResolver(path).Bind(_ => GetValue(getFS(path)).WriteFile(path, data));
        public FSharpAsync<Unit> CreateFileVFS(string path) => PathResolver(path).Bind(_ => GetValue(getFS(path)).CreateFile(path));
        public FSharpAsync<Unit> DeleteFileVFS(string path) => PathResolver(path).Bind(_ => GetValue(getFS(path)).DeleteFile(path));
        /// <summary>
        /// The source path is resolved before the target, and backend lookup happens only after
        /// both steps finish.
        /// </summary>
        public FSharpAsync<Unit> MoveFileVFS(string pathFrom, string pathTo) =>
            PathResolver(pathFrom).Bind(_ => PathResolver(pathTo)).Bind(_ =>
            {
                var fromFSMaybe = getFS(pathFrom);
                var toFSMaybe = getFS(pathTo);

                // F# None is null at runtime, so either pattern fails when getFS returns None for
                // that path.
                if(fromFSMaybe is FSharpOption<IFileSystem> fromFS && toFSMaybe is FSharpOption<IFileSystem> toFS)
                {
                    // When both paths map to the same backend, that backend's own MoveFile handles
                    // the move.
                    if(fromFS.Value.Equals(toFS.Value))
                    {
                        return fromFS.Value.MoveFile(pathFrom, pathTo);
                    }
                    else
                    {
                        // Different storages: the source is opened and its stream written to the
                        // target, then the source is deleted.
                        return fromFS.Value.OpenFile(pathFrom).Bind(s => toFS.Value.WriteFile(pathTo, s).Bind(_ => { s.Dispose(); return fromFS.Value.DeleteFile(pathFrom); }));
                    }
                }
                else
                {
                    // Thrown inside the bound step, so the failure surfaces when the returned
                    // async runs, not when MoveFileVFS is called.
                    throw new System.Exception("One or more FS do not exist");
                }
            });

        public FSharpAsync<bool> GetLoopingVFS()
        {
            return Async.Return(true);
        }

        public FSharpAsync<bool> GetNotLoopingVFS()
        {
            return Async.Return(false);
        }

        public FSharpAsync<bool> DirExistsVFS(string path)
        {
            try
            {
                // True only when getFS yields Some; an exception thrown by getFS itself also gives
                // false.
                return Async.Return(getFS(path) is FSharpOption<IFileSystem>);
            }
            catch
            {
                return Async.Return(false);
            }
        }

        public FSharpAsync<List<string>> GetFilesInDirVFS(string path)
        {
            // Keeps keys starting with the path plus one slash, so "docs/" and "docs" both match
            // "docs/a.txt" and nested "docs/sub/b.txt", but not "docsX/a".
            return GetValue(getFS(path)).GetFiles().Map(
                options => options.Where(
                    key => key.StartsWith(path.TrimEnd('/') + "/")).ToList());
        }

        public FSharpAsync<long> GetFileSizeVFS(string path)
        {
            IFileSystem fs = GetValue(getFS(path));

            return fs.GetFileSize(path);
        }
    }
}
