/*
 * Declares application-level repository operations: adding root repositories by directory path,
 * and relocating, removing or deleting repositories from the file system, with a recycle-bin flag
 * on delete.
 */
using Connecter.IO;
using Connecter.Model.BusinessObjects;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Connecter.Model
{
    public interface IRepositoriesApplicationService
    {
        bool CanRelocateRepository(IRepository repository);

        Task AddRootRepositoriesAsync(IEnumerable<DirectoryPath> repositoryPaths);

        /// <summary>
        /// Progress is reported per IRepository through IActionProgress; CanRelocateRepository is
        /// the matching synchronous query.
        /// </summary>
        Task RelocateRepositoryAsync(IRepository repository, IActionProgress<IRepository> progress);

        Task RemoveRepositoriesAsync(IEnumerable<IRepository> repositories, IActionProgress<IRepository> progress);

        Task DeleteRepositoriesFromFSAsync(IEnumerable<IRepository> repositories, bool moveToRecycleBin, IActionProgress<IRepository> progress);
    }
}
