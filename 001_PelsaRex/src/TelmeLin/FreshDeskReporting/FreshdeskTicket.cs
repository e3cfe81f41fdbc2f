using System.Collections.Generic;

namespace TelmeLin.FreshDeskReporting
{
	/// <summary>
	/// A problem report for the support desk.
	/// </summary>
	public class FreshdeskTicket
	{
		public string UserEmail { get; set; }
		public string Subject { get; set; }
		public string Description { get; set; }
		public List<FreshdeskAttachment> Attachments { get; set; } = new List<FreshdeskAttachment> ();
		public string AppVersion { get; set; }
		public TypeOfProblem TypeOfProblem { get; set; }

		/// <summary>
		/// The support agent the ticket is assigned to (see FreshdeskAgents).
		/// </summary>
		public long ResponderId { get; set; }
		public TicketStatus Status { get; set; }
	}
}
