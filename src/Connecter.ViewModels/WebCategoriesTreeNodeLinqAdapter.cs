/*
 * Lets generic tree code walk the category view-model tree. It is exported to the composition
 * container as the one shared ITreeAdapter<WebCategoriesTreeNodeViewModel>.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using sybelio.Collections;

namespace Connecter.ViewModels
{
    [global::System.ComponentModel.Composition.PartCreationPolicy(global::System.ComponentModel.Composition.CreationPolicy.Shared)]
    [Export(typeof(ITreeAdapter<WebCategoriesTreeNodeViewModel>))]
    class WebCategoriesTreeNodeLinqAdapter : ITreeAdapter<WebCategoriesTreeNodeViewModel>
    {
        #region ITreeAdapter

        public WebCategoriesTreeNodeViewModel Parent(WebCategoriesTreeNodeViewModel node)
        {
            // The cast assumes every node is a WebCategoriesTreeNodeViewModel, which is what
            // WrapChildCategories creates.
            return (WebCategoriesTreeNodeViewModel)node.Parent;
        }

        public IEnumerable<WebCategoriesTreeNodeViewModel> Children(WebCategoriesTreeNodeViewModel node)
        {
            return node.GetTypedChildren();
        }

        public int ChildrenCount(WebCategoriesTreeNodeViewModel node)
        {
            // Reads the same base Children list that GetChild indexes, so valid indexes run from 0
            // to ChildrenCount minus 1.
            return node.Children.Count;
        }

        public WebCategoriesTreeNodeViewModel GetChild(WebCategoriesTreeNodeViewModel node, int index)
        {
            return (WebCategoriesTreeNodeViewModel)node.Children[index];
        }

        #endregion
    }
}
