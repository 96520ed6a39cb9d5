/*
 * Declares async copy-or-move operations into a target repository path, taking either items or
 * bare file paths. It also declares operations that place one repository or several repository
 * paths under a new parent. The item overloads return an IEnumerable of IBaseItem, while the
 * repository ones return a plain Task.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Connecter.IO;
using Connecter.Model.BusinessObjects;

namespace Connecter.Model
{
    public interface ICopyMoveFilesApplicationService
    {
        Task<IEnumerable<IBaseItem>> CopyOrMoveItemsToRepositoryAsync(DirectoryPath repositoryPath, IEnumerable<IBaseItem> items, CopyMoveOptions options);
        
        Task<IEnumerable<IBaseItem>> CopyOrMoveItemsToRepositoryAsync(DirectoryPath repositoryPath, IEnumerable<FilePath> itemPaths, CopyMoveOptions options);

        Task CopyOrMoveRepositoryToNewParentAsync(DirectoryPath newParentRepositoryPath, IRepository repository, CopyMoveRepositoryOptions options);

        Task CopyOrMoveMultipleRepositoriesToNewParentAsync(DirectoryPath newParentRepositoryPath, IEnumerable<DirectoryPath> repositoryPaths, CopyMoveRepositoryOptions options);
    }
}
