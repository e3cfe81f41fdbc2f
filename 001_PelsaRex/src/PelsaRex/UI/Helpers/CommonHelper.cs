/*
 * Exposes the application version by passing the resource assembly's full name to
 * StringHelper.JustAfter, with "Version=" and "," as delimiters.
 */
using System.Windows;
using VD.Core.Helpers;

namespace PelsaRex.UI.Helpers
{
    static class CommonHelper
    {
        public static string CurrentVersion
        {
            get
            {
                return StringHelper.JustAfter(Application.ResourceAssembly.FullName, "Version=", ",");
            }
        }
    }
}
