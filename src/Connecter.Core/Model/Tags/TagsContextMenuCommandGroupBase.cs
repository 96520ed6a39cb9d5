/*
 * Abstract base for a group of tag context-menu commands. It holds the group's ordering values,
 * the commands that derived classes assign, and a RequiresRefresh event raised through
 * RaiseRequiresRefresh.
 */
using System;
using System.Collections.Generic;

namespace Connecter.Model.Tags
{
    public abstract class TagsContextMenuCommandGroupBase :
        ITagsContextMenuCommandGroup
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

        public IEnumerable<ICommonCommand<TagsContextMenuCommandContext, CommandStatus>> ContextMenuCommands { get; protected set; }

        public abstract CommandStatus GetStatus(
            TagsContextMenuCommandContext ctx);
    }
}
