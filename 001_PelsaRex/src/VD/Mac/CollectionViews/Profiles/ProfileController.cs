/*
 * Controls one tile of the profile-group collection view. It holds the ProfileModel set by
 * ProfileDataSource.GetItem and repaints the title, background and expand arrow whenever Selected
 * is set. Unlike the other tiles, the Selected setter itself reports a selection to
 * ProfileViewDelegate.SetManualSelection along with the collection view. So every path that sets
 * Selected to true reports it, including ViewWillLayout and MouseDown. A plain click clears every
 * live tile, reports the model, then selects this tile.
 */
namespace VD.Mac.CollectionViews.Profiles
{
    using AppKit;
    using Foundation;
    using System;
    using TelmeLin.Common;

    [Register("ProfileController")]
    public class ProfileController : NSCollectionViewItem
    {
        #region Private Fields

        private ProfileModel profileItem;
        #endregion Private Fields

        #region Public Properties

        [Export("ProfileItem")]
        public ProfileModel ProfileItem
        {
            get
            {
                return this.profileItem;
            }
            set
            {
                this.WillChangeValue("ProfileItem");
                this.profileItem = value;
                this.DidChangeValue("ProfileItem");
            }
        }
        #endregion Public Properties

        #region Outlets

        [Outlet]
        private NSButton btnExpand { get; set; }

        [Outlet]
        private NSImageView imgExpand { get; set; }

        [Outlet]
        private NSTextField lblTitle { get; set; }

        #endregion Outlets

        #region Public Methods

        public override void ViewWillLayout()
        {
            // Assigning Selected its own value runs the setter, so the colours and arrow image
            // follow an appearance change; for a selected tile this also calls SetManualSelection
            // again.
            this.Selected = this.Selected;

            base.ViewWillLayout();
        }

        public override bool Selected
        {
            get
            {
                return base.Selected;
            }
            set
            {
                base.Selected = value;

                // The appearance is read once, for the unselected branch.
                bool inDarkMode = Helper.IsViewInDarkMode(this.View);

                if (value)
                {
                    // The same blue that CustomProfileController and SchedulerController use for
                    // selection.
                    this.View.Layer.BackgroundColor = NSColor.FromRgb(36, 142, 251).CGColor;

                    this.lblTitle.TextColor = NSColor.White;

                    // Selected tiles always use the white arrow, whatever the appearance.
                    this.imgExpand.Image = NSImage.ImageNamed("play_white");
                    // In both branches the arrow is hidden when the profile is selectable and
                    // shown otherwise.
                    this.imgExpand.Hidden = this.ProfileItem.IsSelectable;

                    // Precondition: the view sits directly in a collection view whose delegate is
                    // a ProfileViewDelegate; this setter does not check the superview the way
                    // MouseDown does.
                    NSCollectionView collection = (this.View.Superview as NSCollectionView);

                    ProfileViewDelegate @delegate = collection.Delegate as ProfileViewDelegate;

                    // On a plain click the model is reported twice: once in MouseDown and again
                    // when MouseDown sets Selected to true.
                    @delegate.SetManualSelection(this.profileItem, collection);
                }
                else
                {
                    this.View.Layer.BackgroundColor = NSColor.Clear.CGColor;

                    this.imgExpand.Image = inDarkMode ?
                        NSImage.ImageNamed("play_white") :
                        NSImage.ImageNamed("play_grey");
                    this.imgExpand.Hidden = this.ProfileItem.IsSelectable;

                    this.lblTitle.TextColor = inDarkMode ?
                        NSColor.White :
                        NSColor.Black;
                }
            }
        }

        public override void MouseDown(NSEvent theEvent)
        {
            // Command-clicks bypass the single-selection logic and go straight to base.MouseDown.
            if (!theEvent.ModifierFlags.HasFlag(NSEventModifierMask.CommandKeyMask))
            {
                // The casts below rely on the view sitting directly in an NSCollectionView.
                if (this.View.Superview is NSCollectionView)
                {
                    NSCollectionView View = this.View.Superview as NSCollectionView;

                    // Items that are missing or of another type are skipped.
                    for (int i = 0; i < View.GetNumberOfItems(0); i++)
                    {
                        ProfileController item = View.ItemAtIndex(i) as ProfileController;

                        if (item != null)
                        {
                            item.Selected = false;
                        }
                    }

                    ProfileViewDelegate @delegate = View.Delegate as ProfileViewDelegate;

                    @delegate.SetManualSelection(this.profileItem, View);

                    // The tile is selected last, so it ends up selected even though the loop
                    // cleared it; the setter then repaints it and reports it.
                    this.Selected = true;
                }
            }

            // Every click reaches the base handler, whether or not Command was held.
            base.MouseDown(theEvent);
        }
        #endregion Public Methods

        #region Public Constructors

        public ProfileController(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public ProfileController(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        /// <summary>
        /// Loads the nib named Profile from the main bundle.
        /// </summary>
        public ProfileController() : base("Profile", NSBundle.MainBundle)
        {
            Initialize();
        }

        public ProfileController(string nibName, NSBundle nibBundle) : base(nibName, nibBundle)
        {
            Initialize();
        }

        #endregion Public Constructors

        #region Private Methods

        private void Initialize()
        {
        }

        /// <summary>
        /// Disposes and clears each outlet that is still set, so a repeated call does nothing.
        /// </summary>
        private void ReleaseDesignerOutlets()
        {
            if (this.btnExpand != null)
            {
                this.btnExpand.Dispose();
                this.btnExpand = null;
            }

            if (this.lblTitle != null)
            {
                this.lblTitle.Dispose();
                this.lblTitle = null;
            }

            if (this.imgExpand != null)
            {
                this.imgExpand.Dispose();
                this.imgExpand = null;
            }
        }

        #endregion Private Methods

        //strongly typed view accessor
        public new Profile View
        {
            get
            {
                // The cast throws InvalidCastException if the nib's root view is not a Profile.
                return (Profile)base.View;
            }
        }
    }
}
