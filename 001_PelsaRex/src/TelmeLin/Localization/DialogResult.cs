namespace VD.Core.Localization
{
	/// <summary>
	/// The answer a modal window of the app gives as its stop code (StopModalWithCode), numbered
	/// as on Windows, but Cancel is an alert's second button (1001, as Helper.ShowConfirmationAlert
	/// answers), which the sharing window's retry question compares against.
	/// </summary>
	public enum DialogResult
	{
		None = 0,
		OK = 1,
		Ok = OK,
		Cancel = 1001,
		Abort = 3,
		Retry = 4,
		Ignore = 5,
		Yes = 6,
		No = 7
	}
}
