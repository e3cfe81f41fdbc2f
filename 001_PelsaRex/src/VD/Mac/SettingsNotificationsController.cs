/*
 * Shows and edits notification and sound preferences in the shared ApplicationSettings. When the
 * view loads, three steps run in a fixed order. First the sound popups are filled from the .aiff
 * files in the system sounds folder. Next the saved values are applied to the controls. Then
 * handlers are attached so that each change is written to settings and saved at once. Picking a
 * sound or pressing its play button previews that sound by its menu title. Going back points the
 * main page's forward button at this page and restores the main page as the window content.
 */
using System;
using System.IO;
using System.Linq;
using AppKit;
using Foundation;
using VD.Core.Localization;
using VD.Core.Settings;

namespace VD.Mac
{
    [Register("SettingsNotificationsController")]
    public class SettingsNotificationsController : NSViewController
    {
        /// <summary>
        /// Set in ViewDidAppear; CloseWindowCommand and GoBackCommand need it, so they only work
        /// after the view has appeared.
        /// </summary>
        VDSettingsWindow myWindow;

        /// <summary>
        /// Holds the shared settings instance. Each handler in SetSaveActions writes one property
        /// to it and saves immediately, with no batching and no cancel step.
        /// </summary>
        ApplicationSettings settings = ApplicationSettings.Instance;

        public SettingsNotificationsController(IntPtr handle) : base(handle)
        {
        }

        public override void ViewDidAppear()
        {
            base.ViewDidAppear();
            // The window controller is only reachable once the view is in a window, so it is
            // resolved here rather than when the view loads.
            myWindow = View.Window.WindowController as VDSettingsWindow;
        }
        
        public override void ViewDidLoad()
        {
            base.ViewDidLoad();
            // LoadSounds must run before LoadSettings, which selects saved sounds by title; on
            // empty menus no match would be found and the stored choice would not show.
            Localize();
            // If no sound files are found, LoadSounds disables the controls and returns early, but
            // the calls after it still run.
            LoadSounds();
            LoadSettings();
            SetSaveActions();
            
            // A sound is looked up by the selected menu title, which is the file name without its
            // extension. Choosing a sound in a popup also plays it, in addition to the save
            // handler added by SetSaveActions.
            btnPlayDownload.Activated += (sender, e) => NSSound.FromName(cmbDownloadCompleted.SelectedItem.Title).Play();
            cmbDownloadCompleted.Activated += (sender, e) => NSSound.FromName(cmbDownloadCompleted.SelectedItem.Title).Play();

            btnPlayConversion.Activated += (sender, e) => NSSound.FromName(cmbConversionCompleted.SelectedItem.Title).Play();
            cmbConversionCompleted.Activated += (sender, e) => NSSound.FromName(cmbConversionCompleted.SelectedItem.Title).Play();

            btnPlayError.Activated += (sender, e) => NSSound.FromName(cmdError.SelectedItem.Title).Play();
            cmdError.Activated += (sender, e) => NSSound.FromName(cmdError.SelectedItem.Title).Play();
        }
        

        /// <summary>
        /// Attaches one handler per control; each handler copies the control's current value into
        /// its settings property and calls Save.
        /// </summary>
        private void SetSaveActions()
        {
            cmbDownloadCompleted.Activated += (sender, e) =>
            {
                // The stored value is the menu title, the same string that LoadSettings later
                // matches to restore the selection.
                settings.DownloadCompleteSound = cmbDownloadCompleted.SelectedItem.Title;
                settings.Save();
            };
            cmbConversionCompleted.Activated += (sender, e) =>
            {
                settings.ConversionCompleteSound = cmbConversionCompleted.SelectedItem.Title;
                settings.Save();
            };

            cmdError.Activated += (sender, e) =>
            {
                settings.ErrorSound = cmdError.SelectedItem.Title;
                settings.Save();
            };
            chkDownloadCompleted.Activated += (sender, e) =>
            {
                // A checkbox counts as enabled only in the On state; any other state is stored as
                // false.
                settings.ShowNotificationDownloadCompletion = chkDownloadCompleted.State == NSCellStateValue.On;
                settings.Save();               

            };
            chkConversionCompleted.Activated += (sender, e) =>
            {
                settings.ShowNotificationConversionCompletion = chkConversionCompleted.State == NSCellStateValue.On;
                settings.Save();                

            };
            chkError.Activated += (sender, e) =>
            {
                settings.ShowNotificationError = chkError.State == NSCellStateValue.On;
                settings.Save();                

            };
            chkRSS.Activated += (sender, e) =>
            {
                settings.ShowNotificationNewVideosInFeed = chkRSS.State == NSCellStateValue.On;
                settings.Save();                

            };
            chkUrlCopied.Activated += (sender, e) =>
            {
                settings.ShowNotificationClipboardUrl = chkUrlCopied.State == NSCellStateValue.On;
                settings.Save();                

            };
        }

        /// <summary>
        /// Pushes the stored settings into the controls. The checkboxes are first set from the
        /// sound flags, which also decide whether each popup is enabled; their final state comes
        /// from the ShowNotification flags assigned at the end.
        /// </summary>
        private void LoadSettings()
        {
            chkDownloadCompleted.State = settings.IsDownloadCompletedSoundOn ? NSCellStateValue.On : NSCellStateValue.Off;
            chkConversionCompleted.State = settings.IsConversionCompletedSoundOn ? NSCellStateValue.On : NSCellStateValue.Off;
            chkError.State = settings.IsErrorOccurredSoundOn ? NSCellStateValue.On : NSCellStateValue.Off;
            cmbDownloadCompleted.Enabled = settings.IsDownloadCompletedSoundOn;
            cmbConversionCompleted.Enabled = settings.IsConversionCompletedSoundOn;
            cmdError.Enabled = settings.IsErrorOccurredSoundOn;

            // Empty or null stored names leave the popup on whatever item it already shows, which
            // after LoadSounds is the first sound.
            if (!String.IsNullOrEmpty(settings.DownloadCompleteSound))
            {
                // The first item whose title matches exactly is chosen; a stored name missing from
                // the current sound list is silently ignored.
                var item = cmbDownloadCompleted.Items().FirstOrDefault(i => i.Title == settings.DownloadCompleteSound);
                if (item != null)
                {
                    cmbDownloadCompleted.SelectItem(item);
                }
            }
            if (!String.IsNullOrEmpty(settings.ConversionCompleteSound))
            {
                var item = cmbConversionCompleted.Items().FirstOrDefault(i => i.Title == settings.ConversionCompleteSound);
                if (item != null)
                {
                    cmbConversionCompleted.SelectItem(item);
                }
            }
            if (!String.IsNullOrEmpty(settings.ErrorSound))
            {
                var item = cmdError.Items().FirstOrDefault(i => i.Title == settings.ErrorSound);
                if (item != null)
                {
                    cmdError.SelectItem(item);
                }
            }
            // These assignments replace the checkbox states set from the sound flags above.
            chkDownloadCompleted.State = settings.ShowNotificationDownloadCompletion ? NSCellStateValue.On : NSCellStateValue.Off;
            chkConversionCompleted.State = settings.ShowNotificationConversionCompletion ? NSCellStateValue.On : NSCellStateValue.Off;
            chkUrlCopied.State = settings.ShowNotificationClipboardUrl ? NSCellStateValue.On : NSCellStateValue.Off;
            chkRSS.State = settings.ShowNotificationNewVideosInFeed ? NSCellStateValue.On : NSCellStateValue.Off;
            chkError.State = settings.ShowNotificationError ? NSCellStateValue.On : NSCellStateValue.Off;
        }

        /// <summary>
        /// Rebuilds a popup's menu from a two-column table; column 0 becomes each item's
        /// represented object and column 1 its visible title.
        /// </summary>
        private void LoadArrayInNSPopupButton(NSPopUpButton btn, string[,] data)
        {
            // Clearing the menu first keeps any designer-placed items from sitting beside the
            // loaded ones.
            btn.Menu.RemoveAllItems();
            // Length counts every cell, so for an n-by-2 table it is 2n; for example, 3 files give
            // a Length of 6 and 3 rows.
            var count = data.Length / 2;
            for (var i = 0; i < count; i++)
            {
                var item = new NSMenuItem();
                item.Title = data[i, 1];
                item.RepresentedObject = (NSString)data[i, 0];
                btn.Menu.AddItem(item);
            }
        }

        /// <summary>
        /// Fills all three sound popups from one shared list of system sound names.
        /// </summary>
        private void LoadSounds()
        {
            // Directory.GetFiles returns full paths and throws if the folder does not exist.
            var files = Directory.GetFiles("/System/Library/Sounds");
            // The extension test ignores case, so both ".aiff" and ".AIFF" files are kept and any
            // other file type is dropped.
            files = files.Where(f => f.EndsWith(".aiff", StringComparison.InvariantCultureIgnoreCase)).ToArray();
            // With no sounds, every checkbox is switched off and disabled and the popups are
            // disabled, so nothing on the page can be changed.
            if (files == null || files.Length == 0)
            {
                chkDownloadCompleted.Enabled = false;
                chkDownloadCompleted.State = NSCellStateValue.Off;

                chkConversionCompleted.Enabled = false;
                chkConversionCompleted.State = NSCellStateValue.Off;

                chkError.Enabled = false;
                chkError.State = NSCellStateValue.Off;

                chkRSS.Enabled = false;
                chkRSS.State = NSCellStateValue.Off;

                chkUrlCopied.Enabled = false;
                chkUrlCopied.State = NSCellStateValue.Off;

                cmbDownloadCompleted.Enabled = false;
                cmbConversionCompleted.Enabled = false;
                cmdError.Enabled = false;
                return;
            }
            // Both columns hold the same name because the title is also the key used for playback
            // and for saving.
            var data = new String[files.Length, 2];
            for (var i = 0; i < files.Length; i++)
            {
                // For example, ".../Sounds/Example.aiff" becomes "Example".
                var name = Path.GetFileNameWithoutExtension(files[i]);
                data[i, 0] = name;
                data[i, 1] = name;
            }

            // The same table is loaded into each popup, so all three offer the same choices in the
            // file order that GetFiles returned.
            LoadArrayInNSPopupButton(cmbDownloadCompleted, data);
            LoadArrayInNSPopupButton(cmbConversionCompleted, data);
            LoadArrayInNSPopupButton(cmdError, data);
        }

        private void Localize()
        {
            lblHeader.StringValue = VD.Core.Localization.LocExtension.GetString("Notifications");
            lblHeader.Font = NSFont.TitleBarFontOfSize(13);
            // The chained assignments give each control the same localized text for its label and
            // its tooltip.
            lblSounds.StringValue = lblSounds.ToolTip = VD.Core.Localization.LocExtension.GetString("Sounds");
            lblNotifications.StringValue = lblNotifications.ToolTip = VD.Core.Localization.LocExtension.GetString("Notifications");
            // One resource string serves as the checkbox title, its tooltip and the label beside
            // the matching sound popup.
            chkDownloadCompleted.Title = chkDownloadCompleted.ToolTip = lblDownloadCompletedSounds.StringValue = VD.Core.Localization.LocExtension.GetString("DownloadCompleted");
            chkConversionCompleted.Title = chkConversionCompleted.ToolTip = lblConversionCompletedSounds.StringValue = VD.Core.Localization.LocExtension.GetString("ConversionCompleted");
            chkError.Title = chkError.ToolTip = lblErrorSounds.StringValue = VD.Core.Localization.LocExtension.GetString("ErrorOccurred");
            chkUrlCopied.Title = chkUrlCopied.ToolTip = VD.Core.Localization.LocExtension.GetString("URLToClipboard");
            chkRSS.Title = chkRSS.ToolTip = VD.Core.Localization.LocExtension.GetString("NewRSSItemsTitle");
        }

        #region Outlets
        [Outlet]
        AppKit.NSBox boxContent { get; set; }

        [Outlet]
        AppKit.NSBox boxTop { get; set; }

        [Outlet]
        AppKit.NSButton btnPlayConversion { get; set; }

        [Outlet]
        AppKit.NSButton btnPlayDownload { get; set; }

        [Outlet]
        AppKit.NSButton btnPlayError { get; set; }

        [Outlet]
        AppKit.NSButton chkConversionCompleted { get; set; }

        [Outlet]
        AppKit.NSButton chkDownloadCompleted { get; set; }

        [Outlet]
        AppKit.NSButton chkError { get; set; }

        [Outlet]
        AppKit.NSButton chkRSS { get; set; }

        [Outlet]
        AppKit.NSButton chkUrlCopied { get; set; }

        [Outlet]
        AppKit.NSPopUpButton cmbConversionCompleted { get; set; }

        [Outlet]
        AppKit.NSPopUpButton cmbDownloadCompleted { get; set; }

        [Outlet]
        AppKit.NSPopUpButton cmdError { get; set; }

        [Outlet]
        AppKit.NSTextField lblConversionCompletedSounds { get; set; }

        [Outlet]
        AppKit.NSTextField lblDownloadCompletedSounds { get; set; }

        [Outlet]
        AppKit.NSTextField lblErrorSounds { get; set; }

        [Outlet]
        AppKit.NSTextField lblHeader { get; set; }

        [Outlet]
        AppKit.NSTextField lblNotifications { get; set; }

        [Outlet]
        AppKit.NSTextField lblSounds { get; set; }
        #endregion

        #region IBActions
        [Action("CloseWindowCommand:")]
        void CloseWindowCommand(Foundation.NSObject sender)
        {
            if (sender == null)
                return;
            myWindow.Window.Close();
        }

        /// <summary>
        /// Returns to the main page and makes this page the target of the main page's forward
        /// button.
        /// </summary>
        [Action("GoBackCommand:")]
        void GoBackCommand(Foundation.NSObject sender)
        {
            if (sender == null)
                return;
            // Setting ForwardController raises the change notification for CanGoForward on the
            // main page.
            myWindow.MainController.ForwardController = myWindow.NotificationsController;
            // Unlike GoController, 234 is subtracted from the top edge. For example, Y=200 and
            // Height=500 give a stored Y of 466.
            myWindow.WindowPosition = new CoreGraphics.CGPoint(myWindow.Window.Frame.X, myWindow.Window.Frame.Y + myWindow.Window.Frame.Height - 234);
            // The main controller becomes the window's content again, which takes this page's view
            // out of the window.
            myWindow.Window.ContentViewController = myWindow.MainController;
        }
        #endregion

        /// <summary>
        /// Disposes each outlet that is still set and clears it, so calling this twice is harmless.
        /// </summary>
        void ReleaseDesignerOutlets()
        {
            if (boxTop != null)
            {
                boxTop.Dispose();
                boxTop = null;
            }

            if (boxContent != null)
            {
                boxContent.Dispose();
                boxContent = null;
            }

            if (btnPlayConversion != null)
            {
                btnPlayConversion.Dispose();
                btnPlayConversion = null;
            }

            if (btnPlayDownload != null)
            {
                btnPlayDownload.Dispose();
                btnPlayDownload = null;
            }

            if (btnPlayError != null)
            {
                btnPlayError.Dispose();
                btnPlayError = null;
            }

            if (chkConversionCompleted != null)
            {
                chkConversionCompleted.Dispose();
                chkConversionCompleted = null;
            }

            if (chkDownloadCompleted != null)
            {
                chkDownloadCompleted.Dispose();
                chkDownloadCompleted = null;
            }

            if (chkError != null)
            {
                chkError.Dispose();
                chkError = null;
            }

            if (chkRSS != null)
            {
                chkRSS.Dispose();
                chkRSS = null;
            }

            if (chkUrlCopied != null)
            {
                chkUrlCopied.Dispose();
                chkUrlCopied = null;
            }

            if (cmbConversionCompleted != null)
            {
                cmbConversionCompleted.Dispose();
                cmbConversionCompleted = null;
            }

            if (cmbDownloadCompleted != null)
            {
                cmbDownloadCompleted.Dispose();
                cmbDownloadCompleted = null;
            }

            if (cmdError != null)
            {
                cmdError.Dispose();
                cmdError = null;
            }

            if (lblConversionCompletedSounds != null)
            {
                lblConversionCompletedSounds.Dispose();
                lblConversionCompletedSounds = null;
            }

            if (lblDownloadCompletedSounds != null)
            {
                lblDownloadCompletedSounds.Dispose();
                lblDownloadCompletedSounds = null;
            }

            if (lblErrorSounds != null)
            {
                lblErrorSounds.Dispose();
                lblErrorSounds = null;
            }

            if (lblHeader != null)
            {
                lblHeader.Dispose();
                lblHeader = null;
            }

            if (lblNotifications != null)
            {
                lblNotifications.Dispose();
                lblNotifications = null;
            }

            if (lblSounds != null)
            {
                lblSounds.Dispose();
                lblSounds = null;
            }
        }
    }
}
