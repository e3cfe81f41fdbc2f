// Stand-in for the Windows API Code Pack shell objects: a file's shell thumbnail. There is no
// Windows shell here, so the thumbnail is a blank 256x256 bitmap.
using System.Drawing;
using System.IO;

namespace Microsoft.WindowsAPICodePack.Shell
{
    public class ShellFile
    {
        private ShellFile()
        {
            Thumbnail = new ShellThumbnail();
        }

        public ShellThumbnail Thumbnail { get; }

        /// <summary>
        /// Throws FileNotFoundException for a missing file, as a shell lookup would fail.
        /// </summary>
        public static ShellFile FromFilePath(string path)
        {
            if (!File.Exists(path))
                throw new FileNotFoundException("File not found.", path);
            return new ShellFile();
        }
    }

    public class ShellThumbnail
    {
        public Bitmap ExtraLargeBitmap
        {
            get { return new Bitmap(256, 256); }
        }
    }
}
