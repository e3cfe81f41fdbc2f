using System;
using System.Collections.ObjectModel;
using VD.Core.Tasks;

namespace VD.Core.Interfaces
{
    /// <summary>
    /// The app's list of finished downloads and conversions, kept between runs.
    /// </summary>
    public interface ICompletedOperationsManager
    {
        void AddCompletedTask(CompletedTask task);

        ObservableCollection<CompletedTask> GetCompletedOperations();

        void SetTaskProps(CompletedTask task, int audioBitrate, int audioSamplingrate, int videoBitrate, TimeSpan length,
            string[] thumbnails, long size);

        void Load();

        void Save();
    }
}
