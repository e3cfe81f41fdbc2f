using System;
using VD.Core.Broadcasts;
using VD.Core.Messages;
using VD.Core.Common;
using VD.Core.Interfaces;
using TelmeLin;

namespace VD.Mac.Common
{
    /// <summary>
    /// Shows and hides broadcast messages through the main controller.
    /// </summary>
    public class NotificationMessageHandler : IBackMessageBrowser
    {
        public NotificationMessageHandler(VDMainController mainController)
        {
            MainController = mainController;
        }

        /// <summary>
        /// Gets or sets the main controller.
        /// </summary>
        /// <value>The main controller.</value>
        private VDMainController MainController { get; set; }

        #region IBackMessageBrowser implementation

        /// <summary>
        /// Shows the message
        /// </summary>
        /// <param name="message"></param>
        public void Show(Broadcast message)
        {
            DisplayNotification(message);
        }

        /// <summary>
        /// Dispatches a method to display notification in main thread
        /// </summary>
        /// <param name="objParameter"></param>
        private void DisplayNotification(object objParameter)
        {
            // Anything that is not a Broadcast, null included, is ignored.
            if (objParameter != null && objParameter is Broadcast)
            {
                Broadcast message = (Broadcast)objParameter;

                //toggle
                MainController.ToggleBroadcast(true, message);

                //update - save time when we show notification
                try
                {
                    // The display time is stored so later checks know when a message was last
                    // shown; a failure to save does not stop the message from being shown.
                    MessageManager.Instance.LastMessageDisplayTime = DateTime.Now;
                    MessageManager.Instance.Save();
                }
                catch { }
            }
        }

        /// <summary>
        /// Hides given message if it is already visible
        /// </summary>
        /// <param name="message"></param>
        public void Hide(Broadcast message)
        {
            CloseNotification(message);
        }

        /// <summary>
        /// Closes the current dialog
        /// </summary>
        /// <param name="objParameter"></param>
        private void CloseNotification(object objParameter)
        {
            // Hiding clears whatever broadcast is showing, whichever message was passed in.
            MainController.ToggleBroadcast(false, null);
        }
        #endregion
    }
}
