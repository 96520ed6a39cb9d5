/*
 * Holds the settings for a metadata harvest: file formats, resource usage, whether to refresh
 * metadata for every file, and whether to include previews.
 */
using Connecter;
using Connecter.Common;
using Connecter.Model;

namespace Connecter.Teamwork.MetadataHervester
{
    class HarvestMetadataSetings
    {
        public FileFormatsSettingWithActivationList FileFormats { get; set; }

        public HarvestMetadataResourceUsage ResourceUsage { get; set; }

        public bool RefreshMetadataForAllFiles { get; set; }

        public bool IncludePreviews { get; set; }
        public HarvestMetadataSetings(IItemTypeSystem itemTypeSystem)
        {
            // Only FileFormats is built here, from the given item type system; the other
            // properties keep their default values until they are assigned.
            FileFormats = new FileFormatsSettingWithActivationList(itemTypeSystem);
        }
    }
}
