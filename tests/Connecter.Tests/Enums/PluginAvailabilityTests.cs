using Connecter.Extensibility;
using Connecter.ViewModels;
using Xunit;

namespace Connecter.Tests.Enums
{
    /// <summary>
    /// A plugin offered only in the full version stays listed but cannot be run; only Enabled runs.
    /// </summary>
    public class PluginAvailabilityTests
    {
        private sealed class Plugin : IRunnablePlugin
        {
            public int Runs;
            public string DisplayName { get { return "p"; } }
            public GroupDescription Group { get { return null; } }
            public PluginAvailability Availability { get; set; }
            public double OrderingPriority { get { return 0; } }
            public PluginInitResult Initialize() { return PluginInitResult.Keep; }
            public void Run() { Runs++; }
        }

        [Theory]
        [InlineData(PluginAvailability.Enabled, true, true, 1)]
        [InlineData(PluginAvailability.FullVersion, false, true, 0)]
        [InlineData(PluginAvailability.Disabled, false, true, 0)]
        [InlineData(PluginAvailability.NotAvailable, false, false, 0)]
        public void RunnablePlugin_RunsAndShowsByAvailability(PluginAvailability availability, bool canRun, bool visible, int runs)
        {
            var plugin = new Plugin { Availability = availability };
            var vm = new RunnablePluginViewModel(plugin);

            vm.RunPluginCommand.Execute(null);

            Assert.Equal(canRun, vm.CanRunPlugin);
            Assert.Equal(visible, vm.IsVisible);
            Assert.Equal(runs, plugin.Runs);
        }
    }
}
