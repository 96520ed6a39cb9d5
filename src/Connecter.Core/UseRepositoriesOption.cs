/*
 * Folder scope: all folders, the selected one, or the selected one with its subfolders. Values 0–2
 * are fixed.
 */
namespace Connecter
{
    public enum UseRepositoriesOption
    {
        [System.ComponentModel.Description("All folders")]
        AllFolders = 0,
        [System.ComponentModel.Description("Selected folder")]
        SelectedFolder = 1,
        [System.ComponentModel.Description("Selected folder and subfolders")]
        SelectedFolderAndSubfodlers = 2
    }
}
