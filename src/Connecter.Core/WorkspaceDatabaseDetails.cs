using Connecter.IO;

namespace Connecter
{
    /// <summary>
    /// One database file of a workspace and whether it is a cache (which can be rebuilt) or holds
    /// the workspace's own data.
    /// </summary>
    public class WorkspaceDatabaseDetails
    {
        public static WorkspaceDatabaseDetails ForDatabase(FilePath filePath)
        {
            return new WorkspaceDatabaseDetails(filePath, false);
        }

        public static WorkspaceDatabaseDetails ForCacheDatabase(FilePath filePath)
        {
            return new WorkspaceDatabaseDetails(filePath, true);
        }

        public FilePath FilePath { get; private set; }

        public bool IsCacheDatabase { get; private set; }

        public bool IsNotCacheDatabase { get { return !IsCacheDatabase; } }

        private WorkspaceDatabaseDetails(FilePath filePath, bool isCacheDatabase)
        {
            FilePath = filePath;
            IsCacheDatabase = isCacheDatabase;
        }
    }
}
