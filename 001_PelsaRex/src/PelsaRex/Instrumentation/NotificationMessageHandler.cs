using System;
using VD.Core.Broadcasts;
using VD.Core.Messages;

namespace PelsaRex.Instrumentation
{
    /// <summary>
    /// Shows and hides the broadcast messages of the back messenger in the main window's tabs.
    /// </summary>
    public class NotificationMessageHandler : IBackMessageBrowser
    {
        private readonly MainWindow _mainWindow;

        public NotificationMessageHandler(MainWindow mainWindow)
        {
            _mainWindow = mainWindow;
        }

        public void Show(Broadcast message)
        {
            if (message == null)
                return;
            _mainWindow.Dispatcher.Invoke(new Action(() => (_mainWindow.DataContext as PelsaRex.ViewModel.MainWindowViewModel)?.ShowBroadcast(message)));
            try
            {
                // The display time is stored so later checks know when a message was last shown;
                // a failure to save does not stop the message from being shown.
                MessageManager.Instance.LastMessageDisplayTime = DateTime.Now;
                MessageManager.Instance.Save();
            }
            catch
            {
            }
        }

        public void Hide(Broadcast message)
        {
            _mainWindow.Dispatcher.Invoke(new Action(() => (_mainWindow.DataContext as PelsaRex.ViewModel.MainWindowViewModel)?.HideBroadcast()));
        }
    }
}
