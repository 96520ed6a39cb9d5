/*
 * Adds a "Remove previews" tool, exported through MEF as a tool plugin, that removes all image
 * previews from whatever items are currently selected. MEF passes both services into the
 * constructor, which keeps them. Run reads the selection each time it is called and hands those
 * items to the image previews service, wrapped in a params object.
 */
using Connecter.Extensibility;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Items;
using System.Collections.Generic;
using System.ComponentModel.Composition;

namespace Connecter.Tools.RemoveItemsPreviews
{
    [Export(typeof(IToolPlugin))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    class RemoveItemPreviewsTool : ToolPluginBase
    {
        #region Construction

        [ImportingConstructor]
        public RemoveItemPreviewsTool(ICurrentStateService currentStateService,
                                      IImagePreviewsApplicationService imagePreviewsApplicationService)
            : base("Remove previews", PluginAvailability.Enabled, ToolsOrdering.RemoveItemPreviewsTool)
        {
            mCurrentStateService = currentStateService;
            mImagePreviewsApplicationService = imagePreviewsApplicationService;
        }
        #endregion Construction

        #region ToolPluginBase Overrides

        public override void Run()
        {
            IReadOnlyList<IBaseItem> selectedItems = mCurrentStateService.ItemsSelection.GetSelectedItems();
            var action = new RemoveAllImagePreviewsFromItemsParams(selectedItems);

            mImagePreviewsApplicationService.RemoveAllImagePreivewsFromItemsAsync(action);
        }
        #endregion // ToolPluginBase Overrides

        #region Attributes

        readonly ICurrentStateService mCurrentStateService;
        readonly IImagePreviewsApplicationService mImagePreviewsApplicationService;

        #endregion // Attributes
    }
}
