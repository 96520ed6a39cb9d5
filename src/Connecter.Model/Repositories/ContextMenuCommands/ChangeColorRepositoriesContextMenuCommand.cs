/*
 * Offers a "Change Color" entry in the repositories context menu and passes the chosen
 * repositories to a ChangeColorOfRepositoriesMenuAction. GetStatus and Execute apply the same
 * filter: only repositories not missing in the file system count. So the entry appears only when
 * at least one such repository is selected, and only those repositories reach the action. The
 * command does not use the four injected services itself; it hands them to the action it builds on
 * each run.
 */
using System.ComponentModel.Composition;
using System.Linq;
using Connecter.Messaging;
using Connecter.Model;
using Connecter.Services;
using sybelio.Diagnostics;

namespace Connecter.Model.Repositories.ContextMenuCommands
{
    /// <summary>
    /// Exported as a shared MEF part, so one instance serves every opening of the menu; all
    /// selection data therefore comes from the context argument and none is stored on the instance.
    /// </summary>
    [Export(typeof(IRepositoriesContextMenuCommand))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class ChangeColorRepositoriesContextMenuCommand : RepositoriesContextMenuCommandBase
    {
        /// <summary>
        /// This and the next three services are kept only to be forwarded to the action created in
        /// Execute.
        /// </summary>
        private readonly IMessageDialog mMessageDialog;
        private readonly IMessageMediator mMessageMediator;
        private readonly IPermissionsManager mPermissionsManager;
        private readonly IRepositoriesManager mRepositoriesManager;

        [ImportingConstructor]
        public ChangeColorRepositoriesContextMenuCommand( IMessageDialog messageDialog,
                                                          IMessageMediator messageMediator,
                                                          IPermissionsManager permissionsManager,
                                                          IRepositoriesManager repositoriesManager)
        {
            mMessageDialog = messageDialog;
            mMessageMediator = messageMediator;
            mPermissionsManager = permissionsManager;
            mRepositoriesManager = repositoriesManager;
        }

        public override ElementType CommandType => RepositoriesContextMenuCommandTypes.Group1;

        public override double OrderingPriority
        {
            get { return RepositoriesContextMenuCommandOrdering.ChangeColor; }
        }

        public override CommandStatus GetStatus( RepositoriesContextMenuCommandContext ctx )
        {
            if ( CanChangeColor(ctx) ) 
                return CommandStatus.Enabled("Change Color");

            return CommandStatus.NotAvailable;
        }

        public override void Execute( RepositoriesContextMenuCommandContext ctx )
        {
            // exclude missing in FS
            var repos = ctx.Repositories.Where( r => !r.IsMissingInFS).ToArray();

            // A fresh action is built for each run, so nothing carries over between runs; its
            // parameters hold only the filtered array.
            var action = new ChangeColorOfRepositoriesMenuAction( mMessageDialog, mMessageMediator, mPermissionsManager, mRepositoriesManager, new ChangeColorOfRepositoriesMenuActionParams( repos ) );
            action.Execute();
        }

        private bool CanChangeColor( RepositoriesContextMenuCommandContext ctx )
        {
            // Example: three selected repositories, two missing on disk, gives true and the action
            // gets one repository; if all three are missing, the entry is not available.
            return ctx.Repositories.Any(r => !r.IsMissingInFS);
        }
    }
}
