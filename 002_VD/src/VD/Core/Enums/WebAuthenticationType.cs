namespace VD.Core.Enums
{
    /// <summary>
    /// The service a sign-in window signs in to.
    /// </summary>
    public enum WebAuthenticationType
    {
        Youtube,
        YouTube = Youtube,
        Facebook,
        Twitter
    }
}
