// Stand-in for the ad service, which is not rebuilt: the ad strip gets a blank page, so no ad
// is shown.
using System;
using System.Globalization;

namespace PelsaRex.Ads
{
    /// <summary>
    /// The page of the ad strip. The country code, which the service used to pick ads, is taken
    /// from the system's region.
    /// </summary>
    public static class AdsHelper
    {
        public const string BlankPage = "about:blank";

        /// <summary>
        /// The two-letter code of the user's country, set by ParseCountryCode.
        /// </summary>
        public static string CountryCode { get; private set; }

        /// <summary>
        /// The page of the bottom ad strip: a blank page, since no ad service is used.
        /// </summary>
        public static string BottomAdUrl
        {
            get { return BlankPage; }
        }

        public static void ParseCountryCode()
        {
            try
            {
                CountryCode = RegionInfo.CurrentRegion.TwoLetterISORegionName;
            }
            catch (ArgumentException)
            {
                CountryCode = string.Empty;
            }
        }
    }
}
