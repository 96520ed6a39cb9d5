/*
 * Forces a reinstall of the built-in Max script packages and reports progress through popup
 * notifications. An installing notice is shown first; after the forced install, the integration
 * manifest is updated to the requested version and a success notice is shown only when no package
 * failed. A reported failure and a thrown exception end in the same error notification, and the
 * exception is also logged.
 */
using sybelio.Diagnostics;
using System;
using System.Threading.Tasks;

namespace Connecter.Components.Integration.MaxIntegration
{
	internal class ReinstallIntegrationBuildInVersionAction
	{
		private readonly IPopupNotificationsQueue mPopupNotificationQueue;
		private readonly MaxScriptPackagesManager mPackagesManager;
		private readonly IntegrationManifestUpdater mIntegrationManifestUpdater;
		private readonly ReinstallIntegrationBuildInVersionActionParams mParams;

		public ReinstallIntegrationBuildInVersionAction(IPopupNotificationsQueue popupNotificationsQueue, MaxScriptPackagesManager packagesManager, IntegrationManifestUpdater integrationManifestUpdater, ReinstallIntegrationBuildInVersionActionParams prms)
		{
			mPopupNotificationQueue = popupNotificationsQueue;
			mPackagesManager = packagesManager;
			mIntegrationManifestUpdater = integrationManifestUpdater;
			mParams = prms;
		}

		public async Task ExecuteAsync()
		{
			try
			{
				mPopupNotificationQueue.PushInstallingMaxPluginNotification();

				// ForceInstall is requested so that packages already at the built-in version are
				// reinstalled as well.
				InstallFromBuildInVersionResult installResults = await mPackagesManager.InstallIntegrationFromBuildInVersion(ScriptInstallOptions.ForceInstall).ConfigureAwait(false);

				if (!installResults.HasFailedInstalls)
				{
					// The manifest is updated only when every install succeeded, so any failed
					// package leaves the recorded integration version unchanged.
					mIntegrationManifestUpdater.Update(mParams.IntegrationVersion);
					mPopupNotificationQueue.PushInstallMaxPluginSuccessfulNotification();
				}
				else
				{
					mPopupNotificationQueue.PushNotification("ERROR WHILE REINSTALLING PLUGIN");
				}
			}
			catch (Exception e)
			{
				Log.Error(e, "ERROR WHILE REINSTALLING PLUGIN");
				mPopupNotificationQueue.PushNotification("ERROR WHILE REINSTALLING PLUGIN");
			}
		}
	}

	internal class ReinstallIntegrationBuildInVersionActionParams
	{
		public VersionInfo IntegrationVersion { get; private set; }

		public ReinstallIntegrationBuildInVersionActionParams(VersionInfo integrationVersion)
		{
			IntegrationVersion = integrationVersion;
		}
	}
}
