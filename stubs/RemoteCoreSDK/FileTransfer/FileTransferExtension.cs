// Stand-in for the viewer-core SDK, which cannot be had here: file transfer. The real SDK reaches
// the remote computer's files over the session; the server side of that is not rebuilt, so here
// remote paths are paths on this computer, and every operation does real work on real files.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GalreRo.RemoteCoreSDK.Viewer.FileTransfer.Data;
using GalreRo.RemoteCoreSDK.Viewer.FileTransfer.Events;
using GalreRo.RemoteCoreSDK.Viewer.FileTransfer.Operations;

namespace GalreRo.RemoteCoreSDK.Viewer.FileTransfer
{
    /// <summary>Registered with a core; its Core does the work.</summary>
    public class FileTransferExtension
    {
        public FileTransferCore Core { get; } = new FileTransferCore();
    }

    /// <summary>
    /// Each operation but LocalFolderCreate ends by raising OperationFinished, after Error when it
    /// failed.
    /// </summary>
    public class FileTransferCore
    {
        public event EventHandler OperationFinished;

        public event EventHandler<ErrorEventArgs> Error;

        /// <summary>Raised for each target that exists; it is replaced only when a handler says so.</summary>
        public event EventHandler<TargetFileExistEventArgs> TargetFileExist;

        /// <summary>Kept; the stand-in shows no progress.</summary>
        public bool ShowProgress { get; set; }

        public ICollection<FileTransferInfo> CurrentLocalFiles { get; private set; } = new List<FileTransferInfo>();

        public ICollection<FileTransferInfo> CurrentRemoteFiles { get; private set; } = new List<FileTransferInfo>();

        public void LocalFileList(string folder)
        {
            Run(() => CurrentLocalFiles = List(folder));
        }

        public void RemoteFileList(string folder)
        {
            Run(() => CurrentRemoteFiles = List(folder));
        }

        public void Upload(IEnumerable<FileTransferInfo> files, string remoteFolder, string localFolder)
        {
            Run(() => Copy(files, localFolder, remoteFolder));
        }

        public void Download(IEnumerable<FileTransferInfo> files, string localFolder, string remoteFolder)
        {
            Run(() => Copy(files, remoteFolder, localFolder));
        }

        public void RemoteFilesDelete(IEnumerable<FileTransferInfo> files, string folder)
        {
            Run(() => Delete(files, folder));
        }

        public void LocalFilesDelete(IEnumerable<FileTransferInfo> files, string folder)
        {
            Run(() => Delete(files, folder));
        }

        public void RemoteFolderCreate(FileTransferInfo folder, string parent)
        {
            Run(() => LocalFolderCreate(folder, parent));
        }

        /// <summary>Throws on failure; raises no event.</summary>
        public void LocalFolderCreate(FileTransferInfo folder, string parent)
        {
            Directory.CreateDirectory(Path.Combine(parent, folder.Name));
        }

        private void Run(Action operation)
        {
            try
            {
                operation();
            }
            catch (Exception ex)
            {
                Error?.Invoke(this, new ErrorEventArgs(ex.Message));
            }
            OperationFinished?.Invoke(this, EventArgs.Empty);
        }

        private static ICollection<FileTransferInfo> List(string folder)
        {
            return new DirectoryInfo(folder).GetFileSystemInfos().Select(entry => new FileTransferInfo(entry.Name)
            {
                IsDirectory = entry is DirectoryInfo,
                Size = (entry as FileInfo)?.Length ?? 0
            }).ToList();
        }

        private void Copy(IEnumerable<FileTransferInfo> files, string from, string to)
        {
            foreach (FileTransferInfo file in files)
            {
                CopyEntry(Path.Combine(from, file.Name), Path.Combine(to, file.Name));
            }
        }

        private void CopyEntry(string source, string target)
        {
            if (Directory.Exists(source))
            {
                Directory.CreateDirectory(target);
                foreach (string entry in Directory.GetFileSystemEntries(source))
                {
                    CopyEntry(entry, Path.Combine(target, Path.GetFileName(entry)));
                }
                return;
            }
            if (File.Exists(target))
            {
                TargetFileExistEventArgs args = new TargetFileExistEventArgs();
                TargetFileExist?.Invoke(this, args);
                if (args.Action != TargetFileExistAction.Replace)
                {
                    return;
                }
            }
            File.Copy(source, target, true);
        }

        private static void Delete(IEnumerable<FileTransferInfo> files, string folder)
        {
            foreach (FileTransferInfo file in files)
            {
                string path = Path.Combine(folder, file.Name);
                if (Directory.Exists(path))
                {
                    Directory.Delete(path, true);
                }
                else
                {
                    File.Delete(path);
                }
            }
        }
    }
}

namespace GalreRo.RemoteCoreSDK.Viewer.FileTransfer.Data
{
    /// <summary>A file or folder, by its name alone; the display strings are the caller's.</summary>
    public class FileTransferInfo
    {
        public FileTransferInfo(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public bool IsDirectory { get; set; }

        /// <summary>In bytes; 0 for a folder.</summary>
        public long Size { get; set; }

        public string IsDirectoryString { get; set; }

        public string ImagePath { get; set; }

        public string SizeKB { get; set; }
    }
}

namespace GalreRo.RemoteCoreSDK.Viewer.FileTransfer.Events
{
    public class TargetFileExistEventArgs : EventArgs
    {
        public TargetFileExistAction Action { get; set; } = TargetFileExistAction.Skip;
    }
}

namespace GalreRo.RemoteCoreSDK.Viewer.FileTransfer.Operations
{
    public enum TargetFileExistAction
    {
        Skip,
        Replace
    }
}
