/*
 * Wraps a SchedulePlan for display as a tile. OriginalSchedulerPlan keeps the source object, while
 * SchedulerEnabled and SchedulerName are exported properties that raise key-value change notices
 * on every set. Until assigned, the name is an empty string and enabled is false.
 */
namespace VD.Mac.CollectionViews.SchedulerPlans
{
    using Foundation;
    using VD.Core.Models;

    [Register("SchedulerModel")]
    public class SchedulerModel : NSObject
    {
        #region Private Fields

        private string name = string.Empty;
        private bool enabled = false;

        #endregion Private Fields

        #region Public Properties

        public SchedulePlan OriginalSchedulerPlan { get; set; }

        /// <summary>
        /// The Export string, not the C# property name, is the key observers use, and
        /// WillChangeValue and DidChangeValue must pass that same key.
        /// </summary>
        [Export("SchedulerEnabled")]
        public bool SchedulerEnabled
        {
            get
            {
                return this.enabled;
            }
            set
            {
                this.WillChangeValue("SchedulerEnabled");
                this.enabled = value;
                this.DidChangeValue("SchedulerEnabled");
            }
        }

        [Export("SchedulerName")]
        public string SchedulerName
        {
            get
            {
                return this.name;
            }
            set
            {
                this.WillChangeValue("SchedulerName");
                this.name = value;
                this.DidChangeValue("SchedulerName");
            }
        }
        #endregion Public Properties
    }
}
