using System.Windows.Threading;

namespace PelsaRex.UI.Helpers
{
    public static class DispatcherHelper
    {
        /// <summary>
        /// Lets the UI thread handle what is queued (layout, rendering, input) before going on, as
        /// WinForms' Application.DoEvents does.
        /// </summary>
        public static void DoEvents()
        {
            var frame = new DispatcherFrame();
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background,
                new DispatcherOperationCallback(ExitFrame), frame);
            Dispatcher.PushFrame(frame);
        }

        private static object ExitFrame(object frame)
        {
            ((DispatcherFrame)frame).Continue = false;
            return null;
        }
    }
}
