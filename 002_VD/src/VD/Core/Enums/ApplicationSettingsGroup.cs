namespace VD.Core.Enums
{
    public enum ApplicationSettingsGroup
    {
    }
}
