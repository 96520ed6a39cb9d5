/*
 * Meets the path conversion contract without changing anything: each overload hands back the
 * entity's or attribute's existing FullPath and reports success.
 */
namespace Connecter.Teamwork.Tools.WorkspaceMigrationTool
{
    using Connecter.DataAccess;
    using Connecter.Model.BusinessObjects;

    internal class IdentityPathConverter : PathConverter
    {
        /// <summary>
        /// Unlike ToNetworkPathConverter, it ignores CloudFolderPathEnc and never returns false or
        /// a null path.
        /// </summary>
        public override bool Convert(RepositoryEntity repository, out string path)
        {
            path = repository.FullPath;
            return true;
        }

        /// <summary>
        /// Attribute overloads also return the decoded FullPath, not FullPathEnc.
        /// </summary>
        public override bool Convert(RepositoryAttribute attribute, out string path)
        {
            path = attribute.FullPath;
            return true;
        }

        public override bool Convert(ItemEntity item, out string path)
        {
            path = item.FullPath;
            return true;
        }

        public override bool Convert(ItemAttribute attribute, out string path)
        {
            path = attribute.FullPath;
            return true;
        }
    }
}
