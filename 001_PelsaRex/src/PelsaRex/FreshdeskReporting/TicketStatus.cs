/*
 * Help desk ticket states numbered from two, so zero and one match no member.
 */
namespace PelsaRex.FreshdeskReporting
{
    public enum TicketStatus
    {
        Open = 2,
        Pending = 3,
        Resolved = 4,
        Closed = 5
    }
}
