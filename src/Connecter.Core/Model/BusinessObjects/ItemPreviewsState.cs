using System;

namespace Connecter.Model.BusinessObjects
{
    /// <summary>
    /// Loaded parts combine as flags: 2 | 4 = 6 is FullyLoaded; NotAvailable is 7.
    /// </summary>
    [Flags]
    public enum ItemPreviewsState
    {
        NotLoaded = 0,
        CustomPreviewsLoaded = 2,
        NativePreviewLoaded = 4,
        FullyLoaded = CustomPreviewsLoaded | NativePreviewLoaded,
        NotAvailable = 7,
        // BaseItem's names: validated = custom previews loaded, native resolved = native loaded
        NoPreviews = NotLoaded,
        IsValidated = CustomPreviewsLoaded,
        ValidatedNoPreviews = IsValidated,
        HasNativePreview = NativePreviewLoaded,
        HasCustomPreviews = 8 | IsValidated,
        // ItemsFactory skips reloading an item's catalogue previews while this is set
        MissingCustomPreviewsFromCatalogue = 16
    }
}
