using System;

namespace VD.Core.TalviNia
{
    /// <summary>
    /// The error the TalviNia service answers with; error is the text it gives.
    /// </summary>
    public class APIException : Exception
    {
        public string error { get; set; }

        public override string Message => string.IsNullOrEmpty(error) ? base.Message : error;
    }
}
