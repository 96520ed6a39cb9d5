/*
 * Property-name strings for UI state flags: the material builder, the file details panel, the
 * preview panels, and the manage-external-files window and button. Each value equals its member
 * name, so nameof would give the same text.
 */
namespace Connecter
{
    public static class UIStateProperties
    {
        public const string ShowMaterialBuilder = "ShowMaterialBuilder";
        public const string IsFileDetailsPanelVisible = "IsFileDetailsPanelVisible";
        public const string IsVerticalPreviewsPanelVisible = "IsVerticalPreviewsPanelVisible";
        public const string IsHrizontalPreviewsPanelVisible = "IsHrizontalPreviewsPanelVisible";
        public const string IsManageExternalFilesWindowVisible = "IsManageExternalFilesWindowVisible";
        public const string IsManageExternalFilesButtonVisible = "IsManageExternalFilesButtonVisible";
    }
}
