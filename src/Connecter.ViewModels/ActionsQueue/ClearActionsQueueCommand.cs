namespace Connecter.ViewModels.ActionsQueue
{
    /// <summary>
    /// This view model command handles clearing actions queue
    /// </summary>
    internal class ClearActionsQueueCommand : ViewModelCommand
    {
        readonly ActionsQueueViewModel mParent;

        /// <summary>
        /// This view model command handles clearing actions queue
        /// </summary>
        public ClearActionsQueueCommand(ActionsQueueViewModel parent)
            : base("CLEAR QUEUE", false)
        {
            mParent = parent;
            mTooltip = "Remove all completed processes from the queue";
            mIconConfiguration = new IconConfiguration("ClearIconGeometry");
        }

        protected override void OnRefreshProperties()
        {
            base.OnRefreshProperties();
            // Enabled whenever there are any actions, finished or not; the manager decides which
            // actions get removed.
            IsEnabled = mParent.HasActions;
        }

        protected override void Execute()
        {
            mParent.RemoveFinishedActions();
        }
    }
}
