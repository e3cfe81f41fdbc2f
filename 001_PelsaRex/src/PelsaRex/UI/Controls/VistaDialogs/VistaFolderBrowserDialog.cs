using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace PelsaRex.UI.Controls.VistaDialogs
{
    /// <summary>
    /// A folder picker: the Vista-style common dialog (IFileOpenDialog picking folders) on Vista
    /// and later, the classic folder browser before that.
    /// </summary>
    public class VistaFolderBrowserDialog
    {
        public VistaFolderBrowserDialog()
        {
            Description = string.Empty;
            SelectedPath = string.Empty;
            ShowNewFolderButton = true;
        }

        /// <summary>
        /// The text shown above the tree (classic dialog), or as the title when UseDescriptionForTitle.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// The Vista-style dialog shows Description as its title.
        /// </summary>
        public bool UseDescriptionForTitle { get; set; }

        /// <summary>
        /// The folder the dialog opens in, and after OK the folder chosen.
        /// </summary>
        public string SelectedPath { get; set; }

        public bool ShowNewFolderButton { get; set; }

        public bool? ShowDialog()
        {
            return ShowDialog(null);
        }

        /// <summary>
        /// Shows the dialog over owner (or the active window) and returns true when a folder was chosen.
        /// </summary>
        public bool? ShowDialog(Window owner)
        {
            IntPtr ownerHandle = owner == null ? GetActiveWindowHandle() : new WindowInteropHelper(owner).Handle;
            return NativeMethods.IsVistaOrLater ? RunVistaDialog(ownerHandle) : RunClassicDialog(ownerHandle);
        }

        private static IntPtr GetActiveWindowHandle()
        {
            var active = Application.Current == null ? null : Application.Current.MainWindow;
            return active == null ? IntPtr.Zero : new WindowInteropHelper(active).Handle;
        }

        private bool RunVistaDialog(IntPtr owner)
        {
            var dialog = (IFileOpenDialog)new FileOpenDialogRCW();
            try
            {
                SetDialogProperties(dialog);
                int result = dialog.Show(owner);
                if (result < 0)
                {
                    if ((uint)result == (uint)HRESULT.ERROR_CANCELLED)
                        return false;
                    throw Marshal.GetExceptionForHR(result);
                }
                IShellItem item;
                dialog.GetResult(out item);
                string path;
                item.GetDisplayName(NativeMethods.SIGDN.SIGDN_FILESYSPATH, out path);
                SelectedPath = path;
                return true;
            }
            finally
            {
                Marshal.FinalReleaseComObject(dialog);
            }
        }

        private void SetDialogProperties(IFileOpenDialog dialog)
        {
            if (UseDescriptionForTitle && !string.IsNullOrEmpty(Description))
                dialog.SetTitle(Description);

            dialog.SetOptions(NativeMethods.FOS.FOS_PICKFOLDERS | NativeMethods.FOS.FOS_FORCEFILESYSTEM | NativeMethods.FOS.FOS_FILEMUSTEXIST);

            if (!string.IsNullOrEmpty(SelectedPath))
            {
                string parent = Path.GetDirectoryName(SelectedPath);
                if (parent == null || !Directory.Exists(parent))
                {
                    dialog.SetFileName(SelectedPath);
                }
                else
                {
                    string folder = Path.GetFileName(SelectedPath);
                    dialog.SetFolder(NativeMethods.CreateItemFromParsingName(parent));
                    dialog.SetFileName(folder);
                }
            }
        }

        private bool RunClassicDialog(IntPtr owner)
        {
            using (var dialog = new System.Windows.Forms.FolderBrowserDialog())
            {
                dialog.Description = Description;
                dialog.SelectedPath = SelectedPath;
                dialog.ShowNewFolderButton = ShowNewFolderButton;
                var result = dialog.ShowDialog(new Win32WindowWrapper(owner));
                if (result != System.Windows.Forms.DialogResult.OK)
                    return false;
                SelectedPath = dialog.SelectedPath;
                return true;
            }
        }

        private sealed class Win32WindowWrapper : System.Windows.Forms.IWin32Window
        {
            public Win32WindowWrapper(IntPtr handle)
            {
                Handle = handle;
            }

            public IntPtr Handle { get; private set; }
        }
    }
}
