/*
 * Base view model for dialogs: it holds the dialog outcome, which derived classes set and which
 * raises a change notification for bindings.
 */
using VD.Core.Common;
using VD.Core.ErrorManagement;
using PelsaRex.Instrumentation;
using PelsaRex.UI.Helpers;

namespace PelsaRex.ViewModel
{
	public class CustomDialogViewModel : Notifier
    {
        #region Members

        protected static Logger _logger = Logger.Instance;

		#endregion
		
		#region Properties

        private UI.Windows.DialogResult _result;

        #region Result

        public UI.Windows.DialogResult Result
        {
            get { return _result; }
            protected set
            {
                // Because of this equality check, assigning the same result again raises no
                // notification.
                if (_result != value)
                {
                    _result = value;
                    NotifyPropertyChanged("Result");
                }
            }
        }

        #endregion

        #endregion
    }
}
