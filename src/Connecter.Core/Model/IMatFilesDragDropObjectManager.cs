/*
 * Detects, reads and builds WPF DataObjects that carry a MaxMaterialsDropList, reading through the
 * Try pattern.
 */
using System.Windows;

namespace Connecter.Model
{
    public interface IMatFilesDragDropObjectManager
    {
        bool IsDraggingMaterial(DataObject data);
        bool TryGetDraggedMaterial(DataObject data, out MaxMaterialsDropList dropList);
        DataObject CreateDataObject(MaxMaterialsDropList dropList);
    }
}
