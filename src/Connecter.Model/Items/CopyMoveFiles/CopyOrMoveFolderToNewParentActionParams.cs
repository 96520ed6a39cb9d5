using Connecter.Model.BusinessObjects;

namespace Connecter.Model.Items.CopyMoveFiles
{
    /// <summary>
    /// Represents the block arguments that are provided when copying or moving a folder to a new parent folder.
    /// </summary>
    internal class CopyOrMoveFolderToNewParentActionParams
    {
        #region Properties

        /// <summary>
        /// Set only by the constructor; the private setters keep all three values fixed for the
        /// life of the object, so one instance describes exactly one copy or move.
        /// </summary>
        public IRepository Repository { get; private set; }

        public Connecter.IO.DirectoryPath NewParentRepositoryPath { get; private set; }

        public CopyMoveRepositoryOptions Options { get; private set; }

        #endregion


        #region Constructor

        /// <summary>
        /// Arguments are stored as given, with no null checks.
        /// </summary>
        public CopyOrMoveFolderToNewParentActionParams(IRepository repository, Connecter.IO.DirectoryPath newParentRepositoryPath, CopyMoveRepositoryOptions options)
        {
            this.Repository = repository;
            this.NewParentRepositoryPath = newParentRepositoryPath;
            this.Options = options;
        }

        #endregion
    }
}
