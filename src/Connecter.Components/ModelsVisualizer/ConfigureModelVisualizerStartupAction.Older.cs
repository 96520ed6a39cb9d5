/*
 * Prepares the model visualizer at startup. It points Assimp's native library lookup at the lib
 * directory, then checks the stored visualizer versions against 5 and 10 and stores those values.
 * It writes the embedded studio HDR into temporary data and records its path for PBR rendering.
 * Finally it publishes ModelVisualizerInitialized with whether each version differed.
 */
using System;
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using Assimp.Unmanaged;
using sybelio.IO;
using Connecter.Components.Properties;
using Connecter.Extensibility;
using Connecter.IO;

namespace Connecter.Components.ModelsVisualizer
{
	[PartCreationPolicy(CreationPolicy.NonShared)]
	[Export(typeof(IStartupAction))]
	internal class ConfigureModelVisualizerStartupAction : IStartupAction
	{
		private readonly IFileSystem mFileSystem;
		private readonly ISettingsManager mSettingsManager;
		private readonly IModelVisualizerSettingsProvider mSettingsProvider;

		public double OrderingPriority => double.MinValue;

		[ImportingConstructor]
		public ConfigureModelVisualizerStartupAction(
			IFileSystem fileSystem,
			ISettingsManager settingsManager,
			IModelVisualizerSettingsProvider modelVisualizerSettingsProvider)
		{
			mFileSystem = fileSystem;
			mSettingsManager = settingsManager;
			mSettingsProvider = modelVisualizerSettingsProvider;
		}

		public async Task ExecuteAsync()
		{
			var settingsManager = mSettingsManager;
			AssimpLibrary.Instance.Resolver.SetProbingPaths(new[] { settingsManager.LibDirectory.FullPath });     // Search .DLL in provided path

			mSettingsProvider.Initialize();
			// The flags are taken before the stored values are overwritten, so the event still
			// reports the difference.
			bool isAssimpVersionUpdated = mSettingsProvider.AssimpVisualizerVersion != 5;
			bool isSubstanceVersionUpdated = mSettingsProvider.SubstanceVisualizerVersion != 10;

			if (isAssimpVersionUpdated)
			{
				mSettingsProvider.AssimpVisualizerVersion = 5;
			}

			if (isSubstanceVersionUpdated)
			{
				mSettingsProvider.SubstanceVisualizerVersion = 10;
			}

			// A failed HDR write is swallowed, HDRFilePath keeps its previous value, and the event
			// is still published.
			try
			{
				var savePath = settingsManager.TemporaryDataDirectory.GetFilePath("studio.hdr");
				mFileSystem.WriteDataToFile(savePath, Resources.studio);
				PBRDefaultRenderingSettings.HDRFilePath = savePath;
			}
			catch (Exception)
			{
			}

			await MessageBus.PublishEventAsync(new ModelVisualizerInitialized(isAssimpVersionUpdated, isSubstanceVersionUpdated));
		}
	}
}
