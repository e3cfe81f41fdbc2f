/*
 * Static helpers for the WPF application: pack URIs for resources in this assembly, power actions
 * (hibernate, sleep and a WMI shutdown), launching a command, reading a per-user shell folder path
 * from the registry, UTF-8 Base64 encoding, and converting window states between the WPF enum and
 * the core enum. The methods share no state except the cached assembly short name that MakePackUri
 * reads.
 */
using System;
using System.IO;
using System.Management;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using VD.Core.Interfaces;
using VD.Core.TalviNia;
using PelsaRex.Properties;
using WForms = System.Windows.Forms;
using VD.Core.Enums;
using PelsaRex.Integration.Search;
using PelsaRex.UI.Enums;

namespace PelsaRex.Instrumentation
{
    public static class Common
    {
        /// <summary>
        /// Cached assembly short name; it stays null until AssemblyShortName is first read.
        /// </summary>
        static string _assemblyShortName;

        #region Public Methods

        public static System.Uri MakePackUri(string relativeFile)
        {
            var uriString = "pack://application:,,,/" + AssemblyShortName +
                ";component/" + relativeFile;
            return new System.Uri(uriString);
        }

        static string AssemblyShortName
        {
            get
            {
                // The name is computed on the first read and returned from the cache on later
                // reads.
                if (_assemblyShortName == null)
                {
                    var a = typeof(Common).Assembly;
                    //Pull out the FullName property, which is the assembly's fully-qualified name  
                    //Pull out the short name, which is everything preceding the first comma  
                    _assemblyShortName = a.ToString().Split(',')[0];
                }
                return _assemblyShortName;

            }
        }

        /// <summary>
        /// Runs File.Delete on a thread-pool task, so an error such as a locked file surfaces
        /// through the returned task and not at the call.
        /// </summary>
        public static Task DeleteFileAsync(string fileName)
        {
            return Task.Factory.StartNew(() => System.IO.File.Delete(fileName));
        }

        public static void HibernatePC()
        {
            // The two true arguments force the hibernation without asking applications, and they
            // disable wake events.
            WForms.Application.SetSuspendState(WForms.PowerState.Hibernate, true, true);
        }

        public static void OpenByShell(string cmd)
        {
            // A null or empty command is ignored. Any other value goes straight to Process.Start
            // as a file name or command.
            if (!string.IsNullOrEmpty(cmd))
                System.Diagnostics.Process.Start(cmd);
        }

        public static string ReadShellFolderPath(string folderName, string defaultValue)
        {
            try
            {
                var regKey = Microsoft.Win32.Registry.CurrentUser;
                // CreateSubKey opens the key and creates it if it is absent, so a missing key
                // yields an empty key and the GetValue default.
                regKey = regKey.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Explorer\Shell Folders");
                var folderPathObj = regKey.GetValue(folderName, defaultValue);
                if (folderPathObj != null)
                {
                    var folderPath = folderPathObj as string;
                    // A stored value that is not a string, or is an empty string, also falls back
                    // to defaultValue.
                    return !String.IsNullOrEmpty(folderPath) ? folderPath : defaultValue;
                }
                else
                    return defaultValue;
            }
            catch
            {
                // Any registry failure returns an empty string, not defaultValue, so callers see a
                // different value here than for a missing entry.
                return String.Empty;
            }
        }

        public static string Base64Encode(string plainText)
        {
            // Converts the text to UTF-8 bytes, then to Base64; for example "hi" becomes "aGk=".
            var plainTextBytes = System.Text.Encoding.UTF8.GetBytes(plainText);
            return System.Convert.ToBase64String(plainTextBytes);
        }

        public static void ShutDownPC()
        {
            ManagementBaseObject outParams = null;
            var mcWin32 = new ManagementClass("Win32_OperatingSystem");
            mcWin32.Get();
            //Activate the shutdown privilege for our user
            mcWin32.Scope.Options.EnablePrivileges = true;
            var inParams = mcWin32.GetMethodParameters("Win32Shutdown");
            //Flag 1 means we want to shut down the system. Use "2" to reboot. 
            inParams["Flags"]    = "1";
            inParams["Reserved"] = "0";
            // The parameters are filled once and sent to each operating-system instance that WMI
            // returns. An error from any invocation is swallowed, and the method reports nothing
            // about success.
            foreach (ManagementObject objOS in mcWin32.GetInstances())
            {
                try
                {
                    outParams = objOS.InvokeMethod("Win32Shutdown", (System.Management.ManagementBaseObject)inParams, null);
                }
                catch
                {
                }
            }
        }

        public static void SleepPC()
        {
            // This is the same call as HibernatePC, with the Suspend power state instead of
            // Hibernate.
            WForms.Application.SetSuspendState(WForms.PowerState.Suspend, true, true);
        }

        /// <summary>
        /// Both conversions reuse the integer value, so they map correctly only while the two enums
        /// give their states the same numbers. A value with no matching member is still returned as
        /// that number.
        /// </summary>
        public static VD.Core.Enums.WindowState ToCoreWindowState(this System.Windows.WindowState value)
        {
            return (VD.Core.Enums.WindowState)Enum.ToObject(typeof(VD.Core.Enums.WindowState), (int)value);
        }
        public static System.Windows.WindowState ToSystemWindowState(this VD.Core.Enums.WindowState value)
        {
            return (System.Windows.WindowState)Enum.ToObject(typeof(System.Windows.WindowState), (int)value);
        }
        #endregion Public Methods
    }
}
