using System;
using Connecter.Extensibility;
using Moq;
using Xunit;

namespace Connecter.Tests.ViewModels
{
    /// <summary>
    /// Initializing the tool plugins drops those that ask to be discarded and keeps the others,
    /// also one whose initialization throws.
    /// </summary>
    public class ToolPluginsRegistryTests
    {
        private static IToolPlugin Plugin(Func<PluginInitResult> initialize)
        {
            var plugin = new Mock<IToolPlugin>();
            plugin.Setup(p => p.Initialize()).Returns(initialize);
            return plugin.Object;
        }

        [Fact]
        public void InitializeToolPlugins_RemovesDiscardedPluginsOnly()
        {
            var kept = Plugin(() => PluginInitResult.Keep);
            var discarded = Plugin(() => PluginInitResult.Discard);
            var throwing = Plugin(() => throw new InvalidOperationException());
            var registry = new ToolPluginsRegistry(new[] { kept, discarded, throwing });

            registry.InitializeToolPlugins();

            Assert.Equal(new[] { kept, throwing }, registry.Plugins);
            Assert.False(registry.RegisterToolPlugin(kept));
            Assert.True(registry.RegisterToolPlugin(discarded));
            Assert.DoesNotContain(discarded, registry.Plugins);
        }
    }
}
