using System.Collections.Generic;
using VD.Core.Models;

namespace VD.Core.Conversion
{
    /// <summary>
    /// A list of conversion profiles that takes another list at once.
    /// </summary>
    public class ConversionProfileList : List<VideoConversionProfile>
    {
        public void Add(IEnumerable<VideoConversionProfile> profiles)
        {
            AddRange(profiles);
        }
    }
}
