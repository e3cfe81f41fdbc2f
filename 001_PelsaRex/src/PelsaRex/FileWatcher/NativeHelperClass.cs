using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Interop;

namespace PelsaRex.FileWatcher
{
    public class NativeHelperClass
    {
        [DllImport("shell32.dll")]
        [PreserveSig]
        private static extern int SHGetKnownFolderPath(
            [MarshalAs(UnmanagedType.LPStruct)] Guid rfid,
            uint dwFlags,
            IntPtr hToken,
            out IntPtr pszPath);

        /// <summary>
        /// Returns the path of a known folder; the shell allocates the string, and it must always
        /// be freed with CoTaskMem, even when the call fails.
        /// </summary>
        private static string GetKnownFolderPath(Guid knownFolderId)
        {
            IntPtr pszPath = IntPtr.Zero;
            try
            {
                int hr = SHGetKnownFolderPath(knownFolderId, 0, IntPtr.Zero, out pszPath);
                // A non-negative HRESULT means success; a failing one becomes the matching .NET
                // exception.
                if (hr >= 0)
                    return Marshal.PtrToStringAuto(pszPath);
                throw Marshal.GetExceptionForHR(hr);
            }
            finally
            {
                if (pszPath != IntPtr.Zero)
                    Marshal.FreeCoTaskMem(pszPath);
            }
        }

        /// <summary>
        /// Returns the TelmeLin folder under the user's local-low folder, creating it when it
        /// does not exist yet.
        /// </summary>
        public static string GetLocalLowVDFolderPath()
        {
            Guid localLowId = new Guid("A520A1A4-1780-4FF6-BD18-167343C5AF16"); //FOLDERID_LocalAppDataLow 
            string pszPath = GetKnownFolderPath(localLowId);

            return CreateLocalLocalVDFolder(pszPath);
        }

        private static string CreateLocalLocalVDFolder(string localLowPath)
        {
            string path = localLowPath + @"\TelmeLin";

            if (Directory.Exists(path)) return path;

            // CreateDirectory also succeeds when the folder already exists, so a race with another
            // creator is harmless.
            return Directory.CreateDirectory(path).FullName;
        }
    }
}
