/*
 * Abstraction for posting a support ticket to a help desk service.
 */
namespace PelsaRex.CrispReporting.Core
{
    public interface ISupportClient
    {
        void PostTicket(SupportTicket ticket);
    }
}
