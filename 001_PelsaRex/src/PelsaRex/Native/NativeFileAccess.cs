using VD.Core.Common;

namespace PelsaRex.Native
{
    /// <summary>
    /// The core's access to Windows files and folders, through System.IO.
    /// </summary>
    public class NativeFileAccess : FileSystemAccess
    {
    }
}
