using System.Collections.Generic;
using System.Linq;
using Connecter.Model;

namespace Connecter
{
    /// <summary>
    /// Finds the section of a command in a list of context menu sections (written from
    /// ContextMenuCommandsRegistry, the model-side twin of the section view-model extensions).
    /// </summary>
    public static class CommandSectionExtensions
    {
        /// <summary>
        /// The section that holds the command, or null when none does.
        /// </summary>
        public static CommandSection<TCommand> TryGetSectionForCommand<TCommand>(this IEnumerable<CommandSection<TCommand>> sections, TCommand command)
            where TCommand : class
        {
            return sections.FirstOrDefault(s => s.ContainsCommand(command));
        }

        /// <summary>
        /// The section of the command's type; a new one is created and added to the list when the
        /// list has none.
        /// </summary>
        public static CommandSection<TCommand> GetOrCreateSectionForCommand<TCommand>(this IList<CommandSection<TCommand>> sections, TCommand command)
            where TCommand : class, ICommonCommand
        {
            CommandSection<TCommand> section = sections.FirstOrDefault(s => s.CommandType == command.CommandType);

            if (section == null)
            {
                section = CommandSection.Create<TCommand>(command.CommandType);
                sections.Add(section);
            }
            return section;
        }
    }
}
