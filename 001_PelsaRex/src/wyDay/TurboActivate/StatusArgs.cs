using System;

namespace wyDay.TurboActivate
{
    /// <summary>
    /// EventArgs that provides the new TrialStatus
    /// </summary>
    public class StatusArgs : EventArgs
    {
        /// <summary>
        /// Trial status carried to the event's handlers.
        /// </summary>
        public TA_TrialStatus Status { get; set; }
    }
}
