/*
 * Hosts ProfileAdvancedController in a fixed-size window that saves the controller's pending edits
 * and ends the modal session when it closes. The profile identity can be set before or after the
 * window loads, and it is forwarded once the controller exists.
 */
namespace VD.Mac
{
    using AppKit;
    using System;
    using VD.Core.Localization;

    public partial class ProfileAdvancedWindow : NSWindowController
    {
        ProfileAdvancedController controller;
        string profileIdentity;

        public ProfileAdvancedWindow(IntPtr handle) : base(handle)
        {
        }

        public string ProfileIdentity
        {
            get { return profileIdentity; }
            set
            {
                profileIdentity = value;
                // Before WindowDidLoad the controller is still null, so the identity is only
                // stored here and passed on in WindowDidLoad.
                if (controller != null)
                {
                    controller.ProfileIdentity = profileIdentity;
                }
            }
        }

        public override void WindowDidLoad()
        {
            controller = this.ContentViewController as ProfileAdvancedController;
            this.Window.StyleMask &= ~(NSWindowStyle.Miniaturizable | NSWindowStyle.Resizable);
            this.Window.Title = LocExtension.GetString("ProfilesAdvancedSettings").Replace("...", String.Empty);
            this.Window.TitlebarAppearsTransparent = true;

            // Closing saves the width, height and volume edits and then stops the modal loop, so
            // this window is meant to run modally.
            this.Window.WillClose += delegate
            {
                controller.SaveImplicitChanges();
                NSApplication.SharedApplication.StopModal();
            };

            if (!String.IsNullOrEmpty(this.ProfileIdentity))
            {
                controller.ProfileIdentity = this.ProfileIdentity;
            }

            base.WindowDidLoad();
        }
    }
}
