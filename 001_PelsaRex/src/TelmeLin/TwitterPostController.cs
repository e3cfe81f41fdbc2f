/*
 * Lets the user edit and send a short post about a downloaded video. SetData writes a localized
 * message with the video URL appended and shows its length against 140. ViewDidLoad localizes the
 * controls and attaches a formatter that is given this controller. Send tries to post and, after a
 * failure, keeps retrying as long as the user does not choose Cancel in the error alert. It then
 * ends the modal session with Yes or Cancel.
 */
using System;
using System.CodeDom.Compiler;
using Foundation;
using AppKit;
using VD.Core.Localization;
using VD.Core.Helpers;
using TelmeLin.Common;
using VD.Core.Interfaces;

namespace TelmeLin
{
	public partial class TwitterPostController : NSViewController
	{
        public string VideoUrl {get; private set;}

        public void SetCounter(int messageLength)
        {
            // For example, a message length of 57 shows "57 / 140".
            this.LabelCaracters.StringValue = messageLength + " / 140";
        }

        public void SetData(string videoUrl, bool isPlaylist)
        {
            this.VideoUrl = videoUrl;
            
            // The playlist flag only chooses which localized sentence opens the message.
            this.TextMessage.StringValue = isPlaylist ? LocExtension.GetString("FacebookEventMessage_DownloadedPL") : LocExtension.GetString("FacebookEventMessage_Downloaded");
            this.TextMessage.StringValue = this.TextMessage.StringValue + " " + videoUrl;
            // The count is the .NET string length in UTF-16 units, and it includes the appended
            // URL and the space before it.
            this.LabelCaracters.StringValue = this.TextMessage.StringValue.Length + " / 140";
        }

        public override void ViewDidLoad()
        {
            this.ButtonSend.Title = LocExtension.GetString("Send");
            this.ButtonCancel.Title = LocExtension.GetString("Cancel");
            this.BoxHeader.Title = LocExtension.GetString("PostMessageCaption");
            
            TwitterMessageFormatter formatter = new TwitterMessageFormatter(this);
            this.TextMessage.Formatter = formatter;

            base.ViewDidLoad();
        }

        #region Constructors

        // Called when created from unmanaged code
        public TwitterPostController(IntPtr handle) : base(handle)
        {
        }

        #endregion

        [Action("CancelClicked:")]
        void CancelClicked(NSObject sender)
        {
            if (sender == null)
            {
                return;
            }

            NSApplication.SharedApplication.StopModalWithCode((int)DialogResult.Cancel);
        }

        [Action("SendClicked:")]
        void SendClicked(NSObject sender)
        {
            // A call with a null sender leaves the dialog open.
            if (sender == null)
            {
                return;
            }

            TwitterIntegrationHelper helper = new TwitterIntegrationHelper(new HMACryptor());

            // A first attempt that succeeds closes the dialog with Yes and no alert.
            if (helper.PostMessage(this.TextMessage.StringValue, true))
            {
                NSApplication.SharedApplication.StopModalWithCode((int)DialogResult.Yes);
                return;
            }

            bool succeeded = false;
            // Each time the alert returns anything other than Cancel, the post is tried again, and
            // a success ends the loop. For example, fail, retry, fail, then Cancel gives Cancel.
            while (Helper.ShowConfirmationAlert(LocExtension.GetString("TwitterPostErrorMessage"), NSAlertStyle.Critical, false, null) != (int)DialogResult.Cancel)
            {
                if (helper.PostMessage(this.TextMessage.StringValue, true))
                {
                    succeeded = true;
                    break;
                }
            }

            int retCode = succeeded ? (int)DialogResult.Yes : (int)DialogResult.Cancel;
            NSApplication.SharedApplication.StopModalWithCode(retCode);
        }
	}
}
