using VD.Core.Common;

namespace TelmeLin.Common
{
	/// <summary>
	/// The core's access to the Mac's files and folders, through System.IO.
	/// </summary>
	public class NativeFileAccess : FileSystemAccess
	{
	}
}
