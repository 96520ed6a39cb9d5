/*
 * Abstract base for a group of repository context-menu commands. It holds the group's ordering
 * values, the commands that derived classes assign, and a RequiresRefresh event that subclasses
 * raise through RaiseRequiresRefresh.
 */
using System;
using System.Collections.Generic;

namespace Connecter.Model.Repositories
{
    public abstract class RepositoriesContextMenuCommandGroupBase :
        IRepositoriesContextMenuCommandGroup
    {
        public abstract Connecter.ElementType CommandType { get; }

        public abstract double OrderingPriority { get; }

        public event EventHandler RequiresRefresh;

        protected void RaiseRequiresRefresh()
        {
            // Raises nothing when no handler is subscribed.
            if (RequiresRefresh != null)
                RequiresRefresh(this, EventArgs.Empty);
        }

        public IEnumerable<ICommonCommand<RepositoriesContextMenuCommandContext, CommandStatus>> ContextMenuCommands { get; protected set; }

        public abstract CommandStatus GetStatus(
            RepositoriesContextMenuCommandContext ctx);
    }
}
