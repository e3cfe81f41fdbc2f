/*
 * Handles the main window's menu, toolbar and context-menu actions and passes each one to a
 * per-tab logic object held by the controller: browse, search, feeds, download, history, convert
 * or clipboard. Each handler is bound to its Objective-C selector through the Action attribute.
 * Most handlers return at once when sender is null, so calling them from code with null does
 * nothing, while the handlers without that check run for any sender. The view-switch handlers all
 * follow one order: redraw the segment controls, show either the tile or the table container of
 * their tab, store the chosen mode in the ApplicationSettings singleton and save it. Destructive
 * clears ask for confirmation in a two-button alert first, and the follow toggles use the button's
 * own title as the follow state.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using AppKit;
using Foundation;
using VD.Core.Conversion;
using VD.Core.Enums;
using VD.Core.Localization;
using VD.Core.Models;
using VD.Core.Settings;
using TelmeLin.Common;
using TelmeLin.ViewControllers.Feeds;
using TelmeLin.ViewControllers.History;
namespace TelmeLin
{
    /// <summary>
    /// MAIN CONTROLLER
    /// </summary>
    public partial class VDMainController: NSViewController
    {
        /// <summary>
        /// Browser go forward
        /// </summary>
        [Action("BrowseGoForwardClicked:")]
        void BrowseGoForwardClicked(NSObject sender)
        {
            // Returning on a null sender makes a direct call with null a no-op; the same check is
            // repeated in most handlers below and skipped in a few, which are noted where they
            // appear.
            if (sender == null)
                return;

            // CanGoForward is checked first, so the click does nothing when the web view has no
            // forward history entry to move to.
            if (WebBrowser.CanGoForward)
                WebBrowser.GoForward();
        
        }
        
        /// <summary>
        /// Browser go home
        /// </summary>
        [Action("BrowseGoHomeClicked:")]
        void BrowseGoHomeClicked(NSObject sender)
        {
            if (sender == null)
                return;

            // Home navigation is passed to the browse logic with false as its only argument; that
            // method decides what the flag selects.
            logicBrowse.GoHome(false);
        }
        
        /// <summary>
        /// Menu Item "Browse Go Clicked".  Starts navigation
        /// </summary>        
        [Action("btnBrowseGoClicked:")]
        void btnBrowseGoClicked(NSObject sender)
        {
            if (sender == null)
                return;

            // Begins Navigation
            logicBrowse.StartNavigation();
        }
        
        /// <summary>
        /// Reads the feeds popup's selected item and passes its RepresentedObject, turned into a
        /// string with ToString, to the feeds logic as the new automation choice.
        /// </summary>
        [Action("ChangeFeedAutomationCommand:")]
        void ChangeFeedAutomationCommand(NSObject sender)
        {
            if (sender == null)
                return;

            // Process selection
            var selection = cmbFeedsExpandedFollowOptions.SelectedItem.RepresentedObject.ToString();
            // The three automation menu items further down call separate logicFeeds methods
            // instead of passing a string like this one.
            logicFeeds.ChangeFeedAutomationType(selection);
        }

        /// <summary>
        /// Changes the View Command to a new View that replaces the Main View.  
        /// </summary>
        [Action("ChangeViewCommand_Clipboard:")]
        void ChangeViewCommand_Clipboard(NSObject sender)
        {
            if (sender == null)
                return;

            // The segment controls are redrawn before the selected segment is read below; every
            // view-switch handler in this file uses this same order.
            RedrawViewSegments();

            // Segment 0 means tile mode and any other segment falls to the table branch. Each
            // branch hides one container of the pair and shows the other, so exactly one stays
            // visible, and it records the matching ExplorerMode so the Save call below persists
            // it.
            if (viewChoiceClipboard.IsSelectedForSegment(0))
            {
                containerTableClipboard.Hidden = true;
                containerTilesClipboard.Hidden = false;
                ApplicationSettings.Instance.ViewModeClipboard = ExplorerMode.Tile;
            }
            else // Table view
            {
                containerTableClipboard.Hidden = false;
                containerTilesClipboard.Hidden = true;
                ApplicationSettings.Instance.ViewModeClipboard = ExplorerMode.Table;
            }
       
            // Save settings
            ApplicationSettings.Instance.Save();
        }
               
        /// <summary>
        /// Same pattern as the clipboard switch, applied to the Convert tab's container pair and
        /// stored under ViewModeConvert.
        /// </summary>
        [Action ("ChangeViewCommand_Convert:")]
        void ChangeViewCommand_Convert(NSObject sender)
        {
            if (sender == null)
                return;

            RedrawViewSegments();

            // Switch
            if (viewChoiceConvert.IsSelectedForSegment(0))
            {
                containerTableConvert.Hidden = true;
                containerTilesConvert.Hidden = false;
                ApplicationSettings.Instance.ViewModeConvert = ExplorerMode.Tile;
            }
            else // Table view
            {
                containerTableConvert.Hidden = false;
                containerTilesConvert.Hidden = true;
                ApplicationSettings.Instance.ViewModeConvert = ExplorerMode.Table;
            }
                        
            // Save settings
            ApplicationSettings.Instance.Save();
        }
        
        /// <summary>
        /// Changes the View Command to a new View that replaces the Main View.  
        /// </summary>
        [Action("ChangeViewCommand_Download:")]
        void ChangeViewCommand_Download(NSObject sender)
        {
            if (sender == null)
                return;

            // The Download tab has two container pairs, and logicDownload.ExpandedGroup decides
            // which pair is toggled. The pair that is not toggled keeps its current visibility,
            // while the mode setting is stored and saved in every case.
            RedrawViewSegments();

            // Switch to Tile view
            if (viewChoiceDownload.IsSelectedForSegment(0))
            {
                // Check if expanded group is NULL, meaning we're not expanded
                if (logicDownload.ExpandedGroup == null)
                {
                    // No group is expanded, so the top-level pair is switched: the table is hidden
                    // and the tiles are shown.
                    containerTableDownload.Hidden = true;
                    containerTilesDownload.Hidden = false;
                }
                else // We're expanded into a group already, switch to simple downloads view
                {
                    // Inside an expanded group the tile view is ContainerSimpleDownloads and the
                    // table is containerSimpleDownloadsTable, so tile mode hides the table and
                    // shows the simple view.
                    containerSimpleDownloadsTable.Hidden = true;
                    ContainerSimpleDownloads.Hidden = false;
                }

                // Change view mode
                ApplicationSettings.Instance.ViewModeDownload = ExplorerMode.Tile;
            }
            else // Table view
            {                
                // Check if expanded group is NULL, meaning we're not expanded
                if (logicDownload.ExpandedGroup == null)
                {
                    containerTableDownload.Hidden = false;
                    containerTilesDownload.Hidden = true;
                }
                else // We're expanded into a group already, switch to simple downloads view
                {
                    // Mirror of the tile branch inside a group: the table is shown and the simple
                    // view is hidden.
                    containerSimpleDownloadsTable.Hidden = false;
                    ContainerSimpleDownloads.Hidden = true;
                }

                // Change view mode
                ApplicationSettings.Instance.ViewModeDownload = ExplorerMode.Table;
            }

            // Save
            ApplicationSettings.Instance.Save();
        }
        
        /// <summary>
        /// Changes the View Command to a new View that replaces the Main View.  
        /// </summary>
        [Action ("ChangeViewCommand_Feeds:")]
        void ChangeViewCommand_Feeds(NSObject sender)
        {
            if (sender == null)
                return;

            RedrawViewSegments();
            
            // The Feeds tab stores its mode under ViewModeFollow; the branch logic is the same as
            // for the other tabs.
            if (viewChoiceFeeds.IsSelectedForSegment (0))
            {
                containerTableFeeds.Hidden = true;
                containerTilesFeeds.Hidden = false;
                ApplicationSettings.Instance.ViewModeFollow = ExplorerMode.Tile;
            }
            else // Table view
            {
                containerTableFeeds.Hidden = false;
                containerTilesFeeds.Hidden = true;
                ApplicationSettings.Instance.ViewModeFollow = ExplorerMode.Table;
            }
 
            // Save settings
            ApplicationSettings.Instance.Save();
        }
        
        /// <summary>
        /// Changes the View Command to a new View that replaces the Main View.  
        /// </summary>
        [Action("ChangeViewCommand_History:")]
        void ChangeViewCommand_History(NSObject sender)
        {
            if (sender == null)
                return;

            RedrawViewSegments();

            if (viewChoiceHistory.IsSelectedForSegment(0))
            {
                containerTableHistory.Hidden = true;
                containerTilesHistory.Hidden = false;
                ApplicationSettings.Instance.ViewModeHistory = ExplorerMode.Tile;
            }
            else // Table view
            {
                containerTableHistory.Hidden = false;
                containerTilesHistory.Hidden = true;
                ApplicationSettings.Instance.ViewModeHistory = ExplorerMode.Table;
            }

            // Save settings
            ApplicationSettings.Instance.Save();
        }
        
        /// <summary>
        /// Changes the View Command to a new View that replaces the Main View.  
        /// </summary>
        [Action("ChangeViewCommand_Search:")]
        void ChangeViewCommand_Search(NSObject sender)
        {
            if (sender == null)
                return;

            RedrawViewSegments();
            // The Search switch also sets HideSearchSitesSelection to true before swapping
            // containers, which the other view-switch handlers do not do.
            HideSearchSitesSelection = true;

            if (viewChoiceSearch.IsSelectedForSegment(0))
            {
                containerTableSearch.Hidden = true;
                containerTilesSearch.Hidden = false;
                ApplicationSettings.Instance.ViewModeSearch = ExplorerMode.Tile;
            }
            else // Table view
            {
                containerTableSearch.Hidden = false;
                containerTilesSearch.Hidden = true;
                ApplicationSettings.Instance.ViewModeSearch = ExplorerMode.Table;
            }
 
            // Save settings
            ApplicationSettings.Instance.Save();
        }
        
        /// <summary>
        /// Clear Clipboard Clicked
        /// </summary>
        [Action("ClearClipboard_Command:")]
        void ClearClipboard_Command(NSObject sender)
        {
            // Build Alert
            var message = LocExtension.GetString("ClearClipboardWarning");
            
            // Button order matters: the result is compared with NSAlert.SecondButtonReturn, which
            // matches the second entry, Cancel. Any other result, including the first, remove,
            // button, goes on to clear.
            var buttons = new List<string>();
            buttons.Add(LocExtension.GetString("FeedYTRemove"));
            buttons.Add(LocExtension.GetString("Cancel"));
            
            // Display alert
            var result = Helper.ShowConfirmationAlert (message, NSAlertStyle.Warning, true, buttons);

            // Only the Cancel result stops here; this clear handler has no sender check, so it
            // runs for any caller.
            if (result == NSAlert.SecondButtonReturn)
                return;
            
            // Clear
            logicClipboard.ClearClipboard();
        }
        
        /// <summary>
        /// Clear Downloads Clicked
        /// </summary>
        [Action("ClearDownloads_Command:")]
        void ClearDownloads_Command(NSObject sender)
        {            
            // Build Alert
            var message = LocExtension.GetString("ClearDownloadsWarning");
            
            // Same two-button confirmation as the clipboard clear; Cancel must stay second for the
            // SecondButtonReturn check below.
            var buttons = new List<string>();
            buttons.Add(LocExtension.GetString("FeedYTRemove"));
            buttons.Add(LocExtension.GetString("Cancel"));
            
            // Display alert
            var result = Helper.ShowConfirmationAlert (message, NSAlertStyle.Warning, true, buttons);
            
            if (result == NSAlert.SecondButtonReturn)
                return;
            
            // Clear
            logicDownload.ClearDownloads();
        }
        
        /// <summary>
        /// ClearFeeds Clicked
        /// </summary>
        [Action("ClearFeeds_Command:")]
        void ClearFeeds_Command(NSObject sender)
        {            
            // Build Alert
            var message = LocExtension.GetString("ClearFeedsWarning");
            
            // Same confirmation order as the other clear handlers; removing or reordering entries
            // would change which result aborts the clear.
            var buttons = new List<string>();
            buttons.Add(LocExtension.GetString("FeedYTRemove"));
            buttons.Add(LocExtension.GetString("Cancel"));
            
            // Display alert
            var result = Helper.ShowConfirmationAlert (message, NSAlertStyle.Warning, true, buttons);
            
            if (result == NSAlert.SecondButtonReturn)
                return;
            
            // Clear
            logicFeeds.ClearFeeds();
        }
        
        /// <summary>
        /// Clear History Clicked
        /// </summary>
        [Action("ClearHistory_Command:")]
        void ClearHistory_Command(NSObject sender)
        {
            // Textual values
            var items = CacheManager.CachedItems.Count.ToString();
            
            // Build Alert
            var message = string.Format(LocExtension.GetString("ClearHistoryWarning"), items);
            
            // The message is built before the alert from the localized ClearHistoryWarning format
            // and the current CacheManager.CachedItems count as a string; for example, 12 cached
            // items put 12 into the text.
            var buttons = new List<string>();
            buttons.Add(LocExtension.GetString("FeedYTRemove"));
            buttons.Add(LocExtension.GetString("Cancel"));
            
            // Display alert
            var result = Helper.ShowConfirmationAlert (message, NSAlertStyle.Warning, true, buttons);
            
            // Cancel aborts; otherwise the history logic clears, so the count shown was read
            // before any items were removed.
            if (result == NSAlert.SecondButtonReturn)
                return;
            
            // Clear history
            logicHistory.ClearHistory();
        }
        
        /// <summary>
        /// Clears all search results
        /// </summary>
        [Action ("ClearSearch_Command:")]
        void ClearSearch_Command (NSObject sender)
        {
            // Search results are cleared at once, with no confirmation alert and no sender check,
            // unlike the other clear commands.
            logicSearch.ClearSearchItems();
        }
        
        [Action("ClipboardGoBackClicked:")]
        void ClipboardGoBackClicked(NSObject sender)
        {
            if (sender == null)
                return;

            // The status activity for index 6 is switched on before the clipboard back step and
            // off after it. The call in between runs synchronously here, so the indicator spans
            // exactly that call.
            SetStatusActivity(6, true);
            logicClipboard.BackClicked();
            SetStatusActivity(6, false);
        }
        
        [Action("ClipboardGoForwardClicked:")]
        void ClipboardGoForwardClicked(NSObject sender)
        {
            if (sender == null)
                return;

            // Same indicator bracketing as the back click, around the clipboard forward step.
            SetStatusActivity(6, true);
            logicClipboard.ForwardClicked();
            SetStatusActivity(6, false);
        }
        
        /// <summary>
        /// Convert file from ContextMenu
        /// </summary>
        [Action ("ConvertFileCommand:")]
        void ConvertFileCommand (NSObject sender)
        {
            if (sender == null)
                return;

            // Nothing is converted when the convert logic has no selected file; otherwise that
            // selection is passed back to its own ConvertItem.
            if (logicConvert.FileSelected == null)
                return;

            logicConvert.ConvertItem(logicConvert.FileSelected);
        }
        
        // [Flash] Convert File from ContextMenu (Convert Panel)
        [Action("FlashConvertConvertClicked:")]
        void FlashConvertConvertClicked(NSObject sender)
        {
            if (sender == null)
                return;

            // Called with no arguments, so the item acted on is chosen inside the convert logic.
            logicConvert.MenuFlashConvertClicked();
        }
        
        /// <summary>
        /// Convert file from ContextMenu (Convert Panel)
        /// </summary>
        [Action ("ConvertFileConvertClicked:")]
        void ConvertFileConvertClicked (NSObject sender)
        {
            if (sender == null)
                return;

            logicConvert.MenuConvertClicked();
        }
        
        /// <summary>
        /// GoBack
        /// </summary>
        [Action ("ConvertGoBack_Command:")]
        void ConvertGoBack_Command (NSObject sender)
        {
            // The Convert toolbar navigation handlers (back, home, forward) have no sender check
            // and forward directly to the convert logic.
            logicConvert.GoBack();
        }
        
        /// <summary>
        /// Convert Go Home from Toolbar
        /// </summary>
        [Action ("GoHomeConvert_Command:")]
        void GoHomeConvert_Command (NSObject sender)
        {
            logicConvert.GoHome();
        }
        
        
        /// <summary>
        /// GoForward
        /// </summary>
        [Action ("ConvertGoForward_Command:")]
        void ConvertGoForward_Command (NSObject sender)
        {
            logicConvert.GoForward();
        }
        
        /// <summary>
        /// Convert local video
        /// </summary>
        [Action ("ConvertLocalVideoCommand:")]
        void ConvertLocalVideoCommand (NSObject sender)
        {
            // Only the sender is checked here; the current FileSelected is then passed to
            // ConvertItem as it is.
            if (sender == null)
                return;

            // Select converter UI
            logicConvert.ConvertItem(logicConvert.FileSelected);
        }
        
        /// <summary>
        /// Delete item from Convert Listing from ContextMenu
        /// </summary>
        [Action ("DeleteConvertClicked:")]
        void DeleteConvertClicked (NSObject sender)
        {
            if (sender == null)
                return;

            // The delete step, and any confirmation it needs, is left to the convert logic's
            // MenuDeleteClicked.
            logicConvert.MenuDeleteClicked();
        }
        
        /// <summary>
        /// Menu Item "Download" for the Browse tab, downloads the current URL
        /// </summary>
        [Action("DownloadCommand_BrowseTab:")]
        void DownloadCommand_BrowseTab(NSObject sender)
        {
            // Runs without a sender check, so menu and code calls alike download whatever URL the
            // browse logic holds.
            logicBrowse.DownloadUrl();
        }

        [Action("DownloadExpandedGroupClipboardCommand:")]
        void DownloadExpandedGroupClipboardCommand (NSObject sender)
        {
            if (sender == null)
                return;

            // With a group expanded and no single clip selected, the whole group is downloaded and
            // the handler stops, so the single-item path below is never also taken.
            if (logicClipboard.ExpandedGroup != null && logicClipboard.ClipSelected == null)
            {
                logicClipboard.DownloadExpandedGroup();
                return;
            }

            // Check if item is selected.
            if (logicClipboard.ClipSelected != null && !logicClipboard.ClipSelected.IsChannel)
            {
                logicClipboard.MenuDownloadClicked();
            }
        }

        [Action("DownloadExpandedGroupFeedsCommand:")]
        void DownloadExpandedGroupFeedsCommand (NSObject sender)
        {
            if (sender == null)
                return;

            // Unlike the clipboard version, the expanded group must also be a playlist. An
            // expanded non-playlist group with nothing selected falls through, and because
            // FeedSelected is null the handler does nothing.
            if (logicFeeds.ExpandedGroup != null && logicFeeds.ExpandedGroup.IsPlaylist && logicFeeds.FeedSelected == null)
            {
                logicFeeds.DownloadExpandedGroup();
                return;
            }

            // Check if item is selected.
            if (logicFeeds.FeedSelected != null && !logicFeeds.FeedSelected.IsChannel)
            {
                // A single selected feed that is not a channel goes through the same download path
                // as the feeds context menu.
                logicFeeds.DownloadMenuClicked();
            }
        }
        
        /// <summary>
        /// Download the expanded search group
        /// </summary>
        [Action("DownloadExpandedGroupSearchCommand:")]
        void DownloadExpandedGroupSearchCommand (NSObject sender)
        {
            if (sender == null)
                return;

            // No selection or group checks are made here; the search logic handles its expanded
            // group on its own.
            logicSearch.DownloadExpandedGroup();
        }
        
        /// <summary>
        /// Downlaod Video from History View
        /// </summary>
        [Action ("DownloadHistoryClicked:")]
        void DownloadHistoryClicked (NSObject sender)
        {
            if (sender == null)
                return;
                
            // History downloads take no arguments, so the item used is chosen inside the history
            // logic.
            logicHistory.MenuClickedHistoryDownload();
        }
        
        /// <summary>
        /// Facebook History Clicked
        /// </summary>
        [Action ("FacebookHistoryClicked:")]
        void FacebookHistoryClicked (NSObject sender)
        {
            if (sender == null)
                return;

            logicHistory.MenuShareFacebookClicked();
        }
        
        /// <summary>
        /// Menu Item "Flash" for Downloads View Command, flash download
        /// </summary>
        [Action ("FlashCommand_DownloadTab:")]
        void FlashCommand_DownloadTab (NSObject sender)
        {
            // Passes true to DownloadButtonClicked, while MainDownloadAction_Download passes
            // false; that flag is the only difference between the flash and main download
            // commands, and this one has no sender check.
            logicDownload.DownloadButtonClicked(true);
        }
        
        /// <summary>
        /// Flash Download History clicked.
        /// </summary>
        [Action ("FlashDownloadHistoryClicked:")]
        void FlashDownloadHistoryClicked (NSObject sender)
        {
            if (sender == null)
                return;

            logicHistory.MenuClickedHistoryFlashDownload();
        }
        
        [Action("FollowExpandedClipsGroupCommand:")]
        void FollowExpandedClipsGroupCommand (NSObject sender)
        {
            if (sender == null)
                return;

            // The follow state is read from the button title: a title equal to the localized
            // Unsubscribe text means the group is followed. Any other title, including one that no
            // longer matches after a language change, leads to following.
            if (btnFollowExpandedGroupClipboard.Title == LocExtension.GetString ("Unsubscribe"))
            {
                logicClipboard.UnfollowExpandedGroup();
                // Resetting the title after each switch keeps the button text and the state in
                // step for the next click.
                btnFollowExpandedGroupClipboard.Title = LocExtension.GetString("FollowButton");
                return;
            }

            logicClipboard.FollowExpandedGroup();
            btnFollowExpandedGroupClipboard.Title = LocExtension.GetString ("Unsubscribe");
        }

        [Action("FollowExpandedFeedsGroupCommand:")]
        void FollowExpandedFeedsGroupCommand (NSObject sender)
        {
            if (sender == null)
                return;

            // Same title-driven toggle as the clipboard version, using the feeds toolbar button.
            if (btnBarFeedsFollow.Title == LocExtension.GetString ("Unsubscribe"))
            {
                logicFeeds.UnfollowExpandedGroup();
                btnBarFeedsFollow.Title = LocExtension.GetString ("FollowButton");
                // Passing this instead of null gets past the sender check in GoBackFeedsCommand,
                // so after unsubscribing the feeds view also leaves the expanded group.
                GoBackFeedsCommand(this);
                return;
            }

            // Following keeps the expanded group open and only flips the title, unlike
            // unsubscribing above.
            logicFeeds.FollowExpandedGroup();
            btnBarFeedsFollow.Title = LocExtension.GetString ("Unsubscribe");
        }

        [Action("FollowExpandedHistoryGroupCommand:")]
        void FollowExpandedHistoryGroupCommand (NSObject sender)
        {
            if (sender == null)
                return;

            if (btnFollowExpandedGroupHistory.Title == LocExtension.GetString ("Unsubscribe"))
            {
                // History unfollows by passing logicHistory.ExpandedGroup to UnfollowGroup, while
                // following uses FollowExpandedGroup with no argument.
                logicHistory.UnfollowGroup(logicHistory.ExpandedGroup);
                btnFollowExpandedGroupHistory.Title = LocExtension.GetString ("FollowButton");
                return;
            }

            logicHistory.FollowExpandedGroup();
            btnFollowExpandedGroupHistory.Title = LocExtension.GetString ("Unsubscribe");
        }

        [Action("FollowExpandedSearchGroupCommand:")]
        void FollowExpandedSearchGroupCommand (NSObject sender)
        {
            if (sender == null)
                return;

            // HideSearchSitesSelection is set before either branch, so it changes on both follow
            // and unfollow.
            HideSearchSitesSelection = true;

            if (btnFollowExpandedGroupSearch.Title == LocExtension.GetString ("Unsubscribe"))
            {
                logicSearch.UnFollowExpandedGroup();
                btnFollowExpandedGroupSearch.Title = LocExtension.GetString("FollowButton");
                return;
            }

            logicSearch.FollowExpandedGroup();
            btnFollowExpandedGroupSearch.Title = LocExtension.GetString ("Unsubscribe");
        }
        
        /// <summary>
        /// Change Convert Format Profile
        /// </summary>
        [Action ("FormatSelected_Convert:")]
        void FormatSelected_Convert (NSObject sender)
        {
            // While overrideFormatSelection is set, the next call clears it and returns without
            // doing anything. In this method it is set only while SelectItem restores the previous
            // item, so a call that arrives during that programmatic reselection is ignored.
            // Afterwards, an item whose RepresentedObject is null counts as disabled and is
            // skipped; any other is cast to NSString and then string to get the profile identity.
            if (overrideFormatSelection)
            {
                // Clearing the flag here means it suppresses only one call, even if it was left
                // set.
                overrideFormatSelection = false;
                return;
            }

            // Check if disabled
            if (cmbFormatsConvert.SelectedItem.RepresentedObject == null)
                return;

            // Get profile identity
            var identity = (string)(NSString) cmbFormatsConvert.SelectedItem.RepresentedObject;

            // Check if custom profile
            if (identity == cmbFormatsConvert.OtherProfileId)
            {
                // Re-select previous item
                if (previouslySelectedFormatItem != null)
                {
                    // Override
                    overrideFormatSelection = true;

                    // Select
                    cmbFormatsConvert.SelectItem(previouslySelectedFormatItem);

                    // Done
                    overrideFormatSelection = false;
                }

                // Launch selector
                Helper.LaunchProfileChooser(this, null);

                // Done
                return;
            }

            // Previous item
            previouslySelectedFormatItem = cmbFormatsConvert.SelectedItem;

            // Check if standard profile (global profile)
            if (identity.StartsWith("profile_", StringComparison.CurrentCulture))
            {
                // Choosing the OtherProfileId entry never reaches this point: it puts back
                // previouslySelectedFormatItem and opens the profile chooser instead. For any
                // other choice the previous item is updated first. Global profile ids have a
                // profile_ prefix; splitting on underscores and taking element 1 keeps the text
                // between the first and second underscore, so profile_42 gives 42.
                identity = Regex.Split(identity, "_")[1];

                // Look up profile
                VideoConversionProfile profile = ConversionProfileManager.Instance.FindById(identity);

                // An unknown id stops here without saving anything, though
                // previouslySelectedFormatItem has already moved to the new item. Identities
                // without the prefix likewise only update previouslySelectedFormatItem.
                if(profile == null)
                    return;

                // Save (global profile)
                ApplicationSettings.Instance.ConversionProfileIdentify = profile.Identity;
                // The stored value is the Identity of the profile returned by the manager, not the
                // split string, and it is saved at once, before the early return.
                ApplicationSettings.Instance.Save();
                return;
            }
        }
        
        /// <summary>
        /// GoBack
        /// </summary>
        [Action ("GoBackDownload_Command:")]
        void GoBackDownload_Command (NSObject sender)
        {
            // Download navigation back and forward have no sender check and pass straight to the
            // download logic.
            logicDownload.GoBack();
        }
        
        /// <summary>
        /// GoBack Feeds
        /// </summary>
        [Action ("GoBackFeedsCommand:")]
        void GoBackFeedsCommand (NSObject sender)
        {
            if (sender == null)
                return;

            // Leaves the feeds expanded group; FollowExpandedFeedsGroupCommand also calls this
            // after unsubscribing, passing this as the sender.
            logicFeeds.GoBackFromExpandedGroup();
        }
        
        /// <summary>
        /// GoBack History
        /// </summary>
        [Action ("GoBackHistory_Command:")]
        void GoBackHistory_Command (NSObject sender)
        {
            // History navigation is bracketed by status index 4, on before the step and off after,
            // in the same way the clipboard handlers use index 6.
            SetStatusActivity(4, true);
            logicHistory.BackClicked();
            SetStatusActivity(4, false);
        }
        
        /// <summary>
        /// GoForward
        /// </summary>
        [Action ("GoForwardDownload_Command:")]
        void GoForwardDownload_Command (NSObject sender)
        {
            logicDownload.GoForward();
        }
        
        /// <summary>
        /// GoForward Feeds
        /// </summary>
        [Action ("GoForwardFeedsCommand:")]
        void GoForwardFeedsCommand (NSObject sender)
        {
            if (sender == null)
                return;

            // Forward navigation for feeds keeps the sender check, unlike the download and convert
            // toolbar versions.
            logicFeeds.GoForward();
        }
        
        /// <summary>
        /// GoForward History
        /// </summary>
        [Action ("GoForwardHistory_Command:")]
        void GoForwardHistory_Command (NSObject sender)
        {
            // Same index 4 bracketing around the history forward step.
            SetStatusActivity(4, true);
            logicHistory.ForwardClicked();
            SetStatusActivity(4, false);
        }
        
        /// <summary>
        /// GoHome
        /// </summary>
        [Action ("GoHomeHistory_Command:")]
        void GoHomeHistory_Command (NSObject sender)
        {
            SetStatusActivity(4, true);
            logicHistory.BackClicked();
            SetStatusActivity(4, false);
        }
        
        /// <summary>
        /// Toggles search site selection box
        /// </summary>
        [Action ("HideSearchSites_Command:")]
        void HideSearchSites_Command (NSObject sender)
        {
            // Toggle visibility
            boxSearchSites.Hidden = !boxSearchSites.Hidden;
            
            // Default button when opening search box
            if (!boxSearchSites.Hidden)
            {
                // When the box becomes visible, the window's default button cell is set to the
                // search box's Go button, so pressing Return activates it; hiding the box leaves
                // DefaultButtonCell as it was.
                View.Window.DefaultButtonCell = btnSearchBoxGo.Cell;
            }
        }
        
        /// <summary>
        /// [Clipboard]  GoBack
        /// </summary>
        [Action ("HomeCommand_Clipboard:")]
        void HomeCommand_Clipboard (NSObject sender)
        {
            SetStatusActivity(6, true);
            logicClipboard.BackClicked();
            SetStatusActivity(6, false);
        }
        
        /// <summary>
        /// [Main] Download Action
        /// </summary>
        [Action("MainDownloadAction_Download:")]
        void MainDownloadAction_Download(NSObject sender)
        {
            if (sender == null)
                return;

            // Main download passes false to DownloadButtonClicked, which is the non-flash path
            // used by FlashCommand_DownloadTab with true.
            logicDownload.DownloadButtonClicked(false);
        }

        [Action("MenuCopyURLFeedsClicked:")]
        void MenuCopyURLFeedsClicked (NSObject sender)
        {
            if (sender == null)
                return;

            // ClearContents has to run before WriteObjects for the general pasteboard to accept
            // new items. With nothing selected, the pasteboard is still cleared and an empty array
            // is written.
            var items = new List<NSString>();

            // The foreach casts each selected entry to FeedModel, and each feed's
            // OriginalFeed.LinkUrl plus a newline becomes its own NSString, so two selected feeds
            // give two pasteboard objects and not one joined string.
            foreach (TelmeLin.ViewControllers.Feeds.FeedModel item in logicFeeds.AllFeedsSelected)
            {
                items.Add(new NSString(item.OriginalFeed.LinkUrl + "\n"));
            }

            // Clear contents
            NSPasteboard.GeneralPasteboard.ClearContents();

            // Write to pasteboard
            NSPasteboard.GeneralPasteboard.WriteObjects(items.ToArray());
        }

        [Action("MenuCopyURLHistoryClicked:")]
        void MenuCopyURLHistoryClicked (NSObject sender)
        {
            if (sender == null)
                return;

            var items = new List<NSString>();

            // Same pattern as the feeds copy, using each selected history item's Url with a
            // trailing newline.
            foreach (var item in logicHistory.AllHistoryItemsSelected)
            {
                items.Add(new NSString(item.Url + "\n"));
            }

            // Clear contents
            NSPasteboard.GeneralPasteboard.ClearContents();

            // Write to pasteboard
            NSPasteboard.GeneralPasteboard.WriteObjects(items.ToArray());

        }

        [Action ("MenuCopyURLSearchClicked:")]
        void MenuCopyURLSearchClicked (NSObject sender)
        {
            if (sender == null)
                return;

            // Search and clipboard share this context-menu action: SelectedTabIndex 1 goes to the
            // search logic, 6 to the clipboard logic, and any other index does nothing.
            if (SelectedTabIndex == 1)
                logicSearch.MenuCopyURLClicked();
            else if (SelectedTabIndex == 6)
                logicClipboard.MenuCopyURLClicked();
        }

        /// <summary>
        /// [Download] Cancel Download
        /// </summary>
        [Action ("MenuDownloadCancel:")]
        void MenuDownloadCancel (NSObject sender)
        {
            // The download context-menu handlers from here on each check the sender and then call
            // one logicDownload method with no arguments, so the target items are chosen inside
            // the download logic.
            if (sender == null)
                return;

            logicDownload.MenuCancel();
        }

        [Action ("MenuDownloadCopyURL:")]
        void MenuDownloadCopyURL (NSObject sender) 
        {
            if (sender == null)
                return;

            logicDownload.MenuCopyURL();
        }

        [Action ("MenuDownloadFacebook:")]
        void MenuDownloadFacebook (NSObject sender)
        {
            if (sender == null)
                return;

            logicDownload.MenuFacebook();
        }
        
        /// <summary>
        /// [Feeds] Download
        /// </summary>
        [Action ("MenuDownloadFeedsClicked:")]
        void MenuDownloadFeedsClicked (NSObject sender)
        {
            if (sender == null)
                return;

            // Feeds downloads from the context menu take the same path that
            // DownloadExpandedGroupFeedsCommand uses for a single selected feed.
            logicFeeds.DownloadMenuClicked();
        }

        /// <summary>
        /// [Download] OpenDownload Folder
        /// </summary>
        
        [Action("MenuDownloadOpenFolder:")]
        void MenuDownloadOpenFolder (NSObject sender)
        {
            if (sender == null)
                return;

            logicDownload.MenuOpenFolder();
        }
        
        /// <summary>
        /// [Download] Pause
        /// </summary>
        [Action ("MenuDownloadPause:")]
        void MenuDownloadPause (NSObject sender)
        {
            if (sender == null)
                return;

            logicDownload.MenuPause();
        }
        
        /// <summary>
        /// [Download] Play Video
        /// </summary>
        [Action ("MenuDownloadPlay:")]
        void MenuDownloadPlay (NSObject sender)
        {
            if (sender == null)
                return;

            logicDownload.MenuPlay();
        }
        
        /// <summary>
        /// [Download] Remove Video
        /// </summary>
        [Action ("MenuDownloadRemove:")]
        void MenuDownloadRemove (NSObject sender)
        {
            if (sender == null)
                return;

            logicDownload.MenuRemove();
        }
        
        /// <summary>
        /// [Download] Remove Video Delete
        /// </summary>
        [Action ("MenuDownloadRemoveDelete:")]
        void MenuDownloadRemoveDelete (NSObject sender)
        {
            if (sender == null)
                return;

            // Remove-and-delete is a separate logic call from MenuRemove; what each does to files
            // on disk is decided in logicDownload.
            logicDownload.MenuRemoveDelete();
        }
        
        /// <summary>
        /// [Download] Restart
        /// </summary>
        [Action ("MenuDownloadRestart:")]
        void MenuDownloadRestart (NSObject sender)
        {
            if (sender == null)
                return;

            logicDownload.MenuRestart();
        }
        
        /// <summary>
        /// [Download] Resume
        /// </summary>
        [Action ("MenuDownloadResume:")]
        void MenuDownloadResume (NSObject sender)
        {
            if (sender == null)
                return;

            logicDownload.MenuResume();
        }
        
        [Action ("MenuDownloadSearchClicked:")]
        void MenuDownloadSearchClicked (NSObject sender)
        {
            if (sender == null)
                return;

            // Same tab routing as the copy-URL action: index 1 downloads from search, index 6 from
            // the clipboard, anything else is ignored.
            if (SelectedTabIndex == 1)
                logicSearch.MenuDownloadClicked();
            else if (SelectedTabIndex == 6)
                logicClipboard.MenuDownloadClicked();
        }

        /// <summary>
        /// [Recording] Stop Recording
        /// </summary>
        [Action("MenuDownloadStopRecording:")]
        void MenuDownloadStopRecording (NSObject sender)
        {
            if (sender == null)
                return;

            // Stopping a recording is passed to the download logic like the other download menu
            // items.
            logicDownload.MenuStopRecording();
        }
        
        /// <summary>
        /// [Download] Share Twitter
        /// </summary>
        [Action("MenuDownloadTwitter:")]
        void MenuDownloadTwitter (NSObject sender)
        {
            if (sender == null)
                return;

            logicDownload.MenuTwitter();
        }
        
        /// <summary>
        /// [Feeds] Facebook
        /// </summary>
        [Action("MenuFacebookFeedsClicked:")]
        void MenuFacebookFeedsClicked (NSObject sender)
        {
            if (sender == null)
                return;

            logicFeeds.FacebookMenuClicked();
        }

        [Action ("MenuFacebookSearchClicked:")]
        void MenuFacebookSearchClicked (NSObject sender)
        {
            if (sender == null)
                return;

            // Facebook sharing is routed by tab index in the same way, with indexes other than 1
            // and 6 ignored.
            if (SelectedTabIndex == 1)
                logicSearch.ShareFacebookClicked();
            else if (SelectedTabIndex == 6)
                logicClipboard.ShareFacebookClicked();
        }
        
        /// <summary>
        /// [Feeds] Automation Auto Auto
        /// </summary>
        [Action ("MenuFeedsAutoAutoClicked:")]
        void MenuFeedsAutoAutoClicked (NSObject sender)
        {
            if (sender == null)
                return;

            // Each automation menu item calls its own logicFeeds method, unlike
            // ChangeFeedAutomationCommand, which passes the popup's represented string.
            logicFeeds.AutomationAutoDownloadMenuClicked();
        }
        
        /// <summary>
        /// [Feeds] Automation Disabled
        /// </summary>
        [Action ("MenuFeedsAutoDisabledClicked:")]
        void MenuFeedsAutoDisabledClicked (NSObject sender)
        {
            if (sender == null)
                return;

            logicFeeds.AutomationDisabledMenuClicked();
        }
        
        /// <summary>
        /// [Feeds] Automation Auto Refresh
        /// </summary>
        [Action ("MenuFeedsAutoRefreshClicked:")]
        void MenuFeedsAutoRefreshClicked (NSObject sender)
        {
            if (sender == null)
                return;

            logicFeeds.AutomationAutoRefreshMenuClicked();
        }
        
        /// <summary>
        /// [Feeds] Browse Video
        /// </summary>
        [Action("MenuFeedsBrowseClicked:")]
        void MenuFeedsBrowseClicked (NSObject sender)
        {
            if (sender == null)
                return;

            // Browsing a feed's video is left to the feeds logic, which chooses the item.
            logicFeeds.BrowseMenuClicked();
        }
        
        /// <summary>
        /// [Feeds] Flash Download from Toolbar
        /// </summary>
        [Action ("MenuFlashDownloadFeedsClicked:")]
        void MenuFlashDownloadFeedsClicked (NSObject sender)
        {
            if (sender == null)
                return;

            // Flash download for feeds is a separate logic call from DownloadMenuClicked.
            logicFeeds.FlashDownloadMenuClicked();
        }
        
        [Action ("MenuFlashDownloadSearchClicked:")]
        void MenuFlashDownloadSearchClicked (NSObject sender)
        {
            if (sender == null)
                return;

            // Flash download follows the same index routing as the other shared search and
            // clipboard actions.
            if (SelectedTabIndex == 1)
                logicSearch.MenuFlashDownloadClicked();
            else if (SelectedTabIndex == 6)
                logicClipboard.MenuFlashDownloadClicked();
        }
    }
}
