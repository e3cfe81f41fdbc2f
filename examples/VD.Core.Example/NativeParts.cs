using System;
using System.Collections.ObjectModel;
using System.IO;
using VD.Core.Interfaces;
using VD.Core.Tasks;

namespace VD.Core.Example
{
    /// <summary>
    /// The example's part of what the apps hand the core at start (Startup.InitNativeMethods):
    /// files through System.IO, no converter, so downloads are kept as they come, and a list of
    /// finished downloads kept for the run.
    /// </summary>
    public class ExampleFileAccess : IFileAccess
    {
        public bool FileExists(string path) => File.Exists(path);

        public bool FolderExists(string path) => Directory.Exists(path);

        public void CreateFolder(string path) => Directory.CreateDirectory(path);

        public void CopyFile(string source, string target) => File.Copy(source, target, true);

        public void MoveFile(string source, string target) => File.Move(source, target);

        public void DeleteFile(string path) => File.Delete(path);

        public long GetFileSize(string path) => File.Exists(path) ? new FileInfo(path).Length : 0;

        public void WriteTextFile(string path, string text) => File.WriteAllText(path, text);

        public Stream GetFileStream(string path, bool create) =>
            new FileStream(path, create ? FileMode.OpenOrCreate : FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite | FileShare.Delete);

        public string GetTempFolder() => Path.GetTempPath();

        public string GetAppRootFolder() => Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

        public bool DirectoryHasPermission(string path, bool write)
        {
            try
            {
                string probe = Path.Combine(path, Guid.NewGuid().ToString("N"));
                File.WriteAllText(probe, string.Empty);
                File.Delete(probe);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    public class NoVideoConverterProvider : IVideoConverterProvider
    {
        public IVideoConverter GetVideoConverter() => null;
    }

    public class ExampleCompletedOperations : ICompletedOperationsManager
    {
        private readonly ObservableCollection<CompletedTask> _completed = new ObservableCollection<CompletedTask>();

        public void AddCompletedTask(CompletedTask task)
        {
            lock (_completed)
            {
                _completed.Add(task);
            }
        }

        public ObservableCollection<CompletedTask> GetCompletedOperations() => _completed;

        public void SetTaskProps(CompletedTask task, int audioBitrate, int audioSamplingrate, int videoBitrate, TimeSpan length,
            string[] thumbnails, long size)
        {
            task.AudioBitrate = audioBitrate;
            task.AudioSamplingrate = audioSamplingrate;
            task.VideoBitrate = videoBitrate;
            task.Length = length;
            task.Size = size;
        }

        public void Load()
        {
        }

        public void Save()
        {
        }
    }
}
