/*
 * Licence dialog actions: enter a key, request a trial, buy, or recover a key.
 */
namespace PelsaRex.UI.Windows
{
    public enum LicenseActions
    {
        EnterKey,
        RequestTrial,
        Buy,
        Recover
    }
}
