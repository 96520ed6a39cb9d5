/*
 * Pairs an item being copied or moved with how a name conflict should be handled and a settable
 * flag for whether its destination path already exists; the item is fixed once set.
 */
using Connecter.Model.BusinessObjects;

namespace Connecter.Model
{
    class CopyMoveItemData
    {
        #region Properties

        public IBaseItem Item { get; private set; }

        public ConflictingFileOptions Options { get; set; }

        public bool NewFullPathExists { get; set; }

        #endregion
        
        #region Constructors
        
        /// <summary>
        /// Uses ConflictingFileOptions.None when the caller gives no choice.
        /// </summary>
        public CopyMoveItemData(IBaseItem item) : this(item, ConflictingFileOptions.None)
        {
        }

        public CopyMoveItemData(IBaseItem item, ConflictingFileOptions options)
        {
            Item = item;
            Options = options;
        }

        #endregion
    }
}
