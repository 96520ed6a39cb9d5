/*
 * Carries the tag tree views that a tag context-menu command acts on, and extracts their tags.
 */
using System.Collections.Generic;
using System.Linq;
using Connecter.Model.BusinessObjects;

namespace Connecter.Model.Tags
{
    public class TagsContextMenuCommandContext
    {
        public IEnumerable<Connecter.UI.ITagTreeNodeView> TagViews { get; private set; }

        public TagsContextMenuCommandContext(
            IEnumerable<Connecter.UI.ITagTreeNodeView> tagViews)
        {
            this.TagViews = tagViews;
        }

        public IEnumerable<Connecter.Model.BusinessObjects.ITag> GetTags()
        {
            // ToArray takes a snapshot, so each call builds a new array from the views as they are
            // at that moment.
            return this.TagViews.Select(v => v.Tag).ToArray();
        }
    }
}
