/*
 * Shared MEF-exported descriptor that handles both the single-repository and the
 * repository-with-subrepositories supply types. It creates supply actions for the state's selected
 * repository, passes the same imported services to every action, and reports its actions as
 * cachable.
 */
using System.ComponentModel.Composition;
using sybelio.IO;
using Connecter.Model.Items;

namespace Connecter.Model
{
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export(typeof(IItemsSupplyActionDescriptor))]
	internal class RepositoryItemsSupplyActionDescriptor : IItemsSupplyActionDescriptor
	{
		private readonly IItemTypeSystem mTypeSystem;
		private readonly IFileSystem mFileSystem;
		private readonly ISettingsManager mSettingsManager;
		private readonly IItemsManager mItemsManager;
		private readonly IRepositoriesManager mRepositoriesManager;

		[ImportingConstructor]
		public RepositoryItemsSupplyActionDescriptor(IItemTypeSystem typeSystem, IFileSystem fileSystem, ISettingsManager settingsManager, IItemsManager itemsManager, IRepositoriesManager repositoriesManager)
		{
			mTypeSystem = typeSystem;
			mFileSystem = fileSystem;
			mItemsManager = itemsManager;
			mSettingsManager = settingsManager;
			mRepositoriesManager = repositoriesManager;
		}

		public bool CanCreateAction(ItemsSupplyType supplyType)
		{
			return supplyType == ItemsSupplyType.SingleRepository || supplyType == ItemsSupplyType.RepositoryAndSubrepositories;
		}

		public bool IsActionCachable => true;

		public IItemsSupplyAction Create(ICurrentStateService state)
		{
			// Only the selected repository is taken from the state, not the supply type, so both
			// accepted supply types get an action built from the same arguments.
			return new RepositoryItemsSupplyAction(mTypeSystem, mFileSystem, mSettingsManager, mItemsManager, mRepositoriesManager, state.SelectedRepository);
		}
	}
}
