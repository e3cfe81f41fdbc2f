using System;
using System.IO;
using System.Linq;
using System.Threading;
using TelmeLin.ViewControllers.Download;
using VD.Core.Conversion;
using VD.Core.Enums;
using VD.Core.Models;
using VD.Core.Settings;
using VD.Core.Tasks;
using VD.Core.Tests.Support;
using Xunit;

namespace VD.Core.Tests.Tasks
{
    [Collection("network")]
    public class ConversionsAtOnceTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        private readonly GateConverter _converter = new GateConverter();

        public ConversionsAtOnceTests()
        {
            Directory.CreateDirectory(_folder);
            File.WriteAllText(Path.Combine(_folder, "a.flv"), "flv");
            File.WriteAllText(Path.Combine(_folder, "b.flv"), "flv");
        }

        public void Dispose()
        {
            _converter.Open.Set();
            Directory.Delete(_folder, true);
        }

        [Fact]
        public void TwoConversionsRunAtOnceWhenTheSettingSaysTwo()
        {
            int before = ApplicationSettings.Instance.MaxConcurentConversions;
            ApplicationSettings.Instance.MaxConcurentConversions = 2;
            try
            {
                TaskManager.Instance.AddConversionTasks(new[] { Path.Combine(_folder, "a.flv"), Path.Combine(_folder, "b.flv") },
                    ConversionProfileManager.Instance.FindById("VideoHD"), _converter);

                SpinWait.SpinUntil(() => _converter.MostAtOnce == 2, 5000);
                _converter.Open.Set();
                WaitForEnd();
                Assert.Equal(2, _converter.MostAtOnce);
            }
            finally
            {
                ApplicationSettings.Instance.MaxConcurentConversions = before;
            }
        }

        [Fact]
        public void TheMacListCountsAConvertingConversionAsActive()
        {
            TaskManager.Instance.AddConversionTask(Path.Combine(_folder, "a.flv"), null, ConversionProfileManager.Instance.FindById("VideoHD"), _converter, false);
            var task = TaskManager.Instance.Tasks.OfType<ConversionTask>().Last(t => t.OriginalFile.StartsWith(_folder));

            SpinWait.SpinUntil(() => _converter.MostAtOnce == 1, 5000);
            bool active = new DownloadModel { OriginalConversionTask = task }.IsTaskActive;
            _converter.Open.Set();
            WaitForEnd();

            Assert.True(active);
        }

        private void WaitForEnd()
        {
            Wait.For(() => !TaskManager.Instance.Tasks.OfType<ConversionTask>().Any(t => t.OriginalFile.StartsWith(_folder)
                && t.Status != TaskStatus.Ended && t.Status != TaskStatus.EndedWithError));
        }

        /// <summary>
        /// Holds each conversion until Open is set (5 s at most) and counts how many it holds at once.
        /// </summary>
        private class GateConverter : ConversionTaskTests.RecordingConverter
        {
            public readonly ManualResetEventSlim Open = new ManualResetEventSlim();
            public int MostAtOnce;
            private int _inside;

            public override void ConvertFile(string sourceFile, string targetFile, VideoConversionProfile conversionProfile)
            {
                lock (Open)
                {
                    MostAtOnce = Math.Max(MostAtOnce, ++_inside);
                }
                Open.Wait(5000);
                lock (Open)
                {
                    _inside--;
                }
                base.ConvertFile(sourceFile, targetFile, conversionProfile);
            }
        }
    }
}
