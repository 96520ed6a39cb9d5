/*
 * Command labelled QUEUE that opens the preview generation queue through the presenter service it
 * is given. It keeps no other state.
 */
using Connecter.ViewModels;

namespace Connecter.Components.GeneratePreviewsWithStudios
{
    /// <summary>
    /// This view model command handles opening Preview Queue
    /// </summary>
    internal class OpenActionsQueueCommand : ViewModelCommand
    {
        readonly IPreviewWithStudioGenerationActionsQueuePresenterService mPreviewWithStudioGenerationActionsQueuePresenterService;

        public OpenActionsQueueCommand(
            IPreviewWithStudioGenerationActionsQueuePresenterService previewWithStudioGenerationActionsQueuePresenterService, 
            double orderingPriority)
            : base("QUEUE", orderingPriority)
        {
            // The service is stored once and used on every execution.
            mPreviewWithStudioGenerationActionsQueuePresenterService = previewWithStudioGenerationActionsQueuePresenterService;
            Tooltip = "Monitor the statuses of all preview generation processes added to the queue.";
            IconConfiguration = new IconConfiguration("VersionControlSyncQueueIconGeometry");
        }

        protected override void Execute()
        {
            // ShowAsync is not awaited, so Execute returns as soon as the call is made.
            mPreviewWithStudioGenerationActionsQueuePresenterService.ShowAsync();
        }
    }
}
