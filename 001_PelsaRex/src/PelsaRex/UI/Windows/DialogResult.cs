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
        FourthResultDontShowAgain,

        /// <summary>
        /// The message window's names for the same results: its option buttons are the third and
        /// fourth, and "disable notification" is "don't show again".
        /// </summary>
        Optional = ThirdResult,
        Optional2 = FourthResult,
        PositiveDisableNotification = PositiveDontShowAgain,
        NegativeDisableNotification = NegativeDontShowAgain,
        OptionalDisableNotification = ThirdResultDontShowAgain,
        Optional2DisableNotification = FourthResultDontShowAgain
    }
}
