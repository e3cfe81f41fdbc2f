/*
 * Flag values and a GUID-shaped struct for the browser URL-history interfaces. The query flags sit
 * at 0x10000 and above, apart from the per-entry flags at 1 and 2, so the two sets never share a
 * bit.
 */
namespace PelsaRex.Instrumentation.Cache.IEHistory
{
    public enum ADDURL_FLAG : uint
    {
        ADDURL_ADDTOHISTORYANDCACHE = 0,
        ADDURL_ADDTOCACHE = 1
    }

    public enum STATURLFLAGS : uint
    {
        STATURLFLAG_ISCACHED = 0x00000001,
        STATURLFLAG_ISTOPLEVEL = 0x00000002
    }

    public enum STATURL_QUERYFLAGS : uint
    {
        STATURL_QUERYFLAG_ISCACHED = 0x00010000,
        STATURL_QUERYFLAG_NOURL = 0x00020000,
        STATURL_QUERYFLAG_NOTITLE = 0x00040000,
        STATURL_QUERYFLAG_TOPLEVEL = 0x00080000
    }

    public struct UUID
    {
        public int Data1;
        public short Data2;
        public short Data3;
        public byte[] Data4;
    }
}
