using System.Text;
using FSharp.Control;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Shared;
using WelsaRen;
using Xunit;
using IFS = WelsaRen.Dependencies.IFileSystem;
using IMFS = WelsaRen.Dependencies.IMountableFileSystem;

namespace EtoApp.Tests;

/// <summary>
/// A VFS as the core builds it: an in-memory file system at "/mem" and one over a local folder at
/// "/local", each mounted through createWrapperFS with its mount path as the key.
/// </summary>
public sealed class VFSTests : IDisposable
{
    readonly string folder = Directory.CreateTempSubdirectory("vfs").FullName;
    readonly IMFS vfs;
    int localChanges;

    public VFSTests()
    {
        var noResolve = FuncConvert.FromFunc<Dependencies.VFS, string, bool, FSharpAsync<Unit>>((_, _, _) => ExtraTopLevelOperators.DefaultAsyncBuilder.Zero());
        vfs = new Dependencies.VFS("test", noResolve);
        vfs.Mount("/mem", Dependencies.createWrapperFS("/mem", new Dependencies.InMemoryFileSystem()), null, null, null);
        IFS local = FileSystem.FS(folder, FuncConvert.FromAction(() => localChanges++));
        vfs.Mount("/local", Dependencies.createWrapperFS("/local", local), null, null, null);
    }

    public void Dispose() => Directory.Delete(folder, true);

    static T Run<T>(FSharpAsync<T> work) => FSharpAsync.RunSynchronously(work, null, null);

    void Write(string path, string text)
    {
        using var stream = Run(vfs.OpenFile(path));
        Run(stream.WriteAsync(Encoding.UTF8.GetBytes(text)));
    }

    string Read(string path)
    {
        using var stream = Run(vfs.OpenFile(path));
        return Encoding.UTF8.GetString(Run(Streams.streamToBytes(stream)));
    }

    string[] List(string path, string filter = null, string sortBy = null, bool isAsc = true, bool recursive = false) =>
        Run(AsyncSeq.toArrayAsync(vfs.EnumerateEntries(path, null, FSharpOption<string>.Some(filter ?? ""), FSharpOption<string>.Some(sortBy ?? ""), FSharpOption<bool>.Some(isAsc), FSharpOption<bool>.Some(recursive))))
            .Select(entry => entry.Item2.IsFolder ? entry.Item1 + "/" : entry.Item1).ToArray();

    [Fact]
    public void ListsAFolderSortedAndFiltered()
    {
        foreach (var mount in new[] { "/mem", "/local" })
        {
            Run(vfs.CreateDirectory(mount + "/docs"));
            foreach (var name in new[] { "b.txt", "a.txt", "c.md" })
            {
                Run(vfs.CreateFile(mount + "/docs/" + name));
            }

            Assert.Equal(new[] { mount + "/docs/b.txt", mount + "/docs/a.txt" }, List(mount + "/docs", ".TXT", "Name", false));
            Assert.Equal(new[] { mount + "/docs/a.txt", mount + "/docs/b.txt", mount + "/docs/c.md" }, List(mount + "/docs", sortBy: "Name"));
            Assert.Equal(new[] { mount + "/docs/" }, List(mount));
            Assert.Equal(new[] { mount + "/docs/", mount + "/docs/a.txt", mount + "/docs/b.txt", mount + "/docs/c.md" }, List(mount, sortBy: "Name", recursive: true));
        }
        Assert.Equal(new[] { "/local/", "/mem/" }, List("/").Order());
        Assert.True(File.Exists(Path.Combine(folder, "docs", "c.md")));
    }

    [Fact]
    public void WritesAFileAndReadsItBack()
    {
        foreach (var path in new[] { "/mem/a.txt", "/local/a.txt" })
        {
            Run(vfs.CreateFile(path));
            Write(path, "hello there");

            Assert.Equal("hello there", Read(path));
            Assert.Equal(11L, Run(vfs.GetFileMetadata(path)).Size);
        }
        Assert.Equal("hello there", File.ReadAllText(Path.Combine(folder, "a.txt")));
    }

    [Fact]
    public void CopiesAndMovesAFileAcrossTheTwoMounts()
    {
        Run(vfs.CreateFile("/local/a.txt"));
        Write("/local/a.txt", "from disk");
        Run(vfs.CreateFile("/mem/copy.txt"));
        Run(vfs.CreateFile("/mem/b.txt"));
        Write("/mem/b.txt", "from memory");
        Run(vfs.CreateFile("/local/moved.txt"));

        Run(vfs.CopyFile("/local/a.txt", "/mem/copy.txt"));
        Run(vfs.MoveFile("/mem/b.txt", "/local/moved.txt"));

        Assert.Equal("from disk", Read("/mem/copy.txt"));
        Assert.Equal("from disk", Read("/local/a.txt"));
        Assert.Equal("from memory", File.ReadAllText(Path.Combine(folder, "moved.txt")));
        Assert.False(Run(vfs.FileExists("/mem/b.txt")));
    }

    [Fact]
    public void DeletesAFile()
    {
        foreach (var path in new[] { "/mem/a.txt", "/local/a.txt" })
        {
            Run(vfs.CreateFile(path));
            Run(vfs.DeleteFile(path));

            Assert.False(Run(vfs.FileExists(path)));
        }
        Assert.Equal(2, localChanges);
    }

    [Fact]
    public void SetsAFileLength()
    {
        foreach (var path in new[] { "/mem/a.txt", "/local/a.txt" })
        {
            Run(vfs.CreateFile(path));
            Write(path, "hello there");

            Run(vfs.SetFileLength(path, 5));
            Assert.Equal("hello", Read(path));
            Run(vfs.SetFileLength(path, 7));
            Assert.Equal("hello\0\0", Read(path));
        }
    }

    [Fact]
    public void UnmountRemovesTheMountAndTheOnesUnderIt()
    {
        vfs.Mount("/mem/inner", Dependencies.nullFS, null, null, null);

        Assert.True(vfs.UnMount("/mem"));

        Assert.Equal(new[] { "/local" }, vfs.MountedFileSystems().Select(mount => mount.Key));
        Assert.False(Run(vfs.FileExists("/mem/a.txt")));
        Assert.False(vfs.UnMount("/mem"));
    }

    [Fact]
    public void TheLongestMountKeyOwnsAPathAndATakenKeyIsKept()
    {
        Assert.True(vfs.Mount("/local/inner", Dependencies.createWrapperFS("/local/inner", new Dependencies.InMemoryFileSystem()), null, null, null));
        Assert.False(vfs.Mount("/mem", Dependencies.nullFS, null, null, null));

        Run(vfs.CreateFile("/local/inner/a.txt"));
        Run(vfs.CreateFile("/mem/b.txt"));

        Assert.True(Run(vfs.FileExists("/local/inner/a.txt")));
        Assert.False(File.Exists(Path.Combine(folder, "inner", "a.txt")));
        Assert.True(Run(vfs.FileExists("/mem/b.txt")));
    }

    [Fact]
    public void FoldersAreMountsAndTheWayToThemFirstThenWhatTheOwnerSays()
    {
        vfs.Mount("/devices/phone", Dependencies.nullFS, null, null, null);
        Run(vfs.CreateDirectory("/local/docs"));

        Assert.True(Run(vfs.DirectoryExists("/")));
        Assert.True(Run(vfs.DirectoryExists("/devices")));
        Assert.True(Run(vfs.DirectoryExists("/local/docs")));
        Assert.False(Run(vfs.DirectoryExists("/local/nothing")));
        Assert.False(Run(vfs.DirectoryExists("/nowhere")));
        Assert.False(Run(vfs.FileExists("/nowhere/a.txt")));
        Assert.ThrowsAny<Exception>(() => Run(vfs.OpenFile("/nowhere/a.txt")));
    }

    [Fact]
    public void ANameThatOnlyBeginsLikeAMountOrFolderIsNotInIt()
    {
        Run(vfs.CreateDirectory("/mem/ory"));
        Run(vfs.CreateFile("/mem/ory/a.txt"));
        Assert.False(Run(vfs.FileExists("/memory/a.txt")));

        vfs.Mount("/memo", Dependencies.nullFS, null, null, null);
        Assert.DoesNotContain(List("/mem"), entry => entry.TrimEnd('/') == "/mem/o");
        Assert.False(Run(vfs.DirectoryExists("/me")));

        IFS mem = new Dependencies.InMemoryFileSystem();
        Run(mem.CreateDirectory("/a"));
        Run(mem.CreateDirectory("/ab"));
        Run(mem.CreateFile("/ab/f.txt"));
        Run(mem.MoveDirectory("/a", "/c"));
        Assert.True(Run(mem.FileExists("/ab/f.txt")));
    }

    [Fact]
    public void AMoveWithinOneMountIsLeftToItsFileSystem()
    {
        Run(vfs.CreateDirectory("/local/docs"));
        Run(vfs.CreateFile("/local/docs/a.txt"));
        Run(vfs.CreateDirectory("/mem/docs"));

        Run(vfs.MoveFile("/local/docs/a.txt", "/local/docs/b.txt"));
        Run(vfs.MoveDirectory("/local/docs", "/local/papers"));

        Assert.True(File.Exists(Path.Combine(folder, "papers", "b.txt")));
        Assert.Throws<Exception>(() => Run(vfs.MoveDirectory("/mem/docs", "/local/docs")));
    }
}
