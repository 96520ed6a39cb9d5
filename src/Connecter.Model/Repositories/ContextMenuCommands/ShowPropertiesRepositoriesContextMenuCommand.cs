/*
 * Adds a "Properties" entry to the folder context menu that opens the shell properties dialog for
 * one folder that exists on disk. GetStatus asks CanShowProperties whether the context holds a
 * single repository that is not missing; only then is the entry enabled, otherwise it is reported
 * as not available. Execute passes the folder's full path to the native call and logs any
 * exception instead of letting it escape.
 */
using System;
using System.ComponentModel.Composition;
using sybelio;
using sybelio.Diagnostics;
using Connecter.Model.BusinessObjects;
using sybelio.Native;
using Connecter.UI;

namespace Connecter.Model.Repositories.ContextMenuCommands
{
	/// <summary>
	/// Opens the shell properties dialog for the folder itself.
	/// </summary>
	[Export(typeof (IRepositoriesContextMenuCommand))]
	[PartCreationPolicy(CreationPolicy.Shared)]
    internal class ShowPropertiesRepositoriesContextMenuCommand : RepositoriesContextMenuCommandBase
    {
        /// <summary>
        /// Shares Group6 with the copy command.
        /// </summary>
        public override ElementType CommandType
        {
            get { return RepositoriesContextMenuCommandTypes.Group6; }
        }

        public override double OrderingPriority
        {
            get { return RepositoriesContextMenuCommandOrdering.Properties; }
        }


		public override CommandStatus GetStatus(RepositoriesContextMenuCommandContext ctx)
        {
            if (CanShowProperties(ctx))
            {
                return CommandStatus.Enabled("Properties");
            }
            return CommandStatus.NotAvailable;
        }

        public override void Execute(RepositoriesContextMenuCommandContext ctx)
        {
            try
            {
                // Only existing folders get here, since missing ones are filtered out by
                // CanShowProperties.
                NativeMethods.ShowFileProperties(ctx.Target.DirectoryPath.FullPath);
            }
            catch (Exception exc)
            {
                // Failures are only logged; the user sees no error.
                Log.Error(exc, "exception while trying to open windows properties for");
            }
        }


        /// <summary>
        /// Static because it reads only the context; it is the same test as the copy command's, so
        /// Copy and Properties are offered for exactly the same targets.
        /// </summary>
        static bool CanShowProperties(RepositoriesContextMenuCommandContext ctx)
        {
	        return ctx.ContainsSingleRepository && ctx.Target.IsMissingInFS == false;
        }
    }
}
