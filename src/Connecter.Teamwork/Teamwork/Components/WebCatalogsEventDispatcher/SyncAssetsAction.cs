namespace Connecter.Teamwork.Components.WebCatalogsEventDispatcher
{
    /// <summary>
    /// Either nothing to sync or preview uploads pending.
    /// </summary>
    enum SyncAssetsAction
    {
        /// <summary>
        /// Nothing to sync
        /// </summary>
        None,

        /// <summary>
        /// There are some pending changes in preview images they should be synced 
        /// </summary>
        UploadingPreviews
    }
}
