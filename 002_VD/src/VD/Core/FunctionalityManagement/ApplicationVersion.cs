namespace VD.Core.FunctionalityManagement
{
    /// <summary>
    /// The edition the program runs as. The screens name the editions in more than one way; those
    /// names are the same value.
    /// </summary>
    public enum ApplicationVersion
    {
        /// <summary>
        /// No licence that the licence check accepts: the free-mode limits apply.
        /// </summary>
        Free,

        /// <summary>
        /// A trial that the licence check accepts and that has not run out.
        /// </summary>
        Trial,

        /// <summary>
        /// A licence that the licence check accepts and that has not expired.
        /// </summary>
        Plus,

        /// <summary>
        /// Audience of the broadcast messages for users of a licensed edition.
        /// </summary>
        PRO_24_HOUR,

        /// <summary>
        /// Audience of the broadcast messages for users of the free edition.
        /// </summary>
        PRO_TO_FREE_24_HOURS,

        /// <summary>
        /// An edition this program is never built as; the screens refuse to run some actions in it.
        /// </summary>
        Standard,

        FREE = Free,
        LimitedNew = Free,
        Premium = Plus,
        PRO = Plus
    }
}
