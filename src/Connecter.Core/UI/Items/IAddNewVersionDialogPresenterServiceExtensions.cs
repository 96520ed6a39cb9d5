/*
 * Builds awaitable entry points for the add-new-version dialog from several argument shapes and
 * reduces them all to one AddNewVersionDialogOptions value. The rollback, new-version and
 * new-variant helpers each choose a factory on that type. Every path ends in the ShowAsync at the
 * top, which runs Show on the presenter through SendWorkAsync. The Task result is the user's
 * DialogUserChoice. Most new-version overloads only reshape their arguments and delegate to
 * another overload: a single item or status becomes a one-element array, and plain items become
 * content-source pairs.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Threading;
using Connecter.Model.BusinessObjects;
using Connecter.Services;

namespace Connecter.UI.Items
{
    public static class IAddNewVersionDialogPresenterServiceExtensions
    {
        public static Task<DialogUserChoice> ShowAsync(this IAddNewVersionDialogPresenterService service, AddNewVersionDialogOptions options)
        {
            // Every other method in this class funnels here, so changing the dispatch priority or
            // the work call affects all dialog variants.
            return service.SendWorkAsync(s => s.Show(options), DispatcherPriority.Normal);
        }

        #region For Rollback

        /// <summary>
        /// Skips the new-version overload chain and builds rollback options directly from the item
        /// and the version to return to.
        /// </summary>
        public static Task<DialogUserChoice> ShowForRollbackToVersionAsync(this IAddNewVersionDialogPresenterService service, IBaseItem item, IVersionDetails version)
        {
            return service.ShowAsync(AddNewVersionDialogOptions.ForRollbackToVersion(item, version));
        }

        #endregion For Rollback

        #region For New Version

        public static Task<DialogUserChoice> ShowForAddNewVersionAsync(
            this IAddNewVersionDialogPresenterService service,
            IBaseItem item,
            AddNewVersionDialogNavigationOptions navigationOptions)
        {
            // Makes the item its own content source, then defers to the single-pair overload,
            // which passes no status list.
            return service.ShowForAddNewVersionAsync(Model.Items.ItemNewVersionContentSourcePair.WithItemAsContentSource(item), navigationOptions);
        }

        public static Task<DialogUserChoice> ShowForAddNewVersionAsync(
            this IAddNewVersionDialogPresenterService service,
            IBaseItem item,
            Status status,
            AddNewVersionDialogNavigationOptions navigationOptions)
        {
            // Example of the chain: item plus status becomes a one-element status array here, then
            // a one-element item array, then content-source pairs, and finally ForNewVersion with
            // items, statuses and navigation options.
            return service.ShowForAddNewVersionAsync(item, new[] { status }, navigationOptions);
        }

        public static Task<DialogUserChoice> ShowForAddNewVersionAsync(
            this IAddNewVersionDialogPresenterService service,
            IBaseItem item,
            IEnumerable<Status> statuses,
            AddNewVersionDialogNavigationOptions navigationOptions)
        {
            return service.ShowForAddNewVersionAsync(new[] { item }, statuses, navigationOptions);
        }

        /// <summary>
        /// Same as the next overload but for a single status; it maps the items inline instead of
        /// delegating.
        /// </summary>
        public static Task<DialogUserChoice> ShowForAddNewVersionAsync(
            this IAddNewVersionDialogPresenterService service,
            IEnumerable<IBaseItem> items,
            Status status,
            AddNewVersionDialogNavigationOptions navigationOptions)
        {
            // Select is lazy, so each pair is created only when ForNewVersion or the dialog
            // enumerates the sequence; a null items argument makes Select throw
            // ArgumentNullException before any options exist.
            return service.ShowForAddNewVersionAsync(items.Select(item => Model.Items.ItemNewVersionContentSourcePair.WithItemAsContentSource(item)), new[] { status }, navigationOptions);
        }

        public static Task<DialogUserChoice> ShowForAddNewVersionAsync(
            this IAddNewVersionDialogPresenterService service,
            IEnumerable<IBaseItem> items,
            IEnumerable<Status> statuses,
            AddNewVersionDialogNavigationOptions navigationOptions)
        {
            return service.ShowForAddNewVersionAsync(items.Select(item => Model.Items.ItemNewVersionContentSourcePair.WithItemAsContentSource(item)), statuses, navigationOptions);
        }

        /// <summary>
        /// Unlike the status overloads, this one reaches the ForNewVersion factory that takes no
        /// statuses.
        /// </summary>
        public static Task<DialogUserChoice> ShowForAddNewVersionAsync(
            this IAddNewVersionDialogPresenterService service,
            IEnumerable<IBaseItem> items,
            AddNewVersionDialogNavigationOptions navigationOptions)
        {
            return service.ShowForAddNewVersionAsync(items.Select(item => Model.Items.ItemNewVersionContentSourcePair.WithItemAsContentSource(item)), navigationOptions);
        }

        /// <summary>
        /// The single-pair and pair-sequence overloads call different ForNewVersion factories, so
        /// one pair is not wrapped in a sequence here.
        /// </summary>
        public static Task<DialogUserChoice> ShowForAddNewVersionAsync(
            this IAddNewVersionDialogPresenterService service,
            Model.Items.ItemNewVersionContentSourcePair item,
            AddNewVersionDialogNavigationOptions navigationOptions)
        {
            return service.ShowAsync(AddNewVersionDialogOptions.ForNewVersion(item, navigationOptions));
        }

        public static Task<DialogUserChoice> ShowForAddNewVersionAsync(
            this IAddNewVersionDialogPresenterService service,
            IEnumerable<Model.Items.ItemNewVersionContentSourcePair> items,
            AddNewVersionDialogNavigationOptions navigationOptions)
        {
            return service.ShowAsync(AddNewVersionDialogOptions.ForNewVersion(items, navigationOptions));
        }

        /// <summary>
        /// Final step of the status-bearing new-version chain: the pairs, statuses and navigation
        /// options go unchanged to ForNewVersion.
        /// </summary>
        public static Task<DialogUserChoice> ShowForAddNewVersionAsync(
            this IAddNewVersionDialogPresenterService service,
            IEnumerable<Model.Items.ItemNewVersionContentSourcePair> items,
            IEnumerable<Status> statuses,
            AddNewVersionDialogNavigationOptions navigationOptions)
        {
            return service.ShowAsync(AddNewVersionDialogOptions.ForNewVersion(items, statuses, navigationOptions));
        }

        #endregion For New Version

        #region For New Variant

        /// <summary>
        /// A variant is built from a specific version of the item and an explicit content source,
        /// instead of treating the item as its own content source.
        /// </summary>
        public static Task<DialogUserChoice> ShowForAddNewVariantAsync(this IAddNewVersionDialogPresenterService service,
            IBaseItem item,
            IVersionDetails versionDetails,
            Model.Items.AddNewVersionContentSource contentSource,
            AddNewVersionDialogNavigationOptions navigationOptions)
        {
            return service.ShowAsync(AddNewVersionDialogOptions.ForNewVariant(
                item,
                versionDetails,
                contentSource,
                navigationOptions));
        }

        #endregion For New Variant
    }
}
