/*
 * Maps an item or a bare file extension to its ItemType or ItemTypeID, and reports whether an item
 * supports previews.
 */
using Connecter.IO;
using Connecter.Model.BusinessObjects;

namespace Connecter.Model
{
    public interface IItemTypeResolver
    {
        bool SupportsPreviews(IBaseItem item);
        ItemType ResolveType(IBaseItem item);
        ItemTypeID ResolveTypeID(IBaseItem item);

        ItemType ResolveType(FileExtension extension);
        ItemTypeID ResolveTypeID(FileExtension extension);
    }
}
