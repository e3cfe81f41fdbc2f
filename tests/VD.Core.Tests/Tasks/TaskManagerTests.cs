using System;
using System.IO;
using System.Linq;
using VD.Core.Conversion;
using VD.Core.Enums;
using VD.Core.Example;
using VD.Core.Models;
using VD.Core.Settings;
using VD.Core.Tasks;
using Xunit;

namespace VD.Core.Tests.Tasks
{
    [Collection("network")]
    public class TaskManagerTests
    {
        [Fact]
        public void ADownloadWaitsWhileItsSchedulePlanIsClosed()
        {
            Program.InitNativeMethods();
            var now = DateTime.Now;
            var plan = new SchedulePlan("closed") { Type = ShedulerType.Download, Enabled = true, ActiveDays = Enumerable.Repeat(true, 7).ToArray(),
                SchedulerStartTime = now.AddHours(2), SchedulerEndTime = now.AddHours(3) };
            ApplicationSettings.Instance.SchedulePlans.Add(plan);
            try
            {
                var profile = ConversionProfileManager.Instance.FindById(ConversionProfileManager.DEFAULT_PROFILE_ID);
                var guid = TaskManager.Instance.AddDownloadTask("http://vk.com/video1_" + Guid.NewGuid().ToString("N"),
                    Path.Combine(Path.GetTempPath(), "scheduled.mp4"), 2, profile, false, "", null, "Scheduled");
                var task = TaskManager.Instance.Tasks.First(t => t.Guid == guid);

                string since;
                Assert.Equal(TaskStatus.NeedToPrepare, task.Status);
                Assert.True(TaskManager.Instance.IsTaskScheduled(task, out since));
                Assert.Equal(now.AddHours(2).ToString("ddd HH:mm"), since);
                TaskManager.Instance.DeleteTask(task);
            }
            finally
            {
                ApplicationSettings.Instance.SchedulePlans.Remove(plan);
            }
        }
    }
}
