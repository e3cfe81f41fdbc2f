namespace VD.Core.Common
{
    /// <summary>
    /// Whether the machine has a network connection. The apps name the missing connection three
    /// ways; they are one value.
    /// </summary>
    public enum ConnectionStates
    {
        Available,
        Unavailable,
        Offline = Unavailable,
        DISCONNECTED = Unavailable
    }
}
