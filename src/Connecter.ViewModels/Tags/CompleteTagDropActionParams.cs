/*
 * Carries the details of a tag drop to CompleteTagDropAction: the tags that were dragged, the node
 * they were dropped on, and the insertion position relative to that node.
 */
using System.Collections.Generic;
using Connecter.Model.BusinessObjects;

namespace Connecter.ViewModels.Tags
{
    internal class CompleteTagDropActionParams
    {
        /// <summary>
        /// CompleteTagDropAction enumerates this sequence several times, once to find the tree
        /// nodes and again for each Count().
        /// </summary>
        public IEnumerable<ITag> DraggedTags { get; private set; }

        public TagTreeNodeViewModel DropTargetVM { get; private set; }

        public InsertionPosition TargetInsertPosition { get; private set; }

        public CompleteTagDropActionParams(IEnumerable<ITag> draggedTags, TagTreeNodeViewModel dropTargetVM, InsertionPosition targetInsertionPosition)
        {
            this.DraggedTags = draggedTags;
            this.DropTargetVM = dropTargetVM;
            this.TargetInsertPosition = targetInsertionPosition;
        }
    }
}
