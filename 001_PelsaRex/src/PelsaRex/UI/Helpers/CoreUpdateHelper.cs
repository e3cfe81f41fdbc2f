/*
 * Replaces the core library next to the executable with a newer published build. UpdateCoreDLL
 * first asks CheckForUpdate, which compares the local file version with a remote JSON descriptor.
 * It then downloads the given location asynchronously into a temporary file. On completion, the
 * handler moves the current library to a backup name and copies the download into its place. The
 * inProgress flag is set before the download and cleared in the handler, so an overlapping call
 * cannot start a second download.
 */
using Newtonsoft.Json.Linq;
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using VD.Core.Helpers;
using VD.Core.Models;

namespace PelsaRex.UI.Helpers
{
    class CoreUpdateHelper
    {
        private const string JSON_LOCATION = "https://video-tool-online.example/windows/dll/coreversion.json";
        private const string DLL_NAME = "VD.Core.dll";
        private const string OLD_DLL_NAME = "VD.Core_Old.dll";

        private bool inProgress = false;
        private string tempDLLFile = string.Empty;

        public void UpdateCoreDLL()
        {
            string dllLocation;

            // The remote check runs on every call, before the inProgress guard, and GetData
            // returns its response synchronously.
            bool res = this.CheckForUpdate(out dllLocation);

            if (!res)
                return;

            if (string.IsNullOrEmpty(dllLocation))
                return;

            if (this.inProgress)
                return;

            this.inProgress = true;

            // The download target is the temporary file name with ".dll" appended.
            this.tempDLLFile = Path.GetTempFileName() + ".dll";


            WebClient webClient = new WebClient();

            webClient.DownloadFileCompleted += WebClient_DownloadFileCompleted;
            webClient.DownloadFileAsync(new Uri(dllLocation), this.tempDLLFile);

        }

        private void WebClient_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            this.inProgress = false;

            // A failed or cancelled download leaves the existing library untouched.
            if (e.Error == null && !e.Cancelled && !string.IsNullOrEmpty(this.tempDLLFile))
            {
                bool success = RenameExistingCoreFile();

                if (success)
                {
                    // The copy runs only after the current library was moved aside, so File.Copy
                    // without overwrite finds the destination free. Any error is swallowed and
                    // leaves the temp file in place.
                    try
                    {
                        string dstWithPath = Path.Combine(AppDomain.CurrentDomain.SetupInformation.ApplicationBase, DLL_NAME);
                        File.Copy(this.tempDLLFile, dstWithPath);

                        File.Delete(this.tempDLLFile);
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Returns true only when the library existed and was moved to the backup name. A missing
        /// library or any I/O error yields false, and the handler then skips the copy.
        /// </summary>
        private bool RenameExistingCoreFile()
        {
            string checkCoreDLL = Path.Combine(AppDomain.CurrentDomain.SetupInformation.ApplicationBase, DLL_NAME);

            if (File.Exists(checkCoreDLL))
            {
                string tmpOldNameExisting = Path.Combine(AppDomain.CurrentDomain.SetupInformation.ApplicationBase, OLD_DLL_NAME);

                try
                {
                    // An earlier backup is deleted first because File.Move fails when the
                    // destination already exists.
                    if (File.Exists(tmpOldNameExisting))
                        File.Delete(tmpOldNameExisting);

                    File.Move(checkCoreDLL, tmpOldNameExisting);
                    return true;
                }
                catch
                {
                    return false;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns true only when the local library exists with a file version, the descriptor's
        /// obligatory field equals 1, and CompareAppVersions of the remote and local versions is
        /// positive. The location field is stored in updateLocation before that comparison.
        /// </summary>
        private bool CheckForUpdate(out string updateLocation)
        {
            updateLocation = string.Empty;

            string checkCoreDLL = Path.Combine(AppDomain.CurrentDomain.SetupInformation.ApplicationBase, DLL_NAME);

            if (!File.Exists(checkCoreDLL))
                return false;

            string coreVersion = System.Diagnostics.FileVersionInfo.GetVersionInfo(Path.Combine(AppDomain.CurrentDomain.SetupInformation.ApplicationBase, DLL_NAME)).FileVersion;

            if (string.IsNullOrEmpty(coreVersion))
                return false;

            try
            {
                HttpHelper httpHelper = new HttpHelper();
                string res = httpHelper.GetData(new ResourceLocation(CoreUpdateHelper.JSON_LOCATION), 35000, USERAGENTS.DEFAULT, forLoginAPI: false);

                if (string.IsNullOrEmpty(res))
                    return false;

                JObject json = JObject.Parse(res);

                if (json["obligatory"].Value<int>() != 1)
                    return false;

                string v = json["version"].Value<string>();

                updateLocation = json["location"].Value<string>();

                return Utils.CompareAppVersions(v, coreVersion) > 0;
            }
            catch
            {
                // Network failures, unparsable JSON and missing fields all end here and report no
                // update.
                return false;
            }
        }
    }
}
