using System;

namespace Connecter.DragDrop
{
    /// <summary>
    /// Clipboard and drag-drop format names; sender and receiver must use the same string to match.
    /// </summary>
    public static class CommonDragDropFormats
    {
        public const string CategoryFormat = "Connecter.Category";
        public const string RepositoryFormat = "Connecter.Repository";
        public const string ArchiveEntries = "Connecter.ArchiveEntries";
        public const string IItemsCollection = "Connecter.IItemsCollection";
        public const string DynamicSubset = "Connecter.DynamicSubset";

        /// <summary>
        /// Shell format name with a space in it, so it is kept as a separate literal.
        /// </summary>
        public const string PreferredDropEffectFormat = "Preferred DropEffect";

        public const String DropTargetDataFormat = "Connecter.DropTargetData";
        public const String MousePositionInsideElementDataFormat = "Connecter.MousePositionInsideElementData";
    }
}
