/*
 * Lets the user pick a folder or a file and stores the chosen path in the bindable Value property.
 * The click handler uses FileBrowse to choose between the Vista-style folder dialog and the
 * Windows Forms OpenFileDialog. Value is overwritten only when the dialog is confirmed, so
 * cancelling keeps the previous path.
 */
using System;
using System.Windows;
using PelsaRex.UI.Controls.VistaDialogs;

namespace PelsaRex.UI.Controls
{
	/// <summary>
	/// Interaction logic for BrowseButton.xaml
	/// </summary>
	public partial class BrowseButton : System.Windows.Controls.UserControl
	{
		public static readonly DependencyProperty valueProperty = DependencyProperty.Register("Value", typeof(string), typeof(BrowseButton));

		public BrowseButton()
		{
			InitializeComponent();
			// File dialogs require the chosen file to exist unless a caller sets this to false.
			this.CheckFileExists = true;
		}

		private void btnBrowse_Click(object sender, RoutedEventArgs e)
		{
			if (!this.FileBrowse)
				this.GetFolder();
			else
				this.GetFile();
		}

		private void GetFolder()
		{
			string path;
			bool success = GetFolderVista(this.Value, out path);
			if (success)
			{
				this.Value = path;
			}
		}

		private void GetFile()
		{
			string path;
			var dr = GetFile(this.Value, out path);
			if (dr == System.Windows.Forms.DialogResult.OK)
			{
				this.Value = path;
			}
		}

		public string Value
		{
			get { return (string)GetValue(valueProperty); }
			set { SetValue(valueProperty, value); }
		}

		public string Filter { get; set; }

		public bool FileBrowse { get; set; }

		public bool CheckFileExists { get; set; }

		/// <summary>
		/// Uses the Windows Forms folder dialog: any result other than OK leaves the output null,
		/// and the raw DialogResult is returned.
		/// </summary>
		public System.Windows.Forms.DialogResult GetFolder(string defaultLocation, out string output)
		{
			var folder = new System.Windows.Forms.FolderBrowserDialog();
			try
			{
				// Any exception thrown while checking the directory is swallowed, which leaves the
				// dialog at its default location.
				if (!String.IsNullOrEmpty(defaultLocation) && System.IO.Directory.Exists(defaultLocation))
				{
					folder.SelectedPath = defaultLocation;
				}
			}
			catch
			{ }

			var dr = folder.ShowDialog();

			switch (dr)
			{
				case System.Windows.Forms.DialogResult.OK:
					output = folder.SelectedPath;
					break;

				default:
					output = null;
					break;
			}
			return dr;
		}

		public bool GetFolderVista(string defaultLocation, out string output)
		{
			// Adds a trailing separator, so C:\Temp becomes C:\Temp\ before it is used as the
			// starting selection.
			if (!String.IsNullOrEmpty(defaultLocation) && !defaultLocation.EndsWith("\\"))
				defaultLocation += "\\";

			var folder = new VistaFolderBrowserDialog();
			folder.Description = "Please select a folder.";
			folder.UseDescriptionForTitle = true;
			folder.SelectedPath = defaultLocation;

			var window = System.Windows.Window.GetWindow(this);

			// The dialog is owned by the hosting window; a cancelled dialog yields an empty string
			// rather than null.
			var OK = folder.ShowDialog(window).Value;

			output = OK ? folder.SelectedPath : string.Empty;

			return OK;
		}

		public System.Windows.Forms.DialogResult GetFile(string defaultLocation, out string output)
		{
			var file = new System.Windows.Forms.OpenFileDialog();
			// Filter is applied only when it is non-empty, and defaultLocation sets the starting
			// directory only if that directory exists.
			file.CheckFileExists = this.CheckFileExists;
			if (!String.IsNullOrEmpty(this.Filter))
			{
				file.Filter = this.Filter;
			}
			try
			{
				if (!String.IsNullOrEmpty(defaultLocation) && System.IO.Directory.Exists(defaultLocation))
				{
					file.InitialDirectory = defaultLocation;
				}
			}
			catch
			{ }

			var dr = file.ShowDialog();

			switch (dr)
			{
				case System.Windows.Forms.DialogResult.OK:
					output = file.FileName;
					break;

				default:
					output = null;
					break;
			}
			return dr;
		}
	}
}
