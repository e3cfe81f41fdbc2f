using VD.Core.Interfaces;

namespace PelsaRex.Native
{
    /// <summary>
    /// The functions of Windows that the core asks the app for; the core asks for none beyond this
    /// provider being there.
    /// </summary>
    public class OSFunctionProvider : IOSFunctionProvider
    {
    }
}
