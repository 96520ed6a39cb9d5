/*
 * Immutable record of one item's description change, holding the item's Guid and path plus the old
 * and new text. Private setters fix every value at construction.
 */
using Connecter.IO;
using System;

namespace Connecter.Model.Items
{
    public class ItemDescriptionChange
    {
        public Guid ItemGuid { get; private set; }
        public FilePath ItemPath { get; private set; }
        public string OldDescription { get; private set; }
        public string NewDescription { get; private set; }

        //---------------------------------------------------------------------------------------------------------------------
        // Constructors
        //---------------------------------------------------------------------------------------------------------------------

        public ItemDescriptionChange(Guid itemGuid, FilePath filePath, string oldDescription, string newDescription)
        {
            this.ItemGuid = itemGuid;
            // The constructor's filePath argument becomes ItemPath.
            this.ItemPath = filePath;
            this.OldDescription = oldDescription;
            this.NewDescription = newDescription;
        }
    }
}
