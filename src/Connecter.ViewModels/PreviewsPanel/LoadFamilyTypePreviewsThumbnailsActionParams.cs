/*
 * Holds the inputs for one thumbnail load: the item whose file path goes to the generator, the
 * cache flag, the shared cancellation token and the view models to update.
 */
using System.Collections.Generic;
using System.Threading;
using Connecter.Model.BusinessObjects;

namespace Connecter.ViewModels.PreviewsPanel
{
    internal class LoadFamilyTypePreviewsThumbnailsActionParams
    {
        public IBaseItem Item { get; private set; }
        public bool IgnoreCache { get; private set; }
        public CancellationToken Cancellation { get; private set; }
        /// <summary>
        /// The action enumerates this once to set loading, once per preview and once to clear
        /// loading, so a lazy sequence is re-evaluated each time.
        /// </summary>
        public IEnumerable<RevitFamilyViewModel> Families { get; private set; }

        public LoadFamilyTypePreviewsThumbnailsActionParams(IBaseItem item, bool ignoreCache,
                                                            CancellationToken cancellation,
                                                            IEnumerable<RevitFamilyViewModel> families)
        {
            Item = item;
            IgnoreCache = ignoreCache;
            Cancellation = cancellation;
            Families = families;
        }
    }
}
