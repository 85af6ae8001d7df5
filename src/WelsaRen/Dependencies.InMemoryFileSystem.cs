/*
 * Keeps a whole file system in three dictionaries: file paths map to lists of byte blocks, folder
 * paths map to sets of entry names, and a third map holds file metadata. Every path first goes
 * through pathResolver, which gives it a single leading slash, so "a/b" and "//a/b" name the same
 * key. Most operations are F# asyncs built by delay, whose body runs under a lock on fileStore
 * when the async starts. OpenFile hands its stream the stored block list itself, and
 * GetFileMetadata and SetFileLength work through such a stream. EnumerateEntries builds a lazy
 * async sequence that filters, can recurse, and then sorts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FSharp.Control;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Entry = System.Tuple<string, Shared.EntryMetadata>;
using Entries = FSharp.Control.IAsyncEnumerable<System.Tuple<string, Shared.EntryMetadata>>;

namespace WelsaRen {


  public static partial class Dependencies {

  public class InMemoryFileSystem: IFileSystem {

    /// <summary>
    /// Maps a resolved file path to its content blocks; OpenFile passes this same list object to
    /// its stream, and delay locks on this dictionary.
    /// </summary>
    internal Dictionary<string, List<Memory<byte>>> fileStore;
    internal Dictionary<string, Shared.FileMetaData> metadataStore;
    /// <summary>
    /// Maps a resolved folder path to the set of names in it; the constructor seeds the root "/".
    /// </summary>
    internal Dictionary<string, FSharpSet<string>> folderStore;

    /// <summary>
    /// Starts empty but for the root folder "/", which files and folders are made in.
    /// </summary>
    public InMemoryFileSystem() {
      fileStore = new Dictionary<string, List<Memory<byte>>>();
      metadataStore = new Dictionary<string, Shared.FileMetaData>();
      folderStore = new Dictionary<string, FSharpSet<string>> { ["/"] = SetModule.Empty<string>() };
    }

    static FSharpAsyncBuilder builder => ExtraTopLevelOperators.DefaultAsyncBuilder;

    /// <summary>
    /// Wraps a C# delegate as an F# function so it can be passed to the F# async and AsyncSeq
    /// combinators.
    /// </summary>
    static FSharpFunc<T, TResult> fn<T, TResult>(Converter<T, TResult> f) =>
      FSharpFunc<T, TResult>.FromConverter(f);

    /// <summary>Runs body when the async starts, one at a time: the stores are plain dictionaries.</summary>
    FSharpAsync<T> delay<T>(Func<FSharpAsync<T>> body) =>
      builder.Delay(fn<Unit, FSharpAsync<T>>(unitVar => { lock (fileStore) { return body(); } }));

    static FSharpAsync<T> ret<T>(T value) => builder.Return(value);

    static FSharpAsync<Unit> done() => builder.Zero();

    /// <summary>
    /// Turns a sort direction and key into a sequence transform by handing both to SortedFilter.
    /// </summary>
    static FSharpFunc<Entries, Entries> attachComparison<TKey>(bool isAsc, FSharpFunc<Entry, TKey> key) =>
      SortedFilter(isAsc, key);

    /// <summary>
    /// The stored metadata with the length the file's stream has now.
    /// </summary>
    FSharpAsync<Shared.FileMetaData> deepCopyMetadata(Streams.IStream stream, string path) =>
      ret(InMemoryMetadataWithLength(this, path, stream.Length, null));

    FSharpAsync<bool> IFileSystem.FileExists(string path) =>
      delay(() => ret(fileStore.ContainsKey(pathResolver(path))));

    /// <summary>
    /// The existence check uses the resolved path, while OpenFile gets the original path and
    /// resolves it again; Using disposes the stream once metadata carrying its current length is
    /// built.
    /// </summary>
    FSharpAsync<Shared.FileMetaData> IFileSystem.GetFileMetadata(string ogPath) => delay(() => {
      var path = pathResolver(ogPath);
      checkFileExists(path);
      return builder.Bind(((IFileSystem) this).OpenFile(ogPath),
        fn<Streams.IStream, FSharpAsync<Shared.FileMetaData>>(stream =>
          builder.Using(stream, fn<Streams.IStream, FSharpAsync<Shared.FileMetaData>>(s => deepCopyMetadata(s, path)))));
    });

    FSharpAsync<Unit> IFileSystem.CopyFile(string pathFrom, string pathTo) => delay(() => {
      var fromPath = pathResolver(pathFrom);      
      checkFileExists(fromPath);
      
      // Each block is copied into a new array, so the copy shares no memory with the source.
      var fileMemoryList = fileStore[fromPath];

      // Clone the list

      var clone =  new List<Memory<byte>>(fileMemoryList.Select(m => new Memory<byte>(m.ToArray())));
      
      // Dictionary.Add throws when pathTo already names a file, leaving the source untouched.
      fileStore.Add(pathResolver(pathTo), clone);        
      return done();
    });

    FSharpAsync<Unit> IFileSystem.MoveFile(string pathFrom, string pathTo) => delay(() => {
      var path = pathResolver(pathFrom);
      var pathTo1 = pathResolver(pathTo);
      checkFileExists(path);
      
      // The block list moves as it is, with no copy.
      var fileMemoryList = fileStore[path];
      
      // Adding before removing means a taken target throws while the source key is still present;
      // moving a file onto its own path throws the same way.
      fileStore.Add(pathTo1, fileMemoryList);
      fileStore.Remove(path);
      return done();
    });

    FSharpAsync<Unit> IFileSystem.DeleteFile(string path) => delay(() => {
      // Remove on a missing key just returns false, so deleting an absent file does not throw.
      fileStore.Remove(pathResolver(path));
      return done();
    });

    FSharpAsync<Unit> IFileSystem.CreateFile(string path) => delay(() => {
      var p = pathResolver(path);
      if (fileStore.ContainsKey(p)) {
        throw new IOException("File already exists");
      }
      InMemoryCreateFile(this, p, null);
      return done();
    });

    FSharpAsync<Streams.IStream> IFileSystem.OpenFile(string path) => delay(() => {
      // Throws FileNotFoundException before the indexer below could throw KeyNotFoundException.
      checkFileExists(pathResolver(path));
      var memoryBlocks = fileStore[pathResolver(path)];
      
      return ret<Streams.IStream>(new Streams.MemoryStream(5000000, memoryBlocks));
    });

    FSharpAsync<bool> IFileSystem.DirectoryExists(string path) => delay(() => {
      return ret(folderStore.ContainsKey(pathResolver(path)));
    });

    FSharpAsync<Unit> IFileSystem.CreateDirectory(string path) => delay(() => {
      var p = pathResolver(path);
      if (folderStore.ContainsKey(p)) {
        throw new IOException("Directory already exists");
      }
      // A new folder starts with an empty name set and is added to its parent's set.
      InMemoryCreateFolder(this, p, null);
      return done();
    });

    Entries IFileSystem.EnumerateEntries(
      string path, [OptionalArgument] FSharpOption<int> pageSize, [OptionalArgument] FSharpOption<string> filter,
      [OptionalArgument] FSharpOption<string> sortBy, [OptionalArgument] FSharpOption<bool> isAsc,
      [OptionalArgument] FSharpOption<bool> recursive ) {
      
      var name = pathResolver(path);
      // Defaults are 100 per page, no filter, no sort, ascending and one level only; all of them
      // are passed on to nested calls.
      int pageSize1 = Operators.DefaultArg(pageSize, 100);
      string filter1 = Operators.DefaultArg(filter, "");
      string sortby1 = Operators.DefaultArg(sortBy, "");
      bool isAsc1 = Operators.DefaultArg(isAsc, true);
      bool recursive1 = Operators.DefaultArg(recursive, false);

      Entries entryOf(string entry) {
        // A child path with file content is reported as a file with its metadata; any other name
        // in the set is reported as a folder.
        if (fileStore.ContainsKey(entry)) {
          return AsyncSeqExtensions.asyncSeq.Bind(((IFileSystem) this).GetFileMetadata(entry),
            fn<Shared.FileMetaData, Entries>(metadata =>
              AsyncSeq.singleton(new Entry(entry, Shared.EntryMetadata.NewFile(metadata)))));
        }
        return AsyncSeq.singleton(new Entry(entry, Shared.EntryMetadata.Folder));
      }

      // All entries
      var entries = AsyncSeqExtensions.asyncSeq.Delay(fn<Unit, Entries>(unitVar => {

          // it's a folder - retrieve its child nodes
          if (folderStore.ContainsKey(name)) {
            return AsyncSeqExtensions.asyncSeq.For(folderStore[name], fn<string, Entries>(entryOf));
          }

          // A path that is not a folder is listed as a single file, and GetFileMetadata throws
          // FileNotFoundException if it is neither; the delayed body runs only when the sequence
          // is enumerated.
          return AsyncSeqExtensions.asyncSeq.Bind(((IFileSystem) this).GetFileMetadata(name),
            fn<Shared.FileMetaData, Entries>(metadata =>
              AsyncSeq.singleton(new Entry(name, Shared.EntryMetadata.NewFile(metadata)))));
        }));

      Entries entries1;
      if (string.IsNullOrEmpty(filter1)) {
        entries1 = entries;
      }
      else {
        entries1 = AsyncSeq.filter(fn<Entry, bool>(entry => {
          // Matches only the last path segment, case-insensitively: for "/docs/Report.txt" and
          // filter "rep", "report.txt" contains "rep", so the entry is kept.
          var segments = entry.Item1.Split('/', StringSplitOptions.RemoveEmptyEntries);
          return ArrayModule.Last(segments).ToLower().Contains(filter1.ToLower());
        }), entries);
      }

      // Recursion works on the filtered entries, so a folder whose own name misses the filter is
      // neither listed nor descended into. Each folder is yielded before its contents, and the
      // nested call gets the same options, so its entries are filtered, recursed and sorted the
      // same way.
      var entries2 = recursive1
        ? AsyncSeq.collect(fn<Entry, Entries>(entry => entry.Item2.IsFolder
            ? AsyncSeqExtensions.asyncSeq.Delay(fn<Unit, Entries>(unitVar =>
                AsyncSeqExtensions.asyncSeq.Combine(
                  AsyncSeq.singleton(new Entry(entry.Item1, entry.Item2)),
                  AsyncSeqExtensions.asyncSeq.Delay(fn<Unit, Entries>(innerUnit =>
                    ((IFileSystem) this).EnumerateEntries(entry.Item1,
                      FSharpOption<int>.Some(pageSize1), FSharpOption<string>.Some(filter1),
                      FSharpOption<string>.Some(sortby1), FSharpOption<bool>.Some(isAsc1),
                      FSharpOption<bool>.Some(recursive1)))))))
            : AsyncSeqExtensions.asyncSeq.Delay(fn<Unit, Entries>(unitVar =>
                AsyncSeq.singleton(new Entry(entry.Item1, entry.Item2))))),
          entries1)
        : entries1;

      FSharpFunc<Entries, Entries> result;
      // Sort names must match exactly; any other value, including the default "", keeps the order
      // entries are produced in. "Name" compares full paths, and folders count as size 0 and as
      // DateTime.MinValue. The outer sort runs over the whole recursive result.
      switch (sortby1) {
        case "Name":
          result = attachComparison(isAsc1, fn<Entry, string>(entry => entry.Item1));
          break;
        case "Size":
          result = attachComparison(isAsc1, fn<Entry, long>(entry =>
            entry.Item2 is Shared.EntryMetadata.File file ? file.Item.Size : 0L));
          break;
        case "LastModified":
          result = attachComparison(isAsc1, fn<Entry, DateTime>(entry =>
            entry.Item2 is Shared.EntryMetadata.File file ? file.Item.LastModified : DateTime.MinValue));
          break;
        default:
          result = fn<Entries, Entries>(x => x);
          break;
      }

      return result.Invoke(entries2);
    }

    FSharpAsync<Unit> IFileSystem.DeleteDirectory(string path) => delay(() => {
      // Indexing a missing folder throws KeyNotFoundException; only a folder whose name set is
      // empty is removed.
      if(folderStore[pathResolver(path)].IsEmpty) folderStore.Remove(pathResolver(path));
      else throw new IOException("Folder isn't empty, please delete all contents before deleting");
      return done();
    });

    FSharpAsync<Unit> IFileSystem.MoveDirectory(string pathFrom, string pathTo) => delay(() => {
      var from = pathResolver(pathFrom);
      var to = pathResolver(pathTo);

      // Only keys below "from" followed by a slash match, so moving "/a" leaves "/ab/file" alone. The list is
      // materialised first because the loop changes the dictionary.
      var fileKeys = fileStore.Keys.Where(key => key.StartsWith(from.TrimEnd('/') + "/")).ToList();
      for(int k=0; k< fileKeys.Count; k++) {
        var file_Entry = fileStore[fileKeys[k]];
        
        fileStore.Remove(fileKeys[k]);
        
        // The new key keeps the part after "from": moving "/a" to "/b" turns "/a/x.txt" into "/b"
        // + "/x.txt" = "/b/x.txt". Add throws if that key is taken, and keys moved before it stay
        // moved.
        fileStore.Add(to + fileKeys[k].Substring(from.Length), file_Entry);
        
      }

      // Unlike the file keys, this includes "from" itself.
      var folderKeys = folderStore.Keys.Where(key => key == from || key.StartsWith(from.TrimEnd('/') + "/")).ToList();
      folderKeys.Sort((a, b) => b.Length.CompareTo(a.Length)); //Used to sort by descending order by length of keys. Needed for the next loop.
      // Longest keys go first so a destination inside the source does not collide: moving "/a" to
      // "/a/a" with folders "/a" and "/a/a" first moves "/a/a" to "/a/a/a", freeing "/a/a" for
      // "/a", whereas shortest first Add would throw.
      for(int k=0; k< folderKeys.Count; k++) {
        var folder_Entry = folderStore[folderKeys[k]];
        
        folderStore.Remove(folderKeys[k]);
        
        // The folder's name set moves unchanged.
        folderStore.Add(to + folderKeys[k].Substring(from.Length), folder_Entry);
      
      }
      return done();
    });

    /// <summary>
    /// Through a stream on the file's own blocks, so the bytes past the new length go at once.
    /// </summary>
    FSharpAsync<Unit> IFileSystem.SetFileLength(string path, long length) =>
      builder.Bind(((IFileSystem) this).OpenFile(path),
        fn<Streams.IStream, FSharpAsync<Unit>>(stream =>
          builder.Using(stream, fn<Streams.IStream, FSharpAsync<Unit>>(s => s.SetLengthAsync(length)))));

    string IFileSystem.Name() => "InMemoryFileSystem";

    string IFileSystem.NativePath() => "";

    void IDisposable.Dispose() {}

    /// <summary>
    /// Expects a path that is already resolved.
    /// </summary>
    internal void checkFileExists(string path) {
      if (!fileStore.ContainsKey(path))
          throw new FileNotFoundException("File not found");
    }

    internal void checkDirExists(string path) {
      if (!folderStore.ContainsKey(path))
          throw new DirectoryNotFoundException("Directory not found");
    }

    /// <summary>
    /// Only leading slashes are normalised: "docs/a" and "//docs/a" become "/docs/a" and "" becomes
    /// "/", but "/docs/" keeps its trailing slash and is a different key from "/docs".
    /// </summary>
    internal string pathResolver(string path) =>
        "/" + path.TrimStart('/');
  }
  }
}
