using System;
using System.Linq;
using System.Threading;
using VD.Core.Tasks;
using Xunit;

namespace VD.Core.Tests.Support
{
    internal static class Wait
    {
        /// <summary>
        /// Returns once the condition holds; fails the test when it still does not after 30 seconds.
        /// </summary>
        internal static void For(Func<bool> condition)
        {
            var until = DateTime.Now.AddSeconds(30);
            while (!condition())
            {
                Assert.True(DateTime.Now < until, "timed out");
                Thread.Sleep(20);
            }
        }

        /// <summary>
        /// Returns the download the task manager holds that matches, once it holds one; the list is read
        /// under its lock, as the manager adds tasks on other threads.
        /// </summary>
        internal static DownloadTask ForDownload(Func<DownloadTask, bool> match)
        {
            DownloadTask task = null;
            For(() =>
            {
                lock (TaskManager.Instance.Tasks)
                    return (task = TaskManager.Instance.Tasks.OfType<DownloadTask>().FirstOrDefault(match)) != null;
            });
            return task;
        }
    }
}
