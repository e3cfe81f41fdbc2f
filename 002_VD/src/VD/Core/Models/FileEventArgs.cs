using System;

namespace VD.Core.Models
{
    /// <summary>
    /// Names the file an event is about.
    /// </summary>
    public class FileEventArgs : EventArgs
    {
        public FileEventArgs(string fileName)
        {
            FileName = fileName;
        }

        public string FileName { get; private set; }
    }
}
