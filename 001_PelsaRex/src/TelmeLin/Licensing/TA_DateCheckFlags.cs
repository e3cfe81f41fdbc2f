/*
 * Flags enum with a single bit, 0x1, marking a license as not yet expired.
 */
using System;

namespace TelmeLin.Licensing {
    [Flags]
    public enum TA_DateCheckFlags : uint {
        TA_HAS_NOT_EXPIRED = 0x00000001
    }
}
