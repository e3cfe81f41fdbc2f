namespace PelsaRex.UI.Windows
{
    public enum DialogResult
    {
        /// <summary>
        /// Each DontShowAgain value mirrors one of the first four in the same order.
        /// </summary>
        Positive,
        Negative,
        ThirdResult,
        FourthResult,
        PositiveDontShowAgain,
        NegativeDontShowAgain,
        ThirdResultDontShowAgain,
        FourthResultDontShowAgain
    }
}
