/*
 * Read-only bundle of inputs for deleting several items: the items, whether they go to the recycle
 * bin, and the delete options.
 */
using System.Collections.Generic;

namespace Connecter.Model.Items.CopyMoveFiles.Actions
{
    using BusinessObjects;

    internal class DeleteMultipleItemsActionParams
    {
        /// <summary>
        /// Keeps the sequence reference as passed; a lazy sequence is not materialized here.
        /// </summary>
        public IEnumerable<IBaseItem> Items { get; private set; }
        public bool MoveToRecycleBin { get; private set; }
        public DeleteItemsActionOptions Options { get; private set; }
        public DeleteMultipleItemsActionParams(
            IEnumerable<IBaseItem> items,
            bool moveToRecycleBin,
            DeleteItemsActionOptions options)
        {
            Items = items;
            Options = options;
            MoveToRecycleBin = moveToRecycleBin;
        }
    }
}
