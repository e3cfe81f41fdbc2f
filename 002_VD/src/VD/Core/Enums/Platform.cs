namespace VD.Core.Enums
{
    /// <summary>
    /// The system an app build is for; it picks the update feed. The Mac app names its system
    /// two ways; they are one value.
    /// </summary>
    public enum Platform
    {
        Mac,
        MAC_OS_X = Mac
    }
}
