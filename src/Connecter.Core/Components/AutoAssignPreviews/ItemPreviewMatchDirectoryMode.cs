/*
 * Where preview images are looked for, relative to an item: nowhere, its folder, subfolders,
 * same-level folders or the parent folder. Values 0–4 are explicit.
 */
namespace Connecter.Components.AutoAssignPreviews
{
    public enum ItemPreviewMatchDirectoryMode
    {
        [System.ComponentModel.Description("None")]
        None = 0,
        [System.ComponentModel.Description("Same folder")]
        SameDirectory = 1,
        [System.ComponentModel.Description("Subfolder")]
        Subdirectories = 2,
        [System.ComponentModel.Description("Same level")]
        SameLevelDirectories = 3,
        [System.ComponentModel.Description("Parent folder")]
        ParentDirectory = 4
    }
}
