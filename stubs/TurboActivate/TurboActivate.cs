// Stand-in for wyDay's TurboActivate class (the LimeLM licence client, which asks wyDay's licence
// server): no server is asked and the stand-in always refuses. The product is never genuine and
// never activated, no product key is accepted, no trial is granted, and the calls that need an
// activation throw NotActivatedException, as the library does on a machine without one.
using System;

namespace wyDay.TurboActivate
{
    public class TurboActivate
    {
        /// <summary>
        /// Raised when the trial's status changes; the stand-in grants no trial, so it never changes.
        /// </summary>
#pragma warning disable CS0067
        public event EventHandler<StatusArgs> TrialChange;
#pragma warning restore CS0067

        public TurboActivate(string vGUID, string pdetsFilename = null)
        {
            if (string.IsNullOrEmpty(vGUID))
                throw new ArgumentNullException(nameof(vGUID));
        }

        /// <summary>
        /// Checks the product key and keeps it when valid; the stand-in accepts none.
        /// </summary>
        public bool CheckAndSavePKey(string productKey, TA_Flags flags = TA_Flags.TA_USER)
        {
            return false;
        }

        /// <summary>
        /// Activates the saved product key; there is none to activate.
        /// </summary>
        public void Activate(string extraData = null)
        {
            throw new InvalidProductKeyException();
        }

        public void Deactivate(bool eraseProductKey = false)
        {
            throw new NotActivatedException();
        }

        public IsGenuineResult IsGenuine()
        {
            return IsGenuineResult.NotGenuine;
        }

        public bool IsActivated()
        {
            return false;
        }

        public string GetPKey()
        {
            throw new NotActivatedException();
        }

        public string GetFeatureValue(string featureName)
        {
            throw new NotActivatedException();
        }

        public bool IsDateValid(string date_time, TA_DateCheckFlags flags)
        {
            throw new NotActivatedException();
        }

        /// <summary>
        /// Starts the trial; the stand-in grants none.
        /// </summary>
        public void UseTrial(TA_Flags flags = TA_Flags.TA_USER, string extraData = null)
        {
            throw new TrialExpiredException();
        }

        public uint TrialDaysRemaining(TA_Flags useTrialFlags = TA_Flags.TA_USER)
        {
            return 0;
        }
    }
}
