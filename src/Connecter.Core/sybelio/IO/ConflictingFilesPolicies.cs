/*
 * Shared policies, one per ConflictingFilesAction: overwrite, skip the file, stop the extraction,
 * or write to a new file. Each returns its fixed action for any conflicting path.
 */
namespace sybelio.IO
{
    public static class ConflictingFilesPolicies
    {
        public static readonly IConflictingFilesPolicy Overwrite = new ConflictingFilesPolicy(ConflictingFilesAction.Overwrite);
        public static readonly IConflictingFilesPolicy SkipFile = new ConflictingFilesPolicy(ConflictingFilesAction.SkipFile);
        public static readonly IConflictingFilesPolicy Stop = new ConflictingFilesPolicy(ConflictingFilesAction.Stop);

        public static readonly IConflictingFilesPolicy CreateNewFile =
            new ConflictingFilesPolicy(ConflictingFilesAction.CreateNewFile);
    }
}
