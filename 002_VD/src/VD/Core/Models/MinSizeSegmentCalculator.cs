using System.Collections.Generic;

namespace VD.Core.Models
{
    /// <summary>
    /// Splits a file into up to the given number of equal ranges, none smaller than MinSegmentSize;
    /// the last range takes the rest. A file of unknown size is one range.
    /// </summary>
    public class MinSizeSegmentCalculator
    {
        public const long MinSegmentSize = 200000;

        public CalculatedSegment[] GetSegments(int segmentCount, RemoteFileInfo remoteFileInfo)
        {
            long size = remoteFileInfo.FileSize;
            if (size <= 0)
            {
                return new[] { new CalculatedSegment(0, size) };
            }
            while (segmentCount > 1 && size / segmentCount < MinSegmentSize)
            {
                segmentCount--;
            }
            long segmentSize = size / segmentCount;
            var segments = new List<CalculatedSegment>();
            for (int i = 0; i < segmentCount; i++)
            {
                long start = i * segmentSize;
                segments.Add(new CalculatedSegment(start, i == segmentCount - 1 ? size : start + segmentSize));
            }
            return segments.ToArray();
        }
    }
}
