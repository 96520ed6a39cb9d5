/*
 * Shared group descriptions, all with empty names and not collapsable. The IDs and ordering
 * priorities are separate numbers, so the priority value alone decides where a group sits among
 * the others.
 */
namespace Connecter
{
    public static class ToolPluginGroups
    {
        public static readonly GroupDescription Group1 = new GroupDescription(1, string.Empty, 10, GroupCollapseOptions.NotCollapsable);
        public static readonly GroupDescription Group2 = new GroupDescription(2, string.Empty, 20, GroupCollapseOptions.NotCollapsable);
        /// <summary>
        /// SyncQueues has ID 5 but priority 30, which places it between Group2 (priority 20) and
        /// Group3 (priority 40).
        /// </summary>
        public static readonly GroupDescription SyncQueues = new GroupDescription(5, string.Empty, 30, GroupCollapseOptions.NotCollapsable);
        public static readonly GroupDescription Group3 = new GroupDescription(3, string.Empty, 40, GroupCollapseOptions.NotCollapsable);
        public static readonly GroupDescription Group4 = new GroupDescription(4, string.Empty, 50, GroupCollapseOptions.NotCollapsable);

        public static readonly GroupDescription CustomTools = new GroupDescription(100, string.Empty, 10000, GroupCollapseOptions.NotCollapsable);
    }
}
