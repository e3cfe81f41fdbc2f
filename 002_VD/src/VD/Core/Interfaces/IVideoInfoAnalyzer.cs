namespace VD.Core.Interfaces
{
    /// <summary>
    /// Marks a resolver that reads the site's own video-info data.
    /// </summary>
    public interface IVideoInfoAnalyzer
    {
    }
}
