/*
 * Holds a named double-click priority, built from 1, for the gallery-view command.
 */
using JetBrains.Annotations;

namespace Connecter.Model.Items
{
	public	static class ItemsContextMenuMouseDoubleClickPriorities
	{
		public static Connecter.Priority ViewGallery = new Connecter.Priority(1);
	}
}
