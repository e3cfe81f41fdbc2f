namespace PelsaRex.UI.VideoConversion
{
    /// <summary>
    /// How the converter crops the picture.
    /// </summary>
    public enum CropOption
    {
        Disabled,
        Auto,
        Manual
    }
}
