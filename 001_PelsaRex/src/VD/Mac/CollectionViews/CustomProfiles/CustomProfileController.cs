/*
 * Controls one tile of the custom-profile collection view. It holds the CustomProfileModel that
 * CustomProfileDataSource.GetItem assigns, and paints the tile blue with white text when selected
 * and clear otherwise. A plain click clears Selected on every live tile, reports the model through
 * CustomProfileViewDelegate.SetManualSelection, and then selects this tile. AwakeFromNib and the
 * Selected setter both need the nib's outlets and layers to be in place.
 */
namespace VD.Mac.CollectionViews.CustomProfiles
{
    using AppKit;
    using Foundation;
    using System;
    using TelmeLin.Common;

    [Register("CustomProfileController")]
    public class CustomProfileController : NSCollectionViewItem
    {
        #region Private Fields

        private CustomProfileModel profileItem;
        #endregion Private Fields

        #region Public Properties

        [Export("ProfileItem")]
        public CustomProfileModel ProfileItem
        {
            get
            {
                return this.profileItem;
            }
            set
            {
                // The key passed to WillChangeValue and DidChangeValue matches the exported name,
                // so anything observing ProfileItem through key-value observing sees the new
                // model.
                this.WillChangeValue("ProfileItem");
                this.profileItem = value;
                this.DidChangeValue("ProfileItem");
            }
        }
        #endregion Public Properties

        #region Outlets

        [Outlet]
        private NSBox boxContainer { get; set; }

        [Outlet]
        private NSTextField lblTitle { get; set; }

        #endregion Outlets

        #region Public Methods

        public override void AwakeFromNib()
        {
            // The box gets a layer before its background is set, so that Layer has something to
            // colour.
            this.boxContainer.WantsLayer = true;
            this.boxContainer.Layer.BackgroundColor = NSColor.Clear.CGColor;

            base.AwakeFromNib();
        }

        public override bool Selected
        {
            get
            {
                return base.Selected;
            }
            set
            {
                // The base setter runs first so that Selected reads the new value; the colours
                // below then follow that value.
                base.Selected = value;

                if (value)
                {
                    this.lblTitle.TextColor = NSColor.White;

                    // RGB 36, 142, 251 is the same selection blue used by ProfileController and
                    // SchedulerController.
                    this.View.Layer.BackgroundColor = NSColor.FromRgb(36, 142, 251).CGColor;
                }
                else
                {
                    // Unselected text follows the appearance: white when Helper.IsViewInDarkMode
                    // reports a dark view, black otherwise.
                    this.lblTitle.TextColor = Helper.IsViewInDarkMode(this.View) ? NSColor.White : NSColor.Black;

                    this.View.Layer.BackgroundColor = NSColor.Clear.CGColor;
                }
            }
        }

        public override void MouseDown(NSEvent theEvent)
        {
            // Command-clicks bypass the single-selection logic and go straight to base.MouseDown.
            if (!theEvent.ModifierFlags.HasFlag(NSEventModifierMask.CommandKeyMask))
            {
                // The tile is handled only when its view sits directly in an NSCollectionView,
                // which the casts below depend on.
                if (this.View.Superview is NSCollectionView)
                {
                    NSCollectionView View = this.View.Superview as NSCollectionView;

                    // Each item is cast to CustomProfileController. An index with no live item, or
                    // an item of another type, is skipped.
                    for (int i = 0; i < View.GetNumberOfItems(0); i++)
                    {
                        CustomProfileController item = View.ItemAtIndex(i) as CustomProfileController;
                        if (item != null)
                        {
                            item.Selected = false;
                        }
                    }

                    // The collection view's delegate must be a CustomProfileViewDelegate; it
                    // passes the model on to SettingsProfilesController.ProfileSelected.
                    CustomProfileViewDelegate @delegate = View.Delegate as CustomProfileViewDelegate;

                    @delegate.SetManualSelection(this.profileItem);

                    // The tile is selected last, so it ends up selected even though the loop above
                    // also cleared it.
                    this.Selected = true;
                }
            }

            // Every click reaches the base handler, whether or not Command was held.
            base.MouseDown(theEvent);
        }

        #endregion Public Methods

        #region Public Constructors

        public CustomProfileController(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public CustomProfileController(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        /// <summary>
        /// Loads the nib named CustomProfile from the main bundle.
        /// </summary>
        public CustomProfileController() : base("CustomProfile", NSBundle.MainBundle)
        {
            Initialize();
        }

        public CustomProfileController(string nibName, NSBundle nibBundle) : base(nibName, nibBundle)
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
            if (this.boxContainer != null)
            {
                this.boxContainer.Dispose();
                this.boxContainer = null;
            }

            if (this.lblTitle != null)
            {
                this.lblTitle.Dispose();
                this.lblTitle = null;
            }
        }

        #endregion Private Methods

        //strongly typed view accessor
        public new CustomProfile View
        {
            get
            {
                // The cast throws InvalidCastException if the nib's root view is not a
                // CustomProfile.
                return (CustomProfile)base.View;
            }
        }
    }
}
