namespace VD.Core.Broadcasts
{
    /// <summary>
    /// Tells the broadcast feed which build of the app asks.
    /// </summary>
    public interface IVersionProvider
    {
        /// <summary>
        /// The app's version, e.g. "5.2.0.1234".
        /// </summary>
        string VersionNumber { get; }
    }
}
