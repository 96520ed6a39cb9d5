using System;
using System.Collections.Generic;
using System.Linq;
using Connecter.Model;
using Connecter.UI;
using Xunit;

namespace Connecter.Tests.Core
{
    public class ContextMenuCommandsRegistryTests
    {
        public class Context { }

        private class Command : ICommand<Context>
        {
            public Command(ElementType type) { CommandType = type; }
            public ElementType CommandType { get; }
            public double OrderingPriority => 0;
            public event EventHandler RequiresRefresh { add { } remove { } }
            public CommandStatus GetStatus(Context ctx) => CommandStatus.Enabled("x");
            public void Execute(Context ctx) { }
        }

        private static readonly ElementType Open = new ElementType(1, 10);
        private static readonly ElementType Delete = new ElementType(2, 20);

        private static ContextMenuCommandsRegistry<ICommand<Context>, ICheckableCommand<Context>, ICommandGroup<Context>, Context> NewRegistry()
            => new ContextMenuCommandsRegistry<ICommand<Context>, ICheckableCommand<Context>, ICommandGroup<Context>, Context>(null);

        [Fact]
        public void Commands_of_one_type_share_one_section_and_a_command_is_held_once()
        {
            var registry = NewRegistry();
            var open1 = new Command(Open);
            var open2 = new Command(new ElementType(1, 10));
            var delete = new Command(Delete);

            registry.RegisterCommands(new ICommonCommand[] { open1, delete, open2, open1 });

            Assert.Equal(2, registry.Sections.Count);
            Assert.Equal(new ICommonCommand[] { open1, open2 }, registry.Sections.Single(s => s.CommandType == Open).Commands);
            Assert.Equal(new ICommonCommand[] { delete }, registry.Sections.Single(s => s.CommandType == Delete).Commands);
        }

        [Fact]
        public void Unregistering_removes_from_the_holding_section_and_never_creates_one()
        {
            var registry = NewRegistry();
            var open = new Command(Open);
            registry.RegisterCommand(open);

            registry.UnregisterCommand(open);
            registry.UnregisterCommand(new Command(Delete));

            var section = Assert.Single(registry.Sections);
            Assert.Empty(section.Commands);
        }
    }
}
