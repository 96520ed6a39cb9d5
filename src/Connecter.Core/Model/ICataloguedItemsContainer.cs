/*
 * Declares a container of catalogued items with a loaded flag, enumeration and folder queries.
 * Items go in through either LoadItems or AddItems, and both take an ITransaction.
 */
using System.Collections.Generic;
using Connecter.IO;
using Connecter.Model.BusinessObjects;

namespace Connecter.Model
{
    public interface ICataloguedItemsContainer
    {
        bool AreItemsLoaded { get; }

        bool HasItemsFromFolder(DirectoryPath directoryPath);


        IEnumerable<IBaseItem> EnumerateItems();

        IEnumerable<IBaseItem> GetItemsFromFolder(DirectoryPath folderPath, bool includeSubfolders);
        

        void LoadItems(ITransaction tx, IEnumerable<IBaseItem> items);

        void AddItems(ITransaction tx, IEnumerable<IBaseItem> items);

        
    }
}
