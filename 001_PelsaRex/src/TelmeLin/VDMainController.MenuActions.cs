/*
 * Menu and toolbar actions for the main window, each routing a click to one of the per-tab logic
 * objects (history, search, clipboard, feeds, browse, convert, download) or to a Helper window
 * launcher. Most handlers return at once on a null sender, then read the current selection or
 * SelectedTabIndex to decide which logic object acts. Index 1 sends search-style commands to
 * logicSearch and index 6 to logicClipboard. Sort handlers map the chosen combo item's tag to a
 * SortOption, save it in ApplicationSettings and then re-sort the tab. Tab handlers restyle the
 * tab strip, defer the actual tab switch to the main thread and tick the matching View menu item.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using VD.Core.Clipboard;
using VD.Core.Enums;
using VD.Core.Models;
using VD.Core.Settings;
using TelmeLin.Common;
using Foundation;
using AppKit;
using WebKit;

namespace TelmeLin
{
    public partial class VDMainController : NSViewController
    {
        #region menu actions

        /// <summary>
        /// Follows the selected history entries whose underlying clipboard item exists and is not
        /// of type Other. Then each followed entry's tile or table view is marked as a followed
        /// channel.
        /// </summary>
        [Action("MenuFollowHistoryClicked:")]
        void MenuFollowHistoryClicked(NSObject sender)
        {
            List<ViewControllers.History.HistoryItemModel> itemsToFolllow = new List<ViewControllers.History.HistoryItemModel>();
            // Entries with a null OriginalItem or ItemType Other are dropped here, so FollowGroups
            // and the channel marking below see the same filtered list.
            foreach(ViewControllers.History.HistoryItemModel itemFollow in logicHistory.AllHistoryItemsSelected)
            {
                if(itemFollow.OriginalItem != null && itemFollow.OriginalItem.ItemType != ClipboardItemType.Other)
                {
                    itemsToFolllow.Add(itemFollow);
                }
            }
            // The group follow runs first; only afterwards are the views updated, and only for the
            // entries that passed the filter.
            logicHistory.FollowGroups(itemsToFolllow);
            foreach (ViewControllers.History.HistoryItemModel itemFollow in itemsToFolllow)
            {
                // An entry can belong to a tiles controller or a table controller. The tiles
                // controller wins when both are set, and an entry with neither is skipped.
                if (itemFollow.ParentTilesController != null)
                {
                    itemFollow.ParentTilesController.SetChannelAction(true);
                }
                else if (itemFollow.ParentTableController != null)
                {
                    itemFollow.ParentTableController.SetChannelAction(true);
                }
            }
        }

        /// <summary>
        /// Follows the current selection in whichever tab is active: search results on index 1,
        /// clipboard clips on index 6. Any other index does nothing.
        /// </summary>
        [Action("MenuFollowSearchClicked:")]
        void MenuFollowSearchClicked(NSObject sender)
        {
            if(sender == null)
            {
                return;
            }

            if(SelectedTabIndex == 1)
            {
                // The search logic follows by MovieInfo, so each selected result is reduced to its
                // OriginalMovieInfo before the call.
                List<MovieInfo> groupsToFollow = new List<MovieInfo>();
                foreach (ViewControllers.Search.SearchResultModel itemSelected in logicSearch.AllSearchResultsSelected)
                {
                    groupsToFollow.Add(itemSelected.OriginalMovieInfo);
                }
                logicSearch.FollowGroups(groupsToFollow);
                // Unlike the history handler, every selected result is marked as a channel here,
                // with no filtering.
                foreach (ViewControllers.Search.SearchResultModel itemFollow in logicSearch.AllSearchResultsSelected)
                {
                    if (itemFollow.ParentTilesController != null)
                    {
                        itemFollow.ParentTilesController.SetChannelAction(true);
                    }
                    else if (itemFollow.ParentTableController != null)
                    {
                        itemFollow.ParentTableController.SetChannelAction(true);
                    }
                }
            }
            else if(SelectedTabIndex == 6)
            {
                // The clipboard selection is copied into a local list. The follow call and the
                // marking loop then walk the same snapshot of items.
                List<ViewControllers.Search.SearchResultModel> itemsToFollow = new List<ViewControllers.Search.SearchResultModel>();
                foreach (ViewControllers.Search.SearchResultModel itemFollow in logicClipboard.AllClipsSelected)
                {
                    itemsToFollow.Add(itemFollow);
                }
                logicClipboard.FollowGroups(itemsToFollow);
                foreach (ViewControllers.Search.SearchResultModel itemFollow in itemsToFollow)
                {
                    if (itemFollow.ParentTilesController != null)
                    {
                        itemFollow.ParentTilesController.SetChannelAction(true);
                    }
                    else if (itemFollow.ParentTableController != null)
                    {
                        itemFollow.ParentTableController.SetChannelAction(true);
                    }
                }
            }
        }

        /// <summary>
        /// Plays the selected feeds. The first selected item decides the mode: a single video, a
        /// list of videos as an ad-hoc playlist, or a whole group as a playlist.
        /// </summary>
        [Action("MenuPlayFeedsClicked:")]
        void MenuPlayFeedsClicked(NSObject sender)
        {
            if (sender == null)
            {
                return;
            }

            // The first selected feed is read by index, and its IsGroup flag picks the branch for
            // the whole selection.
            ViewControllers.Feeds.FeedModel itemModel = logicFeeds.AllFeedsSelected[0];
            //play group or just one item
            if (!itemModel.IsGroup)
            {
                // Exactly one non-group item opens the single player on its LinkUrl.
                if (logicFeeds.AllFeedsSelected.Count == 1)
                {
                    //start player window
                    Helper.LaunchPlayerWindow(Storyboard, itemModel.OriginalFeed.LinkUrl);
                }
                else
                {
                    //start player window multiple linkurls
                    List<string> multipleUrls = new List<string>();
                    // Selected feeds with a null OriginalFeed contribute no URL. The playlist
                    // window still takes its title, source and icon from the first selected item.
                    foreach (ViewControllers.Feeds.FeedModel itemToPlay in logicFeeds.AllFeedsSelected)
                    {
                        if (itemToPlay.OriginalFeed != null)
                        {
                            multipleUrls.Add(itemToPlay.OriginalFeed.LinkUrl);
                        }
                    }

                    // An empty playlist URL plus the explicit URL list makes the window play the
                    // given links rather than load a playlist page.
                    Helper.LaunchPlaylistPlayerWindow(Storyboard, string.Empty, itemModel.Title, itemModel.Source, itemModel.Icon, this, multipleUrls);
                }
            }
            else
            {
                //start player window with url for group
                string source = string.Empty;
                string linkUrlToCheck = itemModel.OriginalFeed.Feed.OriginalUrl.ToLower();
                // The checks run in order and the first match wins. A URL matching none of them
                // leaves the source as an empty string.
                if (linkUrlToCheck.Contains("youtube.com/"))
                {
                    source = "YouTube";
                }
                else if (linkUrlToCheck.Contains("dailymotion.com/"))
                {
                    source = "DailyMotion";
                }
                else if (linkUrlToCheck.Contains("vimeo.com/"))
                {
                    source = "Vimeo";
                }
                else if (linkUrlToCheck.Contains("soundcloud.com"))
                {
                    source = "SoundCloud";
                }

                // Groups are played from the feed's OriginalUrl rather than an item link.
                Helper.LaunchPlaylistPlayerWindow(Storyboard, itemModel.OriginalFeed.Feed.OriginalUrl, itemModel.Title, source, itemModel.Icon, this);
            }
        }

        /// <summary>
        /// Plays the selection in the search tab (index 1) or clipboard tab (index 6). The branches
        /// mirror each other but differ in which URL a single item uses.
        /// </summary>
        [Action("MenuPlaySearchClicked:")]
        void MenuPlaySearchClicked(NSObject sender)
        {
            if (sender == null)
            {
                return;
            }

            if (SelectedTabIndex == 1)
            {
                // The first selected result's IsGroup flag and its title, source and icon drive
                // the launch.
                ViewControllers.Search.SearchResultModel itemModel = logicSearch.AllSearchResultsSelected[0];

                if (!itemModel.IsGroup)
                {
                    // With more than one non-group result, their PageUrls are gathered into an
                    // ad-hoc playlist.
                    if (logicSearch.AllSearchResultsSelected.Count > 1)
                    {
                        List<string> multipleUrls = new List<string>();
                        foreach (ViewControllers.Search.SearchResultModel itemToPlay in logicSearch.AllSearchResultsSelected)
                        {
                            multipleUrls.Add(itemToPlay.PageUrl);
                        }

                        Helper.LaunchPlaylistPlayerWindow(Storyboard, string.Empty, itemModel.Title, itemModel.Source, itemModel.Icon, this, multipleUrls);
                    }
                    else
                    {
                        // A single search result plays its OriginalMovieInfo.LinkUrl, not its
                        // PageUrl.
                        Helper.LaunchPlayerWindow(Storyboard, itemModel.OriginalMovieInfo.LinkUrl);
                    }

                }
                else
                {
                    // A group result opens the playlist window on its own link.
                    Helper.LaunchPlaylistPlayerWindow(Storyboard, itemModel.OriginalMovieInfo.LinkUrl, itemModel.Title, itemModel.Source, itemModel.Icon, this);
                }
            }
            else if(SelectedTabIndex == 6)
            {
                // Clipboard clips are handled like search results but always use PageUrl, for
                // single items and groups alike.
                ViewControllers.Search.SearchResultModel itemModel = logicClipboard.AllClipsSelected[0];
                if (!itemModel.IsGroup)
                {
                    if (logicClipboard.AllClipsSelected.Count > 1)
                    {
                        List<string> multipleUrls = new List<string>();
                        foreach (ViewControllers.Search.SearchResultModel itemToPlay in logicClipboard.AllClipsSelected)
                        {
                            multipleUrls.Add(itemToPlay.PageUrl);
                        }

                        Helper.LaunchPlaylistPlayerWindow(Storyboard, string.Empty, itemModel.Title, itemModel.Source, itemModel.Icon, this, multipleUrls);
                    }
                    else
                    {
                        Helper.LaunchPlayerWindow(Storyboard, itemModel.PageUrl);
                    }

                }
                else
                {
                    Helper.LaunchPlaylistPlayerWindow(Storyboard, itemModel.PageUrl, itemModel.Title, itemModel.Source, itemModel.Icon, this);
                }
            }
        }

        [Action("MenuRefreshFeedsClicked:")]
        void MenuRefreshFeedsClicked(NSObject sender)
        {
            if (sender == null)
            {
                return;
            }

            // Starts a user-requested refresh of the feeds.
            logicFeeds.ManualRefreshFeeds();
        }

        [Action("MenuRemoveClipboardClicked:")]
        void MenuRemoveClipboardClicked(NSObject sender)
        {
            // The false argument is the plain remove. The "ignore" menu variant below passes true
            // to the same method.
            logicClipboard.MenuRemoveClicked(false);
        }

        [Action("MenuRemoveFeedsClicked:")]
        void MenuRemoveFeedsClicked(NSObject sender)
        {
            if (sender == null)
            {
                return;
            }
            // Removal of the selected feeds is left entirely to the feeds logic.
            logicFeeds.RemoveMenuClicked();
        }

        [Action("MenuRemoveIgnoreClipbboardClicked:")]
        void MenuRemoveIgnoreClipbboardClicked(NSObject sender)
        {
            // Same remove path as above, called with the ignore flag set.
            logicClipboard.MenuRemoveClicked(true);
        }

        [Action("MenuTwitterFeedsClicked:")]
        void MenuTwitterFeedsClicked(NSObject sender)
        {
            if (sender == null)
            {
                return;
            }

            // Sharing for the feeds tab is routed to the feeds logic.
            logicFeeds.TwitterMenuClicked();
        }

        [Action("MenuTwitterSearchClicked:")]
        void MenuTwitterSearchClicked(NSObject sender)
        {
            if (sender == null)
            {
                return;
            }

            // Twitter sharing follows the active tab: search on index 1, clipboard on index 6. Any
            // other tab does nothing.
            if (SelectedTabIndex == 1)
            {
                logicSearch.ShareTwitterClicked();
            }
            else if (SelectedTabIndex == 6)
            {
                logicClipboard.ShareTwitterClicked();
            }
        }

        [Action("OnBrowserUrlEnter:")]
        void OnBrowserUrlEnter(NSObject sender)
        {
            if(sender == null)
            {
                return;
            }

            // Fired when a URL is entered in the browse tab; navigation reads the address itself.
            logicBrowse.StartNavigation();
        }

        [Action("OpenSettingsBrowseCommand:")]
        void OpenSettingsBrowseCommand(NSObject sender)
        {
            if (sender == null)
            {
                return;
            }

            // Every OpenSettings* action opens the same settings window with this controller as
            // its owner.
            Helper.LaunchSettingsWindow(Storyboard, this);
        }

        [Action("OpenSettingsClipboardCommand:")]
        void OpenSettingsClipboardCommand(NSObject sender)
        {
            if (sender == null)
            {
                return;
            }

            Helper.LaunchSettingsWindow(Storyboard, this);
        }

        [Action("OpenSettingsConvertCommand:")]
        void OpenSettingsConvertCommand(NSObject sender)
        {
            if (sender == null)
            {
                return;
            }

            Helper.LaunchSettingsWindow(Storyboard, this);
        }

        [Action("OpenSettingsDownloadCommand:")]
        void OpenSettingsDownloadCommand(NSObject sender)
        {
            if (sender == null)
            {
                return;
            }

            Helper.LaunchSettingsWindow(Storyboard, this);
        }

        [Action("OpenSettingsFollowCommand:")]
        void OpenSettingsFollowCommand(NSObject sender)
        {
            if (sender == null)
            {
                return;
            }

            Helper.LaunchSettingsWindow(Storyboard, this);
        }

        [Action("OpenSettingsHistoryCommand:")]
        void OpenSettingsHistoryCommand(NSObject sender)
        {
            if (sender == null)
            {
                return;
            }

            Helper.LaunchSettingsWindow(Storyboard, this);
        }

        [Action("OpenSettingsSearchCommand:")]
        void OpenSettingsSearchCommand(NSObject sender)
        {
            if (sender == null)
            {
                return;
            }

            // Only the search variant sets HideSearchSitesSelection before opening settings.
            HideSearchSitesSelection = true;
            Helper.LaunchSettingsWindow(Storyboard, this);
        }

        [Action("PlayCommand_BrowseTab:")]
        void PlayCommand_BrowseTab(NSObject sender)
        {
            // No sender check here; the browse logic handles the play command.
            logicBrowse.FlashDownloadUrl();
        }

        [Action("PlayConvertClicked:")]
        void PlayConvertClicked(NSObject sender)
        {
            if (sender == null)
            {
                return;
            }

            // Play in the convert tab is handled entirely by the convert logic.
            logicConvert.MenuPlayClicked();
        }

        [Action("PlayExpandedGroupClipboardCommand:")]
        void PlayExpandedGroupClipboardCommand(NSObject sender)
        {
            if(sender == null)
            {
                return;
            }

            // Plays the clipboard group that is currently expanded.
            logicClipboard.PlayExpandedGroup();
        }

        [Action("PlayExpandedGroupFeedsCommand:")]
        void PlayExpandedGroupFeedsCommand(NSObject sender)
        {
            if (sender == null)
            {
                return;
            }

            //play expanded group
            if(logicFeeds.ExpandedGroup != null && logicFeeds.ExpandedGroup.IsPlaylist && logicFeeds.FeedSelected == null)
            {
                logicFeeds.PlayItem(logicFeeds.ExpandedGroup);
            }
            else if (logicFeeds.FeedSelected != null && !logicFeeds.FeedSelected.IsChannel)
            {
                logicFeeds.PlayItem(logicFeeds.FeedSelected);
            }
        }

        [Action("PlayExpandedGroupSearchCommand:")]
        void PlayExpandedGroupSearchCommand(NSObject sender)
        {
            if(sender == null)
            {
                return;
            }

            //play expanded group
            if(logicSearch.ExpandedGroup != null && (logicSearch.ExpandedGroup != null && logicSearch.SearchResultSelected == null))
            {
                logicSearch.PlayExpandedGroup();
            }
            else if(logicSearch.SearchResultSelected != null && !logicSearch.SearchResultSelected.IsChannel)
            {
                logicSearch.PlayVideo(logicSearch.SearchResultSelected);
            }
        }

        /// <summary>
        /// Plays the selected history entries. A single entry opens directly, while a
        /// multi-selection is turned into either a list of videos or one playlist.
        /// </summary>
        [Action("PlayHistoryClicked:")]
        void PlayHistoryClicked(NSObject sender)
        {
            if (sender == null)
            {
                return;
            }

            // The first selected entry supplies the title and icon when several videos are played
            // together.
            var itemHistoryModel = logicHistory.AllHistoryItemsSelected[0];

            //open player win
            if (logicHistory.AllHistoryItemsSelected.Count == 1)
            {
                if (itemHistoryModel.IsPlaylist)
                {
                    // Playlist entries open by Url with an empty source label.
                    Helper.LaunchPlaylistPlayerWindow(Storyboard, itemHistoryModel.Url, itemHistoryModel.Title, string.Empty, itemHistoryModel.Icon, this);
                }
                else
                {
                    // A single video is played by its OriginalItem.PageURL when it has one, else by
                    // Url as the multi-select path does.
                    Helper.LaunchPlayerWindow(Storyboard, itemHistoryModel.OriginalItem != null ? itemHistoryModel.OriginalItem.PageURL : itemHistoryModel.Url);
                }
            }
            else
            {
                //multiple source page urls
                List<string> multiplePageUrls = new List<string>();
                // These hold the playlist found during the scan. Each playlist entry overwrites
                // them, so with several playlists selected the last one in selection order wins.
                string playlistUrl = string.Empty;
                string playlistTitle = string.Empty;
                NSImage playlistIcon = null;
                foreach (ViewControllers.History.HistoryItemModel itemToPlay in logicHistory.AllHistoryItemsSelected)
                {
                    if(itemToPlay.IsPlaylist)
                    {
                        playlistUrl = itemToPlay.Url;
                        playlistTitle = itemToPlay.Title;
                        playlistIcon = itemToPlay.Icon;
                    }
                    else if (itemToPlay.IsVideo)
                    {
                        // Only entries flagged IsVideo are collected. Entries that are neither
                        // playlist nor video are ignored.
                        multiplePageUrls.Add(itemToPlay.Url);
                    }
                }
            
                // More than one video takes priority over any playlist in the selection. For
                // example, one video plus one playlist gives a count of 1, so the playlist plays
                // instead. One video with no playlist plays nothing.
                if(multiplePageUrls.Count > 1)
                {
                    Helper.LaunchPlaylistPlayerWindow(Storyboard, string.Empty, itemHistoryModel.Title, string.Empty, itemHistoryModel.Icon, this, multiplePageUrls);
                }
                else if (!string.IsNullOrEmpty(playlistUrl))
                {
                    Helper.LaunchPlaylistPlayerWindow(Storyboard, playlistUrl, playlistTitle, string.Empty, playlistIcon, this);
                }
            }
        }

        [Action("RefreshExpandedGroupClipboardCommand:")]
        void RefreshExpandedGroupClipboardCommand(NSObject sender)
        {
            if (sender == null)
            {
                return;
            }

            // Reloads the contents of the expanded clipboard group.
            logicClipboard.RefreshExpandedGroup();
        }

        [Action("RefreshFolder_Command:")]
        void RefreshFolder_Command(NSObject sender)
        {
            // Rescans the folder currently shown in the convert tab.
            logicConvert.RefreshCurrentFolder();
        }

        [Action("ReloadCommand_Search:")]
        void ReloadCommand_Search(NSObject sender)
        {
            // Reloads the current search contents.
            logicSearch.ReloadContents();
        }

        [Action("ReloadFeedsCommand:")]
        void ReloadFeedsCommand(NSObject sender)
        {
            if (sender == null)
            {
                return;
            }

            // Refreshes only the contents currently shown in the feeds tab, not every feed.
            logicFeeds.ManualRefreshCurrentContents();
        }

        [Action("RemoveHistoryClicked:")]
        void RemoveHistoryClicked(NSObject sender)
        {
            if(sender == null)
            {
                return;
            }

            // The false argument is the plain remove; the ignore variant below passes true.
            logicHistory.MenuClickedHistoryRemove(false);
        }

        [Action("RemoveIgnoreHistoryClicked:")]
        void RemoveIgnoreHistoryClicked(NSObject sender)
        {
            logicHistory.MenuClickedHistoryRemove(true);
        }

        /// <summary>
        /// Puts the selected convert file into rename mode and makes sure a view that shows the
        /// editor is visible.
        /// </summary>
        [Action("RenameConvertClicked:")]
        void RenameConvertClicked(NSObject sender)
        {
            if(sender == null)
            {
                return;
            }

            //rename dest file
            if (logicConvert.FileSelected != null)
            {
                // Edit mode is set on the model first, so the view switched to below already sees
                // it.
                logicConvert.FileSelected.InEditMode = true;
                // When the tiles container is hidden, segment 0 is selected and the view-change
                // handler is run with the segmented control as sender, just as a user click would.
                if (containerTilesConvert.Hidden)
                {
                    viewChoiceConvert.SelectSegment(0);
                    ChangeViewCommand_Convert(viewChoiceConvert);
                }
            }
        }

        [Action("ReportBugCommand:")]
        void ReportBugCommand(NSObject sender)
        {
            // Opens the bug report window without any sender check.
            Helper.LaunchBugReportWindow(Storyboard);
        }

        [Action("SearchExpandedFollowClicked:")]
        void SearchExpandedFollowClicked(NSObject sender)
        {
            (sender as NSButton).State = NSCellStateValue.On;
        }

        /// <summary>
        /// Starts the feeds search through the feeds logic, based on the feeds text field.
        /// </summary>
        [Action("SearchFeedsClicked:")]
        void SearchFeedsClicked(NSObject sender)
        {
            if (sender == null)
            {
                return;
            }

            if (string.IsNullOrEmpty(txtTabFeeds.StringValue))
            {
                logicFeeds.StartSearch();
            }
        }

        /// <summary>
        /// Moves back in the search tab, hiding the site selection and showing activity slot 1 only
        /// for the duration of the call.
        /// </summary>
        [Action("SearchGoBackClicked:")]
        void SearchGoBackClicked(NSObject sender)
        {
            if (sender == null)
            {
                return;
            }

            HideSearchSitesSelection = true;
            // The activity indicator is switched on before the navigation and off right after it
            // returns, so it brackets only the synchronous part of BackClicked.
            SetStatusActivity(1, true);
            logicSearch.BackClicked();
            SetStatusActivity(1,false);
        }

        [Action("SearchGoForwardClicked:")]
        void SearchGoForwardClicked(NSObject sender)
        {
            if (sender == null)
            {
                return;
            }

            // Same bracketing as the back action, around ForwardClicked.
            HideSearchSitesSelection = true;
            SetStatusActivity(1, true);
            logicSearch.ForwardClicked();
            SetStatusActivity(1, false);
        }

        /// <summary>
        /// Starts the history search through the history logic, based on the history text field.
        /// </summary>
        [Action("SearchHistoryClicked:")]
        void SearchHistoryClicked(NSObject sender)
        {
            if (sender == null)
            {
                return;
            }

            if (string.IsNullOrEmpty(txtTabHistory.StringValue))
            {
                logicHistory.StartSearch();
            }
        }

        [Action("ShowHideLogBrowser:")]
        void ShowHideLogBrowser(NSObject sender)
        {
            if (sender == null)
            {
                return;
            }

            // Each show/hide-log action reads the state of its own tab's button rather than the
            // sender. That state is passed to SetToggleLogButtons, then the button itself is
            // passed to ToggleEventsList.
            SetToggleLogButtons(btnShowLogBrowser.State);
            ToggleEventsList(btnShowLogBrowser);
        }

        [Action("ShowHideLogClicked:")]
        void ShowHideLogClicked(NSObject sender)
        {
            if (sender == null)
            {
                return;
            }

            // The status bar variant reads StatusActionShowLog instead of a tab button.
            SetToggleLogButtons(StatusActionShowLog.State);
            ToggleEventsList(StatusActionShowLog);
        }

        [Action("ShowHideLogClipboard:")]
        void ShowHideLogClipboard(NSObject sender)
        {
            if (sender == null)
            {
                return;
            }

            SetToggleLogButtons(btnShowLogClips.State);
            ToggleEventsList(btnShowLogClips);
        }

        [Action("ShowHideLogConvert:")]
        void ShowHideLogConvert(NSObject sender)
        {
            if (sender == null)
            {
                return;
            }

            SetToggleLogButtons(btnShowLogConvert.State);
            ToggleEventsList(btnShowLogConvert);
        }

        [Action("ShowHideLogFeeds:")]
        void ShowHideLogFeeds(NSObject sender)
        {
            if (sender == null)
            {
                return;
            }

            SetToggleLogButtons(btnShowLogFeeds.State);
            ToggleEventsList(btnShowLogFeeds);
        }

        [Action("ShowHideLogHistory:")]
        void ShowHideLogHistory(NSObject sender)
        {
            if (sender == null)
            {
                return;
            }

            SetToggleLogButtons(btnShowLogHistory.State);
            ToggleEventsList(btnShowLogHistory);
        }

        [Action("ShowHideLogSearch:")]
        void ShowHideLogSearch(NSObject sender)
        {
            if (sender == null)
            {
                return;
            }

            // The search tab variant also hides the search site selection before toggling the log.
            HideSearchSitesSelection = true;
            SetToggleLogButtons(btnShowLogSearchTab.State);
            ToggleEventsList(btnShowLogSearchTab);
        }

        [Action("ShowInFinder_Convert:")]
        void ShowInFinder_Convert(NSObject sender)
        {
            // Reveals the selected convert item in Finder through the convert logic.
            logicConvert.MenuShowInFinderClicked();
        }

        /// <summary>
        /// Applies the sort chosen in the clipboard combo box and stores it as the clipboard
        /// default.
        /// </summary>
        [Action("SortClipboardCommand:")]
        void SortClipboardCommand(NSObject sender)
        {
            if (sender == null)
            {
                return;
            }

            // The selected item's RepresentedObject holds a tag string such as "titleasc", which
            // picks the option.
            var itemTag = cmbSortOptionsClipboard.SelectedItem.RepresentedObject.ToString();
            SortOption option = SortOption.TitleAscending;
            // Each tag maps to one SortOption. An unknown tag falls back to DateDescending, so the
            // TitleAscending initial value is always replaced.
            switch (itemTag)
            {
                case "titleasc":
                    option = SortOption.TitleAscending;
                    break;
                case "titledesc":
                    option = SortOption.TitleDescending;
                    break;
                case "dateasc":
                    option = SortOption.DateAscending;
                    break;
                case "datedesc":
                    option = SortOption.DateDescending;
                    break;
                default:
                    option = SortOption.DateDescending;
                    break;
            }

            // Settings keep the clipboard-specific form produced by ToClipboardSort and are saved
            // before the list is sorted, so the choice is persisted first.
            ApplicationSettings.Instance.ClipboardSortOption = option.ToClipboardSort ();
            ApplicationSettings.Instance.Save();
            logicClipboard.Sort(option);
        }

        /// <summary>
        /// Same tag-to-option mapping for the download list, with DateDescending as the fallback.
        /// </summary>
        [Action("SortDownloadCommand:")]
        void SortDownloadCommand(NSObject sender)
        {
            if(sender == null)
            {
                return;
            }

            var itemTag = cmbSortDownloads.SelectedItem.RepresentedObject.ToString();
            SortOption option = SortOption.TitleAscending;
            switch(itemTag)
            {
                case "titleasc":
                    option = SortOption.TitleAscending;
                    break;
                case "titledesc":
                    option = SortOption.TitleDescending;
                    break;
                case "dateasc":
                    option = SortOption.DateAscending;
                    break;
                case "datedesc":
                    option = SortOption.DateDescending;
                    break;
                default:
                    option = SortOption.DateDescending;
                    break;
            }

            ApplicationSettings.Instance.DownloadSortOption = option.ToDownloadsSort ();
            ApplicationSettings.Instance.Save();
            logicDownload.Sort(option);
        }

        /// <summary>
        /// Same tag-to-option mapping for feeds.
        /// </summary>
        [Action("SortFeedsCommand:")]
        void SortFeedsCommand(NSObject sender)
        {
            if (sender == null)
            {
                return;
            }

            var itemTag = cmbSortFeeds.SelectedItem.RepresentedObject.ToString();
            SortOption option = SortOption.TitleAscending;
            switch (itemTag)
            {
                case "titleasc":
                    option = SortOption.TitleAscending;
                    break;
                case "titledesc":
                    option = SortOption.TitleDescending;
                    break;
                case "dateasc":
                    option = SortOption.DateAscending;
                    break;
                case "datedesc":
                    option = SortOption.DateDescending;
                    break;
                default:
                    option = SortOption.DateDescending;
                    break;
            }

            // Feeds store the SortOption itself, with no conversion.
            ApplicationSettings.Instance.FeedsSortOption = option;
            ApplicationSettings.Instance.Save();
            logicFeeds.Sort(option);
        }

        /// <summary>
        /// Same tag-to-option mapping for history.
        /// </summary>
        [Action("SortHistoryCommand:")]
        void SortHistoryCommand(NSObject sender)
        {
            if (sender == null)
            {
                return;
            }
            var itemTag = cmbSortHistory.SelectedItem.RepresentedObject.ToString();
            SortOption option = SortOption.TitleAscending;
            switch (itemTag)
            {
                case "titleasc":
                    option = SortOption.TitleAscending;
                    break;
                case "titledesc":
                    option = SortOption.TitleDescending;
                    break;
                case "dateasc":
                    option = SortOption.DateAscending;
                    break;
                case "datedesc":
                    option = SortOption.DateDescending;
                    break;
                default:
                    option = SortOption.DateDescending;
                    break;
            }

            // History stores the form produced by ToHistorySort.
            ApplicationSettings.Instance.HistorySortOption = option.ToHistorySort ();
            ApplicationSettings.Instance.Save();
            logicHistory.Sort(option);
        }

        /// <summary>
        /// Search sorting differs from the other tabs: it has a "none" tag, and unknown tags fall
        /// back to SortOption.None instead of DateDescending.
        /// </summary>
        [Action("SortSearchCommand:")]
        void SortSearchCommand(NSObject sender)
        {
            if (sender == null)
            {
                return;
            }
            HideSearchSitesSelection = true;
            var itemTag = cmbSortSearch.SelectedItem.RepresentedObject.ToString();
            SortOption option = SortOption.None;
            switch (itemTag)
            {
                case "titleasc":
                    option = SortOption.TitleAscending;
                    break;
                case "titledesc":
                    option = SortOption.TitleDescending;
                    break;
                case "dateasc":
                    option = SortOption.DateAscending;
                    break;
                case "datedesc":
                    option = SortOption.DateDescending;
                    break;
                case "none":
                    option = SortOption.None;
                    break;
                default:
                    option = SortOption.None;
                    break;
            }

            // Like feeds, search stores the SortOption directly.
            ApplicationSettings.Instance.SearchSortOption = option;
            ApplicationSettings.Instance.Save();
            logicSearch.Sort(option);
        }

        /// <summary>
        /// Switches to tab index 2 and highlights its tab container at 10% alpha, white in dark
        /// mode and black otherwise.
        /// </summary>
        [Action("TabSelectedBrowse:")]
        void TabSelectedBrowse(NSObject sender)
        {
            if(sender == null)
            {
                return;
            }

            // Unlike the other tab handlers, this one clears and restyles the tab strip without
            // checking tabsLoaded.
            ClearTabsSelection();
            TabContainerBrowse.FillColor = Helper.IsInDarkMode ? NSColor.White.ColorWithAlphaComponent(0.1f) : NSColor.Black.ColorWithAlphaComponent(0.1f);

            // The tab switch is queued through a background task back onto the main thread, so it
            // runs after this action has returned. SelectedTabIndex changes together with the
            // visible tab.
            Task.Run(() =>
            {
                BeginInvokeOnMainThread(() =>
                {
                    this.MainTabView.SelectAt(2);
                    this.SelectedTabIndex = 2;
                });
            });

            // Ticks the View menu entry for this tab. Across these handlers the submenu item is
            // the tab index plus 2: tab 2 uses item 4, 6 uses 8, 4 uses 6 and 0 uses 2.
            AppKit.NSApplication.SharedApplication.MainMenu.ItemAt(3).Submenu.ItemAt(4).State = NSCellStateValue.On;

        }

        /// <summary>
        /// Switches to tab index 6, the index that the search-style handlers above treat as the
        /// clipboard.
        /// </summary>
        [Action("TabSelectedClipboard:")]
        void TabSelectedClipboard(NSObject sender)
        {
            if(sender == null)
            {
                return;
            }

            // The tab strip is restyled only once tabsLoaded is set; the switch itself still
            // happens either way.
            if (tabsLoaded)
            {
                ClearTabsSelection();
                TabContainerClipboard.FillColor = Helper.IsInDarkMode ? NSColor.White.ColorWithAlphaComponent(0.1f) : NSColor.Black.ColorWithAlphaComponent(0.1f);
            }

            Task.Run(() =>
            {
                BeginInvokeOnMainThread(() =>
                {
                    this.MainTabView.SelectAt(6);
                    this.SelectedTabIndex = 6;
                });
            });

            AppKit.NSApplication.SharedApplication.MainMenu.ItemAt(3).Submenu.ItemAt(8).State = NSCellStateValue.On;
        }

        /// <summary>
        /// Switches to tab index 4 and, when no drive is active, re-selects the convert logic's
        /// current folder.
        /// </summary>
        [Action("TabSelectedConvert:")]
        void TabSelectedConvert(NSObject sender)
        {
            if (sender == null)
            {
                return;
            }

            if (tabsLoaded)
            {
                ClearTabsSelection();
                TabContainerConvert.FillColor = Helper.IsInDarkMode ? NSColor.White.ColorWithAlphaComponent(0.1f) : NSColor.Black.ColorWithAlphaComponent(0.1f);
            }

            Task.Run(() =>
            {
                BeginInvokeOnMainThread(() =>
                {
                    this.MainTabView.SelectAt(4);
                    this.SelectedTabIndex = 4;
                });
            });

            AppKit.NSApplication.SharedApplication.MainMenu.ItemAt(3).Submenu.ItemAt(6).State = NSCellStateValue.On;

            // The folder is re-selected right away, while the tab switch queued above runs later
            // on the main thread.
            if (!this.IsDriveActive)
            {
                this.logicConvert.ItemSelected(this.logicConvert.SelectedFolder, false);
            }
        }

        /// <summary>
        /// Switches to tab index 0 and ticks submenu item 2.
        /// </summary>
        [Action("TabSelectedDownload:")]
        void TabSelectedDownload(NSObject sender)
        {
            if(sender == null)
            {
                return;
            }

            if (tabsLoaded)
            {
                ClearTabsSelection();
                TabContainerDownload.FillColor = Helper.IsInDarkMode ? NSColor.White.ColorWithAlphaComponent(0.1f) : NSColor.Black.ColorWithAlphaComponent(0.1f);
            }

            Task.Run(() =>
            {
                BeginInvokeOnMainThread(() =>
                {
                    this.MainTabView.SelectAt(0);
                    this.SelectedTabIndex = 0;
                });
            });

            AppKit.NSApplication.SharedApplication.MainMenu.ItemAt(3).Submenu.ItemAt(2).State = NSCellStateValue.On;

        }

        #endregion menu actions
    }
}
