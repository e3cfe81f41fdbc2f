namespace VD.Core.Enums
{
    /// <summary>
    /// The page of the settings window that shows a setting.
    /// </summary>
    public enum ApplicationSettingsGroup
    {
        General,
        Downloads,
        Connections,
        Integration,
        Notifications,
        Subtitles,
        Conversion
    }
}
