/*
 * The backing view of each scheduler-plan tile. Once loaded from the nib it turns on a layer,
 * which SchedulerController relies on when it sets View.Layer.BackgroundColor.
 */
namespace VD.Mac.CollectionViews.SchedulerPlans
{
    using AppKit;
    using Foundation;

    [Register("Scheduler")]
    public class Scheduler : NSView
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
        /// Used when a native instance is wrapped; the initWithCoder: constructor below handles nib
        /// unarchiving.
        /// </summary>
        public Scheduler(System.IntPtr handle) : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public Scheduler(NSCoder coder) : base(coder)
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
