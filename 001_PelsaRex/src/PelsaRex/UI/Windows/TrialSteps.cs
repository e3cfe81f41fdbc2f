/*
 * The two trial dialog steps: entering user data, then confirming the code.
 */
namespace PelsaRex.UI.Windows
{
    public enum TrialSteps
    {
        EnterYourData,
        ConfirmCode
    }
}
