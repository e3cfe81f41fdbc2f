/*
 * Backs the subtitles page of the settings window. On load it localizes the labels, fills the
 * popup menus with option codes and languages, and selects the entries that match the stored
 * ApplicationSettings. It then wires each control so that any user change writes the setting and
 * saves it immediately. Every menu item carries its stored value as a string in RepresentedObject,
 * which the handlers parse back into the matching enum value or language code. The owning
 * VDSettingsWindow is looked up only when the view appears, and the close and back actions rely on
 * it.
 */
using System;
using System.Linq;
using AppKit;
using CoreGraphics;
using Foundation;
using VD.Core.Localization;
using VD.Core.Settings;

namespace VD.Mac
{
	[Register ("SettingsSubtitlesController")]
	public class SettingsSubtitlesController : NSViewController
	{
		/// <summary>
		/// Shared settings singleton; every change handler writes to it and calls Save straight
		/// away.
		/// </summary>
		readonly ApplicationSettings settings = ApplicationSettings.Instance;

		/// <summary>
		/// Assigned only in ViewDidAppear, so CloseWindowCommand and GoBackCommand depend on the
		/// view having appeared first.
		/// </summary>
		private VDSettingsWindow myWindow;

		[Outlet]
		NSBox boxContent { get; set; }

		[Outlet]
		NSBox boxTop { get; set; }

		[Outlet]
		NSButton chkYoutubeAutoSubtitles { get; set; }

		[Outlet]
		NSPopUpButton cmbAlternativeLanguage { get; set; }

		[Outlet]
		NSPopUpButton cmbAutoDownloads { get; set; }

		[Outlet]
		NSPopUpButton cmbDownloadSubtitles { get; set; }

		[Outlet]
		NSPopUpButton cmbNotAvailable { get; set; }

		[Outlet]
		NSPopUpButton cmbPreferredLanguage { get; set; }

		[Outlet]
		NSTextField lblAlternativeLanguage { get; set; }

		[Outlet]
		NSTextField lblAutoDownloads { get; set; }

		[Outlet]
		NSTextField lblDownloadSubtutles { get; set; }

		[Outlet]
		NSTextField lblNotAvailable { get; set; }

		[Outlet]
		NSTextField lblPreferredLanguage { get; set; }

		[Outlet]
		NSTextField lblTitle { get; set; }

		public SettingsSubtitlesController (IntPtr handle) : base (handle)
		{
		}

		public override void ViewDidAppear ()
		{
			base.ViewDidAppear ();
			// The as-cast yields null if the window's controller is of another type.
			this.myWindow = this.View.Window.WindowController as VDSettingsWindow;
		}

		public override void ViewDidLoad ()
		{
			base.ViewDidLoad ();
			Localize ();
			// The menus must be filled before LoadSettings runs, because LoadSettings selects
			// items by searching the existing menu entries.
			LoadCombos ();
			LoadLanguagesPreferred ();
			LoadLanguagesAlternative ();
			LoadSettings ();
			SetSaveActions ();
		}

		/// <summary>
		/// Expects an n-by-2 array with the stored code in column 0 and the display text in column
		/// 1. Length counts every element, so a 3x2 array has Length 6, which gives 3 items.
		/// Existing items are removed first, so repeated calls do not duplicate entries.
		/// </summary>
		void LoadArrayInNSPopupButton(NSPopUpButton btn, string[,] data)
		{
			btn.Menu.RemoveAllItems ();
			var cc = data.Length / 2;
			for (int i = 0; i < cc; i++) {
				var item = new NSMenuItem ();
				item.Title = data [i, 1];
				item.RepresentedObject = (NSString)data [i, 0];
				btn.Menu.AddItem (item);
			}
		}

		void LoadCombos()
		{
			// The codes are later parsed with Convert.ToInt16 and cast to the settings enums, so
			// each one must equal the numeric value of the option it labels.
			var download = new string[,] {
				{ "0", 	LocExtension.GetString("OptionAsk")},
				{ "1", 	LocExtension.GetString("OptionYes")},
				{ "2",	LocExtension.GetString("OptionNo")}
			};
			LoadArrayInNSPopupButton (cmbDownloadSubtitles, download);
			download = new string[,] {
				{ "0", 	LocExtension.GetString("DoNotDownloadSubtitles")},
				{ "1", 	LocExtension.GetString("ShowSubtitleLanguages")}
			};
			LoadArrayInNSPopupButton(cmbNotAvailable, download);

			download = new string[,] {
				{"0", LocExtension.GetString("SubtitlesNever")},
				{"1", LocExtension.GetString("SubtitlesWhenPreferred")}
			};
			LoadArrayInNSPopupButton (cmbAutoDownloads, download);

		}

		void LoadLanguagesPreferred()
		{
			cmbPreferredLanguage.Menu.RemoveAllItems ();
			// An empty stored language is replaced by "en" and saved, so LoadSettings always has a
			// value to compare against.
			if (string.IsNullOrEmpty (settings.CCPreferredLanguage)) {
				settings.CCPreferredLanguage = "en";
				settings.Save ();
			}
			// Titles show the language name, while RepresentedObject holds Code.Name, which is the
			// value stored in settings. If the stored code matches no supported language, no item
			// is explicitly selected.
			foreach (var code in SupportedLanguages.Languages) {
				var item = new NSMenuItem ();
				item.Title = code.Name;
				item.RepresentedObject = (NSString)code.Code.Name;
				cmbPreferredLanguage.Menu.AddItem (item);
				if (settings.CCPreferredLanguage == code.Code.Name) {
					cmbPreferredLanguage.SelectItem (item);
				}
			}
		}

		void LoadLanguagesAlternative()
		{
			cmbAlternativeLanguage.Menu.RemoveAllItems ();
			// Same defaulting and filling as the preferred list, applied to the alternative
			// language.
			if (string.IsNullOrEmpty (settings.CCAlternativeLanguage)) {
				settings.CCAlternativeLanguage = "en";
				settings.Save ();
			}
			foreach (var code in SupportedLanguages.Languages) {
				var item = new NSMenuItem ();
				item.Title = code.Name;
				item.RepresentedObject = (NSString)code.Code.Name;
				cmbAlternativeLanguage.Menu.AddItem (item);
				if (settings.CCAlternativeLanguage == code.Code.Name) {
					cmbAlternativeLanguage.SelectItem (item);
				}
			}
		}

		/// <summary>
		/// Each handler reads the selected item's RepresentedObject, converts it, stores it and
		/// saves. For example, picking the OptionNo entry yields "2", then Int16 2, then
		/// DownloadCCChoice value 2.
		/// </summary>
		void SetSaveActions()
		{
			cmbDownloadSubtitles.Activated += (sender, e) => {
				var c = (ApplicationSettings.DownloadCCChoice)Convert.ToInt16 (cmbDownloadSubtitles.SelectedItem.RepresentedObject.ToString ());
				this.settings.DownloadClosedCaptions = c;
				this.settings.Save ();
			};

			cmbPreferredLanguage.Activated += (sender, e) => {
				this.settings.CCPreferredLanguage = cmbPreferredLanguage.SelectedItem.RepresentedObject.ToString();
				this.settings.Save();
			};

			cmbAlternativeLanguage.Activated += (sender, e) => {
				this.settings.CCAlternativeLanguage = cmbAlternativeLanguage.SelectedItem.RepresentedObject.ToString();
				this.settings.Save();
			};

			cmbNotAvailable.Activated += (sender, e) => {
				this.settings.CCNoPreferredLanguage = (ApplicationSettings.NoPreferredLanguageOption)Convert.ToInt16(cmbNotAvailable.SelectedItem.RepresentedObject.ToString());
				this.settings.Save();
			};

			cmbAutoDownloads.Activated += (sender, e) => {
				this.settings.AutoDownloadSubtitles = (ApplicationSettings.AutoDownloadSubtitlesOption)Convert.ToInt16(cmbAutoDownloads.SelectedItem.RepresentedObject.ToString());
				this.settings.Save();
			};

			chkYoutubeAutoSubtitles.Activated += (sender, e) => {
				// Only the On state maps to true; any other state stores false.
				this.settings.DownloadAutoSubtitles = chkYoutubeAutoSubtitles.State == NSCellStateValue.On;
				this.settings.Save();
			};



		}

		/// <summary>
		/// Numeric options are matched by comparing the enum's int value as text. For example,
		/// AutoDownloadSubtitles = 1 gives "1", which selects the SubtitlesWhenPreferred entry.
		/// When nothing matches, the popup keeps its current selection.
		/// </summary>
		void LoadSettings()
		{
			var item = cmbDownloadSubtitles.Items ().FirstOrDefault (i => i.RepresentedObject.ToString() == ((int)this.settings.DownloadClosedCaptions).ToString());
			if (item != null) {
				cmbDownloadSubtitles.SelectItem (item);
			}

			 item = cmbPreferredLanguage.Items().FirstOrDefault(i => i.RepresentedObject.ToString() == this.settings.CCPreferredLanguage.ToString());
			if (item != null) {
				cmbPreferredLanguage.SelectItem (item);
			}
			item = cmbAlternativeLanguage.Items ().FirstOrDefault (i => i.RepresentedObject.ToString () == this.settings.CCAlternativeLanguage.ToString ());
			if (item != null) {
				cmbAlternativeLanguage.SelectItem (item);
			}
			item = cmbNotAvailable.Items().FirstOrDefault(i => i.RepresentedObject.ToString() == ((int)this.settings.CCNoPreferredLanguage).ToString());
			if (item != null) {
				cmbNotAvailable.SelectItem (item);
			}

			item = cmbAutoDownloads.Items().FirstOrDefault(i => i.RepresentedObject.ToString() == ((int)this.settings.AutoDownloadSubtitles).ToString());
			if (item != null) {
				cmbAutoDownloads.SelectItem (item);
			}

			// The checkbox has no menu, so its state is set directly from the boolean.
			chkYoutubeAutoSubtitles.State = this.settings.DownloadAutoSubtitles ? NSCellStateValue.On : NSCellStateValue.Off;
		}

		void Localize()
		{
			this.lblTitle.StringValue = LocExtension.GetString("SubtitlesTab");
			// The title uses the title-bar font at 13 points.
			this.lblTitle.Font = NSFont.TitleBarFontOfSize (13);
			// The chained assignment gives each label the same localized string as both its text
			// and its tooltip.
			this.lblDownloadSubtutles.StringValue = lblDownloadSubtutles.ToolTip = LocExtension.GetString ("DownloadClosedCaptions");
			this.lblPreferredLanguage.StringValue = lblPreferredLanguage.ToolTip = LocExtension.GetString ("SubtitlePreferredLanguage");
			this.lblAlternativeLanguage.StringValue = lblAlternativeLanguage.ToolTip = LocExtension.GetString ("SubtitleAltLanguage");
			this.lblNotAvailable.StringValue = lblNotAvailable.ToolTip = LocExtension.GetString ("SubtitlePreferredLanguageNA");
			this.lblAutoDownloads.StringValue = lblAutoDownloads.ToolTip = LocExtension.GetString ("AutomaticDownloads");
			this.chkYoutubeAutoSubtitles.Title = chkYoutubeAutoSubtitles.ToolTip = LocExtension.GetString ("AutoGeneratedSubtitles");

		}

		[Action ("CloseWindowCommand:")]
		void CloseWindowCommand (NSObject sender)
		{
			// A null sender returns without touching the window.
			if (sender == null) {
				return;
			}
			this.myWindow.Window.Close ();
		}

		[Action ("GoBackCommand:")]
		void GoBackCommand (NSObject sender)
		{
			if (sender == null) {
				return;
			}
			// Records the window's SubtitlesController as the main controller's ForwardController
			// before the content is swapped back to the main controller.
			this.myWindow.MainController.ForwardController = this.myWindow.SubtitlesController;
			var frame = this.myWindow.Window.Frame;
			// Cocoa frames start at the bottom-left, so Y + Height is the top edge, and the stored
			// position lies 234 points below it. For example, Y 100 with Height 400 gives 266.
			this.myWindow.WindowPosition = new CGPoint (frame.X, frame.Y + frame.Height - 234);
			this.myWindow.Window.ContentViewController = this.myWindow.MainController;
		}

		/// <summary>
		/// Disposes each designer outlet and sets it to null. The null checks make a second call do
		/// nothing.
		/// </summary>
		void ReleaseDesignerOutlets ()
		{
			if (boxTop != null) {
				boxTop.Dispose ();
				boxTop = null;
			}
			if (boxContent != null) {
				boxContent.Dispose ();
				boxContent = null;
			}
			if (chkYoutubeAutoSubtitles != null) {
				chkYoutubeAutoSubtitles.Dispose ();
				chkYoutubeAutoSubtitles = null;
			}
			if (cmbAlternativeLanguage != null) {
				cmbAlternativeLanguage.Dispose ();
				cmbAlternativeLanguage = null;
			}
			if (cmbAutoDownloads != null) {
				cmbAutoDownloads.Dispose ();
				cmbAutoDownloads = null;
			}
			if (cmbDownloadSubtitles != null) {
				cmbDownloadSubtitles.Dispose ();
				cmbDownloadSubtitles = null;
			}
			if (cmbNotAvailable != null) {
				cmbNotAvailable.Dispose ();
				cmbNotAvailable = null;
			}
			if (cmbPreferredLanguage != null) {
				cmbPreferredLanguage.Dispose ();
				cmbPreferredLanguage = null;
			}
			if (lblAlternativeLanguage != null) {
				lblAlternativeLanguage.Dispose ();
				lblAlternativeLanguage = null;
			}
			if (lblAutoDownloads != null) {
				lblAutoDownloads.Dispose ();
				lblAutoDownloads = null;
			}
			if (lblDownloadSubtutles != null) {
				lblDownloadSubtutles.Dispose ();
				lblDownloadSubtutles = null;
			}
			if (lblNotAvailable != null) {
				lblNotAvailable.Dispose ();
				lblNotAvailable = null;
			}
			if (lblPreferredLanguage != null) {
				lblPreferredLanguage.Dispose ();
				lblPreferredLanguage = null;
			}
			if (lblTitle != null) {
				lblTitle.Dispose ();
				lblTitle = null;
			}
		}
	}
}
