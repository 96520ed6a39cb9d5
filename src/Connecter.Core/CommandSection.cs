/*
 * Groups the commands of one element type into a section that can be sorted against other sections
 * by priority. The base class supplies a factory and a fallback priority, and the generic subclass
 * holds the command list and reads its priority from its ElementType.
 */
using System.Collections.Generic;
using System.Linq;
using Connecter.Model;

namespace Connecter
{
    public class CommandSection : IOrderable
    {
        public static CommandSection<TCommand> Create<TCommand>(ElementType commandType)
            where TCommand : class, ICommonCommand
        {
            return new CommandSection<TCommand>(commandType);
        }

        public virtual double OrderingPriority
        {
            get
            {
                // The largest double, so in an ascending sort a base section comes after every
                // typed section with a smaller priority.
                return double.MaxValue;
            }
        }

        public ElementType CommandType { get; protected set; }
    }

    public class CommandSection<TCommand> : CommandSection
        where TCommand : class
    {
        private readonly List<TCommand> mCommands = new List<TCommand>();

        public CommandSection(ElementType commandType)
        {
            CommandType = commandType;
        }

        public CommandSection(ElementType commandType, IEnumerable<TCommand> elements)
        {
            CommandType = commandType;
            // Copies the sequence as given, so any duplicates in it are kept, unlike with
            // AddCommand.
            mCommands.AddRange(elements);
        }

        public IReadOnlyList<TCommand> Commands
        {
            get
            {
                return this.mCommands;
            }
        }

        public override double OrderingPriority
        {
            get
            {
                return CommandType.OrderingPriority;
            }
        }

        public bool ContainsCommand(TCommand command)
        {
            return this.Commands.Contains(command);
        }

        public bool AddCommand(TCommand command)
        {
            // Contains uses the command's own equality, so adding the same command twice returns
            // false the second time and leaves a single copy.
            if (!this.ContainsCommand(command))
            {
                this.mCommands.Add(command);
                return true;
            }

            return false;
        }

        public bool RemoveCommand(TCommand command)
        {
            return this.mCommands.Remove(command);
        }
    }
}
