/*
 * Maps repository, repository-attribute, item and item-attribute paths to target paths; each
 * overload returns success and writes the path to an out parameter. ToNetworkPathConverter keeps
 * cloud-folder paths as they are and passes the rest to FileSystemNetworkPathService; on failure
 * it returns false with a null path. CloudFolderPathEnc is set by callers before converting.
 */
namespace Connecter.Teamwork.Tools.WorkspaceMigrationTool
{
    using Connecter.DataAccess;
    using Connecter.IO;
    using Connecter.Model;
    using Connecter.Model.BusinessObjects;

    internal abstract class PathConverter
    {
        /// <summary>
        /// Encoded cloud folder path, compared against FullPathEnc values rather than decoded
        /// paths.
        /// </summary>
        public string CloudFolderPathEnc;

        public abstract bool Convert(RepositoryEntity repository, out string path);

        public abstract bool Convert(RepositoryAttribute attribute, out string path);

        public abstract bool Convert(ItemEntity item, out string path);

        public abstract bool Convert(ItemAttribute attribute, out string path);
    }

    internal class ToNetworkPathConverter : PathConverter
    {
        public override bool Convert(RepositoryEntity repository, out string path)
        {
            // Exact match only; unlike the item overloads there is no emptiness check.
            if (repository.FullPathEnc == CloudFolderPathEnc)
            {
                path = repository.FullPath;
                return true;
            }
            return ConvertCore(repository.FullPath, out path);
        }

        public override bool Convert(RepositoryAttribute attribute, out string path)
        {
            // Recognised by attribute key, not path.
            if (attribute.Attribute == RepositoryAttributeKeys.CloudFolder)
            {
                path = attribute.FullPath;
                return true;
            }
            // The encoded path is decoded as a directory path before conversion.
            return ConvertCore(FileSystemPathEncoder.DecodeDirectoryPath(attribute.FullPathEnc), out path);
        }

        public override bool Convert(ItemEntity item, out string path)
        {
            // The emptiness check matters because StartsWith("") is true and would keep every item
            // path unconverted.
            if (!string.IsNullOrEmpty(CloudFolderPathEnc) && item.FullPathEnc.StartsWith(CloudFolderPathEnc))
            {
                path = item.FullPath;
                return true;
            }
            return ConvertCore(item.FullPath, out path);
        }

        public override bool Convert(ItemAttribute attribute, out string path)
        {
            if (!string.IsNullOrEmpty(CloudFolderPathEnc) && attribute.FullPathEnc.StartsWith(CloudFolderPathEnc))
            {
                path = attribute.FullPath;
                return true;
            }
            // The encoded path goes to conversion without decoding.
            return ConvertCore(attribute.FullPathEnc, out path);
        }

        private bool ConvertCore(string path, out string result)
        {
            if (FileSystemNetworkPathService.TryConvertToNeworkPath(path, out result))
            {
                return true;
            }
            // Null on failure, whatever the service left in result.
            result = null;
            return false;
        }
    }
}
