namespace VD.Core.Helpers
{
    /// <summary>
    /// The browsers HttpHelper can present itself as.
    /// </summary>
    public enum USERAGENTS
    {
        Default
    }
}
