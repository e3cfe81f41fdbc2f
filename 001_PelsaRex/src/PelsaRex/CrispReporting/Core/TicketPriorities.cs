/*
 * Ticket priority levels from low to urgent, valued one to four.
 */
namespace PelsaRex.CrispReporting.Core
{
    public enum TicketPriorities
    {
        Low = 1,
        Medium = 2,
        High = 3,
        Urgent = 4
    }
}
