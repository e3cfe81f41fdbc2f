using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Hosting;
using VD.Core.ErrorManagement;
using VD.Core.Settings;

namespace PelsaRex.Services
{
    /// <summary>
    /// Deletes the thumbnails the app leaves in its local data folder once they have outlived their
    /// time to live, so a long session does not fill the disk. It runs once an hour.
    /// </summary>
    internal class TimeToLiveHostedService : BackgroundService
    {
        private static readonly TimeSpan Period = TimeSpan.FromHours(1);
        private static readonly TimeSpan TimeToLive = TimeSpan.FromDays(1);

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            while (!stoppingToken.IsCancellationRequested)
            {
                await Task.Delay(Period, stoppingToken);
                CleanUp(Path.Combine(ApplicationSettings.LocalAppData, "Thumbnails"), "*");
                CleanUp(ApplicationSettings.LocalAppData, "*.jpg");
            }
        }

        private static void CleanUp(string folder, string pattern)
        {
            if (!Directory.Exists(folder))
                return;
            DateTime limit = DateTime.UtcNow - TimeToLive;
            foreach (string file in Directory.GetFiles(folder, pattern))
            {
                try
                {
                    if (File.GetLastWriteTimeUtc(file) < limit)
                        File.Delete(file);
                }
                catch (Exception e)
                {
                    // A file in use is left for the next run.
                    Logger.Instance.ErrorException("TimeToLiveHostedService.CleanUp", e);
                }
            }
        }
    }
}
