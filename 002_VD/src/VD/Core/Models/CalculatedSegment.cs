namespace VD.Core.Models
{
    /// <summary>
    /// A byte range that a download is split into, its end not included.
    /// </summary>
    public class CalculatedSegment
    {
        public CalculatedSegment(long startPosition, long endPosition)
        {
            StartPosition = startPosition;
            EndPosition = endPosition;
        }

        public long StartPosition { get; }

        public long EndPosition { get; }
    }
}
