using System.Collections.Generic;
using VD.Core.Models;

namespace VD.Core.Common
{
    /// <summary>
    /// Hands out the mirrors of a download one after another, starting again from the first after
    /// the last.
    /// </summary>
    public class SequentialMirrorSelector
    {
        private readonly IList<ResourceLocation> _mirrors;
        private int _next;

        public SequentialMirrorSelector(IList<ResourceLocation> mirrors)
        {
            _mirrors = mirrors ?? new List<ResourceLocation>();
        }

        /// <summary>
        /// The next mirror, or null when there are none.
        /// </summary>
        public ResourceLocation GetNextResourceLocation()
        {
            lock (_mirrors)
            {
                if (_mirrors.Count == 0)
                {
                    return null;
                }
                var location = _mirrors[_next % _mirrors.Count];
                _next = (_next + 1) % _mirrors.Count;
                return location;
            }
        }

        public void Reset()
        {
            _next = 0;
        }
    }
}
