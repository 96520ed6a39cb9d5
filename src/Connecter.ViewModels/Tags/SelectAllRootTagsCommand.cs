/*
 * Command that has the tree view select all of its root tags. It is enabled only when there are
 * root tags and selecting them would change something.
 */
using System.Linq;
using Connecter.UI;

namespace Connecter.ViewModels.Tags
{
    internal class SelectAllRootTagsCommand : ViewModelCommandBase
    {
        private readonly ITagsTreeView mTagsTreeView;


        public SelectAllRootTagsCommand(ITagsTreeView tagsView)
            : base("Select All", isVisible: true, isEnabled: true)
        {
            mTagsTreeView = tagsView;
        }


        public override void RefreshProperties()
        {
            // Disabled when there are no root tags, or when something is selected and every root
            // tag is already selected. For example, with two roots and only a child tag selected,
            // it is still enabled because the roots are not selected.
            IsEnabled = mTagsTreeView.RootTags.Any() &&
                        (!mTagsTreeView.SelectedTags.Any() || mTagsTreeView.RootTags.Any(t => !t.IsSelected));
        }


        protected override void Execute()
        {
            mTagsTreeView.SelectAllRootTags();
        }
    }
}
