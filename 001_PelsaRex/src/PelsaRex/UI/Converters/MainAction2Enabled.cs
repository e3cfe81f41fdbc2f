/*
 * Declares an empty class tagged as a MainActionOptions-to-bool value conversion.
 */
using System.Windows.Data;
using PelsaRex.UI.Enums;

namespace PelsaRex.UI.Converters
{
    [ValueConversion(typeof(MainActionOptions), typeof(bool))]
    class MainAction2Enabled
    {
    }
}
