/*
 * Identifies one add-in installation by Revit version name, add-in version and add-ins directory.
 * Value equality covers those three fields through the ValueObject base. Public setters and a
 * parameterless constructor allow it to be built property by property.
 */
using Connecter.IO;
using sybelio;

namespace Connecter.Components.Integration.Revit
{
    internal class RevitAddInInstallationInfo : ValueObject<RevitAddInInstallationInfo>
    {
        public string RevitVersionName { get; set; }
        public VersionInfo Version { get; set; }
        public DirectoryPath RevitAddInsDirectoryPath { get; set; }

        public RevitAddInInstallationInfo()
        {
        }
        
        /// <summary>
        /// Derives the Revit version name from the add-ins directory path through
        /// RevitAddInFileStructureProvider, so callers supply only the version and the directory.
        /// </summary>
        public RevitAddInInstallationInfo(VersionInfo version, DirectoryPath revitAddInsDirectoryPath)
            : this(RevitAddInFileStructureProvider.GetRevitVersionName(revitAddInsDirectoryPath),
                version,
                revitAddInsDirectoryPath)
        {
        }

        public RevitAddInInstallationInfo(
            string revitVersionName,
            VersionInfo version,
            DirectoryPath revitAddInsDirectoryPath)
        {
            RevitVersionName = revitVersionName;
            Version = version;
            RevitAddInsDirectoryPath = revitAddInsDirectoryPath;
        }
        
        /// <summary>
        /// The text omits RevitVersionName.
        /// </summary>
        public override string ToString()
        {
            return string.Format("Version: {0} AddInsDirectoryPath {1}", Version, RevitAddInsDirectoryPath);
        }

        protected override bool EqualsCore(RevitAddInInstallationInfo other)
        {
            return RevitVersionName == other.RevitVersionName &&
                RevitAddInsDirectoryPath == other.RevitAddInsDirectoryPath &&
                Version == other.Version;
        }

        protected override int GetHashCodeCore()
        {
            // Null fields hash as 0. Each step multiplies the running value by 397 before XORing
            // in the next field, so field order affects the result.
            int hashCode = Version == null ? 0 : Version.GetHashCode();
            hashCode = (hashCode * 397) ^ (RevitVersionName == null ? 0 : RevitVersionName.GetHashCode());
            hashCode = (hashCode * 397) ^ (RevitAddInsDirectoryPath == null ? 0 : RevitAddInsDirectoryPath.GetHashCode());
            return hashCode;
        }
    }
}
