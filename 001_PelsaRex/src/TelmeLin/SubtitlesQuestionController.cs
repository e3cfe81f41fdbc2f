/*
 * Backs a modal question dialog. ViewDidLoad fills in its localized texts, and once the view is in
 * a window, Download becomes the window's default button, so Return triggers it. Each action ends
 * the application's modal session with a result code. Remember reports the checkbox state so the
 * caller can read it after the modal session returns.
 */
using System;
using System.CodeDom.Compiler;
using Foundation;
using VD.Core.Localization;
using AppKit;

namespace TelmeLin
{
	public partial class SubtitlesQuestionController : NSViewController
	{
        public override void ViewDidLoad()
		{
            this.LabelQuestion.StringValue = LocExtension.GetString("ClosedCaptions");
            this.CheckboxRemember.Title = LocExtension.GetString("Remember");
            this.btnDownload.Title = LocExtension.GetString("Download");
            this.btnCancel.Title = LocExtension.GetString("Cancel");
            this.btnNotNow.Title = LocExtension.GetString("NotNow");

            base.ViewDidLoad();
        }

        public bool Remember
        {
            get
            {
                return this.CheckboxRemember.State == NSCellStateValue.On;
            }
        }

		/// <summary>
		/// The default button is set here rather than in ViewDidLoad because View.Window is
		/// available only after the view has been placed in a window.
		/// </summary>
		public override void ViewDidAppear()
		{
			base.ViewDidAppear();

			//set default button
			View.Window.DefaultButtonCell = this.btnDownload.Cell;
		}

        #region Constructors

        // Called when created from unmanaged code
        public SubtitlesQuestionController(IntPtr handle) : base(handle)
		{
		}

		#endregion

        //close the window and send data back to parent
        [Action ("OkClicked:")]
		void OkClicked (NSObject sender){
            // A call with a null sender returns without ending the modal session.
            if (sender == null)
            {
                return;
            }

            NSApplication.SharedApplication.StopModalWithCode((int)DialogResult.Ok);
        }

        [Action("NoClicked:")]
        void NoClicked(NSObject sender)
        {
            if (sender == null)
            {
                return;
            }

            // This code becomes the return value of the call that started the modal session.
            NSApplication.SharedApplication.StopModalWithCode((int)DialogResult.No);
        }

        [Action("NotNowClicked:")]
        void NotNowClicked(NSObject sender)
        {
            // This action has no null check and returns the same No code as NoClicked, so the
            // caller cannot tell the two apart by the code alone.
            NSApplication.SharedApplication.StopModalWithCode((int)DialogResult.No);
        }
    }
}
