using System;
using VD.Core.ErrorManagement;

namespace TelmeLin.FreshDeskReporting
{
	/// <summary>
	/// Client of the support desk. No support service is set up in this build, so no ticket is
	/// sent: PostTicket says so in the event log and throws, and the caller handles that failure.
	/// </summary>
	public class FreshdeskClient
	{
		public const string NotSentMessage = "No support service is set up in this build: the problem report was not sent.";

		/// <exception cref="NotSupportedException">Always: the ticket cannot be sent.</exception>
		public void PostTicket (FreshdeskTicket ticket)
		{
			if (ticket == null)
				throw new ArgumentNullException (nameof (ticket));

			LogManager.Instance.Add (new LogItem {
				Type = LogItemType.Error,
				Description = NotSentMessage + " (" + ticket.Subject + ")",
				Occured = DateTime.Now
			});
			throw new NotSupportedException (NotSentMessage);
		}
	}
}
