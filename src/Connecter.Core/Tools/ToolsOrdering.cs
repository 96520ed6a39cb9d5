/*
 * Holds one fixed ordering value per tool. The values rise in steps of 10, so when ordered
 * ascending a new tool can take a value in between, such as 15, without renumbering the others.
 */
namespace Connecter.Tools
{
    public static class ToolsOrdering
    {
        public readonly static double AutoAssignPreviewsTool = 10;
        public readonly static double ManageExternalFilesTool = 20;
        public readonly static double PDFCatalogueGeneratorTool = 30;
        public readonly static double RemoveItemPreviewsTool = 40;
        public readonly static double RemoveAllMissingFilesTool = 50;
        public readonly static double ProcessManagerTool = 60;
        public readonly static double MigrateWorkspaceTool = 70;
    }
}
