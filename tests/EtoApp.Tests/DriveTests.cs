using System.Security.Principal;
using System.Text;
using DokanNet;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Service;
using Shared;
using WelsaRen;
using Xunit;
using static WelsaRen.CoreTypes;

namespace EtoApp.Tests;

/// <summary>
/// The drive's jobs without the Dokan driver: the test does the driver's part and calls the
/// service's IDokanOperations members the way the driver would, on a core client whose VFS holds an
/// in-memory file system at "\mem" and a local folder at "\local" (moves and deletes, which the
/// in-memory one keeps only in part).
/// </summary>
public sealed class DriveTests : IDisposable
{
    /// <summary>The per-handle state the driver keeps (DokanNet's own needs Windows identity).</summary>
    sealed class Handle : IDokanFileInfo
    {
        public object Context { get; set; }
        public bool DeletePending { get; set; }
        public bool IsDirectory { get; set; }
        public bool NoCache => false;
        public bool PagingIo => false;
        public int ProcessId => 0;
        public bool SynchronousIo => false;
        public bool WriteToEndOfFile => false;
        public WindowsIdentity GetRequestor() => null;
        public bool TryResetTimeout(int milliseconds) => true;
    }

    readonly string folder = Directory.CreateTempSubdirectory("drive").FullName;
    readonly ICoreClient<CoreModel, CoreMsg> client;
    readonly QuickFileService drive;

    public DriveTests()
    {
        client = ServiceTestCore.Create(out _, folder);
        drive = new QuickFileService(client);
    }

    public void Dispose()
    {
        ((IDisposable)drive).Dispose();
        client.Dispose();
        Directory.Delete(folder, true);
    }

    Handle Create(string path, FileMode mode, bool folder = false, FileOptions options = FileOptions.None, NtStatus expected = NtStatus.Success)
    {
        var handle = new Handle { IsDirectory = folder };
        Assert.Equal(expected, drive.CreateFile(path, DokanNet.FileAccess.GenericAll, FileShare.ReadWrite, mode, options, FileAttributes.Normal, handle));
        return handle;
    }

    void Close(string path, Handle handle)
    {
        drive.Cleanup(path, handle);
        drive.CloseFile(path, handle);
    }

    void WriteNew(string path, string text)
    {
        var handle = Create(path, FileMode.CreateNew);
        Assert.Equal(NtStatus.Success, drive.WriteFile(path, Encoding.UTF8.GetBytes(text), out int written, 0, handle));
        Assert.Equal(text.Length, written);
        Close(path, handle);
    }

    string Read(string path, Handle handle, long offset = 0)
    {
        var buffer = new byte[64];
        Assert.Equal(NtStatus.Success, drive.ReadFile(path, buffer, out int read, offset, handle));
        return Encoding.UTF8.GetString(buffer, 0, read);
    }

    FileInformation Info(string path, NtStatus expected = NtStatus.Success)
    {
        Assert.Equal(expected, drive.GetFileInformation(path, out FileInformation info, new Handle()));
        return info;
    }

    string[] List(string path, string pattern = null)
    {
        IList<FileInformation> files;
        Assert.Equal(NtStatus.Success, pattern == null ? drive.FindFiles(path, out files, new Handle()) : drive.FindFilesWithPattern(path, pattern, out files, new Handle()));
        return files.Select(f => f.Attributes.HasFlag(FileAttributes.Directory) ? f.FileName + "\\" : f.FileName).Order().ToArray();
    }

    [Fact]
    public void CreatesAFileWritesItAndReadsItBack()
    {
        var handle = Create(@"\mem\a.txt", FileMode.CreateNew);
        Assert.IsType<ServiceHelper.Context>(handle.Context);
        Assert.Equal(NtStatus.Success, drive.WriteFile(@"\mem\a.txt", Encoding.UTF8.GetBytes("hello there"), out _, 0, handle));
        Assert.Equal(NtStatus.Success, drive.WriteFile(@"\mem\a.txt", Encoding.UTF8.GetBytes("world"), out _, 6, handle));
        Assert.Equal(NtStatus.Success, drive.FlushFileBuffers(@"\mem\a.txt", handle));
        Assert.Equal("world", Read(@"\mem\a.txt", handle, 6));
        Close(@"\mem\a.txt", handle);

        // Opened again, and read by a handle without a context (the store's own stream).
        var reopened = Create(@"\mem\a.txt", FileMode.Open);
        Assert.Equal("hello world", Read(@"\mem\a.txt", reopened));
        Assert.Equal("hello world", Read(@"\mem\a.txt", new Handle()));
        Close(@"\mem\a.txt", reopened);
    }

    [Fact]
    public void GivesTheInformationOfAFileAndOfAFolder()
    {
        Create(@"\mem\docs", FileMode.CreateNew, folder: true);
        WriteNew(@"\mem\docs\report.pdf", "twelve bytes");

        var file = Info(@"\mem\docs\report.pdf");
        Assert.Equal("report.pdf", file.FileName);
        Assert.Equal(12, file.Length);
        Assert.False(file.Attributes.HasFlag(FileAttributes.Directory));

        var folder = Info(@"\mem\docs");
        Assert.Equal("docs", folder.FileName);
        Assert.True(folder.Attributes.HasFlag(FileAttributes.Directory));

        var opened = Create(@"\mem\docs", FileMode.Open);
        Assert.True(opened.IsDirectory);
    }

    [Fact]
    public void ListsAFolderWithAndWithoutAPattern()
    {
        Create(@"\mem\docs", FileMode.CreateNew, folder: true);
        Create(@"\mem\docs\old", FileMode.CreateNew, folder: true);
        foreach (var name in new[] { "a.txt", "b.TXT", "c.md" })
        {
            WriteNew(@"\mem\docs\" + name, name);
        }

        Assert.Equal(new[] { "a.txt", "b.TXT", "c.md", "old\\" }, List(@"\mem\docs"));
        Assert.Equal(new[] { "a.txt", "b.TXT" }, List(@"\mem\docs", "*.txt"));
        Assert.Equal(new[] { "c.md" }, List(@"\mem\docs", "?.md"));
        Assert.Equal(new[] { "local\\", "mem\\" }, List(@"\"));

        // The listing is cached; a new file is listed because creating it drops its folder's entry.
        WriteNew(@"\mem\docs\d.txt", "d");
        Assert.Equal(new[] { "a.txt", "b.TXT", "d.txt" }, List(@"\mem\docs", "*.txt"));
    }

    [Fact]
    public void TruncatesAndExtendsAFile()
    {
        WriteNew(@"\mem\a.txt", "hello there");
        Assert.Equal(11, Info(@"\mem\a.txt").Length);

        var handle = Create(@"\mem\a.txt", FileMode.Open);
        Assert.Equal(NtStatus.Success, drive.SetEndOfFile(@"\mem\a.txt", 5, handle));
        Assert.Equal("hello", Read(@"\mem\a.txt", handle));
        Close(@"\mem\a.txt", handle);
        Assert.Equal(5, Info(@"\mem\a.txt").Length);

        // Without a context the store's stream is opened for the call.
        Assert.Equal(NtStatus.Success, drive.SetAllocationSize(@"\mem\a.txt", 8, new Handle()));
        Assert.Equal(8, Info(@"\mem\a.txt").Length);
    }

    [Fact]
    public void MovesAFileAndForgetsItsOldName()
    {
        Create(@"\local\docs", FileMode.CreateNew, folder: true);
        WriteNew(@"\local\a.txt", "moved");
        Info(@"\local\a.txt");

        Assert.Equal(NtStatus.Success, drive.MoveFile(@"\local\a.txt", @"\local\docs\b.txt", false, new Handle()));

        Info(@"\local\a.txt", DokanResult.FileNotFound);
        Assert.Equal(5, Info(@"\local\docs\b.txt").Length);
        Assert.Equal(new[] { "b.txt" }, List(@"\local\docs"));
        Assert.Equal(new[] { "docs\\" }, List(@"\local"));
    }

    [Fact]
    public void DeletesAFileAndAFolder()
    {
        Create(@"\local\docs", FileMode.CreateNew, folder: true);
        WriteNew(@"\local\docs\a.txt", "a");
        WriteNew(@"\local\b.txt", "b");

        // The driver asks DeleteFile, marks the handle's delete pending, and the cleanup deletes.
        var handle = Create(@"\local\docs\a.txt", FileMode.Open);
        Assert.Equal(NtStatus.Success, drive.DeleteFile(@"\local\docs\a.txt", handle));
        handle.DeletePending = true;
        Close(@"\local\docs\a.txt", handle);
        Assert.Null(handle.Context);
        Info(@"\local\docs\a.txt", DokanResult.FileNotFound);

        // A file opened for delete-on-close is deleted when its handle is cleaned up.
        var onClose = Create(@"\local\b.txt", FileMode.Open, options: FileOptions.DeleteOnClose);
        Assert.True(onClose.DeletePending);
        Close(@"\local\b.txt", onClose);
        Info(@"\local\b.txt", DokanResult.FileNotFound);
        // Also when the driver passes DeleteOnClose with other options.
        WriteNew(@"\local\c.txt", "c");
        var withOthers = Create(@"\local\c.txt", FileMode.Open, options: FileOptions.DeleteOnClose | FileOptions.SequentialScan);
        Close(@"\local\c.txt", withOthers);
        Info(@"\local\c.txt", DokanResult.FileNotFound);

        Assert.Equal(NtStatus.Success, drive.DeleteDirectory(@"\local\docs", Create(@"\local\docs", FileMode.Open)));
        Info(@"\local\docs", DokanResult.FileNotFound);
        Assert.Empty(List(@"\local"));
    }

    [Fact]
    public void AMissingPathIsNotFoundAndAnExistingNameIsNotCreatedAgain()
    {
        Create(@"\mem\nothing.txt", FileMode.Open, expected: NtStatus.ObjectPathNotFound);
        Create(@"\mem\nothing", FileMode.Truncate, expected: NtStatus.ObjectPathNotFound);
        Info(@"\mem\nothing.txt", DokanResult.FileNotFound);
        Assert.Equal(DokanResult.FileNotFound, NtStatus.ObjectNameNotFound);

        WriteNew(@"\mem\a.txt", "kept");
        Create(@"\mem\a.txt", FileMode.CreateNew, expected: NtStatus.ObjectNameExists);
        Assert.Equal(4, Info(@"\mem\a.txt").Length);

        // Create over an existing file overwrites it: the old content is gone before the write.
        var handle = Create(@"\mem\a.txt", FileMode.Create);
        Assert.Equal(NtStatus.Success, drive.WriteFile(@"\mem\a.txt", Encoding.UTF8.GetBytes("ab"), out _, 0, handle));
        Close(@"\mem\a.txt", handle);
        Assert.Equal("ab", Read(@"\mem\a.txt", new Handle()));
    }
}
