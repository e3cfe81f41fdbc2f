using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using VD.Core.ErrorManagement;
using VD.Core.Settings;
using Xunit;

namespace VD.Core.Tests.ErrorManagement
{
    [Collection("network")]
    public class LogManagerTests
    {
        private readonly string _tag = Guid.NewGuid().ToString("N");

        [Fact]
        public void KeepsEveryItemAddedFromSeveralThreads()
        {
            Parallel.For(0, 400, i => LogManager.Instance.Add(new LogItem { Type = LogItemType.Notification, Description = _tag + " " + i, Occured = DateTime.Now }));

            var added = LogManager.Instance.Where(l => l.Description.StartsWith(_tag)).Select(l => l.Description).ToList();
            Assert.Equal(400, added.Distinct().Count());
        }

        [Fact]
        public async Task AddsOnTheScreensThreadOnceItIsSet()
        {
            var screen = new QueueContext();
            LogManager.Instance.Context = screen;
            try
            {
                await Task.Run(() => LogManager.Instance.Add(new LogItem { Description = _tag }));
                Assert.DoesNotContain(LogManager.Instance, l => l.Description == _tag);

                screen.RunPosted();
                Assert.Contains(LogManager.Instance, l => l.Description == _tag);
            }
            finally
            {
                LogManager.Instance.Context = null;
            }
        }

        [Fact]
        public void TheLogFileHoldsTheEventsAndNotTheDebuggingEntries()
        {
            var occured = new DateTime(2024, 1, 2, 3, 4, 5);
            LogManager.Instance.Add(new LogItem { Type = LogItemType.Error, Description = _tag + " failed", UserInfo = "cat.mp4", Exception = new IOException("Disk full"), Occured = occured });
            LogManager.Instance.Add(new LogItem { Type = LogItemType.Debug, Description = _tag + " detail", Occured = occured });

            // As the "Generate log file" menu writes the event list's entries, a line each.
            string[] lines = LogManager.Instance.Where(LogManager.LogEventsFilter).Select(l => l.ToString()).Where(l => l.Contains(_tag)).ToArray();

            Assert.Equal(new[] { "2024-01-02 03:04:05 [Error] " + _tag + " failed (cat.mp4) IOException: Disk full" }, lines);
        }

        [Fact]
        public void TheLoggerWritesItsFileAndTheEventLog()
        {
            Logger.Instance.FatalException(_tag, new InvalidOperationException("broken"));

            string text = File.ReadAllText(Path.Combine(ApplicationSettings.LocalAppData, "log.txt"));
            Assert.Contains("FATAL " + _tag + Environment.NewLine + "System.InvalidOperationException: broken", text);
            LogItem item = LogManager.Instance.Single(l => l.Description == "FATAL " + _tag);
            Assert.False(LogManager.LogEventsFilter(item));
        }

        private class QueueContext : SynchronizationContext
        {
            private readonly Queue<(SendOrPostCallback, object)> _posted = new Queue<(SendOrPostCallback, object)>();

            public override void Post(SendOrPostCallback d, object state)
            {
                lock (_posted)
                {
                    _posted.Enqueue((d, state));
                }
            }

            public void RunPosted()
            {
                lock (_posted)
                {
                    while (_posted.Count > 0)
                    {
                        var (d, state) = _posted.Dequeue();
                        d(state);
                    }
                }
            }
        }
    }
}
