// Stand-in for the support desk service, which is not rebuilt: no ticket is sent.
using System;
using VD.Core.ErrorManagement;

namespace TelmeLin.FreshDeskReporting
{
	/// <summary>
	/// Client of the support desk: PostTicket says in the event log that the ticket was not sent
	/// and throws, and the caller handles that failure.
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
