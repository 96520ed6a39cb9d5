/*
 * Holds item attributes loaded in bulk and looks them up by file path and an integer attribute
 * key, either as one attribute or as all that match.
 */
using System.Collections.Generic;
using Connecter.IO;
using Connecter.Model.BusinessObjects;

namespace Connecter.Model
{
    public interface IItemAttributesContainer
    {
        bool HasAttributes { get; }
        void UpdateItems(IEnumerable<IBaseItem> items);
        void LoadAttributes(IEnumerable<ItemAttribute> itemAttributes);

        ItemAttribute GetAttributeFor(FilePath filePath, int attributeKey);
        IEnumerable<ItemAttribute> GetAttributesFor(FilePath filePath, int attributeKey);
    }
}
