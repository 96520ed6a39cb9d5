using System;
using System.Threading.Tasks;
using Connecter.IO;
using Connecter.Model.BusinessObjects;
using sybelio.IO;

namespace Connecter.Model.Repositories
{
    /// <summary>
    /// Creates the a new repository in the filesystem.
    /// </summary>
    /// <remarks>
    /// The creation is executed within a transaction. If another transaction is 
    /// in progress, executing the action will fail.
    /// </remarks>
    class CreateNewRepositoryInFSAction
    {
        private readonly IFileSystem mFileSystem;
        private readonly IRepositoryFactory mRepositoryFactory;
        private readonly ITransactionManager mTransactionManager;

        private readonly DirectoryPath mRepositoryPath;

        public CreateNewRepositoryInFSAction(IFileSystem fileSystem, IRepositoryFactory repositoryFactory, ITransactionManager transactionManager, CreateNewRepositoryInFSActionParams prms)
        {
            mFileSystem = fileSystem;
            mRepositoryFactory = repositoryFactory;
            mTransactionManager = transactionManager;

            mRepositoryPath = prms.RepositoryPath;
        }

        /// <summary>
        /// Performs the action.
        /// </summary>
        /// <returns>The model entry of the newly created repository</returns>
        public async Task<IRepository> ExecuteAsync()
        {
            // Run this within a transaction.
            return await mTransactionManager.ExecuteTransactionAsync(TransationType.Exclusive, TransactionOptions.Commit, tx =>
            {
                // Validation runs inside the transaction so that nothing else can change the
                // folder between the existence check and the creation.
                PerformValidations();
                // The folder must exist on disk before the model entries are built, so that the
                // loaded repository reflects a real directory.
                CreateRepositoryinFS();

                // The root-workspace query is skipped for the new repository; it was created under
                // an existing parent by this action.
                var newRepo = mRepositoryFactory.GetOrCreateRepository(mRepositoryPath, RepositoryLoadOptions.SkipkIsRootWorkspaceQuery);
                // The parent may not be loaded yet; GetOrCreateRepository returns the existing
                // entry or builds one, so the child can always be attached.
                var parent = mRepositoryFactory.GetOrCreateRepository(mRepositoryPath.Parent, RepositoryLoadOptions.None);

                // Attaching the child keeps the in-memory tree in step with the folder just
                // created on disk.
                parent.AddChild(newRepo);
                // The folder was created above, so the entry is marked as present regardless of
                // any earlier state.
                newRepo.IsMissingInFS = false;

                return newRepo;
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Performs validations which can be done before creating the repository
        /// </summary>
        private void PerformValidations()
        {
            // Check that actual folder does not exist yet
            if (mFileSystem.DirectoryExists(mRepositoryPath.FullPath))
            {
                // Reported as a user error because an existing folder with the same name is a
                // normal naming conflict, not a program fault.
                throw new UserException(ErrorMessages.FolderWithNameAlreadyExists(mRepositoryPath.Name));
            }
        }

        /// <summary>
        /// Performs the create operation against the file system.
        /// </summary>
        private void CreateRepositoryinFS()
        {
            // A false return from CreateDirectory is turned into an exception so the transaction
            // fails and no tree entry is added.
            if (!mFileSystem.CreateDirectory(mRepositoryPath.FullPath))
            {
                throw new InvalidOperationException($"Creating repository {mRepositoryPath.FullPath} in fs failed");
            }
        }
    }
}
