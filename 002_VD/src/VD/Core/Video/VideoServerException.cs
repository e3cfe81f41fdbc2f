using System;

namespace VD.Core.Video
{
    /// <summary>
    /// A video site's server refused or failed a request (the message says what it answered).
    /// </summary>
    public class VideoServerException : Exception
    {
        public VideoServerException(string message)
            : base(message)
        {
        }

        public VideoServerException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
