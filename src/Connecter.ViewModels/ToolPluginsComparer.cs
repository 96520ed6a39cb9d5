/*
 * Sorts tool plugin view models by ascending ordering priority, then by display name in logical
 * order.
 */
using System.Collections;

namespace Connecter.ViewModels
{
    internal class ToolPluginsComparer : IComparer
    {
        public int Compare(object x, object y)
        {
            var v0 = (ToolPluginViewModel)x;
            var v1 = (ToolPluginViewModel)y;

            if (v0.OrderingPriority > v1.OrderingPriority)
                return 1;

            if (v0.OrderingPriority < v1.OrderingPriority)
                return -1;

            // Reached only on equal priorities; StrCmpLogicalW compares digit runs numerically, so
            // "Tool2" sorts before "Tool10".
            return NaturalSortOrder.StrCmpLogicalW(v0.PluginDisplayName, v1.PluginDisplayName);
        }
    }
}
