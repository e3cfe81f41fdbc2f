/*
 * The backing view of each custom-profile tile. Once loaded from the nib it turns on a layer, and
 * CustomProfileController relies on that layer when it sets View.Layer.BackgroundColor for
 * selection.
 */
namespace VD.Mac.CollectionViews.CustomProfiles
{
    using AppKit;
    using Foundation;

    [Register("CustomProfile")]
    public class CustomProfile : NSView
    {
        #region Public Methods

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
            // Setup the view's layer to support drawing -- Very important!
            this.WantsLayer = true;
        }

        #endregion Public Methods

        #region Public Constructors

        /// <summary>
        /// The handle constructor is used when an existing native view is wrapped; the
        /// initWithCoder: constructor below is used when the nib is unarchived.
        /// </summary>
        public CustomProfile(System.IntPtr handle) : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public CustomProfile(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        #endregion Public Constructors

        #region Private Methods

        private void Initialize()
        {
        }

        #endregion Private Methods
    }
}
