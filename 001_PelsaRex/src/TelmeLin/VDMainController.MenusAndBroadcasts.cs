/*
 * Partial controller code that drives the macOS main menu and window chrome: it localizes and
 * hides menu items by fixed index, syncs View-menu check states with tabs and the events list,
 * fills sort pop-ups, applies saved view modes, handles clicks outside the search-sites box, and
 * shows server broadcasts in a banner. Several methods share state with the rest of the
 * controller: the `boxFilter*` views must be layer-backed by SetFilterLayers before
 * ToggleFilterForced changes their opacity, and ToggleBroadcast stores the shown message in
 * `currentBroadcastMessage`, which the banner's action button reads. Broadcast handlers are wired
 * once by InitializeBroadcastUI, and the messenger is configured and started by
 * InitBroadcastMessager.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using AppKit;
using Foundation;
using TelmeLin.Common;
using VD.Core.Settings;
using VD.Core.Helpers;
using VD.Core.Enums;
using VD.Core.ErrorManagement;
using VD.Core.Messages;
using VD.Mac;
using VD.Mac.Common;
using CoreGraphics;
using System.Diagnostics;
using TelmeLin.Licensing;
using VD.Core.Localization;
using VD.Core;
using Newtonsoft.Json;
using VD.Core.Broadcasts;
using System.Net.Http;
using System.Text;

namespace TelmeLin
{
	public partial class VDMainController : NSViewController
	{
		private void ToggleEventsList(NSButton btn)
		{
			// Sets View-menu item 13 to the opposite of the button's state, so the check mark
			// follows the toggle.
			NSApplication.SharedApplication.MainMenu.ItemAt(3).Submenu.ItemAt(13).State = btn.State == NSCellStateValue.On ? NSCellStateValue.Off : NSCellStateValue.On;
			// The divider position is a percentage of window height: 100 when the button is On,
			// otherwise the saved percentage.
			int distance = btn.State == NSCellStateValue.On ? 100 : ApplicationSettings.Instance.EventListPositionMac;
			// Requires the view's grandparent to be an NSSplitView; any other type makes `split`
			// null and the call below throws.
			var split = this.View.Superview.Superview as NSSplitView;
			// Example: window height 800 and a saved value of 70 give 800 / 100 * 70 = 560,
			// truncated to int.
			int dividerPosition = (int)(View.Window.Frame.Height / 100 * distance);
			split.SetPositionOfDivider(dividerPosition, 0);
		}

		private void ToggleFilterForced(NSBox boxFilter, NSTextField label, NSButton btn, bool selected, bool enabled, bool applySelected = false)
		{
			// Colors change only when applySelected is true; the opacity and enabled state below
			// are updated on every call.
			if (applySelected)
			{
				if (selected)
				{
					boxFilter.FillColor = filterHighlightColor;
					label.TextColor = NSColor.White;
				}
				else
				{
					boxFilter.FillColor = NSColor.Clear;
					label.TextColor = NSColor.LabelColor;
				}
			}

			// The filter is dimmed to 30% and its button disabled only when it is neither selected
			// nor enabled.
			if (!selected && !enabled)
			{
				// Writing Layer.Opacity needs a layer-backed view, which SetFilterLayers sets up
				// beforehand.
				boxFilter.Layer.Opacity = 0.30f;
				btn.Enabled = false;
			}
			else
			{
				boxFilter.Layer.Opacity = 1.00f;
				btn.Enabled = true;
			}
		}

		private void SetFilterLayers()
		{
			// Makes the search and clipboard filter views layer-backed so their Layer is non-null
			// for ToggleFilterForced.
			boxFilterSearchAll.WantsLayer = boxFilterSearchVideos.WantsLayer = boxFilterSearchPlaylists.WantsLayer = boxFilterSearchChannels.WantsLayer = btnFilterSearchVideos.WantsLayer = btnFilterSearchPlaylists.WantsLayer = btnFilterSearchChannels.WantsLayer = true;
			boxFilterClipboardVideos.WantsLayer = boxFilterClipboardPlaylists.WantsLayer = boxFilterClipboardChannels.WantsLayer = btnFilterClipboardVideos.WantsLayer = btnFilterClipboardPlaylists.WantsLayer = btnFilterClipboardChannels.WantsLayer = true;
		}

		/// <summary>
		/// Menu items are addressed by fixed position, so reordering the menu in the storyboard
		/// breaks every line here; indexes not listed keep their existing titles.
		/// </summary>
		private void ConfigureMainMenu()
		{
			NSApplication.SharedApplication.HelpMenu = NSApplication.SharedApplication.MainMenu.ItemAt(7).Submenu;
			NSApplication.SharedApplication.MainMenu.ItemAt(0).Submenu.ItemAt(0).Title = "About".GetString();
			NSApplication.SharedApplication.MainMenu.ItemAt(0).Submenu.ItemAt(2).Title = "SettingsMac".GetString() + "...";
			NSApplication.SharedApplication.MainMenu.ItemAt(0).Submenu.ItemAt(4).Title = "BatchDownload".GetString() + "...";
			NSApplication.SharedApplication.MainMenu.ItemAt(0).Submenu.ItemAt(6).Title = "MenuHideTelmeLin".GetString();
			NSApplication.SharedApplication.MainMenu.ItemAt(0).Submenu.ItemAt(7).Title = "MenuHideOthers".GetString();
			NSApplication.SharedApplication.MainMenu.ItemAt(0).Submenu.ItemAt(8).Title = "MenuShowAll".GetString();
			NSApplication.SharedApplication.MainMenu.ItemAt(0).Submenu.ItemAt(10).Title = "MenuQuit".GetString();
			NSApplication.SharedApplication.MainMenu.ItemAt(3).Submenu.Title = "View".GetString();
			NSApplication.SharedApplication.MainMenu.ItemAt(4).Submenu.Title = "Version".GetString();
			NSApplication.SharedApplication.MainMenu.ItemAt(5).Submenu.Title = "Contribute".GetString();
			NSApplication.SharedApplication.MainMenu.ItemAt(6).Submenu.Title = "Window".GetString();
			NSApplication.SharedApplication.MainMenu.ItemAt(7).Submenu.Title = "Help".GetString();
			// Top-level menus 1 and 2 are hidden, not removed, so the indexes of menus 3 to 7 stay
			// valid.
			NSApplication.SharedApplication.MainMenu.ItemAt(1).Hidden = true;
			NSApplication.SharedApplication.MainMenu.ItemAt(2).Hidden = true;
			NSApplication.SharedApplication.MainMenu.ItemAt(3).Submenu.ItemAt(2).Title = "Activity".GetString();
			NSApplication.SharedApplication.MainMenu.ItemAt(3).Submenu.ItemAt(3).Title = "Search".GetString();
			NSApplication.SharedApplication.MainMenu.ItemAt(3).Submenu.ItemAt(4).Title = "Web".GetString();
			NSApplication.SharedApplication.MainMenu.ItemAt(3).Submenu.ItemAt(5).Title = "FollowTab".GetString();
			NSApplication.SharedApplication.MainMenu.ItemAt(3).Submenu.ItemAt(6).Title = "Drive".GetString();
			NSApplication.SharedApplication.MainMenu.ItemAt(3).Submenu.ItemAt(7).Title = "SearchOptionMyHistory".GetString();
			NSApplication.SharedApplication.MainMenu.ItemAt(3).Submenu.ItemAt(9).Title = "ViewTiles".GetString();
			NSApplication.SharedApplication.MainMenu.ItemAt(3).Submenu.ItemAt(10).Title = "ViewDetails".GetString();
			NSApplication.SharedApplication.MainMenu.ItemAt(3).Submenu.ItemAt(12).Title = "DisplayEventsList".GetString();
			NSApplication.SharedApplication.MainMenu.ItemAt(4).Submenu.ItemAt(0).Title = "CheckForUpdates".GetString();
			NSApplication.SharedApplication.MainMenu.ItemAt(4).Submenu.ItemAt(1).Title = "ReleaseNotes".GetString();
			NSApplication.SharedApplication.MainMenu.ItemAt(4).Submenu.ItemAt(2).Title = "DownloadLatestVersion".GetString();
			NSApplication.SharedApplication.MainMenu.ItemAt(4).Submenu.ItemAt(4).Title = "BuyPremiumVersion".GetString();
			NSApplication.SharedApplication.MainMenu.ItemAt(5).Submenu.ItemAt(0).Title = "ApplyAsTranslator".GetString();
			NSApplication.SharedApplication.MainMenu.ItemAt(5).Submenu.ItemAt(1).Title = "SubscribeToUpdates".GetString();
			NSApplication.SharedApplication.MainMenu.ItemAt(5).Submenu.ItemAt(2).Title = "SubscribeToUpdatesTwitter".GetString();
			NSApplication.SharedApplication.MainMenu.ItemAt(5).Submenu.ItemAt(3).Title = "SubsribeToFacebookPage".GetString();
			NSApplication.SharedApplication.MainMenu.ItemAt(7).Submenu.ItemAt(0).Title = "Documentation".GetString();
			NSApplication.SharedApplication.MainMenu.ItemAt(7).Submenu.ItemAt(1).Title = "VisitOurWebsite".GetString();
			NSApplication.SharedApplication.MainMenu.ItemAt(7).Submenu.ItemAt(3).Title = "TestAllSites".GetString();
			NSApplication.SharedApplication.MainMenu.ItemAt(7).Submenu.ItemAt(4).Title = "ReportAProblem".GetString();

			// True whenever the version is anything but Trial.
			bool freeVersion = FunctionalityManagementCore.Instance.Version != FunctionalityManagementCore.ApplicationVersion.Trial;
			// Hides items 3 and 4 of menu 4 (item 4 is titled from "BuyPremiumVersion" above) when
			// the version is not Trial and the license is not in trial mode.
			if (freeVersion && !LicenseHelper.IsInTrialMode)
			{
				NSApplication.SharedApplication.MainMenu.ItemAt(4).Submenu.ItemAt(3).Hidden = true;
				NSApplication.SharedApplication.MainMenu.ItemAt(4).Submenu.ItemAt(4).Hidden = true;
			}
		}

		private void ClearTabsSelection()
		{
			TabContainerDownload.FillColor = NSColor.Clear;
			TabContainerSearch.FillColor = NSColor.Clear;
			TabContainerBrowse.FillColor = NSColor.Clear;
			TabContainerFollow.FillColor = NSColor.Clear;
			TabContainerConvert.FillColor = NSColor.Clear;
			TabContainerHistory.FillColor = NSColor.Clear;
			TabContainerClipboard.FillColor = NSColor.Clear;

			// Clears the check marks on View-menu items 2 through 8, the range that holds the tab
			// entries titled above.
			for (int i = 2; i < 9; i++)
				NSApplication.SharedApplication.MainMenu.ItemAt(3).Submenu.ItemAt(i).State = NSCellStateValue.Off;
		}

		private void ReportBatchUrlError(string url)
		{
			// Queued onto the main thread so callers on background threads can report errors; the
			// entry is added after this method returns.
			BeginInvokeOnMainThread(() =>
			{
				LogManager.Instance.Add(new LogItem()
				{
					Type = LogItemType.Error,
					Description = "BatchTaskError".GetString() + " (" + url + ")",
					Occured = DateTime.Now
				});
			});
		}

		private void PositionSearchSitesBox()
		{
			// Centers horizontally on the first search field, shifted 168 points left; the
			// vertical origin stays as it is.
			var point = new CGPoint((txtTabSearch1.Frame.X + txtTabSearch1.Frame.Width / 2) - 168, boxSearchSites.Frame.Y);
			boxSearchSites.SetFrameOrigin(point);
		}

		/// <summary>
		/// The menu is rebuilt on each call, so earlier items and their selection are dropped.
		/// Items come in the order [None], A-Z, Z-A, oldest first, newest first, and each item's
		/// RepresentedObject holds a string key for its order. Every item is styled with
		/// cmbSortSearch's font, whatever `cmb` is.
		/// </summary>
		private void FillSortOptions(NSPopUpButton cmb, SortOption selected, bool useNone = false)
		{
			// Clear the sort options
			cmb.Menu.RemoveAllItems();

			// Add none
			if (useNone)
			{
				var mnuNone = new NSMenuItem() { Title = "None".GetString(), RepresentedObject = (NSString)"none" };
				SetMenuNormalStyle(mnuNone, mnuNone.Title, cmbSortSearch.Font);
				cmb.Menu.AddItem(mnuNone);
			}

			// Default sorting
			var mnuAZ = new NSMenuItem() { Title = "A - Z", RepresentedObject = (NSString)"titleasc" };
			SetMenuNormalStyle(mnuAZ, mnuAZ.Title, cmbSortSearch.Font);
			cmb.Menu.AddItem(mnuAZ);

			// Default sorting inverse
			var mnuZA = new NSMenuItem() { Title = "Z - A", RepresentedObject = (NSString)"titledesc" };
			SetMenuNormalStyle(mnuZA, mnuZA.Title, cmbSortSearch.Font);
			cmb.Menu.AddItem(mnuZA);

			// By date ascending
			var mnuDateDesc = new NSMenuItem() { Title = "OldestToNewest".GetString(), RepresentedObject = (NSString)"dateasc" };
			SetMenuNormalStyle(mnuDateDesc, mnuDateDesc.Title, cmbSortSearch.Font);
			cmb.Menu.AddItem(mnuDateDesc);

			// By date descending
			var mnuDateAsc = new NSMenuItem() { Title = "NewestToOldest".GetString(), RepresentedObject = (NSString)"datedesc" };
			SetMenuNormalStyle(mnuDateAsc, mnuDateAsc.Title, cmbSortSearch.Font);
			cmb.Menu.AddItem(mnuDateAsc);

			// Set the selection
			switch (selected)
			{
				// With useNone false, index 0 is A-Z, so None falls back to title ascending.
				case SortOption.None:
					cmb.SelectItem(0);
					break;

				// Each index moves up by one when the None item takes slot 0; for example,
				// DateDescending selects 4 with None and 3 without it.
				case SortOption.TitleAscending:
					if (useNone)
						cmb.SelectItem(1);
					else
						cmb.SelectItem(0);
					break;

				case SortOption.DateAscending:
					if (useNone)
						cmb.SelectItem(3);
					else
						cmb.SelectItem(2);
					break;

				case SortOption.DateDescending:
					if (useNone)
						cmb.SelectItem(4);
					else
						cmb.SelectItem(3);
					break;

				case SortOption.TitleDescending:
					if (useNone)
						cmb.SelectItem(2);
					else
						cmb.SelectItem(1);
					break;

				// Unlisted options select the first item: None when useNone is set, otherwise A-Z.
				default:
					cmb.SelectItem(0);
					break;
			}
		}

		/// <summary>
		/// For each tab, segment 1 stands for List and segment 0 for any other saved mode.
		/// </summary>
		private void SetViewMode()
		{
			// Download
			if (ApplicationSettings.Instance.ViewModeDownload == ExplorerMode.List)
				viewChoiceDownload.SelectSegment(1);
			else
				viewChoiceDownload.SelectSegment(0);
			// The handler is called directly so the view is laid out as if the user had picked the
			// segment.
			ChangeViewCommand_Download(viewChoiceDownload);

			// Convert
			if (ApplicationSettings.Instance.ViewModeConvert == ExplorerMode.List)
				viewChoiceConvert.SelectSegment(1);
			else
				viewChoiceConvert.SelectSegment(0);
			ChangeViewCommand_Convert(viewChoiceConvert);

			// Search
			if (ApplicationSettings.Instance.ViewModeSearch == ExplorerMode.List)
				viewChoiceSearch.SelectSegment(1);
			else
				viewChoiceSearch.SelectSegment(0);
			ChangeViewCommand_Search(viewChoiceSearch);

			// Clipboard
			if (ApplicationSettings.Instance.ViewModeClipboard == ExplorerMode.List)
				viewChoiceClipboard.SelectSegment(1);
			else
				viewChoiceClipboard.SelectSegment(0);
			ChangeViewCommand_Clipboard(viewChoiceClipboard);

			// History
			if (ApplicationSettings.Instance.ViewModeHistory == ExplorerMode.List)
				viewChoiceHistory.SelectSegment(1);
			else
				viewChoiceHistory.SelectSegment(0);
			ChangeViewCommand_History(viewChoiceHistory);

			// Feeds
			if (ApplicationSettings.Instance.ViewModeFollow == ExplorerMode.List)
				viewChoiceFeeds.SelectSegment(1);
			else
				viewChoiceFeeds.SelectSegment(0);
			ChangeViewCommand_Feeds(viewChoiceFeeds);
		}

		public override void MouseDown(NSEvent theEvent)
		{
			// Both the click point and the converted rect are in window coordinates, because
			// converting to a null view means the window.
			var point = theEvent.LocationInWindow;
			var sitesArea = boxSearchSites.ConvertRectToView(boxSearchSites.Bounds, null);
			// The edges count as inside the box.
			bool clickedInArea = (point.X >= sitesArea.X && point.X <= sitesArea.X + sitesArea.Width) && (point.Y >= sitesArea.Y && point.Y <= sitesArea.Y + sitesArea.Height);
			if (!clickedInArea)
			{
				// A click anywhere outside the sites box hides it and clears the first responder,
				// which ends editing in any text field.
				this.HideSearchSitesSelection = true;
				this.View.Window.MakeFirstResponder(null);
			}

			// The base handler runs for every click, inside the box or not.
			base.MouseDown(theEvent);
		}

		private void InitBroadcastMessager()
		{
			// Does nothing if no messenger exists.
			if (_broadcastMessenger != null)
			{
				_notificationBackMessageHandler = new NotificationMessageHandler(this);
				_broadcastMessenger.MessageBrowser = _notificationBackMessageHandler;
				// Broadcasts are shown at most once every 24 hours and the feed is refreshed every
				// 6 hours.
				_broadcastMessenger.MessageDisplayInterval = new TimeSpan(24, 0, 0);
				_broadcastMessenger.BroadcastLocation = new Uri(StringHelper.EmbedLang("http://broadcasts.example/xml/broadcasts-{lang}.xml"));
				_broadcastMessenger.BroadcastLocation = new Uri("https://broadcasts.example/mac/broadcasts.xml");
				_broadcastMessenger.UpdateInterval = new TimeSpan(6, 0, 0);
				// The messenger shares MessageManager's message list and empties it, so no message
				// counts as shown yet.
				_broadcastMessenger.DisplayedMessages = MessageManager.Instance.Messages;
				if (_broadcastMessenger.DisplayedMessages != null)
					_broadcastMessenger.DisplayedMessages.Clear();
				// Resets the last display time to DateTime.MinValue, the earliest possible value.
				_broadcastMessenger.LastMessageDisplayTime = new DateTime();

				try
				{
					// A country that is already set is kept.
					if (_broadcastMessenger.Country == null)
						_broadcastMessenger.Country = Utils.Country;

					// Any exception from the country lookup or from Start is swallowed, and the
					// app runs without broadcasts.
					_broadcastMessenger.Start();
				}
				catch { }
			}
		}

		public void ToggleDownloadButtons(bool enable)
		{
			btnBarDownloadDownload.Enabled = enable;
			btnBarDownloadFlash.Enabled = enable;
		}

		public void ToggleBroadcast(bool show, Broadcast message = null)
		{
			// All UI work runs on the main thread. The banner is hidden first, so every early
			// return below leaves it hidden with no current message.
			BeginInvokeOnMainThread(() => {
				boxBroadcast.Hidden = true;

				// "Free" messages are skipped when the version's underlying value is 0.
				if (message != null && message.Version == "Free" && (int)FunctionalityManagementCore.Instance.Version == 0)
				{
					this.currentBroadcastMessage = null;
					return;
				}

				// "Plus" messages are skipped for the Trial version.
				if (message != null && message.Version == "Plus" && FunctionalityManagementCore.Instance.Version == FunctionalityManagementCore.ApplicationVersion.Trial)
				{
					this.currentBroadcastMessage = null;
					return;
				}

				if (!show || message == null)
				{
					this.currentBroadcastMessage = null;
					return;
				}

				this.currentBroadcastMessage = message;
				// A message is shown expanded only if it asks for it and has a subtitle; these 75
				// and 35 heights must match BtnBroadcastsExpand_Activated.
				bool expand = message.Expanded == "true" && !string.IsNullOrEmpty(message.Subtitle);
				constraintBroadcastHeight.Constant = expand ? 75 : 35;
				lblBroadcastSubtitle.Hidden = !expand;
				btnBroadcastsExpand.Hidden = string.IsNullOrEmpty(message.Subtitle);
				btnBroadcastsExpand.State = expand ? NSCellStateValue.On : NSCellStateValue.Off;
				lblBroadcastTitle.StringValue = message.Title;
				lblBroadcastSubtitle.StringValue = message.Subtitle;
				// For "top", the bottom constant is measured up from the window bottom; for
				// example, window height 700 and banner height 35 give 700 - 115 - 35 = 550.
				if (message.Position == "top")
					constraintBroadcastBottom.Constant = View.Window.Frame.Height - 115 - constraintBroadcastHeight.Constant;
				else
					constraintBroadcastBottom.Constant = 35;

				// Only the first button is used; with no buttons the action button keeps its
				// previous title.
				if (message.Buttons != null && message.Buttons.Count > 0)
				{
					var btn = message.Buttons[0];
					btnBroadcastAction.Title = btn.Text;
				}
				
				if (!string.IsNullOrEmpty(message.Background))
				{
					try
					{
						// If the hex string fails to parse, the previous fill color and the
						// visibility of evBroadcast stay as they were.
						boxBroadcast.FillColor = Helper.GetNSColorFromHexstring(message.Background);
						evBroadcast.Hidden = true;
					}
					catch
					{
					}
				}
				else
				{
					boxBroadcast.FillColor = Helper.IsInDarkMode ? NSColor.FromRgb(38, 38, 38) : NSColor.White;
					evBroadcast.Hidden = true;
					if (!Helper.IsInDarkMode)
					{
						lblBroadcastTitle.TextColor = NSColor.Black;
						lblBroadcastSubtitle.TextColor = NSColor.Black;
					}
				}

				// The text colors set here replace the ones chosen in the background branch above.
				if (!string.IsNullOrEmpty(message.Foreground))
				{
					try
					{
						var color = Helper.GetNSColorFromHexstring(message.Foreground);
						lblBroadcastTitle.TextColor = lblBroadcastSubtitle.TextColor = color;
					}
					catch
					{
					}
				}
				else
				{
					lblBroadcastTitle.TextColor = lblBroadcastSubtitle.TextColor = Helper.IsInDarkMode ? NSColor.White : NSColor.Black;
				}

				// Makes the banner's action button the window default, so pressing Return triggers
				// it.
				View.Window.DefaultButtonCell = btnBroadcastAction.Cell;
				boxBroadcast.Hidden = false;
				
				this.PositionBroadcast();
			});
		}

		private void InitializeBroadcastUI()
		{
			boxBroadcast.WantsLayer = true;
			boxBroadcast.Hidden = true;

			// Handlers are added on each call, so calling this twice would fire each handler
			// twice.
			btnBroadcastAction.Activated += BtnBroadcastAction_Activated;
			btnBroadcastClose.Activated += BtnBroadcastClose_Activated;
			btnBroadcastsExpand.Activated += BtnBroadcastsExpand_Activated;
		}

		void BtnBroadcastsExpand_Activated(object sender, EventArgs e)
		{
			// The On state expands the banner to show the subtitle; Off collapses it to the
			// title-only height.
			if (btnBroadcastsExpand.State == NSCellStateValue.On)
			{
				constraintBroadcastHeight.Constant = 75;
				lblBroadcastSubtitle.Hidden = false;
			}
			else
			{
				constraintBroadcastHeight.Constant = 35;
				lblBroadcastSubtitle.Hidden = true;
			}

			this.PositionBroadcast();
		}

		void BtnBroadcastClose_Activated(object sender, EventArgs e)
		{
			// Only hides the banner; currentBroadcastMessage is kept.
			boxBroadcast.Hidden = true;
		}

		void BtnBroadcastAction_Activated(object sender, EventArgs e)
		{
			// Opens the first button's link only when the current message has at least one button;
			// the banner is hidden either way.
			if (currentBroadcastMessage != null && currentBroadcastMessage.Buttons != null && currentBroadcastMessage.Buttons.Count > 0)
				Helper.OpenWithDefaultApplication(currentBroadcastMessage.Buttons[0].Link);

			boxBroadcast.Hidden = true;
		}
	}
}
