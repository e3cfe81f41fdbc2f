/*
 * Numeric help desk agent ids, held as unsigned 64-bit constants.
 */
namespace PelsaRex.FreshdeskReporting
{
    public static class FreshdeskAgents
    {
        public const ulong CaldeTro = 5007904674UL;
        public const ulong CyroNo = 5000104760UL;
    }
}
