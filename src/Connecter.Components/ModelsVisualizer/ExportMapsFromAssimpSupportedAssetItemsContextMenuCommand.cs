/*
 * Adds a context-menu command that is offered only when internal features are enabled, exactly one
 * item is targeted, and that item's extension is in AssimpSupportedExtensions. Running it hands
 * the injected file system, folder browser dialog and image previews generator, plus the item's
 * file path, to an ExportMapsFromAssimpSupportedAssetAction and executes that action.
 */
using Connecter.Model;
using Connecter.Services;
using Connecter.Model.Items;
using System.ComponentModel.Composition;
using sybelio.IO;

namespace Connecter.Components.ModelsVisualizer;

internal class ExportMapsFromAssimpSupportedAssetItemsContextMenuCommand : ItemsContextMenuCommandBase
{
	#region Private members   -------------------------------------------------

	private readonly IFileSystem mFileSystem;
	private readonly IFolderBrowserDialog mFolderBrowserDialog;
	private readonly IImagePreviewsGenerator mImagePreviesGenerator;

	#endregion   ///////////////////////////////////////////////////////////
	#region Properties   ------------------------------------------------------

	public override ItemsContextMenuCommandType CommandType => ItemsContextMenuCommandType.FormatSpecific;

	#endregion   ///////////////////////////////////////////////////////////
	#region Constructor   -----------------------------------------------------

	/// <summary>
	/// Composition supplies the three services through this constructor; they are only stored here
	/// and passed on in OnExecute.
	/// </summary>
	[ImportingConstructor]
	public ExportMapsFromAssimpSupportedAssetItemsContextMenuCommand(IFileSystem fileSystem, IFolderBrowserDialog folderBrowserDialog, IImagePreviewsGenerator imagePreviesGenerator)
	{
		mFileSystem = fileSystem;
		mFolderBrowserDialog = folderBrowserDialog;
		mImagePreviesGenerator = imagePreviesGenerator;
	}

	#endregion   ///////////////////////////////////////////////////////////
	#region Methods   ---------------------------------------------------------

	/// <summary>
	/// The internal-features flag is checked first, so when it is off the item is never inspected.
	/// </summary>
	public override CommandStatus GetStatus(ItemsContextMenuCommandContext ctx)
	{
		if (!InternalFeaturesState.AreInternalFeaturesEnabled)
			return CommandStatus.NotAvailable;
		
		if (!ctx.TargetsSingleItem || !AssimpSupportedExtensions.Contains(ctx.Target.Item.Extension))
			return CommandStatus.NotAvailable;

		return CommandStatus.Enabled("(INT) Export maps");
	}

	/// <summary>
	/// Reads ctx.Target.Item, the single target that GetStatus requires before it enables the
	/// command.
	/// </summary>
	protected override void OnExecute(ItemsContextMenuCommandContext ctx)
	{
		var action = new ExportMapsFromAssimpSupportedAssetAction(mFileSystem, mFolderBrowserDialog, mImagePreviesGenerator, ctx.Target.Item.FilePath);
		action.Execute();
	}

	#endregion   ///////////////////////////////////////////////////////////
}
