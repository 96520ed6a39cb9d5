/*
 * Command that hands the tree view's current selection to the view's own DeleteTags, and is
 * enabled only while at least one tag is selected.
 */
using Connecter.UI;
using System.Linq;

namespace Connecter.ViewModels.Tags
{
    internal class DeleteSelectedTagsCommand : ViewModelCommandBase
    {
        private readonly ITagsTreeView mTagsTreeView;


        public DeleteSelectedTagsCommand(ITagsTreeView tagsTreeView)
            : base("Delete", isVisible: true, isEnabled: true)
        {
            this.mTagsTreeView = tagsTreeView;
        }

		public override void RefreshProperties()
	    {
			IsEnabled = mTagsTreeView.SelectedTags.Any();
	    }

        protected override void Execute()
        {
            // The selection sequence is passed to the view as-is, without being copied first.
            var tagsToDelete = mTagsTreeView.SelectedTags;
            mTagsTreeView.DeleteTags(tagsToDelete);
        }
    }
}
