/*
 * Reports whether a drag-and-drop data object's file drop list holds at least one path that
 * PathUtil accepts as a file.
 */
using System.Windows;
using Connecter.IO;

namespace Connecter
{
    public static class DataObjectService
    {
        public static bool ContainsFilesInDropList(DataObject dataObject)
        {
            foreach (string path in dataObject.GetFileDropList())
            {
                if (PathUtil.IsFilePath(path))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
