/*
 * Carries the details of a repository dropped onto the tag tree: the repository, the tree node it
 * landed on, and where it goes relative to that node.
 */
using Connecter.Model.BusinessObjects;

namespace Connecter.ViewModels.Tags
{
    internal class CompleteRepositoryDropActionParams
    {
        public IRepository Repository { get; private set; }

        public TagTreeNodeViewModel DropTargetVM { get; private set; }

        /// <summary>
        /// Before, Inside or another InsertionPosition, relative to DropTargetVM.
        /// </summary>
        public InsertionPosition TargetInsertPosition { get; private set; }

        public CompleteRepositoryDropActionParams(IRepository repository, TagTreeNodeViewModel dropTargetVM, InsertionPosition targetInsertionPosition)
        {
            this.Repository = repository;
            this.DropTargetVM = dropTargetVM;
            this.TargetInsertPosition = targetInsertionPosition;
        }
    }
}
