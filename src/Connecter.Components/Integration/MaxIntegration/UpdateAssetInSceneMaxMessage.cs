/*
 * Binds the message name "update_asset" to the shared add/update handling; its content adds no
 * fields to the base.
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
	internal class UpdateAssetMaxMessageHandler : AddUpdateMaxMessageHandlerBase<UpdateAssetMaxMessageContent>
	{
		/// <summary>
		/// MEF supplies every parameter; they are forwarded, reordered, to the base.
		/// </summary>
		[ImportingConstructor]
		public UpdateAssetMaxMessageHandler(IFileSystem fileSystem, IItemsManager itemsManager, ISettingsManager settingsManager, ICurrentStateService currentStateService, IItemPreviewsManager itemPreviewsManager, Services.IMessageDialog messageDialog, IRepositoriesManager repositoriesManager, ITagsManager tagsManager, IPopupNotificationsQueue popupNotificationsQueue)
			: base(fileSystem, tagsManager, itemsManager, settingsManager, currentStateService, repositoriesManager, itemPreviewsManager, messageDialog, popupNotificationsQueue)
		{
		}

		protected override string MessageName => "update_asset";
	}

	public class UpdateAssetMaxMessageContent : AddUpdateMessageContentBase
	{
	}
}
