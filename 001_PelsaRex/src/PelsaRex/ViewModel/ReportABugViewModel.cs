/*
 * Collects a bug report from a dialog (contact details, problem type, short and long description,
 * optional screenshot) and posts it as a support ticket. The send command runs on a background
 * task. Validate checks the fields first. Then a PDF report (or an HTML fallback), the last 50 log
 * entries, an optional trace file and the screenshot are gathered as attachments, and the ticket
 * is posted through the CrispClient singleton. IsBusy changes and the final OkPressed go through
 * the main window's dispatcher. Validation and posting failures are logged, sent as analytics
 * error events and shown as a balloon tip. Read failures for optional attachments only produce an
 * analytics event.
 */
using GameAnalyticsSDK.Net;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web;
using System.Windows;
using System.Windows.Input;
using VD.Core.Common;
using VD.Core.ErrorManagement;
using VD.Core.Localization;
using VD.Core.Models;
using PelsaRex.CrispReporting.Core;
using PelsaRex.CrispReporting.Crisp;
using PelsaRex.Entities;
using PelsaRex.FreshdeskReporting;
using PelsaRex.Instrumentation;
using PelsaRex.UI.Helpers;
using PelsaRex.UI.Windows;
using ToolTipIcon = System.Windows.Forms.ToolTipIcon;

namespace PelsaRex.ViewModel
{
    public class ReportABugViewModel: CustomDialogViewModel, IOkCancelViewModel, ICancelViewModel
    {
        #region Private Fields

        private string _attachment;
        private string _description;
        private bool _editName;
        private string _email;
        private string _name;
        private bool _includeLog;

        private Visibility _isBusy;

        /// <summary>
        /// Used only for its Dispatcher, to move IsBusy changes and OkPressed onto the window's
        /// thread.
        /// </summary>
        private MainWindow MainWindow;

        /// <summary>
        /// Compared against the lowercased extension, so "PHOTO.PNG" is accepted as ".png".
        /// </summary>
        private readonly string[] imageExtensions = { ".jpg", ".jpeg", ".jpe", ".jfif", ".png", ".bmp", ".tiff", ".gif" };

        #endregion

        public event EventHandler CancelPressed;
        public event EventHandler OkPressed;

        #region Properties

        /// <summary>
        /// Hidden while the form is idle and Visible while a send is in progress; every change made
        /// from the send path goes through the dispatcher.
        /// </summary>
        public Visibility IsBusy
        {
            get => _isBusy;
            set
            {
                _isBusy = value;
                NotifyPropertyChanged("IsBusy");
            }
        }

        public string Attachment
        {
            get => _attachment;
            set
            {
                // A path with any other extension clears the attachment. The notification appears
                // only when a non-empty path was rejected, so assigning an empty string (extension
                // "") clears silently.
                var extension = Path.GetExtension(value).ToLower();
                if (!imageExtensions.Contains(extension))
                {
                    _attachment = string.Empty;
                    NotifyPropertyChanged("Attachment");
                    if (!string.IsNullOrEmpty(value))
                    {
                        UIHelper.ShowNotificationMessage(LocExtension.GetString("Only image files allowed"));
                    }
                    return;
                }

                _attachment = value;
                NotifyPropertyChanged("Attachment");
            }
        }

        public ICommand CancelDialogCommand { get; private set; }

        public string Description
        {
            get => _description;
            set
            {
                _description = value;
                NotifyPropertyChanged("Description");
            }
        }

        public bool EditName
        {
            get => _editName;
            set
            {
                _editName = value;
                NotifyPropertyChanged("EditName");
            }
        }

        public string Email
        {
            get => _email;
            set
            {
                _email = value;
                NotifyPropertyChanged("Email");
            }
        }

        public string Name
        {
            get => _name;
            set
            {
                _name = value;
                NotifyPropertyChanged("Name");
            }
        }

        public bool IncludeLog
        {
            get => _includeLog;
            set
            {
                _includeLog = value;
                NotifyPropertyChanged("IncludeLog");
            }
        }

        private List<GenericComboItem> _problemTypes;
        public List<GenericComboItem> ProblemTypes
        {
            get => _problemTypes;
            set
            {
                _problemTypes = value;
                NotifyPropertyChanged("ProblemTypes");
            }
        }

        private string _selectedProblemType;
        public string SelectedProblemType
        {
            get => _selectedProblemType;
            set
            {
                _selectedProblemType = value;
                NotifyPropertyChanged("SelectedProblemType");
            }
        }

        public ICommand OkDialogCommand { get; private set; }

        private string _shortDescription;
        public string ShortDescription
        {
            get => _shortDescription;
            set
            {
                _shortDescription = value;
                NotifyPropertyChanged("ShortDescription");
            }
        }

        private Cursor _windowCursor;
        public Cursor WindowCursor
        {
            get => _windowCursor;
            set
            {
                _windowCursor = value;
                NotifyPropertyChanged("WindowCursor");
            }
        }
        #endregion

        /// <summary>
        /// An empty typeOfProblem falls back to a fixed key; when the ticket is built,
        /// SelectedProblemType is used to index _typeOfProblems.
        /// </summary>
        public ReportABugViewModel(MainWindow mainWindow
            , string shortDescription = ""
            , string description = ""
            , string typeOfProblem = ""
            )
            : base()
        {
            OkDialogCommand = new RelayCommand(ExecuteSendCommand, param => true);
            CancelDialogCommand = new RelayCommand(ExecuteCancelCommand, param => true);

            // InitProblemTypes also fills _typeOfProblems, which the send task reads, so it must
            // run before any send.
            ProblemTypes = InitProblemTypes();

            IncludeLog = true;
            WindowCursor = Cursors.Arrow;
            EditName = true;
            MainWindow = mainWindow;
            MainWindow.Dispatcher.Invoke(() =>
            {
                IsBusy = Visibility.Hidden;
            });

            ShortDescription = shortDescription;
            Description = description;
            SelectedProblemType = string.IsNullOrEmpty(typeOfProblem) ? "General Technical Problem" : typeOfProblem;
        }

        /// <summary>
        /// Gets the version of appropriate assembly from the WPF application resources information. Please, do not use Assembly.GetExecutingAssembly().GetName().Version property
        /// because it does not corresponds to WPF resources information. 
        /// </summary>
        /// <value>The version of the main application.</value>
        private string MainAppVersion
        {
            get
            {
                // Serves as the fallback if the resource assembly name has no version part.
                var appVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
                var assem = Application.ResourceAssembly.FullName;
                const string verMark = "Version=";
                // For a full name of the form "Name, Version=x, Culture=...", the text x between
                // "Version=" and the next comma is returned; if no comma follows, the rest of the
                // string is kept.
                var verIndex = assem.IndexOf(verMark);
                if (verIndex >= 0)
                {
                    appVersion = assem.Substring(verIndex + verMark.Length);
                    var sepIndex = appVersion.IndexOf(',');
                    if (sepIndex >= 0)
                    {
                        appVersion = appVersion.Substring(0, sepIndex);
                    }
                }
                return appVersion;
            }
        }

        private void ExecuteCancelCommand(object param)
        {
            // This dialog has no disable-notification variant, so cancelling always gives
            // Negative.
            Result = DialogResult.Negative;
            CancelPressed?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Returns as soon as the task is started; the dialog stays busy until the task either
        /// succeeds or resets IsBusy on failure.
        /// </summary>
        private async void ExecuteSendCommand(object param)
        {
            MainWindow.Dispatcher.Invoke(() =>
            {
                IsBusy = Visibility.Visible;
            });

            // Creating the task and calling Start runs the body on the thread pool, so file reads
            // and the network post do not block the window.
            var execSendCommand = new Task(() =>
            {
                try
                {
                    // Validate hides the busy indicator itself before throwing, so this catch only
                    // reports the message and stops the send.
                    Validate();
                }
                catch (Exception ex)
                {
                    GameAnalytics.AddErrorEvent(EGAErrorSeverity.Error, $"ReportABugTabViewModel.ExecuteSendCommand: {ex.Message}", null);
                    ShowReportABugNotification(ex.Message, LogItemType.Error, ToolTipIcon.Error);
                    return;
                }

                // The wait cursor is set only after validation passes, so a rejected form never
                // shows it.
                WindowCursor = Cursors.Wait;

                var crisp = CrispClient.Instance;
                var attachments = new List<TicketAttachment>();

                // Report
                try
                {
                    // If PDF generation throws, an HTML body built from the same inputs is
                    // attached instead, so the ticket still carries a report.
                    var reportContent = ReportingHelper.CreatePdfReport(null, Description);
                    attachments.Add(new TicketAttachment("report.pdf", "application/pdf", reportContent));
                }
                catch (Exception ex) // Resolving VD-483 - failed to save pdf file
                {
                    GameAnalytics.AddErrorEvent(EGAErrorSeverity.Error, $"ReportABugTabViewModel.ExecuteSendCommand: {ex.Message}", null);
                    var html = ReportingHelper.CreateEmailBody(null, Description);
                    attachments.Add(new TicketAttachment("report.html", "text/html", Encoding.UTF8.GetBytes(html)));
                }

                // Log
                var logContent = GetLog();
                // GetLog swallows its own errors, so a log attachment is always added, possibly
                // empty.
                attachments.Add(new TicketAttachment("log.txt", "text/plain", Encoding.UTF8.GetBytes(logContent)));

                // Trace if exists
                var loc = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                // The trace file is looked for beside the executing assembly; a read failure only
                // drops this attachment.
                var traceFile = loc + "\\" + "trace.txt";

                if (File.Exists(traceFile))
                {
                    try
                    {
                        var trace = File.ReadAllBytes(traceFile);
                        attachments.Add(new TicketAttachment("trace.txt", "text/plain", trace));
                    }
                    catch (Exception ex)
                    {
                        GameAnalytics.AddErrorEvent(EGAErrorSeverity.Error, $"ReportABugTabViewModel.ExecuteSendCommand: {ex.Message}", null);
                    }
                }

                // Screenshot if exists
                if (!string.IsNullOrWhiteSpace(Attachment))
                {
                    if (File.Exists(Attachment))
                    {
                        try
                        {
                            // The MIME type is taken from the file name's extension; a missing
                            // file or a read failure just leaves the screenshot out.
                            var screenshotContent = File.ReadAllBytes(Attachment);
                            var screenshotFilename = Path.GetFileName(Attachment);
                            var mime = MimeMapping.GetMimeMapping(screenshotFilename);
                            attachments.Add(new TicketAttachment(screenshotFilename, mime, screenshotContent));
                        }
                        catch (Exception ex)
                        {
                            GameAnalytics.AddErrorEvent(EGAErrorSeverity.Error, $"ReportABugTabViewModel.ExecuteSendCommand: {ex.Message}", null);
                        }
                    }
                }

                // Send
                var ticket = new SupportTicket()
                {
                    From = Email,
                    Subject = "TelmeLin: " + ShortDescription,
                    Name = Name,
                    Message = Description,
                    Attachments = attachments,
                    AppVersion = MainAppVersion,
                    Type = _typeOfProblems[SelectedProblemType],
                    ResponderId = 5007904674ul
                };

                try
                {
                    // A posting failure is reported to the user and leaves the dialog open.
                    crisp.PostTicket(ticket);
                }
                catch (Exception ex)
                {
                    GameAnalytics.AddErrorEvent(EGAErrorSeverity.Error, $"ReportABugTabViewModel.ExecuteSendCommand: {ex.Message}", null);
                    // The cursor and busy indicator are restored while Result stays unset and
                    // OkPressed is not raised, so the user can edit the form and send again.
                    WindowCursor = Cursors.Arrow;
                    ShowReportABugNotification(ex.Message, LogItemType.Error, ToolTipIcon.Error);
                    MainWindow.Dispatcher.Invoke(() =>
                    {
                        IsBusy = Visibility.Hidden;
                    });
                    return;
                }

                // Result is set on the worker thread before OkPressed is raised on the dispatcher,
                // so handlers see Positive.
                Result = DialogResult.Positive;

                WindowCursor = Cursors.Arrow;
                LogManager.Instance.Add(new LogItem()
                {
                    Type = LogItemType.Error,
                    Description = LocExtension.GetString("ReportSentEvent"),
                    Occured = DateTime.Now
                });

                ShowReportABugNotification(LocExtension.GetString("ReportSentEvent"), LogItemType.Error, ToolTipIcon.Info);

                // Hiding the busy indicator and raising OkPressed happen in one dispatcher call on
                // the window's thread, so a handler can close the window directly.
                MainWindow.Dispatcher.Invoke(() =>
                {
                    IsBusy = Visibility.Hidden;
                    OkPressed?.Invoke(this, new EventArgs());
                });
            });

            execSendCommand.Start();
        }

        /// <summary>
        /// Fills the activity log.
        /// </summary>
        /// <param name="report">The report.</param>
        private void FillActivityLog(IBugReport report)
        {
            // Copies the same window of at most the last 50 entries that GetLog uses into a new
            // report.ActivityLog. Any previous list is replaced. An exception leaves the list
            // partly filled and is swallowed.
            try
            {
                var lm = LogManager.Instance;
                int start;
                int end;
                if (lm.Count > 50)
                {
                    start = lm.Count - 50;
                    end = lm.Count;
                }
                else
                {
                    start = 0;
                    end = lm.Count;
                }
                report.ActivityLog = new SerializableList<string>();
                for (var i = start; i < end; i++)
                {
                    report.ActivityLog.Add(lm[i].ToString());
                }
            }
            catch
            {
                // ignore exceptions for now
            }
        }

        private string GetLog()
        {
            try
            {
                var lm = LogManager.Instance;
                int start;
                int end;
                // Example: with 120 entries, start is 70 and end is 120, so entries 70 to 119 are
                // joined, each followed by a newline. With no entries the loop is skipped and an
                // empty string is returned.
                if (lm.Count > 50)
                {
                    start = lm.Count - 50;
                    end = lm.Count;
                }
                else
                {
                    start = 0;
                    end = lm.Count;
                }

                var s = string.Empty;
                for (var i = start; i < end; i++)
                {
                    s = s + lm[i].ToString() + Environment.NewLine;
                }

                return s;
            }
            catch (Exception ex)
            {
                // On any exception an analytics error is recorded and an empty log is returned
                // instead.
                GameAnalytics.AddErrorEvent(EGAErrorSeverity.Error, $"ReportABugTabViewModel.ExecuteSendCommand: {ex.Message}", null);

                return string.Empty;
            }
        }

        /// <summary>
        /// Maps each combo item's Code, which is the localized text of an enum value, back to that
        /// value. It also holds UnhandledException, which has no combo item.
        /// </summary>
        private Dictionary<string, PelsaRex.FreshdeskReporting.TypeOfProblem> _typeOfProblems;

        /// <summary>
        /// Each item's Code is produced by the same GetLocalizedText call as a key of
        /// _typeOfProblems, so a selected Code can be turned into the ticket's Type.
        /// </summary>
        private List<GenericComboItem> InitProblemTypes()
        {
            var types = new List<GenericComboItem>
            {
                new GenericComboItem()
                {
                    Name = LocExtension.GetString("GeneralProblem"),
                    Code = EnumHelper.GetLocalizedText(PelsaRex.FreshdeskReporting.TypeOfProblem.GeneralTechnicalProblem)
                },

                new GenericComboItem()
                {
                    Name = LocExtension.GetString("LicensingProblem"),
                    Code = EnumHelper.GetLocalizedText(PelsaRex.FreshdeskReporting.TypeOfProblem.BillingOrLicenseActivation)
                },

                new GenericComboItem()
                {
                    Name = LocExtension.GetString("DownloadProblem"),
                    Code = EnumHelper.GetLocalizedText(PelsaRex.FreshdeskReporting.TypeOfProblem.DownloadErrors)
                },

                new GenericComboItem()
                {
                    Name = LocExtension.GetString("ConversionProblem"),
                    Code = EnumHelper.GetLocalizedText(PelsaRex.FreshdeskReporting.TypeOfProblem.ConversionIssues)
                },

                new GenericComboItem()
                {
                    Name = LocExtension.GetString("FeatureSuggestion"),
                    Code = EnumHelper.GetLocalizedText(PelsaRex.FreshdeskReporting.TypeOfProblem.FeatureSuggestion)
                },

                new GenericComboItem()
                {
                    Name = LocExtension.GetString("SuggestNewVideoSite"),
                    Code = EnumHelper.GetLocalizedText(PelsaRex.FreshdeskReporting.TypeOfProblem.SuggestNewVideoSite)
                }
            };

            _typeOfProblems = new Dictionary<string, PelsaRex.FreshdeskReporting.TypeOfProblem>
            {
                { EnumHelper.GetLocalizedText(PelsaRex.FreshdeskReporting.TypeOfProblem.GeneralTechnicalProblem), PelsaRex.FreshdeskReporting.TypeOfProblem.GeneralTechnicalProblem },
                { EnumHelper.GetLocalizedText(PelsaRex.FreshdeskReporting.TypeOfProblem.DownloadErrors), PelsaRex.FreshdeskReporting.TypeOfProblem.DownloadErrors },
                { EnumHelper.GetLocalizedText(PelsaRex.FreshdeskReporting.TypeOfProblem.ConversionIssues), PelsaRex.FreshdeskReporting.TypeOfProblem.ConversionIssues },
                { EnumHelper.GetLocalizedText(PelsaRex.FreshdeskReporting.TypeOfProblem.BillingOrLicenseActivation), PelsaRex.FreshdeskReporting.TypeOfProblem.BillingOrLicenseActivation },
                { EnumHelper.GetLocalizedText(PelsaRex.FreshdeskReporting.TypeOfProblem.FeatureSuggestion), PelsaRex.FreshdeskReporting.TypeOfProblem.FeatureSuggestion },
                { EnumHelper.GetLocalizedText(PelsaRex.FreshdeskReporting.TypeOfProblem.SuggestNewVideoSite), PelsaRex.FreshdeskReporting.TypeOfProblem.SuggestNewVideoSite },
                { EnumHelper.GetLocalizedText(PelsaRex.FreshdeskReporting.TypeOfProblem.UnhandledException), PelsaRex.FreshdeskReporting.TypeOfProblem.UnhandledException },
            };

            return types;
        }

        private void Validate()
        {
            // Fails when any of Email, ShortDescription, Description or Name is null or empty; the
            // thrown message is localized text that the send task shows to the user.
            if (!(!string.IsNullOrEmpty(Email)
                && !string.IsNullOrEmpty(ShortDescription)
                && !string.IsNullOrEmpty(Description))
                || string.IsNullOrEmpty(Name))
            {
                MainWindow.Dispatcher.Invoke(() =>
                {
                    IsBusy = Visibility.Hidden;
                });
                throw new Exception(LocExtension.GetString("AllFieldsRequired"));
            }

            // Case-insensitive search for a local part, "@", one domain label, a dot and at least
            // two letters. The pattern is not anchored, so a match anywhere inside Email passes,
            // and a domain without a dot fails.
            if (!Regex.IsMatch(Email, @"\b[A-Z0-9\._%-]+@[A-Z0-9-]+\.[A-Z]{2,}\b", RegexOptions.IgnoreCase))
            {
                MainWindow.Dispatcher.Invoke(() =>
                {
                    IsBusy = Visibility.Hidden;
                });
                throw new Exception(LocExtension.GetString("InvalidEmailFormat"));
            }
        }

        /// <summary>
        /// Adds the message to the log with the given type and shows it as a balloon tip with a
        /// fixed title through the application object. Application.Current must therefore be the
        /// App class.
        /// </summary>
        public void ShowReportABugNotification(string notifyMessage, LogItemType logType, ToolTipIcon toolTip)
        {
            LogManager.Instance.Add(new LogItem()
            {
                Type = logType,
                Occured = DateTime.Now,
                TaskEventType = TaskEventType.None,
                Description = notifyMessage
            });
            {
                ((App)Application.Current).DisplayBalloonTip("TelmeLin", notifyMessage, toolTip);
            }
        }
    }
}
