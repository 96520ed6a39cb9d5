/*
 * Shared folder-based preview-images provider whose previews live in the active workspace's
 * full-size previews directory.
 */
using sybelio.IO;
using Connecter.DataAccess;
using Connecter.DataAccess.Items;
using Connecter.Model;
using System.ComponentModel.Composition;

namespace Connecter.Personal.DataAccess
{
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export(typeof(IItemPreviewImagesDataProvider))]
	class ItemPreviewImagesDataProvider : InFolderItemPreviewImagesDataProvider
	{
		/// <summary>
		/// ActiveWorkspace is read once, at construction, so it must already be set when MEF builds
		/// this shared part.
		/// </summary>
		[ImportingConstructor]
		public ItemPreviewImagesDataProvider(IFileSystem fileSystem, IPersonalModuleState moduleState,
			IPreviewsGenerator previewsGenerator)
			: base(fileSystem, previewsGenerator, moduleState.ActiveWorkspace.FullSizePreviewsDirectoryPath)
		{}
	}
}
