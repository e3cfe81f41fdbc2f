/*
 * Groups items by the full name of their runtime type and puts null items into a group named
 * "THIS".
 */
using System.ComponentModel;
using System.Globalization;

namespace PelsaRex.UI.Helpers
{
    class CustomGroupDescription : GroupDescription
    {
        public override object GroupNameFromItem(object item, int level, CultureInfo culture)
        {
            return item != null ? item.GetType().ToString() : "THIS";
        }
    }
}
