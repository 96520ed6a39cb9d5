/*
 * Offers a "Revit family properties" view through MEF for RFA-file items, but only while the
 * injected Revit families manager reports itself available; each created provider gets that
 * manager, the item and the caller's cancellation token.
 */
using System.ComponentModel.Composition;
using System.Threading;
using Connecter.Model;
using Connecter.Model.BusinessObjects;

namespace Connecter.UI.Items.DisplayingMetadata.Revit
{
	/// <summary>
	/// With the Shared policy, every importer uses one instance that holds the injected manager.
	/// </summary>
	[Export(typeof(IItemDisplayInfoProviderFactory))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	class RevitFamilyItemDisplayInfoProviderFactory : IItemDisplayInfoProviderFactory
	{
		readonly IRevitFamiliesManager mRevitFamiliesManager;
		public string Title
		{
			get { return "REVIT FAMILY PROPERTIES"; }
		}

		[ImportingConstructor]
		public RevitFamilyItemDisplayInfoProviderFactory(IRevitFamiliesManager revitFamiliesManager)
		{
			mRevitFamiliesManager = revitFamiliesManager;
		}

		public bool SupportsItem(IBaseItem item)
		{
			// The && short-circuits, so item.IsRFAFile() is never evaluated when the manager is
			// unavailable.
			return mRevitFamiliesManager.IsAvailable && item.IsRFAFile();
		}

		public IItemDisplayInfoProvider Create(IBaseItem item, CancellationToken cancellation)
		{
			return new RevitFamilyItemDisplayInfoProvider(mRevitFamiliesManager, item, cancellation);
		}
	}
}
