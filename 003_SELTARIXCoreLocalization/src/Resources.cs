using System.Globalization;
using System.Resources;

namespace VD.Core.Localization
{
    /// <summary>
    /// The strings of Resources.resx. Keys that the code reads as properties are here; any other
    /// key is read through LocExtension.GetString.
    /// </summary>
    public class Resources
    {
        private static ResourceManager _resourceManager;

        public static ResourceManager ResourceManager => _resourceManager ??
            (_resourceManager = new ResourceManager("VD.Core.Localization.Resources", typeof(Resources).Assembly));

        public static CultureInfo Culture { get; set; }

        public static string ContactSupport => ResourceManager.GetString("ContactSupport", Culture);

        public static string LicenseIncorrectProductKey => ResourceManager.GetString("LicenseIncorrectProductKey", Culture);

        public static string LicenseIncorrectProductKeyExpired => ResourceManager.GetString("LicenseIncorrectProductKeyExpired", Culture);

        public static string LicensePortal => ResourceManager.GetString("LicensePortal", Culture);

        public static string NewLicense => ResourceManager.GetString("NewLicense", Culture);

        public static string VideoItemStatusConnectingLive => ResourceManager.GetString("VideoItemStatusConnectingLive", Culture);

        public static string VideoItemStatusRecordingLive => ResourceManager.GetString("VideoItemStatusRecordingLive", Culture);
    }
}
