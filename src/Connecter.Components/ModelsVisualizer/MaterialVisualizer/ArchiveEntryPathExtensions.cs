namespace Connecter
{
    internal static class ArchiveEntryPathExtensions
    {
        /// <summary>
        /// Compares with the entry's full name inside the archive, case included, as ArchiveEntryPath.Equals does.
        /// </summary>
        public static bool HasFullName(this ArchiveEntryPath path, string entryFullName)
        {
            return string.Equals(path.FullName, entryFullName);
        }
    }
}
