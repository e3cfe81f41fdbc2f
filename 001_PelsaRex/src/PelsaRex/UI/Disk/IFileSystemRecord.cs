/*
 * Folder node for a disk tree. It exposes its files, path strings, refresh calls and Clone, plus
 * its subdirectories as an ObservableCollection, so bound views track additions and removals.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;

namespace PelsaRex.UI.Disk
{
    public interface IFileSystemRecord
    {
        IEnumerable<FileInfo> Files { get; }
        ObservableCollection<DirectoryRecord> Directories { get; }
        string Path { get; }
        string FullPath { get; }
        void RefreshDirectories();
        void RefreshFiles();
        IFileSystemRecord Clone();
    }
}
