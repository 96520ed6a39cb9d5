using Connecter.Model.BusinessObjects;
namespace Connecter.Model.Items
{
    /// <summary>
    /// How the file content of an item stands against its versions; <see cref="Version"/> is the
    /// version whose content the file has (only for the latest or an older version).
    /// </summary>
    public sealed class FileContentStatusResult
    {
        public static readonly FileContentStatusResult NotVersioned = new FileContentStatusResult(FileContentStatus.NotVersioned, null);

        public static readonly FileContentStatusResult ContentModified = new FileContentStatusResult(FileContentStatus.ContentModified, null);

        public static readonly FileContentStatusResult MissingContent = new FileContentStatusResult(FileContentStatus.MissingContent, null);

        public FileContentStatus Status { get; private set; }

        public IVersionDetails Version { get; private set; }

        private FileContentStatusResult(FileContentStatus status, IVersionDetails version)
        {
            Status = status;
            Version = version;
        }

        public static FileContentStatusResult LatestVersion(IVersionDetails version) => new FileContentStatusResult(FileContentStatus.LatestVersion, version);

        public static FileContentStatusResult OlderVersion(IVersionDetails version) => new FileContentStatusResult(FileContentStatus.OlderVersion, version);
    }
}
