/*
 * Builds the General settings pane. Pop-up menus for language, feed-check interval and close
 * action are filled first. They are then set from the shared ApplicationSettings instance, along
 * with eight check boxes. Finally each control gets an Activated handler that writes its value
 * back and saves at once. Some handlers also reach the main window, through the VDSettingsWindow
 * captured when the view appears, to re-localize it or reset its feed timer. The launch-at-login
 * check box also adds or removes a login item by running AppleScript against System Events.
 */
namespace VD.Mac{
	using System;
	using System.Linq;
	using System.Runtime.InteropServices;

	using AppKit;
	using CoreGraphics;
	using Foundation;
	
	using VD.Core.Settings;
	using VD.Core.Localization;

	[Register ("VDSettingsGeneralController")]
	public partial class VDSettingsGeneralController : NSViewController
	{
		#region Properties

		private VDSettingsWindow myWindow;
		/// <summary>
		/// Shared settings object. Every handler below mutates it and calls Save immediately, so
		/// there is no separate apply step.
		/// </summary>
		private ApplicationSettings settings = ApplicationSettings.Instance;
		#endregion
		#region Constructors

		// Called when created from unmanaged code
		public VDSettingsGeneralController(IntPtr handle) : base(handle)
		{
		}

		[DllImport("/System/Library/Frameworks/ServiceManagement.framework/ServiceManagement", CharSet = CharSet.Unicode)]
		private static extern bool SMLoginItemSetEnabled(IntPtr aId, bool aEnabled);

		[DllImport("/System/Library/Frameworks/ServiceManagement.framework/ServiceManagement", CharSet = CharSet.Unicode)]
		private static extern IntPtr SMJobCopyDictionary(IntPtr aDomain, IntPtr aId);

		#endregion
		#region NSViewController

		public override void ViewDidAppear()
        {
			base.ViewDidAppear();

			// Stays null if the window's controller is not a VDSettingsWindow. The language and
			// feed handlers dereference this field.
			myWindow = this.View.Window.WindowController as VDSettingsWindow;
		}

		public override void ViewDidLoad ()
        {
			base.ViewDidLoad ();

			// Do any additional setup after loading the view.
			this.Localize();

			// Menus must be filled before LoadSettings runs, because LoadSettings selects items by
			// searching the menus' RepresentedObject values.
			this.LoadLanguages();
			this.LoadFeedsUpdateRegularity();
			this.LoadCloseActions();
			this.LoadSettings ();

			// Handlers are wired last, after every control already shows its stored value.
			this.SetSaveActions();
		}

		private void LoadLanguages()
        {
			this.cmbLanguages.Menu.RemoveAllItems();

			// A missing or empty language is replaced by "en" and persisted right away, so later
			// lookups always have a code to match.
			if (string.IsNullOrEmpty(this.settings.Language)){
				this.settings.Language = "en";
				this.settings.Save();
			}

			foreach (var lang in SupportedLanguages.Languages){
				// The culture code is carried as RepresentedObject, so the handler and
				// LoadSettings compare codes rather than display names.
				NSMenuItem btn = new NSMenuItem(){
					Title = lang.Name,
					RepresentedObject = (NSString)lang.Code.Name
				};
				this.cmbLanguages.Menu.AddItem(btn);

				if (this.settings.Language == lang.Code.Name){
					this.cmbLanguages.SelectItem(btn);
				}
			}
		}

		/// <summary>
		/// Fills a pop-up from a two-column table. Column 0 becomes the RepresentedObject key and
		/// column 1 the visible title. Existing items are left in place, so callers clear the menu
		/// first.
		/// </summary>
		private void LoadArrayInNSPopupButton(NSPopUpButton btn, string[,] data)
        {
			// Length counts every cell of the 2D array. For example, the 8-row feeds table has 16
			// cells, which gives 8 rows.
			int rows = data.Length/2;
			for (int i=0; i<rows; i++){
				NSMenuItem item = new NSMenuItem();
				item.Title = data[i, 1];
				item.RepresentedObject = (NSString)data[i, 0]; ;
				btn.Menu.AddItem(item);
			}
		}

		private void LoadFeedsUpdateRegularity()
        {
			// Keys are intervals in minutes, stored as text; the feeds handler converts the chosen
			// key with Convert.ToInt16. For example, "1440" becomes 1440.
			var data = new string[,]{
				{"10", LocExtension.GetString("Every10Min")},
				{"30", LocExtension.GetString("Every30Min")},
				{"60", LocExtension.GetString("Every1Hr")},
				{"180", LocExtension.GetString("Every3Hr")},
				{"360", LocExtension.GetString("Every6Hr")},
				{"720", LocExtension.GetString("Every12Hr")},
				{"1440", LocExtension.GetString("Every24Hr")},
				{"2880", LocExtension.GetString("Every48Hr")},
			};

			this.cmbFeedsCheck.Menu.RemoveAllItems();
			this.LoadArrayInNSPopupButton(this.cmbFeedsCheck, data);
		}

		private void LoadCloseActions()
        {
			// Keys "0" to "2" are cast to ApplicationSettings.CloseActions when chosen.
			var data = new string[,]{
				{"0", LocExtension.GetString("CloseOption1")},
				{"1", LocExtension.GetString("CloseOption2")},
				{"2", LocExtension.GetString("CloseOption3")}
			};

			this.cmbCloseAction.Menu.RemoveAllItems();
			this.LoadArrayInNSPopupButton(this.cmbCloseAction, data);
        }

		/// <summary>
		/// Asks System Events whether a login item with the app's name exists. If the script fails,
		/// ExecuteAndReturnError yields null, and this returns false.
		/// </summary>
		private bool AppInStartup()
        {
			var checkScript = @"tell application ""System Events""
 get the name of every login item
 if login item ""TelmeLin"" exists then
 return true
 else
 return false
 end if
 end tell";
			NSAppleScript appScript = new NSAppleScript(checkScript);
			NSDictionary dic = new NSDictionary();
			NSAppleEventDescriptor result = appScript.ExecuteAndReturnError(out dic);
			return result != null && result.BooleanValue;
		}

		/// <summary>
		/// Checks current state first, so enabling never adds a second login item and disabling
		/// never tries to delete one that is absent. Script errors land in dic and are not
		/// inspected.
		/// </summary>
		private void ToggleAppStartup(bool enable)
        {
			var appleScript = string.Empty;
			NSDictionary dic = new NSDictionary();
			if (enable){
				if (this.AppInStartup())
					return;
				appleScript = @"tell application ""System Events""
 make new login item at end of login items with properties {name: ""TelmeLin"", path:""/Applications/TelmeLin.app"", hidden:false}
 end tell";
				NSAppleScript appScript = new NSAppleScript(appleScript);
				appScript.ExecuteAndReturnError(out dic);
			}else{
				if (!this.AppInStartup()){
					return;
				}
				appleScript = @"tell application ""System Events"" to delete login item ""TelmeLin"""; // login item
				NSAppleScript appScript = new NSAppleScript(appleScript);
				appScript.ExecuteAndReturnError(out dic);
			}
        }

		private void SetSaveActions()
        {
			this.cmbLanguages.Activated +=(sender, e) => {
				// Reads the culture code from the selected item. The culture is then changed
				// before this pane and the main window re-fetch their texts.
				this.settings.Language = this.cmbLanguages.SelectedItem.RepresentedObject.ToString();
				this.settings.Save();
				LocalizationManager.UICulture = new System.Globalization.CultureInfo(this.settings.Language);
				this.Localize();
				if (this.myWindow.MainWindowController != null){
					this.myWindow.MainWindowController.Localize();
				}
			};

			this.cmbFeedsCheck.Activated +=(sender, e) => {
				// For example, choosing the "Every3Hr" item stores 180.
				this.settings.FeedsUpdateRegularity = Convert.ToInt16(this.cmbFeedsCheck.SelectedItem.RepresentedObject.ToString());
				this.settings.Save();
				if (this.myWindow.MainWindowController != null){
					this.myWindow.MainWindowController.ResetFeedsUpdateInterval();
				}
			};

			this.cmbCloseAction.Activated +=(sender, e) => {
				this.settings.DefaultCloseAction = (ApplicationSettings.CloseActions) Convert.ToInt16(this.cmbCloseAction.SelectedItem.RepresentedObject.ToString());
				this.settings.Save();
			};

			this.chkKeepHistory.Activated +=(sender, e) => {
				this.settings.EnableHistoryCatcher = this.chkKeepHistory.State == NSCellStateValue.On;
				this.settings.Save();
			};

			this.chkKeepClipboard.Activated +=(sender, e) => {
				this.settings.MonitorClipboard = this.chkKeepClipboard.State == NSCellStateValue.On;
				this.settings.Save();
			};

			this.chkLaunchOnStartup.Activated +=(sender, e) => {
				var enableLaunchOnStartup = this.chkLaunchOnStartup.State == NSCellStateValue.On;
				// The login item is changed before the setting is saved. The setting is saved
				// whether or not the script succeeded.
				this.ToggleAppStartup(enableLaunchOnStartup);
				this.settings.LaunchAtStartup = enableLaunchOnStartup;
				this.settings.Save();
			};

			this.chkAnonymousInfo.Activated +=(sender, e) => {
				this.settings.ProvideUsageInformation = this.chkAnonymousInfo.State == NSCellStateValue.On;
				this.settings.Save();
			};

			this.chkClearDownloads.Activated +=(sender, e) => {
				this.settings.ClearFinishedDownloadsOnRestart = this.chkClearDownloads.State == NSCellStateValue.On;
				this.settings.Save();
			};

			this.chkConfirmDeletion.Activated +=(sender, e) => {
				this.settings.DeletionConfirmation = this.chkConfirmDeletion.State == NSCellStateValue.On;
				this.settings.Save();
			};

			this.chkHardwareAcceleration.Activated +=(sender, e) => {
				this.settings.EnableHardwareAcceleration = this.chkHardwareAcceleration.State == NSCellStateValue.On;
				this.settings.Save();
			};

			this.chkCheckForUpdates.Activated +=(sender, e) => {
				// Stored as the integer 1 or 0. LoadSettings treats only 1 as checked.
				this.settings.CheckForUpdates = this.chkCheckForUpdates.State == NSCellStateValue.On? 1 : 0;
				this.settings.Save();
			};
		}

		private void LoadSettings()
		{
			// Reselects by key. If the stored value matches no item, the first item is shown
			// instead. For example, a stored interval of 45 shows "Every10Min", but the setting
			// itself is not changed.
			var selectLanguageItem = this.cmbLanguages.Items().FirstOrDefault(i => i.RepresentedObject.ToString() == this.settings.Language);
			if (selectLanguageItem != null){
				this.cmbLanguages.SelectItem(this.cmbLanguages.IndexOfItem(selectLanguageItem));
			}else{
				this.cmbLanguages.SelectItem(0);
			}

			var selectFeedsItem = this.cmbFeedsCheck.Items().FirstOrDefault(i => i.RepresentedObject.ToString() == this.settings.FeedsUpdateRegularity.ToString());
			if (selectFeedsItem != null){
				this.cmbFeedsCheck.SelectItem(this.cmbFeedsCheck.IndexOfItem(selectFeedsItem));
			}else{
				this.cmbFeedsCheck.SelectItem(0);
			}

			var selectCloseItem = this.cmbCloseAction.Items().FirstOrDefault(i => i.RepresentedObject.ToString() == ((int)this.settings.DefaultCloseAction).ToString());
			if (selectCloseItem != null){
				this.cmbCloseAction.SelectItem(this.cmbCloseAction.IndexOfItem(selectCloseItem));
			}else{
				this.cmbCloseAction.SelectItem(0);
			}

			this.chkKeepHistory.State = this.settings.EnableHistoryCatcher ? NSCellStateValue.On : NSCellStateValue.Off;
			this.chkKeepClipboard.State = this.settings.MonitorClipboard ? NSCellStateValue.On : NSCellStateValue.Off;
			this.chkLaunchOnStartup.State = this.settings.LaunchAtStartup ? NSCellStateValue.On : NSCellStateValue.Off;
			this.chkAnonymousInfo.State = this.settings.ProvideUsageInformation ? NSCellStateValue.On : NSCellStateValue.Off;
			this.chkClearDownloads.State = this.settings.ClearFinishedDownloadsOnRestart ? NSCellStateValue.On : NSCellStateValue.Off;
			this.chkConfirmDeletion.State = this.settings.DeletionConfirmation ? NSCellStateValue.On : NSCellStateValue.Off;
			this.chkHardwareAcceleration.State = this.settings.EnableHardwareAcceleration? NSCellStateValue.On : NSCellStateValue.Off;
			this.chkCheckForUpdates.State = this.settings.CheckForUpdates == 1 ? NSCellStateValue.On : NSCellStateValue.Off;
		}

		/// <summary>
		/// Runs on load and again after a language change. Each label and check box gets the same
		/// text as its title and its tooltip.
		/// </summary>
		private void Localize()
        {
			this.lblHeader.StringValue = LocExtension.GetString("GeneralSettings");
			this.lblHeader.Font = NSFont.TitleBarFontOfSize(13);

			this.lblLanguage.StringValue = this.lblLanguage.ToolTip = LocExtension.GetString("Language");
			this.lblCheckFeeds.StringValue = this.lblCheckFeeds.ToolTip = LocExtension.GetString("CheckRssUpdate");
			this.lblCloseAction.StringValue = this.lblCloseAction.ToolTip = LocExtension.GetString("CloseButtonSettings");

			this.chkAnonymousInfo.Title = this.chkAnonymousInfo.ToolTip = LocExtension.GetString("MonitorActivity");
			this.chkClearDownloads.Title = this.chkClearDownloads.ToolTip = LocExtension.GetString("ClearFinishedOnRestart");
			this.chkKeepHistory.Title = this.chkKeepHistory.ToolTip = LocExtension.GetString("EnableHistoryCatcher");
			this.chkLaunchOnStartup.Title = this.chkLaunchOnStartup.ToolTip = LocExtension.GetString("RunOnLoadMac");
			this.chkKeepClipboard.Title = this.chkKeepClipboard.ToolTip = LocExtension.GetString("MonitorClipboard");
			this.chkConfirmDeletion.Title = this.chkConfirmDeletion.ToolTip = LocExtension.GetString("DeletionConfirmation");
			this.chkHardwareAcceleration.Title = this.chkHardwareAcceleration.ToolTip = LocExtension.GetString("EnableHardwareAcceleration");
			this.chkCheckForUpdates.Title = this.chkCheckForUpdates.ToolTip = LocExtension.GetString("AutoCheckForUpdate");           
        }

		#endregion
	
		#region Actions

		#region Header Buttons

		partial void CloseWindowCommand(Foundation.NSObject sender)
        {
			// A null sender leaves the window open.
			if (sender == null){
				return;
			}

			this.myWindow.Window.Close();
        }

		partial void GoBackCommand(Foundation.NSObject sender)
        {
			if (sender == null){
				return;
			}

			// Tells the main pane which pane to offer going forward to, then swaps the main pane
			// back in.
			this.myWindow.MainController.ForwardController = this.myWindow.GeneralController;
			// Records the anchor that VDSettingsWnd uses for the main pane. WindowPosition.Y is
			// set to the top edge minus 234, and the main pane is placed at that value minus 11
			// with height 245. So the top edge stays put: frame Y 100 with height 398 gives a top
			// of 498, a WindowPosition.Y of 264, then Y 253 plus 245 equals 498.
			this.myWindow.WindowPosition = new CGPoint(this.myWindow.Window.Frame.X, this.myWindow.Window.Frame.Y + this.myWindow.Window.Frame.Height - 234);
			this.myWindow.Window.ContentViewController = this.myWindow.MainController;
		}

		#endregion

		#endregion
	}
}
