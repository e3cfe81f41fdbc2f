/*
 * Thumbnail request flags; each is a power of two, so options can be OR-combined, and None is
 * zero.
 */
using System;

namespace PelsaRex.Instrumentation
{
    [Flags]
    public enum ThumbnailOptions
    {
        None = 0,
        BiggerSizeOk = 1,
        InMemoryOnly = 2,
        IconOnly = 4,
        ThumbnailOnly = 8,
        InCacheOnly = 16
    }
}
