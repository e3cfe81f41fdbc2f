// Part of the stand-in for wyDay's TurboActivate library (the SDK's own file, kept as it came): the
// event data of TurboActivate.TrialChange.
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
