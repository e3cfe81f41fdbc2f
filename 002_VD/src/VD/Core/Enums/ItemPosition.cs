namespace VD.Core.Enums
{
    /// <summary>
    /// Where a watermark stands in the picture.
    /// </summary>
    public enum ItemPosition
    {
        TopLeft,
        TopRight,
        BottomLeft,
        BottomRight,
        Center
    }
}
