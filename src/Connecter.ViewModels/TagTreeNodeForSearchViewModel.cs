/*
 * A tag node for search results whose tree is assembled by the caller rather than loaded. The
 * constructor marks its children as already loaded and expands it, then highlights where the
 * search string occurs in the tag name. Callers link results with AddChild, which sets the child's
 * parent and connects the child to the container tree and to this node.
 */
using sybelio.Collections;
using Connecter.Model.BusinessObjects;

namespace Connecter.ViewModels
{
    public class TagTreeNodeForSearchViewModel : TagTreeNodeViewModel
    {
        public bool HasParent
        {
            get { return Parent != null; }
        }

        internal TagTreeNodeForSearchViewModel(TagsTreeViewModel containerTree, ITag tag, ITreeAdapter<ITag> wrappedObjectTreeAdapter, string searchString)
            : base(containerTree, null, tag, wrappedObjectTreeAdapter)
        {
            SetupChildrenCollectionView();
            AreChildrenLoaded = true;
            IsExpanded = true;

            GetTextSeletions(searchString);
        }

        internal override void LoadChildren()
        {
        }

        internal void SetParent(TagTreeNodeForSearchViewModel parent)
        {
            mParent = parent;
        }

        internal void AddChild(TagTreeNodeForSearchViewModel child)
        {
            // A child that is already present is ignored, so it is linked and connected at most
            // once.
            if (!mChildren.Contains(child))
            {
                mChildren.Add(child);
                child.SetParent(this);
                mContainerTree.ConnectMe(child);
                ConnectChildNode(child);
            }
        }

        private void GetTextSeletions(string searchString)
        {
            // The match ignores case using ordinal comparison. For example, "work" in "Homework"
            // gives index 4, so the selection is (4, 4). With no match, TextSelection is left as
            // it was.
            var resultIndex = Tag.Name.IndexOf(searchString, System.StringComparison.OrdinalIgnoreCase);
            if (resultIndex >= 0)
            {
                TextSelection = new TextSelectionRange(resultIndex, searchString.Length);
            }
        }
    }
}
