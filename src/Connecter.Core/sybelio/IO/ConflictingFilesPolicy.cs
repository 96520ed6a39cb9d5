/*
 * Conflict policy that ignores the conflicting path and resolves every conflict to the single
 * action given at construction.
 */
using Connecter.IO;

namespace sybelio.IO
{
    public class ConflictingFilesPolicy : IConflictingFilesPolicy
    {
        private readonly ConflictingFilesAction mAction;

        public ConflictingFilesPolicy(ConflictingFilesAction action)
        {
            mAction = action;
        }

        public ConflictingFilesAction Resolve(FilePath filePath)
        {
            return mAction;
        }
    }
}
