/*
 * Ticket states pinned to explicit numbers 2 through 5, which casts return.
 */
namespace TelmeLin.FreshDeskReporting {
    public enum TicketStatus {
        Open = 2,
        Pending = 3,
        Resolved = 4,
        Closed = 5
    }
}
