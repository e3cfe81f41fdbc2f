/*
 * Sets up the main window's controller: one-time control styling and per-tab logic creation when
 * the view loads, then event wiring and window geometry restore on first appearance. ViewDidLoad
 * and ViewDidAppear each guard their one-time work with a flag (viewLoaded, viewAppeared), so
 * repeated calls do little. ViewDidLoad builds the tab logic objects, and the search box handlers
 * in ViewDidAppear later call into them. The two network handlers share
 * internetUnavailableMessageShown: losing the connection sets it and auto-pauses downloads, and
 * regaining it resumes only those downloads.
 */
using System;
using AppKit;
using Foundation;
using CoreGraphics;
using VD.Core.Localization;
using VD.Core;
using VD.Core.ErrorManagement;
using VD.Core.Common;
using VD.Core.Enums;
using VD.Core.Settings;
using System.Linq;
using VD.Core.Interfaces;
using TelmeLin.TabControllers;
using GAMeasurement;
using VD.Mac.Common;
using VD.Core.Tasks;
using Microsoft.SqlServer.Server;
using VD.Mac;
using VD.Core.Conversion;
using TelmeLin.Common;

namespace TelmeLin
{
	public partial class VDMainController : NSViewController
	{
		#region Overrides

		public override void ViewDidLoad ()
		{
			base.ViewDidLoad ();
			// base.ViewDidLoad always runs, but the rest is skipped once viewLoaded is true. That
			// flag is set only partway through, after the tab logic objects and global helpers
			// exist.
			if (viewLoaded)
				return;

            // In AppKit a view's Layer exists only once WantsLayer is true, so WantsLayer must be
            // set before Opacity is assigned.
            this.boxNewFeedItems.WantsLayer = true;
            this.boxNewFeedItems.Layer.Opacity = (float)0.55;
            this.boxNewDownloadItems.WantsLayer = true;
            this.boxNewDownloadItems.Layer.Opacity = (float)0.55;
			ApplicationTrackManager.Instance.LogEvent ("Application", "Launch", "Success");

			InitBroadcastMessager ();
			InitializeBroadcastUI ();

			this.boxSearchSites.WantsLayer = true;
			this.boxSearchSites.AcceptsTouchEvents = true;

			this.splitviewConvert.Delegate = new SplitViewDelegate ();
			this.lblBetaVersion.AlphaValue = (nfloat)0.7F;
			this.lblNoSelectionDisk.AlphaValue = (nfloat)0.6F;
			this.txtTitleGroup.AlphaValue = this.txtTitleGroupClipboard.AlphaValue = this.txtTitleGroupFeeds.AlphaValue = (nfloat)0.72F;
			this.txtSearchGroupSize.AlphaValue = this.txtClipboardGroupSize.AlphaValue = this.txtFeedsGroupSize.AlphaValue = (nfloat)0.49F;

            // Records the format popup's initial selection before any profile reload can change
            // it.
            previouslySelectedFormatItem = cmbFormatsConvert.SelectedItem;

            // Adds the default directory to the favorite locations if it is missing, and saves
            // settings only in that case. For example, with favorites ["A"] and default "B", "B"
            // is appended and saved; if "B" is already present, nothing is written.
            if (VD.Core.Settings.ApplicationSettings.Instance.FavoriteDiskLocations.FirstOrDefault (f => f == VD.Core.Settings.ApplicationSettings.Instance.DefaultDirectory) == null) {
				VD.Core.Settings.ApplicationSettings.Instance.FavoriteDiskLocations.Add (VD.Core.Settings.ApplicationSettings.Instance.DefaultDirectory);

				VD.Core.Settings.ApplicationSettings.Instance.Save ();
			}

			this.imgConvertExpandedPreivew.WantsLayer = true;
			this.imgConvertExpandedPreivew.Layer.CornerRadius = 4F;
			// MasksToBounds clips the image to the 4-point rounded corners; without it the corner
			// radius would not trim the content.
			this.imgConvertExpandedPreivew.Layer.MasksToBounds = true;
			this.imgConvertExpandedPreivew.Hidden = true;

			this.folderListContainer.BackgroundColor = NSColor.Clear;
			this.foldersTableConvert.BackgroundColor = NSColor.Clear;
			this.foldersTableConvert.GridColor = NSColor.Clear;

			this.SetFilterLayers ();

            // SetFilterLayers runs first. Then the "All" filter of each tab (and "Videos" for
            // search) is painted with the highlight color and a white label, marking it as the
            // initial selection.
            this.boxFilterDownloadsAll.FillColor = this.filterHighlightColor;
			this.lblFilterDownloadsAll.TextColor = NSColor.White;
            
			this.boxFilterSearchVideos.FillColor = this.filterHighlightColor;
			this.lblFilterSearchVideos.TextColor = NSColor.White;
            
			this.boxFilterClipboardAll.FillColor = this.filterHighlightColor;
			this.lblFilterClipboardAll.TextColor = NSColor.White;
            
			this.boxFilterFeedsAll.FillColor = this.filterHighlightColor;
			this.lblFilterFeedsAll.TextColor = NSColor.White;

			this.boxFilterHistoryAll.FillColor = this.filterHighlightColor;
			this.lblFilterHistoryAll.TextColor = NSColor.White;

			// Each tab logic object receives this controller plus that tab's controls. logicBrowse
			// must exist before it is published to Helper below.
			this.logicDownload = new VDDownloadTabLogic (this, this.txtTabDownload1, this.tilesDownloads, this.tableDownloads, this.simpleDownloadList, this.simpleDownloadsTable);
			this.logicSearch = new VDSearchTabLogic (this, this.txtTabSearch1, this.tilesSearch, this.SearchListTable);
			this.logicBrowse = new VDBrowseTabLogic (this);
			this.logicFeeds = new VDFeedsTabLogic (this, this.feedsTilesList, this.feedsTableList);
			this.logicHistory = new VDHistoryTabLogic (this, this.HistoryList, this.HistoryListTable);
			this.logicConvert = new VDConvertTabLogic (this, this.FilesListConvert, this.tableViewConvert, this.foldersTableConvert);
			this.logicClipboard = new VDClipboardTabLogic(this, this.ClipsList, this.ClipsListTable);

			(this.tilesSearch as VDCollectionView).OnMouseDown += (object sender, EventArgs e) => {
				// A click in the search results, list or sort popup hides the search sites box.
				this.HideSearchSitesSelection = true;
			};
			(this.SearchListTable as VDCollectionView).OnMouseDown += (object sender, EventArgs e) => {
				this.HideSearchSitesSelection = true;
			};

			(this.cmbSortSearch as VDPopupButton).OnMouseDown += (object sender, EventArgs e) => {
				this.HideSearchSitesSelection = true;
				// Passing null to MakeFirstResponder takes keyboard focus away from whatever
				// control holds it, such as the search text box.
				this.View.Window.MakeFirstResponder (null);
			};

			// Publishes this controller to static helpers, so code reached through
			// IntegrationManager or Helper can find the main window's logic.
			VD.Core.Common.NativeImplementation.IntegrationManager = new VD.Mac.Common.IntegrationManager (this);
			TelmeLin.Common.Helper.MainController = this;
			TelmeLin.Common.Helper.LogicBrowser = logicBrowse;

			this.viewLoaded = true;

			this.SetDownloadsFilterActions ();
			this.SetSearchFilterActions ();
			this.SetClipboardFilterActions ();
			this.SetFeedsFilterActions ();
			this.SetHistoryFilterActions ();

			this.EmptyMessageHistory.Hidden = false;

            Localize ();
			AdjustVisuals ();

			// Only the search popup passes true, and it uses its stored setting directly. The
			// clipboard, history and download settings go through ToSortOption first.
			this.FillSortOptions (this.cmbSortSearch, VD.Core.Settings.ApplicationSettings.Instance.SearchSortOption, true);
			this.FillSortOptions (this.cmbSortOptionsClipboard, VD.Core.Settings.ApplicationSettings.Instance.ClipboardSortOption.ToSortOption (), false);
			this.FillSortOptions (this.cmbSortHistory, VD.Core.Settings.ApplicationSettings.Instance.HistorySortOption.ToSortOption (), false);
			this.FillSortOptions (this.cmbSortDownloads, VD.Core.Settings.ApplicationSettings.Instance.DownloadSortOption.ToSortOption (), false);
			this.FillSortOptions (this.cmbSortFeeds, VD.Core.Settings.ApplicationSettings.Instance.FeedsSortOption, false);
			this.FillFeedsSubsribeOptions ();

			this.SetSubclassedActions ();

			this.TopTabBar.WantsLayer = true;
			this.boxSearchSites.WantsLayer = true;
			this.MainView.WantsLayer = true;

			this.SetViewMode ();

			// The format popup's profiles are reloaded whenever conversion favorites change. The
			// handler captures this controller and is not removed here.
			ConversionProfileManager.Instance.FavoritesChanged += (object sender, EventArgs e) => {
				TelmeLin.Common.Helper.LoadOutputProfiles (this.cmbFormatsConvert, this.cmbFormatsConvert.Font, this.cmbFormatsConvert.OtherProfileId, true);
			};
		}

		public override void ViewDidAppear ()
		{
			base.ViewDidAppear ();
			
			var window = this.View.Window;
			// If the view is not yet in a window, nothing happens and viewAppeared stays false, so
			// setup runs on a later appearance.
			if (window == null)
				return;

            // This is reassigned on every appearance, ahead of the viewAppeared guard, so Return
            // always triggers the search Go button.
            this.View.Window.DefaultButtonCell = this.btnSearchBoxGo.Cell;

			if (viewAppeared)
				return;
			
			this.viewAppeared = true;

			TelmeLin.Common.Helper.MainWindowWidth = window.Frame.Width;

			// Replaces any existing window delegate with one bound to this controller.
			window.Delegate = new VDWindowDelegate (this);

			this.RestoreLogListFromSettings ();
			this.PositionSearchSitesBox ();
			this.SetExpandedLayoutSearch (ExpandedLayout.ListAndOptions);
			this.SetExpandedLayoutFeeds (ExpandedLayout.ListAndOptions);
			this.SetExpandedLayoutClipboard (ExpandedLayout.ListAndOptions);
			this.SetExpandedLayoutHistory (ExpandedLayout.ListAndOptions);

			this.txtTabSearch1.RefusesFirstResponder = true;
			this.txtTabSearch1.EscPressed += (object sender, EventArgs e) => {
                this.HideSearchSitesSelection = true;
            };
			this.txtTabSearch1.OnMouseDown += (object sender, SearchBoxClickedEventArgs e) => {
				// While offline, clicks in the search box neither reposition nor reveal the sites
				// box.
				if (NetworkManager.Instance.ConnectionState == ConnectionStates.Unavailable)
				{
					return;
				}
				
				this.PositionSearchSitesBox ();

				this.HideSearchSitesSelection = false;

                // The clear button empties the text only when the field is enabled; a disabled
                // field keeps its value.
                if (e.ClearButtonClicked && this.txtTabSearch1.Enabled) {
					this.txtTabSearch1.StringValue = string.Empty;
				}
			};

			this.txtTabSearch1.TextChanged += (object sender, EventArgs e) => {
				this.PositionSearchSitesBox ();

				this.HideSearchSitesSelection = false;
			};

			this.txtTabSearch1.Focused += (object sender, EventArgs e) => {
				this.PositionSearchSitesBox ();

                this.HideSearchSitesSelection = false;
            };

			this.txtTabSearch1.LostFocus += (object sender, EventArgs e) => {
                this.HideSearchSitesSelection = true;
            };

			this.txtTabSearch1.EnterPressed += (object sender, EventArgs e) => {
				// An empty query is ignored and the sites box stays as it was.
				if (string.IsNullOrEmpty(this.txtTabSearch1.StringValue))
					return;

                this.HideSearchSitesSelection = true;
				this.logicSearch.StartSearch (false, true, false, false);
			};

			this.txtTabDownload1.EnterPressed += (object sender, EventArgs e) => {
				if (string.IsNullOrEmpty (this.txtTabDownload1.StringValue))
					return;

				this.logicDownload.DownloadButtonClicked (false);
			};

			this.txtTabHistory.EnterPressed += (object sender, EventArgs e) => {
				this.logicHistory.StartSearch ();
			};
			this.txtTabHistory.OnMouseDown += (object sender, SearchBoxClickedEventArgs e) => {
                if (e.ClearButtonClicked && this.txtTabHistory.Enabled) {
					this.txtTabHistory.StringValue = string.Empty;
				}
			};

			this.txtTabFeeds.EnterPressed += (object sender, EventArgs e) => {
				this.logicFeeds.StartSearch ();
			};
			this.txtTabFeeds.OnMouseDown += (object sender, SearchBoxClickedEventArgs e) => {
                if (e.ClearButtonClicked && this.txtTabFeeds.Enabled) {
					this.txtTabFeeds.StringValue = string.Empty;
				}
			};

			// This is the reverse of the Enter handler above: Activated starts a search only when
			// the text is empty, while Enter searches regardless of content.
			this.txtTabFeeds.Activated += (object sender, EventArgs e) => {
				if (!string.IsNullOrEmpty (this.txtTabFeeds.StringValue))
					return;

				this.logicFeeds.StartSearch ();
			};

			this.txtTabConvert.OnMouseDown += (object sender, SearchBoxClickedEventArgs e) => {
                if (e.ClearButtonClicked && this.txtTabConvert.Enabled) {
					this.txtTabConvert.StringValue = string.Empty;
					// After the filter is cleared, the current folder is selected again so the
					// file list reflects the empty filter.
					this.logicConvert.ItemSelected (this.logicConvert.SelectedFolder, true);
				}
			};
			this.txtTabConvert.EnterPressed += (object sender, EventArgs e) => {
				this.logicConvert.ItemSelected (this.logicConvert.SelectedFolder, true);
			};

			this.txtTabClipboard.OnMouseDown += (object sender, SearchBoxClickedEventArgs e) => {
                if (e.ClearButtonClicked && this.txtTabClipboard.Enabled) {
					this.txtTabClipboard.StringValue = string.Empty;
				}
			};
			this.txtTabClipboard.EnterPressed += (object sender, EventArgs e) => {
				this.logicClipboard.SearchByKeywords ();
			};
			this.txtTabClipboard.Activated += (object sender, EventArgs e) => {
				if (!string.IsNullOrEmpty (this.txtTabClipboard.StringValue))
					return;

				this.logicClipboard.SearchByKeywords ();
			};

			// The saved size is clamped to the same 720x472 minimum applied to MinSize below. For
			// example, a saved 600x400 becomes 720x472, while 900x500 is kept.
			double width = VD.Core.Settings.ApplicationSettings.Instance.LastWindowWidth;
			if (width < 720)
				width = 720;

			double height = VD.Core.Settings.ApplicationSettings.Instance.LastWindowHeight;
			if (height < 472)
				height = 472;

			double posX = VD.Core.Settings.ApplicationSettings.Instance.LastWindowPosLeft;
			double posY = VD.Core.Settings.ApplicationSettings.Instance.LastWindowPosTop;

			// Only an exact zero coordinate (including negative zero) moves to 100. A saved -5
			// stays -5, and 0 becomes 100.
			if (Math.Abs (posX) <= 0)
				posX += 100;
			if (Math.Abs (posY) <= 0)
				posY += 100;
			
			var position = new CGPoint ((nfloat)posX, (nfloat)posY);
			var size = new CGSize ((nfloat)width, (nfloat)height);
			var frame = new CGRect (position, size);

			window.SetFrame (frame, true);
			window.MinSize = new CGSize (720, 472);

			// Sets the convert split view's left pane to 100 points wide, keeping its height, and
			// moves the first divider to match. The equality constraint on the left panel is
			// switched off before logicConvert repositions the split view.
			var convertLPaneSize = new CGSize (100, this.ConvertSplitView.Subviews[0].Frame.Height);
			this.ConvertSplitView.Subviews [0].SetFrameSize (convertLPaneSize);
			this.ConvertSplitView.SetPositionOfDivider (100, 0);
			this.DiskLeftPanelConstraintEqual.Active = false;
			this.logicConvert.PositionSplitView (false);

			// Browse is the tab shown at startup; tabsLoaded is set only after it is selected.
			this.TabSelectedBrowse (this);

			this.tabsLoaded = true;

			LogManager.Instance.Add (new LogItem () {
				Type = LogItemType.Information,
				Description = LocExtension.GetString ("ApplicationStartedEvent"),
				Occured = DateTime.Now
			});

			// These subscriptions are made once, behind the viewAppeared guard, so each handler is
			// attached only one time.
			NetworkManager.Instance.InternetConnectionAvailableEvent += Instance_InternetConnectionAvailableEvent;
			NetworkManager.Instance.InternetConnectionUnavailableEvent += Instance_InternetConnectionUnavailableEvent;
		}
        #endregion

        #region Private methods
		void Instance_InternetConnectionUnavailableEvent (object sender, EventArgs e)
		{
			// The flag is set on the calling thread; pausing is posted to the main thread. Only
			// download tasks that report CanBePaused are paused, and each is marked AutoPaused so
			// the reconnect handler can tell them apart.
			this.internetUnavailableMessageShown = true;
			this.InvokeOnMainThread (() => {
				foreach (var task in TaskManager.Instance.Tasks) {
					if (task is DownloadTask) {
						var dt = task as DownloadTask;
						if (dt.CanBePaused) {
							dt.AutoPaused = true;
							dt.Pause ();
						}
					}
				}
			});
		}

		void Instance_InternetConnectionAvailableEvent (object sender, EventArgs e)
		{
			// Without an earlier disconnect, a connection-available event shows no alert and
			// resumes nothing.
			if (!this.internetUnavailableMessageShown)
				return;

			this.InvokeOnMainThread (() => {
				TelmeLin.Common.Helper.ShowAlert ("Your internet connection is back. You can now continue to use TelmeLin as usual", NSAlertStyle.Informational, false);
				foreach (var task in TaskManager.Instance.Tasks) {
					if (task is DownloadTask) {
						var dt = task as DownloadTask;
						if (dt.CanBeResumed) {
                            // A task is resumed only if it is both resumable and marked
                            // AutoPaused. Downloads paused without that mark stay paused, and the
                            // mark is cleared before resuming.
                            if (dt.AutoPaused)
                            {
                                dt.AutoPaused = false;
                                TaskManager.Instance.ResumeTask(task);
                            }
						}
					}
				}
			});
		}
        #endregion

    }
}
