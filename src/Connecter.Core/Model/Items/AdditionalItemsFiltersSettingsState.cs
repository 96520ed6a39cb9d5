/*
 * Detached copy of the two item-filter flags, which IAdditionalItemsFiltersSettingsExtensions
 * fills and applies.
 */
namespace Connecter.Model.Items
{
    public class AdditionalItemsFiltersSettingsState
    {
        public bool ShowMissingItems { get; set; }

        public bool ShowHiddenItems { get; set; }
    }
}
