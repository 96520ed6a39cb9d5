/*
 * Shows the workflows-on-multiple-versions dialog by passing its options to the base class
 * ShowWithWindow and returning the resulting DialogUserChoice. CreateWindow is the override that
 * supplies a WorkflowsOnMultipleVersionsWindow built from those same options.
 */
namespace Connecter.Views
{
    using System.ComponentModel.Composition;
    using UI;
    using UI.Items;
    using Connecter.Services;
    using Connecter.Controls;
    using System.Windows;

    [Export(typeof(IWorkflowsOnMultipleVersionsPresenterService))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class WorkflowsOnMultipleVersionsPresenterService : DialogPresenterServiceBase<IWorkflowsOnMultipleVersionsPresenterService,
                                                                                            WorkflowsOnMultipleVersionsDialogOptions>,
                                                               IWorkflowsOnMultipleVersionsPresenterService
    {
        [ImportingConstructor]
        public WorkflowsOnMultipleVersionsPresenterService(IDispatcherService dispatcher)
            : base(dispatcher)
        {
        }

        /// <inheritdoc />
        public DialogUserChoice Show(WorkflowsOnMultipleVersionsDialogOptions options)
        {
            return ShowWithWindow(options);
        }

        /// <inheritdoc />
        protected override Window CreateWindow(WorkflowsOnMultipleVersionsDialogOptions options)
        {
            // The window stores these options and, once loaded, initializes its view model with
            // options.Items.
            return new WorkflowsOnMultipleVersionsWindow(options);
        }
    }
}
