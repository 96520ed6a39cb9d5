/*
 * Outcome of CreateOrUpdatePackageAction, pairing a status with the manifest it refers to. The
 * factories cover the created and not-updated cases, and the updated statuses go through the
 * constructor.
 */
using Connecter.Extensibility.Integration;
using Connecter.Integration;

namespace Connecter.Components.Integration {
	internal class CreateOrUpdatePackageResult {

		public static CreateOrUpdatePackageResult Created( PackageManifest manifest )
		{
			return new CreateOrUpdatePackageResult( CreateOrUpdatePackageStatus.Created, 
			                                        manifest );
		}

		public static CreateOrUpdatePackageResult NotUpdated( PackageManifest manifest )
		{
			return new CreateOrUpdatePackageResult( CreateOrUpdatePackageStatus.NotUpdated,
													manifest );
		}

		public PackageManifest Manifest { get; private set; }

		public CreateOrUpdatePackageStatus Status { get; private set; }
		
		/// <summary>
		/// True for any status other than NotUpdated, including Created, so a newly created package
		/// also counts as updated.
		/// </summary>
		public bool HasUpdatedPackage => Status != CreateOrUpdatePackageStatus.NotUpdated;

		public CreateOrUpdatePackageResult( CreateOrUpdatePackageStatus status, PackageManifest manifest )
		{
			Status = status;
			Manifest = manifest;
		}

		/// <summary>
		/// Maps to the extensibility result: NotUpdated without a version, otherwise Updated
		/// carrying the manifest's version.
		/// </summary>
		public IntegrationPluginUpdateResult ToIntegrationPluginUpdateResult()
		{
			if ( !HasUpdatedPackage ) {
				return IntegrationPluginUpdateResult.NotUpdated;
			}

			return IntegrationPluginUpdateResult.Updated( Manifest.Version );
		}
	}
}
