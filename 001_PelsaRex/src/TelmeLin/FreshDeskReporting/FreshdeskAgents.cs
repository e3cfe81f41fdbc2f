/*
 * Holds two Freshdesk agent IDs as unsigned 64-bit constants.
 */
namespace TelmeLin.FreshDeskReporting {
    public static class FreshdeskAgents {
        public const ulong DiogoGouveia = 5007904674;
        public const ulong AlexanderSemenov = 5000104760;
    }
}
