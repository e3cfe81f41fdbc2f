/*
 * Problem categories for a support report. Each member carries a StringValue attribute with its
 * readable label, so renaming a member leaves that text unchanged.
 */
using System;

namespace TelmeLin.FreshDeskReporting {
    public enum TypeOfProblem {
        [StringValue ("General Technical Problem")]
        GeneralTechnicalProblem,
        [StringValue ("Download Errors")]
        DownloadErrors,
        [StringValue ("Conversion Issues")]
        ConversionIssues,
        [StringValue ("Billing or License Activation")]
        BillingOrLicenseActivation,
        [StringValue ("Unhandled Exception")]
        UnhandledException
    }
}
