using System;
using System.Collections.Generic;
using System.IO;
using System.Security.AccessControl;
using DokanNet;
using DokanNet.Logging;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using static Service.Windows;
using static WelsaRen.CoreTypes;
using static WelsaRen.Streams;

namespace Service
{
    /// <summary>
    /// Dokan, whose constructor fails without the Dokan driver: the half-made object is still
    /// finalized, and only a made one shuts Dokan down (else the finalizer throws and ends the
    /// process; the service goes on serving without the drive).
    /// </summary>
    internal sealed class MountDokan : Dokan
    {
        public bool made;

        internal MountDokan(ILogger logger) : base(logger) => made = true;

        protected override void Dispose(bool disposing)
        {
            if (made)
            {
                base.Dispose(disposing);
            }
        }
    }

    /// <summary>
    /// The core's virtual file system as a Dokan drive. Each driver call runs the step chain of
    /// Service.Windows that stands for it and waits for its answer; existence pairs, folder listings and
    /// file details are cached, and every change drops the changed name and its folder from the
    /// caches.
    /// </summary>
    internal sealed class QuickFileService : IDokanOperations, IDisposable
    {
        public ICoreClient<CoreModel, CoreMsg> coreClient;
        public IMemoryCache cacheEntryExistsProvider = new MemoryCache(new MemoryCacheOptions());
        public IMemoryCache cacheListProvider = new MemoryCache(new MemoryCacheOptions());
        public IMemoryCache cacheInfoProvider = new MemoryCache(new MemoryCacheOptions());
        public Dokan dokan;
        public DokanInstance dokanInstance;

        internal QuickFileService(ICoreClient<CoreModel, CoreMsg> coreClient)
        {
            this.coreClient = coreClient;
        }

        static T run<T>(FSharpFunc<Unit, FSharpAsync<T>> step) =>
            FSharpAsync.RunSynchronously(ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(step), null, null);

        internal static FSharpRef<FSharpOption<IStream>> noStream() => new FSharpRef<FSharpOption<IStream>>(null);

        /// <summary>
        /// Forgets what the caches hold for a name and for the folder that lists it.
        /// </summary>
        internal void removeAndParent(string fileName)
        {
            int slash = fileName.TrimEnd('/').LastIndexOf('/');
            string parent = slash <= 0 ? "/" : fileName.Substring(0, slash);
            foreach (string name in new[] { fileName, parent })
            {
                cacheEntryExistsProvider.Remove(name);
                cacheListProvider.Remove(name);
                cacheInfoProvider.Remove(name);
            }
        }

        /// <summary>
        /// Mounts the drive with the options of Windows.DokanOptionsSetup (drive T:); it needs the
        /// Dokan driver, which only Windows has.
        /// </summary>
        internal void Mount()
        {
            dokan = new MountDokan(new ConsoleLogger("[Dokan] "));
            dokanInstance = new DokanInstanceBuilder(dokan).ConfigureOptions(DokanOptionsSetup.Invoke).Build(this);
        }

        void IDisposable.Dispose()
        {
            dokanInstance?.Dispose();
            dokan?.Dispose();
            cacheEntryExistsProvider.Dispose();
            cacheListProvider.Dispose();
            cacheInfoProvider.Dispose();
        }

        public NtStatus CreateFile(string fileName, DokanNet.FileAccess access, FileShare share, FileMode mode, FileOptions options, FileAttributes attributes, IDokanFileInfo info) =>
            run(new CreateFileAsync { @this = this, fileName = fileName, mode = mode, options = options, info = info });

        /// <summary>
        /// A handle closed with its delete pending removes its file; a folder is removed by
        /// DeleteDirectory.
        /// </summary>
        public void Cleanup(string fileName, IDokanFileInfo info)
        {
            if (info.DeletePending && !info.IsDirectory)
            {
                run(new CleanupFileAsync { @this = this, fileName = fileName, info = info });
            }
        }

        public void CloseFile(string fileName, IDokanFileInfo info)
        {
            if (info.Context is ServiceHelper.Context context)
            {
                ((IDisposable)context).Dispose();
            }
            info.Context = null;
        }

        public NtStatus ReadFile(string fileName, byte[] buffer, out int bytesRead, long offset, IDokanFileInfo info)
        {
            FSharpOption<int> read = run(new ReadFileOperation { @this = this, fileName = fileName, buffer = buffer, offset = offset, info = info, rentedStream = noStream() });
            bytesRead = OptionModule.DefaultValue(0, read);
            return DokanResult.Success;
        }

        public NtStatus WriteFile(string fileName, byte[] buffer, out int bytesWritten, long offset, IDokanFileInfo info)
        {
            bool written = run(new OpenOrRentStreamStep(this, fileName, buffer, offset, info, noStream()));
            bytesWritten = written ? buffer.Length : 0;
            return written ? DokanResult.Success : DokanResult.Error;
        }

        public NtStatus FlushFileBuffers(string fileName, IDokanFileInfo info) =>
            run(new RentStreamOperation(info, noStream()));

        public NtStatus GetFileInformation(string fileName, out FileInformation fileInfo, IDokanFileInfo info)
        {
            string cleaned = ServiceHelper.fileNameCleaner(coreClient.Model, fileName);
            FSharpOption<FileInformation> found = run(new GetFileInformationAsync { @this = this, info = info, fileName = cleaned });
            fileInfo = found == null ? default : found.Value;
            return found == null ? DokanResult.FileNotFound : DokanResult.Success;
        }

        public NtStatus FindFiles(string fileName, out IList<FileInformation> files, IDokanFileInfo info)
        {
            List<FileInformation> found = new List<FileInformation>();
            NtStatus status = run(new ListEntriesAsync { @this = this, fileName = fileName, fileInfos = found });
            files = found;
            return status;
        }

        public NtStatus FindFilesWithPattern(string fileName, string searchPattern, out IList<FileInformation> files, IDokanFileInfo info)
        {
            NtStatus status = FindFiles(fileName, out IList<FileInformation> all, info);
            files = new List<FileInformation>(SeqModule.Filter(new WildcardFilter(searchPattern), all));
            return status;
        }

        public NtStatus SetFileAttributes(string fileName, FileAttributes attributes, IDokanFileInfo info) => DokanResult.Success;

        public NtStatus SetFileTime(string fileName, DateTime? creationTime, DateTime? lastAccessTime, DateTime? lastWriteTime, IDokanFileInfo info) => DokanResult.Success;

        /// <summary>
        /// Deleting a file is allowed; it happens in Cleanup once the delete is pending.
        /// </summary>
        public NtStatus DeleteFile(string fileName, IDokanFileInfo info) => DokanResult.Success;

        public NtStatus DeleteDirectory(string fileName, IDokanFileInfo info) =>
            run(new DeleteDirectoryAsync { @this = this, fileName = fileName });

        public NtStatus MoveFile(string oldName, string newName, bool replace, IDokanFileInfo info) =>
            run(new MoveFileAsync { @this = this, oldName = oldName, newName = newName });

        public NtStatus SetEndOfFile(string fileName, long length, IDokanFileInfo info) =>
            run(new SetEndOfFileOperation { @this = this, fileName = fileName, length = length, info = info, rentedStream = noStream() });

        public NtStatus SetAllocationSize(string fileName, long length, IDokanFileInfo info) =>
            SetEndOfFile(fileName, length, info);

        public NtStatus LockFile(string fileName, long offset, long length, IDokanFileInfo info) => DokanResult.Success;

        public NtStatus UnlockFile(string fileName, long offset, long length, IDokanFileInfo info) => DokanResult.Success;

        public NtStatus GetDiskFreeSpace(out long freeBytesAvailable, out long totalNumberOfBytes, out long totalNumberOfFreeBytes, IDokanFileInfo info)
        {
            totalNumberOfBytes = 1L << 40;
            freeBytesAvailable = totalNumberOfBytes;
            totalNumberOfFreeBytes = totalNumberOfBytes;
            return DokanResult.Success;
        }

        public NtStatus GetVolumeInformation(out string volumeLabel, out FileSystemFeatures features, out string fileSystemName, out uint maximumComponentLength, IDokanFileInfo info)
        {
            volumeLabel = ((WelsaRen.Dependencies.IFileSystem)coreClient.Model.dds).Name();
            features = FileSystemFeatures.CasePreservedNames | FileSystemFeatures.UnicodeOnDisk;
            fileSystemName = "NTFS";
            maximumComponentLength = 256;
            return DokanResult.Success;
        }

        public NtStatus GetFileSecurity(string fileName, out FileSystemSecurity security, AccessControlSections sections, IDokanFileInfo info)
        {
            security = null;
            return DokanResult.NotImplemented;
        }

        public NtStatus SetFileSecurity(string fileName, FileSystemSecurity security, AccessControlSections sections, IDokanFileInfo info) => DokanResult.NotImplemented;

        public NtStatus Mounted(string mountPoint, IDokanFileInfo info) => DokanResult.Success;

        public NtStatus Unmounted(IDokanFileInfo info) => DokanResult.Success;

        public NtStatus FindStreams(string fileName, out IList<FileInformation> streams, IDokanFileInfo info)
        {
            streams = new List<FileInformation>();
            return DokanResult.NotImplemented;
        }
    }
}
