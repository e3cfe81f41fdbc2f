namespace TelmeLin.Resources
{
	/// <summary>
	/// Fixed texts of the main window's tab status lines: the download tab starts active, every
	/// other tab waits until it is first used.
	/// </summary>
	public static class StringResources
	{
		public const string ControllerStatusActive = "Active";
		public const string ControllerStatusWaiting = "Waiting";
	}
}
