/*
 * Request naming one asset by full path, paired with a response of category, host and type count.
 */
namespace Connecter.Components.Integration.Revit
{
    public class GetFamilyDetails
    {
        public GetFamilyDetails()
        {
        }

        public GetFamilyDetails(string assetFullPath)
        {
            this.AssetFullPath = assetFullPath;
        }

        public string AssetFullPath { get; set; }
    }

    /// <summary>
    /// Holds category and host as strings, plus the type count as an integer.
    /// </summary>
    public class GetFamilyDetailsResponse
    {
        public string RevitCategory { get; set; }

        public string Host { get; set; }

        public int NumberOfTypes { get; set; }
    }
}
