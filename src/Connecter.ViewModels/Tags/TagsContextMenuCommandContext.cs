/*
 * Holds the tag tree node views that a tags context menu acts on and yields their tags.
 */
using Connecter.Model.BusinessObjects;
using Connecter.UI;
using System.Collections.Generic;
using System.Linq;

namespace Connecter.ViewModels.Tags
{
	class TagsContextMenuCommandContext
	{
		public IEnumerable<ITagTreeNodeView> TagViews { get; private set; }

		public TagsContextMenuCommandContext(IEnumerable<ITagTreeNodeView> tagViews)
		{
			TagViews = tagViews;
		}

		/// <summary>
		/// Copies into an array, so enumerating the result repeatedly does not rerun the
		/// projection.
		/// </summary>
		public IEnumerable<ITag> GetTags() => TagViews.Select(v => v.Tag).ToArray();
	}
}
