/*
 * Content of a modal question asking whether to fetch a site's private videos through the browser.
 * Yes stores the Remember checkbox state in ApplicationSettings, saves it and ends the modal
 * session with 1000. Cancel ends the session with 1001 and changes no setting. The question text
 * is rebuilt each time WebSiteTitle is set, which needs the outlets connected, so
 * BrowserAuthQuestionWindow holds the title until its window has loaded.
 */
using AppKit;
using Foundation;
using System;
using TelmeLin.Common;
using VD.Core.Localization;
using VD.Core.Settings;

namespace VD.Mac
{
	[Register("BrowserAuthQuestionController")]
	public class BrowserAuthQuestionController : NSViewController
	{
		private string websiteTitle = string.Empty;
		public BrowserAuthQuestionController (IntPtr handle) : base (handle)
		{
		}

		[Outlet]
		NSButton btnCancel { get; set; }

		[Outlet]
		NSButton btnYes { get; set; }

		[Outlet]
		NSButton chkRemember { get; set; }

		[Outlet]
		NSTextField lblQuestion { get; set; }

		[Outlet]
		NSTextField lblTip { get; set; }

		public string WebSiteTitle
		{
			get
			{
				return websiteTitle;
			}

			set
			{
				websiteTitle = value;
			
				// Needs the view loaded, since the label outlet is written at once.
				lblQuestion.StringValue = string.Format(LocExtension.GetString("BrowserAuthQuestion"), websiteTitle);
			}
		}

		[Action("CancelCommand:")]
		private void CancelCommand(NSObject sender)
		{
			if (sender == null)
			{
				return;
			}
			NSApplication.SharedApplication.StopModalWithCode(1001);
		}

		public override void ViewDidLoad ()
		{
			Localize ();
			base.ViewDidLoad ();
		}

		public override void ViewDidAppear ()
		{
			btnYes.WantsLayer = true;
			// Making Yes the default button lets Return trigger it.
			View.Window.DefaultButtonCell = btnYes.Cell;
			base.ViewDidAppear();
		}

		[Action("YesCommand:")]
		private void YesCommand(NSObject sender)
		{
			if (sender == null)
			{
				return;
			}
			// An unchecked box writes false, so answering Yes also clears an earlier saved choice.
			ApplicationSettings.Instance.DownloadPrivateVideosWithBrowser = (chkRemember.State == NSCellStateValue.On);
			ApplicationSettings.Instance.Save ();
			NSApplication.SharedApplication.StopModalWithCode (1000);
		}

		private void Localize()
		{
			lblTip.StringValue = LocExtension.GetString ("BrowserAuthTip");
			chkRemember.Title = LocExtension.GetString ("BrowserAuthRemember");
			btnYes.Title = LocExtension.GetString ("OptionYes");
			btnCancel.Title = LocExtension.GetString ("BrowserAuthCancel");
		}
	}
}
