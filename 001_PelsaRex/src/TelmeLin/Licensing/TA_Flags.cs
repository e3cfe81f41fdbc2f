using System;

namespace TelmeLin.Licensing {
    /// <summary>
    /// Values are separate bits and combine with OR. The two trial flags are set by this program
    /// itself, not by the licensing library.
    /// </summary>
    [Flags]
    public enum TA_Flags : uint {
        TA_SYSTEM = 0x00000001,
        TA_USER = 0x00000002,
        TA_DISALLOW_VM = 0x00000004,
        /// <summary>
        /// Flag added by VD to indicate that a license is an unverified trial
        /// </summary>
        TA_UNVERIFIED_TRIAL = 0x00000010,
        /// <summary>
        ///  Flag added by VD to indicate that a license is a verified trial
        /// </summary>
        TA_VERIFIED_TRIAL = 0x00000020
    }
}
