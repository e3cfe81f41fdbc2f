// Part of the stand-in for wyDay's TurboActivate library: the flags and results its calls take and
// give. The values are the ones the apps' own copies carry (TelmeLin.Licensing in the Mac tree).
using System;

namespace wyDay.TurboActivate
{
    /// <summary>
    /// Where activation and trial data are kept; bits, so values combine with OR.
    /// </summary>
    [Flags]
    public enum TA_Flags : uint
    {
        TA_SYSTEM = 0x00000001,
        TA_USER = 0x00000002,
        TA_DISALLOW_VM = 0x00000004,
        TA_UNVERIFIED_TRIAL = 0x00000010,
        TA_VERIFIED_TRIAL = 0x00000020
    }

    /// <summary>
    /// How IsDateValid checks a date.
    /// </summary>
    [Flags]
    public enum TA_DateCheckFlags : uint
    {
        TA_HAS_NOT_EXPIRED = 0x00000001
    }

    /// <summary>
    /// Outcomes of a genuineness check.
    /// </summary>
    public enum IsGenuineResult
    {
        Genuine,
        GenuineFeaturesChanged,
        NotGenuine,
        NotGenuineInVM,
        InternetError,
        KeyExpied
    }

    /// <summary>
    /// Why a trial changed, as TrialChange reports it.
    /// </summary>
    public enum TA_TrialStatus
    {
        TA_CB_EXPIRED = 0,
        TA_CB_EXPIRED_FRAUD = 1,
        TA_CB_EXTENSION_EXPIRED = 2
    }
}
