/*
 * Builds the context menu for an external file in the previews panel. The menu has a Preview
 * command that opens the lightbox, plus locate-folder, open-in-explorer and file-properties
 * commands, created with the values 5, 10, 40 and 50. Each time the menu opens, the file-path
 * commands receive a new context built from the file's thumbnail path.
 */
using System.Linq;
using Connecter.Messaging;
using Connecter.Services;
using Connecter.ViewModels.Commands;
using Connecter.Model;

namespace Connecter.ViewModels.PreviewsPanel
{
    internal class ExternalFileContextMenuViewModel : CommonContextMenuViewModel
    {
        private readonly ExternalFileViewModel mExternalFileModel;

        public ExternalFileContextMenuViewModel(IDispatcherService dispatcherService,
            IMessageMediator messageMediator,
            ExternalFileViewModel externalFileViewModel) : base(new object[]
            {
                new ViewModelCommand("Preview", externalFileViewModel.ViewInLightbox, 5d),
                CommandViewModelFactory.Create<IFilePathContainigCommandContext>(
                    dispatcherService,
                    new LocateFolderCommonCommand(messageMediator, 10d)),
                CommandViewModelFactory.Create<IFilePathContainigCommandContext>(
                    dispatcherService,
                    new OpenInExplorerCommonCommand(40d)),
                CommandViewModelFactory.Create<IFilePathContainigCommandContext>(
                    dispatcherService,
                    new OpenFilePropertiesCommonCommand(50d))
            })
        {
            mExternalFileModel = externalFileViewModel;
        }

        protected override void OnContextMenuOpened()
        {
            base.OnContextMenuOpened();

            // The context is built when the menu opens, so the commands use the thumbnail path as
            // it is at that moment rather than when the menu was created.
            var context = new FilePathContainingCommandContext(mExternalFileModel.ThumbnailFilePath);
            // Only commands of the file-path context type receive the context; any other command
            // in the list is left unchanged.
            foreach (var command in ContextMenuCommands.OfType<ICommonCommandViewModel<IFilePathContainigCommandContext>>())
            {
                command.SetContext(context);
            }
        }
    }
}
