/*
 * Bundles the inputs for exporting maps from one Substance material: the source file path, the
 * material metadata and the export settings. The constructor sets all three, and none can be
 * changed from outside.
 */
using Connecter.IO;
using Sybelio.FileFormats.Substance;

namespace Connecter.Components.ModelsVisualizer.Substance
{
    class ExportMapsFromSubstanceMaterialActionParams
    {
        public FilePath FilePath { get; private set; }
        public SBSMaterialMetadata Material { get; private set; }
        public ExportMpasFromSbsarSettings Settings { get; private set; }

        public ExportMapsFromSubstanceMaterialActionParams(FilePath filePath, SBSMaterialMetadata material, ExportMpasFromSbsarSettings settings)
        {
            FilePath = filePath;
            Material = material;
            Settings = settings;
        }
    }
}
