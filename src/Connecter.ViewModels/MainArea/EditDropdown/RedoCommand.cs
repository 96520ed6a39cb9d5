/*
 * Edit-menu Redo command that mirrors the undo manager's redo state once RefreshProperties is
 * called. For example, a next redo action named Paste gives the title Redo 'Paste'. Execute starts
 * RedoAsync without awaiting it.
 */
namespace Connecter.ViewModels.MainArea.EditDropdown
{
    public class RedoCommand : ViewModelCommandBase
    {
        private const string RedoCommandTitle = "Redo";

        private readonly IUndoManager mUndoManager;

        public RedoCommand(IUndoManager undoManager) : base("Redo", true, true)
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
            mUndoManager.RedoAsync();
        }

        private string GetTitle()
        {
            UndoActionInfo actionInfo = mUndoManager.NextRedoActionInfo;
            if (actionInfo == null)
            {
                return RedoCommandTitle;
            }

            return string.Format("{0} '{1}'", RedoCommandTitle, actionInfo.DisplayName);
        }

        private bool GetIsEnabled()
        {
            // Disabled while the manager reports an undo action running, even if redo is otherwise
            // possible.
            return !mUndoManager.HasUndoActionRunning && mUndoManager.CanRedo;
        }
    }
}
