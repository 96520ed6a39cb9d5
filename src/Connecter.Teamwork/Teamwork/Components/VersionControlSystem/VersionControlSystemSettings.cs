/*
 * Shared, MEF-exported settings for the version control component. The storage provider name is
 * read and written through a settings provider for the active workspace. Revision downloads go to
 * the settings manager's temporary data directory.
 */
using Connecter.IO;
using Connecter.Model.BusinessObjects;
using System.ComponentModel.Composition;
using System;
namespace Connecter.Teamwork.Components.VersionControlSystem
{
	[PartCreationPolicy( CreationPolicy.Shared )]
	[Export( typeof( VersionControlSystemSettings ) )]
	internal class VersionControlSystemSettings
	{
		private const string SettingsSectionID = "2cdd065d-0e0d-4b5f-8886-f70d21534d2a";

		private readonly Lazy<ISettingsProvider> mSettingsProvider;

		private ISettingsProvider SettingsProvider { get { return mSettingsProvider.Value; } }

		public string ComponentName { get { return "VersionControlSystem"; } }

		public string StorageProviderName
		{
			// Not cached: every get and set goes straight to the settings provider.
			get { return SettingsProvider.TryGetStringValue( VersionControlSystemSettingKeys.StorageProviderName ); }
			set { SettingsProvider.SetStringValue( VersionControlSystemSettingKeys.StorageProviderName, value ); }
		}

		public DirectoryPath RevisionDownloadsDirectory { get; private set; }

		[ImportingConstructor]
		public VersionControlSystemSettings( ISettingsManager settingsManager, ITeamworkModuleState teamworkModuleState, IHostedTeamworkSharedSettingsProviderFactory settingsProviderFactory )
		{
			// Lazy creation defers reading the active workspace until settings are first accessed.
			// After that, the provider stays bound to that workspace for this instance's lifetime.
			// The cast throws if the active workspace is not an IHostedTeamworkWorkspace.
			mSettingsProvider = new Lazy<ISettingsProvider>( () => settingsProviderFactory.CreateSettingsProvider( (IHostedTeamworkWorkspace) teamworkModuleState.ActiveWorkspace, SettingsSectionID ) );

			// Captured once at construction, so later changes to the settings manager's directory
			// are not seen here.
			RevisionDownloadsDirectory = settingsManager.TemporaryDataDirectory;
		}
	}
}
