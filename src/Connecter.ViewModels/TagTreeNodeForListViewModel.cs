/*
 * A flat tag node for list display: it reports no children and ignores expansion, child loading
 * and scroll-into-view requests.
 */
using sybelio.Collections;
using Connecter.Model.BusinessObjects;

namespace Connecter.ViewModels
{
    public class TagTreeNodeForListViewModel : TagTreeNodeViewModel
    {
        public override bool HasChildren
        {
            get { return false; }
        }

        /// <summary>
        /// The base constructor gets null for the parent, so a list node is built with no parent
        /// node.
        /// </summary>
        internal TagTreeNodeForListViewModel(TagsTreeViewModel containerTree, ITag tag, ITreeAdapter<ITag> wrappedObjectTreeAdapter)
            : base(containerTree, null, tag, wrappedObjectTreeAdapter)
        {
        }

        public override void EnsureVisible()
        {
        }

        internal override void LoadChildren()
        {
        }

        protected override void OnIsExpandedChanged()
        {
        }
    }
}
