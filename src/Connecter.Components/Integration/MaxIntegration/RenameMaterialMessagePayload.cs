/*
 * Carries a rename request for one material of an asset, identified by both its Index and its
 * current Name.
 */
namespace Connecter.Components.Integration.MaxIntegration
{
    public class RenameMaterialMessagePayload
    {
        public string AssetFullPath { get; set; }
        /// <summary>
        /// Index and Name together pick out the material, and NewName is the only value that
        /// changes.
        /// </summary>
        public int Index { get; set; }
        public string Name { get; set; }
        public string NewName { get; set; }


        public RenameMaterialMessagePayload() { }

        public RenameMaterialMessagePayload(string assetFullPath, int index, string name, string newName)
        {
            AssetFullPath = assetFullPath;
            Index = index;
            Name = name;
            NewName = newName;
        }
    }
}
