/*
 * Copies the two filter flags between a live settings object and a detached state object, so the
 * flags can be saved and later restored. GetState takes a snapshot that later changes to the
 * settings don't affect. SetState writes both flags back, overwriting the current ones.
 */
namespace Connecter.Model.Items
{
    public static class IAdditionalItemsFiltersSettingsExtensions
    {
        public static AdditionalItemsFiltersSettingsState GetState(this IAdditionalItemsFiltersSettings settings)
        {
            return new AdditionalItemsFiltersSettingsState
            {
                ShowHiddenItems = settings.ShowHiddenItems,
                ShowMissingItems = settings.ShowMissingItems
            };
        }

        public static void SetState(this IAdditionalItemsFiltersSettings settings, AdditionalItemsFiltersSettingsState state)
        {
            settings.ShowHiddenItems = state.ShowHiddenItems;
            settings.ShowMissingItems = state.ShowMissingItems;
        }
    }
}
