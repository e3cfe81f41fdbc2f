/*
 * Implements a split download button. The main part runs whichever of two bound commands was
 * chosen last: plain download or flash download. A drop-down toggle lets the user switch between
 * them. Four internal RelayCommands created in the constructor send clicks to private handlers,
 * which set MainAction, forward to DownloadActionCommand or DownloadFlashActionCommand, and close
 * the drop-down. Changing MainAction or either command name recomputes MainActionCaption.
 */
using System.Windows;
using PelsaRex.Instrumentation;
using PelsaRex.UI.Enums;
using PelsaRex.UI.Helpers;

namespace PelsaRex.UI.Controls
{
	/// <summary>
	/// Interaction logic for ActionDropDownButton.xaml
	/// </summary>
	public partial class ActionDropDownButton : UserControlNotifier
	{
		#region DependencyObjects

		public static readonly DependencyProperty CommandParameterProperty = DependencyProperty.Register("CommandParameter", typeof(object), typeof(ActionDropDownButton), new PropertyMetadata());

		public static readonly DependencyProperty DownloadActionCommandProperty = DependencyProperty.Register("DownloadActionCommand", typeof(System.Windows.Input.ICommand), typeof(ActionDropDownButton), new PropertyMetadata());

		public static readonly DependencyProperty DownloadFlashActionCommandProperty = DependencyProperty.Register("DownloadFlashActionCommand", typeof(System.Windows.Input.ICommand), typeof(ActionDropDownButton), new PropertyMetadata());

		/// <summary>
		/// Defaults to the localized download string, so the caption matches the initial DOWNLOAD
		/// action before any setter runs.
		/// </summary>
		public static readonly DependencyProperty MainActionCaptionProperty = DependencyProperty.Register("MainActionCaption", typeof(string), typeof(ActionDropDownButton), new PropertyMetadata(VD.Core.Localization.LocExtension.GetString("Download")));

		public static readonly DependencyProperty ShowDropDownProperty = DependencyProperty.Register("ShowDropDown", typeof(bool), typeof(ActionDropDownButton), new PropertyMetadata());

		/// <summary>
		/// Registered read-only, so only this control can change the selected action, through the
		/// private MainAction setter; MainActionProperty exposes it for binding.
		/// </summary>
		internal static readonly DependencyPropertyKey MainActionKey = DependencyProperty.RegisterReadOnly("MainAction",
			typeof(MainActionOptions), typeof(ActionDropDownButton), new FrameworkPropertyMetadata(MainActionOptions.DOWNLOAD));

		public static readonly DependencyProperty MainActionProperty = MainActionKey.DependencyProperty;

		#endregion

		private string _downloadCommandName = VD.Core.Localization.LocExtension.GetString("Download");

		private string _downloadFlashCommandName = VD.Core.Localization.LocExtension.GetString("FlashDownload");

		public ActionDropDownButton()
		{
			InitializeComponent();

			// All four commands report CanExecute as true; whether any work happens is decided
			// inside the handlers by the bound commands' own CanExecute.
			MainCommand = new RelayCommand(ExecuteMainCommand, param => true);
			DropDownCommand = new RelayCommand(ExecuteDropDownCommand, param => true);
			DownloadFlashCommand = new RelayCommand(ExecuteDownloadFlashCommand, param => true);
			DownloadCommand = new RelayCommand(ExecuteDownloadCommand, param => true);
			// Assigning through the property also runs SetMainActionCaptionProperty, so the
			// caption is filled from the command names.
			MainAction = MainActionOptions.DOWNLOAD;
		}

		public object CommandParameter
		{
			get { return (object)GetValue(CommandParameterProperty); }
			set { SetValue(CommandParameterProperty, value); }
		}

		public System.Windows.Input.ICommand DownloadActionCommand
		{
			get { return (System.Windows.Input.ICommand)GetValue(DownloadActionCommandProperty); }
			set { SetValue(DownloadActionCommandProperty, value); }
		}

		public System.Windows.Input.ICommand DownloadCommand { get; private set; }

		public string DownloadCommandName
		{
			get { return _downloadCommandName; }
			set
			{
				// Only a real change reaches the caption refresh and the notification, and the
				// caption itself changes only if download is the selected action.
				if (this._downloadCommandName != value)
				{
					_downloadCommandName = value;
					SetMainActionCaptionProperty();
					NotifyPropertyChanged("DownloadCommandName");
				}
			}
		}

		public System.Windows.Input.ICommand DownloadFlashActionCommand
		{
			get { return (System.Windows.Input.ICommand)GetValue(DownloadFlashActionCommandProperty); }
			set { SetValue(DownloadFlashActionCommandProperty, value); }
		}

		public System.Windows.Input.ICommand DownloadFlashCommand { get; private set; }

		public string DownloadFlashCommandName
		{
			get { return _downloadFlashCommandName; }
			set
			{
				if (this._downloadFlashCommandName != value)
				{
					_downloadFlashCommandName = value;
					SetMainActionCaptionProperty();
					NotifyPropertyChanged("DownloadFlashCommandName");
				}
			}
		}

		public System.Windows.Input.ICommand DropDownCommand { get; private set; }

		/// <summary>
		/// Every assignment recomputes the caption, even when the value is unchanged.
		/// </summary>
		public MainActionOptions MainAction
		{
			get { return (MainActionOptions)GetValue(MainActionProperty); }
			private set
			{
				SetValue(MainActionKey, value);
				SetMainActionCaptionProperty();
			}
		}

		public string MainActionCaption
		{
			get { return (string)GetValue(MainActionCaptionProperty); }
			set { SetValue(MainActionCaptionProperty, value); }
		}

		public System.Windows.Input.ICommand MainCommand { get; set; }

		public bool ShowDropDown
		{
			get { return (bool)GetValue(ShowDropDownProperty); }
			set { SetValue(ShowDropDownProperty, value); }
		}

		/// <summary>
		/// Runs both from the drop-down item and from the main button. While the drop-down is open
		/// the bound command is skipped, so choosing the item only selects download as the main
		/// action and closes the list. With the list closed, the action is selected and run with
		/// the parameter the command received.
		/// </summary>
		private void ExecuteDownloadCommand(object obj)
		{
			this.MainAction = MainActionOptions.DOWNLOAD;
			if (this.DownloadActionCommand != null && this.DownloadActionCommand.CanExecute(obj) && !ShowDropDown)
			{
				this.DownloadActionCommand.Execute(obj);
			}
			ShowDropDown = false;
		}

		/// <summary>
		/// Mirrors ExecuteDownloadCommand for the flash variant: it selects flash download and runs
		/// DownloadFlashActionCommand only while the drop-down is closed and its CanExecute allows,
		/// then closes the drop-down.
		/// </summary>
		private void ExecuteDownloadFlashCommand(object obj)
		{
			this.MainAction = MainActionOptions.FLASH_DOWNLOAD;
			if (this.DownloadFlashActionCommand != null && this.DownloadFlashActionCommand.CanExecute(obj) && !ShowDropDown)
			{
				this.DownloadFlashActionCommand.Execute(obj);
			}
			ShowDropDown = false;
		}

		private void ExecuteDropDownCommand(object obj)
		{
			this.ShowDropDown = !this.ShowDropDown;
		}

		private void ExecuteMainCommand(object obj)
		{
			// Any value not matched below falls to the download path, so DOWNLOAD is the fallback.
			switch (this.MainAction)
			{
				case MainActionOptions.DOWNLOAD:
				default:
					this.ExecuteDownloadCommand(obj);
					break;

				case MainActionOptions.FLASH_DOWNLOAD:
					this.ExecuteDownloadFlashCommand(obj);
					break;
			}
		}

		/// <summary>
		/// Any value other than DOWNLOAD, such as FLASH_DOWNLOAD, shows the flash command name.
		/// </summary>
		private void SetMainActionCaptionProperty()
		{
			if (MainAction == MainActionOptions.DOWNLOAD)
				this.MainActionCaption = DownloadCommandName;
			else
				this.MainActionCaption = DownloadFlashCommandName;
		}
	}
}
