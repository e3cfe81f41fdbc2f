/*
 * Categories a support ticket can be filed under, including automated bug reports, numbered from
 * one.
 */
namespace PelsaRex.CrispReporting.Core
{
    public enum TicketTypes
    {
        HelpAndSupport = 1,
        PlusFailsToActivate = 2,
        CantDownloadVideo = 3,
        CantDownloadPlaylist = 4,
        CantConvertToMp3 = 5,
        AutomatedBugReport = 6
    }
}
