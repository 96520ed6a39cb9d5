/*
 * Command that asks the tags application service to change the color of the tags selected in the
 * tree view, and is enabled only while at least one tag is selected.
 */
using System.Linq;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.UI;

namespace Connecter.ViewModels.Tags
{
    internal class ChangeColorCommand : ViewModelCommandBase
    {
        private readonly ITagsTreeView mTagsTreeView;
        private readonly ITagsApplicationService mTagsApplicationService;


        public ChangeColorCommand(ITagsTreeView tagsTreeView, ITagsApplicationService tagsApplicationService)
            : base("Change Color", isEnabled: true, isVisible: true)
        {
            mTagsTreeView = tagsTreeView;
            mTagsApplicationService = tagsApplicationService;
        }


        public override void RefreshProperties()
        {
            // The value is only recomputed when RefreshProperties is called, so it can lag behind
            // the tree's current selection.
            IsEnabled = mTagsTreeView.SelectedTags.Any();
        }


        protected override void Execute()
        {
            ITag[] tags = mTagsTreeView.SelectedTags.Select(v => v.Tag).ToArray();
            // The selection is read again here rather than relying on IsEnabled, and an empty
            // selection does nothing; the returned task is not awaited, so Execute returns at
            // once.
            if (tags.Any())
            {
                mTagsApplicationService.ChangeColorAsync(tags);
            }
        }
    }
}
