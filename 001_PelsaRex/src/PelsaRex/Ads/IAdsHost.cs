namespace PelsaRex.Ads
{
    /// <summary>
    /// A window with ad strips at its bottom and right.
    /// </summary>
    public interface IAdsHost
    {
        void ShowBottomAd(bool createNew = true);

        void HideBottomAd(bool onlyHide = true);

        void ShowRightAd(bool createNew = true);

        void HideRightAd(bool onlyHide = true);
    }
}
