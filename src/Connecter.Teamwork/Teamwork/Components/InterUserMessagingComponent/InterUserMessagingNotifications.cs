/*
 * Builds the popup notifications shown by the inter-user messaging feature. Each method returns a
 * new PopupNotification made from a title, a second line of text (empty for some) and an icon
 * geometry name string. The two copy confirmations point the user to Ctrl+Shift+V, the shortcut
 * InterUserMessagingComponent registers for processing a message from the clipboard.
 */
using Connecter.IO;

namespace Connecter.Teamwork.Components.InterUserMessagingComponent
{
    internal static class InterUserMessagingNotifications
    {
        public static PopupNotification ConnecterPathCopiedToClipboard()
        {
            return new PopupNotification("CONNECTER PATH COPIED TO CLIPBOARD!",
                                         "Use CTRL+SHIFT+V to activate it.",
                                         "CopyFileIconGeometry");
        }

        public static PopupNotification ConnecterRepositoryPathCopiedToClipboard()
        {
            return new PopupNotification("CONNECTER FOLDER PATH COPIED TO CLIPBOARD!",
                                         "Use CTRL+SHIFT+V to activate it.",
                                         "CopyFileIconGeometry");
        }

        public static PopupNotification PathNotContainded()
        {
            return new PopupNotification("THIS FOLDER PATH IS NOT CONTAINED IN CONNECTER",
                                         "SELECT A VALID FOLDER PATH AND TRY AGAIN",
                                         "MessageDialogErrorIconGeometry");
        }

        public static PopupNotification RepositoryMissingInFS()
        {
            return new PopupNotification("Folder is missing", string.Empty, "MessageDialogErrorIconGeometry");
        }

        public static PopupNotification NavigatingToFolder(DirectoryPath directoryPath)
        {
            // The folder name is embedded in the title and the second line is left empty, so the
            // title alone carries the message.
            return new PopupNotification(string.Format("NAVIGATING TO FOLDER {0}", directoryPath.Name.Value),
                                         "",
                                         "NonRootRepositoryIconGeometry");
        }

        public static PopupNotification FolderAlreadySelected(DirectoryPath directoryPath)
        {
            // Passes Name itself to string.Format, so the title shows whatever Name's ToString
            // produces, whereas NavigatingToFolder uses Name.Value.
            return new PopupNotification(string.Format("FOLDER {0} IS ALREADY SELECTED", directoryPath.Name),
                                         "",
                                         "NonRootRepositoryIconGeometry");
        }

        public static PopupNotification ConnecterPathNotSupportedForStacks()
        {
            // InterUserMessagingComponent pushes this when Ctrl+Shift+C is pressed with stacks
            // selected; the second line tells the user how to proceed.
            return new PopupNotification("CONNECTER PATH IS NOT SUPPORTED FOR STACKS",
                                         "Deselect all stacks and try again",
                                         "MessageDialogErrorIconGeometry");
        }

        public static PopupNotification InvalidConnecterPath()
        {
            // Uses an empty second line and the same error icon name as the other failure popups.
            return new PopupNotification("CONNECTER PATH IS NOT VALID", string.Empty, "MessageDialogErrorIconGeometry");
        }
    }
}
