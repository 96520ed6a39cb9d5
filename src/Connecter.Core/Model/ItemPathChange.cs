using Connecter.IO;
using System;

namespace Connecter.Model
{
    /// <summary>Item path change (old path, new path). Used by the path resolver to re-generate item previews.</summary>
    public class ItemPathChange
    {
        /// <summary>Item guid.</summary>
        public Guid ItemGuid { get; set; }

        /// <summary>Old item path.</summary>
        public FilePath OldItemPath { get; set; }

        /// <summary>New item path.</summary>
        public FilePath NewItemPath { get; set; }

        /// <summary>Initializes instance of <see cref="ItemPathChange"/> class.</summary>
        /// <param name="itemGuid">Guid.</param>
        /// <param name="oldItemPath">Old item path.</param>
        /// <param name="newItemPath">New item path.</param>
        public ItemPathChange(Guid itemGuid, FilePath oldItemPath, FilePath newItemPath)
        {
            // Values are stored exactly as passed. Null paths are not rejected here, so anything
            // reading this change must cope with a missing old or new path.
            ItemGuid = itemGuid;
            OldItemPath = oldItemPath;
            NewItemPath = newItemPath;
        }
    }
}
