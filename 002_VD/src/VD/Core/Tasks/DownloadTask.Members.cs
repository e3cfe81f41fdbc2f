using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using VD.Core.Models;

namespace VD.Core.Tasks
{
    public partial class DownloadTask
    {
        /// <summary>
        /// The id of the group of downloads a playlist makes, set on its master task.
        /// </summary>
        public Guid GroupUuid { get; set; }

        /// <summary>
        /// The folder made for the playlist's videos, set on its master task.
        /// </summary>
        public string GroupFolderPath { get; set; }

        /// <summary>
        /// The file the task writes (SpecifiedTargetFile).
        /// </summary>
        public string FileName
        {
            get { return SpecifiedTargetFile; }
        }

        /// <summary>
        /// The subtitles chosen for the video when it was queued, null for none.
        /// </summary>
        public SubtitleInfo SelectedSubtitle { get; set; }

        /// <summary>
        /// The audio track chosen for the video when it was queued, null for the site's default.
        /// </summary>
        public AudioTrack SelectedAudioTrack { get; set; }

        /// <summary>
        /// The progress of the master task and its children together: the mean of their
        /// percents, an ended task counting as 100. A task without children gives its own.
        /// </summary>
        public double TotalPercentOfCompletion
        {
            get
            {
                var tasks = GroupTasks();
                return tasks.Count == 0 ? 0 : tasks.Sum(t => t.InternalStatus == Enums.TaskStatus.Ended ? 100 : t.PercentOfCompletion) / tasks.Count;
            }
        }

        /// <summary>
        /// For a master task, how many of its group's videos are done, e.g. "Downloading (3 of
        /// 10 completed)", with the failed ones when any; else the task's own status.
        /// </summary>
        public override string GetTotalStatusString()
        {
            if (Children == null || Children.Count == 0)
            {
                return StatusFormatted;
            }
            var tasks = GroupTasks();
            int ended = tasks.Count(t => t.InternalStatus == Enums.TaskStatus.Ended);
            int failed = tasks.Count(t => t.InternalStatus == Enums.TaskStatus.EndedWithError);
            int canceled = tasks.Count(t => t.InternalStatus == Enums.TaskStatus.Canceled);
            var working = tasks.FirstOrDefault(t => t.IsWorking);
            var paused = tasks.FirstOrDefault(t => t.InternalStatus == Enums.TaskStatus.Paused);
            Enums.TaskStatus total;
            if (working != null)
                total = working.InternalStatus;
            else if (ended + failed + canceled == tasks.Count)
                total = failed > 0 ? Enums.TaskStatus.EndedWithError : ended > 0 ? Enums.TaskStatus.Ended : Enums.TaskStatus.Canceled;
            else if (paused != null)
                total = Enums.TaskStatus.Paused;
            else
                total = Enums.TaskStatus.NeedToPrepare;
            string text = string.Format("{0} ({1} {2} {3} {4})", StatusText(total), ended, Localized("Of", "of"), tasks.Count, Localized("CompletedLowercase", "completed"));
            if (failed > 0)
            {
                text += string.Format(", {0} {1}", failed, Localized("FailedLowercase", "failed"));
            }
            return text;
        }

        /// <summary>
        /// The master task followed by its children.
        /// </summary>
        private List<DownloadTask> GroupTasks()
        {
            var tasks = new List<DownloadTask> { this };
            if (Children != null)
            {
                lock (Children)
                {
                    tasks.AddRange(Children);
                }
            }
            return tasks;
        }
    }
}
