/*
 * Checks whether a WPF drag-and-drop data object's file drop list holds at least one path that
 * PathUtil accepts as a file, stopping at the first match.
 */
using System.Windows;
using Connecter.IO;

namespace Connecter
{
    public static class DataObjectService
    {
        public static bool ContainsFilesInDropList(System.Windows.DataObject dataObject)
        {
            foreach (var file in dataObject.GetFileDropList())
            {
                if (PathUtil.IsFilePath(file))
                    return true;
            }

            return false;
        }
    }
}
