/*
 * Moves the image catalogger settings between a settings provider and its view model.
 * InitializeSettings initializes the wrapped provider, then copies each stored value onto the view
 * model, including which image extensions are checked. TrySaveSettings writes the view model's
 * values back, so InitializeSettings must run first for the view model to start from stored
 * values.
 */
using System;
using System.Linq;
using Connecter.Components.ImageItemsCatalogger;
using sybelio.Diagnostics;

namespace Connecter.ViewModels.ImageItemsCatalogger
{

	internal class ImageItemsCataloggerSettingsHelper
	{

		#region Constructors

		public ImageItemsCataloggerSettingsHelper(
			ImageItemsCataloggerViewModel viewModel,
			IComponentSettingsProvider settingsProvider)
		{
			mViewModel = viewModel;
			// The helper reads values from this wrapper only after InitializeSettings has called
			// Initialize on it.
			mSettingsProvider = new ImageItemsCataloggerSettingsProvider(settingsProvider);
		}

		#endregion

		#region Methods

		public void InitializeSettings()
		{
			mSettingsProvider.Initialize();

			mViewModel.TagName = mSettingsProvider.ParentTagName;
			mViewModel.IgnoreWhitespaceInNames = mSettingsProvider.IgnoreWhitespaceInNames;
			mViewModel.UppercaseFirstLetterInTagNames = mSettingsProvider.UppercaseFirstLetterInTagNames;
			mViewModel.ParseKeywordAsTagPath = mSettingsProvider.ParseKeywordAsTagPath;
			mViewModel.IncludeSubrepositories = mSettingsProvider.IncludeSubrepositories;

			var repositoryMode = mSettingsProvider.RepositoryMode;
			// Only FolderAndSubfolders sets AllFolders; every other stored mode falls back to
			// OnlySelectedFolder. The other flag is not cleared here.
			switch (repositoryMode)
			{
				case ImageItemsCataloggerRepositoryMode.FolderAndSubfolders:
					mViewModel.AllFolders = true;
					break;
				default:
					mViewModel.OnlySelectedFolder = true;
					break;
			}

			InitializeImageExtensions();
		}

		void InitializeImageExtensions()
		{
			var selectedExtensions = mSettingsProvider.ImageExtensions;
			// With stored extensions, each item is checked exactly when its extension is in the
			// set, ignoring case: a stored "png" checks "PNG" and leaves "jpg" unchecked. An empty
			// stored list unchecks every item.
			if (selectedExtensions.Any())
			{
				var extensionsSet = selectedExtensions.ToHashSet(StringComparer.OrdinalIgnoreCase);
				foreach (var extension in mViewModel.ImageExtensionsInternal)
				{
					extension.IsChecked = extensionsSet.Contains(extension.Extension);
				}
			}
			else
			{
				foreach (var extension in mViewModel.ImageExtensionsInternal)
				{
					extension.IsChecked = false;
				}
			}
		}

		/// <summary>
		/// Returns true when all values were stored and false when saving threw; the exception is
		/// logged, not rethrown.
		/// </summary>
		public bool TrySaveSettings()
		{
			// Values are written one by one, so a failure partway leaves the earlier ones already
			// set on the provider.
			try
			{
				mSettingsProvider.ParseKeywordAsTagPath = mViewModel.ParseKeywordAsTagPath;
				mSettingsProvider.IgnoreWhitespaceInNames = mViewModel.IgnoreWhitespaceInNames;
				mSettingsProvider.UppercaseFirstLetterInTagNames = mViewModel.UppercaseFirstLetterInTagNames;
				mSettingsProvider.ParentTagName = mViewModel.TagName;
				// Assigns a deferred query over the view model's items that yields only the
				// checked extensions.
				mSettingsProvider.ImageExtensions = mViewModel.ImageExtensionsInternal
					.Where(vm => vm.IsChecked).Select(vm => vm.Extension);
				mSettingsProvider.IncludeSubrepositories = mViewModel.IncludeSubrepositories;

				// AllFolders false saves SelectedFolderOnly, which InitializeSettings reads back
				// as OnlySelectedFolder.
				var repositoryMode = mViewModel.AllFolders
					? ImageItemsCataloggerRepositoryMode.FolderAndSubfolders : ImageItemsCataloggerRepositoryMode.SelectedFolderOnly;
				mSettingsProvider.RepositoryMode = repositoryMode;

				return true;
			}
			catch (System.Exception exception)
			{
				Log.Error(exception, "Error while saving settings");
				return false;
			}
		}

		#endregion

		#region Fields

		private readonly ImageItemsCataloggerViewModel mViewModel;
		private readonly ImageItemsCataloggerSettingsProvider mSettingsProvider;

		#endregion

	};

}
