/*
 * Writes a plugin package's bytes to a file path and reports whether the file was created,
 * replaced or left as is, then queues user notifications. ExecuteAsync first checks whether the
 * file exists. If it does not, the package is written and a Created result is returned. If it
 * does, the manifest inside the incoming bytes is compared with the one in the existing file, and
 * the file is rewritten only when the incoming package is a newer version or has newer content.
 * The resulting status then decides which notification, if any, is pushed.
 */
using Connecter.IO;
using Connecter.Integration;
using sybelio.IO;
using System;
using System.Threading.Tasks;

namespace Connecter.Components.Integration {

	internal class CreateOrUpdatePackageAction {

		private readonly IFileSystem mFileSystem;
		private readonly INotificationsQueue mNotificationsQueue;
		private readonly IPluginInstallationsUpdater mInstallationsUpdater;

		private readonly CreateOrUpdatePackageActionParams mParams;

		public CreateOrUpdatePackageAction( IFileSystem fileSystem,
		                                    INotificationsQueue notificationsQueue,
		                                    IPluginInstallationsUpdater installationsUpdater,
		                                    CreateOrUpdatePackageActionParams prms ) {
			mFileSystem         = fileSystem;
			mNotificationsQueue = notificationsQueue;
			mInstallationsUpdater = installationsUpdater;

			mParams = prms;
		}

		public async Task<CreateOrUpdatePackageResult> ExecuteAsync()
		{
			// Whether the target file exists selects the path: a missing file is always written
			// without any manifest comparison.
			var fileExists = await mFileSystem.FileExistsAsync( mParams.FilePath )
			                                  .ConfigureAwait( false );
			
			CreateOrUpdatePackageResult result = null;

			if ( fileExists ) {
				result = await ReplaceExistingPackageIfNecessaryAsync()
					           .ConfigureAwait( false );
			}
			else {
				var manifest = await CreatePackageInFSAsync()
					               .ConfigureAwait( false );

				result = CreateOrUpdatePackageResult.Created( manifest );
			}

			// Runs on every path, but Created and NotUpdated results push nothing, since only the
			// two updated statuses are handled there.
			await PushNotificationsIfNecessaryAsync( result ).ConfigureAwait( false );

			return result;
		}

		private async Task<CreateOrUpdatePackageResult> ReplaceExistingPackageIfNecessaryAsync()
		{
			var fileSystemManifest = PluginArchiveReader.GetManifestFromFile<PackageManifest>( mFileSystem, 
			                                                                              mParams.FilePath );

			var manifestFromArchive = PluginArchiveReader.GetManifestFromArchive<PackageManifest>( mParams.PackageBytes );

			// The incoming archive's manifest is compared against the one on disk, so the result
			// describes the new package relative to the existing file.
			var comparisonResult = manifestFromArchive.CompareTo( fileSystemManifest );

			if ( ShouldReplacePackage( comparisonResult ) ) {
				// Rewrites the file and reads the manifest again from the incoming bytes, so the
				// result carries the new package's manifest.
				var manifest = await CreatePackageInFSAsync().ConfigureAwait( false );

				return new CreateOrUpdatePackageResult( GetStatusFromComparison( comparisonResult ), manifest );
			}

			// If we don't have to update the version, return a not-updated result
			// that won't trigger any notifications;
			return CreateOrUpdatePackageResult.NotUpdated( fileSystemManifest );
		}
		
		/// <summary>
		/// Only NewerVersion and NewerContent trigger a rewrite; any other comparison result keeps
		/// the existing file.
		/// </summary>
		private bool ShouldReplacePackage( PackageManifestComparisonResult manifestComparisonResult ) {
			return manifestComparisonResult == PackageManifestComparisonResult.NewerVersion ||
				   manifestComparisonResult == PackageManifestComparisonResult.NewerContent;
		}

		private CreateOrUpdatePackageStatus GetStatusFromComparison( PackageManifestComparisonResult comparisonResult )
		{
			switch ( comparisonResult ) {
				case PackageManifestComparisonResult.NewerVersion:
					return CreateOrUpdatePackageStatus.UpdatedFromNewVersion;
				case PackageManifestComparisonResult.NewerContent:
					return CreateOrUpdatePackageStatus.UpdatedWithNewContent;
				// Not reached from ReplaceExistingPackageIfNecessaryAsync, which calls this only
				// after ShouldReplacePackage has accepted one of the two cases above.
				default:
					return CreateOrUpdatePackageStatus.NotUpdated;
			}
		}

		private async Task<PackageManifest> CreatePackageInFSAsync()
		{
			// The parent directory is created first, so writing the file does not depend on the
			// folder already existing.
			await mFileSystem.CreateDirectoryIfNotExistsAsync( mParams.FilePath.DirectoryPath )
			           .ConfigureAwait( false );

			await mFileSystem.WriteDataToFileAsync( mParams.FilePath, mParams.PackageBytes )
			           .ConfigureAwait( false );

			return await PluginArchiveReader.GetManifestFromArchiveAsync<PackageManifest>( mParams.PackageBytes )
			                                .ConfigureAwait( false );
		}

		private async Task PushNotificationsIfNecessaryAsync( CreateOrUpdatePackageResult result ){
			if ( result.Status == CreateOrUpdatePackageStatus.UpdatedWithNewContent ) {
				// With this flag set, content-only updates stay silent, leaving notifications to
				// version updates that find older installations.
				if ( !mParams.ShowNotificatonsForOutdatedInsllattionsOnly ) {
					mNotificationsQueue.PushNewIntegrationsAvailableNotification( mParams.PluginName );
				}
			} else if ( result.Status == CreateOrUpdatePackageStatus.UpdatedFromNewVersion ) {
				// The version notification is pushed only when some installation is older than the
				// new manifest's version; UpdateOutdatedInstallationsAsync is passed in as the
				// action the notification can run.
				var hasOldInstallations = await mInstallationsUpdater
					                          .HasOlderInstallationsAsync( result.Manifest.Version )
					                          .ConfigureAwait( false );

				if ( hasOldInstallations ) {
					mNotificationsQueue
						.PushPluginUpdateAvailableNotification( mParams.PluginName, 
						                                        result.Manifest.Version, 
						                                        mInstallationsUpdater.UpdateOutdatedInstallationsAsync );
				}
			}
		}
	}
}
