/*
 * A shared MEF-exported "Rename" entry for the repositories context menu, placed in Group6. It is
 * enabled only for a single repository that exists in the file system and whose directory is not a
 * root. Executing it only switches the target tree node into edit mode.
 */
using System;
using System.ComponentModel.Composition;
using Connecter.Model;
using Connecter.UI;
using sybelio.Diagnostics;

namespace Connecter.Model.Repositories.ContextMenuCommands {
[Export(typeof(IRepositoriesContextMenuCommand))]
[PartCreationPolicy(CreationPolicy.Shared)]
internal class RenameRepositoryContextMenuCommand : RepositoriesContextMenuCommandBase {
    #region IRepositoriesContextMenuCommand implementation
    public override ElementType CommandType {
        get {
            return RepositoriesContextMenuCommandTypes.Group6;
        }
    }

    public override double OrderingPriority {
        get {
            return RepositoriesContextMenuCommandOrdering.RenameRepository;
        }
    }

    public override CommandStatus GetStatus(RepositoriesContextMenuCommandContext ctx) {
        if(CanRenameRepository(ctx))
            return CommandStatus.Enabled("Rename");

        return CommandStatus.NotAvailable;
    }

    public override void Execute(RepositoriesContextMenuCommandContext ctx) {
        try {
            // The entry itself renames nothing; it only puts the node into edit mode. Any
            // exception is logged and swallowed, so the menu click never throws.
            ctx.TargetNode.IsInEditMode = true;
        } catch (Exception exc) {
            Log.Error(exc, "Error while renaming folder");
        }
    }
    #endregion
    #region Privates
    private bool CanRenameRepository(RepositoriesContextMenuCommandContext ctx) {
        // The && short-circuits, so Target is read only after ContainsSingleRepository is true.
        return ctx.ContainsSingleRepository && !ctx.Target.IsMissingInFS && !ctx.Target.DirectoryPath.IsRoot;
    }
    #endregion
}
}
