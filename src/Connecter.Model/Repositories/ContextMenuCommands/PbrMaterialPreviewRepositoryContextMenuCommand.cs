/*
 * Adds a "PBR Material Preview" entry for one selected repository that exists on disk, and sends a
 * message over the message bus asking the PBR viewer to load a material from that repository's
 * directory.
 */
using System.ComponentModel.Composition;
using System.Linq;
using Connecter.Components.ModelsVisualizer;
using Connecter.Messaging;
using Connecter.Model;

namespace Connecter.Model.Repositories.ContextMenuCommands
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof (IRepositoriesContextMenuCommand))]
    class PbrMaterialPreviewRepositoryContextMenuCommand : RepositoriesContextMenuCommandBase
    {
        public override ElementType CommandType
        {
            get { return RepositoriesContextMenuCommandTypes.Group3; }
        }

        public override double OrderingPriority
        {
            get { return RepositoriesContextMenuCommandOrdering.PbrMaterialPreview; }
        }

        public override CommandStatus GetStatus( RepositoriesContextMenuCommandContext ctx )
        {
            if ( CanOpenPbrMaterial( ctx ) )
                return CommandStatus.Enabled( "PBR Material Preview" );
            return CommandStatus.NotAvailable;
        }

        public override void Execute( RepositoriesContextMenuCommandContext ctx )
        {
            // The command does not open the viewer itself; it only posts the message, and whatever
            // listens for LoadMaterialInPBRViewerMessage handles the load.
            MessageBus.SendMessage(new LoadMaterialInPBRViewerMessage(MaterialSource.FromDirectoryPath(ctx.Repositories.First().DirectoryPath)));
        }

        private bool CanOpenPbrMaterial( RepositoriesContextMenuCommandContext ctx )
        {
            // Execute reads the first selected repository, so this check keeps the entry to a
            // single selection whose folder is present on disk.
            return ctx.ContainsSingleRepository && !ctx.Target.IsMissingInFS;
        }
    }
}
