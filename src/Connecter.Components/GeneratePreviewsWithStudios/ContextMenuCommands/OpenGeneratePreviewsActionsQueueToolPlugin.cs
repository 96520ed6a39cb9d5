/*
 * Exports a tool plugin, listed in the sync queues group, whose Run opens the previews generation
 * queue. It does this by calling the injected presenter service's ShowAsync and returning at once.
 * A new instance is created for each import because the part is non-shared.
 */
using Connecter.Extensibility;
using System.ComponentModel.Composition;

namespace Connecter.Components.GeneratePreviewsWithStudios.ContextMenuCommands
{
    [Export(typeof(IToolPlugin))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal class OpenGeneratePreviewsActionsQueueToolPlugin : ToolPluginBase
    {
        #region Fields

        private readonly IPreviewWithStudioGenerationActionsQueuePresenterService mPresenterService;

        #endregion

        #region Constructors

        [ImportingConstructor]
        public OpenGeneratePreviewsActionsQueueToolPlugin(
            IPreviewWithStudioGenerationActionsQueuePresenterService presenterService)
            : base("Previews Generation Queue", PluginAvailability.Enabled, ToolPluginGroups.SyncQueues, 10)
        {
            mPresenterService = presenterService;
        }

        #endregion

        #region Methods

        /// <summary>
        /// The returned task is discarded, so any fault it ends in is not observed here.
        /// </summary>
        public override void Run()
        {
            // Don't wait for the task to complete
            mPresenterService.ShowAsync();
        }

        #endregion
    }
}
