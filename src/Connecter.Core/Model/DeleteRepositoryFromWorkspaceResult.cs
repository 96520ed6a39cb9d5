/*
 * Tells the caller whether the deleted path was a root repository.
 */
namespace Connecter.Model
{
        public class DeleteRepositoryFromWorkspaceResult
        {
                public bool WasRoot { get; private set; }

                public DeleteRepositoryFromWorkspaceResult(bool wasRoot) { WasRoot = wasRoot; }
        }
}
