/*
 * Holds property-name keys for tags and repositories.
 */
namespace Connecter.Model.BusinessObjects
{
    /// <summary>
    /// Both keys match ITag property names.
    /// </summary>
    public static class TagPropeties
    {
        public const string Name = "Name";     
        public const string DisplayData = "DisplayData";
    }

    /// <summary>
    /// Every key matches an IRepository property name, including IsUserRoot, IsNetworkPath and
    /// ShowFilesInSubfolders.
    /// </summary>
    public static class RepositoryProperties
    {
        public const string Name = "Name";        
        public const string DirectoryPath = "DirectoryPath";
        public const string Color = "Color";
        public const string IsHidden = "IsHidden";
        public const string IsStarred = "IsStarred";
        public const string IsUserRoot = "IsUserRoot";
        public const string IsNetworkPath = "IsNetworkPath";
        
        
        public const string ShowFilesInSubfolders = "ShowFilesInSubfolders";        
    }
}
