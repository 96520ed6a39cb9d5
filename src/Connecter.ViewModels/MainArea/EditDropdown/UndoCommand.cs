/*
 * Edit-menu Undo command that mirrors the undo manager's undo state once RefreshProperties is
 * called. For example, a next undo action named Delete gives the title Undo 'Delete'. Execute
 * starts UndoAsync without awaiting it.
 */
namespace Connecter.ViewModels.MainArea.EditDropdown
{
    public class UndoCommand : ViewModelCommandBase
    {
        private const string UndoCommandTitle = "Undo";

        private readonly IUndoManager mUndoManager;

        public UndoCommand(IUndoManager undoManager) : base("Undo", true, true)
        {
            mUndoManager = undoManager;
        }

        public override void RefreshProperties()
        {
            Title = GetTitle();
            IsEnabled = GetIsEnabled();
        }

        protected override void Execute()
        {
            mUndoManager.UndoAsync();
        }

        private string GetTitle()
        {
            UndoActionInfo actionInfo = mUndoManager.NextUndoActionInfo;
            if (actionInfo == null)
            {
                return UndoCommandTitle;
            }

            return string.Format("{0} '{1}'", UndoCommandTitle, actionInfo.DisplayName);
        }

        private bool GetIsEnabled()
        {
            // Disabled while the manager reports an undo action running, even when CanUndo is
            // true.
            return !mUndoManager.HasUndoActionRunning && mUndoManager.CanUndo;
        }
    }
}
