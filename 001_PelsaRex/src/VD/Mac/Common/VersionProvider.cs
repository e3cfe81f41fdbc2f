/*
 * Reports the pro version tier to offer and the app's version string from the main bundle.
 */
using System;
using VD.Core.Broadcasts;
using VD.Core.FunctionalityManagement;
using Foundation;
using VD.Core.Common;

namespace VD.Mac.Common
{
    public class VersionProvider : IVersionProvider
    {
        /// <summary>
        /// Gets current pro version
        /// </summary>
        /// <value>The version.</value>
        public ApplicationVersion Version
        {
            get
            {
				// Defaults to PRO_24_HOUR and switches to PRO_TO_FREE_24_HOURS only when the
				// current version is FREE.
				ApplicationVersion pro = ApplicationVersion.PRO_24_HOUR;
				if (FunctionalityManagementCore.Instance.Version == ApplicationVersion.FREE)
				{
					pro = ApplicationVersion.PRO_TO_FREE_24_HOURS;
				}

				return pro;
            }
        }

        /// <summary>
        /// Gets the app version
        /// </summary>
        /// <value>The version number.</value>
        public string VersionNumber
        {
			get
			{
				string build = ((NSString)NSBundle.MainBundle.InfoDictionary["CFBundleVersion"]).ToString();
				// Joins the short version and the build with a dot, for example "2.1" and "345"
				// give "2.1.345".
				return ((NSString)NSBundle.MainBundle.InfoDictionary["CFBundleShortVersionString"])?.ToString() + "." + build;
			}
        }
    }
}
