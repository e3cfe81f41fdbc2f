using System;
using System.IO;
using VD.Core.ErrorManagement;
using VD.Core.Settings;

namespace PelsaRex.Wrapper
{
    /// <summary>
    /// The command-line tools the app runs (yt-dlp, node) ship in the Tools folder beside the
    /// executable and are run from the Tools folder of the local data folder, where they can update
    /// themselves without rights to the install folder.
    /// </summary>
    internal static class ToolDeployer
    {
        public static string ShippedToolsFolder
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Tools"); }
        }

        public static string ToolsFolder
        {
            get { return Path.Combine(ApplicationSettings.LocalAppData, "Tools"); }
        }

        /// <summary>
        /// Copies the shipped tool to the tools folder when it is not there yet or the shipped copy
        /// is newer. Returns whether the tool is in place.
        /// </summary>
        public static bool EnsureDeployed(string fileName)
        {
            string target = Path.Combine(ToolsFolder, fileName);
            string source = Path.Combine(ShippedToolsFolder, fileName);
            try
            {
                if (File.Exists(source) &&
                    (!File.Exists(target) || File.GetLastWriteTimeUtc(source) > File.GetLastWriteTimeUtc(target)))
                {
                    Directory.CreateDirectory(ToolsFolder);
                    File.Copy(source, target, true);
                }
            }
            catch (Exception e)
            {
                Logger.Instance.ErrorException("ToolDeployer.EnsureDeployed " + fileName, e);
            }
            return File.Exists(target);
        }

        /// <summary>
        /// The deployed tool, or the shipped one when it could not be deployed.
        /// </summary>
        public static string GetToolPath(string fileName)
        {
            string target = Path.Combine(ToolsFolder, fileName);
            return File.Exists(target) ? target : Path.Combine(ShippedToolsFolder, fileName);
        }
    }
}
