/*
 * Extension methods that turn the event's ItemFullPath string into a FilePath, then take the
 * FileName from that FilePath.
 */
using Connecter.IO;

namespace Connecter
{
    public static class ItemPreviewsAddedWorkspaceEventExtensions
    {
        public static FilePath ItemFilePath(this ItemPreviewsAddedWorkspaceEvent evnt)
        {
            return evnt.ItemFullPath.ToFilePath();
        }

        public static FileName ItemFileName(this ItemPreviewsAddedWorkspaceEvent evnt)
        {
            return evnt.ItemFilePath().FileName;
        }
    }
}
