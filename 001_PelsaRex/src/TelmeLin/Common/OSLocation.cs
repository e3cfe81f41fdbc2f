using AppKit;

namespace TelmeLin.Common
{
	/// <summary>
	/// A location of the Finder's sidebar: its name, its path (for the fixed entries Recents and
	/// AirDrop a name Finder knows them by rather than a folder) and its icon.
	/// </summary>
	public class OSLocation
	{
		public OSLocation (string name, string path, bool isFixed, NSImage image)
		{
			LocationName = name;
			LocationPath = path;
			LocationIsFixed = isFixed;
			LocationImage = image;
		}

		public string LocationName { get; }

		public string LocationPath { get; }

		/// <summary>
		/// Whether this is a fixed Finder entry, not a folder.
		/// </summary>
		public bool LocationIsFixed { get; }

		public NSImage LocationImage { get; }
	}
}
