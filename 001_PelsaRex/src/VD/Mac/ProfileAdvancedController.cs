/*
 * Edits the advanced video and audio settings of one conversion profile, which it looks up by
 * identity through ConversionProfileManager. ViewDidLoad fills every popup with value and title
 * pairs, wires the handlers and copies the profile into the controls through LoadSettings. Popups
 * and checkboxes write to the profile and save all profiles as soon as they are activated. The
 * width, height and volume slider are written only when SaveImplicitChanges runs, which the owning
 * window calls on close. ProfileIdentity may be set before or after the view loads, and the
 * viewLoaded flag decides which of the two paths fills the controls.
 */
namespace VD.Mac
{
    using AppKit;
    using CoreGraphics;
    using Foundation;
    using System;
    using System.Drawing;
    using System.Linq;
    using VD.Core.Conversion;
    using VD.Core.Localization;
    using VD.Core.Models;
    using VD.Mac.Common;
    using TelmeLin.Common;
    
    public partial class ProfileAdvancedController : NSViewController
    {
        /// <summary>
        /// Identity of the profile being edited; conversionProfile is null until a matching profile
        /// is found.
        /// </summary>
        string profileIdentity;
        VideoConversionProfile conversionProfile;
        /// <summary>
        /// True once ViewDidLoad has run, so the outlets exist and LoadSettings can safely touch
        /// them.
        /// </summary>
        bool viewLoaded;

        public ProfileAdvancedController(IntPtr handle) : base(handle)
        {
        }

        /// <summary>
        /// Setting the identity always re-looks up the profile, but refreshes the controls only
        /// when the view is already loaded; otherwise ViewDidLoad does it later. An unknown
        /// identity leaves conversionProfile null and the controls unchanged.
        /// </summary>
        public string ProfileIdentity
        {
            get { return profileIdentity; }
            set
            {
                profileIdentity = value;
                conversionProfile = ConversionProfileManager.Instance.FindById(profileIdentity);

                if (viewLoaded && conversionProfile != null)
                {
                    LoadSettings();
                }
            }
        }

        #region Overrides
        public override void ViewDidLoad()
        {
            // Guards against a second run, which would attach every Activated handler twice and
            // save the profile twice per click.
            if (this.viewLoaded)
            {
                return;
            }

            this.viewLoaded = true;

            this.btnDone.Activated += delegate
            {
                this.View.Window.Close();
            };

            this.txtVideoWidth.Formatter = new IntegerFormatter();
            this.txtVideoHeight.Formatter = new IntegerFormatter();

            // LoadCombos must run before LoadSettings, because SelectItemInCombo can only pick
            // items that already exist in the menus.
            this.Localize();
            this.LoadCombos();

            // The handlers are attached before LoadSettings sets the control states. Their bodies
            // dereference conversionProfile without a check, so they need a profile by the time
            // the user clicks them.
            this.SetSaveActions();

            if (conversionProfile != null)
            {
                LoadSettings();
            }

            base.ViewDidLoad();
        } 

        public override void ViewDidAppear()
        {

            this.btnDone.WantsLayer = true;
            // The view's window is reached here, once the view is on screen, and making Done the
            // default button lets Return close the window.
            this.View.Window.DefaultButtonCell = btnDone.Cell;
            base.ViewDidAppear();
        } 
        #endregion

        void SetSaveActions()
        {
            cmbVideoCodec.Activated += delegate
            {
                this.conversionProfile.VideoCodec = cmbVideoCodec.SelectedItem.RepresentedObject.ToString();
                ConversionProfileManager.Instance.SaveProfiles();
            };

            cmbVideoBitrate.Activated += delegate
            {
                // The represented object holds the numeric string, so picking "4.5 Mb/s" stores
                // 4500.
                this.conversionProfile.VideoBitrate = Convert.ToInt32(cmbVideoBitrate.SelectedItem.RepresentedObject.ToString());
                ConversionProfileManager.Instance.SaveProfiles();
            };

            chkVideo2Pass.Activated += delegate
            {
                this.conversionProfile.TwoPassEncoding = (this.chkVideo2Pass.State == NSCellStateValue.On);
                ConversionProfileManager.Instance.SaveProfiles();
            };

            this.chkVideoDeinterlace.Activated += delegate
            {
                this.conversionProfile.Deinterlace = (this.chkVideoDeinterlace.State == NSCellStateValue.On);
                ConversionProfileManager.Instance.SaveProfiles();
            };

            this.chkVideoMotionEstimation.Activated += delegate
            {
                this.conversionProfile.UseMotionEstimation = (this.chkVideoMotionEstimation.State == NSCellStateValue.On);
                ConversionProfileManager.Instance.SaveProfiles();
            };

            chkIgnoreAspectRatio.Activated += delegate
            {
                this.conversionProfile.IgnoreAspectRatio = (this.chkIgnoreAspectRatio.State == NSCellStateValue.On);
                ConversionProfileManager.Instance.SaveProfiles();
            };

            cmbAudioCodec.Activated += delegate
            {
                this.conversionProfile.AudioCodec = cmbAudioCodec.SelectedItem.RepresentedObject.ToString();
                ConversionProfileManager.Instance.SaveProfiles();
            };

            cmbAudioBitrate.Activated += delegate
            {
                this.conversionProfile.AudioBitrate = Convert.ToInt32(cmbAudioBitrate.SelectedItem.RepresentedObject.ToString());
                ConversionProfileManager.Instance.SaveProfiles();
            };

            cmbAudioSamplingRate.Activated += delegate
            {
                this.conversionProfile.AudioSampleRate = Convert.ToInt32(this.cmbAudioSamplingRate.SelectedItem.RepresentedObject.ToString());
                ConversionProfileManager.Instance.SaveProfiles();
            };

            chkAdjustVolume.Activated += delegate
            {
                // Turning the checkbox on only enables the slider, and its value reaches the
                // profile later in SaveImplicitChanges. Turning it off resets both the slider and
                // the profile to 256, the level that LoadSettings shows as unadjusted, and saves
                // at once.
                this.sliderVolume.Enabled = (this.chkAdjustVolume.State == NSCellStateValue.On);
                if (!this.sliderVolume.Enabled)
                {
                    this.sliderVolume.IntValue = 256;
                    this.conversionProfile.VolumeLevel = 256;
                    ConversionProfileManager.Instance.SaveProfiles();
                }
            };

            chkAudioNormalize.Activated += delegate
            {
                this.conversionProfile.NormalizeAudioVolume = (this.chkAudioNormalize.State == NSCellStateValue.On);
                ConversionProfileManager.Instance.SaveProfiles();
            };
        }

        /// <summary>
        /// Called by ProfileAdvancedWindow when its window closes. It saves only when something was
        /// copied into the profile, so it writes nothing if volume adjustment is off and the size
        /// is rejected.
        /// </summary>
        public void SaveImplicitChanges()
        {
            bool hasChanges = false;

            if (this.chkAdjustVolume.State == NSCellStateValue.On)
            {
                this.conversionProfile.VolumeLevel = this.sliderVolume.IntValue;
                hasChanges = true;
            }

            // An empty field becomes 0, which fails the check below and leaves the stored size
            // untouched.
            int width = String.IsNullOrEmpty(this.txtVideoWidth.StringValue) ? 0 : Convert.ToInt32(this.txtVideoWidth.StringValue);
            int height = String.IsNullOrEmpty(this.txtVideoHeight.StringValue) ? 0 : Convert.ToInt32(this.txtVideoHeight.StringValue);

            // Only sizes that are positive and at least as wide as tall are kept: 1280 by 720 is
            // stored, while 720 by 1280 or 0 by 720 leaves the profile's size as it was.
            if (width > 0 && height > 0 && (width >= height))
            {
                this.conversionProfile.Width = width;
                this.conversionProfile.Height = height;

                hasChanges = true;
            }

            if (hasChanges)
            {
                ConversionProfileManager.Instance.SaveProfiles();
            }
        }

        #region Private
        /// <summary>
        /// Each two-column array holds the stored value in column 0 and the shown title in column
        /// 1. The audio bitrate and sampling rate popups get defaults here, which LoadSettings
        /// replaces when the profile holds a positive value.
        /// </summary>
        void LoadCombos()
        {
            string[,] data = new string[,]
            {
                { "libx264", "H.264" }, { "mpeg4", "MPEG-4" }, { "msmpeg4v2", "MPEG-4 Part 2" }, { "libxvid", "Xvid" }, { "wmv2", "Windows Media Video" }, { "mpeg1video", "MPEG-1" }, { "noVideo", LocExtension.GetString("NoVideoCodec") }
            };

            this.LoadArrayInNSPopupButton(cmbVideoCodec, data);

            data = new string[,]
            {
                    { "16:9", "16:9" }, { "4:3", "4:3" }
            };

            this.LoadArrayInNSPopupButton(cmbVideoAspectRatio, data);

            data = new string[,]
            {
                    { "5000", "5 Mb/s" }, { "4500", "4.5 Mb/s" }, { "2500", "2.5 Mb/s" }, { "1200", "1.2 Mb/s" }, { "700", "700 Kb/s" }, { "350", "350 kb/s" }
            };

            this.LoadArrayInNSPopupButton(cmbVideoBitrate, data);

            data = new string[,]
            {
                { "0", LocExtension.GetString("Automatic") }, { "1", LocExtension.GetString("Manual") }, { "2", LocExtension.GetString("Disabled") }
            };

            this.LoadArrayInNSPopupButton(cmbCroppingOptions, data);

            data = new string[,]
            { 
                { "libmp3lame", "MP3" }, { "libvorbis", "Vorbis" }, { "libfaac", "AAC" }, { "libxvid", "Xvid" }, { "mp2", "MP2" }, { "wmav2", "Windows Media Audio" }, { "noAudio", LocExtension.GetString("NoAudioCodec") }
            };

            this.LoadArrayInNSPopupButton(cmbAudioCodec, data);

            data = new string[,]
            {
                { "32000", "32 Kbit/s" }, { "96000", "96 Kbit/s" }, { "128000", "128 Kbit/s" }, { "192000", "192 Kbit/s" }, { "256000", "256 Kbit/s" }
            };

            this.LoadArrayInNSPopupButton(cmbAudioBitrate, data);
            this.SelectItemInCombo(cmbAudioBitrate, "128000");

            data = new string[,]
            {
                { "8000", "8000" }, { "11025", "11025" }, { "12000", "12000" }, { "16000", "16000" }, { "22050", "22050" }, { "32000", "32000" }, { "44100", "44100" }, { "48000", "48000" }
            };

            this.LoadArrayInNSPopupButton(cmbAudioSamplingRate, data);
            this.SelectItemInCombo(cmbAudioSamplingRate, "44100");
        }

        void LoadSettings()
        {
            // Empty or non-positive profile values leave the selection that LoadCombos made. A
            // value missing from the menu also leaves it unchanged, because SelectItemInCombo
            // ignores it.
            if (!String.IsNullOrEmpty(conversionProfile.VideoCodec))
            {
                this.SelectItemInCombo(cmbVideoCodec, conversionProfile.VideoCodec);
            }
            if (conversionProfile.VideoBitrate > 0)
            {
                this.SelectItemInCombo(cmbVideoBitrate, conversionProfile.VideoBitrate.ToString());
            }

            this.chkVideo2Pass.State = conversionProfile.TwoPassEncoding ? NSCellStateValue.On : NSCellStateValue.Off;
            this.chkVideoDeinterlace.State = conversionProfile.Deinterlace ? NSCellStateValue.On : NSCellStateValue.Off;
            this.chkVideoMotionEstimation.State = conversionProfile.UseMotionEstimation ? NSCellStateValue.On : NSCellStateValue.Off;

            // Crop options map to the stored values in LoadCombos: "1" when the crop area has any
            // positive X, Y, width or height, "0" for an all-zero area, and "2" with the cropping
            // controls disabled when there is no crop area.
            if (conversionProfile.CropArea.HasValue)
            {
                chkCropping.State = NSCellStateValue.On;
                Rectangle cropArea = conversionProfile.CropArea.Value;

                if (cropArea.X > 0 || cropArea.Y > 0 || cropArea.Width > 0 || cropArea.Height > 0)
                {
                    this.txtCroppingtop.StringValue = cropArea.Top.ToString();
                    this.txtCroppingLeft.StringValue = cropArea.Left.ToString();
                    this.txtCroppingRight.StringValue = cropArea.Width.ToString();
                    this.txtCroppingBottom.StringValue = cropArea.Height.ToString();
                    SelectItemInCombo(cmbCroppingOptions, "1");
                }
                else
                {
                    SelectItemInCombo(cmbCroppingOptions, "0");
                }
            }
            else
            {
                this.chkCropping.State = NSCellStateValue.Off;
                SelectItemInCombo(cmbCroppingOptions, "2");

                this.cmbCroppingOptions.Enabled = this.txtCroppingtop.Enabled = this.txtCroppingLeft.Enabled = this.txtCroppingRight.Enabled = this.txtCroppingBottom.Enabled = false;
            }

            this.txtVideoWidth.StringValue = conversionProfile.Width.ToString();
            this.txtVideoHeight.StringValue = conversionProfile.Height.ToString();
            this.chkIgnoreAspectRatio.State = conversionProfile.IgnoreAspectRatio ? NSCellStateValue.On : NSCellStateValue.Off;

            if (!String.IsNullOrEmpty(conversionProfile.AudioCodec))
            {
                this.SelectItemInCombo(cmbAudioCodec, conversionProfile.AudioCodec);
            }
            if (conversionProfile.AudioBitrate > 0)
            {
                this.SelectItemInCombo(cmbAudioBitrate, conversionProfile.AudioBitrate.ToString());
            }
            if (conversionProfile.AudioSampleRate > 0)
            {
                this.SelectItemInCombo(cmbAudioSamplingRate, conversionProfile.AudioSampleRate.ToString());
            }

            this.sliderVolume.MinValue = 0;
            this.sliderVolume.MaxValue = 1024;
            // A level of exactly 256 shows as unadjusted. Any other level turns the checkbox on,
            // and a level outside 0 to 1024 shows the slider at 256: 512 gives checked at 512,
            // while 2000 gives checked at 256.
            this.chkAdjustVolume.State = (conversionProfile.VolumeLevel == 256) ? NSCellStateValue.Off : NSCellStateValue.On;
            this.sliderVolume.Enabled = this.chkAdjustVolume.State == NSCellStateValue.On;
            this.sliderVolume.IntValue = (conversionProfile.VolumeLevel >= 0 && conversionProfile.VolumeLevel <= 1024) ? conversionProfile.VolumeLevel : 256;

            this.chkAudioNormalize.State = conversionProfile.NormalizeAudioVolume ? NSCellStateValue.On : NSCellStateValue.Off;
        }

        /// <summary>
        /// Matches on the represented value string, not the title. For example, VideoBitrate 2500
        /// becomes "2500", which selects "2.5 Mb/s".
        /// </summary>
        void SelectItemInCombo(NSPopUpButton btn, string value)
        {
            var item = btn.Items().FirstOrDefault(i => i.RepresentedObject.ToString() == value);
            if (item != null)
            {
                btn.SelectItem(item);
            }
        }

        /// <summary>
        /// Replaces the whole menu rather than appending, so running it again does not duplicate
        /// items.
        /// </summary>
        void LoadArrayInNSPopupButton(NSPopUpButton btn, string[,] data)
        {
            btn.Menu.RemoveAllItems();

            // Length counts every cell of the two-column array, so seven rows give 14 cells and 7
            // items.
            int itemsCount = data.Length / 2;

            for (int i = 0; i < itemsCount; i++)
            {
                NSMenuItem item = new NSMenuItem() { Title = data[i, 1], RepresentedObject = (NSString)data[i, 0] };
                btn.Menu.AddItem(item);
            }
        }

        void Localize()
        {
            tabVideo.Label = LocExtension.GetString("AdvancedVideo");
            tabAudio.Label = LocExtension.GetString("AdvancedAudio");

            btnDone.Title = LocExtension.GetString("Done");

            lblVideoAspectRatio.StringValue = LocExtension.GetString("VideoAspectRatio");
            lblVideoCodec.StringValue = LocExtension.GetString("VideoCodec");
            lblVideoBitrate.StringValue = LocExtension.GetString("VideoBitrate");

            chkVideo2Pass.Title = LocExtension.GetString("Video2PassEncoding");
            chkVideoDeinterlace.Title = LocExtension.GetString("VideoDeinterlace");
            chkVideoMotionEstimation.Title = LocExtension.GetString("MotionEstimation");

            this.chkCropping.Title = LocExtension.GetString("Cropping");

            this.lblVideoSize.StringValue = LocExtension.GetString("ChangeVideoSize");
            this.chkIgnoreAspectRatio.Title = LocExtension.GetString("IgnoreAspectRatio");

            this.lblAudioCodec.StringValue = LocExtension.GetString("AudioCodec");
            this.lblAudioBitrate.StringValue = LocExtension.GetString("AudioBitrate");
            this.lblAudioSamplingRate.StringValue = LocExtension.GetString("AudioSamplingRate");

            this.chkAdjustVolume.Title = LocExtension.GetString("ValumeLevel");
            this.chkAudioNormalize.Title = LocExtension.GetString("NormalizeAudio");
        }
        #endregion
    }
}
