using System;
using System.IO;
using System.Linq;
using FSharp.Control;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Entry = System.Tuple<string, Shared.EntryMetadata>;
using Entries = FSharp.Control.IAsyncEnumerable<System.Tuple<string, Shared.EntryMetadata>>;

namespace WelsaRen
{
  /// <summary>The file systems over this device's own folders.</summary>
  [CompilationMapping(SourceConstructFlags.Module)]
  public static class FileSystem
  {
    /// <summary>
    /// The file system over the local folder at path (a drive, or the download folder). Its paths
    /// are relative to that folder: "/docs/a.txt" is path/docs/a.txt. onChange is called after
    /// each change made through it.
    /// </summary>
    [CompilationArgumentCounts(new int[] { 1, 1 })]
    public static Dependencies.IFileSystem FS(string path, FSharpFunc<Unit, Unit> onChange) => new FolderFS(path, onChange);

    [Serializable]
    internal sealed class FolderFS : Dependencies.IFileSystem
    {
      internal string root;
      internal FSharpFunc<Unit, Unit> onChange;

      internal FolderFS(string root, FSharpFunc<Unit, Unit> onChange)
      {
        this.root = root;
        this.onChange = onChange;
      }

      static FSharpAsyncBuilder builder => ExtraTopLevelOperators.DefaultAsyncBuilder;

      static FSharpFunc<T, TResult> fn<T, TResult>(Converter<T, TResult> f) => FSharpFunc<T, TResult>.FromConverter(f);

      static FSharpAsync<T> delay<T>(Func<FSharpAsync<T>> body) => builder.Delay(fn<Unit, FSharpAsync<T>>(unitVar => body()));

      /// <summary>Runs a change on the disk, then tells onChange.</summary>
      FSharpAsync<Unit> change(Action body) => delay(() =>
      {
        body();
        onChange.Invoke(null);
        return builder.Zero();
      });

      /// <summary>"/docs/a.txt" under root, with this system's separators.</summary>
      internal string full(string path) =>
        Path.Combine(root, path.TrimStart('/').Replace('/', Path.DirectorySeparatorChar));

      /// <summary>The path of a file or folder under root, as "/docs/a.txt".</summary>
      internal string relative(string fullPath) =>
        "/" + Path.GetRelativePath(root, fullPath).Replace(Path.DirectorySeparatorChar, '/');

      static Shared.FileMetaData metadata(FileInfo info) =>
        new Shared.FileMetaData(info.Name, info.Length, OptionModule.DefaultValue<string>("", Config.tryFileMimeType(info.Name)), info.LastWriteTimeUtc);

      FSharpAsync<bool> Dependencies.IFileSystem.FileExists(string path) => delay(() => builder.Return(File.Exists(full(path))));

      /// <summary>A missing file throws FileNotFoundException when the async runs.</summary>
      FSharpAsync<Shared.FileMetaData> Dependencies.IFileSystem.GetFileMetadata(string path) =>
        delay(() => builder.Return(metadata(new FileInfo(full(path)))));

      /// <summary>An existing target is never overwritten: the copy throws instead.</summary>
      FSharpAsync<Unit> Dependencies.IFileSystem.CopyFile(string pathFrom, string pathTo) => change(() => File.Copy(full(pathFrom), full(pathTo)));

      FSharpAsync<Unit> Dependencies.IFileSystem.MoveFile(string pathFrom, string pathTo) => change(() => File.Move(full(pathFrom), full(pathTo)));

      FSharpAsync<Unit> Dependencies.IFileSystem.DeleteFile(string path) => change(() => File.Delete(full(path)));

      /// <summary>A new empty file; an existing one throws IOException.</summary>
      FSharpAsync<Unit> Dependencies.IFileSystem.CreateFile(string path) => change(() => new FileStream(full(path), FileMode.CreateNew).Dispose());

      /// <summary>
      /// The file opened for reading and writing, unbuffered, so what is written is on the disk
      /// without a flush. It may be deleted or moved while open.
      /// </summary>
      FSharpAsync<Streams.IStream> Dependencies.IFileSystem.OpenFile(string path) => delay(() =>
      {
        string file = full(path);
        var stream = new FileStream(file, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite | FileShare.Delete, 1);
        return builder.Return<Streams.IStream>(new StreamExtensions.SystemStreamStream(stream, FSharpOption<string>.Some(file)));
      });

      FSharpAsync<bool> Dependencies.IFileSystem.DirectoryExists(string path) => delay(() => builder.Return(Directory.Exists(full(path))));

      FSharpAsync<Unit> Dependencies.IFileSystem.CreateDirectory(string path) => change(() => Directory.CreateDirectory(full(path)));

      /// <summary>
      /// The folders and files in a folder (a file lists as itself), those whose name holds filter
      /// (any case), with the contents of each folder after it when recursive, and sorted when
      /// sortBy is "Name", "Size" or "LastModified". Nothing is read until it is enumerated.
      /// </summary>
      Entries Dependencies.IFileSystem.EnumerateEntries(string path, [OptionalArgument] FSharpOption<int> pageSize, [OptionalArgument] FSharpOption<string> filter, [OptionalArgument] FSharpOption<string> sortBy, [OptionalArgument] FSharpOption<bool> isAsc, [OptionalArgument] FSharpOption<bool> recursive)
      {
        int pageSize1 = Operators.DefaultArg(pageSize, 100);
        string filter1 = Operators.DefaultArg(filter, "");
        string sortBy1 = Operators.DefaultArg(sortBy, "");
        bool isAsc1 = Operators.DefaultArg(isAsc, true);
        bool recursive1 = Operators.DefaultArg(recursive, false);
        Entries entries = AsyncSeqExtensions.asyncSeq.Delay(fn<Unit, Entries>(unitVar =>
        {
          var folder = new DirectoryInfo(full(path));
          if (!folder.Exists)
          {
            return AsyncSeq.singleton(new Entry(path, Shared.EntryMetadata.NewFile(metadata(new FileInfo(full(path))))));
          }
          var found = folder.EnumerateFileSystemInfos()
            .Where(info => info.Name.ToLower().Contains(filter1.ToLower()))
            .Select(info => info is FileInfo file
              ? new Entry(relative(file.FullName), Shared.EntryMetadata.NewFile(metadata(file)))
              : new Entry(relative(info.FullName), Shared.EntryMetadata.Folder));
          return AsyncSeq.ofSeq(found.ToArray());
        }));
        Entries expanded = recursive1
          ? AsyncSeq.collect(new Dependencies.ExpandEntry(this, pageSize1, filter1, sortBy1, isAsc1, recursive1), entries)
          : entries;
        FSharpFunc<Entries, Entries> sort = sortBy1 switch
        {
          "Name" => Dependencies.FlattenAndSortBy(isAsc1, Dependencies.SortByNamed),
          "Size" => Dependencies.FlattenAndSortBy(isAsc1, Dependencies.SortBySize),
          "LastModified" => Dependencies.FlattenAndSortBy(isAsc1, Dependencies.SortByModified),
          _ => Dependencies.PassThrough
        };
        return sort.Invoke(expanded);
      }

      /// <summary>Only an empty folder is deleted; one with contents throws IOException.</summary>
      FSharpAsync<Unit> Dependencies.IFileSystem.DeleteDirectory(string path) => change(() => Directory.Delete(full(path)));

      FSharpAsync<Unit> Dependencies.IFileSystem.MoveDirectory(string pathFrom, string pathTo) => change(() => Directory.Move(full(pathFrom), full(pathTo)));

      FSharpAsync<Unit> Dependencies.IFileSystem.SetFileLength(string path, long length) => change(() =>
      {
        using var stream = new FileStream(full(path), FileMode.Open, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete);
        stream.SetLength(length);
      });

      /// <summary>The folder's own name ("C" for "C:\"), or "" for a root such as "/".</summary>
      string Dependencies.IFileSystem.Name() => (root ?? "").TrimEnd('/', '\\').Split('/', '\\').Last().TrimEnd(':');

      string Dependencies.IFileSystem.NativePath() => root;

      void IDisposable.Dispose()
      {
      }
    }
  }
}
