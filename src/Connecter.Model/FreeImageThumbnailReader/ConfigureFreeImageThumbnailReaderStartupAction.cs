/*
 * Runs at startup to compare the FreeImage thumbnail reader's stored settings version with the
 * current one and announce the result on the message bus.
 */
namespace Connecter.Model.FreeImageThumbnailReader
{
	using System.ComponentModel.Composition;
	using System.Threading.Tasks;
	using Connecter;
	using Connecter.Extensibility;

	/// <summary>
	/// Exported through MEF as a startup action; NonShared gives each import its own instance.
	/// </summary>
	[Export(typeof(IStartupAction))]
	[PartCreationPolicy(CreationPolicy.NonShared)]
	internal class ConfigureFreeImageThumbnailReaderStartupAction : IStartupAction
	{
		private readonly FreeImageThumbnailReaderSettings mSettings;

		public double OrderingPriority
		{
			get { return double.MinValue; }
		}

		[ImportingConstructor]
		public ConfigureFreeImageThumbnailReaderStartupAction(IComponentSettingsProvider componentSettingsProvider)
		{
			mSettings = new FreeImageThumbnailReaderSettings(componentSettingsProvider);
		}

		public async Task ExecuteAsync()
		{
			// Initialize must run before the versions are read. If stored is 2 and current is 3,
			// the stored version becomes 3 and the event carries (2, 3); on a match the event is
			// still published, with a null change.
			mSettings.Initialize();

			int storedVersion = mSettings.StoredVersion;
			int currentVersion = mSettings.CurrentVersion;

			FreeImageThumbnailReaderVersionChange versionChange = null;

			if (storedVersion != currentVersion)
			{
				mSettings.StoredVersion = currentVersion;

				//If the version has changed create the data for other components to do migration if necessary.
				versionChange = new FreeImageThumbnailReaderVersionChange(storedVersion, currentVersion);
			}

			await MessageBus.PublishEventAsync(new FreeImageThumbnailReaderInitialized(versionChange));
		}
	}
}
