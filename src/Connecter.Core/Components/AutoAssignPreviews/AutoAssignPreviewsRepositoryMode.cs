/*
 * Chooses between all folders and only the selected one; values are fixed at 0 and 1.
 */
namespace Connecter.Components.AutoAssignPreviews
{
    public enum AutoAssignPreviewsRepositoryMode
    {
        [System.ComponentModel.Description("All folders")]
        AllFolders = 0,
        [System.ComponentModel.Description("Selected folder")]
        SelectedFolder = 1
    }
}
