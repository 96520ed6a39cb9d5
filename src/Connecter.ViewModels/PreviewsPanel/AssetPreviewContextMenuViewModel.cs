/*
 * Builds the right-click menu for one asset preview: a lightbox "Preview" action plus
 * locate-folder, open-in-explorer and file-properties commands. Each time the menu opens, each
 * command that accepts a file-path context gets one shared context built from the preview's file
 * path, so those commands act on the file of the preview that was clicked.
 */
using System.Linq;
using Connecter.Messaging;
using Connecter.Model;
using Connecter.Services;
using Connecter.ViewModels.Commands;

namespace Connecter.ViewModels.PreviewsPanel
{
	internal class AssetPreviewContextMenuViewModel : CommonContextMenuViewModel
	{
		private readonly AssetPreviewViewModel mPreviewViewModel;

		public AssetPreviewContextMenuViewModel(IDispatcherService dispatcherService, IMessageMediator messageMediator, AssetPreviewViewModel previewViewModel)
			: base(new object[] {
				new ViewModelCommand("Preview", previewViewModel.ViewInLightbox, 5),
				CommandViewModelFactory.Create(dispatcherService, new LocateFolderCommonCommand(messageMediator, 10)),
				CommandViewModelFactory.Create(dispatcherService, new OpenInExplorerCommonCommand(40)),
				CommandViewModelFactory.Create(dispatcherService, new OpenFilePropertiesCommonCommand(50))})
		{
			mPreviewViewModel = previewViewModel;
		}

		protected override void OnContextMenuOpened()
		{
			base.OnContextMenuOpened();
			// The context is built anew at every opening, so it carries the file path of the
			// preview at that moment.
			var commandContext = new FilePathContainingCommandContext(mPreviewViewModel.Preview.FilePath);
			// OfType skips entries that take no file-path context, such as the "Preview" command,
			// so only matching commands receive SetContext.
			foreach (ICommonCommandViewModel<IFilePathContainigCommandContext> commandViewModel in ContextMenuCommands.OfType<ICommonCommandViewModel<IFilePathContainigCommandContext>>())
			{
				commandViewModel.SetContext(commandContext);
			}
		}
	}
}
