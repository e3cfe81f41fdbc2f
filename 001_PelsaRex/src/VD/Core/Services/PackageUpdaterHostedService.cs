using Microsoft.Extensions.Hosting;
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using VD.Core.ErrorManagement;
using PelsaRex.Wrapper;

namespace VD.Core.Services {
    internal class PackageUpdaterHostedService : BackgroundService {
        /// <summary>
        /// Delay between update attempts in milliseconds: 1000 * 60 * 5 = 300000, five minutes.
        /// </summary>
        private readonly int _period = 1000 * 60 * 5;
        public PackageUpdaterHostedService() : base() {
            LogManager.Instance.Add(new LogItem {
                Type = LogItemType.Information,
                Description = "Init Package Updater Service ...",
                Occured = DateTime.Now
            });

            Debug.WriteLine("Init Package Updater Service ...");
        }

        protected override async Task ExecuteAsync(CancellationToken stoppingToken) {
            LogManager.Instance.Add(new LogItem {
                Type = LogItemType.Information,
                Description = "ExecuteAsync Package Updater Service.",
                Occured = DateTime.Now
            });

            while (!stoppingToken.IsCancellationRequested) {
                // Waits before each update, so the first update runs five minutes after start
                // rather than at once. Cancelling during the wait throws instead of returning
                // normally.
                await Task.Delay(_period, stoppingToken);

                Debug.WriteLine("Ytdlp Updating...");
                YtdlpWrapperRaw ytdlp = new YtdlpWrapperRaw();
                // Blocks this loop until the tool's self-update finishes, so update runs never
                // overlap.
                ytdlp.ExecuteSync("-U");
            }
        }
    }
}
