using System.Collections.Generic;

namespace VD.Core.Conversion
{
    /// <summary>
    /// The tree of profile groups that the screens list.
    /// </summary>
    public static class ConversionProfileGroups
    {
        public static IEnumerable<ProfileGroup> Groups
        {
            get { return ConversionProfileManager.Instance.Groups; }
        }
    }
}
