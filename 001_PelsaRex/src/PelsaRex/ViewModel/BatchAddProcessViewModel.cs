/*
 * Holds the progress state of a batch add dialog and lets the user cancel it. A caller sets
 * ProgressMax and then feeds ProgressValue. Each value change raises a change notification and
 * rebuilds the localized ProgressInfo text from both numbers. The cancel command marks the dialog
 * negative and canceled, then raises CancelPressed.
 */
using GameAnalyticsSDK.Net;
using VD.Core.Localization;
using PelsaRex.Instrumentation;
using System;
using System.Text;
using System.Windows.Input;
using PelsaRex.UI.Windows;

namespace PelsaRex.ViewModel
{
    public class BatchAddProcessViewModel : CustomDialogViewModel, ICancelViewModel
    {
        #region Construction

        /// <summary>
        /// Commands are created here so the cancel binding exists as soon as the dialog does;
        /// IsCanceled stays false until ExecuteCancelDialog runs.
        /// </summary>
        public BatchAddProcessViewModel()
        {
            IsCanceled = false;
            InitCommands();
        }

        #endregion

        #region ICancelViewModel Members

        public event EventHandler CancelPressed;

        public ICommand CancelDialogCommand {get; private set;}
        public bool IsCanceled {get; private set;}

        #endregion

        #region Private fields

        public string _progressInfo;
        public int  _progressMax;
        public int  _progressMin;
        public int  _progressValue;

        #endregion

        #region Public properties

        public string ProgressInfo
        {
            get
            {
                return _progressInfo;
            }

            set
            {
                // The equality check suppresses a notification when the same text is assigned
                // again.
                if (_progressInfo != value)
                {
                    _progressInfo = value;
                    NotifyPropertyChanged("ProgressInfo");
                }
            }
        }

        public int ProgressMax
        {
            get
            {
                return _progressMax;
            }
            set
            {
                if (_progressMax != value)
                {
                    _progressMax = value;
                    NotifyPropertyChanged("ProgressMax");
                }
            }
        }

        public int ProgressMin
        {
            get
            {
                return _progressMin;
            }
            set
            {
                if (_progressMin != value)
                {
                    _progressMin = value;
                    NotifyPropertyChanged("ProgressMin");
                }
            }
        }

        public int ProgressValue
        {
            get
            {
                return _progressValue;
            }
            set
            {
                // ProgressInfo is rebuilt only here, reading the current ProgressMax, so
                // ProgressMax must be set before values arrive. For example, Max 10 and then Value
                // 3 passes 3 and 10 to the BatchProcessState format. Reassigning the same value
                // leaves the text unchanged.
                if (_progressValue != value)
                {
                    _progressValue = value;
                    NotifyPropertyChanged("ProgressValue");
                    ProgressInfo = string.Format(LocExtension.GetString("BatchProcessState"), ProgressValue, ProgressMax);
                    return;
                }
            }
        }
        #endregion

        #region Private methods

        private void ExecuteCancelDialog(object param)
        {
            // State is set before the event fires, so CancelPressed handlers already see
            // IsCanceled true and a negative result.
            Result = DialogResult.Negative;
            IsCanceled = true;
            CancelPressed?.Invoke(this, new System.EventArgs());
        }

        private void InitCommands()
        {
            // The predicate returns true, so cancel can always execute.
            CancelDialogCommand = new RelayCommand(new Action<object>(ExecuteCancelDialog), param => true);
        }
        #endregion
    }
}
