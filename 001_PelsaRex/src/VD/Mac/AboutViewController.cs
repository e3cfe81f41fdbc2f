/*
 * Fills the About pane with the app version and the licence state read from LicenseHelper and
 * FunctionalityManagementCore, and handles its two buttons. ViewDidLoad calls
 * LoadRegistrationInfo, which picks one of two layouts. The trial or unregistered layout is used
 * when Version is non-zero or trial mode is on. Otherwise the registered layout shows the licensee
 * and a deactivate caption. RegisterUnregisterCommand tests the same condition: in the first case
 * it ends the modal session with code 100, in the second it asks for confirmation, deactivates and
 * reloads the labels.
 */
using AppKit;
using Foundation;
using System;
using TelmeLin.Common;
using TelmeLin.Licensing;

namespace VD.Mac
{
	[Register("AboutViewController")]
	public class AboutViewController : NSViewController
	{		
		public AboutViewController (IntPtr handle) : base (handle)
		{
		}

		[Outlet("btnGoWebsite")]
		NSButton btnGoWebsite { get; set; }

		/// <summary>
		/// Joins the short version and the build number from the main bundle's info dictionary with
		/// a dot, e.g. "2.3" and "145" give "2.3.145".
		/// </summary>
		string AppVersion
		{ 
			get
			{
				string buildNumber = NSBundle.MainBundle.InfoDictionary ["CFBundleVersion"].ToString ();
				string version = NSBundle.MainBundle.InfoDictionary ["CFBundleShortVersionString"]?.ToString ();
				string fullVersion = version + "." + buildNumber;
				return fullVersion;
			}
		}
		[Outlet("btnRegister")]
		NSButton btnRegister { get; set; }

		[Outlet("lblExpires")]
		NSTextField lblExpires { get; set; }

		[Outlet("lblRegisteredTo")]
		NSTextField lblRegisteredTo { get; set; }

		[Outlet("lblVersion")]
		NSTextField lblVersion { get; set; }

		public override void ViewDidLoad ()
		{
			LoadRegistrationInfo ();
			base.ViewDidLoad ();
		}

		private void LoadRegistrationInfo ()
		{
			lblVersion.StringValue = VD.Core.Localization.LocExtension.GetString ("Version") + " " + AppVersion;
			// Same test as in RegisterUnregisterCommand; keep the two in step or the button
			// caption will not match what the button does.
			if (TelmeLin.Common.FunctionalityManagementCore.Instance.Version != 0 || LicenseHelper.IsInTrialMode) {
				if (LicenseHelper.IsInTrialMode) {
					string str = Convert.ToUInt16 (LicenseHelper.TrialDaysLeft).ToString ();
					lblRegisteredTo.StringValue = string.Format (VD.Core.Localization.LocExtension.GetString ("AboutTrialActivated"), str);
				} else {
					lblRegisteredTo.StringValue = "Free Version";
				}
				btnRegister.Title = VD.Core.Localization.LocExtension.GetString ("EnterLicenseKeyCommand");
				// In this layout the expiry line appears only while trial mode is on and a date is
				// present.
				if (!string.IsNullOrEmpty (LicenseHelper.ExpirationDate)
					&& LicenseHelper.IsInTrialMode) {
					lblExpires.StringValue = VD.Core.Localization.LocExtension.GetString ("LicenseExpiresDate") + " " + LicenseHelper.ExpirationDate;
					lblExpires.Hidden = false;
				} else {
					lblExpires.Hidden = true;
				}
			} else {
				lblRegisteredTo.StringValue = Core.Localization.LocExtension.GetString ("RegisteredTo") + " " + LicenseHelper.LicensedTo;
				btnRegister.Title = Core.Localization.LocExtension.GetString ("DeactivateLicense");
				// In the registered layout the expiry line appears whenever a date is present.
				if (!string.IsNullOrEmpty (LicenseHelper.ExpirationDate)) {
					lblExpires.StringValue = Core.Localization.LocExtension.GetString ("LicenseExpiresDate") + " " + LicenseHelper.ExpirationDate;
					lblExpires.Hidden = false;
				} else {
					lblExpires.Hidden = true;
				}
			}
		}

		[Action("GoWebsiteCommand:")]
		void GoWebsiteCommand (NSObject sender)
		{
			// A null sender returns at once, so only calls that carry a sender act.
			if (sender == null) {
				return;
			}
			TelmeLin.Common.Helper.OpenWithDefaultApplication ("http://www.product-home.example");
		}

		[Action("RegisterUnregisterCommand:")]
		void RegisterUnregisterCommand (NSObject sender)
		{
			if (sender == null) {
				return;
			}
			if (TelmeLin.Common.FunctionalityManagementCore.Instance.Version != 0 || LicenseHelper.IsInTrialMode) {
				// Code 100 differs from the 1001 that AboutWindowController uses when the window
				// closes, so whoever runs the modal loop can tell a register request from a
				// dismissal.
				NSApplication.SharedApplication.StopModalWithCode ((nint)100);
			} else {
				nint result = TelmeLin.Common.Helper.ShowConfirmationAlert (string.Format (VD.Core.Localization.LocExtension.GetString ("DeactivateLicenseWarning"), LicenseHelper.GetLicenceKey ()), NSAlertStyle.Warning, true, null);
				// A result of 1001 from the confirmation returns without touching the licence.
				if (result == (nint)1001) {
					return;
				}
				string text;
				// On success the labels are rebuilt in place from the new licence state; on
				// failure the message returned by Deactivate is shown as a critical alert.
				if (LicenseHelper.Deactivate (out text)) {
					LoadRegistrationInfo ();
				} else {
					TelmeLin.Common.Helper.ShowAlert (text, NSAlertStyle.Critical, false);
				}
			}
		}
	}
}
