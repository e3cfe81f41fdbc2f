namespace VD.Core.TalviNia
{
    /// <summary>
    /// A site the TalviNia service resolves, and the page addresses of it that it takes.
    /// </summary>
    public class TalviNiaSiteId
    {
        public string SiteName { get; set; }

        public string UrlPattern { get; set; }
    }
}
