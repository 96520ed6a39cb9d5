/*
 * Binds the message name "import_asset" to the shared add/update handling, with content that also
 * carries an AssetType string.
 */
using System.ComponentModel.Composition;
using Connecter.Integration;
using Connecter.Model;
using sybelio.IO;

namespace Connecter.Components.Integration.MaxIntegration
{
	/// <summary>
	/// Exported to MEF as an IMessageHandler with the Shared creation policy, so a container hands
	/// out a single instance.
	/// </summary>
	[Export(typeof(IMessageHandler))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal class ImportAssetFromMaxMessageHandler : AddUpdateMaxMessageHandlerBase<ImportAssetFromMaxMessageContent>
	{
		/// <summary>
		/// MEF supplies every parameter from exported parts; they are forwarded, reordered, to the
		/// base.
		/// </summary>
		[ImportingConstructor]
		public ImportAssetFromMaxMessageHandler(IFileSystem fileSystem, IItemsManager itemsManager, ISettingsManager settingsManager, ICurrentStateService currentStateService, IItemPreviewsManager itemPreviewsManager, Services.IMessageDialog messageDialog, IRepositoriesManager repositoriesManager, ITagsManager tagsManager, IPopupNotificationsQueue popupNotificationsQueue)
			: base(fileSystem, tagsManager, itemsManager, settingsManager, currentStateService, repositoriesManager, itemPreviewsManager, messageDialog, popupNotificationsQueue)
		{
		}

		protected override string MessageName => "import_asset";
	}

	public class ImportAssetFromMaxMessageContent : AddUpdateMessageContentBase
	{
		public string? AssetType { get; set; }
	}
}
