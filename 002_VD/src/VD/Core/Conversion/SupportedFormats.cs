using System;
using System.IO;
using System.Linq;
using VD.Core.Models;

namespace VD.Core.Conversion
{
    /// <summary>
    /// The file formats that the converter reads and writes.
    /// </summary>
    public static class SupportedFormats
    {
        public static readonly string[] VideoExtensions =
            { ".mp4", ".m4v", ".flv", ".webm", ".3gp", ".avi", ".mkv", ".mov", ".wmv", ".mpg", ".mpeg", ".ts", ".gif" };

        public static readonly string[] AudioExtensions = { ".mp3", ".m4a", ".aac", ".ogg", ".wav", ".wma", ".flac" };

        public static readonly string[] FileExtensions = VideoExtensions.Concat(AudioExtensions).ToArray();

        /// <summary>
        /// Whether the converter can make the profile's format of the file: both are formats it
        /// knows.
        /// </summary>
        public static bool CanConvert(string fileName, VideoConversionProfile profile)
        {
            if (profile == null || string.IsNullOrEmpty(profile.FileFormat) || string.IsNullOrEmpty(fileName))
            {
                return false;
            }
            string target = "." + profile.FileFormat.TrimStart('.').ToLowerInvariant();
            return FileExtensions.Contains(Path.GetExtension(fileName).ToLowerInvariant()) && FileExtensions.Contains(target);
        }
    }
}
