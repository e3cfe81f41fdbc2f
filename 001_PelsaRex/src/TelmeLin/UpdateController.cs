/*
 * Downloads an installer into the temporary directory while a modal progress view is shown.
 * SetData stores a URL and starts the process. A thread-pool task fills in a missing URL from the
 * update check, and its continuation starts an asynchronous WebClient download. Progress events
 * are moved to the main thread to update the bar and the byte counts. Completion, failure or
 * Cancel ends the modal session with OK or Cancel, after logging any error, and InstallerPath
 * tells the caller where the file was saved.
 */
using System;
using System.ComponentModel;
using Foundation;
using VD.Core.Localization;
using VD.Core.AutoUpdate;
using VD.Core.Enums;
using VD.Core.ErrorManagement;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using AppKit;
using VD.Core.Common;
using TelmeLin.Common;

namespace TelmeLin
{
	public partial class UpdateController : NSViewController
	{
        /// <summary>
        /// A single client is kept in a field so that Cancel can stop the download it started.
        /// </summary>
        WebClient webClient = new WebClient();
        string downloadUrl = String.Empty;
        public string InstallerPath { get; private set; }

        #region Constructors

        // Called when created from unmanaged code
        public UpdateController(IntPtr handle) : base(handle)
		{
		}

        #endregion
        /// <summary>
        /// A null or empty URL makes the process look up the download link through the update check
        /// first.
        /// </summary>
        public void SetData(string url)
        {
            this.downloadUrl = url;

            BeginUpdateProcess();
        }
        
        public override void ViewDidLoad()
        {
            this.LabelStatus.StringValue = LocExtension.GetString("UpdateDownloading");
            this.LabelProgress.StringValue = "0 / 0";

            ButtonCancel.Title = LocExtension.GetString("Cancel");

            base.ViewDidLoad();
        }

        private void BeginUpdateProcess()
        {
            Task.Factory.StartNew(() => {
                // URL resolution runs on a thread-pool task, off the main thread; the shared field
                // is written from there.
                this.downloadUrl = String.IsNullOrEmpty(downloadUrl) ? GetDownloadUrl() : downloadUrl;
            }).ContinueWith(obj => {
                // The continuation runs whether or not the first task failed. A thrown exception
                // and an empty URL are both logged and end the session with Cancel; for an empty
                // URL the logged exception is null.
                if (obj.IsFaulted || String.IsNullOrEmpty(downloadUrl))
                {
                    Exception error = obj.Exception;
                    // Logging and ending the modal session are marshalled to the main thread, and
                    // the continuation waits for them before returning.
                    InvokeOnMainThread(() => {
                        LogManager.Instance.Add(new LogItem(){
                            Type = LogItemType.ERROR,
                            Description = LocExtension.GetString("UpdateError"),
                            Exception = error
                        });
                        NSApplication.SharedApplication.StopModalWithCode((int)DialogResult.Cancel);
                    });
                    return;
                }

                // GetTempFileName creates an empty temporary file as a side effect; only its
                // directory is used here.
                string temporalDir = Path.GetDirectoryName(Path.GetTempFileName());
                // The installer keeps the last segment of the URL as its name; for example, a URL
                // ending in /App.dmg gives App.dmg.
                string fileName = Path.GetFileName(downloadUrl);
                
                this.InstallerPath = Path.Combine(temporalDir, fileName);
                webClient.DownloadProgressChanged += webClient_DownloadProgressChanged;
                webClient.DownloadFileCompleted += webClient_DownloadFileCompleted;
                // The call returns at once, and the download is reported through the two handlers
                // attached just above.
                webClient.DownloadFileAsync(new Uri(downloadUrl), this.InstallerPath);
            });
        }

        void webClient_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            // BeginInvokeOnMainThread does not wait, so updating the UI does not hold up the
            // thread that raises progress events.
            BeginInvokeOnMainThread(() => {
                Progress.DoubleValue = (double)e.ProgressPercentage;
                // TotalBytesToReceive is −1 when the server does not report a length.
                this.LabelProgress.StringValue = String.Format("{0} / {1}", ByteFormatter.ToString(e.BytesReceived), ByteFormatter.ToString(e.TotalBytesToReceive));
            });
        }

        void webClient_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                InvokeOnMainThread(() => { 
                    LogManager.Instance.Add(new LogItem(){
                        Type = LogItemType.ERROR,
                        Description = LocExtension.GetString("UpdateError"),
                        Exception = e.Error
                    });
                    NSApplication.SharedApplication.StopModalWithCode((int)DialogResult.Cancel);
                });
            }
            else
            {
                InvokeOnMainThread(() => {
                    // The Cancel button is disabled before the session ends with OK.
                    ButtonCancel.Enabled = false;
                    NSApplication.SharedApplication.StopModalWithCode((int)DialogResult.OK);
                });
            }
        }

        string GetDownloadUrl()
        {
            // The build string joins the short version and the build number; for example, 2.1.0
            // and 345 give 2.1.0.345.
            string currentBuild = NSBundle.MainBundle.InfoDictionary["CFBundleShortVersionString"] + "." + NSBundle.MainBundle.InfoDictionary["CFBundleVersion"];
            string updateMessage = string.Empty;
            string trialDownload = string.Empty;
            string premiumDownload = string.Empty;

            AutoUpdateUtility.UpdateAvailable(currentBuild, Platform.MAC_OS_X, out updateMessage, out trialDownload, out premiumDownload);

            // The trial or premium link is picked by the running edition, and the field is also
            // written here on the background thread.
            downloadUrl = FunctionalityManagementCore.Instance.Version == FunctionalityManagementCore.ApplicationVersion.Trial ? trialDownload : premiumDownload;

            return downloadUrl;
        }

        [Action("CancelClicked:")]
        void CancelClicked(NSObject sender)
        {
            if (sender == null)
            {
                return;
            }

            // Any exception from CancelAsync is ignored, so a Cancel click always ends the session
            // with Cancel.
            try
            {
                webClient.CancelAsync();
            }
            catch (Exception)
            {
            }
            
            NSApplication.SharedApplication.StopModalWithCode((int)DialogResult.Cancel);
        }
    }
}
