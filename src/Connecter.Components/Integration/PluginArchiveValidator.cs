/*
 * Checks that every entry of a plugin or package zip archive resolves to the same root directory
 * name as the first entry. That is the name PluginArchiveReader.GetRootFolderName reads.
 * ValidatePackage opens the file from disk and delegates to Validate.
 */
using System.IO.Compression;
using System.Linq;
using Connecter.IO;

namespace Connecter.Components.Integration
{
    public static class PluginArchiveValidator
    {
        /// <summary>
        /// This method valiates if Package have only one root folder.
        /// </summary>
        public static bool ValidatePackage(FilePath packageFilePath)
        {
            // ZipFile.OpenRead opens the file read-only. The archive is disposed once Validate
            // returns, which releases the file.
            using (ZipArchive archive = ZipFile.OpenRead(packageFilePath.FullPath))
            {
                return Validate(archive);
            }
        }

        /// <summary>
        /// This method valiates if Plugin have only one root folder.
        /// </summary>
        public static bool Validate(ZipArchive pluginArchive)
        {
            const bool NotOnlyOneRootFolder = false;
            const bool OnlyOneRootFolder = true;
            bool validationResult = OnlyOneRootFolder;

            // An empty archive has no root folder at all, so it is rejected.
            if (pluginArchive.Entries.Count == 0)
                validationResult = NotOnlyOneRootFolder;
                
            else
            {
                DirectoryName firstEntryName = pluginArchive.Entries.First().GetRootDirectoryName();

                // The loop starts at 1 because entry 0 is the reference, so a one-entry archive
                // passes without looping. For example, with three entries where only the third
                // differs, i reaches 2, sets false and stops.
                for (int i = 1; i < pluginArchive.Entries.Count; i++)
                {
                    ZipArchiveEntry entry = pluginArchive.Entries[i];

                    if (firstEntryName != entry.GetRootDirectoryName())
                    {
                        validationResult = NotOnlyOneRootFolder;
                        break;
                    }
                }
            }

            return validationResult;
        }
    }
}
