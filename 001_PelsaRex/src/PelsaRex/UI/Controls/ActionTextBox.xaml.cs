/*
 * Wraps a text box with an action button and a clear button. Pressing Return or the action button
 * raises the Action event and then runs ActionCommand with the current text. Edits keep ActionText
 * in sync and show the clear button only while there is text.
 */
using System;
using System.Windows;
using System.Windows.Input;
using PelsaRex.UI.Helpers;

namespace PelsaRex.UI.Controls
{
	/// <summary>
	/// Interaction logic for ActionTextBox.xaml
	/// </summary>
	public partial class ActionTextBox : UserControlNotifier
	{
		public static readonly DependencyProperty ActionCommandProperty = DependencyProperty.Register("ActionCommand", typeof(System.Windows.Input.ICommand), typeof(ActionTextBox), new PropertyMetadata());

		public static readonly DependencyProperty ActionTextProperty = DependencyProperty.Register("ActionText", typeof(string), typeof(ActionTextBox), new PropertyMetadata());

		public event EventHandler Action;

		public ActionTextBox()
		{
			InitializeComponent();
		}

		public System.Windows.Input.ICommand ActionCommand
		{
			get { return (System.Windows.Input.ICommand)GetValue(ActionCommandProperty); }
			set { SetValue(ActionCommandProperty, value); }
		}

		public string ActionText
		{
			get { return (string)GetValue(ActionTextProperty); }
			set { SetValue(ActionTextProperty, value); }
		}

		private void ExecuteAction()
		{
			// Subscribers are notified before the command runs, and the command is run with
			// ActionText as its parameter only if its CanExecute accepts that text.
			if (Action != null)
				Action(this, new EventArgs());

			if (ActionCommand != null)
			{
				if (ActionCommand.CanExecute(ActionText))
					ActionCommand.Execute(ActionText);
			}
		}

		private void btnAction_Click(object sender, RoutedEventArgs e)
		{
			this.ExecuteAction();
		}

		private void txtInput_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return)
				this.ExecuteAction();
		}

		private void txtActionText_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
		{
			var txt = (System.Windows.Controls.TextBox)sender;
			this.ActionText = txt.Text;

			// Toggles only on the change between empty and non-empty text. The right padding
			// widens from 32 to 64 so typed text does not run under the visible clear button.
			if (!string.IsNullOrEmpty(this.ActionText) && this.btnClose.Visibility == System.Windows.Visibility.Collapsed)
			{
				this.btnClose.Visibility = System.Windows.Visibility.Visible;
				this.txtActionText.Padding = new Thickness(0, 0, 64, 0);
			}
			else if (string.IsNullOrEmpty(this.ActionText) && this.btnClose.Visibility == System.Windows.Visibility.Visible)
			{
				this.btnClose.Visibility = System.Windows.Visibility.Collapsed;
				this.txtActionText.Padding = new Thickness(0, 0, 32, 0);
			}
		}

		private void btnClose_Click(object sender, RoutedEventArgs e)
		{
			// Clearing the text also fires the text-changed handler; afterwards the command is run
			// with null as its parameter instead of text.
			this.txtActionText.Text = string.Empty;
			this.btnClose.Visibility = System.Windows.Visibility.Collapsed;
			this.txtActionText.Padding = new Thickness(0, 0, 32, 0);
			if (this.ActionCommand != null)
				this.ActionCommand.Execute(null);
		}
	}
}
