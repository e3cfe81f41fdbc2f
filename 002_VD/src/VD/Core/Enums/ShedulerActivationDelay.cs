namespace VD.Core.Enums
{
    /// <summary>
    /// How long the computer must be idle before a plan that waits for idleness starts; the value
    /// is the number of minutes.
    /// </summary>
    public enum ShedulerActivationDelay
    {
        TenMinutes = 10,
        FifteenMinutes = 15,
        ThirtyMinutes = 30,
        FourtyFiveMinutes = 45,
        SixtyMinutes = 60,
        NinetyMinutes = 90
    }
}
