/*
 * Distinct ushort keys, one per getting-started tooltip, of the same type as ITooltip.SettingKey.
 */
namespace Connecter.ViewModels.Tooltips
{
    class GettingStartedSettingKeys
    {
        public const ushort ShowManageExternalFilesTooltip = 1;
        public const ushort ShowSaveItemsFilterTooltips = 2;
        public const ushort ShowShowFilesInSubfoldersTooltip = 3;
        public const ushort ShowModelItemsFiltersTooltip = 4;
        public const ushort ShowOpen3dFileInConnecterTooltip = 5;
    }
}
