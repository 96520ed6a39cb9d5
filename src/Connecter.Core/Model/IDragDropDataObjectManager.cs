/*
 * Declares how WPF drag-and-drop DataObjects are built from items or archive entries and inspected
 * on drop, with the dropped content read through TryGetDropList.
 */
using System.Collections.Generic;
using System.Windows;
using Connecter.Model.BusinessObjects;

namespace Connecter.Model
{
    public interface IDragDropDataObjectManager
    {
        bool IsDraggingMaterial(DataObject data);
        DataObject CreateDataObject(IEnumerable<IBaseItem> items);
        DataObject CreateDataObject(ArchiveEntriesList dragInfo);
        bool IsDataObjectFromThisApplication(DataObject data);
        bool ContainsFilesDropList(DataObject data);
        /// <summary>
        /// Uses the Try pattern: a false return means no drop list could be read, and dropList then
        /// carries no usable content.
        /// </summary>
        bool TryGetDropList(DataObject data, out IDropList dropList);
    }
}
