using System;

namespace Connecter.Extensibility
{
    /// <summary>
    /// Sort keys within each tool group; values repeat across groups, so they only need to be
    /// unique inside a group.
    /// </summary>
    public static class ToolsOrdering
    {
        public const Double BatchRenameAssets = 10;
        /// <summary>
        /// Same value as BatchRenameAssets, so the order between these two is not set by this key.
        /// </summary>
        public const Double AutoAssignPreviewsTool = 10;
        public const Double AutoAssignPreviewsToolLegacy = 20;
        public const Double TagsFromKeywords = 30;
        public const Double DuplicateAssetsFinder = 40;
        public const Double PDFCatalogueGeneratorTool = 50;

        // Streamming
        public const Double ProcessManagerTool = 10;
        public const Double WebCatalogs = 20;

        // Integration / Advanced
        public const Double ManageExternalFilesTool = 30;

        // Workspaces Tools
        public const Double MigrateWorkspaceTool = 40;
        public const Double PersonalWorkspaceBackup = 50;
        public const Double ValidateWorkspace = 60;

        // DevTools
        public const Double RemoveAllMissingFilesTool = 10;
        public const Double RestorePreviews = 20;
        /// <summary>
        /// Shares 10 and 20 with the two keys above, so these two pairs tie.
        /// </summary>
        public const Double OpenPreviewsGenerationQueue = 10;
        public const Double OpenVersionControlSyncQueue = 20;
    }
}
