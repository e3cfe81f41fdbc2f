using System;
using System.Collections.ObjectModel;
using VD.Core.Interfaces;
using VD.Core.Tasks;

namespace VD.Core.Example
{
    /// <summary>
    /// The example's part of what the apps hand the core at start (Startup.InitNativeMethods),
    /// beside the core's FileSystemAccess: no converter, so downloads are kept as they come, and a
    /// list of finished downloads kept for the run.
    /// </summary>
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
