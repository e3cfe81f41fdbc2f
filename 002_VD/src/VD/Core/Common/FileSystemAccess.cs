using System;
using System.IO;
using System.Security;
using VD.Core.Interfaces;

namespace VD.Core.Common
{
    /// <summary>
    /// Access to files and folders through System.IO, as the apps' native file access and the
    /// example hand it to the core.
    /// </summary>
    public class FileSystemAccess : IFileAccess
    {
        public bool FileExists(string path)
        {
            return File.Exists(path);
        }

        public bool FolderExists(string path)
        {
            return Directory.Exists(path);
        }

        public void CreateFolder(string path)
        {
            Directory.CreateDirectory(path);
        }

        /// <summary>
        /// An existing target is overwritten.
        /// </summary>
        public void CopyFile(string source, string target)
        {
            File.Copy(source, target, true);
        }

        /// <summary>
        /// An existing target is replaced.
        /// </summary>
        public void MoveFile(string source, string target)
        {
            if (File.Exists(target))
                File.Delete(target);
            File.Move(source, target);
        }

        public void DeleteFile(string path)
        {
            File.Delete(path);
        }

        /// <summary>
        /// 0 when the file does not exist.
        /// </summary>
        public long GetFileSize(string path)
        {
            var info = new FileInfo(path);
            return info.Exists ? info.Length : 0;
        }

        public void WriteTextFile(string path, string text)
        {
            File.WriteAllText(path, text);
        }

        /// <summary>
        /// Opens the file for reading and writing without truncating it; with create, a missing file
        /// is made. Others may still read, write or delete the file while the stream is open.
        /// </summary>
        public Stream GetFileStream(string path, bool create)
        {
            return new FileStream(path, create ? FileMode.OpenOrCreate : FileMode.Open, FileAccess.ReadWrite,
                FileShare.ReadWrite | FileShare.Delete);
        }

        public string GetTempFolder()
        {
            return Path.GetTempPath();
        }

        /// <summary>
        /// The user's local application-data folder; the app keeps its data in its own subfolder.
        /// </summary>
        public string GetAppRootFolder()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        }

        /// <summary>
        /// Whether the folder exists and its entries can be listed, and with write, whether a file can
        /// be made and deleted in it.
        /// </summary>
        public bool DirectoryHasPermission(string path, bool write)
        {
            if (string.IsNullOrEmpty(path) || !Directory.Exists(path))
                return false;

            try
            {
                using (var entries = Directory.EnumerateFileSystemEntries(path).GetEnumerator())
                {
                    entries.MoveNext();
                }

                if (write)
                {
                    string probe = Path.Combine(path, Guid.NewGuid().ToString("N") + ".tmp");
                    using (new FileStream(probe, FileMode.CreateNew, FileAccess.Write, FileShare.None, 1, FileOptions.DeleteOnClose))
                    {
                    }
                }
                return true;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
            catch (SecurityException)
            {
                return false;
            }
            catch (IOException)
            {
                return false;
            }
        }
    }
}
