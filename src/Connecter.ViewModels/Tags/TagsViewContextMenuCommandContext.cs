/*
 * Wraps the tag tree views a context-menu command acts on; GetTags projects them to their tags and
 * copies the result into a new array on each call.
 */
using Connecter.Model.BusinessObjects;
using Connecter.UI;
using System.Collections.Generic;
using System.Linq;

namespace Connecter.ViewModels.Tags
{
	internal class TagsViewContextMenuCommandContext
	{
		public IEnumerable<ITagTreeNodeView> TagViews { get; private set; }

		public TagsViewContextMenuCommandContext(IEnumerable<ITagTreeNodeView> tagViews)
		{
			TagViews = tagViews;
		}

		public IEnumerable<ITag> GetTags()
		{
			return TagViews.Select(v => v.Tag).ToArray();
		}
	}
}
