/*
 * Source-control revision number, held as a compile-time string constant.
 */
namespace PelsaRex.SVN
{
    public static class RevisionInfo
    {
        public const string RevisionNumber = "4500";
    }
}
