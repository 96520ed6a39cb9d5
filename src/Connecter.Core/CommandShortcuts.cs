/*
 * Holds the application's fixed keyboard shortcuts as static KeyCombination fields. Each is built
 * once through the KeyCombination factories SingleKey, ControlAnd, ShiftAnd or ControlShiftAnd.
 * One per-command configuration wraps a shortcut for the items context menu. Callers read the
 * fields directly; nothing here registers the shortcuts or routes key presses.
 */
using Connecter.Model.Items;
using System.Windows.Input;
using Connecter.Model;

namespace Connecter
{
    public static class CommandShortcuts
    {
        public static readonly KeyCombination Open                   = KeyCombination.ControlAnd(Key.O);
        public static readonly KeyCombination PreviewAsset           = KeyCombination.SingleKey(Key.Return);
        /// <summary>
        /// PBRMaterialPreview, InteractivePreview and OpenVideoPlayer share the single Space key,
        /// so a lookup by key alone cannot tell them apart. Each is a separate field, so changing
        /// one leaves the others on Space.
        /// </summary>
        public static readonly KeyCombination PBRMaterialPreview     = KeyCombination.SingleKey(Key.Space);
        public static readonly KeyCombination InteractivePreview     = KeyCombination.SingleKey(Key.Space);
        public static readonly KeyCombination OpenTileViewer         = KeyCombination.ShiftAnd(Key.T);
        public static readonly KeyCombination OpenVideoPlayer        = KeyCombination.SingleKey(Key.Space);

        public static readonly KeyCombination OpenManageExternalFiles      = KeyCombination.ControlAnd(Key.E);
        public static readonly KeyCombination OpenItemTagsManagement       = KeyCombination.ControlAnd(Key.T);
        public static readonly KeyCombination AddCustomPreviews            = KeyCombination.ControlAnd(Key.P);
        public static readonly KeyCombination Cut                          = KeyCombination.ControlAnd(Key.X);
        public static readonly KeyCombination Copy                         = KeyCombination.ControlAnd(Key.C);
        public static readonly KeyCombination Paste                        = KeyCombination.ControlAnd(Key.V);
        public static readonly KeyCombination Rename                       = KeyCombination.SingleKey(Key.F2);
        public static readonly KeyCombination BatchRenameAssets            = KeyCombination.ControlAnd(Key.R);
        /// <summary>
        /// DeleteFile and SendFileToRecybleBin differ only by Shift on Delete. Copy and
        /// CopyConnecterPath likewise differ only by Shift on C.
        /// </summary>
        public static readonly KeyCombination DeleteFile                   = KeyCombination.ShiftAnd(Key.Delete);
        public static readonly KeyCombination SendFileToRecybleBin         = KeyCombination.SingleKey(Key.Delete);
        public static readonly KeyCombination IsolateView                  = KeyCombination.ControlAnd(Key.I);
        public static readonly KeyCombination CompareImages                = KeyCombination.ControlAnd(Key.Return);
        public static readonly KeyCombination CopyConnecterPath            = KeyCombination.ControlShiftAnd(Key.C);

        public static readonly KeyCombination OpenFeedback = KeyCombination.ShiftAnd(Key.F);
    }

    public static class CommandShortcutConfigurations
    {
        /// <summary>
        /// Built from the CommandShortcuts.OpenItemTagsManagement field, so editing that shortcut
        /// also changes this configuration.
        /// </summary>
        public static readonly ItemsContextMenuCommandShortcutConfiguration OpenItemTagsManagement = ItemsContextMenuCommandShortcutConfiguration.WithGlobalHandling(CommandShortcuts.OpenItemTagsManagement);
    }
}
