/*
 * Payload that the materials tab paste reads back from DataBuffer, holding the source asset, the
 * chosen materials by index and name, and whether the paste copies or moves.
 * GetMaxMaterialDetailsList ties each material to the source asset's file path.
 */
using System.Collections.Generic;
using System.Linq;
using Connecter.Model;
using Connecter.Model.BusinessObjects;

namespace Connecter.ViewModels.PreviewsPanel
{
    internal class MaterialCopyMoveData
    {
        public IBaseItem Asset { get; private set; }

        public bool CopyOnly { get; private set; }

        public IEnumerable<CopyMoveMaterialDetails> Materials { get; private set; }

        public MaterialCopyMoveData(IBaseItem asset, IEnumerable<CopyMoveMaterialDetails> materials, bool copyOnly)
        {
            Asset = asset;
            CopyOnly = copyOnly;
            Materials = materials;
        }

        /// <summary>
        /// Materialized with ToArray, so callers get a stable list. Materials is enumerated again
        /// on every call.
        /// </summary>
        public IEnumerable<MaxMaterialDetails> GetMaxMaterialDetailsList()
        {
            return
            (
                from m in Materials
                select new MaxMaterialDetails(Asset.FilePath, m.Index, m.Name)
            ).ToArray();
        }
    }

    /// <summary>
    /// Identifies one material in the source asset by its index and its name.
    /// </summary>
    internal class CopyMoveMaterialDetails
    {
        public int Index { get; private set; }

        public string Name { get; private set; }

        public CopyMoveMaterialDetails(int index,
                                       string name)
        {
            Index = index;
            Name = name;
        }
    }
}
