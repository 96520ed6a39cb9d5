/*
 * Path-change contract whose calls both work within a transaction. One call changes a whole
 * directory path; the other moves one item to a new FilePath with attributes and returns
 * ChangeItemPathResult.
 */
using System.Collections.Generic;

using Connecter.IO;
using Connecter.Model.BusinessObjects;

namespace Connecter.Model
{
    public interface IItemPathChangeService
    {
        void ChangeDirectoryPath( ITransaction transaction, DirectoryPath oldRepositoryPath, DirectoryPath newRepositoryPath );

        ChangeItemPathResult ChangeItemPath( ITransaction transaction, BaseItem item, FilePath newPath, IEnumerable<ItemAttribute> attributes );
    }
}
