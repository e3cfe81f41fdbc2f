/*
 * Problem categories for support reports, with values running contiguously from 0 to 6. Each
 * member carries a StringValue attribute holding a readable label, so the text shown to users can
 * differ from the member name and can change without renaming it.
 */
using PelsaRex.CrispReporting.Core;

namespace PelsaRex.FreshdeskReporting
{
    public enum TypeOfProblem
    {
        [StringValue("General Technical Problem")]
        GeneralTechnicalProblem = 0,

        [StringValue("Download Errors")]
        DownloadErrors = 1,

        [StringValue("Conversion Issues")]
        ConversionIssues = 2,

        [StringValue("Billing or License Activation")]
        BillingOrLicenseActivation = 3,

        [StringValue("Unhandled Exception")]
        UnhandledException = 4,

        [StringValue("Feature Suggestion")]
        FeatureSuggestion = 5,

        [StringValue("New Video Site Suggestion")]
        SuggestNewVideoSite = 6
    }
}
