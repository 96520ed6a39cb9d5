/*
 * Connects the application to Max by drag and drop through generated drop script (.ds) files.
 * Dragging items out writes a script that lists their paths and wraps that script's path in a
 * DataObject. Dropping a single .ds file in reads it back as file paths or as a materials drop
 * list. The constructor prepares settings, the API host and the documents synchronizer. Initialize
 * must run before any data object is created, because it builds the DropScriptFactory. Start then
 * opens the API host and hands its DLL path to the factory.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

using Connecter.IO;
using Connecter.Model;
using Connecter.Extensibility;
using Connecter.Model.BusinessObjects;
using sybelio.IO;
using Connecter.Input;
using Connecter.Components.GeneratePreviewsWithStudios;

namespace Connecter.Components.Integration.MaxIntegration
{
	[Export(typeof(IApplicationComponent))]
	[Export(typeof(IMatFilesDragDropObjectManager))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export(typeof(IDragDropDataObjectProvider))]
	class MaxIntegrationComponent : ApplicationComponentBase, IDragDropDataObjectProvider, IMatFilesDragDropObjectManager
	{
		private readonly IFileSystem mFileSystem;
		private readonly IKeyboardService mKeyboardService;
		private readonly ConnecterApiHost mApiHost;
		private readonly DocumentsSynchronizer mDocumentsSynchronizer;

		private DropScriptFactory mDropScriptFactory;
		/// <summary>
		/// Path of the most recently generated drop script, which is deleted when the next one is
		/// created.
		/// </summary>
		private FilePath mCurrentDropScriptFileFullPath;

		[ImportingConstructor]
		public MaxIntegrationComponent
		(
			IFileSystem fileSystem,
			IItemsManager itemsManager,
			ISettingsManager settingsManager,
			IKeyboardService keyboardService,
			IPluginSettingsProvider pluginSettingsProvider,
			IItemPreviewWithStudioGenerationManager itemPreviewWithStudioGenerationManager)
		{
			mFileSystem = fileSystem;
			mKeyboardService = keyboardService;
			mApiHost = new ConnecterApiHost(itemsManager);

			// Settings are initialized before the synchronizer is built, because the synchronizer
			// is given MaxIntegrationSettings.WorkingDirectory.
			MaxIntegrationSettings.Initialize(settingsManager, pluginSettingsProvider);

			mDocumentsSynchronizer = new DocumentsSynchronizer(mFileSystem, settingsManager, itemPreviewWithStudioGenerationManager, MaxIntegrationSettings.WorkingDirectory, true);
		}

		public override AppComponentInitResult Initialize()
		{
			var resourceInitializer = new ResourceInitializer(mFileSystem);
			resourceInitializer.Run();

			mDocumentsSynchronizer.Initialize();
			mDocumentsSynchronizer.Run();
			
			// The factory takes the full paths of the synchronizer's tags and root folders
			// documents, so it can only be created after the synchronizer has run.
			mDropScriptFactory = new DropScriptFactory(mDocumentsSynchronizer.TagsDoc.FullPath, mDocumentsSynchronizer.RootFoldersDoc.FullPath);

			return AppComponentInitResult.Keep;
		}

		/// <summary>
		/// Any exception while opening the host is caught and ignored. In that case the factory's
		/// ApiDllFullPath is not assigned.
		/// </summary>
		public async override void Start()
		{
			try
			{
				await mApiHost.OpenAsync().ConfigureAwait(false);
				mDropScriptFactory.ApiDllFullPath = mApiHost.ApiDllFullPath;
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Only a drop of exactly one file with the .ds extension is handled here.
		/// </summary>
		bool IDragDropDataObjectProvider.ProvidesServicesFor(DataObject data)
		{
			var dropList = data.GetFileDropList();
			return dropList.Count == 1 && dropList[0].HasExtension(FileExtensions.DS);
		}

		bool IDragDropDataObjectProvider.IsDraggingFiles(DataObject data)
		{
			return !MaterialsDragDropService.IsDragginMaterial(data);
		}

		/// <summary>
		/// Returns the paths listed in the script only for a single .ds file that is not a material
		/// drag. Material drags are read through TryGetDraggedMaterial instead.
		/// </summary>
		bool IDragDropDataObjectProvider.TryGetFilesDropList(DataObject data, out IEnumerable<string> fileFullPaths)
		{
			fileFullPaths = null;
			var dropList = data.GetFileDropList();

			if (dropList.Count == 1 && dropList[0].HasExtension(FileExtensions.DS))
			{
				if (!MaterialsDragDropService.IsDragginMaterial(data))
				{
					fileFullPaths = FilePathsFromDropScriptExtractor.GetFilePathsFromDropScript(mFileSystem, dropList[0]);
				}
			}
			return fileFullPaths != null;
		}

		bool IDragDropDataObjectProvider.TryCreateDataObject(IEnumerable<IBaseItem> items, out DataObject dobj)
		{
			dobj = null;
			// Holding Alt widens the accepted extensions from MainExtensions to AllExtensions.
			// Every item must match, otherwise no data object is made. An empty items sequence
			// passes All and still produces a data object.
			var allmaxfiles = mKeyboardService.IsAltActive() ? items.All(i => MaxIntegrationSettings.AllExtensions.Contains(i.Extension.Value)) :
				items.All(i => MaxIntegrationSettings.MainExtensions.Contains(i.Extension.Value));

			if (allmaxfiles)
			{
				dobj = CreateDataObjectCore(items.Select(i => i.FilePath));
			}
			return dobj != null;
		}

		bool IMatFilesDragDropObjectManager.IsDraggingMaterial(DataObject data)
		{
			MaxMaterialsDropList dropList = null;
			// Same check as TryGetDraggedMaterial, with the resulting list discarded.
			return (this as IMatFilesDragDropObjectManager).TryGetDraggedMaterial(data, out dropList);
		}

		bool IMatFilesDragDropObjectManager.TryGetDraggedMaterial(DataObject data, out MaxMaterialsDropList dropList)
		{
			dropList = null;
			var filedrop = data.GetFileDropList();

			if (filedrop.Count == 1 && filedrop[0].HasExtension(FileExtensions.DS))
			{
				var dropScriptFilePath = filedrop[0];
				var dropScriptContent = mFileSystem.ReadTextFromFile(dropScriptFilePath);

				var filePathsInDropScript = FilePathsFromDropScriptExtractor.GetFilePathsFromDropScriptText(dropScriptContent);

				// Only a script that references exactly one file is treated as a possible material
				// drop.
				if (filePathsInDropScript.Count == 1)
				{
					dropList = MaterialsDragDropService.TryExtractMaterialsDropListFromDataObject(filePathsInDropScript[0].ToFilePath(), data);
				}
			}
			return dropList != null;
		}

		DataObject IMatFilesDragDropObjectManager.CreateDataObject(MaxMaterialsDropList dropList)
		{
			// The drop list goes both into the generated script and, through the next call, into
			// the data object's material details.
			var dataObject = CreateDataObjectCore(new[] { dropList.FilePath}, dropList);
			MaterialsDragDropService.IncludeMaterialsDetailsInDataObject(dataObject, dropList);
			return dataObject;
		}

		/// <summary>
		/// Requires Initialize to have run, because it uses mDropScriptFactory. Each call replaces
		/// the previous script: it starts deleting the old file, writes new content to a random .ds
		/// path in the component directory, and returns a data object for that path. The script
		/// content is generated with its own path included.
		/// </summary>
		private DataObject CreateDataObjectCore(IEnumerable<FilePath> filePaths, MaxMaterialsDropList maxMaterialsDropList = null)
		{
			if (mCurrentDropScriptFileFullPath.IsNotNullOrEmpty())
			{
				mFileSystem.DeleteFileAsync(mCurrentDropScriptFileFullPath, false);
			}
			var dropScriptFileFullPath = MaxIntegrationSettings.ComponentDirectory.GetRandomFilePath(FileExtensions.DS);
			var dropScriptContent = mDropScriptFactory.GenerateDropScriptContent(filePaths, dropScriptFileFullPath, maxMaterialsDropList);
			mFileSystem.WriteDataToFile(dropScriptFileFullPath, dropScriptContent);
			mCurrentDropScriptFileFullPath = dropScriptFileFullPath;

			return DataObjectService.CreateDataObjectForFilePath(mCurrentDropScriptFileFullPath);
		}
	}
}
