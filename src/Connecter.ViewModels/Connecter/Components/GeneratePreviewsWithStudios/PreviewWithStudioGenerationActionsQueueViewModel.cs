/*
 * Lists the preview-with-studio generation actions as a queue of GeneratePreviewsActionViewModel
 * items. The base class receives the dispatcher, the generation manager as the source of actions,
 * the activity history service and IContainCreatedAtDescSorter.Instance as its ordering argument.
 * The constructor adds two command groups: one for locating an asset and cancelling actions, and
 * one for clearing the queue and opening the process manager.
 */
using Connecter.Components.ProcessManager;
using Connecter.Composition;
using Connecter.Messaging;
using Connecter.Services;
using Connecter.UI;
using Connecter.ViewModels;
using Connecter.ViewModels.ActionsQueue;
using System.ComponentModel.Composition;

namespace Connecter.Components.GeneratePreviewsWithStudios
{
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [ExportViewModel("PreviewWithStudioGenerationActionsQueueViewModel")]
    internal class PreviewWithStudioGenerationActionsQueueViewModel : ActionsQueueViewModel<IGeneratePreviewsAction, GeneratePreviewsActionViewModel>
    {
        /// <summary>
        /// The commands and action view models are given this instance, so they can reach the
        /// mediator through this property.
        /// </summary>
        internal IMessageMediator MessageMediator { get; private set; }

        [ImportingConstructor]
        public PreviewWithStudioGenerationActionsQueueViewModel(IMessageMediator messageMediator, IDispatcherService dispatcherService, IItemPreviewWithStudioGenerationManager actionsManager, IProcessManagerPresenterService processManagerPresenterService, IActivityHistoryPresenterService activityHistoryPresenterService)
            : base(dispatcherService, actionsManager, activityHistoryPresenterService, IContainCreatedAtDescSorter.Instance)
        {
            MessageMediator = messageMediator;

            // The leading numbers 1 and 2 are passed to the two groups in this order.
            AddCommandGroups(
                new ViewModelCommandGroup(1,
                    new LocalteAssetCommand(this),
                    new CancelAcionsCommand(this)
                ),
                new ViewModelCommandGroup(2,
                    new ClearActionsQueueCommand(this),
                    new OpenProcessManagerCommand(processManagerPresenterService)
                )
            );
        }

        /// <summary>
        /// Called by the base class for each action; each wrapper gets a back-reference to this
        /// queue view model.
        /// </summary>
        protected override GeneratePreviewsActionViewModel CreateActionViewModel(IGeneratePreviewsAction action)
        {
            return new GeneratePreviewsActionViewModel(this, action);
        }
    }
}
