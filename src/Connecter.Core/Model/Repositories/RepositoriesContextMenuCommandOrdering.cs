/*
 * Numeric ordering keys for repository context menu commands. All keys are distinct, and most are
 * spaced by ten from 10 to 180. Because they are doubles, new commands can be placed between
 * neighbours. RemoveRepositories 45, CopyPath 95 and Properties 165 already take such in-between
 * slots.
 */
namespace Connecter.Model.Repositories
{
    public static class RepositoriesContextMenuCommandOrdering
    {
        public const double RelocateMissingRepositories = 10d;
        public const double StarUnstar = 20d;
        public const double ChangeColor = 30d;
        public const double RelocateRootRepositories = 40d;
        public const double RemoveRepositories = 45d;
        public const double HideUnhide = 50d;
        public const double ManageExternalFiles = 60d;
        public const double PbrMaterialPreview = 70d;
        public const double CopyIxsavoPath = 80d;
        public const double OpenInExplorer = 90d;
        public const double CopyPath = 95d;
        public const double CreateNewRepository = 100d;
        public const double CutRepositories = 110d;
        public const double CopyRepositories = 120d;
        public const double PasteItemsRepositories = 130d;
        public const double PasteFoldersRepositories = 140d;
        public const double DeleteRepositoryFromFS = 150d;
        public const double RenameRepository = 160d;
        public const double Properties = 165d;
        public const double ToggleShowFilesInSubfolders = 170d;
        public const double ToggleShowFilesInSubfoldersApplyOnChildren = 180d;
    }
}
