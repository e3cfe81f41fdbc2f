using System;

namespace PelsaRex.CrispReporting.Crisp
{
    public class CrispException : Exception
    {
        /// <summary>
        /// Reason and endpoint must both be non-empty, or construction throws ArgumentException.
        /// </summary>
        public CrispException(string reason, string endpoint) : base(reason)
        {
            if (string.IsNullOrEmpty(endpoint)) throw new ArgumentException("endpoint");
            if (string.IsNullOrEmpty(reason)) throw new ArgumentException("reason");

            CrispEndpoint = endpoint;
        }

        public string CrispEndpoint { get; private set; }
    }
}
