using System;
using System.Security.Cryptography;

namespace PelsaRex.Licensing
{
    /// <summary>
    /// Represents the error raised when a license is found to be invalid. It derives from
    /// TelmeLinException, so handlers that catch that base type also catch this one. The
    /// constructors only pass the message and optional inner exception through to the base class;
    /// no extra license data is carried.
    /// </summary>
    [Serializable]
    public class InvalidLicenseException : VD.Core.Models.TelmeLinException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="InvalidLicenseException" />
        /// class with a specified error message.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        public InvalidLicenseException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="InvalidLicenseException" />
        /// class with a specified error message and a reference to the
        /// inner exception that is the cause of this exception.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        /// <param name="innerException">
        /// The exception that is the cause of the current exception.
        /// If the <paramref name="innerException" /> parameter is not <see langword="null" />,
        /// the current exception is raised in a catch block that handles the inner exception.
        /// </param>
        public InvalidLicenseException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
