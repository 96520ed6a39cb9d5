/*
 * Builds the search supply action for a repository search, picking the action type from the mode
 * in the current state. MEF creates the descriptor and injects services that it stores unchanged
 * and passes on to each action it builds. Create reads the search string, options and, in the
 * selected-folder mode, the selected repository from the state at the moment of the call.
 */
using System.ComponentModel.Composition;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Items;
using Connecter.IO;
using sybelio;
using sybelio.IO;

namespace Connecter.Model
{
	/// <summary>
	/// One shared descriptor serves both repository search modes; the action it builds may be
	/// cached.
	/// </summary>
	[Export(typeof(IItemsSupplyActionDescriptor))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal class SearchItemsFromRepositorySupplyActionDescriptor : IItemsSupplyActionDescriptor
	{
		/// <summary>
		/// These six services are set once by the constructor and shared by every action Create
		/// returns.
		/// </summary>
		private readonly IFileSystem mFileSystem;
		private readonly IItemsManager mItemsManager;
		private readonly IItemTypeSystem mTypeSystem;
		private readonly ISettingsManager mSettingsManager;
		private readonly IImageFilesManager mImageFilesManager;
		private readonly IRootRepositoriesContainer mRepositoriesContainer;

		public bool IsActionCachable
		{
			get { return true; }
		}

		[ImportingConstructor]
		public SearchItemsFromRepositorySupplyActionDescriptor(IItemTypeSystem typeSystem, IFileSystem fileSystem, IItemsManager itemsManager, ISettingsManager settingsManager, IImageFilesManager imageFilesManager, IRootRepositoriesContainer repositoriesContainer)
		{
			mTypeSystem = typeSystem;
			mFileSystem = fileSystem;
			mItemsManager = itemsManager;
			mSettingsManager = settingsManager;
			mImageFilesManager = imageFilesManager;
			mRepositoriesContainer = repositoriesContainer;
		}

		public bool CanCreateAction(ItemsSupplyType supplyType)
		{
			// Only the supply type is checked here; Create then branches on the state's ItemsMode,
			// a separate value.
			return supplyType == ItemsSupplyType.SearchInAllRepositories || supplyType == ItemsSupplyType.SearchInSelectedRepository;
		}

		/// <summary>
		/// Returns null for any mode other than all repositories or the selected repository, even
		/// when CanCreateAction accepted the supply type.
		/// </summary>
		public IItemsSupplyAction Create(ICurrentStateService state)
		{
			if (state.ItemsMode == ItemsSupplyMode.SearchInAllFolders)
			{
				// Receives the repositories container, so this action is given the whole root
				// container rather than one repository.
				return new SearchItemsInAllRepositoriesSupplyAction(mTypeSystem, mFileSystem, mItemsManager, mSettingsManager, mRepositoriesContainer, mImageFilesManager, state.ItemsSearchString, state.ItemsSearchOptions);
			}

			if (state.ItemsMode == ItemsSupplyMode.SearchInSelectedFolder)
			{
				// The two constructors order their arguments differently: here the selected
				// repository comes before the image files manager.
				return new SearchItemsFromRepositorySupplyAction(mTypeSystem, mFileSystem, mItemsManager, mSettingsManager, state.SelectedRepository, mImageFilesManager, state.ItemsSearchString, state.ItemsSearchOptions);
			}

			return null;
		}
	}
}
