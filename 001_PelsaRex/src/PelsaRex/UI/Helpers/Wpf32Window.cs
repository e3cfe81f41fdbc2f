/*
 * Exposes a WPF window's native handle through the Windows Forms IWin32Window interface, reading
 * it once at construction, for Windows Forms APIs that take an owner window.
 */
using System;
using System.Windows.Forms;
using System.Windows.Interop;

namespace PelsaRex.UI.Helpers
{
    public class Wpf32Window : System.Windows.Forms.IWin32Window
    {
        public Wpf32Window(System.Windows.Window wpfWindow)
        {
            Handle = new WindowInteropHelper(wpfWindow).Handle;
        }

        public IntPtr Handle
        {
            get;
            private set;
        }
    }
}
