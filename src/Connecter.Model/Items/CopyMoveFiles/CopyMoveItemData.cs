/*
 * Pairs one item with the conflict option to apply to it and a settable flag recording whether its
 * destination path already exists.
 */
using Connecter.Model.BusinessObjects;

namespace Connecter.Model.Items.CopyMoveFiles {
    internal class CopyMoveItemData {
        public IBaseItem Item { get; private set; }
        public ConflictingFileOptions Options { get; set; }
        public bool NewFullPathExists { get; set; }

        /// <summary>
        /// Without explicit options, conflicts default to CopyAndReplace.
        /// </summary>
        public CopyMoveItemData(IBaseItem item) : this(item, ConflictingFileOptions.CopyAndReplace) {
        }

        public CopyMoveItemData(IBaseItem item, ConflictingFileOptions options) {
            this.Item = item;
            this.Options = options;
        }
    }
}
