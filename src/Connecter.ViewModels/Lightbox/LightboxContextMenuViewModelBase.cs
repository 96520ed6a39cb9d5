/*
 * Base for lightbox context menus. It always includes the "open in explorer" and "file properties"
 * common commands. Each time the menu opens, it refreshes every ViewModelCommand's properties. It
 * then gives each common command a context built from the path that the derived class returns from
 * GetPreviewFullPath, so the commands act on the file current at that moment.
 */
using Connecter.ViewModels.Commands;
using Connecter.Services;
using Connecter.Model;
using System.Linq;

namespace Connecter.ViewModels.Lightbox
{
    internal abstract class LightboxContextMenuViewModelBase : CommonContextMenuViewModel
    {
        public LightboxContextMenuViewModelBase(IDispatcherService dispatcherService) 
            : base(false,
                   CommandViewModelFactory.Create<IFilePathContainigCommandContext>(dispatcherService, new OpenInExplorerCommonCommand(40)),
                   CommandViewModelFactory.Create<IFilePathContainigCommandContext>(dispatcherService, new OpenFilePropertiesCommonCommand(50)))
        {
        }

        protected override void OnContextMenuOpened()
        {
            var commandViewModels = this.ContextMenuCommands.OfType<ViewModelCommand>();
            foreach (var commandViewModel in commandViewModels)
            {
                commandViewModel.RefreshProperties();
            }
            
            // The path is read on every open rather than cached, because the shown preview can
            // change between openings.
            var commandContext = new FilePathContainingCommandContext(GetPreviewFullPath());
            var commonCommandViewModels = this.ContextMenuCommands.OfType<ICommonCommandViewModel<IFilePathContainigCommandContext>>();
            foreach (var commandViewModel in commonCommandViewModels)
            {
                commandViewModel.SetContext(commandContext);
            }
        }
        /// <summary>
        /// Derived classes return the file the common commands should act on. The shown
        /// implementations return an empty string or null when there is none.
        /// </summary>
        protected abstract string GetPreviewFullPath();
    }
}
