using VD.Core.Models;

namespace VD.Core.Interfaces
{
    /// <summary>
    /// Brings a page address of a site to the one form that the site's resolver reads.
    /// </summary>
    public interface IURLNormalizer
    {
        ResourceLocation NormalizeURL(ResourceLocation location);
    }
}
