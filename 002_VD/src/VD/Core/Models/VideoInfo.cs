using System.Collections.Generic;

namespace VD.Core.Models
{
    /// <summary>
    /// What a resolver found for one page: the chosen stream, its mirrors and the title.
    /// </summary>
    public class VideoInfo
    {
        public string Titile { get; set; }

        public ResourceLocation MappedURL { get; set; }

        public ResourceLocation[] Mirrors { get; set; }

        public List<string> ChunksURL { get; set; }
    }
}
