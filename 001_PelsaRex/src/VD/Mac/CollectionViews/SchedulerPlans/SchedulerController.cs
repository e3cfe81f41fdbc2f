/*
 * Controls one tile of the scheduler-plan collection view. It holds the SchedulerModel set by
 * SchedulerDataSource.GetItem and paints the tile blue with white text when selected. Otherwise
 * the background is clear and the title is white or black at 72% opacity, depending on appearance.
 * A plain click clears Selected on every live tile, reports the model through
 * SchedulerViewDelegate.SetManualSelection, then selects this tile. AwakeFromNib and the Selected
 * setter need the nib's outlets and layers in place.
 */
namespace VD.Mac.CollectionViews.SchedulerPlans
{
    using AppKit;
    using Foundation;
    using System;
    using TelmeLin.Common;

    [Register("SchedulerController")]
    public class SchedulerController : NSCollectionViewItem
    {
        #region Private Fields

        private SchedulerModel schedulerItem;
        #endregion Private Fields

        #region Public Properties

        [Export("SchedulerItem")]
        public SchedulerModel SchedulerItem
        {
            get
            {
                return this.schedulerItem;
            }
            set
            {
                // The key passed to WillChangeValue and DidChangeValue matches the exported name,
                // so observers of SchedulerItem see the new model.
                this.WillChangeValue("SchedulerItem");
                this.schedulerItem = value;
                this.DidChangeValue("SchedulerItem");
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

        public override void ViewWillLayout()
        {
            // The title colour is reset at each layout so that it follows the appearance; the 72%
            // alpha matches the unselected colour in the Selected setter.
            this.lblTitle.TextColor = Helper.IsViewInDarkMode(this.View) ?
                NSColor.White.ColorWithAlphaComponent(.72f) :
                NSColor.Black.ColorWithAlphaComponent(.72f);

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
                // The base setter runs first so that Selected reads the new value; the colours
                // below follow that value.
                base.Selected = value;

                if (value)
                {
                    this.lblTitle.TextColor = NSColor.White;

                    // The same RGB 36, 142, 251 selection blue used by the profile tiles.
                    this.View.Layer.BackgroundColor = NSColor.FromRgb(36, 142, 251).CGColor;
                }
                else
                {
                    // Restores the dimmed title colour that ViewWillLayout uses, so deselection
                    // looks the same as a fresh layout.
                    this.lblTitle.TextColor = Helper.IsViewInDarkMode(this.View) ?
                        NSColor.White.ColorWithAlphaComponent(.72f) :
                        NSColor.Black.ColorWithAlphaComponent(.72f);

                    this.View.Layer.BackgroundColor = NSColor.Clear.CGColor;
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

                    // Items that are not realised, or are not a SchedulerController, are skipped.
                    for (int i = 0; i < View.GetNumberOfItems(0); i++)
                    {
                        SchedulerController item = View.ItemAtIndex(i) as SchedulerController;
                        if (item != null)
                        {
                            item.Selected = false;
                        }
                    }

                    // The delegate must be a SchedulerViewDelegate; it passes the model on to
                    // SettingsSchedulerController.SchedulerSelected.
                    SchedulerViewDelegate @delegate = View.Delegate as SchedulerViewDelegate;

                    @delegate.SetManualSelection(this.schedulerItem);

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

        public SchedulerController(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public SchedulerController(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        /// <summary>
        /// Loads the nib named Scheduler from the main bundle.
        /// </summary>
        public SchedulerController() : base("Scheduler", NSBundle.MainBundle)
        {
            Initialize();
        }

        public SchedulerController(string nibName, NSBundle nibBundle) : base(nibName, nibBundle)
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
        public new Scheduler View
        {
            get
            {
                // The cast throws InvalidCastException if the nib's root view is not a Scheduler.
                return (Scheduler)base.View;
            }
        }
    }
}
