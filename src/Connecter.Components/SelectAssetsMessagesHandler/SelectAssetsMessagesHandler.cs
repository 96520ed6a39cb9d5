using System.ComponentModel.Composition;
using Connecter.Extensibility;
using Connecter.Services;
using Connecter.Messaging;
using Connecter.UI;
using ExpandAndSelectFolderMessage = Connecter.UI.ExpandAndSelectFolderMessage;

namespace Connecter.Components.SelectAssetsMessagesHandler
{
	/// <summary>
  /// Listens for locate item messages and makes the items view selects the proper item .
  /// </summary>
  [PartCreationPolicy(CreationPolicy.NonShared)]
	[Export(typeof(IApplicationComponent))]
	class SelectAssetsMessagesHandler : ApplicationComponentBase
	{
		private readonly IItemsView mItemsView;
		private readonly IRepositoriesView mRepositoriesView;

		/// <summary>
		/// Initializes a new instance of the SelectAssetsMessagesHandler class.
		/// </summary>
		/// <param name="messageMediator">A message mediator.</param>
		[ImportingConstructor]
		public SelectAssetsMessagesHandler (IItemsView itemsView, 
			IMessageMediator messageMediator, 
			IRepositoriesView repositoriesView)
		{
			mItemsView = itemsView;
			mRepositoriesView = repositoriesView;

			// Each composed instance registers its own pair of handlers, because the part is not
			// shared.
			messageMediator.RegisterHandler<LocateItemMessage>(OnLocateItemMessageMessageHandler);
			messageMediator.RegisterHandler<ExpandAndSelectFolderMessage>(OnExpandAndSelectFolderMessageHandler);
		}

		/// <summary>
		/// Selects an item in the items view corresponding to a specified file path.
		/// </summary>
		/// <param name="message">The message (containing the file path information).</param>
		private void OnLocateItemMessageMessageHandler (LocateItemMessage message)
		{
			// A new action is created per message. Each one keeps its own path and its own pending
			// SupplyEnded subscription, so overlapping requests don't interfere.
			var action = new LocateItemAction(mItemsView, mRepositoriesView, message.ItemFilePath);
			action.Execute();
		}

		/// <summary>
		/// Expands a folder in repositories view corresponding to a specified directory path.
		/// </summary>
		/// <param name="message">The message (containing the directory path information).</param>
		private void OnExpandAndSelectFolderMessageHandler (ExpandAndSelectFolderMessage message)
		{
			// The task is not awaited, so the handler returns before expansion finishes. Failures
			// in expansion are not observed here.
			mRepositoriesView.ExpandRepositoryAsync(message.FolderPath, message.SelectWhenExpanded);
		}
	}
}
