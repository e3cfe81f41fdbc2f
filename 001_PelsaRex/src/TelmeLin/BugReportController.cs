/*
 * Runs a bug report form: it localizes the labels, fills the problem-type combo, validates the
 * entered email, subject, description and optional image, and then builds a support ticket. The
 * ticket carries an HTML report, the newest 50 log entries, a gzip-compressed trace file when one
 * sits beside the executing assembly, and the chosen image. Posting runs on a background task
 * while a spinner shows and Send is disabled. The continuation returns to the main thread and
 * either shows an alert on failure or logs the event and ends the modal session on success. Cancel
 * also ends the modal session.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using AppKit;
using Foundation;

using TelmeLin.Common;
using TelmeLin.FreshDeskReporting;

using VD.Core.ErrorManagement;
using VD.Core.Localization;
using VD.Core.Settings;

namespace TelmeLin
{
    public partial class BugReportController : NSViewController
    {
        #region Constructors

        // Called when created from unmanaged code
        public BugReportController (IntPtr handle) : base (handle)
        {
        }

        #endregion

        #region Overrides

        public override void ViewDidLoad()
        {
            // The spinner and its label stay hidden until a send is in progress.
            CircularProgress.Hidden = LabelProgress.Hidden = true;

            Localize();
            LoadProblemTypes();

            base.ViewDidLoad();
        }

        #endregion

        #region Private Members

        private void Localize()
        {
            LabelSubject.StringValue = LocExtension.GetString("ShortDescriptionOfProblem");
            LabelEmail.StringValue = LocExtension.GetString("EmailAddress");
            LabelDescription.StringValue = LocExtension.GetString("StepsDescriptionRequest");
            LabelProblemType.StringValue = LocExtension.GetString("TypeOfProblem");
            LabelAttachment.StringValue = LocExtension.GetString("AttachFile");

            ButtonBrowse.Title = LocExtension.GetString("Browse");
            ButtonSend.Title = LocExtension.GetString("Send");
            ButtonCancel.Title = LocExtension.GetString("Cancel");
        }

        private void LoadProblemTypes()
        {
            // Each row pairs a fixed English key, which GetSelectedTypeOfProblem matches exactly,
            // with the localized text shown to the user; renaming a key here without changing that
            // switch makes the choice fall back to the general type.
            string[,] problemTypes = new string[,]
            {
                { "General Technical Problem", LocExtension.GetString("GeneralProblem") },
                { "Billing or License Activation", LocExtension.GetString("LicensingProblem") },
                { "Download Errors", LocExtension.GetString("DownloadProblem") },
                { "Conversion Issues", LocExtension.GetString("ConversionProblem") }
            };
            LoadGeneralCombo(ComboProblemTypes, problemTypes);
        }

        private void LoadGeneralCombo(NSComboBox cmb, string[,] data)
        {
            GenericComboDatasource ds = new GenericComboDatasource();
            // Length counts every cell, so halving it gives the row count only for a two-column
            // array: the four-row table has 8 cells, giving 4 items.
            var max = data.Length / 2;
            for (int i = 0; i < max; i++)
            {
                ds.Add(new GenericComboItem(data[i, 0], data[i, 1]));
            }

            cmb.UsesDataSource = true;
            cmb.DataSource = ds;
            // Shows the first item's display text without selecting it, so SelectedIndex can still
            // be -1 when Send is pressed.
            cmb.StringValue = ds.ValueForIndex(0);
            cmb.Editable = false;
            cmb.Completes = false;
            cmb.VisibleItems = 15;
        }

        private string GetComboSelectionKey(NSComboBox cmb)
        {
            var index = (int)cmb.SelectedIndex;
            var ds = cmb.DataSource as GenericComboDatasource;

            // With no selection made, the key is found by reverse lookup of the displayed text,
            // which covers the initial value set by LoadGeneralCombo.
            if (index == -1)
                return ds.KeyForValue(cmb.StringValue);
            else
                return ds.KeyForIndex(index);
        }

        private TypeOfProblem GetSelectedTypeOfProblem(string key)
        {
            switch (key)
            {
                case "General Technical Problem":
                    return TypeOfProblem.GeneralTechnicalProblem;
                case "Download Errors":
                    return TypeOfProblem.DownloadErrors;
                case "Conversion Issues":
                    return TypeOfProblem.ConversionIssues;
                case "Billing or License Activation":
                    return TypeOfProblem.BillingOrLicenseActivation;
                // Any unmatched key, including null, is reported as a general technical problem.
                default:
                    return TypeOfProblem.GeneralTechnicalProblem;
            }
        }

        private bool Validate()
        {
            // Checks run in order and stop at the first failure with a single critical alert; the
            // attachment is the only optional field.
            if (string.IsNullOrEmpty(TextEmail.StringValue) || 
                string.IsNullOrEmpty(TextSubject.StringValue) || 
                string.IsNullOrEmpty(TextDescription.StringValue))
            {
                Helper.ShowAlert(LocExtension.GetString("AllFieldsRequired"), NSAlertStyle.Critical, false);
                return false;
            }

            // This only checks that an address-like part appears somewhere in the text, matched
            // without regard to case, with a top-level domain of two or more letters.
            if (!Regex.IsMatch(TextEmail.StringValue, @"\b[A-Z0-9\._%-]+@[A-Z0-9-]+\.[A-Z]{2,}\b", RegexOptions.IgnoreCase))
            {
                Helper.ShowAlert(LocExtension.GetString("InvalidEmailFormat"), NSAlertStyle.Critical, false);
                return false;
            }

            // An empty attachment path passes, but a typed path must name an existing file.
            if (!String.IsNullOrEmpty(TextAttachments.StringValue) && !File.Exists(TextAttachments.StringValue))
            {
                Helper.ShowAlert(String.Format(LocExtension.GetString("FileNotFound"), TextAttachments.StringValue), NSAlertStyle.Critical, false);
                return false;
            }

            return true;
        }

        private string GetLog()
        {
            try
            {
                var logger = LogManager.Instance;
                int start;
                int last;

                // Keeps only the newest 50 entries: with 120 entries, start is 70 and last is 120;
                // with 30 entries, all are taken from index 0.
                if (logger.Count > 50)
                {
                    start = logger.Count - 50;
                    last = logger.Count;
                }
                else
                {
                    start = 0;
                    last = logger.Count;
                }

                var log = string.Empty;
                for (int i = start; i < last; i++)
                {
                    // A null entry still adds an empty line.
                    log = log + logger[i]?.ToString() + Environment.NewLine;
                }

                return log;
            }
            catch
            {
                // Any failure while reading the log yields an empty string, so the report is still
                // sent with an empty log attachment.
                return string.Empty;
            }
        }

        #endregion

        #region Actions

        partial void BrowseClicked(NSObject sender)
        {
            if (sender == null)
                return;

            var filters = new string[] { "jpg", "jpeg", "jpe", "jfif", "png", "bmp", "tiff", "gif" };
            var filePath = Helper.ChooseFile(ApplicationSettings.Instance.DefaultDirectory, filters);
            // A cancelled chooser returns an empty path and leaves the current attachment
            // unchanged.
            if (!String.IsNullOrEmpty(filePath))
                TextAttachments.StringValue = filePath;
        }

        partial void CancelClicked(NSObject sender)
        {
            if (sender == null)
                return;

            // Ends the modal session that shows this form.
            NSApplication.SharedApplication.StopModal();
        }

        partial void SendClicked(NSObject sender)
        {
            if (sender == null)
                return;

            //Validate our input
            if (!Validate())
            {
                return;
            }

            //Process information
            FreshdeskClient fd = new FreshdeskClient();
            var attachments = new List<FreshdeskAttachment>();

            //Add report and log files
            var body = ReportingHelper.CreateEmailBody(null, Description);
            // The report and the log are always attached, even when the log is empty.
            attachments.Add(new FreshdeskAttachment("report.html", "text/html", Encoding.UTF8.GetBytes(body)));

            var log = GetLog();
            attachments.Add(new FreshdeskAttachment("log.txt", "text/plain", Encoding.UTF8.GetBytes(log)));

            //Compress and upload trace file if exists
            var tracePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + Path.DirectorySeparatorChar + "trace.txt";
            // Appending .zip gives a path other than the file GetTempFileName itself creates, so
            // FileMode.CreateNew below can create it.
            var traceZip = Path.GetTempFileName() + ".zip";
            if (File.Exists(tracePath))
            {
                // Compress with gzip
                var bytes = File.ReadAllBytes(tracePath);

                // Both streams are disposed before the file is read back, so the compressed data
                // is fully flushed when it is read.
                using (var fs = new FileStream(traceZip, FileMode.CreateNew))
                using (var gs = new GZipStream(fs, CompressionMode.Compress))
                    gs.Write(bytes, 0, bytes.Length);

                // Read zip
                bytes = File.ReadAllBytes(traceZip);

                // Add to attachment
                var traceZipName = "trace.zip";
                // The MIME type is looked up from the .zip extension of the attachment name, not
                // from the gzip content.
                var type = Helper.GetMimeType(Path.GetExtension(traceZipName));
                attachments.Add(new FreshdeskAttachment(traceZipName, type, bytes));
            }

            //Add file if there's any file attached
            if (!string.IsNullOrWhiteSpace(TextAttachments.StringValue) && File.Exists(TextAttachments.StringValue))
            {
                // The path is checked again here; a whitespace-only path is skipped rather than
                // read.
                var bytes = File.ReadAllBytes(TextAttachments.StringValue);
                var fileName = Path.GetFileName(TextAttachments.StringValue);
                var type = Helper.GetMimeType(Path.GetExtension(fileName));
                attachments.Add(new FreshdeskAttachment(fileName, type, bytes));
            }

            //Create new ticket
            var buildNumber = NSBundle.MainBundle.InfoDictionary["CFBundleVersion"].ToString();
            // AppVersion joins the short version and build number, so 2.1 and 45 give 2.1.45; the
            // subject gets a fixed app-name prefix.
            FreshdeskTicket ticket = new FreshdeskTicket()
            {
                UserEmail = TextEmail.StringValue,
                Subject = "TelmeLin: " + TextSubject.StringValue,
                Description = TextDescription.StringValue,
                Attachments = attachments,
                AppVersion = NSBundle.MainBundle.InfoDictionary["CFBundleShortVersionString"]?.ToString() + "." + buildNumber,
                TypeOfProblem = GetSelectedTypeOfProblem(GetComboSelectionKey(ComboProblemTypes)),
                ResponderId = 5007904674,
                Status = TicketStatus.Open
            };

            //Send to FreshDesk and log the event
            try
            {
                // This try only covers starting the task; errors thrown while posting end up in
                // the task and are handled through the IsFaulted check in the continuation.
                CircularProgress.StartAnimation(this);
                CircularProgress.Hidden = LabelProgress.Hidden = false;
                // Send stays disabled while posting so the ticket cannot be submitted twice.
                ButtonSend.Enabled = false;

                Task.Factory.StartNew(() =>
                {
                    fd.PostTicket(ticket);
                }).ContinueWith((Task obj) =>
                {
                    // The continuation runs whether or not posting failed, and because it runs off
                    // the main thread, every UI change is sent back to it.
                    InvokeOnMainThread(() =>
                    {
                        CircularProgress.StopAnimation(this);
                        CircularProgress.Hidden = LabelProgress.Hidden = true;
                        ButtonSend.Enabled = true;

                        if (obj.IsFaulted)
                        {
                            // On failure the form stays open with its inputs intact, so the user
                            // can send again.
                            Helper.ShowAlert(obj.Exception.GetBaseException().Message, NSAlertStyle.Critical, false);
                            return;
                        }

                        // The event is logged and the dialog closed only when the task ended without
                        // an error.
                        LogManager.Instance.Add(new LogItem()
                        {
                            Type = LogItemType.Information,
                            Description = LocExtension.GetString("ReportSentEvent"),
                            Occured = DateTime.Now
                        });

                        // Closes the form only after the ticket was posted and the event logged.
                        NSApplication.SharedApplication.StopModal();
                    });
                });
            }
            catch (Exception)
            {

            }
        }

        #endregion
    }
}
