using System.ComponentModel.Composition;
using Connecter.Extensibility;

namespace Connecter.Components.ProcessManager
{
    /// <summary>
    /// Tools -> Process Manager (the entry UserNotificationMessages sends the user to for tools
    /// that run in the background): shows the process manager window.
    /// </summary>
    [Export(typeof(IToolPlugin))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal class ProcessManagerToolPlugin : ToolPluginBase
    {
        private readonly IProcessManagerPresenterService mPresenterService;

        [ImportingConstructor]
        public ProcessManagerToolPlugin(IProcessManagerPresenterService presenterService)
            : base("Process Manager", PluginAvailability.Enabled, ToolPluginGroups.Group3, ToolsOrdering.ProcessManagerTool)
        {
            mPresenterService = presenterService;
        }

        public override void Run()
        {
            mPresenterService.Show();
        }
    }
}
