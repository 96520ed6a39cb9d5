/*
 * Adds a studio by packaging its source file into a temporary directory, reading the package
 * bytes, handing them to the studios service, and returning the stored studio with the packaging
 * warnings. ExecuteAsync owns the temporary directory; AddNewStudioAsync owns the package file and
 * deletes it whether or not the add succeeds.
 */
using System;
using System.Threading.Tasks;
using Connecter.IO;
using Connecter.Model;
using sybelio.IO;

namespace Connecter.Components.GeneratePreviewsWithStudios
{
	class AddNewStudioAction
	{
		private readonly IFileSystem mFileSystem;

		private readonly ISettingsManager mSettingsManager;

		private readonly IMaxAssetsManager mMaxAssetsManager;

		private readonly IPreviewsGenerator mPreviewsGenerator;

		private readonly StudiosInFileSystemService mStudiosInFileSystemService;

		private readonly AddNewStudioActionParams mParams;

		private PreviewRenderingStudioDetails Details { get { return mParams.Details; } }

		public AddNewStudioAction(IFileSystem fileSystem, ISettingsManager settingsManager, IMaxAssetsManager maxAssetsManager, IPreviewsGenerator previewsGenerator, StudiosInFileSystemService studiosInFileSystemService, AddNewStudioActionParams prms)
		{
			mFileSystem = fileSystem;
			mSettingsManager = settingsManager;
			mMaxAssetsManager = maxAssetsManager;
			mPreviewsGenerator = previewsGenerator;
			mStudiosInFileSystemService = studiosInFileSystemService;
			mParams = prms;
		}

		public async Task<AddStudioResult> ExecuteAsync()
		{
			var tempDirectory = mSettingsManager.GetRandomTempDataDirectory();
			// The using block spans the await, so the temporary directory is only disposed after
			// the whole add has finished or failed.
			using (mFileSystem.GetOrCreateDirectoryForTemporaryUse(tempDirectory))
			{
				return await AddNewStudioAsync(tempDirectory).ConfigureAwait(false);
			}
		}

		private async Task<AddStudioResult> AddNewStudioAsync(DirectoryPath tempDirectory)
		{
			var variationResult = await PackageStudioAsync(tempDirectory).ConfigureAwait(false);
			var manifest = variationResult.Manifest;
			var variationPackageFile = variationResult.PackageFilePath;

			// The try starts after packaging: if packaging throws there is no package path to
			// delete.
			try
			{
				var content = await mFileSystem.ReadFileBytesAsync(variationPackageFile).ConfigureAwait(false);

				mStudiosInFileSystemService.AddStudioFromPackage(manifest.Guid, manifest.StudioFileName, content, true);

				// The studio is looked up by the manifest's Guid so the result holds what the
				// service now has for it.
				var variation = mStudiosInFileSystemService.GetStudioByGuid(manifest.Guid);

				return AddStudioResult.Successful(variation, variationResult.Warnings);
			}
			finally
			{
				mFileSystem.DeleteFile(variationPackageFile, false);
			}
		}

		private async Task<PackageStudioResult> PackageStudioAsync(DirectoryPath destDirectoryPath)
		{
			// The package is written into the temporary directory passed in from ExecuteAsync.
			var action = new PackageStudioAction(mFileSystem, mMaxAssetsManager, mPreviewsGenerator,
				new PackageStudioActionParams(Details.StudioFilePath, destDirectoryPath, true, Details.ToPackagePreviewRenderingStudioDetails()));

			return await action.ExecuteAsync().ConfigureAwait(false);
		}
	}
}
