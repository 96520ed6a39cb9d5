/*
 * Request listing several asset paths in one array; its response type is empty and carries no
 * data.
 */
namespace Connecter.Components.Integration.Revit
{
    class LoadFamilyInProject
    {
        public LoadFamilyInProject()
        {
        }

        public LoadFamilyInProject(string[] assetFullPaths)
        {
            this.AssetFullPaths = assetFullPaths;
        }

        public string[] AssetFullPaths { get; set; }
    }

    class LoadFamilyInProjectResponse
    {
    }
}
