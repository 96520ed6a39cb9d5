using System.Linq;
using System.Windows;
using Connecter.IO;
using Connecter.Model;
using Newtonsoft.Json;

namespace Connecter.Components.Integration.MaxIntegration
{
    /// <summary>
    /// Materials dragged out of a .mat file travel in the drag's data object, beside the drop
    /// script, as JSON (index and name of each material) under their own format. Written from its
    /// caller, MaxIntegrationComponent.
    /// </summary>
    internal static class MaterialsDragDropService
    {
        private const string MaterialsDataFormat = "ConnecterMaxMaterials";

        private class DroppedMaterial
        {
            public int Index { get; set; }
            public string Name { get; set; }
        }

        public static bool IsDragginMaterial(DataObject data)
        {
            return data.GetDataPresent(MaterialsDataFormat);
        }

        public static void IncludeMaterialsDetailsInDataObject(DataObject dataObject, MaxMaterialsDropList dropList)
        {
            var materials = dropList.MaterialDetailsList.Select(m => new DroppedMaterial { Index = m.Index, Name = m.Name }).ToArray();
            dataObject.SetData(MaterialsDataFormat, JsonConvert.SerializeObject(materials));
        }

        /// <summary>
        /// Null when the data object carries no materials.
        /// </summary>
        public static MaxMaterialsDropList TryExtractMaterialsDropListFromDataObject(FilePath matFilePath, DataObject data)
        {
            var json = data.GetData(MaterialsDataFormat) as string;
            if (json == null)
                return null;

            var materials = JsonConvert.DeserializeObject<DroppedMaterial[]>(json);
            return new MaxMaterialsDropList(matFilePath, materials.Select(m => new MaxMaterialDetails(matFilePath, m.Index, m.Name)).ToArray());
        }
    }
}
