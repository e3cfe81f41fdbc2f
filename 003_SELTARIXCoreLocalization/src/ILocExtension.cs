namespace VD.Core.Localization
{
    public interface ILocExtension
    {
        string Key { get; set; }

        string Format { get; set; }
    }
}
