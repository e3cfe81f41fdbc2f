using System.IO;

namespace VD.Core.Interfaces
{
    /// <summary>
    /// The app's access to files and folders of its platform.
    /// </summary>
    public interface IFileAccess
    {
        bool FileExists(string path);

        bool FolderExists(string path);

        void CreateFolder(string path);

        void CopyFile(string source, string target);

        void MoveFile(string source, string target);

        void DeleteFile(string path);

        long GetFileSize(string path);

        void WriteTextFile(string path, string text);

        /// <summary>
        /// A stream on the file that can be read and written; with create, a missing file is
        /// made. What the file already holds stays.
        /// </summary>
        Stream GetFileStream(string path, bool create);

        string GetTempFolder();

        /// <summary>
        /// The folder the app keeps its own data in.
        /// </summary>
        string GetAppRootFolder();

        bool DirectoryHasPermission(string path, bool write);
    }
}
