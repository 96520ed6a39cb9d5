/*
 * Declares a drag-and-drop handler that a caller can first ask through ProvidesServicesFor, then
 * use to build DataObjects from items or to pull dragged file paths out.
 */
using System.Collections.Generic;
using System.Windows;
using Connecter.Model.BusinessObjects;

namespace Connecter.Model
{
    public interface IDragDropDataObjectProvider
    {
        bool ProvidesServicesFor(DataObject data);
        bool IsDraggingFiles(DataObject data);
        bool TryCreateDataObject(IEnumerable<IBaseItem> items, out DataObject data);
        bool TryGetFilesDropList(DataObject data, out IEnumerable<string> fileFullPaths);
    }
}
