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
        NotAvailable = 7
    }
}
