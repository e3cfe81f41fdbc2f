/*
 * Licence tiers used in support reports, numbered from one, so a default zero matches no member.
 */
namespace PelsaRex.CrispReporting.Core
{
    public enum LicenceVersion
    {
        Free = 1,
        Plus = 2
    }
}
