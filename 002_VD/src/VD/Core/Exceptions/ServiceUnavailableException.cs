using System;

namespace VD.Core.Exceptions
{
    /// <summary>
    /// A remote service (such as the licence server) could not be reached or refused to serve;
    /// Code is the status it gave.
    /// </summary>
    public class ServiceUnavailableException : Exception
    {
        public ServiceUnavailableException(string message, int code)
            : base(message)
        {
            Code = code;
        }

        public int Code { get; private set; }
    }
}
