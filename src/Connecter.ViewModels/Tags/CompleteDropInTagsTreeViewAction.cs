/*
 * Finishes a drop on the tags tree by reading the dragged payload from the WPF DataObject. It
 * hands that payload, with the target node and insert position, to a repository-specific or
 * tag-specific drop action. A repository in the data object takes precedence; otherwise the drop
 * is treated as a tag drop.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Connecter.Model;
using System.Diagnostics.Contracts;
using Connecter.Model.BusinessObjects;

namespace Connecter.ViewModels.Tags
{
    /// <summary>
    /// After a drag operation has happened over the tags tree view that should result in dropping an existing repository or tags on
    /// a tag with the given insert position -> Complete it.
    /// </summary>
    internal class CompleteDropInTagsTreeViewAction
    {
        private readonly TagsTreeViewModel mTagsTreeViewModel;
        private readonly CompleteDropInTagsTreeViewActionParams mParams;

        #region ctor

        public CompleteDropInTagsTreeViewAction(TagsTreeViewModel tagsTreeViewMode, CompleteDropInTagsTreeViewActionParams prms)
        {
            mTagsTreeViewModel = tagsTreeViewMode;
            mParams = prms;
        }

        #endregion

        public void Execute()
        {
            // The repository check comes first, so a payload carrying both is handled as a
            // repository drop. A null repository, or null or empty tags, ends the drop without any
            // change.
            if (DataObjectService.ContainsRepository(mParams.DataObject))
            {
                var draggedRepository = DataObjectService.GetRepositoryFromDataObject(mParams.DataObject);
                if( draggedRepository != null )
                    CompleteRepositoryDrop(draggedRepository);

            }
            else
            {
                var draggedTags = DataObjectService.GetTagsFromDataObject(mParams.DataObject);
                if(draggedTags != null && draggedTags.Any() )
                    CompleteTagsDrop(draggedTags);
            }
        }


        /// <summary>
        /// Builds a one-shot CompleteTagDropAction for each drop, passing the target and position
        /// through unchanged.
        /// </summary>
        private void CompleteTagsDrop(IEnumerable<ITag> draggedTags)
        {


            var completer = new CompleteTagDropAction(mTagsTreeViewModel, new CompleteTagDropActionParams(draggedTags, mParams.DropTargetVM, mParams.TargetInsertPosition));
            completer.Execute();

        }

        /// <summary>
        /// Follows the same pattern as the tag path, using CompleteRepositoryDropAction.
        /// </summary>
        private void CompleteRepositoryDrop(IRepository draggedRepository)
        {


            var completer = new CompleteRepositoryDropAction(mTagsTreeViewModel, new CompleteRepositoryDropActionParams(draggedRepository, mParams.DropTargetVM, mParams.TargetInsertPosition));
            completer.Execute();
        }
    }

    /// <summary>
    /// Bundles the drop inputs; the values are set only in the constructor.
    /// </summary>
    internal class CompleteDropInTagsTreeViewActionParams
    {
        public CompleteDropInTagsTreeViewActionParams(DataObject dataObject, TagTreeNodeViewModel dropTargetVM, InsertionPosition targetInsertionPosition)
        {
            DataObject = dataObject;
            DropTargetVM = dropTargetVM;
            TargetInsertPosition = targetInsertionPosition;
        }

        public DataObject DataObject { get; private set; }
        public TagTreeNodeViewModel DropTargetVM { get; private set; }
        public InsertionPosition TargetInsertPosition { get; private set; }

        
    }
}
