/*
 * Request naming one asset and the family type names within it; the paired response type has no
 * members.
 */
namespace Connecter.Components.Integration.Revit
{
    class LoadFamilyTypeInProjectResponse
    {
    }

    class LoadFamilyTypeInProject
    {
        public LoadFamilyTypeInProject()
        {
        }

        public LoadFamilyTypeInProject(string assetFullPath, string[] familyTypeNames)
        {
            this.AssetFullPath = assetFullPath;
            this.FamilyTypeNames = familyTypeNames;
        }

        public string AssetFullPath { get; set; }

        /// <summary>
        /// The array is stored as given, so duplicates or an empty array pass through unchanged.
        /// </summary>
        public string[] FamilyTypeNames { get; set; }
    }
}
