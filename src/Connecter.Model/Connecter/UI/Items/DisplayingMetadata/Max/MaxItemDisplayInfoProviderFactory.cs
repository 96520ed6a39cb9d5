/*
 * Exported through MEF as a single shared factory for the 3ds Max panel. It receives the max files
 * manager by constructor injection and creates a new MaxItemDisplayInfoProvider per item, passing
 * on the caller's cancellation token.
 */
using System.ComponentModel.Composition;
using System.Threading;
using Connecter.Model;
using Connecter.Model.BusinessObjects;

namespace Connecter.UI.Items.DisplayingMetadata.Max
{
    [Export(typeof(IItemDisplayInfoProviderFactory))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class MaxItemDisplayInfoProviderFactory : IItemDisplayInfoProviderFactory
    {
        private readonly IMaxFilesManager mMaxFilesManager;

        public string Title
        {
            get { return "3DS MAX PROPERTIES"; }
        }

        [ImportingConstructor]
        public MaxItemDisplayInfoProviderFactory(IMaxFilesManager maxFilesManager)
        {
            mMaxFilesManager = maxFilesManager;
        }

        public bool SupportsItem(IBaseItem item)
        {
            // The choice rests on the item alone; the manager is only handed on to the providers.
            return item.IsMaxFile();
        }

        public IItemDisplayInfoProvider Create(IBaseItem item, CancellationToken cancellation)
        {
            return new MaxItemDisplayInfoProvider(mMaxFilesManager, item, cancellation);
        }
    }
}
