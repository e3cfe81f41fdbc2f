namespace VD.Core.Interfaces
{
    /// <summary>
    /// Makes a converter for each task that needs one.
    /// </summary>
    public interface IVideoConverterProvider
    {
        IVideoConverter GetVideoConverter();
    }
}
