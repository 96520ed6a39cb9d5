/*
 * Orders RunnablePluginViewModel items for a collection view: lower OrderingPriority first, and
 * for equal priorities by display name compared with StrCmpLogicalW, which gives a natural sort
 * order.
 */
namespace Connecter.ViewModels {
	using System.Collections;

	internal class PluginsComparer : IComparer {
		public static readonly PluginsComparer Instance = new PluginsComparer();

		public int Compare(object x, object y) {
			var xPlugin = (RunnablePluginViewModel)x;
			var yPlugin = (RunnablePluginViewModel)y;
			if (xPlugin.OrderingPriority > yPlugin.OrderingPriority) {
				return 1;
			} else if (xPlugin.OrderingPriority < yPlugin.OrderingPriority) {
				return -1;
			} else {
				return NaturalSortOrder.StrCmpLogicalW(xPlugin.PluginDisplayName, yPlugin.PluginDisplayName);
			}
		}
	}
}
