/*
 * Moves items out by drag and drop through a single intermediary file. On drag, their full paths
 * are written as JSON to the fixed drop file path, and only that file is offered in the drop list.
 * On drop, a one-file .ctrdrop list is recognised and the paths are read back from it. The drop
 * file location is the same path the install data factory writes into the add-on config. Every
 * drag writes to that same path.
 */
using System.Collections.Specialized;
using System.ComponentModel.Composition;
using PathUtil = Connecter.IO.PathUtil;
using System.Linq;
using System.Security.Policy;
using System.Windows;
using Connecter.IO;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using sybelio.Diagnostics;
using sybelio.IO;

namespace Connecter.Components.Integration.Blender
{
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export(typeof(IDragDropDataObjectProvider))]
	internal class BlenderIntegrationComponent : IDragDropDataObjectProvider
	{
		private readonly IFileSystem mFileSystem;

		[ImportingConstructor]
		public BlenderIntegrationComponent(IFileSystem fileSystem)
		{
			this.mFileSystem = fileSystem;
		}

		/// <summary>
		/// Accepts only a drop list of exactly one file ending in .ctrdrop. Two files, or a single
		/// file with another extension, are declined.
		/// </summary>
		public bool ProvidesServicesFor(DataObject data)
		{
			var fileListStrings = data.GetFileDropList();

			return fileListStrings.Count == 1 &&
				   PathUtil.HasExtension(fileListStrings[0], ".ctrdrop");
		}

		public bool IsDraggingFiles(DataObject data)
		{
			return true;
		}

		public bool TryCreateDataObject(System.Collections.Generic.IEnumerable<IBaseItem> items, out DataObject data)
		{
			data = null;
			// Passes only if every item answers IsBlendFile as true. An empty sequence also passes
			// and yields a drop file with an empty path list.
			if (this.CanDragDropItems(items))
			{
				data = CreateDataObject(items);
				return true;
			}
			else
			{
				return false;
			}
		}

		public bool TryGetFilesDropList(DataObject data, out System.Collections.Generic.IEnumerable<string> fileFullPaths)
		{
			fileFullPaths = null;
			var fileListStrings = data.GetFileDropList();
			if (fileListStrings.Count == 1 && PathUtil.HasExtension(fileListStrings[0], ".ctrdrop"))
			{
				fileFullPaths = GetFilePathsFromDropScript(fileListStrings[0]);
			}
			// True only when the .ctrdrop file was read and its FilePaths list is non-null. Any
			// other drop list leaves the out value null.
			return fileFullPaths != null;
		}

		private bool CanDragDropItems(System.Collections.Generic.IEnumerable<IBaseItem> items)
		{
			return !items.Any(i => !i.IsBlendFile());
		}

		private DataObject CreateDataObject(System.Collections.Generic.IEnumerable<IBaseItem> items)
		{
			var dropFile = GenerateDropFile(items);
			var dropFilePath = BlenderIntegrationSettings.DropFilePath;

			SaveDropFileToFS(dropFilePath, dropFile);
			return CreateDataObjectForDropFile(dropFilePath);
		}

		private void SaveDropFileToFS(FilePath dropFilePath, ConnecterDropFile dropFile)
		{
			mFileSystem.CreateFile(dropFilePath, JSONSerializer.Instance.SerializeToBytes(dropFile));
		}

		private DataObject CreateDataObjectForDropFile(FilePath dropFile)
		{
			var fileList = new StringCollection { dropFile.FullPath };
			var dataObject = new DataObject();
			dataObject.SetFileDropList(fileList);
			return dataObject;
		}

		private ConnecterDropFile GenerateDropFile(System.Collections.Generic.IEnumerable<IBaseItem> items)
		{
			return new ConnecterDropFile(items.Select(i => i.FilePath.FullPath).ToArray());
		}

		private System.Collections.Generic.IEnumerable<string> GetFilePathsFromDropScript(string fileFullPath)
		{
			var dropFile = JSONSerializer.Instance.DeserializeFromBytes<ConnecterDropFile>(mFileSystem.ReadFileBytes(fileFullPath));
			return dropFile.FilePaths;
		}
	}
}
