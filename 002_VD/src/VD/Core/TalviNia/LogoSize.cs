namespace VD.Core.TalviNia
{
    /// <summary>
    /// The size of a site logo the TalviNia service lists; small is another name of Small.
    /// </summary>
    public enum LogoSize
    {
        Small = 16,
        small = Small,
        Size256 = 256
    }
}
