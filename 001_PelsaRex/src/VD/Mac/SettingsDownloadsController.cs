/*
 * Runs the downloads settings page. On load it builds three folder pop-ups, fills the numeric
 * pop-ups and check boxes from the shared ApplicationSettings, and attaches handlers that write
 * each change back and call Save at once. Each folder pop-up ends with an "Other" item tagged by a
 * per-instance marker string. Choosing it restores the last real folder and opens an NSOpenPanel
 * sheet; the picked folder is then selected or inserted and routed back through
 * FolderSelectedInCombo_Command to be stored. Typed speed and cache values are stored by
 * SaveImplicitChanges, and window navigation relies on the window controller captured in
 * ViewDidAppear.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Threading.Tasks;
using CoreGraphics;
using AppKit;
using Foundation;
using VD.Core.Video.Cache;
using VD.Core.Localization;

using VD.Core.Settings;

using VD.Mac;
using VD.Mac.Common;
using TelmeLin.Common;

namespace VD.Mac {
    public partial class SettingsDownloadsController : NSViewController {
        /// <summary>
        /// Shared settings object: every handler writes its field here and calls Save right away,
        /// so no batch save is needed when the page closes.
        /// </summary>
        ApplicationSettings settings = ApplicationSettings.Instance;
        
        private VDSettingsWindow myWindow;
        /// <summary>
        /// Marker for the "Other" item: 32 hex characters, new for each controller instance and
        /// stored as that item's RepresentedObject. It contains no "/", so SelectFolderInWhere
        /// refuses it and it is never added as a folder.
        /// </summary>
        private string otherGuid = Guid.NewGuid().ToString().Replace("-", string.Empty);

        /// <summary>
        /// Last real folder of each pop-up. When "Other" is chosen, this folder is selected again,
        /// so a cancelled panel leaves the pop-up on a real folder instead of on the marker.
        /// </summary>
        private string previousFolderVideo;
        private string previousFolderAudio;
        private string previousFolderFlash;

        /// <summary>
        /// Tooltip text only. GetFileNameExample also replaces %cat%, %size%, %upload-date% and
        /// %upload-time%, which this list does not show.
        /// </summary>
        private const string FILENAME_FORMATS = @"
 Predefined values:

  %brand% (TelmeLin)
  %title% (Video title)
  %res% (Video resolution, f.i. 1920x1080)
  %source% (YouTube, Vimeo etc.)
  %download-date% (Download date, f.i. 2020-10-10)
  %download-time% (Download time, f.i. 12:55)
  %length% (Video duration time)
  %format% (Video format, f.i. mp4, mov etc.)

 Try typing them in the textbox to see filename example below.";

        public SettingsDownloadsController(IntPtr handle) : base(handle) {
        }

        public override void ViewDidAppear() {
            base.ViewDidAppear();
            // myWindow is assigned only here, and the as cast gives null when the window
            // controller is another type; GoBackCommand and CloseWindowCommand both dereference
            // it.
            myWindow = View.Window.WindowController as VDSettingsWindow;
        }

        public override void ViewDidLoad() {
            base.ViewDidLoad();

            txtFileFormat.ToolTip = FILENAME_FORMATS;

            // The token box stays hidden until the format field gains focus.
            boxFormat.Hidden = true;

            txtMaxSpeed.Formatter = new IntegerFormatter();
            txtMaxDownloadsNumber.Formatter = new IntegerFormatter();
            txtCacheFolderSize.Formatter = new IntegerFormatter();
            
            Localize();

            // fill combos
            // ---

            FillWhere(cmbVideoFiles, settings.DefaultDirectory);
            // FillWhere ends by selecting index 1, the last-used folder item, so this records that
            // item's path as the starting previous folder.
            previousFolderVideo = (string)(cmbVideoFiles.SelectedItem.RepresentedObject as NSString);

            FillWhere(cmbAudioFiles, settings.DefaultMusicDirectory);
            previousFolderAudio = (string)(cmbAudioFiles.SelectedItem.RepresentedObject as NSString);

            FillWhere(cmbFlashFiles, settings.AutomaticDirectory);
            previousFolderFlash = (string)(cmbFlashFiles.SelectedItem.RepresentedObject as NSString);

            // Make custom NSTextField event handlers (main idea is to save value on each change)
            // ---
            txtFileFormat.TextChanged += (object sender, EventArgs e) => {
                // Empty text is not saved, so clearing the field keeps the last non-empty pattern
                // in settings while the preview falls back to just ".mp4".
                if (!string.IsNullOrEmpty(txtFileFormat.StringValue)) {
                    settings.OutputFileFormat = txtFileFormat.StringValue;
                    settings.Save();
                }
            };

            // handle format window when we focus on textbox
            txtFileFormat.Focused += (object sender, EventArgs e) => {
                boxFormat.Hidden = false;
            };

            // handle format window when we loose focus
            txtFileFormat.LostFocus += (object sender, EventArgs e) => {
                boxFormat.Hidden = true;
            };

            // refresh live example when we change text
            txtFileFormat.TextChanged += (object sender, EventArgs e) => {
                // A second handler on the same event; both run on each change, one saving and one
                // refreshing the preview.
                lblFileFormatExample.StringValue = GetFileNameExample();
            };

            btnCloseFormatBox.Activated += (object sender, EventArgs e) => {
                boxFormat.Hidden = true;
            };

            // clear cache button
            btnClearCache.Activated += (object sender, EventArgs e) => {
                // The cache is cleared first, and the informational alert is shown afterwards.
                VideoCache.Instance.ClearCache();
                Helper.ShowAlert(LocExtension.GetString("CacheCleanedMessage"), NSAlertStyle.Informational, false);
            };

            // Load Settings
            LoadSettings();

            // Add action methods
            SetSaveActions();
        }

        #region Select folder dialog methods

        /// <summary>
        /// Open folder selection dialog and select chosen folder in combobox
        /// </summary>
        /// <param name="cmbWhere">Combobox to popoulate</param>
        private void OpenFolderDialog(NSPopUpButton cmbWhere) {
            // Task.Run followed by InvokeOnMainThread builds the panel on the main thread, as
            // AppKit needs, and only after the current action handler has returned.
            Task.Run(() => {
                InvokeOnMainThread(() => {
                    // setup folder select dialog
                    var dialog = new NSOpenPanel () {
                        CanChooseFiles = false,
                        CanChooseDirectories = true,
                        CanCreateDirectories = true,

                        AllowsMultipleSelection = false,

                        DirectoryUrl = NSUrl.FromFilename(cmbWhere.SelectedItem.RepresentedObject.ToString())
                    };

                    // Show dialog
                    dialog.BeginSheet(View.Window, delegate(nint returnCode) {
                        // 1 is the panel's OK response. Any other code closes the panel and leaves
                        // the pop-up and settings as they were.
                        if (returnCode != 1) {
                            dialog.Close();
                            return;
                        }

                        bool folderExists = false;
                        string path = dialog.Url.Path;
                        var currItems = cmbWhere.Items();
                        
                        // check if folder we selected allready exists in combobox
                        foreach (var item in currItems) {
                            if(item.RepresentedObject != null && item.RepresentedObject.ToString() == path) {
                                folderExists = true;

                                cmbWhere.SelectItem(item);
                                break;
                            }
                        }

                        // add custom path to combobox if it does not exist
                        if (!folderExists) {
                            // A folder not yet listed is inserted at index 0, above the Favorites
                            // header, and then selected.
                            NSMenuItem newItem = new NSMenuItem();
                            SetMenuNormalStyle(newItem, new DirectoryInfo(path).Name);
                            newItem.Image = NSWorkspace.SharedWorkspace.IconForFile(path);
                            newItem.Image.Size = new CGSize(16f, 16f);
                            newItem.RepresentedObject = (NSString)path;
                            cmbWhere.Menu.InsertItem(newItem, 0);
                            cmbWhere.SelectItem(0);
                        }

                        // The chosen folder is now the pop-up's selection, and is stored as a
                        // folder picked from its list is, once the panel has ended.
                        FolderSelectedInCombo_Command(cmbWhere);

                        // close (end) dialog - be sure to do it after file is selected or user canceled selection
                        dialog.Close();
                    });
                });
            });
        }

        /// <summary>
        /// Rebuilds items "1" to "10" and selects the one equal to the stored value; a stored value
        /// outside 1–10 leaves no item explicitly selected.
        /// </summary>
        private void FillConcurrentConversions() {
            cmbConversionsNumber.Menu.RemoveAllItems();

            for (int i = 1; i <= 10; i++) {
                NSMenuItem thisItem = new NSMenuItem { Title = i.ToString() };
                cmbConversionsNumber.Menu.AddItem(thisItem);

                if (i == settings.MaxConcurentConversions) {
                    cmbConversionsNumber.SelectItem(cmbConversionsNumber.IndexOfItem(thisItem));
                }
            }
        }

        /// <summary>
        /// Same scheme as FillConcurrentConversions, driven by MaxConcurentDownloads.
        /// </summary>
        private void FillConcurrentDownloads() {
            cmbDownloadsNumber.Menu.RemoveAllItems();

            for (int i = 1; i <= 10; i++) {
                NSMenuItem thisItem = new NSMenuItem { Title = i.ToString() };
                cmbDownloadsNumber.Menu.AddItem(thisItem);

                if (i == settings.MaxConcurentDownloads) {
                    cmbDownloadsNumber.SelectItem(cmbDownloadsNumber.IndexOfItem(thisItem));
                }
            }
        }

        private void SetSaveActions() {
            chkUnlimitedDownloadSpeed.Activated += (sender, e) => {
                // On stores 0, the value LoadSettings reads as unlimited. Turning it off
                // re-enables the field, but the text is still "0", so 0 stays stored until a
                // number is typed and SaveImplicitChanges runs.
                if (chkUnlimitedDownloadSpeed.State == NSCellStateValue.On) {
                    txtMaxSpeed.StringValue = "0";
                    txtMaxSpeed.Enabled = false;
                } else {
                    txtMaxSpeed.Enabled = true;
                }

                settings.MaxDownloadSpeedLimit = Convert.ToInt32(txtMaxSpeed.StringValue);
                settings.Save();
            };

            cmbConversionsNumber.Activated += (sender, e) => {
                // Titles are only "1" to "10", so the Int16 conversion always fits.
                int downloads = Convert.ToInt16(cmbConversionsNumber.SelectedItem.Title);
                settings.MaxConcurentConversions = downloads;
                settings.Save();
            };

            cmbDownloadsNumber.Activated += (sender, e) => {
                int downloads = Convert.ToInt16(cmbDownloadsNumber.SelectedItem.Title);
                settings.MaxConcurentDownloads = downloads;
                settings.Save();
            };

            chkDownloadImmediately.Activated += (sender, e) => {
                settings.DownloadURLImmediately = chkDownloadImmediately.State == NSCellStateValue.On;
                settings.Save();
            };

            chkShowSaveDialog.Activated += (sender, e) => {
                settings.ShowSaveConfirmation = chkShowSaveDialog.State == NSCellStateValue.On;
                settings.Save();
            };

            chkDownloadPrivateVideos.Activated += (sender, e) => {
                settings.DownloadPrivateVideosWithBrowser = chkDownloadPrivateVideos.State == NSCellStateValue.On;
                settings.Save();
            };
        }

        /// <summary>
        /// This method is called when going back to main screen form -- to save entered values
        /// </summary>
        public void SaveImplicitChanges() {
            // TryParse leaves the stored value unchanged when the text is not a number. The null
            // checks cover outlets that have already been released.
            if (txtMaxSpeed != null && int.TryParse(txtMaxSpeed.StringValue, out int maxSpeed)) {
                settings.MaxDownloadSpeedLimit = maxSpeed;
            }

            if (txtCacheFolderSize != null && int.TryParse(txtCacheFolderSize.StringValue, out int cacheSize)) {
                // Converts megabytes to bytes. For example, 500 becomes 524,288,000. The long
                // literal keeps large inputs such as 4096 (4,294,967,296 bytes) from overflowing
                // int.
                settings.MaxCacheFolderSizeBytes = cacheSize * 1048576L;
            }

            // Save runs even when neither field parsed.
            settings.Save();
        }
        #endregion

        #region Form actions

        /// <summary>
        /// Go back to downloads window
        /// </summary>
        /// <param name="sender"></param>
        partial void GoBackCommand(NSObject sender) {
            // A null sender is ignored; internal calls pass this so that they get past the guard.
            if (sender == null) return;
            
            // Set the content controller back to the main controller
            myWindow.MainController.ForwardController = myWindow.DownloadsController;
            // Keeps X and moves Y to the current Y plus the frame height minus 234 before the
            // content controller is swapped.
            myWindow.WindowPosition = new CGPoint(myWindow.Window.Frame.X, myWindow.Window.Frame.Y + myWindow.Window.Frame.Height - 234);
            myWindow.Window.ContentViewController = myWindow.MainController;
        }

        partial void CloseWindowCommand(NSObject sender) {
            if (sender == null) return;

            myWindow.Window.Close();
        }

        partial void BrowseForVideoFolderCommand(NSObject sender) {
            if (sender == null) return;

            // Same double hop as in OpenFolderDialog, so the panel appears after two deferred
            // steps rather than inside this action.
            Task.Run(() => {
                InvokeOnMainThread(() => {
                    OpenFolderDialog(cmbVideoFiles);
                });
            });
        }

        partial void BrowseForAudioFolderCommand(NSObject sender) {
            if (sender == null) return;

            Task.Run(() => {
                InvokeOnMainThread(() => {
                    OpenFolderDialog(cmbAudioFiles);
                });
            });
        }

        partial void BrowseForFlashFolderCommand(NSObject sender) {
            if (sender == null) return;

            Task.Run(() => {
                InvokeOnMainThread(() => {
                    OpenFolderDialog(cmbFlashFiles);
                });
            });
        }

        partial void FolderSelectedInCombo_Command(NSObject sender) {
            if (sender == null) return;

            // A sender that is not a pop-up gives null here. GetCurrentlySelectedFolder then
            // returns empty, no branch below matches, and nothing changes.
            NSPopUpButton combo = sender as NSPopUpButton;
            
            // Starts with the video folder and switches to audio or flash when the sender is one
            // of those pop-ups.
            string previousFolder = previousFolderVideo;

            if (combo == cmbAudioFiles) {
                previousFolder = previousFolderAudio;
            } else if (combo == cmbFlashFiles) {
                previousFolder = previousFolderFlash;
            }

            // if we select 'Other' in combobox, pop-up save dialog
            if (GetCurrentlySelectedFolder(combo) == otherGuid) {
                // pop-up folder selection window
                // ---

                if (!string.IsNullOrEmpty(previousFolder)) {
                    // Selects the previous folder before the panel opens, so that cancelling
                    // leaves a real folder selected and the panel starts there.
                    SelectFolderInWhere(combo, previousFolder);
                }

                // pop-up download folder
                // ---
                if (combo == cmbVideoFiles) {
                    // Passes this so the null guard passes. On OK, OpenFolderDialog calls back
                    // into this method with the new folder selected, which reaches the else branch
                    // and saves it.
                    BrowseForVideoFolderCommand(this);
                } else if (combo == cmbAudioFiles) {
                    BrowseForAudioFolderCommand(this);
                } else if (combo == cmbFlashFiles) {
                    BrowseForFlashFolderCommand(this);
                }
            } else {
                // handle selected indexes
                // ---
                if (combo == cmbVideoFiles) {
                    // A real folder was picked: remember it as previous and store it in the
                    // matching setting.
                    previousFolderVideo = GetCurrentlySelectedFolder(cmbVideoFiles);
                    settings.DefaultDirectory = previousFolderVideo;
                    settings.Save();
                } else if (combo == cmbAudioFiles) {
                    previousFolderAudio = GetCurrentlySelectedFolder(cmbAudioFiles);
                    settings.DefaultMusicDirectory = previousFolderAudio;
                    settings.Save();
                } else if (combo == cmbFlashFiles) {
                    previousFolderFlash = GetCurrentlySelectedFolder(cmbFlashFiles);
                    settings.AutomaticDirectory = previousFolderFlash;
                    settings.Save();
                }
            }
        }
        #endregion
        
        #region Private methods

        // LoadSettings, localize and combo filler
        private void LoadSettings() {
            // A speed above 10 is stored back as 10. Only when that clamp did not run does a
            // conversions count of 0 become 5. For example, speed 20 with conversions 0 gives
            // speed 10 and leaves conversions at 0 for this load.
            if (settings.MaxDownloadSpeedLimit > 10) {
                settings.MaxDownloadSpeedLimit = 10;
                settings.Save();
            } else if(settings.MaxConcurentConversions == 0) {
                settings.MaxConcurentConversions = 5;
                settings.Save();
            }

            // A speed of 0 is shown as unlimited, with the field disabled.
            if (settings.MaxDownloadSpeedLimit == 0) {
                chkUnlimitedDownloadSpeed.State = NSCellStateValue.On;
                txtMaxSpeed.Enabled = false;
            } else {
                chkUnlimitedDownloadSpeed.State = NSCellStateValue.Off;
            }

            // The pop-ups are filled after the adjustments above, so they select the adjusted
            // values.
            FillConcurrentDownloads();
            FillConcurrentConversions();

            txtFileFormat.StringValue = settings.OutputFileFormat;
            lblFileFormatExample.StringValue = GetFileNameExample();

            // Integer division: 524,288,000 bytes shows as 500, and anything under 1 MB shows as
            // 0.
            txtCacheFolderSize.StringValue = (settings.MaxCacheFolderSizeBytes / 1048576).ToString();

            txtMaxSpeed.StringValue = settings.MaxDownloadSpeedLimit.ToString();
            chkDownloadImmediately.State = settings.DownloadURLImmediately ? NSCellStateValue.On : NSCellStateValue.Off;
            chkShowSaveDialog.State = settings.ShowSaveConfirmation ? NSCellStateValue.On : NSCellStateValue.Off;

            // private videos
            chkDownloadPrivateVideos.State = settings.DownloadPrivateVideosWithBrowser ? NSCellStateValue.On : NSCellStateValue.Off;

            var boxButtons = GetFormatCheckboxes();

            // select checkboxes (custom file format chips)
            foreach (var btn in boxButtons) {
                // Substring test against the pattern, so a chip is on whenever its token appears
                // anywhere in the text.
                if (txtFileFormat.StringValue.Contains(btn.Title)) {
                    btn.State = NSCellStateValue.On;
                } else {
                    btn.State = NSCellStateValue.Off;
                }

                // LoadSettings is called only from ViewDidLoad; a second call would attach another
                // handler to each chip.
                btn.Activated += (object sender, EventArgs e) => {
                    // change textfield by event
                    var thisButton = (NSButton) sender;
                    if (thisButton.State == NSCellStateValue.On) {
                        // add button value to textfield
                        if (!txtFileFormat.StringValue.Contains(thisButton.Title)) {
                            // Tokens are appended with an underscore, so "%brand%" plus %res%
                            // becomes "%brand%_%res%".
                            txtFileFormat.StringValue = txtFileFormat.StringValue + "_" + thisButton.Title;
                        }
                    } else if (thisButton.State == NSCellStateValue.Off) {
                        // remove button value from textfield
                        txtFileFormat.StringValue = txtFileFormat.StringValue.Replace("_" + thisButton.Title, string.Empty);
                        // The underscored form is removed first, then the bare token.
                        // "%brand%_%title%" with %title% off becomes "%brand%", while with %brand%
                        // off it becomes "_%title%", keeping the leading underscore.
                        txtFileFormat.StringValue = txtFileFormat.StringValue.Replace(thisButton.Title, string.Empty);
                    }

                    // if there is no value in textfield, reset to default value
                    if (string.IsNullOrEmpty(txtFileFormat.StringValue)) {
                        // An emptied pattern resets to "%brand%_%title%".
                        txtFileFormat.StringValue = "%brand%_%title%";
                    }
                            
                    lblFileFormatExample.StringValue = GetFileNameExample();
                    // The pattern is saved here directly after being set from code.
                    settings.OutputFileFormat = txtFileFormat.StringValue;
                    settings.Save();
                };
            }
        }

        // return checkboxes used when changing format for file string
        private List<NSButton> GetFormatCheckboxes() {
            List<NSButton> output = new List<NSButton>();
            
            // Scans only the direct children of the box's first subview, its content view. Buttons
            // whose title has a "%" are taken as chips, which leaves out the close button.
            foreach (var item in boxFormat.Subviews[0].Subviews) {
                if (item is NSButton && (item as NSButton).Title.Contains("%")) {
                    output.Add(item as NSButton);
                }
            }

            return output;
        }

        // get file name example based on textbox
        private string GetFileNameExample() {
            // Tokens are replaced with fixed sample values, and the date and time come from the
            // current clock. With "%brand%_%title%", the example is "TelmeLin_The Beatles.mp4".
            // Unknown tokens are left unchanged.
            string output = txtFileFormat.StringValue.Replace("%brand%", "TelmeLin");
            output = output.Replace("%title%", "The Beatles");
            // Date and time come from the local clock at the moment the preview is built, so the
            // example changes between refreshes.
            output = output.Replace("%download-date%", DateTime.Now.ToString("yyyy-MM-dd"));
            output = output.Replace("%cat%", "unknown");
            output = output.Replace("%res%", "1920x1080");
            output = output.Replace("%source%", "YouTube");
            output = output.Replace("%download-time%", DateTime.Now.ToString("HH:mm:ss"));
            output = output.Replace("%size%", "40MB");
            output = output.Replace("%length%", "04h05m00s");
            // %format% is replaced inside the name, and ".mp4" is always appended, so
            // "%res%_%format%" previews as "1920x1080_mp4.mp4".
            output = output.Replace("%format%", "mp4");
            output = output.Replace("%upload-date%", DateTime.Now.ToString("yyyy-MM-dd"));
            output = output.Replace("%upload-time%", DateTime.Now.ToString("HH:mm:ss"));

            // remove extra space at start because user can write %title% %brand% ... :)
            return output.TrimStart() + ".mp4";
        }

        private void Localize() {
            lblHeader.StringValue = LocExtension.GetString("DownloadSettings");
            // The header uses the 13-point title-bar font instead of its designer font.
            lblHeader.Font = NSFont.TitleBarFontOfSize(13);

            // Labels and combobox
            lblFolderVideo.StringValue = lblFolderVideo.ToolTip = LocExtension.GetString("UseDefaultDirectory");
            // Each label gets the same localized text as its tooltip through a chained assignment.
            lblFolderAudio.StringValue = lblFolderAudio.ToolTip = LocExtension.GetString("UseDefaultMusicDirectory");
            lblFolderFlash.StringValue = lblFolderFlash.ToolTip = LocExtension.GetString("UseAutoDirectory");
            lblFileFormat.StringValue = lblFileFormat.ToolTip = LocExtension.GetString("DefaultFileNameFormat");
            btnClearCache.Title = LocExtension.GetString("ClearCache");
            lblCacheSize.StringValue = lblCacheSize.ToolTip = LocExtension.GetString("MaxCacheFolderSize");
            lblSimultaneousDownloads.StringValue = lblSimultaneousDownloads.ToolTip = LocExtension.GetString("ConcurrentDownloadsAmount");
            lblSimultaneousConversions.StringValue = lblSimultaneousConversions.ToolTip = LocExtension.GetString("ConcurrentConversionsAmount");
            lblDownloadSpeed.StringValue = lblDownloadSpeed.ToolTip = LocExtension.GetString("MaxDownloadSpeedLimit");

            // checkboxes labels
            chkUnlimitedDownloads.Title = chkUnlimitedDownloads.ToolTip = LocExtension.GetString("Unlimited");
            // chkUnlimitedDownloads gets the same "Unlimited" text but is only labelled here, with
            // no handler attached.
            chkUnlimitedDownloadSpeed.Title = chkUnlimitedDownloadSpeed.ToolTip = LocExtension.GetString("Unlimited");
            chkDownloadImmediately.Title = chkDownloadImmediately.ToolTip = LocExtension.GetString("BeginLoadOnClipboard");
            chkShowSaveDialog.Title = chkShowSaveDialog.ToolTip = LocExtension.GetString("ShowSaveConfirmation");
            chkDownloadPrivateVideos.Title = chkDownloadPrivateVideos.ToolTip = LocExtension.GetString("BrowserAuthRemember");
        }

        /// <summary>
        /// Return currently selected folder on cmbWhere combobox
        /// </summary>
        /// <returns></returns>
        private string GetCurrentlySelectedFolder(NSPopUpButton cmbWhere) {
            // Returns empty for a null pop-up, for no selection, and for headers and separators
            // that carry no represented object. Callers compare the result with the marker.
            if (cmbWhere == null || cmbWhere.SelectedItem == null || cmbWhere.SelectedItem.RepresentedObject == null) {
                return string.Empty;
            }

            return cmbWhere.SelectedItem.RepresentedObject.ToString();
        }

        /// <summary>
        /// Select given folder on cmbWhere combobox (add it if missing)
        /// </summary>
        private void SelectFolderInWhere(NSPopUpButton cmbWhere, string path) {
            // If path is not set
            if (!path.Contains("/")) {
                // A path without "/" returns at once, which covers an empty path and the marker,
                // so nothing is selected and the previous-folder fields stay as they are.
                return;
            }

            bool folderExists = false;
            var currItems = cmbWhere.Items();

            // check if folder we selected allready exists in combobox
            foreach (var item in currItems) {
                if (item.RepresentedObject != null && item.RepresentedObject.ToString() == path) {
                    folderExists = true;
                    cmbWhere.SelectItem(item);
                    break;
                }
            }

            // add custom path to combobox if it does not exist
            if (!folderExists) {
                // Same insertion as in OpenFolderDialog: index 0, above the Favorites header, then
                // selected.
                NSMenuItem newItem = new NSMenuItem();
                SetMenuNormalStyle(newItem, new DirectoryInfo(path).Name);
                newItem.Image = NSWorkspace.SharedWorkspace.IconForFile(path);
                newItem.Image.Size = new CGSize(16f, 16f);
                newItem.RepresentedObject = (NSString)path;
                cmbWhere.Menu.InsertItem(newItem, 0);
                cmbWhere.SelectItem(0);
            }

            // Remember last used folder of combobox
            // ---
            if (cmbWhere == cmbVideoFiles) {
                // Records the now-selected path as the pop-up's previous folder, so a later
                // "Other" choice restores it.
                previousFolderVideo = GetCurrentlySelectedFolder(cmbWhere);
            } else if (cmbWhere == cmbAudioFiles) {
                previousFolderAudio = GetCurrentlySelectedFolder(cmbWhere);
            } else if (cmbWhere == cmbFlashFiles) {
                previousFolderFlash = GetCurrentlySelectedFolder(cmbWhere);
            }
        }

        /// <summary>
        /// Fills 'Where' field on folder picker
        /// </summary>
        /// <param name="cmbWhere">Combobox to popoulate</param>
        /// <param name="selectedPath">Selected path to handle place in list</param>
        private void FillWhere(NSPopUpButton cmbWhere, string selectedPath) {
            // Dark mode is read once per fill, so the sidebar images match the appearance only at
            // the time the pop-up is built.
            bool darkMode = Helper.IsViewInDarkMode(View);
            // An empty path falls back to DefaultDirectory, also for the audio and flash pop-ups.
            selectedPath = string.IsNullOrEmpty(selectedPath) ? ApplicationSettings.Instance.DefaultDirectory : selectedPath;
            
            // With automatic enabling turned off, the disabled header items stay disabled instead
            // of being re-enabled by AppKit.
            cmbWhere.AutoEnablesItems = false;

            // remove all items
            cmbWhere.Menu.RemoveAllItems();

            // Favorites header
            NSMenuItem newItem = new NSMenuItem();
            SetMenuHeaderStyle(newItem, LocExtension.GetString("OutputType_Favorites"));
            cmbWhere.Menu.AddItem(newItem);

            // Last used favorite directory (if it is manually set) - "current/last used directory"
            newItem = new NSMenuItem();

            // Starts with the parent folder's name, which is kept when the path is a file.
            string newItemName = Path.GetFileName(Path.GetDirectoryName(selectedPath));
            string newItemPath = selectedPath;

            // A selectedPath that does not exist is treated as a folder. For a folder, "/Users/x/Movies" gives the name
            // "Movies" and the same path. For a file, "/Users/x/Movies/a.mp4" gives the name
            // "Movies" and the path "/Users/x/Movies".
            FileAttributes attr = (File.Exists(selectedPath) || Directory.Exists(selectedPath)) ? File.GetAttributes(selectedPath) : FileAttributes.Directory;
            // A directory keeps its full path and takes its own last segment as the name; a file
            // is replaced by its parent folder.
            if (attr.HasFlag(FileAttributes.Directory)) {
                newItemName = Path.GetFileName(selectedPath);
            } else {
                newItemPath = Path.GetDirectoryName(selectedPath);
            }

            SetMenuNormalStyle(newItem, newItemName);
            newItem.Image = NSWorkspace.SharedWorkspace.IconForFile(newItemPath);
            newItem.Image.Size = new CGSize(16f, 16f);
            newItem.RepresentedObject = (NSString)newItemPath;
            cmbWhere.Menu.AddItem(newItem);

            // Get favorite Mac OS folders
            foreach (var osLoc in Helper.ListSystemLocations(OSLocationTypes.Favorites, View)) {
                // The fixed "Recents" location is skipped and never offered as a folder.
                if (osLoc.LocationName == "Recents" && osLoc.LocationIsFixed) {
                    continue;
                }

                // If item with this value is not already added, create it and set it to list
                if (!Helper.FolderExistsInList(cmbWhere, osLoc.LocationPath)) {
                    // System locations are added only when Helper.FolderExistsInList reports them
                    // absent from the items added so far, including the last-used item.
                    newItem = new NSMenuItem();
                    SetMenuNormalStyle(newItem, osLoc.LocationName);
                    newItem.Image = osLoc.LocationImage;
                    newItem.Image.Size = new CGSize(16f, 16f);
                    newItem.RepresentedObject = (NSString)osLoc.LocationPath;
                    cmbWhere.Menu.AddItem(newItem);
                }
            }

            // Get user's favorites
            foreach (var fav in ApplicationSettings.Instance.FavoriteDiskLocations) {
                // User favorites get the same duplicate check and are named by their last path
                // segment.
                if (!Helper.FolderExistsInList(cmbWhere, fav)) {
                    newItem = new NSMenuItem();
                    SetMenuNormalStyle(newItem, Path.GetFileName(fav));
                    newItem.Image = NSWorkspace.SharedWorkspace.IconForFile(fav);
                    newItem.Image.Size = new CGSize(16f, 16f);
                    newItem.RepresentedObject = (NSString)fav;
                    cmbWhere.Menu.AddItem(newItem);
                }
            }

            // separator line
            cmbWhere.Menu.AddItem(NSMenuItem.SeparatorItem);

            // Finder Locations header
            newItem = new NSMenuItem();
            SetMenuHeaderStyle(newItem, LocExtension.GetString("FinderLocations"));
            cmbWhere.Menu.AddItem(newItem);

            // Macintosh HD
            newItem = new NSMenuItem();
            // The root volume "/" is added with no duplicate check.
            SetMenuNormalStyle(newItem, "Macintosh HD");
            newItem.Image = darkMode ? NSImage.ImageNamed("sidebar_disk_white") : NSImage.ImageNamed("sidebar_disk");
            newItem.Image.Size = new CGSize(16f, 16f);
            newItem.RepresentedObject = (NSString)"/";
            cmbWhere.Menu.AddItem(newItem);

            // Home
            string homeFolder = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            
            if (!Helper.FolderExistsInList(cmbWhere, homeFolder)) {
                newItem = new NSMenuItem();
                SetMenuNormalStyle(newItem, Path.GetFileName(homeFolder));
                newItem.Image = darkMode ? NSImage.ImageNamed("sidebar_home_white") : NSImage.ImageNamed("sidebar_home");
                newItem.Image.Size = new CGSize(16f, 16f);
                newItem.RepresentedObject = (NSString)homeFolder;
                cmbWhere.Menu.AddItem(newItem);
            }

            // Desktop
            string desktopFolder = NSProcessInfo.ProcessInfo.Environment["HOME"] + "/Desktop";

            // Desktop is built from the HOME environment variable, while Home and Downloads use
            // the UserProfile folder.
            if (!Helper.FolderExistsInList(cmbWhere, desktopFolder)) {
                
                newItem = new NSMenuItem();
                SetMenuNormalStyle(newItem, Path.GetFileName(desktopFolder));
                newItem.Image = darkMode ? NSImage.ImageNamed("sidebar_desktop_white") : NSImage.ImageNamed("sidebar_desktop");
                newItem.Image.Size = new CGSize(16f, 16f);
                newItem.RepresentedObject = (NSString)desktopFolder;
                cmbWhere.Menu.AddItem(newItem);
            }

            // Downloads
            string downloadsFolder = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) + "/Downloads";

            // Downloads is added only when Helper.FolderExistsInList does not report it already
            // present.
            if (!Helper.FolderExistsInList(cmbWhere, downloadsFolder)) {
                newItem = new NSMenuItem();
                SetMenuNormalStyle(newItem, Path.GetFileName(downloadsFolder));
                newItem.Image = darkMode ? NSImage.ImageNamed("sidebar_downloads_white") : NSImage.ImageNamed("sidebar_downloads");
                newItem.Image.Size = new CGSize(16f, 16f);
                newItem.RepresentedObject = (NSString)downloadsFolder;
                cmbWhere.Menu.AddItem(newItem);
            }

            // Other
            cmbWhere.Menu.AddItem(NSMenuItem.SeparatorItem);

            newItem = new NSMenuItem();
            SetMenuNormalStyle(newItem, LocExtension.GetString("OtherFolder"));
            // The "Other" item has no image, and the marker string is its only represented object.
            newItem.RepresentedObject = (NSString)otherGuid;
            cmbWhere.Menu.AddItem(newItem);
            
            // Index 0 is the Favorites header, so index 1 is the last-used folder. Folders
            // inserted later at index 0 shift this item down.
            cmbWhere.SelectItem(1);
        }

        /// <summary>
        /// Set Menu Item Header Styling
        /// </summary>
        /// <param name="item">Item to apply style to</param>
        /// <param name="title">Title</param>
        private void SetMenuHeaderStyle(NSMenuItem item, string title) {
            var paragraphStyle = new NSMutableParagraphStyle();
            paragraphStyle.Alignment = NSTextAlignment.Left;
            
            // Header text is white or black at half opacity, depending on dark mode, in a 12-point
            // form of lblCacheSize's font.
            var attrs = new NSStringAttributes {
                ForegroundColor = Helper.IsViewInDarkMode(View) ? NSColor.FromRgba(255,255,255,0.5f) : NSColor.FromRgba(0, 0, 0, 0.5f),
                ParagraphStyle = paragraphStyle,
                Font = NSFontManager.SharedFontManager.ConvertFont(lblCacheSize.Font, 12)
            };

            item.AttributedTitle = new NSAttributedString(title, attrs);
            // Disabled so the header cannot be selected; this relies on FillWhere setting
            // AutoEnablesItems to false.
            item.Enabled = false;
        }

        /// <summary>
        /// Set normal Menu Item Styling
        /// </summary>
        /// <param name="item">Item to apply style to</param>
        /// <param name="title">Title</param>
        private void SetMenuNormalStyle(NSMenuItem item, string title) {
            var paragraphStyle = new NSMutableParagraphStyle();
            paragraphStyle.Alignment = NSTextAlignment.Left;
            
            var attrs = new NSStringAttributes {
                ParagraphStyle = paragraphStyle,
                Font = lblCacheSize.Font
            };

            item.AttributedTitle = new NSAttributedString(title, attrs);
            // Indentation level 3 sets folder items off from the unindented headers.
            item.IndentationLevel = 3;
        }
        #endregion
    }
}
