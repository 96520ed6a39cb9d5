/*
 * Wraps one status value twice, as the current status and the new status, both built from the same
 * value, and exposes the workflow name taken from the current one.
 */
using Connecter.Model.BusinessObjects;

namespace Connecter.ViewModels.Workflows {
    // model info on an item's current status
    internal class CurrentWorkflowViewModel : BaseViewModel {
        public VersionStatusViewModel NewStatus { get; private set; }
        
        public VersionStatusViewModel CurrentStatus { get; private set; }

        public string WorkflowName { get { return CurrentStatus.Value.WorkflowName; } }
        
        public CurrentWorkflowViewModel(StatusEnumValue statusEnum) {
            NewStatus = new VersionStatusViewModel(statusEnum);
            CurrentStatus = new VersionStatusViewModel(statusEnum);
        }
        
        protected override void OnDispose()
        {
            base.OnDispose();
            
            // Both child view models are disposed after the base cleanup runs.
            NewStatus.Dispose();
            CurrentStatus.Dispose();
        }
    }
}
